/*
 * Hides the rate button and gives the try-again button that button's right anchor, so try-again
 * stretches over both slots.
 */
using UnityEngine;

public class TryAgainRateBoard : MonoBehaviour
{
	#region Editor Properties

	[SerializeField]
	private UIWidget _tryAgainButton;

	[SerializeField]
	private UIWidget _rateButton;

	#endregion

	#region Class Methods

	public void SetBigButton()
	{
		_tryAgainButton.rightAnchor = _rateButton.rightAnchor;
		_rateButton.gameObject.SetActive(false);
	}

	#endregion
}
