using System;
using EvdeFen.Sql;
using Xunit;

namespace Tests
{
	public class SqlModelTests
	{
		// Each statement is parsed, built back to text, and that text parsed and built again:
		// the second text must equal the first, and the parse must give the expected kind.
		private static readonly object[][] Statements =
		{
			new object[] { "SELECT * FROM Orders", StatementType.SELECT },
			new object[] { "SELECT o.*, m.Name AS MemberName, 'x' AS Tag, 42 FROM Orders o, Members AS m", StatementType.SELECT },
			new object[] { "SELECT DISTINCT TOP 5 [Order Id], \"Total\", `Status` FROM [dbo].[Orders]", StatementType.SELECT },
			new object[] { "SELECT COUNT(*), COUNT(DISTINCT MemberId), UPPER(Name) + ' ' || Kana, -Price * (Qty + 1) / 2 % 3 FROM Orders", StatementType.SELECT },
			new object[] { "SELECT CAST(Price AS DECIMAL(10, 2)), CASE Status WHEN 1 THEN 'ok' WHEN 2 THEN 'ng' ELSE 'other' END, CASE WHEN Price > 10 THEN 1 END FROM Orders", StatementType.SELECT },
			new object[] { "SELECT * FROM Orders WHERE (Status = 1 OR Status <> 2) AND NOT Total >= 10 AND Name LIKE 'A%' AND Kana NOT LIKE '%!_%' ESCAPE '!'", StatementType.SELECT },
			new object[] { "SELECT * FROM Orders WHERE Id IN (1, 2, 3) AND MemberId NOT IN (SELECT Id FROM Members WHERE Blocked = TRUE)", StatementType.SELECT },
			new object[] { "SELECT * FROM Orders WHERE Price BETWEEN 1 AND 10 AND Memo IS NULL AND Note IS NOT NULL AND Total < @max AND Total > ?", StatementType.SELECT },
			new object[] { "SELECT * FROM Orders o WHERE EXISTS (SELECT 1 FROM Members m WHERE m.Id = o.MemberId) AND NOT EXISTS (SELECT 1 FROM Products)", StatementType.SELECT },
			new object[] { "SELECT o.Id, m.Name FROM Orders o INNER JOIN Members m ON o.MemberId = m.Id LEFT OUTER JOIN Products p ON p.Id = o.ProductId RIGHT JOIN Shops s ON s.Id = o.ShopId FULL JOIN Notes n ON n.OrderId = o.Id CROSS JOIN Flags", StatementType.SELECT },
			new object[] { "SELECT Status, COUNT(*) AS N FROM Orders GROUP BY Status HAVING COUNT(*) > 1 ORDER BY N DESC, Status ASC", StatementType.SELECT },
			new object[] { "SELECT * FROM Orders ORDER BY Id LIMIT 10 OFFSET 20", StatementType.SELECT },
			new object[] { "SELECT * FROM (SELECT Id, Total FROM Orders) AS t WHERE t.Total > 5", StatementType.SELECT },
			new object[] { "SELECT Id FROM Orders UNION SELECT Id FROM Members UNION ALL SELECT Id FROM Products ORDER BY Id", StatementType.SELECT },
			new object[] { "SELECT ROW_NUMBER() OVER (PARTITION BY MemberId ORDER BY Id DESC) FROM Orders", StatementType.SELECT },
			new object[] { "SELECT a FROM t1 UNION (SELECT a FROM t2 ORDER BY a LIMIT 1) ORDER BY a", StatementType.SELECT },
			new object[] { "WITH recent AS (SELECT Id FROM Orders WHERE Status = 1) SELECT * FROM recent", StatementType.SELECT },
			new object[] { "SELECT * FROM Orders CROSS APPLY JSONTABLE(Items) WITH (Code VARCHAR(20) '$.code', Qty INT) AS j", StatementType.SELECT },
			new object[] { "SELECT {fn UCASE(Name)}, {d '2020-01-01'} FROM Members WHERE Id = @@IDENTITY", StatementType.SELECT },
			new object[] { "SELECT Id INTO Archive FROM Orders", StatementType.SELECTINTO },
			new object[] { "INSERT INTO Members (Id, Name, Kana) VALUES (1, 'Taro', N'タロウ')", StatementType.INSERT },
			new object[] { "INSERT INTO Members (Id, Name) VALUES (@id, @name), (2, 'Jiro')", StatementType.INSERT },
			new object[] { "INSERT INTO Members (Id, Name) SELECT Id, Name FROM Members#TEMP", StatementType.INSERT },
			new object[] { "UPSERT INTO Members (Id, Name) VALUES (1, 'x')", StatementType.UPSERT },
			new object[] { "UPDATE Members SET Name = 'Hanako', Points = Points + 1 WHERE Id = @id", StatementType.UPDATE },
			new object[] { "DELETE FROM Members WHERE Id = 3 OR Name = 'it''s'", StatementType.DELETE },
			new object[] { "EXEC ChangeOrderStatus @OrderNumber = 'A-1', @Status = 2", StatementType.EXEC },
			new object[] { "EXECUTE ConfirmMember 'taro', 1", StatementType.EXEC },
			new object[] { "CALL UploadProduct(@code, 'name')", StatementType.CALL },
			new object[] { "CREATE TABLE IF NOT EXISTS Notes (Id INT NOT NULL, Body VARCHAR(200), PRIMARY KEY (Id))", StatementType.CREATE },
			new object[] { "DROP TABLE IF EXISTS Notes", StatementType.DROP },
			new object[] { "ALTER TABLE Notes ADD COLUMN Title VARCHAR(50) NOT NULL", StatementType.ALTERTABLE },
			new object[] { "GETDELETED FROM Orders WHERE Id > 5", StatementType.GETDELETED },
			new object[] { "CACHE Orders SELECT * FROM Orders WHERE Status = 1", StatementType.CACHE },
			new object[] { "REPLICATE [Orders]", StatementType.REPLICATE },
		};

		[Fact]
		public void StatementsSurviveParseBuildParse()
		{
			foreach (object[] row in Statements)
			{
				string sql = (string)row[0];
				SqlParser first = SqlParser.Parse(sql);
				Assert.True(first.GetFailedParseException() == null, sql + " -> " + first.GetFailedParseException());
				Assert.Equal((StatementType)row[1], first.GetStatementType());

				string text = SqlBuilder.CreateBuilder().Build(first.GetStatement());
				SqlParser second = SqlParser.Parse(text);
				Assert.True(second.GetFailedParseException() == null, text + " -> " + second.GetFailedParseException());
				Assert.Equal(first.GetStatementType(), second.GetStatementType());
				Assert.Equal(text, SqlBuilder.CreateBuilder().Build(second.GetStatement()));
			}

			// The parts read come back through the model.
			SqlSelectStatement select = (SqlSelectStatement)SqlParser.Parse(
				"SELECT o.Id AS OrderId, COUNT(*) FROM Orders o LEFT JOIN Members m ON o.MemberId = m.Id WHERE o.Total > @min GROUP BY o.Id ORDER BY o.Id DESC LIMIT 5").GetSelect();
			Assert.Equal("OrderId", select.GetColumns().Get(0).GetAlias());
			Assert.True(select.GetColumns().Get(0).HasAlias());
			Assert.Equal("COUNT", select.GetColumns().Get(1).GetColumnName());
			Assert.Equal("Orders", select.GetTable().GetName());
			Assert.Equal("o", select.GetTable().GetAlias());
			Assert.Equal(JoinType.LEFT, select.GetTable().GetJoin().GetJoinType());
			Assert.Equal("Members", select.GetTable().GetJoin().GetTable().GetName());
			Assert.Equal(ComparisonType.BIGGER, ((SqlCriteria)select.GetCriteria()).GetOperator());
			Assert.Equal(5, select.GetLimit());
			Assert.Equal(SortOrder.Desc, select.GetOrderBy().Get(0).GetOrder());
			Assert.Equal("@min", select.GetParameterList().Get(0).GetParameterName());

			// Named EXEC arguments keep their names; positional ones have none.
			SqlExecStatement exec = SqlParser.Parse("EXEC dbo.ChangeStatus @Id = 5, 'x'").GetExec();
			Assert.Equal("ChangeStatus", exec.GetTableName());
			Assert.Equal("dbo", exec.GetTable().GetSchema());
			Assert.Equal("@Id", exec.GetColumns().Get(0).GetColumnName());
			Assert.Null(exec.GetColumns().Get(1).GetColumnName());

			// Bound parameters are written with the target's parameter pattern.
			SqlParser bound = SqlParser.Parse("SELECT * FROM Orders WHERE Id = @id");
			bound.GetStatement().GetParameterList().Get(0).UpdateValue(new SqlValue(11, 7, null));
			Assert.Equal(7, bound.GetStatement().GetParameterList().Get(0).Evaluate().GetValueAsInt(-1));
			Assert.Equal("SELECT * FROM `Orders` WHERE `Id` = @id", SqlBuilder.CreateBuilder(SqlBuilder.MYSQL_DIALECT).Build(bound.GetStatement()));

			// Several statements in one batch.
			SqlParser[] batch = SqlParser.ParseAll("SELECT 1; DELETE FROM Orders WHERE Id = ';'; ");
			Assert.Equal(2, batch.Length);
			Assert.Equal(StatementType.DELETE, batch[1].GetStatementType());
		}

		[Fact]
		public void MalformedStatementReportsItsPosition()
		{
			SqlParser parser = SqlParser.Parse("SELECT Id FROM Orders WHERE AND Status = 1");
			Assert.Null(parser.GetStatement());
			Assert.Equal(StatementType.UNKNOWN, parser.GetStatementType());
			Exception error = parser.GetFailedParseException();
			Assert.NotNull(error);
			Assert.Equal("MirorelException", error.GetType().Name);
			Assert.Equal(28, error.Data["Position"]);
			Assert.Contains("position 28", error.Message);
			Assert.Contains("AND Status", error.Message);

			Exception unterminated = SqlParser.Parse("SELECT 'abc FROM Orders").GetFailedParseException();
			Assert.Equal(7, unterminated.Data["Position"]);

			Exception trailing = SqlParser.Parse("SELECT Id FROM Orders Members Shops").GetFailedParseException();
			Assert.Equal(30, trailing.Data["Position"]);

			// A tokenizer hands out the same error for a statement read piece by piece.
			SqlTokenizer tokenizer = new SqlTokenizer("DROP VIEW x");
			Exception thrown = Assert.ThrowsAny<Exception>(() => SqlParser.ParseStatement(tokenizer, null));
			Assert.Equal(5, thrown.Data["Position"]);
		}
	}
}
