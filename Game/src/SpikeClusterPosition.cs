/// <summary>
/// Where a floor spike sits in a row of neighbouring spikes.
/// </summary>
public enum SpikeClusterPosition
{
	Alone,
	LeftEnd,
	Middle,
	RightEnd
}
