using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The player's state shared by every scene of the racing game: account, wallet, clan, missions, the item
/// catalogue and the art and sounds the scenes look up by name.
/// </summary>
public static class StaticInfo
{
	public class TaskInfo {
		public int id;
		public string description, action, target;
		public int progress, require, reward;
		public bool isClaimed;
	}

	public class ItemInfo {
		public string name, currency, type;
		public int price;
	}

	public class PlayerInfo {
		public string rank, name, win, kill, death, score;
	}

	public class ClanInfo {
		public string rank, name, icon, req, leader, score, totalMember = string.Empty;
	}

	public class ClanLog {
		public string time, log;
	}

	public class ClanChat {
		public string sender, content;
	}

	public class FBFriendInfo {
		public string id, name, score, win, kill, death, rank;
		public Sprite avatar;
	}

	public class FriendStatus {
		public string username, status;
	}

	// account
	public static string playerName = string.Empty;
	public static string uniqueID = string.Empty;
	public static string fbID = string.Empty, twID = string.Empty, gpID = string.Empty, gcID = string.Empty;
	public static int league, gold, gem, game, win, kill, death;
	public static int dateIndex;
	public static bool isFirstLoad, isFBLiked, isTWFollowed;

	// clan: "$NA" no clan, "#X" applied to X, "@X" invited by X, else member of X
	public static string clan = string.Empty;
	public static string clanEmblem = "1";
	public static int clanLeague, totalClanMember;
	public static bool isClanMaster;
	public static ClanInfo myClanInfo = new ClanInfo();
	public static List<PlayerInfo> myClanMemberInfo = new List<PlayerInfo>();
	public static List<ClanLog> myClanLog = new List<ClanLog>();
	public static List<ClanChat> myClanChat = new List<ClanChat>();
	public static List<string> p_clanMemberList = new List<string>();

	// hall of fame and friends; friendList stays null until the friends are loaded
	public static List<ClanInfo> topClanInfo = new List<ClanInfo>();
	public static List<PlayerInfo> topPlayerInfo = new List<PlayerInfo>();
	public static List<PlayerInfo> topFriendInfo = new List<PlayerInfo>();
	public static List<FBFriendInfo> myFBFriendInfo = new List<FBFriendInfo>();
	public static List<string> friendList;
	public static List<FriendStatus> fsList = new List<FriendStatus>();

	// play
	public static string gameMode = string.Empty;
	public static string shortCut = string.Empty;
	public static string privateRoomName = string.Empty;
	public static bool isAvailable = true;
	public static bool isJoiningPrivateRoom, isBackToPWFLobby;
	public static int characterIndex, mapIndex;
	public static float raceTime;

	// mission counters gathered in a race, added to the missions when it is saved
	public static int tp_kill, tp_death, tp_win, tp_match_played, tp_spike_avoided, tp_use_item;
	public static int tp_use_teleport, tp_use_saw, tp_use_giftbox, tp_use_speed, tp_use_magnet, tp_use_bubble, tp_use_spike, tp_use_lightning;

	// missions
	public static List<TaskInfo> dailyTaskList, weeklyTaskList, lifetimeTaskList;

	// item catalogue and the items the player owns
	public static List<ItemInfo> characterCollection, sawCollection, spikeCollection, speedCollection, giftBoxCollection,
		bubbleCollection, balloonCollection, magnetCollection, lightningCollection;
	public static List<string> p_characterList, p_sawList, p_spikeList, p_speedList, p_giftBoxList,
		p_bubbleList, p_balloonList, p_magnetList, p_lightningList;

	// art and sounds by name
	public static List<Sprite> mapList;
	public static Dictionary<string, Sprite> mapSpriteDict;
	public static Dictionary<string, AudioClip> clipDict;
	public static Dictionary<string, Sprite> trollItemDict;
	public static Dictionary<string, Sprite> basicTrollItemDict;
	public static Dictionary<string, Sprite> emblemSpriteDict;
	public static List<Sprite> emblemSpriteList;

	static readonly string[] basicTrollItems = { "TELE", "SAW", "GIFTBOX", "SPEED", "MAGNET", "BUBBLE", "SPIKE", "LIGHTNING" };

	/// <summary>Starts a session: empty lists and the art and sounds from Resources (Sounds, UI/TrollItems, UI/MapThumbnails, UI/Emblems).</summary>
	public static void Init()
	{
		dailyTaskList = new List<TaskInfo>();
		weeklyTaskList = new List<TaskInfo>();
		lifetimeTaskList = new List<TaskInfo>();

		characterCollection = new List<ItemInfo>(); sawCollection = new List<ItemInfo>(); spikeCollection = new List<ItemInfo>();
		speedCollection = new List<ItemInfo>(); giftBoxCollection = new List<ItemInfo>(); bubbleCollection = new List<ItemInfo>();
		balloonCollection = new List<ItemInfo>(); magnetCollection = new List<ItemInfo>(); lightningCollection = new List<ItemInfo>();
		p_characterList = new List<string>(); p_sawList = new List<string>(); p_spikeList = new List<string>();
		p_speedList = new List<string>(); p_giftBoxList = new List<string>(); p_bubbleList = new List<string>();
		p_balloonList = new List<string>(); p_magnetList = new List<string>(); p_lightningList = new List<string>();

		mapList = new List<Sprite>();
		clipDict = Resources.LoadAll<AudioClip>("Sounds").ToDictionary(c => c.name);
		trollItemDict = Resources.LoadAll<Sprite>("UI/TrollItems").ToDictionary(s => s.name);
		basicTrollItemDict = new Dictionary<string, Sprite>();
		foreach (string item in basicTrollItems) {
			if (trollItemDict.ContainsKey(item)) basicTrollItemDict.Add(item, trollItemDict[item]);
		}
		// Maps are picked by their place in this dictionary on every client, so the order is fixed by name.
		mapSpriteDict = Resources.LoadAll<Sprite>("UI/MapThumbnails").OrderBy(s => s.name, System.StringComparer.Ordinal).ToDictionary(s => s.name);
		emblemSpriteList = Resources.LoadAll<Sprite>("UI/Emblems").OrderBy(s => s.name, System.StringComparer.Ordinal).ToList();
		emblemSpriteDict = emblemSpriteList.ToDictionary(s => s.name);
	}

	static TaskInfo Task(string description, string action, string target, int require, int reward)
	{
		return new TaskInfo { description = description, action = action, target = target, require = require, reward = reward };
	}

	/// <summary>Fills the list with the candidate daily missions (it starts empty); the caller keeps four of them.</summary>
	public static void GenerateDailyTask()
	{
		dailyTaskList.Clear();
		dailyTaskList.Add(Task("PLAY 3 MATCHES", "PLAY", "MATCH", 3, 30));
		dailyTaskList.Add(Task("WIN 1 MATCH", "WIN", "MATCH", 1, 40));
		dailyTaskList.Add(Task("KILL 5 PLAYERS", "KILL", "PLAYER", 5, 40));
		dailyTaskList.Add(Task("USE 10 ITEMS", "USE", "ITEM", 10, 30));
		dailyTaskList.Add(Task("AVOID 5 SPIKES", "AVOID", "SPIKE", 5, 30));
		dailyTaskList.Add(Task("USE 3 SAWS", "USE", "SAW", 3, 30));
		dailyTaskList.Add(Task("USE 3 LIGHTNINGS", "USE", "LIGHTNING", 3, 30));
		dailyTaskList.Add(Task("TELEPORT 3 TIMES", "USE", "TELEPORT", 3, 30));
	}

	/// <summary>Fills the list with the candidate weekly missions (it starts empty); the caller keeps four of them.</summary>
	public static void GenerateWeeklyTask()
	{
		weeklyTaskList.Clear();
		weeklyTaskList.Add(Task("PLAY 20 MATCHES", "PLAY", "MATCH", 20, 200));
		weeklyTaskList.Add(Task("WIN 10 MATCHES", "WIN", "MATCH", 10, 300));
		weeklyTaskList.Add(Task("KILL 40 PLAYERS", "KILL", "PLAYER", 40, 250));
		weeklyTaskList.Add(Task("USE 60 ITEMS", "USE", "ITEM", 60, 200));
		weeklyTaskList.Add(Task("AVOID 30 SPIKES", "AVOID", "SPIKE", 30, 200));
		weeklyTaskList.Add(Task("USE 15 MAGNETS", "USE", "MAGNET", 15, 200));
		weeklyTaskList.Add(Task("USE 15 BUBBLES", "USE", "BUBBLE", 15, 200));
		weeklyTaskList.Add(Task("USE 15 GIFTBOXES", "USE", "GIFTBOX", 15, 200));
	}

	/// <summary>Adds the lifetime missions: the social ones (rewarded in gems) and the ones that level up.</summary>
	public static void GenerateLifetimeTask()
	{
		lifetimeTaskList.Add(Task("CONNECT TO FACEBOOK", "SOCIALCONNECT", "FACEBOOK", 1, 10));
		lifetimeTaskList.Add(Task("CONNECT TO TWITTER", "SOCIALCONNECT", "TWITTER", 1, 10));
		lifetimeTaskList.Add(Task("CONNECT TO GOOGLE PLAY", "SOCIALCONNECT", "GOOGLE", 1, 10));
		lifetimeTaskList.Add(Task("CONNECT TO GAME CENTER", "SOCIALCONNECT", "GAMECENTER", 1, 10));
		lifetimeTaskList.Add(Task("FOLLOW US ON TWITTER", "SOCIALFOLLOW", "TWITTER", 1, 10));
		lifetimeTaskList.Add(Task("LIKE US ON FACEBOOK", "SOCIALLIKE", "FACEBOOK", 1, 10));
		lifetimeTaskList.Add(Task("PLAY MATCHES", "PLAY", "MATCH", 10, 100));
		lifetimeTaskList.Add(Task("WIN MATCHES", "WIN", "MATCH", 5, 100));
		lifetimeTaskList.Add(Task("KILL PLAYERS", "KILL", "PLAYER", 20, 100));
		lifetimeTaskList.Add(Task("USE ITEMS", "USE", "ITEM", 30, 100));
	}

	static int Counter(TaskInfo t)
	{
		switch (t.action) {
		case "PLAY": return tp_match_played;
		case "WIN": return tp_win;
		case "KILL": return tp_kill;
		case "AVOID": return tp_spike_avoided;
		case "USE":
			switch (t.target) {
			case "ITEM": return tp_use_item;
			case "TELEPORT": return tp_use_teleport;
			case "SAW": return tp_use_saw;
			case "GIFTBOX": return tp_use_giftbox;
			case "SPEED": return tp_use_speed;
			case "MAGNET": return tp_use_magnet;
			case "BUBBLE": return tp_use_bubble;
			case "SPIKE": return tp_use_spike;
			case "LIGHTNING": return tp_use_lightning;
			}
			break;
		}
		return 0;
	}

	/// <summary>Adds the race's counters to the missions and answers the SQL that saves them; the counters start again at 0.</summary>
	public static string UpdateMissionProgress()
	{
		string query = string.Empty;
		foreach (List<TaskInfo> list in new[] { dailyTaskList, weeklyTaskList, lifetimeTaskList }) {
			if (list == null) continue;
			foreach (TaskInfo t in list) {
				int add = Counter(t);
				if (add <= 0) continue;
				t.progress += add;
				query += "update playerTask set _progress = " + t.progress + " where _id = " + t.id + ";";
			}
		}
		tp_kill = tp_death = tp_win = tp_match_played = tp_spike_avoided = tp_use_item = 0;
		tp_use_teleport = tp_use_saw = tp_use_giftbox = tp_use_speed = tp_use_magnet = tp_use_bubble = tp_use_spike = tp_use_lightning = 0;
		return query;
	}

	/// <summary>The JSON body of a write to the web service. The SQL names its values (@name) and the service binds
	/// them from "values", given here as name, value pairs.</summary>
	public static string PostData(string writeQuery, string typeQuery, string param1, string param2, params object[] values)
	{
		Newtonsoft.Json.Linq.JObject bound = new Newtonsoft.Json.Linq.JObject();
		for (int i = 0; i + 1 < values.Length; i += 2) {
			bound[(string)values[i]] = new Newtonsoft.Json.Linq.JValue(values[i + 1]);
		}
		return new Newtonsoft.Json.Linq.JObject { { "writeQuery", writeQuery }, { "typeQuery", typeQuery }, { "param1", param1 },
			{ "param2", param2 }, { "values", bound } }.ToString(Newtonsoft.Json.Formatting.None);
	}

	/// <summary>Shuffles the list in place.</summary>
	public static void Shuffle<T>(List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--) {
			int j = Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}
}
