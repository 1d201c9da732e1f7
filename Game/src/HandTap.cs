/*
 * Rocks this object's X rotation forever by sampling a curve over repeating 0.66-second cycles,
 * keeping the Y and Z angles captured at start.
 */
using UnityEngine;
using System.Collections;

public class HandTap : MonoBehaviour
{
	#region Editor Properties

	[SerializeField]
	private AnimationCurve _curve;

	#endregion

	#region Unity Methods

	private void Start()
	{
		StartCoroutine(HandTapRoutine());
	}

	#endregion

	#region Coroutines

	private IEnumerator HandTapRoutine()
	{
		float timer = 0f;
		float duration = 0.66f;
		Transform trans = transform;
		Vector3 eul = trans.localEulerAngles;

		while(true)
		{
			while(timer < 1f)
			{
				trans.rotation = Quaternion.Euler(new Vector3(_curve.Evaluate(timer), eul.y, eul.z));
				// Dividing by duration normalizes time. At 60 fps each frame adds about 0.0167 /
				// 0.66 ≈ 0.025, so the curve runs from 0 to 1 in about 40 frames.
				timer +=  Time.deltaTime / duration;
				yield return null;
			}

			timer = 0f;
			yield return null;
		}
	}

	#endregion
}
