using System.Collections.Generic;
using UnityEngine;
using ValraNix;

/// <summary>
/// Persistent singleton holding the player's data as the device keeps it (gems, unlocks, high score), the top
/// challenges last fetched from the server, and the recorded runs still waiting to be sent.
/// </summary>
public class CachedDataManager : MonoBehaviour
{
	private const string PLAYER_DATA_KEY = "PlayerData";
	private const string TOP_CHALLENGES_KEY = "TopChallenges";

	public static CachedDataManager Instance { get; private set; }

	public GoatPlayerData LocalPlayerData { get; set; }

	/// <summary>The top challenges, from the last fetch or sync.</summary>
	public List<GoatChallenge> LocalTopLeaderboards { get; set; }

	/// <summary>Posted runs not yet sent to the server.</summary>
	public List<GoatBatchedRequestManager.RunData> PendingRuns { get; private set; }

	private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
		LocalPlayerData = new GoatPlayerData();
		LocalTopLeaderboards = new List<GoatChallenge>();
		PendingRuns = new List<GoatBatchedRequestManager.RunData>();
	}

	/// <summary>Reads the player data and the top challenges the device keeps (a new player starts empty).</summary>
	public void Load()
	{
		string json = PlayerPrefs.GetString(PLAYER_DATA_KEY, string.Empty);
		LocalPlayerData = string.IsNullOrEmpty(json) ? new GoatPlayerData() : LitJson.JsonMapper.ToObject<GoatPlayerData>(json);
		if (LocalPlayerData.Unlocks == null) LocalPlayerData.Unlocks = new Dictionary<string, int>();
		string top = PlayerPrefs.GetString(TOP_CHALLENGES_KEY, string.Empty);
		LocalTopLeaderboards = string.IsNullOrEmpty(top) ? new List<GoatChallenge>() : LitJson.JsonMapper.ToObject<List<GoatChallenge>>(top);
	}

	/// <summary>Keeps the player data on the device.</summary>
	public void SavePlayerData()
	{
		PlayerPrefs.SetString(PLAYER_DATA_KEY, LitJson.JsonMapper.ToJson(LocalPlayerData));
	}

	/// <summary>Brings the player data up to date with the game (the wallet, the unlocks) and keeps it.</summary>
	public void UpdateAllPlayerData()
	{
		if (UnlockManager.Instance != null) UnlockManager.Instance.SaveAll();
		SavePlayerData();
	}

	/// <summary>Takes the server's player data and top challenges in place of the device's, and keeps them.</summary>
	public void UpdateFromServer(PlayerData playerData, List<GoatBatchedRequestManager.LeaderboardAndChallengeData> leaderboards)
	{
		if (playerData != null && !string.IsNullOrEmpty(playerData.Data))
		{
			LocalPlayerData = LitJson.JsonMapper.ToObject<GoatPlayerData>(playerData.Data);
			if (LocalPlayerData.Unlocks == null) LocalPlayerData.Unlocks = new Dictionary<string, int>();
			SavePlayerData();
			// The wallet shown is the server's now.
			if (Interface.Instance != null) Interface.Instance.GemScore = LocalPlayerData.Currency;
		}
		if (leaderboards != null)
		{
			LocalTopLeaderboards = new List<GoatChallenge>();
			foreach (GoatBatchedRequestManager.LeaderboardAndChallengeData entry in leaderboards)
			{
				if (entry.Challenge != null) LocalTopLeaderboards.Add(GoatChallenge.CreateGoatChallengeFromChallenge(entry.Challenge));
			}
			PlayerPrefs.SetString(TOP_CHALLENGES_KEY, LitJson.JsonMapper.ToJson(LocalTopLeaderboards));
		}
	}
}
