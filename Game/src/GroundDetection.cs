/*
 * Relays 2D trigger contacts to a PlayerController: Ground-tagged colliders set or clear
 * grounding, an object named Fall sets falling, and nothing happens while paused.
 */
using UnityEngine;

public class GroundDetection : MonoBehaviour {

	public PlayerController pc;

	public void OnTriggerEnter2D (Collider2D collision)
	{
		if (collision.tag.Equals ("Ground") && !pc.isPausing) {
			pc.Grounding ();
		}

		if (collision.gameObject.name.Equals ("Fall") && !pc.isPausing) {
			pc.isFalling = true;
		}
	}

	public void OnTriggerExit2D (Collider2D collision)
	{
		if (collision.tag.Equals ("Ground") && !pc.isPausing) {
			Debug.Log ("OFF");
			pc.OffGround ();
		}
	}

	public void OnTriggerStay2D (Collider2D collision)
	{
		// Re-grounds each physics step, so exiting one Ground collider while still touching
		// another restores grounding.
		if (collision.tag.Equals ("Ground") && !pc.isPausing) {
			pc.Grounding ();
		}
	}
}
