namespace DataAccess
{
	/// <summary>
	/// The session the TLS handshake hands its errors to when its events are one (HandshakeSession.SetLastError),
	/// and the type ResourceApplier, ResponseParser and Sha512Trunc256Algorithm keep a field of. The session
	/// itself is left out of the build (see README); its handler of the error is declared nowhere.
	/// </summary>
	internal abstract partial class ProtocolSession2
	{
		internal abstract void ConnectSocket(AppException error);
	}
}
