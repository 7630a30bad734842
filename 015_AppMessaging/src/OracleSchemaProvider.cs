using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// Cache database on Oracle (Oracle.DataAccess.Client or System.Data.OracleClient, as named).
	/// </summary>
	internal class OracleSchemaProvider : BaseDataAccess
	{
		private readonly string driverName;

		public OracleSchemaProvider(IDataConnection connection, string providerName) : base(connection)
		{
			driverName = providerName;
		}

		/// <summary>
		/// "oracle" or one of the two Oracle provider names, in any case.
		/// </summary>
		public static bool IsOracleProvider(string name)
		{
			return !StringUtil.IsNullOrEmpty(name) && (StringUtil.EqualsIgnoreCase(name, "oracle") || StringUtil.EqualsIgnoreCase(name, "Oracle.DataAccess.Client") || StringUtil.EqualsIgnoreCase(name, "System.Data.OracleClient"));
		}

		protected internal override string GetProviderName()
		{
			return "Oracle";
		}

		protected internal override ProviderBase CreateQueryProcessor(string providerName, string connectionString, KeyValueMap<string, string> properties)
		{
			return ProviderBase.CreateProvider(StringUtil.EqualsIgnoreCase(driverName, "oracle") ? OracleProvider.OracleDataAccessName : driverName);
		}

		protected internal override DdlTypeModifier CreateSqlModifier()
		{
			return new DdlTypeModifier(this, false, true);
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
