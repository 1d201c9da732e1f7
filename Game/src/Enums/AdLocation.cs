namespace Enums
{
	/// <summary>
	/// The video ad placements a reward waits on; the names are the ad network's placement names.
	/// </summary>
	public enum AdLocation
	{
		EndRunVideo,
		FlagRecordVideo
	}
}
