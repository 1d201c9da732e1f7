using System;
using UnityEngine;

/// <summary>
/// Replays a challenge while the replay mode is Play: its ghost runs beside the player on the same level (the
/// challenge's seed), jumps at the challenge's jumps and stops where its run ended. Beating its score wins the
/// challenge; a top challenge pays a gem reward once.
/// </summary>
public class ReplayPlayer : MonoBehaviour
{
	private const string REWARDED_KEY = "RewardedChallenges";

	public static ReplayPlayer Instance { get; private set; }

	[SerializeField]
	private GameObject _ghostPrefab;

	/// <summary>The gems for beating a top challenge.</summary>
	[SerializeField]
	private int _rewardAmount = 100;

	private GhostPlayer _ghost;
	private int _nextJump;
	private bool _running;

	public GoatChallenge CurrentChallenge { get; private set; }

	/// <summary>This run has scored more than the challenge.</summary>
	public bool BeatChallenge { get; private set; }

	/// <summary>The challenge is one of the top challenges.</summary>
	public bool Top100 { get; private set; }

	/// <summary>The reward for beating the challenge: none once it has been paid for this challenge.</summary>
	public int RewardAmount
	{
		get { return CurrentChallenge == null || IsRewarded(CurrentChallenge.ID) ? 0 : _rewardAmount; }
	}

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

	/// <summary>Sets up the challenge to race: its ghost takes its place beside the player.</summary>
	public void SetRunData(GoatChallenge challenge)
	{
		Clear();
		CurrentChallenge = challenge;
		BeatChallenge = false;
		Top100 = false;
		foreach (GoatChallenge top in CachedDataManager.Instance.LocalTopLeaderboards)
		{
			if (top.ID == challenge.ID) Top100 = true;
		}

		GameObject ghost = Instantiate(_ghostPrefab, LocalPlayer.Instance.transform.position, Quaternion.identity);
		_ghost = ghost.GetComponent<GhostPlayer>();
		_ghost.Init(Parse(challenge.Skin, Enums.PlayerSkinType.Classic), Parse(challenge.Level, Enums.LevelSkinType.Classic), Parse(challenge.Powerup, Enums.PowerUpType.None));
	}

	/// <summary>Drops the challenge (and its ghost).</summary>
	public void Clear()
	{
		if (_ghost != null) Destroy(_ghost.gameObject);
		_ghost = null;
		CurrentChallenge = null;
		BeatChallenge = false;
		Top100 = false;
		_running = false;
	}

	public void Pause()
	{
		if (_ghost != null && !_ghost.IsDead) Stop();
	}

	public void UnPause()
	{
		if (_ghost != null && IsBeforeDeathPosition()) _ghost.UnPauseGhost();
	}

	public void AddChallengeToRewarded()
	{
		if (CurrentChallenge == null || IsRewarded(CurrentChallenge.ID)) return;
		PlayerPrefs.SetString(REWARDED_KEY, PlayerPrefs.GetString(REWARDED_KEY, string.Empty) + CurrentChallenge.ID + ";");
	}

	private bool IsRewarded(string id)
	{
		return id != null && Array.IndexOf(PlayerPrefs.GetString(REWARDED_KEY, string.Empty).Split(';'), id) >= 0;
	}

	/// <summary>The run rebuilds the challenge's level (a continue's return to the run goes on with it).</summary>
	private void BeginRun()
	{
		if (CurrentChallenge == null || ReplayManager.Instance == null || ReplayManager.Instance.Mode != ReplayMode.Play || _running) return;
		_running = true;
		_nextJump = 0;
		RandomGenerator.Instance.Seed = CurrentChallenge.Seed;
	}

	private void FixedUpdate()
	{
		if (!_running || _ghost == null) return;

		if (!BeatChallenge && Interface.Instance.Score > CurrentChallenge.Score) BeatChallenge = true;

		if (_ghost.IsDead) return;
		float x = _ghost.transform.position.x;
		if (!IsBeforeDeathPosition())
		{
			Stop();
			return;
		}
		while (CurrentChallenge.Jumps != null && _nextJump < CurrentChallenge.Jumps.Count && CurrentChallenge.Jumps[_nextJump] <= x)
		{
			_ghost.DoTheJump();
			_nextJump++;
		}
	}

	/// <summary>Stops the ghost where it is (its velocity is kept for UnPause).</summary>
	private void Stop()
	{
		_ghost.PauseGhost();
		_ghost.rigidbody2D.velocity = Vector2.zero;
	}

	private bool IsBeforeDeathPosition()
	{
		return CurrentChallenge == null || _ghost.transform.position.x < CurrentChallenge.DeathPosition;
	}

	private static T Parse<T>(string name, T fallback) where T : struct
	{
		T value;
		return !string.IsNullOrEmpty(name) && Enum.TryParse(name, out value) ? value : fallback;
	}
}
