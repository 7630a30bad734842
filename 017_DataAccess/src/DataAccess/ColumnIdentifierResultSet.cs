/*
 * Builds one column identifier per selected statement column, pairing each name with its index, or
 * with -1 for formulas computed server-side.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
  /// <summary>
  /// Maps each selected column to its source position; server-side formula columns get no position.
  /// </summary>
  internal sealed class ColumnIdentifierResultSet : WrapperResultSet
  {
    public ColumnIdentifierResultSet(IResultSet source, SqlStatement stmt, EvdeFenConnection conn)
      : base(source, stmt, conn, true)
    {
    }

    protected internal override void BuildIdentifiers()
    {
      SqlCollection<SqlColumn> cols = _stmt.GetColumns();
      // Sized to the column count, so slot i always matches statement column i.
      _identifiers = new ColumnIdentifier[cols.Size()];

      for (int i = 0, size = cols.Size(); i < size; ++i)
      {
        ISqlElement expr = cols.Get(i);

        bool isFormula = expr is SqlFormulaColumn;
        // Only formula columns reach this check; a server-side formula in slot 2 gets -1, other
        // columns keep their index.
        if (isFormula && CacheQueryStatement.Functions.IsServerSideFunction(null, expr as SqlFormulaColumn))
          _identifiers[i] = new ColumnIdentifier(-1, ((SqlColumn)expr).GetColumnName());
        else
          _identifiers[i] = new ColumnIdentifier(i, (expr as SqlColumn).GetColumnName());
      }
    }

  }
}
