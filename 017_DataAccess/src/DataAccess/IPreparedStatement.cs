/*
 * Statement contract that prepares from a SqlParser, toggles generated keys, reads the last result
 * items and closes.
 */
namespace DataAccess {
  internal interface IPreparedStatement {
     void Prepare(EvdeFen.Sql.SqlParser parser);
     void Close();
     void SetAllowGeneratedKeys(bool allow);
     MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem> GetLastResultsItems();
  }
}
