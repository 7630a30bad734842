/*
 * Keeps the rules of RedshiftProviderDialect, and so of NpgsqlDialect, but sets and reports
 * RedshiftProviderName and copies itself as RedshiftDialect.
 */
using EvdeFen.Sql;
using System.Data.Common;

namespace App.Messaging
{
	internal sealed class RedshiftDialect : RedshiftProviderDialect
	{
		/// <summary>
		/// The name of the PostgreSQL adapter for Redshift.
		/// </summary>
		public const string RedshiftProviderName = "System.Data.CData.Redshift";

		public RedshiftDialect() : base()
		{
			SetProviderName(RedshiftProviderName);
		}

		public override string GetDefaultProviderName()
		{
			return RedshiftProviderName;
		}

		protected internal override ProviderBase CreateInstance()
		{
			return new RedshiftDialect();
		}
	}
}
