using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// The connection's temp tables (#name), held as memory tables, in the role of 015's
	/// BatchDataAccess: QueryStatement inserts rows into a table it gets here, and creates, clears,
	/// drops and selects through it. A table is found by catalog, schema and name, ignoring case,
	/// failing that by name alone.
	/// </summary>
	internal sealed class MemoryDbContext : DataAccess.ITableProvider
	{
		private readonly JavaArrayList<MemoryTable> tables = new JavaArrayList<MemoryTable>();

		public MemoryTable GetTable(SqlTable table)
		{
			return GetTable(table, false);
		}

		/// <summary>
		/// A missing table is created without columns only when create is true; otherwise null.
		/// </summary>
		public MemoryTable GetTable(SqlTable table, bool create)
		{
			lock (tables)
			{
				MemoryTable found = FindTable(table, true) ?? FindTable(table, false);
				if (found == null && create)
				{
					found = new MemoryTable(table, null);
					tables.Add(found);
				}
				return found;
			}
		}

		/// <summary>
		/// Ordinals follow the definition order. The table must not exist unless IF NOT EXISTS
		/// was given.
		/// </summary>
		public void CreateTable(SqlCreateTableStatement statement)
		{
			SqlTable table = statement.GetTable();
			if (GetTable(table) != null && !statement.GetCreateIfNotExists())
			{
				throw App.Messaging.ErrorFactory2.Create("ExecuteException", "The table [{0}] already exists.", new object[] { table.GetName() });
			}
			JavaArrayList<ColumnInfo> columns = new JavaArrayList<ColumnInfo>();
			int ordinal = 0;
			foreach (SqlColumnDefinition definition in statement.GetColumnDefinitions())
			{
				columns.Add(App.Messaging.BatchDataAccess.CreateColumnInfo(table, definition, ordinal++));
			}
			lock (tables)
			{
				tables.Add(new MemoryTable(table, columns));
			}
		}

		/// <summary>
		/// DELETE empties the table; its columns stay.
		/// </summary>
		public void ClearTable(SqlDeleteStatement statement)
		{
			MemoryTable table = GetTable(statement.GetTable());
			if (table != null)
			{
				table.Clear();
			}
		}

		public void DropTable(SqlDropStatement statement)
		{
			lock (tables)
			{
				MemoryTable table = GetTable(statement.GetTable());
				if (table != null)
				{
					tables.Remove(table);
				}
			}
		}

		/// <summary>
		/// A SELECT gives the rows its criteria match, its wildcard resolved against the table's
		/// columns; an unknown table gives no rows. Any other statement affects no row.
		/// </summary>
		public IResultSet ExecuteQuery(SQLQuery q, QueryParameterCollection ps, int nRows)
		{
			SqlParser parser = q.GetQuery();
			SqlQueryStatement select = parser.GetSelect();
			if (select == null)
			{
				return new UpdateResultSet(0);
			}
			JavaArrayList<MIRORELItem> rows = new JavaArrayList<MIRORELItem>();
			ColumnInfo[] columns = new ColumnInfo[0];
			MemoryTable table = GetTable(select.GetTable());
			if (table != null)
			{
				foreach (MIRORELItem row in table.GetResults())
				{
					if (Matches(row, select.GetCriteria()))
					{
						rows.Add(row);
					}
				}
				columns = table.GetSchema();
			}
			App.Messaging.KeyValueMap<string, App.Messaging.ColumnInfoCollection> columnMap = new App.Messaging.KeyValueMap<string, App.Messaging.ColumnInfoCollection>();
			columnMap.Put(select.GetTableName().ToLower(), new App.Messaging.ColumnInfoCollection(columns));
			SqlParser resolved = App.Messaging.SqlWildcardResolver.ResolveParser(parser, columnMap, null);
			return new QueryResultSet(rows, resolved.GetSelect(), null, null);
		}

		private MemoryTable FindTable(SqlTable table, bool exact)
		{
			foreach (MemoryTable candidate in tables)
			{
				SqlTable known = candidate.GetSqlTable();
				if (Utilities.EqualIgnoreCase(known.GetName(), table.GetName()) && (!exact || Utilities.EqualIgnoreCase(known.GetCatalog(), table.GetCatalog()) && Utilities.EqualIgnoreCase(known.GetSchema(), table.GetSchema())))
				{
					return candidate;
				}
			}
			return null;
		}

		/// <summary>
		/// BatchDataAccess's filter: AND and OR conditions, and criteria comparing a column's text
		/// with the right side's, ignoring case; a right side that is absent or fails to evaluate
		/// matches only rows without a value. Any other node matches every row.
		/// </summary>
		private static bool Matches(MIRORELItem row, SqlExpression expression)
		{
			if (expression is SqlCondition)
			{
				SqlCondition condition = (SqlCondition)expression;
				if (condition.GetLogicOp() == SqlLogicalOperator.And)
				{
					return Matches(row, condition.GetLeft()) && Matches(row, condition.GetRight());
				}
				if (condition.GetLogicOp() == SqlLogicalOperator.Or)
				{
					return Matches(row, condition.GetLeft()) || Matches(row, condition.GetRight());
				}
			}
			else if (expression is SqlCriteria)
			{
				SqlCriteria criteria = (SqlCriteria)expression;
				string expected;
				try
				{
					expected = criteria.GetRight() == null ? null : criteria.GetRight().Evaluate().GetValueAsString(null);
				}
				catch (System.Exception)
				{
					expected = null;
				}
				string actual = row.GetAttr(criteria.GetResolvedLeftName());
				return expected == null ? actual == null : Utilities.EqualIgnoreCase(expected, actual);
			}
			return true;
		}
	}
}
