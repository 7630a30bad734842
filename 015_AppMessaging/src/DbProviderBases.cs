/*
 * Provides abstract bases for an ADO.NET provider built on a session and result-set layer.
 * BatchingDataAdapter collects the commands DbDataAdapter hands it during Update and runs them
 * through a batch manager chosen from application configuration. ResultReader exposes an
 * IResultSet as a DbDataReader; RefreshRowState must run for each result before typed reads or
 * ordinal lookups, because it fills the column-type and ordinal maps and reads one row ahead to
 * answer HasRows. ParameterBase stores parameter state in plain fields and infers a DbType from
 * assigned values unless one was set explicitly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Security.Cryptography;

namespace App.Messaging
{
    using EvdeFen.Sql;

    /// <summary>
    /// Keeps commands and their derived parameters in two parallel lists; a command's identifier is
    /// its list position, and the same index is used for the batch manager's counts and errors, so
    /// the lists must only grow by AddToBatch and shrink together.
    /// </summary>
    public abstract class BatchingDataAdapter : System.Data.Common.DbDataAdapter
    {
        private int batchSize;
        /// <summary>
        /// Once SetBatchSize has run, Update no longer overwrites UpdateBatchSize with the
        /// session's BatchSize property.
        /// </summary>
        private bool batchSizeSet;
        /// <summary>
        /// Created lazily on the first ExecuteBatch and dropped by TerminateBatching, so the next
        /// batching run builds a new one from the configuration current at that time.
        /// </summary>
        private IBatchOperationMgr batchManager;
        private IList<IDbCommand> commands;
        private IList<QueryParameterCollection> commandParameters;
        /// <summary>
        /// May return null; Update then keeps the current UpdateBatchSize and CreateBatchManager
        /// leaves the manager unset.
        /// </summary>
        protected abstract PooledConnection2 GetConnection();
        internal int GetBatchSize()
        {
            return batchSize;
        }

        /// <summary>
        /// Zero is accepted and only negatives are rejected; the value goes to the batchSize field,
        /// not to UpdateBatchSize.
        /// </summary>
        internal void SetBatchSize(int value)
        {
            if (0 > value)
            {
                throw new ArgumentOutOfRangeException("value");
            }

            batchSizeSet = true;

            batchSize = value;
        }

        /// <summary>
        /// Gives each batching run empty lists before the first AddToBatch.
        /// </summary>
        protected override void InitializeBatching()
        {
            commands = new List<IDbCommand>();

            commandParameters = new List<QueryParameterCollection>();
        }

        /// <summary>
        /// Parameters are derived when the command is added and stored at the same index. The
        /// returned index is the identifier: the first command gets 0, the second 1, and so on.
        /// </summary>
        protected override int AddToBatch(IDbCommand command)
        {
            commands.Add(command);

            commandParameters.Add(((CommandBase)command).DeriveParameters());

            return commands.Count - 1;
        }

        /// <summary>
        /// Clears the manager as well as the lists, because AddCommandsToBatch resends every stored
        /// command on each ExecuteBatch.
        /// </summary>
        protected override void ClearBatch()
        {
            commands.Clear();

            commandParameters.Clear();

            batchManager.ClearBatch();
        }

        /// <summary>
        /// Sums the per-statement counts from the manager; for results {1, 0, 2} it returns 3.
        /// Every count is added before any error is thrown, and only the first non-null error is
        /// rethrown; later errors stay reachable through GetBatchedRecordsAffected.
        /// </summary>
        protected override int ExecuteBatch()
        {
            if (batchManager == null)
            {
                CreateBatchManager();
            }

            AddCommandsToBatch();

            int[] results = batchManager.ExecuteBatch();

            int rowUpdatedCount = 0;

            int i = 0;

            Exception ex = null;

            foreach (int count in results)
            {
                rowUpdatedCount += count;

                System.Exception batchError = batchManager.GetBatchError(i++);

                // The ex == null test keeps the earliest failing statement's error rather than the
                // last one.
                if (batchError != null && ex == null)
                {
                    ex = batchError;
                }
            }

            if (ex != null)
            {
                throw ex;
            }

            return rowUpdatedCount;
        }

        protected override void TerminateBatching()
        {
            batchManager = null;

            commands = null;

            commandParameters = null;
        }

        /// <summary>
        /// The identifier is checked against the manager's batch count; a command whose Parameters
        /// is null is treated as having none, so any parameterIndex then throws.
        /// </summary>
        protected override IDataParameter GetBatchedParameter(int commandIdentifier, int parameterIndex)
        {
            ValidateCommandIdentifier(commandIdentifier);

            IDbCommand command = commands[commandIdentifier];

            int count = command.Parameters == null ? 0 : command.Parameters.Count;

            if (parameterIndex < 0 || parameterIndex >= count)
            {
                throw new ArgumentOutOfRangeException("parameterIndex");
            }

            return (IDataParameter)command.Parameters[parameterIndex];
        }

        /// <summary>
        /// Always reports success to the base adapter; the per-statement count and error come from
        /// the manager at that identifier.
        /// </summary>
        protected override bool GetBatchedRecordsAffected(int commandIdentifier, out int recordsAffected, out Exception error)
        {
            recordsAffected = batchManager.GetBatchAffectedRows(commandIdentifier);

            error = batchManager.GetBatchError(commandIdentifier);

            return true;
        }

        private void ValidateCommandIdentifier(int commandIdentifier)
        {
            if (commandIdentifier < 0 || commandIdentifier >= batchManager.GetBatchCount())
            {
                throw new ArgumentOutOfRangeException("commandIdentifier");
            }
        }

        /// <summary>
        /// Unless SetBatchSize ran, UpdateBatchSize is taken from the session's BatchSize property
        /// with default 0 before the base Update starts batching; under DbDataAdapter rules 0 asks
        /// for the largest batch the provider supports.
        /// </summary>
        protected override int Update(DataRow[] dataRows, DataTableMapping tableMapping)
        {
            PooledConnection2 connection = GetConnection();

            if (connection != null && !batchSizeSet)
            {
                UpdateBatchSize = connection.session.GetIntProperty("BatchSize", 0);
            }

            return base.Update(dataRows, tableMapping);
        }

        /// <summary>
        /// Picks the manager in a fixed order: BatchOperationMode equal to "General" in any case
        /// wins, then IsBulkModeSupport true, else SqlBatch. For example, mode "general" with bulk
        /// support on still gives BatchOperationWrapper.
        /// </summary>
        private void CreateBatchManager()
        {
            DataAccessRegistry.AppConfig.GetConfigAsString(DbOptions.BatchOperationMode, null);

            PooledConnection2 connection = GetConnection();

            if (connection == null)
            {
                return;
            }

            bool flag = StringUtil.EqualsIgnoreCase("General", DataAccessRegistry.AppConfig.GetConfigAsString(DbOptions.BatchOperationMode, null));

            bool configAsBoolean = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.IsBulkModeSupport, false);

            if (flag)
            {
                batchManager = new BatchOperationWrapper(connection.session);
            }
            else if (configAsBoolean)
            {
                batchManager = new BatchOperationManager(connection.session);
            }
            else
            {
                batchManager = new SqlBatch(connection.session);
            }
        }

        /// <summary>
        /// Each command is turned into a parser from its CommandText and paired with the parameters
        /// stored at the same index when it was added.
        /// </summary>
        private void AddCommandsToBatch()
        {
            for (int i = 0; i < commands.Count; i++)
            {
                IDbCommand command = commands[i];

                QueryParameterCollection parameters = commandParameters[i];

                batchManager.AddBatch(((CommandBase)command).GetSqlParser(command.CommandText), parameters);
            }
        }
    }

    /// <summary>
    /// Wraps an IResultSet as a DbDataReader. RefreshRowState fetches the first row early to set
    /// HasRows, and firstRowUnread makes the first Read return that row instead of advancing again.
    /// A null results field is what marks the reader closed.
    /// </summary>
    public abstract class ResultReader : System.Data.Common.DbDataReader
    {
        private IResultSet results;

        /// <summary>
        /// Set once Next reports no more rows; EnsureReadable then refuses value reads until the
        /// next result resets it.
        /// </summary>
        private bool atEnd;

        /// <summary>
        /// Running total across results, kept by RefreshRowState together with
        /// recordsAffectedUnknown, which records that the latest result reported a negative count.
        /// </summary>
        private int recordsAffected;

        private bool recordsAffectedUnknown;

        private bool rowsAvailable;

        private string providerName;

        /// <summary>
        /// Type code for each ordinal of the current result; GetValue and GetFieldType index it
        /// directly, so it is only usable after RefreshRowState has filled it.
        /// </summary>
        private int[] columnTypes;

        /// <summary>
        /// Maps a lower-cased column alias to its first ordinal, making GetOrdinal
        /// case-insensitive.
        /// </summary>
        private Hashtable columnOrdinals;

        /// <summary>
        /// Flags passed to ResultFlags when GetSchemaTable builds the schema.
        /// </summary>
        private int settings;

        /// <summary>
        /// Run once by Close and then cleared, so repeated Close calls do not invoke the handlers
        /// again.
        /// </summary>
        internal EventHandler Closing;

        private EventHandler resultAdvanced;

        /// <summary>
        /// Subscription uses a compare-and-swap loop: it reads the current delegate, builds the
        /// combined one and stores it only if the field is still unchanged, retrying otherwise, so
        /// concurrent add and remove calls do not lose each other's handlers.
        /// </summary>
        internal event EventHandler ResultAdvanced
        {
            add
            {
                EventHandler eventHandler = resultAdvanced;

                EventHandler eventHandler2;

                do
                {
                    eventHandler2 = eventHandler;

                    EventHandler combined = (EventHandler)Delegate.Combine(eventHandler2, value);

                    eventHandler = Interlocked.CompareExchange(ref resultAdvanced, combined, eventHandler2);

                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler eventHandler = resultAdvanced;

                EventHandler eventHandler2;

                do
                {
                    eventHandler2 = eventHandler;

                    EventHandler combined = (EventHandler)Delegate.Remove(eventHandler2, value);

                    eventHandler = Interlocked.CompareExchange(ref resultAdvanced, combined, eventHandler2);

                }
                while (eventHandler != eventHandler2);
            }
        }

        private bool firstRowUnread = true;

        /// <summary>
        /// Stores its inputs only; row state, column types and ordinals stay unset until
        /// RefreshRowState runs.
        /// </summary>
        internal ResultReader(IResultSet resultSet, string provider, int dataAccessSettings)
        {
            results = resultSet;

            providerName = provider;

            settings = dataAccessSettings;
        }

        ~ResultReader()
        {
            Close();
        }

        /// <summary>
        /// Closing handlers run before the result set is closed, so they still see it open.
        /// GC.SuppressFinalize stops the finalizer from calling Close again.
        /// </summary>
        public override void Close()
        {
            if (Closing != null)
            {
                Closing(this, EventArgs.Empty);

                Closing = null;
            }

            if (results != null)
            {
                results.Close();

                results = null;
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an IMultipleResultSet can advance; on success RefreshRowState reloads row
        /// availability, affected counts and column maps for the new result.
        /// </summary>
        public override bool NextResult()
        {
            if (IsClosed)
            {
                throw MakeShopErrors.CreateDbException(500, "Invalid attempt to call NextResult when reader is closed.", new object[0]);
            }

            IResultSet resultSet = results;

            if (!(resultSet is IMultipleResultSet))
            {
                return false;
            }

            if ((resultSet as IMultipleResultSet).NextResult())
            {
                RefreshRowState();

                return true;
            }

            return false;
        }

        public override bool Read()
        {
            if (results == null)
            {
                throw MakeShopErrors.CreateDbException(300, null, null);
            }

            IResultSet resultSet = results;

            // A statement result whose current part reports a row count of zero or more carries no
            // rows to read, so the reader moves past it before reading.
            if (resultSet is StatementResultSet && (resultSet as StatementResultSet).GetCurrentResultSet().GetRowsAffected() >= 0)
            {
                NextResult();
            }

            if (atEnd)
            {
                return false;
            }

            // The row fetched ahead by RefreshRowState is already current, so the first Read
            // returns it without calling Next; later Reads advance the result set.
            if (rowsAvailable && firstRowUnread)
            {
                firstRowUnread = false;

                atEnd = false;
            }
            else
            {
                atEnd = !results.Next();
            }

            return !atEnd;
        }

        public override System.Collections.IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this);
        }

        /// <summary>
        /// Returns an empty string when the current result has no metadata instead of failing on
        /// the index.
        /// </summary>
        public override string GetName(int ordinal)
        {
            if (results.GetMetadata() == null)
            {
                return string.Empty;
            }

            return results.GetMetadata()[ordinal].GetColumnAlias();
        }

        /// <summary>
        /// Returns -1 when no column map exists, as with a result without metadata, but throws when
        /// a map exists and lacks the name. Lookup lower-cases the name, so "Id" and "ID" both
        /// match alias "id".
        /// </summary>
        public override int GetOrdinal(string name)
        {
            string key = name.ToLower();

            if (columnOrdinals == null)
            {
                return -1;
            }

            if (columnOrdinals.ContainsKey(key))
            {
                return (int)columnOrdinals[key];
            }

            throw ErrorFactory2.Create("DataException", "The column [{0}] does not exist", new object[] { name });
        }

        /// <summary>
        /// Strict and quoted flags are combined with a bitwise or; any failure while building is
        /// rethrown as a database exception carrying only the original message.
        /// </summary>
        public override DataTable GetSchemaTable()
        {
            try
            {
                return SchemaSupport.BuildColumnsSchema(results.GetMetadata(), providerName, ResultFlags.IsStrict(settings) | ResultFlags.IsQuoted(settings));
            }
            catch (Exception ex)
            {
                throw MakeShopErrors.CreateDbException(400, ex.Message, null);
            }
        }

        /// <summary>
        /// A null from the result set becomes DBNull.Value; otherwise the column's type code picks
        /// a SchemaSupport conversion, and values of any other code pass through unchanged.
        /// </summary>
        public override object GetValue(int ordinal)
        {
            EnsureReadable();

            object obj = results.GetValue(ordinal);

            if (obj == null)
            {
                return DBNull.Value;
            }

            switch (columnTypes[ordinal])
            {
                case 17:
                    {
                        return SchemaSupport.ToTimeSpan(obj);
                    }
                case 5:
                case 6:
                    {
                        return SchemaSupport.ToDateTime(obj);
                    }
                case 9:
                    {
                        return SchemaSupport.ToGuid(obj);
                    }
            }

            return obj;
        }

        /// <summary>
        /// Copies min(values.Length, FieldCount) values; a 3-slot array over 5 columns gets columns
        /// 0 to 2 and the method returns 3.
        /// </summary>
        public override int GetValues(object[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(ErrorFactory2.Format("DataReader values are null.", new object[0]));
            }

            EnsureReadable();

            int num = Math.Min(values.Length, FieldCount);

            for (int i = 0; i < num; i++)
            {
                values[i] = GetValue(i);
            }

            return num;
        }

        /// <summary>
        /// Goes through GetValue, so it needs a readable current row like GetValue does.
        /// </summary>
        public override bool IsDBNull(int ordinal)
        {
            return GetValue(ordinal) is DBNull;
        }

        public override Type GetFieldType(int ordinal)
        {
            return SchemaSupport.GetClrType(columnTypes[ordinal]);
        }

        /// <summary>
        /// Returns the assembly-qualified name of the mapped CLR type rather than a database type
        /// name, or null when no type is mapped.
        /// </summary>
        public override string GetDataTypeName(int ordinal)
        {
            Type fieldType = GetFieldType(ordinal);

            if (fieldType != null)
            {
                return fieldType.AssemblyQualifiedName;
            }

            return null;
        }

        /// <summary>
        /// Each typed getter asks the result set for the value under a requested type code, throws
        /// through ThrowNullValue on null, then casts; a value of another boxed type fails the
        /// cast.
        /// </summary>
        public override bool GetBoolean(int ordinal)
        {
            object value = results.GetValue(ordinal, 3);

            if (value == null)
            {
                ThrowNullValue();
            }

            return (bool)value;
        }

        public override byte GetByte(int ordinal)
        {
            object value = results.GetValue(ordinal, 2);

            if (value == null)
            {
                ThrowNullValue();
            }

            return (byte)value;
        }

        /// <summary>
        /// Convert.ToChar is used instead of a cast, so numeric and one-character string values are
        /// converted.
        /// </summary>
        public override char GetChar(int ordinal)
        {
            object value = results.GetValue(ordinal, 2);

            if (value == null)
            {
                ThrowNullValue();
            }

            return Convert.ToChar(value);
        }

        public override DateTime GetDateTime(int ordinal)
        {
            object value = results.GetValue(ordinal, 6);

            if (value == null)
            {
                ThrowNullValue();
            }

            return SchemaSupport.ToDateTime(value);
        }

        public override decimal GetDecimal(int ordinal)
        {
            object value = results.GetValue(ordinal, 7);

            if (value == null)
            {
                ThrowNullValue();
            }

            return (decimal)value;
        }

        public override double GetDouble(int ordinal)
        {
            object value = results.GetValue(ordinal, 8);

            if (value == null)
            {
                ThrowNullValue();
            }

            return (double)value;
        }

        public override float GetFloat(int ordinal)
        {
            object value = results.GetValue(ordinal, 15);

            if (value == null)
            {
                ThrowNullValue();
            }

            return (float)value;
        }

        /// <summary>
        /// The value is parsed from its string form; a string that is not a valid Guid is reported
        /// with the same error as a null value.
        /// </summary>
        public override Guid GetGuid(int ordinal)
        {
            object value = results.GetValue(ordinal, 16);

            if (value == null)
            {
                ThrowNullValue();
            }

            try
            {
                return new Guid((string)value);
            }
            catch (Exception)
            {
                ThrowNullValue();
                
                return Guid.Empty;
            }
        }

        public override short GetInt16(int ordinal)
        {
            object value = results.GetValue(ordinal, 10);

            if (value == null)
            {
                ThrowNullValue();
            }

            return (short)value;
        }

        public override int GetInt32(int ordinal)
        {
            object value = results.GetValue(ordinal, 11);

            if (value == null)
            {
                ThrowNullValue();
            }

            return (int)value;
        }

        public override long GetInt64(int ordinal)
        {
            object value = results.GetValue(ordinal, 12);

            if (value == null)
            {
                ThrowNullValue();
            }

            return (long)value;
        }

        public override string GetString(int ordinal)
        {
            object value = results.GetValue(ordinal, 16);

            if (value == null)
            {
                ThrowNullValue();
            }

            return (string)value;
        }

        /// <summary>
        /// A null buffer returns the full value length so callers can size a buffer first.
        /// Otherwise the length is clipped to the bytes left: a 10-byte value read at dataIndex 6
        /// with length 8 copies bytes 6 to 9 and returns 4.
        /// </summary>
        public override long GetBytes(int ordinal, long dataIndex, byte[] buffer, int bufferOffset, int length)
        {
            byte[] array = (byte[])results.GetValue(ordinal, 1);

            if (array == null)
            {
                ThrowNullValue();
            }

            if (buffer == null)
            {
                return (long)array.Length;
            }

            if (bufferOffset >= buffer.Length || bufferOffset < 0)
            {
                throw new IndexOutOfRangeException("bufferOffset");
            }

            if (((buffer.Length < bufferOffset + length) ? true : false))
            {
                throw new IndexOutOfRangeException("bufferOffset");
            }

            // For an empty value any non-negative dataIndex passes this check.
            bool flag = dataIndex < 0 || ((dataIndex >= (long)array.Length && array.Length > 0) ? true : false);

            if (flag)
            {
                throw new IndexOutOfRangeException("dataOffset");
            }

            if (((array.Length < dataIndex + length) ? true : false))
            {
                length = (int)((long)array.Length - dataIndex);
            }

            Buffer.BlockCopy(array, (int)dataIndex, buffer, bufferOffset, length);

            return (long)length;
        }

        /// <summary>
        /// Unlike GetBytes, a null buffer throws here. An empty string returns 0. The count is
        /// min(chars left after dataIndex, room after bufferOffset, length): text of 10 chars,
        /// dataIndex 4, a 5-char buffer at offset 2 and length 8 give min(6, 3, 8) = 3.
        /// </summary>
        public override long GetChars(int ordinal, long dataIndex, char[] buffer, int bufferOffset, int length)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(ErrorFactory2.Format("DataReader buffer is null.", new object[0]));
            }

            string text = GetString(ordinal);

            if (string.IsNullOrEmpty(text))
            {
                return 0L;
            }

            int num = Math.Min(text.Length - (int)dataIndex, buffer.Length - bufferOffset);

            num = Math.Min(num, length);

            for (int i = 0; i < num; i++)
            {
                buffer[i + bufferOffset] = text[i + (int)dataIndex];
            }

            return num;
        }

        /// <summary>
        /// Requests the value under type code 1002 and casts it to DecimalParts.
        /// </summary>
        public DecimalParts GetLargeObject(int ordinal)
        {
            object value = results.GetValue(ordinal, 1002);

            if (value == null)
            {
                ThrowNullValue();
            }

            return (DecimalParts)value;
        }

        internal TimeSpan GetTimeSpan(int ordinal)
        {
            object value = results.GetValue(ordinal, 17);

            if (value == null)
            {
                ThrowNullValue();
            }

            return SchemaSupport.ToTimeSpan(value);
        }

        /// <summary>
        /// Error 300 means no result set is attached, 302 that the rows are exhausted; before the
        /// first Read atEnd is still false, so this passes.
        /// </summary>
        private void EnsureReadable()
        {
            if (results == null)
            {
                throw MakeShopErrors.CreateDbException(300, null, null);
            }

            if (atEnd)
            {
                throw MakeShopErrors.CreateDbException(302, null, null);
            }
        }

        internal int GetColumnCount()
        {
            if (results.GetMetadata() == null)
            {
                return 0;
            }

            return results.GetMetadata().Length;
        }

        internal int GetRecordsAffected()
        {
            return recordsAffected;
        }

        /// <summary>
        /// Always 0; nesting is not tracked.
        /// </summary>
        internal int GetNestingDepth()
        {
            return 0;
        }

        /// <summary>
        /// Reflects only whether RefreshRowState found a first row for the current result, not
        /// whether rows remain.
        /// </summary>
        public override bool HasRows
        {
            get { return rowsAvailable; }
        }

        public override bool IsClosed
        {
            get { return results == null; }
        }

        /// <summary>
        /// Always throws, so code after its call sites runs only for non-null values.
        /// </summary>
        private void ThrowNullValue()
        {
            throw MakeShopErrors.CreateDbException(401, null, null);
        }

        /// <summary>
        /// Affected counts add up across results unless one is negative. Counts 2 then 3 give 5. A
        /// first result reporting -1 sets the total to -1; a following result reporting 4 then
        /// resets it to 0 and adds 4, giving 4. After 2, a -1 leaves the total at 2.
        /// </summary>
        internal void RefreshRowState()
        {
            if (results == null)
            {
                rowsAvailable = false;

                return;
            }

            rowsAvailable = results.Next();

            if (rowsAvailable)
            {
                firstRowUnread = true;
            }

            if (recordsAffectedUnknown)
            {
                recordsAffected = 0;
            }

            int num = 0;

            if (results != null)
            {
                num = results.GetRowsAffected();
            }

            recordsAffectedUnknown = num < 0;

            if (recordsAffectedUnknown && recordsAffected <= 0)
            {
                recordsAffected = num;
            }
            else if (!recordsAffectedUnknown)
            {
                recordsAffected += num;
            }

            // Each new result starts readable even if the previous one was read to the end.
            atEnd = false;

            ColumnInfo[] metadata = results.GetMetadata();

            if (metadata == null)
            {
                columnTypes = null;

                columnOrdinals = null;
            }
            else
            {
                // Both maps are rebuilt for each result; with duplicate aliases the first ordinal
                // is kept, so GetOrdinal returns the leftmost match.
                columnTypes = new int[metadata.Length];

                columnOrdinals = new Hashtable();

                for (int i = 0; i < metadata.Length; i++)
                {
                    columnTypes[i] = metadata[i].GetDataType();

                    string text = metadata[i].GetColumnAlias().ToLower();

                    if (!columnOrdinals.ContainsKey(text))
                    {
                        columnOrdinals.Add(text, i);
                    }
                }
            }

            // Raised only for ISPResultSet results, with the result set rather than the reader as
            // sender.
            if (resultAdvanced != null && results is ISPResultSet)
            {
                resultAdvanced(results, new EventArgs());
            }
        }
    }

    /// <summary>
    /// Empty abstract base; all collection members are left to subclasses.
    /// </summary>
    public abstract class ParameterCollectionBase : System.Data.Common.DbParameterCollection
    {
        protected ParameterCollectionBase()
        {
        }
    }

    /// <summary>
    /// Keeps parameter state in internal fields reached through Get and Set helpers, while the
    /// public DbParameter properties that ResetDbType assigns are abstract here and must be
    /// implemented by a subclass.
    /// </summary>
    public abstract class ParameterBase : System.Data.Common.DbParameter
    {
        internal DbType ParameterDbType;

        internal ParameterDirection DirectionKind;

        internal bool NullableFlag;

        internal string NameText;

        internal int SizeValue;

        internal string SourceColumnText;

        internal bool SourceColumnNullable;

        internal DataRowVersion SourceVersionValue;

        internal object ValueObject;

        /// <summary>
        /// When true, AssignValue stores values without replacing ParameterDbType.
        /// </summary>
        internal bool DbTypeExplicit;

        public ParameterBase()
        {
            DbTypeExplicit = false;
        }

        internal DbType GetDbType()
        {
            return ParameterDbType;
        }

        /// <summary>
        /// Any type set through here counts as explicit and stops later inference from values.
        /// </summary>
        internal void SetDbType(DbType dbType)
        {
            SetDbTypeExplicit(dbType, true);
        }

        internal void SetDbTypeExplicit(DbType dbType, bool isExplicit)
        {
            ParameterDbType = dbType;

            DbTypeExplicit = isExplicit;
        }

        internal ParameterDirection GetDirection()
        {
            return DirectionKind;
        }

        internal void SetDirection(ParameterDirection direction)
        {
            DirectionKind = direction;
        }

        internal bool GetNullableFlag()
        {
            return NullableFlag;
        }

        internal void SetNullableFlag(bool nullable)
        {
            NullableFlag = nullable;
        }

        internal string GetParameterName()
        {
            return NameText;
        }

        internal void SetParameterName(string name)
        {
            NameText = name;
        }

        internal int GetSize()
        {
            return SizeValue;
        }

        internal void SetSize(int size)
        {
            SizeValue = size;
        }

        internal string GetSourceColumn()
        {
            return SourceColumnText;
        }

        internal void SetSourceColumn(string sourceColumn)
        {
            SourceColumnText = sourceColumn;
        }

        internal bool IsSourceColumnNullable()
        {
            return SourceColumnNullable;
        }

        internal void SetSourceColumnNullable(bool nullable)
        {
            SourceColumnNullable = nullable;
        }

        internal DataRowVersion GetSourceVersion()
        {
            return SourceVersionValue;
        }

        internal void SetSourceVersion(DataRowVersion version)
        {
            SourceVersionValue = version;
        }

        internal object GetParameterValue()
        {
            return ValueObject;
        }

        /// <summary>
        /// Resets more than the type: value, name, source column, nullability, source version and
        /// direction go back to defaults, and later values will infer their type again.
        /// </summary>
        public override void ResetDbType()
        {
            ValueObject = null;

            ParameterDbType = DbType.Object;

            DbTypeExplicit = false;

            ParameterName = null;

            SourceColumn = null;

            IsNullable = true;

            SourceVersion = DataRowVersion.Current;

            Direction = ParameterDirection.Input;
        }

        /// <summary>
        /// A null or empty name throws instead of returning false.
        /// </summary>
        internal static bool HasAtPrefix(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            return name.StartsWith("@");
        }

        internal string GetNameWithoutPrefix()
        {
            if (string.IsNullOrEmpty(ParameterName))
            {
                return ParameterName;
            }

            if (ParameterName.StartsWith("@"))
            {
                return ParameterName.Substring(1);
            }

            return ParameterName;
        }

        /// <summary>
        /// Byte arrays are trimmed to Size first. When no type was set explicitly, the type is
        /// inferred in order: null gives Object, a Stream or byte array gives Binary, anything else
        /// is mapped from its CLR type.
        /// </summary>
        internal void AssignValue(object value)
        {
            if (value != null && value is byte[])
            {
                byte[] array = (byte[])value;
                // Byte arrays are cut down to SizeValue when longer, and kept as they are when
                // shorter. For example, a 10-byte array with Size 4 becomes 4 bytes, and with Size
                // 0 it is kept whole.
                if (((SizeValue > 0 && array.Length != SizeValue) ? true : false))
                {
                    int num = ((SizeValue < array.Length) ? SizeValue : array.Length);

                    Array.Resize<byte>(ref array, num);

                    value = array;
                }
            }

            ValueObject = value;

            if (!DbTypeExplicit)
            {
                if (value == null)
                {
                    ParameterDbType = DbType.Object;
                }
                else if (value is Stream)
                {
                    ParameterDbType = DbType.Binary;
                }
                else if (value is byte[])
                {
                    ParameterDbType = DbType.Binary;

                    // With an inferred type the stored value is the trimmed array wrapped in a
                    // ByteStream2, not the array itself; with an explicit type the array is stored
                    // unwrapped.
                    ValueObject = new ByteStream2((byte[])value);
                }
                else
                {
                    ParameterDbType = ProviderHelper.ToDbType(value.GetType());
                }
            }
        }
    }

    /// <summary>
    /// Empty abstract base; all factory methods are left to subclasses.
    /// </summary>
    public abstract class ProviderFactoryBase : System.Data.Common.DbProviderFactory
    {
        protected ProviderFactoryBase()
        {
        }
    }
}
