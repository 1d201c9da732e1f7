/// <summary>
/// DatagramEncryption is pinned to 10 and PayloadEncryption is 0. New members must avoid both
/// values.
/// </summary>
public enum EncryptionMode
{
    /// <summary>Payload encryption for regular operations (Authenticate, OpRaiseEvent only). Requires Photon Cloud App w/ Encryption enabled on Dashboard.</summary>
    PayloadEncryption,
    /// <summary>Datagram encryption (for entire UDP packages) includes some messages on Init, like Authenticate (GpBinaryV16). Requires Photon Cloud App w/ Encryption enabled on Dashboard.</summary>
    DatagramEncryption = 10
}
