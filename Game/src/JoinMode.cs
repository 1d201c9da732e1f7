/// <summary>
/// Types of methods you can call to join or create rooms.
/// </summary>
/// <remarks>
/// This is used internally by LoadBalancingClient to keep track of the last operation sent to the Master Server.
/// </remarks>
public enum JoinMode : byte
{
    /// <summary>Default option (no extra behaviour).</summary>
    Default = 0,

    /// <summary>Turns CreateRoom into "CreateRoom if it does not exist".</summary>
    CreateIfNotExists = 1,

    /// <summary>Turns JoinRoom into JoinRoomOrRejoin.</summary>
    JoinOrRejoin = 2,

    /// <summary>The room you request to join must become vacant for this client's join request.</summary>
    RejoinOnly = 3,
}
