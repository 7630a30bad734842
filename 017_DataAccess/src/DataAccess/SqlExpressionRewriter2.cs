/*
 * Rewrites parsed SQL by walking it as a SqlModifier and replacing any expression that contains an
 * operation column or operation expression with the output of ExpressionRewriter. IsRewritable and
 * HasRewritableOperand search formula parameters and criteria and condition trees for such
 * content, and RewriteCondition rebuilds only the branches that need it. Table visits recurse into
 * subqueries with a fresh instance, into nested joins and into join targets and conditions, and
 * build a new SqlTable only when one of these changed. Column visits also reshape some formula
 * columns, chosen by comparing their names with decoded strings.
 */
namespace DataAccess {
    using MelmeTro.core;
    using EvdeFen.Sql;
    
    
    internal sealed class SqlExpressionRewriter2 : SqlModifier {
        /// <summary>
        /// A static constructor runs before the first instance is created, so this registration
        /// happens before any visit.
        /// </summary>
        static SqlExpressionRewriter2() {
            QueryNormalizer2.RegisterResourceResolver();
        }
        
        /// <summary>
        /// Null and unlisted types give false. A formula column counts if any non-null parameter is
        /// rewritable at any depth: parameters (null, operation column) skip the null and return
        /// true on the second.
        /// </summary>
        private static bool IsRewritable(SqlExpression expression) {
            if (expression is SqlOperationColumn) {
                return true;
            }
            
            if (expression is SqlOperationExpression) {
                return true;
            }
            
            if (expression is SqlFormulaColumn) {
                foreach (SqlExpression parameter in ((SqlFormulaColumn)expression).GetParameters()) {
                    if ((parameter != null) && IsRewritable(parameter)) {
                        return true;
                    }
                }
                
                return false;
            }
            
            if (expression is SqlConditionNode) {
                return HasRewritableOperand((SqlConditionNode)expression);
            }
            
            return false;
        }
        
        /// <summary>
        /// A criteria is checked left then right. A logical condition only recurses into sides that
        /// are themselves condition nodes, so a plain expression on either side is not inspected.
        /// Other node kinds give false.
        /// </summary>
        private static bool HasRewritableOperand(SqlConditionNode node) {
            if (node is SqlCriteria) {
                SqlCriteria criteria = ((SqlCriteria)node);
                if (IsRewritable(criteria.GetLeft() as SqlExpression)) {
                    return true;
                }
                
                return IsRewritable(criteria.GetRight() as SqlExpression);
            }
            
            if (node is SqlCondition) {
                SqlCondition condition = ((SqlCondition)node);
                if (condition.GetLeft() is SqlConditionNode) {
                    if (HasRewritableOperand((SqlConditionNode)condition.GetLeft())) {
                        return true;
                    }
                }

                if (condition.GetRight() is SqlConditionNode) {
                    return HasRewritableOperand((SqlConditionNode)condition.GetRight());
                }
            }

            return false;
        }
        
        /// <summary>
        /// Builds new nodes instead of changing the input, and a node of any other kind is returned
        /// as it is.
        /// </summary>
        private static SqlConditionNode RewriteCondition(SqlConditionNode node) {
            ISqlElement result = node;
            if (node is SqlCriteria) {
                SqlCriteria criteria = ((SqlCriteria)node);
                object left = criteria.GetLeft();
                if (IsRewritable(((SqlExpression)left))) {
                    // Each side gets its own rewriter, and the replacement is read from its cached
                    // expression after HasChanged has processed that side.
                    ExpressionRewriter rewriter = new ExpressionRewriter();
                    rewriter.HasChanged(((SqlExpression)left));
                    left = rewriter.GetCachedExpression();
                }
                
                object right = criteria.GetRight();
                if (IsRewritable(((SqlExpression)right))) {
                    ExpressionRewriter rewriter = new ExpressionRewriter();
                    rewriter.HasChanged(((SqlExpression)right));
                    right = rewriter.GetCachedExpression();
                }
                
                // The operator, custom operator and escape are copied unchanged, so only the
                // operands differ from the original criteria.
                result = new SqlCriteria(((SqlExpression)left), criteria.GetOperator(), criteria.GetCustomOp(), right as SqlExpression, criteria.GetEscape());
            }
            else if (node is SqlCondition) {
                SqlCondition condition = ((SqlCondition)node);
                object left = condition.GetLeft();
                // Only children that contain a rewritable operand are rebuilt, and the others keep
                // their original references.
                if ((left is SqlConditionNode) && HasRewritableOperand((SqlConditionNode)left)) {
                    left = RewriteCondition(((SqlConditionNode)left));
                }
                
                object right = condition.GetRight();
                if ((right is SqlConditionNode) && HasRewritableOperand((SqlConditionNode)right)) {
                    right = RewriteCondition(((SqlConditionNode)right));
                }
                
                result = new SqlCondition(left as SqlExpression, condition.GetLogicOp(), right as SqlExpression);
            }
            
            return result as SqlConditionNode;
        }
        
        protected override SqlConditionNode Visit(SqlConditionNode node) {
            // The whole node is rebuilt only when some operand needs rewriting. Otherwise the base
            // traversal handles it.
            if (HasRewritableOperand(node)) {
                return RewriteCondition(node);
            }
            
            return base.Visit(node);
        }
        
        protected override SqlTable Visit(SqlTable table) {
            SqlStatement query = table.GetQuery();
            ISqlCloneable nestedJoin = table.GetNestedJoin();
            object join = table.GetJoin();
            bool changed = false;
            // The subquery is modified through a new SqlParser by a new instance of this class.
            // The same query object is passed to the rebuilt table, and changed reflects only what
            // Modify returned.
            if (((SqlQueryStatement)query) != null) {
                changed = new SqlExpressionRewriter2().Modify(new SqlParser(((SqlQueryStatement)query)));
            }
            
            if ((nestedJoin as SqlTable) != null) {
                ISqlElement visitedTable = Visit(((SqlTable)nestedJoin));
                // A reference comparison detects change, because visits return the very same
                // object when nothing was rewritten.
                if (((SqlTable)visitedTable) != ((SqlTable)nestedJoin)) {
                    changed = true;
                    nestedJoin = ((SqlTable)visitedTable);
                }
            }

            if ((join as SqlJoin) != null) {
                SqlTable joinedTable = Visit(((SqlJoin)join).GetTable());
                ISqlElement joinCondition = Visit(((SqlJoin)join).GetCondition());
                // The join is rebuilt if either its table or its condition came back as a
                // different object, and its join type and both flags are kept.
                if ((joinedTable != ((SqlJoin)join).GetTable()) || (((SqlConditionNode)joinCondition) != ((SqlJoin)join).GetCondition())) {
                    changed = true;
                    join = new SqlJoin(((SqlJoin)join).GetJoinType(), joinedTable, ((SqlConditionNode)joinCondition), ((SqlJoin)join).IsEach(), ((SqlJoin)join).HasOuter());
                }
            }

            // The original instance is returned unchanged so that callers can detect change by
            // reference, as this method does for nested joins.
            if (!(changed)) {
                return table;
            }
            
            return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias(), join as SqlJoin, ((SqlTable)(nestedJoin)), query as SqlQueryStatement, table.GetTableValueFunction(), table.GetCrossApply());
        }
        
        protected override SqlColumn Visit(SqlColumn column) {
            // Rewritable columns are replaced wholesale, and the checks below apply only to
            // columns that are not.
            if (IsRewritable(column)) {
                ExpressionRewriter rewriter = new ExpressionRewriter();
                rewriter.HasChanged(column);
                return ((SqlColumn)(rewriter.GetCachedExpression()));
            }

            // A formula column whose name matches is rebuilt under another name, with the same
            // alias and a null inserted ahead of its parameters, so parameters (a, b) become
            // (null, a, b).
            if (((column as SqlFormulaColumn) != null) && Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.Ⴃ(991534050, '\u0087', 3), column.GetColumnName())) {
                SqlFormulaColumn formula = ((SqlFormulaColumn)column);
                SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();
                parameters.Add((SqlExpression)null);
                foreach (SqlExpression parameter in formula.GetParameters()) {
                    parameters.Add(parameter);
                }

                SqlFormulaColumn result = new SqlFormulaColumn(StringResolver.DecodeString(6L, null, 994154708, 1), formula.GetAlias(), parameters);
                return ((SqlColumn)(result));
            }

            if (!SqlQueryAnalyzer.IsAggregateExpression(column)) {
                return column;
            }

            SqlFormulaColumn outer = ((SqlFormulaColumn)column);
            // Only a one-argument aggregate whose argument is itself a formula column qualifies.
            // Anything else is returned unchanged here, and a non-matching inner name falls
            // through to the base visit below.
            if ((1 != outer.GetParameters().Size()) || !(outer.GetParameters().Get(0) is SqlFormulaColumn)) {
                return column;
            }

            SqlFormulaColumn inner = ((SqlFormulaColumn)(outer.GetParameters().Get(0)));
            if (!Utilities.EqualIgnoreCase(ResponseParser.DecodeStringAlternate(3, 333530659, 'Ë'), inner.GetColumnName())) {
                return base.Visit(column);
            }

            // The nesting is swapped so that outer(inner(x)) becomes a new formula column whose
            // sole parameter, taken from inner's list, is outer(x). Outer may first be replaced by
            // a renamed copy with the same alias and parameters, depending on its name.
            SqlExpression argument = inner.GetParameters().Get(0);
            if (Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079446796, 13, 6, 3L), outer.GetColumnName())) {
                outer = new SqlFormulaColumn(ReturnValueCommand.DecodeTableEntry(1079446837, 23, 5, 4L), outer.GetAlias(), outer.GetParameters());
            }
            else if (Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079446834, 9, 2, 15L), outer.GetColumnName())) {
                outer = new SqlFormulaColumn(ReturnValueCommand.DecodeTableEntry(1079446794, 12, 0, 11L), outer.GetAlias(), outer.GetParameters());
            }

            // Set writes into the collections returned by GetParameters, so the order matters.
            // Outer takes x first, and then inner's slot holds outer.
            outer.GetParameters().Set(0, argument);
            inner.GetParameters().Set(0, outer);
            return new SqlFormulaColumn(ResponseParser.DecodeStringAlternate(8, 333530664, 'ã'), outer.GetAlias(), inner.GetParameters());
        }
        
        protected override SqlExpression Visit(SqlExpression expression) {
            // General expressions get the same wholesale replacement as columns. Everything else
            // goes to the base traversal.
            if (IsRewritable(expression)) {
                ExpressionRewriter rewriter = new ExpressionRewriter();
                rewriter.HasChanged(expression);
                return ((SqlExpression)(rewriter.GetCachedExpression()));
            }
            
            return base.Visit(expression);
        }
    }
}
