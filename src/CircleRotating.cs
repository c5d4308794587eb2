/*
 * Rotates its object about its local Y axis at two degrees per second.
 */
using UnityEngine;

public class CircleRotating : MonoBehaviour {
	private Vector3 axis = new Vector3(0f, 1f, 0f);
	void Start () {
		
	}
	
	void FixedUpdate () {
		float degrees = Time.fixedDeltaTime * 2f;
		transform.Rotate(axis, degrees);
	}
}
