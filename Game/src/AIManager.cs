/*
 * Runs a single-player race in which the local racer competes against three bot racers, and
 * handles the items that any racer can use. Start spawns all four racers and reads the track
 * length from the Flag object. It then starts CountDown, which unpauses every racer after five
 * seconds, and UpdateMiniMap, which moves the minimap icons ten times a second. The held item
 * lives only in the troll button's image sprite: RandomItem sets it, TrollBTN reads its name and
 * resets it to blank on success. Lightning kills go through GetKill, which shows an Announcement
 * and counts the local player's kills. CheckGameState ends the race once every racer has a
 * positive rank.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

/// <summary>
/// Start destroys this component unless StaticInfo.gameMode is "AI", so its coroutines and button
/// handlers run only in that mode.
/// </summary>
public class AIManager : MonoBehaviour
{
    /// <summary>
    /// Start replaces player with the spawned local racer. The other references must point at scene
    /// objects before Start runs, because Start and the item handlers dereference them directly;
    /// only spawnMark is null-checked.
    /// </summary>
    public GameObject player, trollBTN, miniMap, canvasInGame, spawnMark, chatInput, sendBTN, toggleSoundBTN;
    /// <summary>
    /// Shown on the troll button when no item is held. Pressing the button while it is shown sends
    /// the sprite's name into TrollBTN's switch, which logs it in the default branch unless that
    /// name equals an item case.
    /// </summary>
    public Sprite blank;
    /// <summary>
    /// Start rebuilds this list from the Player tag, and CheckGameState reorders it by race time.
    /// TrollBTN indexes it, AIUseItem filters it, and UpdateMiniMap reads it.
    /// </summary>
    public List<GameObject> playerInRoom;
    /// <summary>
    /// Slot 0 follows the local racer; slots 1 to 3 follow the other racers.
    /// </summary>
    public List<GameObject> miniMapList;
    /// <summary>
    /// CountDown sets isGameStarted at the start signal, and CheckGameState sets isGameEnded once
    /// all racers are ranked.
    /// </summary>
    public bool isGameEnded = false, isGameStarted = false;
    public int rank;
    /// <summary>
    /// The x position of the Flag. UpdateMiniMap divides the 630-unit minimap width by it.
    /// </summary>
    public float mapLenght;

    /// <summary>
    /// Plays through the local racer's audio source, so the SFX mute (volume 0) silences clicks as
    /// well.
    /// </summary>
    public void PlayClickSound()
    {
        player.GetComponent<PlayerAIController>().aSource.PlayOneShot(StaticInfo.clipDict["Click"]);
    }

 
    /// <summary>
    /// The order matters: the local racer must be spawned before the minimap icon and volume lines,
    /// which dereference player.
    /// </summary>
    void Start()
    {
        // Returning after Destroy matters, because Destroy takes effect only at the end of the
        // frame and the rest of Start would still run.
        if (!StaticInfo.gameMode.Equals("AI")) { Destroy(gameObject); return; }
        StaticInfo.isAvailable = false;
        // Resets the static per-session counters, since static values survive scene reloads such
        // as Replay.
        StaticInfo.tp_kill = StaticInfo.tp_death = 0;
        Application.targetFrameRate = 30;
        playerInRoom = new List<GameObject>();

        // The local racer starts at x = 2, ahead of the bots at x = 1, 0 and -1, all at y = 6. Its
        // name comes from the saved Username. GetKill compares killer names with player.name, and
        // items use it as ownerName.
        player = Instantiate(Resources.Load<GameObject>("Characters/Player2"), new Vector3(2, 6, 0), Quaternion.identity);
        player.name = PlayerPrefs.GetString("Username");
        // Only the local racer has its "Me" child enabled.
        player.transform.Find("Me").gameObject.SetActive(true);
        playerInRoom.Add(player);
        GameObject ai_1 = Instantiate(Resources.Load<GameObject>("Characters/Player2"), new Vector3(1, 6, 0), Quaternion.identity);
        ai_1.name = "BOT01";
        ai_1.GetComponent<PlayerAIController>().isAI = true;
        GameObject ai_2 = Instantiate(Resources.Load<GameObject>("Characters/Player2"), new Vector3(0, 6, 0), Quaternion.identity);
        ai_2.name = "BOT02";
        ai_2.GetComponent<PlayerAIController>().isAI = true;
        GameObject ai_3 = Instantiate(Resources.Load<GameObject>("Characters/Player2"), new Vector3(-1, 6, 0), Quaternion.identity);
        ai_3.name = "BOT03";
        ai_3.GetComponent<PlayerAIController>().isAI = true;

        playerInRoom.Add(ai_1);
        playerInRoom.Add(ai_2);  
        playerInRoom.Add(ai_3);

        // Requires a scene object named Flag. Its x value also sets the 3-unit cutoff that the
        // item targeting code uses.
        mapLenght = GameObject.Find("Flag").transform.position.x;


        // spawnMark is optional. Each of its child transforms gets one CannonBase at that
        // position.
        if (spawnMark != null)
        {
            foreach (Transform t in spawnMark.transform)
            {
                Instantiate(Resources.Load<GameObject>("CannonBase"), t.transform.position, Quaternion.identity);
            }
        }


        // Replaces the list built above with every Player-tagged object. Its order therefore comes
        // from the tag search, not from the spawn order, and that order decides minimap slots 1 to
        // 3 and TELE's index maths.
        playerInRoom = GameObject.FindGameObjectsWithTag("Player").ToList();


        trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;

        // Both coroutines run side by side from the first frame.
        StartCoroutine(CountDown());
        StartCoroutine(UpdateMiniMap());
        // The icon in slot 0 is loaded from UI/Characters/<value>, where the value is the Photon
        // player's "Character" custom property.
        miniMapList[0].transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Characters/" + PhotonNetwork.player.CustomProperties["Character"]);
        // Only the exact value "OFF" mutes. Any other value, including an unset key, gives full
        // volume.
        if (PlayerPrefs.GetString("BGM").Equals("OFF")) Camera.main.GetComponent<AudioSource>().volume = 0;
        else Camera.main.GetComponent<AudioSource>().volume = 1;
        if (PlayerPrefs.GetString("SFX").Equals("OFF")) player.GetComponent<PlayerAIController>().aSource.volume = 0;
        else player.GetComponent<PlayerAIController>().aSource.volume = 1;

        // The button shows Off only when both music and effects are saved as OFF.
        if (PlayerPrefs.GetString("BGM").Equals("OFF") && PlayerPrefs.GetString("SFX").Equals("OFF"))
        {
            toggleSoundBTN.transform.Find("On").gameObject.SetActive(false);
            toggleSoundBTN.transform.Find("Off").gameObject.SetActive(true);
        }
        else
        {
            toggleSoundBTN.transform.Find("On").gameObject.SetActive(true);
            toggleSoundBTN.transform.Find("Off").gameObject.SetActive(false);
        }
    }



    /// <summary>
    /// Checks every frame. The activeInHierarchy test stops DisconnectedPrefab being re-enabled
    /// again and again once Photon reports a lost connection; nothing here hides it again.
    /// </summary>
    void Update()
    {

        if(!PhotonNetwork.connected && !canvasInGame.transform.Find("DisconnectedPrefab").gameObject.activeInHierarchy)
        {
            canvasInGame.transform.Find("DisconnectedPrefab").gameObject.SetActive(true);
        }

    }


    /// <summary>
    /// Reads the current state from go's "On" child and flips both children. It sets the camera
    /// music and the player's AudioSource volume together to 0 or 1. Nothing is written to
    /// PlayerPrefs, so the next Start restores the saved settings.
    /// </summary>
    public void ToggleSound(GameObject go)
    {
        if (go.transform.Find("On").gameObject.activeInHierarchy)
        {
            go.transform.Find("On").gameObject.SetActive(false);
            go.transform.Find("Off").gameObject.SetActive(true);
            Camera.main.GetComponent<AudioSource>().volume = 0;
            player.GetComponent<AudioSource>().volume = 0;
        }
        else
        {
            go.transform.Find("On").gameObject.SetActive(true);
            go.transform.Find("Off").gameObject.SetActive(false);
            Camera.main.GetComponent<AudioSource>().volume = 1;
            player.GetComponent<AudioSource>().volume = 1;
        }

    }

    /// <summary>
    /// Five one-second text steps, then the start signal, then one more second before the Guide is
    /// hidden, for about six seconds in total.
    /// </summary>
    public IEnumerator CountDown()
    {
        canvasInGame.transform.Find("Guide").gameObject.SetActive(true);
        canvasInGame.transform.Find("Guide").transform.Find("Text").GetComponent<Text>().text = "GAME START IN 5S";

        yield return new WaitForSeconds(1);
        canvasInGame.transform.Find("Guide").transform.Find("Text").GetComponent<Text>().text = "GAME START IN 4S";
        yield return new WaitForSeconds(1);
        canvasInGame.transform.Find("Guide").transform.Find("Text").GetComponent<Text>().text = "GAME START IN 3S";
        yield return new WaitForSeconds(1);
        canvasInGame.transform.Find("Guide").transform.Find("Text").GetComponent<Text>().text = "GAME START IN 2S";
        yield return new WaitForSeconds(1);
        canvasInGame.transform.Find("Guide").transform.Find("Text").GetComponent<Text>().text = "GAME START IN 1S";
        yield return new WaitForSeconds(1);
        canvasInGame.transform.Find("Guide").transform.Find("Text").GetComponent<Text>().text = "START";
        isGameStarted = true;

        // Acts on playerInRoom as it is at that moment, so every entry must carry a
        // PlayerAIController.
        foreach (GameObject o in playerInRoom)
        {
            o.GetComponent<PlayerAIController>().isPausing = false;
            o.GetComponent<PlayerAIController>().animState = PlayerAIController.AnimationState.isRunning;
            o.GetComponent<PlayerAIController>().PlayAnimation("Run", PhotonNetwork.player);
        }

        // The static race clock is reset at the start signal, so the countdown is not counted in
        // the time.
        StaticInfo.raceTime = 0;
        yield return new WaitForSeconds(1);
        canvasInGame.transform.Find("Guide").gameObject.SetActive(false);
    }

    /// <summary>
    /// Loops forever at 0.1-second intervals and stops only when this component's coroutines stop,
    /// for example when the object is destroyed on a scene load.
    /// </summary>
    public IEnumerator UpdateMiniMap()
    {
        while (true)
        {

            for (int i = 0; i < 4; i++)
            {
                if (i.Equals(0))
                {
                    // 630 is an int and mapLenght is a float, so the division is done in floating
                    // point. For example, with the flag at x = 100 and the player at x = 50, the
                    // icon goes to 630 / 100 * 50 = 315.
                    miniMapList[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(630 / mapLenght * player.transform.position.x, 0);
                }
                else
                {
                    // Slots 1..3 read the racers of playerInRoom other than the local player, in list
                    // order, so this needs at least four entries in both playerInRoom and miniMapList.
                    // mapLenght of zero (flag at x = 0) would give infinite positions.
                    miniMapList[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(630 / mapLenght * playerInRoom.Where(o => !o.Equals(player)).ElementAt(i - 1).transform.position.x, 0);
                }
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Shares the Guide panel with CountDown, so whichever finishes first hides it. GetKill starts
    /// this coroutine by string name so that it can stop it by name.
    /// </summary>
    public IEnumerator Announcement(string s)
    {
        canvasInGame.transform.Find("Guide").gameObject.SetActive(true);
        canvasInGame.transform.Find("Guide").transform.Find("Text").GetComponent<Text>().text = s;
        yield return new WaitForSeconds(2);
        canvasInGame.transform.Find("Guide").gameObject.SetActive(false);
    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper bound. With 9 entries the index runs from 0
    /// to 8, each equally likely. An empty dictionary makes ElementAt throw. The chosen sprite's
    /// name becomes TrollBTN's item key.
    /// </summary>
    public void RandomItem()
    {


        var itm = StaticInfo.basicTrollItemDict.Values.ElementAt(UnityEngine.Random.Range(0, StaticInfo.basicTrollItemDict.Count));

        trollBTN.transform.Find("Image").GetComponent<Image>().sprite = itm;
    }

    public void JumpBTN()
    {
        // Forwards the jump to the local racer's controller.
        player.GetComponent<PlayerAIController>().JumpBTN();
    }

    public void RemoveItem()
    {
        trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;
    }

    /// <summary>
    /// An empty item string means "use the held item", taken from the troll button sprite's name.
    /// Successful branches reset the sprite to blank, using up the item. Failing branches play
    /// ClickFail and keep the item so it can be tried again.
    /// </summary>
    public void TrollBTN(string item)
    {

        if (item.Equals(string.Empty))
        {
            item = trollBTN.transform.Find("Image").GetComponent<Image>().sprite.name;
            Debug.Log(item + " : ITEM NAME");
        }

            switch (item)
        {
            case "TELE":
                // A random offset of 1 to Count - 1 from the local player's index (Random.Range with
                // int bounds excludes the upper bound) picks any of the other racers, never the player.
                int i = (playerInRoom.IndexOf(player) + UnityEngine.Random.Range(1, playerInRoom.Count)) % playerInRoom.Count;
                // The target must be more than 3 units short of the flag; otherwise the teleport
                // fails and the item is kept.
                if (playerInRoom[i].transform.position.x < GameObject.Find("Flag").transform.position.x - 3)
                {
                    player.GetComponent<PlayerAIController>().aSource.PlayOneShot(StaticInfo.clipDict["Item"]);
                    player.GetComponent<PlayerAIController>().aSource.PlayOneShot(StaticInfo.clipDict["Tele"]);
                    // Subtracting (0, -1, 0) lifts the player one unit above the target. A target
                    // at (40, 2) sends the player to (40, 3).
                    Vector3 v = playerInRoom[i].transform.position - new Vector3(0, -1, 0);
                    player.transform.position = v;
                    trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;

                }
                else
                {
                    player.GetComponent<PlayerAIController>().aSource.PlayOneShot(StaticInfo.clipDict["ClickFail"]);

                }
                break;

            // Valid targets are other racers that are still unranked (rank 0) and more than 3
            // units short of the flag. One of them is chosen at random.
            case "SAW":
                List<GameObject> candidate = new List<GameObject>();

                foreach (GameObject o in playerInRoom)
                {
                    if (!o.Equals(player) && o.GetComponent<PlayerAIController>().rank.Equals(0))
                    {
                        if(o.transform.position.x < GameObject.Find("Flag").transform.position.x - 3)
                        {
                            candidate.Add(o);
                        }
                    }
                }
                GameObject target = null;
                if (candidate.Count > 0)
                {
                    target = candidate[UnityEngine.Random.Range(0, candidate.Count)];
                    player.GetComponent<PlayerAIController>().aSource.PlayOneShot(StaticInfo.clipDict["Item"]);
                    // The saw prefab is named by the player's "Saw" custom property. Any
                    // exception, such as a null prefab from an unknown name, makes the catch spawn
                    // the default SAW prefab instead.
                    try
                    {
                        // The saw appears 6 units behind and 3 units above the target. A target at
                        // (50, 1) gives (44, 4).
                        GameObject a = Instantiate(Resources.Load<GameObject>("TrollItems/" + PhotonNetwork.player.CustomProperties["Saw"]), target.transform.position - new Vector3(6, -3, 0), Quaternion.identity);
                        a.GetComponent<SawBehaviour>().ownerName = player.name;
                    }
                    catch (Exception e)
                    {
                        string s = e.Message;
                        GameObject a = Instantiate(Resources.Load<GameObject>("TrollItems/SAW"), target.transform.position - new Vector3(6, -3, 0), Quaternion.identity);
                        a.GetComponent<SawBehaviour>().ownerName = player.name;
                    }

                    trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;
                }
                else
                {
                    player.GetComponent<PlayerAIController>().aSource.PlayOneShot(StaticInfo.clipDict["ClickFail"]);

                }

                break;

            // Always succeeds. The gift box is dropped 2 units behind and 1 unit above the player,
            // and ownerName ties it to the local racer.
            case "GIFTBOX":

                player.GetComponent<PlayerAIController>().aSource.PlayOneShot(StaticInfo.clipDict["Item"]);
                try
                {
                    GameObject a = Instantiate(Resources.Load<GameObject>("TrollItems/" + PhotonNetwork.player.CustomProperties["GiftBox"]), player.transform.position - new Vector3(2, -1, 0), Quaternion.identity);
                    a.GetComponent<GiftboxBehaviour>().ownerName  = player.name;
                }
                catch (Exception e)
                {
                    string s = e.Message;
                    GameObject a = Instantiate(Resources.Load<GameObject>("TrollItems/GIFTBOX"), player.transform.position - new Vector3(2,  0, 0), Quaternion.identity);
                    a.GetComponent<GiftboxBehaviour>().ownerName = player.name;
                }
                trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;
                break;

            // Always succeeds. The effect is parented to SpeedMark with its world position kept,
            // so it follows the racer. The speed values are interpreted by PlayerAIController.
            case "SPEED":

                player.GetComponent<PlayerAIController>().aSource.PlayOneShot(StaticInfo.clipDict["Item"]);
                try
                {
                    GameObject a = Instantiate(Resources.Load<GameObject>("TrollItems/" + PhotonNetwork.player.CustomProperties["Speed"]), player.transform.Find("SpeedMark").position, Quaternion.identity);
                    a.transform.SetParent(player.transform.Find("SpeedMark"), true);
                }
                catch (Exception e)
                {
                    string s = e.Message;
                    GameObject a = Instantiate(Resources.Load<GameObject>("TrollItems/SPEED"), player.transform.Find("SpeedMark").position, Quaternion.identity);
                    a.transform.SetParent(player.transform.Find("SpeedMark"), true);
                }

                player.GetComponent<PlayerAIController>().speed = 1.5f;
                player.GetComponent<PlayerAIController>().speedUpDelay = 5;
                trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;

                break;

            // Does nothing and leaves the item on the button.
            case "BALLOON":
                break;

            // Targets other unranked racers who are ahead of the player (greater x) and more than
            // 3 units short of the flag. If there is at least one target, the item is used up,
            // even if none of them is within reach of the pull.
            case "MAGNET":


                List<GameObject> magnetTargets = new List<GameObject>();

                foreach (GameObject o in playerInRoom)
                {
                    if (!o.Equals(player) && o.GetComponent<PlayerAIController>().rank.Equals(0))
                    {
                        if (o.transform.position.x > player.transform.position.x)
                        {
                            if (o.transform.position.x < GameObject.Find("Flag").transform.position.x - 3)
                            {
                                magnetTargets.Add(o);
                            }
                        }
                    }
                }

                Debug.Log(magnetTargets.Count + " : TARGET COUNT");

                if (magnetTargets.Count > 0)
                {
                    player.GetComponent<PlayerAIController>().aSource.PlayOneShot(StaticInfo.clipDict["Item"]);

                    try
                    {
                        GameObject a = Instantiate(Resources.Load<GameObject>("TrollItems/" + PhotonNetwork.player.CustomProperties["Magnet"]), player.transform.Find("MagnetMark").position, Quaternion.Euler(0, 0, -90));
                        a.transform.SetParent(player.transform.Find("MagnetMark"), true);
                    }
                    catch (Exception e)
                    {
                        GameObject a = Instantiate(Resources.Load<GameObject>("TrollItems/MAGNET"), player.transform.Find("MagnetMark").position, Quaternion.Euler(0, 0, -90));
                        a.transform.SetParent(player.transform.Find("MagnetMark"), true);
                        string s = e.Message;
                    }

                    // Only targets closer than 20 units (2D distance) that are not dying get the
                    // 3000-unit leftward force. The Vector3 is converted to a Vector2 for the
                    // Rigidbody2D.
                    foreach (GameObject o in magnetTargets)
                    {
                        if (Vector2.Distance(player.transform.position, o.transform.position) < 20)
                        {
                            if (!o.GetComponent<PlayerAIController>().animState.Equals(PlayerAIController.AnimationState.isDying))
                            {
                                o.GetComponent<Rigidbody2D>().AddForce(Vector3.left * 3000);

                            }
                        }
                    }

                    trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;

                }
                else
                {
                    player.GetComponent<PlayerAIController>().aSource.PlayOneShot(StaticInfo.clipDict["ClickFail"]);

                }

                break;


            // Fails while the player is already invincible, so bubbles cannot stack. The bubble is
            // parented to the player's root transform so it moves with the racer.
            case "BUBBLE":

                if (!player.GetComponent<PlayerAIController>().isInvincible)
                {
                    player.GetComponent<PlayerAIController>().aSource.PlayOneShot(StaticInfo.clipDict["Item"]);

                    try
                    {
                        GameObject a = Instantiate(Resources.Load<GameObject>("TrollItems/" + PhotonNetwork.player.CustomProperties["Bubble"]), player.transform.Find("BubbleMark").position, Quaternion.identity);
                        a.transform.SetParent(player.transform, true);
                    }
                    catch (Exception e)
                    {
                        GameObject a = Instantiate(Resources.Load<GameObject>("TrollItems/BUBBLE"), player.transform.Find("BubbleMark").position, Quaternion.identity);
                        a.transform.SetParent(player.transform, true);
                        string s = e.Message;
                    }

                    // Lightning checks this flag before granting kill credit.
                    player.GetComponent<PlayerAIController>().isInvincible = true;
                    trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;
                }
                else
                {
                    player.GetComponent<PlayerAIController>().aSource.PlayOneShot(StaticInfo.clipDict["ClickFail"]);

                }

                break;

            // Always succeeds. The spike is placed 2 units behind the player at the same height.
            case "SPIKE":
                player.GetComponent<PlayerAIController>().aSource.PlayOneShot(StaticInfo.clipDict["Item"]);

                try
                {
                    GameObject a = Instantiate(Resources.Load<GameObject>("TrollItems/" + PhotonNetwork.player.CustomProperties["Spike"]), player.transform.position - new Vector3(2, 0, 0), Quaternion.identity);
                    a.GetComponent<SpikeBehaviour>().ownerName = player.name;
                }
                catch (Exception e)
                {
                    GameObject a = Instantiate(Resources.Load<GameObject>("TrollItems/SPIKE"), player.transform.position - new Vector3(2, 0, 0), Quaternion.identity);
                    a.GetComponent<SpikeBehaviour>().ownerName = player.name;
                    string s = e.Message;
                }

                trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;
                break;

            // Unlike SAW and MAGNET, there is no distance-to-flag rule: any other unranked racer
            // can be struck.
            case "LIGHTNING":

                List<GameObject> lightningTargets = new List<GameObject>();

                foreach (GameObject o in playerInRoom)
                {
                    if (!o.Equals(player) && o.GetComponent<PlayerAIController>().rank.Equals(0))
                    {
                        lightningTargets.Add(o);
                    }
                }
                GameObject lightningTarget = null;
                if (lightningTargets.Count > 0)
                {
                    player.GetComponent<PlayerAIController>().aSource.PlayOneShot(StaticInfo.clipDict["Item"]);
                    player.GetComponent<PlayerAIController>().aSource.PlayOneShot(StaticInfo.clipDict["Thunder"]);
                    lightningTarget = lightningTargets[UnityEngine.Random.Range(0, lightningTargets.Count)];

                    try
                    {
                        Instantiate(Resources.Load<GameObject>("TrollItems/" + PhotonNetwork.player.CustomProperties["Lightning"]), lightningTarget.transform.Find("LightningMark").position, Quaternion.identity);
                        Instantiate(Resources.Load<GameObject>("TrollItems/Bam"), lightningTarget.transform.Find("Bam").position, Quaternion.identity);
                        if (!lightningTarget.GetComponent<PlayerAIController>().isInvincible)
                        {
                            // The command format is "killer-victim", which GetKill splits on '-'.
                            // This relies on neither name containing a dash.
                            GetKill(player.name + "-" + lightningTarget.name);
                            
                        }
                    }
                    catch (Exception e)
                    {
                        Instantiate(Resources.Load<GameObject>("TrollItems/LIGHTNING"), lightningTarget.transform.Find("LightningMark").position, Quaternion.identity);
                        Instantiate(Resources.Load<GameObject>("TrollItems/Bam"), lightningTarget.transform.Find("Bam").position, Quaternion.identity);
                        if (!lightningTarget.GetComponent<PlayerAIController>().isInvincible)
                        {
                            GetKill(player.name + "-" + lightningTarget.name);

                        }
                        string s = e.Message;
                    }
                    // Runs whether or not the target is invincible and whether or not the skinned
                    // prefab loaded; only the kill credit depends on invincibility.
                    lightningTarget.GetComponent<PlayerAIController>().HitByThunder();
                    trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;

                }
                else
                {
                    player.GetComponent<PlayerAIController>().aSource.PlayOneShot(StaticInfo.clipDict["ClickFail"]);

                }


                break;

            // Also reached when the blank sprite is still on the button.
            default: Debug.Log("MISSING NAME : " + item); break;
        }
    }

    /// <summary>
    /// The bot version of TrollBTN. Indexes 1 to 8 follow TrollBTN's cases from TELE to SPIKE, and
    /// 0 follows LIGHTNING. Bots always use the default prefabs, never change the troll button, and
    /// do nothing when there is no target. Any other index does nothing.
    /// </summary>
    public void AIUseItem(int index, GameObject owner)
    {


        switch (index)
        {
            case 1:

                // Unlike TELE, this uses the tag search without a rank filter. Only the first
                // entry after the shuffle is tested. If it is within 3 units of the flag the bot
                // stays put, with no retry. With no other Player-tagged object, the [0] access
                // throws.
                List<GameObject> allPlayer1 = GameObject.FindGameObjectsWithTag("Player").ToList();

                allPlayer1.Remove(owner);
                StaticInfo.Shuffle(allPlayer1);

                if (allPlayer1[0].transform.position.x < GameObject.Find("Flag").transform.position.x - 3)
                {
                    Vector3 v = allPlayer1[0].transform.position - new Vector3(0, -1, 0); ;
                    owner.transform.position = v;
                }
                break;

            case 2:

                // Uses the same target rules and spawn offset as the player's SAW, relative to the
                // owner.
                List<GameObject> candidate = new List<GameObject>();

                foreach (GameObject o in playerInRoom)
                {
                    if (!o.Equals(owner) && o.GetComponent<PlayerAIController>().rank.Equals(0))
                    {
                        if (o.transform.position.x < GameObject.Find("Flag").transform.position.x - 3)
                        {
                            candidate.Add(o);
                        }
                    }
                }
                GameObject target = null;
                if (candidate.Count > 0)
                {
                    target = candidate[UnityEngine.Random.Range(0, candidate.Count)];
                    GameObject a = Instantiate(Resources.Load<GameObject>("TrollItems/SAW"), target.transform.position - new Vector3(6, -3, 0), Quaternion.identity);
                    a.GetComponent<SawBehaviour>().ownerName = owner.name;
                }

                break;

            case 3:

 
                // Placed 2 units behind and 1 unit above the owning bot.
                GameObject a1 = Instantiate(Resources.Load<GameObject>("TrollItems/GIFTBOX"), owner.transform.position - new Vector3(2, -1, 0), Quaternion.identity);
                a1.GetComponent<GiftboxBehaviour>().ownerName = owner.name;

                break;

            case 4:


                GameObject a2 = Instantiate(Resources.Load<GameObject>("TrollItems/SPEED"), owner.transform.Find("SpeedMark").position, Quaternion.identity);
                a2.transform.SetParent(owner.transform.Find("SpeedMark"), true);
                // Boosts the owning bot's own controller.
                owner.GetComponent<PlayerAIController>().speed = 1.5f;
                owner.GetComponent<PlayerAIController>().speedUpDelay = 5;

                break;

            // Does nothing, like BALLOON.
            case 5:
                break;

            case 6:


                // Uses the same rules as the player's MAGNET, measured from the owner's position.
                List<GameObject> magnetTargets = new List<GameObject>();

                foreach (GameObject o in playerInRoom)
                {
                    if (!o.Equals(owner) && o.GetComponent<PlayerAIController>().rank.Equals(0))
                    {
                        if (o.transform.position.x > owner.transform.position.x)
                        {
                            if (o.transform.position.x < GameObject.Find("Flag").transform.position.x - 3)
                            {
                                magnetTargets.Add(o);
                            }
                        }
                    }
                }

                if (magnetTargets.Count > 0)
                {
                    GameObject a4 = Instantiate(Resources.Load<GameObject>("TrollItems/MAGNET"), owner.transform.Find("MagnetMark").position, Quaternion.Euler(0, 0, -90));
                    a4.transform.SetParent(owner.transform.Find("MagnetMark"), true);
                    foreach (GameObject o in magnetTargets)
                    {
                        if (Vector2.Distance(owner.transform.position, o.transform.position) < 20)
                        {
                            if (!o.GetComponent<PlayerAIController>().animState.Equals(PlayerAIController.AnimationState.isDying))
                            {
                                o.GetComponent<Rigidbody2D>().AddForce(Vector3.left * 3000);

                            }
                        }
                    }
                }


                break;

            case 7:

                // Fails silently while the bot is already invincible.
                if (!owner.GetComponent<PlayerAIController>().isInvincible)
                {

                    GameObject a5 = Instantiate(Resources.Load<GameObject>("TrollItems/BUBBLE"), owner.transform.Find("BubbleMark").position, Quaternion.identity);
                    a5.transform.SetParent(owner.transform, true);
                    a5.name = "Bubble";
                    owner.GetComponent<PlayerAIController>().isInvincible = true;
                }


                break;

            case 8:

                GameObject a6 = Instantiate(Resources.Load<GameObject>("TrollItems/SPIKE"), owner.transform.position - new Vector3(2, 0, 0), Quaternion.identity);
                a6.GetComponent<SpikeBehaviour>().ownerName = owner.name;

                break;

            case 0:

                List<GameObject> lightningTargets = new List<GameObject>();

                foreach (GameObject o in playerInRoom)
                {
                    if (!o.Equals(owner) && o.GetComponent<PlayerAIController>().rank.Equals(0))
                    {
                        lightningTargets.Add(o);
                    }
                }
                GameObject lightningTarget = null;
                if (lightningTargets.Count > 0)
                {
                    // The thunder plays through the local racer's audio source, so the human hears
                    // bot lightning too.
                    player.GetComponent<PlayerAIController>().aSource.PlayOneShot(StaticInfo.clipDict["Thunder"]);
                    lightningTarget = lightningTargets[UnityEngine.Random.Range(0, lightningTargets.Count)];
                    Instantiate(Resources.Load<GameObject>("TrollItems/LIGHTNING"), lightningTarget.transform.Find("LightningMark").position, Quaternion.identity);
                    Instantiate(Resources.Load<GameObject>("TrollItems/Bam"), lightningTarget.transform.Find("Bam").position, Quaternion.identity);
                    if (!lightningTarget.GetComponent<PlayerAIController>().isInvincible)
                    {
                        GetKill(owner.name + "-" + lightningTarget.name);
                    }

                    lightningTarget.GetComponent<PlayerAIController>().HitByThunder();
                }

                break;
        }
    }

    /// <summary>
    /// Waiting for the end of the frame lets rendering finish before ReadPixels copies the full
    /// screen into an RGB24 texture without mipmaps. Apply uploads the texture before it is handed
    /// to the share call.
    /// </summary>
    public IEnumerator ShareIMG()
    {
        yield return new WaitForEndOfFrame();
        int width = Screen.width;
        int height = Screen.height;
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        UM_ShareUtility.ShareMedia("Goat Run", "Beat my record!", tex);
    }

    /// <summary>
    /// Returns while any racer's rank is 0 or below. Once all are ranked, it sorts them by their
    /// controller's raceTime, fastest first. For example, times of 42.1, 38.7 and 40.0 become 38.7,
    /// 40.0, 42.1; OrderBy keeps ties in their current order.
    /// </summary>
    public void CheckGameState()
    {

        foreach (GameObject p in playerInRoom)
        {
            if (p.GetComponent<PlayerAIController>().rank <= 0) return;
        }

        playerInRoom = playerInRoom.OrderBy(o => o.GetComponent<PlayerAIController>().raceTime).ToList();
        isGameEnded = true;
        canvasInGame.transform.Find("RankingPanel").gameObject.SetActive(true);


    }

    /// <summary>
    /// Expects "killer-victim"; a command without '-' makes [1] throw. Stopping by name works only
    /// on coroutines started by name, as this method does, so a newer message replaces the older
    /// one instead of being cut off by the older one's two-second timer.
    /// </summary>
    public void GetKill(string cmd)
    {
        StopCoroutine("Announcement");
        // An empty or "SYSTEM" killer is shown as a death without a killer.
        if (!cmd.Split('-')[0].Equals(string.Empty) && !cmd.Split('-')[0].Equals("SYSTEM"))
        {
            StartCoroutine("Announcement", cmd.Split('-')[0] + " JUST KILLED " + cmd.Split('-')[1]);

            if (cmd.Split('-')[0].Equals(player.name)){
                StaticInfo.tp_kill++;
                Debug.Log(StaticInfo.tp_kill);
                // Pads to two digits: 7 shows as "07" and 12 as "12".
                canvasInGame.transform.Find("ResultPanel").Find("SummaryKill").Find("Text").GetComponent<Text>().text = (StaticInfo.tp_kill > 9 ? string.Empty : "0") + StaticInfo.tp_kill;
            }
        }
        else
        {
            StartCoroutine("Announcement", cmd.Split('-')[1] + " JUST DIED");
        }

    }

    /// <summary>
    /// Requires an object named PhotonChat. Its chat is quit and the object destroyed before the
    /// Login scene loads.
    /// </summary>
    public void ReloadGame()
    {

        GameObject.Find("PhotonChat").GetComponent<PhotonChatManager>().Quit();

        Destroy(GameObject.Find("PhotonChat"));
        SceneManager.LoadScene("Login");

    }

    public void Replay()
    {

        // Reloads the current scene, so Start runs again and resets the counters and racers.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);

    }

    public void MainMenu()
    {
        // StaticInfo.shortCut is static, so the value set here survives the scene load.
        StaticInfo.shortCut = "PWB";
        SceneManager.LoadScene("LobbyAlt");
    }

    public void OnPhotonSerializeView(PhotonStream ps, PhotonMessageInfo pInfo)
    {

    }

    public void OnApplicationFocus(bool status)
    {
        if (status == true)
        {
        }
    }
}
