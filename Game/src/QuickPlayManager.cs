/*
 * Runs the quick-play waiting room over Photon. Start marks the player busy, starts Init and
 * starts the loading animation. Init waits for the lobby, then joins an open waiting room or
 * creates one with two distinct random maps. After OnJoinedRoom sets isLoaded, Init fills in the
 * map buttons and player slots. Vote counts live only as text on the buttons and are mirrored to
 * other clients through the ServerCommand RPC. When the master client sees more than one player,
 * it broadcasts CountDown, and every client then loads the map with more votes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;

public class QuickPlayManager : MonoBehaviour 
{
	public GameObject ground;
	public GameObject loadingPanel;
	public Text countDownText, loadingText;
	/// <summary>
	/// Player slot objects; an inactive slot is free, and its Username text is what a disconnect is
	/// matched against.
	/// </summary>
	public List<GameObject> playerList;
	public GameObject map1BTN, map2BTN;
	public Button quitBTN;
	/// <summary>
	/// The local vote: 0 for none, 1 for map 1, 2 for map 2; it decides whether a click adds a vote
	/// or moves one.
	/// </summary>
	public int vote;
	/// <summary>
	/// Set by OnJoinedRoom; Init polls it before reading room properties.
	/// </summary>
	public bool isLoaded;
	public PhotonChatManager pcm;
	public GameObject notificationPanel;

	// Use this for initialization
	void Start () 
	{
		// Only an explicit "OFF" mutes; a missing key reads as an empty string and leaves the
		// volume as it is.
		if(PlayerPrefs.GetString("SFX").Equals("OFF"))
		{
			Camera.main.GetComponent<AudioSource>().volume = 0f;
		}
		
		StaticInfo.gameMode = "QUICKPLAY";
		
		StaticInfo.isAvailable = false;
		pcm = GameObject.Find("PhotonChat").transform.GetComponent<PhotonChatManager>();
		pcm.cc.SetOnlineStatus(6);
		
		StartCoroutine(Init());
		StartCoroutine(LoadingText());
	}

	void Update()
	{
		// Polled every frame; the active check stops the notification from being re-shown once it
		// is up.
		if(!PhotonNetwork.connected && !notificationPanel.transform.Find("DisconnectedPrefab").gameObject.activeInHierarchy)
		{
			notificationPanel.SetActive(true);
			notificationPanel.transform.Find("DisconnectedPrefab").gameObject.SetActive(true);
		}
	}

	public IEnumerator Init () 
	{
		// Waits a frame at a time until the client is in the lobby, where the room list that
		// TryToJoinOrCreateRoom reads is available.
		while(!PhotonNetwork.insideLobby)
		{
			yield return null;
		}

		ExitGames.Client.Photon.Hashtable hT = new ExitGames.Client.Photon.Hashtable();
		// Resets MapVoted so other clients' disconnect handler does not subtract a stale vote for
		// this player.
		hT.Add("MapVoted",0);
		PhotonNetwork.player.SetCustomProperties(hT);

		TryToJoinOrCreateRoom();

		while(!isLoaded)
		{
			yield return null;
		}

		// The room stores map positions within mapSpriteDict.Values, and ElementAt turns them back
		// into sprites. The sprite name serves as both the button label and the level that
		// CountDown loads.
		map1BTN.GetComponent<Image>().sprite = StaticInfo.mapSpriteDict.Values.ElementAt((int)PhotonNetwork.room.CustomProperties["Map1"]);
		map2BTN.GetComponent<Image>().sprite = StaticInfo.mapSpriteDict.Values.ElementAt((int)PhotonNetwork.room.CustomProperties["Map2"]);
		map1BTN.transform.Find("Text").GetComponent<Text>().text = map1BTN.GetComponent<Image>().sprite.name;
		map2BTN.transform.Find("Text").GetComponent<Text>().text = map2BTN.GetComponent<Image>().sprite.name;

		// Each room member, the local one included, takes the first inactive slot; the break stops
		// one player filling several slots.
		foreach(PhotonPlayer pp in PhotonNetwork.playerList)
		{
			foreach(GameObject player in playerList)
			{
				if(!player.activeInHierarchy)
				{
					// The clan is shown as a bracketed prefix only when it contains none of "$",
					// "@" or "#"; otherwise only the nickname is shown.
					if(!pp.CustomProperties["Clan"].ToString().Contains("$") && !pp.CustomProperties["Clan"].ToString().Contains("@") && !pp.CustomProperties["Clan"].ToString().Contains("#"))
					{
						player.transform.Find("Name").GetComponent<Text>().text = "[" + pp.CustomProperties["Clan"] + "]" + "\n" + pp.NickName;
					}
					else
					{
						player.transform.Find("Name").GetComponent<Text>().text = pp.NickName;
					}

					player.transform.Find("Username").GetComponent<Text>().text = pp.NickName;
					// Concatenating with "" turns the property into a string without throwing when
					// it is missing.
					player.transform.Find("_Normal").GetComponent<PlayerSkinDisplayer>().Init(pp.CustomProperties["Character"]+"");
					player.SetActive(true);
					break;
				}
			}
		}
	}

	public void PlayClickSound () 
	{
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
	}

	public void VoteMap1()
	{
		// Clicking the already-chosen map changes no counter but still republishes MapVoted.
		if(!vote.Equals(1))
		{
			if(vote.Equals(0))
			{
				// A first vote only adds to this map. A switch also takes one from the other map,
				// and a different command is sent so that remote clients apply the same delta.
				map1BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text = (int.Parse(map1BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text) + 1) + "";

				object[] parameters = new object[] { "Map1First", PhotonNetwork.player };
				// Buffered so later joiners replay past votes. ServerCommand ignores the sender's
				// own copy because the count was already changed locally. Example: choosing map 1
				// then map 2 goes 1-0 then 0-1 on every client.
				GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.AllBufferedViaServer, parameters);
			}
			else
			{
				map1BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text = (int.Parse(map1BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text) + 1) + "";
				map2BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text = (int.Parse(map2BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text) - 1) + "";

				object[] parameters = new object[] { "Map1", PhotonNetwork.player };
				GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.AllBufferedViaServer, parameters);
			}

			vote = 1;
		}

		// Published so other clients can remove this vote if the player disconnects.
		ExitGames.Client.Photon.Hashtable hT = new ExitGames.Client.Photon.Hashtable();
		hT.Add("MapVoted",1);
		PhotonNetwork.player.SetCustomProperties(hT);
	}

	public void VoteMap2()
	{
		if(!vote.Equals(2))
		{
			if(vote.Equals(0))
			{
				map2BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text = (int.Parse(map2BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text) + 1) + "";

				object[] parameters = new object[] { "Map2First", PhotonNetwork.player };
				GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.AllBufferedViaServer, parameters);
			}
			else
			{
				map1BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text = (int.Parse(map1BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text) - 1) + "";
				map2BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text = (int.Parse(map2BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text) + 1) + "";

				object[] parameters = new object[] { "Map2", PhotonNetwork.player };
				GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.AllBufferedViaServer, parameters);
			}

			vote = 2;
		}

		ExitGames.Client.Photon.Hashtable hT = new ExitGames.Client.Photon.Hashtable();
		hT.Add("MapVoted",2);
		PhotonNetwork.player.SetCustomProperties(hT);
	}

	public void QuitQuickPlay()
	{
		PhotonNetwork.LeaveRoom();
		SceneManager.LoadScene("LobbyAlt");
	}

	public void ReloadGame()
	{
		// The chat object is shut down and destroyed before returning to the login scene.
		GameObject.Find("PhotonChat").GetComponent<PhotonChatManager>().Quit();
		Destroy(GameObject.Find("PhotonChat"));

		SceneManager.LoadScene("Login");
	}

	[PunRPC]
	public void ServerCommand(string cmd, PhotonPlayer sender)
	{
		// Commands without a sender are dropped.
		if(sender == null) return;
		
		switch(cmd)
		{
			case "Map1":
				// Each vote case returns early for this client's own RPC, since the voter has
				// already applied the change locally.
				if(sender.Equals(PhotonNetwork.player)) return;
				map1BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text = (int.Parse(map1BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text) + 1) + "";
				map2BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text = (int.Parse(map2BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text) - 1) + "";
			break;

			case "Map2":
				if(sender.Equals(PhotonNetwork.player)) return;
				map1BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text = (int.Parse(map1BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text) - 1) + "";
				map2BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text = (int.Parse(map2BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text) + 1) + "";
			break;

			case "Map1First":
				if(sender.Equals(PhotonNetwork.player)) return;
				map1BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text = (int.Parse(map1BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text) + 1) + "";
			break;

			case "Map2First":
				if(sender.Equals(PhotonNetwork.player)) return;
				map2BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text = (int.Parse(map2BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text) + 1) + "";
			break;

			case "CountDown":
				// String-based StopCoroutine only stops coroutines started by name, so this
				// pairing restarts the countdown from 5 s each time it is broadcast.
				StopCoroutine("CountDown");
				StartCoroutine("CountDown");
			break;
		}
	}
	
	public void OnPhotonPlayerConnected(PhotonPlayer pp)
	{
		// Re-enables controls that a running countdown may have locked.
		quitBTN.interactable = true;
		map1BTN.GetComponent<Button>().interactable = true;
		map2BTN.GetComponent<Button>().interactable = true;

		// Only the master sends, so a join produces one countdown broadcast. It is unbuffered, and
		// the newcomer still gets it because it is sent after the join.
		if((PhotonNetwork.room.PlayerCount > 1) && PhotonNetwork.isMasterClient)
		{
			object[] parameters = new object[] { "CountDown", PhotonNetwork.player };
			GetComponent<PhotonView>().RPC("ServerCommand", PhotonTargets.AllViaServer, parameters);
		}


		// The player slot below is filled only for other players; the local one was placed by
		// Init.
		if(pp.Equals(PhotonNetwork.player)) return;

		foreach(GameObject player in playerList)
		{
			if(!player.activeInHierarchy)
			{
				if(!pp.CustomProperties["Clan"].ToString().Contains("$") && !pp.CustomProperties["Clan"].ToString().Contains("@") && !pp.CustomProperties["Clan"].ToString().Contains("#"))
				{
					player.transform.Find("Name").GetComponent<Text>().text = "[" + pp.CustomProperties["Clan"] + "]" + "\n" + pp.NickName;
				}
				else
				{
					player.transform.Find("Name").GetComponent<Text>().text = pp.NickName;
				}
				player.transform.Find("Username").GetComponent<Text>().text = pp.NickName;
				player.transform.Find("_Normal").GetComponent<PlayerSkinDisplayer>().Init(pp.CustomProperties["Character"]+"");
				player.SetActive(true);
				break;
			}
		}
	}

	public void OnPhotonPlayerDisconnected(PhotonPlayer pp)
	{
		foreach(GameObject player in playerList)
		{
			// The slot is found by nickname, so with duplicate names the first match is hidden.
			if(player.transform.Find("Username").GetComponent<Text>().text.Equals(pp.NickName))
			{
				player.SetActive(false);
				break;
			}
		}

		// The leaving player's MapVoted is read from its string form, and that player's vote is
		// removed from the matching counter.
		int stat = int.Parse(pp.CustomProperties["MapVoted"]+"");
		if(stat.Equals(1))
		{
			map1BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text = (int.Parse(map1BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text) - 1) + "";
		}
		else if(stat.Equals(2))
		{
			map2BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text = (int.Parse(map2BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text) - 1) + "";
		}

		// With fewer than two players left, the countdown is cancelled and the controls are
		// unlocked again.
		if(PhotonNetwork.room.PlayerCount < 2)
		{
			StopCoroutine("CountDown");
			countDownText.text = "WAITING FOR PLAYERS!";
			quitBTN.interactable = true;
			map1BTN.GetComponent<Button>().interactable = true;
			map2BTN.GetComponent<Button>().interactable = true;
		}
	}

	public IEnumerator LoadingText()
	{
		while(true)
		{
			loadingText.text = "SEARCHING FOR MATCH\n.";
			yield return new WaitForSeconds(0.2f);
			loadingText.text = "SEARCHING FOR MATCH\n..";
			yield return new WaitForSeconds(0.2f);
			loadingText.text = "SEARCHING FOR MATCH\n...";
			yield return new WaitForSeconds(0.2f);
			// Each cycle lasts 0.6 s plus one frame.
			yield return null;
		}
	}

	/// <summary>
	/// Votes freeze with 2 s left, when the buttons lock, and the counters are compared at the end.
	/// Example: 2 against 1 loads map 1, 1 against 2 loads map 2, and a tie loads map 1.
	/// </summary>
	public IEnumerator CountDown()
	{
		StaticInfo.gameMode = "QUICKPLAY";

		countDownText.text = "GAME START IN 5s";
		yield return new WaitForSeconds(1f);
		
		countDownText.text = "GAME START IN 4s";
		yield return new WaitForSeconds(1f);
		
		countDownText.text = "GAME START IN 3s";
		yield return new WaitForSeconds(1f);

		quitBTN.interactable = false;
		map1BTN.GetComponent<Button>().interactable = false;
		map2BTN.GetComponent<Button>().interactable = false;
		
		countDownText.text = "GAME START IN 2s";
		yield return new WaitForSeconds(1f);
		
		countDownText.text = "GAME START IN 1s";
		yield return new WaitForSeconds(1f);
		
		if(int.Parse(map1BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text) > int.Parse(map2BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text))
		{
			PhotonNetwork.LoadLevel(map1BTN.GetComponent<Image>().sprite.name);
		}
		else if(int.Parse(map1BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text) < int.Parse(map2BTN.transform.Find("AmountBG").Find("Text").GetComponent<Text>().text))
		{
			PhotonNetwork.LoadLevel(map2BTN.GetComponent<Image>().sprite.name);
		}
		else
		{
			PhotonNetwork.LoadLevel(map1BTN.GetComponent<Image>().sprite.name);
		}
	}

	public void TryToJoinOrCreateRoom()
	{
		// Reads the room list cached from the lobby, which may be stale by the time the join is
		// sent.
		RoomInfo[] roomList = PhotonNetwork.GetRoomList();
		bool foundRoom = false;
		foreach(RoomInfo r in roomList)
		{
			Debug.Log("Checking Room : " + r.Name + " : " + r.PlayerCount);
			// A room is joinable when it is non-empty, not full, has Status "Waiting" and has Type
			// "Open".
			if((r.PlayerCount > 0) && (r.PlayerCount < r.MaxPlayers) && r.CustomProperties["Status"].Equals("Waiting") && r.CustomProperties["Type"].Equals("Open"))
			{
				PhotonNetwork.JoinRoom(r.Name);
				foundRoom = true;
				Debug.Log("Room Available : " + r.Name);
				break;
			}
		}

		if(!foundRoom)
		{
			RoomOptions roomOptions = new RoomOptions();
			roomOptions.MaxPlayers = 4;
			roomOptions.IsVisible = true;
			// With this false, buffered events from players who leave stay in the room.
			roomOptions.CleanupCacheOnLeave = false;
			roomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable();
			roomOptions.CustomRoomProperties.Add("Status", "Waiting");
			roomOptions.CustomRoomProperties.Add("Type", "Open");
			// Random.Range on ints excludes its max, so with 5 maps both indices fall in 0 to 4.
			// The do-while needs at least two maps, otherwise it never ends.
			int map1 = Random.Range(0,StaticInfo.mapSpriteDict.Count);
			int map2 = 0;
			do
			{
				map2 = Random.Range(0,StaticInfo.mapSpriteDict.Count);
			}
			while(map2.Equals(map1));
			roomOptions.CustomRoomProperties.Add("Map1", map1);
			roomOptions.CustomRoomProperties.Add("Map2", map2);
			roomOptions.CustomRoomProperties.Add("Finished", 0);
			roomOptions.CustomRoomProperties.Add("Rank1", "");
			roomOptions.CustomRoomProperties.Add("Rank2", "");
			roomOptions.CustomRoomProperties.Add("Rank3", "");
			roomOptions.CustomRoomProperties.Add("Rank4", "");
			// Only these keys are sent to the lobby listing; the filter above reads Status and
			// Type from it.
			roomOptions.CustomRoomPropertiesForLobby = new string[]{"Status", "Finished", "Type"};

			// The room name is the player name followed by a random number from 1 to 999998.
			PhotonNetwork.CreateRoom(StaticInfo.playerName+Random.Range(1,999999),roomOptions, TypedLobby.Default);
			Debug.Log("Room Created");
		}

		StaticInfo.isAvailable = false;
	}
	
    public void OnJoinedRoom()
	{
		// Releases Init's wait so it can read the room properties.
		isLoaded = true;
		loadingPanel.SetActive(false);
		quitBTN.interactable = true;
		ground.SetActive(true);
	}

	public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		// On a failed join, for example when a room fills between listing and joining, the search
		// runs again and may create a new room.
		TryToJoinOrCreateRoom();
		Debug.Log("Room Join FAILED : " + codeAndMsg[1]);
	}
}
