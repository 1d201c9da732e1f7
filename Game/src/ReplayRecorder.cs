using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records the run while the replay mode is Record: the level's seed, each jump's x, the death's x, the skins and
/// the power-up. SaveRunToCache turns it into a challenge and queues it to be posted.
/// </summary>
public class ReplayRecorder : MonoBehaviour
{
	public static ReplayRecorder Instance { get; private set; }

	private GoatChallenge _run = new GoatChallenge();

	private void Awake()
	{
		Instance = this;
	}

	private void OnEnable()
	{
		EventManager.OnStartGame += BeginRun;
		EventManager.OnStartJumpTutorial += BeginRun;
	}

	private void OnDisable()
	{
		EventManager.OnStartGame -= BeginRun;
		EventManager.OnStartJumpTutorial -= BeginRun;
	}

	/// <summary>
	/// At the start of a recorded run the level is seeded afresh, so that the recorded seed rebuilds it.
	/// </summary>
	private void BeginRun()
	{
		if (ReplayManager.Instance == null || ReplayManager.Instance.Mode != ReplayMode.Record) return;

		RandomGenerator.Instance.Seed = Random.Range(int.MinValue, int.MaxValue);
		_run = new GoatChallenge();
		_run.Seed = RandomGenerator.Instance.Seed;
		_run.Jumps = new List<double>();
		_run.Skin = UnlockManager.Instance.CurrentPlayerSkin.ToString();
		_run.Level = UnlockManager.Instance.CurrentLevelSkin.ToString();
		_run.Powerup = LocalPlayer.Instance.CurrentPowerUp.ToString();
		_run.PowerupStart = LocalPlayer.Instance.transform.position.x;
		_run.PowerupEnd = LocalPlayer.Instance.transform.position.x;
		LocalPlayer.Instance.OnUsedPowerUp -= PowerUpUsed;
		LocalPlayer.Instance.OnUsedPowerUp += PowerUpUsed;
	}

	private void PowerUpUsed(Enums.PowerUpType type)
	{
		_run.PowerupEnd = LocalPlayer.Instance.transform.position.x;
	}

	public void AddJump(float x)
	{
		if (_run.Jumps == null) _run.Jumps = new List<double>();
		_run.Jumps.Add(x);
	}

	public void AddDeathPosition(float x)
	{
		_run.DeathPosition = x;
	}

	/// <summary>The recorded run as a challenge of this version, queued with its score to be posted.</summary>
	public void SaveRunToCache()
	{
		// The login kept from an earlier start has the player's name on its user only.
		Parse.ParseUser user = Parse.ParseUser.CurrentUser;
		_run.Owner = user != null && user.ContainsKey("FBName") ? (string)user["FBName"] : ObmeLorLoginManager.CurrentUsername;
		_run.Score = Interface.Instance.Score;
		_run.Version = BootLoader.VERSION_NUMBER;
		string json = LitJson.JsonMapper.ToJson(_run);
		CachedDataManager.Instance.PendingRuns.Add(new ValraNix.GoatBatchedRequestManager.RunData(_run.Score, json));
		if (LocalDataManager.Instance != null) LocalDataManager.Instance.SyncData();
	}
}
