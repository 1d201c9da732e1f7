namespace Enums
{
	/// <summary>
	/// The player's replaceable handlers, named for Player.ResetCoreGameplay (All: every one).
	/// </summary>
	public enum CoreGameplay
	{
		All,
		JumpInput,
		SetVelocity,
		PerformJump,
		CheckStuck,
		CheckFall,
		OnHitObstacle,
		OnStuck,
		OnFall,
		OnStartGame
	}
}
