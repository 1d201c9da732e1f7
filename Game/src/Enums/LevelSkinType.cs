namespace Enums
{
	/// <summary>
	/// The level's skins (the scenery a run is played in).
	/// </summary>
	public enum LevelSkinType
	{
		Default,
		Classic,
		Frozen,
		Jungle,
		ExplosionBay,
		Christmas
	}
}
