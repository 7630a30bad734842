/*
 * Implements ITableMatch by copying a table for a given part type and by deciding whether a table
 * is accepted or unwound. Only when the matcher is nested and the part is a simple table is the
 * alias checked with ParserCore: an invalid name makes Accept false and Unwind true. In every
 * other case Accept is true and Unwind is false, so the two results are always opposite.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class TableMatcher2 : ITableMatch
	{
		/// <summary>
		/// This field is set only by a constructor. The parameterless constructor sets it to false.
		/// </summary>
		private bool nested;

		public TableMatcher2()
			: this(false)
		{
		}

		public TableMatcher2(bool bNested)
		{
			nested = bNested;
		}

		/// <summary>
		/// JoinPart also keeps the catalog and schema. A part type that is not listed falls back to
		/// name and alias, as SimpleTable does.
		/// </summary>
		public SqlTable Create(SqlTable table, TablePartType partType)
		{
			if (TablePartType.SimpleTable == partType)
			{
				return new SqlTable(table.GetName(), table.GetAlias());
			}
			if (TablePartType.NestedJoin == partType)
			{
				return new SqlTable(table.GetAlias(), table.GetNestedJoin());
			}
			if (TablePartType.NestedQuery == partType)
			{
				return new SqlTable(table.GetQuery(), table.GetAlias());
			}
			if (TablePartType.JoinPart == partType)
			{
				return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias());
			}
			return new SqlTable(table.GetName(), table.GetAlias());
		}

		public bool Accept(SqlTable table, TablePartType partType)
		{
			if (partType != TablePartType.SimpleTable || !nested)
			{
				return true;
			}
			return !IsInvalidTableName(table.GetAlias());
		}

		public bool Unwind(SqlTable table, TablePartType partType)
		{
			if (partType != TablePartType.SimpleTable || !nested)
			{
				return false;
			}
			return IsInvalidTableName(table.GetAlias());
		}

		private static bool IsInvalidTableName(string name)
		{
			return !ParserCore.IsValidTableName(name);
		}

		static TableMatcher2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
