/*
 * Spins the object about its Z axis at speed degrees per second, starting from its own angles and
 * adding to them each frame.
 */
using UnityEngine;

public class RotateForever : MonoBehaviour
{
	[SerializeField] float speed = 10f;

	private Vector3 angle;

	private void Start()
	{
		angle = this.transform.eulerAngles;
	}

	private void Update()
	{
		angle.z += Time.deltaTime * speed;
		this.transform.eulerAngles = angle;
	}
}
