/*
 * A bubble that spins, blinks its child, and pops after seven seconds or when it touches a
 * collider on layer 17. Before destroying itself, it calls BubbleBreak on its parent's controller.
 * In networked modes, remote copies attach to the owner's "BubbleMark", and only the owning client
 * counts down, pops and destroys it through PhotonNetwork. In "AI" mode, it uses
 * PlayerAIController and a local Destroy instead.
 */
using UnityEngine;


public class BubbleBehaviour : Photon.MonoBehaviour
{
    public float autoDestroyDelay;
    public Transform child;
    public float flashDelay = 0f;

    public Vector3 realPos = Vector3.zero;
    public Quaternion realRot = Quaternion.identity;

    public string ownerName = string.Empty;

    void Start()
    {
        // Start sets this to 7 seconds, replacing any value from the Inspector.
        autoDestroyDelay = 7f;
        
        if( !StaticInfo.gameMode.Equals("AI")) {
            if( Extensions.GetPhotonView(this.gameObject) != null ) {
                ownerName = (string) Extensions.GetPhotonView(this.gameObject).instantiationData[0];
            }

            if( !photonView.isMine ) {
                this.transform.parent = GameObject.Find( ownerName ).transform.Find("BubbleMark");
                this.transform.localPosition = Vector3.zero;
            }
        }
    }

    void Update()
    {
        this.transform.Rotate( Vector2.right * 5f * Time.deltaTime );

        //flashDelay = 0.1 -> 0.2 -> 0 -> 0.1 -> 0.2 -> .... Loop.
        flashDelay += Time.deltaTime;

        // The child is hidden once the timer passes 0.1 seconds, and shown again with the timer
        // reset once it passes 0.2 seconds, so it blinks on a cycle of about 0.2 seconds.
        if( flashDelay > 0.1f) { child.gameObject.SetActive(false); }
        if( flashDelay > 0.2f) { flashDelay = 0f; child.gameObject.SetActive(true); }

        if( !StaticInfo.gameMode.Equals("AI")) {
            if (photonView.isMine) {
                autoDestroyDelay -= Time.deltaTime;
                if( autoDestroyDelay < 0 ) {
                    // The parent must carry a PlayerController, and BubbleBreak runs before the
                    // network destroy.
                    this.transform.parent.GetComponent<PlayerController>().BubbleBreak();
                    PhotonNetwork.Destroy( this.gameObject );
                }
            }
        }
        else {
            autoDestroyDelay -= Time.deltaTime;
            if( autoDestroyDelay < 0 ) {
                this.transform.parent.GetComponent<PlayerAIController>().BubbleBreak();
                Destroy(this.gameObject);
            }
        }
    }

    public void OnPhotonSerializeView(PhotonStream ps, PhotonMessageInfo pInfo)
    {
    }

    public void OnTriggerEnter2D(Collider2D col)
    {
        if( !StaticInfo.gameMode.Equals("AI")) {
            if (photonView.isMine) {
                // Only the owning client reacts to collisions here, so remote copies never break
                // the bubble themselves.
                if( col.gameObject.layer.Equals( 17 ) ){
                    base.transform.parent.GetComponent<PlayerController>().BubbleBreak();
                    PhotonNetwork.Destroy( this.gameObject );
                }
            }
        }
        else {
            if( col.gameObject.layer.Equals( 17 ) ){
                base.transform.parent.GetComponent<PlayerAIController>().BubbleBreak();
                Destroy(this.gameObject);
            }
        }
    }
}
