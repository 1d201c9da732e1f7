/*
 * Keeps one Photon Chat client alive across scene loads, services it every frame and routes its
 * callbacks to the lobby and friends managers. Connect waits for a player name, then connects;
 * OnConnected starts JoinChannel, which waits for a clan value before subscribing. Private
 * messages are dash-separated strings, and a keyword in the text picks the lobby handler. A
 * separate coroutine posts the player's status over HTTP every 20 seconds while chat is not
 * disconnected and allowUpdateStatus is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ExitGames.Client.Photon.Chat;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;
using BestHTTP;

public class PhotonChatManager : MonoBehaviour,IChatClientListener {

	public LobbyManager lm;
	public ChatClient cc;
	public GameObject chatPrefab;
	public PWFManager pwf;
	/// <summary>
	/// Set by Quit and OnApplicationQuit so the next Disconnected state does not reconnect;
	/// OnChatStateChange clears it on every state change.
	/// </summary>
	public bool quitByPlayer;
	public bool allowUpdateStatus;


	void Start()
	{
		// Persisting the object keeps the chat client and its coroutines running across scene
		// changes.
		DontDestroyOnLoad (this.gameObject);
		StartCoroutine (UpdateStatusToServer ());
	}

	public IEnumerator Connect()
	{

		// Each call, reconnects included, builds a new client, which Update then services.
		cc = new ChatClient (this);

		// Waits frame by frame for a name of three or more characters; "ab" keeps waiting.
		while (StaticInfo.playerName == null || StaticInfo.playerName.Length < 3) {
			yield return null;
		}
		AuthenticationValues av = new AuthenticationValues (StaticInfo.playerName);
		cc.Connect ("YOUR_PHOTON_CHAT_APP_ID", "v1.0.1", av);
	}

	void Update()
	{
		if (cc != null) {
			// Callbacks on this listener fire only while Service runs, so this per-frame call
			// drives every method below.
			cc.Service();
		}
	}

	private void OnRequestFinished(HTTPRequest request, HTTPResponse response)
	{
		Debug.Log("Request Finished! Text received: " + (response == null ? null : response.DataAsText));
	}

	public IEnumerator UpdateStatusToServer()
	{
		while (true) {

			while (StaticInfo.playerName.Equals (string.Empty)) {
				yield return null;
			}

			if (cc != null) {
				if (!cc.State.Equals (ChatState.Disconnected)) {
					if (allowUpdateStatus) {
						Debug.Log ("UPDATE STATUS");

						// The status value sent is the unique id followed by the player name.
						string uniqueId = string.Empty + StaticInfo.uniqueID;
						string writeQuery = "update playerInfo set _status = @status where _username = @name;";
						string postData = StaticInfo.PostData (writeQuery, "UpdateStatus", StaticInfo.playerName, uniqueId, "@status", uniqueId + StaticInfo.playerName, "@name", StaticInfo.playerName);
						HTTPRequest request = new HTTPRequest(new Uri("http://gameserver.example/api/IO/Post"), HTTPMethods.Post, OnRequestFinished);
						request.SetHeader("Content-Type", "application/json");
						request.SetHeader("Accept", "application/json");

						request.RawData = Encoding.UTF8.GetBytes(postData);
						request.Send();
					}
				}
			}


			// The loop never ends, so at most one post goes out every 20 seconds while the object
			// lives.
			yield return new WaitForSeconds (20);
			yield return null;
		
		}
	}

	public IEnumerator JoinChannel()
	{
		while (StaticInfo.clan == null || StaticInfo.clan.Equals (string.Empty)) {
			yield return null;
		}

		// A clan value containing $, # or @ is not joined as a channel; "#Wolves" subscribes to
		// global alone.
		if (StaticInfo.clan.Contains ("$") || StaticInfo.clan.Contains ("#") || StaticInfo.clan.Contains ("@")) {
			cc.Subscribe (new string[]{ "global"});
		} else {
			cc.Subscribe (new string[]{ "global", StaticInfo.clan });
		}
	}

	public void DebugReturn(DebugLevel level, string message)
	{
		Debug.Log (message);
	}

	public void OnDisconnected()
	{
		Debug.Log ("PhotonChat Disconnected!");
	}

	public void OnConnected()
	{
		cc.SetOnlineStatus (ChatUserStatus.Online);
		StartCoroutine (JoinChannel ());
	}

	public void OnChatStateChange(ChatState state)
	{
		Debug.Log ("PhotonChat State : " + state.ToString());
		// Any disconnect not requested by the player starts a fresh Connect.
		if (state.Equals(ChatState.Disconnected) && !quitByPlayer) {
			Debug.Log ("PhotonChat Reconnecting!");
			StartCoroutine (Connect ());
		}

		quitByPlayer = false;
	}

	public void OnGetMessages(string channelName, string[] senders, object[] messages)
	{
		// Only clan-channel messages are passed on, pairing senders and messages by index.
		if (channelName.Equals(StaticInfo.clan)) {
			for(int i = 0; i < senders.Count(); i++)
			{
				Debug.Log ((string)messages [i]);
				lm.ReceiveClanChat (senders [i], (string)messages [i]);
			}
		}

	}

	public void OnPrivateMessage(string sender, object message, string channelName)
	{
		Debug.Log (message);
		// Field 1 after splitting on '-' is the recipient and field 2 usually the other party:
		// "#ClanInvite-Bob-Alice" received by Bob calls ReceiveClanInvite("Alice").
		// #FriendRequestAccepted is tested before #FriendRequest, which it contains.
		if (!message.ToString ().Split ('-') [1].Equals (StaticInfo.playerName)) {
			Debug.Log ("Not For Me");
			return;
		}
		if (message.ToString ().Contains ("#ClanInvite")) {
			lm.ReceiveClanInvite (message.ToString ().Split ('-') [2]);
		} else if (message.ToString ().Contains ("#ClanApplication")) {
			lm.ReceiveClanApplication (message.ToString ().Split ('-') [2], int.Parse(message.ToString ().Split ('-') [3]));
		} else if (message.ToString ().Contains ("#AppointLeader")) {
			lm.ReceiveAppointLeader (message.ToString ().Split ('-') [1], message.ToString().Split('-')[2]);
		} else if (message.ToString ().Contains ("#ClanRequestAccepted")) {
			// Removing '#' turns the pending clan value into the joined clan, which is then
			// published as the Clan player property and subscribed.
			StaticInfo.clan = StaticInfo.clan.Replace("#", string.Empty);

			ExitGames.Client.Photon.Hashtable properties = new ExitGames.Client.Photon.Hashtable ();
			properties.Add ("Clan", StaticInfo.clan);
			PhotonNetwork.player.SetCustomProperties (properties);

			lm.ReceiveClanRequestAccepted (message.ToString ().Split ('-') [2]);

			cc.Subscribe (new string[]{ StaticInfo.clan });
		} else if (message.ToString ().Contains ("#ClanRequestRejected")) {
			StaticInfo.clan = "$NA";
			lm.StartCoroutine ("LoadHOFData");
		} else if (message.ToString ().Contains ("#FriendRequestAccepted")) {
			lm.ReceiveFriendRequestAccepted (message.ToString ().Split ('-') [2]);
		} else if (message.ToString ().Contains ("#BeingKicked")) {
			StaticInfo.clan = "$NA";

			ExitGames.Client.Photon.Hashtable properties = new ExitGames.Client.Photon.Hashtable ();
			properties.Add ("Clan", StaticInfo.clan);
			PhotonNetwork.player.SetCustomProperties (properties);

			lm.ReceiveClanKick (message.ToString().Split('-')[2]);
		} else if (message.ToString ().Contains ("#RoomInvite-")) {
			// Invites reach the lobby only when the player is available and the friend list is
			// loaded.
			if (StaticInfo.isAvailable && StaticInfo.friendList != null) {
				lm.ReceiveRoomInvite (sender, message.ToString ().Split ('-') [2]);
			} else {
				Debug.Log (sender);
			}
		} else if (message.ToString ().Contains ("#FriendRequest")) {
			Debug.Log ("RECEIVED FRIEND REQUEST");
			lm.ReceiveFriendRequest (message.ToString ().Split ('-') [2]);
		}
	}

	public void OnSubscribed(string[] channels, bool[] results)
	{
		try {
			// If marking the user invisible or setting the LoginManager flag throws, the catch
			// announces a new member on the clan channel when it was just subscribed.
			cc.SetOnlineStatus (ChatUserStatus.Invisible);
			GameObject.Find ("LoginManager").GetComponent<LoginManager> ().isPhotonChatLoaded = true;
		} catch (Exception e) {
			Debug.Log (e.Message);
			if (channels.Contains (StaticInfo.clan)) {
				cc.PublishMessage (StaticInfo.clan, "#NewMember-" + StaticInfo.playerName,false);
			}
		}
	}

	public void OnUnsubscribed(string[] channels)
	{

	}

	public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
	{
		try {
			pwf.UpdatePlayerStatus (user, status);
		} catch (Exception e) {
			Debug.Log (e.Message);
		}
	}
		
	public void Quit()
	{
		quitByPlayer = true;
		// Both the room network and chat are disconnected; chat errors are caught here, unlike in
		// OnApplicationQuit.
		PhotonNetwork.Disconnect ();
		if (cc != null)
		{
			try {
				cc.SetOnlineStatus (ChatUserStatus.Offline);
				cc.Disconnect ();
			} catch (Exception e) {
				Debug.Log (e.Message);
			}
		}
		Debug.Log ("Quit");
	}

	public void OnApplicationQuit()
	{
		quitByPlayer = true;
		PhotonNetwork.Disconnect ();
		if (cc != null)
		{
			cc.SetOnlineStatus (ChatUserStatus.Offline);
			cc.Disconnect ();
		}
		Debug.Log ("Quit");
	}
}
