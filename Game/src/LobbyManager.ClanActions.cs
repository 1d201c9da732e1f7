/*
 * Carries out clan and friend actions in the lobby: rebuilding clan chat, joining, applying,
 * inviting, kicking, quitting and creating clans, and reacting to incoming clan messages.
 * Membership is kept in StaticInfo.clan and in playerInfo._clan. "$NA" means no clan, "#" plus a
 * name marks a pending application, and "@" plus a clan marks a pending invite. ApplyToClan and
 * CheckIfPlayerExists write and read these markers. Writes go through ExecuteQuery, or as a POST
 * built with StaticInfo.PostData whose reply goes to a matching On...Respone handler. Messages to
 * other players are passed to pcm.cc as "#Tag-" strings with dash-separated fields, and
 * ReceiveClanChat parses them. notificationCount hides the notification panel once the last notice
 * closes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Linq;
using ExitGames.Client.Photon;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using System.Text;
using System.Text.RegularExpressions;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using LitJson;
using Newtonsoft.Json;
using Facebook.MiniJSON;
public partial class LobbyManager : Photon.MonoBehaviour {

	/*
	 * LOAD CLAN CHAT
	 */ 
	public void LoadClanChat(JsonData jd)
	{
		//DESTROY OLD MESSAGE
		foreach (Transform child in clanChatPrefab.transform.parent.transform) 
		{
			// Only clones are removed. clanChatPrefab sits under the same parent as a template and
			// must survive, because it is cloned again below.
			if(child.name.Contains("(Clone)"))
				Destroy(child.gameObject);
		}
		int total = 0;
		//INSTANTIATE NEW MESSAGE
		for(int i = jd.Count - 1; i >= 0; i--)
		{
			// Rows are cloned from the last index down to 0, so the last row in jd becomes the
			// first chat line under the parent. total ends equal to jd.Count.
			total++;
			GameObject go = Instantiate (clanChatPrefab);
			go.SetActive(true);
			go.transform.SetParent(clanChatPrefab.transform.parent.transform,false);
			// Rows whose username contains "#SYSTEM" are shown as SYSTEM in red. The accept, kick
			// and quit batches insert such rows.
			if(((string)jd[i]["_username"]).Contains("#SYSTEM"))
			{
				go.GetComponent<Text>().text = "SYSTEM : "+(string)jd[i]["_content"];
				go.GetComponent<Text>().color = Color.red;
			}
			else
			{
				go.GetComponent<Text>().text = (string)jd[i]["_username"]+" : "+(string)jd[i]["_content"];
			}
			// The width is kept and the height set to the text's preferred height, so a wrapped
			// message gets room for all its lines.
			go.GetComponent<RectTransform>().sizeDelta = new Vector2(go.GetComponent<RectTransform>().rect.width, go.GetComponent<Text>().preferredHeight);
			go.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
			StartCoroutine(AutoScroll(clanChatPrefab));
		}
		Debug.Log ("DONE LOADING CLAN CHAT");

		//TOO MUCH MESSAGES , DELETE ON DATABASE
		if (total > 200)
		{
			// Only the newest 200 rows per clan are kept on the server. For example, 230 rows
			// loaded gives LIMIT 30, so the 30 lowest _id rows are deleted. This load still shows
			// all 230.
			string writeSTR = "DELETE FROM clanChat WHERE _id IN (SELECT _id FROM clanChat WHERE _clan = @clan ORDER BY _id ASC LIMIT " +
				(total-200) + ")";
			
			ExecuteQuery (writeSTR, "@clan", StaticInfo.clan);
		}
	}

	/*
	 * ACCEPT CLAN REQUEST
	 */
	public void AcceptClanRequest(GameObject go)
	{
		// The clan name is the label of the clicked notice entry. It replaces StaticInfo.clan
		// before the property, database and message steps use it.
		string clanName = go.GetComponent<Text>().text;
		StaticInfo.clan = clanName;

		//UPDATE CLAN INFO INTO PHOTON PLAYER'S PROPERTY
		ExitGames.Client.Photon.Hashtable setPlayerCustomProp = new ExitGames.Client.Photon.Hashtable() { {"Clan", StaticInfo.clan} };
		// The clan is also published as the Photon player's "Clan" custom property, where other
		// clients can read it.
		PhotonNetwork.player.SetCustomProperties(setPlayerCustomProp);
		// The notice entry is the clicked label's parent, so destroying it removes the whole
		// request row.
		Destroy (go.transform.parent.gameObject);

		//INSTANTIATE CLAN JOINED MESSAGE
		GameObject joined = Instantiate(clanJoinedPrefab);
		joined.SetActive(true);
		joined.transform.SetParent(notificationPanel.transform,false);
		joined.transform.Find("Clan").GetComponent<Text>().text = StaticInfo.clan;

		//UPDATE CLAN INFO INTO DATABASE
		string writeSTR = "update playerInfo set _clan = @clan where _username = @name ;";
		// The join is recorded twice: as an activity entry with '$NA' as the user, and as a
		// '#SYSTEM' chat line that LoadClanChat shows in red.
		writeSTR += "insert into activityLog (_clan,_username,_activity) values (@clan,'$NA', @activity);"; 
		writeSTR += "insert into clanChat (_clan,_username,_content) values (@clan,'#SYSTEM',@content);";
		
		// The @clan, @name, @activity and @content pairs fill the placeholders of all three
		// statements. The reply goes to OnAcceptClanRespone.
		string jsonWrite = StaticInfo.PostData(writeSTR, "ClanInfo", StaticInfo.playerName, StaticInfo.clan, "@clan", clanName, "@name", StaticInfo.playerName,
			"@activity", StaticInfo.playerName+" HAS JOINED", "@content", StaticInfo.playerName+" HAS JOINED!");
		HTTPRequest requestWrite = new HTTPRequest(new Uri("http://game-server.example/LIG2WS/api/IO/Post"), HTTPMethods.Post, OnAcceptClanRespone);
		requestWrite.SetHeader ("Content-Type", "application/json");
		requestWrite.SetHeader ("Accept", "application/json");
		requestWrite.RawData = Encoding.UTF8.GetBytes(jsonWrite);
		requestWrite.Send();
	}

	/*
	 * REJECT CLAN REQUEST
	 */
	public void RejectClanRequest(GameObject go)
	{
		// The notice closes here, so the count drops and the panel hides once no notices remain.
		notificationCount--;
		StaticInfo.clan = "$NA";
		Destroy (go.transform.parent.gameObject);
		if(notificationCount.Equals(0))
		{
			notificationPanel.SetActive(false);
		}



		// Writing '$NA' clears any pending clan marker on this player's row.
		string writeSTR = "update playerInfo set _clan ='$NA' where _username = @name;";

		ExecuteQuery (writeSTR, "@name", StaticInfo.playerName);

	}

	/*
	 * APPLY TO CLAN
	 */
	public void ApplyToClan(GameObject go)
	{
		// The hall-of-fame data is reloaded by name, so StopCoroutine("LoadHOFData") elsewhere can
		// stop it.
		StartCoroutine("LoadHOFData");
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
		string writeSTR = "update playerInfo set _clan = @clan where _username = @name;";

		// The "#" prefix marks a pending application. CheckIfPlayerExists reports such players as
		// requesting another clan.
		ExecuteQuery (writeSTR, "@clan", "#"+go.GetComponent<Text>().text, "@name", StaticInfo.playerName);

		StaticInfo.clan = "#"+go.GetComponent<Text>().text;
		applyClanMessageBox.transform.Find("ClanName").GetComponent<Text>().text = go.GetComponent<Text>().text;
		applyClanMessageBox.SetActive(true);
		// The clan master is told through a private message
		// "#ClanApplication-<master>-<player>-<league>". The master's name is the Master label
		// next to the clicked clan name.
		pcm.cc.SendPrivateMessage(go.transform.parent.Find("Master").GetComponent<Text>().text,"#ClanApplication-"+
			go.transform.parent.Find("Master").GetComponent<Text>().text+"-"+StaticInfo.playerName+"-"+StaticInfo.league);
	}
	/*
	 * CANCEL CLAN APPLY
	 */
	public void CancelClanApply(GameObject go)
	{
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
		// Cancelling writes '$NA' locally and on the server, which removes the "#" application
		// marker.
		string writeSTR = "update playerInfo set _clan = '$NA' where _username = @name;";
		
		ExecuteQuery (writeSTR, "@name", StaticInfo.playerName);
		StaticInfo.clan = "$NA";
		StartCoroutine("LoadHOFData");
		cancelClanMessageBox.SetActive(true);
	}
	/*
	 * Close APPLY CLAN
	 */
	public void CloseApplyClanMessageBox()
	{
		// Both the apply and cancel boxes are hidden, so one close button serves both.
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
		applyClanMessageBox.SetActive(false);
		cancelClanMessageBox.SetActive(false);
	}

	/*
	 * ACCEPT MEMBER
	 */
	public void AcceptMember(GameObject go)
	{
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
		//UPDATE CLAN INFO
		string writeSTR = "update playerInfo set _clan = @clan where _username = @member ;";
		// The member's row is moved into this clan, and the join is logged as activity and as a
		// system chat line in the same batch.
		writeSTR+= "insert into activityLog (_clan,_username,_activity) values (@clan,'$NA', @activity);"; 
		writeSTR += "insert into clanChat (_clan,_username,_content) values (@clan,'#SYSTEM',@content);";
		// The clicked label holds the member's name, and it is bound to @member, @activity and
		// @content. The reply goes to OnAcceptMemberRespone.
		string jsonWrite = StaticInfo.PostData(writeSTR, "ClanInfo", StaticInfo.playerName, StaticInfo.clan, "@clan", StaticInfo.clan, "@member", go.GetComponent<Text>().text,
			"@activity", go.GetComponent<Text>().text+" HAS JOINED", "@content", go.GetComponent<Text>().text+" HAS JOINED!");
		HTTPRequest requestWrite = new HTTPRequest(new Uri("http://game-server.example/LIG2WS/api/IO/Post"), HTTPMethods.Post, OnAcceptMemberRespone);
		requestWrite.SetHeader ("Content-Type", "application/json");
		requestWrite.SetHeader ("Accept", "application/json");
		requestWrite.RawData = Encoding.UTF8.GetBytes(jsonWrite);
		requestWrite.Send();

		// The accepted player learns of it by a private "#ClanRequestAccepted-<member>-<clan>"
		// message.
		pcm.cc.SendPrivateMessage(go.GetComponent<Text>().text,"#ClanRequestAccepted-"+go.GetComponent<Text>().text+"-"+StaticInfo.clan);
		//DESTROY NOTIFICATION
		notificationCount--;
		// The notice row is the label's parent. It is destroyed and the counter lowered, hiding
		// the panel at zero.
		Destroy (go.transform.parent.gameObject);
		if(notificationCount.Equals(0))
		{
			notificationPanel.SetActive(false);
		}
	}

	/*
	 * REJECT MEMEBR
	 */
	public void RejectMember(GameObject go)
	{
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
		// Rejecting clears the applicant's pending "#" marker by writing '$NA'.
		string writeSTR = "update playerInfo set _clan = '$NA' where _username = @member ;";

		ExecuteQuery (writeSTR, "@member", go.GetComponent<Text>().text);
		// The applicant receives "#ClanRequestRejected-<member>-<clan>".
		pcm.cc.SendPrivateMessage(go.GetComponent<Text>().text,"#ClanRequestRejected-"+go.GetComponent<Text>().text+"-"+StaticInfo.clan);
		//DESTROY NOTIFICATION
		notificationCount--;
		Destroy (go.transform.parent.gameObject);
		if(notificationCount.Equals(0))
		{
			notificationPanel.SetActive(false);
		}
	}

	/// <summary>
	/// Coroutine that fetches one player's record by name and then runs the invite or add-friend
	/// step chosen by type. Both steps need the record to exist.
	/// </summary>
	public IEnumerator CheckIfPlayerExists(string userName,string type)
	{
		string url = "http://game-server.example/LIG2WS/api/IO/"+StaticInfo.playerName+"/"+userName+"/SinglePlayer";
		Debug.Log(url);
		
		WWW www = new WWW(url);
		// Yielding the WWW suspends the coroutine until the download finishes.
		yield return www;
		if (www.error == null) 
		{
			// The reply must be a JSON array. Only its first element is used, and it holds the
			// matching rows.
			JArray a = (JArray)JsonConvert.DeserializeObject(www.text);          
			
			int index = 0;
			JsonData userData = null;
			foreach (JToken token in a)
			{
				if(index == 0)
				{
					try
					{
						// Reading row 0 of an empty result throws, so the catch below doubles as
						// the "player doesn't exist" path.
						userData = JsonMapper.ToObject(a[0].ToString());
						Debug.Log("ACCOUNT ID FOUND : "+userData[0]["_id"]);               
						Debug.Log("ACCOUNT ID FOUND : "+userData[0]);    
						if(type.Equals("INVITE"))
						{
							// Only a player with no clan ("$NA") can be invited. The row then gets
							// "@" plus this clan as a pending invite, and the player is told with
							// "#ClanInvite-<name>-<clan>".
							if(((string)userData[0]["_clan"]).Equals("$NA"))
							{
								inviteDoneMessageBox.transform.Find("InvitedName").GetComponent<Text>().text = inputTXT.text;
								inviteDoneMessageBox.SetActive(true);
								string writeSTR = "update playerInfo set _clan = @clan where _username = @member ;";
								ExecuteQuery (writeSTR, "@clan", "@"+StaticInfo.clan, "@member", inputTXT.text);
								pcm.cc.SendPrivateMessage(inputTXT.text,"#ClanInvite-"+inputTXT.text+"-"+StaticInfo.clan);
								// yield break ends the coroutine at once, so the final log line is
								// skipped.
								yield break;
							}
							else if(((string)userData[0]["_clan"]).Contains("#"))
							{
								// The "#" marker is tested before "@", so a clan value containing
								// both reads as an application.
								inviteErrorMessageBox.transform.Find("Text").GetComponent<Text>().text = 
									"THIS PLAYER HAS BEEN REQUESTING TO JOIN ANOTHER CLAN!";
								inviteErrorMessageBox.SetActive(true);
								yield break;
							}
							else if(((string)userData[0]["_clan"]).Contains("@"))
							{
								inviteErrorMessageBox.transform.Find("Text").GetComponent<Text>().text = 
									"THIS PLAYER IS BEING INVITED BY ANOTHER CLAN!";
								inviteErrorMessageBox.SetActive(true);
								yield break;
							}
							else if(!((string)userData[0]["_clan"]).Equals("$NA") && !((string)userData[0]["_clan"]).Contains("@")
								&& !((string)userData[0]["_clan"]).Contains("#"))
							{
								// Any other value that is neither "$NA" nor marked is taken as
								// membership in another clan.
								inviteErrorMessageBox.transform.Find("Text").GetComponent<Text>().text = 
									"THIS PLAYER IS ALREADY IN ANOTHER CLAN!";
								inviteErrorMessageBox.SetActive(true);
								yield break;
							}
						}
						else if(type.Equals("ADDFRIEND"))
						{
							// Friend rows in either direction between the two players are deleted
							// first, so only the new pending row with status 'NO' remains.
							string writeSTR = "delete from playerFriend where _sender =@name and _receiver =@friend;";
							writeSTR += "delete from playerFriend where _receiver =@name and _sender =@friend;";
							writeSTR += "insert into playerFriend (_sender,_receiver,_status) values (@name,@friend,'NO')";
							ExecuteQuery (writeSTR, "@name", StaticInfo.playerName, "@friend", userName);
							inputTXT.text = string.Empty;
							addFriendMessageBox.transform.Find("Text").GetComponent<Text>().text = "REQUEST HAS BEEN SENT.\nPLEASE WAIT FOR REPLY!";
							addFriendMessageBox.SetActive(true);
							// The other player is told through a private
							// "#FriendRequest-<them>-<me>" message.
							pcm.cc.SendPrivateMessage(userName,"#FriendRequest-"+userName+"-"+StaticInfo.playerName);
						}
					}
					catch (System.Exception ex)
					{
						// Any failure while reading or acting on the record is reported as a
						// missing player for the given type.
						Debug.Log(ex.Message);
						if(type.Equals("INVITE"))
						{
							inviteErrorMessageBox.transform.Find("Text").GetComponent<Text>().text = 
								"THIS PLAYER DOESNT EXIST!";
							inviteErrorMessageBox.SetActive(true);
						}
						else if(type.Equals("ADDFRIEND"))
						{
							addFriendMessageBox.transform.Find("Text").GetComponent<Text>().text = "THIS PLAYER DOESN'T EXIST!";
							addFriendMessageBox.SetActive(true);
						}
					}
				}
				// index advances so only element 0 is handled.
				index++;
			}

		} 
		else 
		{
			Debug.Log("WWW Error: "+ www.error);
		}    
		Debug.Log("END LOADING USER INFO");
	}
	/*
	 * INVITE MEMBER
	 */ 
	public void InviteMember()
	{
		// Validates the typed nickname before any server lookup. Each failed check shows its own
		// message and returns.
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
		//CHECK LENGTH
		if(inputTXT.text.Length < 4)
		{
			// The length checks come first so the player gets a specific message. The regex below
			// also enforces 4 to 12 characters.
			inviteErrorMessageBox.transform.Find("Text").GetComponent<Text>().text = "NICKNAME MUST HAVE AT LEAST 4 CHARACTERS!";
			inviteErrorMessageBox.SetActive(true);
			return;
		}
		else if(inputTXT.text.Length > 12)
		{
			inviteErrorMessageBox.transform.Find("Text").GetComponent<Text>().text = 
				"NICKNAME CANT HAVE MORE THAN 12 CHARACTERS!";
			inviteErrorMessageBox.SetActive(true);
			return;
		}
		//CHECK SPECIAL CHARATER
		string strRegex = @"^[a-zA-Z0-9]{4,12}$";
		// The whole name must be letters or digits. For example "ab_cd" passes the length checks
		// but fails here.
		Regex re = new Regex(strRegex, RegexOptions.IgnoreCase);
		MatchCollection matches = re.Matches(inputTXT.text);
		if(matches.Count <= 0)
		{
			inviteErrorMessageBox.transform.Find("Text").GetComponent<Text>().text = 
				"NICKNAME CANT CONTAIN SPECIAL CHARACTERS!";
			inviteErrorMessageBox.SetActive(true);
			return;
		}

		//CHECK IF MEMBER IS IN CLAN ALREADY , CANT INVITE AGAIN
		if(StaticInfo.p_clanMemberList.Contains(inputTXT.text))
		{
			// Names already in the local member list are refused without a server call. Otherwise
			// CheckIfPlayerExists takes over with type "INVITE".
			inviteErrorMessageBox.transform.Find("Text").GetComponent<Text>().text = "THIS PLAYER ALREADY EXISTS IN YOUR CLAN!";
			inviteErrorMessageBox.SetActive(true);
			return;
		}

		//CHECK IF MEMBER EXISTS IN DB
		StartCoroutine(CheckIfPlayerExists(inputTXT.text,"INVITE"));
	}

	/*
	 * KICK MEMBER
	 */
	public void KickMember()
	{
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
		// The master's own name is refused first, so the master cannot remove themself from the
		// clan.
		if(StaticInfo.playerName.Equals(inputTXT.text))
		{
			kickErrorMessageBox.transform.Find("Text").GetComponent<Text>().text = "YOU CANT KICK YOURSELF!";
			kickErrorMessageBox.SetActive(true);
			return;
		}
		// Only names in the locally loaded member list can be kicked. Others get "NO SUCH MEMBER".
		if(StaticInfo.p_clanMemberList.Contains(inputTXT.text))
		{
			// The member is cleared to '$NA', and the kick is logged as activity and as a system
			// chat line in one batch. The reply goes to OnKickMemberRespone.
			string writeSTR = "update playerInfo set _clan = '$NA' where _username = @member ;";
			writeSTR+= "insert into activityLog (_clan,_username,_activity) values (@clan,'$NA', @activity);"; 
			writeSTR += "insert into clanChat (_clan,_username,_content) values (@clan,'#SYSTEM',@content);";
			string jsonWrite = StaticInfo.PostData(writeSTR, "ClanInfo", StaticInfo.playerName, StaticInfo.clan, "@member", inputTXT.text, "@clan", StaticInfo.clan,
				"@activity", inputTXT.text+" HAS BEEN KICKED.", "@content", inputTXT.text+" HAS BEEN KICKED!");
			HTTPRequest requestWrite = new HTTPRequest(new Uri("http://game-server.example/LIG2WS/api/IO/Post"), HTTPMethods.Post, OnKickMemberRespone);
			requestWrite.SetHeader ("Content-Type", "application/json");
			requestWrite.SetHeader ("Accept", "application/json");
			requestWrite.RawData = Encoding.UTF8.GetBytes(jsonWrite);
			requestWrite.Send();

			// "#BeingKicked-<member>-<clan>" goes both to the clan and privately to the member.
			// ReceiveClanChat reloads clan data on it for everyone except the master.
			pcm.cc.PublishMessage(StaticInfo.clan,"#BeingKicked-"+inputTXT.text+"-"+StaticInfo.clan);
			pcm.cc.SendPrivateMessage(inputTXT.text,"#BeingKicked-"+inputTXT.text+"-"+StaticInfo.clan);
			kickDoneMessageBox.transform.Find("Text").GetComponent<Text>().text = "YOU HAVE KICKED";
			kickDoneMessageBox.transform.Find("KickedName").GetComponent<Text>().text = inputTXT.text;
			kickDoneMessageBox.SetActive(true);
		}
		else
		{
			kickErrorMessageBox.transform.Find("Text").GetComponent<Text>().text = "NO SUCH MEMBER IN CLAN!";
			kickErrorMessageBox.SetActive(true);
		}
	}

	/*
	 * SEND CLAN CHAT
	 */
	public void SendClanChat()
	{
		// Empty input or the placeholder text counts as nothing to send, and only plays the fail
		// sound.
		if(inputTXT.text.Length <= 0 || inputTXT.text.Equals("Say something ..."))
		{
			Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["ClickFail"]);
			return;
		}
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
		string writeSTR = "insert into clanChat (_clan,_username,_content) values (@clan,@name,@content);";
		// The message is stored in the database, then published to the clan.
		ExecuteQuery (writeSTR, "@clan", StaticInfo.clan, "@name", StaticInfo.playerName, "@content", inputTXT.text);
		pcm.cc.PublishMessage(StaticInfo.clan,inputTXT.text);
		// The sender's own line is added locally, because ReceiveClanChat does not display plain
		// messages whose sender is the local player.
		GameObject go = Instantiate(clanChatPrefab);
		go.SetActive(true);
		go.transform.SetParent(clanChatPrefab.transform.parent.transform,false);
		go.GetComponent<Text>().text = StaticInfo.playerName+" : "+inputTXT.text;
		go.GetComponent<RectTransform>().sizeDelta = new Vector2(go.GetComponent<RectTransform>().rect.width, go.GetComponent<Text>().preferredHeight);
		StartCoroutine(AutoScroll(clanChatPrefab));
		// Restoring the placeholder means an immediate resend is rejected by the check above.
		inputTXT.text = "Say something ...";
	}

	/*
	 * RECEIVE CLAN CHAT
	 */
	public void ReceiveClanChat(string chatSender,string chatContent)
	{
		Debug.Log("CLAN CHAT SENDER : "+chatSender);
		// Control messages are tested in order and each one returns early, so their tags never
		// appear as chat lines. A new member announced by someone else triggers a reload of clan
		// and hall-of-fame data.
		if(chatContent.Contains("#NewMember-") && !chatSender.Equals(StaticInfo.playerName))
		{
			StartCoroutine(LoadClanData());
			StartCoroutine("LoadHOFData");
			return;
		}
		else if(chatContent.Contains("#QuitClan") && !StaticInfo.playerName.Equals(chatSender))
		{
			// A quit announced by another player reloads the data. The quitter's own echo is
			// ignored.
			StartCoroutine(LoadClanData());
			StartCoroutine("LoadHOFData");
			return;
		}
		else if(chatContent.Contains("#BeingKicked") && !StaticInfo.isClanMaster)
		{
			// Kick notices reload data only for non-masters, since the master issued the kick.
			StartCoroutine(LoadClanData());
			StartCoroutine("LoadHOFData");
			return;
		}
		else if(chatContent.Contains("#AppointLeader") && chatContent.Split('-').Length > 2)
		{
			// The format is "#AppointLeader-<leader>-<sender>". For example "#AppointLeader-P2-P1"
			// splits into ["#AppointLeader","P2","P1"], giving leader P2 and sender P1.
			string sender = chatContent.ToString().Split('-')[2];
			string leader = chatContent.ToString().Split('-')[1];

			// Members who are neither sender nor new leader get an appoint notice and a reload.
			if(!sender.Equals(StaticInfo.playerName) && !leader.Equals(StaticInfo.playerName))
			{
				notificationCount ++;
				notificationPanel.SetActive(true);
				GameObject notification = Instantiate(appointLeaderPrefab);
				notification.SetActive(true);
				notification.transform.SetParent(notificationPanel.transform,false);
				notification.transform.Find("Leader").GetComponent<Text>().text = leader;
				StartCoroutine(LoadClanData());
				StartCoroutine("LoadHOFData");
			}
			if(leader.Equals(StaticInfo.playerName))
			{
				// The new leader becomes master locally and gets its own notice. The sender gets
				// no notice at all.
				StaticInfo.isClanMaster = true;
				notificationCount ++;
				notificationPanel.SetActive(true);
				GameObject notification = Instantiate(becomeLeaderPrefab);
				notification.SetActive(true);
				notification.transform.SetParent(notificationPanel.transform,false);
				StartCoroutine(LoadClanData());
				StartCoroutine("LoadHOFData");
			}
			return;
		}
		else if(!chatSender.Equals(StaticInfo.playerName))
		{
			// Plain messages from other players are added as chat lines, sized to their wrapped
			// text.
			GameObject go = Instantiate(clanChatPrefab);
			go.SetActive(true);
			go.transform.SetParent(clanChatPrefab.transform.parent.transform,false);
			go.GetComponent<Text>().text = chatSender+" : "+chatContent;
			go.GetComponent<RectTransform>().sizeDelta = new Vector2(go.GetComponent<RectTransform>().rect.width, go.GetComponent<Text>().preferredHeight);
		}
		// Reached for every plain message, including the sender's own echo, which is not added but
		// still scrolls the view.
		StartCoroutine(AutoScroll(clanChatPrefab));
	}

	/*
	 * CHECK TO QUIT CLAN
	 */
	public void CheckToQuitClan()
	{
		// A clan master is sent to appoint a leader first, so only non-masters reach the quit
		// confirmation.
		if(StaticInfo.isClanMaster)
		{
			appointLeaderFirstMessageBox.SetActive(true);
		}
		else
		{
			quitClanConfirmPanel.SetActive(true);
		}
	}
	/*
	 * QUIT CLAN PANEL
	 */ 
	public void QuitClan()
	{
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
		string writeSTR = "update playerInfo set _clan = '$NA' where _username = @name ;";
		writeSTR+= "insert into activityLog (_clan,_username,_activity) values (@clan,'$NA', @activity);"; 
		// The same @activity text serves as both the activity entry and the system chat content.
		writeSTR += "insert into clanChat (_clan,_username,_content) values (@clan,'#SYSTEM',@activity);";
		string jsonWrite = StaticInfo.PostData(writeSTR, "ClanInfo", StaticInfo.playerName, StaticInfo.clan, "@name", StaticInfo.playerName, "@clan", StaticInfo.clan,
			"@activity", StaticInfo.playerName+" HAS WITHDREW");
		// StaticInfo.clan still names the clan here. OnQuitClanRespone resets it, and the clan
		// panels, only after a successful reply.
		HTTPRequest requestWrite = new HTTPRequest(new Uri("http://game-server.example/LIG2WS/api/IO/Post"), HTTPMethods.Post, OnQuitClanRespone);
		requestWrite.SetHeader ("Content-Type", "application/json");
		requestWrite.SetHeader ("Accept", "application/json");
		requestWrite.RawData = Encoding.UTF8.GetBytes(jsonWrite);
		requestWrite.Send();

		// The panels switch immediately, without waiting for the server reply.
		clanPanel.SetActive(false);
		createClanPanel.SetActive(true);
		quitClanConfirmPanel.SetActive(false);
	}
	
	/*
	 * CREATE CLAN
	 */ 
	public void CreateClan()
	{
		// Checks run in order: at least 500 gold, then a length of 4 to 12, then letters and
		// digits only. The first failure shows its message and stops.
		if(StaticInfo.gold < 500)
		{
			createClanErrorMessageBox.transform.Find("Text").GetComponent<Text>().text = "NOT ENOUGH GOLD TO CREATE CLAN!";
			createClanErrorMessageBox.SetActive(true);
			return;
		}
		else if(createClanName.text.Length < 4)
		{
			createClanErrorMessageBox.transform.Find("Text").GetComponent<Text>().text = "CLAN NAME MUST HAVE AT LEAST 4 CHARACTERS!";
			createClanErrorMessageBox.SetActive(true);
			return;
		}
		else if(createClanName.text.Length > 12)
		{
			createClanErrorMessageBox.transform.Find("Text").GetComponent<Text>().text = "CLAN NAME CAN NOT HAVE MORE THAN 12 CHARACTERS!";
			createClanErrorMessageBox.SetActive(true);
			return;
		}
		//CHECK SPECIAL CHARATER
		string strRegex = @"^[a-zA-Z0-9]{4,12}$";
		Regex re = new Regex(strRegex, RegexOptions.IgnoreCase);
		MatchCollection matches = re.Matches(createClanName.text);
		if(matches.Count <= 0)
		{
			createClanErrorMessageBox.transform.Find("Text").GetComponent<Text>().text = "CLAN NAME CAN NOT CONTAIN SPECIAL CHARACTERS!";
			createClanErrorMessageBox.SetActive(true);
			return;
		}
		string clanName = createClanName.text;
		string clanEmblem = currentEmblemIndex+string.Empty;
		// Local state, including the 500-gold charge, changes before the request is sent. For
		// example, gold 800 becomes 300.
		StaticInfo.clan = clanName;
		StaticInfo.clanEmblem = clanEmblem;
		StaticInfo.gold -= 500;
		// The clan's league comes from the text of scoreRequire's child Text component.
		string writeSTR = "insert into clanInfo (_name,_leader,_emblem,_league) values(@clan,@name,@emblem,"+
			scoreRequire.GetComponentInChildren<Text>().text+");";
		// The gold column gets the locally computed balance as an absolute value, not a
		// subtraction on the server.
		writeSTR += "update playerInfo set _clan = @clan, _gold = "+StaticInfo.gold+" where _username = @name;";
		writeSTR+= "insert into activityLog (_clan,_username,_activity) values (@clan,'$NA', @activity);"; 

		// @clan, @name, @emblem and @activity fill the three statements, and OnCreateClanRespone
		// receives the reply.
		string jsonWrite = StaticInfo.PostData(writeSTR, "ClanInfo", StaticInfo.playerName, StaticInfo.clan, "@clan", clanName, "@name", StaticInfo.playerName,
			"@emblem", clanEmblem, "@activity", "CLAN "+createClanName.text+" HAS BEEN CREATED.");
		HTTPRequest requestWrite = new HTTPRequest(new Uri("http://game-server.example/LIG2WS/api/IO/Post"), HTTPMethods.Post, OnCreateClanRespone);
		requestWrite.SetHeader ("Content-Type", "application/json");
		requestWrite.SetHeader ("Accept", "application/json");
		requestWrite.RawData = Encoding.UTF8.GetBytes(jsonWrite);
		requestWrite.Send();
	}
	/*
	 * EMBLEM
	 */ 
	public void NextEmblem()
	{
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
		// The index rises only while it is below the sprite count, so it can reach the count
		// itself. With 10 sprites, 9 becomes 10 and then stays 10.
		if(currentEmblemIndex < StaticInfo.emblemSpriteList.Count)
		{
			currentEmblemIndex ++;
		}
		
		// Sprites are looked up by the index as a string key, so the dictionary needs keys from
		// "1" up to the count.
		clanEmblem.sprite = StaticInfo.emblemSpriteDict[currentEmblemIndex+string.Empty];
	}
	/// <summary>
	/// Steps back one emblem, stopping at 1, so together with NextEmblem the index stays between 1
	/// and the sprite count.
	/// </summary>
	public void PreviousEmblem()
	{
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
		if(currentEmblemIndex > 1)
		{
			currentEmblemIndex --;
		}
		
		clanEmblem.sprite = StaticInfo.emblemSpriteDict[currentEmblemIndex+string.Empty];
	}


}
