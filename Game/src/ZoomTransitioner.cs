using System.Collections;
using UnityEngine;

/// <summary>
/// The screen transition between runs: it opens from the covered screen when the scene starts and closes over it
/// on ZoomIn (before the level is loaded again). Zooming is true while it moves.
/// </summary>
public class ZoomTransitioner : MonoBehaviour
{
	public static ZoomTransitioner Instance { get; private set; }

	[SerializeField]
	private Vector3 _coveredScale = new Vector3(40f, 40f, 1f);
	[SerializeField]
	private float _duration = 0.5f;

	public bool Zooming { get; private set; }

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		StartCoroutine(Zoom(_coveredScale, Vector3.zero));
	}

	public void ZoomIn()
	{
		StopAllCoroutines();
		StartCoroutine(Zoom(Vector3.zero, _coveredScale));
	}

	private IEnumerator Zoom(Vector3 from, Vector3 to)
	{
		Zooming = true;
		float timer = 0f;
		while (timer < 1f)
		{
			timer = Mathf.Clamp01(timer + Time.deltaTime / _duration);
			transform.localScale = Vector3.Lerp(from, to, timer);
			yield return null;
		}
		Zooming = false;
	}
}
