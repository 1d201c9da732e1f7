using UnityEngine;

/// <summary>
/// Colour helpers.
/// </summary>
public static class Colorx
{
	/// <summary>
	/// Blends from a to b by t (clamped to 0..1), easing in and out like a spherical interpolation.
	/// </summary>
	public static Color Slerp(Color a, Color b, float t)
	{
		t = Mathf.Clamp01(t);
		float eased = (1f - Mathf.Cos(t * Mathf.PI)) * 0.5f;
		return new Color(Mathf.Lerp(a.r, b.r, eased), Mathf.Lerp(a.g, b.g, eased), Mathf.Lerp(a.b, b.b, eased), Mathf.Lerp(a.a, b.a, eased));
	}
}
