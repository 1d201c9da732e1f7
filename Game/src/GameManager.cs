/*
 * Runs one networked race match on each client: it spawns the local character, reports loading to
 * the master client, and starts the countdown, minimap tracking and idle check once the master
 * broadcasts StandBy. Every networked event goes through the single ServerCommand RPC as a
 * "Verb-argument" string plus the sending PhotonPlayer. Troll items, kills, chat, friend requests
 * and the end-of-race ranking all travel that way. Room and player custom properties ("Rank",
 * "RaceTime", "Status", "Finished") are the shared state that decides when the race ends. Results
 * are saved by posting queries over HTTP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using BestHTTP;

/// <summary>
/// Scene-level controller for one match; it must sit on an object that has a PhotonView, because
/// every RPC below is sent through gameObject.GetComponent&lt;PhotonView&gt;().
/// </summary>
public class GameManager : Photon.MonoBehaviour
{
    /// <summary>
    /// The local player's networked character, assigned in Start; almost every other method reads
    /// its PlayerController, so they assume Start has already run.
    /// </summary>
    public GameObject player;
    /// <summary>
    /// Button whose "Image" child sprite holds the current troll item; the sprite's name is the
    /// item key that TrollBTN switches on, and the blank sprite marks an empty slot.
    /// </summary>
    public GameObject trollBTN;
    public GameObject miniMap;
    public GameObject canvasInGame;
    /// <summary>
    /// Its child transforms are the spawn points where the master client creates "CannonBase" scene
    /// objects.
    /// </summary>
    public GameObject spawnMark;
    public GameObject friendInvitePrefab;
    public GameObject becomeFriendPrefab;
    public GameObject chatInput;
    public GameObject sendBTN;
    public GameObject toggleBTN;
    public GameObject chatPanel;
    public GameObject chatPrefab;
    public GameObject toggleSoundBTN;

    /// <summary>
    /// Sprite used to clear the troll button after an item is used or removed.
    /// </summary>
    public Sprite blank;

    public void PlayClickSound()
    {
        // Plays through the local player's PlayerController audio source, so it fails if player
        // has not been spawned yet.
        player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["Click"]);
    }
    // Use this for initialization
    private void Start()
    {
        // In AI mode this manager removes itself and none of the multiplayer setup below runs.
        if (StaticInfo.gameMode.Equals("AI"))
        {
            Destroy(this.gameObject);
        }
        else
        {
            StaticInfo.isAvailable = false;
            // Per-match kill and death counters restart at zero; GetKill increments tp_kill during
            // the race.
            StaticInfo.tp_kill = StaticInfo.tp_death = 0;
            Application.targetFrameRate = 30;
            playerInRoom = new List<GameObject>();
            // The Flag's x position is taken as the track length; UpdateMiniMap scales positions
            // by it, and the troll items use it to skip players who are close to the finish.
            mapLenght = GameObject.Find("Flag").transform.position.x;

			// Instantiation data sent with every networked spawn from this client; "#SYSTEM" is
			// also the killer name that GetKill treats as a death with no killer.
			object[] arr = new object[] { "#SYSTEM" };

			List<PhotonPlayer> playerList = new List<PhotonPlayer> ();
			// Sorting players by actor ID gives every client the same order, so each one gets a
			// distinct spawn slot: index 0 spawns at x=2, index 1 at x=1, index 2 at x=0, index 3
			// at x=-1.
			playerList = PhotonNetwork.playerList.OrderBy (o => o.ID).ToList ();
			int playerIndex = playerList.IndexOf (PhotonNetwork.player);
			Debug.Log ("PLACE INDEX : " + playerIndex);

            // Only the master marks the room as playing and creates the shared cannon scene
            // objects, so they exist once per room and not once per client.
            if (PhotonNetwork.isMasterClient)
            {
                ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
                ht.Add("Status", "Playing");
                PhotonNetwork.room.SetCustomProperties(ht);

                Debug.Log(PlayerPrefs.GetString(StaticInfo.playerName + "_Character"));


                // The character prefab path comes from the per-player "_Character" preference, so
                // a missing preference produces a path with an empty name.
                player = PhotonNetwork.Instantiate("Characters/" + PlayerPrefs.GetString(StaticInfo.playerName + "_Character"), new Vector3(2 - playerIndex, 6f, 0), Quaternion.identity, 0, arr);
                // The "Me" child is enabled only on the locally owned copy, which sets it apart
                // from remote copies of the same prefab.
                player.transform.Find("Me").gameObject.SetActive(true);
                player.transform.Find("GroundDetection").GetComponent<GroundDetection>().pc = player.GetComponent<PlayerController>();
                player.SetActive(true);
                // The local character is added first, so playerInRoom[0] is always the local
                // player; UpdateMiniMap and CountDown depend on that.
                playerInRoom.Add(player);
                if (spawnMark != null)
                {
                    foreach (Transform child in spawnMark.transform)
                    {
                        PhotonNetwork.InstantiateSceneObject("CannonBase", child.transform.position, Quaternion.identity, 0, arr);
                    }
                }
            }
            else
            {
                player = PhotonNetwork.Instantiate("Characters/" + PlayerPrefs.GetString(StaticInfo.playerName + "_Character"), new Vector3(2 - playerIndex, 6f, 0), Quaternion.identity, 0, arr);
                player.transform.Find("Me").gameObject.SetActive(true);
                player.transform.Find("GroundDetection").GetComponent<GroundDetection>().pc = player.GetComponent<PlayerController>();
                player.SetActive(true);
                playerInRoom.Add(player);
            }

            player.GetComponent<PlayerController>().gm = this;
            // The object is renamed to the Photon nickname; magnet, lightning, rank-bar and friend
            // lookups find players by matching object names against nicknames.
            player.name = PhotonNetwork.player.NickName;

            ExitGames.Client.Photon.Hashtable initHT = new ExitGames.Client.Photon.Hashtable();
            // Rank 0 means "not finished"; troll item targeting and the kill gold rule treat only
            // rank-0 players as still racing.
            initHT.Add("Rank", 0);
            // RaceTime starts at 0, and CheckGameState waits while any player's RaceTime is still
            // 0 or less.
            initHT.Add("RaceTime", 0f);
            initHT.Add("Status", "Playing");

            PhotonNetwork.player.SetCustomProperties(initHT);

            trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;

            object[] eArr = { "Loaded", PhotonNetwork.player };
            // Tells the master this client has spawned; the master's "Loaded" handler starts the
            // match once every player's character exists.
            gameObject.GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.MasterClient, eArr);
            Debug.Log("LOAD DONE");
            
            // Minimap slot 0 always shows the local player's icon; CountDown fills the other slots
            // later.
            miniMapList[0].transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Characters/" + PhotonNetwork.player.CustomProperties["Character"]);


            // Music volume follows the "BGM" preference and effects volume follows "SFX"; any
            // value other than "OFF" counts as on.
            if (PlayerPrefs.GetString("BGM").Equals("OFF"))
            {
                Camera.main.GetComponent<AudioSource>().volume = 0f;
            }
            else
            {
                Camera.main.GetComponent<AudioSource>().volume = 1f;
            }

            if (PlayerPrefs.GetString("SFX").Equals("OFF"))
            {
                player.GetComponent<PlayerController>().aSource.volume = 0f;
            }
            else
            {
                player.GetComponent<PlayerController>().aSource.volume = 1f;
            }

            // The sound toggle shows "Off" only when both music and effects are off, which matches
            // ToggleSound switching both together.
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
    }

    private void Update()
    {
        // When the connection drops, the player is paused and the disconnect panel is shown once;
        // checking the panel's active state stops this from repeating every frame.
        if (!PhotonNetwork.connected)
        {
            if (!canvasInGame.transform.Find("DisconnectedPrefab").gameObject.activeInHierarchy)
            {
                player.GetComponent<PlayerController>().isPausing = true;
                canvasInGame.transform.Find("DisconnectedPrefab").gameObject.SetActive(true);
            }
        }

        // Polls the on-screen keyboard opened by OpenTSK; when typing is done, the text goes into
        // inputTXT and the button stored by SelectButtonForTSK is clicked, then the keyboard
        // reference is cleared so this runs only once.
        if (tsk != null)
        {
            if (tsk.done)
            {
                inputTXT.text = tsk.text;
                confirmBTN.onClick.Invoke();
                tsk = null;
            }
        }
    }


    #region text stuff
    public TouchScreenKeyboard tsk;
    public Text inputTXT;
    public Button confirmBTN;

    /// <summary>
    /// Remembers which Text field receives the typed result; Update writes into it after the
    /// keyboard reports done.
    /// </summary>
    public void OpenTSK(Text txtInput)
    {
        inputTXT = txtInput;
        tsk = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default);
    }

    public void SelectButtonForTSK(Button cButton)
    {
        confirmBTN = cButton;
    }
    #endregion

    /// <summary>
    /// Kept parallel to miniMapList: the entry at index i is drawn by the minimap marker at the
    /// same index, and index 0 is the local player.
    /// </summary>
    public List<GameObject> playerInRoom;
    public List<GameObject> miniMapList;
    public bool isGameEnded;
    public bool isGameStarted;
    /// <summary>
    /// Set when StandBy arrives; the master's disconnect handler checks it so it does not send
    /// StandBy again after the countdown has begun.
    /// </summary>
    public bool isStandBy;
    public int rank;
    /// <summary>
    /// Spelled as it stands; holds the Flag's x position and serves as the minimap scale divisor.
    /// </summary>
    public float mapLenght;


    /// <summary>
    /// Runs on every client after StandBy: it fills the minimap icons, counts down five seconds,
    /// hides unused minimap slots, then unpauses the local runner and starts the idle timer.
    /// </summary>
    public IEnumerator CountDown()
    {
        // Slot 0 is skipped because Start already set it to the local player's icon; the other
        // slots get icons from the room's player list order, and the playerInRoom loop below
        // overwrites them.
        for (int i = 0; i < PhotonNetwork.playerList.Count(); i++)
        {
            if (i.Equals(0))
            {
                continue;
            }
            miniMapList[i].transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Characters/" + PhotonNetwork.playerList[i].CustomProperties["Character"]);
        }

        canvasInGame.transform.Find("Guide").gameObject.SetActive(true);
        canvasInGame.transform.Find("Guide").transform.Find("Text").GetComponent<Text>().text = "GAME START IN 5S";
        yield return new WaitForSeconds(1f);
        canvasInGame.transform.Find("Guide").transform.Find("Text").GetComponent<Text>().text = "GAME START IN 4S";
        yield return new WaitForSeconds(1f);
        canvasInGame.transform.Find("Guide").transform.Find("Text").GetComponent<Text>().text = "GAME START IN 3S";
        yield return new WaitForSeconds(1f);
        canvasInGame.transform.Find("Guide").transform.Find("Text").GetComponent<Text>().text = "GAME START IN 2S";
        yield return new WaitForSeconds(1f);
        canvasInGame.transform.Find("Guide").transform.Find("Text").GetComponent<Text>().text = "GAME START IN 1S";
        yield return new WaitForSeconds(1f);
        canvasInGame.transform.Find("Guide").transform.Find("Text").GetComponent<Text>().text = "START";

        // Minimap slot objects are named by number; with 3 players, the slot named "4" is hidden,
        // and with 2 players, slots "3" and "4" are hidden.
        if (PhotonNetwork.room.PlayerCount < 4)
        {
            foreach (Transform t in miniMap.transform.Find("Image").transform)
            {
                if (int.Parse(t.name) > PhotonNetwork.room.PlayerCount)
                {
                    t.gameObject.SetActive(false);
                }
            }
        }


        // Remote players take minimap slots 1, 2, and so on, in playerInRoom order, so the icons
        // line up with the positions UpdateMiniMap draws.
        int index = 1;
        foreach (GameObject go in playerInRoom)
        {
            if (!go.Equals(player))
            {
                miniMapList[index].transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Characters/" + go.GetComponent<PlayerController>().owner.CustomProperties["Character"]);
                index++;
            }
        }
        isGameStarted = true;
        player.GetComponent<PlayerController>().animState = PlayerController.AnimationState.isRunning;
        player.GetComponent<PlayerController>().PlayAnimation("Run", PhotonNetwork.player);
        player.GetComponent<PlayerController>().isPausing = false;

        // RaceTime is reset to 0 at the start, so CheckGameState cannot end the match until every
        // player has written a positive finish time.
        ExitGames.Client.Photon.Hashtable raceTimeProps = new ExitGames.Client.Photon.Hashtable();
        raceTimeProps.Add("RaceTime", 0);
        PhotonNetwork.player.SetCustomProperties(raceTimeProps);

        StaticInfo.raceTime = 0f;

        // Gives the player 30 seconds before AFKCheck first acts; jumping and using items reset it
        // to the same value.
        afkDelay = 30f;

        yield return new WaitForSeconds(1f);
        canvasInGame.transform.Find("Guide").gameObject.SetActive(false);
        StartCoroutine(AFKCheck());
    }

    /// <summary>
    /// Every 0.1 s, each marker's x is set to position.x scaled into 630 UI units; with mapLenght
    /// 315, a player at x=100 is drawn at 200.
    /// </summary>
    public IEnumerator UpdateMiniMap()
    {
        while (true)
        {
            for (int i = 0; i < playerInRoom.Count; i++)
            {
                if (i.Equals(0))
                {
                    miniMapList[0].GetComponent<RectTransform>().anchoredPosition = new Vector2((630 / mapLenght) * player.transform.position.x, 0f);
                }
                else
                {
                    // A remote character destroyed after leaving makes the position read throw;
                    // the entry and its marker are then removed from both parallel lists and the
                    // scan restarts from the start.
                    try
                    {
                        miniMapList[i].GetComponent<RectTransform>().anchoredPosition = new Vector2((630 / mapLenght) * playerInRoom[i].transform.position.x, 0f);
                    }
                    catch (Exception e)
                    {
                        string m = e.Message;
                        if (playerInRoom[i] == null)
                        {
                            playerInRoom.RemoveAt(i);
                            miniMapList.RemoveAt(i);
                            i = 0;
                        }
                    }
                }
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Shows a message in the Guide panel for two seconds; GetKill starts it by name so that a
    /// newer announcement can stop an older one first.
    /// </summary>
    public IEnumerator Announcement(string s)
    {
        canvasInGame.transform.Find("Guide").gameObject.SetActive(true);
        canvasInGame.transform.Find("Guide").transform.Find("Text").GetComponent<Text>().text = s;
        yield return new WaitForSeconds(2f);
        canvasInGame.transform.Find("Guide").gameObject.SetActive(false);
    }

    public float afkDelay;

    /// <summary>
    /// Counts afkDelay down once per frame; after it goes below zero, a runner who has not finished
    /// is taken out of the room and shown the disconnect panel.
    /// </summary>
    public IEnumerator AFKCheck()
    {
        while (true)
        {
            afkDelay -= Time.deltaTime;
            if (afkDelay < 0f)
            {
                // Once that panel is active, the condition fails, so LeaveRoom is called only once
                // even though the timer stays negative.
                if ((!player.GetComponent<PlayerController>().isFinished)
                    && (!canvasInGame.transform.Find("DisconnectedPrefab").gameObject.activeInHierarchy))
                {
                    // Network sync is turned off before leaving so the character stops sending
                    // updates to a room it is leaving.
                    player.GetComponent<NetworkSync>().enabled = false;
                    PhotonNetwork.LeaveRoom();
                    canvasInGame.transform.Find("DisconnectedPrefab").gameObject.SetActive(true);
                }
            }
            yield return null;
        }
    }



    /// <summary>
    /// The button's "On" child decides the direction; music and the player's AudioSource are
    /// switched together, which matches the icon logic in Start.
    /// </summary>
    public void ToggleSound(GameObject go)
    {
        if (go.transform.Find("On").gameObject.activeInHierarchy)
        {
            go.transform.Find("On").gameObject.SetActive(false);
            go.transform.Find("Off").gameObject.SetActive(true);
            Camera.main.GetComponent<AudioSource>().volume = 0f;
            player.GetComponent<AudioSource>().volume = 0f;
        }
        else
        {
            go.transform.Find("On").gameObject.SetActive(true);
            go.transform.Find("Off").gameObject.SetActive(false);
            Camera.main.GetComponent<AudioSource>().volume = 1f;
            player.GetComponent<AudioSource>().volume = 1f;
        }
    }

    public void RandomItem()
    {
        // Picks a uniformly random sprite from the basic troll item dictionary; its name becomes
        // the item key that TrollBTN reads.
        Sprite s = StaticInfo.basicTrollItemDict.Values.ElementAt(UnityEngine.Random.Range(0, StaticInfo.basicTrollItemDict.Count));
        trollBTN.transform.Find("Image").GetComponent<Image>().sprite = s;
    }

    public void JumpBTN()
    {
        player.GetComponent<PlayerController>().JumpBTN();
        // Any jump counts as activity and restarts the 30-second idle timer.
        afkDelay = 30f;
    }

    public void RemoveItem()
    {
        trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;
    }

    /// <summary>
    /// Uses an item by key, or, when given an empty string, by the name of the sprite on the troll
    /// button. Items that need a target play a failure sound and keep the item when no other player
    /// is still more than 3 units before the Flag.
    /// </summary>
    public void TrollBTN(string item)
    {
        afkDelay = 30f;
        if (item.Equals(string.Empty))
        {
            item = trollBTN.transform.Find("Image").GetComponent<Image>().sprite.name;
        }
        object[] arr = { StaticInfo.playerName };
        switch (item)
        {
            // Teleports to the first other player, in shuffled order, who is ahead of this player
            // and not within 3 units of the Flag, using that player's synced realPosition.
            case "TELE":
                List<GameObject> players1 = GameObject.FindGameObjectsWithTag("Player").ToList();
                players1.Remove(player);
                StaticInfo.Shuffle(players1);
                foreach (GameObject p in players1)
                {
                    if (p.transform.position.x < GameObject.Find("Flag").transform.position.x - 3)
                    {
                        if (p.transform.position.x > player.transform.position.x)
                        {
                            player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["Item"]);
                            player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["Tele"]);
                            player.transform.position = p.GetComponent<NetworkSync>().realPosition;
                            trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;
                            StaticInfo.tp_use_item++;
                            StaticInfo.tp_use_teleport++;
                            return;
                        }
                    }
                }
                player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["ClickFail"]);
                break;
            // Drops a saw 6 units behind and 3 units above a random other player who is not near
            // the Flag; the prefab name comes from this player's "Saw" property.
            case "SAW":
                List<GameObject> players2 = GameObject.FindGameObjectsWithTag("Player").ToList();
                players2.Remove(player);
                StaticInfo.Shuffle(players2);
                foreach (GameObject p in players2)
                {
                    if (p.transform.position.x < GameObject.Find("Flag").transform.position.x - 3)
                    {
                        player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["Item"]);
                        PhotonNetwork.Instantiate("TrollItems/" + PhotonNetwork.player.CustomProperties["Saw"], p.transform.position - new Vector3(6f, -3f, 0), Quaternion.identity, 0, arr);
                        trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;
                        StaticInfo.tp_use_item++;
                        StaticInfo.tp_use_saw++;
                        return;
                    }
                }
                player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["ClickFail"]);
                break;
            // Gift box and spike are dropped 2 units behind the user and need no target, so they
            // always consume the item.
            case "GIFTBOX":
                player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["Item"]);
                PhotonNetwork.Instantiate("TrollItems/" + PhotonNetwork.player.CustomProperties["GiftBox"], player.transform.position - new Vector3(2f, 0, 0), Quaternion.identity, 0, arr);
                trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;
                StaticInfo.tp_use_item++;
                StaticInfo.tp_use_giftbox++;
                break;
            case "SPEED":
                player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["Item"]);
                GameObject go = PhotonNetwork.Instantiate("TrollItems/" + PhotonNetwork.player.CustomProperties["Speed"], player.transform.Find("SpeedMark").position, Quaternion.identity, 0, arr);
                go.transform.SetParent(player.transform.Find("SpeedMark"), true);
                // Speeds the runner up to 1.5 for 5 seconds; PlayerController is expected to count
                // speedUpDelay down. The effect prefab is parented to SpeedMark so it follows the
                // character.
                player.GetComponent<PlayerController>().speedUpDelay = 5f;
                player.GetComponent<PlayerController>().speed = 1.5f;
                trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;
                StaticInfo.tp_use_item++;
                StaticInfo.tp_use_speed++;
                break;
            // Does nothing: the item is not consumed and no sound plays.
            case "BALLOON":
                break;
            // Candidates are other players whose rank is still 0 (not finished) and who are not
            // within 3 units of the Flag; the magnet is spent if any exist, but only those within
            // 20 units are pulled.
            case "MAGNET":
                List<GameObject> magnetCandidates = GameObject.FindGameObjectsWithTag("Player").ToList();
                List<GameObject> magnetTargets = new List<GameObject>();
                foreach (GameObject p in magnetCandidates)
                {
                    if ((!p.Equals(player)
                        && (p.GetComponent<PlayerController>().rank.Equals(0)))
                        )
                    {
                        if (p.transform.position.x < GameObject.Find("Flag").transform.position.x - 3)
                        {
                            magnetTargets.Add(p);
                        }
                    }
                }
                if (magnetTargets.Count > 0)
                {
                    player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["Item"]);
                    GameObject go0 = PhotonNetwork.Instantiate("TrollItems/" + PhotonNetwork.player.CustomProperties["Magnet"], player.transform.Find("MagnetMark").position, Quaternion.Euler(0, 0, -90), 0, arr);
                    go0.transform.SetParent(player.transform.Find("MagnetMark"));

                    foreach (GameObject p in magnetTargets)
                    {
                        if (Vector2.Distance((Vector2)player.transform.position, (Vector2)p.transform.position) < 20)
                        {
                            foreach (PhotonPlayer pp in PhotonNetwork.playerList)
                            {
                                // Players are matched by the nickname containing the object name,
                                // and each match gets a "PullBack" RPC that it runs on its own
                                // character.
                                if (pp.NickName.Contains(p.name))
                                {
                                    object[] eArr = { "PullBack", PhotonNetwork.player };
                                    gameObject.GetComponent<PhotonView>().RPC("ServerCommand", pp, eArr);
                                }
                            }
                        }
                    }
                    StaticInfo.tp_use_item++;
                    StaticInfo.tp_use_magnet++;
                    trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;
                }
                else
                {
                    player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["ClickFail"]);
                }
                break;
            // Makes the user invincible; using it while already invincible is refused, so bubbles
            // cannot stack.
            case "BUBBLE":
                if (!player.GetComponent<PlayerController>().isInvincible)
                {
                    player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["Item"]);
                    GameObject go1 = PhotonNetwork.Instantiate("TrollItems/" + PhotonNetwork.player.CustomProperties["Bubble"], player.transform.Find("BubbleMark").position, Quaternion.identity, 0, arr);
                    go1.transform.SetParent(player.transform, true);
                    player.GetComponent<PlayerController>().isInvincible = true;
                    trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;
                    StaticInfo.tp_use_item++;
                    StaticInfo.tp_use_bubble++;
                }
                else
                {
                    player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["ClickFail"]);
                }
                break;
            case "SPIKE":
                player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["Item"]);
                PhotonNetwork.Instantiate("TrollItems/" + PhotonNetwork.player.CustomProperties["Spike"], player.transform.position - new Vector3(2f, 0, 0), Quaternion.identity, 0, arr);
                trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;
                StaticInfo.tp_use_item++;
                StaticInfo.tp_use_spike++;
                break;
            // Strikes one random still-racing player who is not near the Flag; the target's client
            // runs "SpawnLightning" and reports the kill itself.
            case "LIGHTNING":
                List<GameObject> lightningCandidates = GameObject.FindGameObjectsWithTag("Player").ToList();
                List<GameObject> lightningTargets = new List<GameObject>();
                foreach (GameObject p in lightningCandidates)
                {
                    if ((!p.Equals(player)
                        && (p.GetComponent<PlayerController>().rank.Equals(0)))
                        )
                    {
                        if (p.transform.position.x < GameObject.Find("Flag").transform.position.x - 3)
                        {
                            lightningTargets.Add(p);
                        }
                    }
                }
                if (lightningTargets.Count > 0)
                {
                    player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["Item"]);
                    player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["Thunder"]);
                    GameObject go0 = lightningTargets[UnityEngine.Random.Range(0, lightningTargets.Count)];
                    foreach (PhotonPlayer pp in PhotonNetwork.playerList)
                    {
                        if (pp.NickName.Contains(go0.name))
                        {
                            object[] eArr = { "SpawnLightning-" + PhotonNetwork.player.CustomProperties["Lightning"], PhotonNetwork.player };
                            gameObject.GetComponent<PhotonView>().RPC("ServerCommand", pp, eArr);
                            // Only the first PhotonPlayer whose nickname contains the target's
                            // name gets the strike.
                            break;
                        }
                    }
                    StaticInfo.tp_use_item++;
                    StaticInfo.tp_use_lightning++;
                    trollBTN.transform.Find("Image").GetComponent<Image>().sprite = blank;
                }
                else
                {
                    player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["ClickFail"]);
                }
                break;

        }
    }

    /// <summary>
    /// Asks every client, through the server, to check whether the race is over; each one checks on
    /// its own and shows the ranking, but only the master assigns ranks.
    /// </summary>
    public void CheckGameState()
    {
        object[] eArr = { "CheckGameState", PhotonNetwork.player };
        gameObject.GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.AllViaServer, eArr);
    }

    /// <summary>
    /// Broadcasts a kill credited to killer; passing "#SYSTEM" is shown as a plain death.
    /// </summary>
    public void GetKillBroadCast(string killer)
    {
        object[] eArr = { "GetKill-" + killer, PhotonNetwork.player };
        gameObject.GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.AllViaServer, eArr);
    }

    public void ShareIMGBTN()
    {
        StartCoroutine(ShareIMG());
    }

    public IEnumerator ShareIMG()
    {
        // Waiting for the end of the frame ensures ReadPixels reads a fully rendered frame and not
        // a partial one.
        yield return new WaitForEndOfFrame();

        int width = Screen.width;
        int height = Screen.height;
        // Full-screen RGB24 capture with no mipmaps; Apply sends the read pixels to the texture
        // before it is shared.
        var tex = new Texture2D(width, height, TextureFormat.RGB24, false);

        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        UM_ShareUtility.ShareMedia("Let It Goat 2", "Beat my record!", tex);
    }



    /// <summary>
    /// Shuts down chat and the Photon connection before going back to the login scene.
    /// </summary>
    public void ReloadGame()
    {
        GameObject.Find("PhotonChat").GetComponent<PhotonChatManager>().Quit();
        Destroy(GameObject.Find("PhotonChat"));
        PhotonNetwork.Disconnect();
        SceneManager.LoadScene("Login");
    }

    /// <summary>
    /// In quick play, the match's league, gold and win earnings are added to the stored totals and
    /// saved before leaving; in "PWF" mode, it returns to that lobby without leaving the room here;
    /// other modes do nothing.
    /// </summary>
    public void Replay()
    {
        if (StaticInfo.gameMode.Equals("QUICKPLAY"))
        {
            StaticInfo.league += player.GetComponent<PlayerController>().leageEarned;
            StaticInfo.gold += player.GetComponent<PlayerController>().goldEarned;
            StaticInfo.win += player.GetComponent<PlayerController>().winEarned;
            StaticInfo.tp_win += player.GetComponent<PlayerController>().winEarned;
            // Gold and league are written into the SQL text as numbers, while the username travels
            // as the @name parameter; mission progress statements are appended to the same query.
            string q = "update playerInfo set _gold = " + StaticInfo.gold + ",_league = " + StaticInfo.league + " where _username = @name;";
            q += StaticInfo.UpdateMissionProgress();

            ExecuteQuery(q, "@name", StaticInfo.playerName);
            PhotonNetwork.LeaveRoom();
            SceneManager.LoadScene("QuickPlay");
        }
        else if (StaticInfo.gameMode.Equals("PWF"))
        {
            StaticInfo.isBackToPWFLobby = true;
            SceneManager.LoadScene("PWF");
        }

    }

    /// <summary>
    /// Same save as Replay for quick play, but it always leaves the room and loads the lobby scene,
    /// whatever the mode.
    /// </summary>
    public void MainMenu()
    {
        if (StaticInfo.gameMode.Equals("QUICKPLAY"))
        {
            StaticInfo.league += player.GetComponent<PlayerController>().leageEarned;
            StaticInfo.gold += player.GetComponent<PlayerController>().goldEarned;
            StaticInfo.win += player.GetComponent<PlayerController>().winEarned;
            StaticInfo.tp_win += player.GetComponent<PlayerController>().winEarned;
            string q = "update playerInfo set _gold = " + StaticInfo.gold + ",_league = " + StaticInfo.league + " where _username = @name;";
            q += StaticInfo.UpdateMissionProgress();

            ExecuteQuery(q, "@name", StaticInfo.playerName);
        }
        
        PhotonNetwork.LeaveRoom();
        SceneManager.LoadScene("LobbyAlt");
    }

    public void CloseBecomeFriendPanel(GameObject go)
    {
        Destroy(go);
    }

    /// <summary>
    /// The sender's name is read from the Text in the invite prefab; the invite (its parent) is
    /// destroyed, that player's rank bar with the add-friend button is hidden, and the sender is
    /// told through "FriendAccepted".
    /// </summary>
    public void AcceptFriend(Text sender)
    {
        string q = "update playerFriend set _status = 'YES' where _receiver = @name and _sender = @sender  ;";
        ExecuteQuery(q, "@name", StaticInfo.playerName, "@sender", sender.text);

        Destroy(sender.transform.parent.gameObject);
        GameObject.Find(sender.text).transform.Find("RankBar").gameObject.SetActive(false);
        foreach (PhotonPlayer pp in PhotonNetwork.playerList)
        {
            if (pp.NickName.Equals(sender.text))
            {
                object[] eArr = { "FriendAccepted", PhotonNetwork.player };
                gameObject.GetComponent<PhotonView>().RPC("ServerCommand", pp, eArr);
                break;
            }
        }
    }
    /// <summary>
    /// Rejecting deletes the pending request row and closes the invite; the sender is not notified.
    /// </summary>
    public void RejectFriend(Text sender)
    {
        string q = "delete from playerFriend  where _receiver = @name and _sender = @sender  ;";
        ExecuteQuery(q, "@name", StaticInfo.playerName, "@sender", sender.text);

        Destroy(sender.transform.parent.gameObject);
    }



    /// <summary>
    /// Opening or closing the panel flips the toggle's arrow and clears the new-message badge.
    /// </summary>
    public void ToggleChatPanel(GameObject go)
    {
        if (go.activeInHierarchy)
        {
            go.SetActive(false);
            toggleBTN.transform.Find("Text").GetComponent<RectTransform>().rotation = new Quaternion(0f, 0f, 0f, 1f);
            toggleBTN.transform.Find("NewMessage").gameObject.SetActive(false);
        }
        else
        {
            go.SetActive(true);
            toggleBTN.transform.Find("Text").GetComponent<RectTransform>().rotation = new Quaternion(180f, 0f, 0f, 1f);
            toggleBTN.transform.Find("NewMessage").gameObject.SetActive(false);
        }
    }

    public void SendChat()
    {
        // Empty input and the placeholder text are ignored, so only real messages are sent.
        if (inputTXT.text.Length > 0 && !inputTXT.text.Equals("Say something ..."))
        {
            object[] arr = { "Chat-" + inputTXT.text, PhotonNetwork.player };
            // Sent to Others only, because this client adds its own line right below; the
            // receiving "Chat" handler also ignores messages from itself.
            gameObject.GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.Others, arr);

            GameObject go = Instantiate(chatPrefab);
            go.transform.SetParent(chatPrefab.transform.parent, false);
            go.GetComponent<Text>().text = StaticInfo.playerName + " : " + inputTXT.text;
            go.SetActive(true);
            inputTXT.text = "Say something ...";
            StartCoroutine(AutoScroll(go));
            chatPanel.SetActive(true);
            toggleBTN.transform.Find("Text").GetComponent<RectTransform>().rotation = new Quaternion(180f, 0f, 0f, 1f);
        }
    }

    /// <summary>
    /// Waits 0.2 s so the content can grow with the new line before the ScrollRect (two parents up)
    /// is moved to the bottom; 0 means the bottom.
    /// </summary>
    public IEnumerator AutoScroll(GameObject go)
    {
        yield return new WaitForSeconds(.2f);
        go.transform.parent.transform.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 0f;
    }

    /// <summary>
    /// Callback for ExecuteQuery; it only logs the response text, or null when there is no
    /// response.
    /// </summary>
    public void OnRequestFinished(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("Request Finished! Text received: " + (response == null ? null : response.DataAsText));
    }

    public void ExecuteQuery(string query, params object[] values)
    {
        string data = StaticInfo.PostData(query, "", StaticInfo.playerName, StaticInfo.clan, values);
        HTTPRequest request = new HTTPRequest(new Uri("http://game-api.example/LIG2WS/api/IO/Post"), HTTPMethods.Post, OnRequestFinished);
        request.SetHeader("Content-Type", "application/json");
        request.SetHeader("Accept", "application/json");
        request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
        request.Send();
    }

    /// <summary>
    /// Receives every networked command. The verb is the text before the first '-', and the
    /// argument follows it. The sender is passed in the payload, not taken from the message info.
    /// </summary>
    [PunRPC]
    public void ServerCommand(string cmd, PhotonPlayer sender)
    {
        string[] arr = cmd.Split('-');
        switch (arr[0])
        {
            case "Chat":
                // A client's own chat is already shown by SendChat, so it is skipped here.
                if (sender.Equals(PhotonNetwork.player)) { return; }
                if (!chatPanel.activeInHierarchy)
                {
                    toggleBTN.transform.Find("NewMessage").gameObject.SetActive(true);
                }
                GameObject go = Instantiate(chatPrefab);
                go.transform.SetParent(chatPrefab.transform.parent, false);
                // Uses everything after the first '-', so chat text that itself contains hyphens
                // stays whole.
                go.GetComponent<Text>().text = sender.NickName + " : " + cmd.Substring(cmd.IndexOf('-') + 1);
                go.SetActive(true);
                StartCoroutine(AutoScroll(go));
                break;
            // Shown when a player finishes: other players who are not friends get a rank bar with
            // an add-friend button. Ranks 1 to 3 also get a badge, and every rank fills its row in
            // the ranking panel with the player's name and RaceTime to two decimals.
            case "SetRankBar":
                if (!StaticInfo.friendList.Contains(sender.NickName) && !sender.Equals(PhotonNetwork.player))
                {
                    Debug.Log(sender.NickName + " : PLAYER GOAL");
                    GameObject.Find(sender.NickName).transform.Find("RankBar").gameObject.SetActive(true);
                    GameObject.Find(sender.NickName).transform.Find("RankBar").Find("AddFriendBTN").gameObject.SetActive(true);
                }
                switch ((int)sender.CustomProperties["Rank"])
                {
                    case 1:
                        GameObject.Find(sender.NickName).transform.Find("RankBar").Find("R1").gameObject.SetActive(true);
                        canvasInGame.transform.Find("RankingPanel").Find("Name").Find("Player1Name").gameObject.SetActive(true);
                        canvasInGame.transform.Find("RankingPanel").Find("Time").Find("Player1Time").gameObject.SetActive(true);
                        canvasInGame.transform.Find("RankingPanel").Find("Name").Find("Player1Name").GetComponent<Text>().text = "1. " + sender.NickName;
                        canvasInGame.transform.Find("RankingPanel").Find("Time").Find("Player1Time").GetComponent<Text>().text = ((float)sender.CustomProperties["RaceTime"]).ToString("0.00") + "s";
                        break;
                    case 2:
                        GameObject.Find(sender.NickName).transform.Find("RankBar").Find("R2").gameObject.SetActive(true);
                        canvasInGame.transform.Find("RankingPanel").Find("Name").Find("Player2Name").gameObject.SetActive(true);
                        canvasInGame.transform.Find("RankingPanel").Find("Time").Find("Player2Time").gameObject.SetActive(true);
                        canvasInGame.transform.Find("RankingPanel").Find("Name").Find("Player2Name").GetComponent<Text>().text = "2. " + sender.NickName;
                        canvasInGame.transform.Find("RankingPanel").Find("Time").Find("Player2Time").GetComponent<Text>().text = ((float)sender.CustomProperties["RaceTime"]).ToString("0.00") + "s";
                        break;
                    case 3:
                        GameObject.Find(sender.NickName).transform.Find("RankBar").Find("R3").gameObject.SetActive(true);
                        canvasInGame.transform.Find("RankingPanel").Find("Name").Find("Player3Name").gameObject.SetActive(true);
                        canvasInGame.transform.Find("RankingPanel").Find("Time").Find("Player3Time").gameObject.SetActive(true);
                        canvasInGame.transform.Find("RankingPanel").Find("Name").Find("Player3Name").GetComponent<Text>().text = "3. " + sender.NickName;
                        canvasInGame.transform.Find("RankingPanel").Find("Time").Find("Player3Time").GetComponent<Text>().text = ((float)sender.CustomProperties["RaceTime"]).ToString("0.00") + "s";
                        break;
                    case 4:
                        canvasInGame.transform.Find("RankingPanel").Find("Name").Find("Player4Name").gameObject.SetActive(true);
                        canvasInGame.transform.Find("RankingPanel").Find("Time").Find("Player4Time").gameObject.SetActive(true);
                        canvasInGame.transform.Find("RankingPanel").Find("Name").Find("Player4Name").GetComponent<Text>().text = "4. " + sender.NickName;
                        canvasInGame.transform.Find("RankingPanel").Find("Time").Find("Player4Time").GetComponent<Text>().text = ((float)sender.CustomProperties["RaceTime"]).ToString("0.00") + "s";
                        break;
                }
                break;
            case "FriendAccepted":
                GameObject go1 = Instantiate(becomeFriendPrefab);
                go1.transform.SetParent(canvasInGame.transform, false);
                go1.transform.Find("RequestName").GetComponent<Text>().text = sender.NickName;
                go1.SetActive(true);
                break;
            case "FriendRequest":
                GameObject go2 = Instantiate(friendInvitePrefab);
                go2.transform.SetParent(canvasInGame.transform, false);
                go2.transform.Find("RequestName").GetComponent<Text>().text = sender.NickName;
                go2.SetActive(true);
                break;
            // Returns early while any player's RaceTime is 0 or less; adding it to a string before
            // parsing handles both int and float values stored in that property.
            case "CheckGameState":
                foreach (PhotonPlayer p in PhotonNetwork.playerList)
                {
                    if (float.Parse(p.CustomProperties["RaceTime"] + "") <= 0f)
                    {
                        return;
                    }
                }
                List<PhotonPlayer> pList = PhotonNetwork.playerList.ToList();
                // Players are ranked by ascending finish time; the fastest gets rank 1.
                pList = pList.OrderBy(o => (float)o.CustomProperties["RaceTime"]).ToList();
                // Only the master writes ranks and broadcasts "GameEnded", so ranks are assigned
                // once per room.
                if (PhotonNetwork.isMasterClient)
                {
                    int rank = 1;
                    foreach (PhotonPlayer p in pList)
                    {
                        ExitGames.Client.Photon.Hashtable baseHT4 = new ExitGames.Client.Photon.Hashtable();
                        baseHT4.Add("Rank", rank);
                        p.SetCustomProperties(baseHT4);

                        rank++;
                    }
                    object[] eArr9 = { "GameEnded", PhotonNetwork.player };
                    gameObject.GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.AllViaServer, eArr9);
                }
                canvasInGame.transform.Find("RankingPanel").gameObject.SetActive(true);

                break;
            // Once the race is over, the minimap is hidden and the chat controls appear.
            case "GameEnded":
                isGameEnded = true;
                miniMap.SetActive(false);
                chatInput.SetActive(true);
                sendBTN.SetActive(true);
                toggleBTN.SetActive(true);

                break;
            // Handled only on the master: the match starts once the number of Player-tagged
            // objects reaches the room's player count, so the last client to load sets it off.
            case "Loaded":
                if (PhotonNetwork.isMasterClient)
                {
                    if (GameObject.FindGameObjectsWithTag("Player").Count() >= PhotonNetwork.room.PlayerCount)
                    {
                        object[] eArr1 = { "StandBy", PhotonNetwork.player };
                        gameObject.GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.AllViaServer, eArr1);
                    }
                }
                break;
            // Adds remote characters after the local one, keeping the local player at index 0,
            // then starts minimap tracking and the countdown.
            case "StandBy":
                isStandBy = true;
                foreach (GameObject go3 in GameObject.FindGameObjectsWithTag("Player").ToList())
                {
                    if (!go3.Equals(player))
                    {
                        playerInRoom.Add(go3);
                    }
                }
                StartCoroutine(UpdateMiniMap());
                StartCoroutine(CountDown());
                break;
            // Runs on the struck client: it spawns the bolt from its own "Lightning" property and
            // a "Bam" effect, and credits the caster with a kill unless it is invincible.
            case "SpawnLightning":
                player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["Thunder"]);
                player.GetComponent<PlayerController>().aSource.PlayOneShot(StaticInfo.clipDict["Die"]);
                PhotonNetwork.Instantiate("TrollItems/" + PhotonNetwork.player.CustomProperties["Lightning"], player.transform.Find("LightningMark").position, Quaternion.identity, 0);
                PhotonNetwork.Instantiate("TrollItems/Bam", player.transform.Find("Bam").position, Quaternion.identity, 0);
                if (!player.GetComponent<PlayerController>().isInvincible)
                {
                    object[] eArr0 = { "GetKill-" + sender.NickName, PhotonNetwork.player };
                    gameObject.GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.AllViaServer, eArr0);
                }
                // HitByThunder is called even when invincible; PlayerController decides what
                // happens in that case.
                player.GetComponent<PlayerController>().HitByThunder();
                break;
            case "PullBack":
                // A dying character is not pushed; otherwise it is pushed left with a force of
                // 3000.
                if (!player.GetComponent<PlayerController>().animState.Equals(PlayerController.AnimationState.isDying))
                {
                    player.GetComponent<Rigidbody2D>().AddForce(Vector3.left * 3000);
                }
                break;
            case "ShowChat":
                break;
            // The killer's name is the text between the first and second '-'; only that client
            // counts the kill and the 3 gold.
            case "GetKill":
                if (arr[1].Equals(StaticInfo.playerName))
                {
                    StaticInfo.tp_kill++;
                    StaticInfo.kill++;
                    // Once the rank's gold is set, a quick-play result pays the kill with goldEarned when it is saved.
                    if (player.GetComponent<PlayerController>().rank.Equals(0) || !StaticInfo.gameMode.Equals("QUICKPLAY"))
                    {
                        StaticInfo.gold += 3;
                    }
                    // goldEarned always grows by 3, so the quick-play save at the end includes
                    // this kill's gold.
                    player.GetComponent<PlayerController>().goldEarned += 3;
                    if (StaticInfo.gameMode.Equals("QUICKPLAY"))
                    {
                        // Pads to two digits: 7 gold shows "+07" and 12 shows "+12"; the kill
                        // count below is padded the same way.
                        canvasInGame.transform.Find("ResultPanel").Find("SummaryGold").Find("Text").GetComponent<Text>().text = "+" + ((player.GetComponent<PlayerController>().goldEarned > 9) ? "" : "0") + player.GetComponent<PlayerController>().goldEarned;
                    }
                    canvasInGame.transform.Find("ResultPanel").Find("SummaryKill").Find("Text").GetComponent<Text>().text = ((StaticInfo.tp_kill > 9) ? "" : "0") + StaticInfo.tp_kill;
                }
                // Stopping by name only works because the announcement is started by name, so a
                // new message replaces any still on screen.
                StopCoroutine("Announcement");
                if (!arr[1].Equals("#SYSTEM"))
                {
                    StartCoroutine("Announcement", arr[1] + " JUST KILLED " + sender.NickName);
                }
                else
                {
                    StartCoroutine("Announcement", sender.NickName + " JUST DIED");
                }
                break;
        }
        return;
    }

    public void OnJoinedRoom()
    {
        Debug.Log("Room Joined");
    }

    public void OnPhotonPlayerConnected(PhotonPlayer pp)
    {
    }


    /// <summary>
    /// Handles a departure before and during the race, then checks again whether everyone left has
    /// finished.
    /// </summary>
    public void OnPhotonPlayerDisconnected(PhotonPlayer pp)
    {
        // if the countdown has already begun, don't perform this function
        if (PhotonNetwork.isMasterClient && !isStandBy)
        {
            // A departure lowers PlayerCount, so the remaining loaded characters may now be enough
            // to start.
            if (GameObject.FindGameObjectsWithTag("Player").Count() >= PhotonNetwork.room.PlayerCount)
            {
                gameObject.GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.AllViaServer, new object[] { "StandBy", PhotonNetwork.player });
            }
        }


        if (!isGameEnded)
        {
            // A player who had already finished (nonzero Rank) leaves, so the master lowers the
            // room's "Finished" count by one.
            if (!pp.CustomProperties["Rank"].Equals(0))
            {
                if (PhotonNetwork.isMasterClient)
                {
                    ExitGames.Client.Photon.Hashtable ht1 = new ExitGames.Client.Photon.Hashtable();
                    ht1.Add("Status", "Playing");
                    ht1.Add("Finished", (int)PhotonNetwork.room.CustomProperties["Finished"] - 1);
                    PhotonNetwork.room.SetCustomProperties(ht1);
                }
            }

            // Hides minimap slots whose number is above the new player count, as CountDown does.
            if (PhotonNetwork.room.PlayerCount < 4)
            {
                foreach (Transform t in miniMap.transform.Find("Image").transform)
                {
                    if (int.Parse(t.name) > PhotonNetwork.room.PlayerCount)
                    {
                        t.gameObject.SetActive(false);
                    }
                }
            }

            // Without this, a race where only finished players remain would never end.
            CheckGameState();
        }
    }

    public void OnPhotonSerializeView(PhotonStream ps, PhotonMessageInfo pInfo)
    {
    }

    public void OnApplicationFocus(bool status)
    {
    }
}
