/*
 * Runs the single-player control tutorial. A guide character runs to the right on its own, and
 * named trigger markers in the scene pause it, show a hint with a pulsing hand, and wait for the
 * jump or item button. Start sets up audio, skin and camera, then starts CountDown, which begins
 * the run three seconds later. OnTriggerEnter2D moves the lesson forward by marker name, Delay,
 * Wait and WaitEND are its timed follow-ups, and TryAllItem scripts the item demo against an AI
 * opponent. JumpBTN and TrollBTN handle the buttons and are gated by isJumpDisabled and
 * isItemAllowed; TrollBTN raises isItemUsed, which TryAllItem polls to know the player acted.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class Guide : MonoBehaviour
{
    /// <summary>
    /// Update plays "Jump" for every airborne state, "Run" for isRunning and "Idle" for isIdle;
    /// isDying and zero start no clip, so the last one keeps playing.
    /// </summary>
    public enum AnimationState
    {
        isIdle,
        isRunning,
        isJumping,
        isFlying,
        isJumpingWhileFlying,
        isDying,
        isFalling,
        isTakingOff,
        isLaunching,
        zero
    }

    /// <summary>
    /// isPausing stops the automatic run in Update, and isJumpDisabled makes JumpBTN ignore
    /// presses. Both are true at start, so nothing moves until CountDown finishes.
    /// </summary>
    public bool isPausing = true, isJumpDisabled = true;

    /// <summary>
    /// Pointing-hand hints. Update pulses the scale of all four every frame, and the trigger
    /// handlers switch them on and off for each lesson.
    /// </summary>
    public GameObject handItem, handJump, handSpike, handBox;
    public GameObject guideText, guide, player, enemy;

    public GameObject speedUp, trollBTN;
    public GameObject giftBox;

    public AnimationState animState;
    public Material defaultMat, flashMat;
    public PlayerSkinDisplayer psd;
    public Shader normalShader;
    public AudioSource aSource;
    public Rigidbody2D rb2d;
    public CircleCollider2D bc2d;
    public Animator animator;
    public Vector3 destination;

    /// <summary>
    /// The AI opponent in the item lesson. TryAllItem drives it through its PlayerAIController and
    /// moves it back to targetDefaultPos or to the gift box between demonstrations.
    /// </summary>
    public GameObject target;
    public Sprite blank;
    public float speed = 1;
    /// <summary>
    /// scaleAmount moves by deltaTime in the direction scaleDir and turns around outside the range
    /// 0.9 to 1.1, which gives the hint pulse.
    /// </summary>
    public float scaleAmount;
    public int scaleDir;
    
    public int step;
    /// <summary>
    /// Where TryAllItem puts the opponent back during the spike and gift box demonstration.
    /// </summary>
    public Vector3 targetDefaultPos;
    /// <summary>
    /// Extra hint hands that follow the same pulse but are drawn 1.5 times as wide and 0.6 times as
    /// tall.
    /// </summary>
    public List<GameObject> tutHands;

    /// <summary>
    /// When true, JumpBTN ignores every press.
    /// </summary>
    public bool isFinished = false;
    public bool setDefaultSkin = false;

    /// <summary>
    /// Puts "GUIDE" in the static StaticInfo.shortCut, which keeps its value across the scene load,
    /// and then loads LobbyAlt.
    /// </summary>
    public void Quit()
    {
        StaticInfo.shortCut = "GUIDE";
        SceneManager.LoadScene("LobbyAlt");
    }

    /// <summary>
    /// Reloading the scene runs Start again, so the tutorial starts over from the countdown.
    /// </summary>
    public void Replay()
    {
        SceneManager.LoadScene("Guide");
    }

    void Start()
    {
        // The pulse starts at its midpoint and shrinks first. The hint text stays blank until the
        // intro message further down.
        step = 1;
        scaleAmount = 1;
        scaleDir = -1;
        guideText.GetComponent<Text>().text = string.Empty;
        guideText.SetActive(false);
        aSource = GetComponent<AudioSource>();
        isJumpDisabled = true;
        // A stored value of exactly "OFF" mutes. Any other value, including unset, leaves the
        // volume as is.
        if (PlayerPrefs.GetString("BGM").Equals("OFF")) Camera.main.GetComponent<AudioSource>().volume = 0;
        if (PlayerPrefs.GetString("SFX").Equals("OFF")) aSource.volume = 0;

        // The camera's AudioSource plays the looping music. Random.Range with int bounds leaves
        // out the upper bound, so the clip key is one of BG1 to BG4.
        Camera.main.GetComponent<AudioSource>().loop = true;
        Camera.main.GetComponent<AudioSource>().clip = StaticInfo.clipDict["BG" + Random.Range(1, 5)];
        Camera.main.GetComponent<AudioSource>().Play();

        animState = AnimationState.isIdle;
        bc2d = this.GetComponent<CircleCollider2D>();
        rb2d = this.GetComponent<Rigidbody2D>();
        animator = GetComponent<Animator>();

        // The child "_Normal" holds the skin displayer, the stretcher and the renderer.
        // transform.Find returns null when that child is missing, and each of these lines would
        // then throw.
        psd = transform.Find("_Normal").GetComponent<PlayerSkinDisplayer>();
	    transform.Find("_Normal").GetComponent<PlayerStretcher>().isGuide = true;
        transform.Find("_Normal").GetComponent<PlayerStretcher>().guide = this;

        // psd is assigned just above, and PlayAnimation checks it before it touches the skin's
        // animator.
        psd.Init("Mounty");
        // The camera follows this object, not a networked player.
        Camera.main.GetComponent<CameraMovement>().player = this.gameObject;

        bc2d.isTrigger = false;
        animState = AnimationState.isIdle;
        setDefaultSkin = true;

        // This changes the shader on the shared material, so every renderer that uses the same
        // material also gets it.
        transform.Find("_Normal").GetComponent<MeshRenderer>().sharedMaterial.shader = normalShader;
        guideText.SetActive(true);
        guideText.GetComponent<Text>().text = "YOU ARE NOW IN GUIDE SECTION\n" + "LET'S LEARN BASIC CONTROL";
        guideText.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        // Until CountDown ends, isPausing stays true and animState stays isIdle, so the guide
        // stands still.
        StartCoroutine(CountDown());
    }

    void Update()
    {
        // The checks use the previous frame's value, so the scale can pass the bounds a little.
        // Starting at 1 with scaleDir -1, it falls about one unit per second, turns just under 0.9
        // and climbs to just over 1.1, for a full cycle of about 0.4 seconds.
        if (scaleAmount < 0.9f) scaleDir = 1;
        else if (scaleAmount > 1.1f) scaleDir = -1;

        scaleAmount += Time.deltaTime * scaleDir;
        handItem.transform.localScale = new Vector3(scaleAmount, scaleAmount, 1);
        handJump.transform.localScale = new Vector3(scaleAmount, scaleAmount, 1);
        handSpike.transform.localScale = new Vector3(scaleAmount, scaleAmount, 1);
        handBox.transform.localScale = new Vector3(scaleAmount, scaleAmount, 1);
        foreach (GameObject go in tutHands)
            go.transform.localScale = new Vector3(scaleAmount * 1.5f, scaleAmount * 0.6f, 1);

        // This runs every frame, so the clip always follows animState without any separate
        // trigger.
        switch (animState)
        {
            case AnimationState.isJumping:
            case AnimationState.isFlying:
            case AnimationState.isJumpingWhileFlying:
            case AnimationState.isFalling:
            case AnimationState.isTakingOff:
            case AnimationState.isLaunching:
                PlayAnimation("Jump", PhotonNetwork.player);
                break;
            case AnimationState.isRunning:
                PlayAnimation("Run", PhotonNetwork.player);
                break;
            case AnimationState.isIdle:
                PlayAnimation("Idle", PhotonNetwork.player);
                break;
        }

        // For Pausing Tutorial
        if (!isPausing)
        {
            // Moves 12 units per second along local x at speed 1, or 18 per second while SpeedUp
            // holds speed at 1.5.
            transform.Translate((Vector2)Vector3.right * 12 * speed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Plays the named state on the skin's animator only when psd is set. pp is never read, so this
    /// works the same as the one-argument overload.
    /// </summary>
    public void PlayAnimation(string animation, PhotonPlayer pp)
    {
        if (psd)
            psd._goatAnimator.Play(animation);
    }

    /// <summary>
    /// Raises the run speed by half for five seconds. The effect only shows while isPausing is
    /// false, because Update moves the guide only then.
    /// </summary>
    public IEnumerator SpeedUp()
    {
        speed = 1.5f;
        yield return new WaitForSeconds(5f);
        speed = 1f;
    }

    /// <summary>
    /// Pushes up with a force of 2200 and keeps rising for at most 0.4 seconds while the state
    /// stays isJumping. It then marks the guide as falling and adds a downward force of 1400.
    /// </summary>
    public IEnumerator Jump()
    {
        PlayAnimation("Jump", PhotonNetwork.player);
        aSource.PlayOneShot(StaticInfo.clipDict["Jump"]);

        float jumpDelay = 0.4f;

        rb2d.AddForce((Vector2)(Vector3.up * 2200));

        // Ends early if another method changes the state, for example when Grounding sets
        // isRunning on landing.
        while (jumpDelay > 0 && animState.Equals(AnimationState.isJumping))
        {
            jumpDelay -= Time.deltaTime;
            yield return null;
        }

        isFalling = true;

        rb2d.AddForce((Vector2)(-Vector3.up * 1400));

        yield return null;
    }

    public void PlayAnimation(string animation)
    {
        if (psd)
            psd._goatAnimator.Play(animation);
    }

    /// <summary>
    /// Jump and OffGround set isFalling, and Grounding clears it. TrollBTN sets isItemUsed, and
    /// TryAllItem polls and clears it. isItemAllowed stays false until Wait sets it, so earlier
    /// item presses do nothing.
    /// </summary>
    public bool isFalling, isItemUsed, isItemAllowed;

    /// <summary>
    /// Puts the guide back to running and stops all motion, except while it is dying or launching,
    /// when nothing changes.
    /// </summary>
    public void Grounding()
    {
        if (!animState.Equals(AnimationState.isDying) &&
           !animState.Equals(AnimationState.isLaunching) &&
            !animState.Equals(AnimationState.isDying))
        {
            animState = AnimationState.isRunning;

            isFalling = false;

            // Zeroing the velocity also removes any motion left over from Jump's forces.
            rb2d.velocity = Vector2.zero;
        }
    }

    /// <summary>
    /// Marks the guide as falling and shows the jump clip, unless it is taking off, launching or
    /// dying.
    /// </summary>
    public void OffGround()
    {
        if (!animState.Equals(AnimationState.isTakingOff) && !animState.Equals(AnimationState.isLaunching))
        {
            if (!animState.Equals(AnimationState.isDying))
            {
                isFalling = true;
                PlayAnimation("Jump", PhotonNetwork.player);
            }
        }
    }

    /// <summary>
    /// Markers get renamed when the guide enters them. On leaving a former jump marker ("USED"),
    /// jumping is blocked again; on leaving either renamed marker, its tutorial_hand child is
    /// hidden.
    /// </summary>
    void OnTriggerExit2D(Collider2D col)
    {
        switch (col.gameObject.name)
        {
            case "USED2":
                col.transform.Find("tutorial_hand").gameObject.SetActive(false);
                break;
            case "USED":
                isJumpDisabled = true;
                col.transform.Find("tutorial_hand").gameObject.SetActive(false);
                break;
            default:
                break;
        }
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        // Every case matches the exact object name, so renaming a marker in the scene stops its
        // lesson from running.
        Debug.Log(col.gameObject.name);

        switch (col.gameObject.name)
        {
            // At the finish flag, the run animation stops right away, but the guide keeps moving
            // until WaitEND pauses it half a second later. The replay button and congratulation
            // panel under Canvas are then shown.
            case "Flag":
                aSource.PlayOneShot(StaticInfo.clipDict["Cannon"]);

                animState = AnimationState.isIdle;
                StartCoroutine(WaitEND(0.5f));
                guide.SetActive(true);
                guideText.SetActive(true);
                guideText.GetComponent<Text>().text = "THAT'S ALL YOU NEED TO KNOW ABOUT BASIC CONTROL\n" + "NOW PLAY WITH OTHERS OR PRACTICE WITH BOT";
                GameObject.Find("Canvas").transform.Find("ReplayBTN").gameObject.SetActive(true);
                GameObject.Find("Canvas").transform.Find("Gratz").gameObject.SetActive(true);
                guideText.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
                break;

            // Picking up the box destroys it, puts the SPEED sprite on the item button and keeps
            // jumping blocked. One second later, Wait pauses the run for the speed lesson.
            case "MBox":
                aSource.PlayOneShot(StaticInfo.clipDict["MBox"]);
                Destroy(col.gameObject);
                GameObject.Find("TrollBTN").transform.Find("Image").gameObject.SetActive(true);
                trollBTN.transform.Find("Image").GetComponent<Image>().sprite = StaticInfo.trollItemDict["SPEED"];
                isJumpDisabled = true;
                StartCoroutine(Wait(1.0f));
                break;

            case "Guide-GetItem":
                col.transform.Find("tutorial_hand").gameObject.SetActive(true);
                // After the rename, no enter case matches this marker again, and the exit handler
                // hides its hand.
                col.gameObject.name = "USED2";
                guide.SetActive(true);

                Vector2 pos = GameObject.Find("MBox").transform.position;

                guideText.SetActive(true);
                guideText.GetComponent<Text>().text = "NOW TRY TO GET TROLL ITEMS FROM MYSTERIOUS BOX\n" + "JUMP NOW!";
                handJump.SetActive(true);
                handItem.SetActive(false);

                // Pauses the run and blocks jumping. Delay allows jumping again 0.2 seconds later,
                // so a press inside that window is ignored.
                isPausing = true;
                isJumpDisabled = true;

                guideText.GetComponent<RectTransform>().sizeDelta = Vector2.zero;

                StartCoroutine(Delay());
                break;

            case "Guide-Jump":
                col.transform.Find("tutorial_hand").gameObject.SetActive(true);
                col.gameObject.name = "USED";
                guide.SetActive(true);
                handJump.SetActive(true);
                handItem.SetActive(false);
                guideText.SetActive(true);
                guideText.GetComponent<Text>().text = "NOW PRESS JUMP BUTTON ON THE BOTTOM RIGHT\nTO GET ON A HIGHER SURFACE";
                isPausing = true;
                isJumpDisabled = true;

                guideText.GetComponent<RectTransform>().sizeDelta = Vector2.zero;

                StartCoroutine(Delay());
                break;

            // This marker is not renamed, and the rest of the item lesson is handed to TryAllItem.
            case "Guide-UseItem":
                guide.SetActive(true);
                handItem.SetActive(false);
                handJump.SetActive(false);
                guideText.SetActive(true);
                guideText.GetComponent<Text>().text = "THERE ARE VARIOUS KIND OF TROLL ITEMS\n" + "CAN BE PLACED ON GROUND";
                isPausing = true;
                isJumpDisabled = true;
                StartCoroutine(TryAllItem());
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Scripted item lesson. It first shows the opponent meeting a spike and a gift box on fixed
    /// timers. Then, for saw, lightning, magnet and teleport, it loads the item onto the button,
    /// puts the opponent at the gift box, and waits frame by frame for isItemUsed. TrollBTN sets
    /// that flag only when isItemAllowed is true, and Wait set it after the box pickup. At the end
    /// the run restarts.
    /// </summary>
    public IEnumerator TryAllItem()
    {
        animState = AnimationState.isIdle;
        isItemUsed = false;

        yield return new WaitForSeconds(2f);

        // Before the first button wait the timers add up to 2 + 3 + 5 + 4 + 2 = 16 seconds.
        guideText.GetComponent<Text>().text = "YOU CAN SEE THE SPIKE AHEAD\n" + "JUMP OVER TO AVOID IT";
        target.SetActive(true);
        // The opponent runs by itself during the spike and gift box demonstration. Each later
        // lesson sets its isPausing back to true, so it stands at the gift box.
        target.GetComponent<PlayerAIController>().isPausing = false;
        handSpike.SetActive(true);

        yield return new WaitForSeconds(3f);

        target.transform.position = targetDefaultPos;
        GameObject.Find("SpikeGuide").transform.Find("AIJump").gameObject.SetActive(false);
        handSpike.SetActive(false);
        guideText.GetComponent<Text>().text = "OR ELSE...";

        yield return new WaitForSeconds(5f);
        
        handBox.SetActive(true);
        target.GetComponent<PlayerAIController>().isInvincible = false;
        target.transform.position = targetDefaultPos;
        GameObject.Find("SpikeGuide").gameObject.SetActive(false);
        giftBox.SetActive(true);
        guideText.GetComponent<Text>().text = "SAME AS THE GIFTBOX";

        yield return new WaitForSeconds(4f);

        handBox.SetActive(false);
        giftBox.SetActive(false);

        yield return new WaitForSeconds(2f);

        target.GetComponent<PlayerAIController>().PlayAnimation("Idle", PhotonNetwork.player);
        target.GetComponent<PlayerAIController>().isInvincible = false;
        target.GetComponent<PlayerAIController>().animState = PlayerAIController.AnimationState.isIdle;
        guideText.GetComponent<Text>().text = "NOW TRY TO USE SAW BLADE\n" + "TO ELIMINATE YOUR OPPONENT";
        target.transform.position = giftBox.transform.position;
        target.GetComponent<PlayerAIController>().isPausing = true;
        trollBTN.transform.Find("Image").GetComponent<Image>().sprite = StaticInfo.trollItemDict["SAW"];
        handItem.SetActive(true);

        // Checks once per frame, and only a TrollBTN call that passes the isItemAllowed gate ends
        // this wait.
        while (!isItemUsed)
            yield return null;

        // Cleared before the next lesson, so each wait needs a new press.
        isItemUsed = false;

        yield return new WaitForSeconds(3f);

        target.GetComponent<PlayerAIController>().PlayAnimation("Idle", PhotonNetwork.player);
        giftBox.SetActive(false);
        target.GetComponent<PlayerAIController>().isInvincible = false;
        target.GetComponent<PlayerAIController>().animState = PlayerAIController.AnimationState.isIdle;
        guideText.GetComponent<Text>().text = "NOW TRY TO USE LIGHTNING\n" + "TO ELIMINATE YOUR OPPONENT";
        target.transform.position = giftBox.transform.position;
        target.GetComponent<PlayerAIController>().isPausing = true;
        trollBTN.transform.Find("Image").GetComponent<Image>().sprite = StaticInfo.trollItemDict["LIGHTNING"];
        handItem.SetActive(true);

        while (!isItemUsed)
            yield return null;

        isItemUsed = false;

        yield return new WaitForSeconds(2f);

        target.GetComponent<PlayerAIController>().PlayAnimation("Idle", PhotonNetwork.player);
        giftBox.SetActive(false);
        target.GetComponent<PlayerAIController>().isInvincible = false;
        target.GetComponent<PlayerAIController>().animState = PlayerAIController.AnimationState.isIdle;
        guideText.GetComponent<Text>().text = "NOW TRY TO USE MAGNET\n" + "TO PULL YOUR OPPONENT BACK";
        target.transform.position = giftBox.transform.position;
        target.GetComponent<PlayerAIController>().isPausing = true;
        trollBTN.transform.Find("Image").GetComponent<Image>().sprite = StaticInfo.trollItemDict["MAGNET"];
        handItem.SetActive(true);

        while (!isItemUsed)
            yield return null;

        isItemUsed = false;

        yield return new WaitForSeconds(2f);

        // The bubble is parented to the opponent and the opponent is made invincible, so the
        // lightning this script fires below does not increase StaticInfo.tp_kill.
        GameObject go = Instantiate(Resources.Load<GameObject>("TrollItems/BUBBLE"), target.transform.Find("BubbleMark").position, Quaternion.identity);
        go.transform.SetParent(target.transform, true);

        target.GetComponent<PlayerAIController>().PlayAnimation("Idle", PhotonNetwork.player);
        giftBox.SetActive(false);
        target.GetComponent<PlayerAIController>().isInvincible = true;
        target.GetComponent<PlayerAIController>().animState = PlayerAIController.AnimationState.isIdle;
        guideText.GetComponent<Text>().text = "THE OPPONENT HAS THE BUBBLE\n" + "HE IS INVULNERABLE NOW";
        target.transform.position = giftBox.transform.position;
        target.GetComponent<PlayerAIController>().isPausing = true;

        yield return new WaitForSeconds(2f);

        // Fires the item directly instead of waiting for the player. This also sets isItemUsed,
        // which is why the flag is cleared again before the teleport lesson.
        TrollBTN("LIGHTNING");
        guideText.GetComponent<Text>().text = "THE BUBBLE WILL LAST FOR 5s\n" + "YOU CAN AVOID ALL HARM WITH IT";

        yield return new WaitForSeconds(2f);

        isItemUsed = false;

        target.GetComponent<PlayerAIController>().PlayAnimation("Idle", PhotonNetwork.player);
        giftBox.SetActive(false);
        target.GetComponent<PlayerAIController>().isInvincible = false;
        target.GetComponent<PlayerAIController>().animState = PlayerAIController.AnimationState.isIdle;
        guideText.GetComponent<Text>().text = "NOW TRY TO USE TELEPORT\n" + "TO GET CLOSE TO YOUR OPPONENT";
        target.transform.position = giftBox.transform.position;
        target.GetComponent<PlayerAIController>().isPausing = true;
        trollBTN.transform.Find("Image").GetComponent<Image>().sprite = StaticInfo.trollItemDict["TELE"];
        handItem.SetActive(true);

        while (!isItemUsed)
            yield return null;

        isItemUsed = false;

        // Gives control back: the guide runs again and the hint panel is hidden, so later markers
        // such as Flag can be reached.
        animState = AnimationState.isRunning;
        isPausing = false;
        guide.SetActive(false);
        guideText.GetComponent<Text>().text = string.Empty;
    }

    /// <summary>
    /// Removes the jump block after 0.2 seconds. Callers set isJumpDisabled to true first.
    /// </summary>
    public IEnumerator Delay()
    {
        yield return new WaitForSeconds(0.2f);

        isJumpDisabled = false;
    }

    /// <summary>
    /// After the given time, stops movement and sets the guide to idle. Until then Update keeps
    /// moving it.
    /// </summary>
    public IEnumerator WaitEND(float time)
    {
        yield return new WaitForSeconds(time);
        isPausing = true;
        animState = AnimationState.isIdle;
    }

    /// <summary>
    /// After the delay, pauses the run, shows the speed-up prompt and item hand, and opens the item
    /// button through isItemAllowed. Delay clears isJumpDisabled 0.2 seconds later.
    /// </summary>
    public IEnumerator Wait(float time)
    {
        yield return new WaitForSeconds(time);
        isPausing = true;
        guide.SetActive(true);
        guideText.SetActive(true);
        guideText.GetComponent<Text>().text = "YOU GOT SPEED UP POWER!\n" +
            "USE IT NOW TO BOOST YOUR SPEED!";
        handItem.SetActive(true);
        handJump.SetActive(false);

        isPausing = true;
        isJumpDisabled = true;
        guideText.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        isItemAllowed = true;
        StartCoroutine(Delay());
    }

    /// <summary>
    /// Shows 3, 2 and 1 at one-second steps, starts the run on "START" and hides Announcement one
    /// second later, four seconds in all. GameObject.Find only finds active objects, so
    /// Announcement must be active when this starts.
    /// </summary>
    public IEnumerator CountDown()
    {
        GameObject.Find("Announcement").transform.Find("Text").GetComponent<Text>().text = "GUIDE START IN 3S";

        yield return new WaitForSeconds(1f);

        GameObject.Find("Announcement").transform.Find("Text").GetComponent<Text>().text = "GUIDE START IN 2S";

        yield return new WaitForSeconds(1f);

        GameObject.Find("Announcement").transform.Find("Text").GetComponent<Text>().text = "GUIDE START IN 1S";

        yield return new WaitForSeconds(1f);

        GameObject.Find("Announcement").transform.Find("Text").GetComponent<Text>().text = "START";
        animState = AnimationState.isRunning;
        isPausing = false;

        yield return new WaitForSeconds(1f);

        GameObject.Find("Announcement").gameObject.SetActive(false);
    }

    /// <summary>
    /// Uses one item. Each spawn first tries the prefab named by the player's Photon custom
    /// property for that item under Resources/TrollItems, and on any exception it spawns the
    /// default prefab. On success the button sprite becomes blank.
    /// </summary>
    public void TrollBTN(string item)
    {
        if (!isItemAllowed) return;

        handItem.SetActive(false);

        // Set before the item is even checked, so an unknown or refused item still counts as used
        // for TryAllItem.
        isItemUsed = true;

        // With an empty argument, the item comes from the button sprite's name. Sprites in
        // StaticInfo.trollItemDict must therefore carry the case labels as names, or the call only
        // reaches the default branch's log.
        if (item.Equals(string.Empty))
        {
            item = trollBTN.transform.Find("Image").GetComponent<Image>().sprite.name;
            Debug.Log(item + " : ITEM NAME");
        }

        switch (item)
        {
            case "TELE":
                aSource.PlayOneShot(StaticInfo.clipDict["Item"]);
                aSource.PlayOneShot(StaticInfo.clipDict["Tele"]);

                // Puts the player one unit left of the opponent; for example, an opponent at (30,
                // 2, 0) gives (29, 2, 0).
                player.transform.position = target.transform.position - new Vector3(1, 0, 0);

                trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;

                break;
            case "SAW":
                aSource.PlayOneShot(StaticInfo.clipDict["Item"]);

                try
                    {
                        // Subtracting (6, -3, 0) places the saw 6 units left of and 3 above the
                        // opponent; for example, a target at (20, 0, 0) gives (14, 3, 0).
                        GameObject goo = Instantiate(Resources.Load<GameObject>("TrollItems/" + PhotonNetwork.player.CustomProperties["Saw"]),
                        target.transform.position - new Vector3(6, -3, 0), Quaternion.identity);
                        goo.GetComponent<SawBehaviour>().ownerName = player.name;
                    }
                    catch (System.Exception e)
                    {
                        string exc = e.Message;
                        GameObject goo = Instantiate(Resources.Load<GameObject>("TrollItems/SAW"), target.transform.position - new Vector3(6, -3, 0), Quaternion.identity);
                        goo.GetComponent<SawBehaviour>().ownerName = player.name;
                    }

                    trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;

                break;
            case "GIFTBOX":
                aSource.PlayOneShot(StaticInfo.clipDict["Item"]);
                
                    try
                    {
                        GameObject go = Instantiate(Resources.Load<GameObject>("TrollItems/" + PhotonNetwork.player.CustomProperties["GiftBox"]),
                        player.transform.position - new Vector3(2, -1, 0), Quaternion.identity);
                        go.GetComponent<GiftboxBehaviour>().ownerName = player.name;
                    }
                    catch (System.Exception e)
                    {
                        string exc = e.Message;
                        GameObject go = Instantiate(Resources.Load<GameObject>("TrollItems/GIFTBOX"), player.transform.position - new Vector3(2, 0, 0), Quaternion.identity);
                        go.GetComponent<GiftboxBehaviour>().ownerName = player.name;
                    }

                    trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;

                break;
            case "SPEED":
                // Restarts the run that Wait paused, while jumping stays blocked.
                isPausing = false;
                isJumpDisabled = true;
                aSource.PlayOneShot(StaticInfo.clipDict["Item"]);

                    try
                    {
                        GameObject go = Instantiate(
                            Resources.Load<GameObject>("TrollItems/" + PhotonNetwork.player.CustomProperties["Speed"])
                            , player.transform.Find("SpeedMark").position, Quaternion.identity);
                        // Parenting to SpeedMark keeps the effect moving with the player.
                        go.transform.SetParent(player.transform.Find("SpeedMark"), true);
                    }
                    catch (System.Exception e)
                    {
                        string exc = e.Message;
                        GameObject go = Instantiate(
                            Resources.Load<GameObject>("TrollItems/SPEED")
                            , player.transform.Find("SpeedMark").position, Quaternion.identity);
                        go.transform.SetParent(player.transform.Find("SpeedMark"), true);
                    }

                    StartCoroutine(SpeedUp());

                    trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;

                break;
            case "MAGNET":
                aSource.PlayOneShot(StaticInfo.clipDict["Item"]);

                    try
                    {
                        GameObject go = Instantiate(Resources.Load<GameObject>("TrollItems/" + PhotonNetwork.player.CustomProperties["Magnet"]),
                        player.transform.Find("MagnetMark").position, Quaternion.Euler(0, 0, -90));
                        go.transform.SetParent(player.transform.Find("MagnetMark"), true);
                    }
                    catch (System.Exception e)
                    {
                        GameObject go = Instantiate(Resources.Load<GameObject>("TrollItems/MAGNET"),
                        player.transform.Find("MagnetMark").position, Quaternion.Euler(0, 0, -90));
                        go.transform.SetParent(player.transform.Find("MagnetMark"), true);

                        string exc = e.Message;
                    }

                    // Pushes the opponent left with a force of 3000 only when it is within 20
                    // units and not dying; otherwise only the magnet prefab appears.
                    if (Vector2.Distance(player.transform.position, target.transform.position) < 20f && !target.GetComponent<PlayerAIController>().animState.Equals(PlayerAIController.AnimationState.isDying))
                        target.GetComponent<Rigidbody2D>().AddForce((Vector2)(Vector3.left * 3000));

                    trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;

                break;
            case "BUBBLE":
                // While the player is already invincible, the press only plays a failure sound,
                // and the button keeps its sprite.
                if (player.GetComponent<PlayerAIController>().isInvincible == false)
                {
                    aSource.PlayOneShot(StaticInfo.clipDict["Item"]);

                        try
                        {
                            GameObject go = Instantiate(Resources.Load<GameObject>("TrollItems/" + PhotonNetwork.player.CustomProperties["Bubble"]), player.transform.Find("BubbleMark").position, Quaternion.identity);
                            go.transform.SetParent(player.transform, true);
                        }
                        catch (System.Exception e)
                        {
                            string exc = e.Message;
                            GameObject go = Instantiate(Resources.Load<GameObject>("TrollItems/BUBBLE"), player.transform.Find("BubbleMark").position, Quaternion.identity);
                            go.transform.SetParent(player.transform, true);
                        }

                        player.GetComponent<PlayerAIController>().isInvincible = true;

                        trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;
                    }
                    else
                    {
                        aSource.PlayOneShot(StaticInfo.clipDict["ClickFail"]);
                    }

                break;
            case "SPIKE":
                aSource.PlayOneShot(StaticInfo.clipDict["Item"]);

                    try
                    {
                        GameObject go = Instantiate(Resources.Load<GameObject>("TrollItems/" + PhotonNetwork.player.CustomProperties["Spike"]),
                        player.transform.position - new Vector3(2, 0, 0), Quaternion.identity);
                        go.GetComponent<SpikeBehaviour>().ownerName = player.name;
                    }
                    catch (System.Exception e)
                    {
                        string exc = e.Message;
                        GameObject go = Instantiate(Resources.Load<GameObject>("TrollItems/SPIKE"), player.transform.position - new Vector3(2, 0, 0), Quaternion.identity);
                        go.GetComponent<SpikeBehaviour>().ownerName = player.name;
                    }

                    trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;
                break;
            case "LIGHTNING":
                aSource.PlayOneShot(StaticInfo.clipDict["Item"]);
                aSource.PlayOneShot(StaticInfo.clipDict["Thunder"]);

                    try
                    {
                        GameObject goLight = Instantiate(Resources.Load<GameObject>("TrollItems/" + PhotonNetwork.player.CustomProperties["Lightning"]), target.transform.Find("LightningMark").position, Quaternion.identity);
                        GameObject goBam = Instantiate(Resources.Load<GameObject>("TrollItems/Bam"), target.transform.Find("Bam").position, Quaternion.identity);

                        // The kill counter goes up only when the opponent has no bubble, but
                        // HitByThunder is called on the opponent either way.
                        if (target.GetComponent<PlayerAIController>().isInvincible == false) StaticInfo.tp_kill++;
                    }
                    catch (System.Exception e)
                    {
                        string exc = e.Message;
                        GameObject goLight = Instantiate(Resources.Load<GameObject>("TrollItems/LIGHTNING"), target.transform.Find("LightningMark").position, Quaternion.identity);
                        GameObject goBam = Instantiate(Resources.Load<GameObject>("TrollItems/Bam"), target.transform.Find("Bam").position, Quaternion.identity);

                        if (target.GetComponent<PlayerAIController>().isInvincible == false) StaticInfo.tp_kill++;
                    }
                    target.GetComponent<PlayerAIController>().HitByThunder();

                    trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;

                break;
            default:
                Debug.Log("MISSING NAME : " + item);
                break;
        }
    }

    /// <summary>
    /// Acts only while running, not finished and not blocked, so presses in the air or during a
    /// pause do nothing. It resumes the run, hides the jump hint and starts Jump by its name.
    /// </summary>
    public void JumpBTN()
    {
        if (!isFinished && animState.Equals(AnimationState.isRunning) && !isJumpDisabled)
        {
            handJump.SetActive(false);
            isPausing = false;
            animState = AnimationState.isJumping;
            StartCoroutine("Jump");
        }
    }
}
