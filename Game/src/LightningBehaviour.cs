using UnityEngine;

/// <summary>
/// Lives countDown seconds, then removes itself. Outside AI mode its owner uses PhotonNetwork.Destroy
/// so every client drops it.
/// </summary>
public class LightningBehaviour : Photon.MonoBehaviour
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
                // If there is no instantiation data, the exception is swallowed and ownerName
                // stays empty.
                try
                {
                    ownerName = (string)this.gameObject.GetPhotonView().instantiationData[0];
                }
                catch (System.Exception)
                {
                }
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
