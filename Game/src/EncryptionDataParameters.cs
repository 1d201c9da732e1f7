/// <summary>
/// Defines keys for encryption event data fields.
/// </summary>
/// <remarks>
/// This is public but not of interest for users of Photon.
///
/// It is public, so projects that modify parts of the library can use this key-definitions.
/// </remarks>
public static class EncryptionDataParameters
{
    /// <summary>
    /// Keys 0, 1 and 2 must stay distinct within one event's data.
    /// </summary>
    public const byte Mode = 0;
    public const byte Secret1 = 1;
    public const byte Secret2 = 2;
}
