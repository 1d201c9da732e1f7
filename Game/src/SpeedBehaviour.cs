/*
 * A 5-second speed effect. Outside AI and GUIDE modes, Start reads the owner name. Copies on other
 * clients attach themselves under the owner's "SpeedMark" child at zero offset. Update counts down
 * for the lifetime. Only AI mode destroys the object locally. GUIDE mode still takes the network
 * branch in Update, so the object is removed only if photonView.isMine.
 */
using UnityEngine;

public class SpeedBehaviour : Photon.MonoBehaviour
{

    public Vector3 realPos = Vector3.zero;
    public Quaternion realRot = Quaternion.identity;
    public float countDown = 5f;
    public string ownerName = string.Empty;

    // Use this for initialization
    void Start()
    {
        if (!StaticInfo.gameMode.Equals("AI") && !StaticInfo.gameMode.Equals("GUIDE"))
        {
            if (this.gameObject.GetPhotonView() != null)
            {
                try
                {
                    // If reading the name throws, the message is logged and ownerName keeps its
                    // empty default.
                    ownerName = (string)this.gameObject.GetPhotonView().instantiationData[0];
                }
                catch (System.Exception e)
                {
                    Debug.Log(e.Message);
                }
            }
            if (!photonView.isMine)
            {
                // Needs a live GameObject named ownerName that has a "SpeedMark" child.
                this.transform.parent = GameObject.Find(ownerName).transform.Find("SpeedMark");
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
                // Only the owner removes the object, and it is removed across all clients.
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
