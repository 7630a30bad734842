using DataAccess;
using EvdeFen.Sql;
using MelmeTro.core;
using Xunit;

namespace Tests
{
	/// <summary>
	/// What 017's gateway does with a statement before it runs: its daemon connection's rewrite,
	/// and the statement class its connection's factory builds for it.
	/// </summary>
	public class Statements017Tests
	{
		private static string Rewritten(string sql)
		{
			SqlParser query = SqlParser.Parse(sql);
			new JoinToWhereRewriter(null).Transform(query);
			return query.GetSelect().GetCriteria().ToString();
		}

		[Fact]
		public void TheDaemonCopiesAConstantFilterOnTheMainTableToTheColumnOfASingleInnerJoin()
		{
			// The join maps Orders.Id to Items.OrderId: the filter on Orders.Id is ANDed on for Items
			// too, the one on a column outside the join is not.
			Assert.Equal("[Orders].[Id] = 5 AND [Orders].[Shop] = 'a' AND [Items].[OrderId] = 5",
				Rewritten("SELECT * FROM Orders INNER JOIN Items ON Orders.Id = Items.OrderId WHERE Orders.Id = 5 AND Orders.Shop = 'a'"));
			// An OR in the filter, or an outer join, leaves the query as it was.
			Assert.Equal("[Orders].[Id] = 5 OR [Orders].[Shop] = 'a'",
				Rewritten("SELECT * FROM Orders INNER JOIN Items ON Orders.Id = Items.OrderId WHERE Orders.Id = 5 OR Orders.Shop = 'a'"));
			Assert.Equal("[Orders].[Id] = 5",
				Rewritten("SELECT * FROM Orders LEFT JOIN Items ON Orders.Id = Items.OrderId WHERE Orders.Id = 5"));
		}

		[Fact]
		public void TheConnectionsFactoryBuildsAStatementByKindWithSystemAndTempTablesFirst()
		{
			// A gateway data source over a connection (ConnectionDataSource) runs each parsed statement
			// through this factory; the connection keeps a quoted value of its string whole.
			ADODataConnection connection = new ADODataConnection("User=a;Password='x;y'");
			Assert.Equal("x;y", connection.GetConnectionProperty("password"));
			ADOStatementFactory factory = new ADOStatementFactory();
			Assert.IsType<QueryCommand5>(factory.CreateSingleStatement(connection, SqlParser.Parse("SELECT * FROM Orders")));
			Assert.IsType<BulkInsertStatement>(factory.CreateSingleStatement(connection, SqlParser.Parse("INSERT INTO Orders (Id) VALUES (1)")));
			Assert.IsType<SimpleQueryStatement>(factory.CreateSingleStatement(connection, SqlParser.Parse("DROP TABLE Orders")));
			// A system table, a temp table, SELECT INTO and SCOPE_IDENTITY() go before the plain kinds.
			Assert.IsType<QueryPreparationStatement>(factory.CreateSingleStatement(connection, SqlParser.Parse("SELECT * FROM sys_tables")));
			Assert.IsType<QueryStatement>(factory.CreateSingleStatement(connection, SqlParser.Parse("INSERT INTO [Orders#TEMP] (Id) VALUES (1)")));
			Assert.IsType<SelectIntoCommand>(factory.CreateSingleStatement(connection, SqlParser.Parse("SELECT * INTO [csv].[copy] FROM Orders")));
			EvdeFenStatement identity = factory.CreateSingleStatement(connection, SqlParser.Parse("SELECT SCOPE_IDENTITY()"));
			Assert.IsType<CachedResultStatement>(identity);
			Assert.Equal(1, identity.GetCommandType());
			// UPDATE, DELETE, EXEC and REPLICATE stop at the hidden names their statements' static
			// constructors read (SqlQueryExecutor, StoredProcedureStatement, ReplicateStatement).
		}

		[Fact]
		public void TheCriteriaInJoinRewriteMovesAnOrToTheFilterWhole()
		{
			// A non-column side of an ON goes to WHERE; an OR goes there whole, since moving one side
			// alone would AND it with the other and drop the rows only that side matched.
			SqlParser query = SqlParser.Parse("SELECT * FROM a INNER JOIN b ON a.x = b.x OR b.y = 5");
			new QueryNormalizer4(null, new System.Collections.Generic.List<System.Exception>()).Normalize(query.GetStatement(), null);
			Assert.Equal("SELECT [a].* FROM [a] INNER JOIN [b] WHERE [a].[x] = [b].[x] OR [b].[y] = 5",
				SqlBuilder.CreateBuilder().Build(query.GetStatement()));
		}
	}
}
