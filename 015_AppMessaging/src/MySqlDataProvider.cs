using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// Cache database on MySQL (MySql.Data.MySqlClient).
	/// </summary>
	internal class MySqlDataProvider : BaseDataAccess
	{
		public MySqlDataProvider(IDataConnection connection) : base(connection)
		{
		}

		/// <summary>
		/// "mysql" or the MySQL provider name, in any case.
		/// </summary>
		public static bool ParseParameterDirection(string name)
		{
			return !StringUtil.IsNullOrEmpty(name) && (StringUtil.EqualsIgnoreCase(name, "mysql") || StringUtil.EqualsIgnoreCase(name, "MySql.Data.MySqlClient"));
		}

		protected internal override string GetProviderName()
		{
			return "MySQL";
		}

		protected internal override ProviderBase CreateQueryProcessor(string providerName, string connectionString, KeyValueMap<string, string> properties)
		{
			return ProviderBase.CreateProvider(MySqlProvider.MySqlDriverName);
		}

		protected internal override DdlTypeModifier CreateSqlModifier()
		{
			return new DdlTypeModifier(this, true, false);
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
