/*
 * A static spike that only records who created it; it has no per-frame logic and no synced state.
 * Outside AI mode, the owner name comes from the instantiation data.
 */
using UnityEngine;

public class SpikeBehaviour : Photon.MonoBehaviour
{

    public Vector3 realPos = Vector3.zero;
    public Quaternion realRot = Quaternion.identity;
    public string ownerName = string.Empty;

    // Use this for initialization
    void Start()
    {
        try
        {
            if (!StaticInfo.gameMode.Equals("AI"))
            {
                if (this.gameObject.GetPhotonView() != null)
                {
                    ownerName = (string)this.gameObject.GetPhotonView().instantiationData[0];
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message);
            // Absent or non-string instantiation data makes the owner "#SYSTEM" rather than
            // leaving it empty.
            ownerName = "#SYSTEM";
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnPhotonSerializeView(PhotonStream ps, PhotonMessageInfo pInfo)
    {
    }
}
