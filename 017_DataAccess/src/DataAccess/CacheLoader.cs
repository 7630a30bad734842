/*
 * Keeps a cache table of entries keyed by replicate statement and connection settings, and lets
 * callers save entries to it and read them back. Create2 decides whether the cache table is
 * reached through the connection's own cache data context or through a separate status store
 * opened per call. ExecuteReplicate queries the table and copies every matching row into memory,
 * after which AdvanceRow and the getters walk those rows one at a time. SaveEntry updates a row
 * when its key already exists and inserts one otherwise. Every table access runs under one static
 * lock and opens and closes its data access through OpenDataAccess and CloseDataAccess.
 */
using System;
using EvdeFen.Sql;

namespace DataAccess
{
    internal sealed class CacheLoader
    {
        /// <summary>
        /// One cache-table row as read by ExecuteReplicate; any field whose column is absent from
        /// the result set keeps its default value.
        /// </summary>
        internal sealed class CacheRow
        {
            public string ColumnName;
            public string TableName;
            public string CatalogName;
            public string DataTypeName;
            public string OwnerName;
            public MelmeTro.core.MIRORELDateTime UpdatedAt;
            public MelmeTro.core.MIRORELDateTime ExpiresAt;
            public string Checksum;
            public string Key;
            /// <summary>
            /// Stays 0 when the size column is absent or null, so a zero here does not prove the
            /// stored size was zero.
            /// </summary>
            public int Size;
        }

        /// <summary>
        /// Static, so every loader in the process takes the same lock and reads or writes on the
        /// cache table never overlap, even across instances.
        /// </summary>
        private static object syncRoot;

        private IDataConnection dataConnection;
        /// <summary>
        /// Rows loaded by the latest ExecuteReplicate call; null until that method first runs, and
        /// replaced, not appended to, on each call.
        /// </summary>
        private MelmeTro.core.j2cs.JavaArrayList<CacheRow> entries;
        private SqlTable cacheTable;
        private MelmeTro.core.ColumnCollection cacheColumns = null;

        /// <summary>
        /// Position in entries of the current row; -1 means AdvanceRow has not yet moved onto a
        /// row.
        /// </summary>
        private int rowIndex;
        /// <summary>
        /// When set, every call reuses this data access instead of opening one, and CloseDataAccess
        /// leaves it connected.
        /// </summary>
        private IDataAccess sharedDataAccess;
        /// <summary>
        /// Provider and connection for a separately opened status store; OpenDataAccess uses them
        /// only when sharedDataAccess is null.
        /// </summary>
        private string statusProvider;
        private string statusConnection;
        /// <summary>
        /// Both strings take part in the cache key and in the filters of QueryByConnection; either
        /// may be null.
        /// </summary>
        private string connectionString;
        private string driverConnectionString;

        private CacheLoader()
        {
            // Starting before the first row makes the first AdvanceRow call land on index 0.
            rowIndex = -1;
        }

        /// <summary>
        /// Sets exactly one of two access modes, a shared data access or a status provider and
        /// connection pair, then computes the connection strings and the cache table name. Example:
        /// status provider A with an empty status connection, cache provider B and cache connection
        /// C gives statusProvider A and statusConnection C, because A differs from B.
        /// </summary>
        public static CacheLoader Create2(MelmeTro.core.EvdeFenConnection connection, MelmeTro.core.CacheOptions options)
        {
            CacheLoader loader = new CacheLoader();
            loader.dataConnection = connection;
            // The cache data context is cast to IDataAccess in every branch below, so it must
            // implement that interface.
            object dataContext = connection.GetCacheDataContext(false);

            if (!MelmeTro.core.Utilities.IsNullOrEmpty(options.CacheStatusProvider) || !MelmeTro.core.Utilities.IsNullOrEmpty(options.CacheStatusConnection))
            {
                // Either status setting differing from its cache counterpart selects a separate
                // status store; any status setting left empty falls back to the cache provider or
                // connection.
                if (!MelmeTro.core.Utilities.EqualIgnoreCase(options.CacheStatusProvider, options.CacheProvider)
                    || !MelmeTro.core.Utilities.EqualIgnoreCase(options.CacheStatusConnection, options.CacheConnection))
                {
                    if (!MelmeTro.core.Utilities.IsNullOrEmpty(options.CacheStatusProvider))
                        loader.statusProvider = options.CacheStatusProvider;
                    else
                        loader.statusProvider = options.CacheProvider;

                    if (!MelmeTro.core.Utilities.IsNullOrEmpty(options.CacheStatusConnection))
                        loader.statusConnection = options.CacheStatusConnection;
                    else
                        loader.statusConnection = options.CacheConnection;
                }
                else if (!((IDataAccess)dataContext).GetDbOption().AllowMultipleConnections)
                {
                    loader.sharedDataAccess = (IDataAccess)dataContext;
                }
                else
                {
                    // Same settings with multiple connections allowed, so a separate connection is
                    // opened with the status values as given.
                    loader.statusProvider = options.CacheStatusProvider;
                    loader.statusConnection = options.CacheStatusConnection;
                }
            }
            else if (!SupportsCacheStatements((IDataAccess)dataContext))
            {
                loader.statusProvider = ResponseParser.DecodeStringFromTable(5, 851955056, '\u007F');
                loader.statusConnection = GetDefaultCacheConnection(connection);
            }
            else
            {
                loader.sharedDataAccess = (IDataAccess)dataContext;
            }

            string catalog = connection.GetCacheCatalogName();
            string schema = connection.GetCacheSchemaName();
            loader.connectionString = BuildConnectionString(connection);
            // The driver part is only computed for this data-context type; otherwise it stays null
            // and BuildCacheKey uses its null fallback for it.
            if (dataContext is prirolor.IRealDbDataAccess)
                loader.driverConnectionString = ResolveDriverOptions(connection);

            loader.cacheTable = new SqlTable(catalog, schema, DaemonDataSourceFactory.ResolveName('l', 0, 1485119651, typeof(WriteCursor)));
            return loader;
        }

        /// <summary>
        /// Loads matching cache rows into entries. A statement with a hash, taken from its options
        /// or computed, is looked up by cache key; a null statement is looked up by connection
        /// strings only. Failures are logged and not rethrown, so entries then holds whatever rows
        /// were read before the error.
        /// </summary>
        public void ExecuteReplicate(SqlReplicateStatement statement)
        {
            entries = new MelmeTro.core.j2cs.JavaArrayList<CacheRow>();
            // Reset before anything can fail, so an early return or an error leaves an empty list
            // and AdvanceRow returns false at once.
            rowIndex = -1;

            IResultSet results = null;
            lock (syncRoot)
            {
                IDataAccess access = null;
                try
                {
                    try
                    {
                        access = OpenDataAccess();
                        // Passing false only checks for the table; when it does not exist nothing
                        // is read and entries stays empty.
                        if (!EnsureCacheTable(access, false))
                            return;

                        string hash = null;
                        if (statement != null)
                        {
                            hash = ExtractOptionValue(statement.GetOptions());
                            if (hash == null)
                            {
                                // Hashing a copy with its cache options cleared means option
                                // values do not change the hash, and the caller's statement is not
                                // modified.
                                SqlReplicateStatement copy = (SqlReplicateStatement)statement.Clone();
                                copy.SetOptions(new SqlCollection<SqlCacheOption>());
                                hash = ComputeStatementHash(copy);
                            }
                        }

                        if (hash != null)
                        {
                            string cacheKey = BuildCacheKey(hash, connectionString, driverConnectionString);
                            results = QueryByKey(access, cacheKey);
                        }
                        else
                        {
                            results = QueryByConnection(access, connectionString, driverConnectionString);
                        }

                        // Column positions are found once per result set by name; -1 marks a
                        // column that is absent, and its row field is then skipped.
                        MelmeTro.core.ColumnCollection metadata = new MelmeTro.core.ColumnCollection(results.GetMetadata());
                        int ownerIndex = metadata.IndexOf(ResponseParser.DecodeStringFromTable(8, 851942332, '\u0080'), (string)null);
                        int columnIndex = metadata.IndexOf(StringResolver.DecodeString(5L, null, 994173673, 4), (string)null);
                        int tableIndex = metadata.IndexOf(MelmeTro.core.ConnectionOption.DecodeString(4, 1116035820, 8), (string)null);
                        int catalogIndex = metadata.IndexOf(ReturnValueCommand.DecodeTableEntry(1079446849, 8, 5, 9L), (string)null);
                        int updatedIndex = metadata.IndexOf(MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u009C', 278972602), (string)null);
                        int expiresIndex = metadata.IndexOf(ReturnValueCommand.DecodeTableEntry(1079449469, 5, 6, 13L), (string)null);
                        int keyIndex = metadata.IndexOf(MelmeTro.core.ConnectionOption.DecodeString(10, 1116035859, 5), (string)null);
                        int checksumIndex = metadata.IndexOf(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 6, 675276148), (string)null);
                        int sizeIndex = metadata.IndexOf(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '!', 278965454), (string)null);
                        int typeIndex = metadata.IndexOf(MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'J', 278972577), (string)null);

                        while (results.Next())
                        {
                            CacheRow row = new CacheRow();
                            object value;

                            if (updatedIndex > -1)
                            {
                                // The second argument is the type code the table definition also
                                // uses: 6 for the two timestamps, 11 for the size and 16 for text.
                                value = results.GetValue(updatedIndex, 6);
                                if (value != null)
                                    row.UpdatedAt = (MelmeTro.core.MIRORELDateTime)value;
                            }

                            if (expiresIndex > -1)
                            {
                                value = results.GetValue(expiresIndex, 6);
                                if (value != null)
                                    row.ExpiresAt = (MelmeTro.core.MIRORELDateTime)value;
                            }

                            if (sizeIndex > -1)
                            {
                                value = results.GetValue(sizeIndex, 11);
                                if (value != null)
                                    row.Size = (int)value;
                            }

                            if (keyIndex > -1)
                                row.Key = (string)results.GetValue(keyIndex, 16);
                            if (checksumIndex > -1)
                                row.Checksum = (string)results.GetValue(checksumIndex, 16);
                            if (ownerIndex > -1)
                                row.OwnerName = (string)results.GetValue(ownerIndex, 16);
                            if (catalogIndex > -1)
                                row.CatalogName = (string)results.GetValue(catalogIndex, 16);
                            if (columnIndex > -1)
                                row.ColumnName = (string)results.GetValue(columnIndex, 16);
                            if (tableIndex > -1)
                                row.TableName = (string)results.GetValue(tableIndex, 16);
                            if (typeIndex > -1)
                                row.DataTypeName = (string)results.GetValue(typeIndex, 16);

                            entries.Add(row);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (dataConnection != null && dataConnection.GetLogger() != null)
                        {
                            dataConnection.GetLogger().Log(2,
                                ResponseParser.DecodeStringAlternate(0, 333513042, 'í'),
                                TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Vdbe), 1, 1094178601),
                                new string[] { BuildSql(statement), MelmeTro.core.Utilities.GetExceptionMessage(ex) });
                        }
                    }
                }
                finally
                {
                    // A failing Close is ignored so CloseDataAccess below still runs and a
                    // separately opened connection is released.
                    if (results != null)
                    {
                        try
                        {
                            results.Close();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    CloseDataAccess(access);
                }
            }
        }

        /// <summary>
        /// Moves to the next loaded row. Example with 2 entries: rowIndex -1 becomes 0 and then 1,
        /// each returning true; the third call sees 2 &gt;= 2 and returns false without moving.
        /// </summary>
        public bool AdvanceRow()
        {
            if (entries == null)
                return false;
            if (rowIndex + 1 >= entries.Size())
                return false;

            rowIndex = rowIndex + 1;
            return true;
        }

        /// <summary>
        /// This and the other row getters read entries at rowIndex, so they are valid only after
        /// AdvanceRow has returned true.
        /// </summary>
        public MelmeTro.core.MIRORELDateTime GetUpdatedAt()
        {
            return entries.Get(rowIndex).UpdatedAt;
        }

        public MelmeTro.core.MIRORELDateTime GetExpiresAt()
        {
            return entries.Get(rowIndex).ExpiresAt;
        }

        public string GetChecksum()
        {
            return entries.Get(rowIndex).Checksum;
        }

        public string GetKey()
        {
            return entries.Get(rowIndex).Key;
        }

        public int GetSize()
        {
            return entries.Get(rowIndex).Size;
        }

        /// <summary>
        /// Returns the row's CatalogName field, as read from the result set by ExecuteReplicate.
        /// </summary>
        public string GetConnectionString2()
        {
            return entries.Get(rowIndex).CatalogName;
        }

        public string GetColumnName()
        {
            return entries.Get(rowIndex).ColumnName;
        }

        public string GetTableName()
        {
            return entries.Get(rowIndex).TableName;
        }

        public string GetDataTypeName()
        {
            return entries.Get(rowIndex).DataTypeName;
        }

        public string GetOwnerName()
        {
            return entries.Get(rowIndex).OwnerName;
        }

        /// <summary>
        /// Writes one cache entry under the key built from the statement and the connection
        /// strings, updating the row when that key already exists and inserting otherwise. Unlike
        /// ExecuteReplicate, errors are logged and then rethrown to the caller.
        /// </summary>
        public void SaveEntry(SqlReplicateStatement statement, MelmeTro.core.MIRORELDateTime updatedAt, MelmeTro.core.MIRORELDateTime expiresAt, string checksum, string key, int size, string dataTypeName)
        {
            lock (syncRoot)
            {
                IDataAccess access = null;
                try
                {
                    try
                    {
                        access = OpenDataAccess();
                        // With true the table is created when absent; if creation fails the
                        // exception propagates to the catch below.
                        EnsureCacheTable(access, true);

                        SqlCollection<SqlColumn> columnValues = new SqlCollection<SqlColumn>();
                        QueryParameterCollection parameters = new QueryParameterCollection();
                        SqlStatement command = null;
                        SqlConditionNode criteria = null;
                        // The copy with cleared options is hashed when no hash option is given and
                        // is also what gets stored as normalized SQL text.
                        SqlReplicateStatement copy = (SqlReplicateStatement)statement.Clone();
                        copy.SetOptions(new SqlCollection<SqlCacheOption>());

                        string cacheKey = null;
                        string hash = null;
                        if (statement != null)
                            hash = ExtractOptionValue(statement.GetOptions());
                        if (hash == null)
                            hash = ComputeStatementHash(copy);

                        if (hash != null)
                            cacheKey = BuildCacheKey(hash, connectionString, driverConnectionString);

                        // A lookup that fails counts as not found, so a read error leads to an
                        // insert rather than an update.
                        if (CacheEntryExists(access, cacheKey))
                        {
                            command = new SqlUpdateStatement((Dialect)null);
                            command.SetTable(cacheTable);

                            // Each call appends a column and a parameter whose suffix is the
                            // current parameter count, so suffixes stay unique across both
                            // helpers; with updatedAt set the ten values take suffixes 0 to 9 and
                            // the criteria parameter gets 10.
                            AddColumnValue(columnValues, parameters, ResponseParser.DecodeStringFromTable(0, 851942324, 'i'), 16, hash);
                            if (updatedAt != null)
                                AddColumnValue(columnValues, parameters, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'Ò', 278972603), 6, updatedAt);
                            AddColumnValue(columnValues, parameters, ReturnValueCommand.DecodeTableEntry(1079449464, 24, 3, 1L), 6, expiresAt);
                            AddColumnValue(columnValues, parameters, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 5, 675276151), 16, checksum);
                            // Keys longer than 4000 characters are cut to their first 4000, the
                            // width several text columns get when the table is created; a
                            // 4500-character key keeps characters 0 to 3999.
                            if (key.Length > 4000)
                                key = MelmeTro.core.j2cs.Converter.GetSubstring(key, 0, 4000);
                            AddColumnValue(columnValues, parameters, MelmeTro.core.ConnectionOption.DecodeString(13, 1116035860, 2), 16, key);
                            AddColumnValue(columnValues, parameters, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u009B', 278965449), 11, size);
                            AddColumnValue(columnValues, parameters, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'Ö', 278972576), 16, dataTypeName);
                            AddColumnValue(columnValues, parameters, ReturnValueCommand.DecodeTableEntry(1079446853, 23, 1, 5L), 16, NormalizeKey(BuildSql(copy)));
                            AddColumnValue(columnValues, parameters, StringResolver.DecodeString(0L, null, 994173669, 8), 16, connectionString);
                            AddColumnValue(columnValues, parameters, MelmeTro.core.ConnectionOption.DecodeString(13, 1116035810, 6), 16, driverConnectionString);

                            // Only the update is filtered by cache key; the insert below writes
                            // the key as a column value and leaves criteria null.
                            criteria = AddEqualsCondition(criteria, parameters, nsoftware.IPWorks.ECertMgr.Ⴍ(size, 0, 675263647), 16, cacheKey);
                        }
                        else
                        {
                            command = new SqlInsertStatement((Dialect)null);
                            command.SetTable(cacheTable);

                            AddColumnValue(columnValues, parameters, nsoftware.IPWorks.ECertMgr.Ⴍ(size, 2, 675263645), 16, cacheKey);
                            AddColumnValue(columnValues, parameters, ResponseParser.DecodeStringFromTable(6, 851942322, 't'), 16, hash);
                            if (updatedAt != null)
                                AddColumnValue(columnValues, parameters, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '1', 278972602), 6, updatedAt);
                            AddColumnValue(columnValues, parameters, ReturnValueCommand.DecodeTableEntry(1079449470, 7, 5, 2L), 6, expiresAt);
                            AddColumnValue(columnValues, parameters, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 6, 675276148), 16, checksum);
                            if (key.Length > 4000)
                                key = MelmeTro.core.j2cs.Converter.GetSubstring(key, 0, 4000);
                            AddColumnValue(columnValues, parameters, MelmeTro.core.ConnectionOption.DecodeString(8, 1116035857, 7), 16, key);
                            AddColumnValue(columnValues, parameters, StringResolver.DecodeString(4L, null, 994173669, 8), 16, connectionString);
                            AddColumnValue(columnValues, parameters, MelmeTro.core.ConnectionOption.DecodeString(size, 1116035814, 2), 16, driverConnectionString);
                            AddColumnValue(columnValues, parameters, ReturnValueCommand.DecodeTableEntry(1079446849, 10, 5, 8L), 16, NormalizeKey(BuildSql(copy)));
                            AddColumnValue(columnValues, parameters, MelmeTro.core.MIMEPart.Ⴃ(null, 1, 's', 278965450), 11, size);
                            AddColumnValue(columnValues, parameters, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '/', 278972577), 16, dataTypeName);
                        }

                        command.SetColumns(columnValues);
                        // For an insert criteria is still null, so SetCriteria gets null.
                        command.SetCriteria(criteria);

                        SqlBuilder builder = SqlBuilder.CreateBuilder();
                        builder.SetStatement(command);
                        IResultSet results = null;
                        try
                        {
                            // The built statement is run through the same query path as a select;
                            // any result set it returns is closed in the finally block.
                            results = access.ExecuteQuery(new SQLQuery(SqlParser.Parse(builder.Build()), 1), parameters, 0) as IResultSet;
                        }
                        finally
                        {
                            if (results != null)
                                results.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (dataConnection != null && dataConnection.GetLogger() != null)
                        {
                            dataConnection.GetLogger().Log(2,
                                ResponseParser.DecodeStringAlternate(7, 333513045, '~'),
                                MelmeTro.core.ConnectionOption.DecodeString(11, 1116034937, 0),
                                new string[] { BuildSql(statement), MelmeTro.core.Utilities.GetExceptionMessage(ex) });
                        }
                        throw;
                    }
                }
                finally
                {
                    CloseDataAccess(access);
                }
            }
        }

        /// <summary>
        /// Returns the shared data access when one was chosen in Create2; otherwise creates and
        /// connects a new one for the status provider and connection, which the caller must hand to
        /// CloseDataAccess.
        /// </summary>
        public IDataAccess OpenDataAccess()
        {
            if (sharedDataAccess != null)
                return sharedDataAccess;

            MelmeTro.core.j2cs.JavaHashtable properties = new MelmeTro.core.j2cs.JavaHashtable();
            properties.Put(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Module), 8, 1094172387), statusProvider);
            properties.Put(MelmeTro.Formatters.toitalic.Ⴃ(991552970, 'Æ', 3), statusConnection);

            // Both status values are passed in the property map as well as the provider argument.
            IDataAccess access = new App.Messaging.DataAccessManager(dataConnection).CreateDataAccess(statusProvider, new App.Messaging.PropertyMap(properties));
            access.Connect();
            return access;
        }

        /// <summary>
        /// Disconnects only data access opened by OpenDataAccess; the shared one is left connected
        /// because later calls reuse it.
        /// </summary>
        public void CloseDataAccess(IDataAccess access)
        {
            if (sharedDataAccess == access)
                return;

            try
            {
                if (access != null)
                    access.Disconnect();
            }
            catch (Exception ex)
            {
                // Disconnect errors are only logged, never rethrown, so a failing disconnect
                // cannot hide an error from the caller.
                if (dataConnection == null || dataConnection.GetLogger() == null)
                    return;

                dataConnection.GetLogger().Log(2,
                    ResponseParser.DecodeStringAlternate(5, 333513047, '3'),
                    MelmeTro.Formatters.toitalic.Ⴃ(991528513, 'Í', 8),
                    new string[] { MelmeTro.core.Utilities.GetExceptionMessage(ex) });
            }
        }

        /// <summary>
        /// Returns the connection string computed by BuildConnectionString in Create2.
        /// </summary>
        public string GetCatalogName()
        {
            return connectionString;
        }

        /// <summary>
        /// Returns the driver string from ResolveDriverOptions, or null when none was computed.
        /// </summary>
        public string GetSchemaName()
        {
            return driverConnectionString;
        }

        /// <summary>
        /// Reports whether the cache table exists, creating it when create is true. A non-empty
        /// cached column list counts as proof of existence, so the table is looked up against the
        /// database only until the first success.
        /// </summary>
        private bool EnsureCacheTable(IDataAccess access, bool create)
        {
            bool exists = false;

            if (cacheColumns != null && cacheColumns.GetCount() != 0)
                return true;

            try
            {
                Array columns = access.GetColumns(cacheTable.GetCatalog(), cacheTable.GetSchema(), cacheTable.GetName());
                cacheColumns = new MelmeTro.core.ColumnCollection(columns as ColumnInfo[]);
                // An empty column list is treated the same as a table that does not exist.
                exists = cacheColumns.GetCount() > 0;
            }
            catch (Exception ex)
            {
                // A failed lookup is logged and treated as no table, so with create set the code
                // then tries to create it.
                exists = false;

                if (dataConnection != null && dataConnection.GetLogger() != null)
                {
                    dataConnection.GetLogger().Log(2,
                        ResponseParser.DecodeStringAlternate(2, 333513040, 'J'),
                        ResponseParser.DecodeStringFromTable(0, 851943013, 'o'),
                        new string[] { MelmeTro.core.Utilities.GetExceptionMessage(ex) });
                }
            }

            if (!create || exists)
                return exists;

            // The builder is created with a resolved name and only renders the table name; the
            // text before and after it comes from two resolver calls.
            SqlBuilder builder = SqlBuilder.CreateBuilder(DaemonDataSourceFactory.ResolveName('\r', 0, 1485131745, typeof(WeekEndRange)));
            string createSql = MelmeTro.core.ConnectionOption.DecodeString(11, 1116028360, 8) + builder.BuildTable(cacheTable) + ResponseParser.DecodeStringFromTable(3, 851942930, '\u0011');

            try
            {
                access.ExecuteQuery(new SQLQuery(SqlParser.Parse(createSql), 1), null, 0);

                // After creating the table, the 11 column definitions are filled in locally
                // instead of being read back, which also makes later calls skip the lookup.
                cacheColumns = new MelmeTro.core.ColumnCollection();
                cacheColumns.Add(new ColumnInfo(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 4, 675263643), 16, 255));
                cacheColumns.Add(new ColumnInfo(ResponseParser.DecodeStringFromTable(5, 851942321, 'b'), 16, 255));
                cacheColumns.Add(new ColumnInfo(StringResolver.DecodeString(12L, null, 994173677, 0), 16, 4000));
                cacheColumns.Add(new ColumnInfo(MelmeTro.core.ConnectionOption.DecodeString(3, 1116035820, 8), 16, 4000));
                cacheColumns.Add(new ColumnInfo(ReturnValueCommand.DecodeTableEntry(1079446849, 10, 5, 6L), 16, 4000));
                cacheColumns.Add(new ColumnInfo(MelmeTro.core.MIMEPart.Ⴃ(null, 0, '5', 278972606), 6, 19));
                cacheColumns.Add(new ColumnInfo(ReturnValueCommand.DecodeTableEntry(1079449471, 31, 4, 12L), 6, 19));
                cacheColumns.Add(new ColumnInfo(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 5, 675276151), 16, 1));
                cacheColumns.Add(new ColumnInfo(MelmeTro.core.ConnectionOption.DecodeString(15, 1116035857, 7), 16, 4000));
                cacheColumns.Add(new ColumnInfo(MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'a', 278965453), 11, 10));
                cacheColumns.Add(new ColumnInfo(MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'î', 278972578), 16, 4000));

                exists = true;
            }
            catch (Exception ex)
            {
                if (dataConnection != null && dataConnection.GetLogger() != null)
                {
                    dataConnection.GetLogger().Log(2,
                        ResponseParser.DecodeStringAlternate(3, 333513041, 'E'),
                        StringResolver.DecodeString(1L, null, 994179504, 0),
                        new string[] { MelmeTro.core.Utilities.GetExceptionMessage(ex) });
                }
                // Creation failures are rethrown, so SaveEntry fails rather than writing to a
                // table that is not there.
                throw;
            }

            return exists;
        }

        /// <summary>
        /// True only when the key query returns at least one row; any exception, including one from
        /// a missing table, gives false.
        /// </summary>
        private bool CacheEntryExists(IDataAccess access, string cacheKey)
        {
            IResultSet results = null;
            try
            {
                results = QueryByKey(access, cacheKey);
                return results.Next();
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (results != null)
                    results.Close();
            }
        }

        /// <summary>
        /// Selects every column of the cache table, filtered by cache key only when the key is
        /// non-empty; a null or empty key selects all rows.
        /// </summary>
        private IResultSet QueryByKey(IDataAccess access, string cacheKey)
        {
            QueryParameterCollection parameters = new QueryParameterCollection();
            SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
            columns.Add(new SqlWildcardColumn());

            SqlSelectStatement select = new SqlSelectStatement((Dialect)null);
            select.SetTable(cacheTable);
            select.SetColumns(columns);

            if (!MelmeTro.core.Utilities.IsNullOrEmpty(cacheKey))
            {
                SqlConditionNode criteria = AddEqualsCondition(null, parameters, nsoftware.IPWorks.ECertMgr.Ⴍ(12, 3, 675263644), 16, cacheKey);
                select.SetCriteria(criteria);
            }

            SqlBuilder builder = SqlBuilder.CreateBuilder();
            builder.SetStatement(select);
            SQLQuery query = new SQLQuery(SqlParser.Parse(builder.Build()), 1);
            return access.ExecuteQuery(query, parameters, 0) as IResultSet;
        }

        /// <summary>
        /// Each non-empty value adds its own equality condition; when both values are empty every
        /// row of the table is returned.
        /// </summary>
        private IResultSet QueryByConnection(IDataAccess access, string connectionValue, string driverValue)
        {
            QueryParameterCollection parameters = new QueryParameterCollection();
            SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
            columns.Add(new SqlWildcardColumn());

            SqlSelectStatement select = new SqlSelectStatement((Dialect)null);
            select.SetTable(cacheTable);
            select.SetColumns(columns);

            SqlConditionNode condition;
            if (!MelmeTro.core.Utilities.IsNullOrEmpty(connectionValue))
            {
                condition = AddEqualsCondition(null, parameters, StringResolver.DecodeString(0L, null, 994173679, 2), 16, connectionValue);
                select.AddCondition(condition);
            }

            if (!MelmeTro.core.Utilities.IsNullOrEmpty(driverValue))
            {
                condition = AddEqualsCondition(null, parameters, MelmeTro.core.ConnectionOption.DecodeString(15, 1116035813, 1), 16, driverValue);
                select.AddCondition(condition);
            }

            SqlBuilder builder = SqlBuilder.CreateBuilder();
            builder.SetStatement(select);
            SQLQuery query = new SQLQuery(SqlParser.Parse(builder.Build()), 1);
            return access.ExecuteQuery(query, parameters, 0) as IResultSet;
        }

        /// <summary>
        /// Renders the statement with SQLite build options, or returns null for a null statement;
        /// ComputeStatementHash uses the same rendering.
        /// </summary>
        public static string BuildSql(SqlReplicateStatement statement)
        {
            if (statement == null)
                return null;

            SqlBuilder builder = SqlBuilder.CreateBuilder();
            builder.SetBuildOptions(RebuildOptions.SQLite);
            return builder.Build(statement);
        }

        /// <summary>
        /// Concatenates hash, connection value and driver value, putting a fixed fallback string in
        /// place of a null part, then takes the MD5 digest and Base64-encodes it, so identical
        /// inputs always give the same key.
        /// </summary>
        public static string BuildCacheKey(string hash, string connectionValue, string driverValue)
        {
            return MelmeTro.core.Utilities.BASE64Encode(MelmeTro.core.Utilities.MD5Hash(MelmeTro.core.Utilities.GetBytes(
                hash
                + (connectionValue == null ? ResponseParser.DecodeStringAlternate(1, 333513043, '0') : connectionValue)
                + (driverValue == null ? ResponseParser.DecodeStringAlternate(3, 333513041, '\u0007') : driverValue))));
        }

        /// <summary>
        /// Returns the value of the first option whose name matches, ignoring case, or null when
        /// none matches or options is null.
        /// </summary>
        public static string ExtractOptionValue(SqlCollection<SqlCacheOption> options)
        {
            if (options == null)
                return null;

            foreach (SqlCacheOption option in options)
            {
                if (MelmeTro.core.Utilities.EqualIgnoreCase(option.GetOpName(), ResponseParser.DecodeStringFromTable(3, 851942327, '\0')))
                    return option.GetOpValue();
            }

            return null;
        }

        /// <summary>
        /// Base64 of the MD5 digest of the SQLite rendering, so two statements that render the same
        /// text share a hash.
        /// </summary>
        public static string ComputeStatementHash(SqlReplicateStatement statement)
        {
            if (statement == null)
                return null;

            SqlBuilder builder = SqlBuilder.CreateBuilder();
            builder.SetBuildOptions(RebuildOptions.SQLite);
            return MelmeTro.core.Utilities.BASE64Encode(MelmeTro.core.Utilities.MD5Hash(MelmeTro.core.Utilities.GetBytes(builder.Build(statement))));
        }

        /// <summary>
        /// Text over 4000 characters is replaced by a fixed prefix plus the Base64 MD5 digest of
        /// the text; shorter, null or empty values are returned unchanged.
        /// </summary>
        public static string NormalizeKey(string value)
        {
            if (!MelmeTro.core.Utilities.IsNullOrEmpty(value) && value.Length > 4000)
            {
                return ResponseParser.DecodeStringAlternate(6, 333530019, 'ù')
                    + MelmeTro.core.Utilities.BASE64Encode(MelmeTro.core.Utilities.MD5Hash(MelmeTro.core.Utilities.GetBytes(value)));
            }

            return value;
        }

        /// <summary>
        /// Reads each configured key property from the connection, stores it under a lowercased
        /// name and hands both to ComposeConnectionString.
        /// </summary>
        public static string BuildConnectionString(MelmeTro.core.ICoreConnection connection)
        {
            string[] keys = MelmeTro.core.ProviderOptions.Configurations.GetConfigAsStringArray(DbOptions.KeyProperties) as string[];
            MelmeTro.core.j2cs.JavaHashtable properties = new MelmeTro.core.j2cs.JavaHashtable();

            if (keys != null)
            {
                foreach (string key in keys)
                {
                    // Every configured key is stored, even when the connection returns no value
                    // for it.
                    properties.Put(StringCleaner.ToLower<string>(key, '̠', '̺'), connection.GetConnectionProperty(key));
                }
            }

            return ComposeConnectionString(keys, properties);
        }

        /// <summary>
        /// Returns null unless the cache data context is of the real-database type and its driver
        /// info lists key properties.
        /// </summary>
        public static string ResolveDriverOptions(MelmeTro.core.ICoreConnection connection)
        {
            object dataContext = connection.GetCacheDataContext(false);

            if (!(dataContext is prirolor.IRealDbDataAccess))
                return null;

            prirolor.IRealDbDataAccess realAccess = (prirolor.IRealDbDataAccess)dataContext;
            string[] keys = ((prirolor.DriverInfo)realAccess.GetDriverInfo()).KeyProperties as string[];

            if (keys == null)
                return null;

            return ComposeConnectionString(keys, realAccess.GetDriverProperties() as MelmeTro.core.j2cs.JavaHashtable);
        }

        /// <summary>
        /// Sorting the keys first makes the result independent of the order in which the keys were
        /// configured. Null or empty keys give null, names are lowercased before lookup, and only
        /// names found in properties are written.
        /// </summary>
        private static string ComposeConnectionString(string[] keys, MelmeTro.core.j2cs.JavaHashtable properties)
        {
            if (keys == null || keys.Length == 0)
                return null;

            keys = MelmeTro.core.Utilities.Sort(keys);
            MelmeTro.core.ConnectionStringBuilder builder = new MelmeTro.core.ConnectionStringBuilder();

            foreach (string name in keys)
            {
                string key = StringCleaner.ToLower<string>(name, ',', '6');
                if (properties.ContainsKey(key))
                    builder.SetOption(key, (string)properties.Get(key));
            }

            string value = builder.GetConnectionString();
            // Strings of at most 4000 characters are returned as built; longer ones are replaced
            // by a value computed from the string.
            if (value.Length <= 4000)
                return value;

            return string.Concat(TDS.Core.TDS_SspiToken.GetHashCodeOf<object>(value, 89, 't'));
        }

        /// <summary>
        /// Resolves the configured cache location; when it is an existing directory, the file name
        /// from ReplicateStatement.Label is appended after a path separator, and the result gets a
        /// fixed prefix.
        /// </summary>
        private static string GetDefaultCacheConnection(MelmeTro.core.EvdeFenConnection connection)
        {
            string location = App.Messaging.ConnectionBase.ResolveLocation(connection.ParseConnectionString().CacheLocation);
            if (System.IO.Directory.Exists(location))
                location = location + MelmeTro.core.j2cs.JavaFile.separator + ReplicateStatement.Label;

            return DaemonDataSourceFactory.ResolveName('x', 3, 1485130293, typeof(EncryptedEnvelopeStream)) + location;
        }

        private static bool SupportsCacheStatements(IDataAccess access)
        {
            DbOption options = access.GetDbOption();

            // A null capability string counts as supporting everything; otherwise writing requires
            // either of two capabilities together with a third one.
            bool canWrite = options.SqlCap == null
                || ((MelmeTro.core.Utilities.IndexOfIgnoreCase(options.SqlCap, nsoftware.IPWorks.ECertMgr.Ⴍ(13, 2, 675254056)) > -1
                        || MelmeTro.core.Utilities.IndexOfIgnoreCase(options.SqlCap, MelmeTro.Formatters.toitalic.Ⴃ(991554893, '\t', 8)) > -1)
                    && MelmeTro.core.Utilities.IndexOfIgnoreCase(options.SqlCap, ResponseParser.DecodeStringFromTable(2, 851953395, '}')) > -1);

            // Reading requires one more capability, and the data access is used directly only when
            // both checks pass.
            bool canRead = options.SqlCap == null
                || MelmeTro.core.Utilities.IndexOfIgnoreCase(options.SqlCap, ReturnValueCommand.DecodeTableEntry(1079459495, 28, 4, 6L)) > -1;

            return canWrite && canRead;
        }

        /// <summary>
        /// Adds one column set to a named parameter placeholder and registers the value under that
        /// name, so the statement text never contains the raw value.
        /// </summary>
        private static void AddColumnValue(SqlCollection<SqlColumn> columns, QueryParameterCollection parameters, string columnName, int dataType, object value)
        {
            string parameterName = ResponseParser.DecodeStringFromTable(2, 851942697, '\u0016') + parameters.Size();
            columns.Add(new SqlGeneralColumn(columnName, new SqlValueExpression(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 0, 675265718) + parameterName)));
            parameters.Add(new QueryParameter(parameterName, dataType, value));
        }

        /// <summary>
        /// Adds a parameter and returns an equality test on it, joined with AND to current when one
        /// is given; callers in this class always pass null.
        /// </summary>
        private static SqlConditionNode AddEqualsCondition(SqlConditionNode current, QueryParameterCollection parameters, string columnName, int dataType, object value)
        {
            string parameterName = MelmeTro.Formatters.toitalic.Ⴃ(991528566, '¯', 6) + parameters.Size();
            parameters.Add(new QueryParameter(parameterName, dataType, value));

            SqlExpression condition;
            if (current != null)
            {
                condition = new SqlCondition(current, SqlLogicalOperator.And,
                    new SqlCriteria(new SqlGeneralColumn(columnName), ComparisonType.EQUAL,
                        new SqlValueExpression(nsoftware.IPWorks.ECertMgr.Ⴍ(dataType, 0, 675265718) + parameterName)));
            }
            else
            {
                condition = new SqlCriteria(new SqlGeneralColumn(columnName), ComparisonType.EQUAL,
                    new SqlValueExpression(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 7, 675265713) + parameterName));
            }

            return condition as SqlConditionNode;
        }

        /// <summary>
        /// Runs before any member is used, so the lock object exists before the first static or
        /// instance call needs it.
        /// </summary>
        static CacheLoader()
        {
            QueryNormalizer2.RegisterResourceResolver();
            syncRoot = new object();
        }
    }
}
