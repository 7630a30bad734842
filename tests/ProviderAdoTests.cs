using System;
using System.Collections.Generic;
using System.Data;
using System.Data.CData.DrabeDex;
using System.Data.Common;
using System.IO;
using System.Linq;
using App.Messaging;
using Xunit;

namespace Tests
{
	// The provider's ADO.NET surface: GetSchema collections (from the scripts in ScriptRegistry), the
	// sys_sqlinfo query, the data adapter and command builder, the factory, transactions, pooling,
	// logging, user functions, Config and SetSchemaDefinition.
	public class ProviderAdoTests
	{
		// The builder reads the select's schema table with KeyInfo as GetSchemaTable does, behind
		// the beta-expiry check.
		private sealed class BehindTheCheckBuilder : GMOMakeShopCommandBuilder
		{
			public BehindTheCheckBuilder(GMOMakeShopDataAdapter adapter) : base(adapter)
			{
			}

			protected override DataTable GetSchemaTable(DbCommand command)
			{
				StatementBase plan = Shop.Plan((GMOMakeShopCommand)command);
				int behavior = ProviderHelper.CommandBehaviorToInt(CommandBehavior.KeyInfo | CommandBehavior.SchemaOnly);
				plan.SetBehavior(behavior);
				using (var reader = new GMOMakeShopDataReader(plan.Execute(((GMOMakeShopCommand)command).DeriveParameters()), plan.GetResolvedTable().GetAlias(), behavior))
				{
					reader.Init();
					return reader.GetSchemaTable();
				}
			}
		}

		private sealed class Shout : SqlFunctionBase
		{
			public Shout() : base("ADO_SHOUT", 16, 1, 1)
			{
			}

			public override object Evaluate(object[] args)
			{
				return args[0] == null ? null : args[0].ToString().ToUpperInvariant() + "!";
			}
		}

		private sealed class MembersDefinition : ISchemaDefinition
		{
			public List<string> ListSchemas()
			{
				return new List<string> { "Members.rsd" };
			}

			public string GetSchema(string schemaName)
			{
				return schemaName == "Members.rsd" ? ScriptRegistry.ForShop("DrabeDex").GetFile("Members.rsd").Replace("Member email address.", "Where mail goes.") : null;
			}
		}

		private static string[] Column(DataTable table, string name)
		{
			return table.Rows.Cast<DataRow>().Select(row => Convert.ToString(row[name])).ToArray();
		}

		[Fact]
		public void GetSchemaAnswersTheCollectionsFromTheScripts()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				string[] collections = Column(connection.GetSchema(), "CollectionName");
				Assert.Subset(collections.ToHashSet(), new[] { "Tables", "Columns", "Procedures", "ProcedureParameters", "Indexes", "ConnectionProperties", "Restrictions" }.ToHashSet());
				Assert.Contains("Members", Column(connection.GetSchema("Tables"), "TABLE_NAME"));
				// A LIKE pattern as a restriction: the tables whose name starts with Order.
				Assert.Equal(new[] { "OrderDeliveries", "OrderDeliveryCarriages", "OrderDeliveryLineItems", "OrderDeliveryNotes", "OrderLineItems", "OrderNotes", "Orders" },
					Column(connection.GetSchema("Tables", new[] { null, null, "Order%" }), "TABLE_NAME").OrderBy(name => name, StringComparer.Ordinal));

				DataTable columns = connection.GetSchema("Columns", new[] { "Members" });
				Assert.Equal(new[] { "Members" }, Column(columns, "TABLE_NAME").Distinct());
				Assert.Contains("Email", Column(columns, "COLUMN_NAME"));

				Assert.Contains("OrderStatusChange", Column(connection.GetSchema("Procedures"), "SPECIFIC_NAME"));
				DataTable parameters = connection.GetSchema("ProcedureParameters", new[] { "OrderStatusChange" });
				Assert.Equal("OUT", parameters.Rows.Cast<DataRow>().Single(row => (string)row["PARAMETER_NAME"] == "Status")["PARAMETER_MODE"]);
				// Without a procedure name every procedure's parameters are listed.
				Assert.Contains("MemberAuthenticationConfirm", Column(connection.GetSchema("ProcedureParameters"), "SPECIFIC_NAME"));

				Assert.Contains("MEMBERS_PRIMARYKEY", Column(connection.GetSchema("Indexes", new[] { "Members" }), "INDEX_NAME"));
				Assert.Contains("Pool Max Size", Column(connection.GetSchema("ConnectionProperties"), "Name"));
				Assert.Contains("NONE,TUNNEL,SOCKS4,SOCKS5", Column(connection.GetSchema("ConnectionProperties", new[] { "ado" }), "Values"));
				Assert.Equal("[", connection.GetSchema("DataSourceInformation").Rows[0]["IdentifierOpenQuote"]);
			}
		}

		[Fact]
		public void GetSchemaAndCommandsOnWhatTheyDoNotKnowOrAClosedConnection()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				Assert.Contains("(Nothing) is not defined", Assert.Throws<GMOMakeShopException>(() => connection.GetSchema("Nothing")).Message);
				Assert.Contains("More restrictions", Assert.Throws<GMOMakeShopException>(() => connection.GetSchema("Procedures", new[] { "a", "b", "c", "d" })).Message);
				connection.Close();
				Assert.Throws<GMOMakeShopException>(() => connection.GetSchema("Tables"));
				// A command on the closed connection opens it before the beta-expiry check stops it.
				Assert.Contains("has expired", Assert.ThrowsAny<Exception>(() => new GMOMakeShopCommand("SELECT MemberId FROM Members", connection).ExecuteReader()).Message);
				Assert.Equal(ConnectionState.Open, connection.State);
			}
		}

		[Fact]
		public void SqlInfoAnswersThePublicQuery()
		{
			// sys_sqlinfo is read with no beta-expiry check (its execution mode is 0), as the
			// designer's connection support and the EF provider's GetDialect read it.
			using (var connection = new GMOMakeShopConnection("DisableTelemetry=true"))
			using (GMOMakeShopDataReader reader = new GMOMakeShopCommand("SELECT NAME, VALUE FROM sys_sqlinfo", connection).ExecuteReader())
			{
				var info = new System.Collections.Generic.Dictionary<string, object>();
				while (reader.Read())
				{
					info[(string)reader["NAME"]] = reader["VALUE"];
				}
				Assert.Equal("[", info["IDENTIFIER_QUOTE_OPEN_CHAR"]);
				Assert.Equal("NO", info["SUPPORT_TRANSACTION"]);
			}
		}

		[Fact]
		public void CommandBuilderDerivesAProceduresParameters()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				var command = new GMOMakeShopCommand("OrderStatusChange", connection);
				GMOMakeShopCommandBuilder.DeriveParameters(command);
				GMOMakeShopParameter[] parameters = command.Parameters.Cast<GMOMakeShopParameter>().ToArray();
				Assert.Equal(new[] { "OrderNumber", "DeliveryId", "CancelReason", "Status" }, parameters.Select(p => p.ParameterName).ToArray());
				Assert.Equal(new[] { DbType.String, DbType.Int32, DbType.String, DbType.String }, parameters.Select(p => p.DbType).ToArray());
				Assert.Equal(ParameterDirection.Output, parameters[3].Direction);
			}
		}

		[Fact]
		public void PoolsSessionsUpToTheMaxSizeAndClearsThem()
		{
			using (var shop = new Shop())
			{
				string pooled = shop.ConnectionString + ";Use Connection Pooling=true;Pool Max Size=1;Pool Wait Time=1";
				var first = new GMOMakeShopConnection(pooled);
				first.Open();
				App.Messaging.ConnectionBase session = first.GetSession();
				Assert.Contains("No pooled connection became free", Assert.ThrowsAny<Exception>(() => new GMOMakeShopConnection(pooled).Open()).Message);
				first.Close();

				var second = new GMOMakeShopConnection(pooled);
				second.Open();
				Assert.Same(session, second.GetSession());
				second.Close();

				GMOMakeShopConnection.ClearPool(second);
				var third = new GMOMakeShopConnection(pooled);
				third.Open();
				Assert.NotSame(session, third.GetSession());
				third.Close();
				GMOMakeShopConnection.ClearAllPools();
			}
		}
	
		[Fact]
		public void AdapterRowsGoBackThroughTheBuildersCommands()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				var adapter = new GMOMakeShopDataAdapter("SELECT MemberId, MemberName, Email FROM Members", connection);
				Assert.Contains("has expired", Assert.ThrowsAny<Exception>(() => adapter.Fill(new DataTable())).Message);

				// DataTable.Load on the select's reader stands for Fill.
				DataTable members = Shop.Table(adapter.SelectCommand);
				DataRow hanako = members.Rows.Cast<DataRow>().Single(row => (string)row["MemberId"] == "hanako");
				hanako["Email"] = "hanako@example.net";

				var builder = new BehindTheCheckBuilder(adapter);
				Assert.Contains("has expired", Assert.ThrowsAny<Exception>(() => adapter.Update(members)).Message);
				GMOMakeShopCommand update = builder.GetUpdateCommand();
				Assert.StartsWith("UPDATE [EvdeFen].[DrabeDex].[Members] SET", update.CommandText);
				foreach (GMOMakeShopParameter parameter in update.Parameters)
				{
					parameter.Value = parameter.SourceColumnNullMapping ? (object)(hanako[parameter.SourceColumn, DataRowVersion.Original] is DBNull ? 1 : 0) : hanako[parameter.SourceColumn, parameter.SourceVersion];
				}
				Assert.Equal(1, Shop.NonQuery(update));
				Assert.Equal("hanako@example.net", Shop.Table(new GMOMakeShopCommand("SELECT Email FROM Members WHERE MemberId = 'hanako'", connection)).Rows[0]["Email"]);
			}
		}

		[Fact]
		public void BatchedAdapterUpdateStopsAtTheExpiryCheck()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				DataTable members = Shop.Table(new GMOMakeShopCommand("SELECT MemberId, Memo FROM Members WHERE MemberId IN ('taro', 'hanako')", connection));
				foreach (DataRow row in members.Rows)
				{
					row["Memo"] = "Batched";
				}
				var adapter = new GMOMakeShopDataAdapter { UpdateCommand = new GMOMakeShopCommand("UPDATE Members SET Memo = @Memo WHERE MemberId = @MemberId", connection) };
				adapter.UpdateCommand.Parameters.Add(new GMOMakeShopParameter("@Memo", DbType.String) { SourceColumn = "Memo" });
				adapter.UpdateCommand.Parameters.Add(new GMOMakeShopParameter("@MemberId", DbType.String) { SourceColumn = "MemberId" });
				Assert.Contains("has expired", Assert.ThrowsAny<Exception>(() => adapter.Update(members)).Message);
				// Nothing reached the shop.
				Assert.DoesNotContain("Batched", Column(Shop.Table(new GMOMakeShopCommand("SELECT Memo FROM Members", connection)), "Memo"));
			}
		}

		[Fact]
		public void FactoryMakesTheProviderTypesAndTransactionsAreNoOps()
		{
			GMOMakeShopProviderFactory factory = GMOMakeShopProviderFactory.Instance;
			Assert.IsType<GMOMakeShopConnection>(factory.CreateConnection());
			Assert.IsType<GMOMakeShopCommand>(factory.CreateCommand());
			Assert.IsType<GMOMakeShopParameter>(factory.CreateParameter());
			Assert.IsType<GMOMakeShopDataAdapter>(factory.CreateDataAdapter());
			Assert.IsType<GMOMakeShopCommandBuilder>(factory.CreateCommandBuilder());
			Assert.IsType<GMOMakeShopConnectionStringBuilder>(factory.CreateConnectionStringBuilder());
			using (var connection = new GMOMakeShopConnection())
			{
				Assert.Same(factory, DbProviderFactories.GetFactory(connection));
				// Without SupportTransaction a transaction touches no session; it can end once.
				GMOMakeShopTransaction transaction = connection.BeginTransaction(IsolationLevel.Serializable);
				Assert.Equal(ConnectionState.Closed, connection.State);
				transaction.Commit();
				Assert.Throws<InvalidOperationException>(() => transaction.Rollback());
			}
		}

		[Fact]
		public void LogEventAndLogfileGetTheConnectionsMessages()
		{
			using (var shop = new Shop())
			{
				string directory = Path.Combine(Path.GetTempPath(), "ProviderAdoTests-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(directory);
				try
				{
					string logfile = Path.Combine(directory, "provider.log");
					foreach (string extra in new[] { "", ";Logfile=" + logfile })
					{
						var messages = new List<string>();
						using (var connection = new GMOMakeShopConnection(shop.ConnectionString + extra))
						{
							connection.Log += (sender, e) => messages.Add(e.Message);
							connection.Open();
							Shop.Table(new GMOMakeShopCommand("SELECT MemberId FROM Members", connection));
						}
						Assert.Contains(messages, message => message.Contains("POST " + shop.Server.BaseUrl + "member/search/"));
					}
					Assert.Contains("POST " + shop.Server.BaseUrl + "member/search/", File.ReadAllText(logfile));
				}
				finally
				{
					Directory.Delete(directory, true);
				}
			}
		}

		[Fact]
		public void UserFunctionsConfigAndSchemaDefinitionsReachTheQueries()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				// A schema definition given before the first query supplies the table's script.
				connection.SetSchemaDefinition(new MembersDefinition());
				DataTable columns = connection.GetSchema("Columns", new[] { "Members" });
				Assert.Equal("Where mail goes.", columns.Rows.Cast<DataRow>().Single(row => (string)row["COLUMN_NAME"] == "Email")["COLUMN_COMMENT"]);

				Assert.Equal("", connection.Config("Timeout=45"));
				Assert.Equal("45", connection.Config("Timeout"));

				GMOMakeShopConnection.RegisterFunction(new Shout());
				Assert.Equal("HANAKO!", Shop.Table(new GMOMakeShopCommand("SELECT ADO_SHOUT(MemberId) AS Loud FROM Members WHERE MemberId = 'hanako'", connection)).Rows[0]["Loud"]);
				Assert.Equal("", connection.Config("Greeting=hello"));
				Assert.Equal("hello", connection.Config("Greeting"));
				connection.Config("FlatProcedureResults=true");
				Assert.Equal("True", connection.Config("FlatProcedureResults"));
			}
		}
	}
}
