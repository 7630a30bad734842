using System.Data;
using System.Data.CData.DrabeDex;
using Xunit;

namespace Tests
{
	public class ProviderEngineTests
	{
		// A computed column's declared type is the type of its values, so the typed getters read them.
		[Fact]
		public void TypesComputedColumnsByTheirValues()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				using (GMOMakeShopDataReader reader = Shop.Read(new GMOMakeShopCommand("SELECT MemberPoint * 2 AS X, (SELECT COUNT(*) FROM Members) AS C, "
					+ "DATEPART(week, '2024-01-10') AS W, CHAR_LENGTH(MemberId) AS L, OCTET_LENGTH(MemberName) AS O FROM Members WHERE MemberId = 'hanako'", connection)))
				{
					Assert.True(reader.Read());
					for (int i = 0; i < reader.FieldCount; i++)
					{
						Assert.Equal(reader.GetFieldType(i), reader.GetValue(i).GetType());
					}
					Assert.Equal(1120, System.Convert.ToInt32(reader.GetValue(0)));
					Assert.Equal(3, System.Convert.ToInt32(reader.GetValue(1)));
					Assert.Equal(2, System.Convert.ToInt32(reader.GetValue(2)));
					Assert.Equal(6, reader.GetInt32(3));
					Assert.Equal(11, reader.GetInt32(4));
				}
				// ISNULL's second value comes in the first one's type.
				DataRow row = (DataRow)Assert.Single(Shop.Table(new GMOMakeShopCommand("SELECT ISNULL(Birthday, '2000-05-05') AS B FROM Members WHERE MemberId = 'jiro'", connection)).Rows);
				Assert.Equal(new System.DateTime(2000, 5, 5), row["B"]);
				// ISNULL(NULL, column) takes the column's type from its dynamic binding.
				row = (DataRow)Assert.Single(Shop.Table(new GMOMakeShopCommand("SELECT ISNULL(NULL, MemberName) AS N FROM Members WHERE MemberId = 'jiro'", connection)).Rows);
				Assert.Equal("Jiro Suzuki", row["N"]);
			}
		}

		// DATEPART reads the fraction of a second.
		[Fact]
		public void EvaluatesDatePartFractions()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				DataRow row = (DataRow)Assert.Single(Shop.Table(new GMOMakeShopCommand("SELECT DATEPART(microsecond, '2024-01-01 13:45:10.123') AS U, DATEPART(nanosecond, '2024-01-01 13:45:10.123') AS N", connection)).Rows);
				Assert.Equal(123000, System.Convert.ToInt32(row["U"]));
				Assert.Equal(123000000, System.Convert.ToInt32(row["N"]));
			}
		}

		// LIKE reads a bracketed _ as itself; NULL IN (...) is unknown, so NOT (x IN ...) drops it as NOT IN does.
		[Fact]
		public void FiltersLikeBracketsAndInOnNull()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				Assert.Empty(Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members WHERE Email LIKE '%[_]%'", connection)).Rows);
				Assert.Equal(new[] { "taro" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members WHERE NOT (Memo IN ('x'))", connection)), "MemberId"));
				Assert.Equal(new[] { "taro" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members WHERE Memo NOT IN ('x')", connection)), "MemberId"));
			}
		}

		// OFFSET without FETCH, and LIMIT -1 as EF's Skip sends it, skip rows.
		[Fact]
		public void SkipsRowsWithoutALimit()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				Assert.Equal(new[] { "jiro", "taro" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members ORDER BY MemberId OFFSET 1 ROWS", connection)), "MemberId"));
				Assert.Equal(new[] { "jiro", "taro" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members ORDER BY MemberId LIMIT -1 OFFSET 1", connection)), "MemberId"));
			}
		}

		[Fact]
		public void EvaluatesFunctionsAndSubqueriesLocally()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				// COALESCE, NULLIF and IIF are rewritten to CASE; CONVERT is read as CAST; the date
				// part of DATEADD is a keyword.
				DataTable table = Shop.Table(new GMOMakeShopCommand("SELECT COALESCE(NULL, MemberName) AS C, NULLIF(MemberId, 'hanako') AS N, IIF(GroupId = 2, 'two', 'other') AS I, "
					+ "CONVERT(INT, GroupId) + 1 AS V, DATEADD(day, 1, JoinDate) AS D FROM Members WHERE MemberId = 'hanako'", connection));
				DataRow row = (DataRow)Assert.Single(table.Rows);
				Assert.Equal("Hanako Sato", row["C"]);
				Assert.Equal(System.DBNull.Value, row["N"]);
				Assert.Equal("two", row["I"]);
				Assert.Equal(3, System.Convert.ToInt32(row["V"]));
				Assert.Equal(new System.DateTime(2021, 6, 16), System.Convert.ToDateTime(row["D"]));

				// Arithmetic is lifted into EXPR formulas: '+' adds numbers and joins text, and an
				// aggregate sums the computed numbers.
				row = (DataRow)Assert.Single(Shop.Table(new GMOMakeShopCommand("SELECT 1 + GroupId AS X, MemberId + '-' AS S FROM Members WHERE MemberId = 'taro'", connection)).Rows);
				Assert.Equal(2, System.Convert.ToInt32(row["X"]));
				Assert.Equal("taro-", row["S"]);
				// A query without a table is answered locally.
				row = (DataRow)Assert.Single(Shop.Table(new GMOMakeShopCommand("SELECT UPPER('abc') AS U", connection)).Rows);
				Assert.Equal("ABC", row["U"]);
				// EXPR reads a comparison in parentheses as true/false, and a minus after "(" as a sign; STR rounds to
				// the places it shows: 123.6 with no decimals gives 124, and 123.96 at one place carries into the whole part.
				row = (DataRow)Assert.Single(Shop.Table(new GMOMakeShopCommand("SELECT EXPR('(2 > 1)') AS C, EXPR('(-2) + 5') AS M, STR(123.6) AS S, STR(123.96, 6, 1) AS T", connection)).Rows);
				Assert.Equal("true", System.Convert.ToString(row["C"]));
				Assert.Equal(3, System.Convert.ToInt32(row["M"]));
				Assert.Equal("124", row["S"]);
				Assert.Equal("124.0", row["T"]);
				// JSON_COUNT with only the document counts its values; PATINDEX reads "." in the pattern as itself.
				row = (DataRow)Assert.Single(Shop.Table(new GMOMakeShopCommand("SELECT JSON_COUNT('[1,2,3]') AS J, PATINDEX('%a.b%', 'axb a.b') AS P", connection)).Rows);
				Assert.Equal(3, System.Convert.ToInt32(row["J"]));
				Assert.Equal(5, System.Convert.ToInt32(row["P"]));
				row = (DataRow)Assert.Single(Shop.Table(new GMOMakeShopCommand("SELECT SUM(GroupId * 2) AS S FROM Members", connection)).Rows);
				Assert.Equal(8, System.Convert.ToInt32(row["S"]));

				// Plain columns keep their values under an alias, in a join and in a derived table;
				// ORDER BY 1 names the first select column.
				table = Shop.Table(new GMOMakeShopCommand("SELECT t.G, t.B FROM (SELECT m.GroupId AS G, o.BuyerId AS B FROM Members m JOIN Orders o ON o.BuyerId = m.MemberId) t ORDER BY 1 DESC", connection));
				Assert.Equal(new[] { "2", "1" }, Column(table, "G"));
				Assert.Equal(new[] { "hanako", "taro" }, Column(table, "B"));

				// A correlated EXISTS: only members who bought something.
				table = Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members m WHERE EXISTS (SELECT 1 FROM Orders o WHERE o.BuyerId = m.MemberId) ORDER BY MemberId", connection));
				Assert.Equal(new[] { "hanako", "taro" }, Column(table, "MemberId"));

				// DISTINCT is applied locally; each UNION branch keeps its own WHERE.
				table = Shop.Table(new GMOMakeShopCommand("SELECT DISTINCT GroupId FROM Members ORDER BY GroupId", connection));
				Assert.Equal(new[] { "1", "2" }, Column(table, "GroupId"));
				table = Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members WHERE GroupId = 2 UNION SELECT MemberId FROM Members WHERE MemberId = 'jiro'", connection));
				Assert.Equal(new[] { "hanako", "jiro" }, Column(table, "MemberId"));
			}
		}

		// SELECT * and t.* over a derived table give its columns, in their own types, and its rows:
		// plain, computed and joined columns, and the derived table joined with a table.
		[Fact]
		public void ExpandsStarOverADerivedTable()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				foreach (string query in new[] { "SELECT MemberId, GroupName FROM Members", "SELECT MemberId, MemberPoint * 2 AS X FROM Members",
					"SELECT o.BuyerId AS MemberId, m.GroupId AS G FROM Members m JOIN Orders o ON o.BuyerId = m.MemberId" })
				{
					DataTable expected = Shop.Table(new GMOMakeShopCommand(query + " ORDER BY MemberId", connection));
					foreach (string star in new[] { "*", "t.*" })
					{
						DataTable table = Shop.Table(new GMOMakeShopCommand("SELECT " + star + " FROM (" + query + ") t ORDER BY MemberId", connection));
						Assert.Equal(expected.Columns.Count, table.Columns.Count);
						foreach (DataColumn column in expected.Columns)
						{
							Assert.Equal(column.DataType, table.Columns[column.Ordinal].DataType);
							Assert.Equal(Column(expected, column.ColumnName), Column(table, column.ColumnName));
						}
					}
				}
				foreach (string columns in new[] { "*", "t.*, o.OrderNumber" })
				{
					DataTable table = Shop.Table(new GMOMakeShopCommand("SELECT " + columns + " FROM (SELECT MemberId FROM Members) t JOIN Orders o ON o.BuyerId = t.MemberId ORDER BY t.MemberId", connection));
					Assert.Equal(new[] { "hanako", "taro" }, Column(table, "MemberId"));
					Assert.Equal(new[] { "1002", "1001" }, Column(table, "OrderNumber"));
				}
			}
		}

		// ORDER BY 2 counts the columns of * and t.* (of a table, a derived table and a union) as
		// the select list has them, also beside another column.
		[Fact]
		public void OrdersByPositionsOverAStar()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				Assert.Equal(new[] { "hanako", "jiro", "taro" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT * FROM Members ORDER BY 1", connection)), "MemberId"));
				Assert.Equal(new[] { "taro", "jiro", "hanako" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT m.* FROM Members m ORDER BY 2 DESC", connection)), "MemberId"));
				Assert.Equal(new[] { "taro", "jiro", "hanako" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT MemberPoint AS P, * FROM Members ORDER BY 2 DESC", connection)), "MemberId"));
				Assert.Equal(new[] { "hanako", "jiro", "taro" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT *, MemberPoint AS P FROM Members ORDER BY 2", connection)), "MemberId"));
				Assert.Equal(new[] { "hanako", "jiro", "taro" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT * FROM Members UNION SELECT * FROM Members ORDER BY 1", connection)), "MemberId"));
				DataTable table = Shop.Table(new GMOMakeShopCommand("SELECT t.* FROM (SELECT MemberId, MemberPoint * 2 AS X FROM Members) t ORDER BY 2 DESC", connection));
				Assert.Equal(new[] { "hanako", "taro", "jiro" }, Column(table, "MemberId"));
				table = Shop.Table(new GMOMakeShopCommand("SELECT * FROM (SELECT MemberId, GroupName FROM Members) t ORDER BY 2 DESC, 1", connection));
				Assert.Equal(new[] { "jiro", "taro", "hanako" }, Column(table, "MemberId"));
			}
		}

		[Fact]
		public void PlusJoinsStringsAndAddsNumbers()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				// Two String columns and two string literals are joined even when they read as numbers.
				DataRow row = (DataRow)Assert.Single(Shop.Table(new GMOMakeShopCommand("SELECT HomePrefectureCode + HomePost AS X, '01' + '02' AS Y, 1 + GroupId AS Z FROM Members WHERE MemberId = 'taro'", connection)).Rows);
				Assert.Equal("131500001", row["X"]);
				Assert.Equal("0102", row["Y"]);
				Assert.Equal(2, System.Convert.ToInt32(row["Z"]));
			}
		}

		[Fact]
		public void AggregatesInsideExpressionsKeepTheirOwnValues()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				DataRow row = (DataRow)Assert.Single(Shop.Table(new GMOMakeShopCommand("SELECT COUNT(Memo) + 0 AS A, COUNT(*) + 0 AS B FROM Members", connection)).Rows);
				Assert.Equal(1, System.Convert.ToInt32(row["A"]));
				Assert.Equal(3, System.Convert.ToInt32(row["B"]));
				row = (DataRow)Assert.Single(Shop.Table(new GMOMakeShopCommand("SELECT UPPER(MAX(GroupName)) AS G, UPPER(MAX(MemberId)) AS M FROM Members", connection)).Rows);
				Assert.Equal("REGULAR", row["G"]);
				Assert.Equal("TARO", row["M"]);
				// DISTINCT stays on an aggregate of arithmetic, and on the second of two aggregates named alike.
				row = (DataRow)Assert.Single(Shop.Table(new GMOMakeShopCommand("SELECT COUNT(DISTINCT GroupId + 0) AS C FROM Members", connection)).Rows);
				Assert.Equal(2, System.Convert.ToInt32(row["C"]));
				row = (DataRow)Assert.Single(Shop.Table(new GMOMakeShopCommand("SELECT COUNT(DISTINCT GroupId), COUNT(DISTINCT GroupName) FROM Members", connection)).Rows);
				Assert.Equal(2, System.Convert.ToInt32(row[0]));
				Assert.Equal(2, System.Convert.ToInt32(row[1]));
			}
		}

		[Fact]
		public void UnionReturnsEachRowOnceInTheFirstQuerysTypes()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				DataTable table = Shop.Table(new GMOMakeShopCommand("SELECT GroupName FROM Members UNION SELECT GroupName FROM Members", connection));
				Assert.Equal(new[] { "Regular", "Gold" }, Column(table, "GroupName"));
				// A branch without a table.
				table = Shop.Table(new GMOMakeShopCommand("SELECT GroupName FROM Members UNION SELECT 'Platinum'", connection));
				Assert.Equal(new[] { "Regular", "Gold", "Platinum" }, Column(table, "GroupName"));
				// The second query's numbers come as the first query's strings.
				System.Collections.Generic.List<object> values = new System.Collections.Generic.List<object>();
				using (GMOMakeShopDataReader reader = Shop.Read(new GMOMakeShopCommand("SELECT GroupName FROM Members UNION SELECT GroupId FROM Members", connection)))
				{
					while (reader.Read())
					{
						values.Add(reader.GetValue(0));
					}
				}
				Assert.Equal(new object[] { "Regular", "Gold", "1", "2" }, values);
			}
		}

		[Fact]
		public void SubqueriesCompareAndComputeAsWritten()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				// ALL and ANY compare with every value of the subquery; = ANY is IN.
				DataTable table = Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members WHERE MemberPoint >= ALL (SELECT MemberPoint FROM Members)", connection));
				Assert.Equal(new[] { "hanako" }, Column(table, "MemberId"));
				table = Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members WHERE MemberId <> ALL (SELECT BuyerId FROM Orders)", connection));
				Assert.Equal(new[] { "jiro" }, Column(table, "MemberId"));
				table = Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members WHERE MemberPoint > ANY (SELECT MemberPoint FROM Members) ORDER BY MemberId", connection));
				Assert.Equal(new[] { "hanako", "taro" }, Column(table, "MemberId"));
				table = Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members WHERE MemberId = ANY (SELECT BuyerId FROM Orders) ORDER BY MemberId", connection));
				Assert.Equal(new[] { "hanako", "taro" }, Column(table, "MemberId"));

				// A subquery as an operand of arithmetic.
				table = Shop.Table(new GMOMakeShopCommand("SELECT MemberId, MemberPoint - (SELECT MIN(MemberPoint) FROM Members) AS D, MemberPoint + (SELECT MAX(MemberPoint) FROM Members) AS S FROM Members ORDER BY MemberId", connection));
				Assert.Equal(new[] { "560", "0", "120" }, Column(table, "D"));
				Assert.Equal(new[] { "1120", "560", "680" }, Column(table, "S"));
			}
		}

		private static string[] Column(DataTable table, string name)
		{
			string[] values = new string[table.Rows.Count];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = System.Convert.ToString(table.Rows[i][name]);
			}
			return values;
		}

		// DATEPART's iso_week is the ISO 8601 week: 2021-01-01, a Friday, is in week 53 of 2020.
		[Fact]
		public void DatePartFormatterReadsTheIsoWeek()
		{
			Assert.Equal("53", new App.Messaging.DatePartFunction2().Evaluate(new[] { "iso_week", "2021-01-01" }));
		}

		// A cross apply yields no row for source rows whose table reader has no values, also two in a row.
		[Fact]
		public void CrossApplySkipsSourceRowsWithoutValues()
		{
			App.Messaging.ListResultSet source = new App.Messaging.ListResultSet(new EvdeFen.Sql.ColumnInfo[0]);
			source.AddRow(new App.Messaging.ObjectList3 { "" });
			source.AddRow(new App.Messaging.ObjectList3 { "" });
			App.Messaging.CrossApplyResultSet result = new App.Messaging.CrossApplyResultSet(source, new App.Messaging.PooledConnection("Cross apply test"),
				new App.Messaging.IResultReader[0], new App.Messaging.ISqlVisitor[] { new App.Messaging.CsvTableReader(source, 0, null) });
			Assert.False(result.Next());
			// Nor for a source row where one of two readers has no values.
			source = new App.Messaging.ListResultSet(new EvdeFen.Sql.ColumnInfo[0]);
			source.AddRow(new App.Messaging.ObjectList3 { "", "x,y" });
			EvdeFen.Sql.SqlCrossApply apply = EvdeFen.Sql.SqlParser.Parse("SELECT * FROM T CROSS APPLY DELIMITEDTABLE(B) WITH (V VARCHAR(10)) AS d").GetSelect().GetTable().GetCrossApply();
			result = new App.Messaging.CrossApplyResultSet(source, new App.Messaging.PooledConnection("Cross apply test"), new App.Messaging.IResultReader[0],
				new App.Messaging.ISqlVisitor[] { new App.Messaging.CsvTableReader(source, 0, null), new App.Messaging.CsvTableReader(source, 1, apply) });
			Assert.False(result.Next());
		}
	}
}
