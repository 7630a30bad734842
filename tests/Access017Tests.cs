using DataAccess;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The gateway's statement access checks (017's AccessController over its data model and
	/// databases).
	/// </summary>
	public class Access017Tests
	{
		[Fact]
		public void StatementKindsAreCheckedAgainstTheDatabaseOrTheUser()
		{
			InMemoryDataModel model = new InMemoryDataModel();
			AccessController access = AccessController.Create(model, new NullDbInfo());
			// Database kinds ask the database's grants: the gateway's default database allows
			// SELECT and EXECUTE, not INSERT.
			Assert.True(access.IsAuthorized("anyone", StatementKind.Select));
			Assert.True(access.IsAuthorized("anyone", StatementKind.Call));
			Assert.False(access.IsAuthorized("anyone", StatementKind.Insert));
			// Global kinds ask the user, and a user the model does not hold is refused.
			Assert.False(access.IsAuthorized("anyone", StatementKind.ShowDatabases));
			// Without a database only Global kinds can pass.
			Assert.False(AccessController.Create(model, null).IsAuthorized("anyone", StatementKind.Select));
		}

		[Fact]
		public void AServerChecksEachParsedStatementsKindAgainstTheGrantsOfItsMySqlDatabase()
		{
			// The service's admin gets 31 (insert, update, delete, select, show), as DaemonManager grants it.
			MySqlDbInfo shop = new MySqlDbInfo("shop", "", "admin");
			shop.Grant("admin", 31);
			shop.Grant("reader", 8);
			AccessController access = AccessController.Create(new InMemoryDataModel(), shop);
			// The servers take the kind from the parsed statement (SqlStatementInfo), as for a client's query.
			System.Func<string, StatementKind> kind = sql => SqlStatementInfo.Create(sql, EvdeFen.Sql.SqlParser.Parse(sql).GetStatement()).GetKind();
			Assert.True(access.IsAuthorized("ADMIN", kind("UPDATE Orders SET Name = 'a'")));
			Assert.False(access.IsAuthorized("admin", kind("EXEC ChangeStatus @Id = 1")));
			Assert.True(access.IsAuthorized("reader", kind("SELECT * FROM Orders")));
			Assert.False(access.IsAuthorized("reader", kind("DELETE FROM Orders")));
			Assert.False(access.IsAuthorized("nobody", kind("SELECT * FROM Orders")));
			// A flag check takes one bit at a time: a combined mask is refused.
			Assert.True(shop.Authorized("admin", 4));
			Assert.False(shop.Authorized("admin", 5));
			// Bit 16 is the show privilege it grants, not select.
			Assert.True(shop.Authorized("admin", 16));
			Assert.False(shop.Authorized("reader", 16));
		}
	}
}
