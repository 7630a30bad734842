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

		[Fact]
		public void CachesMembersAndAnswersOffline()
		{
			string folder = Path.Combine(Path.GetTempPath(), "cache-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string cache = ";Cache Location=" + Path.Combine(folder, "shop.db");
			try
			{
				string connectionString;
				using (var shop = new Shop())
				{
					connectionString = shop.ConnectionString;
					using (GMOMakeShopConnection connection = new GMOMakeShopConnection(connectionString + cache))
					{
						connection.Open();
						DataTable result = Shop.Table(new GMOMakeShopCommand("CACHE SELECT * FROM Members", connection));
						Assert.Equal("3", Convert.ToString(result.Rows[0]["AFFECTED_ROWS"]));
					}
				}
				// The stand-in is stopped: the rows come from the cache database.
				using (GMOMakeShopConnection connection = new GMOMakeShopConnection(connectionString + cache + ";Offline=true"))
				{
					connection.Open();
					DataTable members = Shop.Table(new GMOMakeShopCommand("SELECT MemberId, MemberName FROM Members ORDER BY MemberId", connection));
					Assert.Equal(new[] { "hanako", "jiro", "taro" }, Column(members, "MemberId"));
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
