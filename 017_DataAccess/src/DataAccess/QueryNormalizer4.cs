/*
 * Normalizes a select query in place; union statements are split and each side handled on its own.
 * A plain select first gets a visitor pass. Then, if every join is inner and the chain passes
 * ChainHasCondition, any join-condition parts that HasOnlyGeneralColumns rejects are moved into
 * the WHERE criteria. ReorderJoins walks and rebuilds the table chain, and ValidateJoinChain
 * splits each condition, both passing single-slot arrays in and out. Columns, ORDER BY, GROUP BY,
 * HAVING and the combined criteria are then rewritten against the root table's alias and stored
 * back on the statement.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;
namespace DataAccess{
	sealed partial class QueryNormalizer4 : QryNormalizePipeLine {
		/// <summary>
		/// Reused across Normalize calls on this instance; each call gives it the current
		/// statement's root alias through WithTable before any expression is rewritten.
		/// </summary>
		private readonly TableAliasRewriter cloneContext;

		public QueryNormalizer4(QryNormalizePipeLine childStage, IList<System.Exception> exceptions) : base(childStage, exceptions) {
			cloneContext = new TableAliasRewriter();
		}
		/// <summary>
		/// Runs once, before the type is first used, so the resolver is registered before any
		/// instance exists.
		/// </summary>
		static QueryNormalizer4() {
			QueryNormalizer2.RegisterResourceResolver();
		}
		public override void Normalize(SqlStatement statement, IDataMetadata metadata) {
			// Statements that are not queries pass through untouched.
			if (!(statement is SqlQueryStatement)) {
				return;
			}
			
			// Each side of a union is normalized separately, so nested unions recurse down to
			// their select leaves.
			if (statement is SqlSelectUnionStatement) {
				Normalize(((SqlSelectUnionStatement) statement).GetLeft(), metadata);
				Normalize(((SqlSelectUnionStatement) statement).GetRight(), metadata);
				return;
			}
			
			SqlQueryStatement query = (SqlSelectStatement) statement;
			
			// The visitor runs on every select, including ones that the join checks below then
			// leave unchanged.
			ISqlQueryVisitor collector = new NormalizingQueryVisitor(this, exceptions, metadata);
			((SqlSelectStatement) query).Accept((NormalizingQueryVisitor) collector);
			
			Object columns = ((SqlSelectStatement) query).GetColumns();
			Object havingClause = ((SqlSelectStatement) query).GetHavingClause();
			SqlExpression criteria = ((SqlSelectStatement) query).GetCriteria();
			
			Object orderBy = ((SqlSelectStatement) query).GetOrderBy();
			Object groupByClause = ((SqlSelectStatement) query).GetGroupBy();
			ISqlElement table = ((SqlSelectStatement) query).GetTable();
			
			Object joins = ((SqlSelectStatement) query).GetJoins();
			
			bool innerOnly = true;
			
			if (joins != null) {
				// stop at the first join that is not an inner join
				foreach (SqlJoin join in (SqlCollection<SqlJoin>)joins) {
					if (JoinType.INNER != join.GetJoinType()) {
						innerOnly = false;
						break;
					}
				}
			}
			
			// One non-inner join stops all further work: moving an ON condition into WHERE can
			// change the results of an outer join, but not those of an inner join.
			if (!innerOnly) {
				return;
			}
			
			if (SqlQueryAnalyzer.ChainHasCondition(((SqlTable) table).GetJoin())) {
				return;
			}
			
			// Single-slot arrays let ReorderJoins hand back both the rebuilt table chain and the
			// combined criteria.
			SqlTable[] tables = new SqlTable[] { (SqlTable) table };
			SqlConditionNode[] conditions = new SqlConditionNode[] { (SqlConditionNode) criteria };
			ReorderJoins(tables, conditions);
			
			cloneContext.WithTable(new SqlTable(((SqlTable) table).GetAlias()));
			
			// resolve columns
			for (int count = 0; count < ((SqlCollection<SqlColumn>) columns).Size(); count++) {
				Object column = ((SqlCollection<SqlColumn>) columns).Get(count);
				Object resolvedColumn = (SqlColumn) QueryRewriter.RewriteExpression((SqlColumn) column, null, cloneContext);
				
				// RewriteExpression returning the same reference means nothing changed, so the
				// slot is overwritten only when a new object came back.
				if (resolvedColumn != (SqlColumn) column) {
					// was successfully resolved so update the statement
					((SqlCollection<SqlColumn>) columns).Set(count, (SqlColumn) resolvedColumn);
				}
			}
			
			//resolve the order by spec
			if (orderBy != null)
			{
				for (int count = 0; count < ((SqlCollection<SqlOrderSpec>) orderBy).Size(); count++)
				{
					Object order = ((SqlCollection<SqlOrderSpec>) orderBy).Get(count);
					Object expr = ((SqlOrderSpec) order).GetExpr();
	
					Object resolvedExpr = QueryRewriter.RewriteExpression((SqlExpression) expr, null, cloneContext);
					
					// The order spec is rebuilt around the new expression, and its direction and
					// null-ordering flags are carried over.
					if (resolvedExpr != (SqlExpression) expr)
					{
						((SqlCollection<SqlOrderSpec>) orderBy).Set(count, new SqlOrderSpec((SqlExpression) resolvedExpr, ((SqlOrderSpec) order).GetOrder(), ((SqlOrderSpec) order).IsNullsFirst(), ((SqlOrderSpec) order).HasNulls()));
					}
				}
			}
			//resolve the group by spec
			if (groupByClause != null)
			{
				for (int idx = 0, size = ((SqlCollection<SqlExpression>) groupByClause).Size(); idx < size; idx++)
				{
					Object expr = ((SqlCollection<SqlExpression>) groupByClause).Get(idx);
	
					Object resolvedExpr = QueryRewriter.RewriteExpression((SqlExpression) expr, null, cloneContext);
					
					if (resolvedExpr != (SqlExpression) expr)
					{
						((SqlCollection<SqlExpression>) groupByClause).Set(idx, (SqlExpression) resolvedExpr);
					}
				}
			}

			havingClause = (SqlConditionNode) QueryRewriter.RewriteExpression((SqlConditionNode) havingClause, null, cloneContext);
			// Uses conditions[0] rather than criteria, so the conditions ReorderJoins moved out of
			// joins are rewritten and stored as well.
			criteria = (SqlConditionNode) QueryRewriter.RewriteExpression(conditions[0], null, cloneContext);
			
			((SqlSelectStatement) query).SetColumns((SqlCollection<SqlColumn>) columns);
			((SqlSelectStatement) query).SetHavingClause((SqlConditionNode) havingClause);
			((SqlSelectStatement) query).SetCriteria((SqlConditionNode) criteria);
			((SqlSelectStatement) query).SetOrderBy((SqlCollection<SqlOrderSpec>) orderBy);
			((SqlSelectStatement) query).SetGroupByClause((SqlCollection<SqlExpression>) groupByClause, ((SqlSelectStatement) query).GetEachGroupBy());
			((SqlSelectStatement) query).SetTable(tables[0]);
		}
		/// <summary>
		/// Copies each table along the join chain, lets ValidateJoinChain strip the rejected parts
		/// from each join condition into criteria[0], then relinks the copies into a new chain. On
		/// return table[0] is the new root and criteria[0] is the original WHERE ANDed with the
		/// moved parts.
		/// </summary>
		static void ReorderJoins(SqlTable[] table, SqlConditionNode[] criteria) {
			ISqlElement thisNode = table[0];
			ISqlElement thatNode = table[0];
			Object subCriteria = criteria[0];
			
			// Cleared so that ValidateJoinChain collects only the moved conditions; the original
			// WHERE is joined back at the end.
			criteria[0] = null;
			
			JavaVector<SqlTable> tableHeirarchy = new JavaVector<SqlTable>();
			
			Object join = ((SqlTable) thisNode).GetJoin();
			
			// Example: for A join B join C, the loop stores copies A' and B', each carrying its
			// possibly trimmed join. It stops at C, which has no join.
			while (join is SqlJoin) {
				SqlConditionNode condition = ((SqlJoin) join).GetCondition();
				
				bool isSimpleJoin = QueryRewriter.HasOnlyGeneralColumns((SqlConditionNode) condition);
				
				if (!isSimpleJoin) {
					SqlConditionNode[] subsetCondition = new SqlConditionNode[] { (SqlConditionNode) condition };
					
					ValidateJoinChain((SqlConditionNode[]) subsetCondition, criteria);
					
					join = new SqlJoin(((SqlJoin) join).GetJoinType(), ((SqlJoin) join).GetTable(), ((SqlConditionNode[]) subsetCondition)[0], ((SqlJoin) join).IsEach(), ((SqlJoin) join).HasOuter());
				}
				
				thisNode = new SqlTable(((SqlTable) thisNode).GetCatalog(), ((SqlTable) thisNode).GetSchema(), ((SqlTable) thisNode).GetName(), ((SqlTable) thisNode).GetAlias(), (SqlJoin) join, ((SqlTable) thisNode).GetNestedJoin(), ((SqlTable) thisNode).GetQuery(), ((SqlTable) thisNode).GetTableValueFunction(), ((SqlTable) thisNode).GetCrossApply());
				
				ValueResultSet.AddToList<object, System.Collections.ArrayList>(tableHeirarchy, (SqlTable) thisNode, 468, 485);
				
				thisNode = ((SqlJoin) join).GetTable();
				
				join = ((SqlTable) thisNode).GetJoin();
			}
			
			// A' still points at the original B, not at B'. Rebuilding from the tail relinks them,
			// so A'' joins B', which joins C, and B's trimmed condition is not lost.
			if (tableHeirarchy.Size() > 0) {
				// build up joins again
				
				thatNode = (SqlTable) tableHeirarchy.Get(tableHeirarchy.Size() - 1);
				
				for (int count = tableHeirarchy.Size() - 1; count >= 1; count--) {
					SqlTable subHeirarchy = (SqlTable) thatNode;
					SqlTable subSubHeirarchy = (SqlTable) tableHeirarchy.Get(count - 1);
					
					Object tmp = ((SqlTable) subSubHeirarchy).GetJoin();
					
					subSubHeirarchy = new SqlTable(((SqlTable) subSubHeirarchy).GetCatalog(), ((SqlTable) subSubHeirarchy).GetSchema(), ((SqlTable) subSubHeirarchy).GetName(), ((SqlTable) subSubHeirarchy).GetAlias(), new SqlJoin(((SqlJoin) tmp).GetJoinType(), (SqlTable) subHeirarchy, ((SqlJoin) tmp).GetCondition(), ((SqlJoin) tmp).IsEach(), ((SqlJoin) tmp).HasOuter()), ((SqlTable) subSubHeirarchy).GetNestedJoin(), ((SqlTable) subSubHeirarchy).GetQuery(), ((SqlTable) subSubHeirarchy).GetTableValueFunction(), ((SqlTable) subSubHeirarchy).GetCrossApply());
					
					thatNode = (SqlTable) subSubHeirarchy;
				}
			}
				
			// With no joins the list is empty and the root table is returned unchanged.
			table[0] = (SqlTable) thatNode;
			
			if (subCriteria == null) {
				return;
			}
			
			// Example: WHERE w plus moved m gives w AND m. If nothing moved, w is restored as it
			// was; if w was null, m alone is left.
			if (criteria[0] == null) {
				criteria[0] = (SqlConditionNode) subCriteria;
			} else {
				criteria[0] = new SqlCondition((SqlConditionNode) subCriteria, SqlLogicalOperator.And, criteria[0]);
			}
		}
		/// <summary>
		/// Splits subsetCondition[0] in place. Parts that HasOnlyGeneralColumns accepts stay in the
		/// slot, and the rejected parts are ANDed onto subCriteria[0]. The slot becomes null when
		/// nothing is left.
		/// </summary>
		static void ValidateJoinChain(SqlConditionNode[] subsetCondition, SqlConditionNode[] subCriteria) {
			ISqlElement node = subsetCondition[0];
			ISqlElement subnode = subsetCondition[0];
			Object subNode = subCriteria[0];
			ISqlElement criteriaNode = subCriteria[0];
			
			// For an AND node, each side that is not general is split recursively. A side that is
			// already general keeps its node in its own slot. An OR node is not split: moving one
			// side would AND it, so a non-general OR moves whole in the branch below.
			if (node is SqlCondition && ((SqlCondition) node).GetLogicOp() != SqlLogicalOperator.Or) {
				SqlCondition condition = (SqlCondition) subsetCondition[0];
				
				SqlExpression condLeft = (SqlConditionNode) ((SqlCondition) condition).GetLeft();
				
				SqlConditionNode[] subsubCondition = new SqlConditionNode[] { (SqlConditionNode) condLeft };
				
				bool working = false;
				bool workingAt = false;
				
				if (!QueryRewriter.HasOnlyGeneralColumns((SqlConditionNode) condLeft)) {
					ValidateJoinChain((SqlConditionNode[]) subsubCondition, subCriteria);
					
					working = true;
				}
				
				Object condRight = (SqlConditionNode) ((SqlCondition) condition).GetRight();
				
				SqlConditionNode[] subsubCondition2 = new SqlConditionNode[] { (SqlConditionNode) condRight };
				
				if (!QueryRewriter.HasOnlyGeneralColumns((SqlConditionNode) condRight)) {
					ValidateJoinChain((SqlConditionNode[]) subsubCondition2, subCriteria);
					
					workingAt = true;
				}
				
				// Example: for L AND R where only R is rejected, the recursion nulls R's slot and
				// adds R to the criteria, so the join keeps L alone. The criteria are taken from
				// subCriteria[0] because the recursion updated it.
				if (working || workingAt) {
					if (subsubCondition[0] != null && subsubCondition2[0] != null) {
						subnode = new SqlCondition(subsubCondition[0], ((SqlCondition) condition).GetLogicOp(), subsubCondition2[0]);
					} else if (subsubCondition[0] != null) {
						subnode = subsubCondition[0];
					} else if (subsubCondition2[0] != null) {
						subnode = subsubCondition2[0];
					} else {
						subnode = null;
					}
					criteriaNode = subCriteria[0];
				}
			} else if (node is SqlCriteria || node is SqlCondition) {
				SqlConditionNode sqlCriteria = (SqlConditionNode) node;
				
				if (!QueryRewriter.HasOnlyGeneralColumns((SqlConditionNode) sqlCriteria)) {
					subnode = null;
					
					if (criteriaNode == null) {
						criteriaNode = sqlCriteria;
					} else {
						// subNode holds the value that subCriteria[0] had on entry, which is the
						// same as criteriaNode at this point.
						criteriaNode = new SqlCondition((SqlConditionNode) subNode, SqlLogicalOperator.And, sqlCriteria);
					}
				}
			}
			
			// Both results are written back through the arrays, and callers read them from these
			// slots.
			subsetCondition[0] = (SqlConditionNode) subnode;
			subCriteria[0] = (SqlConditionNode) criteriaNode;
		}
	}
}
