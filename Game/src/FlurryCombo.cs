/*
 * A persistent singleton that starts an Android analytics session on first wake. It forwards plain
 * events, events with parameters and timed-event endings to the Android plugin. Later duplicates
 * destroy themselves, so the session is started once.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlurryCombo : MonoBehaviour
{
	private const string _iOSFlurryID = "YOUR_IOS_FLURRY_API_KEY";
	private const string _androidFlurryID = "YOUR_ANDROID_FLURRY_API_KEY";
	public static FlurryCombo Instance;

	void Awake()
	{
		if(Instance != null && Instance != this)
		{
			Destroy(gameObject);
		}
		else 
		{
			Instance = this;
			DontDestroyOnLoad(gameObject);

			FlurryAndroid.onStartSession(_androidFlurryID, false, false);
		}
	}

	/// <summary>
	/// A timed event is closed by calling EndTimedEvent with the same name.
	/// </summary>
	public void LogEvent(string eventName, bool isTimed = false)
	{
		FlurryAndroid.logEvent(eventName, isTimed);
	}

	public void LogEventWithParameters(string eventName, Dictionary<string, string> parameters, bool isTimed = false)
	{
		FlurryAndroid.logEvent(eventName, parameters, isTimed);
	}
	
	public void EndTimedEvent(string eventName)
	{
		FlurryAndroid.endTimedEvent(eventName);
	}
}
