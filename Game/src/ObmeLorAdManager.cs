/*
 * Wraps the ad services: NativeX placements for reward videos, the end-of-run ad and the offer
 * wall, plus an AdMob banner after a game. InitializeNativeX starts the SDK, and its
 * initialization event triggers an offer-wall fetch. The load, no-load and action-completed events
 * then update the ready flags, PlayingAd and the loading overlay. ShowNativeXAd marks an ad as
 * playing and shows the overlay, and the completion or failure callbacks undo both. Currency that
 * NativeX transfers is credited to the gem score.
 */
using UnityEngine;
using Prime31;

public class ObmeLorAdManager : MonoBehaviour {

    public static ObmeLorAdManager Instance;

	/// <summary>
	/// PlayingAd is true from ShowPreAdPopup or ShowNativeXAd until a NativeX load-failure or
	/// action-completed callback resets it.
	/// </summary>
	public bool PlayingAd { get; set; }

	const string NATIVEX_ANDROID_ID = "YOUR_NATIVEX_ANDROID_APP_ID";
	const string NATIVEX_IOS_ID = "YOUR_NATIVEX_IOS_APP_ID";
	public const string NATIVEX_PLACEMENT_ENDRUN_VIDEO = "EndRunVideo";
	public const string NATIVEX_PLACEMENT_ENDRUN_FFA = "EndRunFAA";
	public const string NATIVEX_PLACEMENT_OFFERWALL = "Store Open";
	public const string NATIVEX_PLACEMENT_FLAG_RECORD_VIDEO = "FlagRecordVideo";
	public const string NATIVEX_PLACEMENT_CONTINUE_VIDEO = "ContinueVideo";

	private const string IMOBILE_IOS_PUBLISHER_ID = "YOUR_IMOBILE_PUBLISHER_ID";
	private const string IMOBILE_IOS_MEDIA_ID = "YOUR_IMOBILE_MEDIA_ID";
	private const string IMOBILE_IOS_POST_GAME_BANNER_ID = "YOUR_IMOBILE_BANNER_ID";
	private const string IMOBILE_IOS_INTERSTITIAL_ID = "YOUR_IMOBILE_INTERSTITIAL_ID";

	
	private const string _iOSAdmobID = "YOUR_IOS_ADMOB_UNIT_ID";
	private const string _androidAdmobID = "YOUR_ANDROID_ADMOB_UNIT_ID";
	
	/// <summary>
	/// VideoAdReady is set only when the end-run video placement loads, and cleared when it fails
	/// to load or has been watched. It gates ShowPreAdPopup.
	/// </summary>
	private bool VideoAdReady;
	public bool OfferWallEnabled {get; set; }
	public bool NavtiveXInitialized {get; set; }
	
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		Instance = this;
		PlayingAd = false;
		VideoAdReady = false;
		OfferWallEnabled = false;
	}
	
	void OnEnable()
	{
		// Each subscription is paired with a removal in OnDisable, so disabling and re-enabling
		// never adds a handler twice.
		NativeXHandler.e_didSDKinitialize += NativeXInitialized;
		NativeXHandler.e_balanceTransfered += NativeXBalanceTransfered;
		NativeXHandler.e_didAdLoad += onNativeXAdLoaded;
		NativeXHandler.e_actionCompleted += onNativeXActionCompleted;
		NativeXHandler.e_noAdLoaded += onNativeXAdNotLoaded;
	}
	
	void OnDisable()
	{
		NativeXHandler.e_didSDKinitialize -= NativeXInitialized;
		NativeXHandler.e_balanceTransfered -= NativeXBalanceTransfered;
		NativeXHandler.e_didAdLoad -= onNativeXAdLoaded;
		NativeXHandler.e_actionCompleted -= onNativeXActionCompleted;
		NativeXHandler.e_noAdLoaded -= onNativeXAdNotLoaded;
	}


	void NativeXInitialized(bool success)
	{
		Debug.Log("NativeX Initialized?: " + success);
		NavtiveXInitialized = success;

		if(success)
		{
			// Only a successful start prefetches the offer wall; its load event later sets
			// OfferWallEnabled.
			FetchNativeXAd(NATIVEX_PLACEMENT_OFFERWALL);
		}
	}

	public void InitializeNativeX()
	{
		var androidOptions = new NativeXAndroid(NATIVEX_ANDROID_ID, null);
		var iosOptions = new NativeXiOS(NATIVEX_IOS_ID, null);

		NativeXCore.initialization(androidOptions, iosOptions);
	}


	public void ShowInterstitialAd()
	{
	}

	void NativeXBalanceTransfered(NativeXCurrencyData balances)
	{
		string externalCurrencyId = "none";
		int amount = 0;

		// Each balance entry is handled on its own. Only the "gems" currency id is credited, with
		// its amount cast to int. Other ids are logged and skipped while the loop continues.
		foreach(var balance in balances.balances)
		{
			externalCurrencyId = balance.ExternalCurrencyId;
			amount = (int)balance.Amount;

			if( externalCurrencyId == "gems" )
			{
				Debug.Log("NativeX: Awarding " + amount);
				Interface.Instance.GemScore += amount;
			}
			else
			{	
				Debug.LogError("NativeX: Currency type "+ externalCurrencyId + " not recognized, aborting");
			}
		}
			
	}
	
	
	public void ShowPreAdPopup()
	{
		// When no video is ready, nothing happens and PlayingAd stays unchanged.
		if(VideoAdReady)
		{
			PlayingAd = true;
			Instantiate(Interface.Instance.PopupPreAd, new Vector3(-50.5f,0,0),Quaternion.identity);
		}
	}

	public void FetchNativeXAd(string placement)
	{
		NativeXCore.fetchAd(placement);
	}

	public void ShowNativeXAd(string placement)
	{
		Debug.Log("NativeX: Showing Ad: " + placement);
		SocialMediaManager.Instance.StartOtherAppFocus();
		Interface.Instance.ShowLoadingOverlay();
		PlayingAd = true;
		NativeXCore.showAd(placement);
	}
	
	void onNativeXAdLoaded(string adName)
	{
		Debug.Log("NativeX:Ad loaded: " + adName);

		//Keep reference of the video ad for loaded state
		switch(adName)
		{
			case NATIVEX_PLACEMENT_ENDRUN_VIDEO:
				VideoAdReady = true;
				break;
			case NATIVEX_PLACEMENT_OFFERWALL:
				OfferWallEnabled = true;
				break;
		}

		// The overlay is hidden for every loaded placement, including ones the switch ignores.
		Interface.Instance.HideLoadingOverlay();
	}
	
	private void onNativeXAdNotLoaded(string adName) 
	{
		Debug.Log("NativeX: Ad failed to load: " + adName);
		// A failed load clears the same flags as a completed action, so a show whose ad fails to
		// load ends the same way.
		SocialMediaManager.Instance.OtherAppFocus = false;
		PlayingAd = false;
		
		switch(adName)
		{
		case NATIVEX_PLACEMENT_ENDRUN_VIDEO: 
				VideoAdReady = false;
				break;
		case NATIVEX_PLACEMENT_OFFERWALL:
				OfferWallEnabled = false;
				break;
		}

		Interface.Instance.HideLoadingOverlay();

	}
	
	private void onNativeXActionCompleted(string adName) 
	{
		Debug.Log("NativeX: Ad action has completed: " + adName);
		SocialMediaManager.Instance.OtherAppFocus = false;
		PlayingAd = false;
		
		switch(adName)
		{
		case NATIVEX_PLACEMENT_ENDRUN_VIDEO: 
		{
			Instantiate(Interface.Instance.PopupCongrats, new Vector3(-50.5f,0,0),Quaternion.identity);
			// Watching the end-run video counts toward the daily total and resets the
			// runs-without-video count to 0. The congrats popup uses the same position as the
			// pre-ad popup. The video must load again before ShowPreAdPopup shows anything.
			Interface.Instance.VideosAdsShownToday ++;
			Interface.Instance.NumOfRunsWithoutVideoAd = 0;
			VideoAdReady = false;
		}
			break;
		case NATIVEX_PLACEMENT_ENDRUN_FFA:
			Interface.Instance.NumOfRunsWithoutAd = 0;
			break;
		}
		
		Interface.Instance.HideLoadingOverlay();
	}
	
	public void ShowPostGameBanner()
	{
			// Creates a bottom-centre smart landscape banner, passing the unit IDs for both
			// platforms. HidePostGameBanner destroys it.
			AdMob.createBanner(_iOSAdmobID, _androidAdmobID, 
			                   AdMobBanner.SmartBannerLandscape, 
			                   AdMobLocation.BottomCenter);
	}
	
	public void HidePostGameBanner()
	{
			AdMob.destroyBanner();
	}
}
