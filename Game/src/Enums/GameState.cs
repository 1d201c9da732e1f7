namespace Enums
{
	/// <summary>
	/// The game's state: waiting for the start tap, in a run (or in its first-run jump tutorial), dead, and the
	/// menu and tutorial states.
	/// </summary>
	public enum GameState
	{
		StandBy,
		InSession,
		JumpTutorial,
		Dead,
		Hidden,
		MainMenu,
		ShoppingTutorial,
		SubmitRunTutorial,
		Running
	}
}
