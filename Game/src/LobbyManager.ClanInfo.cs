/*
 * Drives two lobby screens: a pager through item categories that shows the player's selected item
 * in each one, and the clan screens, with tab highlighting and lists of members, clan info,
 * activity and chat. LoadClanData fetches one JSON array and gives each of its first four elements
 * to a JsonData loader, which rebuilds UI rows and writes the values into StaticInfo caches. The
 * no-argument overloads redraw the same UI from those caches without going to the server. Each
 * list rebuild destroys the "(Clone)" siblings of a template object, instantiates one copy per
 * entry under the same parent, then starts AutoScroll. The parameterless ResetClanButtonColor
 * reads lastClanButton, so AssignLastClanButton must run before it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Photon;
using System;
using System.Net.NetworkInformation;
using System.Text;

using UnityEngine.SceneManagement;
using UnityEngine.UI;
using LitJson;

using CielaSpike;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class LobbyManager : Photon.MonoBehaviour {

	/// <summary>
	/// Moves forward one category. It hides all eight list panels, then shows itemPanel's child at
	/// index currentItemCategory, so the child order under itemPanel must match the category
	/// numbers. The visible child's name, with "List" removed, is the key for the demo sprite in
	/// trollItemDict.
	/// </summary>
	public void NextItemCategory(){
		Camera.main.GetComponent<AudioSource> ().PlayOneShot (StaticInfo.clipDict ["Click"]);

		// Category 7 (SPIKE) is the last one; later clicks only play the click sound.
		if (currentItemCategory.Equals (7))
			return;

		currentItemCategory++;
		sawListContainer.transform.parent.gameObject.SetActive (false);
		balloonListContainer.transform.parent.gameObject.SetActive (false);
		bubbleListContainer.transform.parent.gameObject.SetActive (false);
		giftboxListContainer.transform.parent.gameObject.SetActive (false);
		lightningListContainer.transform.parent.gameObject.SetActive (false);
		magnetListContainer.transform.parent.gameObject.SetActive (false);
		speedListContainer.transform.parent.gameObject.SetActive (false);
		spikeListContainer.transform.parent.gameObject.SetActive (false);

		// With currentItemCategory at 3, child 3 is shown. Every earlier SetActive(false) runs
		// first, so only one list panel stays visible.
		itemPanel.transform.GetChild (currentItemCategory).gameObject.SetActive (true);
		itemDemoIndicator.GetComponent<Image> ().sprite = StaticInfo.trollItemDict [itemPanel.transform.GetChild (currentItemCategory).name.Replace("List", string.Empty)];

		// The branch is picked by an uppercase token in the panel name, and the first match wins.
		// Each branch reads the same PlayerPrefs key, the player name plus a per-category suffix.
		// It uses that value three ways: as the row name under "Content", as the demo label, and
		// as the sprite key. If the stored name has no entry in trollItemDict, the indexer throws
		// and the demo image is not set.
		if (itemPanel.transform.GetChild (currentItemCategory).name.Contains ("SAW")) {
			// SetParent with worldPositionStays false keeps the indicator's local layout values.
			// Because of this, the anchoredPosition of (37, 0) set next is measured from the
			// selected item's row.
			usingItemIndicator.transform.SetParent (itemPanel.transform.GetChild (currentItemCategory).Find ("Content").Find (PlayerPrefs.GetString (StaticInfo.playerName + "_Saw")), false);
			usingItemIndicator.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (37, 0);

			itemNameDemo.text = PlayerPrefs.GetString (StaticInfo.playerName + "_Saw");
			itemPanel.transform.Find ("Demo").GetComponent<Image> ().sprite = StaticInfo.trollItemDict [PlayerPrefs.GetString (StaticInfo.playerName + "_Saw")];
		} else if (itemPanel.transform.GetChild (currentItemCategory).name.Contains ("BALLOON")) {
			usingItemIndicator.transform.SetParent (itemPanel.transform.GetChild (currentItemCategory).Find ("Content").Find (PlayerPrefs.GetString (StaticInfo.playerName + "_Balloon")), false);
			usingItemIndicator.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (37, 0);

			itemNameDemo.text = PlayerPrefs.GetString(StaticInfo.playerName + "_Balloon");
			itemPanel.transform.Find ("Demo").GetComponent<Image> ().sprite = StaticInfo.trollItemDict [PlayerPrefs.GetString (StaticInfo.playerName + "_Balloon")];
		} else if (itemPanel.transform.GetChild (currentItemCategory).name.Contains ("SPIKE")) {
			usingItemIndicator.transform.SetParent (itemPanel.transform.GetChild (currentItemCategory).Find ("Content").Find (PlayerPrefs.GetString (StaticInfo.playerName + "_Spike")), false);
			usingItemIndicator.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (37, 0);

			itemNameDemo.text = PlayerPrefs.GetString(StaticInfo.playerName + "_Spike");
			itemPanel.transform.Find ("Demo").GetComponent<Image> ().sprite = StaticInfo.trollItemDict [PlayerPrefs.GetString (StaticInfo.playerName + "_Spike")];
		} else if (itemPanel.transform.GetChild (currentItemCategory).name.Contains ("SPEED")) {
			usingItemIndicator.transform.SetParent (itemPanel.transform.GetChild (currentItemCategory).Find ("Content").Find (PlayerPrefs.GetString (StaticInfo.playerName + "_Speed")), false);
			usingItemIndicator.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (37, 0);

			itemNameDemo.text = PlayerPrefs.GetString(StaticInfo.playerName + "_Speed");
			itemPanel.transform.Find ("Demo").GetComponent<Image> ().sprite = StaticInfo.trollItemDict [PlayerPrefs.GetString (StaticInfo.playerName + "_Speed")];
		} else if (itemPanel.transform.GetChild (currentItemCategory).name.Contains ("LIGHTNING")) {
			usingItemIndicator.transform.SetParent (itemPanel.transform.GetChild (currentItemCategory).Find ("Content").Find (PlayerPrefs.GetString (StaticInfo.playerName + "_Lightning")), false);
			usingItemIndicator.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (37, 0);

			itemNameDemo.text = PlayerPrefs.GetString(StaticInfo.playerName + "_Lightning");
			itemPanel.transform.Find ("Demo").GetComponent<Image> ().sprite = StaticInfo.trollItemDict [PlayerPrefs.GetString (StaticInfo.playerName + "_Lightning")];
		} else if (itemPanel.transform.GetChild (currentItemCategory).name.Contains ("MAGNET")) {
			usingItemIndicator.transform.SetParent (itemPanel.transform.GetChild (currentItemCategory).Find ("Content").Find (PlayerPrefs.GetString (StaticInfo.playerName + "_Magnet")), false);
			usingItemIndicator.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (37, 0);

			itemNameDemo.text = PlayerPrefs.GetString(StaticInfo.playerName + "_Magnet");
			itemPanel.transform.Find ("Demo").GetComponent<Image> ().sprite = StaticInfo.trollItemDict [PlayerPrefs.GetString (StaticInfo.playerName + "_Magnet")];
		} else if (itemPanel.transform.GetChild (currentItemCategory).name.Contains ("GIFTBOX")) {
			usingItemIndicator.transform.SetParent (itemPanel.transform.GetChild (currentItemCategory).Find ("Content").Find (PlayerPrefs.GetString (StaticInfo.playerName + "_GiftBox")), false);
			usingItemIndicator.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (37, 0);

			itemNameDemo.text = PlayerPrefs.GetString(StaticInfo.playerName + "_GiftBox");
			itemPanel.transform.Find ("Demo").GetComponent<Image> ().sprite = StaticInfo.trollItemDict [PlayerPrefs.GetString (StaticInfo.playerName + "_GiftBox")];
		} else if (itemPanel.transform.GetChild (currentItemCategory).name.Contains ("BUBBLE")) {
			usingItemIndicator.transform.SetParent (itemPanel.transform.GetChild (currentItemCategory).Find ("Content").Find (PlayerPrefs.GetString (StaticInfo.playerName + "_Bubble")), false);
			usingItemIndicator.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (37, 0);

			itemNameDemo.text = PlayerPrefs.GetString(StaticInfo.playerName + "_Bubble");
			itemPanel.transform.Find ("Demo").GetComponent<Image> ().sprite = StaticInfo.trollItemDict [PlayerPrefs.GetString (StaticInfo.playerName + "_Bubble")];
		}
	}

	/// <summary>
	/// Records the button that the parameterless ResetClanButtonColor greys out.
	/// </summary>
	public void AssignLastClanButton(GameObject go){
		lastClanButton = go;
	}

	/// <summary>
	/// Sets all six named clan buttons to white, then greys lastClanButton to (120,120,120). If
	/// lastClanButton was never assigned, the last line throws after the six resets have already
	/// run.
	/// </summary>
	public void ResetClanButtonColor(){
		clanButtonGroup.transform.Find ("InviteBTN").GetComponent<Image> ().color = new Color32 (255, 255, 255, 255);
		clanButtonGroup.transform.Find ("KickBTN").GetComponent<Image> ().color = new Color32 (255, 255, 255, 255);
		clanButtonGroup.transform.Find ("InfoBTN").GetComponent<Image> ().color = new Color32 (255, 255, 255, 255);
		clanButtonGroup.transform.Find ("MemberBTN").GetComponent<Image> ().color = new Color32 (255, 255, 255, 255);
		clanButtonGroup.transform.Find ("AppointBTN").GetComponent<Image> ().color = new Color32 (255, 255, 255, 255);
		clanButtonGroup.transform.Find ("QuitBTN").GetComponent<Image> ().color = new Color32 (255, 255, 255, 255);

		lastClanButton.GetComponent<Image> ().color = new Color32 (120, 120, 120, 255);
	}

	/// <summary>
	/// Does the same as the overload above, but greys the given object. It does not update
	/// lastClanButton.
	/// </summary>
	public void ResetClanButtonColor(GameObject go){
		clanButtonGroup.transform.Find ("InviteBTN").GetComponent<Image> ().color = new Color32 (255, 255, 255, 255);
		clanButtonGroup.transform.Find ("KickBTN").GetComponent<Image> ().color = new Color32 (255, 255, 255, 255);
		clanButtonGroup.transform.Find ("InfoBTN").GetComponent<Image> ().color = new Color32 (255, 255, 255, 255);
		clanButtonGroup.transform.Find ("MemberBTN").GetComponent<Image> ().color = new Color32 (255, 255, 255, 255);
		clanButtonGroup.transform.Find ("AppointBTN").GetComponent<Image> ().color = new Color32 (255, 255, 255, 255);
		clanButtonGroup.transform.Find ("QuitBTN").GetComponent<Image> ().color = new Color32 (255, 255, 255, 255);

		go.GetComponent<Image> ().color = new Color32 (120, 120, 120, 255);
	}

	/// <summary>
	/// Callers pass a list template, so parent.parent is expected to hold the ScrollRect. A
	/// verticalNormalizedPosition of 0 is the bottom of the list. The 0.2 s wait comes first,
	/// because Destroy only takes effect at the end of the frame and the rebuilt rows need to be in
	/// place before scrolling.
	/// </summary>
	public IEnumerator AutoScroll(GameObject go){
		yield return new WaitForSeconds (0.2f);
		go.transform.parent.transform.parent.GetComponent<ScrollRect> ().verticalNormalizedPosition = 0;
	}

	/// <summary>
	/// The clan name is URL-escaped but the player name is inserted as is. On a request error this
	/// coroutine starts a fresh LoadClanData and then finishes, so the final log line runs on both
	/// paths.
	/// </summary>
	public IEnumerator LoadClanData(){
		string url = "http://game-api.example/GameWS/api/IO/" + StaticInfo.playerName + "/" + WWW.EscapeURL(StaticInfo.clan) + "/ClanInfo";
		WWW www = new WWW(url);
		yield return www;

		if(www.error == null){
			// The cast throws if the response's top level is not an array. Elements are handled by
			// position: 0 members, 1 info, 2 activity, 3 chat. Elements past index 3 are ignored,
			// and a two-element array updates only members and info.
			JArray json = (JArray)JsonConvert.DeserializeObject(www.text);

			int index = 0;
			JsonData obj = null;

			foreach(JToken token in json){
				switch(index){
				case 0:
					// Each element is converted back to text and parsed again with LitJson,
					// because the loaders take JsonData rather than a Json.NET token.
					obj = JsonMapper.ToObject (json [0].ToString ());
					LoadClanMember (obj);
					break;
				case 1:
					obj = JsonMapper.ToObject (json [1].ToString ());
					LoadClanInfo (obj);
					break;
				case 2:
					obj = JsonMapper.ToObject (json [2].ToString ());
					LoadClanActivity (obj);
					break;
				case 3:
					obj = JsonMapper.ToObject (json [3].ToString ());
					LoadClanChat (obj);
					break;
				}

				index++;
			}

			Debug.Log ("CLAN DATA LOAD DONE");
		}else{
			Debug.Log("WWW Error: "+ www.error);
			StartCoroutine (LoadClanData ());
		}

		Debug.Log ("END LOADING CLAN  DATA");
	}

	/// <summary>
	/// Rebuilds the member list from myClanMemberInfo without a server call. The Rank column shows
	/// the 1-based position in the list, not the cached rank field. p_clanMemberList is recreated,
	/// so it holds exactly the names drawn here.
	/// </summary>
	public void LoadClanMember(){
		int index = 1;
		StaticInfo.p_clanMemberList = new List<string> ();

		// Instantiate names its copies with "(Clone)", so this removes earlier rows and keeps the
		// template itself. Destroy is deferred to the end of the frame, so removing children while
		// iterating over them does not disturb the loop.
		foreach (Transform tr in clanMemberPrefab.transform.parent.transform) {
			if (tr.name.Contains ("(Clone)")) {
				Destroy (tr.gameObject);
			}
		}

		for (int z = 0; z < StaticInfo.myClanMemberInfo.Count; z++) {
			GameObject go = Instantiate (clanMemberPrefab);
			go.SetActive (true);
			go.transform.SetParent (clanMemberPrefab.transform.parent.transform, false);


			go.transform.Find ("Rank").GetComponent<Text> ().text = index + "";
			go.transform.Find ("Name").GetComponent<Text> ().text = StaticInfo.myClanMemberInfo[z].name;
			go.transform.Find ("Win").GetComponent<Text> ().text = "W : " + StaticInfo.myClanMemberInfo[z].win;
			go.transform.Find ("Kill").GetComponent<Text> ().text = "K : " + StaticInfo.myClanMemberInfo[z].kill;
			go.transform.Find ("Death").GetComponent<Text> ().text = "D : " + StaticInfo.myClanMemberInfo[z].death;
			go.transform.Find ("Score").GetComponent<Text> ().text = StaticInfo.myClanMemberInfo[z].score;

			go.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;
			// One AutoScroll is started per row. Each one waits 0.2 s and then scrolls the list to
			// the bottom.
			StartCoroutine (this.AutoScroll (this.clanMemberPrefab));

			StaticInfo.p_clanMemberList.Add(StaticInfo.myClanMemberInfo [z].name);
			index++;
		}

		Debug.Log ("END LOADING CLAN MEMBER");
	}

	/// <summary>
	/// Expects jd to be an array of member objects with _username, _win, _kill, _death and _league.
	/// The (int) casts throw if one of those fields is not an integer, which stops the loop
	/// partway. For example, the first entry with _win 3 becomes the row "1" and "W : 3", and
	/// _league fills both the Score text and the cached score.
	/// </summary>
	public void LoadClanMember(JsonData jd){
		int index = 1;
		StaticInfo.p_clanMemberList = new List<string> ();

		foreach (Transform tr in clanMemberPrefab.transform.parent.transform) {
			if (tr.name.Contains ("(Clone)")) {
				Destroy (tr.gameObject);
			}
		}

		// The cache is cleared before it is refilled, so myClanMemberInfo ends up holding only
		// this response in server order. Later redraws through the no-argument overload then match
		// it.
		StaticInfo.myClanMemberInfo.Clear ();

		for (int z = 0; z < jd.Count; z++) {

			StaticInfo.PlayerInfo pi = new StaticInfo.PlayerInfo ();

			pi.rank = index + "";
			pi.name = (string)jd [z] ["_username"];
			pi.win = (int)jd [z] ["_win"] + "";
			pi.kill = (int)jd [z] ["_kill"] + "";
			pi.death = (int)jd [z] ["_death"] + "";
			pi.score = (int)jd [z] ["_league"] + "";

			StaticInfo.myClanMemberInfo.Add (pi);

			GameObject go = Instantiate (clanMemberPrefab);
			go.SetActive (true);
			go.transform.SetParent (clanMemberPrefab.transform.parent.transform, false);

			go.transform.Find ("Rank").GetComponent<Text> ().text = index + "";
			go.transform.Find ("Name").GetComponent<Text> ().text = (string)jd [z] ["_username"];
			go.transform.Find ("Win").GetComponent<Text> ().text = "W : " + (int)jd [z] ["_win"];
			go.transform.Find ("Kill").GetComponent<Text> ().text = "K : " + (int)jd [z] ["_kill"];
			go.transform.Find ("Death").GetComponent<Text> ().text = "D : " + (int)jd [z] ["_death"];
			go.transform.Find ("Score").GetComponent<Text> ().text = (int)jd[z] ["_league"] + "";

			go.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;
			StartCoroutine (this.AutoScroll (this.clanMemberPrefab));

			StaticInfo.p_clanMemberList.Add((string)jd [z] ["_username"]);
			index++;
		}

		Debug.Log ("END LOADING CLAN MEMBER");
	}

	/// <summary>
	/// Redraws the info panel from myClanInfo. The member cap of 50 is a fixed part of the display
	/// text.
	/// </summary>
	public void LoadClanInfo(){
		string leaderName = string.Empty;

		// int.Parse throws if the cached league is empty or not a number, and then the rest of the
		// panel is not updated.
		StaticInfo.clanLeague = int.Parse(StaticInfo.myClanInfo.req);
		StaticInfo.clanEmblem = StaticInfo.myClanInfo.icon;
		clanInfoPanel.transform.Find ("Name").GetComponent<Text> ().text = "CLAN : " + StaticInfo.myClanInfo.name;
		clanInfoPanel.transform.Find ("Leader").GetComponent<Text> ().text = "LEADER : " + StaticInfo.myClanInfo.leader;
		leaderName = StaticInfo.myClanInfo.leader;

		// The emblem indexer throws if the cached icon is not a key of emblemSpriteDict. In that
		// case the member, score and button updates below do not run.
		clanInfoPanel.transform.Find ("Emblem").GetComponent<Image> ().sprite = StaticInfo.emblemSpriteDict[StaticInfo.myClanInfo.icon];

		// If the member count is empty, the panel shows 1/50 and uses the player's own
		// StaticInfo.league as the total score.
		if (StaticInfo.myClanInfo.totalMember.Equals (string.Empty)) {
			StaticInfo.totalClanMember = 1;
			clanInfoPanel.transform.Find ("Member").GetComponent<Text> ().text = "TOTAL MEMBER : 1/50" ;
			clanInfoPanel.transform.Find ("Score").GetComponent<Text> ().text = "TOTAL SCORE : " + StaticInfo.league;
		} else {
			StaticInfo.totalClanMember = int.Parse (StaticInfo.myClanInfo.totalMember);
			clanInfoPanel.transform.Find ("Member").GetComponent<Text> ().text = "TOTAL MEMBER : " + StaticInfo.myClanInfo.totalMember + "/50" ;
			clanInfoPanel.transform.Find ("Score").GetComponent<Text> ().text = "TOTAL SCORE : " + StaticInfo.myClanInfo.score;
		}

		// Invite, Appoint and Kick are shown only when the player's name equals the leader's.
		// isClanMaster is set to true in the leader case and is not reset to false in this method.
		if (!StaticInfo.playerName.Equals (leaderName)) {
			clanButtonGroup.transform.Find ("InviteBTN").gameObject.SetActive (false);
			clanButtonGroup.transform.Find ("AppointBTN").gameObject.SetActive (false);
			clanButtonGroup.transform.Find ("KickBTN").gameObject.SetActive (false);
		} else {
			StaticInfo.isClanMaster = true;
			clanButtonGroup.transform.Find ("InviteBTN").gameObject.SetActive (true);
			clanButtonGroup.transform.Find ("AppointBTN").gameObject.SetActive (true);
			clanButtonGroup.transform.Find ("KickBTN").gameObject.SetActive (true);
		}

		Debug.Log ("DONE LOADING CLAN INFO");
	}

	/// <summary>
	/// Each entry in jd overwrites the same panel and cache fields, so with several entries the
	/// last one wins, including leaderName. With none, neither the panel nor the cache changes
	/// before the button check.
	/// </summary>
	public void LoadClanInfo(JsonData jd){
		string leaderName = string.Empty;

		for (int z = 0; z < jd.Count; z++) {

			// Adding "" turns the JsonData into its text form, so a numeric _league of 12 becomes
			// "12" for int.Parse and for req.
			StaticInfo.clanLeague = int.Parse(jd [z] ["_league"] + "");
			StaticInfo.myClanInfo.req = jd [z] ["_league"] + "";
			StaticInfo.myClanInfo.score = jd [z] ["_totalLeague"] + "";

			StaticInfo.clanEmblem = jd [z] ["_emblem"] + "";
			StaticInfo.myClanInfo.icon = jd [z] ["_emblem"] + "";

			clanInfoPanel.transform.Find ("Name").GetComponent<Text> ().text = "CLAN : " + (string)jd [z] ["_name"];
			StaticInfo.myClanInfo.name = (string)jd [z] ["_name"];
			clanInfoPanel.transform.Find ("Leader").GetComponent<Text> ().text = "LEADER : " + (string)jd [z] ["_leader"];
			StaticInfo.myClanInfo.leader = (string)jd [z] ["_leader"];
			leaderName = (string)jd [z] ["_leader"];

			clanInfoPanel.transform.Find ("Emblem").GetComponent<Image> ().sprite = StaticInfo.emblemSpriteDict[(string)jd [z] ["_emblem"]];

			// Like the cache overload, an empty _totalMember shows 1/50 and the player's own
			// league as the score. Otherwise the count is parsed into totalClanMember.
			StaticInfo.myClanInfo.totalMember = jd [z] ["_totalMember"] + "";
			if (jd [z] ["_totalMember"] + "" == string.Empty) {
				StaticInfo.totalClanMember = 1;
				clanInfoPanel.transform.Find ("Member").GetComponent<Text> ().text = "TOTAL MEMBER : 1/50" ;
				clanInfoPanel.transform.Find ("Score").GetComponent<Text> ().text = "TOTAL SCORE : " + StaticInfo.league;
			} else {
				StaticInfo.totalClanMember = int.Parse(jd [z] ["_totalMember"] + "");
				clanInfoPanel.transform.Find ("Member").GetComponent<Text> ().text = "TOTAL MEMBER : " + jd [z] ["_totalMember"] + "/50" ;
				clanInfoPanel.transform.Find ("Score").GetComponent<Text> ().text = "TOTAL SCORE : " + jd [z] ["_totalLeague"];
			}
		}

		if (!StaticInfo.playerName.Equals (leaderName)) {
			clanButtonGroup.transform.Find ("InviteBTN").gameObject.SetActive (false);
			clanButtonGroup.transform.Find ("AppointBTN").gameObject.SetActive (false);
			clanButtonGroup.transform.Find ("KickBTN").gameObject.SetActive (false);
		} else {
			StaticInfo.isClanMaster = true;
			clanButtonGroup.transform.Find ("InviteBTN").gameObject.SetActive (true);
			clanButtonGroup.transform.Find ("AppointBTN").gameObject.SetActive (true);
			clanButtonGroup.transform.Find ("KickBTN").gameObject.SetActive (true);
		}
		Debug.Log ("DONE LOADING CLAN INFO");
	}

	/// <summary>
	/// Walks myClanLog from last to first, so the entry at index Count-1 becomes the first row. A
	/// log of [A, B, C] shows C, B, A from top to bottom, and AutoScroll then brings A into view.
	/// </summary>
	public void LoadClanActivity(){

		foreach (Transform tr in clanLogPrefab.transform.parent.transform) {
			if (tr.name.Contains ("(Clone)")) {
				Destroy (tr.gameObject);
			}
		}

		for (int z = StaticInfo.myClanLog.Count - 1; z >= 0; z--) {
			GameObject go = Instantiate (clanLogPrefab);
			go.SetActive (true);
			go.transform.SetParent (clanLogPrefab.transform.parent.transform, false);

			go.transform.Find ("Activity").GetComponent<Text> ().text = StaticInfo.myClanLog [z].time + " : " + StaticInfo.myClanLog [z].log;
			// The Activity text's height is set to its preferredHeight while its width stays the
			// same, so long entries wrap and grow the row instead of being clipped.
			go.transform.Find ("Activity").GetComponent<RectTransform> ().sizeDelta = new Vector2 (go.transform.Find ("Activity").GetComponent<RectTransform> ().rect.width, go.transform.Find ("Activity").GetComponent<Text> ().preferredHeight);
			go.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;

			StartCoroutine (this.AutoScroll (this.clanLogPrefab));
		}

		Debug.Log ("DONE LOADING CLAN ACTIVITY");
	}

	/// <summary>
	/// Expects entries with _time and _activity. Both are stored in the cache as text, and the row
	/// shows them as "time : activity".
	/// </summary>
	public void LoadClanActivity(JsonData jd){

		foreach (Transform tr in clanLogPrefab.transform.parent.transform) {
			if (tr.name.Contains ("(Clone)")) {
				Destroy (tr.gameObject);
			}
		}

		StaticInfo.myClanLog.Clear ();
		// The server array is read backwards and each entry is put in front, so myClanLog keeps the
		// server's order, and the no-argument overload, also walking it backwards, builds the same rows.
		for (int z = jd.Count - 1; z >= 0; z--) {
			
			StaticInfo.ClanLog cl = new StaticInfo.ClanLog ();

			cl.time = jd [z] ["_time"] + "";
			cl.log = jd [z] ["_activity"] + "";

			GameObject go = Instantiate (clanLogPrefab);
			go.SetActive (true);
			go.transform.SetParent (clanLogPrefab.transform.parent.transform, false);

			go.transform.Find ("Activity").GetComponent<Text> ().text = jd [z] ["_time"] + " : " + (string)jd [z] ["_activity"];
			go.transform.Find ("Activity").GetComponent<RectTransform> ().sizeDelta = new Vector2 (go.transform.Find ("Activity").GetComponent<RectTransform> ().rect.width, go.transform.Find ("Activity").GetComponent<Text> ().preferredHeight);
			go.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;

			StartCoroutine (this.AutoScroll (this.clanLogPrefab));
			StaticInfo.myClanLog.Insert (0, cl);
		}

		Debug.Log ("DONE LOADING CLAN ACTIVITY");
	}

	/// <summary>
	/// Redraws chat from myClanChat, newest index first, in the same way as the activity list. A
	/// sender containing "#SYSTEM" is shown as "SYSTEM" in red. Other messages keep the template's
	/// text colour and show the sender's name.
	/// </summary>
	public void LoadClanChat(){
		foreach (Transform tr in clanChatPrefab.transform.parent.transform) {
			if (tr.name.Contains ("(Clone)")) {
				Destroy (tr.gameObject);
			}
		}

		int index = 0;

		for (int z = StaticInfo.myClanChat.Count - 1; z >= 0; z--) {
			index++;
			GameObject go = Instantiate (clanChatPrefab);

			go.SetActive (true);
			go.transform.SetParent (clanChatPrefab.transform.parent.transform, false);

			if(StaticInfo.myClanChat[z].sender.Contains("#SYSTEM")){
				go.GetComponent<Text> ().text = "SYSTEM : " + StaticInfo.myClanChat[z].content;
				go.GetComponent<Text> ().color = Color.red;
			}else{
				go.GetComponent<Text>().text = StaticInfo.myClanChat[z].sender + " : " + StaticInfo.myClanChat[z].content;
			}

			// Here the Text component sits on the row object itself, so the row is resized to the
			// message's preferredHeight.
			go.GetComponent<RectTransform> ().sizeDelta = new Vector2 (go.GetComponent<RectTransform> ().rect.width, go.GetComponent<Text> ().preferredHeight);
			go.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;

			StartCoroutine (this.AutoScroll (this.clanChatPrefab));
		}

		Debug.Log ("DONE LOADING CLAN CHAT");
	}
}
