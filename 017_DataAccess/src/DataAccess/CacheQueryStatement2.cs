/*
 * Routes a statement's load-memory query through a cache executor. Execution returns an empty
 * result set while offline; otherwise it parses the stored load query, wraps it in a cache
 * statement for the same table, and runs it with the command parameters.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using System;

namespace DataAccess
{
  sealed class CacheQueryStatement2 : EvdeFenStatement
  {
    protected internal override void OnVerifyQueryCanExecute()
    {
      base.OnVerifyQueryCanExecute();
      // Passes when the accessibility constraint is off, or when it is on and the connection meets
      // the cache constraint; every other case throws.
      if (!_enableAccessibilityConstraint || _dataConnection.CheckConstraint(ConstraintTypes.CACHE))
      {
        return;
      }

      throw CoreProviderExceptions.Exception("Connection", null, new object[] { ResponseParser.DecodeStringAlternate(2, 333523535, '½') });
    }

    protected internal override IResultSet ExecuteQuery()
    {
      SqlStatement cacheStatement;
      object resultSet;
      if (_dataConnection.GetOffline())
        resultSet = new EmptyResultSet();
      else
      {
        // The table name comes from the parsed load query.
        SqlStatement loadStatement = (SqlStatement)EvdeFen.Sql.SqlParser.Parse(((SqlLoadMemoryQueryStatement)_query.GetLoadMemoryQuery()).GetQuery()).GetStatement();

        cacheStatement = new SqlCacheStatement((EvdeFen.Sql.Dialect)null);
        ((SqlCacheStatement)cacheStatement).SetTable((SqlTable)new SqlTable(loadStatement.GetTableName()));
        ((SqlCacheStatement)cacheStatement).SetCacheStatement(loadStatement);

        var statement = new App.Messaging.CacheStatementExecutor();
        statement.SetDataAccess(_dataConnection.GetCacheDataContext(false));
        // Init sets the connection, query and command type and reads the cache options, before Execute.
        statement.Init(_dataConnection, new SqlParser(cacheStatement), (int)System.Data.CommandType.Text);
        resultSet = statement.Execute(_commandParameters);
      }
      // The `as` cast yields null if the executor's result is not an IResultSet.
      return resultSet as IResultSet;
    }
  }
}
