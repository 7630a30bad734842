using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// Process-wide provider settings: the default database options, and the operations known by
	/// name beside the built-in ones (name to operation type).
	/// </summary>
	public static class ProviderOptions
	{
		public static DbOptionBuilder Configurations = new DbOptionBuilder();

		public static JavaHashtable KnownOperations = new JavaHashtable();
	}
}
