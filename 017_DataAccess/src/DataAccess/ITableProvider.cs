/*
 * Returns a MemoryTable for a given SqlTable.
 */
namespace DataAccess {
  internal interface ITableProvider {
     MelmeTro.core.MemoryTable GetTable(EvdeFen.Sql.SqlTable table);
  }
}
