using System;
using System.Data;
using System.Data.CData.DrabeDex;
using System.Linq;
using Xunit;

namespace Tests
{
	// The provider's ADO.NET surface: GetSchema collections (from the scripts in ScriptRegistry), the
	// sys_sqlinfo query, pooling.
	public class ProviderAdoTests
	{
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
				Assert.Equal("[", connection.GetSchema("DataSourceInformation").Rows[0]["IdentifierOpenQuote"]);
			}
		}

		[Fact]
		public void GetSchemaRejectsWhatItDoesNotKnow()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				Assert.Contains("(Nothing) is not defined", Assert.Throws<GMOMakeShopException>(() => connection.GetSchema("Nothing")).Message);
				Assert.Contains("More restrictions", Assert.Throws<GMOMakeShopException>(() => connection.GetSchema("Procedures", new[] { "a", "b", "c", "d" })).Message);
				connection.Close();
				Assert.Throws<GMOMakeShopException>(() => connection.GetSchema("Tables"));
			}
		}

		[Fact]
		public void SqlInfoAnswersThePublicQuery()
		{
			// sys_sqlinfo is read with no beta-expiry check (its execution mode is 0), as the
			// designer's connection support and the EF provider's GetDialect read it.
			using (var connection = new GMOMakeShopConnection())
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
	}
}
