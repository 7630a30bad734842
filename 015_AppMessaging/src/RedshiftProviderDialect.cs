/*
 * An NpgsqlDialect variant that reports BaseProviderName as its default provider and copies itself
 * as RedshiftProviderDialect.
 */
namespace App.Messaging
{
	internal class RedshiftProviderDialect : NpgsqlDialect
	{
		public const string RedshiftName = "redshift";

		public const string BaseProviderName = "Npgsql";

		public override string GetDefaultProviderName()
		{
			return BaseProviderName;
		}
		protected internal override ProviderBase CreateInstance()
		{
			return new RedshiftProviderDialect();
		}
	}
}
