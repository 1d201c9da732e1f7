/*
 * Spawns one copy of a popup prefab and destroys the latest copy.
 */
using UnityEngine;

public class UIInstantiatePopup : MonoBehaviour {

	[SerializeField] private GameObject _popup;
	private GameObject _copy;

	public void ClickCreateEvent() {
		_copy = Instantiate(_popup);
	}

	public void ClickDestroyEvent() {
		Destroy(_copy);
	}
}
