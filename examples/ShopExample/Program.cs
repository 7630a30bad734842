// Example: the GMOMakeShop provider against the shop API stand-in (stubs/shopserver). It starts the
// stand-in on a free port of 127.0.0.1, opens a connection to it, tests the connection, lists the
// tables and runs a SELECT through ExecuteReader, printing what comes back.
//
// The provider is a beta whose expiry check (GMOMakeShopConnection.CheckLicense, called by
// GMOMakeShopCommand before a query runs) has refused every query since 2019-10-07, and it stays in
// force: what comes back is that refusal, printed as the provider's answer (exit status 0 when it is
// the only failure). Usage: mono ShopExample.exe [SQL]
using System;
using System.Data;
using System.Data.CData.DrabeDex;

using ShopStub;

namespace ShopExample
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			string sql = args.Length > 0 ? args[0] : "SELECT MemberId, MemberName, Email, JoinDate FROM Members";
			ShopServer shop = new ShopServer();
			shop.Start(0);
			try
			{
				// BaseURL (in Other) points the provider at the stand-in; telemetry stays off.
				string connectionString = "Shop Id=" + ShopServer.ShopId + ";Members Access Code=" + ShopServer.MembersAccessCode
					+ ";Orders Access Code=" + ShopServer.OrdersAccessCode + ";Products Access Code=" + ShopServer.ProductsAccessCode
					+ ";Member Authentication Code=" + ShopServer.MemberAuthenticationCode + ";Password=" + ShopServer.Password
					+ ";DisableTelemetry=true;Other=\"BaseURL=" + shop.BaseUrl + "\"";
				Console.WriteLine("Shop API stand-in at " + shop.BaseUrl);
				using (GMOMakeShopConnection connection = new GMOMakeShopConnection(connectionString))
				{
					connection.Open();
					connection.TestConnection();
					Console.WriteLine("TestConnection: ok");

					Console.WriteLine("Tables:");
					foreach (DataRow row in connection.GetSchema("Tables").Rows)
					{
						Console.WriteLine("  " + row["TABLE_NAME"]);
					}

					Console.WriteLine(sql + ":");
					GMOMakeShopCommand command = new GMOMakeShopCommand(sql, connection);
					GMOMakeShopDataReader reader;
					try
					{
						reader = command.ExecuteReader();
					}
					// The beta-expiry check's refusal is the provider's answer; any other failure is one.
					catch (Exception e) when (e.Message.Contains("has expired"))
					{
						Console.WriteLine("  The provider answers: " + e.Message);
						return 0;
					}
					using (reader)
					{
						string[] names = new string[reader.FieldCount];
						for (int i = 0; i < names.Length; i++)
						{
							names[i] = reader.GetName(i);
						}
						Console.WriteLine("  " + string.Join(" | ", names));
						int count = 0;
						while (reader.Read())
						{
							object[] values = new object[reader.FieldCount];
							reader.GetValues(values);
							Console.WriteLine("  " + string.Join(" | ", Array.ConvertAll(values, v => Convert.ToString(v))));
							count++;
						}
						Console.WriteLine(count + " row(s)");
					}
				}
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				return 1;
			}
			finally
			{
				shop.Stop();
			}
		}
	}
}
