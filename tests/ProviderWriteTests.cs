using System;
using System.Data;
using System.Data.CData.DrabeDex;
using System.IO;
using Xunit;

namespace Tests
{
	// Writes through the provider against the shop stand-in, behind the beta-expiry check (see Shop.cs):
	// INSERT/UPDATE/DELETE on Members and the stored procedures (order and delivery status, member
	// login check, product upload).
	public class ProviderWriteTests
	{
		private static GMOMakeShopCommand Command(GMOMakeShopConnection connection, string sql, params object[] namesAndValues)
		{
			var command = new GMOMakeShopCommand(sql, connection);
			for (int i = 0; i < namesAndValues.Length; i += 2)
				command.Parameters.AddWithValue((string)namesAndValues[i], namesAndValues[i + 1]);
			return command;
		}

		private static GMOMakeShopCommand Procedure(GMOMakeShopConnection connection, string name, params object[] namesAndValues)
		{
			GMOMakeShopCommand command = Command(connection, name, namesAndValues);
			command.CommandType = CommandType.StoredProcedure;
			return command;
		}

		private static DataRow Member(GMOMakeShopConnection connection, string id)
		{
			DataTable table = Shop.Table(Command(connection, "SELECT MemberId, Email, Memo, Birthday FROM Members WHERE MemberId = @id", "@id", id));
			return table.Rows.Count == 0 ? null : (DataRow)Assert.Single(table.Rows);
		}

		[Fact]
		public void InsertsUpdatesAndDeletesMembers()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				GMOMakeShopCommand insert = Command(connection, "INSERT INTO Members (MemberId, MemberName, MemberNameKana, MemberPassword, Email, "
					+ "HomePost, HomePhone, HomeAddress1, HomePrefecture, HomePrefectureCode) VALUES (@id, @name, @kana, @password, @email, "
					+ "@post, @phone, @address, @prefecture, @code)",
					"@name", "Saburo Ito", "@kana", "ITO SABURO", "@password", "saburo-pass", "@email", "saburo@example.com",
					"@post", "1000001", "@phone", "0300000000", "@address", "1-1 Chiyoda", "@prefecture", "Tokyo", "@code", "13");
				insert.Parameters.Add(new GMOMakeShopParameter("@id", "saburo"));
				Assert.Equal(1, Shop.NonQuery(insert));
				Assert.Equal("saburo@example.com", Member(connection, "saburo")["Email"]);

				GMOMakeShopCommand update = Command(connection, "UPDATE Members SET Memo = @memo, Birthday = @birthday WHERE MemberId = @id",
					"@memo", "Calls before noon", "@id", "saburo");
				update.Parameters.Add("@birthday", DbType.Date).Value = new DateTime(1985, 3, 4);
				Assert.Equal(1, Shop.NonQuery(update));
				DataRow updated = Member(connection, "saburo");
				Assert.Equal("Calls before noon", updated["Memo"]);
				Assert.Equal(new DateTime(1985, 3, 4), updated["Birthday"]);

				Assert.Equal(1, Shop.NonQuery(Command(connection, "DELETE FROM Members WHERE MemberId = @id", "@id", "saburo")));
				Assert.Null(Member(connection, "saburo"));
				// A DELETE on a non-key column deletes the members a search by it finds.
				Assert.Equal(1, Shop.NonQuery(Command(connection, "DELETE FROM Members WHERE MemberName = @name", "@name", "Jiro Suzuki")));
				Assert.Null(Member(connection, "jiro"));
				// Keys in an IN list are searched first too, then each member is changed by its key.
				Assert.Equal(2, Shop.NonQuery(Command(connection, "UPDATE Members SET Memo = @memo WHERE MemberId IN (@a, @b)",
					"@memo", "Key list", "@a", "taro", "@b", "hanako")));
				Assert.Equal("Key list", Member(connection, "hanako")["Memo"]);
				Assert.Equal(2, Shop.NonQuery(Command(connection, "DELETE FROM Members WHERE MemberId IN (@a, @b)", "@a", "taro", "@b", "hanako")));
				Assert.Null(Member(connection, "taro"));
			}
		}

		[Fact]
		public void InsertWithoutTheRequiredColumnsIsRefused()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				shop.Server.Log = new StringWriter();
				GMOMakeShopCommand insert = Command(connection, "INSERT INTO Members (MemberId, MemberName, Email, MemberPassword) VALUES (@id, @name, @email, @password)",
					"@id", "shiro", "@name", "Shiro", "@email", "shiro@example.com", "@password", "shiro-pass");
				string message = Assert.ThrowsAny<Exception>(() => Shop.NonQuery(insert)).Message;
				Assert.Contains("[MEMBERNAMEKANA]", message);
				Assert.Contains("[HOMEPREFECTURECODE]", message);
				Assert.DoesNotContain("member/entry", shop.Server.Log.ToString());
			}
		}

		[Fact]
		public void OrderAndDeliveryStatusProceduresChangeTheOrder()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				DataRow canceled = Shop.Table(Procedure(connection, "OrderStatusChange", "OrderNumber", "1001", "CancelReason", "Out of stock")).Rows[0];
				Assert.Equal("True", canceled["Status"]);
				// The order is canceled on the shop now: a second cancel (EXEC form) is refused, and so is a delivery change.
				DataRow again = Shop.Table(Command(connection, "EXEC OrderStatusChange @OrderNumber = @number", "@number", "1001")).Rows[0];
				Assert.Equal("False", again["Status"]);
				Assert.Contains("already canceled", (string)again["response_message"]);
				Assert.Contains("canceled", Assert.ThrowsAny<Exception>(() => Shop.Table(Procedure(connection, "DeliveryStatusChange",
					"OrderNumber", "1001", "DeliveryId", 1, "DeliveryStatus", "3"))).Message);

				DataTable delivered = Shop.Table(Procedure(connection, "DeliveryStatusChange", "OrderNumber", "1002", "DeliveryId", 1,
					"DeliveryStatus", "3", "Carrier", "yamato", "DeliveryNumber", "1234-5678"));
				Assert.Equal("true", ((DataRow)Assert.Single(delivered.Rows))["Status"]);
			}
		}

		[Fact]
		public void ProcedureOutputParametersGetTheOutputRowsValues()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				GMOMakeShopCommand command = Procedure(connection, "OrderStatusChange", "OrderNumber", "1001");
				GMOMakeShopParameter status = command.Parameters.Add("Status", DbType.String);
				status.Direction = ParameterDirection.Output;
				Shop.Read(command).Close();
				Assert.Equal("True", status.Value);
			}
		}

		[Fact]
		public void MemberAuthenticationConfirmChecksTheLogin()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				Assert.Equal("True", Shop.Table(Procedure(connection, "MemberAuthenticationConfirm", "MemberId", "taro", "MemberPassword", "taro-pass")).Rows[0]["Success"]);
				Assert.Equal("False", Shop.Table(Procedure(connection, "MemberAuthenticationConfirm", "MemberId", "taro", "MemberPassword", "wrong")).Rows[0]["Success"]);
				Assert.Equal("True", Shop.Table(Command(connection, "EXECUTE MemberAuthenticationConfirm @MemberId = 'hanako@example.com', @MemberPassword = 'hanako-pass'")).Rows[0]["Success"]);
				// Positional arguments go to the procedure's inputs in their order.
				Assert.Equal("True", Shop.Table(Command(connection, "EXEC MemberAuthenticationConfirm 'jiro', 'jiro-pass'")).Rows[0]["Success"]);
			}
		}

		[Fact]
		public void ProductUploadRegistersAndModifiesProducts()
		{
			string folder = Path.Combine(Path.GetTempPath(), "ProviderWriteTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				using (var shop = new Shop())
				using (GMOMakeShopConnection connection = shop.Open())
				{
					string csv = Path.Combine(folder, "products.csv");
					File.WriteAllText(csv, "brand_code,product_name,price\r\n000000000009,Canvas Bag,1500\r\n000000000002,Name Mug,1900\r\n");
					DataRow response = Shop.Table(Procedure(connection, "ProductRegistrationOrModification", "FilePath", csv)).Rows[0];
					Assert.StartsWith("OK", (string)response["Response"]);

					DataRow added = Assert.Single(Shop.Table(Command(connection, "SELECT ProductName, Price FROM Products WHERE BrandCode = '000000000009'")).Rows) as DataRow;
					Assert.Equal("Canvas Bag", added["ProductName"]);
					DataRow changed = Assert.Single(Shop.Table(Command(connection, "SELECT Price FROM Products WHERE BrandCode = '000000000002'")).Rows) as DataRow;
					Assert.Equal(1900, Convert.ToInt32(changed["Price"]));

					string text = Path.Combine(folder, "products.txt");
					File.WriteAllText(text, "brand_code\r\n");
					Assert.Contains("Unsupported file type", Assert.ThrowsAny<Exception>(() => Shop.Table(Procedure(connection, "ProductRegistrationOrModification", "FilePath", text))).Message);
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
