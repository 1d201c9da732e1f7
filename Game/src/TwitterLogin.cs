/*
 * Drives a social login button, which swaps itself for the logged-in button when already logged in
 * with network access. Otherwise, while enabled, it hooks the manager's login and request events
 * to the social media manager's callbacks. A click starts login and waits until focus returns from
 * the other app before checking the result. A cancelled login is logged to analytics.
 */
using UnityEngine;
using System.Collections;

public class TwitterLogin : MonoBehaviour
{
	#region Constants
	
	private const string JAPANESE_SPRITE_NAME = "twiiter_connect_buttonJAP";
	
	#endregion

	#region Editor Properties

	[SerializeField]
	private GameObject _loggedInButton;

	[SerializeField]
	private UISprite _twitterConnectSprite;

	[SerializeField]
	private UIButton _twitterConnectButton;
	
	#endregion

	#region Unity Methods

	private void Awake()
	{

	}

	private void OnEnable()
	{
		if (TwitterCombo.isLoggedIn() && Interface.Instance.NetworkReachable)
		{
			_loggedInButton.SetActive(true);
			// Deactivating here triggers OnDisable, which removes handlers never added on this
			// path; removing a delegate that is not subscribed does nothing.
			this.gameObject.SetActive(false);
			return;
		}

		// The handlers are added on every enable that stays enabled and removed in OnDisable, and
		// the two must stay paired to avoid duplicate callbacks.
		TwitterManager.loginSucceededEvent += SocialMediaManager.Instance.TWTLoginSucceededCallback;
		TwitterManager.loginFailedEvent += SocialMediaManager.Instance.TWTLoginFailedCallback;
		TwitterManager.requestDidFinishEvent += SocialMediaManager.Instance.TWTRequestSucceededCallback;
		TwitterManager.requestDidFailEvent += SocialMediaManager.Instance.TWTRequestFailedCallback;
	}

	public void ClickEvent()
	{
		if (Interface.Instance.NetworkReachable)
		{

			if (TwitterCombo.isLoggedIn())
			{
				_loggedInButton.SetActive(true);
				this.gameObject.SetActive(false);
			}
			else
			{
				SocialMediaManager.Instance.DebugMsg += "We are not logged in to Twitter.  Attempting to login.\n";
				
				SocialMediaManager.Instance.TWTLogin();
				StartCoroutine(WaitForLogin());
			}
		}
		else
		{
			// With no network, a no-connectivity popup is spawned at a fixed position instead of
			// attempting login.
			Instantiate(Interface.Instance.PopupNoConnectivity, new Vector3(-50.5f, 0f, 0f), Quaternion.identity);
		}
	}

	private IEnumerator WaitForLogin()
	{
		// Skipping one frame means the focus flag is first read a frame after TWTLogin is called.
		yield return null;

		while(SocialMediaManager.Instance.OtherAppFocus)
		{
			yield return null;
		}

		if (TwitterCombo.isLoggedIn())
		{
			_loggedInButton.SetActive(true);
			this.gameObject.SetActive(false);
		}
		else
		{
			#region Flurry Event Post        
			FlurryCombo.Instance.LogEvent("Twitter_Login_Cancelled", false);
			UpsightManager.CustomEvent("Cancelled", "Social_Media", null, "Twitter", "Login", false);
			#endregion
		}
	}

	private void OnDisable()
	{
		TwitterManager.loginSucceededEvent -= SocialMediaManager.Instance.TWTLoginSucceededCallback;
		TwitterManager.loginFailedEvent -= SocialMediaManager.Instance.TWTLoginFailedCallback;
		TwitterManager.requestDidFinishEvent -= SocialMediaManager.Instance.TWTRequestSucceededCallback;
		TwitterManager.requestDidFailEvent -= SocialMediaManager.Instance.TWTRequestFailedCallback;
	}

	#endregion
}
