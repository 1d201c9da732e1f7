/*
 * Keeps a networked player object in step between Photon clients. On the owning client, Start
 * turns on dynamic physics and sets the camera to follow the object, and OnPhotonSerializeView
 * writes its state. On other clients the same method reads the values back in the same order into
 * realPosition, realRotation, speed, isSyncAllowed and the PlayerController. Update then eases
 * each remote copy toward realPosition, pushed ahead by ping, while the game is started and not
 * ended. OnPhotonPlayerDisconnected destroys the copy if its owner leaves before the game ends,
 * and otherwise sets isGameEnd, which stops that smoothing.
 */
using UnityEngine;

public class NetworkSync : Photon.MonoBehaviour
{

    /// <summary>
    /// Last position received from the owner, used as the target for smoothing on remote copies.
    /// </summary>
    public Vector3 realPosition = Vector3.zero;
    public Quaternion realRotation;
    public string playerName = string.Empty;
    /// <summary>
    /// Set to the inverse of the owner's isTouchingWall; when false, Update eases toward the raw
    /// realPosition without extrapolation.
    /// </summary>
    public bool isSyncAllowed = true;
    public GameManager gm;
    public bool isGameEnd;
    public bool isGameStart;
    public bool setSkin;
    /// <summary>
    /// Owner's PlayerController speed; it scales both the extrapolation offset and the lerp rate.
    /// </summary>
    public float speed;

    public double lastSyncTime;

    void Start()
    {
        // Only the owning client runs the player with dynamic physics and drives the camera.
        if (photonView.isMine)
        {
            GetComponent<Rigidbody2D>().gravityScale = 1f;
            GetComponent<Rigidbody2D>().isKinematic = false;
            GetComponent<CircleCollider2D>().isTrigger = false;
            this.gameObject.layer = 9;
            Camera.main.GetComponent<CameraMovement>().player = gameObject;
            gm = GameObject.Find("GameObject/Manager").GetComponent<GameManager>();
        }
        else
        {
            if (this.gameObject.GetPhotonView() != null)
            {
                // The first instantiation data entry is cast to string, so that entry must be a
                // string.
                playerName = (string)this.gameObject.GetPhotonView().instantiationData[0];
            }
            // A starting value of 1 lets smoothing move the copy before the first update sets the
            // received speed.
            speed = 1f;

            gm = GameObject.Find("GameObject/Manager").GetComponent<GameManager>();
        }
    }

    void Update()
    {

        if (!photonView.isMine)
        {
            if (!isGameEnd && GameObject.Find("Manager").GetComponent<GameManager>().isGameStarted)
            {
                // Extrapolate the synced position ahead by the ping time.
                float pingInSeconds = PhotonNetwork.GetPing() * 0.001f;
                // PhotonNetwork.GetPing is in milliseconds, so a 100 ms ping gives 0.1 s; running
                // at speed 1 then shifts the target 12 * 1 * 0.1 = 1.2 units along x.
                Vector3 syncEndPosition = this.realPosition;
                if (GetComponent<PlayerController>().animState == PlayerController.AnimationState.isRunning)
                {
                    syncEndPosition += new Vector3(12f * this.speed * pingInSeconds, 0f);
                }
                if (GetComponent<PlayerController>().animState == PlayerController.AnimationState.isJumping)
                {
                    if (GetComponent<PlayerController>().isFalling)
                    {
                        syncEndPosition += new Vector3(12f * this.speed * pingInSeconds, 0f);
                        // While falling, the copy is also moved straight down at 12 units per
                        // second, separately from the lerp.
                        transform.Translate(-Vector2.up * 12 * Time.deltaTime);
                    }
                    else
                    {
                        syncEndPosition += new Vector3(12f * this.speed * pingInSeconds, 0.1f);
                    }
                }
                if (isSyncAllowed)
                {
                    // Lerp factor example: distance 2, deltaTime 0.016, speed 1 gives (12 + 2) *
                    // 0.016 = 0.224, so larger gaps close faster. Vector2.Lerp drops z.
                    transform.position = Vector2.Lerp(transform.position, syncEndPosition, (12f + Vector3.Distance(transform.position, syncEndPosition)) * Time.deltaTime * speed);
                }
                else
                {
                    // The factor is still based on the distance to the extrapolated target, not to
                    // realPosition.
                    transform.position = Vector2.Lerp(transform.position, this.realPosition, (12f + Vector3.Distance(transform.position, syncEndPosition)) * Time.deltaTime * speed);
                }
                if (GetComponent<PlayerController>().animState == PlayerController.AnimationState.isDying)
                {
                    // A dying player gets no extrapolation, so the snap check below uses the exact
                    // received position.
                    syncEndPosition = realPosition;
                }

                // A gap over 5 units is jumped at once instead of smoothed.
                if (Vector3.Distance(transform.position, syncEndPosition) > 5f)
                {
                    transform.position = syncEndPosition;
                }
                transform.rotation = Quaternion.Lerp(transform.rotation, realRotation, Time.deltaTime * 15);
            }
        }
    }

    /// <summary>
    /// Distance along x only: (3,5,0) and (7,-1,0) give 4.
    /// </summary>
    public float Distance(Vector3 pos1, Vector3 pos2)
    {
        pos1 = new Vector3(pos1.x, 0, 0);
        pos2 = new Vector3(pos2.x, 0, 0);
        return Vector3.Distance(pos1, pos2);
    }

    // serialize my own data and pass to (all) other player(!)
    public void OnPhotonSerializeView(PhotonStream ps, PhotonMessageInfo pInfo)
    {
        var characterName = "Mounty";

        // The nine values are read back in the same order and with the same types; changing one
        // side without the other breaks the casts on the reader.
        if (ps.isWriting)
        {
            ps.SendNext(transform.position);
            ps.SendNext(transform.rotation);
            ps.SendNext(GetComponent<PlayerController>().isFalling);
            ps.SendNext(GetComponent<PlayerController>().animState);
            ps.SendNext(GetComponent<PlayerController>().isInvincible);
            // Adding an empty string turns the custom property into a string, and a missing
            // property into an empty string.
            ps.SendNext(PhotonNetwork.player.CustomProperties["Character"] + string.Empty);
            ps.SendNext(GetComponent<PlayerController>().speed);
            // The sign of the scale's x gives the facing direction, applied to both x and y on the
            // reader.
            ps.SendNext(transform.Find("_Normal").localScale.x);
            ps.SendNext(GetComponent<PlayerController>().isTouchingWall);
        }
        else
        {
            // Read.
            GetComponent<PlayerController>().owner = pInfo.sender;
            playerName = pInfo.sender.NickName; // Sync playerName.
            realPosition = (Vector3)ps.ReceiveNext();
            realRotation = (Quaternion)ps.ReceiveNext();
            GetComponent<PlayerController>().isFalling = (bool)ps.ReceiveNext();
            // Held in a temporary so the switch below can run Dying along with setting the state.
            PlayerController.AnimationState tempAnimState = (PlayerController.AnimationState)ps.ReceiveNext();
            GetComponent<PlayerController>().isInvincible = (bool)ps.ReceiveNext();
            characterName = (string)ps.ReceiveNext();
            speed = (float)ps.ReceiveNext();
            float direction = (float)ps.ReceiveNext();
            isSyncAllowed = !(bool)ps.ReceiveNext();

            // Direction
            transform.Find("_Normal").localScale = new Vector3(direction, direction, 1);

            lastSyncTime = pInfo.timestamp;

            if (!gameObject.name.Equals(playerName))
            {
                gameObject.name = playerName;
            }

            // States other than these four leave animState unchanged.
            switch (tempAnimState)
            {
                case PlayerController.AnimationState.isRunning:
                    GetComponent<PlayerController>().animState = PlayerController.AnimationState.isRunning;
                    break;
                case PlayerController.AnimationState.isIdle:
                    GetComponent<PlayerController>().animState = PlayerController.AnimationState.isIdle;
                    break;
                case PlayerController.AnimationState.isJumping:
                    GetComponent<PlayerController>().animState = PlayerController.AnimationState.isJumping;
                    break;
                case PlayerController.AnimationState.isDying:
                    GetComponent<PlayerController>().animState = PlayerController.AnimationState.isDying;
                    // Dying is called on every received update while the owner stays in isDying.
                    GetComponent<PlayerController>().Dying(pInfo.sender);
                    break;
            }
        }
        if (gm == null) return;
        // Runs on both the writing and the reading side, so Idle plays each serialization before
        // the start and after the end of a game.
        if (!gm.isGameStarted && !gm.isGameEnded)
            GetComponent<PlayerController>().PlayAnimation("Idle", pInfo.sender);
    }

    // Destroying Gameobject after the player disconnect.
    public void OnPhotonPlayerDisconnected(PhotonPlayer pp)
    {
        if (photonView.ownerId.Equals(pp.ID))
        {
            // After the game has ended the object is kept, and isGameEnd stops its position
            // smoothing.
            if (!gm.isGameEnded)
            {
                PhotonNetwork.Destroy(gameObject);
                return;
            }
            isGameEnd = true;
        }
    }
}
