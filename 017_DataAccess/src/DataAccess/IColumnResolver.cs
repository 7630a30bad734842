/*
 * Resolver contract with a strictness switch, two state queries, name resolution,
 * column-definition lookup and a cross-apply test.
 */
namespace DataAccess {
  internal interface IColumnResolver {
     void SetStrict(bool strict);
     bool IsNullable();
     bool IsResolved();
     string ResolveName(string name);
     EvdeFen.Sql.SqlColumnDefinition GetColumnDefinition(EvdeFen.Sql.SqlColumn column);
     bool IsCrossApply(EvdeFen.Sql.SqlCrossApply crossApply);
  }
}
