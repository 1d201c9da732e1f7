namespace Enums
{
	/// <summary>
	/// The power-ups a runner can have equipped (None: the bare runner).
	/// </summary>
	public enum PowerUpType
	{
		None,
		Bear,
		Buster,
		PrincessFloat,
		PowerBall
	}
}
