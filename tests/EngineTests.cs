using System;
using System.Collections.Generic;
using App.Messaging;
using EvdeFen.Sql;
using Xunit;

namespace Tests
{
	// The query engine as the provider joins it (DataAccessRegistry: DelegatingDataAccess over
	// ExecutionModel over the data access below it), with that lower data access answering from
	// rows held in memory instead of the shop's HTTP API. The engine gets the table's rows and
	// evaluates the rest itself.
	public class EngineTests
	{
		private sealed class Table
		{
			public string Name;
			public ColumnInfo[] Columns;
			public List<object[]> Rows = new List<object[]>();
		}

		// Rows of one table in column order; Absolute(-1) rewinds, as the engine does between joins.
		private sealed class MemoryResultSet : IResultSet
		{
			private readonly ColumnInfo[] columns;
			private readonly List<object[]> rows;
			private int index = -1;

			public MemoryResultSet(ColumnInfo[] columns, List<object[]> rows)
			{
				this.columns = columns;
				this.rows = rows;
			}

			public bool Previous() { return --index >= 0; }
			public bool Next() { return ++index < rows.Count; }
			public bool Absolute(int row) { index = row; return row >= 0 && row < rows.Count; }
			public void Close() { }
			public ColumnInfo[] GetMetadata() { return columns; }
			public object GetValue(int colIndex) { return rows[index][colIndex]; }
			public object GetValue(int colIndex, int dataType) { return rows[index][colIndex]; }
			public int GetColumnCount() { return columns.Length; }
			public int GetRowsAffected() { return -1; }
			public void AddNextPageWatcher(INextPageWatcher watcher) { }
		}

		// The lowest data access of the chain: every SELECT the engine pushes down to it is answered
		// with all rows of the table it names.
		private sealed class MemoryDataAccess : IDataAccess
		{
			private readonly Dictionary<string, Table> tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
			public readonly List<string> Queries = new List<string>();

			public void Add(Table table) { tables[table.Name] = table; }

			public IResultSet ExecuteQuery(SQLQuery sqlQuery, QueryParameterCollection commandParameters, int behavior)
			{
				Queries.Add(sqlQuery.GetQuery().GetOriginal());
				Table table = tables[sqlQuery.GetQuery().GetStatement().GetTableName()];
				return new MemoryResultSet(table.Columns, table.Rows);
			}

			public ColumnInfo[] GetColumns(string catalog, string schema, string table)
			{
				return tables.ContainsKey(table) ? tables[table].Columns : new ColumnInfo[0];
			}

			public TableInfo[] GetTables(string catalog, string schema, string table) { return new TableInfo[0]; }
			public TableInfo[] GetViews(string catalog, string schema, string view) { return new TableInfo[0]; }
			public IndexInfo[] GetIndexes(string catalog, string schema, string table) { return new IndexInfo[0]; }
			public SpInfo[] GetProcedures(string catalog, string schema, string procedure) { return new SpInfo[0]; }
			public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure) { return new SpParameterInfo[0]; }
			public string[] GetCatalogs() { return new string[0]; }
			public SchemaInfo[] GetSchemas(string catalog) { return new SchemaInfo[0]; }
			public DbOption GetDbOption() { return null; }
			public IDataAccess GetNext() { return null; }
			public int GetIsolationLevel() { return 0; }
			public bool GetAutoCommit() { return true; }
			public IResultSet PrepareQuery(SQLQuery sqlQuery) { return null; }
			public void TestConnection() { }
			public void Connect() { }
			public void Disconnect() { }
			public void Reset() { }
			public void SetAutoCommit(bool commitOption) { }
			public void BeginTransaction() { }
			public void CommitTransaction() { }
			public void RollbackTransaction() { }
			public void SetIsolationLevel(int level) { }
		}

		// A connection whose data access chain is the engine over the rows in memory.
		private sealed class MemoryConnection : PooledConnection
		{
			public IDataAccess Chain;

			public MemoryConnection() : base("Engine test") { }

			public override IDataAccess GetDataAccess() { return Chain; }
		}

		internal static ColumnInfo Column(int ordinal, string table, string name, int dataType)
		{
			return new MetaInfo(ordinal, "", "", table, table, name, name, dataType, 0, 100, 0, 0, false, false, false, true, false, false, false, null, null, null);
		}

		private static IDataAccess CreateEngine(out MemoryDataAccess rows)
		{
			Table orders = new Table();
			orders.Name = "Orders";
			// Type codes: 11 int, 16 string, 8 double.
			orders.Columns = new ColumnInfo[]
			{
				Column(0, "Orders", "Id", 11),
				Column(1, "Orders", "Customer", 16),
				Column(2, "Orders", "Amount", 8),
				Column(3, "Orders", "Status", 16),
			};
			orders.Rows.Add(new object[] { 1, "alice", 10.5, "paid" });
			orders.Rows.Add(new object[] { 2, "bob", 20.0, "open" });
			orders.Rows.Add(new object[] { 3, "alice", 5.0, "paid" });
			orders.Rows.Add(new object[] { 4, "carol", 7.25, "paid" });
			orders.Rows.Add(new object[] { 5, "bob", 1.0, "paid" });
			rows = new MemoryDataAccess();
			rows.Add(orders);

			// As DataAccessRegistry joins it: the engine over the rows, and above it the layer that
			// evaluates the select list's functions on the engine's result.
			MemoryConnection connection = new MemoryConnection();
			IDataAccess chain = new DelegatingDataAccess(connection, new ExecutionModel(connection, rows));
			connection.Chain = chain;
			chain.Connect();
			return chain;
		}

		private static List<object[]> Read(IResultSet result)
		{
			List<object[]> read = new List<object[]>();
			while (result.Next())
			{
				object[] row = new object[result.GetColumnCount()];
				for (int i = 0; i < row.Length; i++)
				{
					row[i] = result.GetValue(i);
				}
				read.Add(row);
			}
			result.Close();
			return read;
		}

		[Fact]
		public void SelectOverRowsInMemoryFiltersGroupsAggregatesAndSorts()
		{
			MemoryDataAccess rows;
			IDataAccess engine = CreateEngine(out rows);

			IResultSet result = engine.ExecuteQuery(new SQLQuery(SqlParser.Parse(
				"SELECT UPPER(Customer) AS Name, SUM(Amount) AS Total, COUNT(*) AS N FROM Orders WHERE Status = 'paid' GROUP BY Customer ORDER BY Total DESC"), 1), null, 0);

			ColumnInfo[] columns = result.GetMetadata();
			Assert.Equal(new[] { "Name", "Total", "N" }, Array.ConvertAll(columns, c => c.GetColumnAlias()));
			List<object[]> read = Read(result);
			Assert.Equal(3, read.Count);
			// bob's open order is filtered out by the WHERE before grouping.
			Assert.Equal("ALICE", read[0][0]);
			Assert.Equal(15.5, Convert.ToDouble(read[0][1]));
			Assert.Equal(2L, Convert.ToInt64(read[0][2]));
			Assert.Equal("CAROL", read[1][0]);
			Assert.Equal(7.25, Convert.ToDouble(read[1][1]));
			Assert.Equal(1L, Convert.ToInt64(read[1][2]));
			Assert.Equal("BOB", read[2][0]);
			Assert.Equal(1.0, Convert.ToDouble(read[2][1]));
			Assert.Equal(1L, Convert.ToInt64(read[2][2]));
			// The engine read the table from the data access below it.
			Assert.NotEmpty(rows.Queries);
		}

		// The metadata cache layer hands the query's rows up from the data access below it.
		[Fact]
		public void CachingLayerReturnsTheRowsOfTheLayerBelow()
		{
			MemoryDataAccess rows;
			CreateEngine(out rows);
			IDataAccess caching = new CachingDataAccess(new MemoryConnection(), rows);

			IResultSet result = caching.ExecuteQuery(new SQLQuery(SqlParser.Parse("SELECT * FROM Orders"), 1), null, 0);

			Assert.NotNull(result);
			Assert.Equal(5, Read(result).Count);
		}

		[Fact]
		public void UnknownFunctionIsReported()
		{
			MemoryDataAccess rows;
			IDataAccess engine = CreateEngine(out rows);

			Exception error = Assert.ThrowsAny<Exception>(() =>
				Read(engine.ExecuteQuery(new SQLQuery(SqlParser.Parse("SELECT NOSUCHFUNCTION(Customer) FROM Orders"), 1), null, 0)));
			Assert.Contains("Unknown function: NOSUCHFUNCTION", error.Message);
		}

		[Fact]
		public void FromPartsFunctionsReadTheFractionInUnitsOfThePrecision()
		{
			MemoryDataAccess rows;
			IDataAccess engine = CreateEngine(out rows);

			List<object[]> read = Read(engine.ExecuteQuery(new SQLQuery(SqlParser.Parse(
				"SELECT DATETIME2FROMPARTS(2011, 8, 15, 14, 23, 44, 5, 3) AS A, DATETIME2FROMPARTS(2011, 8, 15, 14, 23, 44, 5, 1) AS B, "
				+ "DATETIME2FROMPARTS(2011, 8, 15, 14, 23, 44, 1234567, 7) AS C, TIMEFROMPARTS(9, 5, 3, 5, 3) AS D FROM Orders WHERE Id = 1"), 1), null, 0));
			Assert.Single(read);
			Func<object, DateTime> date = value => value is DateValue ? ((DateValue)value).GetValue() : Convert.ToDateTime(value);
			Assert.Equal(new DateTime(2011, 8, 15, 14, 23, 44, 5), date(read[0][0]));
			Assert.Equal(new DateTime(2011, 8, 15, 14, 23, 44, 500), date(read[0][1]));
			Assert.Equal(new DateTime(2011, 8, 15, 14, 23, 44, 123), date(read[0][2]));
			Assert.Equal("9:5:3.005", read[0][3]);
		}

		[Fact]
		public void NCountDateLiteralKeepsTheCountOfItsOwnLookup()
		{
			MemoryConnection connection = new MemoryConnection();
			Func<string, SqlFormulaColumn> literal = sql =>
				(SqlFormulaColumn)((SqlSelectStatement)SqlParser.Parse("SELECT " + sql + " FROM Orders").GetStatement()).GetColumns().Get(0);

			DateLiteralHandler five = DateLiteralRegistry.FindHandler(literal("LAST_N_DAYS(5)"), connection);
			DateLiteralHandler three = DateLiteralRegistry.FindHandler(literal("LAST_N_DAYS(3)"), connection);
			DateLiteralHandler none = DateLiteralRegistry.FindHandler(literal("LAST_N_DAYS()"), connection);
			Assert.Equal(5, five.DayCount);
			Assert.Equal(3, three.DayCount);
			Assert.Equal(0, none.DayCount);
		}
	}
}
