/*
 * Loads rows from a result set into a staging table named after the target table, then moves them
 * into the target. Execute drops and recreates the staging table, bulk-writes into it through the
 * base class, and hands off to MergeIntoTarget. MergeIntoTarget either renames the staging table
 * into the target's place or copies its rows into the existing target, optionally inside a
 * transaction. Methods share the base class's DataAccess, Logger and Callback, and every log call
 * is skipped when Logger is null.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.Formatters;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using TDS.Core;

namespace DataAccess
{
    internal sealed class BulkTransferWriter : BulkWriterBase2
    {
        /// <summary>
        /// Runs once for the type, before the first BulkTransferWriter is created or used.
        /// </summary>
        static BulkTransferWriter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Only forwards to the base, which supplies the DataAccess, Logger and Callback members
        /// used below.
        /// </summary>
        public BulkTransferWriter(prirolor.RealDbDataAccess dataAccess, ILogger logger, int mode) : base(dataAccess, logger, mode)
        {
        }

        /// <summary>
        /// Never returns null: a missing bulk-write result becomes an empty BulkTransferResult. Any
        /// exception is logged and rethrown, and the command is disposed in every case.
        /// </summary>
        public override BulkTransferResult Execute(IResultSet source, SqlTable table, ColumnInfo[] columns, int[] columnMap, BulkWriteOptions options)
        {
            DbCommand command = null;
            BulkTransferResult result = null;
            string suffix = options.TempTableSuffix;
            // A null or empty suffix in the options is replaced by a fixed default, so the staging
            // name always differs from the target's name by a suffix.
            if (Utilities.IsNullOrEmpty(suffix))
            {
                suffix = TDS_Token.DecodeCachedString(typeof(LiteralTypes), 6, 1094171403);
            }
            // The staging table keeps the target's catalog and schema. Its name is the target name
            // joined with a separator string and the suffix.
            SqlTable tempTable = new SqlTable(table.GetCatalog(), table.GetSchema(), ConditionNormalizer2.ConcatOrReplace<string, string, string>(table.GetName(), ResponseParser.DecodeStringAlternate(4, 333518613, 'b'), suffix, '͐', 826));
            try
            {
                try
                {
                    if (Logger != null)
                    {
                        Logger.Log(prirolor.RealDbDataAccess.VERBOSITY_INFO, TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.ValueTypeConverter), 0, 1094171445), DaemonDataSourceFactory.ResolveName('Ý', 5, 1485131657, typeof(execmodel.SlicingMode)), table.GetFullName('[', ']'));
                    }
                    object connection = DataAccess.GetDbConnection();
                    // Paired with the call on the same connection in the finally block below, so
                    // the second call runs even when staging, writing or merging throws.
                    QueryParser3.Release<object>(connection, 257, 293);
                    try
                    {
                        // Passing true removes any staging table left from an earlier run before
                        // it is created again.
                        tempTable = PrepareTempTable(tempTable, columns, true, options.BytesPerCharacter);
                        DataTable dataTable;
                        // CreateCommand also yields the DataTable that ExecuteBulkWrite fills from
                        // the source, so both go to the write together.
                        command = CreateCommand(tempTable, columns, columnMap, out dataTable) as DbCommand;
                        // The clone keeps the clamp below out of the caller's options;
                        // MergeIntoTarget still gets the original options. A TransactionSize of
                        // -1, for example, becomes 0 here only.
                        BulkWriteOptions writeOptions = (BulkWriteOptions)options.Clone();
                        if (writeOptions.TransactionSize < 0)
                        {
                            writeOptions.TransactionSize = 0;
                        }
                        try
                        {
                            // PreWrite and PostWrite bracket the bulk write, and PostWrite runs
                            // even if the write throws.
                            DataAccess.PreWrite(tempTable);
                            // The `as` cast yields null if the base returns another result type,
                            // which the log lines and the end of the method both allow for.
                            result = ExecuteBulkWrite(command, dataTable, source, columns, columnMap, writeOptions) as BulkTransferResult;
                        }
                        finally
                        {
                            DataAccess.PostWrite(tempTable);
                        }
                        if (Logger != null)
                        {
                            Logger.Log(prirolor.RealDbDataAccess.VERBOSITY_INFO, TDS_Token.DecodeCachedString(typeof(UpsertQueryHandler), 1, 1094171444), ResponseParser.DecodeStringFromTable(0, 851954872, '\u008A'), result == null ? ConnectionOption.DecodeString(11, 1116023734, 6) : SubExpressionWrapper.ToText<object>(result.AffectedRows, 'å', 166), tempTable.GetFullName('[', ']'));
                        }
                        // Source metadata is passed so that an existing target can be altered to
                        // match the incoming columns.
                        MergeIntoTarget(tempTable, table, source.GetMetadata(), options);
                        if (Logger != null)
                        {
                            Logger.Log(prirolor.RealDbDataAccess.VERBOSITY_INFO, TDS_Token.DecodeCachedString(typeof(TypeMappingProvider), 4, 1094171441), ResponseParser.DecodeStringAlternate(8, 333520652, '¿'), result == null ? ConnectionOption.DecodeString(13, 1116023728, 0) : SubExpressionWrapper.ToText<object>(result.AffectedRows, '˖', 661), table.GetFullName('[', ']'));
                        }
                        if (tempTable != null)
                        {
                            // Failing to drop the staging table is only logged as a warning, so
                            // the transfer still succeeds after its data has been moved.
                            try
                            {
                                TableOperations.DropTable(DataAccess, tempTable);
                                if (Logger != null)
                                {
                                    Logger.Log(prirolor.RealDbDataAccess.VERBOSITY_INFO, TDS_Token.DecodeCachedString(typeof(HashStream), 0, 1094171445), toitalic.DecodeString(991554916, 'à', 1), tempTable.GetFullName('[', ']'));
                                }
                            }
                            catch (Exception ex)
                            {
                                if (Logger != null)
                                {
                                    Logger.Log(prirolor.RealDbDataAccess.VERBOSITY_WARNING, TDS_Token.DecodeCachedString(typeof(ProxySettings), 8, 1094171453), ResponseParser.DecodeStringAlternate(7, 333520854, 'â'), tempTable.GetFullName('[', ']'), Utilities.GetExceptionMessage(ex));
                                }
                            }
                        }
                    }
                    finally
                    {
                        QueryParser3.Release<object>(connection, 393, 428);
                    }
                }
                catch (Exception ex)
                {
                    // Every failure in staging, writing or merging ends up here, is logged with
                    // its message, and is rethrown by `throw;`, which keeps the original stack
                    // trace.
                    if (Logger != null)
                    {
                        Logger.Log(prirolor.RealDbDataAccess.VERBOSITY_INFO, TDS_Token.DecodeCachedString(typeof(SessionInfo2), 5, 1094171440), QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(11L, null, 994151168, 7), Utilities.GetExceptionMessage(ex), 873, 895));
                    }
                    throw;
                }
            }
            finally
            {
                // The command is disposed in the outer finally, so it is released whether the
                // failure came before or after the write.
                if (command != null)
                {
                    JarProfileManager.ProfileSession.DisposeComponent<Component>(command, 454, 462);
                }
            }
            // Callers get an empty result instead of null when the write produced none.
            if (result == null)
            {
                result = new BulkTransferResult();
            }
            return result;
        }

        /// <summary>
        /// Builds an INSERT into the given table with one column for each columns entry whose
        /// columnMap value is not -1. Each value expression is formatted from the 1-based position
        /// index + 1, so the third column gets 3 even when earlier columns are skipped. columnMap
        /// must be at least as long as columns.
        /// </summary>
        protected internal override string BuildCommandText(SqlTable table, ColumnInfo[] columns, int[] columnMap)
        {
            SqlCollection<SqlColumn> insertColumns = new SqlCollection<SqlColumn>();
            for (int index = 0; index < columns.Length; index++)
            {
                if (columnMap[index] != -1)
                {
                    insertColumns.Add(new SqlGeneralColumn(columns[index].GetColumnName(), new SqlValueExpression(SQLBrokerSettingsBuilder.FormatString<object, object>(ResponseParser.DecodeStringAlternate(6, 333518377, 'l'), index + 1, 'ǩ', 443))));
                }
            }
            // The statement carries no dialect of its own; BuildNativeSQL renders it into the SQL
            // text for this data access.
            SqlInsertStatement statement = new SqlInsertStatement((Dialect)null);
            statement.SetTable(table);
            statement.SetColumns(insertColumns);
            return DataAccess.BuildNativeSQL(statement);
        }

        /// <summary>
        /// Returns the same table instance it was given. A failed drop, for example because no
        /// table exists yet, is logged as a warning and creation goes ahead. Creation is delegated
        /// to Callback, which receives bytesPerCharacter.
        /// </summary>
        private SqlTable PrepareTempTable(SqlTable table, ColumnInfo[] columns, bool dropExisting, int bytesPerCharacter)
        {
            if (dropExisting)
            {
                try
                {
                    TableOperations.DropTable(DataAccess, table);
                    if (Logger != null)
                    {
                        Logger.Log(prirolor.RealDbDataAccess.VERBOSITY_INFO, TDS_Token.DecodeCachedString(typeof(ParseState.PacketType), 4, 1094171441), MIMEPart.DecodeString(null, 8, '\u0017', 278968899), table.GetFullName('[', ']'));
                    }
                }
                catch (Exception)
                {
                    if (Logger != null)
                    {
                        Logger.Log(prirolor.RealDbDataAccess.VERBOSITY_WARNING, TDS_Token.DecodeCachedString(typeof(TableNameStatement), 2, 1094171447), TDS_Token.DecodeCachedString(typeof(ByteArraySerializer), 1, 1094171861), table.GetFullName('[', ']'));
                    }
                }
            }
            Callback.CreateTable(table, columns, bytesPerCharacter);
            if (Logger != null)
            {
                Logger.Log(prirolor.RealDbDataAccess.VERBOSITY_INFO, TDS_Token.DecodeCachedString(typeof(BlockEncoder4), 2, 1094171447), StringResolver.DecodeString(3L, null, 994151759, 7), table.GetFullName('[', ']'));
            }
            return table;
        }

        /// <summary>
        /// Moves staged rows into the target. When transactions are enabled, everything from the
        /// column lookup to the copy or rename is committed or rolled back as one unit.
        /// </summary>
        private void MergeIntoTarget(SqlTable tempTable, SqlTable table, ColumnInfo[] sourceColumns, BulkWriteOptions options)
        {
            ColumnInfo[] existingColumns;
            if (options.EnableTransaction)
            {
                DataAccess.BeginTransaction();
            }
            try
            {
                // Any failure while reading the target's columns is treated the same as the table
                // not existing.
                existingColumns = DataAccess.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
            }
            catch (Exception)
            {
                existingColumns = null;
            }
            try
            {
                // A null or empty column list both count as a missing target.
                bool tableExists = existingColumns != null && existingColumns.Length > 0;
                if (tableExists)
                {
                    // When action 1 and schema policy 1 both hold, the target is dropped so the
                    // staging table can be renamed into its place below.
                    if (options.CheckAction(1) && options.CheckSchemaPolicy(1))
                    {
                        TableOperations.DropTable(DataAccess, table);
                        tableExists = false;
                        if (Logger != null)
                        {
                            Logger.Log(prirolor.RealDbDataAccess.VERBOSITY_INFO, TDS_Token.DecodeCachedString(typeof(ArrayJoiner), 5, 1094171440), toitalic.DecodeString(991554682, 'Ê', 7), table.GetFullName('[', ']'));
                        }
                    }
                    else if (options.CheckAction(2) && options.CheckDataPolicy(1))
                    {
                        TableOperations.DeleteAllRows(DataAccess, table);
                        if (Logger != null)
                        {
                            Logger.Log(prirolor.RealDbDataAccess.VERBOSITY_INFO, TDS_Token.DecodeCachedString(typeof(IErrorParser), 4, 1094171441), ConnectionOption.DecodeString(3, 1116021171, 2), table.GetFullName('[', ']'));
                        }
                    }
                }
                // When the target is missing or was just dropped, renaming the staging table makes
                // it the target and no row copy is needed.
                if (!tableExists)
                {
                    TableOperations.RenameTable(DataAccess, tempTable, table);
                    if (Logger != null)
                    {
                        Logger.Log(prirolor.RealDbDataAccess.VERBOSITY_INFO, TDS_Token.DecodeCachedString(typeof(MySQL.Core.MySqlCommandPacket), 6, 1094171443), TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.MemPage), 2, 1094171986), tempTable.GetFullName('[', ']'), table.GetFullName('[', ']'));
                    }
                }
                else
                {
                    // This is reached when action 1 holds but schema policy 1 does not, so the
                    // target is altered to fit the source columns instead of being replaced.
                    if (options.CheckAction(1))
                    {
                        Callback.AlterTable(table, sourceColumns, existingColumns, options);
                    }
                    if (Logger != null)
                    {
                        Logger.Log(prirolor.RealDbDataAccess.VERBOSITY_INFO, TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock148), 5, 1094171440), MIMEPart.DecodeString(null, 3, '\u0081', 278969256), table.GetFullName('[', ']'));
                    }
                    // Rows are appended to whatever the target still holds, which is nothing when
                    // the delete branch above ran.
                    TableOperations.CopyTableData(DataAccess, tempTable, table);
                    if (Logger != null)
                    {
                        Logger.Log(prirolor.RealDbDataAccess.VERBOSITY_INFO, TDS_Token.DecodeCachedString(typeof(ICacheItem), 0, 1094171445), MIMEPart.DecodeString(null, 7, 'ú', 278969226), tempTable.GetFullName('[', ']'), table.GetFullName('[', ']'));
                    }
                }
                if (options.EnableTransaction)
                {
                    DataAccess.CommitTransaction();
                }
            }
            catch (Exception)
            {
                // The rollback undoes any drop, delete, alter, rename or copy made so far, and the
                // exception is then rethrown to Execute.
                if (options.EnableTransaction)
                {
                    DataAccess.RollbackTransaction();
                }
                throw;
            }
        }
    }
}
