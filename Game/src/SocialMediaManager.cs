using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Persistent singleton over the social services: Twitter (login, posting the death photo), the game service
/// (sign-in, leaderboard, achievements), and whether another app (a store, a sign-in, an ad) has the focus.
/// </summary>
public class SocialMediaManager : MonoBehaviour
{
	private const string TWITTER_CONSUMER_KEY = "YOUR_TWITTER_CONSUMER_KEY";
	private const string TWITTER_CONSUMER_SECRET = "YOUR_TWITTER_CONSUMER_SECRET";
	private const string SCREENSHOT_FILE = "ScreenShot.png";

	public static SocialMediaManager Instance { get; private set; }

	/// <summary>Another app has the focus; it is given back when the app regains focus or the flow reports back.</summary>
	public bool OtherAppFocus { get; set; }

	/// <summary>The leaderboard may be sent this run's score.</summary>
	public bool LeaderboardLoaded { get; set; }

	public string DebugMsg { get; set; }

	/// <summary>The game-service player ("" until signed in): per-player settings are kept under this prefix.</summary>
	public string UserID { get; private set; }

	/// <summary>The achievements unlocked (so far) on this device.</summary>
	private readonly HashSet<Achievement> _unlocked = new HashSet<Achievement>();

	private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
		DebugMsg = string.Empty;
		UserID = string.Empty;
		TwitterCombo.init(TWITTER_CONSUMER_KEY, TWITTER_CONSUMER_SECRET);
	}

	private void OnEnable()
	{
		PlayGameServices.authenticationSucceededEvent += GPGAuthenticationSucceeded;
		PlayGameServices.authenticationFailedEvent += GPGAuthenticationFailed;
	}

	private void OnDisable()
	{
		PlayGameServices.authenticationSucceededEvent -= GPGAuthenticationSucceeded;
		PlayGameServices.authenticationFailedEvent -= GPGAuthenticationFailed;
	}

	private void OnApplicationFocus(bool focus)
	{
		if (focus) OtherAppFocus = false;
	}

	public void StartOtherAppFocus()
	{
		OtherAppFocus = true;
	}

	/// <summary>Where the death photo (Polaroid) is kept.</summary>
	public string ScreenShotName()
	{
		return Path.Combine(Application.persistentDataPath, SCREENSHOT_FILE);
	}

	#region Twitter

	public void TWTLogin()
	{
		StartOtherAppFocus();
		TwitterCombo.showLoginDialog();
	}

	/// <summary>Posts the death photo with the run's score.</summary>
	public IEnumerator TWTPostPicture()
	{
		StartOtherAppFocus();
		yield return null;
		TwitterCombo.postStatusUpdate(Interface.Instance.Score.ToString(), ScreenShotName());
	}

	public void TWTLoginSucceededCallback(string user)
	{
		DebugMsg += "Twitter login succeeded: " + user + "\n";
		OtherAppFocus = false;
	}

	public void TWTLoginFailedCallback(string error)
	{
		DebugMsg += "Twitter login failed: " + error + "\n";
		OtherAppFocus = false;
	}

	public void TWTRequestSucceededCallback(object result)
	{
		DebugMsg += "Twitter request succeeded\n";
		OtherAppFocus = false;
	}

	public void TWTRequestFailedCallback(string error)
	{
		DebugMsg += "Twitter request failed: " + error + "\n";
		OtherAppFocus = false;
	}

	#endregion

	#region Game service

	/// <summary>Opens the sign-in; the focus is the sign-in's until it reports back.</summary>
	public void GPGAuthenticate()
	{
		StartOtherAppFocus();
		PlayGameServices.authenticate();
	}

	public void GPGShowLeaderboard(string leaderboardId, GPGLeaderboardTimeScope timeScope)
	{
		PlayGameServices.showLeaderboard(leaderboardId, timeScope);
	}

	public void GPGShowAchievements()
	{
		PlayGameServices.showAchievements();
	}

	private void GPGAuthenticationSucceeded(string playerId)
	{
		UserID = playerId;
		OtherAppFocus = false;
	}

	private void GPGAuthenticationFailed(string error)
	{
		DebugMsg += "Game service sign-in failed: " + error + "\n";
		OtherAppFocus = false;
	}

	/// <summary>Unlocks an achievement once; the game service hears of it while the player is signed in.</summary>
	public void UnlockAchievement(Achievement achievement, bool showsCompletionNotification = true, bool logEvent = true)
	{
		if (!_unlocked.Add(achievement)) return;
		if (logEvent) Debug.Log("Achievement unlocked: " + achievement);
		if (PlayGameServices.isSignedIn()) PlayGameServices.unlockAchievement(achievement.ToString(), showsCompletionNotification);
	}

	/// <summary>Adds steps to an incremental achievement (percent: how far along it is).</summary>
	public void IncrementAchievement(Achievement achievement, int steps, float percent)
	{
		if (_unlocked.Contains(achievement)) return;
		if (PlayGameServices.isSignedIn()) PlayGameServices.incrementAchievement(achievement.ToString(), steps);
	}

	/// <summary>No achievement is given for a number of gems: there is none of that kind.</summary>
	public void CheckForGemCollectAchievement(int totalGems)
	{
	}

	/// <summary>No achievement is given for a way of dying: there is none of that kind.</summary>
	public void CheckForDeathTypeAchievement(DeathType type)
	{
	}

	#endregion
}
