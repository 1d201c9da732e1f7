/*
 * On the first run, a player entering this trigger is stopped and shown a tap prompt with a
 * rocking hand. The next mouse press raises the end-of-tutorial event and destroys the tutorial
 * parent.
 */
using UnityEngine;
using System.Collections;

public class TapToJumpTutorial : MonoBehaviour
{
	#region Editor Properties

	[SerializeField]
	private GameObject _tutHand;

	[SerializeField]
	private GameObject _tutText;

	[SerializeField]
	private GameObject _tutOverlay;

	[SerializeField]
	private GameObject _tutParent;

	[SerializeField]
	private AnimationCurve _curve;

	#endregion

	#region Class Methods

	private void OnTriggerEnter2D(Collider2D col)
	{
		if (Interface.Instance.TotalRuns == 1)
		{
			LocalPlayer p = col.GetComponent<LocalPlayer>();
			if (p != null)
			{
				StartCoroutine(TapTutorial(p));		
			}
		}
	}

	#endregion

	#region Coroutines

	private IEnumerator TapTutorial(LocalPlayer player)
	{
		_tutHand.SetActive(true);
		_tutText.SetActive(true);
		_tutOverlay.SetActive(true);

		StartCoroutine(HandTap());
		player.Stop();
		// Because of the 0.25-second wait, only a press made after that delay ends the prompt.
		yield return new WaitForSeconds(0.25f);

		while(!Input.GetMouseButtonDown(0))
		{
			yield return null;
		}

		EventManager.OnEndJumpTutorial.Invoke();
		_tutText.SetActive(false);
		Destroy(_tutParent);
	}

	private IEnumerator HandTap()
	{
		float timer = 0f;
		float duration = 0.66f;
		Transform trans = _tutHand.transform.GetChild(0);
		Vector3 eul = trans.localEulerAngles;

		// Loops until the hand object compares equal to null, as a destroyed Unity object does.
		// The rotation math is the same as in HandTap.
		while(_tutHand != null)
		{
			while(_tutHand != null && timer < 1f)
			{
				trans.rotation = Quaternion.Euler(new Vector3(_curve.Evaluate(timer), eul.y, eul.z));
				timer +=  Time.deltaTime / duration;
				yield return null;
			}

			timer = 0f;
			yield return null;
		}
	}

	#endregion
}
