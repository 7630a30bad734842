/*
 * Supplies a result set that has the provider's columns but no rows. There is nothing to release
 * when it is closed.
 */
namespace DataAccess
{
  using EvdeFen.Sql;
  using MelmeTro;
  using MelmeTro.core;

  internal sealed class EmptyResultSet4
    : global::DataAccess.ResultSetProvider
  {
    /// <summary>
    /// Runs the resolver registration once for this type, before its first instance is created or
    /// any static member is used.
    /// </summary>
    static EmptyResultSet4()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }

    public EmptyResultSet4(
      global::DataAccess.DataSourceRegistry registry,
      global::EvdeFen.Sql.ColumnInfo[] columns)
      : base(registry, columns)
    {
    }

    public override global::EvdeFen.Sql.IResultSet BuildResultSet()
    {
      object resultSet;
      resultSet = new MelmeTro.core.DaemonSysResultSet(Columns, new MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem>(), MelmeTro.core.CoreTypeConverter.Default);
      return (global::EvdeFen.Sql.IResultSet)resultSet;
    }

    public override void CloseResources()
    {
    }
  }
}
