using System;
using System.Data;
using System.Data.CData.DrabeDex;
using App.Messaging;
using ShopStub;

// The provider keeps process-wide state (DataAccessRegistry's options and its one query slicer, the
// global function registry), so the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// The shop API stand-in (stubs/shopserver) for one test, a connection string pointing at it, and the
	// provider's execute path behind the beta-expiry check: what GMOMakeShopCommand's ExecuteReader and
	// ExecuteNonQuery do once VerifyConnectionPresentAndOpen has passed CheckLicense.
	internal sealed class Shop : IDisposable
	{
		public readonly ShopServer Server = new ShopServer();

		public Shop()
		{
			Server.Start(0);
		}

		public string ConnectionString
		{
			get
			{
				return "Shop Id=" + ShopServer.ShopId + ";Members Access Code=" + ShopServer.MembersAccessCode
					+ ";Orders Access Code=" + ShopServer.OrdersAccessCode + ";Products Access Code=" + ShopServer.ProductsAccessCode
					+ ";Member Authentication Code=" + ShopServer.MemberAuthenticationCode + ";Password=" + ShopServer.Password
					+ ";DisableTelemetry=true;Other=\"BaseURL=" + Server.BaseUrl + "\"";
			}
		}

		public GMOMakeShopConnection Open()
		{
			GMOMakeShopConnection connection = new GMOMakeShopConnection(ConnectionString);
			connection.Open();
			return connection;
		}

		public static StatementBase Plan(GMOMakeShopCommand command)
		{
			GMOMakeShopConnection connection = command.Connection;
			return connection.GetMetaProvider().BuildPlan(connection.GetSession(), (int)command.CommandType, command.CommandText);
		}

		public static GMOMakeShopDataReader Read(GMOMakeShopCommand command)
		{
			StatementBase plan = Plan(command);
			string schemaName = plan.GetResolvedTable() == null ? SchemaSupport.SchemaTableName : plan.GetResolvedTable().GetAlias();
			GMOMakeShopDataReader reader = new GMOMakeShopDataReader(plan.Execute(command.DeriveParameters()), schemaName, 0);
			reader.Fetched += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), command, "OnSPOutputResultFetched");
			reader.Init();
			return reader;
		}

		public static DataTable Table(GMOMakeShopCommand command)
		{
			DataTable table = new DataTable();
			using (GMOMakeShopDataReader reader = Read(command))
			{
				table.Load(reader);
			}
			return table;
		}

		public static int NonQuery(GMOMakeShopCommand command)
		{
			EvdeFen.Sql.IResultSet rs = Plan(command).Execute(command.DeriveParameters());
			return rs == null ? 0 : rs.GetRowsAffected();
		}

		public void Dispose()
		{
			Server.Stop();
		}
	}
}
