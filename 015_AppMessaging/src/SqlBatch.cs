/*
 * Collects insert, update, delete and upsert statements into groups keyed by target table and
 * operation, then runs each group item by item. AddBatch classifies each statement as operation 1
 * to 4 and files the item both in its group and in the flat items list. ExecuteGroup runs every
 * group of one operation and records each item's affected rows, key value and error without
 * stopping on failures. It then publishes one result row per item to a LastResultInfo table and to
 * the connection's query state.
 */
namespace App.Messaging {
    using EvdeFen.Sql;

    internal class SqlBatch : BatchOperationManager {
        public SqlBatch(ConnectionBase owner) : base(owner) {
        }

        public override void AddBatch(SqlParser parser, QueryParameterCollection parameters) {
            BatchOperationManager.CheckBatchKeys(parser, connection);
            // When isBatched is set, the earlier contents are cleared before this item is added.
            if (this.isBatched) {
                ClearBatch();
            }
            int operation;
            SqlStatement statement = parser.GetStatement();
            if (statement is SqlInsertStatement) {
                operation = 1;
            } else if (statement is SqlUpdateStatement) {
                operation = 2;
            } else if (statement is SqlDeleteStatement) {
                operation = 3;
            } else if (statement is SqlUpsertStatement) {
                operation = 4;
            } else {
                // Any other statement type is rejected, with its original SQL text in the message.
                throw new System.Exception(ErrorFactory2.Format("The query cannot be executed: {0} is not supported.", new object[] { parser.GetOriginal() }));
            }
            BatchGroup group = new BatchGroup(parser.GetStatement().GetTable().GetFullName(), null, operation);
            // Upper-casing makes the key ignore case: an insert into "dbo.Orders" and one into
            // "DBO.ORDERS" both map to "DBO.ORDERS@1".
            string groupKey = string.Concat(group.GetTargetName(), "@", operation).ToUpper();
            // An existing group is reused, and the group object just built is then discarded.
            if (groups.ContainsKey(groupKey)) {
                group = groups.Get(groupKey);
            } else {
                groups.Put(groupKey, group);
            }
            BatchItem item = new BatchItem(parser, parameters);
            group.AddItem(item);
            items.Add(item);
        }

        protected internal override void ExecuteGroup(int operation) {
            int verbosity = connection.GetVerbosity();
            foreach (BatchGroup group in this.GetGroupsByOperation(operation)) {
                int totalAffected = 0;
                // Groups are keyed by table name, so the first item's table stands for the whole
                // group.
                SqlTable table = group.GetItems()[0].GetParser().GetStatement().GetTable();
                string keyName = MetadataDataAccess.GetPrimaryKeyName(table, connection);
                // When metadata gives no primary key name, "Id" is used.
                keyName = !StringUtil.IsNullOrEmpty(keyName) ? keyName : "Id";
                // These three lists get one entry per item in the same order, so a given row index
                // picks the same item in each of them.
                ItemList<bool> successes = new ItemList<bool>();
                ItemList<MirorelException> errors = new ItemList<MirorelException>();
                ItemList<string> keys = new ItemList<string>();
                BulkRowsTable resultsTable;
                QueryState state;
                foreach (BatchItem item in group.GetItems()) {
                    StatementBase statement = null;
                    IResultSet results = null;
                    System.Exception error;
                    int affected;
                    try {
                        statement = new CommandFactory().BuildCommand(connection, item.GetParser());
                        statement.SetLabel(string.Concat(batchId));
                        results = statement.Execute(item.GetParameters());
                        QueryState lastState = connection.GetMetadataLoader();
                        affected = results.GetRowsAffected();
                        // The key value is read from the first row of the connection's query state
                        // after the statement has run; if this throws, the item counts as failed.
                        keys.Add(lastState.GetResults().Get(0).GetValue(keyName));
                        successes.Add(true);
                        error = null;
                        errors.Add(null);
                    } catch (System.Exception ex) {
                        // Any failure, even one after the statement ran, records zero affected
                        // rows and a null key for the item.
                        affected = 0;
                        successes.Add(false);
                        keys.Add(null);
                        // MirorelExceptions with an error code are kept as they are. Any other failure
                        // is wrapped as a BatchException so it has a code.
                        if (ex is MirorelException && !StringUtil.IsNullOrEmpty(((MirorelException)ex).GetErrorCode())) {
                            error = ex;
                        } else {
                            error = ErrorFactory2.Create("BatchException", StringUtil.GetMessage(ex));
                        }
                        errors.Add((MirorelException)error);
                    } finally {
                        // Results and statement are released on both paths, so the next item
                        // starts with a reset command.
                        if (results != null) {
                            results.Close();
                        }
                        if (statement != null) {
                            statement.Reset();
                        }
                    }
                    totalAffected += affected;
                    item.SetAffectedRows(affected);
                    item.SetError(error);
                    // Errors are logged only when verbosity is above zero.
                    if (verbosity > 0 && error != null) {
                        connection.WriteLog(MailException.GetMessage(error), 0);
                    }
                }
                resultsTable = connection.GetBulkRowsTable();
                if (resultsTable != null) {
                    // The table is dropped and recreated for each group, so it holds only the rows
                    // of the most recently executed group.
                    if (resultsTable.TableExists("LastResultInfo")) {
                        resultsTable.DropTable("LastResultInfo");
                    }
                    ColumnInfo[] columns = new ColumnInfo[1];
                    columns[0] = new ColumnInfo(keyName, 16, 255);
                    resultsTable.CreateResultsTableWith(columns);
                    for (int row = 0; row < successes.Size(); row++) {
                        DataRow2 record = RecordFactory.CreateEmptyRecord();
                        record.SetAttributeValue(keyName, keys.Get(row));
                        // Successful rows get Success "true"; failed rows get "false" plus the
                        // error code and message.
                        if (successes.Get(row)) {
                            record.SetAttributeValue("Success", "true");
                        } else {
                            record.SetAttributeValue("Success", "false");
                            record.SetAttributeValue("ErrorStatusCode", errors.Get(row).GetErrorCode());
                            record.SetAttributeValue("ErrorMessage", errors.Get(row).GetMessage());
                        }
                        resultsTable.InsertRow("LastResultInfo", record);
                    }
                }
                // The query state receives the same rows, but successes carry only the key and
                // failures only the error fields.
                state = connection.GetMetadataLoader();
                if (state != null) {
                    ItemList<DataRow2> records = new ItemList<DataRow2>();
                    for (int row = 0; row < successes.Size(); row++) {
                        DataRow2 record = RecordFactory.CreateEmptyRecord();
                        if (successes.Get(row)) {
                            record.SetAttributeValue(keyName, keys.Get(row));
                        } else {
                            record.SetAttributeValue("ErrorStatusCode", errors.Get(row).GetErrorCode());
                            record.SetAttributeValue("ErrorMessage", errors.Get(row).GetMessage());
                        }
                        records.Add(record);
                    }
                    // The total is the sum of affected rows over the group's items, with failed
                    // items adding zero.
                    state.SetResult(table, string.Concat(batchId), records, totalAffected);
                }
            }
        }
    }
}
