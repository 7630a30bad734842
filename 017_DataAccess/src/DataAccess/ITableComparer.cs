/*
 * Compares two SqlTable values and returns a boolean.
 */
namespace DataAccess {
  internal interface ITableComparer {
     bool TablesEqual(EvdeFen.Sql.SqlTable left, EvdeFen.Sql.SqlTable right);
  }
}
