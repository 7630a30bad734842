using System;
using System.Data;
using System.Data.CData.DrabeDex;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
	// SELECT on Members, Products and the product sub-tables behind the beta-expiry check.
	public class ProviderSelectTests
	{
		private static string[] Column(DataTable table, string name)
		{
			return table.Rows.Cast<DataRow>().Select(row => Convert.ToString(row[name])).ToArray();
		}

		/// <summary>Search calls (one per page) the stand-in answered.</summary>
		private static int Searches(StringWriter log)
		{
			return log.ToString().Split('\n').Count(line => line.Contains("/search/"));
		}

		[Fact]
		public void SelectsProductSubTables()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				// One page of all products: a reply long enough to arrive in several pieces.
				DataTable all = Shop.Table(new GMOMakeShopCommand("SELECT * FROM ProductCategories", connection));
				Assert.Equal(new[] { "000000000001", "000000000001", "000000000002", "000000000003" }, Column(all, "BrandCode"));
				Assert.Equal(new[] { "001", "001001", "002", "001" }, Column(all, "CategoryCode"));
				DataTable one = Shop.Table(new GMOMakeShopCommand("SELECT * FROM ProductSelectOptions WHERE BrandCode = '000000000001'", connection));
				Assert.Equal(new[] { "1_1", "2_1", "3_2" }, Column(one, "OptionId"));

				// An outer join keeps the products without options, while the options are still searched per brand code.
				StringWriter log = new StringWriter();
				shop.Server.Log = log;
				DataTable left = Shop.Table(new GMOMakeShopCommand("SELECT p.BrandCode, s.OptionId FROM Products p LEFT JOIN ProductSelectOptions s ON s.BrandCode = p.BrandCode", connection));
				Assert.Equal(new[] { "000000000001", "000000000001", "000000000001", "000000000002", "000000000003" }, Column(left, "BrandCode"));
				Assert.Equal(new[] { "1_1", "2_1", "3_2", "", "" }, Column(left, "OptionId"));
				Assert.Equal(5, Searches(log));
				DataTable right = Shop.Table(new GMOMakeShopCommand("SELECT p.BrandCode, s.OptionId FROM ProductSelectOptions s RIGHT JOIN Products p ON s.BrandCode = p.BrandCode", connection));
				Assert.Equal(new[] { "1_1", "2_1", "3_2", "", "" }, Column(right, "OptionId"));
				DataTable members = Shop.Table(new GMOMakeShopCommand("SELECT m.MemberId, s.OptionId FROM Members m LEFT JOIN ProductSelectOptions s ON s.OptionStock = m.MemberPoint", connection));
				Assert.Equal(new[] { "taro", "hanako", "jiro" }, Column(members, "MemberId"));
				Assert.Equal(new[] { "", "", "" }, Column(members, "OptionId"));
			}
		}

		// The shop sorts only by a column with sort codes (other:orders); any other ORDER BY is sorted here.
		[Fact]
		public void OrdersByAColumnTheShopCannotSort()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				Assert.Equal(new[] { "hanako", "jiro", "taro" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members ORDER BY MemberName", connection)), "MemberId"));
				Assert.Equal(new[] { "jiro", "hanako", "taro" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members ORDER BY JoinDate DESC", connection)), "MemberId"));
			}
		}

		// Every page of a search is fetched (display_page up to total_count), and only those pages.
		[Theory]
		[InlineData("SELECT MemberId FROM Members", "taro,hanako,jiro")]
		[InlineData("SELECT BrandCode FROM Products", "000000000001,000000000002,000000000003")]
		public void FetchesEveryPage(string sql, string expected)
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				StringWriter log = new StringWriter();
				shop.Server.Log = log;
				shop.Server.PageSize = 2;
				DataTable table = Shop.Table(new GMOMakeShopCommand(sql, connection));
				Assert.Equal(expected.Split(','), Column(table, table.Columns[0].ColumnName));
				Assert.Equal(2, Searches(log));
			}
		}

		// A join reads pages of two searches by turns; after the other table's search the next page
		// is asked for again under a new access url, still by its display_page.
		[Fact]
		public void FetchesEveryPageBetweenAnotherTablesPages()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				shop.Server.PageSize = 1;
				Assert.Equal(new[] { "taro", "hanako", "jiro" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT m.MemberId, s.OptionId FROM Members m LEFT JOIN ProductSelectOptions s ON s.OptionStock = m.MemberPoint", connection)), "MemberId"));
				DataTable pairs = Shop.Table(new GMOMakeShopCommand("SELECT m.MemberId, p.BrandCode FROM Members m CROSS JOIN Products p", connection));
				Assert.Equal(new[] { "hanako", "jiro", "taro" }, Column(pairs, "MemberId").Distinct().OrderBy(id => id));
				Assert.Equal(9, pairs.Rows.Count);
			}
		}

		// Date ranges go to the search as its from/to fields in the column's date format: one page of
		// one match each shows the shop did the filtering. Shop times are Japan time (the mug was
		// modified 2024-01-15 18:00 there), reported and compared in UTC. A value written before the
		// column bounds the other side.
		[Theory]
		[InlineData("SELECT MemberId FROM Members WHERE JoinDate BETWEEN '2020-01-01' AND '2021-12-31'", "taro,hanako")]
		[InlineData("SELECT BrandCode FROM Products WHERE ModifiedDate >= '2024-01-01'", "000000000001,000000000002")]
		[InlineData("SELECT BrandCode FROM Products WHERE ModifiedDate <= '2024-01-15 09:00:00'", "000000000002,000000000003")]
		[InlineData("SELECT MemberId FROM Members WHERE '2021-01-01' <= JoinDate", "hanako,jiro")]
		[InlineData("SELECT BrandCode FROM Products WHERE '2024-01-01' > ModifiedDate", "000000000003")]
		public void SendsDateRangeFilters(string sql, string expected)
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				StringWriter log = new StringWriter();
				shop.Server.Log = log;
				shop.Server.PageSize = 1;
				DataTable table = Shop.Table(new GMOMakeShopCommand(sql, connection));
				Assert.Equal(expected.Split(','), Column(table, table.Columns[0].ColumnName));
				Assert.Equal(expected.Split(',').Length, Searches(log));
			}
		}

		// An OR is evaluated here over an unfiltered search: its left side's input must not go to the shop,
		// while an AND beside it and a lone key still do (one page of one member shows member_id was sent).
		[Fact]
		public void OrSendsNoInputOfItsLeftSide()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				StringWriter log = new StringWriter();
				shop.Server.Log = log;
				shop.Server.PageSize = 1;
				Assert.Equal(new[] { "taro" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members WHERE MemberId = 'taro'", connection)), "MemberId"));
				Assert.Equal(1, Searches(log));
				Assert.Equal(new[] { "taro", "hanako" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members WHERE MemberId = 'hanako' OR MemberId = 'taro'", connection)), "MemberId"));
				Assert.Equal(new[] { "taro", "hanako" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members WHERE MemberId = 'taro' OR GroupName = 'Gold'", connection)), "MemberId"));
				Assert.Equal(new[] { "taro" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members WHERE GroupName = 'Regular' AND (MemberId = 'hanako' OR MemberId = 'taro')", connection)), "MemberId"));
				Assert.Equal(new[] { "taro", "hanako", "jiro" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members WHERE JoinDate >= '2021-01-01' OR MemberId = 'taro'", connection)), "MemberId"));
				Assert.Equal(2, Shop.NonQuery(new GMOMakeShopCommand("UPDATE Members SET MemberPoint = 7 WHERE MemberId = 'hanako' OR MemberId = 'taro'", connection)));
				Assert.Equal(new[] { "7", "7", "0" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT MemberPoint FROM Members", connection)), "MemberPoint"));
				Assert.Equal(2, Shop.NonQuery(new GMOMakeShopCommand("DELETE FROM Members WHERE MemberId = 'jiro' OR MemberId = 'taro'", connection)));
				Assert.Equal(new[] { "hanako" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members", connection)), "MemberId"));
			}
		}

		// Each SELECT of a batch gives its own result; a SELECT affects no rows (-1), an UPDATE before it counts.
		[Fact]
		public void BatchOfSelectsGivesEveryResult()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				using (GMOMakeShopDataReader reader = Shop.Read(new GMOMakeShopCommand("SELECT MemberId FROM Members WHERE MemberId = 'taro'; SELECT MemberId FROM Members WHERE MemberId = 'jiro'", connection)))
				{
					Assert.True(reader.Read());
					Assert.Equal("taro", reader[0]);
					Assert.False(reader.Read());
					Assert.True(reader.NextResult());
					Assert.True(reader.Read());
					Assert.Equal("jiro", reader[0]);
					Assert.False(reader.NextResult());
					Assert.Equal(-1, reader.RecordsAffected);
				}
				using (GMOMakeShopDataReader reader = Shop.Read(new GMOMakeShopCommand("UPDATE Members SET Memo = 'Batch' WHERE MemberId = 'taro'; SELECT MemberId FROM Members WHERE MemberId IN ('taro', 'jiro')", connection)))
				{
					Assert.True(reader.Read());
					Assert.True(reader.Read());
					Assert.Equal(1, reader.RecordsAffected);
				}
			}
		}

		// A * the engine pushes down with LIMIT/OFFSET or a WHERE still gives the table's columns.
		[Fact]
		public void ExpandsStarWithLimitAndWhere()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				shop.Server.PageSize = 1;
				DataRow row = Assert.Single(Shop.Table(new GMOMakeShopCommand("SELECT * FROM Members LIMIT 1 OFFSET 1", connection)).Rows.Cast<DataRow>());
				Assert.Equal("hanako@example.com", row["Email"]);
				row = Assert.Single(Shop.Table(new GMOMakeShopCommand("SELECT * FROM Members WHERE MemberId = 'jiro'", connection)).Rows.Cast<DataRow>());
				Assert.Equal("Jiro Suzuki", row["MemberName"]);
			}
		}
	}
}
