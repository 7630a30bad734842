/*
 * Rewrites a parsed SQL statement so that literal values in criteria and column clauses become
 * numbered parameters appended to the statement's parameter list, each carrying the literal's
 * evaluated value. Existing parameters are left alone. Expression lists are rewritten in place
 * element by element, and a general column whose value changes is rebuilt with its name and the
 * new expression.
 */
using EvdeFen.Sql;
using SqlColumn = EvdeFen.Sql.SqlColumn;
using SqlExpression = EvdeFen.Sql.SqlExpression;
using SqlExpressionList = EvdeFen.Sql.SqlExpressionList;
using SqlGeneralColumn = EvdeFen.Sql.SqlGeneralColumn;
using SqlModifier = EvdeFen.Sql.SqlModifier;
using SqlValueExpression = EvdeFen.Sql.SqlValueExpression;

namespace App.Messaging {
  internal class ParameterizingModifier2 : SqlModifier {
    protected override SqlExpression Visit(SqlExpression expression) {
      if (_clause == SqlModifier.CLAUSE_TYPE.CRITERIA ||
          _clause == SqlModifier.CLAUSE_TYPE.COLUMNS) {
        if (expression is SqlValueExpression) {
          SqlValueExpression valExpr = (SqlValueExpression)expression;
          if (!valExpr.IsParameter()) {
            // The name is "@" plus one more than the list's current size, so with two parameters
            // already present the new one is "@3". Each appended literal raises the next number by
            // one.
            SqlValueExpression newexpr = new SqlValueExpression("@" + (_statement.GetParameterList().Size() + 1), valExpr.Evaluate());
            _statement.GetParameterList().Add(newexpr);
            return newexpr;
          }
        } else if (expression is SqlExpressionList) {
          SqlExpression[] expressions = ((SqlExpressionList)expression).GetExprList();
          for (int i = 0; i < expressions.Length; i++) {
            SqlExpression exp = expressions[i];
            // Elements are replaced inside the array GetExprList returned, and the same list
            // object is returned.
            expressions[i] = Visit(exp);
          }
          return expression;
        }
      }
      return base.Visit(expression);
    }

    protected override SqlColumn Visit(SqlColumn column) {
      if (_clause == CLAUSE_TYPE.COLUMNS && 
          column is SqlGeneralColumn) {
        SqlGeneralColumn generalColumn = (SqlGeneralColumn)column;
        if (generalColumn.GetValueExpr() != null) {
          SqlExpression newExpr = Visit(generalColumn.GetValueExpr());
          // A new column is created only when the visit produced a different expression. Unchanged
          // columns go to base.Visit.
          if (newExpr != generalColumn.GetValueExpr()) {
            return new SqlGeneralColumn(generalColumn.GetColumnName(), newExpr);
          }
        }
      }
      return base.Visit(column);
    }
  }
}
