/// <summary>
/// Record: the run is recorded as a challenge; Play: a challenge's ghost is replayed alongside.
/// </summary>
public enum ReplayMode
{
	Record,
	Play
}
