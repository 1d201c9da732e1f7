/*
 * Sets the assigned label's text to a fixed loading string in Awake.
 */
using UnityEngine;

public class SetLoadingText : MonoBehaviour {
    const string LOADING_TEXT = "LOADING";

    [SerializeField]UILabel _loadingLabel;
	void Awake () {
        _loadingLabel.text = LOADING_TEXT;
	}
}
