/*
 * Answers a meta query by copying the connection's catalog metadata (tables, views, columns, keys,
 * stored procedures, procedure parameters and foreign keys) into seven tables in a separate data
 * access context, then running the prepared SELECT against those tables. OnPrepare must run before
 * ExecuteQuery: it requires a SELECT, picks a string resolver once per instance and stores the
 * resolved query text in _state, which both execution paths read. ExecuteQuery then either
 * re-executes that text on the real connection or takes the meta path. The meta path fills the
 * meta tables only when two of them are missing, and on any failure drops all seven and
 * disconnects the context.
 */
using System;
using prirolor;
using DataAccess;
using MelmeTro.core.j2cs;
namespace MelmeTro.core {

/**
 * Adapter that handles queries against meta query tables
 */

public class  MetaQueryStatement  : EvdeFenStatement {

	/// <summary>
	/// Type codes given to every QueryParameter built in this class; each bound value uses one of
	/// these two.
	/// </summary>
	private const int PARAM_STRING = 16;
	private const int PARAM_INT32 = 11;
	
	/// <summary>
	/// Shared builder for table names, created on the first BuildTableName call and reused by all
	/// instances afterwards.
	/// </summary>
	private static EvdeFen.Sql.SqlBuilder	 	SQLBUILDER = null;
	
	/// <summary>
	/// Names of the seven meta tables, assigned once in the static constructor and used for CREATE,
	/// INSERT, existence checks and the drop-on-failure loop.
	/// </summary>
	private static string TABLE_TABLE;
	private static string COLUMN_TABLE;
	private static string KEY_TABLE;
	private static string KEY_COLUMN_TABLE;
	private static string STORED_PROC_TABLE;
	private static string STORED_PROC_PARAMS_TABLE;
	private static string FOREIGN_KEY_TABLE;
	
	/// <summary>
	/// All seven meta table names; the failure path in ExecuteMetaQuery walks this array in order
	/// to drop every table.
	/// </summary>
	protected internal static string[] METAQUERY_TABLES;
	
	/// <summary>
	/// One column definition array per meta table. Each array drives both the CREATE TABLE in
	/// CreateMetaTable and the INSERT column list in BuildValueColumns, so adding a definition also
	/// needs a matching parameter in the method that inserts into that table.
	/// </summary>
	private static EvdeFen.Sql.SqlColumnDefinition[]  KEY_COLUMN_COLUMNS;
	private static EvdeFen.Sql.SqlColumnDefinition[]  KEY_COLUMNS;
	private static EvdeFen.Sql.SqlColumnDefinition[]  STORED_PROC_PARAMS_COLUMNS;
	private static EvdeFen.Sql.SqlColumnDefinition[]  STORED_PROC_COLUMNS;
	private static EvdeFen.Sql.SqlColumnDefinition[]  COLUMN_COLUMNS;
	private static EvdeFen.Sql.SqlColumnDefinition[]  TABLE_COLUMNS;
	private static EvdeFen.Sql.SqlColumnDefinition[]  FOREIGN_KEY_COLUMNS;

	/// <summary>
	/// Per-instance state: the resolver chosen on the first prepare and the resolved query text
	/// that ExecutePlainQuery and ExecuteMetaQuery both execute.
	/// </summary>
	private EvdeFen.Functions.JSON_SUM.StatementState _state;

	/// <summary>
	/// Both parts of the state start null, so the first OnPrepare call chooses a resolver and no
	/// query is available before prepare.
	/// </summary>
	public MetaQueryStatement() : base() {
		_state.Resolver = null;
		_state.Query = null;
	}	
	
	/// <summary>
	/// Checks and resolves the meta query; the resolved text is what later execution uses, not the
	/// raw query.
	/// </summary>
	protected internal override void OnPrepare() {
		
		base.OnPrepare();
		
		// Reads the raw query text from _query, so base.OnPrepare has to run first.
		String query = _query.GetMetaQuery().GetQuery();

		EvdeFen.Sql.SqlParser parser = EvdeFen.Sql.SqlParser.Parse(query) as EvdeFen.Sql.SqlParser;

		// Only SELECT statements are accepted; anything else throws, with the raw query text
		// passed as the message argument.
		if (parser.GetSelect() == null) {
			throw CoreProviderExceptions.Exception(MIMEPart.DecodeString(null, 7, '-', 278976966), MelmeTro.Formatters.toitalic.DecodeString(991530154, '\u0019', 6), new object[] { _query.GetMetaQuery().GetQuery() });
		}

		// The resolver is chosen only when none is set yet, so later prepares on the same instance
		// keep the first choice even if the provider name setting has changed since.
		if (_state.Resolver == null) {
			if (Utilities.EqualIgnoreCase(ProviderConstants.ResolveName(nsoftware.IPWorks.ECertMgr.DecodeString(9, 3, 675254092)), ResponseParser.DecodeStringAlternate(3, 333518438, '\u000B'))) {
				_state.Resolver = new ScriptBuilder() as IStringResolver;
			} else {
				_state.Resolver = new TypeNameResolver() as IStringResolver;
			}
		}
		
		// The resolved string replaces any earlier one; the parser output above is used only for
		// the SELECT check.
		_state.Query = _state.Resolver.ResolveString(query);
	}
	
	/// <summary>
	/// A case-insensitive comparison of a resolved provider name with a fixed string picks the
	/// path: a match re-runs the query on the real connection, anything else goes through the meta
	/// tables.
	/// </summary>
	protected internal override EvdeFen.Sql.IResultSet ExecuteQuery() { 
		if (Utilities.EqualIgnoreCase(ProviderConstants.ResolveName(nsoftware.IPWorks.ECertMgr.DecodeString(3, 6, 675254089)), ResponseParser.DecodeStringAlternate(7, 333518434, '\u0019'))) {
			return ExecutePlainQuery();
		} else {
			return ExecuteMetaQuery();
		}
	}
	
	/// <summary>
	/// Re-parses the resolved text and runs it through a new QueryPreparationStatement that shares
	/// this statement's connection and parameters. A result that is not an IResultSet comes back as
	/// null because of the `as` cast.
	/// </summary>
	private EvdeFen.Sql.IResultSet ExecutePlainQuery() {
		EvdeFen.Sql.SqlParser parser = EvdeFen.Sql.SqlParser.Parse(_state.Query) as EvdeFen.Sql.SqlParser;
		QueryPreparationStatement statement = new QueryPreparationStatement();
		statement._dataConnection = _dataConnection;
		statement._query = parser;
		// Command type 1 is the same value this class passes to ADOStatementFactory and SQLQuery
		// elsewhere.
		statement._commandType = 1;
		
		return statement.Execute(_commandParameters) as EvdeFen.Sql.IResultSet;
	}
	
	/// <summary>
	/// Gets the data access context from the provider's cache chain, makes sure the meta tables are
	/// filled, and runs the resolved SELECT there.
	/// </summary>
	private EvdeFen.Sql.IResultSet ExecuteMetaQuery() { 
		RealDbDataAccess ctx = (RealDbDataAccess)_dataConnection.GetProvider().GetEFCache().GetCacheAccessChain();
		// With no context there is nothing to query, so an empty result set is returned instead of
		// an error.
		if (ctx == null) {
			return new EmptyResultSet();
		}
		try {
			PopulateMetaTables(ctx);
			// The resolved text is parsed as a SELECT and run with this statement's command
			// parameters; the result set is returned open, so closing it is up to the caller.
			return (EvdeFen.Sql.IResultSet)ctx.ExecuteQuery(new EvdeFen.Sql.SQLQuery(new EvdeFen.Sql.SqlParser(_state.Query, (EvdeFen.Sql.SqlStatement)null, EvdeFen.Sql.StatementType.SELECT), 1, (string)null), _commandParameters, 0);
		} catch (Exception exc) {
			// drop current meta tables		
			for (int i = 0; i < METAQUERY_TABLES.Length; i++ ) {
				// Each drop is tried on its own: a failure on one table is swallowed so the
				// remaining tables are still dropped.
				Object tgt = null;
				try {
					tgt = ctx.ExecuteQuery(new EvdeFen.Sql.SQLQuery(new EvdeFen.Sql.SqlParser(TDS.Core.TDS_Token.DecodeCachedString(typeof(LiteralTypes), 7, 1094174747) + BuildTableName(new EvdeFen.Sql.SqlTable(METAQUERY_TABLES[i])), (EvdeFen.Sql.SqlStatement)null, EvdeFen.Sql.StatementType.DROP), 1), null, 0);
				} catch (Exception) {
					// Error but proceed otherwise
				} finally {
					// A drop may return a result set; it is closed so it does not stay open while
					// the loop goes on.
					if (tgt is EvdeFen.Sql.IResultSet ) {
						((EvdeFen.Sql.IResultSet)tgt).Close();
					}
				}
			}
			// The context is disconnected only on this failure path. Because all seven tables were
			// dropped, the next call finds them missing and rebuilds them from scratch.
			ctx.Disconnect();
			// The original exception, not any drop failure, is rethrown through
			// ExceptionHelper.AsException.
			throw ExceptionHelper.AsException(exc);
		}
	}
	
	/// <summary>
	/// Fills the meta tables in a fixed order: create all seven, then tables, views, procedures
	/// with their parameters, and finally foreign keys.
	/// </summary>
	private void PopulateMetaTables(RealDbDataAccess ctx) {
		// Only the table and column tables are checked. When both exist, all population is
		// skipped, including the other five tables.
		if (MetaTablesExist(ctx)) {
			return;
		}
		
		// The tables are created empty before any insert, because every insert below targets them.
		CreateMetaTables(ctx);
		
		// Null catalog, schema and name arguments are passed to list tables; each table's columns
		// are then fetched on their own.
		TableCollection tc = _dataConnection.GetTableCollection( (string)null, (string)null, (string)null );
		for ( int t = 0; t < tc.GetCount(); t++ ) {
			String tname = tc.GetTableName( t );
			String cname = tc.GetCatalogName( t );
			String sname = tc.GetSchemaName( t );
			
			ProviderOptions2 options = new ProviderOptions2();
			options.UseDefaults = true;
			options.EnableLogging = false;
			options.EnableTracing = true;
			// A fresh options object per table, with fallback turned off only when the connection
			// property is true (default false).
			options.DisableFallback = _dataConnection.GetConnectionPropertyAsBoolean( ConnectionOption.DecodeString(10, 1116032107, 2), false );
			ColumnCollection cols = new ColumnCollection( _dataConnection.CollectColumns( cname, sname, tname, options ) );
			AddTableMetadata(ctx, cname, sname, tname, false, cols);
		}
			
		// Views are handled like tables; only the isView flag passed to AddTableMetadata differs,
		// and the property read for DisableFallback comes from its own decoded name.
		tc = _dataConnection.GetViewCollection( (string)null, (string)null, (string)null );
		for ( int t = 0; t < tc.GetCount(); t++ ) {
			String tname = tc.GetTableName( t );
			String cname = tc.GetCatalogName( t );
			String sname = tc.GetSchemaName( t );

			ProviderOptions2 options = new ProviderOptions2();
			options.UseDefaults = true;
			options.EnableLogging = false;
			options.EnableTracing = true;
			options.DisableFallback = _dataConnection.GetConnectionPropertyAsBoolean( ConnectionOption.DecodeString(10, 1116032109, 4), false );
			ColumnCollection cols = new ColumnCollection( _dataConnection.CollectColumns( cname, sname, tname, options ) );
			AddTableMetadata(ctx, cname, sname, tname, true, cols);
		}

		// Each procedure's parameters are fetched with its own catalog, schema and name, then
		// written by AddProcMetadata.
		SpCollection sc = _dataConnection.GetProcedureCollection( null, null, null );
		for ( int t = 0; t < sc.GetCount(); t++ ) {
			string pname = sc.GetProcedureName( t );
			string cname = sc.GetCatalogName( t );
			string sname = sc.GetSchemaName( t );
			
			SpParameterCollection plist = _dataConnection.GetProcedureParameterCollection( cname, sname, pname );
			
			AddProcMetadata( ctx, cname, sname, pname, plist );
		}
		
		// Foreign keys come last. Each one also writes rows to the key and key-column tables,
		// which the table loop above has already started to fill.
		AddForeignKeyMetadata(ctx);
	}
	
	/// <summary>
	/// True only when both the table meta table and the column meta table exist; the other five are
	/// not checked.
	/// </summary>
	private bool MetaTablesExist(RealDbDataAccess context) {
		return DataAccessHelper.ExistsTable(context, new EvdeFen.Sql.SqlTable(TABLE_TABLE))
			&& DataAccessHelper.ExistsTable(context, new EvdeFen.Sql.SqlTable(COLUMN_TABLE));
	}
	
	/// <summary>
	/// Creates all seven tables, each paired with its own definition array; CreateMetaTable first
	/// handles any table that already exists.
	/// </summary>
	private void CreateMetaTables(RealDbDataAccess ctx) {
		CreateMetaTable( ctx, CreateTable(TABLE_TABLE), TABLE_COLUMNS );
		CreateMetaTable( ctx, CreateTable(COLUMN_TABLE), COLUMN_COLUMNS );
		CreateMetaTable( ctx, CreateTable(STORED_PROC_TABLE), STORED_PROC_COLUMNS );
		CreateMetaTable( ctx, CreateTable(STORED_PROC_PARAMS_TABLE), STORED_PROC_PARAMS_COLUMNS );
		CreateMetaTable( ctx, CreateTable(KEY_TABLE), KEY_COLUMNS );
		CreateMetaTable( ctx, CreateTable(KEY_COLUMN_TABLE), KEY_COLUMN_COLUMNS );
		CreateMetaTable( ctx, CreateTable(FOREIGN_KEY_TABLE), FOREIGN_KEY_COLUMNS );
	}
	
	/// <summary>
	/// Builds and runs a CREATE TABLE for one meta table from its definition array.
	/// </summary>
	private void CreateMetaTable(RealDbDataAccess context, EvdeFen.Sql.SqlTable table, EvdeFen.Sql.SqlColumnDefinition[] tableDef) {
		bool exists = DataAccessHelper.ExistsTable(context, table);
		// When the table already exists, a statement made of a fixed prefix and the built table
		// name runs before the CREATE.
		if (exists) {
			ExecuteInternalQuery(context, TDS.Core.TDS_Token.DecodeCachedString(typeof(ExecuteProcedureCommand), 8, 1094174740) + BuildTableName(table), null);
		}

		// A null dialect is passed here, the same as for the INSERT statements built in
		// SQL_INSERT.
		EvdeFen.Sql.SqlCreateTableStatement statement = new EvdeFen.Sql.SqlCreateTableStatement((EvdeFen.Sql.Dialect)null);
	
		statement.SetTable( table );
		EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumnDefinition> columnDefs = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumnDefinition>();
		for ( int i = 0 ; i < tableDef.Length; i++ ) {
			columnDefs.Add( tableDef[i] );
		}
		
		statement.SetColumnDefinition( columnDefs );
		
		EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
		builder.SetStatement( statement );
		
		ExecuteInternalQuery( context, builder.Build(), null );	
	}
	
	/// <summary>
	/// Writes one table row, one column row per column, and key rows for every key column of a
	/// table or view.
	/// </summary>
	private void AddTableMetadata(RealDbDataAccess ctx, string catalogName, string schemaName, string tableName, bool isView, ColumnCollection cols) {
		// isView picks one of two fixed strings as the table type stored in the table row.
		ExecuteTableInsert(ctx, catalogName, schemaName, tableName,
			isView ? ResponseParser.DecodeStringFromTable(3, 851964700, '\u007F') : ReturnValueCommand.DecodeTableEntry(1079459810, 0, 0, 13L));
		// Column rows are written in collection order; an empty collection writes no column rows
		// and no key rows.
		for (int c = 0; c < cols.GetCount(); c++) {
			AddColumnMetadata(ctx, tableName, cols, c);
		}
		// Key rows are written after all column rows, with a second pass over the same collection.
		AddKeyMetadata(ctx, tableName, cols);
	}
	
	/// <summary>
	/// Writes key data column by column: each key column gets its own key row, so a table whose key
	/// spans two columns gets two separate key names.
	/// </summary>
	private void AddKeyMetadata(RealDbDataAccess ctx, string tableName, ColumnCollection cols) {
		for (int c = 0; c < cols.GetCount(); c++) {
			if (!cols.GetIsKey(c)) {
				continue;
			}
			
			// The INSERT text is rebuilt for every key column; it depends only on KEY_TABLE and
			// KEY_COLUMNS.
			string isql = SQL_INSERT(CreateTable(KEY_TABLE), BuildValueColumns(KEY_COLUMNS));
			string columnName = cols.GetColumnName(c);
			EvdeFen.Sql.QueryParameterCollection parms = new EvdeFen.Sql.QueryParameterCollection();
			// The key name is built from a fixed prefix, the table name, a fixed separator and the
			// column name, and it is used twice in the key row and again in the key-column row.
			string keyName = TDS.Core.TDS_Token.DecodeCachedString(typeof(QuarterRange), 1, 1094180759) + tableName + ResponseParser.DecodeStringAlternate(4, 333518613, 'ý') + columnName;
			parms.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringAlternate(0, 333527741, 'Ý'), PARAM_STRING, keyName));
			parms.Add(new EvdeFen.Sql.QueryParameter(DaemonDataSourceFactory.ResolveName('ù', 3, 1485134477, typeof(IniEntry)), PARAM_STRING,
				BuildKey(new string[] { cols.GetCatalogName(c), cols.GetSchemaName(c), cols.GetTableName(c) })));
			parms.Add(new EvdeFen.Sql.QueryParameter(MelmeTro.Formatters.toitalic.DecodeString(991530178, 'd', 3), PARAM_STRING, keyName));
			parms.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringFromTable(5, 851940772, '\u0010'), PARAM_STRING, ResponseParser.DecodeStringFromTable(8, 851940788, 'B')));
			
			ExecuteInternalQuery(ctx, isql, parms);
			// The same parameter collection is cleared and reused for the key-column insert.
			parms.Clear();
			
			// Links the key name to the column through the same four-part BuildKey value that
			// AddColumnMetadata stores for that column.
			isql = SQL_INSERT(CreateTable(KEY_COLUMN_TABLE), BuildValueColumns(KEY_COLUMN_COLUMNS));
			parms.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringAlternate(0, 333527741, 'k'), PARAM_STRING, keyName));
			parms.Add(new EvdeFen.Sql.QueryParameter(DaemonDataSourceFactory.ResolveName('|', 6, 1485134472, typeof(BulkWriteOptions)), PARAM_STRING, keyName));
			parms.Add(new EvdeFen.Sql.QueryParameter(MelmeTro.Formatters.toitalic.DecodeString(991530183, 'Ë', 6), PARAM_STRING,
				BuildKey(new string[] { cols.GetCatalogName(c), cols.GetSchemaName(c), cols.GetTableName(c), cols.GetColumnName(c) })));
			
			ExecuteInternalQuery(ctx, isql, parms);
		}
	}
	
	/// <summary>
	/// Inserts one row for column c. The 11 parameters match the 11 COLUMN_COLUMNS definitions one
	/// to one.
	/// </summary>
	private void AddColumnMetadata(RealDbDataAccess ctx, string tableName, ColumnCollection cols, int c) {
		string isql = SQL_INSERT(CreateTable(COLUMN_TABLE), BuildValueColumns(COLUMN_COLUMNS));
		int dataType = cols.GetDataType(c);
		
		EvdeFen.Sql.QueryParameterCollection parms = new EvdeFen.Sql.QueryParameterCollection();
		// The column's own key is four parts (catalog, schema, table, column); the next one is the
		// three-part key of the table that owns it, built the same way as in ExecuteTableInsert.
		parms.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringAlternate(3, 333527742, '£'), PARAM_STRING,
			BuildKey(new string[] { cols.GetCatalogName(c), cols.GetSchemaName(c), cols.GetTableName(c), cols.GetColumnName(c) })));
		// This three-part key has the same layout as the key ExecuteTableInsert writes for a table
		// row, which lets column rows be matched to their table rows.
		parms.Add(new EvdeFen.Sql.QueryParameter(DaemonDataSourceFactory.ResolveName('å', 8, 1485134470, typeof(IRecordSetCursor)), PARAM_STRING,
			BuildKey(new string[] { cols.GetCatalogName(c), cols.GetSchemaName(c), cols.GetTableName(c) })));
		parms.Add(new EvdeFen.Sql.QueryParameter(MelmeTro.Formatters.toitalic.DecodeString(991530180, '\u0093', 5), PARAM_STRING, cols.GetCatalogName(c)));
		parms.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringFromTable(1, 851940768, 'Ò'), PARAM_STRING, cols.GetSchemaName(c)));
		parms.Add(new EvdeFen.Sql.QueryParameter(nsoftware.IPWorks.ECertMgr.DecodeString(c, 3, 675277034), PARAM_STRING, cols.GetColumnName(c)));
		parms.Add(new EvdeFen.Sql.QueryParameter(MelmeTro.Formatters.toitalic.DecodeString(991530177, '9', 5), PARAM_INT32, cols.GetOrdinal(c)));
		parms.Add(new EvdeFen.Sql.QueryParameter(TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedChannel2), 4, 1094180748), PARAM_INT32, cols.GetIsNullable(c)));
		// Codes that GetTypeName does not map get the fixed default name given here.
		parms.Add(new EvdeFen.Sql.QueryParameter(ReturnValueCommand.DecodeTableEntry(1079448919, 24, 0, 5L), PARAM_STRING,
			GetTypeName(cols.GetDataType(c), MIMEPart.DecodeString(null, 4, ' ', 278969496))));
		// A column counts as read-only when it is marked read-only or generated by the database.
		parms.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringAlternate(7, 333527713, 'y'), PARAM_INT32, IsColumnReadOnly(c, cols)));
		parms.Add(new EvdeFen.Sql.QueryParameter(StringResolver.DecodeString(0L, null, 994173349, 8), PARAM_INT32, cols.GetIsOwnedByDB(c)));
		parms.Add(new EvdeFen.Sql.QueryParameter(MelmeTro.Formatters.toitalic.DecodeString(991530207, '·', 4), PARAM_INT32, MetadataUtil.GetDefaultScaleForFloats(dataType)));
		
		ExecuteInternalQuery(ctx, isql, parms);
	}
	
	/// <summary>
	/// Inserts one row into the table meta table. The five parameters follow the five TABLE_COLUMNS
	/// definitions.
	/// </summary>
	private void ExecuteTableInsert(RealDbDataAccess ctx, string cname, string sname, string tname, string tableType) {
		string isql = SQL_INSERT(CreateTable(TABLE_TABLE), BuildValueColumns(TABLE_COLUMNS));
		
		EvdeFen.Sql.QueryParameterCollection parameters = new EvdeFen.Sql.QueryParameterCollection();
		// The row key is BuildKey of catalog, schema and name, so parts that are null or empty are
		// left out of it.
		parameters.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringAlternate(5, 333527736, '\u0092'), PARAM_STRING, BuildKey(new string[] { cname, sname, tname })));
		parameters.Add(new EvdeFen.Sql.QueryParameter(DaemonDataSourceFactory.ResolveName('N', 5, 1485134475, typeof(ResultExporter)), PARAM_STRING, tname));
		parameters.Add(new EvdeFen.Sql.QueryParameter(MelmeTro.Formatters.toitalic.DecodeString(991530176, 'À', 1), PARAM_STRING, tableType));
		parameters.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringFromTable(3, 851940770, 'É'), PARAM_STRING, cname));
		parameters.Add(new EvdeFen.Sql.QueryParameter(nsoftware.IPWorks.ECertMgr.DecodeString(0, 7, 675277038), PARAM_STRING, sname));
		
		ExecuteInternalQuery( ctx, isql, parameters );
	}

	/// <summary>
	/// Writes one procedure row, then at most one parameter row for each distinct parameter id.
	/// </summary>
	internal void AddProcMetadata(RealDbDataAccess ctx, string catalogName, string schemaName, string procName, 
						   SpParameterCollection plist) {
		// Every procedure gets the same fixed procedure-type string.
		ExecuteProcedureInsert(ctx, catalogName, schemaName, procName, TDS.Core.TDS_Token.DecodeCachedString(typeof(ReplicateStatement), 0, 1094168778));
		
		// Maps each parameter id to the index whose row will be written. For example, ids at index
		// 0 (type 1) and index 2 (type 2) that share a name keep index 2; if both have type 1,
		// index 0 stays.
		JavaHashtable<string, int> procParams = new JavaHashtable<string, int>();
		for ( int p = 0; p < plist.GetCount(); p++ ) {
			string pname = plist.GetParameterId( p );
			if ( !procParams.ContainsKey( pname ) ) {
				procParams.Put( pname, p );
			} else {
				int itype = plist.GetParamType( procParams.Get( pname ) ) ;
				int otype = plist.GetParamType( p ) ;
				
				// a non-input parameter replaces an input parameter of the same name
				if ( itype == 1 && otype != 1 ) {
					procParams.Put( pname, p );
				}
			}
		}

		// Parameter rows are written in whatever order the key enumeration gives, which need not
		// match the parameter ordinals.
		JavaEnumeration keys = (JavaEnumeration)procParams.Keys();
		while (keys.HasMoreElements()) {
			int index = procParams.Get((string)keys.NextElement());
		
			AddProcParamMetadata(ctx, procName, plist, index);
		}
	}

	/// <summary>
	/// Inserts one row for the parameter at index p. The ten parameters line up with the ten
	/// STORED_PROC_PARAMS_COLUMNS definitions.
	/// </summary>
	private void AddProcParamMetadata(RealDbDataAccess ctx, string procName, 
								  SpParameterCollection plist, int p) {
		string isql = SQL_INSERT(CreateTable(STORED_PROC_PARAMS_TABLE), BuildValueColumns(STORED_PROC_PARAMS_COLUMNS));
	
		EvdeFen.Sql.QueryParameterCollection parms = new EvdeFen.Sql.QueryParameterCollection();
		parms.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringAlternate(7, 333527738, 'e'), PARAM_STRING, plist.GetParameterId(p)));
		parms.Add(new EvdeFen.Sql.QueryParameter(DaemonDataSourceFactory.ResolveName('\u0093', 8, 1485134470, typeof(prirolor.SafeResultSet)), PARAM_STRING,
			BuildKey(new string[] { plist.GetCatalogName(p), plist.GetSchemaName(p), plist.GetProcedureName(p) })));
		parms.Add(new EvdeFen.Sql.QueryParameter(MelmeTro.Formatters.toitalic.DecodeString(991530179, 'v', 2), PARAM_STRING, plist.GetCatalogName(p)));
		parms.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringFromTable(6, 851940775, 'Ä'), PARAM_STRING, plist.GetSchemaName(p)));
		parms.Add(new EvdeFen.Sql.QueryParameter(nsoftware.IPWorks.ECertMgr.DecodeString(p, 1, 675277032), PARAM_STRING, plist.GetProcedureName(p)));
		parms.Add(new EvdeFen.Sql.QueryParameter(MelmeTro.Formatters.toitalic.DecodeString(991530188, '\u001F', 8), PARAM_STRING, plist.GetParameterName(p)));
		parms.Add(new EvdeFen.Sql.QueryParameter(TDS.Core.TDS_Token.DecodeCachedString(typeof(JoinToWhereRewriter), 6, 1094180750), PARAM_INT32, plist.GetOrdinal(p).ToString()));
		// Parameter type 1 stores one fixed direction string; every other type stores a second
		// one.
		parms.Add(new EvdeFen.Sql.QueryParameter(ReturnValueCommand.DecodeTableEntry(1079448927, 27, 8, 11L), PARAM_STRING,
			(plist.GetParamType(p) == 1) ? ReturnValueCommand.DecodeTableEntry(1079445588, 29, 0, 0L) : ResponseParser.DecodeStringAlternate(8, 333521599, 'm')));
		string typeName = plist.GetDataTypeName(p);
		int paramType = plist.GetDataType(p);
		parms.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringAlternate(4, 333527714, '\u0084'), PARAM_STRING, typeName));
		parms.Add(new EvdeFen.Sql.QueryParameter(StringResolver.DecodeString(3L, null, 994173349, 8), PARAM_INT32, MetadataUtil.GetDefaultScaleForFloats(paramType)));

		ExecuteInternalQuery( ctx, isql, parms );
	}
	
	/// <summary>
	/// Inserts one procedure row whose key is BuildKey of catalog, schema and procedure name.
	/// </summary>
	private void ExecuteProcedureInsert(RealDbDataAccess ctx, string cname, string sname, string pname, string procType) {
		string isql = SQL_INSERT(CreateTable(STORED_PROC_TABLE), BuildValueColumns(STORED_PROC_COLUMNS));
		
		EvdeFen.Sql.QueryParameterCollection parameters = new EvdeFen.Sql.QueryParameterCollection();
		parameters.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringAlternate(7, 333527738, 'Ó'), PARAM_STRING, BuildKey(new string[] { cname, sname, pname })));
		parameters.Add(new EvdeFen.Sql.QueryParameter(DaemonDataSourceFactory.ResolveName('\u001B', 6, 1485134472, typeof(EvdeFen.Sql.IMultipleResultSet)), PARAM_STRING, cname));
		parameters.Add(new EvdeFen.Sql.QueryParameter(MelmeTro.Formatters.toitalic.DecodeString(991530180, ';', 5), PARAM_STRING, sname));
		parameters.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringFromTable(6, 851940775, 'º'), PARAM_STRING, pname));
		parameters.Add(new EvdeFen.Sql.QueryParameter(nsoftware.IPWorks.ECertMgr.DecodeString(14, 8, 675277025), PARAM_STRING, procType));
		
		ExecuteInternalQuery( ctx, isql, parameters );
	}
	
	/// <summary>
	/// Writes one foreign key row, then a key row and a key-column row under the same key name. A
	/// result row with several columns therefore writes the key row again for each column.
	/// </summary>
	private void ExecuteForeignKeyInsert(RealDbDataAccess ctx, string keyName, string catalog, string schema, string table, string column,
					string refCatalog, string refSchema, string refTable, string refColumn, int ordinal) {
		string isql = SQL_INSERT(CreateTable(FOREIGN_KEY_TABLE), BuildValueColumns(FOREIGN_KEY_COLUMNS));
		
		EvdeFen.Sql.QueryParameterCollection parms = new EvdeFen.Sql.QueryParameterCollection();
		parms.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringAlternate(7, 333527738, '¶'), PARAM_STRING, keyName));
		parms.Add(new EvdeFen.Sql.QueryParameter(DaemonDataSourceFactory.ResolveName('\u0008', 0, 1485134478, typeof(StatusWriter)), PARAM_STRING,
			BuildKey(new string[] { refCatalog, refSchema, refTable, refColumn })));
		parms.Add(new EvdeFen.Sql.QueryParameter(MelmeTro.Formatters.toitalic.DecodeString(991530178, 'A', 3), PARAM_STRING,
			BuildKey(new string[] { catalog, schema, table, column })));
		parms.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringFromTable(3, 851940770, ':'), PARAM_STRING, keyName));
		parms.Add(new EvdeFen.Sql.QueryParameter(nsoftware.IPWorks.ECertMgr.DecodeString(ordinal, 3, 675277034), PARAM_INT32, ordinal));
		
		ExecuteInternalQuery(ctx, isql, parms);
		
		// A new collection is made here, while the key-column insert below clears and reuses this
		// one.
		isql = SQL_INSERT(CreateTable(KEY_TABLE), BuildValueColumns(KEY_COLUMNS));
		parms = new EvdeFen.Sql.QueryParameterCollection();
		parms.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringAlternate(3, 333527742, 'ì'), PARAM_STRING, keyName));
		parms.Add(new EvdeFen.Sql.QueryParameter(DaemonDataSourceFactory.ResolveName('\u0006', 0, 1485134478, typeof(SQLBrokerSettingsBuilder)), PARAM_STRING,
			BuildKey(new string[] { catalog, schema, table })));
		parms.Add(new EvdeFen.Sql.QueryParameter(MelmeTro.Formatters.toitalic.DecodeString(991530176, 'å', 1), PARAM_STRING, keyName));
		parms.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringFromTable(3, 851940770, '_'), PARAM_STRING, ResponseParser.DecodeStringFromTable(0, 851940726, '\u000F')));
		
		ExecuteInternalQuery(ctx, isql, parms);
		parms.Clear();
		
		// Links the key name to the four-part key of the referencing column, not the referenced
		// one.
		isql = SQL_INSERT(CreateTable(KEY_COLUMN_TABLE), BuildValueColumns(KEY_COLUMN_COLUMNS));
		parms.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringAlternate(0, 333527741, '\u009D'), PARAM_STRING, keyName));
		parms.Add(new EvdeFen.Sql.QueryParameter(DaemonDataSourceFactory.ResolveName('\u0010', 7, 1485134473, typeof(EvdeFenConnection.ProviderExtensions)), PARAM_STRING, keyName));
		parms.Add(new EvdeFen.Sql.QueryParameter(MelmeTro.Formatters.toitalic.DecodeString(991530179, 'F', 2), PARAM_STRING,
			BuildKey(new string[] { catalog, schema, table, column })));
		
		ExecuteInternalQuery(ctx, isql, parms);
	}
	
	/// <summary>
	/// Reads foreign key data from the real connection and copies each result row into the meta
	/// tables.
	/// </summary>
	private void AddForeignKeyMetadata(RealDbDataAccess ctx) {
		EvdeFen.Sql.IResultSet rs = null;
		try {
			int nameIndex = -1;
			int catalogIndex = -1;
			int schemaIndex = -1;
			int tableIndex = -1;
			int columnIndex = -1;
			int refCatalogIndex = -1;
			int refSchemaIndex = -1;
			int refTableIndex = -1;
			int refColumnIndex = -1;
			
			// This query runs on the data connection through ExecuteDataAccessStatement, not on
			// the context the rows are written to.
			rs = ExecuteDataAccessStatement(TDS.Core.TDS_Token.DecodeCachedString(typeof(PatternParser.CharRange), 8, 1094180776), new EvdeFen.Sql.QueryParameterCollection());
			
			// Result columns are found by case-insensitive name. Any name that does not match
			// leaves its index at -1, and if the metadata is not a ColumnInfo array, all of them
			// stay at -1.
			EvdeFen.Sql.ColumnInfo[] columns = rs.GetMetadata() as EvdeFen.Sql.ColumnInfo[];
			if (columns != null) {
				for (int m = 0; m < columns.Length; m++) {
					EvdeFen.Sql.ColumnInfo info = columns[m];
					if (Utilities.EqualIgnoreCase(ResponseParser.DecodeStringAlternate(8, 333521024, '\u000E'), info.GetColumnName())) {
						catalogIndex = m;
					} else if (Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079457070, 27, 8, 4L), info.GetColumnName())) {
						schemaIndex = m;
					} else if (Utilities.EqualIgnoreCase(MIMEPart.DecodeString(null, 3, 'ú', 278969628), info.GetColumnName())) {
						tableIndex = m;
					} else if (Utilities.EqualIgnoreCase(ResponseParser.DecodeStringFromTable(0, 851965932, '\u0098'), info.GetColumnName())) {
						columnIndex = m;
					} else if (Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079457222, 4, 2, 12L), info.GetColumnName())) {
						refCatalogIndex = m;
					} else if (Utilities.EqualIgnoreCase(nsoftware.IPWorks.ECertMgr.DecodeString(11, 7, 675252424), info.GetColumnName())) {
						refSchemaIndex = m;
					} else if (Utilities.EqualIgnoreCase(MIMEPart.DecodeString(null, 3, 'È', 278969992), info.GetColumnName())) {
						refTableIndex = m;
					} else if (Utilities.EqualIgnoreCase(DaemonDataSourceFactory.ResolveName('\u0006', 0, 1485128702, typeof(nsoftware.IPWorks.IESysLogEvents)), info.GetColumnName())) {
						refColumnIndex = m;
					} else if (Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079449026, 24, 0, 5L), info.GetColumnName())) {
						nameIndex = m;
					}
				}
			}
			
			// The ordinal counts every result row from 0, no matter which key the row belongs to;
			// the third row gets 2.
			int ordinal = 0;
			while (rs.Next()) {
				string keyName = null;
				string catalog = null;
				string schema = null;
				string table = null;
				string column = null;
				string refCatalog = null;
				string refSchema = null;
				string refTable = null;
				string refColumn = null;
				
				// A field whose column was not found is written as null; with no matching columns
				// at all, each row is still inserted with null values.
				if (nameIndex != -1) {
					keyName = (string)rs.GetValue(nameIndex);
				}
				if (catalogIndex != -1) {
					catalog = (string)rs.GetValue(catalogIndex);
				}
				if (schemaIndex != -1) {
					schema = (string)rs.GetValue(schemaIndex);
				}
				if (tableIndex != -1) {
					table = (string)rs.GetValue(tableIndex);
				}
				if (columnIndex != -1) {
					column = (string)rs.GetValue(columnIndex);
				}
				if (refCatalogIndex != -1) {
					refCatalog = (string)rs.GetValue(refCatalogIndex);
				}
				if (refSchemaIndex != -1) {
					refSchema = (string)rs.GetValue(refSchemaIndex);
				}
				if (refTableIndex != -1) {
					refTable = (string)rs.GetValue(refTableIndex);
				}
				if (refColumnIndex != -1) {
					refColumn = (string)rs.GetValue(refColumnIndex);
				}
				
				// The ordinal goes up after the call, so the first row is inserted with 0.
				ExecuteForeignKeyInsert(ctx, keyName, catalog, schema, table, column, refCatalog, refSchema, refTable, refColumn, ordinal++);
			}
		} finally {
			if (rs != null) {
				rs.Close();
			}
		}
	}
	
	/// <summary>
	/// Parses and runs one statement on the context and discards its result. The statement's own
	/// result set is closed, even when the call throws.
	/// </summary>
	private void ExecuteInternalQuery(RealDbDataAccess context, String query, EvdeFen.Sql.QueryParameterCollection parameters) {
		Object ret = null;
		
		try {
			ret = context.ExecuteQuery(new EvdeFen.Sql.SQLQuery( EvdeFen.Sql.SqlParser.Parse( query ), 1, (string)null, (string)null ), parameters, 0);		
		} finally {
			// Non-result-set returns and nulls are ignored; exceptions from the execution go up to
			// the caller after this block runs.
			if (ret is EvdeFen.Sql.IResultSet) {
				((EvdeFen.Sql.IResultSet)ret).Close();
			}
		}
		
		return;
	}
	
	/// <summary>
	/// Creates a command-type-1 statement for the real data connection and runs it; a result that
	/// is not an IResultSet becomes null.
	/// </summary>
	private EvdeFen.Sql.IResultSet ExecuteDataAccessStatement(String query, EvdeFen.Sql.QueryParameterCollection parameters) {
		
		Object ret = (new ADOStatementFactory().Create(this._dataConnection, 1, query) as EvdeFenStatement).Execute(parameters);
		
		return ret as EvdeFen.Sql.IResultSet;
	}
					
	private EvdeFen.Sql.SqlTable CreateTable(String name) {
		return new EvdeFen.Sql.SqlTable(name);
	}
	
	/// <summary>
	/// Joins the non-empty parts, each wrapped in a fixed prefix and suffix. Parts that are null or
	/// empty are skipped, so {"a", null, "b"} and {null, "a", "b"} give the same key, and all-empty
	/// input gives an empty string.
	/// </summary>
	private static String BuildKey(String[] args) {
		ByteBuffer buf = new ByteBuffer();

		for ( int a = 0; a < args.Length; a++ ) {
			if ( !Utilities.IsNullOrEmpty( args[a] ) ) {
				buf.Append( MelmeTro.Formatters.toitalic.DecodeString(991545758, '×', 4) )
				   .Append( args[a] )
				   .Append( StringResolver.DecodeString(10L, null, 994157578, 7) );
			}
		}

		// The parts are collected in a ByteBuffer and returned as a string.
		return buf.ToString();
	}
	
	/// <summary>
	/// Being generated by the database wins over the read-only flag: such a column is reported as
	/// read-only even when the flag is false.
	/// </summary>
	private static bool IsColumnReadOnly(int c, ColumnCollection cols) {
		bool isReadonly = cols.GetIsReadonly(c);
		bool isDbGenerated = cols.GetIsDbGenerated(c);
		if (isDbGenerated) {
			return true;
		}
		return isReadonly;
	}
	
	/// <summary>
	/// Turns a table into name text through the shared builder, creating the builder on the first
	/// call.
	/// </summary>
	private static string BuildTableName(EvdeFen.Sql.SqlTable table) {
		if (SQLBUILDER == null) {
			SQLBUILDER = EvdeFen.Sql.SqlBuilder.CreateBuilder();
		}
		return SQLBUILDER.BuildTable(table);
	}
	
	/// <summary>
	/// Builds one column definition. A size of 0 leaves ColumnSize unset, while 200 becomes the
	/// string "200".
	/// </summary>
	private static EvdeFen.Sql.SqlColumnDefinition Col(string name, string dataType, bool isKey, int size) {
		EvdeFen.Sql.SqlColumnDefinition def = new EvdeFen.Sql.SqlColumnDefinition();
		def.ColumnName = name;
		def.DataType = dataType;
		def.IsKey = isKey;
		if (size != 0) {
			def.ColumnSize = size.ToString();
		}
		return def;
	}
	
	/// <summary>
	/// Binds the i-th definition to a value expression made of a fixed prefix followed by i, so
	/// three definitions get suffixes 0, 1 and 2. Each insert method here adds exactly one
	/// parameter per definition, in definition order.
	/// </summary>
	private static EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> BuildValueColumns(EvdeFen.Sql.SqlColumnDefinition[] defs) {
		EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> cols = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
		for (int c = 0; c < defs.Length; c++) {
			// The number is appended as decimal text: index 10 adds "10".
			EvdeFen.Sql.SqlExpression value = new EvdeFen.Sql.SqlValueExpression(ResponseParser.DecodeStringAlternate(3, 333518380, ',') + c);
			cols.Add(new EvdeFen.Sql.SqlGeneralColumn(defs[c].ColumnName, value));
		}
		return cols;
	}
	
	/// <summary>
	/// Builds INSERT text for the table and column list, with a new builder each call and a null
	/// dialect.
	/// </summary>
	private static string SQL_INSERT(EvdeFen.Sql.SqlTable table, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> cols) {
		EvdeFen.Sql.SqlInsertStatement stmt = new EvdeFen.Sql.SqlInsertStatement((EvdeFen.Sql.Dialect)null);
		stmt.SetTable( table );
		
		stmt.SetColumns( cols );
		
		EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
		
		builder.SetStatement( stmt );
		
		return builder.Build();
	}
	
	/// <summary>
	/// Maps type codes 1–17 to fixed names. Codes 4 and 14, code 13, and anything outside the range
	/// (0 or negative included) return defaultName.
	/// </summary>
	private static string GetTypeName(int dataType, string defaultName) {
		switch (dataType) {
			case 1:
				return MIMEPart.DecodeString(null, 8, '\u0018', 278969570);
			case 2:
				return StringResolver.DecodeString(15L, null, 994149547, 3);
			case 3:
				return DaemonDataSourceFactory.ResolveName('R', 3, 1485141611, typeof(MelmeTro.Formatters.from_unixtime));
			case 4:
				return defaultName;
			case 5:
				return ConnectionOption.DecodeString(4, 1116023043, 2);
			case 6:
				return ReturnValueCommand.DecodeTableEntry(1079457948, 16, 5, 1L);
			case 7:
				return nsoftware.IPWorks.ECertMgr.DecodeString(12, 1, 675252556);
			case 8:
				return DaemonDataSourceFactory.ResolveName('é', 0, 1485129237, typeof(OrderedOperator));
			case 9:
				return ResponseParser.DecodeStringAlternate(0, 333523687, 'Î');
			case 10:
				return ResponseParser.DecodeStringAlternate(0, 333521687, 'I');
			case 11:
				return ResponseParser.DecodeStringFromTable(2, 851954509, 'ç');
			case 12:
				return MIMEPart.DecodeString(null, 7, 'Z', 278967378);
			case 14:
				return defaultName;
			case 15:
				return MIMEPart.DecodeString(null, 4, 'H', 278969840);
			case 16:
				return MIMEPart.DecodeString(null, 0, '\u009E', 278969500);
			case 17:
				return DaemonDataSourceFactory.ResolveName('È', 2, 1485127726, typeof(VarianceFunction));
			// Any code without its own case falls through to the name given by the caller.
			default:
				return defaultName;
		}
	}
	
	/// <summary>
	/// Sets all static names and definitions once, before the first instance is used.
	/// </summary>
	static MetaQueryStatement()
	{
		// Called first, ahead of every name lookup below.
		QueryNormalizer2.RegisterResourceResolver();
		
		TABLE_TABLE = DaemonDataSourceFactory.ResolveName('=', 1, 1485122235, typeof(ParserOptions));
		COLUMN_TABLE = DaemonDataSourceFactory.ResolveName('m', 0, 1485122216, typeof(HeaderBytesItem));
		KEY_TABLE = DaemonDataSourceFactory.ResolveName('\u000B', 4, 1485122192, typeof(OpmlRssReader));
		KEY_COLUMN_TABLE = DaemonDataSourceFactory.ResolveName('E', 7, 1485122176, typeof(CipherDecryptor));
		STORED_PROC_TABLE = DaemonDataSourceFactory.ResolveName('ê', 8, 1485122272, typeof(BitReader2));
		STORED_PROC_PARAMS_TABLE = DaemonDataSourceFactory.ResolveName('î', 3, 1485122265, typeof(TypeAnchor1));
		FOREIGN_KEY_TABLE = DaemonDataSourceFactory.ResolveName('}', 3, 1485122878, typeof(TypeAnchor2));
		
		// Built only after all seven names are assigned. Created earlier, the array would hold
		// nulls, because later assignments do not update it.
		METAQUERY_TABLES = new string[] { TABLE_TABLE, COLUMN_TABLE, STORED_PROC_TABLE, STORED_PROC_PARAMS_TABLE, KEY_TABLE, KEY_COLUMN_TABLE, FOREIGN_KEY_TABLE };
		
		// Three definitions: the first is not part of the key, the other two are; all have size
		// 200.
		KEY_COLUMN_COLUMNS = new EvdeFen.Sql.SqlColumnDefinition[] {
			Col( MIMEPart.DecodeString(null, 4, 'Q', 278965936), ReturnValueCommand.DecodeTableEntry(1079459681, 25, 5, 8L), false, 200 ),
			Col( ResponseParser.DecodeStringAlternate(0, 333528371, '°'), ReturnValueCommand.DecodeTableEntry(1079459683, 26, 7, 2L), true, 200 ),
			Col( ResponseParser.DecodeStringFromTable(1, 851940642, '='), ReturnValueCommand.DecodeTableEntry(1079459687, 20, 3, 8L), true, 200 ) };
		
		KEY_COLUMNS = new EvdeFen.Sql.SqlColumnDefinition[] {
			Col( MIMEPart.DecodeString(null, 6, 'Û', 278965938), ReturnValueCommand.DecodeTableEntry(1079459683, 22, 7, 6L), true, 200 ),
			Col( MIMEPart.DecodeString(null, 3, 't', 278969628), ReturnValueCommand.DecodeTableEntry(1079459686, 0, 2, 9L), true, 200 ),
			Col( StringResolver.DecodeString(6L, null, 994173525, 7), ReturnValueCommand.DecodeTableEntry(1079459684, 2, 0, 3L), false, 200 ),
			Col( nsoftware.IPWorks.ECertMgr.DecodeString(3, 5, 675277769), ReturnValueCommand.DecodeTableEntry(1079459680, 2, 4, 10L), false, 40 ) };
		
		STORED_PROC_PARAMS_COLUMNS = new EvdeFen.Sql.SqlColumnDefinition[] {
			Col( MIMEPart.DecodeString(null, 8, '«', 278965948), ReturnValueCommand.DecodeTableEntry(1079459686, 27, 2, 7L), true, 200 ),
			Col( MIMEPart.DecodeString(null, 7, '1', 278972399), ReturnValueCommand.DecodeTableEntry(1079459692, 20, 8, 2L), false, 200 ),
			Col( ResponseParser.DecodeStringAlternate(4, 333521036, '¡'), ReturnValueCommand.DecodeTableEntry(1079459686, 31, 2, 10L), false, 200 ),
			Col( ReturnValueCommand.DecodeTableEntry(1079457062, 20, 0, 11L), ReturnValueCommand.DecodeTableEntry(1079459684, 10, 0, 1L), false, 200 ),
			Col( ReturnValueCommand.DecodeTableEntry(1079444148, 20, 0, 3L), ReturnValueCommand.DecodeTableEntry(1079459682, 20, 6, 10L), false, 200 ),
			Col( MelmeTro.Formatters.toitalic.DecodeString(991557226, '£', 7), ReturnValueCommand.DecodeTableEntry(1079459681, 30, 5, 11L), false, 200 ),
			Col( TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock12), 2, 1094172508), MelmeTro.Formatters.toitalic.DecodeString(991554926, '\u001B', 5), false, 200 ),
			Col( StringResolver.DecodeString(15L, null, 994153441, 5), ReturnValueCommand.DecodeTableEntry(1079459686, 20, 2, 3L), false, 10 ),
			Col( ReturnValueCommand.DecodeTableEntry(1079456145, 19, 4, 14L), ReturnValueCommand.DecodeTableEntry(1079459684, 5, 0, 1L), false, 200 ),
			Col( StringResolver.DecodeString(6L, null, 994153617, 0), MelmeTro.Formatters.toitalic.DecodeString(991554922, 'ì', 1), false, 200 ) };
		
		STORED_PROC_COLUMNS = new EvdeFen.Sql.SqlColumnDefinition[] {
			Col( MIMEPart.DecodeString(null, 4, 'y', 278965936), ReturnValueCommand.DecodeTableEntry(1079459682, 18, 6, 13L), true, 200 ),
			Col( ResponseParser.DecodeStringAlternate(0, 333521032, '\u000B'), ReturnValueCommand.DecodeTableEntry(1079459685, 26, 1, 1L), false, 200 ),
			Col( ReturnValueCommand.DecodeTableEntry(1079457061, 11, 3, 0L), ReturnValueCommand.DecodeTableEntry(1079459685, 24, 1, 5L), false, 200 ),
			Col( ReturnValueCommand.DecodeTableEntry(1079444150, 11, 2, 8L), ReturnValueCommand.DecodeTableEntry(1079459680, 20, 4, 7L), false, 200 ),
			Col( StringResolver.DecodeString(1L, null, 994153851, 3), ReturnValueCommand.DecodeTableEntry(1079459681, 14, 5, 12L), false, 200 ) };
		
		// Eleven definitions, one for each parameter AddColumnMetadata adds. Those with size 0 get
		// no ColumnSize.
		COLUMN_COLUMNS = new EvdeFen.Sql.SqlColumnDefinition[] {
			Col( MIMEPart.DecodeString(null, 0, '\u008E', 278965940), ReturnValueCommand.DecodeTableEntry(1079459680, 20, 4, 6L), true, 200 ),
			Col( MIMEPart.DecodeString(null, 4, '¬', 278972396), ReturnValueCommand.DecodeTableEntry(1079459680, 7, 4, 7L), false, 200 ),
			Col( ResponseParser.DecodeStringAlternate(3, 333521035, 'È'), ReturnValueCommand.DecodeTableEntry(1079459684, 17, 0, 13L), false, 200 ),
			Col( ReturnValueCommand.DecodeTableEntry(1079457061, 17, 3, 12L), ReturnValueCommand.DecodeTableEntry(1079459685, 18, 1, 11L), false, 200 ),
			Col( ResponseParser.DecodeStringFromTable(3, 851965935, 'Ð'), ReturnValueCommand.DecodeTableEntry(1079459683, 22, 7, 13L), false, 200 ),
			Col( TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.CriteriaExecutor.TypeAnchor), 5, 1094172507), MelmeTro.Formatters.toitalic.DecodeString(991554923, '\u0012', 0), false, 0 ),
			Col( ConnectionOption.DecodeString(15, 1116028868, 5), MelmeTro.Formatters.toitalic.DecodeString(991554920, 'D', 3), false, 0 ),
			Col( ReturnValueCommand.DecodeTableEntry(1079456157, 18, 8, 4L), ReturnValueCommand.DecodeTableEntry(1079459680, 0, 4, 13L), false, 200 ),
			Col( ConnectionOption.DecodeString(11, 1116031235, 3), MelmeTro.Formatters.toitalic.DecodeString(991554927, 'à', 4), false, 0 ),
			Col( DaemonDataSourceFactory.ResolveName('\u0091', 7, 1485132076, typeof(AesCipher.AesEncryptor)), MelmeTro.Formatters.toitalic.DecodeString(991554915, 'Å', 8), false, 0 ),
			Col( StringResolver.DecodeString(13L, null, 994153617, 0), MelmeTro.Formatters.toitalic.DecodeString(991554921, '\u0081', 2), false, 0 ) };
		
		// Five definitions with the first as key, matching the five values ExecuteTableInsert
		// binds.
		TABLE_COLUMNS = new EvdeFen.Sql.SqlColumnDefinition[] {
			Col( MIMEPart.DecodeString(null, 7, '\u0012', 278965939), ReturnValueCommand.DecodeTableEntry(1079459682, 23, 6, 11L), true, 200 ),
			Col( MIMEPart.DecodeString(null, 8, '\u008A', 278969623), ReturnValueCommand.DecodeTableEntry(1079459683, 12, 7, 6L), false, 200 ),
			Col( MelmeTro.Formatters.toitalic.DecodeString(991553383, 'Ø', 1), ReturnValueCommand.DecodeTableEntry(1079459687, 12, 3, 12L), false, 200 ),
			Col( ResponseParser.DecodeStringAlternate(5, 333521037, 'J'), ReturnValueCommand.DecodeTableEntry(1079459685, 2, 1, 12L), false, 200 ),
			Col( ReturnValueCommand.DecodeTableEntry(1079457060, 7, 2, 15L), ReturnValueCommand.DecodeTableEntry(1079459683, 29, 7, 15L), false, 200 ) };
		
		FOREIGN_KEY_COLUMNS = new EvdeFen.Sql.SqlColumnDefinition[] {
			Col( MIMEPart.DecodeString(null, 1, '[', 278965941), ReturnValueCommand.DecodeTableEntry(1079459682, 16, 6, 15L), true, 200 ),
			Col( nsoftware.IPWorks.ECertMgr.DecodeString(5, 1, 675276160), ReturnValueCommand.DecodeTableEntry(1079459680, 16, 4, 3L), true, 200 ),
			Col( StringResolver.DecodeString(13L, null, 994173913, 1), ReturnValueCommand.DecodeTableEntry(1079459681, 16, 5, 7L), false, 200 ),
			Col( ResponseParser.DecodeStringAlternate(8, 333528379, '÷'), ReturnValueCommand.DecodeTableEntry(1079459686, 12, 2, 0L), false, 200 ),
			Col( TDS.Core.TDS_Token.DecodeCachedString(typeof(NormalizingQueryVisitor), 3, 1094172509), MelmeTro.Formatters.toitalic.DecodeString(991554925, 'L', 6), false, 200 ) };
	}
}
}
