/*
 * Runs the private-room lobby scene where up to four players gather before a race. On start it
 * marks the local player as waiting, then the Init coroutine either restores a room the players
 * returned to, creates a new hidden room, or joins a named one. Photon callbacks then fill the
 * player slots. The master client picks the map and starts the race, and every map change, chat
 * line and start order travels as a "Name-argument" string through the ServerCommand RPC. A friend
 * panel is filled from a friend query or from the cached StaticInfo.fsList, and UpdatePlayerStatus
 * keeps it current.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using ExitGames.Client.Photon.Chat;

public class PWFManager : MonoBehaviour {

    public GameObject ground,loadingPanel;
	public Text loadingText,mapName;
	/// <summary>
	/// Fixed set of player slot objects. An inactive slot counts as free, and a player takes the
	/// first free one in list order.
	/// </summary>
	public List<GameObject> playerList;
	public GameObject nextMapBTN,prevMapBTN;
	public GameObject chatOrFriendBTN,playBTN,quitBTN;
	public Image mapBG;
	/// <summary>
	/// Position in the iteration order of StaticInfo.mapSpriteDict.Values, kept between 0 and Count
	/// - 1 by NextMap and PrevMap.
	/// </summary>
	public int currentMapIndex;
	/// <summary>
	/// isLoaded is set once the room is entered and releases Init's final wait. isFLLoaded is set
	/// once the friend panel has its data.
	/// </summary>
	public bool isLoaded,isFLLoaded;
    public PhotonChatManager pcm;
    public GameObject friendPrefab,chatPrefab;
    public GameObject notificationPanel, chatPanel, friendPanel, friendNotReadyPrefab;
    public Text chatInput,friendCount;
    /// <summary>
    /// The open on-screen keyboard, polled in Update and cleared once its input has been used.
    /// </summary>
    public TouchScreenKeyboard tsk;
    public Text inputTXT;
    public Button confirmBTN;

    void Start () {
        // When sound effects are switched off, the camera's AudioSource is muted, and
        // PlayClickSound plays through that same source.
        if (PlayerPrefs.GetString("SFX").Equals("OFF"))
        {
            Camera.main.GetComponent<AudioSource>().volume = 0;
        }
        // Resets the local player's race properties so results from an earlier race do not carry
        // into this lobby.
        Hashtable h = new Hashtable();
        h.Add("Rank", 0);
        h.Add("RaceTime", 0.0f);
        h.Add("Status", "Waiting");
        PhotonNetwork.player.SetCustomProperties(h);
        StartCoroutine(Init());
        StaticInfo.gameMode = "PWF";
        StartCoroutine(LoadingText());
        StaticInfo.isAvailable = false;
        pcm = GameObject.Find("PhotonChat").transform.GetComponent<PhotonChatManager>();
        pcm.cc.SetOnlineStatus(ChatUserStatus.Playing);
        pcm.pwf = this;
        // Removing and then adding the same names makes the chat client register the current
        // friend list again.
        pcm.cc.RemoveFriends(StaticInfo.friendList.ToArray());
        pcm.cc.AddFriends(StaticInfo.friendList.ToArray());
        // In the lobby, Photon is asked for friend states and OnUpdatedFriendList builds the rows.
        // Outside the lobby, as when returning from a race, the rows are rebuilt from the statuses
        // cached in StaticInfo.fsList.
        if (PhotonNetwork.insideLobby)
        {
            if (StaticInfo.friendList != null && StaticInfo.friendList.Count > 0)
            {
                PhotonNetwork.FindFriends(StaticInfo.friendList.ToArray());
            }
            else
            {
                isFLLoaded = true;
            }
        }
        else
        {
           // The status strings tested here are the ones OnUpdatedFriendList stores, so the two
           // places must use the same spelling.
           if(StaticInfo.fsList != null)
            {
                foreach(StaticInfo.FriendStatus fs in StaticInfo.fsList)
                {
                    GameObject go = Instantiate(friendPrefab);
                    go.transform.SetParent(friendPrefab.transform.parent, false);
                    go.transform.Find("FriendName").GetComponent<Text>().text = fs.username;
                    if (fs.status.Equals("BUSY"))
                    {
                        go.transform.Find("StatusText").GetComponent<Text>().text = "BUSY";
                        go.transform.Find("StatusImage").GetComponent<Image>().color = Color.yellow;
                        go.transform.Find("InviteBTN").gameObject.SetActive(false);
                    }
                    else if (fs.status.Equals("AVAILABLE"))
                    {
                        go.transform.Find("StatusText").GetComponent<Text>().text = "AVAILABLE";
                        go.transform.Find("StatusImage").GetComponent<Image>().color = Color.green;
                        go.transform.Find("InviteBTN").gameObject.SetActive(true);
                    }
                    else if (fs.status.Equals("OFFLINE"))
                    {
                        go.transform.Find("StatusText").GetComponent<Text>().text = "OFFLINE";
                        go.transform.Find("StatusImage").GetComponent<Image>().color = Color.grey;
                        go.transform.Find("InviteBTN").gameObject.SetActive(false);
                    }
                    // The row is named after the friend so that InviteFriend and
                    // UpdatePlayerStatus can find it by username.
                    go.name = fs.username;
                    go.SetActive(true);
                }
            }
        }
    }

    private void Update()
    {
        // When the touch keyboard finishes, its text is copied into the field chosen by OpenTSK
        // and the button chosen by SelectButtonForTSK is clicked. That means SelectButtonForTSK
        // has to be called before the keyboard closes, or confirmBTN points at an older button.
        if(tsk != null && tsk.done == true)
        {
            inputTXT.text = tsk.text;
            confirmBTN.onClick.Invoke();
            tsk = null;
        }
        // The check on whether the panel is already shown keeps this from running again on every
        // frame while the connection stays down.
        if (!PhotonNetwork.connected && !notificationPanel.transform.Find("DisconnectedPrefab").gameObject.activeInHierarchy)
        {
            notificationPanel.SetActive(true);
            notificationPanel.transform.Find("DisconnectedPrefab").gameObject.SetActive(true);
        }
    }

    public void OpenTSK(Text txtInput)
    {
        inputTXT = txtInput;
        tsk = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default);
    }

    public void SelectButtonForTSK(Button cButton)
    {
        confirmBTN = cButton;
    }

    /// <summary>
    /// Waits until the client reaches the lobby or is returning from a race, then takes one of
    /// three paths. The return path restores the existing room. Without the private-join flag it
    /// creates a new room. Otherwise it joins StaticInfo.privateRoomName. After that it waits for
    /// isLoaded, which the return path sets itself and OnJoinedRoom sets for the other two.
    /// </summary>
    public IEnumerator Init()
    {
        while (!PhotonNetwork.insideLobby && !StaticInfo.isBackToPWFLobby)
        {
            yield return null;
        }
        if (StaticInfo.isBackToPWFLobby)
        {
            isFLLoaded = true;
            isLoaded = true;
            loadingPanel.SetActive(false);
            quitBTN.GetComponent<Button>().interactable = true;
            ground.SetActive(true);
            // Only the master client gets the play, map and friend controls and resets the shared
            // room state. Other clients see the chat panel only.
            if (PhotonNetwork.isMasterClient)
            {
                playBTN.SetActive(true);
                chatOrFriendBTN.SetActive(true);
                nextMapBTN.SetActive(true);
                prevMapBTN.SetActive(true);
                Hashtable h = new Hashtable();
                h.Add("Status", "Waiting");
                h.Add("Type", "Private");
                int map1 = Random.Range(0,StaticInfo.mapSpriteDict.Count);
                int map2 = 0;
                // Draws again until map2 differs from map1, so the two stored maps are always
                // distinct. With three maps and map1 = 1, for example, draws of 1 are thrown away
                // until a 0 or a 2 comes up.
                do
                { 
                    map2 = Random.Range(0, StaticInfo.mapSpriteDict.Count);
                }
                while(map2.Equals(map1));
                h["Map1"] = map1;
                h["Map2"] = map2;
                h.Add("Finished", 0);
                h.Add("Rank1", string.Empty);
                h.Add("Rank2", string.Empty);
                h.Add("Rank3", string.Empty);
                h.Add("Rank4", string.Empty);
                // Each per-player key left from the race is set to null in the same update. Photon
                // removes a custom property that is set to null.
                foreach (string k in PhotonNetwork.room.CustomProperties.Keys)
                {
                    if(k.Contains("Player-"))
                    h.Add(k, null);
                }
                PhotonNetwork.room.SetCustomProperties(h);
            }
            else
            {
                playBTN.SetActive(false);
                chatOrFriendBTN.SetActive(false);
                chatPanel.SetActive(true);
                friendPanel.SetActive(false);
                nextMapBTN.SetActive(false);
                prevMapBTN.SetActive(false);
            }
            // The flag is cleared so that the next entry into this scene goes through lobby
            // matching again.
            StaticInfo.isBackToPWFLobby = false;
            foreach (PhotonPlayer p in PhotonNetwork.playerList)
            {
                foreach (GameObject go in playerList)
                {
                    if (!go.activeInHierarchy)
                    {
                        go.SetActive(true);
                        go.transform.Find("Username").GetComponent<Text>().text = p.NickName;
                        go.transform.Find("_Normal").GetComponent<PlayerSkinDisplayer>().Init(p.CustomProperties["Character"] + string.Empty);
                        // A clan tag is shown as "[Clan]" above the nickname only when it exists
                        // and contains none of '$', '@' or '#'. In every other case the nickname
                        // is shown alone.
                        if (p.CustomProperties["Clan"] != null && !p.CustomProperties["Clan"].ToString().Contains("$") 
                            && !p.CustomProperties["Clan"].ToString().Contains("@") && !p.CustomProperties["Clan"].ToString().Contains("#"))
                        {
                            go.transform.Find("Name").GetComponent<Text>().text = "[" + p.CustomProperties["Clan"] + "]\n" + p.NickName;
                        }
                        else
                        {
                            go.transform.Find("Name").GetComponent<Text>().text = p.NickName;
                        }
                        break;
                    }
                }

            }
        }
        else if(!StaticInfo.isJoiningPrivateRoom)
        {
            playBTN.SetActive(true);
            chatOrFriendBTN.SetActive(true);
            nextMapBTN.SetActive(true);
            prevMapBTN.SetActive(true);
            TryToCreateRoom();

        }
        else
        {
            playBTN.SetActive(false);
            chatOrFriendBTN.SetActive(false);
            chatPanel.SetActive(true);
            friendPanel.SetActive(false);
            nextMapBTN.SetActive(false);
            prevMapBTN.SetActive(false);
            TryToJoinRoom();
        }
        // OnJoinedRoom or OnPhotonJoinRoomFailed drives the next step. This wait only holds the
        // coroutine open until loading is done.
        while (!isLoaded)
        {
            yield return null;
        }      

    }

    /// <summary>
    /// The button's caption names the panel it will open next. A "CHAT" caption switches to the
    /// chat panel and hides the new-message marker, and any other caption switches back to the
    /// friend list.
    /// </summary>
    public void ToggleChatAndFriendList(Text btn)
    {
        if (btn.text.Equals("CHAT"))
        {
            btn.transform.parent.Find("NewMessage").gameObject.SetActive(false);
            btn.text = "FRIEND";
            friendPanel.SetActive(false);
            chatPanel.SetActive(true);
        }
        else
        {
            btn.text = "CHAT";
            friendPanel.SetActive(true);
            chatPanel.SetActive(false);
        }
    }

    public void PlayClickSound()
    {
        Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
    }

    public void QuitPWF()
    {
        PhotonNetwork.LeaveRoom();
        SceneManager.LoadScene("LobbyAlt");
    }

    /// <summary>
    /// The button sits inside a friend row named after that friend, so the parent's name is both
    /// the recipient and part of the message. For friend "Ann" in room "R", the text is
    /// "#RoomInvite-Ann-R". The button then stays disabled while ReActiveButton counts down.
    /// </summary>
    public void InviteFriend(GameObject go)
    {
        pcm.cc.SendPrivateMessage(go.transform.parent.name,"#RoomInvite-"+go.transform.parent.name+"-"+PhotonNetwork.room.Name,false);
        go.GetComponent<Button>().interactable = false;
        StartCoroutine(ReActiveButton(go));
    }

    public void NextMap()
    {
        // Does nothing on the last map. With five maps, index 4 is the limit. AllBufferedViaServer
        // also echoes the change back to this client, and the server keeps it buffered so players
        // who join later see the current map.
        if (currentMapIndex < StaticInfo.mapSpriteDict.Count - 1)
        {
            currentMapIndex++;
            object[] param = new object[2];
            param[0] = "ChangeMap-" + currentMapIndex;
            param[1] = PhotonNetwork.player;
            gameObject.GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.AllBufferedViaServer, param);
            mapBG.sprite = StaticInfo.mapSpriteDict.Values.ElementAt(currentMapIndex);
            mapName.text = mapBG.sprite.name;
        }
    }
    public void PrevMap()
    {
        // Does nothing at index 0. Otherwise it works the same way as NextMap.
        if (currentMapIndex > 0)
        {
            currentMapIndex--;
            object[] param = new object[2];
            param[0] = "ChangeMap-" + currentMapIndex;
            param[1] = PhotonNetwork.player;
            gameObject.GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.AllBufferedViaServer, param);
            mapBG.sprite = StaticInfo.mapSpriteDict.Values.ElementAt(currentMapIndex);
            mapName.text = mapBG.sprite.name;
        }
    }

    public void Chat()
    {
        // The placeholder text the field is reset to, "Say something ...", is never sent, and
        // neither is an empty field.
        if(inputTXT.text.Length > 0 && !inputTXT.text.Equals("Say something ..."))
        {
            object[] param = new object[2];
            param[0] = "Chat-" + inputTXT.text;
            param[1] = PhotonNetwork.player;
            // Sent only to the others, because the local copy of the line is added right below
            // without waiting for the network.
            gameObject.GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.Others, param);
            GameObject message = Instantiate(chatPrefab);
            message.transform.SetParent(chatPrefab.transform.parent, false);
            message.GetComponent<Text>().text = StaticInfo.playerName + " : " + inputTXT.text;
            message.SetActive(true);
            inputTXT.text = "Say something ...";
            StartCoroutine(AutoScroll(message));
        }
    }

    public void Play()
    {
        // Refuses to start while any player's Status is still "Playing". The first such player is
        // named in the notification panel.
        foreach(PhotonPlayer p in PhotonNetwork.playerList)
        {
           if( p.CustomProperties["Status"].Equals("Playing"))
            {
                notificationPanel.SetActive(true);
                friendNotReadyPrefab.SetActive(true);
                friendNotReadyPrefab.transform.Find("Name").GetComponent<Text>().text = p.NickName;
                return;
            }
        }

        // Clears the local copy of the room properties, then writes a fresh waiting state to the
        // server before the scene changes.
        PhotonNetwork.room.CustomProperties.Clear();
        Hashtable h = new Hashtable();
        h.Add("Status", "Waiting");
        h.Add("Type", "Private");
        h.Add("Finished", 0);
        PhotonNetwork.room.SetCustomProperties(h);
        object[] param = new object[2];
        // The map is named by its sprite, and the same name is used as the scene to load. The
        // other clients load it when they receive the "Start" command.
        param[0] = "Start-" + mapBG.sprite.name;
        param[1] = PhotonNetwork.player;
        gameObject.GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.Others, param);
        PhotonNetwork.LoadLevel(mapBG.sprite.name);
    }

    public void ReloadGame()
    {
        // The chat object is shut down and destroyed before going back to login, so a fresh one
        // can be created there.
        GameObject.Find("PhotonChat").GetComponent<PhotonChatManager>().Quit();
        Destroy(GameObject.Find("PhotonChat"));
        SceneManager.LoadScene("Login");
    }

    [PunRPC]
    public void ServerCommand(string cmd, PhotonPlayer sender)
    {
        // The command word is the text before the first '-'. For example, "ChangeMap-3" gives
        // "ChangeMap" with argument 3, and "Chat-hi-there" gives "Chat". Calls that have no sender
        // are ignored.
        string cm = cmd.Split('-')[0];
        if (sender == null)
            return;
        switch (cm)
        {
            case "ChangeMap":
                // The index is resolved against the order of mapSpriteDict.Values on this client,
                // so every client needs the same dictionary order for all of them to show the same
                // map.
                int mapIndex = int.Parse(cmd.Split('-')[1]);
                mapBG.sprite = StaticInfo.mapSpriteDict.Values.ElementAt(mapIndex);
                mapName.text = mapBG.sprite.name;
                break;
            case "Chat":
                // Lines that came from this client are skipped, because Chat already added them
                // locally.
                if (sender.Equals(PhotonNetwork.player))
                {
                    return;
                }
                // The new-message marker is shown only while the chat panel is hidden.
                // ToggleChatAndFriendList clears it.
                if (!chatPanel.activeInHierarchy)
                {
                    chatOrFriendBTN.transform.Find("NewMessage").gameObject.SetActive(true);
                }
                GameObject message = Instantiate(chatPrefab);
                message.transform.SetParent(chatPrefab.transform.parent, false);
                // Everything after the first '-' is the message, so any dashes inside the chat
                // text are kept.
                message.GetComponent<Text>().text = sender.NickName + " : " + cmd.Substring(cmd.IndexOf('-') + 1);
                message.SetActive(true);
                StartCoroutine(AutoScroll(message));
                break;
            case "Start":
                Debug.Log("START GAME");
                PhotonNetwork.LoadLevel(cmd.Split('-')[1]);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Re-enables quitting, skips the local player, who was placed by OnJoinedRoom, and puts the
    /// newcomer in the first free slot using the same clan rule as Init.
    /// </summary>
    public void OnPhotonPlayerConnected(PhotonPlayer pp)
    {
        quitBTN.GetComponent<Button>().interactable = true;
        if (pp.Equals(PhotonNetwork.player))
        {
            return;
        }
        foreach (GameObject go in playerList)
        {
            if (!go.activeInHierarchy)
            {
                go.transform.Find("Username").GetComponent<Text>().text = pp.NickName;
                go.transform.Find("_Normal").GetComponent<PlayerSkinDisplayer>().Init(pp.CustomProperties["Character"] + string.Empty);
                go.SetActive(true);
                if (pp.CustomProperties["Clan"] != null && !pp.CustomProperties["Clan"].ToString().Contains("$")
                            && !pp.CustomProperties["Clan"].ToString().Contains("@") && !pp.CustomProperties["Clan"].ToString().Contains("#"))
                {
                    go.transform.Find("Name").GetComponent<Text>().text = "[" + pp.CustomProperties["Clan"] + "]\n" + pp.NickName;
                }
                else
                {
                    go.transform.Find("Name").GetComponent<Text>().text = pp.NickName;
                }
                break;
            }
        }

    }

    /// <summary>
    /// A player's slot is found by matching the nickname shown in its Username text, and that slot
    /// is freed by deactivating it.
    /// </summary>
    public void OnPhotonPlayerDisconnected(PhotonPlayer pp)
    {
        foreach (GameObject go in playerList)
        {
            if (go.transform.Find("Username").GetComponent<Text>().text.Equals(pp.NickName))
            {
                go.SetActive(false);
                break;
            }
        }
        // When fewer than two players remain, quitting is enabled again.
        if (PhotonNetwork.room.PlayerCount < 2)
        {
            StopCoroutine("CountDown");
            quitBTN.GetComponent<Button>().interactable = true;
        }
  
    }

    /// <summary>
    /// After a 0.1 s delay, the message is moved to the top of its own rect and the scroll view is
    /// set to its bottom, a vertical position of 0, so the newest line is visible. The message's
    /// grandparent must carry the ScrollRect.
    /// </summary>
    public IEnumerator AutoScroll(GameObject go)
    {
        yield return new WaitForSeconds(0.1f);
        go.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        go.transform.parent.transform.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 0;
    }

    /// <summary>
    /// Shows a countdown from 5 to 0 on the button, one step per second, and after about six
    /// seconds restores the "INVITE" caption and makes the button usable again.
    /// </summary>
    public IEnumerator ReActiveButton(GameObject go)
    {
        go.transform.Find("Text").GetComponent<Text>().text = "5";
        yield return new WaitForSeconds(1);
        go.transform.Find("Text").GetComponent<Text>().text = "4";
        yield return new WaitForSeconds(1);
        go.transform.Find("Text").GetComponent<Text>().text = "3";
        yield return new WaitForSeconds(1);
        go.transform.Find("Text").GetComponent<Text>().text = "2";
        yield return new WaitForSeconds(1);
        go.transform.Find("Text").GetComponent<Text>().text = "1";
        yield return new WaitForSeconds(1);
        go.transform.Find("Text").GetComponent<Text>().text = "0";
        yield return new WaitForSeconds(1);
        go.transform.Find("Text").GetComponent<Text>().text = "INVITE";
        go.GetComponent<Button>().interactable = true;
    }

    /// <summary>
    /// Picks the caption once when the coroutine starts. "RETURNING TO LOBBY" takes priority over
    /// the join caption. The dots then cycle every 0.2 s until the coroutine is stopped.
    /// </summary>
    public IEnumerator LoadingText() {
        string s = "CREATING ROOM";
        if (StaticInfo.isJoiningPrivateRoom)
        {
            s = "JOINING ROOM";
        }
        if (!PhotonNetwork.insideLobby)
        {
            s = "RETURNING TO LOBBY";
        }
        while (true)
        {
            loadingText.text = s + "\n.";
            yield return new WaitForSeconds(0.2f);
            loadingText.text = s + "\n..";
            yield return new WaitForSeconds(0.2f);
            loadingText.text = s + "\n...";
            yield return new WaitForSeconds(0.2f);
            yield return null;
        }
    }

    public IEnumerator CountDown()
    {
        StaticInfo.gameMode = "PWF";
        yield return new WaitForSeconds(1);
        quitBTN.GetComponent<Button>().interactable = false;
    }

    /// <summary>
    /// Shows a three-second countdown, then leaves the room and loads the lobby scene. It is
    /// started after StopAllCoroutines, so the loading animation does not overwrite this text.
    /// </summary>
    public IEnumerator BackToMainMenu()
    {

        loadingText.text = "PROBLEM OCCURED WHILE JOINING ROOM\nBACK TO MAIN MENU IN 3s";
        yield return new WaitForSeconds(1);
        loadingText.text = "PROBLEM OCCURED WHILE JOINING ROOM\nBACK TO MAIN MENU IN 2s";
        yield return new WaitForSeconds(1);
        loadingText.text = "PROBLEM OCCURED WHILE JOINING ROOM\nBACK TO MAIN MENU IN 1s";
        yield return new WaitForSeconds(1);
        PhotonNetwork.LeaveRoom();
        SceneManager.LoadScene("LobbyAlt");
    }

    /// <summary>
    /// Finds the friend row whose object name equals the username and maps the chat status to the
    /// same labels, colours and invite-button visibility that Start uses. Any other status leaves
    /// the row as it is.
    /// </summary>
    public void UpdatePlayerStatus(string username, int status)
    {
        foreach(Transform t in friendPrefab.transform.parent)
        {
            if (username.Equals(t.name))
            {
                switch (status)
                {
                    case ChatUserStatus.Playing:
                        t.transform.Find("StatusText").GetComponent<Text>().text = "BUSY";
                        t.transform.Find("StatusImage").GetComponent<Image>().color = Color.yellow;
                        t.transform.Find("InviteBTN").gameObject.SetActive(false);
                        break;
                    case ChatUserStatus.Offline:
                        t.transform.Find("StatusText").GetComponent<Text>().text = "OFFLINE";
                        t.transform.Find("StatusImage").GetComponent<Image>().color = Color.grey;
                        t.transform.Find("InviteBTN").gameObject.SetActive(false);
                        break;
                    case ChatUserStatus.Online:
                        t.transform.Find("StatusText").GetComponent<Text>().text = "AVAILABLE";
                        t.transform.Find("StatusImage").GetComponent<Image>().color = Color.green;
                        t.transform.Find("InviteBTN").gameObject.SetActive(true);
                        break;
                    default:
                        break;
                }
            }
        }
    }

    public void TryToCreateRoom()
    {
        // The room is hidden from the lobby listing, so it can only be entered by its exact name.
        // CleanupCacheOnLeave is false, so buffered RPCs such as map changes stay in the room
        // after their sender leaves.
        RoomOptions ro = new RoomOptions();
        ro.MaxPlayers = 4;
        ro.IsVisible = false;
        ro.CleanupCacheOnLeave = false;
        ro.CustomRoomProperties = new Hashtable();
        ro.CustomRoomProperties.Add("Status", "Waiting");
        ro.CustomRoomProperties.Add("Type", "Private");
        ro.CustomRoomProperties.Add("Finished", 0);
        // Only these three keys are visible to clients that are still in the lobby.
        ro.CustomRoomPropertiesForLobby = new string[] { "Status", "Finished", "Type" };
        // The name is "Private:" followed by the player's name and a random number from 1 to
        // 999998, for example "Private:" + name + "42".
        PhotonNetwork.CreateRoom("Private:"+StaticInfo.playerName+Random.Range(1,999999), ro, TypedLobby.Default);
        Debug.Log("Room Created");
        StaticInfo.isAvailable = false;
    }

    public void TryToJoinRoom()
    {
        PhotonNetwork.JoinRoom(StaticInfo.privateRoomName);
    }
    /// <summary>
    /// Hides the loading panel, shows the scene and fills the slots for everyone already in the
    /// room, the local player included. The first player in the list takes the first free slot.
    /// </summary>
    public void OnJoinedRoom()
    {
        isLoaded = true;
        loadingPanel.SetActive(false);
        quitBTN.GetComponent<Button>().interactable = true;
        ground.SetActive(true);
        foreach (PhotonPlayer p in PhotonNetwork.playerList)
        {
            foreach (GameObject go in playerList)
            {
                if (!go.activeInHierarchy)
                {
                    go.SetActive(true);
                    go.transform.Find("Username").GetComponent<Text>().text = p.NickName;
                    go.transform.Find("_Normal").GetComponent<PlayerSkinDisplayer>().Init(p.CustomProperties["Character"] + string.Empty);
                    if (p.CustomProperties["Clan"] != null && !p.CustomProperties["Clan"].ToString().Contains("$")
                            && !p.CustomProperties["Clan"].ToString().Contains("@") && !p.CustomProperties["Clan"].ToString().Contains("#"))
                    {
                        go.transform.Find("Name").GetComponent<Text>().text = "[" + p.CustomProperties["Clan"] + "]\n" + p.NickName;
                    }
                    else
                    {
                        go.transform.Find("Name").GetComponent<Text>().text = p.NickName;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// If creating or matching into a room fails, a new room is created. If a named private room
    /// cannot be joined, all coroutines (the loading animation among them) are stopped and the
    /// client returns to the main menu.
    /// </summary>
    public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        if (!StaticInfo.isJoiningPrivateRoom)
        {
            TryToCreateRoom();
        }
        else
        {
            StopAllCoroutines();
            StartCoroutine(BackToMainMenu());
        }
        Debug.Log("Room Join FAILED : " + codeAndMsg[1]);
    }

    /// <summary>
    /// Builds one friend row for each entry Photon returned, so every call adds rows rather than
    /// replacing them. The same statuses are written to StaticInfo.fsList, which Start uses later
    /// when it rebuilds the panel outside the lobby.
    /// </summary>
    public void OnUpdatedFriendList()
    {
        StaticInfo.fsList = new List<StaticInfo.FriendStatus>();
        foreach (FriendInfo fi in PhotonNetwork.Friends)
        {
            StaticInfo.FriendStatus fs = new StaticInfo.FriendStatus();
            fs.username = fi.Name;
            GameObject go = Instantiate(friendPrefab);
            go.transform.SetParent(friendPrefab.transform.parent, false);
            go.transform.Find("FriendName").GetComponent<Text>().text = fi.Name;
            // An online friend who is in a room is shown as BUSY with no invite button. An online
            // friend who is not in a room is AVAILABLE and can be invited. Anyone not online is
            // OFFLINE.
            if (fi.IsOnline)
            {
                if (fi.IsInRoom)
                {
                    fs.status = "BUSY";
                    go.transform.Find("StatusText").GetComponent<Text>().text = "BUSY";
                    go.transform.Find("StatusImage").GetComponent<Image>().color = Color.yellow;
                    go.transform.Find("InviteBTN").gameObject.SetActive(false);
                } else
                {
                    fs.status = "AVAILABLE";
                    go.transform.Find("StatusText").GetComponent<Text>().text = "AVAILABLE";
                    go.transform.Find("StatusImage").GetComponent<Image>().color = Color.green;
                    go.transform.Find("InviteBTN").gameObject.SetActive(true);
                }
            }
            else
           if (!fi.IsOnline)
            {
                fs.status = "OFFLINE";
                go.transform.Find("StatusText").GetComponent<Text>().text = "OFFLINE";
                go.transform.Find("StatusImage").GetComponent<Image>().color = Color.grey;
                go.transform.Find("InviteBTN").gameObject.SetActive(false);
            }
            go.name = fi.Name;
            go.SetActive(true);
            StaticInfo.fsList.Add(fs);
        }
        // Marks the friend panel as loaded. This also happens when no friends came back.
        isFLLoaded = true;
    }

    /// <summary>
    /// When this client becomes the master, it takes over the host controls, including the "FRIEND"
    /// caption that matches the chat panel shown to guests. It then resets the room to the same
    /// waiting state that Init writes on the return path.
    /// </summary>
    public void OnMasterClientSwitched(PhotonPlayer pp) {
        if (pp.Equals(PhotonNetwork.player))
        {
            playBTN.SetActive(true);
            chatOrFriendBTN.SetActive(true);
            chatOrFriendBTN.transform.Find("Text").GetComponent<Text>().text = "FRIEND";
            nextMapBTN.SetActive(true);
            prevMapBTN.SetActive(true);
            Hashtable h = new Hashtable();
            h.Add("Status", "Waiting");
            h.Add("Type", "Private");
            int map1 = Random.Range(0, StaticInfo.mapSpriteDict.Count);
            int map2 = 0;
            do
            {
                map2 = Random.Range(0, StaticInfo.mapSpriteDict.Count);
            }
            while (map2.Equals(map1));
            h["Map1"] = map1;
            h["Map2"] = map2;
            h.Add("Finished", 0);
            h.Add("Rank1", string.Empty);
            h.Add("Rank2", string.Empty);
            h.Add("Rank3", string.Empty);
            h.Add("Rank4", string.Empty);
            foreach (string k in PhotonNetwork.room.CustomProperties.Keys)
            {
                if (k.Contains("Player-"))
                    h.Add(k, null);
            }
            PhotonNetwork.room.SetCustomProperties(h);
        }
    }
}
