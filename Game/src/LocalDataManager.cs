using System.Collections.Generic;
using UnityEngine;
using ValraNix;

/// <summary>
/// Persistent singleton that keeps the device's player data and the server's in step: SyncData sends the
/// device's data and the runs waiting to be posted; FetchData takes the server's data in place of the device's.
/// </summary>
public class LocalDataManager : MonoBehaviour
{
	public static LocalDataManager Instance { get; private set; }

	private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>Sends the device's player data and the pending runs; the server answers with the top challenges.</summary>
	public void SyncData()
	{
		if (!UserManager.IsLoggedIn) return;
		CachedDataManager cache = CachedDataManager.Instance;
		List<GoatBatchedRequestManager.RunData> runs = new List<GoatBatchedRequestManager.RunData>(cache.PendingRuns);
		GoatBatchedRequestManager.Sync(LitJson.JsonMapper.ToJson(cache.LocalPlayerData), runs,
			(playerData, leaderboards, placings) =>
			{
				foreach (GoatBatchedRequestManager.RunData run in runs) cache.PendingRuns.Remove(run);
				cache.UpdateFromServer(null, leaderboards);
			},
			(error) =>
			{
				Debug.LogError("Sync failed: " + error);
			});
	}

	/// <summary>
	/// Takes the server's player data and top challenges; with updateUnlocks the unlocks follow the server's. The
	/// login that asked for it is then done, and its level loads again.
	/// </summary>
	public void FetchData(bool updateUnlocks)
	{
		if (!UserManager.IsLoggedIn) return;
		GoatBatchedRequestManager.Fetch(
			(playerData, leaderboards) =>
			{
				CachedDataManager.Instance.UpdateFromServer(playerData, leaderboards);
				if (updateUnlocks && UnlockManager.Instance != null)
				{
					UnlockManager.Instance.UpdateUnlocksFromServer();
					UnlockManager.Instance.SaveAll();
				}
				Done();
			},
			(error) =>
			{
				Debug.LogError("Fetch failed: " + error);
				Done();
			});
	}

	/// <summary>Ends the login as a new user's ends: the level loads again (unless the run is over), so every screen
	/// shows the logged-in state and the fetched data.</summary>
	private void Done()
	{
		if (Interface.Instance != null && Interface.Instance.CurrentGameState != Enums.GameState.Dead) Application.LoadLevel(Application.loadedLevel);
		if (ObmeLorLoginManager.Instance != null) ObmeLorLoginManager.Instance.LoggingIn = false;
	}
}
