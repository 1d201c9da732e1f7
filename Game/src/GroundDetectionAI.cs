/*
 * Passes Ground trigger contacts to a PlayerAIController, or to the Guide whenever that call
 * throws, and marks the controller falling on touching an object named Fall.
 */
using UnityEngine;

public class GroundDetectionAI : MonoBehaviour {

	public PlayerAIController pc;
	public Guide guide;

	public void OnTriggerEnter2D (Collider2D collision)
	{
		if (collision.tag.Equals ("Ground")) {
			// Any exception from pc, not only a missing reference, hands the event to guide
			// instead; the message is read but discarded.
			try {
				if (!pc.isPausing) {
					pc.Grounding ();
				}
			} catch (System.Exception e) {
				string s = e.Message;
				if (!guide.isPausing) {
					guide.Grounding ();
				}
			}

		}
		// Unlike the Ground case, this runs even while paused and has no guide fallback.
		if (collision.gameObject.name.Equals ("Fall")) {
			pc.isFalling = true;
		}
	}
	
	public void OnTriggerStay2D (Collider2D collision)
	{
		if (collision.tag.Equals ("Ground")) {
			try {
				if (!pc.isPausing) {
					pc.Grounding ();
				}
			} catch (System.Exception e) {
				string s = e.Message;
				if (!guide.isPausing) {
					guide.Grounding ();
				}
			}
		}
	}

	public void OnTriggerExit2D (Collider2D collision)
	{
		if (collision.tag.Equals ("Ground")) {
			try {
				if (!pc.isPausing) {
					pc.OffGround ();
				}
			} catch (System.Exception e) {
				string s = e.Message;
				if (!guide.isPausing) {
					guide.OffGround ();
				}
			}
		}
	}
}
