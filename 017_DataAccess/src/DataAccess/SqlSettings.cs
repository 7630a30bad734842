namespace DataAccess
{
	/// <summary>
	/// One entry of a certificate store (PEM, PKCS #7 or PKCS #12 file) as the store readers list
	/// it in Entries: the parsed certificate, its key name (a PKCS #12 bag gives it as an
	/// attribute), a second bag attribute, and whether its private key is held (015's
	/// CertificateEntry).
	/// </summary>
	internal sealed class SqlSettings
	{
		internal DigestBuilder ActiveSession;
		internal string ConnectionText;
		internal string CommandText;
		internal bool IsOpen;
	}
}
