/// <summary>
/// Three authentication mode choices, numbered implicitly 0, 1 and 2 in order.
/// </summary>
public enum AuthModeOption
{
    Auth,
    AuthOnce,
    AuthOnceWss
}
