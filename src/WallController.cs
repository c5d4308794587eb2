/*
 * Raises the two side walls together to y 0 and lowers them to -2.4 after a set time, measured in
 * MainGame's fixed time. Both walls move at 1.2 units per second, with the right wall copying the
 * left wall's height. A hide time of 0 means no hide is pending.
 */
using UnityEngine;

public class WallController
{
		float destY;
		bool moving;
		float wallTime;
		float hideTime;
		GameObject leftWall;
		GameObject rightWall;
		
		public bool isShown;
		
		MainGame mainGame;
		
		public WallController (MainGame mainGame)
		{
				leftWall = GameObject.Find ("leftwall");
				rightWall = GameObject.Find ("rightwall");
				this.mainGame = mainGame;
		}
		
		public void FixedUpdate ()
		{
				// A hide time of 0 turns the check off, since hide clears it.
				if (hideTime > 0 && mainGame.MyFixedTime >= hideTime) {
						hide ();
				}
				if (!moving)
						return;
				Vector3 p = leftWall.rigidbody.position;
				if (p.y < destY) {
						p.y += 1.2f * Time.deltaTime;
						if (p.y >= destY) {
								p.y = destY;
								moving = false;
								// Once fully raised, the wall time restarts from arrival: rising
								// from -2.4 takes 2 s, so with 5 s the walls hide 7 s after show.
								hideTime = mainGame.MyFixedTime + wallTime;
						}
				} else {
						p.y -= 1.2f * Time.deltaTime;
						if (p.y <= destY) {
								p.y = destY;
								moving = false;
						}
				}
				leftWall.rigidbody.MovePosition (p);
				Vector3 p2 = rightWall.rigidbody.position;
				p2.y = p.y;
				rightWall.rigidbody.MovePosition (p2);
		}
		
		void moveTo (float y)
		{
				moving = true;
				destY = y;
		}
		
		public void show (float wallTime)
		{
				this.wallTime = wallTime;
				hideTime = mainGame.MyFixedTime + wallTime;
				moveTo (0);
				isShown = true;
		}
		
		public float getRemainTime ()
		{
				if (isShown) {
						return hideTime - mainGame.MyFixedTime;
				} else {
						return 0;
				}
		}
		
		/// <summary>
		/// Restores a saved countdown by placing the walls straight at y 0 with no rise; a
		/// remaining time of zero or less does nothing.
		/// </summary>
		public void setRemainTime (float remain)
		{
				if (remain > 0) {
						isShown = true;
						hideTime = mainGame.MyFixedTime + remain;
						Vector3 n = leftWall.rigidbody.position;
						n.y = 0;
						leftWall.rigidbody.position = n;
						n = rightWall.rigidbody.position;
						n.y = 0;
						rightWall.rigidbody.position = n;
				}
		}
		
		void hide ()
		{
				moveTo (-2.4f);
				hideTime = wallTime = 0;
				isShown = false;
		}
}
