using UnityEngine;

public class UIInstantiatePopup : MonoBehaviour {

	[SerializeField] private GameObject _popup;

	/// <summary>
	/// Creates a copy of the assigned popup prefab each time.
	/// </summary>
	public void ClickCreateEvent() {
		Instantiate(_popup);
	}

	public void ClickDestroyEvent() {
		Destroy(_popup);
	}
}
