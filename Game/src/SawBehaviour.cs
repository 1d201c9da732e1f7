/*
 * A saw that slides along x while spinning, kept in sync over Photon. Start discards it in the PWF
 * and LobbyAlt scenes, sets both directions to 1 and reads the owner name. In AI mode, or on the
 * owning client, Update moves and rotates the saw directly. Remote copies chase the last received
 * position and angles. Serialization carries position, Euler angles and direction. A wall or spike
 * hit destroys the saw, and objects whose names contain "Left" or "Right" set its heading.
 */
using UnityEngine;

public class SawBehaviour : Photon.MonoBehaviour {

    public int direction;
    public int rotDirection;
    public Vector3 realPos = Vector3.zero;
    public Vector3 realRot = Vector3.zero;
    public string ownerName = string.Empty;

	// Use this for initialization
	void Start () {
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("PWF") || UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("LobbyAlt"))
        {
            // Destroy takes effect at the end of the frame, so the rest of Start still runs.
            Destroy(this.gameObject);
		}
        direction = 1;
        rotDirection = 1;
        if (!StaticInfo.gameMode.Equals("AI"))
        {
            if (this.gameObject.GetPhotonView() != null)
            {
                ownerName = (string)this.gameObject.GetPhotonView().instantiationData[0];
            }
        }
    }

    // Update is called once per frame
    void Update () {
        if (!StaticInfo.gameMode.Equals("AI"))
        {
            if (photonView.isMine)
            {
                // Targets a point one unit ahead at 48/2 = 24 units per second; at 60 fps that is
                // a 0.4-unit step each frame.
                this.transform.position = Vector3.MoveTowards(this.transform.position,
                   this.transform.position + new Vector3(direction, 0, 0), 48/2f * Time.deltaTime);
                // Spins at 500 degrees per second about z, with the sign from rotDirection.
                this.transform.Rotate(rotDirection * Vector3.forward * Time.deltaTime * 500f);
            }
            else
            {
                // Aims two units past the last received position in the current direction, at the
                // same 24 units per second.
                this.transform.position = Vector3.MoveTowards(this.transform.position, this.realPos + new Vector3(direction * 2, 0, 0), 48 / 2f * Time.deltaTime);
                // Time.deltaTime * 500 is about 8 at 60 fps, and Vector3.Lerp clamps t to 1, so
                // this effectively snaps to realRot.
                this.transform.localEulerAngles = Vector3.Lerp(this.transform.localEulerAngles, this.realRot, Time.deltaTime * 500f);
            }
        }
        else
        {
            this.transform.position = Vector3.MoveTowards(this.transform.position,
                   this.transform.position + new Vector3(direction, 0, 0), 48 / 2f * Time.deltaTime);
            this.transform.Rotate(rotDirection * Vector3.forward * Time.deltaTime * 500f);
        }
    }

    public void OnPhotonSerializeView(PhotonStream ps, PhotonMessageInfo pInfo)
    {
        if (ps.isWriting == true)
        {
            // We own this object: send the others our data
            ps.SendNext(this.transform.position);
            ps.SendNext(this.transform.localEulerAngles);
            // Direction is sent so that remote copies lead realPos on the correct side.
            ps.SendNext(direction);
        }
        else
        {
            // Network object, receive data
            this.realPos = (Vector3)ps.ReceiveNext();
            this.realRot = (Vector3)ps.ReceiveNext();
            this.direction = (int)ps.ReceiveNext();
        }
    }

    public void OnCollisionEnter2D(Collision2D col)
    {
        if (col.gameObject.tag.Equals("Wall") || col.gameObject.tag.Equals("Spike"))
        {
            if (!StaticInfo.gameMode.Equals("AI"))
            {
                if(photonView.isMine){
PhotonNetwork.Destroy(this.gameObject);

				}
            }
            else
            {
                Destroy(this.gameObject);
            }
            // The object lives until the end of the frame, so the flip still applies. On remote
            // copies the next received direction replaces it.
            direction = -direction;
            rotDirection = -rotDirection;
        }

        // These name checks run whatever the tag is. If a name contains both words, "Right" wins
        // because it is checked last.
        if (col.gameObject.name.Contains("Left"))
        {
            direction = -1;
            rotDirection = -1;
        }
        if (col.gameObject.name.Contains("Right"))
        {
            direction = 1;
            rotDirection = 1;
        }
    }
}
