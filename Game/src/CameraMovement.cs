/*
 * Each frame, the camera eases toward a target chosen from whichever controller the player object
 * carries: PlayerAIController, PlayerController or Guide. While play is on, the target leads the
 * player by 3 units in x and keeps z at -10. Running, falling or dying also tracks y; any other
 * state keeps the camera's current height. When a controller reports game end, the camera moves to
 * the pedestal instead.
 */
using UnityEngine;

public class CameraMovement : MonoBehaviour {
	
	/// <summary>
	/// Object being followed; while it is unset the camera stays put.
	/// </summary>
	public GameObject player;
	/// <summary>
	/// Must be assigned before a controller sets isGameEnd, since it is read then.
	/// </summary>
	public GameObject pedestal;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        if (player)
        {
            if (player.GetComponent<PlayerAIController>() != null)
            {
                if (!player.GetComponent<PlayerAIController>().isGameEnd)
                {
                    // Only these three states let the camera follow vertically.
                    if (player.GetComponent<PlayerAIController>().animState.Equals(PlayerAIController.AnimationState.isRunning) || player.GetComponent<PlayerAIController>().isFalling || player.GetComponent<PlayerAIController>().animState.Equals(PlayerAIController.AnimationState.isDying))
                    {
                        // Lerp covers 15% of the remaining gap each frame: camera x 0, player x 7,
                        // target x 10 gives x 1.5.
                        transform.position = Vector3.Lerp(transform.position, new Vector3(player.transform.position.x + 3f, player.transform.position.y, -10f), 0.15f);
                    }
                    else
                    {
                        transform.position = Vector3.Lerp(transform.position, new Vector3(player.transform.position.x + 3f, transform.position.y, -10f), 0.15f);
                    }
                }
                else
                {
                    transform.position = Vector3.Lerp(transform.position, new Vector3(pedestal.transform.position.x, pedestal.transform.position.y, -10f), 0.15f);
                }
            }
            // These are separate ifs, so a player with several controllers gets each Lerp applied
            // in turn.
            if (player.GetComponent<PlayerController>() != null)
            {
                if (!player.GetComponent<PlayerController>().isGameEnd)
                {
                    if (player.GetComponent<PlayerController>().animState.Equals(PlayerController.AnimationState.isRunning) || player.GetComponent<PlayerController>().isFalling || player.GetComponent<PlayerController>().animState.Equals(PlayerController.AnimationState.isDying))
                    {
                        transform.position = Vector3.Lerp(transform.position, new Vector3(player.transform.position.x + 3f, player.transform.position.y, -10f), 0.15f);
                    }
                    else
                    {
                        transform.position = Vector3.Lerp(transform.position, new Vector3(player.transform.position.x + 3f, transform.position.y, -10f), 0.15f);
                    }
                }
                else
                {
                    transform.position = Vector3.Lerp(transform.position, new Vector3(pedestal.transform.position.x, pedestal.transform.position.y, -10f), 0.15f);
                }
            }
            // Guide has no game-end check, so it never sends the camera to the pedestal.
            if (player.GetComponent<Guide>() != null) {
                if (player.GetComponent<Guide>().animState.Equals(Guide.AnimationState.isRunning))
                {
                    transform.position = Vector3.Lerp(transform.position, new Vector3(player.transform.position.x + 3f, player.transform.position.y, -10f), 0.15f);
                }
                else
                {
                    transform.position = Vector3.Lerp(transform.position, new Vector3(player.transform.position.x + 3f, transform.position.y, -10f), 0.15f);
                }
            }
        }
	}

    void FixedUpdate()
    {
    }
}
