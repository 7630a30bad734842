using EvdeFen.Sql;

namespace TDS.Core
{
	/// <summary>
	/// The table or procedure names of TDS requests: [catalog].[schema].name as a SqlTable, and
	/// its match against given parts.
	/// </summary>
	public static class TDSTableNameHelper
	{
		public static SqlTable ParseTableName(string name)
		{
			string[] parts = ExpressionParser.ParseTableName(new SqlTokenizer(name));
			return new SqlTable(parts[0], parts[1], parts[2]);
		}

		/// <summary>
		/// The parts the table is named by, as a TDS table name lists them: catalog, schema and
		/// name, leaving out those not given.
		/// </summary>
		public static string[] GetParts(SqlTable table)
		{
			System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
			foreach (string part in new string[] { table.GetCatalog(), table.GetSchema(), table.GetName() })
			{
				if (part != null)
				{
					parts.Add(part);
				}
			}
			return parts.ToArray();
		}

		/// <summary>
		/// True when each part that is given (not null) equals the table's, ignoring case.
		/// </summary>
		public static bool Match(SqlTable table, string catalog, string schema, string name)
		{
			return MatchPart(catalog, table.GetCatalog()) && MatchPart(schema, table.GetSchema()) && MatchPart(name, table.GetName());
		}

		private static bool MatchPart(string expected, string actual)
		{
			return expected == null || string.Equals(expected, actual, System.StringComparison.OrdinalIgnoreCase);
		}
	}
}
