using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// Cache database on SQL Server (System.Data.SqlClient).
	/// </summary>
	internal class SqlServerDialect2 : BaseDataAccess
	{
		public SqlServerDialect2(IDataConnection connection) : base(connection)
		{
		}

		/// <summary>
		/// "sqlserver" or the SqlClient provider name, in any case.
		/// </summary>
		public static bool IsSqlServerProvider(string name)
		{
			return !StringUtil.IsNullOrEmpty(name) && (StringUtil.EqualsIgnoreCase(name, "sqlserver") || StringUtil.EqualsIgnoreCase(name, "System.Data.SqlClient"));
		}

		protected internal override string GetProviderName()
		{
			return "SQLServer";
		}

		protected internal override ProviderBase CreateQueryProcessor(string providerName, string connectionString, KeyValueMap<string, string> properties)
		{
			return ProviderBase.CreateProvider(SqlServerProvider.SqlClientDriverName);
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
