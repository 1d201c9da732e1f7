using System.Collections;
using UnityEngine;

/// <summary>
/// Coroutine helpers for the runner's behaviours.
/// </summary>
public static class PlayerExtensions
{
	/// <summary>
	/// Waits the given number of physics steps (yield it, or start it as a coroutine and yield that).
	/// </summary>
	public static IEnumerator WaitForFixedFrames(this MonoBehaviour behaviour, int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			yield return new WaitForFixedUpdate();
		}
	}
}
