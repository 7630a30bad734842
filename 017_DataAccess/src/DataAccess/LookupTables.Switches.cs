using System.Collections.Generic;

namespace DataAccess
{
	partial class LookupTables
	{
		/// <summary>
		/// ESSLFilter's certificate store type names and their indexes, built on first use.
		/// </summary>
		internal static Dictionary<string, int> LookupTable154;
	}
}
