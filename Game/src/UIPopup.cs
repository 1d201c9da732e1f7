/*
 * Keeps a static stack of open popups so the latest can be closed on request. Each popup registers
 * in Awake and unregisters when closed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UIPopup : MonoBehaviour {

	private static List<UIPopup> _popups = new List<UIPopup>();
	
	protected virtual void Awake() {
		AddToQueue();
	}

	protected void AddToQueue() {
		// Containment checks keep each popup listed at most once.
		if(!_popups.Contains(this)) {
			_popups.Add(this);
		}
	}

	protected void RemoveFromQueue() {
		if(_popups.Contains(this)) {
			_popups.Remove(this);
		}
	}

	public virtual bool ClosePopup() {
		if(EventManager.OnUIButtonClicked != null) {
			EventManager.OnUIButtonClicked(UIButtonType.ClosePopup);
		}

		RemoveFromQueue();
		Destroy(this.gameObject);
		return true;
	}

	public static bool TryClosePopup() {
		// Popups destroyed without ClosePopup compare equal to null in Unity, so they are pruned
		// first.
		_popups.RemoveAll(n => n == null);

		// The most recently added popup closes first; false means none were open.
		if(_popups.Count > 0) {
			Debug.Log("closing popup: " + _popups[_popups.Count - 1].name);
			return _popups[_popups.Count - 1].ClosePopup();
		} else {
			return false;
		}
	}
}
