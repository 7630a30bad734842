/*
 * Adds redundant filters to a query that has exactly one INNER join and a WHERE clause made only
 * of AND nodes. Each comparison qualifies if it tests a main-table column against an evaluatable
 * value and that column appears in the join condition's column map. For each such comparison, an
 * equality on the mapped joined column with the same value is ANDed onto the criteria. Transform
 * runs this step, logs any exception at TRACE level, and then passes the parser to the next
 * transformer in the chain. CollectCriteria and IsConjunction flatten and check the criteria tree.
 */
using System;

using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class JoinToWhereRewriter : QueryTransformerBase
	{
		public JoinToWhereRewriter(QueryTransformerBase next) : base(next)
        {
            
        }

        public override SqlParser Transform(SqlParser parser)
        {
            QueryTransformerBase parent = this.parentTransformer;

            try
            {
                PropagateJoinCriteria(parser);
            }
            catch (Exception ex)
            {
                // Failures are logged only and never stop later transformers.
                if(daemonLogger != null) this.daemonLogger.Log(LogLevel.TRACE, targetName, Utilities.GetExceptionMessage(ex));
            }

            if(parent != null) return parent.Transform(parser);

            return parser;
        }

        private SqlParser PropagateJoinCriteria(SqlParser parser)
        {
            var select = parser.GetSelect();
            SqlCollection<SqlJoin> joins = select.GetJoins();

            // Any other number or type of joins leaves the query untouched.
            if(joins.Size() == 1 && joins.Get(0).GetJoinType() == JoinType.INNER)
            {
                SqlExpression criteria = select.GetCriteria();
                // A missing WHERE clause, or one containing any non-AND condition, is left alone.
                if((criteria != null) && (this.IsConjunction(criteria)))                
                {
                    // The visitor walks the join condition, and its map is looked up by column
                    // name in AddEquivalentCriteria.
                    ColumnMapVisitor columnMapVisitor = new ColumnMapVisitor(select.GetTable());
                    joins.Get(0).GetCondition().Accept(columnMapVisitor);
                    JavaHashtable<string, SqlGeneralColumn> columnMap = columnMapVisitor.GetColumnMap();

                    SqlCollection<SqlCriteria> criteriaList = new SqlCollection<SqlCriteria>();
                    // The criteria are collected before any additions, so newly added comparisons
                    // are not processed again.
                    CollectCriteria((SqlConditionNode) criteria, criteriaList);
                    SqlConditionNode condition = (SqlConditionNode) criteria;
                    // Each addition wraps the condition built so far: WHERE a.x = 5 AND a.z = 1
                    // with x mapped to b.x becomes ((a.x = 5 AND a.z = 1) AND b.x = 5).
                    foreach(SqlCriteria item in criteriaList)
                    {
                        condition = AddEquivalentCriteria(condition, select.GetTable().GetName(), item, columnMap);
                    }

                    select.SetCriteria(condition);
                }
            }

            return parser;
        }

        private SqlConditionNode AddEquivalentCriteria(SqlConditionNode condition, string tableName, SqlCriteria criteria, JavaHashtable<string, SqlGeneralColumn> columnMap)
        {
            // Only the column-on-the-left form qualifies, so a comparison written as 5 = a.x adds
            // nothing.
            if(criteria.GetLeft() is SqlGeneralColumn && criteria.GetRight().IsEvaluatable())
            {
                SqlGeneralColumn column = (SqlGeneralColumn) criteria.GetLeft();
                if(Utilities.EqualIgnoreCase(tableName, column.GetTableName()))
                {
                    if(columnMap.ContainsKey(column.GetColumnName()))
                    {
                        // Cloning both sides keeps the new comparison from sharing nodes with the
                        // join condition or the original criteria.
                        SqlGeneralColumn mappedColumn = (SqlGeneralColumn) ((SqlGeneralColumn)columnMap.Get(column.GetColumnName())).Clone();
                        SqlCriteria newCriteria = new SqlCriteria(mappedColumn, ComparisonType.EQUAL, (SqlExpression) criteria.GetRight().Clone());
                        condition = new SqlCondition(condition, SqlLogicalOperator.And, newCriteria);
                    }
                }
            }

            return condition;
        }

        /// <summary>
        /// Collects leaf comparisons in left-to-right order; node kinds other than conditions and
        /// criteria are skipped.
        /// </summary>
        private void CollectCriteria(SqlExpression expression, SqlCollection<SqlCriteria> criteriaList)
        {
            if (expression is SqlCondition)
            {
                SqlCondition condition = (SqlCondition)expression;
                CollectCriteria(condition.GetLeft(), criteriaList);
                CollectCriteria(condition.GetRight(), criteriaList);
            }
            else if (expression is SqlCriteria) {
                SqlCriteria criteria = (SqlCriteria)expression;
                criteriaList.Add(criteria);
            }
        }

        /// <summary>
        /// Returns true only when every condition node uses And; a lone comparison counts as a
        /// conjunction.
        /// </summary>
        private bool IsConjunction(SqlExpression expression)
        {
            SqlCondition condition;
            if(expression is SqlCondition)
            {
                condition = (SqlCondition)expression;
                return (condition.GetLogicOp() == SqlLogicalOperator.And) && IsConjunction(condition.GetLeft()) && IsConjunction(condition.GetRight());
            }
            return true;
        }
    }
}
