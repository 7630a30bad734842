/*
 * Provides a base for query statements that choose, at prepare time, whether a query runs directly
 * or against a local cache. OnPrepare fixes State once, from the query and a boolean connection
 * property, normalizes select-column formula aliases, and calls the base prepare unless the
 * connection is in passthrough mode. ExecuteQuery then returns an empty result for schema-only or
 * always-empty cases, or a built result for one fixed table name. When State is not 2 it returns
 * the subclass's CreateResultSet; when State is 2 it replicates the source tables, rewrites column
 * references to cache names and runs the rewritten query on the cache data context.
 */
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System;
using System.Data;
using System.Data.Common;

namespace DataAccess
{
    abstract class QueryStatementBase : EvdeFenStatement
    {
        protected QueryStatementBase()
        {

        }

        /// <summary>
        /// 0 means undecided; OnPrepare assigns 1 (direct) or 2 (cache) only while it is still 0,
        /// so a nonzero value set earlier through SetPosition survives prepare.
        /// </summary>
        protected internal int State = 0;

        /// <summary>
        /// ExecuteQuery calls this for schema-only queries that reach the final branch and whenever
        /// State is not 2.
        /// </summary>
        protected internal abstract IResultSet CreateResultSet();

        /// <summary>
        /// Writes State directly; calling SetPosition(1) before prepare keeps the statement off the
        /// cache path even when the cache property is true.
        /// </summary>
        public void SetPosition(int a)
        {
            this.State = a;
        }

        protected internal override void OnVerifyConnectionPresentAndOpen()
        {
            // Connection checks run only when bit 2 of the accessibility flags is set, e.g. 3 & 2
            // = 2 checks, while 1 & 2 = 0 returns without checking.
            bool isRetrieval = (this.GetAccessibility() & 2) > 0;

            if (isRetrieval)
            {
                // A missing connection and a closed connection raise different exception codes.
                if (_dataConnection == null)
                {
                    throw ExceptionHelper.CreateException(0xF0);
                }

                if (_dataConnection.IsOpen())
                {
                    return;
                }

                throw ExceptionHelper.CreateException(0xC9);
            }
        }

        protected internal override void OnPrepare()
        {
            if (State == 0)
            {
                // The cache path needs both GetGetDeleted to return null and the boolean property
                // to be true; an absent property reads as false, giving State 1.
                bool useCache = _query.GetGetDeleted() == null && _dataConnection.GetConnectionPropertyAsBoolean(ResponseParser.Encode(8, 333523342, 'Å'), false);
                if (useCache)
                {
                    State = 2;
                }
                else
                {
                    State = 1;
                }
            }

            // Both the select clause and its column list must be non-null before alias
            // normalization runs.
            if (_query.GetSelect() != null && _query.GetSelect().GetColumns() != null)
            {
                SqlNormalization.NormalizeFormulaAlias(_query.GetSelect().GetColumns());
            }

            // In passthrough mode only the base prepare is skipped; State and alias normalization
            // are already done by this point.
            if (_dataConnection.GetQueryPassthrough())
                return;

            base.OnPrepare();
        }

        protected internal override IResultSet ExecuteQuery()
        {
            bool isSchemaOnly = CCmdBehavior.IsSchemaOnly(this._behavior);

            // An empty row list is paired with the statement from ParseQuery, so the caller
            // receives the column layout without the query running.
            if (isSchemaOnly && !ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportSchemaOnlyQuery, false))
            {
                return new QueryResultSet(new JavaArrayList<MIRORELItem>(), ParseQuery().GetStatement(), _dataConnection, this);
            }

            if (_alwaysEmptyResult)
            {
                return new QueryResultSet(new JavaArrayList<MIRORELItem>(), ParseQuery().GetStatement(), _dataConnection, this);
            }

            if (!_dataConnection.GetQueryPassthrough() && !ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportNoTableQuery, false))
            {
                // Outside passthrough, and only when the provider lacks native no-table support, a
                // select whose table name matches a fixed name gets its result from
                // FuncAliasContext instead of a table read.
                if (_query.GetSelect() != null && SmpSessionTable.KeysEqual<string, string>(_query.GetSelect().GetTableName(), ResponseParser.Encode(1, 333513043, 'Ø'), 'ύ', 'Σ'))
                {
                    FuncAliasContext aliasFunctionContext = new FuncAliasContext(_dataConnection, null);
                    return (IResultSet)aliasFunctionContext.BuildNonTableResult(_query);
                }
            }

            // Schema-only queries reach this point only when the provider supports them, and they
            // always use the subclass result rather than the cache.
            if (isSchemaOnly || State != 2)
            {
                return CreateResultSet();
            }

            // The source tables are replicated into the cache before the cached query runs, so the
            // cache holds the tables the rewritten query reads.
            SqlCollection<SqlTable> sourceTableAll = new SqlCollection<SqlTable>(SqlUtilities.GetSourceTables(_query.GetStatement()));
            this.ReplicateSourceTables(sourceTableAll);

            App.Messaging.CachedQueryExecutor cacheQuery = new App.Messaging.CachedQueryExecutor();
            SqlParser cacheParser = SqlParser.Parse(_query.GetOriginal());
            // The cache options give the column-name length limit and vowel setting used when
            // naming cache columns below.
            CacheOptions cacheOptions = CacheOptions.Create(_dataConnection.CreateConnectionString(false), null, null);

            int sourceTableCount = sourceTableAll.Size();
            JavaHashtable<string, string> aliasMapping = new JavaHashtable<string, string>();
            ColumnFilterModifier2 concatAndExp = new ColumnFilterModifier2();

            // For each column of each source table, this computes a cache column name, stores it
            // under a lower-case qualified key, and registers a qualified filter and an aliased
            // filter for the rewrite.
            for (int i = 0; i < sourceTableCount; i++)
            {
                SqlTable sourceTable0 = (SqlTable)sourceTableAll.Get(i);
                object resultColumnsObj = ADOUtil.GetColumnCollection((IDataConnection)this._dataConnection, sourceTable0.GetCatalog(), sourceTable0.GetSchema(), sourceTable0.GetName());

                ColumnCollection resultColumns = (ColumnCollection)resultColumnsObj;

                int resultColumnCount = resultColumns.GetCount();

                for (int j = 0; j < resultColumnCount; j++)
                {
                    object ci = resultColumns.GetItem(j);

                    // The name is shaped by ColumnNameMaxSize and receives the negated
                    // ColumnNameIncludeVowels flag, together with the mapping built so far.
                    var normalizedColumnName = ColumnNameNormalizer.TrimIdentityName(aliasMapping, sourceTable0, ((ColumnInfo)ci).GetColumnName(), cacheOptions.ColumnNameMaxSize, !cacheOptions.ColumnNameIncludeVowels);

                    // The key joins the table's full name, a separator string, the column name and
                    // a trailing string.
                    string literalTableNameString = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(sourceTable0.GetFullName(), MelmeTro.Formatters.toitalic.Ⴃ(991545756, '9', 6), ((ColumnInfo)ci).GetColumnName(), StringResolver.DecodeString(9L, null, 994157583, 2), 'J', 'V');

                    string lowerCaseLit = Utilities.ToLower(literalTableNameString);

                    aliasMapping.Put(lowerCaseLit, normalizedColumnName);

                    SqlTable sqlTable = sourceTable0;
                    concatAndExp.AddQualifiedFilter(sqlTable.GetCatalog(), sqlTable.GetSchema(), sqlTable.GetName(), ((ColumnInfo)ci).GetColumnName());

                    SqlTable sqlTable2 = sourceTable0;
                    concatAndExp.AddAliasedFilter(sqlTable2.GetCatalog(), sqlTable2.GetSchema(), sqlTable2.GetName(), ((ColumnInfo)ci).GetColumnName(), normalizedColumnName);
                }
            }

            // Update parser statement
            concatAndExp.Modify(cacheParser);

            // This catalog modifier, with flags 1, runs after the column rewrite on the same
            // parser.
            SqlCatalogModifier skipSubqueryAndExp = new SqlCatalogModifier();
            skipSubqueryAndExp.SetFlags(1);
            skipSubqueryAndExp.Modify(cacheParser);

            // Init must come before SetDataAccess points the executor at the cache data context;
            // the command's own parameters are then passed to Execute.
            cacheQuery.Init(_dataConnection, cacheParser, 1);
            cacheQuery.SetDataAccess(_dataConnection.GetCacheDataContext(false));

            IResultSet cacheResult = (IResultSet)cacheQuery.Execute(_commandParameters);
            // The cache rows are wrapped with a statement from ParseStatement, whose columns get
            // metadata resolved against the source connection.
            SqlParser resolvedQuery = this.ParseStatement(StringResolver.DecodeString(7L, null, 994154379, 1));

            return new ColumnIdentifierResultSet(cacheResult, resolvedQuery.GetStatement(), _dataConnection);
        }

        public override void Normalize(SqlParser stmt)
        {
            base.Normalize(stmt);
        }

        /// <summary>
        /// Builds a replicate statement naming the given tables and executes it with an empty
        /// parameter collection.
        /// </summary>
        private void ReplicateSourceTables(SqlCollection<SqlTable> sourceTableAll)
        {
            SqlBuilder builder = SqlBuilder.CreateBuilder();
            SqlCacheStatement cacheStatement = (SqlCacheStatement)new SqlReplicateStatement((Dialect)null);
            ((SqlReplicateStatement)cacheStatement).SetIncludedTables(sourceTableAll);
            builder.SetStatement(cacheStatement);
            ReplicateStatement cacheStatementQuery = new ReplicateStatement(false);
            cacheStatementQuery.SetDataConnection(_dataConnection);
            cacheStatementQuery.SetQuery(SqlParser.Parse(builder.Build()));
            cacheStatementQuery.SetCommandType(1);
            cacheStatementQuery.Initialize();
            // Reads an integer connection property, defaulting to 600 when it is absent.
            cacheStatementQuery.MinimumAge = _dataConnection.GetConnectionPropertyAsInt(MelmeTro.Formatters.toitalic.Ⴃ(991528806, 'è', 3), 600);
            // Cache provider and cache connection fall back to the parsed connection string only
            // when Options exists and the value is null or empty.
            if (cacheStatementQuery.Options != null)
            {
                if (Utilities.IsNullOrEmpty(cacheStatementQuery.Options.CacheProvider))
                {
                    cacheStatementQuery.Options.CacheProvider = _dataConnection.ParseConnectionString().CacheProvider;
                }
            }

            if (cacheStatementQuery.Options != null)
            {
                if (Utilities.IsNullOrEmpty(cacheStatementQuery.Options.CacheConnection))
                {
                    cacheStatementQuery.Options.CacheConnection = _dataConnection.ParseConnectionString().CacheConnection;
                }
            }

            cacheStatementQuery.Execute(new QueryParameterCollection());
        }

        /// <summary>
        /// A null argument reaches the formula resolver's SetSourceResolvesFunctions.
        /// </summary>
        protected internal SqlParser ParseQuery()
        {
            return ParseStatement(null);
        }

        /// <summary>
        /// Prepares schemas, expands a SELECT * into a new parser, and attaches column metadata
        /// when the first column lacks it; the check reads _query's columns from before expansion,
        /// while the metadata visitor walks the expanded statement.
        /// </summary>
        protected internal SqlParser ParseStatement(string a)
        {
            PrepareSchemas();

            var streamingResultSet = _query;

            SqlCollection<SqlColumn> itemColumns = (SqlCollection<SqlColumn>)streamingResultSet.GetStatement().GetColumns();

            if (_query.GetSelect() != null && _query.GetSelect().IsAsteriskQuery())
            {
                streamingResultSet = AsteriskResolver.ExpandAsterisk(_query, this);
            }

            if (itemColumns.Size() > 0 && itemColumns.Get(0).GetMetadata() == null)
            {
                // When _table is not a SqlTable, a table with a fixed name stands in, and metadata
                // is resolved only if that table has a name.
                SqlTable fromTable = this._table as SqlTable;
                if (fromTable == null)
                {
                    fromTable = new SqlTable(ResponseParser.Encode(2, 333513040, '\u009A'));
                }

                if (fromTable.GetName() != null)
                {
                    FormulaResolverImpl formulaResolver = new FormulaResolverImpl(_dataConnection);
                    formulaResolver.SetSourceResolvesFunctions(a);

                    formulaResolver.Prepare(_query, _preparedSchemas);

                    MetadataSchemaMgr mgr = new MetadataSchemaMgr(this._dataConnection, formulaResolver, fromTable.GetCatalog(), fromTable.GetSchema(), fromTable.GetName(), this._preparedSchemas);
                    streamingResultSet.GetStatement().Accept(mgr);
                }
            }

            return streamingResultSet as SqlParser;
        }

        /// <summary>
        /// Returns the event's command only when check XOR key minus 80 is zero, e.g. key 1 and
        /// check 81 give 81 ^ 1 = 80; otherwise it returns null.
        /// </summary>
        internal static IDbCommand GetCommand<T0>(T0 args, short key, char check) where T0 : RowUpdatingEventArgs
        {
            if (((check ^ key) - 80) == 0)
            {
                return args.Command as IDbCommand;
            }

            return null;
        }

        /// <summary>
        /// Holds a SingleInstanceLock owner together with a reader-writer lock; it has fields only.
        /// </summary>
        internal sealed class LockHolder
        {
            internal SingleInstanceLock Owner;
            internal System.Threading.ReaderWriterLockSlim Lock;
            internal LockHolder() { }
        }

        /// <summary>
        /// A field-only container of connection settings with no behavior of its own.
        /// </summary>
        internal sealed class ConnectionOptions
        {
            internal FileTransfer Profile;
            internal bool UseCache;
            internal bool UseQueue;
            internal bool EnableLog;
            internal bool EnableTrace;
            internal bool ReadOnly;
            internal bool Verbose;
            internal UriParts Section;
            internal string Name;
            internal string Title;
            internal string Host;
            internal string Database;
            internal string[] Tags;
            internal ItemList Columns;
            internal ItemList Filters;
            internal System.Collections.Hashtable Properties;
            internal TextBuffer PrimaryCache;
            internal string Schema;
            internal string Catalog;
            internal TextBuffer SecondaryCache;
            internal TextBuffer BackupCache;
            internal string Password;
            internal int Timeout;
            internal int RetryCount;
            internal bool IsSecure;
            internal bool IsCompressed;

            internal nsoftware.core.IXmppEvents Events;

            internal string User;
            internal string Domain;
            internal string Token;
            internal ByteStream Options;

            internal bool IsDirty;
            internal ItemList Sequence;
            internal int Version;
            internal string Comment;
            internal int Priority;
            internal ConnectionOptions() { }
        }
    }
}
