namespace DataAccess
{
	/// <summary>
	/// One entry of a certificate store (PEM, PKCS #7 or PKCS #12 file) as the store readers list
	/// it in Entries: the parsed certificate, its key name (a PKCS #12 bag gives it as an
	/// attribute) and a second bag attribute.
	/// </summary>
	internal sealed class SqlSettings
	{
		internal DigestBuilder ActiveSession;
		internal string ConnectionText;
		internal string CommandText;
	}
}
