namespace Enums
{
	/// <summary>
	/// The player's skins.
	/// </summary>
	public enum PlayerSkinType
	{
		Classic,
		Cow,
		UltraCow,
		Elsa,
		JackBlonde,
		JackBrown,
		FlappyBird,
		Mario,
		Pony,
		Batman,
		Flash,
		Wil,
		SailorMoon,
		Richy
	}
}
