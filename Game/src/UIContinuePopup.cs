/*
 * Offers a continue after death, with a 6-second countdown that closes the popup if nothing is
 * clicked. Paying gems or watching a video stops the countdown and switches to a ready state. The
 * gem cost grows with continues already used, and the video option is offered only while none have
 * been used.
 */
using UnityEngine;
using System.Collections;

public class UIContinuePopup : MonoBehaviour
{
	#region Constants

    private const int GEM_COST = 100;

	#endregion

	#region Editor Properties

	[SerializeField]
	private GameObject _gemButton;
	
	[SerializeField]
	private GameObject _videoButton;

	[SerializeField]
	private GameObject _readyButton;

	[SerializeField]
	private GameObject _closeButton;

	[SerializeField]
	private UILabel _statusMessage;
	
	[SerializeField]
	private UILabel _timerLabel;

	[SerializeField]
	private UILabel _gemLabel;

	[SerializeField]
	private UILabel _titleLabel;
	
	[SerializeField]
	private TweenScale _scaleTween;

	#endregion

	#region Private Fields

	private bool _clicked;
    private int _currentGemCost;
    private bool _timerRunning = true;
	/// <summary>
	/// Seconds left before the popup closes itself; the timer label shows the value rounded.
	/// </summary>
	private float _popupTimer = 6;

	#endregion

	#region Unity Methods

	private void Awake()
	{
        // The cost scales linearly: 0 continues used costs 100, 1 costs 200 and 2 costs 300.
        _currentGemCost = GEM_COST * (LocalPlayer.Instance.ContinuesUsed + 1);
        _gemLabel.text = _currentGemCost.ToString();

		if (LocalPlayer.Instance.ContinuesUsed >= 1)
		{
			_videoButton.SetActive(false);
		}
	}

	private void Update()
	{
		if (_timerRunning)
		{
			_popupTimer -= Time.deltaTime;
			_timerLabel.text = Mathf.RoundToInt(_popupTimer).ToString();
			// ClosePopup sets _clicked, so the timeout path closes the popup at most once.
			if (_popupTimer <= 0 && !_clicked)
			{
				ClosePopup();
			}
		}
	}
	#endregion

	#region Class Methods

	public void GemsContinue()
    {
        if (Interface.Instance.GemScore < _currentGemCost)
        {
            _statusMessage.enabled = true;
            _statusMessage.text = Language.Get(Enums.TextKeys.SHOP_NOT_ENOUGH.ToString());
        }
        else
        {
			// The countdown stops first, so it cannot close the popup after the player has paid.
			_timerRunning = false;
            Interface.Instance.GemScore -= _currentGemCost;
			SwitchToReady();
        }
	}
	
	public void VideoContinue()
	{
		StartCoroutine(BuyWithVideo());
	}

	public void ClosePopup()
	{
		LocalPlayer.Instance.ContinueDeath();
		ReplayPlayer.Instance.UnPause();
		_clicked = true;

		if (EventManager.OnUIButtonClicked != null)
		{
			EventManager.OnUIButtonClicked(UIButtonType.ClosePopup);
		}

		Destroy(gameObject);
	}

	public void ContinueGame()
	{
		LocalPlayer.Instance.RespawnPlayer();
		_scaleTween.PlayReverse();
	}
	
	#endregion

	#region Coroutines
	
	private IEnumerator BuyWithVideo()
	{
		// Does nothing while another app has focus. Without network access, the no-connectivity
		// popup appears and the countdown keeps running.
		if(!SocialMediaManager.Instance.OtherAppFocus)
		{
			if(Interface.Instance.NetworkReachable)
			{
				_timerRunning = false;
				
				ObmeLorAdManager.Instance.ShowNativeXAd(ObmeLorAdManager.NATIVEX_PLACEMENT_CONTINUE_VIDEO);
				
				// Waits out the ad, then grants the continue however the ad ended.
				while(ObmeLorAdManager.Instance.PlayingAd)
				{
					yield return null;
				}
				
				SwitchToReady();
			}
			else
			{
				Instantiate(Interface.Instance.PopupNoConnectivity, new Vector3(-50.5f, 0f, 0f), Quaternion.identity);    
			}
		}
	}
	#endregion

	#region Private Mathods

	private void SwitchToReady()
	{
		// Hides the countdown and the choice buttons, leaving the ready button in their place.
		_timerLabel.enabled = false;
		_gemButton.SetActive(false);
		_videoButton.SetActive(false);
		_closeButton.SetActive(false);
		_titleLabel.text = Language.Get(Enums.TextKeys.CONTINUE_READY.ToString());
		_readyButton.SetActive(true);
	}
	#endregion
}
