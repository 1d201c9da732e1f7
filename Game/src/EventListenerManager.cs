/*
 * Relays ad plugin events to the interface singleton: a received ad sets its AdLoaded flag, and a
 * failed ad sets AdError and logs the message. The handlers are attached only while this component
 * is enabled.
 */
using UnityEngine;

public class EventListenerManager : MonoBehaviour
{
	void OnEnable()
	{
		AdMob.receivedAdEvent += AdViewReceiveEvent;
		AdMob.failedToReceiveAdEvent += AdViewFailedReceive;
	}
	
	void OnDisable()
	{
		AdMob.receivedAdEvent -= AdViewReceiveEvent;
		AdMob.failedToReceiveAdEvent -= AdViewFailedReceive;
	}

	void AdViewReceiveEvent()
	{
		Interface.Instance.AdLoaded = true;
	}

	void AdViewFailedReceive(string error)
	{
		Interface.Instance.AdError = true;
		Debug.Log("Ad error: " + error);
	}
	
	void HandleadViewDidChange (bool obj)
	{
		Debug.Log("iAd View did Change: " + obj);
		Interface.Instance.AdLoaded = obj;
	}
	
	void HandleinterstitalAdFailed (string obj)
	{
		Interface.Instance.AdError = true;
		Debug.Log("iAd error: " +obj);
	}
}
