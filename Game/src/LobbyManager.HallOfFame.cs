/*
 * Drives the lobby's hall-of-fame screens and the clan-leader and friend actions linked to them.
 * LoadHOFData fetches one JSON array from the lobby web service and passes its five elements, by
 * position, to loaders. Those loaders rebuild the ranked lists, the clan-request notifications and
 * the friend list. The JsonData overloads also refill the StaticInfo caches, and the parameterless
 * overloads redraw from those caches without a request. Each list is drawn by cloning a hidden
 * template row under the template's own parent, and every rebuild first destroys the earlier
 * clones. Friend and leader actions write through ExecuteQuery or a posted query, update the local
 * UI at once, and tell other players through pcm.cc chat messages.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using LitJson;
using BestHTTP;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using System.Linq;

public partial class LobbyManager : Photon.MonoBehaviour
{

	/// <summary>
	/// Handles the appoint-leader action for the name typed in inputTXT. If the name is yourself or
	/// is not in StaticInfo.p_clanMemberList, only the error box is shown. Otherwise the change is
	/// written and the local UI switches to the non-leader view without waiting for a reply.
	/// </summary>
	public void AppointNewLeader()
	{
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
		if(StaticInfo.playerName.Equals(inputTXT.text))
		{
			kickErrorMessageBox.transform.Find("Text").GetComponent<Text>().text = "YOU ARE LEADER ALREADY!";
			kickErrorMessageBox.SetActive(true);
		}
		else if(StaticInfo.p_clanMemberList.Contains(inputTXT.text))
		{
			// The three statements run as one batch, so the leader change, the activity-log entry
			// and the system chat line share the same @clan parameter. The log row uses '$NA' as
			// its username and the chat row uses '#SYSTEM'.
			string s1 = "update clanInfo set _leader = @leader where _name = @clan ;";
			s1 += "insert into activityLog (_clan,_username,_activity) values (@clan,'$NA', @activity);";
			s1 += "insert into clanChat (_clan,_username,_content) values (@clan,'#SYSTEM',@content);";

			ExecuteQuery(s1, "@leader", inputTXT.text, "@clan", StaticInfo.clan, "@activity", inputTXT.text + " IS NEW LEADER", "@content", inputTXT.text + " HAS BEEN APOINTED AS NEW LEADER");
			// From here this client is no longer clan master, so the invite, appoint and kick
			// buttons below are hidden to match.
			StaticInfo.isClanMaster = false;
			appointLeaderDoneMessageBox.transform.Find("AssignedName").GetComponent<Text>().text = inputTXT.text;
			appointLeaderDoneMessageBox.SetActive(true);
			appointLeaderPanel.SetActive(false);

			clanInfoPanel.transform.Find("Leader").GetComponent<Text>().text = "LEADER : " + inputTXT.text;
			clanButtonGroup.transform.Find("InviteBTN").gameObject.SetActive(false);
			clanButtonGroup.transform.Find("AppointBTN").gameObject.SetActive(false);
			clanButtonGroup.transform.Find("KickBTN").gameObject.SetActive(false);

			// The new log and chat rows are added locally to match what the batch inserted, so
			// both panels update before any reload.
			GameObject log = Instantiate(clanLogPrefab);
			log.SetActive(true);
			log.transform.SetParent(clanLogPrefab.transform.parent, false);
			log.transform.Find("Activity").GetComponent<Text>().text = inputTXT.text + " IS NEW LEADER";
			// The height is set to the text's preferredHeight while the width is kept, so a
			// wrapped line makes the row taller instead of spilling out.
			log.transform.Find("Activity").GetComponent<RectTransform>().sizeDelta = new Vector2(log.transform.Find("Activity").GetComponent<RectTransform>().rect.width, log.transform.Find("Activity").GetComponent<Text>().preferredHeight);

			GameObject chat = Instantiate(clanChatPrefab);
			chat.SetActive(true);
			chat.transform.SetParent(clanChatPrefab.transform.parent, false);
			chat.GetComponent<Text>().text = "SYSTEM : " + inputTXT.text + " HAS BEEN APOINTED AS NEW LEADER";
			chat.GetComponent<Text>().color = Color.red;
			chat.GetComponent<RectTransform>().sizeDelta = new Vector2(chat.GetComponent<RectTransform>().rect.width, chat.GetComponent<Text>().preferredHeight);


			// Other clan members learn of the change through this clan-channel message, in the
			// form #AppointLeader-<new leader>-<old leader>.
			pcm.cc.PublishMessage(StaticInfo.clan, "#AppointLeader-"+inputTXT.text + "-" + StaticInfo.playerName, false);

		}
		else
		{
			kickErrorMessageBox.transform.Find("Text").GetComponent<Text>().text = "NO SUCH MEMBER IN CLAN!";
			kickErrorMessageBox.SetActive(true);
		}
	}



	/// <summary>
	/// Coroutine that loads all hall-of-fame data in one GET request. The clan path segment is NA
	/// when StaticInfo.clan is $NA, and the URL-escaped clan name otherwise.
	/// </summary>
	public IEnumerator LoadHOFData()
	{
		string url = "http://lobby.example/LIG2WS/api/IO/" + StaticInfo.playerName + "/"+ (StaticInfo.clan.Equals("$NA") ? "NA" : WWW.EscapeURL(StaticInfo.clan))+ "/HOFInfo";

		Debug.Log(url);

		WWW www = new WWW(url);
		yield return www;
		
		
		if(www.error == null)
		{
			JsonData jd = null;
			// The response is expected to be a JSON array with fixed positions: 0 top players, 1
			// top clans, 2 clan requests, 3 friend requests, 4 friends.
			JArray ja = (JArray) JsonConvert.DeserializeObject(www.text);

			int i = 0;
			foreach(var j in ja)
			{
				// The counter picks the loader by position. An array shorter than five calls only
				// the loaders for the elements it has, and elements past index 4 are ignored.
				switch(i)
				{
				case 0:
					// Each element is turned back into text and parsed again with LitJson, because
					// the loaders take JsonData rather than Newtonsoft tokens.
					jd = JsonMapper.ToObject(ja[0].ToString());
					LoadTopPlayer(jd);
					break;
				case 1:
					jd = JsonMapper.ToObject(ja[1].ToString());
					LoadTopClan(jd);
					break;
				case 2:
					jd = JsonMapper.ToObject(ja[2].ToString());
					LoadClanRequest(jd);
					break;
				case 3:
					jd = JsonMapper.ToObject(ja[3].ToString());
					LoadFriendRequest(jd);
					break;
				case 4:
					jd = JsonMapper.ToObject(ja[4].ToString());
					LoadFriend(jd);
					break;
				}
				i++;
			}

			Debug.Log("HOF LOAD DONE");
		}
		else
		{
			Debug.Log("WWW LOAD HOF Error: "+www.error);
			// On any request error the coroutine starts itself again by name, so it repeats until
			// a request succeeds.
			StartCoroutine("LoadHOFData");
		}
	}

	/// <summary>
	/// Marks go as the selected tab. All five hall-of-fame tab buttons are first set to white, then
	/// go alone is tinted gray (120,120,120), so exactly one tab looks selected when go is one of
	/// them.
	/// </summary>
	public void ResetHoFButtonColor(GameObject go)
	{
		hofPanel.transform.Find("TopClansBTN").GetComponent<Image>().color = new Color32(255,255,255,255);
		hofPanel.transform.Find("TopPlayersBTN").GetComponent<Image>().color = new Color32(255,255,255,255);
		hofPanel.transform.Find("FriendsBTN").GetComponent<Image>().color = new Color32(255,255,255,255);
		hofPanel.transform.Find("FBFriendsBTN").GetComponent<Image>().color = new Color32(255,255,255,255);
		hofPanel.transform.Find("AddFriendBTN").GetComponent<Image>().color = new Color32(255,255,255,255);
		
		go.GetComponent<Image>().color = new Color32(120,120,120,255);
	}

	public void ShowHOFPanel()
	{
		CloseAllPanel();
		hofPanel.SetActive(true);
		topClanPanel.SetActive(true);
		// The template's grandparent holds the ScrollRect. A vertical normalized position of 1
		// scrolls the list back to its top each time the panel opens.
		topClanPrefab.transform.parent.transform.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;

		ResetHoFButtonColor(hofPanel.transform.Find("TopClansBTN").gameObject);
	}

	public void ShowAddFriendPanel()
	{
		addFriendPanel.SetActive(true);
	}

	public void CloseAddFriendPanel()
	{
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
		addFriendPanel.SetActive(false);
	}

	public void CloseAddFriendMessageBox()
	{
		addFriendMessageBox.SetActive(false);
		// The add-friend panel closes along with the box only when the shown message reports a
		// sent request; error messages leave the panel open.
		if(addFriendMessageBox.transform.Find("Text").GetComponent<Text>().text.Contains("REQUEST HAS BEEN SENT"))
		{
			addFriendPanel.SetActive(false);
		}
	}

	/// <summary>
	/// Checks the name typed into go's Text before asking the server. Yourself, an existing friend,
	/// fewer than 4 characters or a failed pattern each show a message. Only a valid new name
	/// starts CheckIfPlayerExists in ADDFRIEND mode.
	/// </summary>
	public void AddFriend(GameObject go)
	{
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
		string friendName = go.GetComponent<Text>().text;
		if(friendName.Equals(StaticInfo.playerName))
		{
			addFriendMessageBox.transform.Find("Text").GetComponent<Text>().text = "YOU CAN'T SEND FRIEND REQUEST TO YOURSELF!";
			addFriendMessageBox.SetActive(true);
			return;
		}
		else
		{
			if(StaticInfo.friendList.Contains(friendName))
			{
				addFriendMessageBox.transform.Find("Text").GetComponent<Text>().text = "THIS PLAYER ALREADY EXISTS IN YOUR FRIENDLIST!";
				addFriendMessageBox.SetActive(true);
			}
			else 
			{
				

				if(friendName.Length < 4)
				{
					addFriendMessageBox.SetActive(true);
					addFriendMessageBox.transform.Find("Text").GetComponent<Text>().text = "NICKNAME MUST HAVE AT LEAST 4 CHARACTERS!";
					return;
				}
				else
				{

					// The pattern needs a letter followed by 3 to 11 letters or digits, so 4 to 12
					// characters in all. For example, ab12 passes, 1abc and ab_c fail, and a
					// 13-character name also fails here.
					string pattern = @"^[a-zA-Z][a-zA-Z0-9]{3,11}$";
					Regex reg = new Regex(pattern, RegexOptions.IgnoreCase);
					MatchCollection matches = reg.Matches(friendName);
					
					if(matches.Count <= 0)
					{
						addFriendMessageBox.SetActive(true); 
						addFriendMessageBox.transform.Find("Text").GetComponent<Text>().text = "NICKNAME CAN NOT CONTAIN SPECIAL CHARACTERS!";
						return;
					}
					else
					{
						StartCoroutine(CheckIfPlayerExists(friendName,"ADDFRIEND"));
					}
				}
			}
		}
		// The input is cleared only on the paths that reach this line: the existing-friend message
		// and a started check. The early returns keep the typed text.
		go.GetComponent<Text>().text = string.Empty;
	}

	/// <summary>
	/// Accepts the request shown in go's Text. The sender is added to StaticInfo.friendList at
	/// once, the status update is posted, and the request row (go's parent) is removed.
	/// </summary>
	public void AcceptFriendRequest(GameObject go)
	{
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
		StaticInfo.friendList.Add(go.GetComponent<Text>().text);

		string s1 = "update playerFriend set _status = 'YES' where _receiver = @name and _sender = @sender;";
		// PostData builds the JSON body from the query, the HOFInfo string, the player, the clan
		// and the parameter pairs. The reply is handled by OnAcceptFriendRespone.
		string jsonQueryObj = StaticInfo.PostData(s1, "HOFInfo", StaticInfo.playerName, StaticInfo.clan, "@name", StaticInfo.playerName, "@sender", go.GetComponent<Text>().text);
		
		HTTPRequest request = new HTTPRequest(new System.Uri("http://lobby.example/LIG2WS/api/IO/Post"), HTTPMethods.Post, OnAcceptFriendRespone);
		request.SetHeader("Content-Type", "application/json");
		request.SetHeader("Accept", "application/json");
		request.RawData = System.Text.Encoding.UTF8.GetBytes(jsonQueryObj);
		request.Send();
		// Destroy takes effect at the end of the frame, so go's Text can still be read for the
		// private message below.
		Destroy(go.transform.parent.gameObject);
		
		// notificationCount counts the request rows in the notification panel, and the panel hides
		// when the last one is handled.
		notificationCount--;
		if(notificationCount.Equals(0))
		{
			notificationPanel.SetActive(false);
		}

		// The sender is told by private message, in the form #FriendRequestAccepted-<sender>-<this
		// player>.
		pcm.cc.SendPrivateMessage(go.GetComponent<Text>().text, "#FriendRequestAccepted-"+go.GetComponent<Text>().text + "-"+StaticInfo.playerName, false);
	} 

	/// <summary>
	/// Rejecting deletes the pending playerFriend row for this sender and receiver. It then updates
	/// the notification count and removes the request row, as accepting does.
	/// </summary>
	public void RejectFriendRequest(GameObject go)
	{
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
		string s1 = "delete from playerFriend where _receiver = @name and _sender = @sender;";
		ExecuteQuery(s1, "@name", StaticInfo.playerName, "@sender", go.GetComponent<Text>().text);
		
		notificationCount--;

		if(notificationCount.Equals(0))
		{
			notificationPanel.SetActive(false);
		}
		Destroy(go.transform.parent.gameObject);
	}

	/// <summary>
	/// Works like ShowHOFPanel, except that the selected-tab colour is left unchanged.
	/// </summary>
	public void ShowTopClanPanel()
	{
		CloseAllPanel();
		hofPanel.SetActive(true);
		topClanPanel.SetActive(true);
		topClanPrefab.transform.parent.transform.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
	}

	public void ShowTopPlayerPanel()
	{
		CloseAllPanel();
		hofPanel.SetActive(true);
		topPlayerPanel.SetActive(true);
		topPlayerPrefab.transform.parent.transform.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
	}

	public void ShowTopFriendPanel()
	{
		CloseAllPanel();
		hofPanel.SetActive(true);
		topFriendPanel.SetActive(true);
		topFriendPrefab.transform.parent.transform.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
	}

	public void ShowTopFBFriendPanel()
	{
		CloseAllPanel();
		hofPanel.SetActive(true);
		topFBFriendPanel.SetActive(true);
		topFBFriendPrefab.transform.parent.transform.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
	}

	/// <summary>
	/// Redraws the top-player list from StaticInfo.topPlayerInfo without a request. Ranks are
	/// 1-based positions in the cached order.
	/// </summary>
	public void LoadTopPlayer()
	{
		// Instantiate names copies with a (Clone) suffix, so this removes earlier rows but keeps
		// the inactive template that sits under the same parent.
		foreach(Transform t in topPlayerPrefab.transform.parent.transform)
		{
			if(t.name.Contains("(Clone)"))
			{
				Destroy(t.gameObject);
			}
		}


		int rank = 0;
		for(int i = 0 ; i < StaticInfo.topPlayerInfo.Count; i++)
		{
			rank++;
			GameObject go = Instantiate(topPlayerPrefab);
			go.SetActive(true);
			go.transform.SetParent(topPlayerPrefab.transform.parent, false);
			go.transform.Find("Rank").GetComponent<Text>().text = rank + "";
			go.transform.Find("Name").GetComponent<Text>().text = StaticInfo.topPlayerInfo[i].name;
			go.transform.Find("Win").GetComponent<Text>().text = "W : " + StaticInfo.topPlayerInfo[i].win;
			go.transform.Find("Score").GetComponent<Text>().text = StaticInfo.topPlayerInfo[i].score;
			go.transform.Find("Kill").GetComponent<Text>().text = "K : " + StaticInfo.topPlayerInfo[i].kill;
			go.transform.Find("Death").GetComponent<Text>().text = "D : " + StaticInfo.topPlayerInfo[i].death;
		}
		
		Debug.Log("END LOADING TOP PLAYER LIST");
	}

	/// <summary>
	/// Rebuilds the top-player list from server rows in the order received, and refills
	/// StaticInfo.topPlayerInfo for later redraws. Each row needs _username as a string and _win,
	/// _kill, _death and _league as integers for the casts below.
	/// </summary>
	public void LoadTopPlayer(JsonData jd)
	{
		//clear previous result
		foreach(Transform t in topPlayerPrefab.transform.parent.transform)
		{
			if(t.name.Contains("(Clone)"))
			{
				Destroy(t.gameObject);
			}
		}		
		int rank = 0;
		StaticInfo.topPlayerInfo.Clear();
		for(int i = 0 ; i < jd.Count; i++)
		{
			rank++;
			StaticInfo.PlayerInfo info = new StaticInfo.PlayerInfo();

			info.rank = rank + "";
			info.name = (string) jd[i]["_username"];
			info.win = (int)jd[i]["_win"] + "";
			info.kill = (int)jd[i]["_kill"] + "";
			info.death = (int)jd[i]["_death"] + "";
			// The score column shows the _league value.
			info.score = (int)jd[i]["_league"] + "";

			StaticInfo.topPlayerInfo.Add(info);

			GameObject go = Instantiate(topPlayerPrefab);
			go.SetActive(true);
			go.transform.SetParent(topPlayerPrefab.transform.parent, false);
			go.transform.Find("Rank").GetComponent<Text>().text = rank + "";
			go.transform.Find("Name").GetComponent<Text>().text = jd[i]["_username"] + "";
			go.transform.Find("Win").GetComponent<Text>().text =  "W : " + jd[i]["_win"] ;
			go.transform.Find("Score").GetComponent<Text>().text = jd[i]["_league"] + "";
			go.transform.Find("Kill").GetComponent<Text>().text = "K : " + jd[i]["_kill"] ;
			go.transform.Find("Death").GetComponent<Text>().text = "D : " + jd[i]["_death"] ;
		}
		
		Debug.Log("END LOADING TOP PLAYER LIST");
	}

	/// <summary>
	/// Adds a notification row for each clan join request, but only when this player is clan
	/// master. Rows are named CLAN-REQUEST-&lt;username&gt; and looked up by that name first, so
	/// reloading the same requests adds no new rows and no extra notification count.
	/// </summary>
	public void LoadClanRequest(JsonData jd)
	{
		if(StaticInfo.isClanMaster)
		{

			for(int i = 0; i < jd.Count; i++)
			{
				Transform clanRequestTransform = notificationPanel.transform.Find("CLAN-REQUEST-"+jd[i]["_username"]);
				if(clanRequestTransform == null)
				{	
					notificationCount++;
					notificationPanel.SetActive(true);
					GameObject clanRequest = Instantiate(clanRequestPrefab);
					clanRequest.SetActive(true);
					clanRequest.transform.SetParent(notificationPanel.transform, false);
					clanRequest.transform.Find("RequestName").GetComponent<Text>().text = jd[i]["_username"] + "";
					clanRequest.transform.Find("Score").GetComponent<Text>().text = "SCORE : " + jd[i]["_league"] + "";
					clanRequest.name = "CLAN-REQUEST-"+jd[i]["_username"];
				}
			}
		}
		Debug.Log("END LOADING CLAN REQUEST");
	}

	/// <summary>
	/// Redraws the top clans from StaticInfo.topClanInfo, using the same apply and withdraw rules
	/// as the JsonData overload.
	/// </summary>
	public void LoadTopClan()
	{
		
		//clear previous result
		foreach(Transform t in topClanPrefab.transform.parent.transform)
		{
			if(t.name.Contains("(Clone)"))
			{
				Destroy(t.gameObject);
			}
		}
		
		int rank = 0;
		for(int i = 0 ; i < StaticInfo.topClanInfo.Count; i++)
		{
			rank++;
			GameObject go = Instantiate(topClanPrefab);
			go.SetActive(true);
			go.transform.SetParent(topClanPrefab.transform.parent, false);
			go.transform.Find("Rank").GetComponent<Text>().text = rank + "";
			go.transform.Find("Name").GetComponent<Text>().text = StaticInfo.topClanInfo[i].name;
			go.transform.Find("Icon").GetComponent<Image>().sprite = StaticInfo.emblemSpriteDict[StaticInfo.topClanInfo[i].icon];
			go.transform.Find("Score").GetComponent<Text>().text = StaticInfo.topClanInfo[i].score;
			go.transform.Find("Req").GetComponent<Text>().text = StaticInfo.topClanInfo[i].req;
			go.transform.Find("Master").GetComponent<Text>().text = StaticInfo.topClanInfo[i].leader;
			
			if(StaticInfo.clan.Contains("#") && StaticInfo.clan.Replace("#",string.Empty).Equals(StaticInfo.topClanInfo[i].name))
			{
				go.transform.Find("ApplyBTN").gameObject.SetActive(false);
				go.transform.Find("WithdrawBTN").gameObject.SetActive(true);
			}
			else 
			{
				// The cached req string must parse as an integer for int.Parse.
				if(StaticInfo.league >= int.Parse(StaticInfo.topClanInfo[i].req) && StaticInfo.clan.Contains("$NA"))
				{
					go.transform.Find("ApplyBTN").gameObject.SetActive(true);
				}
				else 
				{
					go.transform.Find("ApplyBTN").gameObject.SetActive(false);
				}
				go.transform.Find("WithdrawBTN").gameObject.SetActive(false);
			}
		}
		
		Debug.Log("END LOADING TOP CLAN LIST");
	}
	
	/// <summary>
	/// Rebuilds the top-clan list from server rows and refills StaticInfo.topClanInfo. Every row's
	/// _emblem must be a key in StaticInfo.emblemSpriteDict, and its _league must parse as an
	/// integer, because both are used directly.
	/// </summary>
	public void LoadTopClan(JsonData jd)
	{		
		//clear previous result
		foreach(Transform t in topClanPrefab.transform.parent.transform)
		{
			if(t.name.Contains("(Clone)"))
			{
				Destroy(t.gameObject);
			}
		}
		
		int rank = 0;
		StaticInfo.topClanInfo.Clear();
		for(int i = 0 ; i < jd.Count; i++)
		{
			rank++;

			StaticInfo.ClanInfo info = new StaticInfo.ClanInfo();

			info.rank = rank + "";
			info.name = jd[i]["_name"] + "";
			info.icon = jd[i]["_emblem"] + "";
			info.req = jd[i]["_league"] + "";
			info.leader = jd[i]["_leader"] + "";
			info.score = jd[i]["_totalLeague"] + "";

			StaticInfo.topClanInfo.Add(info);

			GameObject go = Instantiate(topClanPrefab);
			go.SetActive(true);
			go.transform.SetParent(topClanPrefab.transform.parent, false);
			go.transform.Find("Rank").GetComponent<Text>().text = rank + "";
			go.transform.Find("Name").GetComponent<Text>().text = jd[i]["_name"] + "";
			go.transform.Find("Icon").GetComponent<Image>().sprite = StaticInfo.emblemSpriteDict[jd[i]["_emblem"] + ""];
			go.transform.Find("Score").GetComponent<Text>().text = jd[i]["_totalLeague"] + "";
			go.transform.Find("Req").GetComponent<Text>().text = jd[i]["_league"] + "" ;
			go.transform.Find("Master").GetComponent<Text>().text = jd[i]["_leader"] + "" ;

			
			// A clan value that contains # and whose remainder equals this row's name shows
			// Withdraw instead of Apply; for example, #Wolves on the Wolves row.
			if(StaticInfo.clan.Contains("#") && StaticInfo.clan.Replace("#",string.Empty).Equals(jd[i]["_name"] + ""))
			{
				go.transform.Find("ApplyBTN").gameObject.SetActive(false);
				go.transform.Find("WithdrawBTN").gameObject.SetActive(true);
			}
			else 
			{
				// Otherwise Apply shows only when StaticInfo.league reaches the row's _league
				// requirement and the clan value contains $NA. For example, league 1500 shows it
				// against a requirement of 1200 and hides it against 1600.
				if(StaticInfo.league >= int.Parse(jd[i]["_league"] + "") && StaticInfo.clan.Contains("$NA"))
				{
					go.transform.Find("ApplyBTN").gameObject.SetActive(true);
				}
				else 
				{
					go.transform.Find("ApplyBTN").gameObject.SetActive(false);
				}
				go.transform.Find("WithdrawBTN").gameObject.SetActive(false);
			}
		}

		Debug.Log("END LOADING TOP CLAN LIST");
	}

	/// <summary>
	/// Redraws the friend list from StaticInfo.topFriendInfo, which the JsonData overload has
	/// already sorted.
	/// </summary>
	public void LoadFriend()
	{
		//clear previous result
		foreach(Transform t in topFriendPrefab.transform.parent.transform)
		{
			if(t.name.Contains("(Clone)"))
			{
				Destroy(t.gameObject);
			}
		}
		
		int rank = 0;
		for(int i = 0 ; i < StaticInfo.topFriendInfo.Count; i++)
		{

			rank++;
			GameObject go = Instantiate(topFriendPrefab);
			go.SetActive(true);
			go.transform.SetParent(topFriendPrefab.transform.parent, false);
			go.transform.Find("Rank").GetComponent<Text>().text = rank + "";
			go.transform.Find("Name").GetComponent<Text>().text = StaticInfo.topFriendInfo[i].name;
			go.transform.Find("Win").GetComponent<Text>().text =  "W : " + StaticInfo.topFriendInfo[i].win;
			go.transform.Find("Score").GetComponent<Text>().text = StaticInfo.topFriendInfo[i].score;
			go.transform.Find("Kill").GetComponent<Text>().text = "K : " + StaticInfo.topFriendInfo[i].kill;
			go.transform.Find("Death").GetComponent<Text>().text = "D : " + StaticInfo.topFriendInfo[i].death;
		}
		
		Debug.Log("END LOADING FRIEND LIST");
	}
	
	/// <summary>
	/// Rebuilds the friend list in two passes. Rows are first read into StaticInfo.topFriendInfo,
	/// then sorted by score and drawn, so ranks follow score rather than server order.
	/// </summary>
	public void LoadFriend(JsonData jd)
	{
		//clear previous result
		foreach(Transform t in topFriendPrefab.transform.parent.transform)
		{
			if(t.name.Contains("(Clone)"))
			{
				Destroy(t.gameObject);
			}
		}
		
		int rank = 0;
		StaticInfo.topFriendInfo.Clear();
		for(int i = 0 ; i < jd.Count; i++)
		{
			rank++;
			StaticInfo.PlayerInfo info = new StaticInfo.PlayerInfo();
			
			info.rank = rank + "";
			info.name = (string) jd[i]["_username"];
			info.win = (int)jd[i]["_win"] + "";
			info.kill = (int)jd[i]["_kill"] + "";
			info.death = (int)jd[i]["_death"] + "";
			info.score = (int)jd[i]["_league"] + "";
			
			StaticInfo.topFriendInfo.Add(info);
		}

		// Scores are compared as integers, not strings. For example, 30, 120 and 75 sort as 120,
		// 75, 30, whereas text order would give 75, 30, 120.
		StaticInfo.topFriendInfo = StaticInfo.topFriendInfo.OrderByDescending(o=>int.Parse(o.score)).ToList();

		rank = 0;
		for(int i = 0 ; i < StaticInfo.topFriendInfo.Count; i++)
		{
			rank++;
			GameObject go = Instantiate(topFriendPrefab);
			go.SetActive(true);
			go.transform.SetParent(topFriendPrefab.transform.parent, false);
			go.transform.Find("Rank").GetComponent<Text>().text = rank + "";
			go.transform.Find("Name").GetComponent<Text>().text = StaticInfo.topFriendInfo[i].name;
			go.transform.Find("Win").GetComponent<Text>().text =  "W : " + StaticInfo.topFriendInfo[i].win;
			go.transform.Find("Score").GetComponent<Text>().text = StaticInfo.topFriendInfo[i].score;
			go.transform.Find("Kill").GetComponent<Text>().text = "K : " + StaticInfo.topFriendInfo[i].kill;
			go.transform.Find("Death").GetComponent<Text>().text = "D : " + StaticInfo.topFriendInfo[i].death;
		}
		
		Debug.Log("END LOADING FRIEND LIST");
	}

}
