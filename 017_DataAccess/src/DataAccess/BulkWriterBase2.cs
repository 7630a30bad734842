using System;
using System.Data;
using System.Data.Common;
using System.Text;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;


namespace DataAccess
{
    internal abstract class BulkWriterBase2
    {
        protected bool isEnabled = true;
        protected internal prirolor.RealDbDataAccess DataAccess;
        protected internal EvdeFen.Sql.ILogger Logger;
        protected internal int Verbosity;
        protected internal BulkTransferWriter2 Callback;
        protected internal JavaHashtable<string, object> ValueCache;
        protected internal BulkWriterBase2(prirolor.RealDbDataAccess dbda, EvdeFen.Sql.ILogger logger, int verbosity)
        {
            this.DataAccess = dbda;
            this.Logger = logger;
            this.Verbosity = verbosity;
        }

        public abstract BulkTransferResult Execute(IResultSet input, SqlTable targetTable, ColumnInfo[] metadata, int[] indice, BulkWriteOptions options);
        protected internal abstract string BuildCommandText(SqlTable dstTable, ColumnInfo[] dstCols, int[] srcColIndices);

        public void SetCallback(BulkTransferWriter2 callback)
        {
            this.Callback = callback;
        }

        public void SetEnabled(bool valToSet)
        {
            this.isEnabled = valToSet;
        }

        protected internal BulkTransferResult ExecuteBulkWrite(DbCommand cmd, DataTable bulkdt, IResultSet input, ColumnInfo[] metadata,
                int[] indice, BulkWriteOptions options)
        {
            BulkTransferResult retVal = new BulkTransferResult();

            int batchSize = options.BatchSize;
            int xactSize = options.TransactionSize;
            // A transaction never commits in the middle of a batch. With BatchSize 500 and
            // TransactionSize 200, commits happen every 500 rows.
            if (xactSize > 0 && xactSize < batchSize)
            {
                xactSize = batchSize;
            }
            ColumnInfo[] inputMetadata = input.GetMetadata();
            int[] timeCheck = GetColumnIndexes(inputMetadata, options.TimeCheckColumn, options.CaseSensitive);
            int timeCheckColumnIndex = timeCheck[0];
            retVal.ValueType = timeCheck[1];
            bool checkStringSizes = options.CheckAction(2) && metadata != null && metadata.Length > 0
                    && DataAccess.GetDbFactory().CheckStringSizes();

            DbTransaction xact = null;
            DbDataAdapter ida = DataAccess.CreateAdapter() as DbDataAdapter;
            ida.InsertCommand = cmd;
            DataAccess.ApplyStatementTimeout(ida.InsertCommand, options.CommandTimeout);
            // When disabled, UpdateBatchSize keeps the adapter default, while rows are still
            // gathered and flushed in batchSize groups.
            if (this.isEnabled)
            {
                ida.UpdateBatchSize = batchSize;
            }
            int bindcolumncount = 0;
            for (int i = 0; i < indice.Length; ++i)
            {
                if (indice[i] == -1)
                {
                    continue;
                }
                ++bindcolumncount;
            }
            // Holds only bound columns, packed in order, so index k lines up with command
            // parameter k and DataTable column k, both of which skip -1 entries the same way.
            object[] originalRows = new Object[bindcolumncount];
            bool[] ok = null;
            this.ValueCache = new JavaHashtable<string, object>();
            int time = 0;
            ByteBuffer keyBuffer = null;
            bool hasKey = HasKeyColumn(metadata);
            // The key buffer is created only when the destination has a key column and the
            // provider name test below does not match; when it stays null, duplicate-key detection
            // is skipped for every row.
            if (!MelmeTro.core.Utilities.EqualIgnoreCase(ProviderConstants.ResolveName(nsoftware.IPWorks.ECertMgr.DecodeString(0, 1, 675254094)), ResponseParser.DecodeStringAlternate(2, 333518439, 'h'))
                    && hasKey)
            {
                keyBuffer = new ByteBuffer();
            }
            // Position i maps destination column i to its column in the input; the lookup repeats
            // per column, so metadata must have at least indice.Length entries.
            int[] fieldMappings = new int[metadata.Length];
            for (int i = 0; i < indice.Length; ++i)
            {
                fieldMappings[i] = TableOperations.FindColumnIndex(input.GetMetadata(), metadata[i].GetColumnName(), options.CaseSensitive);
            }
            prirolor.IValueCast[] caster = new prirolor.IValueCast[indice.Length];
            for (int i = 0; i < indice.Length; ++i)
            {
                if (indice[i] == -1)
                {
                    continue;
                }
                // A null cast means no direct cast exists for this pair, and the value goes
                // through NormalizeValue in the row loop instead.
                caster[i] = ValueCastSelector.SelectCast(inputMetadata[fieldMappings[indice[i]]], metadata[indice[i]]);
            }
            try
            {
                while (input.Next())
                {
                    ++time;
                    // The running check is made on rows 1, 101, 201 and so on, keeping the
                    // statistics lookup off most rows; a stopped query raises an exception that
                    // rolls back the open transaction.
                    if (options.QueryID != null && (time - 1) % 100 == 0)
                    {
                        if (!QueryStatisticsMgr.GetIsRunning(options.QueryID)) throw new Exception(StringResolver.DecodeString(5L, null, 994151232, 5));
                    }
                    // A new transaction is opened lazily on the first row after each commit, so a
                    // commit at the last row does not leave an empty transaction open.
                    if (options.EnableTransaction)
                    {
                        if (xact == null)
                        {
                            xact = BeginTransaction();
                            if (ida.InsertCommand == null)
                            {
                                if (Logger != null)
                                {
                                    if (Verbosity >= prirolor.RealDbDataAccess.VERBOSITY_INFO)
                                    {
                                        Logger.Log((int)prirolor.RealDbDataAccess.VERBOSITY_INFO, ResponseParser.DecodeStringAlternate(1, 333513043, 'O'), prirolor.RealDbExceptions.LocalizedMessage(MelmeTro.core.ConnectionOption.DecodeString(13, 1116021755, 7), new Object[0]));
                                    }
                                }
                            }
                            else
                            {
                                ida.InsertCommand.Transaction = xact;
                            }
                        }
                    }
                    else if (ida.InsertCommand.Transaction == null)
                    {
                        ida.InsertCommand.Transaction = DataAccess.GetDbTransaction();
                    }
                    ByteBuffer rowLog = null;
                    int firstNonNullValueIndex = 0;

                    for (int i = 0; i < indice.Length; ++i)
                    {
                        if (indice[i] == -1)
                        {
                            continue;
                        }
                        ColumnInfo srcCol = inputMetadata[fieldMappings[indice[i]]];
                        Object oVal = input.GetValue(fieldMappings[indice[i]]);

                        if (caster[i] != null)
                        {
                            oVal = caster[i].Cast(oVal, options);
                        }
                        else
                        {
                            try
                            {
                                oVal = NormalizeValue(oVal, srcCol, options);
                            }
                            catch (Exception e)
                            {
                                if (Logger != null)
                                {
                                    if (Verbosity >= prirolor.RealDbDataAccess.VERBOSITY_ERROR)
                                    {
                                        Logger.Log((int)prirolor.RealDbDataAccess.VERBOSITY_ERROR, ResponseParser.DecodeStringAlternate(3, 333513041, '\u0085'), prirolor.RealDbExceptions.LocalizedMessage(MelmeTro.core.MIMEPart.DecodeString(null, 8, '\u0092', 278969012), new object[] { oVal == null ? MelmeTro.core.MIMEPart.DecodeString(null, 7, 'ì', 278968935) : oVal.ToString(), srcCol.GetColumnName(), srcCol.GetDataTypeName() }));
                                    }
                                }
                                // A value that cannot be normalized is written as DBNull instead
                                // of failing the whole transfer; the failure is only logged.
                                oVal = DBNull.Value;
                            }
                        }

                        if (checkStringSizes)
                        {
                            // Only non-key text columns are length checked; key values are left
                            // untouched so that truncation cannot merge distinct keys.
                            if (oVal != null && oVal != DBNull.Value && srcCol.GetDataType() == 16 && !srcCol.GetIsKey())
                            {
                                ColumnInfo dstCol = metadata[indice[i]];
                                String oValStr = oVal.ToString();
                                // The limit is in characters: a column size of 100 with
                                // BytesPerCharacter 2 allows 50 characters.
                                if (oValStr.Length > dstCol.GetColumnSize() / options.BytesPerCharacter)
                                {
                                    bool truncated;
                                    if (options.CheckDataPolicy(2))
                                    {
                                        oVal = MelmeTro.core.j2cs.Converter.GetSubstring(oValStr, 0, dstCol.GetColumnSize() / options.BytesPerCharacter);
                                        truncated = true;
                                    }
                                    else
                                    {
                                        truncated = false;
                                    }
                                    if (Logger != null)
                                    {
                                        // The flags array makes each oversized column warn only
                                        // once per transfer, not once per row.
                                        if (ok == null)
                                        {
                                            ok = new bool[metadata.Length];
                                        }
                                        if (!ok[i])
                                        {
                                            ok[i] = true;
                                            if (Verbosity >= prirolor.RealDbDataAccess.VERBOSITY_WARNING)
                                            {
                                                Logger.Log((int)prirolor.RealDbDataAccess.VERBOSITY_WARNING, ResponseParser.DecodeStringAlternate(7, 333513045, 'Å'), string.Concat(new object[] {
                                                        TDS.Core.TDS_Token.DecodeCachedString(typeof(ConnectionInitHandler), 8, 1094171742),
                                                        dstCol.GetColumnName(),
                                                        TDS.Core.TDS_Token.DecodeCachedString(typeof(TransferContext), 8, 1094171687),
                                                        oValStr.Length,
                                                        DaemonDataSourceFactory.ResolveName('/', 6, 1485131416, typeof(MelmeTro.Formatters.fromfiletime)),
                                                        truncated ? DaemonDataSourceFactory.ResolveName('ö', 0, 1485131396, typeof(IdeaAlgorithm)) : MelmeTro.core.ConnectionOption.DecodeString(5, 1116021128, 0),
                                                        StringResolver.DecodeString(7L, null, 994151771, 5),
                                                        dstCol.GetColumnSize(),
                                                        nsoftware.IPWorks.ECertMgr.DecodeString(13, 0, 675254011) }));
                                            }
                                        }
                                    }
                                    // A truncated value always goes through; only a value left too
                                    // long can become an error under the treat-warnings-as-errors
                                    // option.
                                    if (!truncated && options.CheckTreatWarningAsError(1))
                                    {
                                        throw new Exception(string.Concat(new object[] {
                                                ResponseParser.DecodeStringFromTable(1, 851964322, 'ù'),
                                                dstCol.GetColumnName(),
                                                TDS.Core.TDS_Token.DecodeCachedString(typeof(ConfigLoader), 7, 1094171688),
                                                oValStr.Length,
                                                ResponseParser.DecodeStringAlternate(4, 333521197, '$') }));
                                    }
                                }
                            }
                            else if (oVal != null && oVal != DBNull.Value && srcCol.GetDataType() == 1 && !srcCol.GetIsKey() && oVal is byte[])
                            {
                                ColumnInfo dstCol = metadata[indice[i]];
                                byte[] oValBytes = (byte[])oVal;
                                if (oValBytes.Length > dstCol.GetColumnSize())
                                {
                                    if (Logger != null)
                                    {
                                        if (ok == null)
                                        {
                                            ok = new bool[metadata.Length];
                                        }
                                        if (!ok[i])
                                        {
                                            ok[i] = true;
                                            if (Verbosity >= prirolor.RealDbDataAccess.VERBOSITY_WARNING)
                                            {
                                                Logger.Log((int)prirolor.RealDbDataAccess.VERBOSITY_WARNING, ResponseParser.DecodeStringAlternate(5, 333513047, 'M'), string.Concat(new object[] {
                                                        TDS.Core.TDS_Token.DecodeCachedString(typeof(SyslogSession), 5, 1094171731),
                                                        dstCol.GetColumnName(),
                                                        TDS.Core.TDS_Token.DecodeCachedString(typeof(ChannelState2), 8, 1094171687),
                                                        oValBytes.Length,
                                                        ReturnValueCommand.DecodeTableEntry(1079455957, 2, 7, 3L),
                                                        dstCol.GetColumnSize(),
                                                        nsoftware.IPWorks.ECertMgr.DecodeString(11, 8, 675254003) }));
                                            }
                                        }
                                    }
                                    if (options.CheckTreatWarningAsError(1))
                                    {
                                        throw new Exception(string.Concat(new object[] {
                                                MelmeTro.core.ConnectionOption.DecodeString(4, 1116028500, 2),
                                                dstCol.GetColumnName(),
                                                TDS.Core.TDS_Token.DecodeCachedString(typeof(ConnectionSettings9), 0, 1094171695),
                                                oValBytes.Length,
                                                ResponseParser.DecodeStringAlternate(2, 333521195, 'R') }));
                                    }
                                }
                            }
                        }

                        // Keys are built from the value after casting and truncation, so
                        // duplicates are judged by what is actually written.
                        if (srcCol.GetIsKey() && keyBuffer != null && oVal != null && oVal != DBNull.Value)
                        {
                            keyBuffer.Append(oVal.ToString()).Append('\0');
                        }

                        if (Logger != null && Verbosity >= prirolor.RealDbDataAccess.VERBOSITY_INFO)
                        {
                            if (rowLog == null)
                            {
                                rowLog = new ByteBuffer();
                            }
                            else
                            {
                                rowLog.Append(ResponseParser.DecodeStringAlternate(0, 333517662, 'ô'));
                            }
                            rowLog.Append(prirolor.RealDbExceptions.LocalizedMessage(ResponseParser.DecodeStringFromTable(4, 851954999, '\u0003'),
                                    new object[] { srcCol.GetColumnAlias(), srcCol.GetDataType(), oVal == null ? MelmeTro.core.MIMEPart.DecodeString(null, 0, 'Y', 278968928) : oVal }));
                        }
                        originalRows[firstNonNullValueIndex] = oVal;
                        ++firstNonNullValueIndex;

                    }
                    // The time-check value is read from the input row and tracked even if the row
                    // is then skipped as a duplicate.
                    if (timeCheckColumnIndex > -1)
                    {
                        object targetTimeCheckColumn = null;
                        try
                        {
                            // A failed read is logged and treated as a null value, so it does not
                            // stop the transfer.
                            targetTimeCheckColumn = input.GetValue(timeCheckColumnIndex);
                        }
                        catch (Exception e)
                        {
                            if (Logger != null)
                            {
                                if (Verbosity >= prirolor.RealDbDataAccess.VERBOSITY_INFO)
                                {
                                    Logger.Log((int)prirolor.RealDbDataAccess.VERBOSITY_INFO, ResponseParser.DecodeStringAlternate(1, 333513043, 'D'), MelmeTro.core.Utilities.GetExceptionMessage(e));
                                }
                            }
                        }
                        object newValue = null;
                        if (targetTimeCheckColumn is MIRORELDateTime)
                        {
                            newValue = (MIRORELDateTime)targetTimeCheckColumn;
                        }
                        else if (targetTimeCheckColumn is DateTime)
                        {
                            // Plain DateTime values are wrapped so UpdateMaxValue compares one
                            // kind of date value.
                            newValue = new MIRORELDateTime((DateTime)targetTimeCheckColumn);
                        }
                        else
                        {
                            newValue = targetTimeCheckColumn;
                        }
                        if (newValue != null)
                        {
                            retVal.UpdateMaxValue(newValue);
                        }
                        else if (Logger != null)
                        {
                            if (Verbosity >= prirolor.RealDbDataAccess.VERBOSITY_INFO)
                            {
                                Logger.Log((int)prirolor.RealDbDataAccess.VERBOSITY_INFO, ResponseParser.DecodeStringAlternate(8, 333513050, 'o'), ResponseParser.DecodeStringFromTable(0, 851965143, 'q'));
                            }
                        }
                    }
                    // Each key value is appended with a NUL separator, so two rows compare equal
                    // only when every non-null key column matches in order, for example "7\0A\0".
                    if (keyBuffer != null && keyBuffer.Length > 0)
                    {
                        string key = keyBuffer.ToString();
                        keyBuffer.SetLength(0);
                        // A repeated key is not written; the row counter is stepped back so batch
                        // and commit boundaries still count only written rows, and the cache entry
                        // is overwritten with a copy of the skipped values.
                        if (this.ValueCache.ContainsKey(key))
                        {
                            --time;
                            // Clone is required because originalRows is reused and overwritten for
                            // every input row.
                            this.ValueCache.Put(key, originalRows.Clone());
                            if (Logger != null)
                            {
                                if (Verbosity >= prirolor.RealDbDataAccess.VERBOSITY_WARNING)
                                {
                                    Logger.Log((int)prirolor.RealDbDataAccess.VERBOSITY_WARNING, ResponseParser.DecodeStringAlternate(8, 333513050, '\u0016'), StringResolver.DecodeString(3L, null, 994152290, 3) + key + ResponseParser.DecodeStringAlternate(6, 333521092, 'ö'));
                                }
                            }
                            continue;
                        }
                        // The first row seen with a key stores a null entry; only later duplicates
                        // store row values, which GetValueCache exposes to callers.
                        this.ValueCache.Put(key, null);
                    }
                    if (options.BulkMode)
                    {
                        AddRow(bulkdt, originalRows);
                    }
                    else
                    {
                        retVal.Merge(ExecuteRows(cmd, originalRows));
                    }
                    if (options.QueryID != null)
                    {
                        QueryStatisticsMgr.IncreaseAffectedRows(options.QueryID, 1L);
                    }
                    if (Logger != null)
                    {
                        if (Verbosity >= prirolor.RealDbDataAccess.VERBOSITY_INFO)
                        {
                            Logger.Log((int)prirolor.RealDbDataAccess.VERBOSITY_INFO, ResponseParser.DecodeStringAlternate(5, 333513047, '@'), prirolor.RealDbExceptions.LocalizedMessage(DaemonDataSourceFactory.ResolveName('F', 7, 1485131727, typeof(SqlNode)), new object[] { rowLog.ToString() }));
                        }
                    }
                    // time counts only written rows, so each batch flush happens after exactly
                    // batchSize added rows.
                    if (options.BulkMode && batchSize > 0 && time % batchSize == 0)
                    {
                        retVal.Merge(FillTable(ida, bulkdt));
                    }
                    if (options.EnableTransaction && xactSize > 0 && time % xactSize == 0)
                    {
                        EndTransaction(ref xact);
                        if (Logger != null)
                        {
                            if (Verbosity >= prirolor.RealDbDataAccess.VERBOSITY_INFO)
                            {
                                Logger.Log((int)prirolor.RealDbDataAccess.VERBOSITY_INFO, ResponseParser.DecodeStringAlternate(2, 333513040, '>'), prirolor.RealDbExceptions.LocalizedMessage(ResponseParser.DecodeStringFromTable(7, 851965004, '\u0006'), new Object[0]));
                            }
                        }
                    }

                }
                // Sends the rows left over after the last full batch, for example 1,234 rows with
                // batch size 500 leaves 234.
                if (options.BulkMode)
                {
                    retVal.Merge(FillTable(ida, bulkdt));
                }
                if (options.EnableTransaction)
                {
                    EndTransaction(ref xact);
                }
            }
            catch (Exception e)
            {
                StringBuilder errorMsg = new StringBuilder();
                if (!MelmeTro.core.Utilities.IsNullOrEmpty(DataAccess.GetErrorMessage()))
                {
                    errorMsg.Append(DataAccess.GetErrorMessage()).Append(nsoftware.IPWorksEncrypt.DefaultEHashEvents.BuildRandomToken(14, 20));
                }
                // The message carries the count of written rows reached, the cause and its stack
                // trace, then wraps the original exception.
                errorMsg.Append(ResponseParser.DecodeStringAlternate(8, 333521150, 'E')).Append(time).Append(ResponseParser.DecodeStringFromTable(1, 851957579, '\r')).Append(MelmeTro.core.Utilities.GetExceptionMessage(e)).Append(nsoftware.IPWorksEncrypt.DefaultEHashEvents.BuildRandomToken(559, 565));
                errorMsg.Append(nsoftware.IPWorks.ECertMgr.DecodeString(12, 0, 675252268)).Append(MelmeTro.core.Utilities.GetStackTrace(e));
                retVal.LastException = new Exception(errorMsg.ToString(), e);
                if (options.EnableTransaction)
                {
                    try
                    {
                        // A rollback failure is added to the log text only; the exception thrown
                        // keeps the message built before the rollback.
                        RollbackTransaction(ref xact);
                    }
                    catch (Exception wse)
                    {
                        errorMsg.Append(MelmeTro.Formatters.toitalic.DecodeString(991551568, 'Ç', 5)).Append(MelmeTro.core.Utilities.GetExceptionMessage(wse)).Append(System.Environment.NewLine);
                    }
                }
                if (Logger != null)
                {
                    Logger.Log(0, ResponseParser.DecodeStringAlternate(3, 333513041, 'þ'), errorMsg.ToString());
                }
                throw retVal.LastException;
            }
            finally
            {
                // The table and adapter are released on both success and failure; the command
                // itself is not disposed here.
                bulkdt.Dispose();
                DataAccess.DisposeAdapter(ida);
            }
            return retVal;
        }



        protected internal virtual DbCommand CreateCommand(SqlTable dstTable, ColumnInfo[] dstCols, int[] srcColIndices, out DataTable dt)
        {
            string tmo = BuildCommandText(dstTable, dstCols, srcColIndices);
            if (Logger != null) { 
                Logger.Log(4, ResponseParser.DecodeStringAlternate(1, 333513043, '\u0088'), MelmeTro.Formatters.toitalic.DecodeString(991553352, 'e', 8) + tmo + TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.DefaultEDESEvents), 5, 1094165789)); 
                }
            int i;
            DbCommand dbCommand;
            RebuildOptions ro = DataAccess.GetRebuildOptions();
            dbCommand = (DbCommand)DataAccess.GetDbConnection().CreateCommand();
            dbCommand.CommandText = tmo;
            // No values are read back into the DataTable after each insert.
            dbCommand.UpdatedRowSource = UpdateRowSource.None;
            dt = new DataTable();
            object object4 = DataAccess.GetDriverInfo().IsEvdeFenDriver;
            i = 0;
            // Parameters are named by their position i + 1 among all columns, so numbering has
            // gaps where columns are skipped; the DataTable columns are added in the same order as
            // the parameters.
            while (i < dstCols.Length)
            {
                if (srcColIndices[i] == -1)
                {
                    ++i;
                    continue;
                }
                ColumnInfo dstcol = dstCols[srcColIndices[i]];
                DbParameter parameter = dbCommand.CreateParameter();
                parameter.SourceColumn = dstcol.GetColumnName();
                parameter.ParameterName = object4.Equals(true) ? ResponseParser.DecodeStringFromTable(5, 851964414, 'N') + (i + 1) : new SqlValueExpression(ResponseParser.DecodeStringAlternate(4, 333518379, 'Ë') + (i + 1)).GetValueAsNamedParameter(ro);
                dbCommand.Parameters.Add(parameter);
                dt.Columns.Add(new DataColumn(dstcol.GetColumnName(), typeof(object)));
                ++i;
            }

            return dbCommand;

        }
        protected internal virtual void AddRow(DataTable dt, object[] originalRows)
        {
            dt.Rows.Add(originalRows);
        }
        protected internal BulkTransferResult FillTable(DbDataAdapter ida, DataTable dt)
        {
            BulkTransferResult retVal = new BulkTransferResult();

            try
            {
                // Rows are cleared even when Update throws, so a failed batch is never resent by a
                // later flush.
                retVal.AffectedRows = ida.Update(dt);
            }
            finally
            {
                // Clearing rather than recreating keeps the columns so the same table is reused
                // for the next batch.
                dt.Rows.Clear();
            }

            return retVal;
        }

        protected internal void EndTransaction(ref DbTransaction xact)
        {
            if (xact != null)
            {
                xact.Commit();
                xact.Dispose();
            }
            // The reference is cleared in every case so the caller opens a new transaction on the
            // next row.
            xact = null;

        }

        protected internal void RollbackTransaction(ref DbTransaction xact)
        {
            if (xact != null)
            {
                xact.Rollback();
                xact.Dispose();
            }
            xact = null;
        }

        protected internal DbTransaction BeginTransaction()
        {

            return DataAccess.GetDbConnection().BeginTransaction() as DbTransaction;
        }

        /// <summary>
        /// Returns the input column index and its data type, or -1 in either slot when no column is
        /// named or found; a column of any type other than the four accepted ones gets index -1 but
        /// keeps its type in slot 1.
        /// </summary>
        protected internal int[] GetColumnIndexes(ColumnInfo[] metadata, string timeCheckColumn, bool caseSensitive)
        {
            int[] indice = new int[] { -1, -1 };

            if (timeCheckColumn != null)
            {
                indice[0] = TableOperations.FindColumnIndex(metadata, timeCheckColumn, caseSensitive);
                if (indice[0] > -1)
                {
                    int timeCheckColumnType = metadata[indice[0]].GetDataType();
                    indice[1] = timeCheckColumnType;
                    if (timeCheckColumnType != 6 && timeCheckColumnType != 5 && timeCheckColumnType != 11 && timeCheckColumnType != 12)
                    {
                        if (Logger != null)
                        {
                            Logger.Log((int)prirolor.RealDbDataAccess.VERBOSITY_WARNING, ResponseParser.DecodeStringAlternate(7, 333513045, 'E'), MelmeTro.core.ConnectionOption.DecodeString(8, 1116027517, 0) + timeCheckColumn + StringResolver.DecodeString(2L, null, 994148455, 0));
                        }
                        indice[0] = -1;
                    }
                }
            }
            return indice;
        }

        protected internal object NormalizeValue(object v, ColumnInfo dstcol, BulkWriteOptions options)
        {
            object v2;
            int dataConversionOp = 0;
            // Invalid dates become null only when that data policy is set; otherwise the data
            // access decides how to handle them.
            if (options.CheckDataPolicy(4))
            {
                dataConversionOp |= prirolor.RealDbDataAccess.NV_REPLACE_INVALID_DATES_WITH_NULL;

            }
            v2 = DataAccess.NormalizeValue(v, dstcol.GetDataType(), dataConversionOp);
            return v2;

        }

        protected internal BulkTransferResult ExecuteRows(DbCommand adapter, object[] v)
        {
            // Values must be ordered like the command parameters, one per bound column.
            for (int k = 0; k < v.Length; ++k)
            {
                adapter.Parameters[k].Value = v[k];
            }

            BulkTransferResult retVal = new BulkTransferResult();

            retVal.AffectedRows = adapter.ExecuteNonQuery();
            return retVal;
        }

        protected internal JavaHashtable<string, object> GetValueCache()
        {
            return this.ValueCache;
        }

        private bool HasKeyColumn(ColumnInfo[] metadata)
        {
            int ii;
            if (metadata != null)
            {

                for (ii = 0; ii < metadata.Length; ++ii)
                {

                    if (metadata[ii].GetIsKey())
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
