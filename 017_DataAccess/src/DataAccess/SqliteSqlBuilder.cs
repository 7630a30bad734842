using EvdeFen.Sql;

namespace DataAccess
{
  /// <summary>
  /// Processes SQL strings and commands for the SQLite dialect.
  /// </summary>
  internal sealed class SqliteSqlBuilder : SqlBuilder
  {
    /// <summary>
    /// Creates a new instance using the SQLite SQL dialect.
    /// </summary>
    public SqliteSqlBuilder(Dialect processor) : base(processor)
    {
      // The dialect's own rebuild options win when present; otherwise a fresh clone of the SQLite
      // defaults is used, so changing this builder's options never alters the shared defaults.
      if (processor != null && processor.GetRebuildOptions() != null)
        SetBuildOptions(processor.GetRebuildOptions());
      else
        SetBuildOptions(RebuildOptions.SQLite.Clone());
    }

    /// <summary>
    /// Creates a clone of the builder.
    /// </summary>
    override public SqlBuilder Clone()
    {
      // The copy is built from the same dialect processor, so it picks its options again through
      // the constructor rather than copying this instance's current settings.
      return new SqliteSqlBuilder(GetDialectProcessor());
    }
  } // class SqliteSqlBuilder
} // namespace DataAccess
