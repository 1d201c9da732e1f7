using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The game scene's hub: the game state (entering a run raises EventManager.OnStartGame, or OnStartJumpTutorial on
/// the first run), the run's score and the gem wallet with their labels, the blocks on screen, the popups other
/// scripts open, the daily bonus screen and the back key, the end-of-run flow (HandleDeath) and the player's
/// counters and settings that are kept on the device.
/// </summary>
public class Interface : MonoBehaviour
{
	#region Statics

	public static Interface Instance { get; private set; }

	// Counted over the session, so they outlive the scene reload of each new run.
	private static int _numOfRuns;
	private static int _numOfRunsWithoutAd;
	private static int _numOfRunsWithoutVideoAd;

	#endregion

	#region Editor Properties

	public GameObject PopupNoConnectivity;
	public GameObject PopupFBLogin;
	public GameObject PopupPreAd;
	public GameObject PopupCongrats;
	public GameObject PopupContinue;

	/// <summary>The challenge result popup, shown when a replayed challenge's run ends.</summary>
	[SerializeField]
	private GameObject _popupChallengeEnd;

	[SerializeField]
	private UILabel _scoreLabel;
	[SerializeField]
	private UILabel _gemLabel;

	/// <summary>The end-of-run board (score, high score, try again), shown once the death has played out.</summary>
	[SerializeField]
	private GameObject _endOfRun;
	[SerializeField]
	private UILabel _endScoreLabel;
	[SerializeField]
	private UILabel _highScoreLabel;
	/// <summary>Seconds between the death and the end-of-run board.</summary>
	[SerializeField]
	private float _endOfRunDelay = 1f;

	/// <summary>The death photo, taken as the run ends (of the sky colour behind the stock picture if the runner still moves).</summary>
	[SerializeField]
	private Polaroid _polaroid;
	[SerializeField]
	private Color _skyColor = Color.white;

	[SerializeField]
	private GameObject _loadingOverlay;

	/// <summary>The missile warning, shown at the missile's height for _warningTime seconds.</summary>
	[SerializeField]
	private GameObject _warning;
	[SerializeField]
	private float _warningTime = 1f;

	/// <summary>The runner's look: it shows the chosen player skin.</summary>
	[SerializeField]
	private PlayerSkinDisplayer _playerSkin;

	/// <summary>Points the submit-run tutorial at its next button.</summary>
	[SerializeField]
	private GameObject _submitTutorialPointer;

	[SerializeField]
	private int _minimumScoreToPost = 10;

	/// <summary>The daily login bonus screen, shown when the scene starts while today's reward is not collected.</summary>
	[SerializeField]
	private GameObject _dailyReward;

	/// <summary>The exit question, shown by the back key when no popup is left to close.</summary>
	[SerializeField]
	private GameObject _exitGameMenu;

	#endregion

	#region Private Fields

	private Enums.GameState _currentGameState = Enums.GameState.StandBy;
	private List<GameObject> _blocksOnScreen = new List<GameObject>();
	private int _score;
	private float _runStartTime;
	private float _runEndTime;
	private bool _runEnded;

	#endregion

	#region Properties

	/// <summary>
	/// Entering InSession starts the run (OnStartGame: also a continue's return from Dead); entering JumpTutorial
	/// starts the first run as the jump tutorial (OnStartJumpTutorial).
	/// </summary>
	public Enums.GameState CurrentGameState
	{
		get { return _currentGameState; }
		set
		{
			Enums.GameState previous = _currentGameState;
			_currentGameState = value;
			if (previous == value) return;

			if (value == Enums.GameState.InSession || value == Enums.GameState.JumpTutorial)
			{
				if (previous == Enums.GameState.StandBy)
				{
					_runStartTime = Time.time;
					// The power-up taken into the run is one of the player's stock.
					if (UnlockManager.Instance != null && LocalPlayer.Instance != null) UnlockManager.Instance.UsePowerup(LocalPlayer.Instance.CurrentPowerUp);
				}
				_runEnded = false;
			}

			if (value == Enums.GameState.InSession)
			{
				if (EventManager.OnStartGame != null) EventManager.OnStartGame();
			}
			else if (value == Enums.GameState.JumpTutorial)
			{
				if (EventManager.OnStartJumpTutorial != null) EventManager.OnStartJumpTutorial();
			}
		}
	}

	/// <summary>The level blocks the camera sees, in x order (PlatformBlocks adds them as they come into view).</summary>
	public List<GameObject> BlocksOnScreen
	{
		get { return _blocksOnScreen; }
	}

	/// <summary>The points of this run.</summary>
	public int Score
	{
		get { return _score; }
	}

	public int MinimumScoreToPost
	{
		get { return _minimumScoreToPost; }
	}

	/// <summary>The gem wallet: the player data's currency, kept on the device.</summary>
	public int GemScore
	{
		get { return CachedDataManager.Instance.LocalPlayerData.Currency; }
		set
		{
			CachedDataManager.Instance.LocalPlayerData.Currency = value;
			CachedDataManager.Instance.SavePlayerData();
			UpdateGemLabel();
		}
	}

	/// <summary>The gems picked up in this run.</summary>
	public int GemCollectThisRun { get; set; }

	/// <summary>
	/// The runs played on this device, this one included (1: the first run, which is the jump tutorial): the
	/// lifetime count of finished runs when the scene started, plus one.
	/// </summary>
	public int TotalRuns { get; private set; }

	/// <summary>The runs finished in this session.</summary>
	public int NumOfRuns
	{
		get { return _numOfRuns; }
	}

	public int NumOfRunsWithoutAd
	{
		get { return _numOfRunsWithoutAd; }
		set { _numOfRunsWithoutAd = value; }
	}

	public int NumOfRunsWithoutVideoAd
	{
		get { return _numOfRunsWithoutVideoAd; }
		set { _numOfRunsWithoutVideoAd = value; }
	}

	/// <summary>The video ads watched today.</summary>
	public int VideosAdsShownToday
	{
		get { return PlayerPrefs.GetString("VideoAdsDay") == DateTime.Today.ToString("yyyy-MM-dd") ? PlayerPrefs.GetInt("VideoAdsShownToday") : 0; }
		set
		{
			PlayerPrefs.SetString("VideoAdsDay", DateTime.Today.ToString("yyyy-MM-dd"));
			PlayerPrefs.SetInt("VideoAdsShownToday", value);
		}
	}

	/// <summary>The seconds the current (or last) run has lasted.</summary>
	public float SessionTime
	{
		get
		{
			if (_currentGameState == Enums.GameState.StandBy) return 0f;
			return (_runEnded ? _runEndTime : Time.time) - _runStartTime;
		}
	}

	/// <summary>The power suits (bear suits) the player has.</summary>
	public int PowerSuitCount
	{
		get { return ObscuredPrefs.GetInt("PowerSuitCount", 0); }
		set { ObscuredPrefs.SetInt("PowerSuitCount", value); }
	}

	/// <summary>A power suit was put on in this run.</summary>
	public bool UsedPowerSuit { get; set; }

	public bool NetworkReachable
	{
		get { return Application.internetReachability != NetworkReachability.NotReachable; }
	}

	public bool CanShowAds { get; set; }

	/// <summary>An end-of-run banner ad has loaded, or failed to.</summary>
	public bool AdLoaded { get; set; }
	public bool AdError { get; set; }

	/// <summary>The player has bought something: no more waiting for ads.</summary>
	public bool CompletedIAP
	{
		get { return PlayerPrefs.GetInt("CompletedIAP", 0) == 1; }
		set { PlayerPrefs.SetInt("CompletedIAP", value ? 1 : 0); }
	}

	public bool VibrateOn
	{
		get { return PlayerPrefs.GetInt("VibrateOn", 1) == 1; }
		set { PlayerPrefs.SetInt("VibrateOn", value ? 1 : 0); }
	}

	public bool ClickedRateButton
	{
		get { return PlayerPrefs.GetInt("ClickedRate", 0) == 1; }
		set { PlayerPrefs.SetInt("ClickedRate", value ? 1 : 0); }
	}

	/// <summary>The days in a row the game has been played (1: today only).</summary>
	public int ConsecutiveDaysPlayed
	{
		get { return PlayerPrefs.GetInt("ConsecutiveDaysPlayed", 1); }
		set { PlayerPrefs.SetInt("ConsecutiveDaysPlayed", value); }
	}

	/// <summary>The day of the year the current week of daily rewards began.</summary>
	public int StartDate
	{
		get { return PlayerPrefs.GetInt("StartDate", DateTime.Today.DayOfYear); }
		set { PlayerPrefs.SetInt("StartDate", value); }
	}

	/// <summary>Today's daily reward has been collected.</summary>
	public bool CollectedDailyReward
	{
		get { return PlayerPrefs.GetInt("CollectedDailyReward", 0) == 1; }
		set { PlayerPrefs.SetInt("CollectedDailyReward", value ? 1 : 0); }
	}

	/// <summary>The unlockable ID of this week's day-5 power-up prize ("" until one is drawn).</summary>
	public string CurrentRewardPowerup
	{
		get { return PlayerPrefs.GetString("CurrentRewardPowerup", string.Empty); }
		set { PlayerPrefs.SetString("CurrentRewardPowerup", value ?? string.Empty); }
	}

	/// <summary>When the last free run post was made (DateTime ticks).</summary>
	public long LastFreeRunPost
	{
		get
		{
			long ticks;
			return long.TryParse(PlayerPrefs.GetString("LastFreeRunPost", "0"), out ticks) ? ticks : 0;
		}
		set { PlayerPrefs.SetString("LastFreeRunPost", value.ToString()); }
	}

	/// <summary>The submit-run tutorial has not been played through yet.</summary>
	public bool ShowSubmitTutorial
	{
		get { return PlayerPrefs.GetInt("ShowSubmitTutorial", 1) == 1; }
		set { PlayerPrefs.SetInt("ShowSubmitTutorial", value ? 1 : 0); }
	}

	#endregion

	#region Unity Methods

	private void Awake()
	{
		Instance = this;
		CanShowAds = true;
		TotalRuns = (LifetimeStatsManager.MyStats != null ? LifetimeStatsManager.MyStats.TotalRuns : 0) + 1;
		CountConsecutiveDays();
	}

	private void OnEnable()
	{
		EventManager.OnPlayerSkinChange += ShowPlayerSkin;
		EventManager.OnAdvanceSubmitTutorial += AdvanceSubmitTutorial;
		EventManager.OnEndSubmitTutorial += EndSubmitTutorial;
	}

	private void OnDisable()
	{
		EventManager.OnPlayerSkinChange -= ShowPlayerSkin;
		EventManager.OnAdvanceSubmitTutorial -= AdvanceSubmitTutorial;
		EventManager.OnEndSubmitTutorial -= EndSubmitTutorial;
	}

	private void Start()
	{
		if (_endOfRun != null) _endOfRun.SetActive(false);
		if (_loadingOverlay != null) _loadingOverlay.SetActive(false);
		if (_warning != null) _warning.SetActive(false);
		if (UnlockManager.Instance != null) ShowPlayerSkin(UnlockManager.Instance.CurrentPlayerSkin, UnlockManager.Instance.CurrentLevelSkin);
		UpdateScoreLabel();
		UpdateGemLabel();
		if (_dailyReward != null && !CollectedDailyReward)
		{
			Instantiate(_dailyReward, new Vector3(-50.5f, 0f, 0f), Quaternion.identity);
		}
	}

	/// <summary>The back key closes the top popup; with none left it asks whether to leave the game.</summary>
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && !UIPopup.TryClosePopup() && !UIExitGameMenu.IsActive && _exitGameMenu != null)
		{
			Instantiate(_exitGameMenu, new Vector3(-50.5f, 0f, 0f), Quaternion.identity);
		}
	}

	#endregion

	#region Public Methods

	public void AddBlock(GameObject block)
	{
		_blocksOnScreen.Add(block);
	}

	public void AwardPoint()
	{
		_score++;
		UpdateScoreLabel();
	}

	/// <summary>
	/// The end of a run, started by the local player's death: the run is counted and its score kept, then the
	/// end-of-run board (or a challenge's result) shows.
	/// </summary>
	public IEnumerator HandleDeath()
	{
		CurrentGameState = Enums.GameState.Dead;
		_runEndTime = Time.time;
		_runEnded = true;

		_numOfRuns++;
		_numOfRunsWithoutAd++;
		_numOfRunsWithoutVideoAd++;

		if (LifetimeStatsManager.MyStats != null)
		{
			LifetimeStatsManager.MyStats.TotalRuns++;
			LifetimeStatsManager.MyStats.TotalScore += _score;
		}

		GoatPlayerData data = CachedDataManager.Instance.LocalPlayerData;
		if (_score > data.HighScore)
		{
			data.HighScore = _score;
			CachedDataManager.Instance.SavePlayerData();
		}

		if (VibrateOn) Handheld.Vibrate();

		if (_polaroid != null)
		{
			yield return StartCoroutine(_polaroid.TakePhoto(_skyColor));
		}

		yield return new WaitForSeconds(_endOfRunDelay);

		if (_polaroid != null) _polaroid.ApplyPhoto();

		if (_endOfRun != null)
		{
			_endOfRun.SetActive(true);
			if (_endScoreLabel != null) _endScoreLabel.text = _score.ToString();
			if (_highScoreLabel != null) _highScoreLabel.text = data.HighScore.ToString();
		}

		if (ReplayManager.Instance != null && ReplayManager.Instance.Mode == ReplayMode.Play && _popupChallengeEnd != null)
		{
			Instantiate(_popupChallengeEnd, new Vector3(-50.5f, 0f, 0f), Quaternion.identity);
		}

		if (CanShowAds && !CompletedIAP && NetworkReachable && ObmeLorAdManager.Instance != null)
		{
			ObmeLorAdManager.Instance.ShowPostGameBanner();
		}
	}

	/// <summary>Shows the missile warning at the given height.</summary>
	public void ShowWarning(float y)
	{
		if (_warning == null) return;
		Vector3 position = _warning.transform.position;
		_warning.transform.position = new Vector3(position.x, y, position.z);
		_warning.SetActive(true);
		CancelInvoke("HideWarning");
		Invoke("HideWarning", _warningTime);
	}

	public void ShowLoadingOverlay()
	{
		if (_loadingOverlay != null) _loadingOverlay.SetActive(true);
	}

	public void HideLoadingOverlay()
	{
		if (_loadingOverlay != null) _loadingOverlay.SetActive(false);
	}

	/// <summary>Waits, under the loading overlay, while another app (a store, a sign-in) has the focus.</summary>
	public IEnumerator WaitForFocus()
	{
		ShowLoadingOverlay();
		yield return null;
		while (SocialMediaManager.Instance.OtherAppFocus)
		{
			yield return null;
		}
		HideLoadingOverlay();
	}

	/// <summary>After a login at the end of a run, a player who has not done the submit-run tutorial starts it.</summary>
	public void CheckSubmittutorial()
	{
		if (ShowSubmitTutorial && CurrentGameState == Enums.GameState.Dead)
		{
			CurrentGameState = Enums.GameState.SubmitRunTutorial;
		}
	}

	/// <summary>The render queue drawn last among the scene's renderers.</summary>
	public int GetHighestRenderQueue()
	{
		int highest = 0;
		foreach (Renderer r in FindObjectsOfType<Renderer>())
		{
			if (r.sharedMaterial != null && r.sharedMaterial.renderQueue > highest) highest = r.sharedMaterial.renderQueue;
		}
		return highest;
	}

	#endregion

	#region Private Methods

	private void HideWarning()
	{
		if (_warning != null) _warning.SetActive(false);
	}

	private void UpdateScoreLabel()
	{
		if (_scoreLabel != null) _scoreLabel.text = _score.ToString();
	}

	private void UpdateGemLabel()
	{
		if (_gemLabel != null && CachedDataManager.Instance != null) _gemLabel.text = GemScore.ToString();
	}

	private void ShowPlayerSkin(Enums.PlayerSkinType skin, Enums.LevelSkinType level)
	{
		if (_playerSkin != null) _playerSkin.DisplayNewSkin(skin, level);
	}

	/// <summary>
	/// In the submit-run tutorial, points at its next button and locks the buttons it is not about. A button that is
	/// not shown (a score too low to post hides the post buttons) leads nowhere, so nothing is locked then.
	/// </summary>
	private void AdvanceSubmitTutorial(GameObject target, UIButton[] locked, GameObject unused)
	{
		if (CurrentGameState != Enums.GameState.SubmitRunTutorial || (target != null && !target.activeInHierarchy)) return;
		if (_submitTutorialPointer != null && target != null)
		{
			_submitTutorialPointer.SetActive(true);
			_submitTutorialPointer.transform.position = target.transform.position;
		}
		if (locked != null)
		{
			foreach (UIButton button in locked)
			{
				if (button != null) button.enabled = false;
			}
		}
	}

	private void EndSubmitTutorial()
	{
		ShowSubmitTutorial = false;
		if (_submitTutorialPointer != null) _submitTutorialPointer.SetActive(false);
		if (CurrentGameState == Enums.GameState.SubmitRunTutorial) CurrentGameState = Enums.GameState.Dead;
	}

	/// <summary>
	/// Counts the days played in a row, once a day: a day after the last one adds a day, a longer gap starts
	/// again at 1. A new day's reward is not collected yet.
	/// </summary>
	private void CountConsecutiveDays()
	{
		DateTime today = DateTime.Today;
		string last = PlayerPrefs.GetString("LastDayPlayed", string.Empty);
		DateTime lastDay;
		if (last == today.ToString("yyyy-MM-dd")) return;
		if (DateTime.TryParse(last, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out lastDay) && lastDay == today.AddDays(-1))
		{
			ConsecutiveDaysPlayed = ConsecutiveDaysPlayed + 1;
		}
		else
		{
			ConsecutiveDaysPlayed = 1;
		}
		CollectedDailyReward = false;
		PlayerPrefs.SetString("LastDayPlayed", today.ToString("yyyy-MM-dd"));
	}

	#endregion
}
