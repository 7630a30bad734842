using System;
using System.Data;
using System.Data.CData.DrabeDex;
using System.Linq;
using Xunit;

namespace Tests
{
	// Orders and its sub-tables through the provider's execute path, against the stand-in shop: order 1001
	// (yesterday, two line items, one with a name option, an order note, 100 shop points), 1002 (five days ago), 1003 (canceled),
	// 1000 (240 days ago, before the default six-month search).
	public class ProviderOrderTests
	{
		private static string[] Column(DataTable table, string name)
		{
			return table.Rows.Cast<DataRow>().Select(row => Convert.ToString(row[name])).OrderBy(value => value).ToArray();
		}

		private static DataTable Select(GMOMakeShopConnection connection, string sql, params GMOMakeShopParameter[] parameters)
		{
			var command = new GMOMakeShopCommand(sql, connection);
			foreach (GMOMakeShopParameter parameter in parameters)
				command.Parameters.Add(parameter);
			return Shop.Table(command);
		}

		[Fact]
		public void SelectsOrders()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				DataTable table = Select(connection, "SELECT OrderNumber, Status, BuyerName, ShopPoints FROM Orders");
				Assert.Equal(new[] { "1001", "1002" }, Column(table, "OrderNumber"));
				DataRow order = table.Select("OrderNumber = '1001'").Single();
				Assert.Equal("Taro Yamada", order["BuyerName"]);
				Assert.Equal(100, Convert.ToInt32(order["ShopPoints"]));
			}
		}

		[Fact]
		public void CanceledInputAndOrderNumberFilter()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				Assert.Equal(new[] { "1001", "1002", "1003" }, Column(Select(connection, "SELECT OrderNumber FROM Orders WHERE Canceled = 1"), "OrderNumber"));
				DataTable table = Select(connection, "SELECT OrderNumber, Status FROM Orders WHERE OrderNumber = @number AND Canceled = 1",
					new GMOMakeShopParameter("@number", "1003"));
				Assert.Equal(0, Convert.ToInt32(table.Rows.Cast<DataRow>().Single()["Status"]));
			}
		}

		[Fact]
		public void DateFilterGoesToTheShopAsTheDatesReadBack()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				DataTable old = Select(connection, "SELECT OrderNumber FROM Orders WHERE Date >= @from AND Date <= @to",
					new GMOMakeShopParameter("@from", DateTime.Now.AddDays(-300)), new GMOMakeShopParameter("@to", DateTime.Now.AddDays(-100)));
				Assert.Equal(new[] { "1000" }, Column(old, "OrderNumber"));

				object date = Select(connection, "SELECT Date FROM Orders WHERE OrderNumber = '1002'").Rows[0]["Date"];
				DataTable same = Select(connection, "SELECT OrderNumber FROM Orders WHERE Date = @date", new GMOMakeShopParameter("@date", date));
				Assert.Equal(new[] { "1002" }, Column(same, "OrderNumber"));
				DataTable later = Select(connection, "SELECT OrderNumber FROM Orders WHERE Date > @date", new GMOMakeShopParameter("@date", date));
				Assert.Equal(new[] { "1001" }, Column(later, "OrderNumber"));
			}
		}

		[Fact]
		public void SelectsSubTablesWithAndWithoutTheParentKey()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				Assert.Equal(new[] { "Please deliver in the morning" }, Column(Select(connection, "SELECT NoteValue FROM OrderNotes"), "NoteValue"));
				DataTable items = Select(connection, "SELECT * FROM OrderLineItems WHERE OrderNumber = '1001'");
				Assert.Equal(new[] { "Basic T-shirt", "Name Mug" }, Column(items, "Name"));
				Assert.Equal(new[] { "1001", "1001" }, Column(items, "OrderNumber"));
				DataRow mug = items.Select("Name = 'Name Mug'").Single();
				Assert.Contains("Name to print:JIRO", Convert.ToString(mug["NameOptions"]));
				Assert.Equal(new[] { 18, 0, 0 }, new[] { "ShopPoints", "OBRELINPoints", "YahooPoints" }.Select(name => Convert.ToInt32(mug[name])));
			}
		}

		[Fact]
		public void SelectsEveryDeliveryOfAnOrder()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				DataTable deliveries = Select(connection, "SELECT OrderNumber, DeliveryId, Name FROM OrderDeliveries WHERE OrderNumber = '1001'");
				Assert.Equal(new[] { "1", "2" }, Column(deliveries, "DeliveryId"));
				Assert.Equal(new[] { "Jiro Suzuki", "Taro Yamada" }, Column(deliveries, "Name"));
				// The gift message is a note of the second delivery.
				DataTable notes = Select(connection, "SELECT d.Name, n.NoteValue FROM OrderDeliveries d JOIN OrderDeliveryNotes n ON n.OrderNumber = d.OrderNumber AND n.DeliveryId = d.DeliveryId");
				Assert.Equal("Jiro Suzuki", Assert.Single(notes.Rows.Cast<DataRow>())["Name"]);
				Assert.Equal("Happy birthday", notes.Rows[0]["NoteValue"]);
			}
		}
	}
}
