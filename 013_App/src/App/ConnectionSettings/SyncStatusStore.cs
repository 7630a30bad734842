/*
 * Create decides which database holds the status table and derives the keys that identify the
 * source and destination connections. LoadStatus reads the matching rows into an in-memory list,
 * which callers walk with MoveNext and the Get methods. SaveStatus updates the matching row, or
 * inserts one when none matches. Each load or save opens a data access and closes it afterwards,
 * unless it is the connection's shared one. The table layout is discovered or created once and
 * then cached; whether it has a Source column decides between key-based matching and the older
 * TableName-based matching.
 */
using System;
using System.Data;
using EvdeFen.Sql;
using System.Transactions;
using System.IO;
namespace App.ConnectionSettings
{
    /// <summary>
    /// Reads and writes one status row per query and connection pair in EVDEFEN_SYNC_STATUS.
    /// Access to the table is serialized through a lock shared by all instances, so concurrent
    /// replications do not interleave their check-then-insert sequences.
    /// </summary>
    internal sealed class SyncStatusStore {
        /// <summary>
        /// When this is set, status work runs on the connection's own data access and stays
        /// connected. When it is null, providerName and connectionString are used to load and
        /// connect a separate data access for every load or save.
        /// </summary>
        private IDataAccess sharedDataAccess;
        private string providerName;
        private string connectionString;
        private IDataConnection connection;
        private ItemList<SyncStatusRow> rows;
        /// <summary>
        /// Index of the current row in rows. It is -1 until the first successful MoveNext and is
        /// reset to -1 by each LoadStatus.
        /// </summary>
        private int position;
        /// <summary>
        /// Connection keys used both as row filters and as stored values. They are null when no key
        /// properties apply or the connection string can't be parsed, and a null key's filter is
        /// then left out; destinationKey is also null unless caching is enabled.
        /// </summary>
        private string sourceKey;
        private string destinationKey;
        private SqlTable statusTable;
        /// <summary>
        /// Columns of the status table once it has been found or created. Null means not yet known,
        /// and HasColumn then returns false for every name.
        /// </summary>
        private TableDescriptor statusColumns = null;
        private static object syncLock = new object();
        private SyncStatusStore() {
            position = -1;
        }
        /// <summary>
        /// The status table's location depends on the status options compared with the cache
        /// options. The branches below pick either the shared data access or a provider and
        /// connection string to open separately.
        /// </summary>
        public static SyncStatusStore Create(DataConnectionBase connection, ReplicateOptions options) {
            SyncStatusStore store = new SyncStatusStore();
            store.connection = connection;
            IDataAccess dataAccess = connection.GetDataAccess(false);
            // With no status options given, the connection's data access is reused if it can
            // insert, update, delete and create tables. Otherwise a SQLite file next to the
            // connection settings is used.
            if (StringHelper.IsNullOrEmpty(options.StatusProviderName) && StringHelper.IsNullOrEmpty(options.StatusConnectionString)) {
                if (SupportsStatusTable(dataAccess)) {
                    store.sharedDataAccess = dataAccess;
                } else {
                    store.providerName = "Community.CsharpSqlite.SQLiteClient.SqliteConnection";
                    store.connectionString = GetDefaultStatusConnectionString(connection);
                }
            } else if (StringHelper.EqualsIgnoreCase(options.StatusProviderName, options.CacheProviderName) && StringHelper.EqualsIgnoreCase(options.StatusConnectionString, options.CacheConnectionString)) {
                if (dataAccess.GetDbOption().AllowMultipleConnections) {
                    store.providerName = options.StatusProviderName;
                    store.connectionString = options.StatusConnectionString;
                } else {
                    store.sharedDataAccess = dataAccess;
                }
            } else {
                // When the status options differ from the cache options, each empty status value
                // falls back to its cache counterpart. For example, if only a status connection
                // string is given, the cache provider is used with that string.
                if (StringHelper.IsNullOrEmpty(options.StatusProviderName)) {
                    store.providerName = options.CacheProviderName;
                } else {
                    store.providerName = options.StatusProviderName;
                }
                if (StringHelper.IsNullOrEmpty(options.StatusConnectionString)) {
                    store.connectionString = options.CacheConnectionString;
                } else {
                    store.connectionString = options.StatusConnectionString;
                }
            }
            // The source key keeps only the globally configured key properties of the connection's
            // built connection string.
            string[] keyProperties = DataAccessFactory.OptionBuilder.GetConfigAsStringArray(DbOptions.KeyProperties);
            string sourceConnectionString = connection.BuildConnectionString(true, false);
            store.sourceKey = BuildConnectionKey(keyProperties, sourceConnectionString, connection.GetLogger());
            // A destination key exists only for a caching data access whose cache is enabled. Its
            // key properties come from that database's sys_sqlinfo table rather than from the
            // global option.
            if (dataAccess is CachingDataAccess && ((CachingDataAccess)dataAccess).GetCacheOptions().Enabled) {
                string[] destinationKeyProperties = GetKeyProperties(dataAccess, connection.GetLogger());
                string destinationConnectionString = options.CacheConnectionString;
                store.destinationKey = BuildConnectionKey(destinationKeyProperties, destinationConnectionString, connection.GetLogger());
            }
            // The catalog is always null. An empty cacheschema property is turned into null, so
            // the table name is not qualified by a schema.
            string catalog = null;
            string schema = connection.GetConnectionProperty("cacheschema");
            if (StringHelper.IsNullOrEmpty(schema)) {
                schema = null;
            }
            store.statusTable = new SqlTable(catalog, schema, "EVDEFEN_SYNC_STATUS");
            return store;
        }
        /// <summary>
        /// Replaces the row list with the rows that match this query and the connection keys. The
        /// list is reset before taking the lock, so a failed or skipped load leaves it empty and
        /// MoveNext returns false. Errors are logged and swallowed, and any rows already read are
        /// kept.
        /// </summary>
        public void LoadStatus(string query) {
            rows = new ItemList<SyncStatusRow>();
            position = -1;
            IResultSet results = null;
            string queryKey = GetQueryKey(query);
            lock (syncLock) {
                IDataAccess dataAccess = null;
                try {
                    dataAccess = OpenDataAccess();
                    // The create flag is false here, so a missing table yields no rows instead of
                    // being created. The early return still passes through finally, which closes
                    // the data access.
                    if (!EnsureStatusTable(dataAccess, false)) {
                        return;
                    }
                    results = QueryStatus(dataAccess, query, queryKey);
                    // Columns are located by name, so tables in either layout, or with columns
                    // missing, still load. A missing column leaves its field at the default value.
                    TableDescriptor columns = new TableDescriptor(results.GetMetadata());
                    int sourceIndex = columns.IndexOf("Source", null);
                    int destinationIndex = columns.IndexOf("Destination", null);
                    int queryIndex = columns.IndexOf("Query", null);
                    int tableNameIndex = columns.IndexOf("TableName", null);
                    int lastModTimeIndex = columns.IndexOf("LastModTime", null);
                    int lastRunTimeIndex = columns.IndexOf("LastRunTime", null);
                    int infoIndex = columns.IndexOf("Info", null);
                    int statusIndex = columns.IndexOf("Status", null);
                    int affectedRowsIndex = columns.IndexOf("AffectedRows", null);
                    int otherIndex = columns.IndexOf("Other", null);
                    while (results.Next()) {
                        SyncStatusRow row = new SyncStatusRow();
                        if (lastModTimeIndex > -1) {
                            object value = results.GetValue(lastModTimeIndex, 6);
                            if (value != null) {
                                row.LastModTime = (DateValue)value;
                            }
                        }
                        if (lastRunTimeIndex > -1) {
                            object value = results.GetValue(lastRunTimeIndex, 6);
                            if (value != null) {
                                row.LastRunTime = (DateValue)value;
                            }
                        }
                        if (affectedRowsIndex > -1) {
                            object value = results.GetValue(affectedRowsIndex, 11);
                            if (value != null) {
                                row.AffectedRows = (int)value;
                            }
                        }
                        if (infoIndex > -1) {
                            row.Info = (string)results.GetValue(infoIndex, 16);
                        }
                        if (statusIndex > -1) {
                            row.Status = (string)results.GetValue(statusIndex, 16);
                        }
                        // In the older layout, a TableName column means the row describes a whole
                        // table, so Query is built from it: TableName Orders gives REPLICATE
                        // [Orders]. Source, Destination, the Query column and Other are then not
                        // read.
                        if (tableNameIndex > -1) {
                            string tableName = (string)results.GetValue(tableNameIndex, 16);
                            row.Query = StringHelper.Format("REPLICATE [{0}]", new String[] { tableName });
                        } else {
                            if (queryIndex > -1) {
                                row.Query = (string)results.GetValue(queryIndex, 16);
                            }
                            if (sourceIndex > -1) {
                                row.Source = (string)results.GetValue(sourceIndex, 16);
                            }
                            if (destinationIndex > -1) {
                                row.Destination = (string)results.GetValue(destinationIndex, 16);
                            }
                            if (otherIndex > -1) {
                                row.Other = (string)results.GetValue(otherIndex, 16);
                            }
                        }
                        rows.Add(row);
                    }
                } catch (Exception ex) {
                    if (connection != null && connection.GetLogger() != null) {
                        connection.GetLogger().Log(2, "", "Loading Sync status DataContext for '{0}' query has failed. Error:{1}", new String[] { query, StringHelper.GetErrorMessage(ex) });
                    }
                } finally {
                    if (results != null) {
                        try {
                            results.Close();
                        } catch (Exception) { }
                    }
                    CloseDataAccess(dataAccess);
                }
            }
        }
        /// <summary>
        /// Returns false before any LoadStatus and after the last row. A true result advances
        /// position, which the getters below read.
        /// </summary>
        public bool MoveNext() {
            if (rows == null) {
                return false;
            }
            if (position + 1 < rows.Count()) {
                position++;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each getter reads the row at position and is meaningful only after MoveNext has returned
        /// true.
        /// </summary>
        public DateValue GetLastModTime() {
            return rows.Get(position).LastModTime;
        }
        public DateValue GetLastRunTime() {
            return rows.Get(position).LastRunTime;
        }
        public string GetStatus() {
            return rows.Get(position).Status;
        }
        public string GetInfo() {
            return rows.Get(position).Info;
        }
        public int GetAffectedRows() {
            return rows.Get(position).AffectedRows;
        }
        public string GetQuery() {
            return rows.Get(position).Query;
        }
        public string GetSource() {
            return rows.Get(position).Source;
        }
        public string GetDestination() {
            return rows.Get(position).Destination;
        }
        public string GetOther() {
            return rows.Get(position).Other;
        }
        /// <summary>
        /// Writes one status row for the query, creating the table if it is missing. Unlike
        /// LoadStatus, failures are logged and then rethrown. A null lastModTime leaves the stored
        /// value unchanged on update and the column unset on insert.
        /// </summary>
        public void SaveStatus(string query, DateValue lastModTime, DateValue lastRunTime, string status, string info, int affectedRows, string other) {
            lock (syncLock) {
                IDataAccess dataAccess = null;
                string queryKey = GetQueryKey(query);
                try {
                    dataAccess = OpenDataAccess();
                    EnsureStatusTable(dataAccess, true);
                    SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
                    QueryParameterCollection parameters = new QueryParameterCollection();
                    SqlStatement statement = null;
                    SqlConditionNode criteria = null;
                    // The existence check and the write both run under the same lock, so the
                    // choice between update and insert holds until the write.
                    if (StatusExists(dataAccess, query, queryKey)) {
                        statement = new SqlUpdateStatement(null);
                        statement.SetTable(statusTable);
                        if (lastModTime != null) {
                            AddColumnValue(columns, parameters, "LastModTime", 6, lastModTime);
                        }
                        AddColumnValue(columns, parameters, "LastRunTime", 6, lastRunTime);
                        AddColumnValue(columns, parameters, "Status", 16, status);
                        // Info is cut to 4000 characters, the width of the Info column in the
                        // table that EnsureStatusTable creates.
                        if (info.Length > 4000) {
                            info = TextMatcher.Substring(info, 0, 4000);
                        }
                        AddColumnValue(columns, parameters, "Info", 16, info);
                        // In the key-based layout, the update criteria mirror QueryStatus so that
                        // the row changed is the one StatusExists found. The Destination filter is
                        // skipped for a shared data access, as it is there. Source, Destination
                        // and Query themselves are not rewritten.
                        if (HasColumn("Source")) {
                            AddColumnValue(columns, parameters, "AffectedRows", 11, affectedRows);
                            AddColumnValue(columns, parameters, "Other", 16, other);
                            criteria = AddCriteria(criteria, parameters, "Query", 16, queryKey);
                            if (StringHelper.IsNullOrEmpty(sourceKey) == false) {
                                criteria = AddCriteria(criteria, parameters, "Source", 16, sourceKey);
                            }
                            if (sharedDataAccess == null) {
                                if (StringHelper.IsNullOrEmpty(this.destinationKey) == false) {
                                    criteria = AddCriteria(criteria, parameters, "Destination", 16, this.destinationKey);
                                }
                            }
                        } else {
                            // In the older layout, rows are matched by the table name parsed from
                            // the query, or by the query key when parsing yields no statement.
                            // AffectedRows is written only if that column exists.
                            SqlStatement parsed = SqlParser.Parse(query).GetStatement();
                            string tableName = parsed == null ? queryKey : parsed.GetTableName();
                            if (HasColumn("AffectedRows")) {
                                AddColumnValue(columns, parameters, "AffectedRows", 11, affectedRows);
                            }
                            criteria = AddCriteria(criteria, parameters, "TableName", 16, tableName);
                        }
                    } else {
                        statement = new SqlInsertStatement(null);
                        statement.SetTable(statusTable);
                        if (lastModTime != null) {
                            AddColumnValue(columns, parameters, "LastModTime", 6, lastModTime);
                        }
                        AddColumnValue(columns, parameters, "LastRunTime", 6, lastRunTime);
                        AddColumnValue(columns, parameters, "Status", 16, status);
                        if (info.Length > 4000) {
                            info = TextMatcher.Substring(info, 0, 4000);
                        }
                        AddColumnValue(columns, parameters, "Info", 16, info);
                        if (HasColumn("Source")) {
                            // An insert writes the keys even when they are null, so the row later
                            // matches only lookups that skip those filters.
                            AddColumnValue(columns, parameters, "Source", 16, sourceKey);
                            AddColumnValue(columns, parameters, "Destination", 16, this.destinationKey);
                            AddColumnValue(columns, parameters, "Query", 16, queryKey);
                            AddColumnValue(columns, parameters, "AffectedRows", 11, affectedRows);
                            AddColumnValue(columns, parameters, "Other", 16, other);
                        } else {
                            SqlStatement parsed = SqlParser.Parse(query).GetStatement();
                            string tableName = parsed == null ? queryKey : parsed.GetTableName();
                            AddColumnValue(columns, parameters, "TableName", 16, tableName);
                            if (HasColumn("AffectedRows")) {
                                AddColumnValue(columns, parameters, "AffectedRows", 11, affectedRows);
                            }
                        }
                    }
                    // Columns and criteria share one parameter collection, and placeholders are
                    // numbered from its size, so names never collide. For example, three columns
                    // give p_0 to p_2 and the first criterion is cp_3. On insert the criteria stay
                    // null.
                    statement.SetColumns(columns);
                    statement.SetCriteria(criteria);
                    SqlBuilder builder = SqlBuilder.CreateBuilder();
                    builder.SetStatement(statement);
                    IResultSet results = null;
                    try {
                        // The statement runs through ExecuteQuery, and any result set it returns
                        // is closed at once.
                        results = dataAccess.ExecuteQuery(new SQLQuery(SqlParser.Parse(builder.Build()), 1), parameters, 0);
                    } finally {
                        if (results != null) {
                            results.Close();
                        }
                    }
                } catch (Exception ex) {
                    if (connection != null && connection.GetLogger() != null) {
                        connection.GetLogger().Log(2, "", "Upserting Sync status DataContext for '{0}' query has failed. Error:{1}", new String[] { query, StringHelper.GetErrorMessage(ex) });
                    }
                    throw ex;
                } finally {
                    CloseDataAccess(dataAccess);
                }
            }
        }
        /// <summary>
        /// Unless a data access is shared, each call loads and connects a fresh one. Callers must
        /// pass the result to CloseDataAccess in a finally block, as LoadStatus and SaveStatus do.
        /// </summary>
        private IDataAccess OpenDataAccess() {
            if (sharedDataAccess == null) {
                NodeSelectorOptions settings = new NodeSelectorOptions();
                settings.Set("providername", providerName);
                settings.Set("connectionstring", connectionString);
                IDataAccess dataAccess = new DataAccessLoader(connection).Load(providerName, settings);
                dataAccess.Connect();
                return dataAccess;
            } else {
                return sharedDataAccess;
            }
        }
        /// <summary>
        /// Disconnects only a data access this store opened, so the shared one stays connected.
        /// Disconnect failures are logged and not thrown, so they can't replace the caller's own
        /// result or exception.
        /// </summary>
        private void CloseDataAccess(IDataAccess dataAccess) {
            if (sharedDataAccess != dataAccess) {
                try {
                    if (dataAccess != null) {
                        dataAccess.Disconnect();
                    }
                } catch (Exception ex) {
                    if (connection != null && connection.GetLogger() != null) {
                        connection.GetLogger().Log(2, "", "Closing Sync status DataContext has failed. Error: {0}", new String[] { StringHelper.GetErrorMessage(ex) });
                    }
                }
            }
        }
        /// <summary>
        /// Returns whether the status table is usable. Once statusColumns is set, every later call
        /// returns true without touching the database. A failing existence check counts as absent.
        /// With create false, a missing table returns false and leaves statusColumns null, so the
        /// next call checks again.
        /// </summary>
        private bool EnsureStatusTable(IDataAccess dataAccess, bool create) {
            if (statusColumns == null) {
                bool exists = false;
                try {
                    if (SchemaHelper.TableExists(dataAccess, statusTable)) {
                        ColumnInfo[] columns = dataAccess.GetColumns(statusTable.GetCatalog(), statusTable.GetSchema(), statusTable.GetName());
                        statusColumns = new TableDescriptor(columns);
                        exists = true;
                    }
                } catch (Exception) {
                    exists = false;
                }
                if (create && !exists) {
                    SqlBuilder builder = SqlBuilder.CreateBuilder("Sqlite");
                    // Creates the key-based layout. The descriptor below is filled in by hand to
                    // match this DDL instead of being read back from the new table, so the two
                    // must be changed together.
                    string sql = "CREATE TABLE " + builder.BuildTable(statusTable) + " ([Source] VARCHAR(4000), [Destination] VARCHAR(4000), [Query] VARCHAR(4000), [LastModTime] TIMESTAMP,[LastRunTime] TIMESTAMP, [Status] VARCHAR(1), [Info] VARCHAR(4000), [AffectedRows] INTEGER,[Other] VARCHAR(4000))";
                    try {
                        dataAccess.ExecuteQuery(new SQLQuery(SqlParser.Parse(sql), 1), null, 0);
                        statusColumns = new TableDescriptor();
                        statusColumns.Add(new ColumnInfo("Source", 16, 4000));
                        statusColumns.Add(new ColumnInfo("Destination", 16, 4000));
                        statusColumns.Add(new ColumnInfo("Query", 16, 4000));
                        statusColumns.Add(new ColumnInfo("LastModTime", 6, 19));
                        statusColumns.Add(new ColumnInfo("LastRunTime", 6, 19));
                        statusColumns.Add(new ColumnInfo("Status", 16, 1));
                        statusColumns.Add(new ColumnInfo("Info", 16, 4000));
                        statusColumns.Add(new ColumnInfo("AffectedRows", 11, 10));
                        statusColumns.Add(new ColumnInfo("Other", 16, 4000));
                        exists = true;
                    } catch (Exception ex) {
                        if (connection != null && connection.GetLogger() != null) {
                            connection.GetLogger().Log(2, "", "Creating EVDEFEN_STATUS_TABLE is failed. Error:{0}", new String[] { StringHelper.GetErrorMessage(ex) });
                        }
                        throw ex;
                    }
                }
                return exists;
            }
            return true;
        }
        /// <summary>
        /// An empty query counts as no row. Any error also returns false, which makes SaveStatus
        /// insert.
        /// </summary>
        private bool StatusExists(IDataAccess dataAccess, string query, string queryKey) {
            IResultSet results = null;
            try {
                if (StringHelper.IsNullOrEmpty(query)) {
                    return false;
                }
                results = QueryStatus(dataAccess, query, queryKey);
                return results.Next();
            } catch (Exception) {
                return false;
            } finally {
                if (results != null) {
                    results.Close();
                }
            }
        }
        /// <summary>
        /// Builds a SELECT * with parameterised equality filters, adding each filter only when its
        /// value is known. In the key-based layout with every key empty, or in the older layout
        /// with no query, there is no filter and all rows come back. The caller owns the returned
        /// result set and must close it.
        /// </summary>
        private IResultSet QueryStatus(IDataAccess dataAccess, string query, string queryKey) {
            QueryParameterCollection parameters = new QueryParameterCollection();
            SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
            columns.Add(new SqlWildcardColumn());
            SqlSelectStatement select = new SqlSelectStatement(null);
            SqlConditionNode criteria = null;
            select.SetTable(statusTable);
            select.SetColumns(columns);
            if (HasColumn("Source")) {
                if (StringHelper.IsNullOrEmpty(queryKey) == false) {
                    criteria = AddCriteria(criteria, parameters, "Query", 16, queryKey);
                }
                if (StringHelper.IsNullOrEmpty(sourceKey) == false) {
                    criteria = AddCriteria(criteria, parameters, "Source", 16, sourceKey);
                }
                if (sharedDataAccess == null) {
                    if (StringHelper.IsNullOrEmpty(this.destinationKey) == false) {
                        criteria = AddCriteria(criteria, parameters, "Destination", 16, this.destinationKey);
                    }
                }
            } else if (StringHelper.IsNullOrEmpty(query) == false) {
                SqlStatement parsed = SqlParser.Parse(query).GetStatement();
                string tableName = parsed == null ? queryKey : parsed.GetTableName();
                criteria = AddCriteria(criteria, parameters, "TableName", 16, tableName);
            }
            select.SetCriteria(criteria);
            SqlBuilder builder = SqlBuilder.CreateBuilder();
            builder.SetStatement(select);
            SQLQuery sqlQuery = new SQLQuery(SqlParser.Parse(builder.Build()), 1);
            IResultSet results = dataAccess.ExecuteQuery(sqlQuery, parameters, 0);
            return results;
        }
        private bool HasColumn(string name) {
            return (statusColumns != null && statusColumns.Contains(name));
        }
        /// <summary>
        /// Reads the comma-separated KEY_PROPERTIES entry from the sys_sqlinfo table of the given
        /// data access. A failing query is logged and yields an empty array, which makes
        /// BuildConnectionKey return null.
        /// </summary>
        private static string[] GetKeyProperties(IDataAccess dataAccess, ILogger logger) {
            IResultSet results = null;
            string value = null;
            try {
                results = dataAccess.ExecuteQuery(new SQLQuery(SqlParser.Parse("SELECT Name, Value FROM sys_sqlinfo WHERE Name = 'KEY_PROPERTIES'"), 1), new QueryParameterCollection(), 0);
                // Only the first matching row is read.
                if (results.Next()) {
                    value = (string)results.GetValue(1);
                }
            } catch (Exception ex) {
                if (logger != null) {
                    logger.Log(2, "", "Executing \"SELECT * FROM sys_sqlinfo WHERE Name = 'KEY_PROPERTIES'\" query is failed. Error: {0}", new String[] { StringHelper.GetErrorMessage(ex) });
                }
                return new string[0];
            } finally {
                if (results != null) {
                    try {
                        results.Close();
                    } catch (Exception) { }
                }
            }
            var keys = StringHelper.Split(StringHelper.Trim(value), true, ",");
            if (keys == null || keys.Length == 0) {
                return new string[0];
            }
            return keys;
        }
        /// <summary>
        /// Builds a connection string made only of the listed key properties, in their listed
        /// order, with values taken from the given connection string. Connections that differ only
        /// in other properties therefore get the same key. Returns null when no properties are
        /// listed or the string can't be parsed.
        /// </summary>
        private static string BuildConnectionKey(string[] keyProperties, string connectionString, ILogger logger) {
            if (keyProperties == null || keyProperties.Length == 0) {
                return null;
            }
            NodeSelectorOptions properties = new NodeSelectorOptions();
            try {
                ConnectionStringReader reader = new ConnectionStringReader(connectionString);
                ConnectionStringPair pair = reader.ReadNext();
                while (pair != null) {
                    // Pairs with a null value are dropped, so they never reach the key.
                    if (pair.Value != null) {
                        properties.Set(pair.Name, pair.Value);
                    }
                    pair = reader.ReadNext();
                }
            } catch (Exception ex) {
                if (logger != null) {
                    logger.Log(5, "Build Connection Key", "Parsing the connection string is failed. Error: {0}", new String[] { StringHelper.GetErrorMessage(ex) });
                }
                return null;
            }
            keyProperties = StringHelper.Normalize(keyProperties);
            ConnectionStringWriter writer = new ConnectionStringWriter();
            foreach (string property in keyProperties) {
                // Names are lower-cased before lookup and before being written, so the key always
                // uses lower-case names; properties that aren't found are skipped.
                string name = property.ToLower();
                if (properties.ContainsKey(name)) {
                    string value = (string)properties.Get(name);
                    writer.Append(name, value);
                }
            }
            string key = writer.Build();
            // A key longer than the 4000-character column is replaced by the decimal text of its
            // hash code.
            if (key.Length > 4000) {
                return "" + key.GetHashCode();
            }
            return key;
        }
        /// <summary>
        /// For an existing directory the status file name is appended; any other path is used as
        /// the file itself. A location /data that is a directory gives data source=file:/data, the
        /// separator and then the file name.
        /// </summary>
        private static string GetDefaultStatusConnectionString(DataConnectionBase connection) {
            string path = connection.GetSettings().GetLocation();
            if (Directory.Exists(path)) {
                path = path + PathHelper.GetSeparator() + ReplicateCommand.StatusDbFileName;
            }
            path = "data source=file:" + path;
            return path;
        }
        /// <summary>
        /// Missing capability strings count as full support, and each keyword is matched as a
        /// case-insensitive substring. DML capabilities of INSERT,UPDATE lack DELETE, so this
        /// returns false and Create falls back to a SQLite file.
        /// </summary>
        private static bool SupportsStatusTable(IDataAccess dataAccess) {
            DbOption option = dataAccess.GetDbOption();
            bool supportsDml = option.DMLCapabilities == null || (StringHelper.IndexOfIgnoreCase(option.DMLCapabilities, "INSERT") > -1 && StringHelper.IndexOfIgnoreCase(option.DMLCapabilities, "UPDATE") > -1 && StringHelper.IndexOfIgnoreCase(option.DMLCapabilities, "DELETE") > -1);
            bool supportsDdl = option.DDLCapabilities == null || StringHelper.IndexOfIgnoreCase(option.DDLCapabilities, "CREATE") > -1;
            bool supported = supportsDml && supportsDdl;
            return supported;
        }
        /// <summary>
        /// Adds a column assigned from a placeholder named p_ plus the current parameter count,
        /// then registers the value under that name.
        /// </summary>
        private static void AddColumnValue(SqlCollection<SqlColumn> columns, QueryParameterCollection parameters, string name, int dataType, object value) {
            string parameterName = "p_" + parameters.Size();
            columns.Add(new SqlGeneralColumn(name, new SqlValueExpression("@" + parameterName)));
            parameters.Add(new QueryParameter(parameterName, dataType, value));
        }
        private static SqlConditionNode AddCriteria(SqlConditionNode criteria, QueryParameterCollection parameters, string name, int dataType, object value) {
            string parameterName = "cp_" + parameters.Size();
            parameters.Add(new QueryParameter(parameterName, dataType, value));
            if (criteria == null) {
                return new SqlCriteria(new SqlGeneralColumn(name), ComparisonType.EQUAL, new SqlValueExpression("@" + parameterName));
            }
            return new SqlCondition(criteria, SqlLogicalOperator.And, new SqlCriteria(new SqlGeneralColumn(name), ComparisonType.EQUAL, new SqlValueExpression("@" + parameterName)));
        }
        /// <summary>
        /// Queries of up to 4000 characters are stored as they are, since that is the width of the
        /// Query column. Longer queries become MD5: followed by the hex text of their UTF-8 MD5
        /// digest, so two identical long queries map to the same row.
        /// </summary>
        private static string GetQueryKey(string query) {
            if (StringHelper.IsNullOrEmpty(query) || query.Length <= 4000) {
                return query;
            }
            return "MD5:" + StringHelper.ToHexString(StringHelper.ComputeMd5(StringHelper.GetUtf8Bytes(query)));
        }
        /// <summary>
        /// Holds one loaded row. Fields whose column is missing stay null, or 0 for AffectedRows.
        /// </summary>
        internal sealed class SyncStatusRow {
            public string Source;
            public string Destination;
            public string Query;
            public string Other;
            public DateValue LastModTime;
            public DateValue LastRunTime;
            public string Status;
            public string Info;
            public int AffectedRows;
        }
    }
}
