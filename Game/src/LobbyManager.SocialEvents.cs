/*
 * Handles the lobby's social side: it turns server friend-request rows into the friend list and
 * notification entries, builds a score-ranked Facebook friends leaderboard, checks like and follow
 * tasks, and reacts to room, friend and clan notices. Facebook login runs FBLoginCallBack, then
 * FBLoginCallBackWithID, which stores the id and calls LoadFBFriendList; its callback starts
 * GetFBAvatarProcessing, which downloads avatars through UserImage, fetches stats and rebuilds the
 * clones of topFBFriendPrefab. Notifications share notificationPanel and notificationCount, and
 * most of them skip duplicates by looking up child names such as "FRIEND-REQUEST-"+name. The HTTP
 * response handlers split a JSON array by position and pass each element to a loader, and several
 * restart the LoadHOFData coroutine by name.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using System.Text;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using Facebook.Unity;

public partial class LobbyManager : Photon.MonoBehaviour
{
    /// <summary>
    /// Rebuilds StaticInfo.friendList from request rows and shows a notification for each row left
    /// pending. A "NO" row sent by the player is skipped. A "YES" row adds the other party: the
    /// receiver if the player sent it, otherwise the sender. Every other row, including a "NO" row
    /// sent by someone else, is treated as an incoming request from _sender.
    /// </summary>
    public void LoadFriendRequest(JsonData jd)
    {
	// GetFBAvatarProcessing waits until friendList is non-null, so this assignment is what lets it
	// continue.
	StaticInfo.friendList = new List<string>();
	StaticInfo.friendList.Clear();
	pwfBTN.GetComponent<Button>().interactable = true;
	for (int i = 0; i < jd.Count; i++)
	{
	    // Appending string.Empty turns the JsonData value into its string form so it can be
	    // compared with playerName.
	    if (((string)jd[i]["_status"]).Equals("NO") &&
		StaticInfo.playerName.Equals(jd[i]["_sender"]+string.Empty))
	    {
		continue;
	    }
	    if (((string)jd[i]["_status"]).Equals("YES"))
	    {
		if (StaticInfo.playerName.Equals(jd[i]["_sender"]+string.Empty))
		{
		    StaticInfo.friendList.Add(jd[i]["_receiver"] + string.Empty);
		}else
		    StaticInfo.friendList.Add(jd[i]["_sender"] + string.Empty);

		continue;
	    }

		
	    Transform alreadyReceiveFR = notificationPanel.transform.Find("FRIEND-REQUEST-"+jd[i]["_sender"]);
	    if (alreadyReceiveFR == null &&
		!StaticInfo.friendList.Contains(jd[i]["_sender"] + string.Empty))
	    {
		// notificationCount is raised once for each new notification object.
		notificationCount++;


	    Debug.Log("RECEIVE BY LOAD REQUEST");
	    notificationPanel.SetActive(true);
	    GameObject FR = Instantiate(friendInvitePrefab);
	    FR.SetActive(true);
	    FR.transform.SetParent(notificationPanel.transform, false);
	    FR.transform.Find("RequestName").GetComponent<Text>().text = jd[i]["_sender"] + string.Empty;
	    FR.name = "FRIEND-REQUEST-" + jd[i]["_sender"];
	    }
	}
	Debug.Log("END LOADING FRIEND REQUEST");
    }

    public void LoadPreloadFBFriend()
    {
	// Instantiate adds "(Clone)" to copies, so this removes the old rows and keeps the template,
	// which has the same parent. Destroy is deferred to the end of the frame.
	foreach (Transform child in topFBFriendPrefab.transform.parent)
	{
	    if (child.name.Contains("(Clone)"))
	    {
		Destroy(child.gameObject);
	    }
	}

	// rank is the 1-based position in myFBFriendInfo, which GetFBAvatarProcessing leaves sorted by
	// score, highest first. Three entries get ranks 1, 2 and 3.
	int rank = 0;
	for (int i = 0; i < StaticInfo.myFBFriendInfo.Count; i++)
	{
	    rank += 1;
	    GameObject FPanel = Instantiate(topFBFriendPrefab);
	    FPanel.SetActive(true);
	    // Passing false keeps the prefab's local layout values instead of preserving its world
	    // position under the new parent.
	    FPanel.transform.SetParent(topFBFriendPrefab.transform.parent, false);
	    FPanel.transform.Find("Name").GetComponent<Text>().text = StaticInfo.myFBFriendInfo[i].name;
	    FPanel.transform.Find("Score").GetComponent<Text>().text = StaticInfo.myFBFriendInfo[i].score;
	    FPanel.transform.Find("Win").GetComponent<Text>().text = "W : " + StaticInfo.myFBFriendInfo[i].win;
	    FPanel.transform.Find("Kill").GetComponent<Text>().text = "K : " + StaticInfo.myFBFriendInfo[i].kill;
	    FPanel.transform.Find("Death").GetComponent<Text>().text = "D : " + StaticInfo.myFBFriendInfo[i].death;
	    FPanel.transform.Find("Rank").GetComponent<Text>().text = rank + string.Empty;
	    FPanel.transform.Find("Avatar").GetComponent<Image>().sprite = StaticInfo.myFBFriendInfo[i].avatar;
	}
    }


    public void LoadFBFriendList()
    {
	// When the SDK is not initialized or no one is logged in, nothing is requested and the
	// leaderboard is not refreshed.
	if (FB.IsInitialized && FB.IsLoggedIn)
	{
	    // installed=true limits the result to friends who also use the app. The reply goes to
	    // GetFbFriendsCallback.
	    FB.API("me/friends?installed=true", Facebook.Unity.HttpMethod.GET, GetFbFriendsCallback);
	}
    }

    /// <summary>
    /// A coroutine whose last yielded value is the Sprite. Callers step it with MoveNext and read
    /// Current after it ends. Its first yield hands over the WWW, so the outer coroutine waits for
    /// the download.
    /// </summary>
    IEnumerator UserImage(string id)
    {
	var www = new WWW("https://graph.facebook.com/" + id + "/picture?type=square");
	// This is only a starting size; LoadImageIntoTexture resizes the texture to the downloaded
	// image.
	Texture2D textFb = new Texture2D(128, 128, TextureFormat.DXT1, false);
	yield return www;
	www.LoadImageIntoTexture(textFb);
	// The sprite covers the whole texture and has its pivot at the centre.
	yield return Sprite.Create(textFb, new Rect(0, 0, textFb.width, textFb.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Downloads avatars for the player and each friend, sends all ids to the server for stats,
    /// then fills myFBFriendInfo and rebuilds the leaderboard rows. It needs PlayerPrefs "FBID" to
    /// be set, and it waits for friendList before touching the UI.
    /// </summary>
    IEnumerator GetFBAvatarProcessing(List<StaticInfo.FBFriendInfo> decode_json)
    {
	string fbFriendInfo = string.Empty;
	Dictionary<string, Sprite> fbAvatarDict = new Dictionary<string, Sprite>();

	// The player's own id goes first so the player appears on the leaderboard. Each id is quoted
	// and ends with a comma, for example 'a','b',.
	fbFriendInfo += "'" + PlayerPrefs.GetString("FBID") + "',";

	IEnumerator imageRoutine = UserImage(PlayerPrefs.GetString("FBID"));
	while (imageRoutine.MoveNext())
	{
	    yield return imageRoutine.Current;
	}
	Sprite avatar = (Sprite)imageRoutine.Current;
	fbAvatarDict.Add(PlayerPrefs.GetString("FBID"), avatar);

	foreach (var friendInfo in decode_json)
	{
	    fbFriendInfo += "'" + friendInfo.id + "',";
	    imageRoutine = UserImage(friendInfo.id);
	    while (imageRoutine.MoveNext())
	    {
		yield return imageRoutine.Current;
	    }
	    avatar = (Sprite)imageRoutine.Current;
	    // Keyed by Facebook id so the server rows can be matched to avatars by _fbID.
	    fbAvatarDict.Add(friendInfo.id, avatar);
	}

	// Removes the trailing comma, so "'a','b'," becomes "'a','b'". The string always holds at
	// least the player's id.
	fbFriendInfo = fbFriendInfo.Remove(fbFriendInfo.Length - 1);

	String URL = "http://game-server.example/LIG2WS/api/IO/" + StaticInfo.playerName + "/" + fbFriendInfo + "/FBFriendInfo";
	Debug.Log(URL);
	WWW www = new WWW(URL);
	yield return www;
	if (www.error == null)
	{

	    JsonData jd = null;
	    // The reply is a JSON array, and only element 0 is used.
	    JArray jArr = (JArray)JsonConvert.DeserializeObject(www.text);
	    int index = 0;
	    foreach (var item in jArr)
	    {
		if (index != 0)
		{
		    continue;
		}

		jd = JsonMapper.ToObject(jArr[0].ToString());

		// yield null resumes on the next frame until LoadFriendRequest has assigned the list.
		while (StaticInfo.friendList == null)
		{
		    yield return null;
		}



		foreach (Transform child in topFBFriendPrefab.transform.parent)
		{
		    if (child.name.Contains("(Clone)"))
		    {
			Destroy(child.gameObject);
		    }
		}


		// Cleared before refilling so that repeated logins do not add entries again.
		StaticInfo.myFBFriendInfo.Clear();
		for (int i = 0; i < jd.Count; i++)
		{
		    index += 1;
		    StaticInfo.FBFriendInfo newFriend = new StaticInfo.FBFriendInfo();
		    // If the server returns an _fbID that was not downloaded, this lookup throws
		    // KeyNotFoundException.
		    newFriend.avatar = fbAvatarDict[(string)jd[i]["_fbID"]];
		    newFriend.name = (string)jd[i]["_username"];
		    newFriend.score = jd[i]["_league"] + string.Empty;
		    newFriend.win = jd[i]["_win"] + string.Empty;
		    newFriend.kill = jd[i]["_kill"] + string.Empty;

		    // This rank follows the server's row order. The rank shown on screen is worked out
		    // again after sorting.
		    newFriend.rank = index + string.Empty;
		    newFriend.death = jd[i]["_death"] + string.Empty;

		    StaticInfo.myFBFriendInfo.Add(newFriend);
		}

		// Sorts by the numeric score, highest first. Scores 120, 300 and 45 become 300, 120 and
		// 45, shown as ranks 1, 2 and 3. A score that is not numeric makes int.Parse throw.
		StaticInfo.myFBFriendInfo = StaticInfo.myFBFriendInfo.OrderByDescending(o => int.Parse(o.score)).ToList();

		index = 0;
		for (int i = 0; i < StaticInfo.myFBFriendInfo.Count; i++)
		{
		    index++;
		    GameObject FPanel = Instantiate(topFBFriendPrefab);
		    FPanel.SetActive(true);
		    FPanel.transform.SetParent(topFBFriendPrefab.transform.parent, false);
		    FPanel.transform.Find("Name").GetComponent<Text>().text = StaticInfo.myFBFriendInfo[i].name;
		    FPanel.transform.Find("Score").GetComponent<Text>().text = StaticInfo.myFBFriendInfo[i].score;
		    FPanel.transform.Find("Win").GetComponent<Text>().text = "W : " + StaticInfo.myFBFriendInfo[i].win;
		    FPanel.transform.Find("Kill").GetComponent<Text>().text = "K : " + StaticInfo.myFBFriendInfo[i].kill;
		    FPanel.transform.Find("Death").GetComponent<Text>().text = "D : " + StaticInfo.myFBFriendInfo[i].death;
		    FPanel.transform.Find("Rank").GetComponent<Text>().text = index + string.Empty;
		    FPanel.transform.Find("Avatar").GetComponent<Image>().sprite = StaticInfo.myFBFriendInfo[i].avatar;
		}
		index++;
	    }

	    Debug.Log("HOF LOAD DONE");
	}
	else
	{
	    // When the request fails, the existing leaderboard is left as it was.
	    Debug.Log("WWW LOAD HOF Error: " + www.error);
	}
    }

    public void GetFbFriendsCallback(Facebook.Unity.IGraphResult result)
    {
	// The Graph reply puts the friend array under "data", and each element is deserialized into
	// FBFriendInfo. A reply without it ends the method before the coroutine starts.
	Dictionary<string, object> resultDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(result.RawResult);
	if (resultDictionary == null || !resultDictionary.ContainsKey("data")) return;
	List<StaticInfo.FBFriendInfo> decode_json = JsonConvert.DeserializeObject<List<StaticInfo.FBFriendInfo>>(resultDictionary["data"].ToString());
	StartCoroutine(GetFBAvatarProcessing(decode_json));
    }

    /// <summary>
    /// An empty JSON array in the result text means the page is not liked. Otherwise the
    /// LikeFBPrefab task is marked done through ExecuteQuery, using the id read from the row's
    /// hidden ID text. TryParse leaves 0 when that text is not a number.
    /// </summary>
    public void FBLikeCheck(Facebook.Unity.IGraphResult result)
    {
	Debug.Log("FBLIKE CHECK : " + result.ToString());
        if (!result.ToString().Contains("[]"))
        {
	    int taskID;
	    int.TryParse(earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("LikeFBPrefab").Find("ID").GetComponent<Text>().text, out taskID);
	    string f = "update playerTask set _progress = 1  where _id = " + taskID + ";";
	    ExecuteQuery(f);
	    Debug.Log("LIKE FB ID : " + earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("LikeFBPrefab").Find("ID").GetComponent<Text>().text);

	    // Greys the like button, enables the gem claim and shows the progress as complete.
	    earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("LikeFBPrefab").Find("LikeFBBTN").GetComponent<Image>().color = Color.grey;
	    earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("LikeFBPrefab").Find("Gem").GetComponent<Button>().interactable = true;
	    earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("LikeFBPrefab").Find("Description").GetComponent<Text>().text = "THANK YOU FOR LIKING OUR FB";
	    earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("LikeFBPrefab").Find("Progress").GetComponent<Text>().text = "[1/1]";
        }
        else
        {
	    Debug.Log("FB NOT LIKED!");
        }
    }

    public void FBLoginCallBack(Facebook.Unity.ILoginResult result)
    {
	if (FB.IsLoggedIn)
	{
	    // The reply to the email request also carries the id, which FBLoginCallBackWithID looks
	    // for.
	    FB.API("me?fields=email", Facebook.Unity.HttpMethod.GET, FBLoginCallBackWithID);
	}
    }

    public void FBLoginCallBackWithID(Facebook.Unity.IGraphResult result)
    {
	// The id is found by searching the raw text. If it is missing, the button is reset so the
	// player can try again.
	if (!result.ToString().Contains("\"id\":\""))
	{
	    fbBTN.transform.Find("Text").GetComponent<Text>().text = "CONNECT WITH FB";
	    fbBTN.GetComponent<Button>().interactable = true;
	    return;
	}
        fbBTN.transform.Find("Text").GetComponent<Text>().text = "CONNECTED";

	// Takes the text between "id":" and the next quote; for example ,"id":"12345"} gives 12345.
	string fbID = result.ToString().Split(new string[] { "\"id\":\"" }, StringSplitOptions.None)[1].Split('\"')[0];
	StaticInfo.fbID = fbID;

        PlayerPrefs.SetString("FBID", fbID);

	string qe = "select * from playerInfo where _fbID =@id";
	// StaticInfo.PostData builds the JSON body with fbID bound to @id. The reply goes to
	// OnFBCheckRespone.
	string jsonQuery = StaticInfo.PostData(qe, "FB", fbID, StaticInfo.clan, "@id", fbID);

	BestHTTP.HTTPRequest post_request = new BestHTTP.HTTPRequest(new Uri("http://game-server.example/LIG2WS/api/IO/Post"), BestHTTP.HTTPMethods.Post, OnFBCheckRespone);
	post_request.SetHeader("Content-Type", "application/json");
	post_request.SetHeader("Accept", "application/json");
	post_request.RawData = Encoding.UTF8.GetBytes(jsonQuery);
	post_request.Send();

	// The friend fetch runs alongside the POST and does not wait for its reply.
	LoadFBFriendList();
    }

    /// <summary>
    /// If the returned ids include the stored TWID, the FollowTWPrefab task is marked done, the
    /// same way as the Facebook like task. A failed request only logs the response.
    /// </summary>
    public void OnFollowerRequestComplete(TW_APIRequstResult e)
    {
        if (e.IsSucceeded)
        {
	    if (e.ids.Contains(PlayerPrefs.GetString("TWID")))
	    {
		int taskID;
		int.TryParse(earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("FollowTWPrefab").Find("ID").GetComponent<Text>().text, out taskID);
		string f = "update playerTask set _progress = 1  where _id = " + taskID + ";";
		ExecuteQuery(f);


		earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("FollowTWPrefab").Find("FollowTWBTN").GetComponent<Image>().color = Color.grey;
		earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("FollowTWPrefab").Find("Gem").GetComponent<Button>().interactable = true;
		earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("FollowTWPrefab").Find("Description").GetComponent<Text>().text = "THANK YOU FOR FOLLOWING US";
		earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("FollowTWPrefab").Find("Progress").GetComponent<Text>().text = "[1/1]";


		Debug.Log("FOLLOW TW ID : " + earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("FollowTWPrefab").Find("ID").GetComponent<Text>().text);
	    }
        }
        else
        {
	    Debug.Log(e.responce);
        }
    }

    public void OnInitComplete()
    {
	if (FB.IsInitialized)
	{
	    // ActivateApp is only called once initialization has succeeded.
	    FB.ActivateApp();
	}
    }

    public void OnHideUnity(bool isGameShown)
    {

    }

    public void TwitterLoginDone(TWResult twr)
    {
        if (twr.IsSucceeded)
        {
	    // The label changes before the user data is loaded. Exceptions from the manager are only
	    // logged.
	    twBTN.transform.Find("Text").GetComponent<Text>().text = "CONNECTED";
	    try
	    {
		AndroidTwitterManager.Instance.OnUserDataRequestCompleteAction += OnTWDataRespone;
		AndroidTwitterManager.Instance.LoadUserData();
	    }
	    catch (Exception ex)
	    {
		Debug.Log(ex.Message);
	    }

	}
    }

    /// <summary>
    /// Keeps one notification per requestor. A second invite from the same requestor is ignored
    /// while the first is shown, even if roomName differs.
    /// </summary>
    public void ReceiveRoomInvite(string requestor, string roomName)
    {

	Transform alreadyReceived = notificationPanel.transform.Find("ROOM-REQUEST-"+requestor);
	if(alreadyReceived == null)
	{
	    notificationCount++;
	    notificationPanel.SetActive(true);
	    GameObject notification = Instantiate(roomInvitePrefab);
	    notification.SetActive(true);
	    notification.transform.SetParent(notificationPanel.transform, false);
	    notification.transform.Find("RequestName").GetComponent<Text>().text = requestor;
	    notification.transform.Find("RoomName").GetComponent<Text>().text = roomName;
	    notification.name = "ROOM-REQUEST-"+requestor;
	}
    }
    public void ReceiveFriendRequest(string requestName)
    {

	Transform alreadyReceived = notificationPanel.transform.Find("FRIEND-REQUEST-"+requestName);
        // The check reads StaticInfo.friendList, so LoadFriendRequest must already have created
        // it. Requests from existing friends are not shown.
        if (alreadyReceived == null && !StaticInfo.friendList.Contains(requestName))
        {
	    Debug.Log("RECEIVE BY CHAT");
	    notificationCount++;
	    notificationPanel.SetActive(true);
	    GameObject notification = Instantiate(friendInvitePrefab);
	    notification.SetActive(true);
	    notification.transform.SetParent(notificationPanel.transform, false);
	    notification.transform.Find("RequestName").GetComponent<Text>().text = requestName;
	    notification.name = "FRIEND-REQUEST-"+requestName;
	}
    }
    public void ReceiveClanApplication(string requestName , int score)
    {
	// De-duplicated by "CLAN-REQUEST-"+name. The score is shown as "SCORE : n".
	Transform alreadyReceived = notificationPanel.transform.Find("CLAN-REQUEST-"+requestName);
	if (alreadyReceived == null)
	{
	    notificationCount++;
	    notificationPanel.SetActive(true);
	    GameObject notification = Instantiate(clanRequestPrefab);
	    notification.SetActive(true);
	    notification.transform.SetParent(notificationPanel.transform, false);
	    notification.transform.Find("RequestName").GetComponent<Text>().text = requestName;
            notification.transform.Find("Score").GetComponent<Text>().text = "SCORE : " + score;
	    notification.name = "CLAN-REQUEST-" + requestName;
	}
    }
    public void ReceiveClanRequestAccepted(string clan)
    {

        // Clan masters ignore this notice. For everyone else it reloads clan data and adds a
        // notification, with no duplicate check.
        if (StaticInfo.isClanMaster) return;
	StartCoroutine(LoadClanData());
	// StopCoroutine with a string only stops coroutines that were started with the string form.
	// Stopping first keeps two loads from running at once.
	StopCoroutine("LoadHOFData");
	StartCoroutine("LoadHOFData");
        notificationCount++;
        notificationPanel.SetActive(true);
        GameObject notification = Instantiate(clanRequestAcceptedPrefab);
        notification.SetActive(true);
        notification.transform.SetParent(notificationPanel.transform, false);
        notification.transform.Find("Clan").GetComponent<Text>().text = clan;
    }

    public void ReceiveFriendRequestAccepted(string requestName)
    {


	// LoadHOFData is restarted only when a new notification is created.
	Transform alreadyReceived = notificationPanel.transform.Find("FRACCEPTED-"+requestName);
	if (alreadyReceived == null)
	{
	    notificationCount++;
	    notificationPanel.SetActive(true);
	    GameObject notification = Instantiate(friendRequestAcceptedPrefab);
	    notification.SetActive(true);
	    notification.transform.SetParent(notificationPanel.transform, false);
	    notification.transform.Find("RequestName").GetComponent<Text>().text = requestName;
	    notification.name = "FRACCEPTED-"+requestName;
	    StopCoroutine("LoadHOFData");
	    StartCoroutine("LoadHOFData");
	}
    }

    /// <summary>
    /// Adds a notification, sets StaticInfo.clan to the "$NA" value also used after a failed clan
    /// creation, and, if the clan panel is open, switches to the create-clan panel with its dialogs
    /// closed.
    /// </summary>
    public void ReceiveClanKick(string clan)
    {
        notificationCount++;
        notificationPanel.SetActive(true);
        GameObject notification = Instantiate(clanKickPrefab);
        notification.SetActive(true);
        notification.transform.SetParent(notificationPanel.transform, false);
        notification.transform.Find("Clan").GetComponent<Text>().text = clan;
        StaticInfo.clan = "$NA";
        if (clanPanel.activeInHierarchy)
        {
	    clanPanel.SetActive(false);
	    createClanConfirmBox.SetActive(false);
	    createClanErrorMessageBox.SetActive(false);
	    createClanDoneMessageBox.SetActive(false);
	    createClanPanel.SetActive(true);
        }
    }
    public void ReceiveAppointLeader(string newLeader, string oldLeader)
    {
    }

    public void ReceiveClanInvite(string requestName)
    {
	Transform alreadyReceived = notificationPanel.transform.Find("CLAN-INVITE-"+requestName);
	if (alreadyReceived == null)
	{
	    notificationCount++;
	    notificationPanel.SetActive(true);
	    GameObject notification = Instantiate(clanInvitePrefab);
	    notification.SetActive(true);
	    notification.transform.SetParent(notificationPanel.transform, false);
	    notification.transform.Find("RequestName").GetComponent<Text>().text = requestName;
	    notification.name = "CLAN-INVITE-"+requestName;
	}
    }
    private void OnRequestFinished(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
    {
	// Only logs the reply; a null response logs null.
	Debug.Log("Request Finished! Text received: " + (response == null ? null : response.DataAsText));
    }

    /// <summary>
    /// Positions 0 to 4 of the reply go to top players, top clans, clan requests, friend requests
    /// and friends. Extra elements are ignored, and a shorter array leaves the later loaders
    /// uncalled.
    /// </summary>
    private void OnAcceptFriendRespone(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
    {
	JsonData jd = null;

	JArray jArr = (JArray)JsonConvert.DeserializeObject(response.DataAsText);
	int index = 0;
	// item is not used; index tracks the position and selects the loader.
	foreach (var item in jArr)
	{
	    switch (index)
	    {
		case 0:
		    jd = JsonMapper.ToObject(jArr[0].ToString());
		    LoadTopPlayer(jd);
		    break;

		case 1:
		    jd = JsonMapper.ToObject(jArr[1].ToString());
		    LoadTopClan(jd);
		    break;
		case 2:
		    jd = JsonMapper.ToObject(jArr[2].ToString());
		    LoadClanRequest(jd);
		    break;
		case 3:
		    jd = JsonMapper.ToObject(jArr[3].ToString());
		    LoadFriendRequest(jd);
		    break;
		case 4:
		    jd = JsonMapper.ToObject(jArr[4].ToString());
		    LoadFriend(jd);
		    break;
	    }
	    index++;
	}
    }

    /// <summary>
    /// Reloads the hall of fame, then hands positions 0 to 3 to clan members, info, activity and
    /// chat. The accept-member, accept-clan and create-clan handlers use the same layout.
    /// </summary>
    private void OnKickMemberRespone(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
    {
	StopCoroutine("LoadHOFData");
	StartCoroutine("LoadHOFData");

	Debug.Log(response.DataAsText);
	JsonData jd = null;

	JArray jArr = (JArray)JsonConvert.DeserializeObject(response.DataAsText);
	int index = 0;
	foreach (var item in jArr)
	{
	    switch (index)
	    {
		case 0:
		    jd = JsonMapper.ToObject(jArr[0].ToString());
		    LoadClanMember(jd);
		    break;

		case 1:
		    jd = JsonMapper.ToObject(jArr[1].ToString());
		    LoadClanInfo(jd);
		    break;
		case 2:
		    jd = JsonMapper.ToObject(jArr[2].ToString());
		    LoadClanActivity(jd);
		    break;
		case 3:
		    jd = JsonMapper.ToObject(jArr[3].ToString());
		    LoadClanChat(jd);
		    break;

	    }
	    index++;
	}
    }
    private void OnAcceptMemberRespone(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
    {
	StopCoroutine("LoadHOFData");
	StartCoroutine("LoadHOFData");

	Debug.Log(response.DataAsText);
	JsonData jd = null;

	JArray jArr = (JArray)JsonConvert.DeserializeObject(response.DataAsText);
	int index = 0;
	foreach (var item in jArr)
	{
	    switch (index)
	    {
		case 0:
		    jd = JsonMapper.ToObject(jArr[0].ToString());
		    LoadClanMember(jd);
		    break;

		case 1:
		    jd = JsonMapper.ToObject(jArr[1].ToString());
		    LoadClanInfo(jd);
		    break;
		case 2:
		    jd = JsonMapper.ToObject(jArr[2].ToString());
		    LoadClanActivity(jd);
		    break;
		case 3:
		    jd = JsonMapper.ToObject(jArr[3].ToString());
		    LoadClanChat(jd);
		    break;

	    }
	    index++;
	}
    }
    private void OnAcceptClanRespone(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
    {

	// Subscribes the chat client to "global" and the clan channel, so StaticInfo.clan must already
	// hold the new clan.
	pcm.cc.Subscribe(new string[] { "global", StaticInfo.clan });
	StopCoroutine("LoadHOFData");
	StartCoroutine("LoadHOFData");

	// If the create-clan panel is open, it is swapped for the clan panel before the clan data
	// loads.
	if (createClanPanel.activeInHierarchy)
	{

	    createClanPanel.SetActive(false);
	    clanPanel.SetActive(true);
	}


	Debug.Log(response.DataAsText);
	JsonData jd = null;

	JArray jArr = (JArray)JsonConvert.DeserializeObject(response.DataAsText);
	int index = 0;
	foreach (var item in jArr)
	{
	    switch (index)
	    {
		case 0:
		    jd = JsonMapper.ToObject(jArr[0].ToString());
		    LoadClanMember(jd);
		    break;

		case 1:
		    jd = JsonMapper.ToObject(jArr[1].ToString());
		    LoadClanInfo(jd);
		    break;
		case 2:
		    jd = JsonMapper.ToObject(jArr[2].ToString());
		    LoadClanActivity(jd);
		    break;
		case 3:
		    jd = JsonMapper.ToObject(jArr[3].ToString());
		    LoadClanChat(jd);
		    break;

	    }
	    index++;
	}
    }
    /// <summary>
    /// On success, stores the entered name as the clan, marks the player as master, loads the four
    /// clan sections, subscribes to chat and shows the done box. On failure, or with no response,
    /// it resets the clan to "$NA", adds 500 to StaticInfo.gold and shows the error box.
    /// </summary>
    private void OnCreateClanRespone(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
    {
	Debug.Log("Request Finished! Text received: " + (response == null ? null : response.DataAsText));
	if (response != null && response.IsSuccess)
	{
	    StopCoroutine("LoadHOFData");
	    StartCoroutine("LoadHOFData");

	    // The coin label is refreshed from StaticInfo.gold.
	    playerCoin.text = StaticInfo.gold + "";
	    StaticInfo.clan = createClanName.text;
	    StaticInfo.isClanMaster = true;

	    Debug.Log(response.DataAsText);
	    JsonData jd = null;

	    JArray jArr = (JArray)JsonConvert.DeserializeObject(response.DataAsText);
	    int index = 0;
	    foreach (var item in jArr)
	    {
		switch (index)
		{
		    case 0:
			jd = JsonMapper.ToObject(jArr[0].ToString());
			LoadClanMember(jd);
			break;

		    case 1:
			jd = JsonMapper.ToObject(jArr[1].ToString());
			LoadClanInfo(jd);
			break;
		    case 2:
			jd = JsonMapper.ToObject(jArr[2].ToString());
			LoadClanActivity(jd);
			break;
		    case 3:
			jd = JsonMapper.ToObject(jArr[3].ToString());
			LoadClanChat(jd);
			break;

		}
		index++;
	    }
	    pcm.cc.Subscribe(new string[] { "global", StaticInfo.clan });
	    createClanDoneMessageBox.transform.Find("Text").GetComponent<Text>().text = "CLAN " + createClanName.text + " HAS BEEN CREATED!";
	    createClanDoneMessageBox.SetActive(true);
	    createClanPanel.SetActive(false);
	    clanPanel.SetActive(true);
	    clanInfoPanel.SetActive(true);
	    clanLogPanel.SetActive(true);
	}
	else
	{
	    StaticInfo.clan = "$NA";
	    StaticInfo.gold += 500;
	    createClanErrorMessageBox.transform.Find("Text").GetComponent<Text>().text = "CLAN NAME IS NOT AVAILABLE!";
	    createClanErrorMessageBox.SetActive(true);
	}
    }
}
