/*
 * Answers SELECT queries against a fixed set of sys_ metadata tables by building each table's
 * column layout and filling its rows from the connection held in con. GetMetadataColumns maps a
 * table name to a layout. ExecuteMetadataQuery reads filter values from the statement's conditions
 * and stores the schema, table, column and procedure patterns in instance fields, then dispatches
 * to a row builder that reads those fields. Layouts, the two name-to-position indexes and the
 * custom override lists live in static fields, built lazily under syncLock and shared by every
 * instance. The row builders depend on that static state, so a table's layout method has to run
 * before its rows are built: tablesViewsIndex and tableTypesIndex are created only by layout
 * methods, and each override list stays null until its Ensure method runs.
 */
using System;
namespace App.Errors {
	/// <summary>
	/// Implements IMetadataProvider on top of MetadataProviderBase. Nearly every lookup goes
	/// through the Logger stored in con.
	/// </summary>
	internal class MetadataTableProvider : MetadataProviderBase , IMetadataProvider {
		#region Constructor
		/// <summary>
		/// The base receives null as its second argument. con and conProps are assigned only when c
		/// is a Logger; for any other ConnectionSettings, con stays null, so the methods below that
		/// read con require a Logger here.
		/// </summary>
		public MetadataTableProvider(ConnectionSettings c) : base(c, null) {
			if (c is Logger){
				con = (Logger)c;
				conProps = con.sR();
			}
		}
		/// <summary>
		/// Replaces the connection used by later calls, again only for a Logger. conProps keeps the
		/// value taken from the constructor's connection.
		/// </summary>
		public void SetConnection(ConnectionSettings c) {
			if (c is Logger){
				con = (Logger)c;
			}
		}
		#endregion
		#region Fields
		/// <summary>
		/// Column layouts of the sys_ tables, one list per table. They are static, so the first
		/// instance that asks for a layout builds it under syncLock and every instance reuses it
		/// afterward. The methods below assign these lists only while they are null, except
		/// sysTableTypes, which GetTableTypesSchema recreates on each call.
		/// </summary>
		private static ResultList<ColumnInfo> sysCatalogs;
		private static ResultList<ColumnInfo> sysSchemas;
		private static ResultList<ColumnInfo> sysTablesViews;
		private static ResultList<ColumnInfo> sysTables;
		private static ResultList<ColumnInfo> sysViews;
		private static ResultList<ColumnInfo> sysTableColumns;
		private static ResultList<ColumnInfo> sysViewColumns;
		private static ResultList<ColumnInfo> sysProcedures;
		private static ResultList<ColumnInfo> sysProcedureParameters;
		private static ResultList<ColumnInfo> sysKeyColumns;
		private static ResultList<ColumnInfo> sysForeignKeys;
		private static ResultList<ColumnInfo> sysConnectionProps;
		private static ResultList<ColumnInfo> sysSqlInfo;
		private static ResultList<ColumnInfo> sysQueryStats;
		private static ResultList<ColumnInfo> sysSyncStatus;
		private static ResultList<ColumnInfo> sysIdentity;
		private static ResultList<ColumnInfo> sysIndexes;
		private static ResultList<ColumnInfo> sysOptions;
		private static ResultList<ColumnInfo> sysInformation;
		private static ResultList<ColumnInfo> sysTableTypes;

		/// <summary>
		/// Maps from lower-cased column names to positions, filled by GetTablesViewsSchema and
		/// GetTableTypesSchema. GetTablesViewsRows and GetTableTypeRows size and address their
		/// positional rows through them, so those builders need the matching layout built first.
		/// </summary>
		private static ExtraProperties tablesViewsIndex;
		private static ExtraProperties tableTypesIndex;
		/// <summary>
		/// Custom output columns parsed from driver settings, one list per kind of sys_ table. Each
		/// stays null until its Ensure method runs; after that it is a list, possibly empty, and
		/// the setting is not read again. tablesViewsOverrides holds the table list followed by the
		/// view list.
		/// </summary>
		private static ResultList<ColumnOverride> tableColumnOverrides;
		private static ResultList<ColumnOverride> viewColumnOverrides;
		private static ResultList<ColumnOverride> tableOverrides;
		private static ResultList<ColumnOverride> viewOverrides;
		private static ResultList<ColumnOverride> tablesViewsOverrides;
		private static ResultList<ColumnOverride> catalogOverrides;
		/// <summary>
		/// Guards lazy creation of the static layouts, indexes and override lists.
		/// </summary>
		private static readonly object syncLock = new object();
		#endregion
		#region CreateTablesMethods
		public LY CreateRowReader(CommandRequest pParseNodeTable) {
			LY result = new vJ(pParseNodeTable);
			return result;
		}
		/// <summary>
		/// pParseNodeTable is not used here; the reader is built over WbQ.Empty.
		/// </summary>
		public LY CreateEmptyRowReader(CommandRequest pParseNodeTable) {
			LY result = new Ln(WbQ.Empty);
			return result;
		}
		#endregion
		#region Connection Property Methods
		public ConnectionSettings GetConnection() {
			ConnectionSettings rc = con;
			return rc;
		}
		/// <summary>
		/// Capabilities come straight from con, so this needs a Logger connection.
		/// </summary>
		public override CapabilityInfo GetDialect() {
			CapabilityInfo result = con.sA();
			return result;
		}
		#endregion
		#region Schema Methods
		/// <summary>
		/// Characters handed to RequestHelpers.hy, together with '\\', when ExecuteMetadataQuery
		/// turns the schema, table and column patterns into exact names.
		/// </summary>
		private char[] wildcardPatterns = new char[]{'%', '_', '^', '[', ']', '\\'} ;
		/// <summary>
		/// Patterns from the latest ExecuteMetadataQuery call. They are instance state written
		/// before rows are built and read by the row builders, which apply a pattern as a
		/// post-filter only when it is non-null and RequestHelpers.RQ(pattern, null) is true.
		/// schemaPattern, tablePattern and columnPattern are rewritten on every non-buffered query;
		/// procedurePattern is written only by the two procedure branches and otherwise keeps its
		/// earlier value.
		/// </summary>
		private string schemaPattern;
		private string tablePattern;
		private string columnPattern;
		private string procedurePattern;
		/// <summary>
		/// The Logger used for every metadata lookup. conProps holds con.sR() taken at
		/// construction.
		/// </summary>
		private Logger con;
		private PK conProps;

		/// <summary>
		/// Chooses the column layout from tableName alone; catalog and schema are not consulted.
		/// sys_connection_props and sys_connection_properties both give the connection-properties
		/// layout. A name that matches no branch throws a ServiceException whose message names the
		/// table.
		/// </summary>
		public override ColumnInfo[] GetMetadataColumns(string catalog, string schema, string tableName) {
			ColumnIndexMap dM;
			if (RequestHelpers.vF("sys_catalogs", tableName)) {
				dM = GetCatalogsSchema();
			}
			else if (RequestHelpers.vF("sys_schemas", tableName)) {
				dM = GetSchemasSchema();
			}
			else if (RequestHelpers.vF("sys_tables", tableName)) {
				dM = GetTablesSchema();
			}
			else if (RequestHelpers.vF("sys_views", tableName)) {
				dM = GetViewsSchema();
			}
			else if (RequestHelpers.vF("sys_tablesviews", tableName)) {
				dM = GetTablesViewsSchema();
			}
			else if (RequestHelpers.vF("sys_tablecolumns", tableName)) {
				dM = GetTableColumnsSchema();
			}
			else if (RequestHelpers.vF("sys_viewcolumns", tableName)) {
				dM = GetViewColumnsSchema();
			}
			else if (RequestHelpers.vF("sys_procedures", tableName)) {
				dM = GetProceduresSchema();
			}
			else if (RequestHelpers.vF("sys_procedureparameters", tableName)) {
				dM = GetProcedureParametersSchema();
			}
			else if (RequestHelpers.vF("sys_keycolumns", tableName)) {
				dM = GetKeyColumnsSchema();
			}
			else if (RequestHelpers.vF("sys_foreignkeys", tableName)) {
				dM = GetForeignKeysSchema();
			}
			else if (RequestHelpers.vF("sys_connection_props", tableName) || RequestHelpers.vF("sys_connection_properties", tableName)) {
				dM = GetConnectionPropsSchema();
			}
			else if (RequestHelpers.vF("sys_sqlinfo", tableName)) {
				dM = GetSqlInfoSchema();
			}
			else if (RequestHelpers.vF("sys_querystats", tableName)) {
				dM = GetQueryStatsSchema();
			}
			else if (RequestHelpers.vF("sys_syncstatus", tableName)) {
				dM = GetSyncStatusSchema();
			}
			else if (RequestHelpers.vF("sys_identity", tableName)) {
				dM = GetIdentitySchema();
			}
			else if (RequestHelpers.vF("sys_indexes", tableName)) {
				dM = GetIndexesSchema();
			}
			else if (RequestHelpers.vF("sys_options", tableName)) {
				dM = GetOptionsSchema();
			}
			else if (RequestHelpers.vF("sys_information", tableName)) {
				dM = GetInformationSchema();
			}
			else if (RequestHelpers.vF("sys_tabletypes", tableName)) {
				dM = GetTableTypesSchema();
			}
			else {
				throw new ServiceException("", ErrorFactory.b("The table [{0}] does not exist.", new object[]{tableName}));
			}
			// Each layout method returns a new ColumnIndexMap over the cached static list. The
			// array comes from that map.
			return dM.j();
		}
		#endregion
		#region Table Descriptions/Methods
		/// <summary>
		/// Runs a SELECT over one sys_ table in two stages. First it wires the statement to the
		/// table's layout through PS and vY. Then it either returns an empty result, when
		/// Qi.x(buffer) is true, or it collects filter values through select.wK(), fills a row list
		/// for the table named by select.L(), and wraps that list in a KD result.
		/// </summary>
		public override QueryResult ExecuteMetadataQuery(CommandRequest pNode, CommandParameters pParams, int buffer) {
			CommandDefinition query = pNode.H();
			// A statement with no SELECT part (query.i() null) is rejected with status 400 before
			// any metadata is touched.
			if (query.i() == null) {
				throw gh.G(400, ErrorFactory.b("Only SELECT queries can be executed on metadata tables.", new object[] { }));
			}
			WYv select = query.i();
			ProjectionList schemaTableName = select.wl();
			// Per-query map from the lower-cased select.L() text to the table's layout. It is
			// handed to both PS and vY.
			LookupMap<string, ColumnIndexMap> metadataTableCache = new LookupMap<string, ColumnIndexMap>();
			// Layout wiring happens only when the statement names a table. Because the columns
			// come from GetMetadataColumns, an unknown sys_ name throws here. This call is also
			// what builds the static layout, index and override lists that the row builders below
			// read.
			if (schemaTableName != null && !RequestHelpers.wU(schemaTableName.R())) {
				ColumnInfo[] metadata = GetMetadataColumns(schemaTableName.i(), schemaTableName.H(), schemaTableName.R());
				// The cache entry is added only when select.L() fails the wU check; otherwise the
				// map handed on stays empty.
				if (!RequestHelpers.wU(select.L())) {
					metadataTableCache.j(select.L().ToLower(), new ColumnIndexMap(metadata));
				}
				PS helper = new PS(con);
				helper.f(query, metadataTableCache);
				// PS.f processes the query against the cache first. Then select.OQ receives a vY
				// built from the connection, the three name parts and the same cache.
				vY simdriver = new vY(con, helper, schemaTableName.i(), schemaTableName.H(), schemaTableName.R(), metadataTableCache);
				select.OQ(simdriver);
			}
			QueryResult rsh;
			// When Qi.x(buffer) is true, no metadata is fetched and the result wraps an empty
			// list.
			if (Qi.x(buffer)) {
				rsh = new KD(new ResultList<RequestContext>(), select, con, null);
			}
			else {
				ResultList<RequestContext> list = null;
				string seSchemaName = null;
				string seTableName = null;
				string seColumnName = null;

				// IsPseudoColumn is read with a default of false. When true, it makes
				// GetColumnRows return only pseudo columns.
				bool isPseudoColumns = RequestHelpers.vd(GetFilterValue(select, "IsPseudoColumn", pParams), false);

				//Metadata properties for querying
				string seCatalogName = GetFilterValue(select, "CatalogName", pParams);
				// The pattern fields use the array-aware lookup (last argument true) and stay null
				// when the column has no condition. The row builders read them later as
				// post-filters.
				schemaPattern = ResolveFilterValue(select, "SchemaName", pParams, true);
				tablePattern = ResolveFilterValue(select, "TableName", pParams, true);
				columnPattern = ResolveFilterValue(select, "ColumnName", pParams, true);

				// One buffer is shared by the three pattern conversions below and by the procedure
				// branches.
				SqlBuilder pcs = new SqlBuilder();
				// With no pattern, the plain filter value becomes the exact name. With a pattern,
				// RequestHelpers.RQ decides: true leaves the exact name null, and false uses the
				// text RQ left in pcs. The row builders then apply the pattern itself when
				// RQ(pattern, null) is true.
				if (schemaPattern == null) {
					seSchemaName = GetFilterValue(select, "SchemaName", pParams);
				}
				else{
					seSchemaName = (RequestHelpers.RQ(RequestHelpers.hy(schemaPattern, wildcardPatterns, '\\'), pcs) ? null : pcs.ToString());
				}
				if (tablePattern == null) {
					seTableName = GetFilterValue(select, "TableName", pParams);
				}
				else{
					seTableName = (RequestHelpers.RQ(RequestHelpers.hy(tablePattern, wildcardPatterns, '\\'), pcs) ? null : pcs.ToString());
				}
				if (columnPattern == null) {
					seColumnName = GetFilterValue(select, "ColumnName", pParams);
				}
				else{
					seColumnName = (RequestHelpers.RQ(RequestHelpers.hy(columnPattern, wildcardPatterns, '\\'), pcs) ? null : pcs.ToString());
				}

				//Get bypass value
				object bypass = select.wK() == null ? null : select.wK().Xn();

				//Fill the list with the proper metadata
				if (!((select.wK() != null) && (bypass == null || bypass.Equals(false)))) {
					// This block is reached only when select.wK() is null, or when its Xn() value
					// is neither null nor false. Otherwise list stays null and the result is
					// empty; for example, a condition value of false skips every branch. The
					// branches test select.L(). A name that matches none of them also leaves list
					// null.
					if (RequestHelpers.vF("sys_catalogs", select.L())) {
						// catalogOverrides is whatever GetCatalogsSchema cached. If that layout
						// was never built, it is null and only CatalogName is filled.
						list = GetCatalogRows(catalogOverrides);
					}
					else if (RequestHelpers.vF("sys_schemas", select.L())) {
						list = GetSchemaRows(seCatalogName);
					}
					else if (RequestHelpers.vF("sys_tables", select.L())) {
						// TableType may carry several values. GetFilterValues returns null when
						// none are given, and that null is passed through as the type list.
						string[] tableTypes = GetFilterValues(select, "TableType", pParams);
					
						list = GetTableRows(seCatalogName, seSchemaName, seTableName, tableTypes, tableOverrides);
					}
					else if (RequestHelpers.vF("sys_views", select.L())) {
						list = GetViewRows(seCatalogName, seSchemaName, seTableName, viewOverrides);
					}
					else if (RequestHelpers.vF("sys_tablesviews", select.L())) {
						// Override columns here come from the static tableOverrides and
						// viewOverrides inside the builder, not from a parameter.
						list = GetTablesViewsRows(seCatalogName, seSchemaName, seTableName);
					}
					else if (RequestHelpers.vF("sys_tablecolumns", select.L())) {
						// IsKey chooses the mode. True gives type 3, which in GetColumnRows loads
						// columns through con.y and keeps only those passing the LK test.
						// Otherwise type 1 uses the con.W path with every column.
						string isKey = GetFilterValue(select, "IsKey", pParams);
						bool isPk = RequestHelpers.vd(isKey, false);
						list = GetColumnRows(seCatalogName, seSchemaName, seTableName, seColumnName, isPk ? 3 : 1, isPseudoColumns, tableColumnOverrides);
					}
					else if (RequestHelpers.vF("sys_viewcolumns", select.L())) {
						string isKey = GetFilterValue(select, "IsKey", pParams);
						bool isPk = RequestHelpers.vd(isKey, false);
						// Same as the table-column branch, but with the view-column override list.
						// The two tables differ only in their extra columns.
						list = GetColumnRows(seCatalogName, seSchemaName, seTableName, seColumnName, isPk ? 3 : 1, isPseudoColumns, viewColumnOverrides);
					}
					else if (RequestHelpers.vF("sys_indexes", select.L())) {
						list = GetIndexRows(seCatalogName, seSchemaName, seTableName);
					}
					else if (RequestHelpers.vF("sys_procedures", select.L())) {
						// Catalog and schema are re-read as plain values, replacing the
						// pattern-derived seSchemaName. The procedure name goes through RQ into
						// the shared pcs buffer. ProcedureType stays a plain value.
						seCatalogName = GetFilterValue(select, "CatalogName", pParams);
						seSchemaName = GetFilterValue(select, "SchemaName", pParams);
						string seProcedureName = GetFilterValue(select, "ProcedureName", pParams);
						string seProcedureType = GetFilterValue(select, "ProcedureType", pParams);
						// procedurePattern keeps the raw ProcedureName value, which
						// GetProcedureRows later applies as a post-filter.
						procedurePattern = seProcedureName;
						seProcedureName = (RequestHelpers.RQ(procedurePattern, pcs) ? null : pcs.ToString());
						list = GetProcedureRows(seCatalogName, seSchemaName, seProcedureName, seProcedureType);
					}
					else if (RequestHelpers.vF("sys_procedureparameters", select.L())) {
						seCatalogName = GetFilterValue(select, "CatalogName", pParams);
						seSchemaName = GetFilterValue(select, "SchemaName", pParams);
						string seProcedureName = GetFilterValue(select, "ProcedureName", pParams);
						// ColumnName is read again as a plain value and passed as pColumn, in
						// addition to the columnPattern set earlier.
						string seColumn = GetFilterValue(select, "ColumnName", pParams);
						procedurePattern = seProcedureName;
						seProcedureName = (RequestHelpers.RQ(procedurePattern, pcs) ? null : pcs.ToString());
						list = GetProcedureParameterRows(seCatalogName, seSchemaName, seProcedureName, seColumn);
					}
					else if (RequestHelpers.vF("sys_keycolumns", select.L())) {
						// Type selection, traced. IsForeignKey true gives 4, and IsKey is not
						// read. Otherwise IsKey true gives 3. With neither, the default 2 returns
						// primary-key rows followed by foreign-key rows.
						string isForeignKey = GetFilterValue(select, "IsForeignKey", pParams);
						bool isFk = RequestHelpers.vd(isForeignKey, false);

						int type = 2;
						if (isFk) {
							type = 4;
						} else {
							string isKey = GetFilterValue(select, "IsKey", pParams);
							bool isPk = RequestHelpers.vd(isKey, false);
							if (isPk) {
								type = 3;
							}
						}
						// No override list applies to key columns, so null is passed.
						list = GetKeyColumnRows(seCatalogName, seSchemaName, seTableName, seColumnName, type, isPseudoColumns, null);
					}
					else if (RequestHelpers.vF("sys_foreignkeys", select.L())) {
						// 5 is the default. Only a ForeignKeyType matching FOREIGNKEY_TYPE_EXPORT
						// selects 6, which GetForeignKeyRows sends down its export path.
						int type = 5;
						string fkType = GetFilterValue(select, "ForeignKeyType", pParams);
						if (RequestHelpers.vF("FOREIGNKEY_TYPE_EXPORT", fkType)) {//export
							type = 6;
						}
						list = GetForeignKeyRows(seCatalogName, seSchemaName, seTableName, seColumnName, type, isPseudoColumns, null);
					}
					else if (RequestHelpers.vF("sys_connection_props", select.L()) || RequestHelpers.vF("sys_connection_properties", select.L())) {
						// Property rows come from DriverInfo. Each row whose name is among
						// con.YY() gets its Value column from con.nu. The RTK, OAuthClientId and
						// OAuthClientSecret rows are skipped before that lookup, so they keep what
						// DriverInfo supplied.
						ConnectionPropertyList metadata = DriverInfo.GetConnectionProperties();
						ResultList<string> keys = con.YY();
						for (int i = 0; i < metadata.j(); i++) {
							RequestContext record = metadata.f(i);
							string name = RequestHelpers.wp(record.DD("PropertyName"));
							if (TextUtil.W(name, "RTK") || TextUtil.W(name, "OAuthClientId") || TextUtil.W(name, "OAuthClientSecret")) {
							continue;
							}
							if (keys.Contains(name)) {
								metadata.f(i).OD("Value", con.nu(name));
							}
						}
						// Keys starting with _persist_ are added as extra rows. The prefix is
						// compared after lower-casing, so any casing matches. Names containing
						// rtk, oauthclientid or oauthclientsecret are left out, and con.nu is
						// called with the lower-cased name.
						for (int i = 0; i < keys.m(); i++) {
							string name = keys.XC(i).ToLower();
							if (name.StartsWith("_persist_")) {
								if (name.Contains("rtk") || name.Contains("oauthclientid") || name.Contains("oauthclientsecret")) {
									continue;
								}
								// Values follow the sys_connection_props column order: name,
								// description, type String, empty Values and Default, category
								// Session, Required false, the stored value, and True for
								// IsSessionProperty and IsSensitive. The name is then added once
								// more.
								ResultList<string> values = new ResultList<string>();
								values.Add(name);
								values.Add("This is a session property, used to save information about this connection.");
								values.Add("String");
								values.Add("");
								values.Add("");
								values.Add("Session");
								values.Add("false");
								values.Add(con.nu(name));
								values.Add("True");
								values.Add("True");
								values.Add(name);
								metadata.x(values.f(), ConnectionPropertyList.y);
							}
						}
						metadata.H();
						list = metadata.N();
					}
					else if (RequestHelpers.vF("sys_sqlinfo", select.L())) {
						// The condition object itself is handed over so that GetSqlInfoRows can
						// apply it as a filter.
						list = GetSqlInfoRows(select.wK(), con);
					}
					else if (RequestHelpers.vF("sys_querystats", select.L())) {
						// Id and ConnectionId go to DO.R as given; a missing filter passes null.
						string qID = GetFilterValue(select, "Id", pParams);
						string cid = GetFilterValue(select, "ConnectionId", pParams);
						list = GetQueryStatsRows(cid, qID);
					}
					else if (RequestHelpers.vF("sys_syncstatus", select.L())) {
						// A Query value is parsed into a command only when it passes the wU check
						// in GetSyncStatusRows.
						string sQuery = GetFilterValue(select, "Query", pParams);
						list = GetSyncStatusRows(sQuery);
					}
					else if (RequestHelpers.vF("sys_identity", select.L())) {
						list = GetIdentityRows();
					}
					else if (RequestHelpers.vF("sys_options", select.L())) {
						list = GetOptionsRows(select.wK());
					}
					else if (RequestHelpers.vF("sys_information", select.L())) {
						list = GetInformationRows();
					}
					else if (RequestHelpers.vF("sys_tabletypes", select.L())) {
						list = GetTableTypeRows();
					}
				}
				// A null list, from an unmatched name or the skipped-condition case, becomes an
				// empty list, so KD always gets a list to wrap.
				rsh = new KD(list == null ? new ResultList<RequestContext>() : list, select, con, null);
			}
			return rsh;
		}
		/// <summary>
		/// Builds one row per catalog from con.N(): CatalogName plus one column per override, whose
		/// value is the catalog's wD lookup of OverrideValue. Any exception from con.N() is
		/// rethrown as a ServiceException tagged GetSchemas. A null array yields no rows.
		/// </summary>
		private ResultList<RequestContext> GetCatalogRows(ResultList<ColumnOverride> pCustomProperties)
		{
			CatalogInfo[] schemas = null;
			try
			{
				schemas = con.N();
			}
			catch (Exception e)
			{
				throw new ServiceException("GetSchemas", RequestHelpers.Ah(e), e);
			}
			ResultList<RequestContext> th = new ResultList<RequestContext>();
			if (schemas != null)
			{
				foreach (CatalogInfo schema in schemas)
				{
					RequestContext row = RowFactory.x();
					row.OD("CatalogName", schema.k());

					if (pCustomProperties != null)
					{
						foreach (ColumnOverride customProperty in pCustomProperties)
						{
							row.OD(customProperty.OverrideName, schema.wD(customProperty.OverrideValue));
						}
					}

					th.Add(row);
				}
			}
			return th;
		}
		/// <summary>
		/// Builds rows with CatalogName and SchemaName from con.V(pCatalog). Failures are rethrown
		/// tagged GetCatalogs, and a null array gives an empty list.
		/// </summary>
		private ResultList<RequestContext> GetSchemaRows(string pCatalog) {
			SchemaInfo[] catalogs = null;
			try {
				catalogs = con.V(pCatalog);
			}
			catch (Exception e) {
				throw new ServiceException("GetCatalogs", RequestHelpers.Ah(e), e);
			}
			ResultList<RequestContext> th = new ResultList<RequestContext>();
			if (catalogs != null) {
				foreach (SchemaInfo catalog in catalogs) {
					RequestContext row = RowFactory.x();
					row.OD("CatalogName", catalog.H());
					row.OD("SchemaName", catalog.j());
					th.Add(row);
				}
			}
			return th;
		}
		/// <summary>
		/// Tables come from con.b when a DataTableTypes driver setting exists, otherwise from
		/// con.a, with the same arguments in both cases. The schema and table patterns are then
		/// applied through tables.o(5, ...). Each TableInfo becomes a row with five fixed columns
		/// plus the override columns.
		/// </summary>
		private ResultList<RequestContext> GetTableRows(string pCatalog, string pSchema, string pTable, string[] pTableTypes, ResultList<ColumnOverride> pCustomProperties) {
			Zg tables = null;
			QE tablesOptions = new QE();
			// The option fields come from the FetchTableMetadata connection setting and the
			// SortTables driver setting, both defaulting to true.
			tablesOptions.R = con.pz(FeatureKind.FetchTableMetadata, true);
			tablesOptions.E = false;
			tablesOptions.O = DataSourceSettings.Options.a(FeatureKind.SortTables, true);
			try {
				if (DataSourceSettings.Options.y(FeatureKind.DataTableTypes, null) != null)
				{
					tables = con.b(pCatalog, pSchema, pTable, pTableTypes, tablesOptions);
				}
				else
				{
					tables = con.a(pCatalog, pSchema, pTable, pTableTypes, tablesOptions);
				}
			}
			catch (Exception e) {
				// Any source failure becomes a ServiceException that carries RequestHelpers.Ah's
				// message and keeps the original as the inner exception.
				throw new ServiceException("", RequestHelpers.Ah(e), e);
			}
			// A pattern is applied only when it is non-null and RQ(pattern, null) is true. The
			// same rule guards every pattern filter in the row builders below.
			if ((RequestHelpers.RQ(schemaPattern, null)) && schemaPattern != null) {
				tables.o(5, schemaPattern, "SchemaName");
			}
			if ((RequestHelpers.RQ(tablePattern, null)) && tablePattern != null) {
				tables.o(5, tablePattern, "TableName");
			}
			ResultList<RequestContext> th = new ResultList<RequestContext>();
			for (int i = 0; i < tables.j(); i++) {
				RequestContext row = RowFactory.x();
				TableInfo table = tables.x(i);
				row.OD("CatalogName", table.f());
				row.OD("SchemaName", table.o());
				row.OD("TableName", table.V());
				row.OD("TableType", table.N());
				row.OD("Description", table.c());

				if (pCustomProperties != null) {
					foreach (ColumnOverride customProperty in pCustomProperties) {
						row.OD(customProperty.OverrideName, table.wD(customProperty.OverrideValue));
					}
				}

				th.Add(row);
			}
			return th;
		}
		/// <summary>
		/// Reports the outcome of the last write recorded by con.Yl(). Operation follows the
		/// command kind: Insert gives INSERTED, Update UPDATED, Delete DELETED and Upsert UPSERTED,
		/// while any other kind or a missing command leaves UNKNOWN. Rows come from the list
		/// identity.a(), or from the LastResultInfo result read through con.y() when that list is
		/// null. With no identity object, the list is empty.
		/// </summary>
		private ResultList<RequestContext> GetIdentityRows() {
			iQ identity = con.Yl();
			ResultList<RequestContext> th = new ResultList<RequestContext>();
			if (identity != null) {
				// Id values come from the column named by GetFirstColumnName. When that name fails
				// the wU check, each result row's own Id entry is used instead.
				string idColumn = GetFirstColumnName(identity.x(), con);
				ResultList<RequestContext> results = identity.a();
				string batch = identity.t();
				CommandDefinition query = identity.R();
				string opType = "UNKNOWN";
				if (query != null) {
					if (query.j() == CommandKind.Insert) {
						opType = "INSERTED";
					}
					else if (query.j() == CommandKind.Update) {
						opType = "UPDATED";
					}
					else if (query.j() == CommandKind.Delete) {
						opType = "DELETED";
					}
					else if (query.j() == CommandKind.Upsert) {
						opType = "UPSERTED";
					}
				}
				if (results != null) {
					foreach (RequestContext row in results) {
						RequestContext outRow = RowFactory.x();
						outRow.OD("Id", row.DD(RequestHelpers.wU(idColumn) ? "Id" : idColumn));
						outRow.OD("Batch", batch);
						outRow.OD("Operation", opType);
						// A Message is written only for rows whose Success is not true and whose
						// ErrorMessage passes the wU check. When wU(statCode) is true the Message
						// is FAILED; otherwise code and message are joined with a colon, so status
						// 404 and message Not found give 404:Not found.
						if (!RequestHelpers.vd(row.DD("Success"), false)) {
							string msg = row.DD("ErrorMessage");
							string statCode = row.DD("ErrorStatusCode");
							if (!RequestHelpers.wU(msg)) {
								string message = (RequestHelpers.wU(statCode) ? "FAILED" : statCode + ":" + msg);
								outRow.OD("Message", message);
							}
						}
						th.Add(outRow);
					}
				}
				else {
					TQ debug = con.y();
					QueryResult info;
					ColumnIndexMap tb;
					// If LastResultInfo cannot be fetched or its columns cannot be read, the
					// still-empty list is returned instead of an error.
					try {
						info = debug.f("LastResultInfo");
						tb = new ColumnIndexMap(info.YX());
					}
					catch (Exception) {
						return th;
					}
					try {
						int success = tb.e("Success", null);
						int errStatCode = tb.e("ErrorStatusCode", null);
						int errMsg = tb.e("ErrorMessage", null);
						// -1 marks a missing id column, so the loop writes no Id.
						int id = (RequestHelpers.wU(idColumn) ? -1 : tb.e(idColumn, null));
						while (info.YO()) {
							RequestContext outRow = RowFactory.x();
							if (id > -1) {
								outRow.OD("Id", (string)info.pl(id, 16));
							}
							outRow.OD("Batch", batch);
							outRow.OD("Operation", opType);

							// Success is cast straight to bool and the text fields to string,
							// using the ordinals found above.
							if (!(bool)info.pl(success, 3)) {
								string msg = (string)info.pl(errMsg, 16);
								string statCode = (string)info.pl(errStatCode, 16);
								if (!RequestHelpers.wU(msg)) {
									string message = (RequestHelpers.wU(statCode) ? "FAILED" : statCode + ":" + msg);
									outRow.OD("Message", message);
								}
							}
							th.Add(outRow);
						}
					}
					finally {
						// The cursor is closed whether reading succeeded or not. A failure while
						// closing is swallowed, so it cannot replace an earlier exception or
						// discard the rows.
						try {
							info.Yw();
						}
						catch (Exception) {
						}
					}
				}
			}
			return th;
		}
		/// <summary>
		/// Builds index rows from con.V(catalog, schema, table), with the schema and table patterns
		/// applied afterward. There is no try block, so source exceptions reach the caller
		/// unwrapped. Non-string values are turned into text by concatenating them with an empty
		/// string.
		/// </summary>
		private ResultList<RequestContext> GetIndexRows(string pCatalog, string pSchema, string pTable) {

			Lg indexes = null;
			
			indexes = con.V(pCatalog, pSchema, pTable);
		
			if ((RequestHelpers.RQ(schemaPattern, null)) && schemaPattern != null) {
				indexes.o(5, schemaPattern, "SchemaName");
			}
			if ((RequestHelpers.RQ(tablePattern, null)) && tablePattern != null) {
				indexes.o(5, tablePattern, "TableName");
			}

			ResultList<RequestContext> th = new ResultList<RequestContext>();
			for (int i = 0; i < indexes.j(); i++) {
				RequestContext row = RowFactory.x();
				WbO index = indexes.i(i);
				row.OD("CatalogName", index.V());
				row.OD("SchemaName", index.o());
				row.OD("TableName", index.e());
				row.OD("IndexName", index.k());
				row.OD("ColumnName", index.c());
				row.OD("IsUnique", "" + index.d());
				row.OD("IsPrimary", "" + index.b());
				row.OD("Type", "" + index.G());
				row.OD("SortOrder", index.S());
				row.OD("Ordinal_Position", "" + index.R());
				th.Add(row);
			}
			return th;
		}

		/// <summary>
		/// Builds view rows from con.a(catalog, schema, name), filters them by the patterns, and
		/// adds view override columns. IsUpdateable is computed with the type forced to VIEW, so it
		/// defaults to false unless the view's own IsUpdateable property decides otherwise.
		/// </summary>
		private ResultList<RequestContext> GetViewRows(string pCatalog, string pSchema, string pTable, ResultList<ColumnOverride> pCustomProperties) {

			Zg cols = con.a(pCatalog, pSchema, pTable);
			if ((RequestHelpers.RQ(schemaPattern, null)) && schemaPattern != null) {
				cols.o(5, schemaPattern, "SchemaName");
			}
			if ((RequestHelpers.RQ(tablePattern, null)) && tablePattern != null) {
				cols.o(5, tablePattern, "TableName");
			}
			ResultList<RequestContext> th = new ResultList<RequestContext>();
			for (int i = 0; i < cols.j(); i++) {
				RequestContext row = RowFactory.x();
				TableInfo col = cols.x(i);
				row.OD("CatalogName", col.f());
				row.OD("SchemaName", col.o());
				row.OD("TableName", col.V());
				row.OD("TableType", col.N());
				row.OD("Description", col.c());
				row.OD("IsUpdateable", GetIsUpdateable(col, "VIEW"));

				if (pCustomProperties != null) {
					foreach (ColumnOverride customProperty in pCustomProperties) {
						row.OD(customProperty.OverrideName, col.wD(customProperty.OverrideValue));
					}
				}

				th.Add(row);
			}
			return th;
		}
		/// <summary>
		/// Builds positional rows laid out by tablesViewsIndex, so values must be added in the
		/// exact column order of GetTablesViewsSchema. That order is six fixed columns, then one
		/// slot per table override, then one slot per view override. For example, one table
		/// override and one view override give eight values, and a TABLE row ends with its table
		/// value followed by null.
		/// </summary>
		private ResultList<RequestContext> GetTablesViewsRows(string pCatalog, string pSchema, string pTableOrView) {
			Zg cols = con.G(pCatalog, pSchema, pTableOrView, false);
			if ((RequestHelpers.RQ(schemaPattern, null)) && schemaPattern != null) {
				cols.o(5, schemaPattern, "SchemaName");
			}
			if ((RequestHelpers.RQ(tablePattern, null)) && tablePattern != null) {
				cols.o(5, tablePattern, "TableName");
			}
			// Sorting uses the SortTables connection setting (default true) and happens after
			// pattern filtering.
			if (con.pz(FeatureKind.SortTables, true)) {
				cols.H();
			}
			ResultList<RequestContext> th = new ResultList<RequestContext>();
			for (int i = 0; i < cols.j(); i++) {
				DataRow2 row = new DataRow2(tablesViewsIndex.k());
				TableInfo col = cols.x(i);

				row.Add(col.f());
				row.Add(col.o());
				row.Add(col.V());
				row.Add(col.N());
				row.Add(col.c());
				row.Add(GetIsUpdateable(col, null));

				// Only a TableType matching TABLE counts as a table. Views and every other type
				// fill the view slots and leave the table slots null.
				bool b_table = RequestHelpers.vF("TABLE", col.N());

				if (tableOverrides != null) {
					foreach (ColumnOverride customProperty in tableOverrides) {
						if (b_table) {
							row.Add(col.wD(customProperty.OverrideValue));
						} else {
							row.Add(null);
						}
					}
				}
				if (viewOverrides != null) {
					foreach (ColumnOverride customProperty in viewOverrides) {
						if (b_table) {
							row.Add(null);
						} else {
							row.Add(col.wD(customProperty.OverrideValue));
						}
					}
				}
				// The positional DataRow2 and tablesViewsIndex are wrapped into a RequestContext
				// so the row can join the same result list as the other builders' rows.
				RequestContext rowOut = new JOP(new JYA("", new JOM(false, tablesViewsIndex, row, null)), true);

				th.Add(rowOut);
			}
			return th;
		}
		/// <summary>
		/// Builds one row per column of a table or view. pType below 2 asks con.W, with the QK
		/// options, for the columns. 2 and above ask con.y, and ExecuteMetadataQuery reaches that
		/// path only with 3. A failure from either source is logged through con.nF and leaves an
		/// empty map, so a missing table yields no rows rather than an error. The three patterns
		/// then filter the map.
		/// </summary>
		private ResultList<RequestContext> GetColumnRows(string pCatalog, string pSchema, string pTable, string pColumn, int pType, bool pIncludePseudoColumns, ResultList<ColumnOverride> pCustomProperties)
		{
			ColumnIndexMap tbCols = new ColumnIndexMap();
			if (pType >= 2)
			{
				try
				{
					tbCols = con.y(pCatalog, pSchema, pTable);
				}
				catch(Exception e)
				{
					con.nF(JQD.x(e), 1);
				}
			}
			else
			{
				QK opts = new QK();
				opts.O = true;
				opts.U = false;
				opts.n = true;
				// opts.i is set only when the ShowAPICallColumn connection setting is true.
				if (con.pK("ShowAPICallColumn", false))
				{
					opts.i = true;
				}
				try
				{
					ColumnInfo[] stubCols = con.W(pCatalog, pSchema, pTable, opts);
					tbCols = new ColumnIndexMap(stubCols);
				}
				catch (Exception e)
				{
					con.nF(JQD.x(e), 1);
				}
			}
			if (RequestHelpers.RQ(schemaPattern, null) && schemaPattern != null)
			{
				tbCols.o(5, schemaPattern, "SchemaName");
			}
			if (RequestHelpers.RQ(tablePattern, null) && tablePattern != null)
			{
				tbCols.o(5, tablePattern, "TableName");
			}
			if (RequestHelpers.RQ(columnPattern, null) && columnPattern != null)
			{
				tbCols.o(5, columnPattern, "ColumnName");
			}

			// The PseudoColumns connection setting, together with the table name, decides which
			// pseudo columns appear in normal listings.
			string pseudoColumns = con.nu("PseudoColumns");
			ResultList<vO> includedPseudoColumns = vn.f(pseudoColumns, pTable);

			ResultList<RequestContext> th = new ResultList<RequestContext>();
			for (int i = 0; i < tbCols.j(); i++)
			{
				RequestContext row = RowFactory.x();
				ColumnInfo col = tbCols.L(i);
				bool isPseudoColumn = RequestHelpers.vd(col.wD("IsPseudoColumn"), false);
				// When pIncludePseudoColumns is true, only pseudo columns pass. Otherwise a pseudo
				// column is kept only if vn.k finds it in includedPseudoColumns, and ordinary
				// columns pass unchanged.
				if (pIncludePseudoColumns)
				{
					if (!isPseudoColumn)
					{
						continue;
					}
				}
				else
				{
					if (isPseudoColumn && !vn.k(includedPseudoColumns, col.d()))
					{
						continue;
					}
				}
				// In mode 3, only columns for which ((ib)tbCols).LK(i) is true are kept. The cast
				// relies on the map that con.y returned on that path.
				if (pType == 3 && !(((ib) tbCols).LK(i)))
				{
					continue;
				}
				// pColumn is the exact name derived in ExecuteMetadataQuery. It is null when no
				// filter was given, or when a pattern was used and RQ returned true.
				if (pColumn != null)
				{
					if (!RequestHelpers.vF(pColumn, tbCols.d(i))) 
					{
						continue;
					}
				}
				row.OD("CatalogName", col.S());
				row.OD("SchemaName", col.N());
				row.OD("TableName", col.k());
				row.OD("ColumnName", col.d());
				int datatype = col.y();
				row.OD("DataType", "" + datatype);
				string dataTypeName = DataTypeMapper.y(col, con.sR());
				row.OD("DataTypeName", dataTypeName);
				// Length, NumericScale and NumericPrecision are written only when above -1, so -1
				// leaves those columns unset in the row.
				if (col.V() > -1)
				{
					row.OD("Length", "" + ((col.V())));
				}
				if (col.j() > -1)
				{
					row.OD("NumericScale", "" + ((col.j())));
				}
				row.OD("IsNullable", "" + (col.e()));
				row.OD("Description", col.RI());
				row.OD("Ordinal", "" + (col.R()));
				row.OD("IsAutoIncrement", "" + (col.Z()));
				row.OD("IsGeneratedColumn", "" + (col.L()));
				row.OD("IsOwnedByDb", "" + (col.H()));
				row.OD("IsReadOnly", "" + (col.q()));
				row.OD("IsKey", "" + (col.P()));
				// PrimaryKeyName is copied from the column's own properties only when P() is true,
				// the same flag written as IsKey.
				if (col.P()) {
					row.OD("PrimaryKeyName", (col.wD("PrimaryKeyName")));
				}
				// IsArray and IsPseudoColumn are normalized to lower-case true or false, with vd
				// defaulting to false.
				bool isArr = RequestHelpers.vd(col.wD("IsArray"), false);
				row.OD("IsArray", (isArr) ? "true" : "false");
				row.OD("IsPseudoColumn", (isPseudoColumn) ? "true" : "false");

				if (col.m() > -1)
				{
					row.OD("NumericPrecision", "" + col.m());
				}

				if (pCustomProperties != null)
				{
					foreach (ColumnOverride customProperty in pCustomProperties)
					{
						row.OD(customProperty.OverrideName, col.wD(customProperty.OverrideValue));
					}
				}

				row.OD("IsHidden", ""+ col.t());

				// Mode 3 forces IsKey to true and adds IsForeignKey false, overwriting the IsKey
				// value written from P() above.
				if (pType == 3) {
					row.OD("IsKey", "true");
					row.OD("IsForeignKey", "false");
				}
				th.Add(row);

			}
			return th;
		}
		/// <summary>
		/// Dispatches on pType. 4 gives foreign-key rows on the import path (type 5 downstream). 3
		/// gives primary-key rows. Any other value gives primary-key rows, with the import-path
		/// foreign-key rows passed to keyCols.q.
		/// </summary>
		private ResultList<RequestContext> GetKeyColumnRows(string pCatalog, string pSchema, string pTable, string pColumn, int pType, bool pIncludePseudoColumns, ResultList<ColumnOverride> pCustomProperties) {
			ResultList<RequestContext> keyCols;
			if (pType == 4) {
				keyCols = GetForeignKeyRows(pCatalog, pSchema, pTable, pColumn, 5, pIncludePseudoColumns, pCustomProperties);
			} else if (pType == 3) {
				keyCols = GetPrimaryKeyRows(pCatalog, pSchema, pTable);
			} else {
				keyCols = GetPrimaryKeyRows(pCatalog, pSchema, pTable);
				keyCols.q(GetForeignKeyRows(pCatalog, pSchema, pTable, pColumn, 5, pIncludePseudoColumns, pCustomProperties));
			}
			return keyCols;
		}
		/// <summary>
		/// Keeps the columns from con.y whose P() flag is true and turns them into key rows. No
		/// name pattern or pColumn filter is applied here, and exceptions from con.y are not
		/// caught.
		/// </summary>
		private ResultList<RequestContext> GetPrimaryKeyRows(string pCatalog, string pSchema, string pTable) {
			ColumnIndexMap cols = con.y(pCatalog, pSchema, pTable);
			ColumnIndexMap keyCols = new ColumnIndexMap();
			foreach (ColumnInfo col in cols.j()) {
				bool isKey = col.P();
				if (isKey) {
					keyCols.e(col);
				}
			}
			return CreatePrimaryKeyRows(keyCols.j());
		}
		/// <summary>
		/// Export (pType 6) calls con.f with 2 and labels the rows FOREIGNKEY_TYPE_EXPORT. Every
		/// other pType calls con.f with 1 and labels them FOREIGNKEY_TYPE_IMPORT. A failing call is
		/// logged through con.nF, and the initial empty array then produces an empty list.
		/// </summary>
		private ResultList<RequestContext> GetForeignKeyRows(string pCatalog, string pSchema, string pTable, string pColumn, int pType, bool pIncludePseudoColumns, ResultList<ColumnOverride> pCustomProperties) {
			WbW[] cols = new WbW[]{};
			if (pType == 6) {
				try
				{
					cols = con.f(pCatalog, pSchema, pTable, 2);
				}
				catch(Exception e)
				{
					con.nF(JQD.x(e), 1);
				}
				return this.CreateForeignKeyRows(cols, "FOREIGNKEY_TYPE_EXPORT");
			}
			else {
				try
				{
					cols = con.f(pCatalog, pSchema, pTable, 1);
				}
				catch(Exception e)
				{
					con.nF(JQD.x(e), 1);
				}
				return this.CreateForeignKeyRows(cols, "FOREIGNKEY_TYPE_IMPORT");
			}
		}
		/// <summary>
		/// Reads procedures from con.o and filters them afterward by schemaPattern and
		/// procedurePattern. When ProcedureType passes the wU check, it is also applied through the
		/// same o(5, ...) call.
		/// </summary>
		private ResultList<RequestContext> GetProcedureRows(string pCatalog, string pSchema, string pProcedure, string pProcType) {
			ZY procedures = con.o(pCatalog, pSchema, pProcedure, false);
			if ((RequestHelpers.RQ(schemaPattern, null)) && schemaPattern != null) {
				procedures.o(5, schemaPattern, "SchemaName");
			}
			if ((RequestHelpers.RQ(procedurePattern, null)) && procedurePattern != null) {
				procedures.o(5, procedurePattern, "ProcedureName");
			}
			if (!RequestHelpers.wU(pProcType)) {
				procedures.o(5, pProcType, "ProcedureType");
			}
			ResultList<RequestContext> th = new ResultList<RequestContext>();
			for (int i = 0; i < procedures.j(); i++) {
				RequestContext row = RowFactory.x();
				ProcedureArgument pcRow = procedures.x(i);
				row.OD("CatalogName", pcRow.k());
				row.OD("SchemaName", pcRow.W());
				row.OD("ProcedureName", pcRow.c());
				row.OD("Description", pcRow.N());
				row.OD("ProcedureType", pcRow.G());
				th.Add(row);
			}
			return th;
		}
		/// <summary>
		/// Reads parameter rows from con.i and narrows them by schemaPattern, procedurePattern and
		/// columnPattern, then by the plain pColumn value. Numeric and boolean fields become text
		/// through concatenation with an empty string. The row keys match the
		/// sys_procedureparameters layout.
		/// </summary>
		private ResultList<RequestContext> GetProcedureParameterRows(string pCatalog, string pSchema, string pProcedure, string pColumn) {
			Zn pcParams = con.i(pCatalog, pSchema, pProcedure);
			if ((RequestHelpers.RQ(schemaPattern, null)) && schemaPattern != null) {
				pcParams.o(5, schemaPattern, "SchemaName");
			}
			if ((RequestHelpers.RQ(procedurePattern, null)) && procedurePattern != null) {
				pcParams.o(5, procedurePattern, "ProcedureName");
			}
			if ((RequestHelpers.RQ(columnPattern, null)) && columnPattern != null) {
				pcParams.o(5, columnPattern, "ColumnName");
			}
			if ((RequestHelpers.wU(pColumn) ? false : true)) {
				pcParams.o(5, pColumn, "ColumnName");
			}
			ResultList<RequestContext> th = new ResultList<RequestContext>();
			for (int i = 0; i < pcParams.j(); i++) {
				RequestContext row = RowFactory.x();
				ArgumentDetail pcParam = pcParams.x(i);
				row.OD("CatalogName", pcParam.b());
				row.OD("SchemaName", pcParam.k());
				row.OD("ProcedureName", pcParam.j());
				row.OD("ColumnName", pcParam.N());
				row.OD("Direction", "" + pcParam.G());
				row.OD("DataType", "" + pcParam.L());
				row.OD("DataTypeName", pcParam.oo());
				row.OD("NumericPrecision", "" + pcParam.c());
				row.OD("Length", "" + pcParam.m());
				row.OD("NumbericScale", "" + pcParam.H());
				row.OD("IsNullable", "" + pcParam.Z());
				row.OD("IsRequired", "" + pcParam.oq());
				bool isArr = RequestHelpers.vd(pcParam.wD("IsArray"), false);
				row.OD("IsArray", (isArr) ? "true" : "false");
				row.OD("Description", pcParam.oD());
				row.OD("Ordinal", "" + pcParam.q());
				th.Add(row);
			}
			return th;
		}
		/// <summary>
		/// Builds one row per query record returned by DO.R for the given connection and query ids,
		/// each through CreateQueryStatsRow.
		/// </summary>
		private ResultList<RequestContext> GetQueryStatsRows(string pConnectionId, string pQueryId)
		{
			ResultList<RequestContext> th = new ResultList<RequestContext>();
			DU[] queries = DO.R(pConnectionId, pQueryId);
			foreach (DU q in queries) {
				th.Add(CreateQueryStatsRow(q));	
			}
			return th;
		}
		/// <summary>
		/// Walks the status records from DS.i, using stat.H() as the loop test. A pQuery that
		/// passes the wU check is parsed and handed to stat.a; otherwise null is passed. Optional
		/// fields are written only when non-null, and both times use the yyyy-MM-dd'T'HH:mm:ssZ
		/// format.
		/// </summary>
		private ResultList<RequestContext> GetSyncStatusRows(string pQuery) {
			ResultList<RequestContext> th = new ResultList<RequestContext>();
			WYE qpn = null;
			if (!RequestHelpers.wU(pQuery))
			{
				qpn = CommandDefinition.L(pQuery).Ym();
			}
			DS stat = DS.i(con, con.HA());
			stat.a(qpn);
			while (stat.H()) {
				RequestContext row = RowFactory.x();
				row.OD("ReplicateId", stat.uu());
				row.OD("Query", stat.q());
				row.OD("Source", stat.S());
				row.OD("Destination", stat.Z());
				row.OD("Other", stat.uw());
				if (stat.m() != null) {
					row.OD("LastModTime", stat.m().pM("yyyy-MM-dd'T'HH:mm:ssZ"));
				}
				if (stat.c() != null) {
					row.OD("LastRunTime", stat.c().pM("yyyy-MM-dd'T'HH:mm:ssZ"));
				}
				row.OD("AffectedRows", "" + stat.V());
				if (stat.R() != null) {
					row.OD("Info", stat.R());
				}
				if (stat.y() != null) {
					row.OD("Status", stat.y());
				}
				th.Add(row);
			}
			return th;
		}
		/// <summary>
		/// StartTime uses yyyy-MM-dd HH:mm:ss, with no T separator or zone, and is null when q.A is
		/// null. IsRunning is written as lower-case true or false.
		/// </summary>
		private static RequestContext CreateQueryStatsRow(DU q) {
			RequestContext row = RowFactory.x();
			row.OD("Id", q.Q);
			row.OD("ConnectionId", q.Y);
			row.OD("Sql", q.t);
			row.OD("IsRunning", (q.bgg ? "true" : "false"));
			row.OD("StartTime", (q.A == null ? null : q.A.pM("yyyy-MM-dd HH:mm:ss")));
			row.OD("AffectedRows", "" + q.D);
			return row;
		}
		#endregion
		#region TableSchemaMethods
		/// <summary>
		/// Most layouts below follow this pattern: under syncLock, build the list once while it is
		/// null, numbering columns with a post-incremented ordinal so each column's list position
		/// equals its ordinal. Override columns are appended after the fixed ones, so adding a
		/// fixed column shifts every override ordinal.
		/// </summary>
		private ColumnIndexMap GetCatalogsSchema() {
			lock (syncLock) {
				if (sysCatalogs == null) {
					sysCatalogs = new ResultList<ColumnInfo>();
					int ordinal = 0;
					sysCatalogs.Add(vn.q("EvdeFen", "OracleOci", "sys_catalogs", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					// Parsing the overrides here is what fills catalogOverrides for
					// GetCatalogRows.
					EnsureCatalogOverrides();
					if (catalogOverrides != null) {
						foreach (ColumnOverride customProperty in catalogOverrides) {
							sysCatalogs.Add(vn.q("EvdeFen", "OracleOci", "sys_catalogs", customProperty.OverrideName, "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
						}
					}
				}
			}
			return new ColumnIndexMap(sysCatalogs.d(typeof(ColumnInfo)));
		}
		private ColumnIndexMap GetSchemasSchema() {
			lock (syncLock) {
				if (sysSchemas == null) {
					sysSchemas = new ResultList<ColumnInfo>();
					int ordinal = 0;
					sysSchemas.Add(vn.q("EvdeFen", "OracleOci", "sys_schemas", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysSchemas.Add(vn.q("EvdeFen", "OracleOci", "sys_schemas", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
				}
			}
			return new ColumnIndexMap(sysSchemas.d(typeof(ColumnInfo)));
		}
		/// <summary>
		/// Besides the column list, builds tablesViewsIndex from each column's lower-cased name to
		/// its position. GetTablesViewsRows writes its values in that same order. The merged
		/// override list is table overrides then view overrides, matching the row builder's slot
		/// order.
		/// </summary>
		private ColumnIndexMap GetTablesViewsSchema() {
			lock (syncLock) {
				if (sysTablesViews == null) {
					sysTablesViews = new ResultList<ColumnInfo>();
					int ordinal = 0;
					sysTablesViews.Add(vn.q("EvdeFen", "OracleOci", "sys_tablesviews", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysTablesViews.Add(vn.q("EvdeFen", "OracleOci", "sys_tablesviews", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysTablesViews.Add(vn.q("EvdeFen", "OracleOci", "sys_tablesviews", "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysTablesViews.Add(vn.q("EvdeFen", "OracleOci", "sys_tablesviews", "TableType", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysTablesViews.Add(vn.q("EvdeFen", "OracleOci", "sys_tablesviews", "Description", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysTablesViews.Add(vn.q("EvdeFen", "OracleOci", "sys_tablesviews", "IsUpdateable", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
					tablesViewsOverrides = MergeTableAndViewOverrides();
					if (tablesViewsOverrides != null) {
						foreach (ColumnOverride customProperty in tablesViewsOverrides) {
							sysTablesViews.Add(vn.q("EvdeFen", "OracleOci", "sys_tablesviews", customProperty.OverrideName, "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
						}
					}
					tablesViewsIndex = new ExtraProperties();
					// At this point ordinal equals the column count, so every column, override
					// columns included, gets an index entry.
					for (int i = 0; i < ordinal; i++) {
						tablesViewsIndex.i(sysTablesViews.XC(i).d().ToLower(), i);
					}
				}
			}
			return new ColumnIndexMap(sysTablesViews.d(typeof(ColumnInfo)));
		}
		/// <summary>
		/// Description here is the only column passed "true" in the tenth argument; every other
		/// column in the layouts passes null there.
		/// </summary>
		private ColumnIndexMap GetTablesSchema() {
			lock (syncLock) {
				if (sysTables == null) {
					sysTables = new ResultList<ColumnInfo>();
					int ordinal = 0;
					sysTables.Add(vn.q("EvdeFen", "OracleOci", "sys_tables", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysTables.Add(vn.q("EvdeFen", "OracleOci", "sys_tables", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysTables.Add(vn.q("EvdeFen", "OracleOci", "sys_tables", "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysTables.Add(vn.q("EvdeFen", "OracleOci", "sys_tables", "TableType", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysTables.Add(vn.q("EvdeFen", "OracleOci", "sys_tables", "Description", "512", ordinal++, "string", false, true, "true", "", "", "", false, null, false));
					// Fills tableOverrides, which GetTableRows and GetTablesViewsRows read.
					EnsureTableOverrides();
					if (tableOverrides != null) {
						foreach (ColumnOverride customProperty in tableOverrides) {
							sysTables.Add(vn.q("EvdeFen", "OracleOci", "sys_tables", customProperty.OverrideName, "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
						}
					}
				}
			}
			return new ColumnIndexMap(sysTables.d(typeof(ColumnInfo)));
		}
		private ColumnIndexMap GetViewsSchema() {
			lock (syncLock) {
				if (sysViews == null) {
					sysViews = new ResultList<ColumnInfo>();
					int ordinal = 0;
					sysViews.Add(vn.q("EvdeFen", "OracleOci", "sys_views", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysViews.Add(vn.q("EvdeFen", "OracleOci", "sys_views", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysViews.Add(vn.q("EvdeFen", "OracleOci", "sys_views", "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysViews.Add(vn.q("EvdeFen", "OracleOci", "sys_views", "TableType", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysViews.Add(vn.q("EvdeFen", "OracleOci", "sys_views", "Description", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysViews.Add(vn.q("EvdeFen", "OracleOci", "sys_views", "IsUpdateable", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
					// Fills viewOverrides, which GetViewRows and GetTablesViewsRows read.
					EnsureViewOverrides();
					if (viewOverrides != null) {
						foreach (ColumnOverride customProperty in viewOverrides) {
							sysViews.Add(vn.q("EvdeFen", "OracleOci", "sys_views", customProperty.OverrideName, "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
						}
					}
				}
			}
			return new ColumnIndexMap(sysViews.d(typeof(ColumnInfo)));
		}
		/// <summary>
		/// Ten fixed columns, matching the single row that GetInformationRows writes.
		/// </summary>
		private ColumnIndexMap GetInformationSchema() {
			lock (syncLock) {
				if (sysInformation == null) {
					sysInformation = new ResultList<ColumnInfo>();
					int ordinal = 0;
					sysInformation.Add(vn.q("EvdeFen", "OracleOci", "sys_information", "Product", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysInformation.Add(vn.q("EvdeFen", "OracleOci", "sys_information", "Version", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysInformation.Add(vn.q("EvdeFen", "OracleOci", "sys_information", "Datasource", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysInformation.Add(vn.q("EvdeFen", "OracleOci", "sys_information", "NodeId", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysInformation.Add(vn.q("EvdeFen", "OracleOci", "sys_information", "HelpURL", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysInformation.Add(vn.q("EvdeFen", "OracleOci", "sys_information", "License", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysInformation.Add(vn.q("EvdeFen", "OracleOci", "sys_information", "Location", "4096", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysInformation.Add(vn.q("EvdeFen", "OracleOci", "sys_information", "Environment", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysInformation.Add(vn.q("EvdeFen", "OracleOci", "sys_information", "DataSyncVersion", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysInformation.Add(vn.q("EvdeFen", "OracleOci", "sys_information", "DataSyncCategory", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
				}
			}
			return new ColumnIndexMap(sysInformation.d(typeof(ColumnInfo)));
		}
		/// <summary>
		/// This layout has no null check, so the list and tableTypesIndex are rebuilt on every
		/// call. GetTableTypeRows needs tableTypesIndex, so this must have run at least once before
		/// those rows are built.
		/// </summary>
		private ColumnIndexMap GetTableTypesSchema() {
			lock (syncLock) {
				sysTableTypes = new ResultList<ColumnInfo>();
				int ordinal = 0;
				sysTableTypes.Add(vn.q("EvdeFen", "OracleOci", "sys_tabletypes", "Name", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
				sysTableTypes.Add(vn.q("EvdeFen", "OracleOci", "sys_tabletypes", "Type", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
				tableTypesIndex = new ExtraProperties();
				for (int i = 0; i < ordinal; i++) {
					tableTypesIndex.i(sysTableTypes.XC(i).d().ToLower(), i);
				}
			}
			return new ColumnIndexMap(sysTableTypes.d(typeof(ColumnInfo)));
		}
		private ColumnIndexMap GetTableColumnsSchema() {
			lock (syncLock) {
				if (sysTableColumns == null) {
					sysTableColumns = new ResultList<ColumnInfo>();
					// The override list is parsed before AddColumnDefinitions runs, so that its
					// extra columns are appended.
					EnsureTableColumnOverrides();
					AddColumnDefinitions(sysTableColumns, "EvdeFen", "OracleOci", "sys_tablecolumns", tableColumnOverrides);
				}
			}
			return new ColumnIndexMap(sysTableColumns.d(typeof(ColumnInfo)));
		}
		private ColumnIndexMap GetViewColumnsSchema() {
			lock (syncLock) {
				if (sysViewColumns == null) {
					sysViewColumns = new ResultList<ColumnInfo>();
					EnsureViewColumnOverrides();
					AddColumnDefinitions(sysViewColumns, "EvdeFen", "OracleOci", "sys_viewcolumns", viewColumnOverrides);
				}
			}
			return new ColumnIndexMap(sysViewColumns.d(typeof(ColumnInfo)));
		}
		/// <summary>
		/// Writes eighteen fixed column definitions, then IsPseudoColumn through vn.a with an extra
		/// IsPseudoColumn=true property, then one string column per override, all numbered with the
		/// running ordinal. IsPseudoColumn therefore sits at ordinal 18 and the first override at
		/// 19. Both sys_tablecolumns and sys_viewcolumns use this order.
		/// </summary>
		private static void AddColumnDefinitions(ResultList<ColumnInfo> pTable, string pCatalogName, string pSchemaName, string pTableName, ResultList<ColumnOverride> pCustomProperties) {
			int ordinal = 0;
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "ColumnName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "DataType", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "DataTypeName", "32", ordinal++, "string", false, true, null, "", "", "", false, null, false));
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "Length", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "NumericScale", "5", ordinal++, "int", false, true, null, "", "", "", false, null, false));
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "IsNullable", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "Description", "1024", ordinal++, "string", false, true, null, "", "", "", false, null, false));
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "Ordinal", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "IsAutoIncrement", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "IsGeneratedColumn", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "IsReadOnly", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "IsKey", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "NumericPrecision", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "IsHidden", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
			pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, "IsArray", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
			ExtraProperties flags = new ExtraProperties();
			flags.i("IsPseudoColumn", "true");
			pTable.Add(vn.a(pCatalogName, pSchemaName, pTableName, "IsPseudoColumn", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false, false, null, flags));
			if (pCustomProperties != null) {
				foreach (ColumnOverride customProperty in pCustomProperties) {
					pTable.Add(vn.q(pCatalogName, pSchemaName, pTableName, customProperty.OverrideName, "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
				}
			}
		}
		/// <summary>
		/// Four columns matching the keys GetIdentityRows writes.
		/// </summary>
		private ColumnIndexMap GetIdentitySchema() {
			lock (syncLock) {
				if (sysIdentity == null) {
					sysIdentity = new ResultList<ColumnInfo>();
					int ordinal = 0;
					sysIdentity.Add(vn.q("EvdeFen", "OracleOci", "sys_identity", "Id", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysIdentity.Add(vn.q("EvdeFen", "OracleOci", "sys_identity", "Batch", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysIdentity.Add(vn.q("EvdeFen", "OracleOci", "sys_identity", "Operation", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysIdentity.Add(vn.q("EvdeFen", "OracleOci", "sys_identity", "Message", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
				}
			}
			return new ColumnIndexMap(sysIdentity.d(typeof(ColumnInfo)));
		}
		/// <summary>
		/// Ten columns matching the keys GetIndexRows writes.
		/// </summary>
		private ColumnIndexMap GetIndexesSchema() {
			lock (syncLock) {
				if (sysIndexes == null) {
					sysIndexes = new ResultList<ColumnInfo>();
					int ordinal = 0;
					sysIndexes.Add(vn.q("EvdeFen", "OracleOci", "sys_indexes", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysIndexes.Add(vn.q("EvdeFen", "OracleOci", "sys_indexes", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysIndexes.Add(vn.q("EvdeFen", "OracleOci", "sys_indexes", "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysIndexes.Add(vn.q("EvdeFen", "OracleOci", "sys_indexes", "IndexName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysIndexes.Add(vn.q("EvdeFen", "OracleOci", "sys_indexes", "ColumnName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysIndexes.Add(vn.q("EvdeFen", "OracleOci", "sys_indexes", "IsUnique", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
					sysIndexes.Add(vn.q("EvdeFen", "OracleOci", "sys_indexes", "IsPrimary", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
					sysIndexes.Add(vn.q("EvdeFen", "OracleOci", "sys_indexes", "Type", "12", ordinal++, "short", false, true, null, "", "", "", false, null, false));
					sysIndexes.Add(vn.q("EvdeFen", "OracleOci", "sys_indexes", "SortOrder", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysIndexes.Add(vn.q("EvdeFen", "OracleOci", "sys_indexes", "Ordinal_Position", "12", ordinal++, "short", false, true, null, "", "", "", false, null, false));
				}
			}
			return new ColumnIndexMap(sysIndexes.d(typeof(ColumnInfo)));
		}
		private ColumnIndexMap GetProceduresSchema() {
			lock (syncLock) {
				if (sysProcedures == null) {
					sysProcedures = new ResultList<ColumnInfo>();
					int ordinal = 0;
					sysProcedures.Add(vn.q("EvdeFen", "OracleOci", "sys_procedures", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysProcedures.Add(vn.q("EvdeFen", "OracleOci", "sys_procedures", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysProcedures.Add(vn.q("EvdeFen", "OracleOci", "sys_procedures", "ProcedureName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysProcedures.Add(vn.q("EvdeFen", "OracleOci", "sys_procedures", "Description", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysProcedures.Add(vn.q("EvdeFen", "OracleOci", "sys_procedures", "ProcedureType", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
				}
			}
			return new ColumnIndexMap(sysProcedures.d(typeof(ColumnInfo)));
		}
		private ColumnIndexMap GetProcedureParametersSchema() {
			lock (syncLock) {
				if (sysProcedureParameters == null) {
					sysProcedureParameters = new ResultList<ColumnInfo>();
					int ordinal = 0;
					sysProcedureParameters.Add(vn.q("EvdeFen", "OracleOci", "sys_procedureparameters", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysProcedureParameters.Add(vn.q("EvdeFen", "OracleOci", "sys_procedureparameters", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysProcedureParameters.Add(vn.q("EvdeFen", "OracleOci", "sys_procedureparameters", "ProcedureName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysProcedureParameters.Add(vn.q("EvdeFen", "OracleOci", "sys_procedureparameters", "ColumnName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysProcedureParameters.Add(vn.q("EvdeFen", "OracleOci", "sys_procedureparameters", "Direction", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
					sysProcedureParameters.Add(vn.q("EvdeFen", "OracleOci", "sys_procedureparameters", "DataType", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
					sysProcedureParameters.Add(vn.q("EvdeFen", "OracleOci", "sys_procedureparameters", "DataTypeName", "32", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysProcedureParameters.Add(vn.q("EvdeFen", "OracleOci", "sys_procedureparameters", "NumericPrecision", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
					sysProcedureParameters.Add(vn.q("EvdeFen", "OracleOci", "sys_procedureparameters", "Length", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
					sysProcedureParameters.Add(vn.q("EvdeFen", "OracleOci", "sys_procedureparameters", "NumbericScale", "5", ordinal++, "int", false, true, null, "", "", "", false, null, false));
					sysProcedureParameters.Add(vn.q("EvdeFen", "OracleOci", "sys_procedureparameters", "IsNullable", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
					sysProcedureParameters.Add(vn.q("EvdeFen", "OracleOci", "sys_procedureparameters", "IsRequired", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
					sysProcedureParameters.Add(vn.q("EvdeFen", "OracleOci", "sys_procedureparameters", "IsArray", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
					sysProcedureParameters.Add(vn.q("EvdeFen", "OracleOci", "sys_procedureparameters", "Description", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysProcedureParameters.Add(vn.q("EvdeFen", "OracleOci", "sys_procedureparameters", "Ordinal", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
				}
			}
			return new ColumnIndexMap(sysProcedureParameters.d(typeof(ColumnInfo)));
		}
		/// <summary>
		/// Twelve columns covering both primary-key and foreign-key rows. Fields that a row type
		/// does not set stay absent in that row.
		/// </summary>
		private ColumnIndexMap GetKeyColumnsSchema() {
			lock (syncLock) {
				if (sysKeyColumns == null) {
					sysKeyColumns = new ResultList<ColumnInfo>();
					int ordinal = 0;
					sysKeyColumns.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysKeyColumns.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysKeyColumns.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysKeyColumns.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "ColumnName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysKeyColumns.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "IsKey", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
					sysKeyColumns.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "IsForeignKey", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
					sysKeyColumns.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "PrimaryKeyName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysKeyColumns.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "ForeignKeyName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysKeyColumns.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "ReferencedCatalogName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysKeyColumns.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "ReferencedSchemaName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysKeyColumns.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "ReferencedTableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysKeyColumns.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "ReferencedColumnName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
				}
			}
			return new ColumnIndexMap(sysKeyColumns.d(typeof(ColumnInfo)));
		}
		/// <summary>
		/// The same twelve columns as the sys_keycolumns layout, in the same order.
		/// </summary>
		private ColumnIndexMap GetForeignKeysSchema() {
			lock (syncLock) {
				if (sysForeignKeys == null) {
					sysForeignKeys = new ResultList<ColumnInfo>();
					int ordinal = 0;
					sysForeignKeys.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysForeignKeys.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysForeignKeys.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysForeignKeys.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "ColumnName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysForeignKeys.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "IsKey", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
					sysForeignKeys.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "IsForeignKey", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
					sysForeignKeys.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "PrimaryKeyName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysForeignKeys.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "ForeignKeyName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysForeignKeys.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "ReferencedCatalogName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysForeignKeys.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "ReferencedSchemaName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysForeignKeys.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "ReferencedTableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysForeignKeys.Add(vn.q("EvdeFen", "OracleOci", "sys_keycolumns", "ReferencedColumnName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
				}
			}
			return new ColumnIndexMap(sysForeignKeys.d(typeof(ColumnInfo)));
		}
		/// <summary>
		/// Ten columns. The extra session rows added in ExecuteMetadataQuery supply their values in
		/// this order.
		/// </summary>
		private ColumnIndexMap GetConnectionPropsSchema() {
			lock (syncLock) {
				if (sysConnectionProps == null) {
					sysConnectionProps = new ResultList<ColumnInfo>();
					int ordinal = 0;
					sysConnectionProps.Add(vn.q("EvdeFen", "OracleOci", "sys_connection_props", "Name", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysConnectionProps.Add(vn.q("EvdeFen", "OracleOci", "sys_connection_props", "ShortDescription", "2000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysConnectionProps.Add(vn.q("EvdeFen", "OracleOci", "sys_connection_props", "Type", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysConnectionProps.Add(vn.q("EvdeFen", "OracleOci", "sys_connection_props", "Values", "2000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysConnectionProps.Add(vn.q("EvdeFen", "OracleOci", "sys_connection_props", "Default", "2000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysConnectionProps.Add(vn.q("EvdeFen", "OracleOci", "sys_connection_props", "Category", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysConnectionProps.Add(vn.q("EvdeFen", "OracleOci", "sys_connection_props", "Required", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
					sysConnectionProps.Add(vn.q("EvdeFen", "OracleOci", "sys_connection_props", "Value", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysConnectionProps.Add(vn.q("EvdeFen", "OracleOci", "sys_connection_props", "IsSessionProperty", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysConnectionProps.Add(vn.q("EvdeFen", "OracleOci", "sys_connection_props", "IsSensitive", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
				}
			}
			return new ColumnIndexMap(sysConnectionProps.d(typeof(ColumnInfo)));
		}
		/// <summary>
		/// NAME and VALUE, matching the keys CreateSqlInfoRow writes.
		/// </summary>
		private ColumnIndexMap GetSqlInfoSchema() {
			lock (syncLock) {
				if (sysSqlInfo == null) {
					sysSqlInfo = new ResultList<ColumnInfo>();
					int ordinal = 0;
					sysSqlInfo.Add(vn.q("EvdeFen", "OracleOci", "sys_sqlinfo", "NAME", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysSqlInfo.Add(vn.q("EvdeFen", "OracleOci", "sys_sqlinfo", "VALUE", "2000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
				}
			}
			return new ColumnIndexMap(sysSqlInfo.d(typeof(ColumnInfo)));
		}
		private ColumnIndexMap GetQueryStatsSchema() {
			lock (syncLock) {
				if (sysQueryStats == null) {
					sysQueryStats = new ResultList<ColumnInfo>();
					int ordinal = 0;
					sysQueryStats.Add(vn.q("EvdeFen", "OracleOci", "sys_querystats", "Id", "255", ordinal++, "string", true, true, null, "", "", "", false, null, false));
					sysQueryStats.Add(vn.q("EvdeFen", "OracleOci", "sys_querystats", "Sql", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysQueryStats.Add(vn.q("EvdeFen", "OracleOci", "sys_querystats", "StartTime", "255", ordinal++, "timestamp", false, true, null, "", "", "", false, null, false));
					sysQueryStats.Add(vn.q("EvdeFen", "OracleOci", "sys_querystats", "IsRunning", "3", ordinal++, "boolean", false, false, null, "", "", "", false, null, false));
					sysQueryStats.Add(vn.q("EvdeFen", "OracleOci", "sys_querystats", "AffectedRows", "255", ordinal++, "long", false, false, null, "", "", "", false, null, false));
				}
			}
			return new ColumnIndexMap(sysQueryStats.d(typeof(ColumnInfo)));
		}
		private ColumnIndexMap GetSyncStatusSchema() {
			lock (syncLock) {
				if (sysSyncStatus == null) {
					sysSyncStatus = new ResultList<ColumnInfo>();
					int ordinal = 0;
					sysSyncStatus.Add(vn.q("EvdeFen", "OracleOci", "sys_syncstatus", "ReplicateId", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysSyncStatus.Add(vn.q("EvdeFen", "OracleOci", "sys_syncstatus", "Source", "4000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysSyncStatus.Add(vn.q("EvdeFen", "OracleOci", "sys_syncstatus", "Destination", "4000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysSyncStatus.Add(vn.q("EvdeFen", "OracleOci", "sys_syncstatus", "Query", "4000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysSyncStatus.Add(vn.q("EvdeFen", "OracleOci", "sys_syncstatus", "LastModTime", "255", ordinal++, "timestamp", false, true, null, "", "", "", false, null, false));
					sysSyncStatus.Add(vn.q("EvdeFen", "OracleOci", "sys_syncstatus", "LastRunTime", "255", ordinal++, "timestamp", false, true, null, "", "", "", false, null, false));
					sysSyncStatus.Add(vn.q("EvdeFen", "OracleOci", "sys_syncstatus", "Status", "255", ordinal++, "string", false, false, null, "", "", "", false, null, false));
					sysSyncStatus.Add(vn.q("EvdeFen", "OracleOci", "sys_syncstatus", "Info", "255", ordinal++, "string", false, false, null, "", "", "", false, null, false));
					sysSyncStatus.Add(vn.q("EvdeFen", "OracleOci", "sys_syncstatus", "AffectedRows", "255", ordinal++, "long", false, false, null, "", "", "", false, null, false));
					sysSyncStatus.Add(vn.q("EvdeFen", "OracleOci", "sys_syncstatus", "Other", "4000", ordinal++, "string", true, true, null, "", "", "", false, null, false));
				}
			}
			return new ColumnIndexMap(sysSyncStatus.d(typeof(ColumnInfo)));
		}
		/// <summary>
		/// Name and Value, matching the keys CreateOptionRow writes.
		/// </summary>
		private ColumnIndexMap GetOptionsSchema() {
			lock (syncLock) {
				if (sysOptions == null) {
					sysOptions = new ResultList<ColumnInfo>();
					int ordinal = 0;
					sysOptions.Add(vn.q("EvdeFen", "OracleOci", "sys_options", "Name", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
					sysOptions.Add(vn.q("EvdeFen", "OracleOci", "sys_options", "Value", "2000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
				}
			}
			return new ColumnIndexMap(sysOptions.d(typeof(ColumnInfo)));
		}
		/// <summary>
		/// Looks up the columns of the table named by pSchemaTableName and returns the name of the
		/// first column whose P() flag is true. Every exception is caught, so the result is an
		/// empty string when the name is null, no column qualifies, or the lookup throws.
		/// </summary>
		public static string GetFirstColumnName(ProjectionList pSchemaTableName, ConnectionSettings pCon) {
			string result = "";
			try {
				if (pSchemaTableName != null) {
					ColumnInfo[] cols = pCon.pO(pSchemaTableName.i(), pSchemaTableName.H(), pSchemaTableName.R());
					foreach (ColumnInfo col in cols) {
						if (col.P()) {
							result = col.d();
							break;
						}
					}
				}
			}
			catch (Exception) {
			}
			return result;
		}

		/// <summary>
		/// Turns each entry of a driver string-array setting into a ColumnOverride. An entry is
		/// read as a left token, an =, and a right token. The left part becomes OverrideName, the
		/// output column name, and the right part becomes OverrideValue, the property looked up on
		/// each source object through wD. A missing setting gives an empty list rather than null,
		/// so the Ensure methods cache it and never parse again.
		/// </summary>
		private static ResultList<ColumnOverride> ParseColumnOverrides(FeatureKind feature) {
			string[] viaColumns = DataSourceSettings.Options.c(feature);

			if ((viaColumns == null)) {
				return new ResultList<ColumnOverride>();
			}

			ResultList<ColumnOverride> columns = new ResultList<ColumnOverride>();

			foreach (string viaColumn in viaColumns) {
				WnO values = new WnO(viaColumn);
				try {
					string leftColumn = values.G().D;
					values.W("=");
					string rightColumn = values.G().D;

					// The entry is rejected when values.b() is false after the right token. That
					// ServiceException, like any other raised while parsing, is caught below and
					// rethrown wrapped, so one bad entry fails the whole layout build.
					if (!values.b()) {
						throw new ServiceException("ParseReference", ErrorFactory.b("CustomizedSysTableOrViewColumns value is invalid.", new object[] { }));
					}

					// Entries where either side fails the wU check are skipped without an error.
					if (RequestHelpers.wU(leftColumn) || RequestHelpers.wU(rightColumn))
						continue;

					columns.Add(new ColumnOverride(leftColumn, rightColumn));
				}
				catch (Exception e) {
					throw new ServiceException("", RequestHelpers.Ah(e), e);
				}
			}
			return columns;
		}

		#endregion
		#region ForeignKeTableMethods
		/// <summary>
		/// Builds one row per foreign-key column, always with IsKey false, IsForeignKey true, and
		/// FknameType in ForeignKeyType. A null referenced catalog or schema falls back to con.Yp()
		/// or con.Yn() respectively.
		/// </summary>
		private ResultList<RequestContext> CreateForeignKeyRows(WbW[] Cols, string FknameType)
		{
			ResultList<RequestContext> th = new ResultList<RequestContext>();
			foreach (WbW col in Cols) {
				RequestContext row = RowFactory.x();
				row.OD("CatalogName", col.d());
				row.OD("SchemaName", col.q());
				row.OD("TableName", col.S());
				row.OD("ColumnName", col.e());
				row.OD("IsKey", "false");
				row.OD("IsForeignKey", "true");
				row.OD("PrimaryKeyName", col.H());
				row.OD("ForeignKeyName", col.y());
				string referencedCatalogName = col.U();
				row.OD("ReferencedCatalogName", ((referencedCatalogName != null) ? referencedCatalogName : con.Yp()));
				string referencedSchemaName = col.i();
				row.OD("ReferencedSchemaName", ((referencedSchemaName != null) ? referencedSchemaName : con.Yn()));
				row.OD("ReferencedTableName", col.f());
				row.OD("ReferencedColumnName", col.W());
				row.OD("ForeignKeyType", FknameType);
				th.Add(row);
			}
			return th;
		}
		/// <summary>
		/// Builds primary-key rows with IsKey true and IsForeignKey false. PrimaryKeyName is
		/// written only when the column's property fails the wU check.
		/// </summary>
		private static ResultList<RequestContext> CreatePrimaryKeyRows(ColumnInfo[] pPkCols) {
			ResultList<RequestContext> th = new ResultList<RequestContext>();
			foreach (ColumnInfo col in pPkCols) {
				RequestContext row = RowFactory.x();
				row.OD("CatalogName", col.S());
				row.OD("SchemaName", col.N());
				row.OD("TableName", col.k());
				row.OD("ColumnName", col.d());
				row.OD("IsKey", "true");
				row.OD("IsForeignKey", "false");

				string pkName = col.wD("PrimaryKeyName");
				if ((RequestHelpers.wU(pkName) ? false : true)) {
					row.OD("PrimaryKeyName", pkName);
				}

				th.Add(row);
			}
			return th;
		}
		#endregion
		#region SchemaTableUtilityMethods
		/// <summary>
		/// Keeps the rows whose pColumn value exists and matches. An operator that passes
		/// TextUtil.W against LIKE uses UJ.i with pValue run through RequestHelpers.wT. Exactly "="
		/// (string Equals, case-sensitive) uses TextUtil.W. Any other operator selects nothing, so
		/// the result is empty.
		/// </summary>
		private static ResultList<RequestContext> FilterRows(string pColumn, string pOperator, string pValue, ResultList<RequestContext> pRows) {
			ResultList<RequestContext> th = new ResultList<RequestContext>();
			foreach (RequestContext jo in pRows) {
				string value = jo.DD(pColumn);
				if (value == null) continue;
				bool selected = false;

				if (TextUtil.W(pOperator, "LIKE")) {
					selected = UJ.i(value, RequestHelpers.wT(pValue));
				} else if (pOperator.Equals("=")) {
					selected = TextUtil.W(value, pValue);
				}

				if (selected) {
					th.Add(jo);
				}
			}
			return th;
		}
		/// <summary>
		/// Filters the built rows only for a single comparison: the condition must be a WJJ whose
		/// j() is a WJM, with L() and y() both present. In that case b() is passed as the column,
		/// L() as the operator, and y().Xn() text as the value. Any other shape, such as combined
		/// conditions, returns every row unfiltered. Failures while filtering are rethrown as
		/// ServiceException.
		/// </summary>
		private ResultList<RequestContext> GetSqlInfoRows(FilterSet pWhereExpr, Logger pCon) {
			ResultList<RequestContext> got = BuildSqlInfoRows(pCon);
			WJJ compExpr;

			if ((pWhereExpr is WJJ) && (compExpr = (WJJ)pWhereExpr).j() is WJM && compExpr.L() != null && compExpr.y() != null) {
				try {
					return FilterRows(compExpr.b(), compExpr.L(), compExpr.y().Xn().o((string)null), got);
				} catch (Exception e) {
					throw new ServiceException("", JQD.x(e), e);
				}
			}
			return got;
		}
		/// <summary>
		/// Applies the same single-comparison filter as GetSqlInfoRows, over the option rows.
		/// </summary>
		private static ResultList<RequestContext> GetOptionsRows(FilterSet pWhereExpr) {
			ResultList<RequestContext> got = BuildOptionsRows();
			WJJ compExpr;

			if ((pWhereExpr is WJJ) && (compExpr = (WJJ)pWhereExpr).j() is WJM && compExpr.L() != null && compExpr.y() != null) {
				try {
					return FilterRows(compExpr.b(), compExpr.L(), compExpr.y().Xn().o((string)null), got);
				} catch (Exception e) {
					throw new ServiceException("", JQD.x(e), e);
				}
			}
			return got;
		}
		/// <summary>
		/// Builds a single row whose ten values all come from DriverInfo.GetDefaultValue, under the
		/// same names as their columns.
		/// </summary>
		private ResultList<RequestContext> GetInformationRows() {
			ResultList<RequestContext> th = new ResultList<RequestContext>();
			RequestContext row = RowFactory.x();
			row.OD("Product", DriverInfo.GetDefaultValue("Product"));
			row.OD("Version", DriverInfo.GetDefaultValue("Version"));
			row.OD("Datasource", DriverInfo.GetDefaultValue("Datasource"));
			row.OD("NodeId", DriverInfo.GetDefaultValue("NodeId"));
			row.OD("HelpURL", DriverInfo.GetDefaultValue("HelpURL"));
			row.OD("License", DriverInfo.GetDefaultValue("License"));
			row.OD("Location", DriverInfo.GetDefaultValue("Location"));
			row.OD("Environment", DriverInfo.GetDefaultValue("Environment"));
			row.OD("DataSyncVersion", DriverInfo.GetDefaultValue("DataSyncVersion"));
			row.OD("DataSyncCategory", DriverInfo.GetDefaultValue("DataSyncCategory"));
			th.Add(row);
			return th;
		}
		/// <summary>
		/// Type names come from the DataTableTypes setting when con.nl returns one, cast to ZT;
		/// otherwise one TABLE and one VIEW name are used. Each name becomes a two-value row of the
		/// name followed by TABLE or VIEW, in the Name, Type order of tableTypesIndex, with tables
		/// first.
		/// </summary>
		private ResultList<RequestContext> GetTableTypeRows() {
			ZT query = (ZT)con.nl(FeatureKind.DataTableTypes);
			string[] tables;
			string[] views;
			if ((query != null)) {
				tables = query.wI();
				views = query.wJ();
			} else {
				tables = new string[] { "TABLE" };
				views = new string[] { "VIEW" };
			}
			ResultList<RequestContext> th = new ResultList<RequestContext>();
			for (int i = 0; i < tables.Length; i++) {
				DataRow2 row = new DataRow2(tableTypesIndex.k());
				row.Add(tables[i]);
				row.Add("TABLE");
				RequestContext rowOut = new JOP(new JYA("", new JOM(false, tableTypesIndex, row, null)), true);

				th.Add(rowOut);
			}
			for (int i = 0; i < views.Length; i++) {
				DataRow2 row = new DataRow2(tableTypesIndex.k());
				row.Add(views[i]);
				row.Add("VIEW");
				RequestContext rowOut = new JOP(new JYA("", new JOM(false, tableTypesIndex, row, null)), true);

				th.Add(rowOut);
			}
			return th;
		}
		/// <summary>
		/// Builds the NAME/VALUE rows reported by sys_sqlinfo, in a fixed order, from connection
		/// capabilities checked through HasCapability and from connection and driver settings.
		/// </summary>
		private ResultList<RequestContext> BuildSqlInfoRows(Logger pCon) {
			ResultList<RequestContext> th = new ResultList<RequestContext>();
			string aggregates = "";
			SqlBuilder result;
			if (HasCapability("aggs")) {
				aggregates = "AVG, COUNT, MAX, MIN, SUM, DISTINCT";
			}
			th.Add(CreateSqlInfoRow("AGGREGATE_FUNCTIONS", aggregates));
			th.Add(CreateSqlInfoRow("COUNT", HasCapability("count") ? "YES" : "NO"));
			// The quote characters default to [ and ] when not configured.
			th.Add(CreateSqlInfoRow("IDENTIFIER_QUOTE_OPEN_CHAR", con.pE(FeatureKind.IdentifierQuoteOpenChar, "[")));
			th.Add(CreateSqlInfoRow("IDENTIFIER_QUOTE_CLOSE_CHAR", con.pE(FeatureKind.IdentifierQuoteCloseChar, "]")));
			result = new SqlBuilder();
			// Operators are joined with a comma and a space, so =, < and > give "=, <, >". A null
			// or empty operator list gives an empty string.
			if (GetSupportedOperators() != null) {
				string[] array = GetSupportedOperators();
				for (int i = 0; i < array.Length; i++) {
					string item = array[i];
					if (result.V() > 0)
					{
						result.rT(", ");
					}
					result.rT(item);
				}
			}
			th.Add(CreateSqlInfoRow("SUPPORTED_OPERATORS", result.ToString()));
			// GROUP_BY, traced. Without groupby the value is NO. With groupby it is NO_RELATION
			// when groupbynorelation is present, otherwise EQUALS_SELECT, and groupbycollate
			// appends ", SQL_GB_COLLATE", giving for example "NO_RELATION, SQL_GB_COLLATE".
			string groupby = "NO";
			if (HasCapability("groupby"))
			{
				groupby = "";
				if (HasCapability("groupbynorelation"))
				{
					groupby = "NO_RELATION";
				} else
				{
					groupby = "EQUALS_SELECT";
				}
				if (HasCapability("groupbycollate"))
				{
					groupby += ", SQL_GB_COLLATE";
				}
			}
			th.Add(CreateSqlInfoRow("GROUP_BY", groupby));

			string joins = "";
			// joins takes precedence over joinsfull when both are present. With neither,
			// OJ_CAPABILITIES and OUTER_JOINS are both NO.
			if (HasCapability("joins"))
			{
				joins = "LEFT, RIGHT, FULL, INNER";
			} else if (HasCapability("joinsfull"))
			{
				joins = "NESTED, LEFT, RIGHT, INNER, NOT_ORDERED, ALL_COMPARISON_OPS";
			}
			th.Add(CreateSqlInfoRow("OJ_CAPABILITIES", (HasCapability("joins") || HasCapability("joinsfull")) ? joins : "NO"));
			th.Add(CreateSqlInfoRow("OUTER_JOINS", (HasCapability("joins") || HasCapability("joinsfull")) ? ("YES") : ("NO")));

			string subqueries = "";
			// subqueries takes precedence over subqueriesfull. With neither, SUBQUERIES is NO.
			if (HasCapability("subqueries"))
			{
				subqueries = "COMPARISON, EXISTS, IN";
			} else if (HasCapability("subqueriesfull"))
			{
				subqueries = "COMPARISON, EXISTS, IN, CORRELATED_SUBQUERIES, QUANTIFIED";
			}
			th.Add(CreateSqlInfoRow("SUBQUERIES", (HasCapability("subqueries") || HasCapability("subqueriesfull")) ? (subqueries) : ("NO")));
			th.Add(CreateSqlInfoRow("STRING_FUNCTIONS", FormatStringFunctions(con.II(FeatureKind.StringFunctions))));
			th.Add(CreateSqlInfoRow("NUMERIC_FUNCTIONS", FormatNumericFunctions(con.II(FeatureKind.NumericFunctions))));
			th.Add(CreateSqlInfoRow("TIMEDATE_FUNCTIONS", FormatTimeDateFunctions(con.II(FeatureKind.TimeDateFunctions))));
			th.Add(CreateSqlInfoRow("REPLICATION_SKIP_TABLES", con.pE(FeatureKind.ReplicationSkipTables, null)));
			th.Add(CreateSqlInfoRow("REPLICATION_TIMECHECK_COLUMNS", con.pE(FeatureKind.ReplicationTimecheckColumns, null)));
			th.Add(CreateSqlInfoRow("IDENTIFIER_PATTERN", con.pE(FeatureKind.IdentifierPattern, null)));
			th.Add(CreateSqlInfoRow("SUPPORT_TRANSACTION", con.pz(FeatureKind.SupportTransaction, false) ? "YES" : "NO"));
			// DIALECT is reported only when the setting is non-null and not an ExecutionOptions.
			// Otherwise the row is omitted entirely.
			object dialect = con.Id(FeatureKind.Dialect);
			if (dialect != null && !(dialect is ExecutionOptions))
			{
				th.Add(CreateSqlInfoRow("DIALECT", (string) dialect));
			}
			th.Add(CreateSqlInfoRow("KEY_PROPERTIES", con.pE(FeatureKind.KeyProperties, null)));
			th.Add(CreateSqlInfoRow("SUPPORTS_MULTIPLE_SCHEMAS", con.pz(FeatureKind.SupportsMultipleSchemas, false) ? "YES" : "NO"));
			th.Add(CreateSqlInfoRow("SUPPORTS_MULTIPLE_CATALOGS", con.pz(FeatureKind.SupportsMultipleCatalogs, false) ? "YES" : "NO"));
			th.Add(CreateSqlInfoRow("DataSyncVersion".ToUpper(), DriverInfo.GetDefaultValue("DataSyncVersion")));
			th.Add(CreateSqlInfoRow("DataSyncCategory".ToUpper(), DriverInfo.GetDefaultValue("DataSyncCategory")));
			th.Add(CreateSqlInfoRow("SUPPORTSENHANCEDSQL", SupportsEnhancedSql(pCon) ? "true" : "false"));
			// Batch support is YES when any one of bulkinsert, bulkupdate or bulkdelete is
			// available.
			th.Add(CreateSqlInfoRow("SUPPORTS_BATCH_OPERATIONS", (con.IR("bulkinsert") || con.IR("bulkupdate") || con.IR("bulkdelete")) ? ("YES") : ("NO")));
			th.Add(CreateSqlInfoRow("SQL_CAP", GetSqlCapabilities()));
			th.Add(CreateSqlInfoRow("PREFERRED_CACHE_OPTIONS", (string)con.nl(FeatureKind.PreferredCacheOptions)));
			th.Add(CreateSqlInfoRow("ENABLE_EF_ADVANCED_QUERY", DataSourceSettings.Options.a(FeatureKind.EnableEFAdvancedQuery, false) ? "YES" : "NO"));
			th.Add(CreateSqlInfoRow("PSEUDO_COLUMNS", con.pE(FeatureKind.PseudoColumns, null)));
			return th;
		}

		/// <summary>
		/// Lists every FeatureKind value that has a driver setting. Strings, bools and ints use
		/// ToString, so a true bool shows as True. String arrays are joined with commas and no
		/// spaces. Values of any other type are left out.
		/// </summary>
		private static ResultList<RequestContext> BuildOptionsRows() {
			ResultList<RequestContext> vals = new ResultList<RequestContext>();
			System.Array feats = System.Enum.GetValues(typeof(FeatureKind));
			if(feats != null) {
				for(int i =0;i<feats.Length;i++) {
					FeatureKind feat = (FeatureKind)feats.GetValue(i);
					object featVal = DataSourceSettings.Options.P(feat);
					if(featVal != null) {
						if((featVal is string) || (featVal is bool) || (featVal is int)) {
							vals.Add(CreateOptionRow(System.Enum.GetName(typeof(FeatureKind), feat), featVal.ToString()));
						} else if(featVal is string[]) {
							SqlBuilder sb = new SqlBuilder();
							string[] temp = (string[]) featVal;
							for(int j =0;j<temp.Length;j++) {
								if(j!=0) {
									sb.rT(",");
								}
								sb.rT(temp[j]);
							}
							vals.Add(CreateOptionRow(System.Enum.GetName(typeof(FeatureKind), feat), sb.ToString()));
						}
					}
				}
			}
			return vals;
		}

		/// <summary>
		/// Follows the connector chain from pCon.YB() through pF() and returns true if any link is
		/// a WKP. The walk continues to the end after a match. An exception from pF() ends the walk
		/// without changing the result.
		/// </summary>
		private static bool SupportsEnhancedSql(Logger pCon) {
			bool flag = false;
			DriverConnection connector = pCon.YB();
			while (connector != null)
			{
				if (connector is WKP) {
					flag = true;
				}
				try {
					connector = connector.pF();
				}
				catch(Exception) {
					connector = null;
				}
			}
			return flag;
		}

		/// <summary>
		/// Normalizes the setting's list: the pieces returned by RequestHelpers.tR for ',' are
		/// trimmed, upper-cased and rejoined with commas, so pieces " left" and "ltrim " give
		/// LEFT,LTRIM. When the setting passes the wU check, a fixed default list is returned
		/// instead.
		/// </summary>
		private static string FormatStringFunctions(string pWindowFuns) {
			if (!RequestHelpers.wU(pWindowFuns)) {
				SqlBuilder th = new SqlBuilder();
				string[] windowFuns = RequestHelpers.tR(pWindowFuns, ',');
				foreach (string windowFun in windowFuns) {
					string trim = windowFun.Trim();
					if (th.V() > 0) {
						th.rT(",");
					}
					th.rT(trim.ToUpper());
				}
				return th.ToString();
			}
			else {
				return "ASCII,CHAR,CONCAT,LEFT,LTRIM,REPLACE,RIGHT,RTRIM,SOUNDEX,SPACE,SUBSTRING";
			}
		}
		/// <summary>
		/// Applies the same normalization as FormatStringFunctions, with its own default list.
		/// </summary>
		private static string FormatNumericFunctions(string pFormulaFunctions) {
			if (!RequestHelpers.wU(pFormulaFunctions)) {
				SqlBuilder th = new SqlBuilder();
				string[] formulaFunctions = RequestHelpers.tR(pFormulaFunctions, ',');
				foreach (string formulaFunc in formulaFunctions) {
					string trim = formulaFunc.Trim();
					if (th.V() > 0) {
						th.rT(",");
					}
					th.rT(trim.ToUpper());
				}
				return th.ToString();
			}
			else {
				return "ABS,ACOS,ASIN,ATAN,CEILING,COS,COT,DEGREES,EXP,FLOOR,LOG,LOG10,PI,POWER,RADIANS,RAND,ROUND,SIGN,SIN,SQRT,TAN";
			}
		}
		/// <summary>
		/// Applies the same normalization as FormatStringFunctions, with its own default list.
		/// </summary>
		private static string FormatTimeDateFunctions(string pTimeDateFunctions) {
			if (!RequestHelpers.wU(pTimeDateFunctions)) {
				SqlBuilder th = new SqlBuilder();
				string[] timedateFuns = RequestHelpers.tR(pTimeDateFunctions, ',');
				foreach (string timedateFun in timedateFuns) {
					string trim = timedateFun.Trim();
					if (th.V() > 0) {
						th.rT(",");
					}
					th.rT(trim.ToUpper());
				}
				return th.ToString();
			}
			else {
				return "CURRENT_DATE,CURRENT_TIMESTAMP,MONTH,YEAR";
			}
		}
		private static RequestContext CreateSqlInfoRow(string pQueryName, string pQueryValue) {
			RequestContext row = RowFactory.x();
			row.OD("NAME", pQueryName);
			row.OD("VALUE", pQueryValue);
			return row;
		}
		private static RequestContext CreateOptionRow(string pQueryName, string pQueryValue) {
			RequestContext row = RowFactory.x();
			row.OD("Name", pQueryName);
			row.OD("Value", pQueryValue);
			return row;
		}
		private bool HasCapability(string pFeature) {
			bool flag = con.IR(pFeature);
			return flag;
		}
		private static string GetSqlCapabilities() {
			string ret = DriverInfo.GetKeywords();
			return ret;
		}
		/// <summary>
		/// The default is false when the type matches VIEW and true otherwise. A pTableType that
		/// passes the wU check falls back to the TableInfo's own type. The object's IsUpdateable
		/// property is then passed to vd with that default, and vd's result decides. For example, a
		/// TABLE with no such property gives "true".
		/// </summary>
		private static string GetIsUpdateable(TableInfo pCol, string pTableType) {
			if (RequestHelpers.wU(pTableType)) {
				pTableType = pCol.N();
			}
			bool flag = false;
			if (RequestHelpers.vF("VIEW", pTableType)) {
				flag = false;
			} else {
				flag = true;
			}
			string value = (RequestHelpers.vd(pCol.wD("IsUpdateable"), flag) ? "true" : "false");
			return value;
		}
		private static string[] GetSupportedOperators() {
			string[] val = DriverInfo.GetComparisonOperators();
			return val;
		}
		/// <summary>
		/// Concatenates the table overrides and then the view overrides. Both Ensure calls leave
		/// non-null lists, since ParseColumnOverrides returns a list or throws. This order matches
		/// the slots GetTablesViewsRows writes.
		/// </summary>
		private static ResultList<ColumnOverride> MergeTableAndViewOverrides() {
			EnsureTableOverrides();
			EnsureViewOverrides();

			ResultList<ColumnOverride> th = new ResultList<ColumnOverride>();

			foreach (ColumnOverride value in tableOverrides) {
				th.Add(value);
			}

			foreach (ColumnOverride value in viewOverrides) {
				th.Add(value);
			}

			return th;
		}
		/// <summary>
		/// Each Ensure method parses its setting only while its static field is null. Parsing
		/// always yields a list, so the setting is read once for the life of the static field.
		/// </summary>
		private static void EnsureCatalogOverrides() {
			if (catalogOverrides == null) {
				catalogOverrides = ParseColumnOverrides(FeatureKind.CustomizedSysCatalogsColumns);
			}
		}
		private static void EnsureTableOverrides() {
			if (tableOverrides == null) {
				tableOverrides = ParseColumnOverrides(FeatureKind.CustomizedSysTablesColumns);
			}
		}
		private static void EnsureViewOverrides() {
			if (viewOverrides == null) {
				viewOverrides = ParseColumnOverrides(FeatureKind.CustomizedSysViewsColumns);
			}
		}
		private static void EnsureTableColumnOverrides() {
			if (tableColumnOverrides == null) {
				tableColumnOverrides = ParseColumnOverrides(FeatureKind.CustomizedSysTableColumnsColumns);
			}
		}
		private static void EnsureViewColumnOverrides() {
			if (viewColumnOverrides == null) {
				viewColumnOverrides = ParseColumnOverrides(FeatureKind.CustomizedSysViewColumnsColumns);
			}
		}
		/// <summary>
		/// Reads every value given for one column in the conditions, through TY.c, and returns null
		/// when there are none. When WUn.k is true for an element, it is a parameter looked up by
		/// name, and a missing binding is rejected with status 400. Any other element contributes
		/// its literal text, or null at its position when it is a parameter-kind expression.
		/// </summary>
		private string[] GetFilterValues(WYv pCmd, string pTableType, CommandParameters pParams) {
			WWi[] expected = TY.c(pCmd.wK(), pTableType);
			if (expected == null || expected.Length == 0)
				return null;

			String[] result = new string[expected.Length];

			for (int i = 0; i < expected.Length; i++) {
				if (WUn.k(expected[i])) {

					ParameterBinding param = TY.k(pParams, ((SqlParameter) expected[i]).j());
					if (param == null) throw gh.G(400, ErrorFactory.b("Parameter {0} was not found in the parameter collection.", new object[] { ((SqlParameter) expected[i]).j() }));
					result[i] = param.t();
				} else {
					WnQ nExpr = expected[i].Xn();

					//This is a question mark parameter but there is no corresponding parameter
					if (nExpr.b() == Wnf.Parameter) result[i] = null;
					else result[i] = nExpr.o(null);
				}
			}
			return result;
		}
		/// <summary>
		/// Single-value lookup, without array matching.
		/// </summary>
		private string GetFilterValue(WYv pCmd, string pCol, CommandParameters pParams) {
			string value = ResolveFilterValue(pCmd, pCol, pParams, false);
			return value;
		}
		/// <summary>
		/// Finds the projected column whose o() or V() equals pCol. The V() name is tried first,
		/// then the o() name if the first lookup returns null and the two names differ. When no
		/// projected column matches, both names stay pCol and only one lookup runs.
		/// </summary>
		private string ResolveFilterValue(WYv pCmd, string pCol, CommandParameters pParams, bool pIsArray) {
			string falseDataTypeName = pCol;
			string leastOfTwo = pCol;
			using (WWP<ColumnRef> columns = pCmd.wQ().i()) {
				while (columns.MoveNext()) {
					ColumnRef col = columns.Current;
					if (TextUtil.W(pCol, col.o()) || TextUtil.W(pCol, col.V())) {
						falseDataTypeName = col.V();
						leastOfTwo = col.o();
						break;
					}
				}
			}
			string value = GetFilterValueForColumn(pCmd, falseDataTypeName, pParams, pIsArray);
			if((value == null) && (!TextUtil.W(falseDataTypeName, leastOfTwo))) {
				return GetFilterValueForColumn(pCmd, leastOfTwo, pParams, pIsArray);
			} else {
				return value;
			}
		}
		/// <summary>
		/// Returns null when TY.q finds no condition for pCol. A WUn.k parameter expression must
		/// have a binding in pParams; otherwise a 400 error names the parameter. Any other
		/// expression yields its Xn() text.
		/// </summary>
		private string GetFilterValueForColumn(WYv pCmd, string pCol, CommandParameters pParams, bool pIsArray) {
			WWi result = TY.q(pCmd.wK(), pCol, pIsArray);
			if (result == null) return null;
			if (WUn.k(result)) {

				ParameterBinding param = TY.k(pParams, ((SqlParameter) result).j());
				if (param == null) throw gh.G(400, ErrorFactory.b("Parameter {0} was not found in the parameter collection.", new object[] { ((SqlParameter) result).j() }));
				return param.t();
			}
			else {
				WnQ nExpr = result.Xn();
				//This is a question mark parameter but there is no corresponding parameter
				if (nExpr.b() == Wnf.Parameter) return null;

				return nExpr.o(null);
			}
		}
		/// <summary>
		/// Pairs an output column name with the property name read from each source object;
		/// ParseColumnOverrides creates the pairs.
		/// </summary>
		private sealed class ColumnOverride {
			public string OverrideName;
			public string OverrideValue;
			public ColumnOverride(string tablename, string columnname) {
				this.OverrideName = tablename;
				this.OverrideValue = columnname;
			}
			/// <summary>
			/// Compares only the names; OverrideValue plays no part.
			/// </summary>
			public bool MatchesName(ColumnOverride pValue) {
				bool flag;
				if (RequestHelpers.vF(this.OverrideName, pValue.OverrideName)) {
					flag = true;
				}
				else {
					flag = false;
				}
				return flag;
			}
		}
		#endregion
	}
}
