/*
 * Compares two SqlColumn values and returns a boolean.
 */
namespace DataAccess {
  internal interface IColumnComparer {
     bool ColumnsEqual(EvdeFen.Sql.SqlColumn left, EvdeFen.Sql.SqlColumn right);
  }
}
