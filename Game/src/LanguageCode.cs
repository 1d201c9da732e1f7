/// <summary>
/// The languages of the game's texts.
/// </summary>
public enum LanguageCode
{
	EN
}
