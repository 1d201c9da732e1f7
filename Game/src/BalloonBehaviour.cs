/*
 * In any game mode other than "AI", reads the owner's name from the first Photon instantiation
 * data entry. On copies this client does not own, it attaches the object to that owner's
 * "BalloonMark" child at zero local offset.
 */
using UnityEngine;

public class BalloonBehaviour : Photon.MonoBehaviour
{
    public GameObject target;
    public bool fixedPosition = false;

    public Vector3 realPos = Vector3.zero;
    public Quaternion realRot = Quaternion.identity;

    public string ownerName = string.Empty;

    void Start()
    {
        if( !StaticInfo.gameMode.Equals("AI")) {
            if( Extensions.GetPhotonView(this.gameObject) != null ) {
                // Entry 0 must be a string naming a scene object, because the GameObject.Find
                // below looks it up by that name.
                ownerName = (string) Extensions.GetPhotonView(this.gameObject).instantiationData[0];
            }

            if( !photonView.isMine ) {
                this.transform.parent = GameObject.Find( ownerName ).transform.Find("BalloonMark");
                this.transform.localPosition = Vector3.zero;
            }
        }
    }

    void Update()
    {
    }

    public void OnPhotonSerializeView(PhotonStream ps, PhotonMessageInfo pInfo)
    {
    }
}
