/*
 * Each frame, turns the object to face the way it moved since the last frame, with Vector3.forward
 * as up.
 */
using UnityEngine;

public class FollowVelocity : MonoBehaviour {
    Vector3 m_LastPos;
	void Update ()
    {
        Vector3 vel = transform.position - m_LastPos;
        if( vel != Vector3.zero) {
            transform.rotation = Quaternion.LookRotation( vel, Vector3.forward);
        }
        m_LastPos = transform.position;
	}
}
