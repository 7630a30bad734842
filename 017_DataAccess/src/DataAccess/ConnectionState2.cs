namespace DataAccess
{
	/// <summary>
	/// A parsed item attribute name (ConfigParser.ParseEntry): Suffix:Prefix#Source, with Index the
	/// number after '#', Label the name without it and Target the whole name.
	/// </summary>
	internal sealed class ConnectionState2
	{
		internal string Prefix = null;
		internal string Suffix = null;
		internal string Source = null;
		internal string Label = null;
		internal string Target = null;
		internal int Index = -1;
		internal bool IsQuoted = false;
		internal bool IsEscaped = false;
		internal bool IsOptional = false;
	}
}
