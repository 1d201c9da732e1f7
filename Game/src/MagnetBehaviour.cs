/*
 * A timed magnet effect that removes itself after countDown seconds. Outside AI mode, Start reads
 * the owner name. Copies on other clients attach themselves under the owner's "MagnetMark" child
 * at zero offset, so the effect follows that player. Once the timer runs out, the owner destroys
 * it over the network; in AI mode it is destroyed locally.
 */
using UnityEngine;

public class MagnetBehaviour : Photon.MonoBehaviour
{

    public Vector3 realPos = Vector3.zero;
    public Quaternion realRot = Quaternion.identity;
    public float countDown = 1f;
    public string ownerName = string.Empty;

    // Use this for initialization
    void Start()
    {
        if (!StaticInfo.gameMode.Equals("AI"))
        {
            if (this.gameObject.GetPhotonView() != null)
            {
                ownerName = (string)this.gameObject.GetPhotonView().instantiationData[0];
            }
            if (!photonView.isMine)
            {
                // The owner's GameObject must exist and be named exactly ownerName, with a
                // "MagnetMark" child, or this throws.
                this.transform.parent = GameObject.Find(ownerName).transform.Find("MagnetMark");
                this.transform.localPosition = Vector3.zero;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        countDown -= Time.deltaTime;
        if (countDown < 0f)
        {
            if (!StaticInfo.gameMode.Equals("AI"))
            {
                // Only the owner calls PhotonNetwork.Destroy, which removes the object on every
                // client.
                if (photonView.isMine) PhotonNetwork.Destroy(this.gameObject);
            }
            else
            {
                Destroy(this.gameObject);
            }
        }
    }

    public void OnPhotonSerializeView(PhotonStream ps, PhotonMessageInfo pInfo)
    {
    }
}
