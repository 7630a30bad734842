/*
 * Builds one mapping per selected column of the statement, using each column's select-list index
 * as its source position, except formula columns that the shared function resolver reports as
 * server-side, which get -1.
 */
using App.Messaging;
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
  /// <summary>
  /// Maps each selected column to its source position; server-side formula columns get no position.
  /// </summary>
  internal sealed class ColumnIdentifierResultSet : PagedResultWrapper
  {
    public ColumnIdentifierResultSet(IResultSet source, SqlStatement stmt, EvdeFenConnection conn)
      : base(source, stmt, conn, true)
    {
    }

    protected internal override void BuildColumnMappings()
    {
      SqlCollection<SqlColumn> cols = statement.GetColumns();
      // Sized to the column count, so each mapping index matches its select-list position.
      columnMappings = new ColumnMapping[cols.Size()];

      for (int i = 0, size = cols.Size(); i < size; ++i)
      {
        ISqlElement expr = cols.Get(i);

        bool isFormula = expr is SqlFormulaColumn;
        // A formula that is not server-side keeps position i, like a plain column.
        if (isFormula && CachedQueryExecutor.functionResolver.IsServerSideFunction(null, expr as SqlFormulaColumn))
          columnMappings[i] = new ColumnMapping(-1, ((SqlColumn)expr).GetColumnName());
        else
          columnMappings[i] = new ColumnMapping(i, (expr as SqlColumn).GetColumnName());
      }
    }

  }
}
