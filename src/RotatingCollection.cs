using UnityEngine;

public class RotatingCollection : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
		// Spins about the up axis at 90 degrees per second, independent of frame rate.
		float rate = 90f * Time.deltaTime;
		transform.Rotate (Vector3.up, rate);
	}
}
