using System.Collections;
using App.Messaging;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	/// <summary>
	/// Shortens a cache column name and keeps it unique within its table: 015's
	/// ColumnNameNormalizer.TrimColumnName over the names claimed so far, which 017 keeps in a
	/// JavaHashtable (table and column literal to the claimed name).
	/// </summary>
	internal static class ColumnNameNormalizer
	{
		internal static string TrimIdentityName(JavaHashtable<string, string> claimedNames, SqlTable table, string columnName, int maxColumnSize, bool ignoreVowels)
		{
			KeyValueMap<string, string> claimed = new KeyValueMap<string, string>();
			foreach (DictionaryEntry entry in claimedNames)
			{
				claimed[(string)entry.Key] = (string)entry.Value;
			}
			return App.Messaging.ColumnNameNormalizer.TrimColumnName(claimed, table, columnName, maxColumnSize, ignoreVowels);
		}
	}
}
