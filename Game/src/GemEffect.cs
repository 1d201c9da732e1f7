using System.Collections;
using UnityEngine;

/// <summary>
/// A piece of a gem's burst: it takes the gem's colour, and when the gem is collected it hides the gem and flies
/// out from it, fading, then hides itself.
/// </summary>
[RequireComponent(typeof(tk2dSprite))]
public class GemEffect : MonoBehaviour
{
	[SerializeField]
	private Vector3 _direction = new Vector3(1f, 1f, 0f);
	[SerializeField]
	private float _distance = 1f;
	[SerializeField]
	private float _duration = 0.4f;

	private GameObject _gem;

	private tk2dSprite Sprite
	{
		get { return GetComponent<tk2dSprite>(); }
	}

	private void Awake()
	{
		if (renderer != null) renderer.enabled = false;
	}

	/// <summary>Takes the gem's colour (the gem calls it when it is enabled, which may be before this piece wakes).</summary>
	public void SetGemColor(string colorName, GameObject gem)
	{
		Sprite.SetSprite(colorName);
		_gem = gem;
	}

	public IEnumerator Explode()
	{
		if (_gem != null && _gem.renderer != null) _gem.renderer.enabled = false;
		if (renderer != null) renderer.enabled = true;

		Vector3 start = transform.localPosition;
		tk2dSprite sprite = Sprite;
		Color color = sprite.color;
		float timer = 0f;
		while (timer < 1f)
		{
			timer += Time.deltaTime / _duration;
			transform.localPosition = start + _direction.normalized * _distance * Mathf.Clamp01(timer);
			sprite.color = new Color(color.r, color.g, color.b, color.a * (1f - Mathf.Clamp01(timer)));
			yield return null;
		}

		if (renderer != null) renderer.enabled = false;
		transform.localPosition = start;
		sprite.color = color;
	}
}
