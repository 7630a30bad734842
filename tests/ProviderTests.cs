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

		// A thread that waited for the lock while another filled the endpoint tables keeps those tables.
		[Fact]
		public void ConcurrentFirstUseFillsTheEndpointTablesOnce()
		{
			object syncRoot = typeof(App.Messaging.TableRegistry).GetField("syncRoot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			App.Messaging.TableRegistry.Initialize();
			var filled = App.Messaging.TableRegistry.TableSettings;
			var waiting = new System.Threading.Thread(App.Messaging.TableRegistry.Initialize);
			lock (syncRoot)
			{
				App.Messaging.TableRegistry.TableSettings = null;
				waiting.Start();
				while ((waiting.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == 0)
					System.Threading.Thread.Sleep(1);
				App.Messaging.TableRegistry.TableSettings = filled;
			}
			waiting.Join();
			Assert.Same(filled, App.Messaging.TableRegistry.TableSettings);
		}
	}
}
