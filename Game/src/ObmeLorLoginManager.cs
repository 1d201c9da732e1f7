/*
 * Drives Facebook login followed by a backend account login and first-time data setup. Login opens
 * the Facebook flow, and the session-opened event fetches the profile. The profile's name and id
 * are used to log in through UserManager, and success defers SetupNewUser to the next Update.
 * SetupNewUser looks for the user's PlayerData record, then uploads local data for a new user or
 * fetches data for an existing one. ShowLoginOverlayCoroutine keeps the loading overlay up until
 * LoggingIn is cleared or ten seconds pass.
 */
using UnityEngine;
using System.Collections;
using Prime31;
using System.Collections.Generic;
using ValraNix;
using Parse;

public class ObmeLorLoginManager : MonoBehaviour {
	
	public static ObmeLorLoginManager Instance { get; private set; }

	/// <summary>
	/// CurrentUsername holds the Facebook display name once fetched, and is later written to the
	/// Parse user's FBName field.
	/// </summary>
	public static string CurrentUsername = "Null";
	public bool LoggingIn;
	private bool _runUserSetup;

	void OnEnable()
	{
		FacebookManager.sessionOpenedEvent += OnSessionOpened;            //< session opened through auth flows
		FacebookManager.loginFailedEvent += OnLoginFailed;                //< auth flows all failing
	}
	
	void OnDisable()
	{
		FacebookManager.sessionOpenedEvent -= OnSessionOpened;
		FacebookManager.loginFailedEvent -= OnLoginFailed;
	}
	
	
	void Awake()
	{
		Instance = this;
		ValraNixManager.Initialize( GameId.Goat );
		FacebookCombo.init();
		DontDestroyOnLoad(gameObject);
	}

#region Social Login

	public void Login()
	{
		FacebookCombo.login();
		SocialMediaManager.Instance.StartOtherAppFocus();
	}

	public void FetchUserInfo()
	{
		Prime31.Facebook.instance.getMe((text, result) =>
        {
			GetFacebookResults(text, result);
        });
	}

	public void ShowLoginOverlay()
	{
		StartCoroutine(ShowLoginOverlayCoroutine());
	}

	private IEnumerator ShowLoginOverlayCoroutine()
	{
		LoggingIn = true;
		Interface.Instance.ShowLoadingOverlay();

		float timeOut = 10;
		// The loop ends when LoggingIn goes false or timeOut drops below zero, which is a little
		// over ten seconds of frame time.
		while(LoggingIn && timeOut >=0)
		{
			timeOut -= Time.deltaTime;
			yield return null;
		}

		// After the wait, if the game state is Dead, CheckSubmittutorial runs before the overlay
		// hides.
		if(Interface.Instance.CurrentGameState == Enums.GameState.Dead)
		{
			Interface.Instance.CheckSubmittutorial();
		}
		
		Interface.Instance.HideLoadingOverlay();
	}
	
#region Facebook Callbacks

	void OnSessionOpened()
	{
		print("Facebook user logged in");
		
		// The profile fetch is skipped when UserManager already reports a login.
		if(!UserManager.IsLoggedIn)
		{
			FetchUserInfo();
		}


	}
	
	void OnLoginFailed( P31Error error )
	{
		print("Facebook Login failed with error: " + error.message);
		SocialMediaManager.Instance.OtherAppFocus = false;
		LoggingIn = false;
	}

	void GetFacebookResults(string text, FacebookMeResult result)
    {
		if(result == null)
		{
			print("Facebook profile fetch failed with error: " + text);
			SocialMediaManager.Instance.OtherAppFocus = false;
			LoggingIn = false;
			return;
		}
		print("Facebook Name: " + result.name);
		CurrentUsername = result.name;

		// The access token is sent with an expiry 60 days after the local current time.
		UserManager.LoginWithFacebook(result.id, FacebookCombo.getAccessToken(), System.DateTime.Now.AddDays(60), OnParseLoginCompleted, OnParseLoginFailed);	
    }

#endregion

#region Parse Callbacks

	void OnParseLoginCompleted()
	{
		print ("Parse Login Completed");
		print ("UserName: " + ParseUser.CurrentUser.Username);

		SocialMediaManager.Instance.OtherAppFocus = false;
		
		ParseUser user = ParseUser.CurrentUser;
		user["FBName"] = CurrentUsername;
		// SaveAsync is not awaited, so setup continues whatever its outcome.
		user.SaveAsync();

		// The callback only sets this flag; Update then starts SetupNewUser as a coroutine on this
		// behaviour.
		_runUserSetup = true;
	}

	void OnParseLoginFailed()
	{
		print ("Parse Login Failed");
		SocialMediaManager.Instance.OtherAppFocus = false;
		LoggingIn = false;
	}

	void Update()
	{
		if(_runUserSetup)
		{
			_runUserSetup = false;
			StartCoroutine(SetupNewUser());
		}
	}

	IEnumerator SetupNewUser()
	{
		Debug.Log("Setting up User");
		ParseQuery<PlayerData> query = new ParseQuery<PlayerData>().WhereEqualTo("User", ParseUser.CurrentUser);

		var qTask = query.FirstAsync();
		
		while (!qTask.IsCompleted) yield return null;
		
		// Only an ObjectNotFound fault means a new user; any other fault falls to the final
		// failure branch. The ?. handles an inner exception that is not a ParseException.
		if (qTask.IsFaulted && (qTask.Exception.InnerException as ParseException)?.Code == ParseException.ErrorCode.ObjectNotFound) 
		{
			Debug.Log("New User");
			CachedDataManager.Instance.UpdateAllPlayerData();
			LocalDataManager.Instance.SyncData();

			if(Interface.Instance.CurrentGameState != Enums.GameState.Dead)
			{
				// The current level is reloaded unless the game state is Dead.
				Application.LoadLevel(Application.loadedLevel);
			}

			LoggingIn = false;
		}
		else if(!qTask.IsFaulted && qTask.Result != null)
		{
			Debug.Log("Existing User");
			// FetchData is called with true, and LoggingIn is left unchanged in this branch.
			LocalDataManager.Instance.FetchData(true);
			
		}
		else
		{
			Debug.Log("Setting up new user failed");
			LoggingIn = false;
		}
	}

#endregion
#endregion
}
