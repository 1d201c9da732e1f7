/// <summary>
/// The night model an obstacle became.
/// </summary>
public enum ObstacleType
{
	NightSpikeFloor,
	NightDoubleRight,
	NightDoubleLeft
}
