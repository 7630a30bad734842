namespace DataAccess
{
	/// <summary>
	/// Where the MySQL server's TLS filter (SslFilterHandler) stands: plain until StartSSL, then
	/// the two incoming handshake chunks (each read inside a transitional phase), then
	/// established.
	/// </summary>
	internal enum SslPhase
	{
		None,
		Started,
		ReadingHello,
		HelloRead,
		ReadingFinished,
		Established
	}
}
