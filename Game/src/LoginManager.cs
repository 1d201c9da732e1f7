/*
 * Drives the login screen. It starts the Facebook, Twitter and Photon connections, then fetches
 * the player's account from a web service, keyed by a stored social ID or by the device ID. It
 * fills StaticInfo with profile, task, shop and inventory data. GetPlayerInfo and
 * OnCreateAccountRespone parse the same five-section JSON array; each ends by setting
 * isDBLoadDone, which releases WaitForDBDone to either show the account-creation panel or push the
 * stored loadout into Photon player properties. Update polls all readiness flags every frame and
 * loads the LobbyAlt scene once they are all true and a player name is known.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using Facebook.Unity;
using System.Security.Cryptography;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LitJson;


/// <summary>
/// Readiness flags are set by separate callbacks in any order; only Update reads them together, so
/// no single callback needs to know about the others.
/// </summary>
public class LoginManager : MonoBehaviour {
	/// <summary>
	/// Set by OnInitComplete whether or not Facebook initialization succeeded, or directly in Start
	/// when the SDK was already initialized.
	/// </summary>
	public bool isFBLoaded = false;
	/// <summary>
	/// Update needs this before it leaves for the lobby, yet none of the methods in this class set
	/// it.
	/// </summary>
	public bool isPhotonChatLoaded = false;
	/// <summary>
	/// Set only by OnJoinedLobby.
	/// </summary>
	public bool isLobbyJoined = false;
	/// <summary>
	/// Set when a server response has been parsed through its last section, or when no account row
	/// was found; WaitForDBDone and Update both wait on it.
	/// </summary>
	public bool isDBLoadDone = false;
	public bool isTwitterLoaded = false;
	/// <summary>
	/// When true, the new-day task reroll in the parsing code is skipped, so a freshly created
	/// account keeps the tasks CreateAccount inserted.
	/// </summary>
	public bool isJustCreate = false;
	public GameObject createAccountPanel;
	/// <summary>
	/// The text of its InputField is saved as the Username pref when account creation succeeds.
	/// </summary>
	public GameObject username;
	public GameObject accountExistPanel;
	public GameObject errorText;
	/// <summary>
	/// Holds the last lookup address built by GetPlayerInfo.
	/// </summary>
	public string url = string.Empty;
	public GameObject photonChat;
	public GameObject loadingImage;
	public GameObject loadingIndicator;
	public InputField ipf = null;
	public GameObject multiAccText;
	public Text loadingText;
	public Text title;
	/// <summary>
	/// Non-null only while a keyboard opened by OpenTSK is pending; Update polls it and clears it
	/// once the keyboard reports done.
	/// </summary>
	public TouchScreenKeyboard tsk;
	/// <summary>
	/// Target Text that receives the keyboard result; CreateAccount also validates the nickname
	/// from this field.
	/// </summary>
	public Text inputTXT;
	/// <summary>
	/// Button whose onClick is fired automatically when the on-screen keyboard finishes, set
	/// through SelectButtonForTSK.
	/// </summary>
	public Button confirmBTN;
	public int createAccountWorkCount = -9999;
  
	private static Dictionary<string,int> kp = null;
	private static Dictionary<string,int> kq = null;
	
	void Start ()
	{
		// GetString yields an empty string for a missing key, so every saved pref is wiped exactly
		// once per install, and the marker then prevents later wipes.
		if(PlayerPrefs.GetString("FORCERESET1").Equals(string.Empty)){
			PlayerPrefs.DeleteAll();
			PlayerPrefs.SetString("FORCERESET1","ALREADY");

		}

		// Caps rendering at 60 frames per second.
		Application.targetFrameRate = 60;
		// FB.Init reports through OnInitComplete, which sets isFBLoaded; an already initialized
		// SDK gets the flag at once because no callback will follow.
		if (!FB.IsInitialized) {
			// Initialize the Facebook SDK
			FB.Init(OnInitComplete, OnHideUnity);
		} else {
			isFBLoaded = true;
		}

		//TWITTER INIT
		if(!AndroidTwitterManager.Instance.IsInited) {
			AndroidTwitterManager.Instance.Init();
			AndroidTwitterManager.Instance.OnTwitterInitedAction += TwitterInitDone;
			
		} else {
			// An already initialized Twitter manager raises no init event, so the flag is set here
			// instead of in TwitterInitDone.
			isTwitterLoaded = true;
		}
		//TWITTER INIT DONE

		if(PlayerPrefs.GetString("IsFirstUse").Equals(string.Empty) || PlayerPrefs.GetString("IsFirstUse").Equals("True")) {
			PlayerPrefs.SetString("BGM","ON");
			PlayerPrefs.SetString("SFX","ON");
		} else { 
			loadingIndicator.SetActive(true);
			createAccountPanel.SetActive(false);
		}

		// StaticInfo.Init runs before any StaticInfo field is filled below.
		StaticInfo.Init();

		// The device identifier is written to prefs only the first time, but uniqueID below is
		// always read straight from SystemInfo.
		if(PlayerPrefs.GetString("UniqueID").Equals(string.Empty))
		{
			PlayerPrefs.SetString("UniqueID",SystemInfo.deviceUniqueIdentifier);
		}
		// These pref values are empty when no social login was stored, which is how GetPlayerInfo
		// decides which ID to query with.
		StaticInfo.fbID = PlayerPrefs.GetString("FBID");
		StaticInfo.twID = PlayerPrefs.GetString("TWID");
		StaticInfo.gpID = PlayerPrefs.GetString("GPID");
		StaticInfo.gcID = PlayerPrefs.GetString("GCID");
		StaticInfo.uniqueID = SystemInfo.deviceUniqueIdentifier;
		StaticInfo.isFirstLoad = true;
		// The version string passed here separates players into matching groups, so clients using
		// different strings never meet; joining the lobby later triggers OnJoinedLobby.
		PhotonNetwork.ConnectUsingSettings("v1.0.1");
		PhotonNetwork.sendRate=30;
		PhotonNetwork.sendRateOnSerialize=30;
		// WaitForDBDone starts before the fetch so it is already waiting when GetPlayerInfo sets
		// isDBLoadDone; the scene must contain an object named PhotonChat for the chat connection.
		StartCoroutine(WaitForDBDone());
		StartCoroutine (GameObject.Find ("PhotonChat").GetComponent<PhotonChatManager> ().Connect ());
		StartCoroutine(GetPlayerInfo());
		StartCoroutine(LoadingText());

	}

	void Update() {


		// The keyboard is polled instead of handled by an event; once done, its text goes into the
		// chosen Text and the confirm button is clicked for the user.
		if(tsk!=null) {
			if(tsk.done) {
				inputTXT.text = tsk.text;
				confirmBTN.onClick.Invoke();
				// Clearing the reference makes the copy and the click happen only once per opened
				// keyboard.
				tsk = null;
			}
		}

		// Spins the loading image at 30 degrees per second, clockwise around the screen axis.
		loadingImage.transform.Rotate(Vector3.forward, -30 * Time.deltaTime);

		// The lobby is loaded only when every service flag is up and an account name exists, so a
		// missing account or a blocked login keeps the player on this screen.
		if (isFBLoaded && isPhotonChatLoaded && isLobbyJoined && isTwitterLoaded && isDBLoadDone && !StaticInfo.playerName.Equals(string.Empty)) {
			SceneManager.LoadScene ("LobbyAlt");
		}
	}



	/// <summary>
	/// Remembers which Text receives the keyboard result before opening a blank default keyboard;
	/// Update completes the input.
	/// </summary>
	public void OpenTSK(Text txtInput) {
		inputTXT = txtInput;
		// Open the keyboard normally
		tsk = TouchScreenKeyboard.Open("", TouchScreenKeyboardType.Default);
	}

	/// <summary>
	/// Pairs with OpenTSK so that finishing the keyboard can fire this button automatically.
	/// </summary>
	public void SelectButtonForTSK(Button cButton) {
		confirmBTN = cButton;
	}

	/// <summary>
	/// Expects the main camera to carry an AudioSource and StaticInfo.clipDict to hold a Click
	/// clip.
	/// </summary>
	public void PlayClickSound() {
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
	}

	/// <summary>
	/// Waits for both social SDKs, queries the account service, and parses the returned JSON array
	/// by position: 0 is the account row, 1 the tasks, 2 the shop catalog, 3 owned items, 4 clan
	/// master rows.
	/// </summary>
	public IEnumerator GetPlayerInfo()
	{

		// Social IDs may be needed to pick the URL, so the request waits until both SDKs report
		// initialized.
		while(!FB.IsInitialized || !AndroidTwitterManager.Instance.IsInited){

			yield return null;
		}

		// Later checks overwrite earlier ones, so the lookup key has this priority: Google ID,
		// then Twitter, then Facebook, then the device ID.
		url = "http://api.example/LIG2WS/api/IO/" + StaticInfo.uniqueID +"/_/DeviceID";

		if(!StaticInfo.fbID.Equals(string.Empty)){
			url = "http://api.example/LIG2WS/api/IO/" + StaticInfo.fbID +"/_/FB";

		}
		if(!StaticInfo.twID.Equals(string.Empty)){
			url = "http://api.example/LIG2WS/api/IO/" + StaticInfo.twID +"/_/TW";
		}
		if(!StaticInfo.gpID.Equals(string.Empty)) {
			url = "http://api.example/LIG2WS/api/IO/" + StaticInfo.gpID +"/_/GP";
		} 
		
		Debug.Log(url);
		Debug.Log(StaticInfo.playerName);
		
		// Filled from the account row in section 0 and used when section 1 is processed in a later
		// loop pass.
		bool isNewDay = false;
		bool isNewWeek = false;
		yield return new WaitForSeconds(0.2f);		
		WWW www = new WWW(url);
		yield return www;
		
		// On any transport error the Login scene is loaded instead of parsing.
		if(www.error == null)
		{
			// The LitJson JsonData for each section is rebuilt from its Json.NET token text, so
			// each section is indexed as an array of rows.
			JArray jsonArray = (JArray)JsonConvert.DeserializeObject(www.text);
			JsonData jsonData = null;
			int arrayCount = 0;
			foreach (JToken root in jsonArray) {
				
				// arrayCount follows the position of root, so each case handles one fixed section
				// and ignores any section past the fifth.
				switch (arrayCount) {
				case 0:
					{
						// An empty account array makes the row access throw; that clears the name
						// and marks loading done, so WaitForDBDone opens the creation panel.
						try {
							jsonData = JsonMapper.ToObject (jsonArray [0].ToString ());
							Debug.Log ("ACCOUNT ID FOUND : " + jsonData [0] ["_id"]);
							PlayerPrefs.SetString("Username",jsonData[0]["_username"]+string.Empty);
							StaticInfo.playerName = jsonData[0]["_username"]+string.Empty;
						} catch (Exception ex) {
							StaticInfo.playerName = string.Empty;
							Debug.Log ("NO ACCOUNT FOUND" + ex.Message);
							isDBLoadDone = true;
							yield break;
						}
						Debug.Log(jsonData[0]["_status"] + " : "+StaticInfo.uniqueID + StaticInfo.playerName);
						
						// Login continues when the status is OFF, or when it equals the device ID
						// followed by the player name, as in device abc plus name Bob giving
						// abcBob; any other status shows the multi-account notice, disconnects
						// Photon and stops with isDBLoadDone still false.
						if(!jsonData[0]["_status"].Equals("OFF") ) { 
							if(!jsonData[0]["_status"].ToString().Equals(StaticInfo.uniqueID + StaticInfo.playerName)){
								multiAccText.SetActive(true);
								PhotonNetwork.Disconnect();
								
								Debug.Log("ACCOUNT IS ONLINE! WAIT");
								yield break;
								
							}else {
								Debug.Log("ACCOUNT IS OFFLINE! READY TO LOGIN");
								GameObject.Find("PhotonChat").GetComponent<PhotonChatManager>().allowUpdateStatus = true;
							}
						} else {
							Debug.Log("ACCOUNT IS OFFLINE! READY TO LOGIN");
							GameObject.Find("PhotonChat").GetComponent<PhotonChatManager>().allowUpdateStatus = true;
						}
						
						StaticInfo.playerName = (string)jsonData [0] ["_username"];
						StaticInfo.league = (int)jsonData [0] ["_league"];
						StaticInfo.gold = (int)jsonData [0] ["_gold"];
						StaticInfo.gem = (int)jsonData [0] ["_gem"];
						StaticInfo.game = (int)jsonData [0] ["_game"];
						StaticInfo.win = (int)jsonData [0] ["_win"];
						StaticInfo.kill = (int)jsonData [0] ["_kill"];
						StaticInfo.death = (int)jsonData [0] ["_death"];
						StaticInfo.clan = (string)jsonData[0]["_clan"];
						// The value is concatenated to a string and then parsed, so a numeric or
						// text JSON value both end up as an int.
						StaticInfo.dateIndex = int.Parse(jsonData[0]["_dateIndex"] + string.Empty);
						if(((string)jsonData[0]["_isNewDay"]).Equals("YES")) {
							Debug.Log("NEW DAY");
							PlayerPrefs.SetString("DailySpin","NO");
							isNewDay = true;
							
							// A new week is flagged when _dateIndex is below _dateRange; for
							// example, index 2 and range 3 give -1.
							if(int.Parse(jsonData[0]["_dateIndex"] + string.Empty) - int.Parse(jsonData[0]["_dateRange"] + string.Empty) < 0) { 
								isNewWeek = true;
							}
							
						}
						
					}
					break;
				case 1:
					{
						
						jsonData = JsonMapper.ToObject (jsonArray [1].ToString ());
						
						// Task lists are filled only when the daily list exists and is empty, so
						// data already loaded in this session is not duplicated; rows with other
						// _resetTime values are skipped.
						if(StaticInfo.dailyTaskList != null && StaticInfo.dailyTaskList.Count == 0) {
							Debug.Log("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA");
							StaticInfo.dailyTaskList.Clear();
							StaticInfo.weeklyTaskList.Clear();
							StaticInfo.lifetimeTaskList.Clear();
							for(int i = 0; i<  jsonData.Count; i++) {
								
								if(((string)jsonData[i]["_resetTime"]).Equals("DAY")) {
									
									StaticInfo.TaskInfo task = new StaticInfo.TaskInfo();
									
									task.description = (string)jsonData[i]["_description"];
									task.action = (string)jsonData[i]["_action"];
									task.target = (string)jsonData[i]["_target"];
									task.progress = (int)jsonData[i]["_progress"];
									task.require = (int)jsonData[i]["_require"];
									task.isClaimed = ((string)jsonData[i]["_claimCheck"]).Equals("YES") ? true : false;
									task.reward = (int)jsonData[i]["_reward"];
									task.id = (int)jsonData[i]["_id"];
									StaticInfo.dailyTaskList.Add(task);
									
								} else if(((string)jsonData[i]["_resetTime"]).Equals("WEEK")) {
									
									StaticInfo.TaskInfo task = new StaticInfo.TaskInfo();
									
									task.description = (string)jsonData[i]["_description"];
									task.action = (string)jsonData[i]["_action"];
									task.target = (string)jsonData[i]["_target"];
									task.progress = (int)jsonData[i]["_progress"];
									task.require = (int)jsonData[i]["_require"];
									task.isClaimed = ((string)jsonData[i]["_claimCheck"]).Equals("YES") ? true : false;
									task.reward = (int)jsonData[i]["_reward"];
									task.id = (int)jsonData[i]["_id"];
									StaticInfo.weeklyTaskList.Add(task);
									
								} else  if(((string)jsonData[i]["_resetTime"]).Equals("LIFETIME")){
									
									StaticInfo.TaskInfo task = new StaticInfo.TaskInfo();
									
									task.description = (string)jsonData[i]["_description"];
									task.action = (string)jsonData[i]["_action"];
									task.target = (string)jsonData[i]["_target"];
									task.progress = (int)jsonData[i]["_progress"];
									task.require = (int)jsonData[i]["_require"];
									task.isClaimed = ((string)jsonData[i]["_claimCheck"]).Equals("YES") ? true : false;
									task.reward = (int)jsonData[i]["_reward"];
									task.id = (int)jsonData[i]["_id"];
									StaticInfo.lifetimeTaskList.Add(task);
									
									// A finished social task marks the like or follow as done, so
									// those flags come from the server rows.
									if(task.action.Equals("SOCIALLIKE") && task.progress.Equals(1)) {
										StaticInfo.isFBLiked = true;
									} 
									
									if(task.action.Equals("SOCIALFOLLOW") && task.progress.Equals(1)) {
										StaticInfo.isTWFollowed = true;
									} 
									
								}
							}
						}
						
						// The reroll keeps the existing database rows: it saves the ids of the
						// first four daily and weekly tasks, generates fresh tasks and rewrites
						// those same rows. Each list must hold at least four tasks, or the
						// indexing throws.
						if(isNewDay && !isJustCreate) {
							Debug.Log("NEW DAY");
							
							string newQuery = "update playerInfo set _taskDay = current_date where _username = @name;";
							
							List<int> dailyIDs = new List<int>();
							dailyIDs.Add(StaticInfo.dailyTaskList[0].id);
							dailyIDs.Add(StaticInfo.dailyTaskList[1].id);
							dailyIDs.Add(StaticInfo.dailyTaskList[2].id);
							dailyIDs.Add(StaticInfo.dailyTaskList[3].id);
							
							List<int> weeklyIDs = new List<int>();
							weeklyIDs.Add(StaticInfo.weeklyTaskList[0].id);
							weeklyIDs.Add(StaticInfo.weeklyTaskList[1].id);
							weeklyIDs.Add(StaticInfo.weeklyTaskList[2].id);
							weeklyIDs.Add(StaticInfo.weeklyTaskList[3].id);
							
							StaticInfo.dailyTaskList.Clear();
							StaticInfo.GenerateDailyTask();
							
							// Random removals cut the generated list down to four; with 10 tasks,
							// i runs 6 to 1 and removes six items. With four or fewer tasks,
							// nothing is removed.
							for(int i = StaticInfo.dailyTaskList.Count - 4; i > 0; i--){
								StaticInfo.dailyTaskList.RemoveAt(UnityEngine.Random.Range(0,StaticInfo.dailyTaskList.Count));
							}
							
							for(int i = 0; i< 4; i++) {
								// Each rewritten row also gets its claim flag and progress reset,
								// so the new day starts with unclaimed tasks.
								newQuery += "update playerTask set _description ='" + StaticInfo.dailyTaskList[i].description + "',_action ='" + StaticInfo.dailyTaskList[i].action + "',_target='" + StaticInfo.dailyTaskList[i].target + "',_require=" + StaticInfo.dailyTaskList[i].require +",_reward = "+StaticInfo.dailyTaskList[i].reward + ",_claimCheck = 'NO', _progress = 0 where _id ="+ dailyIDs[i]+";";
								// The new task objects take the old row ids, so later updates
								// reach the same database rows.
								StaticInfo.dailyTaskList[i].id = dailyIDs[i];
								
							}
							
							// Weekly tasks are rerolled the same way, but only when the week
							// changed too.
							if(isNewWeek) {
								
								StaticInfo.weeklyTaskList.Clear();
								StaticInfo.GenerateWeeklyTask();
								
								for(int i = StaticInfo.weeklyTaskList.Count - 4; i > 0; i--){
									StaticInfo.weeklyTaskList.RemoveAt(UnityEngine.Random.Range(0,StaticInfo.weeklyTaskList.Count));
								}
								
								for(int i = 0; i< 4; i++) {
									
									newQuery += "update playerTask set _description ='" + StaticInfo.weeklyTaskList[i].description + "',_action ='" + StaticInfo.weeklyTaskList[i].action + "',_target='" + StaticInfo.weeklyTaskList[i].target + "',_require=" + StaticInfo.weeklyTaskList[i].require +",_reward = "+StaticInfo.weeklyTaskList[i].reward + ",_claimCheck = 'NO', _progress = 0 where _id ="+ weeklyIDs[i]+";";
									StaticInfo.weeklyTaskList[i].id = weeklyIDs[i];
									
								}
								
							}
							
							// The batched statements go out in a single post; only @name is passed
							// as a bound value.
							ExecuteQuery(newQuery, "@name", StaticInfo.playerName);
						}
						
					}
					break;
				// The shop catalog, grouped by item type into StaticInfo collections.
				case 2:
					{
						jsonData = JsonMapper.ToObject (jsonArray [2].ToString ());
						LoadItemList (jsonData);
						
					}
					break;
				// The item names the player owns, grouped by type.
				case 3:
					{
						jsonData = JsonMapper.ToObject (jsonArray [3].ToString ());
						LoadPlayerItem (jsonData);
						
					}
					break;
				case 4:
					{
						
						// Clan names holding $, # or @ are excluded, and isClanMaster keeps its
						// earlier value; otherwise any non-empty row set here makes the player a
						// clan master.
						if(!StaticInfo.clan.Contains("$") && !StaticInfo.clan.Contains("#") && !StaticInfo.clan.Contains("@")){
							
							if(root.ToString().Equals("[]")){
								StaticInfo.isClanMaster = false;
								
							} else { 
								StaticInfo.isClanMaster = true;
								
							}
						}
						// On the normal path this is the only place that signals completion, so
						// the fifth section must be present for WaitForDBDone and Update to go on.
						isDBLoadDone = true;
					}
					break;
					
				}
				arrayCount++;
				
			}
			Debug.Log("DB LOAD DONE");
			
		} else {
			
			Debug.Log("WWW DB LOAD Error: " + www.error);
			SceneManager.LoadScene("Login");
			
		}
	}
	
	/// <summary>
	/// Only the _item name is stored; rows whose _type matches no case are skipped. Note that
	/// Character is matched in mixed case, unlike the other types.
	/// </summary>
	public void LoadPlayerItem(JsonData jd) {
		for(int i = 0; i< jd.Count; i++) {
			switch((string) jd[i]["_type"]) 
			{
			case "Character" : StaticInfo.p_characterList.Add((string)jd[i]["_item"]); break;
			case "BALLOON" : StaticInfo.p_balloonList.Add((string)jd[i]["_item"]); break;
			case "SPEED" : StaticInfo.p_speedList.Add((string)jd[i]["_item"]); break;
			case "LIGHTNING" : StaticInfo.p_lightningList.Add((string)jd[i]["_item"]); break;
			case "GIFTBOX" : StaticInfo.p_giftBoxList.Add((string)jd[i]["_item"]); break;
			case "SPIKE" : StaticInfo.p_spikeList.Add((string)jd[i]["_item"]); break;
			case "SAW" : StaticInfo.p_sawList.Add((string)jd[i]["_item"]); break;
			case "MAGNET" : StaticInfo.p_magnetList.Add((string)jd[i]["_item"]); break;
			case "BUBBLE" : StaticInfo.p_bubbleList.Add((string)jd[i]["_item"]); break;
				
			}
		}
	}
	
	/// <summary>
	/// Each catalog row becomes an ItemInfo with name, currency, type and price, filed by type;
	/// unknown types are skipped.
	/// </summary>
	public void LoadItemList(JsonData jd) {
		for(int i = 0; i< jd.Count; i++) {
			switch((string) jd[i]["_type"]) 
			{
			case "Character" : {
					StaticInfo.ItemInfo temp = new StaticInfo.ItemInfo();
					temp.name = (string)jd[i]["_name"];
					temp.currency = (string)jd[i]["_currency"];
					temp.type = (string)jd[i]["_type"];
					temp.price = (int)jd[i]["_price"];
					StaticInfo.characterCollection.Add(temp);
					break;
				}
			case "SAW" : {
					StaticInfo.ItemInfo temp = new StaticInfo.ItemInfo();
					temp.name = (string)jd[i]["_name"];
					temp.currency = (string)jd[i]["_currency"];
					temp.type = (string)jd[i]["_type"];
					temp.price = (int)jd[i]["_price"];
					StaticInfo.sawCollection.Add(temp);
					break;
				}
			case "SPIKE" : {
					StaticInfo.ItemInfo temp = new StaticInfo.ItemInfo();
					temp.name = (string)jd[i]["_name"];
					temp.currency = (string)jd[i]["_currency"];
					temp.type = (string)jd[i]["_type"];
					temp.price = (int)jd[i]["_price"];
					StaticInfo.spikeCollection.Add(temp);
					break;
				}
			case "SPEED" : {
					StaticInfo.ItemInfo temp = new StaticInfo.ItemInfo();
					temp.name = (string)jd[i]["_name"];
					temp.currency = (string)jd[i]["_currency"];
					temp.type = (string)jd[i]["_type"];
					temp.price = (int)jd[i]["_price"];
					StaticInfo.speedCollection.Add(temp);
					break;
				}
			case "GIFTBOX" : {
					StaticInfo.ItemInfo temp = new StaticInfo.ItemInfo();
					temp.name = (string)jd[i]["_name"];
					temp.currency = (string)jd[i]["_currency"];
					temp.type = (string)jd[i]["_type"];
					temp.price = (int)jd[i]["_price"];
					StaticInfo.giftBoxCollection.Add(temp);
					break;
				}
			case "BUBBLE" : {
					StaticInfo.ItemInfo temp = new StaticInfo.ItemInfo();
					temp.name = (string)jd[i]["_name"];
					temp.currency = (string)jd[i]["_currency"];
					temp.type = (string)jd[i]["_type"];
					temp.price = (int)jd[i]["_price"];
					StaticInfo.bubbleCollection.Add(temp);
					break;
				}
			case "BALLOON" : {
					StaticInfo.ItemInfo temp = new StaticInfo.ItemInfo();
					temp.name = (string)jd[i]["_name"];
					temp.currency = (string)jd[i]["_currency"];
					temp.type = (string)jd[i]["_type"];
					temp.price = (int)jd[i]["_price"];
					StaticInfo.balloonCollection.Add(temp);
					break;
				}
			case "MAGNET" : {
					StaticInfo.ItemInfo temp = new StaticInfo.ItemInfo();
					temp.name = (string)jd[i]["_name"];
					temp.currency = (string)jd[i]["_currency"];
					temp.type = (string)jd[i]["_type"];
					temp.price = (int)jd[i]["_price"];
					StaticInfo.magnetCollection.Add(temp);
					break;
				}
			case "LIGHTNING" : {
					StaticInfo.ItemInfo temp = new StaticInfo.ItemInfo();
					temp.name = (string)jd[i]["_name"];
					temp.currency = (string)jd[i]["_currency"];
					temp.type = (string)jd[i]["_type"];
					temp.price = (int)jd[i]["_price"];
					StaticInfo.lightningCollection.Add(temp);
					break;
				}
			}
			
		}
	}
	
	/// <summary>
	/// Response callback for ExecuteQuery; it only logs the reply, and response is null when no
	/// reply arrived.
	/// </summary>
	void OnRequestFinished(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response){
		Debug.Log("Request Finished! Text received: " + (response == null ? null : response.DataAsText));
		
	}
	
	/// <summary>
	/// Reply to the insert batch from CreateAccount. A successful response carries the same five
	/// sections as GetPlayerInfo and is parsed the same way; any other result is treated as a taken
	/// username.
	/// </summary>
	void OnCreateAccountRespone(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response){
		Debug.Log("Request Finished! Text received: " + (response == null ? null : response.DataAsText));
		bool isNewDay = false;
		bool isNewWeek = false;
		if(response != null && response.IsSuccess)
		{
			Debug.Log("Create Account Success");
			// Status updates in chat are allowed right away, since a new account has no other
			// session to conflict with.
			GameObject.Find("PhotonChat").GetComponent<PhotonChatManager>().allowUpdateStatus = true;
			PlayerPrefs.SetString("Username", username.GetComponent<InputField>().text);
			PlayerPrefs.SetString("IsFirstUse","False");
			createAccountPanel.SetActive(false);
			loadingIndicator.SetActive(true);
			// Resetting the flag and restarting WaitForDBDone is needed because the coroutine
			// started in Start already finished when it opened the creation panel.
			isDBLoadDone = false;
			// Set before parsing, because the task-reroll branch below checks it.
			isJustCreate = true;
			StartCoroutine(WaitForDBDone());
			JArray jsonArray = (JArray)JsonConvert.DeserializeObject(response.DataAsText);
			JsonData jsonData = null;
			int arrayCount = 0;
			foreach (JToken root in jsonArray) {
				
				switch(arrayCount){
				case 0:{
						try {
							jsonData = JsonMapper.ToObject(jsonArray[0].ToString());
							Debug.Log("ACCOUNT ID FOUND : " + jsonData[0]["_id"]);
							PlayerPrefs.SetString("Username",jsonData[0]["_username"]+string.Empty);
						} catch(Exception ex){
							StaticInfo.playerName = string.Empty;
							Debug.Log("NO ACCOUNT FOUND" + ex.Message);
							isDBLoadDone = true;
							// With no account row, the name stays empty, so the restarted
							// WaitForDBDone reopens the creation panel.
							return;
						}
						
						StaticInfo.playerName = (string)jsonData[0]["_username"];
						
						StaticInfo.league = (int)jsonData[0]["_league"];
						StaticInfo.gold = (int)jsonData[0]["_gold"];
						StaticInfo.gem = (int)jsonData[0]["_gem"];
						StaticInfo.game = (int)jsonData[0]["_game"];
						StaticInfo.win = (int)jsonData[0]["_win"];
						StaticInfo.kill = (int)jsonData[0]["_kill"];
						StaticInfo.death = (int)jsonData[0]["_death"];
						StaticInfo.clan = (string)jsonData[0]["_clan"];
						StaticInfo.dateIndex = int.Parse(jsonData[0]["_dateIndex"] + string.Empty);
						if(((string)jsonData[0]["_isNewDay"]).Equals("YES")) {
							isNewDay = true;
							
							if(int.Parse(jsonData[0]["_dateIndex"] + string.Empty) - int.Parse(jsonData[0]["_dateRange"] + string.Empty) < 0) { 
								isNewWeek = true;
							}
							
						}
					} break;
				case 1:{
						jsonData = JsonMapper.ToObject(jsonArray[1].ToString());
						// Unlike GetPlayerInfo, the lists are cleared unconditionally here,
						// replacing the locally generated tasks with the stored rows and their
						// server ids.
						StaticInfo.dailyTaskList.Clear();
						StaticInfo.weeklyTaskList.Clear();
						StaticInfo.lifetimeTaskList.Clear();
						for(int i = 0; i < jsonData.Count; i++) {
							if(((string)jsonData[i]["_resetTime"]).Equals("DAY")) {
								StaticInfo.TaskInfo task = new StaticInfo.TaskInfo();
								
								task.description = (string)jsonData[i]["_description"];
								task.action = (string)jsonData[i]["_action"];
								task.target = (string)jsonData[i]["_target"];
								task.progress = (int)jsonData[i]["_progress"];
								task.require = (int)jsonData[i]["_require"];
								task.isClaimed = ((string)jsonData[i]["_claimCheck"]).Equals("YES") ? true : false;
								task.reward = (int)jsonData[i]["_reward"];
								task.id = (int)jsonData[i]["_id"];
								StaticInfo.dailyTaskList.Add(task);
								
							} else if(((string)jsonData[i]["_resetTime"]).Equals("WEEK")){
								StaticInfo.TaskInfo task = new StaticInfo.TaskInfo();
								
								task.description = (string)jsonData[i]["_description"];
								task.action = (string)jsonData[i]["_action"];
								task.target = (string)jsonData[i]["_target"];
								task.progress = (int)jsonData[i]["_progress"];
								task.require = (int)jsonData[i]["_require"];
								task.isClaimed = ((string)jsonData[i]["_claimCheck"]).Equals("YES") ? true : false;
								task.reward = (int)jsonData[i]["_reward"];
								task.id = (int)jsonData[i]["_id"];
								StaticInfo.weeklyTaskList.Add(task);
							} else if(((string)jsonData[i]["_resetTime"]).Equals("LIFETIME")) {
								StaticInfo.TaskInfo task = new StaticInfo.TaskInfo();
								
								task.description = (string)jsonData[i]["_description"];
								task.action = (string)jsonData[i]["_action"];
								task.target = (string)jsonData[i]["_target"];
								task.progress = (int)jsonData[i]["_progress"];
								task.require = (int)jsonData[i]["_require"];
								task.isClaimed = ((string)jsonData[i]["_claimCheck"]).Equals("YES") ? true : false;
								task.reward = (int)jsonData[i]["_reward"];
								task.id = (int)jsonData[i]["_id"];
								
								
								
								StaticInfo.lifetimeTaskList.Add(task);
								
								if(task.action.Equals("SOCIALLIKE") && task.progress.Equals(1)) {
									StaticInfo.isFBLiked = true;
								} 
								
								if(task.action.Equals("SOCIALFOLLOW") && task.progress.Equals(1)) {
									StaticInfo.isTWFollowed = true;
								} 
							}
						}
						
						
						if(isNewDay  && !isJustCreate) { 
							Debug.Log("NEW DAY");
							
							string newQuery = "update playerInfo set _taskDay = current_date where _username = @name;";
							
							List<int> dailyIDs = new List<int>();
							dailyIDs.Add(StaticInfo.dailyTaskList[0].id);
							dailyIDs.Add(StaticInfo.dailyTaskList[1].id);
							dailyIDs.Add(StaticInfo.dailyTaskList[2].id);
							dailyIDs.Add(StaticInfo.dailyTaskList[3].id);
							
							List<int> weeklyIDs = new List<int>();
							weeklyIDs.Add(StaticInfo.weeklyTaskList[0].id);
							weeklyIDs.Add(StaticInfo.weeklyTaskList[1].id);
							weeklyIDs.Add(StaticInfo.weeklyTaskList[2].id);
							weeklyIDs.Add(StaticInfo.weeklyTaskList[3].id);
							
							StaticInfo.dailyTaskList.Clear();
							StaticInfo.GenerateDailyTask();
							
							for(int i = StaticInfo.dailyTaskList.Count - 4; i > 0; i--){
								StaticInfo.dailyTaskList.RemoveAt(UnityEngine.Random.Range(0,StaticInfo.dailyTaskList.Count));
							}
							
							for(int i = 0; i< 4; i++) {
								newQuery += "update playerTask set _description ='" + StaticInfo.dailyTaskList[i].description + "',_action ='" + StaticInfo.dailyTaskList[i].action + "',_target='" + StaticInfo.dailyTaskList[i].target + "',_require=" + StaticInfo.dailyTaskList[i].require +",_reward = "+StaticInfo.dailyTaskList[i].reward + " where _id ="+ dailyIDs[i]+";";
								
							}
							
							if(isNewWeek) {
								
								StaticInfo.weeklyTaskList.Clear();
								StaticInfo.GenerateWeeklyTask();
								
								for(int i = StaticInfo.weeklyTaskList.Count - 4; i > 0; i--){
									StaticInfo.weeklyTaskList.RemoveAt(UnityEngine.Random.Range(0,StaticInfo.weeklyTaskList.Count));
								}
								
								for(int i = 0; i< 4; i++) {
									
									newQuery += "update playerTask set _description ='" + StaticInfo.weeklyTaskList[i].description + "',_action ='" + StaticInfo.weeklyTaskList[i].action + "',_target='" + StaticInfo.weeklyTaskList[i].target + "',_require=" + StaticInfo.weeklyTaskList[i].require +",_reward = "+StaticInfo.weeklyTaskList[i].reward + " where _id ="+ weeklyIDs[i]+";";
									
								}
								
							}
							
							ExecuteQuery(newQuery, "@name", StaticInfo.playerName);
						}
					} break;
				case 2:{
						jsonData = JsonMapper.ToObject(jsonArray[2].ToString());
						LoadItemList(jsonData);
					}break;
				case 3:{
						jsonData = JsonMapper.ToObject(jsonArray[3].ToString());
						LoadPlayerItem(jsonData);
					}break;
				case 4:{
						
						// Same clan-master rule as in GetPlayerInfo.
						if(!StaticInfo.clan.Contains("$") && !StaticInfo.clan.Contains("#") && !StaticInfo.clan.Contains("@")) {
							
							if(root.ToString().Equals("[]")) {
								StaticInfo.isClanMaster = false;
								
							} else { 
								StaticInfo.isClanMaster = true;
							}
							
						}
					}break;
				}
				
				arrayCount++;
				
			}
			// Here completion is signalled after the loop, however many sections arrived.
			isDBLoadDone = true;
			Debug.Log("DB LOAD DONE");
		} else {
			// Every failed or missing response, not only a taken name, shows this message and the
			// retry panel.
			errorText.GetComponent<Text>().text = "USERNAME IS NOT AVAILABLE!\nPLEASE TRY AGAIN WITH DIFFERENT USERNAME!";
			createAccountPanel.SetActive(false);
			loadingIndicator.SetActive(false);
			accountExistPanel.SetActive(true);
		}
	}
	
	public void ExecuteQuery(string query, params object[] values) {
		string postData = StaticInfo.PostData(query, "", StaticInfo.playerName, StaticInfo.clan, values);
		
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri("http://api.example/LIG2WS/api/IO/Post"), BestHTTP.HTTPMethods.Post, OnRequestFinished);
		
		request.SetHeader("Content-Type","application/json");
		request.SetHeader("Accept","application/json");
		request.RawData = System.Text.Encoding.UTF8.GetBytes(postData);
		// Send returns at once; OnRequestFinished runs when the reply arrives.
		request.Send();
		
		
	}
	
	/// <summary>
	/// Runs once per load attempt. It waits for isDBLoadDone, then either asks for a new account or
	/// prepares the player's Photon identity.
	/// </summary>
	public IEnumerator WaitForDBDone() {
		while(!isDBLoadDone) {
			yield return null;
		}
		
		// No account means the creation panel is shown and the lobby transition never starts,
		// since Update also needs a name.
		if(StaticInfo.playerName == null || StaticInfo.playerName.Equals(string.Empty)) {
			createAccountPanel.SetActive(true);
			loadingIndicator.SetActive(false);
			yield break;
		}
		
		// Loadout prefs are keyed by player name, so each account on the device keeps its own
		// selection; missing slots get the default item names.
		if(PlayerPrefs.GetString(StaticInfo.playerName + "_Character").Equals(string.Empty)) {
			PlayerPrefs.SetString(StaticInfo.playerName + "_Character","MOUNTY");
		}
		if(PlayerPrefs.GetString(StaticInfo.playerName + "_Saw").Equals(string.Empty)) {
			PlayerPrefs.SetString(StaticInfo.playerName + "_Saw","SAW");
		}
		if(PlayerPrefs.GetString(StaticInfo.playerName + "_Spike").Equals(string.Empty)) {
			PlayerPrefs.SetString(StaticInfo.playerName + "_Spike","SPIKE");
		}
		if(PlayerPrefs.GetString(StaticInfo.playerName + "_GiftBox").Equals(string.Empty)) {
			PlayerPrefs.SetString(StaticInfo.playerName + "_GiftBox","GIFTBOX");
		}
		if(PlayerPrefs.GetString(StaticInfo.playerName + "_Bubble").Equals(string.Empty)) {
			PlayerPrefs.SetString(StaticInfo.playerName + "_Bubble","BUBBLE");
		}
		if(PlayerPrefs.GetString(StaticInfo.playerName + "_Balloon").Equals(string.Empty)){
			PlayerPrefs.SetString(StaticInfo.playerName + "_Balloon","BALLOON");
		}
		if(PlayerPrefs.GetString(StaticInfo.playerName + "_Magnet").Equals(string.Empty)){
			PlayerPrefs.SetString(StaticInfo.playerName + "_Magnet","MAGNET");
		}
		if(PlayerPrefs.GetString(StaticInfo.playerName + "_Lightning").Equals(string.Empty)){
			PlayerPrefs.SetString(StaticInfo.playerName + "_Lightning","LIGHTNING");
		}
		if(PlayerPrefs.GetString(StaticInfo.playerName + "_Speed").Equals(string.Empty)){
			PlayerPrefs.SetString(StaticInfo.playerName + "_Speed","SPEED");
		}
		
		// IndexOf returns -1 when the saved character is not in the owned list.
		StaticInfo.characterIndex = StaticInfo.p_characterList.IndexOf(PlayerPrefs.GetString(StaticInfo.playerName + "_Character"));
		
		PhotonNetwork.player.NickName = StaticInfo.playerName;
		
		// Hashtable.Add throws on an existing key, so the table is cleared first; this coroutine
		// can run twice in a session, after account creation.
		PhotonNetwork.player.CustomProperties.Clear();
		PhotonNetwork.player.CustomProperties.Add("Character",PlayerPrefs.GetString(StaticInfo.playerName + "_Character"));
		PhotonNetwork.player.CustomProperties.Add("Saw",PlayerPrefs.GetString(StaticInfo.playerName + "_Saw"));
		PhotonNetwork.player.CustomProperties.Add("Spike",PlayerPrefs.GetString(StaticInfo.playerName + "_Spike"));
		PhotonNetwork.player.CustomProperties.Add("Balloon",PlayerPrefs.GetString(StaticInfo.playerName + "_Balloon"));
		PhotonNetwork.player.CustomProperties.Add("Bubble",PlayerPrefs.GetString(StaticInfo.playerName + "_Bubble"));
		PhotonNetwork.player.CustomProperties.Add("GiftBox",PlayerPrefs.GetString(StaticInfo.playerName + "_GiftBox"));
		PhotonNetwork.player.CustomProperties.Add("Lightning",PlayerPrefs.GetString(StaticInfo.playerName + "_Lightning"));
		PhotonNetwork.player.CustomProperties.Add("Magnet",PlayerPrefs.GetString(StaticInfo.playerName + "_Magnet"));
		PhotonNetwork.player.CustomProperties.Add("Speed",PlayerPrefs.GetString(StaticInfo.playerName + "_Speed"));
		// Race time, map vote, clan and league start out as session defaults next to the cosmetic
		// slots.
		PhotonNetwork.player.CustomProperties.Add("RaceTime",0);
		PhotonNetwork.player.CustomProperties.Add("Clan",StaticInfo.clan);
		PhotonNetwork.player.CustomProperties.Add("MapVote","0");
		PhotonNetwork.player.CustomProperties.Add("League",StaticInfo.league);
		
	}
	
	/// <summary>
	/// Animates one to three dots every 0.2 seconds for as long as this component lives.
	/// </summary>
	public IEnumerator LoadingText()
	{
		while(true) {
			loadingText.text = "LOADING\n.";
			yield return new WaitForSeconds(0.2f);
			loadingText.text = "LOADING\n..";
			yield return new WaitForSeconds(0.2f);
			loadingText.text = "LOADING\n...";
			yield return new WaitForSeconds(0.2f);
			yield return null;
		}
	}
	
	/// <summary>
	/// Validates the typed nickname, then sends one batch that inserts the player row and all
	/// starting task rows; OnCreateAccountRespone handles the reply.
	/// </summary>
	public void CreateAccount()
	{ 
		// Tasks are generated before validation, so a rejected name still regenerates them; only
		// the lifetime list is cleared first here.
		StaticInfo.GenerateDailyTask();
		StaticInfo.GenerateWeeklyTask();
		StaticInfo.lifetimeTaskList.Clear();
		StaticInfo.GenerateLifetimeTask();
		
		// Gives a specific message for short names before the regex check.
		if(inputTXT.text.Length < 4){
			accountExistPanel.SetActive(true);
			errorText.GetComponent<Text>().text = "NICKNAME MUST HAVE AT LEAST 4 CHARACTERS!";
			return;
		}
		
		// A letter followed by 3 to 11 letters or digits, so 4 to 12 characters in all: Bob1
		// passes, 1Bob and Bob_x fail. Names over twelve characters also fail and get the
		// special-characters message.
		string pattern = "^[a-zA-Z][a-zA-Z0-9]{3,11}$";
		System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		System.Text.RegularExpressions.MatchCollection matches = rgx.Matches(inputTXT.text);
		
		if (matches.Count <= 0)
		{
			accountExistPanel.SetActive(true);
			errorText.GetComponent<Text>().text = "NICKNAME CAN NOT CONTAIN SPECIAL CHARACTERS!";
			return;
		}
		
		string newQuery = "insert into playerInfo (_username,_gold,_gem,_deviceID) values(@name,2000,1000,@device);";
		
		// Lifetime rows are inserted without an id, and the local ids are zeroed; the real ids
		// come back in the reply's task section.
		foreach(StaticInfo.TaskInfo temp in StaticInfo.lifetimeTaskList) {
			temp.id = 0;
			newQuery += "insert into playerTask (_username,_description,_action,_target,_require,_resetTime,_reward) values (@name,'"; 
			newQuery += temp.description +"','" + temp.action + "','" + temp.target + "',"+ temp.require  +",'LIFETIME',"+ temp.reward +");";
		} 
		
		// Trims the daily list to four at random, the same way as the new-day reroll.
		for(int i = StaticInfo.dailyTaskList.Count - 4; i > 0; i--){
			StaticInfo.dailyTaskList.RemoveAt(UnityEngine.Random.Range(0,StaticInfo.dailyTaskList.Count));
		}
		Debug.Log("LENGH : " + StaticInfo.dailyTaskList.Count);
		for(int i = 0; i<4; i++) {
			newQuery += "insert into playerTask (_username,_description,_action ,_target,_require,_reward,_resetTime) values (@name,'"+ StaticInfo.dailyTaskList[i].description +"','"+ StaticInfo.dailyTaskList[i].action +"','"+ StaticInfo.dailyTaskList[i].target +"'," + StaticInfo.dailyTaskList[i].require + "," + StaticInfo.dailyTaskList[i].reward +",'DAY');";
		}
		
		for(int i = StaticInfo.weeklyTaskList.Count - 4; i > 0; i--){
			StaticInfo.weeklyTaskList.RemoveAt(UnityEngine.Random.Range(0,StaticInfo.weeklyTaskList.Count));
		}
		
		for(int i = 0; i<4 ; i++) {
			newQuery += "insert into playerTask (_username,_description,_action ,_target,_require,_reward,_resetTime) values (@name,'"+ StaticInfo.weeklyTaskList[i].description +"','"+ StaticInfo.weeklyTaskList[i].action +"','"+ StaticInfo.weeklyTaskList[i].target +"'," + StaticInfo.weeklyTaskList[i].require + "," + StaticInfo.weeklyTaskList[i].reward +",'WEEK');";
		}
		
		createAccountPanel.SetActive(false);
		loadingIndicator.SetActive(true);
		
		// The lookup type, device ID and new name go with the statements, and @name and @device
		// are bound as placeholder pairs.
		string postData = StaticInfo.PostData(newQuery, "DeviceID", StaticInfo.uniqueID, inputTXT.text, "@name", inputTXT.text, "@device", StaticInfo.uniqueID);
		
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri("http://api.example/LIG2WS/api/IO/Post"), BestHTTP.HTTPMethods.Post, OnCreateAccountRespone);
		
		request.SetHeader("Content-Type","application/json");
		request.SetHeader("Accept","application/json");
		request.RawData = System.Text.Encoding.UTF8.GetBytes(postData);
		request.Send();
		
	}
	
	/// <summary>
	/// Photon calls this on lobby join. It loads the map thumbnails and marks the lobby flag that
	/// Update waits on; each call appends the sprites again.
	/// </summary>
	public void OnJoinedLobby()
	{
		
		var temp = Resources.LoadAll<Sprite>("UI/MapThumbnails");
		foreach(Sprite t in temp){
			StaticInfo.mapList.Add(t);
		}
		StaticInfo.mapIndex = 0;
		
		isLobbyJoined = true;
		Debug.Log("LOBBY JOINED");
		// Keeps the Photon connection alive for 600 seconds while the app runs in the background.
		PhotonNetwork.BackgroundTimeout = 600.0F;
	}

	#region FACEBOOK_CALLBACK
	/// <summary>
	/// The flag is set even when initialization failed, so Update does not wait forever on
	/// Facebook; ActivateApp runs only on success.
	/// </summary>
	public void OnInitComplete()
	{
		isFBLoaded = true;
		if (FB.IsInitialized)
		{
			FB.ActivateApp();
		}
	}
	
	/// <summary>
	/// Required by FB.Init; nothing is paused or resumed when Facebook overlays the game.
	/// </summary>
	public void OnHideUnity(bool isGameShown)
	{
	}
	
	/// <summary>
	/// After a successful login, a Graph request fetches the user record, and FBLoginCallBackWithID
	/// extracts the ID from it.
	/// </summary>
	public void FBLoginCallBack(ILoginResult result)
	{
		if (FB.IsLoggedIn)
		{
			FB.API("me?fields=email", Facebook.Unity.HttpMethod.GET, FBLoginCallBackWithID, null);
		}
		
	}
	
	/// <summary>
	/// Takes the text between the first "id":" marker and the next quote, so a reply containing
	/// "id":"123" stores 123; replies without the marker are ignored.
	/// </summary>
	public void FBLoginCallBackWithID(IGraphResult result)
	{
		if (!result.ToString().Contains("\"id\":\"")) return;
		// Only the pref is written; StaticInfo.fbID picks it up in Start on the next launch.
		PlayerPrefs.SetString("FBID",result.ToString().Split(new string[]{"\"id\":\""},StringSplitOptions.None)[1].Split('"')[0]);
	}
	
	/// <summary>
	/// A failed Twitter init leaves isTwitterLoaded false, which keeps Update from loading the
	/// lobby.
	/// </summary>
	public void TwitterInitDone(TWResult twr) {
		if(twr.IsSucceeded) {
			isTwitterLoaded = true;
			
		}
	}

	#endregion
}
