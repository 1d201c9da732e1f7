using UnityEngine;

/// <summary>
/// A countdown (the leaderboard search's cooldown): it lives while its Duration runs down and destroys itself at
/// zero. Instance is the running one, or null when none runs. Internal: kept out of the way of System.Threading.Timer
/// in other assemblies.
/// </summary>
internal class Timer : MonoBehaviour
{
	public static Timer Instance { get; private set; }

	[SerializeField]
	private float _duration = 10f;

	/// <summary>The seconds left.</summary>
	public float Duration
	{
		get { return _duration; }
	}

	private void Awake()
	{
		Instance = this;
	}

	private void Update()
	{
		_duration = Mathf.Max(0f, _duration - Time.deltaTime);
		if (_duration <= 0f)
		{
			Instance = null;
			Destroy(gameObject);
		}
	}

	private void OnDestroy()
	{
		if (Instance == this) Instance = null;
	}
}
