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
	}
}
