/*
 * Wraps one ADO.NET connection for a provider chosen by name, and holds at most one current
 * command, one open reader and one transaction at a time. Callers follow a fixed order: Open, then
 * Prepare, PrepareStoredProcedure or UseCommand, then AddParameter, then ExecuteQuery or
 * ExecuteNonQuery, then the row getters or GetAffectedRows. Execute turns the queued
 * QueryParameter2 list into provider parameters, naming unnamed ones with the provider's prefix,
 * and attaches the open transaction if there is one. The provider object also drives identifier
 * quoting, SQL type names and table-name building for SqlHelper and other SQL generators.
 */
using System;
using System.Data;
using System.Data.Common;
using EvdeFen.Sql;

namespace App.Messaging
{
    internal partial class DatabaseSession
    {
        /// <summary>
        /// Parameters queued by AddParameter for the next Execute. ResetCommand empties the list,
        /// and so does a successful execution, so it never carries over between statements.
        /// </summary>
        private ItemList<QueryParameter2> parameters;
        /// <summary>
        /// Public mutable shortcuts for common DbType values. SqlHelper.ExecuteParameterized binds
        /// every value with StringType.
        /// </summary>
        public static DbType StringType = DbType.String;
        public static DbType Int32Type = DbType.Int32;
        public static DbType DoubleType = DbType.Double;
        public static DbType Int64Type = DbType.Int64;
        public static DbType DateTimeType = DbType.DateTime;
        public static DbType DecimalType = DbType.Decimal;
        public static DbType TimeType = DbType.Time;
        private const string DefaultProviderName = "Community.CsharpSqlite.SQLiteClient.SqliteConnection";
        private DbConnection connection;
        private DbDataReader reader;
        /// <summary>
        /// Holds -1 until ExecuteNonQuery succeeds, then the count returned by the provider. Every
        /// ResetCommand and Execute resets it to -1.
        /// </summary>
        private int affectedRows;
        private DbCommand command;
        private ConnectionOptions2 options;
        private ProviderBase provider;
        private string connectionString;
        private string schemaName;
        private string providerName;
        /// <summary>
        /// True when the current command came from UseCommand. ResetCommand then leaves it
        /// undisposed because the caller owns it.
        /// </summary>
        private bool isExternalCommand;
        /// <summary>
        /// Every ResetCommand resets this to Default. SetCommandBehavior only takes effect if it is
        /// called after Prepare and before ExecuteQuery.
        /// </summary>
        private CommandBehavior commandBehavior;
        /// <summary>
        /// Non-null only between BeginTransaction and CommitTransaction or RollbackTransaction.
        /// Execute attaches it to each command.
        /// </summary>
        private DbTransaction transaction;

        /// <summary>
        /// The shorter constructors fill in ConnectionState2.Disposed, new default options and a
        /// null schema name.
        /// </summary>
        public DatabaseSession(string providerName, string connectionString)
            : this(providerName, connectionString, ConnectionState2.Disposed, new ConnectionOptions2())
        {
        }

        public DatabaseSession(string providerName, string connectionString, ConnectionOptions2 options)
            : this(providerName, connectionString, ConnectionState2.Disposed, options)
        {
        }

        public DatabaseSession(string providerName, string connectionString, ConnectionState2 kind, ConnectionOptions2 options)
            : this(providerName, connectionString, kind, options, null)
        {
        }

        public DatabaseSession(string providerName, string connectionString, ConnectionState2 kind, ConnectionOptions2 options, string schemaName)
        {
            parameters = new ItemList<QueryParameter2>();
            // A null string is rejected before any provider lookup, so a session never exists
            // without a connection string.
            if (connectionString == null)
            {
                throw new InvalidOperationException(ErrorFactory2.Format("Connection string cannot be null.", new string[0]));
            }
            this.connectionString = connectionString;
            this.providerName = providerName;
            // The field keeps the name as passed. Only the local used for lookup falls back to the
            // default provider name, so GetProviderName can still return null or empty.
            if (providerName == null || providerName.Length <= 0)
            {
                providerName = "Community.CsharpSqlite.SQLiteClient.SqliteConnection";
            }
            // Lookup by name comes first. The kind argument is used only when no provider matches
            // the name, and the name is then recorded on the kind-based provider.
            provider = ProviderBase.CreateProvider(providerName);
            if (provider == null)
            {
                provider = ProviderBase.CreateFromKind(kind);
                provider.SetProviderName(providerName);
            }
            this.options = options;
            // schemaName stays null unless given. A null or empty value turns off schema prefixes
            // in BuildQualifiedName.
            this.schemaName = schemaName;
        }

        public string GetConnectionString()
        {
            return connectionString;
        }

        public void SetConnectionString(string value)
        {
            connectionString = value;
        }

        public string GetProviderName()
        {
            return providerName;
        }

        /// <summary>
        /// Only the Closed state counts as closed. A connection that is Open, Connecting or Broken
        /// reports false, so Open will not replace it.
        /// </summary>
        public bool IsClosed()
        {
            if (connection == null)
            {
                return true;
            }
            return connection.State == ConnectionState.Closed;
        }

        /// <summary>
        /// Does nothing when a connection is already live, so calling Open again is harmless.
        /// </summary>
        public void Open()
        {
            if (!IsClosed())
            {
                return;
            }
            // The provider may return a connection that is already open or still closed. The state
            // check below opens only a closed one.
            connection = provider.OpenConnection(connectionString);
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }
            ApplyPragmas();
        }

        private void ApplyPragmas()
        {
            if (provider == null || !(provider is SqliteDialect))
            {
                return;
            }
            try
            {
                ExecuteStatement("PRAGMA journal_mode = OFF;");
                ExecuteStatement("PRAGMA synchronous = OFF;");
                ExecuteStatement("PRAGMA auto_vacuum = 1;");
                ExecuteStatement("PRAGMA count_changes = 0;");
            }
            catch (Exception)
            {
            }
        }

        public static void PrepareParameter(ProviderBase provider, DbParameter parameter)
        {
        }

        /// <summary>
        /// Goes through the normal Prepare and Execute path. It therefore discards queued
        /// parameters, any open reader and the previous owned command.
        /// </summary>
        private void ExecuteStatement(string sql)
        {
            Prepare(sql, false);
            ExecuteNonQuery();
        }

        public bool HasNoTransaction()
        {
            return transaction == null;
        }

        /// <summary>
        /// Passing false starts a transaction on the open connection. Passing true does nothing and
        /// does not commit a transaction already running.
        /// </summary>
        public void SetAutoCommit(bool autoCommit)
        {
            if (!autoCommit)
            {
                BeginTransaction();
            }
        }

        public void CommitTransaction()
        {
            // The reader is closed before the transaction ends, so no result set from this session
            // stays open across the commit. Clearing the field afterwards makes HasNoTransaction
            // report true.
            CloseReader();
            if (transaction != null)
            {
                transaction.Commit();
                transaction = null;
            }
        }

        public void RollbackTransaction()
        {
            // Follows the same order as CommitTransaction: close the reader, roll back, then clear
            // the field.
            CloseReader();
            if (transaction != null)
            {
                transaction.Rollback();
                transaction = null;
            }
        }

        /// <summary>
        /// Throws through EnsureConnection if Open has not set a connection.
        /// </summary>
        private void BeginTransaction()
        {
            EnsureConnection();
            transaction = connection.BeginTransaction();
        }

        public void SetCommandBehavior(CommandBehavior behavior)
        {
            commandBehavior = behavior;
        }

        /// <summary>
        /// Releases reader, command, connection and transaction in that order, each in its own try,
        /// so a failure in one step never stops the rest. Unlike ResetCommand, this also disposes a
        /// command that came from UseCommand. After a normal run Open can create a new connection.
        /// </summary>
        public void Close()
        {
            CloseReader();
            try
            {
                if (command != null)
                {
                    command.Dispose();
                    command = null;
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                    connection = null;
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                    transaction = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shared first step of Prepare, PrepareStoredProcedure and UseCommand. It requires a
        /// connection, drops the reader and queued parameters, and resets affectedRows and
        /// commandBehavior.
        /// </summary>
        private void ResetCommand()
        {
            EnsureConnection();
            CloseReader();
            parameters.Clear();
            affectedRows = -1;
            commandBehavior = CommandBehavior.Default;
            // Only a command this session created is disposed. The field is not nulled here
            // because the caller assigns the replacement right after.
            if (command != null && !isExternalCommand)
            {
                try
                {
                    command.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Call AddParameter only after this, because ResetCommand empties the parameter list.
        /// </summary>
        public void Prepare(string sql, bool flag)
        {
            ResetCommand();
            command = CreateCommand(sql, flag);
            isExternalCommand = false;
        }

        public void PrepareStoredProcedure(string procedureName)
        {
            ResetCommand();
            command = CreateCommand(procedureName, false);
            // The procedure name becomes the command text, and the command type is switched so the
            // provider calls it as a stored procedure.
            command.CommandType = CommandType.StoredProcedure;
            isExternalCommand = false;
        }

        /// <summary>
        /// The external command runs with this session's parameters and transaction, but
        /// ResetCommand never disposes it.
        /// </summary>
        public void UseCommand(DbCommand externalCommand)
        {
            ResetCommand();
            command = externalCommand;
            isExternalCommand = true;
        }

        /// <summary>
        /// Needs the connection set by Open. Each command gets the timeout from the options object
        /// passed to the constructor.
        /// </summary>
        public DbCommand CreateCommand(string sql, bool flag)
        {
            DbCommand newCommand = connection.CreateCommand();
            newCommand.CommandTimeout = options.CommandTimeout;
            newCommand.CommandText = sql;
            return newCommand;
        }

        /// <summary>
        /// The finally clears the field even when Close throws. Later getters then throw the
        /// no-result-set error instead of touching that reader.
        /// </summary>
        public void CloseReader()
        {
            try
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                reader = null;
            }
        }

        public void ExecuteNonQuery()
        {
            Execute(false);
        }

        public void ExecuteQuery()
        {
            Execute(true);
        }

        /// <summary>
        /// Queues a positional parameter. QueryParameter2 converts the value to the DbType right
        /// away, and the parameter gets a name only at execution.
        /// </summary>
        public void AddParameter(DbType dbType, object value)
        {
            parameters.Add(new QueryParameter2(dbType, value));
        }

        public void AddParameter(QueryParameter2 parameter)
        {
            parameters.Add(parameter);
        }

        public IDataReader GetReader()
        {
            EnsureReader();
            return reader;
        }

        /// <summary>
        /// Core of both execute paths. It rebuilds the command's parameter collection from the
        /// queued list every time, so a prepared command can run again after new AddParameter
        /// calls.
        /// </summary>
        private void Execute(bool query)
        {
            if (command == null)
            {
                throw new InvalidOperationException(ErrorFactory2.Format("No prepared statement to execute.", new string[0]));
            }
            string prefix = GetParameterPrefix();
            command.Parameters.Clear();
            // The transaction is attached only when one is open. Otherwise the command keeps
            // whatever Transaction it already had.
            if (transaction != null)
            {
                command.Transaction = transaction;
            }
            // Any earlier reader is closed before executing, because the new result replaces it.
            CloseReader();
            affectedRows = -1;
            // Only unnamed parameters are counted, so generated names run p0, p1, ... in queue
            // order. With prefix "@", the queue [unnamed, named "id", unnamed] gives "@p0", "@id",
            // "@p1".
            int unnamedIndex = 0;
            for (int index = 0; index < parameters.Count(); index++)
            {
                QueryParameter2 parameter = parameters.Get(index);
                // The provider may map the requested DbType to another type and then converts the
                // value to match. DateValue wrappers are unwrapped to DateTime first.
                DbType dbType = provider.MapDbType(parameter.GetDbType());
                object rawValue = parameter.GetValue();
                if (rawValue is DateValue)
                {
                    rawValue = ((DateValue)rawValue).GetDateTime();
                }
                object value = provider.ConvertValue(rawValue, dbType);
                DbParameter dbParameter = command.CreateParameter();
                if (parameter.HasName())
                {
                    dbParameter.ParameterName = prefix + parameter.GetName();
                }
                else
                {
                    dbParameter.ParameterName = prefix + "p" + unnamedIndex++;
                }
                dbParameter.DbType = dbType;
                PrepareParameter(provider, dbParameter);
                // A null value is sent as DBNull.Value, which ADO.NET uses for SQL NULL.
                dbParameter.Value = value == null ? DBNull.Value : value;
                command.Parameters.Add(dbParameter);
            }
            try
            {
                if (query)
                {
                    reader = command.ExecuteReader(commandBehavior);
                }
                else
                {
                    affectedRows = command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Provider errors are rethrown as a plain Exception that carries only the text
                // from StringUtil.GetExceptionMessage. The queued parameters then stay in place
                // until the next ResetCommand.
                throw new Exception(GetErrorMessage(ex));
            }
            // The list is cleared only after success, so a further Execute with no new
            // AddParameter calls binds no parameters.
            parameters.Clear();
        }

        private string GetErrorMessage(Exception ex)
        {
            return StringUtil.GetExceptionMessage(ex);
        }

        public int GetFieldCount()
        {
            EnsureReader();
            return reader.FieldCount;
        }

        internal ProviderBase GetProvider()
        {
            return provider;
        }

        public bool ReadNext()
        {
            EnsureReader();
            return reader.Read();
        }

        public string GetColumnName(int ordinal)
        {
            EnsureReader();
            return reader.GetName(ordinal);
        }

        /// <summary>
        /// Returns -1 after a query, after a failure, or before any execution.
        /// </summary>
        public int GetAffectedRows()
        {
            return affectedRows;
        }

        public object GetValue(int ordinal)
        {
            EnsureReader();
            return reader.GetValue(ordinal);
        }

        /// <summary>
        /// Maps a database NULL to null instead of calling GetString on it.
        /// </summary>
        public string GetString(int ordinal)
        {
            EnsureReader();
            if (reader.IsDBNull(ordinal))
            {
                return null;
            }
            return reader.GetString(ordinal);
        }

        public int GetInt(int ordinal)
        {
            EnsureReader();
            return reader.GetInt32(ordinal);
        }

        public double GetDouble(int ordinal)
        {
            EnsureReader();
            return reader.GetDouble(ordinal);
        }

        public string QuoteIdentifier3(string name)
        {
            return FormatIdentifier(name, true);
        }

        /// <summary>
        /// With quote true, the provider's quoting rule is used as is. Otherwise the name's case is
        /// adjusted, then the name is placed into the provider's identifier pattern with
        /// string.Format. When both case rules apply, lowercase runs last and wins. With a pattern
        /// "[{0}]" and neither rule, "Orders" becomes "[Orders]".
        /// </summary>
        public string FormatIdentifier(string name, bool quote)
        {
            if (quote)
            {
                return provider.GetRebuildOptions().QuoteIdentifier(name);
            }
            if (provider.RequiresRowIdColumn())
            {
                name = name.ToUpper();
            }
            if (provider.SupportsDefaultValues())
            {
                name = name.ToLower();
            }
            return string.Format(provider.GetRebuildOptions().GetIdentifierQuotePattern(), name);
        }

        public string RenderSql(SqlParser parser)
        {
            return provider.BuildSelect(parser);
        }

        /// <summary>
        /// The two shorter overloads fix scale at 6. For decimal types the size also serves as
        /// precision, so size 18 asks the provider for a decimal of (18, 6).
        /// </summary>
        public string GetSqlType(string typeName, int size)
        {
            return GetSqlType(false, typeName, size, 6);
        }

        public string GetSqlType(bool unicode, string typeName, int size)
        {
            return GetSqlType(unicode, typeName, size, 6);
        }

        /// <summary>
        /// Maps a numeric type code to the provider's type name. Codes not listed fall to the
        /// string type, sized as size times GetCharacterWidth. Code 5 gives the datetime name
        /// instead of the date name when ConvertDateToDateTime is set.
        /// </summary>
        public string GetSqlTypeForCode(bool unicode, int typeCode, int size, int precision, int scale)
        {
            int width = GetCharacterWidth();
            switch (typeCode)
            {
                case 2:
                    return provider.TinyIntTypeName();
                case 3:
                    return provider.BooleanTypeName();
                case 11:
                    return provider.Int32TypeName();
                case 12:
                    return provider.Int64TypeName();
                case 8:
                case 15:
                    return provider.DoubleTypeName();
                case 7:
                    return provider.GetDecimalTypeName(precision, scale);
                case 5:
                    if (options.ConvertDateToDateTime)
                    {
                        return provider.DateTimeTypeName();
                    }
                    return provider.GetDateTypeName();
                case 6:
                    return provider.DateTimeTypeName();
                case 17:
                    return provider.TimeTypeName();
                default:
                    return provider.GetStringTypeName(unicode, size * width);
            }
        }

        /// <summary>
        /// Oracle providers use width 1. Every other provider takes BytesPerCharacter from the
        /// options, so size 50 with 2 bytes per character asks for a string type of 100.
        /// </summary>
        private int GetCharacterWidth()
        {
            int width = 1;
            if (!(provider is OracleProvider))
            {
                width = options.BytesPerCharacter;
            }
            return width;
        }

        /// <summary>
        /// A null or empty type name is treated as "string". The resolved .NET type picks the
        /// provider type name. Any type not listed, string included, becomes the provider's string
        /// type sized by size times the character width. DateTime always maps to the datetime name
        /// here.
        /// </summary>
        public string GetSqlType(bool unicode, string typeName, int size, int scale)
        {
            if (typeName == null || typeName.Length <= 0)
            {
                typeName = "string";
            }
            int width = GetCharacterWidth();
            Type type = ProviderHelper.ResolveTypeOrString(typeName);
            if (type == typeof(byte))
            {
                return provider.TinyIntTypeName();
            }
            if (type == typeof(bool))
            {
                return provider.BooleanTypeName();
            }
            if (type == typeof(int))
            {
                return provider.Int32TypeName();
            }
            if (type == typeof(long))
            {
                return provider.Int64TypeName();
            }
            if (type == typeof(double))
            {
                return provider.DoubleTypeName();
            }
            if (type == typeof(DateTime))
            {
                return provider.DateTimeTypeName();
            }
            if (type == typeof(decimal))
            {
                return provider.GetDecimalTypeName(size, scale);
            }
            if (type == typeof(TimeSpan))
            {
                return provider.TimeTypeName();
            }
            return provider.GetStringTypeName(unicode, size * width);
        }

        public string[] GetTableNames(string schema)
        {
            return SqlHelper.GetTableNames(connection, schema);
        }

        /// <summary>
        /// Returns the first character of the provider's parameter format, or the format itself
        /// when it is null or empty. For a format such as "@{0}" the prefix is "@", which Execute
        /// puts in front of every parameter name.
        /// </summary>
        public string GetParameterPrefix()
        {
            string format = provider.GetParameterFormat();
            if (!StringUtil.IsNullOrEmpty(format))
            {
                return StringHelper.Substring(format, 0, 1);
            }
            return format;
        }

        /// <summary>
        /// For SQL Server, both names are wrapped in single quotes. The schema comes from the
        /// session, or from the source table when the session has none. With session schema null,
        /// source schema "dbo", source alias "Old" and target alias "New", the provider receives
        /// 'dbo.Old' and 'New'. Other providers get QuoteTable for the source and their own quoting
        /// for the target.
        /// </summary>
        public string BuildJoinCondition(SqlTable source, SqlTable target)
        {
            if (provider is SqlServerProvider)
            {
                string schema = schemaName;
                if (schema == null)
                {
                    schema = source.GetSchema();
                }
                string sourceName = source.GetAlias();
                if (schema != null)
                {
                    sourceName = schema + "." + sourceName;
                }
                sourceName = "'" + sourceName + "'";
                return provider.BuildRenameSql(sourceName, "'" + target.GetAlias() + "'");
            }
            return provider.BuildRenameSql(QuoteTable(source), provider.QuoteName(target.GetAlias()));
        }

        public bool SupportsSchemaQueries()
        {
            return provider.SupportsTransactions();
        }

        public bool SupportsBatches()
        {
            return provider.SupportsSelectLimit();
        }

        public bool UsesAlternateProvider()
        {
            return GetProvider() is OracleProvider;
        }

        /// <summary>
        /// Checks only that a connection object exists, not what state it is in.
        /// </summary>
        private void EnsureConnection()
        {
            if (connection == null)
            {
                throw new InvalidOperationException(ErrorFactory2.Format("Commands could not be executed because the Java DB is not open.", new string[0]));
            }
        }

        /// <summary>
        /// Every reader getter throws this when ExecuteQuery has not produced a reader, or after
        /// CloseReader, a commit, a rollback or a new Prepare cleared it.
        /// </summary>
        private void EnsureReader()
        {
            if (reader == null)
            {
                throw new InvalidOperationException(ErrorFactory2.Format("No result set is currently available.", new string[0]));
            }
        }

        public string QuoteTable(SqlTable table)
        {
            return BuildTableName(table, false);
        }

        /// <summary>
        /// Builds catalog.schema.name from the table's own qualifiers, each bracketed or passed
        /// through FormatIdentifier. SystemDataSqliteProvider ignores both qualifiers. A table
        /// without its own schema goes through BuildQualifiedName, which applies the session schema
        /// instead.
        /// </summary>
        public string BuildTableName(SqlTable table, bool useBrackets)
        {
            string result = "";
            bool skipQualifiers = provider is SystemDataSqliteProvider;
            if (table.GetCatalog() != null && !skipQualifiers)
            {
                result = (useBrackets ? "[" + table.GetCatalog() + "]" : FormatIdentifier(table.GetCatalog(), false)) + ".";
            }
            if (table.GetSchema() != null && !skipQualifiers)
            {
                result = result + (useBrackets ? "[" + table.GetSchema() + "]" : FormatIdentifier(table.GetSchema(), false)) + "." + (useBrackets ? "[" + table.GetAlias() + "]" : FormatIdentifier(table.GetAlias(), false));
            }
            else
            {
                result = BuildQualifiedName(table.GetAlias(), useBrackets);
            }
            return result;
        }

        public string QuoteName(string name)
        {
            return BuildQualifiedName(name, false);
        }

        /// <summary>
        /// When the name contains the session schema followed by a dot (ignoring case), the text up
        /// to and including that schema and dot is removed. The session schema, if set, is then put
        /// in front. With schema "app" and brackets, "APP.users" becomes "users" and then
        /// "[app].[users]".
        /// </summary>
        public string BuildQualifiedName(string name, bool useBrackets)
        {
            if (schemaName != null && name.ToLower().Contains(schemaName.ToLower() + "."))
            {
                name = StringHelper.Substring(name, name.ToLower().IndexOf(schemaName.ToLower()) + schemaName.Length + 1);
            }
            if (schemaName != null && !schemaName.Equals(""))
            {
                name = (useBrackets ? "[" + schemaName + "]" : FormatIdentifier(schemaName, false)) + "." + (useBrackets ? "[" + name + "]" : FormatIdentifier(name, false));
            }
            else
            {
                name = useBrackets ? "[" + name + "]" : FormatIdentifier(name, false);
            }
            return name;
        }

        public string GetSchemaName()
        {
            return schemaName;
        }

        public ConnectionOptions2 GetOptions()
        {
            return options;
        }

        /// <summary>
        /// Passes straight to the connection's GetSchema. Collection names and restriction order
        /// depend on the provider.
        /// </summary>
        public DataTable GetSchema(string collectionName, string[] restrictions)
        {
            return connection.GetSchema(collectionName, restrictions);
        }
    }
}
