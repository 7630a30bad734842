/*
 * Runs statements against a cache database instead of the source. SELECTs go through
 * ExecuteSelect: wildcards are expanded from the cached table columns, functions the resolver
 * reports as server-side are pushed down, column names are normalized, the schema is rewritten to
 * the configured cache schema, and the result is wrapped in a CachedResultSet together with a
 * select statement rebuilt from the result metadata. Other statements run directly. A data access
 * set through SetDataAccess is shared and left open; otherwise ApplyDefaults opens a private one
 * that Reset disconnects.
 */
using EvdeFen.Sql;

namespace App.Messaging {
	using System;

	using static EvdeFen.Sql.SqlUtilities;

	internal class CachedQueryExecutor : StatementBase {
		/// <summary>
		/// Functions named here are reported as not server-side, so they stay formulas in the
		/// rebuilt statement and are evaluated through JsonFormulaRegistry; matching ignores case.
		/// </summary>
		private static readonly string[] JsonFunctions = new string[] { "JSON_EXTRACT", "JSON_AVG", "JSON_COUNT", "JSON_MAX", "JSON_MIN", "JSON_SUM" };

		internal sealed class JsonFunctionResolver : IFunctionResolver {
			/// <summary>
			/// Only IsServerSideFunction has behaviour; resolving returns null and registration
			/// does nothing.
			/// </summary>
			public IFunction ResolveFunction(SqlFormulaColumn oFormula) {
				return null;
			}

			public IFunction GetRegisteredFunction(string catalog, int functionClass) {
				return null;
			}

			public void Register(IFunction function) {
			}

			public bool IsServerSideFunction(string catalog, SqlFormulaColumn oFormula) {
				for (int i = 0; i < JsonFunctions.Length; i++) {
					if (StringUtil.EqualsIgnoreCase(oFormula.GetColumnName(), JsonFunctions[i])) {
						return false;
					}
				}
				return true;
			}

			public JsonFunctionResolver() {
			}

		}

		internal static readonly IFunctionResolver functionResolver = new JsonFunctionResolver();

		private ConnectionOptions2 options;

		/// <summary>
		/// Private data access, opened by ApplyDefaults only when no shared one was set, and
		/// disconnected by this class in Reset.
		/// </summary>
		private IDataAccess ownDataAccess;
		private IDataAccess sharedDataAccess;

		private SqlParser resolvedQuery;

		public CachedQueryExecutor() {
		}

		/*
	 * Set a new JSON cache accesses
	 */
		public void SetDataAccess(IDataAccess access) {
			sharedDataAccess = access;
		}

		public override void Reset() {
			if (ownDataAccess != null) {
				ownDataAccess.Disconnect();
			}
			ownDataAccess = null;
			base.Reset();
		}


		/// <summary>
		/// Lower-cased table name mapped to its cached columns; built once and then reused.
		/// </summary>
		private KeyValueMap<string, ColumnInfoCollection> columnMap;

		/// <summary>
		/// Catalog and schema missing from the query fall back to the cachecatalog and cacheschema
		/// connection properties; tables for which the cache reports no columns are left out of the
		/// map.
		/// </summary>
		protected internal override KeyValueMap<string, ColumnInfoCollection> GetColumnMap() {
			if (columnMap == null) {
				KeyValueMap<string, ColumnInfoCollection> map = new KeyValueMap<string, ColumnInfoCollection>();
				SqlTable[] table = SqlUtilities.GetSourceTables(Query.GetStatement());
				foreach (SqlTable tbl in table) {
					string catalog = tbl.GetCatalog();
					string schema = tbl.GetSchema();
					string name = tbl.GetName();

					if (catalog == null) {
						catalog = Connection.GetConnectionProperty("cachecatalog");
					}
					if (schema == null) {
						schema = Connection.GetConnectionProperty("cacheschema");
					}

					ColumnInfo[] columns = GetActiveDataAccess().GetColumns(catalog, schema, name);
					if (columns != null && columns.Length > 0) {
						map.Put(tbl.GetName().ToLower(), new ColumnInfoCollection(columns));
					}
				}

				columnMap = map;
			}
			return columnMap;
		}



		/// <summary>
		/// Rejects a null query, and a SELECT whose parsed statement is null, before execution
		/// starts.
		/// </summary>
		protected internal override void OnPrepare() {
			if (Query == null) {
				throw ErrorFactory2.Create("ExecutionException", "Invalid query [{0}].", "<NULL>");
			}

			if (Query.GetStatementType() == StatementType.SELECT) {
				if (Query.GetStatement() == null) {
					throw ErrorFactory2.Create("ExecutionException", "Invalid query [{0}].", Query.GetOriginal());
				}
			}
		}

		protected internal override void ApplyDefaults() {
			options = Connection.ParseConnectionString();

			/*
			 * If CacheConnection and CacheLocation are not supplied by user we also create additional
			 * connection then we take care of closing connection, if CacheConnection and CacheLocation
			 * supplied, then don't close the connection, because at same time we use the supplied connection
			 * some one else also might be use the same connection object
			 */
			if (sharedDataAccess == null && ownDataAccess == null) {
				ownDataAccess = Connection.GetDataAccessFor(true);
				ownDataAccess.Connect();
			}
		}

		/*
	 * Execute Schema SQLite statement
	 */
		protected internal override IResultSet ExecuteCore() {
			// Only a parsed SqlSelectStatement takes the rewrite path; anything else is sent to
			// the cache as written.
			if (Query.GetSelect() is SqlSelectStatement) {
				return ExecuteSelect();
			} else {
				return ExecuteDirect();
			}
		}

		/*
		 * Execute the SQLite statement
		 */
		private IResultSet ExecuteDirect() {
			return GetActiveDataAccess().ExecuteQuery(new SQLQuery(Query, CommandType, null, null), Parameters, Behavior);
		}

		// Execute the SQLite Select statement
		private IResultSet ExecuteSelect() {
			// An empty map means no source table has columns in the cache, so the query cannot be
			// resolved.
			GetColumnMap();
			if (columnMap == null || columnMap.GetCount() == 0) {
				throw ErrorFactory2.Create("ExecutionException", "Unable to get schema.");
			}

			// resolve wildcards against the cached schema
			resolvedQuery = SqlWildcardResolver.ResolveParser(Query, columnMap, null);

			// push the supported functions down to the cache
			SqlParser sql = ApplyFormulaPushdown(resolvedQuery, functionResolver);

			// normalize column names
			sql = NormalizeColumnNames(sql, options.ColumnNameMaxSize, options.ColumnNameIncludeVowels);

			sql = RewriteSchema(sql, Connection.GetConnectionProperty("cacheschema"));

			// The statement is rebuilt from resolvedQuery, taken before pushdown, normalization
			// and schema rewrite, so its columns follow the resolved query rather than the names
			// sent to the cache.
			IResultSet rs = GetActiveDataAccess().ExecuteQuery(new SQLQuery(sql, 1, null, null), Parameters, Behavior);

			// for in-memory sqlite, we need to recreate SqlSelectStatement for performance
			SqlStatement ss = RebuildSelectStatement((SqlSelectStatement) this.resolvedQuery.GetStatement(), rs.GetMetadata());

			return new CachedResultSet(rs, ss, Connection);
		}

		// recreate SqlSelectStatement for in-memory sqlite
		private SqlStatement RebuildSelectStatement(SqlSelectStatement select, ColumnInfo[] meta) {
			// The result has to carry exactly one column per select column; a mismatch throws.
			if (meta != null && select != null && select.GetColumns() != null && meta.Length != select.GetColumns().Size()) {
				throw ErrorFactory2.Create("ExecutionException", "Invalid query [{0}].", Query.GetOriginal());
			}

			SqlSelectStatement ss = new SqlSelectStatement(null);
			ss.SetTables(select.GetTables());

			ss.SetColumns(new SqlCollection<SqlColumn>());

			SqlCollection<SqlColumn> columns = select.GetColumns();
			SqlCollection<SqlColumn> ncolumns = ss.GetColumns();

			for (int i = 0, n = select.GetColumns().Size(); i < n; i++) {
				ColumnInfo info = meta[i];
				SqlColumn column = columns.Get(i);

				// General columns keep their name and alias, but their table is replaced by the
				// statement's resolved table name.
				if (column is SqlGeneralColumn) {
					SqlTable table = ((SqlGeneralColumn) column).GetTable();
					SqlTable newTable = table;
					if (table != null) {
						string name = select.GetResolvedTableName(table.GetName());
						newTable = new SqlTable(table.GetCatalog(), table.GetSchema(), name, name);
					}
					column = new SqlGeneralColumn(newTable, column.GetColumnName(), column.GetAlias());

				} else if (column is SqlConstantColumn || column is SqlOperationColumn) {
					column = new SqlGeneralColumn(null, info.GetColumnName(), info.GetColumnAlias());
				} else if (column is SqlSubQueryColumn) {
					// Subqueries reduce to a column known only by its result alias.
					column = new SqlGeneralColumn(info.GetColumnAlias());
				} else if (column is SqlFormulaColumn) {
					// Server-side formulas become plain columns; JSON formulas stay formulas, and
					// their first parameter, which has to be a general column, gets its table
					// replaced by the resolved table name.
					if (functionResolver.IsServerSideFunction(null, (SqlFormulaColumn) column)) {
						column = new SqlGeneralColumn(null, info.GetColumnName(), info.GetColumnAlias());
					} else {
						SqlCollection<SqlExpression> parameters = ((SqlFormulaColumn) column).GetParameters();
						if (parameters.Size() > 0) {
							SqlGeneralColumn p = (SqlGeneralColumn) parameters.Get(0);
							string catalog = null;
							string schema = null;
							string tableName = null;

							SqlTable table = p.GetTable();
							if (table != null) {
								catalog = table.GetCatalog();
								schema = table.GetSchema();
								tableName = select.GetResolvedTableName(table.GetName());
							}
							parameters.Set(0, new SqlGeneralColumn(new SqlTable(catalog, schema, tableName), p.GetColumnName(), p.GetAlias()));
						}
					}
				}
				ncolumns.Add(column);
			}

			SqlMetadataVisitor pc = null;
			// Second pass attaches metadata: formula columns go through one SqlMetadataVisitor,
			// created at the first formula and primed with the whole statement and its JSON
			// formula evaluators; every other column gets metadata built from the result column at
			// the same position.
			for (int i = 0, n = ncolumns.Size(); i < n; i++) {
				ColumnInfo info = meta[i];
				SqlColumn column = ncolumns.Get(i);

				if (column is SqlFormulaColumn) {
					if (pc == null) {
						JsonFormulaRegistry qslf = new JsonFormulaRegistry(Connection);
						qslf.RegisterJsonFormulas(ss);
						pc = new SqlMetadataVisitor(Connection, (IFormulaFactory) qslf, null, null, null, null);
						pc.Visit(ss);
					}
					pc.Visit(column);
				} else {
					column.SetMetadata(new SqlColumnMeta(MetaInfo.CreateFrom(info.GetOrdinal(), info.GetTableName(), info.GetTableAlias(), column.GetColumnName(), column.GetAlias(), info)));
				}
			}

			return ss;
		}

		/// <summary>
		/// Maps each JSON formula column's lower-cased alias to a FormulaEvaluator, so the metadata
		/// visitor can look formulas up by name.
		/// </summary>
		internal sealed class JsonFormulaRegistry : IFormulaFactory {
			//INSTANCE VARIABLES

			private ConnectionBase connection;
			private KeyValueMap<string, IFormula> formulas;

			//CONSTRUCTORS

			public JsonFormulaRegistry(ConnectionBase aConn) {
				connection = aConn;
				formulas = new KeyValueMap<string, IFormula>();
			}


			//METHODS


			public void RegisterJsonFormulas(SqlSelectStatement s) {
				// Cleared first, so the map reflects only the statement passed in.
				formulas.Clear();

				SqlCollection<SqlColumn> columns = s.GetColumns();
				for (int i = 0, size = columns.Size(); i < size; i++) {
					if (columns.Get(i) is SqlFormulaColumn) {
						SqlFormulaColumn aFormulas = (SqlFormulaColumn) columns.Get(i);
						string name = aFormulas.GetColumnName();
						for (int j = 0; j < JsonFunctions.Length; j++) {
							if (StringUtil.EqualsIgnoreCase(name, JsonFunctions[j])) {
								string alias = StringUtil.ToLower(aFormulas.GetAlias());
								FormulaEvaluator fx = FormulaEvaluator.Create(connection, s, aFormulas, s.GetTableName(), null, null);
								formulas.Put(alias, fx);
							}
						}
					}
				}
			}

			/// <summary>
			/// The name is lower-cased before lookup, so "Total" and "TOTAL" find the same formula;
			/// unknown names give null.
			/// </summary>
			public IFormula CreateFormula(string aName) {
				string alias = StringUtil.ToLower(aName);

				if (formulas.ContainsKey(alias)) {
					return formulas.Get(alias);
				}

				return null;
			}

			public SqlValue CreateValue(string aName) {
				return null;
			}
		}

		/// <summary>
		/// After base processing, the statement and result are handed to the connection's metadata
		/// loader along with the resolved table.
		/// </summary>
		protected internal override IResultSet ProcessResult(IResultSet rs) {
			rs = base.ProcessResult(rs);
			Connection.GetMetadataLoader().SetStatement(GetResolvedTable(), Query, rs);
			return rs;
		}

		/// <summary>
		/// A shared data access wins over the private one; with none shared and before
		/// ApplyDefaults, this returns null.
		/// </summary>
		private IDataAccess GetActiveDataAccess() {
			if (sharedDataAccess != null) {
				return sharedDataAccess;
			}
			return ownDataAccess;
		}

		/// <summary>
		/// Each rewrite helper modifies a clone of the parser it receives rather than that parser
		/// itself.
		/// </summary>
		private static SqlParser ApplyFormulaPushdown(SqlParser parser, IFunctionResolver rt) {
			parser = (SqlParser) parser.Clone();

			FormulaPushdownModifier bsr = new FormulaPushdownModifier(rt, parser);
			bsr.Modify(parser);
			return parser;
		}

		private static SqlParser NormalizeColumnNames(SqlParser parser, int offset, bool all) {
			// Skipped when no maximum length is set and vowels are kept, e.g. ColumnNameMaxSize 0
			// with ColumnNameIncludeVowels true returns the parser unchanged; otherwise names are
			// limited to the maximum length and vowels are stripped when not included.
			if (offset > 0 || !all) {
				parser = (SqlParser) parser.Clone();

				ColumnNameNormalizer rsq = new ColumnNameNormalizer();
				rsq.SetMaxLength(offset);
				rsq.SetStripVowels(!all);

				rsq.Modify(parser);
			}

			return parser;
		}

		private static SqlParser RewriteSchema(SqlParser parser, string schema) {
			// A null or empty cache schema leaves table names as they are.
			if (!StringUtil.IsNullOrEmpty(schema)) {
				parser = (SqlParser) parser.Clone();

				TableNameRewriter qsa = new TableNameRewriter();
				qsa.SetFlags(7);
				qsa.SetCatalog(null);
				qsa.SetSchema(schema);

				qsa.Modify(parser);
			}

			return parser;
		}

	}
}
