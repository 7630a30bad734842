/*
 * Builds the cache queries that a join step gives to a cache statement executor during
 * replication, and sets up that executor for each one. BuildStatement wraps a clone of the step's
 * statement, optionally narrowed by start and end conditions on the step's column, in a cache
 * statement for the target table. BuildTableStatement does the same for a deleted-rows query, but
 * only when deleted-row support is enabled and the job has a start time. Both render the statement
 * through SqlBuilder, reparse it, and return a CacheContext that carries the job's bounds, or null
 * when nothing applies. ConfigureIncremental and ConfigureBulkActions then initialise an executor
 * from that context and do nothing when it is null.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
  internal sealed partial class ReplicateStatement : EvdeFenStatement
  {
    internal abstract partial class JoinStep
    {
      private ReplicateStatement.CacheContext BuildStatement(ReplicateStatement.JoinStep.ReplicateJob job, QueryParameterCollection parameters)
      {
        // With no selected columns there is nothing to cache, so callers must be ready for a null
        // context.
        if (GetStatement().GetColumns().Size() == 0)
          return null;

        SqlCacheStatement cacheStmt = new SqlCacheStatement((Dialect)null);
        cacheStmt.SetTable(GetTargetTable());

        // The time conditions below are added to this clone, not to the statement returned by
        // GetStatement.
        SqlStatement sqlStatement = (SqlStatement)GetStatement().Clone();

        SqlExpression sqlExpr = GetColumn();
        // Unless the column is the shared generalColumn, the original statement's criteria are
        // walked first and an exception is thrown if any criteria operand already names this
        // column; the casts assume the expression is a SqlColumn.
        if (sqlExpr as SqlColumn != generalColumn)
        {
          ApplyConditions((SqlExpression)GetStatement().GetCriteria(), ((SqlColumn)sqlExpr).GetColumnName());
        }

        // Each bound is added only when the job carries it, so a job with neither bound caches the
        // clone with no time filter; the comparison operators come from the job.
        if (job.startTime != null)
        {
          sqlStatement.AddCondition(new SqlCriteria((SqlColumn)sqlExpr, job.startComparison, new SqlValueExpression(MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u0011', 278973388))));
        }

        if (job.endTime != null)
        {
          sqlStatement.AddCondition(new SqlCriteria((SqlColumn)sqlExpr, job.endComparison, new SqlValueExpression(MelmeTro.Formatters.toitalic.DecodeString(991528474, 't', 2))));
        }

        cacheStmt.SetCacheStatement(sqlStatement);
        SqlBuilder builder = SqlBuilder.CreateBuilder();
        builder.SetStatement(cacheStmt);
        // The built SQL text is parsed again so that the context holds a parser, which the
        // Configure methods pass to Init.
        SqlParser sqlParser = SqlParser.Parse(builder.Build());
        ReplicateStatement.CacheContext cachedData = new ReplicateStatement.CacheContext(sqlParser, job.startTime, job.endTime, parameters);
        return cachedData;
      }

      private ReplicateStatement.CacheContext BuildTableStatement(ReplicateStatement.JoinStep.ReplicateJob job)
      {
        // The setting defaults to false, so the deleted-rows query exists only when it is set
        // explicitly.
        if (!MelmeTro.core.ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.ReplicationSupportDeleted, false))
          return null;

        if (job.startTime == null)
          return null;

        // Any one of these options gives no deleted-rows query, and only SkipDeleted writes a log
        // entry, and only when a logger is present.
        if (Options.SkipDeleted || Options.DropExisting || Options.WithTruncate)
        {
          if (Options.SkipDeleted && Logger != null)
            Logger.Log(2, "Truncating table", MelmeTro.core.ConnectionOption.DecodeString(3, 1116034782, 1));
          return null;
        }

        SqlExpression sqlExpr = GetColumn();
        if (sqlExpr as SqlColumn == generalColumn)
          return null;

        SqlTable table = GetTable3();
        if (table == null)
          return null;

        // Both a missing table info and a missing extra value count as true, so only an explicit
        // false value turns the deleted-rows query off.
        TableInfo tableInfo = Owner.FindTableInfo(table);
        bool useQueryIdInIncrementalReplication;
        if (tableInfo != null)
            useQueryIdInIncrementalReplication = MelmeTro.core.Utilities.GetValueAsBool(tableInfo.GetExtraInfo("UseQueryIdInIncrementalReplication"), true);
        else
            useQueryIdInIncrementalReplication = true;

        if (!useQueryIdInIncrementalReplication)
          return null;

        SqlGetDeletedStatement sqlGetDeletedStatement = new SqlGetDeletedStatement((Dialect)null);
        sqlGetDeletedStatement.SetTable(table);
        // The start condition is set as the base criteria with no null check, because the earlier
        // return already guarantees a start time.
        sqlGetDeletedStatement.SetCriteria(new SqlCriteria(
                                                           (SqlColumn)sqlExpr,
                                                           job.startComparison,
                                                           new SqlValueExpression(MelmeTro.core.MIMEPart.DecodeString(null, 6, 'a', 278973391))));

        if (job.endTime != null)
        {
            sqlGetDeletedStatement.AddCondition(new SqlCriteria(
                                                                (SqlColumn)sqlExpr,
                                                                job.endComparison,
                                                                new SqlValueExpression(MelmeTro.Formatters.toitalic.DecodeString(991528472, '\u00C7', 0))));
        }

        SqlCacheStatement sqlCacheStatement = new SqlCacheStatement((Dialect) null);
        sqlCacheStatement.SetTable(GetTargetTable());
        sqlCacheStatement.SetCacheStatement(sqlGetDeletedStatement);
        SqlParser sqlParser = SqlParser.Parse(SqlBuilder.CreateBuilder().Build(sqlCacheStatement));
        // Deleted-row queries carry no query parameters, unlike those from BuildStatement.
        return new ReplicateStatement.CacheContext(sqlParser, job.startTime, job.endTime, (QueryParameterCollection) null);
      }

      private void ConfigureIncremental(
        App.Messaging.CacheStatementExecutor statement,
        string queryId,
        ReplicateStatement.CacheContext context)
      {
        object bulkOptions = (object) null;
        if (context == null)
          return;
        statement.Init(Owner._dataConnection, context.Parser, 1);
        // Only the incremental path pushes column definitions into the executor's schema.
        statement.SetSchemaInStatement(ReplicateStatement.GetColumnDefinitions());
        statement.SetRowTransform(Owner._dataConnection.GetCustomFunctions());
        statement.SetDataAccess(Owner.fileMover.DataAccess);
        bulkOptions = (object) new BulkWriteOptions();
        ApplyBulkWriteOptions((BulkWriteOptions) bulkOptions);
        // This runs after ApplyBulkWriteOptions, so DropExisting or WithTruncate overrides
        // whatever incremental mode that method chose.
        if (Options.DropExisting || Options.WithTruncate)
        {
          ((BulkWriteOptions) bulkOptions).IncrementalMode = false;
        }
        ((BulkWriteOptions) bulkOptions).QueryID = queryId;
        (bulkOptions as BulkWriteOptions).HasMore = context.NextQuery != null;
        // HasMore is true only when the context links a NextQuery, which tells the writer that
        // more queries follow.
        statement.ExecutionSettings = (BulkWriteOptions) bulkOptions;
      }

      private void ConfigureBulkActions(
        App.Messaging.CacheStatementExecutor statement,
        string queryId,
        ReplicateStatement.CacheContext context)
      {
        object bulkOptions = (object) null;
        if (context == null)
          return;
        statement.Init(Owner._dataConnection, context.Parser, 1);
        statement.SetRowTransform(Owner._dataConnection.GetCustomFunctions());
        statement.SetDataAccess(Owner.fileMover.DataAccess);
        bulkOptions = (object) new BulkWriteOptions();
        // The action code and HasMore are set after ApplyBulkWriteOptions, so they override it;
        // here HasMore is always true, and no schema is set.
        ApplyBulkWriteOptions(bulkOptions as BulkWriteOptions);
        ((BulkWriteOptions) bulkOptions).Actions = (byte) 4;
        (bulkOptions as BulkWriteOptions).QueryID = queryId;
        ((BulkWriteOptions) bulkOptions).HasMore = true;
        statement.ExecutionSettings = bulkOptions as BulkWriteOptions;
      }

      /// <summary>
      /// Walks the criteria tree recursively: both sides of a SqlCondition, the inner condition of
      /// a SqlConditionNot, and both operands of a SqlCriteria. A null node, and any other
      /// expression type, stops that branch.
      /// </summary>
      private void ApplyConditions(SqlExpression expression, string columnName)
      {
        object obj = (object) null;
        if (expression != null)
        {
          if (expression is SqlCondition)
          {
            obj = (object) (SqlCondition) expression;
            ApplyConditions((obj as SqlCondition).GetLeft(), columnName);
            ApplyConditions((obj as SqlCondition).GetRight(), columnName);
          }
          else if (expression is SqlConditionNot)
          {
            SqlConditionNot sqlConditionNot = (SqlConditionNot) expression;
            ApplyConditions(sqlConditionNot.GetCondition(), columnName);
          }
          else
          {
            if (!(expression is SqlCriteria))
            {
              return;
            }
            SqlCriteria sqlCriteria =
                (SqlCriteria)expression;
            ValidateColumnName(sqlCriteria.GetLeft(), columnName);
            ValidateColumnName(sqlCriteria.GetRight(), columnName);
          }
        }
      }

      private void ValidateColumnName(SqlExpression expression, string columnName)
      {
        // Non-column operands and null operands pass. A column matching by case-insensitive name
        // throws; for example, "ModifiedAt" checked against "modifiedat" raises the exception with
        // the column name as its argument.
        bool flag = true;
        if (expression != null)
        {
          if (expression is SqlColumn)
          {
            flag = !MelmeTro.core.Utilities.EqualIgnoreCase(
              ((SqlColumn) expression).GetColumnName(), columnName);
          }
        }
        if (flag)
          return;
        throw MelmeTro.core.CoreProviderExceptions.Exception(
          ResponseParser.DecodeStringAlternate(3, 333530033, 'v'),
          ResponseParser.DecodeStringFromTable(2, 851943086, '\u00FE'),
          new object[1]{ (object) columnName }
        );
      }
    }
  }
}
