/*
 * At a random interval between the min and max times, the GameObject is deactivated and
 * reactivated in the same frame. This reruns its OnDisable and OnEnable handlers. The delay is
 * drawn again after each restart.
 */
using UnityEngine;

public class ReactiveObject : MonoBehaviour {

    [SerializeField]
    private float m_MinRestartTime = 0f;

    [SerializeField]
    private float m_MaxRestartTime = 0f;

    private float m_RestartTimer = 0f;

    void Start ()
    {
        m_RestartTimer = Random.Range(m_MinRestartTime, m_MaxRestartTime);
	}
	
	void Update ()
    {
        m_RestartTimer -= Time.deltaTime;

        if(m_RestartTimer <= 0f)
        {
            gameObject.SetActive(false);
            gameObject.SetActive(true);

            m_RestartTimer = Random.Range(m_MinRestartTime, m_MaxRestartTime);
        }
	}
}
