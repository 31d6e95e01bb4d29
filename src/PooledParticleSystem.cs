using UnityEngine;
using System.Collections;

public class PooledParticleSystem : PooledObject
{
    [SerializeField] private ParticleSystem _particleSystem;

	private void Start()
	{
		// OnEnable runs before Start, so the coroutine also fetches the component when the reference is empty.
		if( _particleSystem == null )
		{
			_particleSystem = GetComponent<ParticleSystem>();
		}
	}

    private void OnEnable()
    {
        StartCoroutine(RepoolWhenFinished());
    }

    private IEnumerator RepoolWhenFinished()
    {
		if (_particleSystem == null) _particleSystem = GetComponent<ParticleSystem>();
		if (_particleSystem == null) yield break;

		_particleSystem.time = 0;
		_particleSystem.Play();

		// A short wait keeps IsAlive from being checked before the restarted system emits.
		yield return new WaitForSeconds(0.1f);
		yield return new WaitUntil(() => !_particleSystem.IsAlive(true));

		_particleSystem.Stop();
        ReturnToPool();
    }
}
