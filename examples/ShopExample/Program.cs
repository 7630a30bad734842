// Example: the GMOMakeShop provider against the shop API stand-in (stubs/shopserver). It starts the
// stand-in on a free port of 127.0.0.1, opens a connection to it, tests the connection, lists the
// tables and runs a SELECT, printing what comes back.
//
// The provider is a beta whose expiry check (GMOMakeShopConnection.CheckLicense, called by
// GMOMakeShopCommand before a query runs) has thrown since 2019-10-07, and it stays in force: the
// SELECT here runs behind it, through the command's plan and session, as ExecuteReader does after
// the check. Usage: mono ShopExample.exe [SQL]
using System;
using System.Data;
using System.Data.CData.DrabeDex;

using App.Messaging;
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
					using (GMOMakeShopDataReader reader = ExecuteReader(command))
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

		/// <summary>
		/// What GMOMakeShopCommand.ExecuteReader does after the beta-expiry check: the command's
		/// plan, built on the connection's session, runs with the command's parameters.
		/// </summary>
		private static GMOMakeShopDataReader ExecuteReader(GMOMakeShopCommand command)
		{
			GMOMakeShopConnection connection = command.Connection;
			StatementBase plan = connection.GetMetaProvider().BuildPlan(connection.GetSession(), (int)command.CommandType, command.CommandText);
			string schemaName = plan.GetResolvedTable() == null ? SchemaSupport.SchemaTableName : plan.GetResolvedTable().GetAlias();
			GMOMakeShopDataReader reader = new GMOMakeShopDataReader(plan.Execute(command.DeriveParameters()), schemaName, 0);
			reader.Init();
			return reader;
		}
	}
}
