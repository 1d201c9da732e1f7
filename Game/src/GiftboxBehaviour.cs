/*
 * A networked giftbox whose boxing glove punches while isPunching is set. Start reads the owner
 * name from the instantiation data, except in AI mode. Update enables the glove collider, moves
 * the glove left and counts down punchTime; once that goes below zero it ends the punch and puts
 * the glove back at local x 0. OnPhotonSerializeView sends position, rotation and the punch flag
 * from the owner. Receivers store the pose in realPos/realRot and take the flag.
 */
using UnityEngine;

public class GiftboxBehaviour : Photon.MonoBehaviour
{

    public bool isPunching;
    public GameObject boxingGlove;
    public Vector3 realPos = Vector3.zero;
    public Quaternion realRot = Quaternion.identity;
    public float punchTime = 1f;
    public string ownerName = string.Empty;

    // Use this for initialization
    void Start()
    {
        if (!StaticInfo.gameMode.Equals("AI"))
        {
            if (this.gameObject.GetPhotonView() != null)
            {
                // The first instantiation-data item must be a string, or the cast throws.
                ownerName = (string)this.gameObject.GetPhotonView().instantiationData[0];
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (isPunching == true)
        {
            boxingGlove.GetComponent<BoxCollider2D>().enabled = true;
            punchTime -= Time.deltaTime;
            // Translate moves in local space at 10 units per second, so a 1-second punch carries
            // the glove about 10 units.
            boxingGlove.transform.Translate(Vector3.left * 10f * Time.deltaTime);
            if (punchTime < 0f)
            {
                isPunching = false;
                boxingGlove.transform.localPosition = new Vector3(0f, boxingGlove.transform.localPosition.y, boxingGlove.transform.localPosition.z);
            }
        }
    }

    public void OnPhotonSerializeView(PhotonStream ps, PhotonMessageInfo pInfo)
    {
        if (ps.isWriting == true)
        {
            // We own this object: send the others our data
            ps.SendNext(this.transform.position);
            ps.SendNext(this.transform.rotation);
            // The receiving branch must read values in this same order: position, rotation, flag.
            ps.SendNext(isPunching);
        }
        else
        {
            // Network object, receive data
            this.realPos = (Vector3)ps.ReceiveNext();
            this.realRot = (Quaternion)ps.ReceiveNext();
            isPunching = (bool)ps.ReceiveNext();
            if (!isPunching)
            {
                // When a remote copy sees the punch end, its glove snaps to a fixed local rest
                // position.
                boxingGlove.transform.localPosition = new Vector3(0f, -0.03f, 0f);
            }
        }
    }

    public void OnCollisionEnter2D(Collision2D col)
    {
    }
}
