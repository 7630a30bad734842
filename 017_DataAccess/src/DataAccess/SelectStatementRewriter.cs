/*
 * Rewrites a parsed select query by copying the conditions of its inner joins into the statement's
 * criteria, then passes the query on to a parent transformer if one is set. Transform visits the
 * select statement, and VisitSelect seeds a CriteriaBuilderVisitor with the existing criteria
 * before feeding it each inner join condition. The visitor ANDs onto the result every criterion
 * where either side is evaluatable. ConditionCollector walks a condition tree and collects the
 * nodes that an ICondition accepts. ColumnNameFilter is one such ICondition: it matches criteria
 * whose resolved left name equals a given column, ignoring case.
 */
using System;
using System.Text.RegularExpressions;

using MelmeTro.core;
using EvdeFen.Sql;

namespace DataAccess {

	internal sealed class SelectStatementRewriter : QueryTransformerBase {

		public SelectStatementRewriter(QueryTransformerBase parent) : base(parent) {}

		/// <summary>
		/// Any exception during the rewrite is logged at level 2 when a logger exists and then
		/// swallowed, so the query still reaches the parent chain, possibly only partly rewritten.
		/// </summary>
		public override SqlParser Transform(SqlParser query) {
			SqlParser result = null;

			object selectStatement = query.GetSelect();
			if (selectStatement != null) {
				try {
					VisitStatement((SqlQueryStatement)selectStatement);
				}
				catch (Exception ex) {
					if (daemonLogger != null)
						daemonLogger.Log(2, null, MelmeTro.core.Utilities.GetExceptionMessage(ex));
				}
			}

			// The parent runs after this rewrite, so it sees the merged criteria.
			if (parentTransformer != null) 
				result = parentTransformer.Transform(query);
			else
				result = query;
			
			return result as SqlParser;
		}

		protected override void VisitSelect(SqlSelectStatement stmnt) {
			// Starting from the current criteria keeps existing WHERE conditions on the left of
			// every new AND; when the criteria are null, the first qualifying criterion becomes
			// the whole result.
			CriteriaBuilderVisitor criteriaVisitor = new CriteriaBuilderVisitor(stmnt.GetCriteria());

			foreach (SqlJoin join in stmnt.GetJoins()) {
				// Only INNER join conditions are copied, since moving an outer join's condition
				// into the WHERE clause would change which rows survive.
				if (join.GetJoinType() == JoinType.INNER) {
					if (join.GetCondition() != null) {
						// The join keeps its own condition; it is copied into the criteria, not
						// moved.
						join.GetCondition().Accept(criteriaVisitor);
					}
				}
			}
			// If no criterion qualified, this writes back the original criteria unchanged, which
			// may be null.
			stmnt.SetCriteria(criteriaVisitor.GetResult());
		}

		private sealed class CriteriaBuilderVisitor : ISqlQueryVisitor {
			private SqlConditionNode temp = null;

			public CriteriaBuilderVisitor(SqlConditionNode temp) {
				this.temp = temp;
			}

			public void Visit(SqlTable table) {
			}

			public void Visit(SqlStatement stmnt) {
			}

			public void Visit(SqlColumn column) {
			}

			/// <summary>
			/// Only a node that is itself a SqlCriteria is used; a compound SqlCondition handed
			/// here adds nothing because this visitor does not descend into it. Example: starting
			/// from A and then visiting B and C gives (A AND B) AND C.
			/// </summary>
			public void Visit(SqlConditionNode node) {
				if (node is SqlCriteria) {
					SqlCriteria criteria = (SqlCriteria)node;

					ISqlCloneable left = ((SqlCriteria)criteria).GetLeft();
					ISqlCloneable right = ((SqlCriteria)criteria).GetRight();

					// Both sides are cast to SqlExpression, so a side of any other type throws
					// InvalidCastException, which Transform catches.
					if (((SqlExpression)left).IsEvaluatable() || ((SqlExpression)right).IsEvaluatable()) {
						if (temp != null) {
							temp = new SqlCondition(temp, SqlLogicalOperator.And, criteria);
						}
						else {
							temp = criteria;
						}
					}
				}
			}

			public SqlConditionNode GetResult() {
				return temp as SqlConditionNode;
			}
		}
	}

	internal sealed class ConditionCollector : ISqlQueryVisitor {
		internal static char[] Lookup;

		private readonly SqlCollection<SqlConditionNode> conditions;
		private ICondition columns;

		public ConditionCollector(SqlCollection<SqlConditionNode> conditions, ICondition ops) {
			this.conditions = conditions;
			this.columns = ops;
		}

		public void Visit(SqlTable table) {}
		public void Visit(SqlStatement stmnt) {}
		public void Visit(SqlColumn column) {}

		/// <summary>
		/// A matching node is added whole and not descended into; otherwise both sides of a
		/// SqlCondition are searched, and a non-matching leaf is dropped. Example: with filter
		/// column a, (a=1 AND b=2) adds only a=1.
		/// </summary>
		public void Visit(SqlConditionNode node) {
			ISqlCloneable sqlElement0;
			ISqlCloneable sqlElement1;

			if (columns.Evaluate(node, CompareMode.ColumnName)) {
				conditions.Add(node);
			} 
			else if (node is SqlCondition) {
				if ((sqlElement0 = ((SqlCondition)node).GetLeft()) is SqlConditionNode) {
					Visit((SqlConditionNode)sqlElement0);
				}
				if ((sqlElement1 = ((SqlCondition)node).GetRight()) is SqlConditionNode) {
					Visit((SqlConditionNode)sqlElement1);
				}
			}
		}
	}

	internal sealed class ColumnNameFilter : ICondition {
		private string column;

		public ColumnNameFilter(string column) {
			this.column = column;
		}

		/// <summary>
		/// Lets one filter instance be reused for another column between walks.
		/// </summary>
		public void SetColumnName(string column) {
			this.column = column;
		}

		// See if column name is found in the SqlCriteria
		public bool Evaluate(SqlConditionNode node, CompareMode r) {
			// Any mode other than ColumnName yields false, and only the left side is compared, so
			// with column a the criterion 1 = a does not match.
			if (r == CompareMode.ColumnName) {
				if (node is SqlCriteria) {
					SqlCriteria crit = (SqlCriteria)node;
					if (MelmeTro.core.Utilities.EqualIgnoreCase(((SqlCriteria)crit).GetResolvedLeftName(), column)) {
						return true;
					}
				}
				return false;
			}

			return false;
		}

		internal sealed class RegexMatchState {
			internal MatchCollection Matches;
			internal int StartIndex;
			internal int Length;
			internal int Index;
			internal int Count;
			internal bool IsMatch;
			internal string Pattern;

			internal RegexMatchState() {
			}
		}
	}
	
}// end of namespace
