using UnityEngine;

/// <summary>
/// The smoke and flames effect put on the runner (a missile's hit): Smoke is its particle system.
/// </summary>
public class ScoreThresholdFlames : MonoBehaviour
{
	public ParticleSystem Smoke;
}
