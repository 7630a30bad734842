using System.Data;
using System.Data.CData.DrabeDex;
using Xunit;

namespace Tests
{
	public class ProviderTests
	{
		[Fact]
		public void OpensAndTestsTheConnection()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				Assert.Equal(ConnectionState.Open, connection.State);
				connection.TestConnection();
			}
		}

		[Fact]
		public void PublicQueryStopsAtTheBetaExpiryCheck()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				var command = new GMOMakeShopCommand("SELECT MemberId FROM Members", connection);
				Assert.Contains("has expired", Assert.ThrowsAny<System.Exception>(() => command.ExecuteReader()).Message);
			}
		}

		[Fact]
		public void SelectsMembersBehindTheCheck()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				DataTable table = Shop.Table(new GMOMakeShopCommand("SELECT MemberId, Email FROM Members WHERE MemberId = 'hanako'", connection));
				Assert.Equal("hanako@example.com", ((DataRow)Assert.Single(table.Rows))["Email"]);
			}
		}
			[Fact]
		public void ErrorsComeBackAsExceptions()
		{
			using (var shop = new Shop())
			{
				using (var wrong = new GMOMakeShopConnection(shop.ConnectionString.Replace(ShopStub.ShopServer.MembersAccessCode, "wrongcode")))
				{
					wrong.Open();
					Assert.Contains("[404]", Assert.ThrowsAny<System.Exception>(() => Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members", wrong))).Message);
				}
				using (GMOMakeShopConnection connection = shop.Open())
				{
					Assert.Contains("[Nope]", Assert.ThrowsAny<System.Exception>(() => Shop.Table(new GMOMakeShopCommand("SELECT * FROM Nope", connection))).Message);
					Assert.Contains("Malformed SQL", Assert.ThrowsAny<System.Exception>(() => Shop.Table(new GMOMakeShopCommand("SELEC x", connection))).Message);
				}
				Assert.IsType<GMOMakeShopException>(Record.Exception(() => new GMOMakeShopCommand("SELECT MemberId FROM Members").ExecuteNonQuery()));
			}
		}
	}
}
