/// <summary>
/// The game service's leaderboard ids (internal: kept out of the way of ValraNix.Leaderboard in other assemblies).
/// </summary>
internal static class Leaderboard
{
	public const string GPGTopMountainGoats = "YOUR_GPG_TOP_MOUNTAIN_GOATS_ID";
}
