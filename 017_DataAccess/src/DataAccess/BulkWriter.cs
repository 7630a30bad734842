/*
 * Writes every row of a result set into a destination table as one parameterised UPDATE per row.
 * The statement is built once from the chosen result columns: key columns go into the WHERE
 * criteria and all other columns go into the SET list. It is then parsed to list its parameters.
 * Each parameter is matched to a result-set column by name, and each row binds those values,
 * executes, and adds its rows affected to the result. The whole run holds a lock on the connection
 * object. An optional transaction commits only after the last row and rolls back on any failure.
 */
using System;
using System.Data.Common;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using prirolor;

namespace DataAccess {
internal sealed class BulkWriter : BulkWriterBase2 {
    public BulkWriter(RealDbDataAccess dataAccess, ILogger logger, int rowDelay) : base(dataAccess, logger,
            rowDelay) {
    }
    /// <summary>
    /// Reads the result set forward with Next until it runs out, so the caller must hand it over
    /// before the first row.
    /// </summary>
    public override BulkTransferResult Execute(IResultSet resultSet, SqlTable destTable, ColumnInfo[] resultColumns, int[] resultColumnIndices, BulkWriteOptions options) {
        object parser = null;
        object metadata = null;
        object connection = null;
        object parameters = null;
        object lock0 = null; // For synchronized blocks.
        // The statement is built from resultColumns and resultColumnIndices, but parameter values
        // are later matched against the result set's own metadata, so the two must share column
        // names.
        String query = BuildUpdateStatement(destTable, resultColumns, resultColumnIndices);
        BulkTransferResult result = new BulkTransferResult();
        connection = DataAccess.GetDbConnection();
        // Other code locking the same connection object waits until every row has been written and
        // the final count logged.
        lock (lock0 = connection) {
            parser = SqlParser.Parse(query);
            parameters = new QueryParameterCollection();
            // One parameter is created for each value expression in statement order, each starting
            // with a null value.
            foreach (SqlValueExpression column in ((SqlParser) parser).GetStatement().GetParameterList()) {
                ((QueryParameterCollection) parameters).Add(new QueryParameter(column.GetParameterName(), null));
            }
            metadata = resultSet.GetMetadata();
            // Maps each parameter position to a metadata index, or -1 when no column matches. For
            // example, parameters [Name, Id] against metadata [Id, Name] give the map [1, 0].
            int[] queryParameterMap = new int[((QueryParameterCollection) parameters).Size()];
            for (int i = 0; i < ((QueryParameterCollection) parameters).Size(); i++) {
                QueryParameter parameter = (QueryParameter) ((QueryParameterCollection) parameters).Get(i);
                queryParameterMap[i] = -1;
                for (int j = 0; j < ((ColumnInfo[]) metadata).Length; j++) {
                    ColumnInfo column = ((ColumnInfo[]) metadata)[j];
                    // A non-empty alias takes precedence over the underlying column name when
                    // matching.
                    Object columnName = (Utilities.IsNullOrEmpty(((ColumnInfo) column).GetColumnAlias()))
                            ? ((ColumnInfo) column).GetColumnName()
                            : ((ColumnInfo) column).GetColumnAlias();
                    if (Utilities.EqualIgnoreCase(((QueryParameter) parameter).GetName(), "" + (String) columnName)) {
                        queryParameterMap[i] = j;
                        // When several columns share a name, the first one in metadata order wins.
                        break;
                    }
                }
            }
            Int32 parameterIndex;
            ColumnInfo resultColumn;
            Object value = null;
            ByteBuffer buffer = null;
            // A single parsed query object is reused for every row.
            SQLQuery sqlQuery = new SQLQuery((SqlParser) parser, 1);
            if (options.EnableTransaction) {
                DataAccess.BeginTransaction();
            }
            // When transactions are enabled, PreWrite runs after BeginTransaction and so falls
            // inside the transaction.
            DataAccess.PreWrite(destTable);
            try {
                while (resultSet.Next()) {
                    Object rs = null;
                    try {
                        try {
                            // The buffer is reset for each row, so each row produces its own log
                            // entry describing its bound values.
                            buffer = null;
                            for (int i = 0; i < ((QueryParameterCollection)(object)parameters).Size(); i++) {
                                QueryParameter parameterMarker = (QueryParameter) ((QueryParameterCollection)(object)parameters).Get(i);
                                parameterIndex = queryParameterMap[i];
                                value = null;
                                resultColumn = null;
                                // A parameter with no matching column is bound to null for every
                                // row.
                                if (parameterIndex != -1) {
                                    resultColumn = ((ColumnInfo[])metadata)[parameterIndex];
                                    value = resultSet.GetValue(parameterIndex);
                                }
                                ((QueryParameter) parameterMarker).SetValue(value);
                                if (Logger != null) {
                                    if (buffer == null) {
                                        buffer = new ByteBuffer();
                                    }
                                    buffer.Append("");
                                    if (resultColumn == null) {
                                        buffer.Append(RealDbExceptions.LocalizedMessage("", new object[] {parameterMarker.GetName(), "", ""}));
                                    }
                                    else {
                                        buffer.Append(RealDbExceptions.LocalizedMessage("", new object[] {resultColumn.GetColumnName(), resultColumn.GetDataType(), value == null ? "" : value}));
                                    }
                                }
                            }
                            if (Logger != null) {
                                Logger.Log(RealDbDataAccess.VERBOSITY_INFO, "", RealDbExceptions.LocalizedMessage("", new object[] {buffer}));
                            }
                            // The result of each execution is closed in the finally block,
                            // including when execution throws.
                            rs = DataAccess.ExecuteQuery((SQLQuery) sqlQuery, ((QueryParameterCollection)(object)parameters),
                                0);
                            ((BulkTransferResult) result).AffectedRows += ((IResultSet) rs).GetRowsAffected();
                        }
                        catch (Exception ex) {
                            // The error is logged here and rethrown to the outer handler, which
                            // performs the rollback.
                            if (Logger != null) {
                                Logger.Log(2, "", "", new String[] {Utilities.GetExceptionMessage(ex)});
                            }
                            throw;
                        }
                    }
                    finally {
                        if (rs != null)
                            ((IResultSet) rs).Close();
                    }
                }


                // Commit runs only after all rows succeed. Without a transaction, rows written
                // before a failure stay written.
                if (options.EnableTransaction) {
                    DataAccess.CommitTransaction();
                }
            }
            catch (Exception se) {
                if (options.EnableTransaction) {
                    DataAccess.RollbackTransaction();
                }
                throw;
            }
            // Logs the total of affected rows accumulated across all executions.
            if (Logger != null)
                Logger.Log(5, "", "", new String[] {(result as BulkTransferResult).AffectedRows.ToString()});
        }
        return result;
    }
    /// <summary>
    /// Execute builds its statement through BuildUpdateStatement and does not call this override.
    /// </summary>
    protected internal override String BuildCommandText(SqlTable destTable, ColumnInfo[] resultColumns, int[] resultColumnIndices) {
        return null;
    }
    /// <summary>
    /// Skips indices equal to -1 and names each parameter after its column. For example, key Id
    /// plus columns Name and Price yield an update setting Name and Price, with criteria Id equal
    /// to the parameter Id.
    /// </summary>
    protected internal String BuildUpdateStatement(SqlTable destTable, ColumnInfo[] resultColumns, int[] resultColumnIndices) {
        Object queryBuilder = new SqlUpdateStatement(null);
        Object parameters = new SqlCollection<SqlColumn>();
        String name = null;
        Object where = null;
        for (int i = 0; i < resultColumnIndices.Length; i++) {
            if (resultColumnIndices[i] != - 1) {
                ColumnInfo column = resultColumns[resultColumnIndices[i]];
                name = (column as ColumnInfo).GetColumnName();
                if (((ColumnInfo) column).GetIsKey()) {
                    var sqlCriteria = new SqlCriteria(new SqlGeneralColumn((column as ColumnInfo).GetColumnName()),
                        ComparisonType.EQUAL,
                        new SqlValueExpression(
                            "" + name));
                    // The first key column becomes the whole criteria, and each later key is
                    // joined with AND onto the existing condition. With no key column, the
                    // criteria stays null.
                    if (where is SqlConditionNode == false) {
                        where = sqlCriteria;
                    }
                    else {
                        where = new SqlCondition((SqlConditionNode) where, SqlLogicalOperator.And, sqlCriteria);
                    }
                }
                else {
                    SqlExpression o = new SqlGeneralColumn((column as ColumnInfo).GetColumnName(),
                            new SqlValueExpression("" + name));
                    ((SqlCollection<SqlColumn>) parameters).Add((SqlColumn) (object) o);
                }
            }
        }
        ((SqlUpdateStatement) queryBuilder).SetColumns((SqlCollection<SqlColumn>) parameters);
        ((SqlUpdateStatement) queryBuilder).SetTable(destTable);
        ((SqlUpdateStatement) queryBuilder).SetCriteria((SqlConditionNode) where);
        // The assembled statement tree is rendered to SQL text only at this point.
        Object sqlBuilder = SqlBuilder.CreateBuilder();
        ((SqlBuilder) sqlBuilder).SetStatement((SqlUpdateStatement) queryBuilder);
        return ((SqlBuilder) sqlBuilder).Build();
    }
}
}
