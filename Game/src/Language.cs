using System.Collections.Generic;

/// <summary>
/// The game's texts by key (the names of Enums.TextKeys) in the chosen language; a key without a text reads as
/// itself.
/// </summary>
public static class Language
{
	private static readonly Dictionary<string, string> English = new Dictionary<string, string>
	{
		{ "SHOP_SUCCESS", "Purchase successful!" },
		{ "SHOP_NOT_ENOUGH", "Not enough gems!" },
		{ "CHALLENGE_END_LOSE_TITLE", "Challenge lost" },
		{ "CHALLENGE_END_LOSE_MESSAGE", "You did not beat this run. Try again!" },
		{ "CHALLENGE_END_WIN_TITLE", "Challenge won!" },
		{ "CHALLENGE_END_WIN_TOP_MESSAGE", "You beat a top run and earned {0} gems!" },
		{ "CHALLENGE_END_WIN_MESSAGE", "You beat this run!" },
		{ "CONTINUE_READY", "Ready?" },
		{ "DAILY_BONUS_DAY", "Day" },
		{ "FLAG_POPUP_FREE", "Free" },
		{ "FLAG_POPUP_ERROR_SCORE", "Your score is too low to post." },
		{ "FLAG_POPUP_ERROR_GEMS", "Not enough gems!" },
		{ "FLAG_POPUP_POSTING", "Posting..." },
	};

	private static Dictionary<string, string> _texts = English;

	public static void SwitchLanguage(LanguageCode code)
	{
		_texts = English;
	}

	public static string Get(string key)
	{
		string text;
		return key != null && _texts.TryGetValue(key, out text) ? text : key;
	}
}
