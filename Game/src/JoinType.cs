using System;


/// <summary>
/// Type of Join-Operation the LoadBalancingClient uses to keep track of the last operation sent to the Master Server.
/// </summary>
/// <remarks>
/// This is used internally by LoadBalancingClient to keep track of the last operation sent to the Master Server.
/// </remarks>
internal enum JoinType
{
    /// <summary>
    /// Values follow member order, 0 to 3. Reordering members changes them.
    /// </summary>
    CreateRoom,
    JoinRoom,
    JoinRandomRoom,
    JoinOrCreateRoom
}
