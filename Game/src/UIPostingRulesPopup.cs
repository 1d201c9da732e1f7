/*
 * Advances the submit tutorial with the exit button when shown and ends it when hidden.
 */
using UnityEngine;

public class UIPostingRulesPopup : MonoBehaviour {

	[SerializeField] private GameObject _exitButton;

	void OnEnable () {
		if(EventManager.OnAdvanceSubmitTutorial != null) {
			EventManager.OnAdvanceSubmitTutorial(_exitButton, null, null);
		}
	}

	void OnDisable () {
		if(EventManager.OnEndSubmitTutorial != null) {
			EventManager.OnEndSubmitTutorial();
		}
	}
}
