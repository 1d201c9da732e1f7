/// <summary>
/// How the runner died; each has a DeathInfo entry on the player (None: nothing killed it).
/// </summary>
public enum DeathType
{
	None,
	KillFall,
	KillStop,
	KillSmackWall,
	KillJumpSmackWall,
	KillStopInAir,
	KillCeiling,
	KillFloor,
	KillLeft,
	KillSmackDaySpike,
	KillObstacleInFront,
	KillObstacleInBack,
	KillGrass,
	KillSneakyGround,
	KillNightFloor,
	KillNightCeiling,
	KillNightDoubleRight,
	KillNightDoubleLeft,
	Missile
}
