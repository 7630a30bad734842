/*
 * Evaluates a SQL condition node under a CompareMode and returns a boolean.
 */
namespace DataAccess {
  internal interface ICondition {
     bool Evaluate(EvdeFen.Sql.SqlConditionNode node, CompareMode mode);
  }
}
