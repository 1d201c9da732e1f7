using UnityEngine;

/// <summary>
/// Whether this run is recorded as a challenge (Record, the default) or races a challenge's ghost (Play). Going
/// back to Record ends any challenge that was set up.
/// </summary>
public class ReplayManager : MonoBehaviour
{
	public static ReplayManager Instance { get; private set; }

	private ReplayMode _mode = ReplayMode.Record;

	public ReplayMode Mode
	{
		get { return _mode; }
		set
		{
			_mode = value;
			if (value == ReplayMode.Record && ReplayPlayer.Instance != null) ReplayPlayer.Instance.Clear();
		}
	}

	private void Awake()
	{
		Instance = this;
	}
}
