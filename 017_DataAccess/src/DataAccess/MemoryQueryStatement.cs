/*
 * Runs the query's memory query as a SELECT against the connection's cache data context, after the
 * same CACHE constraint check used for cache-load statements.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using System;
using System.Globalization;

namespace DataAccess
{
  sealed class MemoryQueryStatement : EvdeFenStatement
  {

    protected internal override void OnVerifyQueryCanExecute()
    {
      base.OnVerifyQueryCanExecute();
      if (!_enableAccessibilityConstraint || _dataConnection.CheckConstraint(ConstraintTypes.CACHE))
      {
        return;
      }

      throw CoreProviderExceptions.Exception("Connection", null, new object[] { ResponseParser.DecodeStringAlternate(4, 333523578, 'g') });

    }

    protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
    {
      // The command parameters are passed through unchanged.
      return (EvdeFen.Sql.IResultSet)((EvdeFen.Sql.IDataAccess)_dataConnection.GetCacheDataContext(false)).ExecuteQuery(new EvdeFen.Sql.SQLQuery(new SqlParser(_query.GetMemoryQuery().GetQuery(), (SqlStatement)null, StatementType.SELECT), 1), _commandParameters, 0);
    }

    /// <summary>
    /// The value is cast to string before parsing, so a non-string argument throws
    /// InvalidCastException.
    /// </summary>
    internal static int ParseNumber<T0>(T0 value, NumberStyles styles, int key1, int key2) where T0 : class => int.Parse((string)(object)value, styles);
  }
}
