using System;
using UnityEngine;

/// <summary>
/// Tells whether it is night on the device's clock: the level then builds its night obstacles.
/// </summary>
public class DayTimeTracker : MonoBehaviour
{
	public static DayTimeTracker Instance { get; private set; }

	/// <summary>The night runs from this hour (inclusive) to the morning hour (exclusive).</summary>
	[SerializeField]
	private int _nightStartHour = 20;
	[SerializeField]
	private int _nightEndHour = 6;

	private void Awake()
	{
		Instance = this;
	}

	public bool MoonIsOut()
	{
		int hour = DateTime.Now.Hour;
		if (_nightStartHour <= _nightEndHour) return hour >= _nightStartHour && hour < _nightEndHour;
		return hour >= _nightStartHour || hour < _nightEndHour;
	}
}
