/*
 * Adapts the generic RealDbDataAccess layer to an ODBC connection. It chooses the ODBC provider
 * factory and reads ODBC metadata result sets by column name (TABLE_QUALIFIER, TABLE_OWNER,
 * PROCEDURE_OWNER and others) into table, column, procedure and parameter descriptions. It also
 * supplies a fixed list of data types whose contents depend on the server version. GetTypeCode
 * turns type names into numeric codes, and those codes then drive the adjustments in GetColumnInfo
 * and GetSpParameterInfo. SELECT statements are built by the dialect's SqlBuilder and wrapped in
 * an outer query when a limit or offset is set, while GetRebuildOptions turns the builder's own
 * limit and offset use off.
 */
using System;
using System.Data;
using System.Data.Common;


using EvdeFen.Functions;

using EvdeFen.Sql;

using MelmeTro.core;
using MelmeTro.core.j2cs;


namespace prirolor
{
	/// <summary>
	/// Keeps connection handling, statement execution and result-set walking from the base class,
	/// and overrides only the ODBC-specific naming, metadata and SQL shaping.
	/// </summary>
	public class ODBCDataAccess : RealDbDataAccess
	{
		public ODBCDataAccess(IDataConnection connection) : base(connection)
		{
			// New instances start with disposeStatement off; setDisposeStatement is the only
			// member here that can turn it back on.
			disposeStatement = false;
		}
		
		public override void Connect()
		{
			base.Connect();
		}
		
		public override DriverInfo GetDriverInfo()
		{
			// The base result is stored in the inherited driverInfo field as well as being
			// returned, so later readers of that field see the key properties replaced here.
			driverInfo = base.GetDriverInfo();
			// Replaces whatever key properties the base reported with exactly two: the connection
			// string property and the DSN property.
			driverInfo.KeyProperties = new string[]{RealDbDataAccess.PROP_CONNECTION_STRING, RealDbDataAccess.PROP_DSN};
			return driverInfo;
		}
		
		public override CatalogInfo[] GetCatalogs()
		{
			// Returns an empty array rather than null, so callers that loop over catalogs simply
			// see none.
			return new CatalogInfo[]{};
		}
		
		public override SchemaInfo[] GetSchemas(string catalog)
		{
			// The catalog argument is ignored, and the result is always an empty, non-null array.
			return new SchemaInfo[]{};
		}

        public void setDisposeStatement(bool disposeStatement)
        {
            this.disposeStatement = disposeStatement;
        }

        protected internal override TableInfo[] GetTables(string catalog, string schema, bool isTableOnly)
		{
			SafeResultSet rs;
			// Both branches pass the restrictions catalog, schema and null; under ADO.NET
			// GetSchema a null restriction leaves table names unfiltered. Only the collection name
			// differs: PROP_TABLES when isTableOnly is set, otherwise the literal "Tables".
			if (isTableOnly)
				rs = new SafeResultSet(connection.GetSchema(PROP_TABLES, new string[]{catalog, schema, null}));
			else
				rs = new SafeResultSet(connection.GetSchema("Tables", new string[]{catalog, schema, null}));

            // The base helper turns the rows into TableInfo objects, and isTableOnly is passed
            // again so it can filter or label them.
            return GetTableInfosFromResultSet(rs, catalog, schema, isTableOnly);
		}
		
		public override string BuildNativeSQL(SqlStatement statement)
		{
			// Only SELECT statements are rebuilt here; every other statement kind goes to the base
			// implementation unchanged.
			if (statement is SqlSelectStatement)
			{
				SqlSelectStatement sqlSelectStatement = (SqlSelectStatement)statement;
				SqlBuilder b = SqlBuilder.CreateBuilder(dbFactory.GetDialect());
				b.SetBuildOptions(rebuildOptions);
				b.SetStatement(sqlSelectStatement);
				object sql = b.Build();
				// Paging is added by wrapping the built SQL. For example, with limit 10 and no
				// offset the result is SELECT * FROM (sql) AS EvdeFen WHERE ROWNUM <= 10, and with
				// offset 20 and no limit it ends with LIMIT -1 OFFSET 20.
				if (sqlSelectStatement.GetLimitExpr() == null && sqlSelectStatement.GetOffsetExpr() == null)
				{
					return (string)sql;
				}
				else if (sqlSelectStatement.GetOffsetExpr() == null)
				{
					return Utilities.FormatString("SELECT * FROM ({0}) AS EvdeFen WHERE ROWNUM <= {1}", new string[]{(string)sql, sqlSelectStatement.GetLimit().ToString()});
				}
				else if (sqlSelectStatement.GetLimitExpr() == null)
				{
					return Utilities.FormatString("SELECT * FROM ({0}) AS EvdeFenOffsetTable LIMIT -1 OFFSET {1}", new string[]{(string)sql, sqlSelectStatement.GetOffset().ToString()});
				}
				// Both limit and offset are set. The offset fills {1} twice, so offset 20 and
				// limit 10 give WHERE ROWNUM BETWEEN 20+1 AND 20+10, which is rows 21 through 30.
				return Utilities.FormatString("SELECT * FROM ({0}) AS EvdeFenOffsetTable WHERE ROWNUM BETWEEN {1}+1 AND {1}+{2}", new string[]{(string)sql, sqlSelectStatement.GetOffset().ToString(), sqlSelectStatement.GetLimit().ToString()});
			}
			else
			{
				return base.BuildNativeSQL(statement);
			}
		}
		
		protected internal override string GetProcedureCatalogNameFromResultSet(SafeResultSet rs)
		{
			// PROCEDURE_CAT is the column that the procedure metadata rows use for the catalog
			// name.
			return (String)rs.GetString("PROCEDURE_CAT");
		}
		
		protected internal override string GetCatalogNameFromResultSet(SafeResultSet rs)
		{
			// Table metadata rows use TABLE_QUALIFIER for the catalog, and GetColumnInfo reads the
			// same column.
			return (String)rs.GetString("TABLE_QUALIFIER");
		}
		
		protected internal override string GetSchemaNameFromResultSet(SafeResultSet rs)
		{
			// TABLE_OWNER holds the schema in table metadata, matching what GetColumnInfo reads.
			return (String)rs.GetString("TABLE_OWNER");
		}

        protected internal override SpInfo GetSpInfo(SafeResultSet rs, string catalog, string schema)
        {
            // Falls back to the requested schema when the row gives no owner. A procedure whose
            // owner equals PROP_DEFAULT_NAME, compared ignoring case, yields null instead of an
            // SpInfo.
            String spSchema = rs.GetString("PROCEDURE_OWNER", schema);

            if (Utilities.EqualIgnoreCase(PROP_DEFAULT_NAME, spSchema))
            {
				return null;
			}

            String procedureName = rs.GetString("PROCEDURE_NAME");
            String specificName;
            if (Utilities.EqualIgnoreCaseInvariant("", procedureName[procedureName.Length - 1].ToString()))
            {
                specificName = "";
            }
            else
            {
                specificName = "";
            }
            // Upper-cases the name and drops its last two characters; for example, a 10-character
            // name keeps its first 8. The name must have at least two characters, otherwise the
            // indexer above or Substring throws.
            String procedure = procedureName.ToUpper().Substring(0, procedureName.Length - 2);

            // The procedure is recorded under the caller's catalog, not a catalog read from the
            // row.
            return new SpInfo(catalog, spSchema, procedure, specificName, null, null);
        }

        protected internal override SpParameterInfo GetSpParameterInfo(SafeResultSet rs, string catalog, string schema, string procedure)
        {
            String procedureName = rs.GetString("PROCEDURE_NAME");
            // Trims the name the same way GetSpInfo does, so parameters carry the same procedure
            // name as their SpInfo.
            procedureName = procedureName.ToUpper().Substring(0, procedureName.Length - 2);

            String spSchema = rs.GetString("PROCEDURE_OWNER", schema);

            // Parameters of procedures owned by PROP_DEFAULT_NAME are skipped by returning null,
            // mirroring GetSpInfo.
            if (Utilities.EqualIgnoreCase(PROP_DEFAULT_NAME, spSchema))
            {
                return null;
            }

            String name = rs.GetString("COLUMN_NAME");
            int dbType = GetTypeCode(rs.GetString("TYPE_NAME"));
            int precision = rs.GetInt("PRECISION");
            // Code 3 is what GetTypeCode returns for "BIT". Such parameters always get precision
            // 1, whatever the row says.
            if (dbType == 3)
            {
                precision = 1;
            }

            int length = rs.GetInt("LENGTH");
            // When LENGTH is 5, the length is reported as 3 and the first character of the
            // parameter name is removed; for example, a five-character name keeps its last four
            // characters.
            if (length == 5)
            {
                length = 3;
                name = name.Substring(1, name.Length - 1);
            }

            // The direction comes from COLUMN_TYPE. The precision is passed twice, once raw and
            // once through MetadataUtilExt.FixPrecision for the same type code.
            return new SpParameterInfo(rs.GetInt("COLUMN_TYPE"), Utilities.FormatString("{0}.{1}.{2}", new string[]{catalog, spSchema, procedureName, name}), catalog, spSchema, procedureName, name, length, dbType, precision, MetadataUtilExt.FixPrecision(dbType, precision), rs.GetInt("SCALE"), false, false, GetDataTypeName(dbType), null, null);
        }

        protected internal override ColumnInfo GetColumnInfo(SafeResultSet rs, JavaArrayList<String> pKeys, string catalog, string schema, string table)
		{
			// Each of these three falls back to the corresponding method argument when the row
			// lacks the value.
			String tableCatalog = rs.GetString("TABLE_QUALIFIER", catalog);
			String tableSchema = rs.GetString("TABLE_OWNER", schema);
			String tableName = rs.GetString("TABLE_NAME", table);
			String name = rs.GetString("COLUMN_NAME");
			String typeName = rs.GetString("TYPE_NAME");
			int dbType = GetTypeCode(typeName);
			// A column counts as auto-increment only when IDENTITY is positive; a missing value
			// defaults to 0, meaning false.
			bool autoIncrement = rs.GetInt("IDENTITY", 0) > 0;
			// Columns with no LENGTH value are treated as 2000 long.
			int length = rs.GetInt("LENGTH", 2000);
			Object searchable = IsSearchableType(-99, rs.GetString("TYPE_NAME"));

			// Extra per-column properties are passed as a four-entry list with the type name
			// second and the searchable result fourth.
			JavaArrayList<String> p = new JavaArrayList<String>();
			p.Add("");
			p.Add(typeName);
			p.Add("");
            p.Add((String)searchable);
            // BIT columns (code 3) always get length 1, and that length also feeds the precision
            // passed below through FixPrecision.
            if (dbType == 3)
            {
                length = 1;
            }
			
            // The primary-key flag is true when the column name appears in pKeys. NULLABLE is read
            // as text and converted, defaulting to false.
            return new ColumnInfo(rs.GetInt("POSITION"), (String)tableCatalog, (String)tableSchema, tableName, name, dbType, 0, length, MetadataUtilExt.FixPrecision(dbType, length), rs.GetInt("SCALE"), false, true, false, Utilities.GetValueAsBool(rs.GetString("NULLABLE"), false), rs.GetBool("READONLY"), pKeys.Contains(name), autoIncrement, null, null, p);
		}
		
		protected internal override JavaVector GetDataTypes()
		{
			JavaVector list = new JavaVector();
			// Stays 0 when the version lookup throws, so a failure takes the same branches as a
			// server version of 8 or lower.
			int srv = 0;
			try
			{
				srv = GetServerVersion().Version;
			}
			catch (Exception e)
			{
				// A failed version lookup is only logged as a warning; the type list is still
				// built.
				Log(VERBOSITY_WARNING, "Error getting server version: {0}", Utilities.GetExceptionMessage(e));
			}
			DataTypeInfo dataTypeInfo = new DataTypeInfo();
			dataTypeInfo.TypeName = "BOOL";
			dataTypeInfo.ProviderDbType = 16;
			dataTypeInfo.ColumnSize = 4000;
			dataTypeInfo.CreateFormat = "SET FORMAT BOOL";
			dataTypeInfo.CreateParameters = "";
			dataTypeInfo.DataType = "System.Boolean";
			dataTypeInfo.IsFixedLength = false;
			dataTypeInfo.IsFixedPrecisionScale = true;
			dataTypeInfo.MaximumScale = null;
			dataTypeInfo.MinimumScale = null;
			(list as JavaVector).Add(dataTypeInfo);
			// Every srv > 8 test picks between two fixed sets. A version above 8 yields 14
			// entries, anything else 12: BOOL, BIT, MONEY, INT, SMALLINT, DATETIME, FLOAT, NUMERIC
			// and IEEEDOUBLE always appear.
			if (srv > 8)
			{
				dataTypeInfo = new DataTypeInfo();
				dataTypeInfo.TypeName = "TEXT";
				dataTypeInfo.ProviderDbType = 16;
				dataTypeInfo.ColumnSize = System.Int32.MaxValue;
				dataTypeInfo.CreateFormat = "SET FORMAT TEXT";
				dataTypeInfo.CreateParameters = "";
				dataTypeInfo.DataType = "System.Boolean";
				dataTypeInfo.IsFixedLength = true;
				dataTypeInfo.IsFixedPrecisionScale = true;
				dataTypeInfo.MaximumScale = null;
				dataTypeInfo.MinimumScale = null;
				(list as JavaVector).Add(dataTypeInfo);
			}

            dataTypeInfo = new DataTypeInfo();
            dataTypeInfo.TypeName = "BIT";
            dataTypeInfo.ProviderDbType = 3;
            dataTypeInfo.ColumnSize = 1;
            dataTypeInfo.CreateFormat = "SET FORMAT BIT";
            dataTypeInfo.CreateParameters = null;
            dataTypeInfo.DataType = "System.Boolean";
            dataTypeInfo.IsFixedLength = true;
            dataTypeInfo.IsFixedPrecisionScale = true;
            dataTypeInfo.MaximumScale = null;
            dataTypeInfo.MinimumScale = null;
            (list as JavaVector).Add(dataTypeInfo);
            // Above version 8 this adds VARCHAR and LONGTEXT, both with code 1; otherwise MEMO
            // takes their place with the same code.
            if (srv > 8)
            {
				dataTypeInfo = new DataTypeInfo();
				dataTypeInfo.TypeName = "VARCHAR";
				dataTypeInfo.ProviderDbType = 1;
				dataTypeInfo.ColumnSize = 1000;
				dataTypeInfo.CreateFormat = "VARCHAR";
				dataTypeInfo.CreateParameters = "";
				dataTypeInfo.DataType = "System.String";
				dataTypeInfo.IsFixedLength = false;
				dataTypeInfo.IsFixedPrecisionScale = true;
				dataTypeInfo.MaximumScale = null;
				dataTypeInfo.MinimumScale = null;
				(list as JavaVector).Add(dataTypeInfo);
				dataTypeInfo = new DataTypeInfo();
				dataTypeInfo.TypeName = "LONGTEXT";
				dataTypeInfo.ProviderDbType = 1;
				dataTypeInfo.ColumnSize = System.Int32.MaxValue;
				dataTypeInfo.CreateFormat = "LONGTEXT";
				dataTypeInfo.CreateParameters = "";
				dataTypeInfo.DataType = "System.String";
				dataTypeInfo.IsFixedLength = true;
				dataTypeInfo.IsFixedPrecisionScale = true;
				dataTypeInfo.MaximumScale = null;
				dataTypeInfo.MinimumScale = null;
				(list as JavaVector).Add(dataTypeInfo);
			}
			else
			{
				dataTypeInfo = new DataTypeInfo();
				dataTypeInfo.TypeName = "MEMO";
				dataTypeInfo.ProviderDbType = 1;
				dataTypeInfo.ColumnSize = System.Int32.MaxValue;
				dataTypeInfo.CreateFormat = "MEMO";
				dataTypeInfo.CreateParameters = null;
				dataTypeInfo.DataType = "System.String";
				dataTypeInfo.IsFixedLength = true;
				dataTypeInfo.IsFixedPrecisionScale = true;
				dataTypeInfo.MaximumScale = null;
				dataTypeInfo.MinimumScale = null;
				(list as JavaVector).Add(dataTypeInfo);
			}
            dataTypeInfo = new DataTypeInfo();
            dataTypeInfo.TypeName = "MONEY";
            dataTypeInfo.ProviderDbType = 12;
            dataTypeInfo.ColumnSize = 19;
            dataTypeInfo.CreateFormat = "MONEY";
            dataTypeInfo.CreateParameters = null;
            dataTypeInfo.DataType = "System.Decimal";
            dataTypeInfo.IsFixedLength = true;
            dataTypeInfo.IsFixedPrecisionScale = true;
            dataTypeInfo.MaximumScale = null;
            dataTypeInfo.MinimumScale = null;
            (list as JavaVector).Add(dataTypeInfo);
            dataTypeInfo = new DataTypeInfo();
			dataTypeInfo.TypeName = "INT";
			dataTypeInfo.ProviderDbType = 11;
			dataTypeInfo.ColumnSize = 10;
			dataTypeInfo.CreateFormat = "INT";
			dataTypeInfo.CreateParameters = null;
			dataTypeInfo.DataType = "System.Int32";
			dataTypeInfo.IsFixedLength = true;
			dataTypeInfo.IsFixedPrecisionScale = true;
			dataTypeInfo.MaximumScale = null;
			dataTypeInfo.MinimumScale = null;
			(list as JavaVector).Add(dataTypeInfo);
			// SMALLINT is listed here with code 10, and a second SMALLINT entry with code 17 is
			// added further down in both branches. GetTypeCode maps the name SMALLINT to 17.
			dataTypeInfo = new DataTypeInfo();
			dataTypeInfo.TypeName = "SMALLINT";
			dataTypeInfo.ProviderDbType = 10;
			dataTypeInfo.ColumnSize = 5;
			dataTypeInfo.CreateFormat = "SMALLINT";
			dataTypeInfo.CreateParameters = null;
			dataTypeInfo.DataType = "System.Int16";
			dataTypeInfo.IsFixedLength = true;
			dataTypeInfo.IsFixedPrecisionScale = true;
			dataTypeInfo.MaximumScale = null;
			dataTypeInfo.MinimumScale = null;
			(list as JavaVector).Add(dataTypeInfo);
			dataTypeInfo = new DataTypeInfo();
			dataTypeInfo.TypeName = "DATETIME";
			dataTypeInfo.ProviderDbType = 15;
			dataTypeInfo.ColumnSize = 24;
			dataTypeInfo.CreateFormat = "DATETIME";
			dataTypeInfo.CreateParameters = "";
			dataTypeInfo.DataType = "System.DateTime";
			dataTypeInfo.IsFixedLength = true;
			dataTypeInfo.IsFixedPrecisionScale = true;
			dataTypeInfo.MaximumScale = null;
			dataTypeInfo.MinimumScale = null;
			(list as JavaVector).Add(dataTypeInfo);
            dataTypeInfo = new DataTypeInfo();
            dataTypeInfo.TypeName = "FLOAT";
            dataTypeInfo.ProviderDbType = 8;
            dataTypeInfo.ColumnSize = 53;
            dataTypeInfo.CreateFormat = "FLOAT";
			dataTypeInfo.CreateParameters = "";
            dataTypeInfo.DataType = "System.Double";
            dataTypeInfo.IsFixedLength = true;
            dataTypeInfo.IsFixedPrecisionScale = true;
            dataTypeInfo.MaximumScale = null;
            dataTypeInfo.MinimumScale = null;
            (list as JavaVector).Add(dataTypeInfo);
            dataTypeInfo = new DataTypeInfo();
            // NUMERIC is the only entry with create parameters and a scale range (0 to 28), and
            // the only one marked as not fixed precision and scale.
            dataTypeInfo.TypeName = "NUMERIC";
            dataTypeInfo.ProviderDbType = 7;
            dataTypeInfo.ColumnSize = 38;
            dataTypeInfo.CreateFormat = "NUMERIC";
            dataTypeInfo.CreateParameters = "precision,scale";
            dataTypeInfo.DataType = "System.Decimal";
			dataTypeInfo.IsFixedLength = true;
            dataTypeInfo.IsFixedPrecisionScale = false;
			dataTypeInfo.MaximumScale = "28";
			dataTypeInfo.MinimumScale = "0";
            (list as JavaVector).Add(dataTypeInfo);
            // Above version 8 the byte type is named BYTE, otherwise TINYINT, both with code 5.
            // GetTypeCode recognizes only the name BYTE.
            if (srv > 8)
            {
                dataTypeInfo = new DataTypeInfo();
                dataTypeInfo.TypeName = "BYTE";
                dataTypeInfo.ProviderDbType = 5;
                dataTypeInfo.ColumnSize = 3;
                dataTypeInfo.CreateFormat = "BYTE";
				dataTypeInfo.CreateParameters = null;
                dataTypeInfo.DataType = "System.Byte";
                dataTypeInfo.IsFixedLength = true;
                dataTypeInfo.IsFixedPrecisionScale = true;
                dataTypeInfo.MaximumScale = null;
                dataTypeInfo.MinimumScale = null;
                (list as JavaVector).Add(dataTypeInfo);
                dataTypeInfo = new DataTypeInfo();
                dataTypeInfo.TypeName = "SMALLINT";
                dataTypeInfo.ProviderDbType = 17;
                dataTypeInfo.ColumnSize = 5;
                dataTypeInfo.CreateFormat = "SMALLINT";
				dataTypeInfo.CreateParameters = null;
                dataTypeInfo.DataType = "System.Int16";
                dataTypeInfo.IsFixedLength = true;
                dataTypeInfo.IsFixedPrecisionScale = true;
                dataTypeInfo.MaximumScale = null;
                dataTypeInfo.MinimumScale = null;
                (list as JavaVector).Add(dataTypeInfo);
            }
            else
            {
                dataTypeInfo = new DataTypeInfo();
                dataTypeInfo.TypeName = "TINYINT";
                dataTypeInfo.ProviderDbType = 5;
                dataTypeInfo.ColumnSize = 3;
                dataTypeInfo.CreateFormat = "TINYINT";
                dataTypeInfo.CreateParameters = null;
                dataTypeInfo.DataType = "System.Byte";
                dataTypeInfo.IsFixedLength = true;
                dataTypeInfo.IsFixedPrecisionScale = true;
                dataTypeInfo.MaximumScale = null;
                dataTypeInfo.MinimumScale = null;
                (list as JavaVector).Add(dataTypeInfo);
                dataTypeInfo = new DataTypeInfo();
                dataTypeInfo.TypeName = "SMALLINT";
                dataTypeInfo.ProviderDbType = 17;
                dataTypeInfo.ColumnSize = 5;
                dataTypeInfo.CreateFormat = "SMALLINT";
                dataTypeInfo.CreateParameters = null;
                dataTypeInfo.DataType = "System.Int16";
                dataTypeInfo.IsFixedLength = true;
                dataTypeInfo.IsFixedPrecisionScale = true;
                dataTypeInfo.MaximumScale = null;
                dataTypeInfo.MinimumScale = null;
                (list as JavaVector).Add(dataTypeInfo);
            }
            
            dataTypeInfo = new DataTypeInfo();
            dataTypeInfo.TypeName = "IEEEDOUBLE";
            dataTypeInfo.ProviderDbType = 6;
            dataTypeInfo.ColumnSize = 8;
            dataTypeInfo.CreateFormat = "IEEEDOUBLE";
            dataTypeInfo.CreateParameters = null;
            dataTypeInfo.DataType = "System.Double";
            dataTypeInfo.IsFixedLength = true;
            dataTypeInfo.IsFixedPrecisionScale = true;
            dataTypeInfo.MaximumScale = null;
            dataTypeInfo.MinimumScale = null;
            (list as JavaVector).Add(dataTypeInfo);
            // Entries appear in insertion order, so consumers that take the first match for a name
            // or code see the earlier entry.
            return list;
            
		}
		
		protected internal override string BuildSPStatement(String procedureName, QueryParameterCollection commandParameters)
        {
            String ret = null;

            // Upper-casing and then lower-casing leaves proc in invariant lower case, so the exact
            // comparison with "sp_fkeys" also matches mixed-case input.
            String proc = Utilities.ToLowerCaseInvariant(procedureName.ToUpper());

            // For these two procedure names no parameter text is added: the bare procedure name
            // becomes the statement.
            if (Utilities.EqualIgnoreCase(proc, "sp_pkeys") || proc == "sp_fkeys")
            {
                ret = procedureName;
            }
            else
            {
                String prefix = "";
                String parameters = "";

                if (commandParameters != null)
                {
                    // Each parameter is checked in order. An InputOutput parameter named
                    // return_value, ignoring case, goes to the prefix branch, and every other
                    // parameter goes to the parameters branch.
                    for (int i = 0; i < commandParameters.Size(); i++)
                    {
                        if (commandParameters.Get(i).GetDirection() == ParameterDirection.InputOutput
                                && Utilities.EqualIgnoreCase(commandParameters.Get(i).GetName(), "return_value"))
                        {
                            prefix = "";
                        }
                        else
                        {
                            parameters = parameters + "";
                        }
                    }
                }

                // When any parameter text was collected, its last character is cut off before the
                // text is wrapped.
                if (!Utilities.IsNullOrEmpty(parameters))
                {
                    parameters = "" + parameters.Substring(0, parameters.Length - 1) + "";
                }

                ret = prefix + "" + procedureName + parameters;
            }

			return "" + ret + "";
        }
		
		protected internal override String GetName()
		{
			// This name identifies the access type to the base class.
			return "ODBC";
		}
		
		protected internal override String BuildConnectionString(JavaHashtable<String, String> connProps)
		{
			// Returns null for any properties; GetDbFactory below ignores the connection string as
			// well.
			return null;
		}
		
		protected internal override DbFactory GetDbFactory(String provider, String connectionString, JavaHashtable<String, String> connProps)
		{
			// All three arguments are ignored: the factory is always the ODBC provider.
			return DbFactory.CreateFactory(PROVIDER_ODBC);
		}
		
		protected internal override RealDbModifier GetRealDbModifier()
		{
			// Passes this instance and two false flags to the modifier, which handles data changes
			// for this access type.
			return new RealDbModifier(this, false, false);
		}
		
		protected internal override Object NormalizeValue(Object value, int dbType, int options)
		{
			// Values pass through unchanged, whatever the type code or options.
			return value;
		}
		
		protected internal override int GetTypeCode(String dataType)
		{
			int type;
            // The substring test runs first, so any name that contains "bool" maps to 16 before
            // the exact-name checks are tried.
            if (Utilities.Contains(dataType, "bool", true))
            {
                type = 16;
            }
            else if (Utilities.EqualIgnoreCase("FLOAT", dataType))
            {
                type = 8;
            }
            else if (Utilities.EqualIgnoreCase("BYTE", dataType))
            {
                type = 5;
            }
            else if (Utilities.EqualIgnoreCase("SMALLINT", dataType))
            {
                type = 17;
            }
            else if (Utilities.EqualIgnoreCase("IEEEDOUBLE", dataType))
            {
                type = 6;
            }
            else if (Utilities.EqualIgnoreCase("VARCHAR", dataType) || Utilities.EqualIgnoreCase("LONGTEXT", dataType))
            {
                type = 1;
            }
            else if (Utilities.EqualIgnoreCase("INTEGER", dataType))
            {
                // Only the exact name INTEGER maps to 11. The name INT from GetDataTypes, like
                // DATETIME, NUMERIC, TEXT, MEMO and TINYINT, falls through to the default below.
                type = 11;
            }
            else if (Utilities.EqualIgnoreCase("MONEY", dataType))
            {
                type = 12;
            }
            else if (Utilities.EqualIgnoreCase("BIT", dataType))
            {
                type = 3;
            }
            else
            {
                // Any name not matched above, unrecognized names included, gets the same code 16
                // as the bool case.
                type = 16;
            }
            return type;
		}

        public static bool ProviderEquals(string provider)
        {
            bool result;
            // Null or empty input returns false without calling the comparison.
            if (Utilities.IsNullOrEmpty(provider))
            {
                result = false;
            }
            else
            {
                // The comparison uses the invariant culture and ignores case, so differently cased
                // spellings of PROVIDER_ODBC match.
                result = Utilities.EqualIgnoreCaseInvariant(provider, PROVIDER_ODBC);
            }
            return result;
        }

        protected internal override RebuildOptions GetRebuildOptions()
		{
			RebuildOptions rebuildOptions = base.GetRebuildOptions();
			// ODBC uses positional ? parameter markers, so named parameters are rebuilt with this
			// pattern.
			rebuildOptions.SetParaNamePattern("?");
			// With limit and offset turned off in the builder, BuildNativeSQL applies paging
			// itself by wrapping the query.
			rebuildOptions.SetUseLimit(false);
			rebuildOptions.SetUseOffset(false);
			return rebuildOptions;
		}

		/// <summary>
		/// Holds the catalog, schema, per-table columns and statement for a query as plain fields,
		/// with no behavior of its own.
		/// </summary>
		internal sealed class QueryState
		{
			internal string CatalogName;
			internal string SchemaName;
			/// <summary>
			/// Maps a table name to that table's column collection.
			/// </summary>
			internal JavaHashtable<string, ColumnCollection> ColumnsByTable;
			internal SqlStatement Statement;

			internal QueryState()
			{
			}
		}
	}
}
