/*
 * Destroys the referenced popup on a click, or when a tween finishes playing in reverse; in the
 * tween case it raises the close-popup button event first.
 */
using UnityEngine;

public class UIDestroyPopup : MonoBehaviour
{
	#region Editor Properties

	[SerializeField]
	private GameObject _popup;
	
	#endregion

	#region Class Methods

	public void ClickDestroyEvent()
	{
		Destroy(_popup);
	}

	public void TweenFinished()
	{
		if (UITweener.current.direction == AnimationOrTween.Direction.Reverse)
		{
			//Send Event for UIButton Click
			if (EventManager.OnUIButtonClicked != null)
			{
				EventManager.OnUIButtonClicked(UIButtonType.ClosePopup);
			}

			Destroy(_popup);
		}
	}

	#endregion
}
