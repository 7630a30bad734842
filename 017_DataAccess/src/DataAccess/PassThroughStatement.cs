/*
 * Skips preparation, returns the result set built by the inherited CreateResultSet, and passes it
 * through OnExecuted unchanged.
 */
namespace DataAccess
{
  internal sealed class PassThroughStatement : QueryCommand5
  {
    protected internal override void OnPrepare()
    {
    }

    protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
    {
      return (EvdeFen.Sql.IResultSet) this.CreateResultSet();
    }

    protected internal override EvdeFen.Sql.IResultSet OnExecuted(EvdeFen.Sql.IResultSet resultSet)
    {
      return resultSet as EvdeFen.Sql.IResultSet;
    }
  }
}
