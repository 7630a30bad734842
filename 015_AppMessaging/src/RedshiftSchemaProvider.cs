using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// Cache database on Amazon Redshift (through Npgsql, or the CData Redshift provider).
	/// </summary>
	internal class RedshiftSchemaProvider : BaseDataAccess
	{
		public RedshiftSchemaProvider(IDataConnection connection) : base(connection)
		{
		}

		/// <summary>
		/// "redshift" or the CData Redshift provider name, in any case.
		/// </summary>
		public static bool EnsureConnected(string name)
		{
			return !StringUtil.IsNullOrEmpty(name) && (StringUtil.EqualsIgnoreCase(name, "redshift") || StringUtil.EqualsIgnoreCase(name, "System.Data.CData.Redshift"));
		}

		protected internal override string GetProviderName()
		{
			return "Redshift";
		}

		protected internal override ProviderBase CreateQueryProcessor(string providerName, string connectionString, KeyValueMap<string, string> properties)
		{
			return ProviderBase.CreateProvider(providerName);
		}

		protected internal override DdlTypeModifier CreateSqlModifier()
		{
			return new DdlTypeModifier(this, true, true);
		}

		/// <summary>
		/// The connection string is given as it is (connectionstring or cacheconnection).
		/// </summary>
		protected internal override string BuildConnectionString(KeyValueMap<string, string> properties)
		{
			return null;
		}

		protected internal override object ConvertParameterValue(object value, int dataType, int options)
		{
			if (value is DateValue)
			{
				return BaseDataAccess.ConvertToDateTime((DateValue)value, StoreGmtDateTime);
			}
			return value;
		}
	}
}
