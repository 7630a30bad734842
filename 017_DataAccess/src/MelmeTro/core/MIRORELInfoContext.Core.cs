using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	public partial class MIRORELInfoContext
	{
		/// <summary>
		/// The item attributes that describe a column itself, filled once by InitializeKnownNames
		/// (015's SchemaCacheConnection.builtInInfoKeys).
		/// </summary>
		private static string[] KnownNames;

		/// <summary>
		/// Sets a name/value pair of a parameter's extra info, kept as alternating names and values:
		/// 015's DataAccessBase.UpsertPair (an empty name or value adds nothing, a known name gets the
		/// new value).
		/// </summary>
		private static void AddExtraInfo(JavaArrayList<string> extraInfo, string name, string value)
		{
			App.Messaging.DataAccessBase.UpsertPair(extraInfo, name, value);
		}
	}
}
