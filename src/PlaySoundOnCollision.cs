/*
 * Plays a wheel-tick sound on a 2D collision at most once per m_rate seconds, while a light haptic
 * impact fires on every collision.
 */
using UnityEngine;
using System.Collections;
using Zenject;
using TapticPlugin;

public class PlaySoundOnCollision : MonoBehaviour
{
    [Inject] private SFXManager _sfxManager;
    [SerializeField] private float m_rate = 0.1f;
    private bool m_emitSound = true;
    void OnCollisionEnter2D(Collision2D col)
    {
        if (m_emitSound)
        {
			_sfxManager.Play(SFX.wheelTick);
            StartCoroutine(WaitRate());
        }
        TapticManager.Impact(ImpactFeedback.Light);
    }

    private IEnumerator WaitRate()
    {
        // The flag is cleared before waiting, so collisions during the interval are silent, though
        // they still trigger haptics.
        m_emitSound = false;
        yield return new WaitForSeconds(m_rate);
        m_emitSound = true;
    }
}
