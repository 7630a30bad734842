/*
 * Returns a result set with this provider's Columns and no rows; no resources are held, so there
 * is nothing to close.
 */
namespace DataAccess
{
  internal sealed class EmptyResultSet3
    : ResultSetProvider
  {
    public EmptyResultSet3(DataSourceRegistry cmd, EvdeFen.Sql.ColumnInfo[] cols)
      : base(cmd, cols)
    {
    }

    public override EvdeFen.Sql.IResultSet BuildResultSet()
    {
      return new
               MelmeTro.core.DaemonSysResultSet(
                 this.Columns,
                 new MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem>(),
                 MelmeTro.core.CoreTypeConverter.Default) as EvdeFen.Sql.IResultSet;
    }

    public override void CloseResources()
    {
    }

    static EmptyResultSet3()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }
  }
}
