using EvdeFen.Sql;
using MelmeTro.core.j2cs;
using DataAccess;
using nsoftware.IPWorks;
using MelmeTro.Formatters;
using TDS.Core;

namespace MelmeTro.core
{
	internal partial class MIRORELInfoContext
	{
		/// <summary>
		/// The item attributes that describe a column itself, filled once by InitializeKnownNames
		/// (015's SchemaCacheConnection.builtInInfoKeys).
		/// </summary>
		private static string[] KnownNames;

		public MIRORELInfoContext(IDataConnection connection, IDataAccess next) : base(connection, next)
		{
		}

		/// <summary>
		/// The item attributes that describe a column itself, for MIRORELSysContext's columns.
		/// </summary>
		internal static string[] GetKnownNames()
		{
			InitializeKnownNames();
			return KnownNames;
		}

		private static void InitializeKnownNames()
		{
			// The list is filled once. Later calls return early, so the ten entries never change
			// after the first call.
			if (KnownNames != null)
			{
				return;
			}
			string[] names = new string[10];
			names[0] = ResponseParser.DecodeStringAlternate(5, 333524557, 'ç');
			names[1] = ResponseParser.DecodeStringFromTable(4, 851961352, '\u0013');
			names[2] = StringResolver.DecodeString(15L, null, 994173625, 0);
			names[3] = toitalic.DecodeString(991527693, '\u008C', 6);
			names[4] = ResponseParser.DecodeStringFromTable(3, 851942374, 'l');
			names[5] = DaemonDataSourceFactory.ResolveName('\u0012', 6, 1485122608, typeof(BTreeCore.ValueReader));
			names[6] = ConnectionOption.DecodeString(7, 1116035807, 6);
			names[7] = TDS_Token.DecodeCachedString(typeof(GeneralDataTypeExtension), 5, 1094177543);
			names[8] = MIMEPart.DecodeString(null, 6, 'ñ', 278972495);
			names[9] = MIMEPart.DecodeString(null, 1, '\u007F', 278972370);
			KnownNames = names;
		}

		public override SchemaInfo[] GetSchemas(string catalog)
		{
			return SchemaCache.GetSchemas(catalog);
		}

		public override TableInfo[] GetTables(string catalog, string schema, string table)
		{
			return SchemaCache.GetTables(catalog, schema, table);
		}

		public override TableInfo[] GetViews(string catalog, string schema, string table)
		{
			return SchemaCache.GetViews(catalog, schema, table);
		}

		public override ColumnInfo[] GetColumns(string catalog, string schema, string table)
		{
			return SchemaCache.GetColumns(catalog, schema, table);
		}

		public override SpInfo[] GetProcedures(string catalog, string schema, string procedure)
		{
			return SchemaCache.GetProcedures(catalog, schema, procedure);
		}

		public override SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure)
		{
			return SchemaCache.GetProcedureParameters(catalog, schema, procedure);
		}

		/// <summary>
		/// The relational calls go to the next access, as the connection's own layer passes them
		/// (ConnectionDataAccess); null when the next access has none.
		/// </summary>
		public IResultSet GetRelationalCatalogs(string catalogName)
		{
			return (_next is IRelationalDataAccess) ? ((IRelationalDataAccess)_next).GetRelationalCatalogs(catalogName) : null;
		}

		public IResultSet GetRelationalUsers(string schemaName)
		{
			return (_next is IRelationalDataAccess) ? ((IRelationalDataAccess)_next).GetRelationalUsers(schemaName) : null;
		}

		public ForeignKeyInfo[] GetForeignKeys(string catalogName, string schemaName, string tableName, int direction)
		{
			return (_next is IRelationalDataAccess) ? ((IRelationalDataAccess)_next).GetForeignKeys(catalogName, schemaName, tableName, direction) : null;
		}
	}
}
