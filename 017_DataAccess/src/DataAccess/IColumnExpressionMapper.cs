/*
 * Maps a SqlColumn to a SqlExpression and has a separate boolean mappability test.
 */
namespace DataAccess {
  internal interface IColumnExpressionMapper {
     EvdeFen.Sql.SqlExpression MapColumn(EvdeFen.Sql.SqlColumn column);
     bool IsMappable(EvdeFen.Sql.SqlColumn column);
  }
}
