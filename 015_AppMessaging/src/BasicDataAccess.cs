using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// Cache database in a Microsoft Access file (ACE or Jet OLE DB).
	/// </summary>
	internal class BasicDataAccess : BaseDataAccess
	{
		public BasicDataAccess(IDataConnection connection) : base(connection)
		{
		}

		/// <summary>
		/// "access" or one of the two OLE DB provider names, in any case.
		/// </summary>
		public static bool IsSupportedProvider(string name)
		{
			return !StringUtil.IsNullOrEmpty(name) && (StringUtil.EqualsIgnoreCase(name, "access") || StringUtil.EqualsIgnoreCase(name, "Microsoft.ACE.OLEDB.12.0") || StringUtil.EqualsIgnoreCase(name, "Microsoft.Jet.OLEDB.4.0"));
		}

		protected internal override string GetProviderName()
		{
			return "Access";
		}

		protected internal override ProviderBase CreateQueryProcessor(string providerName, string connectionString, KeyValueMap<string, string> properties)
		{
			return ProviderBase.CreateProvider(StringUtil.EqualsIgnoreCase(providerName, "access") ? "Microsoft.ACE.OLEDB.12.0" : providerName);
		}

		protected internal override DdlTypeModifier CreateSqlModifier()
		{
			return new DdlTypeModifier(this, false, false);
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
