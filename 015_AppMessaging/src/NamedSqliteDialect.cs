/*
 * Behaves as SqliteDialect but reports whatever provider name was passed to its constructor.
 */
namespace App.Messaging
{
	internal sealed class NamedSqliteDialect : SqliteDialect
	{
		private string providerName;

		public NamedSqliteDialect(string providerName)
		{
			this.providerName = providerName;
		}

		public override string GetDefaultProviderName()
		{
			return this.providerName;
		}
	}
}
