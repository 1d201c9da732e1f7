/*
 * Counts down five seconds on a label, then reverses the popup's scale tween and starts the
 * end-of-run video ad.
 */
using UnityEngine;

public class UIPreAdPopup : MonoBehaviour {

	[SerializeField] private UILabel _timerLabel;
	[SerializeField] private TweenScale _scaleTween;

	private bool _startedVideo;
	private float _popupTimer = 5f;

	void Update() {
		_popupTimer -= Time.deltaTime;
		// Shows the rounded time left, e.g. 4.6 seconds displays 5.
		_timerLabel.text = Mathf.RoundToInt(_popupTimer).ToString();

		// _startedVideo ensures the ad is requested once, even though the timer keeps counting
		// below zero.
		if(_popupTimer <= 0f && !_startedVideo) {
			_scaleTween.PlayReverse();
			StartVideo();
			_startedVideo = true;
		}
	}

	public void StartVideo() {
		ObmeLorAdManager.Instance.ShowNativeXAd(Enums.AdLocation.EndRunVideo.ToString());
	}
}
