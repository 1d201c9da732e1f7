/// <summary>
/// Who a runner is: the local player or a challenge's ghost.
/// </summary>
public enum PlayerType
{
	Local,
	Ghost
}
