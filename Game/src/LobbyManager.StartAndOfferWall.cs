/*
 * Sets the lobby up when its scene starts, sends the lobby's database writes to the web service,
 * asks the server about game-service ids and answers the offer-wall SDK's events. Start reads
 * StaticInfo and PlayerPrefs into the labels, starts the loading coroutines and preloads the
 * offer-wall placement. Offer-wall earnings come back as a currency balance:
 * HandleGetCurrencyBalanceResponse spends that balance on the wall, adds it to StaticInfo.gem and
 * writes the new total through ExecuteQuery. The Tapjoy handlers here get events only while
 * OnEnable's subscriptions stand.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using BestHTTP;
using ExitGames.Client.Photon.Chat;
using TapjoyUnity;

/// <summary>
/// The lobby's writes to the web service, the offer wall's callbacks and the game-service sign-ins.
/// </summary>
public partial class LobbyManager : Photon.MonoBehaviour
{
	/// <summary>
	/// Unity runs this once, before the first Update. The chat manager must be looked up first,
	/// since the online-status call below goes through it.
	/// </summary>
	void Start()
	{
		// The chat object comes from the Login scene; it routes its messages to this lobby.
		pcm = GameObject.Find("PhotonChat").GetComponent<PhotonChatManager>();
		pcm.lm = this;

		// The matches set these to not available / playing; back in the lobby friends can invite the player again.
		StaticInfo.isAvailable = true;
		pcm.cc.SetOnlineStatus(ChatUserStatus.Online);

		playerCoin.text = StaticInfo.gold + string.Empty;
		playerGem.text = StaticInfo.gem + string.Empty;

		// Social buttons: "CONNECTED" for an id linked on this device, else the label the actions log in from.
		fbBTN.transform.Find("Text").GetComponent<Text>().text = PlayerPrefs.GetString("FBID").Equals(string.Empty) ? "CONNECT WITH FB" : "CONNECTED";
		twBTN.transform.Find("Text").GetComponent<Text>().text = PlayerPrefs.GetString("TWID").Equals(string.Empty) ? "CONNECT WITH TW" : "CONNECTED";
		gpBTN.transform.Find("Text").GetComponent<Text>().text = PlayerPrefs.GetString("GPID").Equals(string.Empty) ? "CONNECT WITH GP" : "CONNECTED";
		gcBTN.transform.Find("Text").GetComponent<Text>().text = PlayerPrefs.GetString("GCID").Equals(string.Empty) ? "CONNECT WITH GC" : "CONNECTED";

		// Sound buttons show the saved settings; with the sounds off the lobby's sounds are muted.
		bgmBTN.transform.Find("Text").GetComponent<Text>().text = PlayerPrefs.GetString("BGM").Equals("OFF") ? "BGM OFF" : "BGM ON";
		sfxBTN.transform.Find("Text").GetComponent<Text>().text = PlayerPrefs.GetString("SFX").Equals("OFF") ? "SFX OFF" : "SFX ON";
		// Only the SFX setting mutes the camera's AudioSource here; the BGM setting only picks its
		// button's label.
		if (PlayerPrefs.GetString("SFX").Equals("OFF")) {
			Camera.main.GetComponent<AudioSource>().volume = 0;
		}

		LoadItemInfo();
		LoadAllMission();

		// Clan data is fetched only when StaticInfo.clan is not "$NA" and contains neither '@' nor
		// '#'; ShowClanPanel uses the same test to show the create-clan panel instead.
		if (!StaticInfo.clan.Equals("$NA") && !StaticInfo.clan.Contains("@") && !StaticInfo.clan.Contains("#")) {
			StartCoroutine(LoadClanData());
		}
		StartCoroutine("LoadHOFData");
		LoadFBFriendList();
		StartCoroutine(DailyTaskTimer());

		// Preloads the wall without showing it: contentIsReadyForPlacement is still false here, so
		// HandlePlacementContentReady leaves the content cached until OfferWall shows it.
		offerwallPlacement = TJPlacement.CreatePlacement(placementName);
		offerwallPlacement.RequestContent();
		// Asks for the wall balance every five seconds; each positive balance becomes gems in
		// HandleGetCurrencyBalanceResponse.
		StartCoroutine("CheckForBalanceLoop");

		// Back from a race against bots ("PWB"): the lobby opens on the bot panel.
		if (StaticInfo.shortCut.Equals("PWB")) {
			ShowSinglePlayerPanel();
			ShowPlayWithBotPanel();
		}
		// Cleared after use, so a later Start does not open the bot panel again unless shortCut is
		// set again.
		StaticInfo.shortCut = string.Empty;
	}

	/// <summary>
	/// Clearing tsk after the confirm makes the confirm button fire once per keyboard; confirmBTN
	/// is whatever SelectButtonForTSK last chose.
	/// </summary>
	void Update()
	{
		// The on-screen keyboard: once closed, its text goes to the chosen text and the chosen button confirms it.
		if (tsk != null) {
			if (tsk.done) {
				inputTXT.text = tsk.text;
				confirmBTN.onClick.Invoke();
				tsk = null;
			}
		}
	}

	public void ExecuteQuery(string query, params object[] values)
	{
		string data = StaticInfo.PostData(query, "", StaticInfo.playerName, StaticInfo.clan, values);
		HTTPRequest request = new HTTPRequest(new Uri("http://game-server.example/LIG2WS/api/IO/Post"), HTTPMethods.Post, OnRequestFinished);
		request.SetHeader("Content-Type", "application/json");
		request.SetHeader("Accept", "application/json");
		request.RawData = Encoding.UTF8.GetBytes(data);
		request.Send();
	}

	#region GAME_SERVICES
	/// <summary>
	/// Unsubscribes itself first so a later connection event does not run it again, then stores the
	/// player id and asks the server for a player row whose _gpgID matches; OnGPCheckRespone gets
	/// the answer.
	/// </summary>
	public void OnGPPlayerConnected()
	{
		UM_GameServiceManager.OnPlayerConnected -= OnGPPlayerConnected;
		StaticInfo.gpID = UM_GameServiceManager.Instance.Player.PlayerId;
		CheckSocialID("_gpgID", "GP", StaticInfo.gpID, OnGPCheckRespone);
	}

	public void OnGCPlayerConnected()
	{
		UM_GameServiceManager.OnPlayerConnected -= OnGCPlayerConnected;
		StaticInfo.gcID = UM_GameServiceManager.Instance.Player.PlayerId;
		CheckSocialID("_gcID", "GC", StaticInfo.gcID, OnGCCheckRespone);
	}

	void CheckSocialID(string column, string type, string id, OnRequestFinishedDelegate callback)
	{
		string writeQuery = "select * from playerInfo where " + column + " =@id;";
		string tempQuery = StaticInfo.PostData(writeQuery, type, id, StaticInfo.clan, "@id", id);
		HTTPRequest request = new HTTPRequest(new Uri("http://lobby-api.example/LIG2WS/api/IO/Post"), HTTPMethods.Post, callback);
		request.SetHeader("Content-Type", "application/json");
		request.SetHeader("Accept", "application/json");
		request.RawData = Encoding.UTF8.GetBytes(tempQuery);
		request.Send();
	}
	#endregion

	#region TAPJOY_CALLBACK
	public void HandlePlacementRequestSuccess(TJPlacement placement)
	{
		Debug.Log("Tapjoy request success: " + placement.Name);
	}

	public void HandlePlacementRequestFailure(TJPlacement placement, string error)
	{
		Debug.Log("Tapjoy request failure: " + placement.Name + " " + error);
	}

	/// <summary>
	/// Shows content only when OfferWall asked for it and the ready placement is
	/// offerwallPlacement. The flag is cleared before showing, so a second ready event does not
	/// show the wall twice.
	/// </summary>
	public void HandlePlacementContentReady(TJPlacement placement)
	{
		if (contentIsReadyForPlacement && placement == offerwallPlacement) {
			contentIsReadyForPlacement = false;
			placement.ShowContent();
		}
	}

	public void HandlePlacementContentShow(TJPlacement placement)
	{
		Debug.Log("Tapjoy content show: " + placement.Name);
	}

	/// <summary>
	/// Asks for the balance as soon as the wall closes, so offers finished there reach
	/// HandleGetCurrencyBalanceResponse without waiting for the five-second poll.
	/// </summary>
	public void HandlePlacementContentDismiss(TJPlacement placement)
	{
		Tapjoy.GetCurrencyBalance();
	}

	public void HandleOnPurchaseRequest(TJPlacement placement, TJActionRequest request, string productId)
	{
		request.Completed();
	}

	public void HandleOnRewardRequest(TJPlacement placement, TJActionRequest request, string itemId, int quantity)
	{
		request.Completed();
	}

	public void HandleVideoStart(TJPlacement placement)
	{
		Debug.Log("Tapjoy video start: " + placement.Name);
	}

	public void HandleVideoError(TJPlacement placement, string message)
	{
		Debug.Log("Tapjoy video error: " + placement.Name + " " + message);
	}

	public void HandleVideoComplete(TJPlacement placement)
	{
		Debug.Log("Tapjoy video complete: " + placement.Name);
	}

	// The offer wall's balance is turned into gems: spend it all on the wall and add it to the player's gems.
	public void HandleGetCurrencyBalanceResponse(string currencyName, int balance)
	{
		// A zero or negative balance does nothing, so a poll with nothing earned adds no gems and
		// opens no message.
		if (balance <= 0) {
			return;
		}
		// Spending the whole balance makes the next poll read zero, so the same earnings are not
		// added twice. Gems are added at once, without waiting for HandleSpendCurrencyResponse,
		// and the query stores the total: balance 30 with 100 gems spends 30 and stores 130.
		Tapjoy.SpendCurrency(balance);
		StaticInfo.gem += balance;
		playerGem.text = StaticInfo.gem + string.Empty;
		ExecuteQuery("update playerInfo set _gem = " + StaticInfo.gem + " where _username = @name;", "@name", StaticInfo.playerName);

		// While this message keeps notificationPanel open, CheckForBalanceLoop skips its balance
		// requests.
		notificationCount++;
		notificationPanel.SetActive(true);
		GameObject spinMessage = Instantiate(spinMessagePrefab);
		spinMessage.transform.SetParent(notificationPanel.transform, false);
		spinMessage.transform.Find("Text").GetComponent<Text>().text = "GRATZ!\nYOU JUST GOT " + balance + " GEMS";
		spinMessage.transform.Find("Coin").gameObject.SetActive(false);
		spinMessage.transform.Find("Gem").gameObject.SetActive(true);
		spinMessage.SetActive(true);
	}

	public void HandleGetCurrencyBalanceResponseFailure(string error)
	{
		Debug.Log("Tapjoy balance failure: " + error);
	}

	public void HandleSpendCurrencyResponse(string currencyName, int balance)
	{
		Debug.Log("Tapjoy spent, balance: " + balance);
	}

	public void HandleSpendCurrencyResponseFailure(string error)
	{
		Debug.Log("Tapjoy spend failure: " + error);
	}

	public void HandleAwardCurrencyResponse(string currencyName, int balance)
	{
		Debug.Log("Tapjoy award, balance: " + balance);
	}

	public void HandleAwardCurrencyResponseFailure(string error)
	{
		Debug.Log("Tapjoy award failure: " + error);
	}

	public void HandleEarnedCurrency(string currencyName, int amount)
	{
		Debug.Log("Tapjoy earned: " + amount + " " + currencyName);
	}
	#endregion
}
