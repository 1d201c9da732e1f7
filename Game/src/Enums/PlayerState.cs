namespace Enums
{
	/// <summary>
	/// The runner's state: idle before a run starts, running, paused (tutorial, continue) or dead.
	/// </summary>
	public enum PlayerState
	{
		Idle,
		Running,
		Paused,
		Dead
	}
}
