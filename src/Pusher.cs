/*
 * Moves the pusher back and forth along z between pusherZ1 and P_Z2, at a speed chosen so one
 * round trip takes ROUND_TIME. It tells MainGame a round has started once in Start and again each
 * time the far end is reached.
 */
using UnityEngine;

public class Pusher : MonoBehaviour {
	private const float P_Z2 = 0.74f;
	private const float ROUND_TIME = 4.0f;
	
	private float speed;
	private int direction = -1;
	
	private MainGame mainGame;
	
	private float pusherZ1;
	
	public void setPusherZ1(float z1){
		pusherZ1 = z1;
		// With z1 = -0.5, speed is (-0.5 - 0.74) * 2 / 4 = -0.62, so with direction -1 the pusher
		// first moves toward P_Z2 at 0.62 per second.
		speed = (pusherZ1 - P_Z2) * 2 / ROUND_TIME;
	}
	
	// Use this for initialization
	void Start () {
		GameObject camera = GameObject.Find("Main Camera");
		if (camera != null){
			mainGame = camera.GetComponent<MainGame>();
		}
		if (mainGame == null){
			Core.logError("mainGame is null in Pusher");
		}
		else{
			mainGame.roundStart();
		}
		
		setPusherZ1(-0.5f);
	}
	
	void FixedUpdate () {
		// A paused game freezes the pusher.
		if (mainGame.Paused){
			return;
		}
		
		float z = transform.position.z;
		z += Time.deltaTime * speed * direction;
		
		if (z <= pusherZ1){
			// Any overshoot past either end is mirrored back inside the range and the direction
			// flips.
			z = pusherZ1 + (pusherZ1 - z);
			direction = - direction;
		}
		else if (z >= P_Z2)
		{
			z = P_Z2 - (z - P_Z2);
			direction = -direction;
			if (mainGame != null)
			{
				mainGame.roundStart();
			}
		}
		
		transform.rigidbody.MovePosition(new Vector3(transform.position.x, transform.position.y, z));
	}
}
