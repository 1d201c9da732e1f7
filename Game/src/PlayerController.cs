/*
 * Drives one racer in a Photon race. The owning client moves its racer right every frame and turns
 * ground contacts, trigger hits and the jump button into AnimationState changes. It also publishes
 * the racer's finish time. Remote copies only replay their animState as an animation clip. Update,
 * the trigger handlers and the coroutines share animState, isInvincible, isPausing and
 * isTouchingWall. A death runs a trap case or HitByThunder, then Dying, then Revive; reaching the
 * Flag runs CheckForRank, then CheckGameState, then GameManager.CheckGameState.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerController : Photon.MonoBehaviour
{
    /// <summary>
    /// These states choose the animation clip and also gate movement, input and damage. isDying
    /// blocks nearly all owner-side logic until Revive sets isRunning again.
    /// </summary>
    public enum AnimationState { isIdle, isRunning, isJumping, isDying, isTakingOff, isLaunching }
    public Rigidbody2D rb2d;
    public CircleCollider2D bc2d;
    /// <summary>
    /// isPausing stops all owner-side work in Update, and the Flag sets it for the rest of the
    /// race. isTouchingWall only stops the forward translation.
    /// </summary>
    public bool isPausing, isInvincible, isGameEnd, isFinished, setDefaultSkin, isTouchingWall, isFalling;
    public int rank, winEarned, leageEarned, goldEarned;
    public Vector3 destination = Vector3.zero;
    /// <summary>
    /// speed multiplies forward motion: 1 is normal and 1.5 is a boost timed by speedUpDelay.
    /// jumpCache counts seconds since the last jump press, so a press less than 0.1 s before
    /// landing still becomes a jump in Grounding.
    /// </summary>
    public float speed = 1f, jumpCache = 1000f;

    public GameManager gm;
    public AnimationState animState;
    public PhotonPlayer owner;
    public PlayerSkinDisplayer psd;
    public Shader normalShader;
    public AudioSource aSource;

    /// <summary>
    /// mBoxDelay counts down every owner frame, and it must be below zero before an MBox trigger is
    /// accepted.
    /// </summary>
    public float raceTime, speedUpDelay, mBoxDelay;

    // Use this for initialization
    void Start()
    {
        // Instances that appear in these two scenes are destroyed at once, so none of the race
        // setup below runs there.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("PWF") || UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("LobbyAlt"))
        {
            Destroy(gameObject);
            return;
        }
        // The strings are compared exactly. Only "NO" mutes; any other value, including the empty
        // string GetString returns for a missing key, leaves the volume unchanged.
        if (PlayerPrefs.GetString("Music").Equals("NO"))
        {
            Camera.main.GetComponent<AudioSource>().volume = 0;
        }
        if (PlayerPrefs.GetString("SFX").Equals("NO"))
        {
            aSource.volume = 0;
        }
        if (photonView.isMine)
        {
            Camera.main.GetComponent<AudioSource>().loop = true;
            // Random.Range with int arguments excludes its maximum, so the key is one of BG1 to
            // BG4.
            Camera.main.GetComponent<AudioSource>().clip = StaticInfo.clipDict["BG" + UnityEngine.Random.Range(1, 5)];
            Camera.main.GetComponent<AudioSource>().Play();
        }

        // For the first 4 seconds the collider and body keep whatever settings the object already
        // has; DeActivePhysic then sets them per ownership.
        StartCoroutine(DeActivePhysic());

        animState = AnimationState.isIdle;
        // The GameManager is found by object name. Remote Update and every later gm call depend on
        // an object named Manager being present.
        gm = GameObject.Find("Manager").GetComponent<GameManager>();

        if (photonView.isMine)
        {
            Camera.main.GetComponent<CameraMovement>().player = this.gameObject;
            StartCoroutine(UnStuck());
		}
        PlayAnimation("Idle", PhotonNetwork.player);
        // sharedMaterial changes the material asset shared by every renderer that uses it. The
        // later shader swaps write to .material, which is this renderer's own instance.
        transform.Find("_Normal").GetComponent<MeshRenderer>().sharedMaterial.shader = normalShader;
    }

    /// <summary>
    /// After 1 s it marks the default skin as ready. After 4 s in total it makes the owner a solid
    /// dynamic body and every remote copy a kinematic trigger, so remote copies are not moved by
    /// physics and only report overlaps.
    /// </summary>
    public IEnumerator DeActivePhysic()
    {
        yield return new WaitForSeconds(1f);
        setDefaultSkin = true;
        yield return new WaitForSeconds(3f);
        if (photonView.isMine)
        {
            bc2d.isTrigger = false;
            rb2d.isKinematic = false;
        }
        else
        {
            bc2d.isTrigger = true;
            rb2d.isKinematic = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Only the owner simulates. Remote copies take the else branch and, once the game has
        // started, only play the clip that matches their animState.
        if (!isPausing && photonView.isMine)
        {
            if (!animState.Equals(AnimationState.isDying))
            {
                InputController();

                // This counts up from the reset in JumpBTN, and Grounding reads it to buffer an
                // early press.
                jumpCache += Time.deltaTime;
                switch (animState)
                {
                    case AnimationState.isJumping:
                    case AnimationState.isTakingOff:
                    case AnimationState.isLaunching:
                        PlayAnimation("Jump", PhotonNetwork.player);
                        break;
                    case AnimationState.isRunning:
                        isFalling = false;
                        PlayAnimation("Run", PhotonNetwork.player);
                        break;
                    case AnimationState.isIdle:
                        PlayAnimation("Idle", PhotonNetwork.player);
                        break;
                }




                // Forward speed is 12 units per second times speed, so 18 units/s at speed 1.5.
                // While launching, the cannon force alone moves the racer, and wall contact halts
                // it.
                if (!animState.Equals(AnimationState.isLaunching) && !isTouchingWall)
                {
                    transform.Translate(Vector2.right * 12 * speed * Time.deltaTime);
                }

                // An exact float comparison with 1.5 identifies the boost. Once the delay drops
                // below zero, speed returns to 1; at any other speed the delay is left untouched.
                if (speed.Equals(1.5f) && speedUpDelay > 0)
                {
                    speedUpDelay -= Time.deltaTime;
                    if (speedUpDelay < 0)
                    {
                        speed = 1f;
                    }
                }

                // The value keeps falling without a floor, so one second after a pickup the next
                // MBox can be collected.
                mBoxDelay -= Time.deltaTime;
            }
            // The race clock keeps running while the racer is dying. It stops once the Flag sets
            // isGameEnd and isPausing.
            if (!isGameEnd)
            {
                StaticInfo.raceTime += Time.deltaTime;
            }
        }
        else if(!photonView.isMine && gm.isGameStarted)
        {
            switch (animState)
            {
                case AnimationState.isJumping:
                case AnimationState.isTakingOff:
                case AnimationState.isLaunching:
                  PlayAnimation("Jump", owner);
                    break;
                case AnimationState.isRunning:
                    PlayAnimation("Run", owner);
                    break;
                case AnimationState.isIdle:
                    PlayAnimation("Idle", owner);
                    break;
            }
        }
    }

    /// <summary>
    /// StopAllCoroutines also cancels Revive, Invincible, Jump and CannonFire. Then the boost,
    /// velocity and flash shader are reset. UnStuck is restarted for the owner because it was
    /// cancelled too.
    /// </summary>
    public void StopCoroutines()
    {
        StopAllCoroutines();
        if (photonView.isMine) StartCoroutine(UnStuck());
        speed = 1f;
        speedUpDelay = 0;
        rb2d.velocity = Vector2.zero;
        transform.Find("_Normal").GetComponent<MeshRenderer>().material.shader = normalShader;
    }

    /// <summary>
    /// Plays the clip by state name on the skin displayer's animator, and does nothing until psd is
    /// assigned.
    /// </summary>
    public void PlayAnimation(string animation, PhotonPlayer pp)
    {
        if (psd)
        {
            psd._goatAnimator.Play(animation);
        }
    }

    /// <summary>
    /// Sets invincibility first so a second hit during the death cannot count. It then destroys
    /// networked objects named "(Clone)" that sit two levels below the racer, and for the owner
    /// calls gm.RemoveItem and counts a death. The try/catch logs any failure in the destroy loop
    /// so the rest still runs.
    /// </summary>
    public void Dying(PhotonPlayer pp)
    {
        isInvincible = true;
        try
        {
            foreach (Transform playerTransform in transform)
            {
                foreach (Transform playerChild in playerTransform)
                {
                    if (playerChild.name.Contains("(Clone)"))
                    {
                        PhotonNetwork.Destroy(playerChild.gameObject);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }

        if (photonView.isMine)
        {
            gm.RemoveItem();

            StaticInfo.tp_death++;
		}
        // Moves the racer half a unit forward, then plays the SmackWall clip. Revive is started by
        // name and waits 3 s before the racer rises.
        transform.position += new Vector3(0.5f, 0);
        PlayAnimation("SmackWall", pp);
        StartCoroutine("Revive", pp);
    }
    /// <summary>
    /// A child whose name contains BUBBLE in any case but not "Mark" absorbs the strike. Only the
    /// first such child is destroyed, and isInvincible is cleared. Without a bubble, an owner that
    /// is not invincible and not already dying dies.
    /// </summary>
    public void HitByThunder()
    { 
        foreach (Transform bubbleTransform in transform)
        {
            if (bubbleTransform.name.ToUpper().Contains("BUBBLE") && !bubbleTransform.name.Contains("Mark"))
            {
                PhotonNetwork.Destroy(bubbleTransform.gameObject);
                isInvincible = false;
                return;
            }
        }
        // StopCoroutines runs before Dying so that an older Revive or Invincible cannot later
        // clear isInvincible or set isRunning over this new death.
        if (!isInvincible && photonView.isMine && !animState.Equals(AnimationState.isDying))
        {
            StaticInfo.death++;
            StopCoroutines();
            animState = AnimationState.isDying;
            Dying(PhotonNetwork.player);
        }
    }
    /// <summary>
    /// Grants the 2 s flashing invincibility directly, with no bubble check.
    /// </summary>
    public void BubbleBreak()
    {
        StartCoroutine("Invincible");
    }

    /// <summary>
    /// Owner-only watchdog. Once per second it compares the position with the one a second earlier.
    /// If the racer has not moved at all and is not dying, paused or finished, it forces isRunning.
    /// Vector3.Equals compares components exactly, so any tiny drift counts as movement.
    /// </summary>
    public IEnumerator UnStuck()
    {
        while (true)
        {
            Vector3 prevPOS = transform.position;
            yield return new WaitForSeconds(1f);
            if (!animState.Equals(AnimationState.isDying) && !isPausing && !isGameEnd)
            {
                if (transform.position.Equals(prevPOS))
                {
                    isPausing = false;
                    animState = AnimationState.isRunning;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Runs after the Flag. The racer drives forward at 2 × speed units/s for about 3 s, then gets
    /// its rank. The rank is 1 plus the number of room keys "Player-&lt;name&gt;" holding a time
    /// below this player's, skipping its own key. For example, other times of 41.2, 38.0 and 45.5
    /// against an own 40.0 give rank 2.
    /// </summary>
    public IEnumerator CheckForRank()
    {
        // Start forward for 3s
        float delay = 3;
        // Delta time is subtracted every frame, so the drive lasts about 3 seconds at any frame
        // rate.
        while(delay > 0)
        {
            delay -= Time.deltaTime;
            transform.Translate(Vector2.right * 2 * speed * Time.deltaTime);
            yield return null;
        }


        rank = 1;
        foreach (string key in PhotonNetwork.room.CustomProperties.Keys)
        {
            // float.Parse uses the current culture and throws on a non-numeric value. A throw
            // would end this coroutine before any result is shown.
            if (key.Contains("Player-") && float.Parse(PhotonNetwork.room.CustomProperties[key].ToString()) < StaticInfo.raceTime && !key.Split('-')[1].Equals(StaticInfo.playerName))
            {
                rank++;
            }
        }


        ExitGames.Client.Photon.Hashtable rankProps = new ExitGames.Client.Photon.Hashtable();

        // Each rank sets its rewards, the QUICKPLAY result texts, a pedestal slot as destination
        // and the Rank player property. A rank above 4 matches no case, so the rewards and
        // destination keep their earlier values.
        switch (rank)
        {
            case 1:
                goldEarned = 30;
                leageEarned = 30;
                // Only first place adds a win.
                winEarned = 1;
                if (StaticInfo.gameMode.Equals("QUICKPLAY"))
                {
                    gm.canvasInGame.transform.Find("ResultPanel").Find("SummaryGold").Find("Text").GetComponent<Text>().text = "+" + goldEarned;
                    gm.canvasInGame.transform.Find("ResultPanel").Find("SummaryLeague").Find("Text").GetComponent<Text>().text = "+30";
                }

                destination = GameObject.Find("Pedestal").transform.Find("1st").position;
                rankProps = new ExitGames.Client.Photon.Hashtable();
                rankProps.Add("Rank", 1);
                PhotonNetwork.player.SetCustomProperties(rankProps);
                break;
            case 2:
                goldEarned = 20;
                leageEarned = 15;
                if (StaticInfo.gameMode.Equals("QUICKPLAY"))
                {
                    gm.canvasInGame.transform.Find("ResultPanel").Find("SummaryGold").Find("Text").GetComponent<Text>().text = "+" + goldEarned;
                    gm.canvasInGame.transform.Find("ResultPanel").Find("SummaryLeague").Find("Text").GetComponent<Text>().text = "+15";
                }
                destination = GameObject.Find("Pedestal").transform.Find("2nd").position;
                rankProps = new ExitGames.Client.Photon.Hashtable();
                rankProps.Add("Rank", 2);
                PhotonNetwork.player.SetCustomProperties(rankProps);
                break;
            case 3:
                goldEarned = 10;
                leageEarned = 5;
                if (StaticInfo.gameMode.Equals("QUICKPLAY"))
                {
                    gm.canvasInGame.transform.Find("ResultPanel").Find("SummaryGold").Find("Text").GetComponent<Text>().text = "+" + goldEarned;
                    gm.canvasInGame.transform.Find("ResultPanel").Find("SummaryLeague").Find("Text").GetComponent<Text>().text = "+05";
                }
                destination = GameObject.Find("Pedestal").transform.Find("3rd").position;

                rankProps = new ExitGames.Client.Photon.Hashtable();
                rankProps.Add("Rank", 3);
                PhotonNetwork.player.SetCustomProperties(rankProps);

                break;
            case 4:
                goldEarned = 5;
                if (StaticInfo.gameMode.Equals("QUICKPLAY"))
                {
                    // Gold below 10 is padded with a zero, so 5 shows as "+05". The league text
                    // for this rank is fixed at "+00".
                    gm.canvasInGame.transform.Find("ResultPanel").Find("SummaryGold").Find("Text").GetComponent<Text>().text = "+" + (goldEarned > 9 ? string.Empty : "0") + goldEarned;
                    gm.canvasInGame.transform.Find("ResultPanel").Find("SummaryLeague").Find("Text").GetComponent<Text>().text = "+00";
                }

                destination = GameObject.Find("Pedestal").transform.Find("4th").position;
                rankProps = new ExitGames.Client.Photon.Hashtable();
                rankProps.Add("Rank", 4);
                PhotonNetwork.player.SetCustomProperties(rankProps);
                break;
        }
        // The time is shown with two decimals, so 40 becomes "40.00". Deaths and kills below 10
        // get a leading zero, so 3 becomes "03".
        gm.canvasInGame.transform.Find("ResultPanel").Find("SummaryTime").Find("Text").GetComponent<Text>().text = StaticInfo.raceTime.ToString("0.00") + string.Empty;

        gm.canvasInGame.transform.Find("ResultPanel").Find("SummaryDeath").Find("Text").GetComponent<Text>().text = (StaticInfo.tp_death > 9 ? string.Empty : "0") + StaticInfo.tp_death; ;
        gm.canvasInGame.transform.Find("ResultPanel").Find("SummaryKill").Find("Text").GetComponent<Text>().text = (StaticInfo.tp_kill > 9 ? string.Empty : "0") + StaticInfo.tp_kill;


        gm.canvasInGame.transform.Find("ResultPanel").gameObject.SetActive(true);
        // Every client, relayed through the server, runs the SetRankBar command for this player.
        gm.GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.AllViaServer, "SetRankBar", PhotonNetwork.player);
        gm.canvasInGame.transform.Find("ReplayBTN").gameObject.SetActive(true);

        StaticInfo.tp_match_played++;
        // Next the racer is moved onto its pedestal, and GameManager checks whether the game has
        // ended.
        StartCoroutine(CheckGameState());
    }

    /// <summary>
    /// CannonTrigger starts this after it has made the racer kinematic and centred it in the
    /// cannon. It destroys the "(Clone)" children as Dying does, waits 0.3 s, turns physics back on
    /// and pushes the racer along the angle of go's parent.
    /// </summary>
    public IEnumerator CannonFire(GameObject go)
    {
        try
        {
            foreach (Transform playerTransform in transform)
            {
                foreach (Transform playerChild in playerTransform)
                {
                    if (playerChild.name.Contains("(Clone)"))
                    {
                        PhotonNetwork.Destroy(playerChild.gameObject);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }
        yield return new WaitForSeconds(0.3f);

        transform.localEulerAngles = new Vector3(0, 0, 0);
        rb2d.isKinematic = false;
        aSource.PlayOneShot(StaticInfo.clipDict["Fire"]);
        aSource.PlayOneShot(StaticInfo.clipDict["Cannon"]);
        // The parent's z rotation is turned from degrees into a unit direction; 45° gives about
        // (0.707, 0.707). That direction is scaled by a random int force from 4500 to 5499.
        rb2d.AddForce(new Vector2(Mathf.Cos(go.transform.parent.localEulerAngles.z * (Mathf.PI / 180)), Mathf.Sin(go.transform.parent.localEulerAngles.z * (Mathf.PI / 180))) * Random.Range(4500, 5500));

        float scale = 0.3f;
        animState = AnimationState.isJumping;
        PlayAnimation("Jump", PhotonNetwork.player);

        // The skin grows from the 0.3 scale that CannonTrigger set up to full size over about 0.7
        // s. The last frame can stop just under 1, so the scale is then set to exactly 1.
        while (scale <= 1)
        {
            transform.Find("_Normal").localScale = new Vector3(scale, scale, 1);
            scale += Time.deltaTime;
            yield return null;
        }
        transform.Find("_Normal").localScale = new Vector3(1, 1, 1);
    }

    /// <summary>
    /// The racer stays invincible through a 3 s wait, then rises one unit and resumes running. It
    /// flashes for another 2 s before damage applies again.
    /// </summary>
    public IEnumerator Revive(PhotonPlayer pp)
    {
        isInvincible = true;
        yield return new WaitForSeconds(3);

        transform.position += new Vector3(0, 1);
        animState = AnimationState.isRunning;
        float flashDelay = 2f;
        bool isRed = true;
        // About twenty steps of 0.1 s alternate the two shaders. The line after the loop restores
        // the first shader whichever phase the loop ended on.
        while (flashDelay > 0)
        {
            flashDelay -= 0.1f;
            if (isRed)
            {
                transform.Find("_Normal").GetComponent<MeshRenderer>().material.shader = Shader.Find("tk2d/Blend2TexVertexColor");

            }
            else
            {
                transform.Find("_Normal").GetComponent<MeshRenderer>().material.shader = Shader.Find("Particles/Additive");

            }
            yield return new WaitForSeconds(0.1f);
            isRed = !isRed;
        }
        transform.Find("_Normal").GetComponent<MeshRenderer>().material.shader = Shader.Find("tk2d/Blend2TexVertexColor");
        isInvincible = false;
    }
    /// <summary>
    /// Same 2 s flash as the end of Revive, without the wait or the lift. It runs after a bubble
    /// pops and during a cannon launch.
    /// </summary>
    public IEnumerator Invincible()
    {
        isInvincible = true;
        float flashDelay = 2f;
        bool isRed = true;
        while (flashDelay > 0)
        {
            flashDelay -= 0.1f;
            if (isRed)
            {
                transform.Find("_Normal").GetComponent<MeshRenderer>().material.shader = Shader.Find("tk2d/Blend2TexVertexColor");

            }
            else
            {
                transform.Find("_Normal").GetComponent<MeshRenderer>().material.shader = Shader.Find("Particles/Additive");

            }
            yield return new WaitForSeconds(0.1f);
            isRed = !isRed;
        }
        transform.Find("_Normal").GetComponent<MeshRenderer>().material.shader = Shader.Find("tk2d/Blend2TexVertexColor");
        isInvincible = false;
    }

    /// <summary>
    /// Applies an upward force of 2300 in one frame, holds for up to 0.4 s while the racer stays in
    /// isJumping, then applies a downward force of 1400. If landing or death changes the state
    /// sooner, the downward force comes at that moment.
    /// </summary>
    public IEnumerator Jump()
    {
        PlayAnimation("Jump", PhotonNetwork.player);
        aSource.PlayOneShot(StaticInfo.clipDict["Jump"]);
        float jumpDelay = 0.4f;
        rb2d.AddForce(Vector3.up * 2300);
        while (jumpDelay > 0 && animState.Equals(AnimationState.isJumping))
        {
            jumpDelay -= Time.deltaTime;
            yield return null;
        }
        rb2d.AddForce(-Vector3.up * 1400);

        yield return null;
    }
    /// <summary>
    /// Turns off the GroundDetection child before placing the racer 2 units above its pedestal slot
    /// after 0.1 s. The racer is left idle when GameManager takes over.
    /// </summary>
    public IEnumerator CheckGameState()
    {
        transform.Find("GroundDetection").gameObject.SetActive(false);
        yield return new WaitForSeconds(0.1f);
        transform.position = destination + new Vector3(0, 2);
        animState = AnimationState.isIdle;
        PlayAnimation("Idle", PhotonNetwork.player);
        gm.CheckGameState();
    }
    /// <summary>
    /// gameObject.name is used as the other player's nickname. The FriendRequest command goes only
    /// to the first player with that name. Any request between the two names in either direction is
    /// deleted, then one new row is inserted with status 'NO', with both names passed as query
    /// parameters.
    /// </summary>
    public void AddFriend()
    {
        foreach (PhotonPlayer pp in PhotonNetwork.playerList)
        {
            if (pp.NickName.Equals(gameObject.name))
            {
                gm.GetComponent<PhotonView>().RPC("ServerCommand", pp, "FriendRequest", PhotonNetwork.player);
                break;
            }
        }
        transform.Find("RankBar").gameObject.SetActive(false);
        GameObject.Find("Manager").GetComponent<GameManager>().canvasInGame.transform.Find("AddFriendNotification").gameObject.SetActive(true);

        string sender = StaticInfo.playerName;
        string receiver = gameObject.name;
        string query = "delete from playerFriend where _sender =@sender and _receiver =@receiver;";
        query += "delete from playerFriend where _receiver =@sender and _sender =@receiver;";
        query += "insert into playerFriend (_sender,_receiver,_status) values (@sender,@receiver,'NO')";

        gm.ExecuteQuery(query, "@sender", sender, "@receiver", receiver);
    }

    /// <summary>
    /// Landing handler. A jump press less than 0.1 s old becomes an immediate new jump. Otherwise
    /// the racer runs and its velocity is zeroed so fall speed does not carry into the run. Idle,
    /// launching and dying racers are ignored, as is everything before the game starts.
    /// </summary>
    public void Grounding()
    {
        if (!animState.Equals(AnimationState.isDying) && !animState.Equals(AnimationState.isIdle) && !animState.Equals(AnimationState.isLaunching) && !animState.Equals(AnimationState.isDying) && gm.isGameStarted)
        {
            if (jumpCache < 0.1f)
            {
                jumpCache = 0;
                animState = AnimationState.isJumping;
                StartCoroutine("Jump");
                Debug.Log("JUMP HERE");
            }
            else
            {
                animState = AnimationState.isRunning;
                rb2d.velocity = Vector2.zero;
                isFalling = false;
            }
        }
    }
    /// <summary>
    /// Leaving the ground enters isJumping. isFalling is set only when the racer was not already
    /// jumping, which separates walking off an edge from a jump.
    /// </summary>
    public void OffGround()
    {
        if (!animState.Equals(AnimationState.isTakingOff) && !animState.Equals(AnimationState.isLaunching) && !animState.Equals(AnimationState.isDying) && gm.isGameStarted)
        {
            if (!animState.Equals(AnimationState.isJumping))
                isFalling = true;
            animState = AnimationState.isJumping;
            PlayAnimation("Jump", PhotonNetwork.player);
        }
    }

    /// <summary>
    /// Triggers are handled only on the owner and are ignored after finishing. The switch matches
    /// the exact name of the touched object. The Wall tag check afterwards runs for every name,
    /// unless a bubble case has already returned.
    /// </summary>
    public void OnTriggerEnter2D(Collider2D col)
    {
        if (photonView.isMine)
        {
            if (isGameEnd || isFinished)
            {
                return;
            }
            switch (col.gameObject.name)
            {
                case "Flag":
                    {

                        // Finishing stops owner logic. It stores the time as a player property and
                        // as the room entry "Player-<name>", which CheckForRank reads on every
                        // client.
                        isFinished = true;
                        isGameEnd = true;
                        isPausing = true;
                        ExitGames.Client.Photon.Hashtable raceTimeProps = new ExitGames.Client.Photon.Hashtable();
                        raceTimeProps.Add("RaceTime", StaticInfo.raceTime);
                        raceTimeProps.Add("Status", "Playing");
						PhotonNetwork.player.SetCustomProperties(raceTimeProps);
                        // The same table is reused for the room call, so it is cleared first and
                        // then sends only the room key.
                        raceTimeProps.Clear();
                        raceTimeProps.Add("Player-" + StaticInfo.playerName, StaticInfo.raceTime);
                        PhotonNetwork.room.SetCustomProperties(raceTimeProps);

                        if(PlayerPrefs.GetString("SFX").Equals("ON"))
                        {
                            aSource.PlayOneShot(StaticInfo.clipDict["Cannon"]);
                        }

                        Camera.main.GetComponent<CameraMovement>().pedestal = GameObject.Find("Pedestal");
                        GameObject.Find("Manager").GetComponent<GameManager>().canvasInGame.transform.Find("ShareBTN").gameObject.SetActive(true);
                        StartCoroutine(CheckForRank());
                        break;

                    }

                case "SawDetection":
                    // A bubble child absorbs the saw: it is destroyed and 2 s of invincibility
                    // begin. The early return also skips the Wall tag check.
                    foreach (Transform bubbleTransform in transform)
                    {
                        if (bubbleTransform.name.ToUpper().Contains("BUBBLE") && !bubbleTransform.name.Contains("Mark"))
                        {
                            PhotonNetwork.Destroy(bubbleTransform.gameObject);
                            StartCoroutine("Invincible");
                            isInvincible = true;
                            return;
                        }
                    }
                    if (!animState.Equals(AnimationState.isDying) && !isInvincible)
                    {
                        StaticInfo.death++;
                        animState = AnimationState.isDying;
                        if(PlayerPrefs.GetString("SFX").Equals("ON"))
                        {
                            aSource.PlayOneShot(StaticInfo.clipDict["Splat"]);
                            aSource.PlayOneShot(StaticInfo.clipDict["Die"]);
                        }
                        PhotonNetwork.Instantiate("TrollItems/Bam", transform.Find("Bam").position, Quaternion.identity, 0);
                        // The kill is credited to the ownerName on the SawBehaviour of the
                        // trigger's parent.
                        gm.GetKillBroadCast(col.gameObject.transform.parent.GetComponent<SawBehaviour>().ownerName);
                        Dying(PhotonNetwork.player);
                    }
                    break;
                case "GiftBoxDetection":
                    // Touching the box's detection area sets its punchTime to 2 and starts its
                    // punch.
                    col.gameObject.transform.parent.GetComponent<GiftboxBehaviour>().punchTime = 2;
                    col.gameObject.transform.parent.GetComponent<GiftboxBehaviour>().isPunching = true;
                    break;

                case "BoxingGlove":
                    foreach (Transform bubbleTransform in transform)
                    {
                        if (bubbleTransform.name.ToUpper().Contains("BUBBLE") && !bubbleTransform.name.Contains("Mark"))
                        {
                            PhotonNetwork.Destroy(bubbleTransform.gameObject);
                            StartCoroutine("Invincible");
                            isInvincible = true;
                            return;
                        }
                    }
                    if (!animState.Equals(AnimationState.isDying) && !isInvincible)
                    {
                        StaticInfo.death++;
                        animState = AnimationState.isDying;
                        // These sounds do not check the SFX preference, so muting here relies only
                        // on the volume set in Start.
                        aSource.PlayOneShot(StaticInfo.clipDict["Splat"]);
                        aSource.PlayOneShot(StaticInfo.clipDict["Die"]);
                        col.transform.parent.GetComponent<GiftboxBehaviour>().punchTime = -1;
                        gm.GetKillBroadCast(col.gameObject.transform.parent.GetComponent<GiftboxBehaviour>().ownerName);
                        PhotonNetwork.Instantiate("TrollItems/Bam", transform.Find("Bam").position, Quaternion.identity, 0);
                        Dying(PhotonNetwork.player);
                    }
                    break;
                // Three trap names share one handler. The credited owner is read from a
                // SpikeBehaviour on the trigger's parent.
                case "Spike":
                case "Zoombie":
                case "SpikeDetection":
                    foreach (Transform bubbleTransform in transform)
                    {
                        if (bubbleTransform.name.ToUpper().Contains("BUBBLE") && !bubbleTransform.name.Contains("Mark"))
                        {
                            PhotonNetwork.Destroy(bubbleTransform.gameObject);
                            StartCoroutine("Invincible");
                            isInvincible = true;
                            return;
                        }
                    }
                    if (!isInvincible && !animState.Equals(AnimationState.isDying))
                    {
                        StaticInfo.death++;
                        if(PlayerPrefs.GetString("SFX").Equals("ON"))
                        {
                            aSource.PlayOneShot(StaticInfo.clipDict["Splat"]);
                            aSource.PlayOneShot(StaticInfo.clipDict["Die"]);

                        }
                        animState = AnimationState.isDying;
                        gm.GetKillBroadCast(col.gameObject.transform.parent.GetComponent<SpikeBehaviour>().ownerName);
                        PhotonNetwork.Instantiate("TrollItems/Bam", transform.Find("Bam").position, Quaternion.identity, 0);
                        Dying(PhotonNetwork.player);
                    }
                    break;
                case "SpikeAvoid":
                    // An avoided spike counts only while the racer is in isJumping, which includes
                    // falls set by OffGround.
                    if (animState.Equals(AnimationState.isJumping))
                    {
                        StaticInfo.tp_spike_avoided++;
                    }
                    break;
                case "MBox":
                    // mBoxDelay gives a one-second lockout, so overlapping box triggers grant only
                    // one item.
                    if (mBoxDelay < 0)
                    {
                        mBoxDelay = 1;
                        if(PlayerPrefs.GetString("SFX").Equals("ON"))
                        {
                            aSource.PlayOneShot(StaticInfo.clipDict["MBox"]);
                        }
                        gm.RandomItem();
                        Destroy(col.gameObject);
                    }
                    break;
                case "Ice":
                    // A leftward force pushes against the racer's forward motion.
                    if (!GetComponent<PlayerController>().animState.Equals(PlayerController.AnimationState.isDying))
                    {
                        GetComponent<Rigidbody2D>().AddForce(Vector3.left * 1000);
                    }
                    break;
                // Cancels the running coroutines, then holds the racer kinematic at the cannon's
                // Center, shrunk to 0.3 scale, while invincibility flashes. isLaunching stops
                // Update's forward motion and stops Grounding and OffGround from changing the
                // state until CannonFire sets isJumping.
                case "CannonTrigger":
                    StopCoroutines();
                    isInvincible = true;
                    isFalling = true;
                    rb2d.isKinematic = true;
                    animState = AnimationState.isLaunching;
                    transform.position = col.gameObject.transform.parent.Find("Center").position;
                    transform.Find("_Normal").localScale = new Vector3(0.3f, 0.3f, 1);
                    transform.Find("_Normal").GetComponent<MeshRenderer>().material.shader = normalShader;
                    StartCoroutine("Invincible");
                    StartCoroutine("CannonFire", col.gameObject);

                    break;
            }

            if (col.gameObject.tag.Equals("Wall"))
            {
                isTouchingWall = true;
            }
        }
    }

    /// <summary>
    /// Leaving a Wall lets Update resume forward motion.
    /// </summary>
    public void OnTriggerExit2D(Collider2D col)
    {
        if (photonView.isMine)
        {
            if (col.gameObject.tag.Equals("Wall"))
            {
                isTouchingWall = false;
                Debug.Log("Exit Wall");
            }
        }
    }

    /// <summary>
    /// Wall contact is set again every physics step, because OnTriggerEnter2D can return before
    /// reaching its Wall check. A dying racer skips this.
    /// </summary>
    public void OnTriggerStay2D(Collider2D col)
    {
        if (photonView.isMine)
        {
            if (animState.Equals(AnimationState.isDying))
            {
                return;
            }
            if (col.gameObject.tag.Equals("Wall"))
            {
                isTouchingWall = true;
            }
        }
    }
    /// <summary>
    /// The AFK timer and jumpCache are reset even when no jump starts, so a press in mid-air is
    /// remembered for Grounding. A jump starts at once only from isRunning and before finishing.
    /// </summary>
    public void JumpBTN()
    {
        gm.afkDelay = 30;
        jumpCache = 0;
        if (!isFinished && animState.Equals(AnimationState.isRunning))
        {
            animState = AnimationState.isJumping;
            StartCoroutine("Jump");
        }
    }

    public void InputController()
    {
        
    }
}
