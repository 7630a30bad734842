namespace DataAccess
{
	/// <summary>
	/// A value of a generated call that BufferedWriter.AppendValues writes as it stands, as code,
	/// rather than as a quoted text (ConnectionSettings2 hands it the default prefix this way).
	/// </summary>
	internal sealed class DefaultOptions
	{
		internal string DefaultPrefix;
	}
}
