/*
 * Runs the popup that posts the player's run as a flag record, paid with gems, with a video ad, or
 * free when the last free post was over 48 hours ago or the submit-run tutorial is active. Awake
 * picks the layout, and the click handlers lead into PostRecord. PostRecord makes sure a Parse
 * user or valid Facebook session exists, through WaitForLogin if needed, before WaitForPost saves
 * the run, fires OnSuccessfulPost and swaps the popup for a follow-up prefab. Gems are charged up
 * front and _paidWithGems lets RefundGems return them exactly once if posting never happens.
 */
using UnityEngine;
using System;
using System.Collections;
using Parse;

public class UIFlagRecordPopup : MonoBehaviour {

	[SerializeField] private int _gemCost = 100;

	[SerializeField] private UILabel _statusMessage;

	[SerializeField] private GameObject _buyWithGems;
	[SerializeField] private GameObject _buyWithVideo;

	[SerializeField] private GameObject _congratsPrefab;
	[SerializeField] private GameObject _instructionsPrefab;

	[SerializeField] private UIButton _exitButtonCollider;
	[SerializeField] private UIButton _backgroundCollider;

	private bool _isFlagFree;
	private bool _paidWithGems;

	public Action OnSuccessfulPost;

	void Awake () {
		// LastFreeRunPost holds DateTime ticks, so a stored 0 becomes year 1 and the elapsed hours
		// are huge, making the first post free; a post 50 hours ago also gives free, 30 hours does
		// not.
		DateTime lastFree = new DateTime(Interface.Instance.LastFreeRunPost);
		TimeSpan hours = DateTime.Now.Subtract(lastFree);

		if(hours.TotalHours > 48 || Interface.Instance.CurrentGameState == Enums.GameState.SubmitRunTutorial) {

			_isFlagFree = true;


			_buyWithGems.GetComponentInChildren<UILabel>().text = Language.Get(Enums.TextKeys.FLAG_POPUP_FREE.ToString());
			// Anchors are cleared so the x = 0 position set next sticks, centring the lone free
			// button once the video button is hidden.
			_buyWithGems.GetComponent<UISprite>().leftAnchor.target = null;
			_buyWithGems.GetComponent<UISprite>().rightAnchor.target = null;
			_buyWithGems.transform.position = new Vector3(0f, _buyWithGems.transform.position.y, _buyWithGems.transform.position.z);
			_buyWithVideo.SetActive(false);
		}

		// Runs after the free check, so a score below the minimum hides both buttons even when the
		// post would be free.
		if(Interface.Instance.Score < Interface.Instance.MinimumScoreToPost) {
			string message = Language.Get(Enums.TextKeys.FLAG_POPUP_ERROR_SCORE.ToString());

			_statusMessage.enabled = true;
			_statusMessage.text = message;

			_buyWithGems.SetActive(false);
			_buyWithVideo.SetActive(false);
		}
	}

	void Start() {
		if(Interface.Instance.ShowSubmitTutorial) {
			EventManager.OnAdvanceSubmitTutorial(_buyWithGems, new UIButton[]{_buyWithVideo.GetComponent<UIButton>(), _exitButtonCollider, _backgroundCollider}, null);
		}
	}


	public void ClickBuyWithGems() {
		// Gems are spent before posting; going offline or a cancelled login gives them back, as
		// nothing is posted then.
		if(!_isFlagFree && Interface.Instance.GemScore < _gemCost) {
			_statusMessage.enabled = true;
			_statusMessage.text = Language.Get(Enums.TextKeys.FLAG_POPUP_ERROR_GEMS.ToString());
		} else {
			if(!_isFlagFree) {
				Interface.Instance.GemScore -= _gemCost;
				_paidWithGems = true;
			}

			PostRecord();			
		}
	}
		
	public void ClickBuyWithVideo() {
		StartCoroutine(BuyWithVideo());
	}
		
	private IEnumerator BuyWithVideo () {
		// Nothing happens while another app has focus.
		if(!SocialMediaManager.Instance.OtherAppFocus) {
			
			if (Interface.Instance.NetworkReachable) {

				ObmeLorAdManager.Instance.ShowNativeXAd(Enums.AdLocation.FlagRecordVideo.ToString());

				// Polls every frame and posts only once the ad manager reports no ad playing.
				while(ObmeLorAdManager.Instance.PlayingAd) {
					yield return null;
				}

				PostRecord();
			} else {
				Instantiate(Interface.Instance.PopupNoConnectivity, new Vector3(-50.5f, 0f, 0f), Quaternion.identity);
			}
		}
	}

	private void PostRecord() {
		if(Interface.Instance.NetworkReachable) {			
			_statusMessage.enabled = true;
			_statusMessage.text = Language.Get(Enums.TextKeys.FLAG_POPUP_POSTING.ToString());

			// Without a Parse user, a valid Facebook session only needs its user info fetched,
			// otherwise a full login starts; both then wait in WaitForLogin.
			if(ParseUser.CurrentUser == null) {
				if(FacebookCombo.isSessionValid()) {
					ObmeLorLoginManager.Instance.FetchUserInfo();
					StartCoroutine(WaitForLogin());
				} else {
					ObmeLorLoginManager.Instance.Login();
					StartCoroutine(WaitForLogin());
				}
			} else {			
				StartCoroutine(WaitForPost());
			}
		} else {
			RefundGems();
			Instantiate(Interface.Instance.PopupNoConnectivity, new Vector3(-50.5f, 0f, 0f), Quaternion.identity);
		}
	}

	private void RefundGems() {
		// The flag makes repeated calls harmless: the cost goes back at most once per charge.
		if(_paidWithGems) {
			Interface.Instance.GemScore += _gemCost;
			_paidWithGems = false;
		}
	}

	private IEnumerator WaitForLogin() {		
		// Skips one frame before reading the focus flag, then waits for as long as another app
		// holds focus.
		yield return null;

		while(SocialMediaManager.Instance.OtherAppFocus) {
			yield return null;
		}

		// Either a Parse user or a valid Facebook session counts as logged in; anything else is
		// treated as a cancelled login.
		if(ParseUser.CurrentUser != null || FacebookCombo.isSessionValid()) {	
			StartCoroutine(WaitForPost());
		} else {
			RefundGems();
			FlurryCombo.Instance.LogEvent("Facebook_Login_Cancelled");
			UpsightManager.CustomEvent("Cancelled", "Social_Media", null, "Facebook", "Login");
		}
	}

	private IEnumerator WaitForPost() {
		ReplayRecorder.Instance.SaveRunToCache();	

		//Need at least one frame to pass for the challenge to post in cache
		yield return null;

		if(OnSuccessfulPost != null) {
			OnSuccessfulPost();
		}

		// Unity defers destruction to the end of the frame, so the rest of this coroutine still
		// runs.
		DestroyObject(this.gameObject);

		if(Interface.Instance.ShowSubmitTutorial) {
			Instantiate(_instructionsPrefab, new Vector3(-50.5f, 0f, 0f), Quaternion.identity);
		} else {
			Instantiate(_congratsPrefab, new Vector3(-50.5f, 0f, 0f), Quaternion.identity);
		}

		// Only a free post restarts the 48-hour window checked in Awake; paid posts leave it
		// alone.
		if(_isFlagFree) {
			Interface.Instance.LastFreeRunPost = DateTime.Now.Ticks;
		}
	}
}
