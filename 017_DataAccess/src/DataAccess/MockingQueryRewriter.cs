/*
 * Rewrites a single-table SELECT whose columns are all aggregates and whose HAVING clause compares
 * one aggregate with an integer into a two-level query. The base query is refused for GROUP BY,
 * ORDER BY, joins, nested tables or function tables. The inner query is a copy of the base that
 * selects only a count formula. The outer query reads that formula's alias from the inner query as
 * a table, with the old HAVING test moved into its WHERE criteria. A null result means no rewrite.
 */
using System.Data.SqlClient;
using System.Data.SqlTypes;
using EvdeFen.Sql;
using System.Data.OleDb;

using MelmeTro.core.j2cs;
using execmodel;


namespace DataAccess{
	internal sealed class MockingQueryRewriter : MockingQueryBase {

      /// <summary>
      /// These two computed strings are the function names treated as a count, and _COUNT_FUNCTION
      /// is also the name of the formula built for the group alias.
      /// </summary>
      private static readonly string _ALTERNATE_COUNT_FUNCTION = ((char)0x0401 & 0x4B2 | 0x7C350 & 0x7DB93) + "";
      private static readonly string _COUNT_FUNCTION = (unchecked((char)0x10117) / 0xC9 | 0xFFF3 / 0xFC) + "";
      
      /// <summary>
      /// The rewriter starts with an empty list, which collects qualifying server aggregate
      /// formulas while a query is checked.
      /// </summary>
      public MockingQueryRewriter(SqlQueryStatement statement, IFunctionResolver resolver)
              : base(statement, resolver) {
          _hasAggregateFunction = new JavaArrayList<SqlFormulaColumn>();
      }

      /// <summary>
      /// Each call builds a new count formula over one wildcard argument, so every caller of
      /// GetGroupAliasFormula gets its own instance.
      /// </summary>
      private SqlFormulaColumn CreateGroupAliasFormula() {
         SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();
         ISqlElement formula;

         //-- Attach count wildcard
         parameters.Add(new SqlWildcardColumn());

         formula = new SqlFormulaColumn(_COUNT_FUNCTION, parameters);
         return ((SqlFormulaColumn)formula);
      }

      private SqlFormulaColumn GetGroupAliasFormula() {
         object ret = CreateGroupAliasFormula();
         return ret as SqlFormulaColumn;
      }

      /// <summary>
      /// Returns true only when expr evaluates to an integer value. With bExpressionMustComeFirst
      /// set, that value must also be 1, so a count argument of 1 passes and 2 fails. A non-integer
      /// fails in either mode, and -1000 is just the fallback passed to GetValueAsInt.
      /// </summary>
      private bool IsValueExpression(SqlExpression expr, bool bExpressionMustComeFirst) {
         object v1 = expr.Evaluate();
         if ((SqlValue)v1 == null) {
            return false;
         }
         if (((SqlValue)v1).GetDataType() != Codec.SqlDataType.INTEGER) {
            return false;
         }
         if (!(bExpressionMustComeFirst)) {
            return true;
         }
         return ((SqlValue)v1).GetValueAsInt(-1000) == 1;
      }

      /// <summary>
      /// Returns false when expr has no aggregate function. Count-named functions pass only with
      /// exactly one argument equal to integer 1 and are never recorded. Any other aggregate passes
      /// and is added to _hasAggregateFunction only when IsServerFunction accepts it.
      /// </summary>
      private bool CollectAggregateFormulasAndQualifyThem(object expr) {
         object ifunc = GetAggregateFunction(((SqlExpression)expr));

         if (!((ifunc as IFunction) != null)) {
            return false;
         }
         if (MelmeTro.core.Utilities.EqualsIgnoreCase__(((IFunction)ifunc).GetName(), _COUNT_FUNCTION)
             || MelmeTro.core.Utilities.EqualsIgnoreCase__(((IFunction)ifunc).GetName(), _ALTERNATE_COUNT_FUNCTION)) {
            SqlCollection<SqlExpression> parameters = ((SqlFormulaColumn)expr).GetParameters();
            if (((parameters == null) || ((parameters.Size() != 1) || !(IsValueExpression(parameters.Get(0), true))))) {
               return false;
            }
            return true;
         }
         if (IsServerFunction(ifunc as IFunction)) {
            _hasAggregateFunction.Add((SqlFormulaColumn)expr);
         }
         return true;
      }

      /// <summary>
      /// Accepts only a single SqlCriteria that compares a qualifying aggregate with an integer on
      /// either side. It rebuilds that criteria with a column named by the group alias in place of
      /// the aggregate, keeping the operator and value, and gives null for anything else. The left
      /// side is tried first, and each call may add to _hasAggregateFunction even when that side is
      /// then rejected.
      /// </summary>
      private SqlCriteria GetTransformedCriteria(SqlConditionNode cond) {
         SqlConditionNode newCriteriaNode = default(SqlConditionNode);

         if (!((cond as SqlCriteria) != null)) {
            return null;
         }
         SqlCriteria criteria = (SqlCriteria)cond;
         if (CollectAggregateFormulasAndQualifyThem(criteria.GetLeft()) && IsValueExpression(criteria.GetRight(), false)) {
            newCriteriaNode = new SqlCriteria(new SqlGeneralColumn(GetGroupAliasFormula().GetAlias()), criteria.GetOperator(), criteria.GetRight());
         }
         else if (CollectAggregateFormulasAndQualifyThem(criteria.GetRight()) && IsValueExpression(criteria.GetLeft(), false)) {
            newCriteriaNode = new SqlCriteria(criteria.GetLeft(), criteria.GetOperator(), new SqlGeneralColumn(GetGroupAliasFormula().GetAlias()));
         }
         else {
            newCriteriaNode = null;
         }
         return newCriteriaNode as SqlCriteria;
      }

      /// <summary>
      /// Each guard returns null for a statement this rewrite cannot handle.
      /// </summary>
      protected override SqlQueryStatement DoCreateMockingQuery(SqlQueryStatement baseQuery) {

         if (!((baseQuery as SqlSelectStatement) != null)) {
            return null;
         }
         if ((baseQuery.GetGroupBy() != null) && (baseQuery.GetGroupBy().Size() > 0)) {
            return null;
         }
         if ((baseQuery.GetOrderBy() != null) && (baseQuery.GetOrderBy().Size() > 0)) {
            return null;
         }
         SqlTable baseTable = baseQuery.GetTable();
         if (baseTable.HasJoin()) {
            return null;
         }
         if (((baseTable as SqlTable).IsNestedQueryTable() || ((baseTable as SqlTable).IsNestedJoinTable()))) {
            return null;
         }
         if ((baseTable.IsFunctionValueTable())) {
            return null;
         }

         //-- Figure out all the formulas so we can mock them here        
         foreach (SqlColumn column in baseQuery.GetColumns())
         {
            // Every selected column must be an aggregate, so a single plain column ends the
            // rewrite.
            if (!(CollectAggregateFormulasAndQualifyThem(column))) {
               return null;
                }
         }
         // A missing or compound HAVING clause yields null here and stops the rewrite.
         SqlCriteria filteringCriteria = GetTransformedCriteria(((SqlSelectStatement)baseQuery).GetHavingClause());
         if (!((filteringCriteria as SqlCriteria) != null)) {
            return null;
         }

         // At least one server aggregate must have been recorded by the column or criteria checks.
         if (_hasAggregateFunction.Size() == 0)
		 {
			 return null;
		 }
		 // The child keeps the base table and criteria, and once its HAVING is cleared below it
		 // selects only the count formula. It becomes a nested table under the base table's name
		 // and alias.
		 SqlQueryStatement newChildQuery = ((SqlSelectStatement)baseQuery.Clone());
         SqlTable newChildTable = new SqlTable((SqlSelectStatement)newChildQuery, baseQuery.GetTableName(), baseQuery.GetTable().GetAlias());

         SqlCollection<SqlColumn> newColumns = new SqlCollection<SqlColumn>();
         
             //-- Map the columns correctly
         foreach (SqlColumn column in baseQuery.GetColumns())
         {
             // Each parent column reads the group alias from the child table and keeps the
             // original column's alias.
             SqlExpression sqlExpr = new SqlGeneralColumn(newChildTable, GetGroupAliasFormula().GetAlias(), ((SqlColumn)column).GetAlias());
             newColumns.Add((SqlColumn)sqlExpr);
         }
         
          //-- Finally make the query what we want
          SqlSelectStatement parentQuery;
          // The parent is a second clone whose HAVING is dropped, since its condition moves into
          // the WHERE criteria set below.
          parentQuery = ((SqlSelectStatement)baseQuery.Clone());
          parentQuery.SetHavingClause(null);
          SqlCollection<SqlColumn> countColumn = new SqlCollection<SqlColumn>();
          {
              countColumn.Add((SqlColumn)GetGroupAliasFormula());
          }

          ((SqlSelectStatement)newChildQuery).SetHavingClause(null);
          ((SqlSelectStatement)newChildQuery).SetColumns(countColumn);
          parentQuery.SetTable(newChildTable);
          parentQuery.SetCriteria(filteringCriteria);
          parentQuery.SetColumns(newColumns);
          return parentQuery;


      }

 
        
    }
}
