using UnityEngine;

/// <summary>
/// A spare audio source the SoundManager spawns when its own source is busy; it destroys itself once the clip
/// has finished (a looping clip keeps it).
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class OneShotSound : MonoBehaviour
{
	private AudioSource _source;

	public AudioSource Source
	{
		get
		{
			if (_source == null) _source = GetComponent<AudioSource>();
			return _source;
		}
	}

	private void Start()
	{
		float length = Source.clip != null ? Source.clip.length : 0f;
		if (!Source.loop) Destroy(gameObject, length);
	}
}
