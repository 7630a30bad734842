using System;
using System.Collections.Generic;
using System.Globalization;
using App.Messaging;

namespace EvdeFen.Sql
{
	/// <summary>
	/// Helpers over statements: collecting their tables, telling table kinds by name suffix,
	/// and the mapping between SQL type names and values.
	/// </summary>
	public static class SqlUtilities
	{
		private const string CacheSuffix = "#Cache";
		private const string DeletedSuffix = "#Deleted";
		private const string TempSuffix = "#Temp";

		private static readonly HashSet<string> Aggregates = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"COUNT", "COUNT_BIG", "SUM", "AVG", "MIN", "MAX", "STDEV", "STDEVP", "VAR", "VARP", "GROUP_CONCAT",
			"STRING_AGG", "LISTAGG", "FIRST", "LAST",
		};

		/// <summary>
		/// The tables of the statement the matcher accepts, as the matcher creates them.
		/// </summary>
		public static SqlCollection<SqlTable> GetTables(SqlStatement statement, ITableMatch match)
		{
			SqlCollection<SqlTable> tables = new SqlCollection<SqlTable>();
			if (statement != null)
			{
				statement.Accept(new TableFinder(tables, match));
			}
			return tables;
		}

		/// <summary>
		/// The plain named tables the statement reads, subqueries and nested joins included.
		/// </summary>
		public static SqlTable[] GetSourceTables(SqlStatement statement)
		{
			return GetTables(statement, new SourceTableMatch()).ToArray();
		}

		public static bool IsSimpleTable(SqlTable table)
		{
			return table != null && !table.IsNestedQueryTable() && !table.IsNestedJoinTable();
		}

		public static bool IsKnownAggragation(string functionName)
		{
			return functionName != null && Aggregates.Contains(functionName);
		}

		public static bool IsCacheTable(string tableName)
		{
			return EndsWith(tableName, CacheSuffix);
		}

		public static bool IsDeletedTable(string tableName)
		{
			return EndsWith(tableName, DeletedSuffix);
		}

		public static bool IsTempTable(string tableName)
		{
			return EndsWith(tableName, TempSuffix);
		}

		private static bool EndsWith(string name, string suffix)
		{
			return name != null && name.Length > suffix.Length && name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The temporary table that holds the rows of a batch for the table: name#TEMP.
		/// </summary>
		public static SqlTable BuildTempTable(SqlTable table)
		{
			return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName() + "#TEMP");
		}

		/// <summary>
		/// Adds to target the elements of source that the comparer matches (CompareTo gives 0).
		/// </summary>
		public static void FetchElement<T>(SqlCollection<T> source, SqlCollection<T> target, ISqlElementComparable<T> comparer) where T : ISqlElement
		{
			if (source == null)
			{
				return;
			}
			foreach (T element in source)
			{
				if (comparer.CompareTo(element) == 0)
				{
					target.Add(element);
				}
			}
		}

		/// <summary>
		/// The SQL type name for a DbType code (VARCHAR for codes without one).
		/// </summary>
		public static string GetSqlType(int dataType)
		{
			switch (dataType)
			{
				case 1:
					return "BINARY";
				case 2:
					return "TINYINT";
				case 3:
					return "BIT";
				case 4:
				case 7:
				case 21:
					return "DECIMAL";
				case 5:
					return "DATE";
				case 6:
				case 26:
				case 27:
					return "TIMESTAMP";
				case 8:
					return "DOUBLE";
				case 10:
				case 14:
					return "SMALLINT";
				case 11:
				case 19:
					return "INT";
				case 12:
				case 20:
				case 24:
					return "BIGINT";
				case 15:
					return "FLOAT";
				case 17:
					return "TIME";
				default:
					return "VARCHAR";
			}
		}

		/// <summary>
		/// The .NET value of a constant: null, bool, a number, a DateTime or the text.
		/// </summary>
		public static object GetObjectFromSqlValue(SqlValue value)
		{
			if (value == null)
			{
				return null;
			}
			switch (value.GetValueType())
			{
				case SqlValueType.NULL:
					return null;
				case SqlValueType.BOOLEAN:
					return value.GetValueAsBool(false);
				case SqlValueType.NUMBER:
					return value.GetValueAsNumber(value.GetValueAsString());
				case SqlValueType.DATETIME:
					return value.GetValueAsDate(value.GetValueAsString());
				default:
					object original = value.GetOriginalValue();
					return original ?? value.GetValueAsString();
			}
		}

		/// <summary>
		/// Checks what the parser cannot: the queries of a UNION must have the same number of
		/// columns.
		/// </summary>
		public static void CheckQuerySemantic(SqlQueryStatement query)
		{
			SqlSelectUnionStatement union = query as SqlSelectUnionStatement;
			if (union == null)
			{
				return;
			}
			CheckQuerySemantic(union.GetLeft());
			CheckQuerySemantic(union.GetRight());
			SqlCollection<SqlColumn> left = union.GetLeft().GetColumns();
			SqlCollection<SqlColumn> right = union.GetRight().GetColumns();
			if (left != null && right != null && !union.GetLeft().IsAsteriskQuery() && !union.GetRight().IsAsteriskQuery()
				&& left.Size() != right.Size())
			{
				throw new MirorelException("SqlException", "Queries combined using a UNION operator must have an equal number of expressions in their target lists.");
			}
		}

		private sealed class SourceTableMatch : ITableMatch
		{
			public SqlTable Create(SqlTable table, TablePartType type)
			{
				return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias());
			}

			public bool Accept(SqlTable table, TablePartType type)
			{
				return type == TablePartType.SimpleTable && table.GetName() != null && !table.IsPseudoTable() && !table.IsFunctionValueTable();
			}

			public bool Unwind(SqlTable table, TablePartType type)
			{
				return true;
			}
		}
	}
}
