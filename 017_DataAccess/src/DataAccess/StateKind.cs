namespace DataAccess
{
    /// <summary>
    /// Steps of the TLS handshake a StateHolder2 tracks for TlsServerSession. A new holder starts
    /// at Initial, which is the start of the handshake.
    /// </summary>
    internal enum StateKind
    {
        Initial,
        HandshakeStart = Initial,
        HandshakeStep1,
        HandshakeStep2,
        Connected
    }
}
