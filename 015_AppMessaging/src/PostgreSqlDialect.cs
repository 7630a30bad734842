/*
 * Keeps the NpgsqlDialect rules but sets and reports PostgreSqlProviderName. CreateInstance
 * returns this type so that copies keep that provider name.
 */
using EvdeFen.Sql;
using System.Data.Common;

namespace App.Messaging
{
	internal sealed class PostgreSqlDialect : NpgsqlDialect
	{
		/// <summary>
		/// The name of the PostgreSQL adapter.
		/// </summary>
		public const string PostgreSqlProviderName = "System.Data.CData.PostgreSQL";

		public PostgreSqlDialect() : base()
		{
			SetProviderName(PostgreSqlProviderName);
		}

		public override string GetDefaultProviderName()
		{
			return PostgreSqlProviderName;
		}

		protected internal override ProviderBase CreateInstance()
		{
			return new PostgreSqlDialect();
		}
	}
}
