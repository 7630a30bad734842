namespace DataAccess
{
	/// <summary>
	/// The gateway's own fixed settings, read by name; like the string tables, the tables here are
	/// not filled in this tree.
	/// </summary>
	internal static class ProviderConstants
	{
		private static readonly System.Collections.Hashtable Values;

		private static readonly string[] Names;

		private static readonly object CurrentValue;

		internal static readonly string ProtocolName;

		internal static string ResolveName(string name)
		{
			return (string)Values[name];
		}

		internal static object ReadCurrentValue()
		{
			return CurrentValue;
		}

		internal static string[] GetCollectedNames()
		{
			return Names;
		}

		internal static string[] CreateEmptyNames()
		{
			return new string[0];
		}
	}
}
