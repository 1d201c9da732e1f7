/*
 * Mission system of the lobby. LoadServerTime asks a web endpoint how long remains until the task
 * reset and loads that into the timer_h/timer_m/timer_s fields. When asked to regenerate, it also
 * replaces the daily tasks (and, every seventh day, the weekly ones) while keeping their database
 * ids, then rebuilds the UI. DailyTaskTimer counts those fields down each second and requests
 * regeneration at zero. LoadAllMission turns the StaticInfo task lists into rows, and ClaimReward
 * credits a row's reward, writes it to the database and marks the matching in-memory task, so row
 * ID text and task ids must stay in step.
 */
using UnityEngine;
using System.Collections;
using Photon;
using UnityEngine.UI;
using LitJson;
using System.IO;
using System;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Facebook.Unity;
using System.Collections.Generic;

public partial class LobbyManager : Photon.MonoBehaviour {

	/// <summary>
	/// Doubles every single quote so the text can sit inside a single-quoted SQL literal, e.g.
	/// "Don't" becomes "Don''t"; null is returned unchanged.
	/// </summary>
	private static string SqlEscape(string value){
		return value == null ? null : value.Replace ("'", "''");
	}

	/// <summary>
	/// The response must be a JSON array whose first element is itself an array whose first object
	/// holds "TimeRemaining" as "h:m:s". Only element 0 is used; later elements just advance index.
	/// With generateNewTasks false the coroutine ends right after setting the timer, so "SERVER
	/// TIME LOAD DONE" is logged only after a regeneration.
	/// </summary>
	public IEnumerator LoadServerTime(bool generateNewTasks){
		string url = "http://game-server.example/LIG2WS/api/IO/"+ StaticInfo.playerName +"/"+WWW.EscapeURL(StaticInfo.clan)+"/Time";
		WWW www = new WWW(url);
		yield return www;
		if (www.error == null) {
			// The explicit cast throws if the top-level JSON is not an array.
			JArray jArr = (JArray)JsonConvert.DeserializeObject(www.text);               
			int index = 0;
            JsonData jData = null;
            foreach (var item in jArr) {
				if(index == 0){
					// The first element is re-parsed with LitJson to index it as
					// jData[0]["TimeRemaining"].
					jData = JsonMapper.ToObject(jArr[0].ToString()); 
					string ser_ = "";
					// The catch only logs. If the lookup fails, ser_ keeps its initial value and
					// the splits and parses below throw.
					try{
						Debug.Log(jData [0] ["TimeRemaining"]+" : TIME");
						ser_ = jData [0] ["TimeRemaining"] + "";
					}catch(System.Exception ex){
						Debug.Log(ex.Message);
					}

					// Example: "05:12:40" gives timer_h 5, timer_m 12, timer_s 40.
					timer_s = int.Parse (ser_.Split (':') [2]);
					timer_m = int.Parse (ser_.Split (':') [1]);
					timer_h = int.Parse (ser_.Split (':') [0]);

					if (generateNewTasks) {
						//generate new task
						List<int> dailyTaskIDs = new List<int> ();
						dailyTaskIDs.Add (StaticInfo.dailyTaskList [0].id);
						dailyTaskIDs.Add (StaticInfo.dailyTaskList [1].id);
						dailyTaskIDs.Add (StaticInfo.dailyTaskList [2].id);
						dailyTaskIDs.Add (StaticInfo.dailyTaskList [3].id);
						List<int> weeklyTaskIDs = new List<int> ();
						weeklyTaskIDs.Add (StaticInfo.weeklyTaskList [0].id);
						weeklyTaskIDs.Add (StaticInfo.weeklyTaskList [1].id);
						weeklyTaskIDs.Add (StaticInfo.weeklyTaskList [2].id);
						weeklyTaskIDs.Add (StaticInfo.weeklyTaskList [3].id);

						Debug.Log ("GENERATE NEW TASK");
						StaticInfo.dailyTaskList.Clear ();
						StaticInfo.GenerateDailyTask ();
						string tmpQuery = "update playerInfo set _taskDay = current_date where _username = @name;";


						// Trims the freshly generated list to four by removing uniformly random
						// entries. Example: 10 generated means 6 removals, each drawing an index
						// from the remaining count, since Range's upper bound is exclusive.
						int randomTask = StaticInfo.dailyTaskList.Count - 4;
						for (int i = 0; i < randomTask; i++) {
							StaticInfo.dailyTaskList.RemoveAt (UnityEngine.Random.Range (0, StaticInfo.dailyTaskList.Count));
						}


						// Each of the four slots rewrites one row: text fields go through
						// SqlEscape, numbers are concatenated, and claim state and progress are
						// reset. The in-memory task then receives the reused id so ClaimReward can
						// match it by ID text.
						for (int i = 0; i < 4; i++) {
							tmpQuery += "update playerTask set _description ='" + SqlEscape (StaticInfo.dailyTaskList [i].description) +
								"',_action ='" + SqlEscape (StaticInfo.dailyTaskList [i].action) +
								"',_target='" + SqlEscape (StaticInfo.dailyTaskList [i].target) +
								"',_require=" + StaticInfo.dailyTaskList [i].require +
								",_reward = " + StaticInfo.dailyTaskList [i].reward + ",_claimCheck = 'NO', _progress = 0 where _id =" + dailyTaskIDs [i] + ";";
							StaticInfo.dailyTaskList [i].id = dailyTaskIDs [i];
						}
						// dateIndex counts days since the weekly reset. Example: going from 6 to 7
						// regenerates the weekly list the same way and sets dateIndex back to 0,
						// which makes the weekly display read "6D".
						StaticInfo.dateIndex++;
						if (StaticInfo.dateIndex.Equals (7)) {
							StaticInfo.weeklyTaskList.Clear ();
							StaticInfo.GenerateWeeklyTask ();
							StaticInfo.dateIndex = 0;
							int randomTask1 = StaticInfo.weeklyTaskList.Count - 4;
							for (int i = 0; i < randomTask1; i++) {
								StaticInfo.weeklyTaskList.RemoveAt (UnityEngine.Random.Range (0, StaticInfo.weeklyTaskList.Count));
							}

							for (int i = 0; i < 4; i++) {
								tmpQuery += "update playerTask set _description ='" + SqlEscape (StaticInfo.weeklyTaskList [i].description) +
								"',_action ='" + SqlEscape (StaticInfo.weeklyTaskList [i].action) +
								"',_target='" + SqlEscape (StaticInfo.weeklyTaskList [i].target) +
								"',_require=" + StaticInfo.weeklyTaskList [i].require +
								",_reward = " + StaticInfo.weeklyTaskList [i].reward + ",_claimCheck = 'NO', _progress = 0 where _id =" + weeklyTaskIDs [i] + ";";
								StaticInfo.weeklyTaskList [i].id = weeklyTaskIDs [i];
							}
						}

						// All statements run as one batch with only @name bound. The daily spin
						// flag is reset and the mission rows are rebuilt from the new lists.
						ExecuteQuery (tmpQuery, "@name", StaticInfo.playerName);
						PlayerPrefs.SetString ("DailySpin", "NO");
						LoadAllMission ();
					} else {
						yield break;
					}
				}
				index++;
            }

            Debug.Log("SERVER TIME LOAD DONE");	
		} else {
			Debug.Log ("WWW LOAD SERVER TIME Error: " + www.error);
			// On any request error the coroutine starts a fresh copy of itself right away, with no
			// delay, keeping the same flag.
			StartCoroutine (LoadServerTime (generateNewTasks));
		}
	}


	/// <summary>
	/// Starts the server load without waiting for it, so the first ticks count from whatever the
	/// fields held before. Each tick borrows downward, e.g. 1:0:0 becomes 0:59:59. When all three
	/// fields reach 0, a regenerating load is started and its result reseeds the countdown. Values
	/// are shown unpadded, e.g. "0:5:9". The weekly label shows 6 - dateIndex days, e.g. "4D" when
	/// dateIndex is 2.
	/// </summary>
	public IEnumerator DailyTaskTimer(){
		StartCoroutine (LoadServerTime (false));
		while (true) {
			
			timer_s--;
			if (timer_s.Equals (-1)) {
				timer_m--;
				timer_s = 59;
			}
			if (timer_m.Equals (-1)) {
				timer_h--;
				timer_m = 59;
			}

			if (timer_h.Equals (0) && timer_m.Equals (0) && timer_s.Equals (0)) {
				StartCoroutine (LoadServerTime (true));	
			}

			yield return new WaitForSeconds (1f);
			timeDisplay.text = timer_h + ":" + timer_m + ":" + timer_s;
			timeWeekDisplay.text = (6 - StaticInfo.dateIndex) + "D " + timer_h + ":" + timer_m + ":" + timer_s;
		}
	}

	/// <summary>
	/// Each Show*Panel closes all panels, opens the mission panel plus one task list, and shows the
	/// reset countdown matching that list.
	/// </summary>
	public void ShowDailyTaskPanel(){
		CloseAllPanel ();
		missionPanel.SetActive (true);
		dailyTaskPanel.SetActive (true);
		missionPanel.transform.Find("ResetPanel").gameObject.SetActive (true);
		missionPanel.transform.Find("ResetWeekPanel").gameObject.SetActive (false);
	}
	public void ShowWeeklyTaskPanel(){
		CloseAllPanel ();
		missionPanel.SetActive (true);
		weeklyTaskPanel.SetActive (true);
		missionPanel.transform.Find("ResetPanel").gameObject.SetActive (false);
		missionPanel.transform.Find("ResetWeekPanel").gameObject.SetActive (true);
	}
	public void ShowLifetimeTaskPanel(){
		CloseAllPanel ();
		missionPanel.SetActive (true);
		lifetimeTaskPanel.SetActive (true);
		missionPanel.transform.Find("ResetPanel").gameObject.SetActive (false);
		missionPanel.transform.Find("ResetWeekPanel").gameObject.SetActive (false);
	}
	/// <summary>
	/// Lifetime and earn-gem lists have no reset, so both countdown panels are hidden for them.
	/// </summary>
	public void ShowEarnGemPanel(){
		CloseAllPanel ();
		missionPanel.SetActive (true);
		earnGemTaskPanel.SetActive (true);
		missionPanel.transform.Find("ResetPanel").gameObject.SetActive (false);
		missionPanel.transform.Find("ResetWeekPanel").gameObject.SetActive (false);
	}
	/// <summary>
	/// Currency is chosen by which claim icon is active in the row. Coin rows from the lifetime
	/// list are repeatable: each claim levels the task up, with reward ×1.5 and requirement ×2.
	/// Example: Quantity "100" and Progress "[30/50]" add 100 gold and turn the row into "150" and
	/// "[30/100]". Other coin rows and all gem rows are one-time: their mask is shown and
	/// _claimCheck is set to 'YES'.
	/// </summary>
	public void ClaimReward(GameObject go){
		if (go.transform.Find ("Coin").gameObject.activeInHierarchy) {
			if (go.name.Contains ("LifetimeMission")) {
				StaticInfo.gold += int.Parse (go.transform.Find("Quantity").GetComponent<Text>().text);
				playerCoin.text = StaticInfo.gold + "";
				go.transform.Find ("Coin").GetComponent<Button> ().interactable = false;
				go.transform.Find ("Quantity").GetComponent<Text> ().text = (int.Parse(go.transform.Find("Quantity").GetComponent<Text>().text)*1.5f)+"";

				// befor_ keeps the leading "[30" with its bracket, while after_ parses the number
				// between '/' and ']' and doubles it; the closing bracket is added back.
				string befor_ = go.transform.Find ("Progress").GetComponent<Text> ().text.Split ('/') [0];
				int after_ = int.Parse (go.transform.Find ("Progress").GetComponent<Text> ().text.Split ('/') [1].Split (']') [0])*2;
				go.transform.Find ("Progress").GetComponent<Text>().text = befor_ +"/"+ after_ +"]";

				// The same ×1.5 and ×2 steps are applied in the database, and the row's ID text is
				// placed directly into the where clause.
				string updatePlayer = "update playerTask set _level = _level+ 1, _reward = _reward*1.5, _require = _require*2  where _id = "+ go.transform.Find ("ID").GetComponent<Text> ().text+";";
				updatePlayer +="update playerInfo set _gold = "+StaticInfo.gold+" where _username = @name;";
				ExecuteQuery (updatePlayer, "@name", StaticInfo.playerName);

			}else{
				// The claim button is disabled and the completion mask shown, so the reward can be
				// taken only once.
				go.transform.Find ("CompleteMask").gameObject.SetActive (true);
				go.transform.Find ("Coin").GetComponent<Button> ().interactable = false;
				StaticInfo.gold += int.Parse (go.transform.Find("Quantity").GetComponent<Text>().text);
				playerCoin.text = StaticInfo.gold + "";
				string updatePlayer = "update playerTask set _claimCheck = 'YES' where _id = "+ go.transform.Find ("ID").GetComponent<Text> ().text+";";
				updatePlayer +="update playerInfo set _gold = "+StaticInfo.gold+" where _username = @name;";
				ExecuteQuery (updatePlayer, "@name", StaticInfo.playerName);	
			}

		} else {
			// Gem rewards come from the earn-gem rows, which use a Gem claim button instead of
			// Coin.
			go.transform.Find ("CompleteMask").gameObject.SetActive (true);
			go.transform.Find ("Gem").GetComponent<Button> ().interactable = false;
			StaticInfo.gem += int.Parse (go.transform.Find("Quantity").GetComponent<Text>().text);
			playerGem.text = StaticInfo.gem + "";
			string updatePlayer = "update playerTask set _claimCheck = 'YES' where _id = "+ go.transform.Find ("ID").GetComponent<Text> ().text+";";
			updatePlayer +="update playerInfo set _gem = "+StaticInfo.gem+" where _username = @name;";
			ExecuteQuery (updatePlayer, "@name", StaticInfo.playerName);	
		}

		// Updates the in-memory task whose id matches the row's ID text, compared as strings, so
		// the next LoadAllMission shows the claim.
		foreach (StaticInfo.TaskInfo tmp in StaticInfo.dailyTaskList) {
			if (go.transform.Find ("ID").GetComponent<Text> ().text.Equals (tmp.id.ToString ())) {
				tmp.isClaimed = true;
				break;
			}
		}

		foreach (StaticInfo.TaskInfo tmp in StaticInfo.weeklyTaskList) {
			if (go.transform.Find ("ID").GetComponent<Text> ().text.Equals (tmp.id.ToString ())) {
				tmp.isClaimed = true;
				break;
			}
		}

		// Lifetime repeatable tasks get the new requirement and reward instead of a claimed flag.
		// The cast truncates, e.g. a reward of 75 becomes 112.
		foreach (StaticInfo.TaskInfo tmp in StaticInfo.lifetimeTaskList) {
			if (go.transform.Find ("ID").GetComponent<Text> ().text.Equals (tmp.id.ToString ())) {
				if (go.name.Contains ("LifetimeMission")) {
					tmp.require *= 2;
					tmp.reward = (int)(tmp.reward * 1.5f);
				} else {
					tmp.isClaimed = true;
				}
				break;
			}
		}
	}
	/// <summary>
	/// Resets all four tab buttons to white, then darkens the pressed one, so exactly one tab is
	/// highlighted when go is one of them.
	/// </summary>
	public void ResetMissionButtonColor(GameObject go){
		missionPanel.transform.Find("DailyBTN").GetComponent<Image>().color = new Color32 (255,255,255,255);
		missionPanel.transform.Find("WeeklyBTN").GetComponent<Image>().color = new Color32 (255,255,255,255);
		missionPanel.transform.Find("LifetimeBTN").GetComponent<Image>().color =new Color32 (255,255,255,255);
		missionPanel.transform.Find("EarnGemBTN").GetComponent<Image>().color = new Color32 (255, 255, 255, 255);
		go.GetComponent<Image> ().color = new Color32 (120,120,120,255);
	}
	/// <summary>
	/// Rebuilds the task rows. Earlier rows are found by the "(Clone)" suffix Instantiate adds, so
	/// the template objects that share their parent are kept. Destroy takes effect at the end of
	/// the frame, which keeps the child iteration intact while old rows are being removed.
	/// </summary>
	public void LoadAllMission(){
		Debug.Log ("LOAD ALL MISSION");

		foreach (Transform contentMission in dailyTaskPrefab.transform.parent.transform) {
			if (contentMission.name.Contains("(Clone)")) {
				Destroy (contentMission.gameObject);
			}
		}

		foreach (Transform contentMission in weeklyTaskPrefab.transform.parent.transform) {
			if (contentMission.name.Contains("(Clone)")) {
				Destroy (contentMission.gameObject);
			}
		}

		foreach (Transform contentMission in lifetimeTaskPrefab.transform.parent.transform) {
			if (contentMission.name.Contains("(Clone)")) {
				Destroy (contentMission.gameObject);
			}
		}

		//daily
		foreach (StaticInfo.TaskInfo tmp in StaticInfo.dailyTaskList) {
			// Each row is a copy of the template, made active and placed under the template's
			// parent with worldPositionStays false. The claim button is enabled only once progress
			// reaches the requirement, e.g. "[3/5]" stays disabled.
			GameObject clone = Instantiate (dailyTaskPrefab);
			clone.SetActive (true);
			clone.transform.SetParent (dailyTaskPrefab.transform.parent, false);
			clone.transform.Find("Description").GetComponent<Text>().text = tmp.description;
			clone.transform.Find("Progress").GetComponent<Text>().text = "["+tmp.progress+ "/"+tmp.require+"]";
			clone.transform.Find("Quantity").GetComponent<Text>().text = tmp.reward +"";
			clone.transform.Find("ID").GetComponent<Text>().text = tmp.id+"";

			if (tmp.progress >= tmp.require) {
				clone.transform.Find ("Coin").GetComponent<Button> ().interactable = true;
			} else {
				clone.transform.Find ("Coin").GetComponent<Button> ().interactable = false;
			}
			if (tmp.isClaimed) {
				clone.transform.Find ("CompleteMask").gameObject.SetActive (true);
			} else {
				clone.transform.Find ("CompleteMask").gameObject.SetActive (false);
			}
		}
		//Weekly
		foreach (StaticInfo.TaskInfo tmp in StaticInfo.weeklyTaskList) {
			GameObject clone = Instantiate (weeklyTaskPrefab);
			clone.SetActive (true);
			clone.transform.SetParent (weeklyTaskPrefab.transform.parent, false);
			clone.transform.Find("Description").GetComponent<Text>().text = tmp.description;
			clone.transform.Find("Progress").GetComponent<Text>().text = "["+tmp.progress+ "/"+tmp.require+"]";
			clone.transform.Find("Quantity").GetComponent<Text>().text = tmp.reward +"";
			clone.transform.Find("ID").GetComponent<Text>().text = tmp.id +"";

			if (tmp.progress >= tmp.require) {
				clone.transform.Find ("Coin").GetComponent<Button> ().interactable = true;
			} else {
				clone.transform.Find ("Coin").GetComponent<Button> ().interactable = false;
			}
			if (tmp.isClaimed) {
				clone.transform.Find ("CompleteMask").gameObject.SetActive (true);
			} else {
				clone.transform.Find ("CompleteMask").gameObject.SetActive (false);
			}
		}
		//lifetime
		foreach (StaticInfo.TaskInfo tmp in StaticInfo.lifetimeTaskList) {

			// Social tasks are not cloned. Each fills a fixed row already in the earn-gem list:
			// connect rows are picked by target, follow and like rows by action. A SOCIALCONNECT
			// target with no matching branch updates no row. Every non-social lifetime task gets a
			// cloned row instead.
			if (tmp.action.Contains ("SOCIAL")) {
				if (tmp.action.Equals ("SOCIALCONNECT")) {
					if (tmp.target.Equals ("FACEBOOK")) {
						GameObject clone = earnGemTaskPanel.transform.Find ("ListContainer").Find("Content").Find("ConnectFBPrefab").gameObject;
						clone.transform.Find("Progress").GetComponent<Text>().text = "["+tmp.progress+ "/"+tmp.require+"]";
						clone.transform.Find("Quantity").GetComponent<Text>().text = tmp.reward +"";
						clone.transform.Find("ID").GetComponent<Text>().text = tmp.id +"";
						if (tmp.progress >= tmp.require) {
							// Once the task is complete, the login button is greyed, the gem claim
							// is enabled and the description is replaced with a fixed
							// confirmation.
							clone.transform.Find("LoginFBBTN").GetComponent<Image>().color = Color.grey;
							clone.transform.Find ("Gem").GetComponent<Button> ().interactable = true;
							clone.transform.Find("Description").GetComponent<Text>().text = "CONNECTED TO FACEBOOK";
						} else {
							clone.transform.Find("LoginFBBTN").GetComponent<Image>().color = Color.white;
							clone.transform.Find ("Gem").GetComponent<Button> ().interactable = false;
							clone.transform.Find ("Description").GetComponent<Text> ().text = tmp.description;
						}
						if (tmp.isClaimed) {
							clone.transform.Find ("CompleteMask").gameObject.SetActive (true);
						} else {
							clone.transform.Find ("CompleteMask").gameObject.SetActive (false);
						}

					} else if (tmp.target.Equals ("TWITTER")) {
						GameObject clone = earnGemTaskPanel.transform.Find ("ListContainer").Find("Content").Find("ConnectTWPrefab").gameObject;
						clone.transform.Find("Progress").GetComponent<Text>().text = "["+tmp.progress+ "/"+tmp.require+"]";
						clone.transform.Find("Quantity").GetComponent<Text>().text = tmp.reward +"";
						clone.transform.Find("ID").GetComponent<Text>().text = tmp.id +"";
						if (tmp.progress >= tmp.require) {
							clone.transform.Find("LoginTWBTN").GetComponent<Image>().color = Color.grey;
							clone.transform.Find ("Gem").GetComponent<Button> ().interactable = true;
							clone.transform.Find("Description").GetComponent<Text>().text = "CONNECTED TO TWITTER";
						} else {
							clone.transform.Find("LoginTWBTN").GetComponent<Image>().color = Color.white;
							clone.transform.Find ("Gem").GetComponent<Button> ().interactable = false;
							clone.transform.Find ("Description").GetComponent<Text> ().text = tmp.description;
						}
						if (tmp.isClaimed) {
							clone.transform.Find ("CompleteMask").gameObject.SetActive (true);
						} else {
							clone.transform.Find ("CompleteMask").gameObject.SetActive (false);
						}

					} else if (tmp.target.Equals ("GOOGLE")) {
						GameObject clone = earnGemTaskPanel.transform.Find ("ListContainer").Find("Content").Find("ConnectGPPrefab").gameObject;
						clone.transform.Find("Progress").GetComponent<Text>().text = "["+tmp.progress+ "/"+tmp.require+"]";
						clone.transform.Find("Quantity").GetComponent<Text>().text = tmp.reward +"";
						clone.transform.Find("ID").GetComponent<Text>().text = tmp.id +"";
						if (tmp.progress >= tmp.require) {
							clone.transform.Find("LoginGPGBTN").GetComponent<Image>().color = Color.grey;
							clone.transform.Find ("Gem").GetComponent<Button> ().interactable = true;
							clone.transform.Find("Description").GetComponent<Text>().text = "CONNECTED TO GOOGLE PLAY";
						} else {
							clone.transform.Find("LoginGPGBTN").GetComponent<Image>().color = Color.white;
							clone.transform.Find ("Gem").GetComponent<Button> ().interactable = false;
							clone.transform.Find ("Description").GetComponent<Text> ().text = tmp.description;
						}
						if (tmp.isClaimed) {
							clone.transform.Find ("CompleteMask").gameObject.SetActive (true);
						} else {
							clone.transform.Find ("CompleteMask").gameObject.SetActive (false);
						}
					} else if (tmp.target.Equals ("GAMECENTER")) {
						GameObject clone = earnGemTaskPanel.transform.Find ("ListContainer").Find("Content").Find("ConnectGCPrefab").gameObject;
						clone.transform.Find("Progress").GetComponent<Text>().text = "["+tmp.progress+ "/"+tmp.require+"]";
						clone.transform.Find("Quantity").GetComponent<Text>().text = tmp.reward +"";
						clone.transform.Find("ID").GetComponent<Text>().text = tmp.id +"";
						if (tmp.progress >= tmp.require) {
							clone.transform.Find("LoginGCBTN").GetComponent<Image>().color = Color.grey;
							clone.transform.Find ("Gem").GetComponent<Button> ().interactable = true;
							clone.transform.Find("Description").GetComponent<Text>().text = "CONNECTED TO GAME CENTER";
						} else {
							clone.transform.Find("LoginGCBTN").GetComponent<Image>().color = Color.white;
							clone.transform.Find ("Gem").GetComponent<Button> ().interactable = false;
							clone.transform.Find ("Description").GetComponent<Text> ().text = tmp.description;
						}
						if (tmp.isClaimed) {
							clone.transform.Find ("CompleteMask").gameObject.SetActive (true);
						} else {
							clone.transform.Find ("CompleteMask").gameObject.SetActive (false);
						}
					}
				}else if (tmp.action.Contains ("SOCIALFOLLOW")) {
					// Follow and like rows use the same complete/incomplete display rules as the
					// connect rows above.
					GameObject clone = earnGemTaskPanel.transform.Find ("ListContainer").Find("Content").Find("FollowTWPrefab").gameObject;
					clone.transform.Find("Progress").GetComponent<Text>().text = "["+tmp.progress+ "/"+tmp.require+"]";
					clone.transform.Find("Quantity").GetComponent<Text>().text = tmp.reward +"";
					clone.transform.Find("ID").GetComponent<Text>().text = tmp.id +"";
					if (tmp.progress >= tmp.require) {
						clone.transform.Find("FollowTWBTN").GetComponent<Image>().color = Color.grey;
						clone.transform.Find ("Gem").GetComponent<Button> ().interactable = true;
						clone.transform.Find("Description").GetComponent<Text>().text = "THANK YOU FOR FOLLOWING US";
					} else {
						clone.transform.Find("FollowTWBTN").GetComponent<Image>().color = Color.white;
						clone.transform.Find ("Gem").GetComponent<Button> ().interactable = false;
						clone.transform.Find ("Description").GetComponent<Text> ().text = tmp.description;
					}
					if (tmp.isClaimed) {
						clone.transform.Find ("CompleteMask").gameObject.SetActive (true);
					} else {
						clone.transform.Find ("CompleteMask").gameObject.SetActive (false);
					}

				}else if (tmp.action.Contains ("SOCIALLIKE")) {
					GameObject clone = earnGemTaskPanel.transform.Find ("ListContainer").Find("Content").Find("LikeFBPrefab").gameObject;
					clone.transform.Find("Progress").GetComponent<Text>().text = "["+tmp.progress+ "/"+tmp.require+"]";
					clone.transform.Find("Quantity").GetComponent<Text>().text = tmp.reward +"";
					clone.transform.Find("ID").GetComponent<Text>().text = tmp.id +"";
					if (tmp.progress >= tmp.require) {
						clone.transform.Find("LikeFBBTN").GetComponent<Image>().color = Color.grey;
						clone.transform.Find ("Gem").GetComponent<Button> ().interactable = true;
						clone.transform.Find("Description").GetComponent<Text>().text = "THANK YOU FOR LIKING US";
					} else {
						clone.transform.Find("LikeFBBTN").GetComponent<Image>().color = Color.white;
						clone.transform.Find ("Gem").GetComponent<Button> ().interactable = false;
						clone.transform.Find ("Description").GetComponent<Text> ().text = tmp.description;
					}
					if (tmp.isClaimed) {
						clone.transform.Find ("CompleteMask").gameObject.SetActive (true);
					} else {
						clone.transform.Find ("CompleteMask").gameObject.SetActive (false);
					}
				}
			}else {
				// Non-social lifetime tasks use the same cloned-row layout as the daily and weekly
				// ones.
				GameObject clone = Instantiate (lifetimeTaskPrefab);
				clone.SetActive (true);
				clone.transform.SetParent (lifetimeTaskPrefab.transform.parent, false);
				clone.transform.Find("Description").GetComponent<Text>().text = tmp.description;
				clone.transform.Find("Progress").GetComponent<Text>().text = "["+tmp.progress+ "/"+tmp.require+"]";
				clone.transform.Find("Quantity").GetComponent<Text>().text = tmp.reward +"";
				clone.transform.Find("ID").GetComponent<Text>().text = tmp.id +"";

				if (tmp.progress >= tmp.require) {
					clone.transform.Find ("Coin").GetComponent<Button> ().interactable = true;
				} else {
					clone.transform.Find ("Coin").GetComponent<Button> ().interactable = false;
				}
				if (tmp.isClaimed) {
					clone.transform.Find ("CompleteMask").gameObject.SetActive (true);
				} else {
					clone.transform.Find ("CompleteMask").gameObject.SetActive (false);
				}
			}

		}
	}
	/// <summary>
	/// Runs each time the app regains focus. The follow and like flags are cleared before their
	/// checks, so each check runs once per trip out of the app. The follower lookup reports to
	/// OnFollowerRequestComplete; the like query goes to FBLikeCheck and is skipped once
	/// StaticInfo.isFBLiked is set.
	/// </summary>
	void OnApplicationFocus(bool hasFocus)
	{
		if (hasFocus) {
			
			if (isOutToFollowTW) {
				isOutToFollowTW = false;
				TW_FollowersIdsRequest request = TW_FollowersIdsRequest.Create();
				request.ActionComplete += OnFollowerRequestComplete;
				request.AddParam("screen_name", "examplestudio");
				request.Send();
			}

			if (isOutToLikeFB) {
				isOutToLikeFB = false;
				if (!StaticInfo.isFBLiked) {
					FB.API ("/me/likes/YOUR_PAGE_ID", HttpMethod.GET, FBLikeCheck, null);
				}
			}

			Debug.Log ("RESUMED");
			// On every regain of focus a new offer placement is created and CheckForBalanceLoop is
			// started by its string name; content is requested only when the placement was
			// created.
			offerwallPlacement = TapjoyUnity.TJPlacement.CreatePlacement ("InAppStore");
			StartCoroutine ("CheckForBalanceLoop");
			
			if (offerwallPlacement != null) {
				offerwallPlacement.RequestContent ();
			}
		}
	}

	/// <summary>
	/// Waits a tenth of a second, then initialises the PlayerSkinDisplayer on psd's "_Normal" child
	/// with the given item name.
	/// </summary>
	IEnumerator UpdateDemoSkin(string itemName){
		yield return new WaitForSeconds(0.1f);
		psd.transform.Find ("_Normal").GetComponent<PlayerSkinDisplayer> ().Init (itemName);
	}


}
