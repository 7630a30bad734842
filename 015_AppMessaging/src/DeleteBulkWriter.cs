/*
 * Deletes the target rows that match each incoming row. Every source column becomes an equality
 * test against a numbered parameter, and WriteRows binds each row's values to those parameters.
 * Transfer holds a lock on the native connection while preparing and writing, then disposes the
 * command; WriteRows disposes the data table.
 */
using System.Data.Common;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal sealed class DeleteBulkWriter : BulkWriter
	{
		public DeleteBulkWriter(BaseDataAccess connection, ILogger logger) : base(connection, logger) { }

		public override ResultTable Transfer(IResultSet rows, SqlTable table, ColumnInfo[] targetColumns, ResultOptions options)
		{
			ResultTable result;
			DbCommand dbCommand = null;
			try
			{
				lock (Connection.GetNativeConnection())
				{
					dbCommand = PrepareCommand(table, rows.GetMetadata(), out var dataTable);
					// The clone keeps the TransactionSize change below out of the caller's
					// options. A negative value becomes 0, which means one commit at the end.
					ResultOptions writeOptions = options.Clone();
					if (writeOptions.TransactionSize < 0)
					{
						writeOptions.TransactionSize = 0;
					}
					result = WriteRows(dbCommand, dataTable, rows, targetColumns, writeOptions);
				}
			}
			finally
			{
				if (dbCommand != null)
				{
					dbCommand.Dispose();
				}
			}
			if (result == null)
			{
				result = new ResultTable();
			}
			return result;
		}

		protected internal override string BuildStatement(SqlTable table, ColumnInfo[] columns)
		{
			SqlConditionNode sqlConditionNode = null;
			for (int i = 0; i < columns.Length; i++)
			{
				SqlGeneralColumn column = new SqlGeneralColumn(columns[i].GetColumnAlias());
				SqlValueExpression parameter = new SqlValueExpression("@p" + (i + 1));
				// Criteria are chained left to right, so three columns give ((c1 = @p1 AND c2 =
				// @p2) AND c3 = @p3), with names that match those PrepareCommand assigns.
				sqlConditionNode = ((sqlConditionNode != null) ? ((SqlConditionNode)new SqlCondition(sqlConditionNode, SqlLogicalOperator.And, new SqlCriteria(column, ComparisonType.EQUAL, parameter))) : ((SqlConditionNode)new SqlCriteria(column, ComparisonType.EQUAL, parameter)));
			}
			SqlDeleteStatement sqlDeleteStatement = new SqlDeleteStatement((Dialect)null);
			sqlDeleteStatement.SetTable(table);
			sqlDeleteStatement.SetCriteria(sqlConditionNode);
			return Connection.BuildStatementSql(sqlDeleteStatement);
		}
	}
}
