/*
 * Reads values by index and names from an IResultSet, with a HasNext check and column info.
 */
namespace DataAccess {
  internal interface IResultReader {
     bool HasNext();
     object ReadValue(EvdeFen.Sql.IResultSet resultSet, int index);
     string ReadName(EvdeFen.Sql.IResultSet resultSet);
     EvdeFen.Sql.ColumnInfo GetColumnInfo();
  }
}
