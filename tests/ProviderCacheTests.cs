using System;
using System.Data;
using System.Data.CData.DrabeDex;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
	// The cache database (CACHE statement, Offline) and the engine's local joins and aggregates, behind the
	// beta-expiry check.
	public class ProviderCacheTests
	{
		private static string[] Column(DataTable table, string name)
		{
			return table.Rows.Cast<DataRow>().Select(row => Convert.ToString(row[name])).ToArray();
		}

		// Runs body with a new temporary folder for the cache database, deleted afterwards.
		private static void WithCacheFolder(Action<string> body)
		{
			string folder = Path.Combine(Path.GetTempPath(), "cache-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				body(folder);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		// The shop has no join or grouping: both tables are read and joined, grouped and summed here.
		[Fact]
		public void JoinsAndAggregatesOrdersWithTheirLineItems()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				DataTable table = Shop.Table(new GMOMakeShopCommand("SELECT o.OrderNumber, COUNT(*) AS Items, SUM(i.Amount) AS Pieces"
					+ " FROM Orders o INNER JOIN OrderLineItems i ON i.OrderNumber = o.OrderNumber GROUP BY o.OrderNumber ORDER BY o.OrderNumber", connection));
				Assert.Equal(new[] { "1001", "1002" }, Column(table, "OrderNumber"));
				Assert.Equal(new[] { "2", "1" }, Column(table, "Items"));
				Assert.Equal(new[] { "3", "1" }, Column(table, "Pieces"));
			}
		}

		// CACHE writes the live rows to the cache database (System.Data.SQLite): in a CacheLocation folder as its
		// cache.db, or where CacheProvider and CacheConnection say. Offline=true then answers from there alone.
		[Theory]
		[InlineData("Cache Location={0}", "cache.db")]
		[InlineData("Cache Provider=System.Data.SQLite;Cache Connection=\"Data Source={0}/shop.db\"", "shop.db")]
		public void CachesMembersAndAnswersOffline(string setting, string file)
		{
			WithCacheFolder(folder =>
			{
				string cache = ";" + string.Format(setting, folder);
				string connectionString;
				using (var shop = new Shop())
				{
					connectionString = shop.ConnectionString;
					using (GMOMakeShopConnection connection = new GMOMakeShopConnection(connectionString + cache))
					{
						connection.Open();
						DataTable result = Shop.Table(new GMOMakeShopCommand("CACHE SELECT * FROM Members", connection));
						Assert.Equal(new[] { "3" }, Column(result, "AFFECTED_ROWS"));
					}
				}
				Assert.True(File.Exists(Path.Combine(folder, file)));
				// The stand-in is stopped: the rows come from the cache database.
				using (GMOMakeShopConnection connection = new GMOMakeShopConnection(connectionString + cache + ";Offline=true"))
				{
					connection.Open();
					DataTable members = Shop.Table(new GMOMakeShopCommand("SELECT MemberId, MemberName FROM Members WHERE MemberId <> 'taro' ORDER BY MemberId", connection));
					Assert.Equal(new[] { "hanako", "jiro" }, Column(members, "MemberId"));
					Assert.Equal(new[] { "Hanako Sato", "Jiro Suzuki" }, Column(members, "MemberName"));
					// The cache table keeps the shop's integer columns as integers: they compare and sort as numbers.
					DataTable points = Shop.Table(new GMOMakeShopCommand("SELECT MemberId, MemberPoint FROM Members WHERE MemberPoint > 99 ORDER BY MemberPoint DESC", connection));
					Assert.Equal(new[] { "hanako", "taro" }, Column(points, "MemberId"));
					Assert.Equal(typeof(int), points.Columns["MemberPoint"].DataType);
					Assert.Equal(new[] { "3" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT COUNT(*) AS N FROM Members", connection)), "N"));
					// A table that was never cached has no schema there.
					Exception error = Assert.ThrowsAny<Exception>(() => Shop.Table(new GMOMakeShopCommand("SELECT * FROM Products", connection)));
					Assert.Contains("Unable to get schema", error.Message);
				}
			});
		}

		// CACHE ... WITH DROPEXISTING sets the cached table aside and makes it anew with the query's columns, and
		// CACHE RENAME renames a cached table: both rename tables in the cache database (ALTER TABLE ... RENAME TO).
		[Fact]
		public void RecreatesAndRenamesCachedTables()
		{
			WithCacheFolder(folder =>
			{
				string cache = ";Cache Location=" + folder;
				string connectionString;
				using (var shop = new Shop())
				{
					connectionString = shop.ConnectionString;
					using (GMOMakeShopConnection connection = new GMOMakeShopConnection(connectionString + cache))
					{
						connection.Open();
						Shop.Table(new GMOMakeShopCommand("CACHE Picked SELECT MemberId FROM Members WHERE MemberId = 'taro'", connection));
						DataTable result = Shop.Table(new GMOMakeShopCommand("CACHE Picked WITH DROPEXISTING SELECT MemberId, JoinDate FROM Members WHERE MemberId = 'hanako'", connection));
						Assert.Equal(new[] { "1" }, Column(result, "AFFECTED_ROWS"));
						Shop.NonQuery(new GMOMakeShopCommand("CACHE RENAME Picked TO Renamed", connection));
					}
				}
				using (GMOMakeShopConnection connection = new GMOMakeShopConnection(connectionString + cache + ";Offline=true"))
				{
					connection.Open();
					DataRow row = (DataRow)Assert.Single(Shop.Table(new GMOMakeShopCommand("SELECT MemberId, JoinDate FROM Renamed", connection)).Rows);
					Assert.Equal("hanako", row["MemberId"]);
					Assert.Equal(new DateTime(2021, 6, 15), row["JoinDate"]);
					Exception error = Assert.ThrowsAny<Exception>(() => Shop.Table(new GMOMakeShopCommand("SELECT * FROM Picked", connection)));
					Assert.Contains("Unable to get schema", error.Message);
				}
			});
		}

		// CACHE and REPLICATE pass the rows they cache through the connection's SyncTransformSchema and
		// SyncTransformRow handlers: what the row handler drops (the member hanako, and her order 1002) is not cached.
		// The shop's default order search leaves out the canceled 1003, so Orders gives two rows.
		[Fact]
		public void CacheAndReplicateRaiseTheSyncTransformEvents()
		{
			WithCacheFolder(folder =>
			{
				string cache = ";Cache Location=" + folder;
				string connectionString;
				int schemas = 0, rows = 0;
				using (var shop = new Shop())
				{
					connectionString = shop.ConnectionString;
					using (GMOMakeShopConnection connection = new GMOMakeShopConnection(connectionString + cache))
					{
						connection.SyncTransformSchema += (sender, e) => schemas++;
						connection.SyncTransformRow += (sender, e) =>
						{
							rows++;
							if (Array.IndexOf(e.Row.Values, "hanako") >= 0)
								e.TransformedRows = new EvdeFen.Sql.TransformRow[0];
						};
						connection.Open();
						Shop.Table(new GMOMakeShopCommand("CACHE SELECT * FROM Members", connection));
						Assert.Equal(1, schemas);
						Assert.Equal(3, rows);
						Shop.Table(new GMOMakeShopCommand("REPLICATE Orders", connection));
						Assert.Equal(2, schemas);
						Assert.Equal(5, rows);
					}
				}
				using (GMOMakeShopConnection connection = new GMOMakeShopConnection(connectionString + cache + ";Offline=true"))
				{
					connection.Open();
					Assert.Equal(new[] { "jiro", "taro" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members ORDER BY MemberId", connection)), "MemberId"));
					Assert.Equal(new[] { "1001" }, Column(Shop.Table(new GMOMakeShopCommand("SELECT OrderNumber FROM Orders ORDER BY OrderNumber", connection)), "OrderNumber"));
				}
			});
		}

		// An Access cache column longer than Access's 255-character VARCHAR becomes LONGTEXT, whatever the flag.
		[Fact]
		public void AccessCacheTypesALongStringAsLongText()
		{
			var session = new App.Messaging.DatabaseSession("Microsoft.ACE.OLEDB.12.0", "");
			Assert.Equal("LONGTEXT", session.GetSqlType(true, "string", 300));
			Assert.Equal("VARCHAR(100)", session.GetSqlType(true, "string", 100));
		}

		// Cache column names that meet once their vowels are dropped are told apart by a trailing digit.
		[Fact]
		public void CacheColumnNamesThatMeetWithoutVowelsGetADigit()
		{
			var options = new App.Messaging.ConnectionOptions2();
			options.ColumnNameIncludeVowels = false;
			options.ColumnNameMaxSize = 30;
			var tables = new App.Messaging.KeyValueMap<string, App.Messaging.ColumnInfoCollection>();
			tables.Put("members", new App.Messaging.ColumnInfoCollection(new EvdeFen.Sql.ColumnInfo[] { EngineTests.Column(0, "members", "Name", 16), EngineTests.Column(1, "members", "Nm", 16) }));
			EvdeFen.Sql.SqlParser parser = EvdeFen.Sql.SqlParser.Parse("SELECT Name, Nm FROM members");
			new App.Messaging.CacheSchemaRewriter(tables, parser.GetStatement(), false, null, options, false).Modify(parser);
			Assert.Equal(new[] { "Nm", "N0" }, CacheColumnNames(parser));
			// With no maximum size set, the cache rewrite and the normalizer tell them apart as well.
			options.ColumnNameMaxSize = -1;
			parser = EvdeFen.Sql.SqlParser.Parse("SELECT Name, Nm FROM members");
			new App.Messaging.CacheSchemaRewriter(tables, parser.GetStatement(), false, null, options, false).Modify(parser);
			Assert.Equal(new[] { "Nm", "N0" }, CacheColumnNames(parser));
			parser = EvdeFen.Sql.SqlParser.Parse("SELECT Name, Nm FROM members");
			var normalizer = new App.Messaging.ColumnNameNormalizer();
			normalizer.SetMaxLength(-1);
			normalizer.SetStripVowels(true);
			normalizer.Modify(parser);
			Assert.Equal(new[] { "Nm", "N0" }, CacheColumnNames(parser));
		}

		private static string[] CacheColumnNames(EvdeFen.Sql.SqlParser parser)
		{
			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = parser.GetStatement().GetColumns();
			return Enumerable.Range(0, columns.Size()).Select(i => columns.Get(i).GetColumnName()).ToArray();
		}
	}
}
