/*
 * Rewrites a SQL tree before it runs, replacing parts the client can compute with literal values.
 * In criteria and column clauses, a formula column is evaluated locally when all its parameters
 * are evaluatable and the connection's function resolver does not mark it server-side. It is
 * evaluated against a result set with no rows, and the literal takes its type code from the
 * function's argument binding. In the column clause, an EXISTS condition runs its subquery through
 * a command plan and becomes a true or false literal. If building or evaluating a formula fails,
 * the expression goes to the base visit unchanged.
 */
using System;
using App.Messaging;
using SqlBuilder = EvdeFen.Sql.SqlBuilder;
using SqlCollection = EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression>;
using SqlColumn = EvdeFen.Sql.SqlColumn;
using SqlConditionExists = EvdeFen.Sql.SqlConditionExists;
using SqlExpression = EvdeFen.Sql.SqlExpression;
using SqlFormulaColumn = EvdeFen.Sql.SqlFormulaColumn;
using SqlGeneralColumn = EvdeFen.Sql.SqlGeneralColumn;
using SqlModifier = EvdeFen.Sql.SqlModifier;
using SqlQueryStatement = EvdeFen.Sql.SqlQueryStatement;
using SqlValue = EvdeFen.Sql.SqlValue;
using SqlValueExpression = EvdeFen.Sql.SqlValueExpression;
using SqlValueType = EvdeFen.Sql.SqlValueType;

namespace App.Messaging {
  internal class FormulaEvaluatingModifier : SqlModifier {
    private readonly ConnectionBase _server;
    /// <summary>
    /// Created on the first successful evaluation and initialised with the statement being visited
    /// at that time; later formulas reuse the same factory.
    /// </summary>
    private FormulaFactory _funcCatalog;

    public FormulaEvaluatingModifier(ConnectionBase server) {
      _server = server;
    }

    /// <summary>
    /// Formula rewriting only happens in the CRITERIA and COLUMNS clauses. Any expression that is
    /// not replaced, in any clause, reaches base.Visit at the end.
    /// </summary>
    protected override SqlExpression Visit(SqlExpression expression) {
      if (expression is SqlFormulaColumn) {
        if (_clause == SqlModifier.CLAUSE_TYPE.CRITERIA ||
            _clause == SqlModifier.CLAUSE_TYPE.COLUMNS) {
          SqlFormulaColumn formula = (SqlFormulaColumn)expression;
          // When no statement is being visited, tableName stays null and the resolver is asked
          // about the formula with a null table name.
          String tableName = null;
          if (_statement != null) {
            tableName = _statement.GetTableName();
          }
          bool isServerSide = _server.GetFunctionResolver(_statement).IsServerSideFunction(tableName, formula);
          // Both tests must pass. One non-evaluatable argument, even nested inside another
          // formula, or a server-side function keeps the formula for the server.
          if (IsEvaluatable(formula.GetParameters()) && !isServerSide) {
            FormulaEvaluator node = null;
            try {
              // A failure to build the evaluator is swallowed and leaves node null, so the formula
              // is kept as it is instead of failing the query.
              node = FormulaEvaluator.Create(_server, _statement, formula, null, null, null);
            } catch (Exception) {
            }
            Object val = null;
            bool success = true;
            if (node != null) {
              try {
                // EmptyResultSet has no rows or columns, so a formula that reads a column value
                // throws here. That sets success to false and the formula is left unchanged.
                val = node.Evaluate(new EmptyResultSet());
              } catch (Exception) {
                success = false;
              }
              if (success) {
                if (_funcCatalog == null) {
                  _funcCatalog = new FormulaFactory(_server);
                  _funcCatalog.Initialize(_statement, null);
                }
                // The prepared argument gives the result type code, from its dynamic binding when
                // there is one and from its static binding otherwise.
                EvdeFen.Sql.IFunctionArg res = SqlMetadataVisitor.PrepareFunctionArgs(node.GetFunction(), formula, _funcCatalog, null);

                int type;
                if (res.GetDynamicBinding() != null) {
                  type = res.GetDynamicBinding().GetDataType();
                } else {
                  type = res.GetStaticBinding().GetDataType();
                }
                SqlValue newValue;
                // Type codes 5, 6 and 17 are built with the SourceDatetimeStringFormat option,
                // which falls back to the default format. Every other code uses the default format
                // directly.
                if (type == 5 || type == 6 || type == 17) {
                  newValue = new SqlValue(type, val, DataAccessRegistry.OptionBuilder.GetConfigAsString(EvdeFen.Sql.DbOptions.SourceDatetimeStringFormat, SqlValue.DEFAULTDATETIMEFORMAT));
                } else {
                  newValue = new SqlValue(type, val, SqlValue.DEFAULTDATETIMEFORMAT);
                }
                return new SqlValueExpression(newValue);
              }
            }
          }
        }
      }
      // EXISTS conditions are only folded in the column clause. A null subquery is left to
      // base.Visit.
      if (expression is SqlConditionExists &&
          _clause == CLAUSE_TYPE.COLUMNS) {
        SqlQueryStatement query = ((SqlConditionExists)expression).GetSubQuery();
        if (query != null) {
          SqlBuilder builder = SqlBuilder.CreateBuilder();
          // Parameter values are written into the SQL text, so the subquery can run on its own
          // without bound parameters.
          builder.GetBuildOptions().SetResolveParameterValues(true);
          builder.SetStatement(query);
          string original = builder.Build();
          // Only whether the first Next() call finds a row matters. The literal is true if it does
          // and false otherwise.
          if(new CommandFactory().BuildPlan(_server, 1, original).Execute(null).Next()) {
            return new SqlValueExpression(SqlValueType.BOOLEAN, "true");
          } else {
            return new SqlValueExpression(SqlValueType.BOOLEAN, "false");
          }

        }
      }

      return base.Visit(expression);
    }

    protected override SqlColumn Visit(SqlColumn column) {
      if (_clause == CLAUSE_TYPE.COLUMNS && 
          column is SqlGeneralColumn) {
        SqlGeneralColumn generalColumn = (SqlGeneralColumn)column;
        SqlExpression expr = generalColumn.GetValueExpr();
        if (expr != null && expr is SqlFormulaColumn) {
          // The column is rebuilt with the same table and name and the rewritten value expression,
          // so a formula folded to a literal ends up inside the column. base.Visit is not called
          // for this column.
          return new SqlGeneralColumn(generalColumn.GetTable(), generalColumn.GetColumnName(), Visit(expr));
        }
      }
      return base.Visit(column);
    }

    /// <summary>
    /// Recurses into the parameters of nested formulas and skips null entries; an empty collection
    /// counts as evaluatable. For example, f(g(1), c) is not evaluatable if c.IsEvaluatable() is
    /// false, even though g(1) passes.
    /// </summary>
    private static bool IsEvaluatable(SqlCollection formulaCols) {
      bool bEvaluatable = true;
      foreach (SqlExpression expression in formulaCols) {
        if (expression is SqlFormulaColumn) {
          bEvaluatable = IsEvaluatable(((SqlFormulaColumn)expression).GetParameters());
          if (!bEvaluatable) {
            break;
          }
        } else if (expression != null && !expression.IsEvaluatable()) {
          bEvaluatable = false;
          break;
        }
      }
      return bEvaluatable;
    }

    /// <summary>
    /// A row source with no rows and no columns. Navigation returns false, counts are 0 and reading
    /// a value throws, so only formulas that need no row data evaluate successfully.
    /// </summary>
    private sealed class EmptyResultSet : EvdeFen.Sql.IResultSet {
      public bool Previous() {
        return false;
      }

      public bool Next() {
        return false;
      }

      public bool Absolute(int i) {
        return false;
      }

      public void Close() {
      }

      public EvdeFen.Sql.ColumnInfo[] GetMetadata() {
        return new EvdeFen.Sql.ColumnInfo[0];
      }

      public object GetValue(int columnIndex) {
        throw ErrorFactory2.Create("PreEvalResultSet", "Feature is not supported.");
      }

      public object GetValue(int columnIndex, int batchIndex) {
        throw ErrorFactory2.Create("PreEvalResultSet", "Feature is not supported.");
      }

      public int GetColumnCount() {
        return 0;
      }

      public int GetRowsAffected() {
        return 0;
      }

      public void AddNextPageWatcher(EvdeFen.Sql.INextPageWatcher watcher) {
      }
    }
  }
}
