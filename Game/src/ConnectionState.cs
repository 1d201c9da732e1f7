/// <summary>
/// Five connection lifecycle states, implicitly numbered 0 through 4.
/// </summary>
public enum ConnectionState
{
    Disconnected, 
    Connecting, 
    Connected, 
    Disconnecting,
    InitializingApplication
}
