/*
 * Deactivates the listed objects in Start and reactivates them at the end of that frame, so they
 * appear one frame late.
 */
using UnityEngine;
using System.Collections;

public class EnableDelay : MonoBehaviour
{
	[SerializeField]
	private GameObject[] _items;

	#region Unity Methods

	private void Start()
	{
		foreach(GameObject go in _items)
		{
			go.SetActive(false);
		}

		StartCoroutine(Wait());
	}

	#endregion
	
	#region Coroutines

	private IEnumerator Wait()
	{
		yield return new WaitForEndOfFrame();

		foreach(GameObject go in _items)
		{
			// Entries destroyed during the frame wait compare equal to null and are skipped.
			if (go != null)
			{
				go.SetActive(true);
			}
		}
	}

	#endregion
}
