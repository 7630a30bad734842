/*
 * Rewrites parsed SQL query trees using two families of classes: visitors derived from
 * SqlModifier, and an ExpressionRewriter hierarchy that rebuilds one expression at a time. Each
 * visitor overrides Visit for tables, columns, conditions, expressions or order items. For each
 * node it returns the node unchanged, returns a rebuilt node, or defers to base.Visit.
 * OperationLifter hands every column, expression or criteria side holding an operation to an
 * OperationFormulaRewriter and reads the result back through TryRewrite and GetRewritten. The
 * ExpressionRewriter subclasses wrap bare boolean operands, substitute a derived table's select
 * columns, or requalify columns with one table alias.
 */
namespace App.Messaging {
using EvdeFen.Sql;


	internal sealed partial class CompositeColumnRewriter : SqlModifier {
		/// <summary>
		/// Builders run in the order the constructor adds them, and each one sees the column as
		/// already rebuilt by the builders before it.
		/// </summary>
		private ItemList<IColumnExpressionBuilder> builders;
		public CompositeColumnRewriter() {
			builders = new ItemList<IColumnExpressionBuilder>();
			this.builders.Add(new NullIfRewriter());
			this.builders.Add(new CoalesceRewriter());
			this.builders.Add(new SystemVariableRewriter());
			this.builders.Add(new IifRewriter());
		}

		/// <summary>
		/// Every builder whose IsKey accepts the current column replaces it with its
		/// BuildExpression result, which must be a SqlColumn or the cast throws
		/// InvalidCastException. After all builders have had their turn, the base visit runs on the
		/// final column.
		/// </summary>
		protected override SqlColumn Visit(SqlColumn column) {
			using (ItemEnumerator2<IColumnExpressionBuilder> enumerator = this.builders.Iterate()) {
				while (enumerator.MoveNext()) {
					IColumnExpressionBuilder builder = enumerator.s;
					if (builder.IsKey(column)) {
						column = (SqlColumn) builder.BuildExpression(column);
					}
				}
			}
			return base.Visit(column);
		}
	}
}


namespace App.Messaging {
using System;
using EvdeFen.Sql;


	/// <summary>
	/// Qualifies unqualified column references with the alias of the one table whose metadata lists
	/// that column name. It records the first ambiguous or unknown column instead of throwing.
	/// </summary>
	internal sealed class AmbiguousColumnResolver : SqlModifier {
		/// <summary>
		/// Taken once at construction with TableMatchRule, so plain tables and join parts are
		/// searched but derived tables and nested joins are not.
		/// </summary>
		private readonly SqlCollection<SqlTable> tables;
		private readonly IDataMetadata metadata;
		/// <summary>
		/// Only the first failure is kept; later failures leave it unchanged, and any column that
		/// failed is returned unqualified.
		/// </summary>
		private Exception error;

		public AmbiguousColumnResolver(SqlQueryStatement statement, IDataMetadata metadata) {
			this.tables = SqlUtilities.GetTables(statement, new AmbiguousColumnResolver.TableMatchRule());
			this.metadata = metadata;
		}

		/// <summary>
		/// Tables are returned as they are, without the base visit.
		/// </summary>
		protected override SqlTable Visit(SqlTable table) {
			return table;
		}

		protected override SqlColumn Visit(SqlColumn column) {
			// Qualified columns and wildcards are left alone, and columns that are not
			// SqlGeneralColumn go to the base visit. Without metadata no lookup is attempted.
			if (column.GetTable() != null) {
				return column;
			}
			if (!(column is SqlGeneralColumn)) {
				return base.Visit(column);
			}
			if (column is SqlWildcardColumn) {
				return column;
			}
			SqlGeneralColumn general = (SqlGeneralColumn) column;
			if (this.metadata == null) {
				return general;
			}
			// Each table is counted at most once, because the inner loop stops at the first column
			// whose name matches ignoring case; tables with null or empty metadata are skipped.
			// For example, with orders o and customers c both listing ID, column id gives two
			// matches and the ambiguous error, while if only orders lists it the result is o.id.
			SqlCollection<SqlTable> matches;
			matches = new SqlCollection<SqlTable>();
			SqlTable match;
			foreach (SqlTable table in this.tables) {
				ColumnInfo[] columns = this.metadata.GetTableMetadata(table.GetCatalog(), table.GetSchema(), table.GetName());
				if (columns == null || columns.Length == 0) {
					continue;
				}
				foreach (ColumnInfo info in columns) {
					if (!StringUtil.EqualsIgnoreCase(info.GetColumnName(), general.GetColumnName())) {
						continue;
					}
					matches.Add(table);
					break;
				}
			}
			if (matches.Size() > 1) {
				if (this.error == null) {
					this.error = ErrorFactory2.Create(null, "Column '{0}' is ambiguous.", new object[] {column.GetColumnName()});
				}
				return column;
			}
			if (matches.Size() == 0) {
				if (this.error == null) {
					this.error = ErrorFactory2.Create(null, "Unknown column '{0}'.", new object[] {column.GetColumnName()});
				}
				return column;
			}
			match = matches.Get(0);
			// The resolved column is qualified by a new table that carries only the match's alias,
			// and the column's own alias is kept.
			if (general.HasAlias()) {
				general = new SqlGeneralColumn(new SqlTable(match.GetAlias()), general.GetColumnName(), general.GetAlias());
			} else {
				general = new SqlGeneralColumn(new SqlTable(match.GetAlias()), general.GetColumnName());
			}
			return general;
		}

		/// <summary>
		/// Read after the visit; null means no column that reached the metadata lookup was
		/// ambiguous or unknown.
		/// </summary>
		public Exception GetError() {
			return this.error;
		}

		/// <summary>
		/// Selection rule for SqlUtilities.GetTables. Create copies only catalog, schema, name and
		/// alias into a new SqlTable. Accept takes simple tables and join parts that have neither a
		/// query nor a nested join. Unwind returns false for every table.
		/// </summary>
		internal sealed class TableMatchRule : ITableMatch {
			public SqlTable Create(SqlTable table, TablePartType partType) {
				return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias());
			}

			public bool Accept(SqlTable table, TablePartType partType) {
				if (TablePartType.SimpleTable == partType) {
					return true;
				}
				return TablePartType.JoinPart == partType && (table.GetQuery() == null && table.GetNestedJoin() == null);
			}

			public bool Unwind(SqlTable table, TablePartType partType) {
				return false;
			}
		}
	}
}


namespace App.Messaging {
using EvdeFen.Sql;


	/// <summary>
	/// Visitor that sends columns, expressions and conditions holding a SqlOperationColumn or
	/// SqlOperationExpression to an OperationFormulaRewriter. It also recurses into derived tables
	/// and joins, turns IF formulas into CASE formulas, and moves a NEGATE out of MIN, MAX, SUM and
	/// AVG.
	/// </summary>
	internal sealed class OperationLifter : SqlModifier {

		/// <summary>
		/// True when the expression is an operation itself, or when it is a formula and any
		/// non-null parameter at any depth holds one; conditions are checked through
		/// ConditionContainsOperation. Null and other expression kinds give false, and the
		/// parameter loop stops at the first hit.
		/// </summary>
		private static bool ContainsOperation(SqlExpression expression) {
			bool found = false;
			if (expression is SqlOperationColumn) {
				found = true;
			} else if (expression is SqlOperationExpression) {
				found = true;
			} else if (expression is SqlFormulaColumn) {
				foreach (SqlExpression parameter in ((SqlFormulaColumn) expression).GetParameters()) {
					if (parameter != null) {
						found = ContainsOperation(parameter);
						if (found) {
							break;
						}
					}
				}
			} else if (expression is SqlConditionNode) {
				found = OperationLifter.ConditionContainsOperation((SqlConditionNode) expression);
			}
			return found;
		}

		/// <summary>
		/// Criteria are checked on both sides. A SqlCondition is checked only on sides that are
		/// themselves condition nodes, the right one only when the left found nothing. Other node
		/// kinds, such as SqlConditionNot, give false.
		/// </summary>
		private static bool ConditionContainsOperation(SqlConditionNode node) {
			bool found = false;
			if (node is SqlCriteria) {
				SqlCriteria criteria = (SqlCriteria) node;
				SqlExpression left = criteria.GetLeft();
				SqlExpression right = criteria.GetRight();
				if (OperationLifter.ContainsOperation(left) || OperationLifter.ContainsOperation(right)) {
					found = true;
				}
			} else if (node is SqlCondition) {
				SqlCondition condition = (SqlCondition) node;
				if (condition.GetLeft() is SqlConditionNode) {
					found = OperationLifter.ConditionContainsOperation((SqlConditionNode) condition.GetLeft());
				}
				if (!found && condition.GetRight() is SqlConditionNode) {
					found = OperationLifter.ConditionContainsOperation((SqlConditionNode) condition.GetRight());
				}
			}
			return found;
		}

		/// <summary>
		/// Rewrites each criteria side that holds an operation with its own
		/// OperationFormulaRewriter and recurses only into condition sides that hold one; other
		/// node kinds come back unchanged. A criteria or condition is always rebuilt, even when
		/// only one side needed work.
		/// </summary>
		private static SqlConditionNode LiftCondition(SqlConditionNode node) {
			SqlConditionNode result = node;
			if (node is SqlCriteria) {
				SqlCriteria criteria = (SqlCriteria) node;
				SqlExpression left = criteria.GetLeft();
				if (OperationLifter.ContainsOperation(left)) {
					OperationFormulaRewriter leftRewriter = new OperationFormulaRewriter();
					leftRewriter.TryRewrite(left);
					left = leftRewriter.GetRewritten();
				}
				SqlExpression right = criteria.GetRight();
				if (OperationLifter.ContainsOperation(right)) {
					OperationFormulaRewriter rightRewriter = new OperationFormulaRewriter();
					rightRewriter.TryRewrite(right);
					right = rightRewriter.GetRewritten();
				}
				result = new SqlCriteria(left, criteria.GetOperator(), criteria.GetCustomOp(), right, criteria.GetEscape());
			} else if (node is SqlCondition) {
				SqlCondition condition = (SqlCondition) node;
				SqlExpression conditionLeft = condition.GetLeft();
				if (conditionLeft is SqlConditionNode && OperationLifter.ConditionContainsOperation((SqlConditionNode) conditionLeft)) {
					conditionLeft = OperationLifter.LiftCondition((SqlConditionNode) conditionLeft);
				}
				SqlExpression conditionRight = condition.GetRight();
				if (conditionRight is SqlConditionNode && OperationLifter.ConditionContainsOperation((SqlConditionNode) conditionRight)) {
					conditionRight = OperationLifter.LiftCondition((SqlConditionNode) conditionRight);
				}
				result = new SqlCondition(conditionLeft, condition.GetLogicOp(), conditionRight);
			}
			return result;
		}

		/// <summary>
		/// When a condition holds an operation, the lifted tree replaces it and the base visit is
		/// skipped; otherwise the base visit handles it.
		/// </summary>
		protected override SqlConditionNode Visit(SqlConditionNode node) {
			if (OperationLifter.ConditionContainsOperation(node)) {
				return OperationLifter.LiftCondition(node);
			}
			return base.Visit(node);
		}

		/// <summary>
		/// Derived-table queries go to a fresh OperationLifter through a SqlParser, and changed
		/// takes Modify's result. Nested joins and join tables are visited recursively, and the
		/// join condition goes through the condition overload. The table is rebuilt, with the same
		/// query reference, only when something changed; otherwise the original instance comes
		/// back, matching the reference checks used on nested joins and joins here.
		/// </summary>
		protected override SqlTable Visit(SqlTable table) {
			SqlQueryStatement query = table.GetQuery();
			SqlTable nestedJoin = table.GetNestedJoin();
			SqlJoin join = table.GetJoin();
			bool changed = false;
			if (query != null) {
				OperationLifter lifter = new OperationLifter();
				changed = lifter.Modify(new SqlParser(query));
			}
			if (nestedJoin != null) {
				SqlTable visitedNested = this.Visit(nestedJoin);
				if (visitedNested != nestedJoin) {
					nestedJoin = visitedNested;
					changed = true;
				}
			}
			if (join != null) {
				SqlTable joinTable = this.Visit(join.GetTable());
				SqlConditionNode joinCondition = this.Visit(join.GetCondition());
				if (joinTable != join.GetTable() || joinCondition != join.GetCondition()) {
					join = new SqlJoin(join.GetJoinType(), joinTable, joinCondition, join.IsEach(), join.HasOuter());
					changed = true;
				}
			}
			if (changed) {
				table = new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias(), join, nestedJoin, query, table.GetTableValueFunction(), table.GetCrossApply());
			}
			return table;
		}

		protected override SqlColumn Visit(SqlColumn column) {
			// The whole column goes to the rewriter, and its result must be a SqlColumn or the
			// cast throws.
			if (OperationLifter.ContainsOperation(column)) {
				OperationFormulaRewriter rewriter = new OperationFormulaRewriter();
				rewriter.TryRewrite(column);
				return (SqlColumn) rewriter.GetRewritten();
			}
			// IF(c, a, b) becomes CASE with parameters (null, c, a, b): a null goes first, the IF
			// parameters follow in order, and the alias is kept.
			if (column is SqlFormulaColumn && StringUtil.EqualsIgnoreCase("IF", column.GetColumnName())) {
				SqlFormulaColumn formula = (SqlFormulaColumn) column;
				SqlCollection<SqlExpression> parameters;
				parameters = new SqlCollection<SqlExpression>();
				parameters.Add((SqlExpression) null);
				foreach (SqlExpression parameter in formula.GetParameters()) {
					parameters.Add(parameter);
				}
				return new SqlFormulaColumn("CASE", formula.GetAlias(), parameters);
			}
			// An aggregate over a single NEGATE formula gets the negation moved outside, using
			// min(-x) = -max(x), max(-x) = -min(x), sum(-x) = -sum(x) and avg(-x) = -avg(x). For
			// example, MIN(NEGATE(x)) AS m becomes NEGATE(MAX(x)) AS m. The inner aggregate loses
			// its alias to the outer NEGATE, whose parameter list is reused with the aggregate set
			// into slot 0.
			if (SqlQueryAnalyzer.HasNonLiteralAggregate(column)) {
				SqlFormulaColumn aggregate = (SqlFormulaColumn) column;
				if (1 == aggregate.GetParameters().Size() && aggregate.GetParameters().Get(0) is SqlFormulaColumn) {
					SqlFormulaColumn negate = (SqlFormulaColumn) aggregate.GetParameters().Get(0);
					if (StringUtil.EqualsIgnoreCase("NEGATE", negate.GetColumnName()) && (StringUtil.EqualsIgnoreCase("MIN", aggregate.GetColumnName()) || StringUtil.EqualsIgnoreCase("MAX", aggregate.GetColumnName()) || StringUtil.EqualsIgnoreCase("SUM", aggregate.GetColumnName()) || StringUtil.EqualsIgnoreCase("AVG", aggregate.GetColumnName()))) {
						SqlExpression operand = negate.GetParameters().Get(0);
						string alias = aggregate.GetAlias();
						if (StringUtil.EqualsIgnoreCase("MIN", aggregate.GetColumnName())) {
							aggregate = new SqlFormulaColumn("MAX", aggregate.GetParameters(), aggregate.GetOverClause());
							aggregate.GetParameters().Set(0, operand);
						} else if (StringUtil.EqualsIgnoreCase("MAX", aggregate.GetColumnName())) {
							aggregate = new SqlFormulaColumn("MIN", aggregate.GetParameters(), aggregate.GetOverClause());
							aggregate.GetParameters().Set(0, operand);
						} else {
							// SUM and AVG keep their name and distinct flag; the MIN and MAX
							// branches build the swapped aggregate without copying the distinct
							// flag.
							SqlFormulaColumn unaliased = new SqlFormulaColumn(aggregate.GetColumnName(), aggregate.GetParameters(), aggregate.GetOverClause());
							unaliased.SetDistinct(aggregate.IsDistinct());
							aggregate = unaliased;
							aggregate.GetParameters().Set(0, operand);
						}
						negate.GetParameters().Set(0, aggregate);
						return new SqlFormulaColumn("NEGATE", alias, negate.GetParameters());
					}
					// For a single-formula argument not rewritten above, the base visit still runs.
					// Other aggregates are not visited further.
					return base.Visit(column);
				}
			}
			// Columns that reach this point are returned as they are, without the base visit.
			return column;
		}

		/// <summary>
		/// Expressions holding an operation are replaced by the rewriter's result without further
		/// visiting; others get the base visit.
		/// </summary>
		protected override SqlExpression Visit(SqlExpression expression) {
			if (OperationLifter.ContainsOperation(expression)) {
				OperationFormulaRewriter rewriter = new OperationFormulaRewriter();
				rewriter.TryRewrite(expression);
				return rewriter.GetRewritten();
			}
			return base.Visit(expression);
		}
	}
}


namespace App.Messaging {
using EvdeFen.Sql;


	/// <summary>
	/// Replaces a column reference that names an alias of a table's columns with the underlying
	/// source column. The output shape depends on the clause being visited, which the base class
	/// holds in _clause.
	/// </summary>
	internal sealed class ColumnAliasResolver : SqlModifier {
		/// <summary>
		/// Keyed by upper-case table alias, because lookups upper-case the column's table alias
		/// before searching. Each value lists columns whose aliases are matched against a column
		/// name.
		/// </summary>
		private KeyValueMap<string, SqlCollection<SqlColumn>> tableColumns;
		private SqlCollection<SqlColumn> selectColumns;

		public ColumnAliasResolver(SqlCollection<SqlColumn> selectColumns, KeyValueMap<string, SqlCollection<SqlColumn>> tableColumns) {
			this.selectColumns = selectColumns;
			this.tableColumns = tableColumns;
		}

		/// <summary>
		/// Only the join is visited; the nested join and query are kept, and the table is rebuilt
		/// only when the visited join is a different instance.
		/// </summary>
		protected override SqlTable Visit(SqlTable table) {
			if (table == null) {
				return table;
			}
			if (table.HasJoin()) {
				SqlJoin join = table.GetJoin();
				SqlJoin visitedJoin = this.Visit(join);
				if (join != visitedJoin) {
					table = new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias(), visitedJoin, table.GetNestedJoin(), table.GetQuery(), table.GetTableValueFunction(), table.GetCrossApply());
				}
			}
			return table;
		}

		protected override SqlColumn Visit(SqlColumn column) {
			if (!(column is SqlGeneralColumn)) {
				return base.Visit(column);
			}
			SqlGeneralColumn general = (SqlGeneralColumn) column;
			SqlGeneralColumn selected = (SqlGeneralColumn) column;
			// Looks for a select column whose alias matches this column's alias. Non-general columns
			// are skipped because they cannot be cast to SqlGeneralColumn. If none matches, the
			// column itself is used.
			foreach (SqlColumn candidate in this.selectColumns) {
				if (!(candidate is SqlGeneralColumn)) {
					continue;
				}
				if (!StringUtil.EqualsIgnoreCase(candidate.GetAlias(), column.GetAlias())) {
					continue;
				}
				selected = (SqlGeneralColumn) candidate;
				break;
			}
			// For example, if the lookup name is cost and tableColumns["T"] holds x.price AS cost,
			// the reference t.cost changes by clause. It becomes x.price in WHERE or HAVING, and
			// x.price AS c in the column list when it carries alias c. Elsewhere it becomes c
			// alone, or x.price when it has no alias. Columns with no table, an unknown table, or
			// a source without a table stay unchanged.
			if (general.GetTable() != null) {
				string tableKey = StringUtil.ToUpperCase(general.GetTable().GetAlias());
				if (this.tableColumns.ContainsKey(tableKey)) {
					// The source is looked up by the selected column's name, which can differ from
					// this column's name when a select column shares its alias.
					SqlColumn source = this.FindByAlias(selected, this.tableColumns.Get(tableKey));
					if (source != null && source.GetTable() != null) {
						if (_clause == SqlModifier.CLAUSE_TYPE.COLUMNS) {
							if (general.HasAlias()) {
								column = new SqlGeneralColumn(source.GetTable(), source.GetColumnName(), general.GetAlias());
							} else {
								column = new SqlGeneralColumn(source.GetTable(), source.GetColumnName());
							}
						} else if (_clause == SqlModifier.CLAUSE_TYPE.CRITERIA || _clause == SqlModifier.CLAUSE_TYPE.HAVING) {
							column = new SqlGeneralColumn(source.GetTable(), source.GetColumnName());
						} else {
							// Outside the column list, WHERE and HAVING, an aliased column is reduced
							// to its alias alone, for example a GROUP BY item that names the select
							// alias.
							if (general.HasAlias()) {
								column = new SqlGeneralColumn(general.GetAlias());
							} else {
								column = new SqlGeneralColumn(source.GetTable(), source.GetColumnName());
							}
						}
					}
				}
			}
			return column;
		}

		/// <summary>
		/// Only ORDER BY items whose expression is a column are visited, through the column
		/// overload. Such a spec is always rebuilt, keeping its order and null-ordering flags;
		/// other specs are returned without the base visit.
		/// </summary>
		protected override SqlOrderSpec Visit(SqlOrderSpec orderSpec) {
			if (_clause == SqlModifier.CLAUSE_TYPE.ORDERBY && orderSpec.GetExpr() is SqlColumn) {
				orderSpec = new SqlOrderSpec(this.Visit((SqlColumn) orderSpec.GetExpr()), orderSpec.GetOrder(), orderSpec.IsNullsFirst(), orderSpec.HasNulls());
			}
			return orderSpec;
		}

		/// <summary>
		/// Returns the first column whose alias equals the given column's name ignoring case, or
		/// null when none does.
		/// </summary>
		private SqlColumn FindByAlias(SqlColumn column, SqlCollection<SqlColumn> columns) {
			SqlColumn found = null;
			foreach (SqlColumn candidate in columns) {
				if (StringUtil.EqualsIgnoreCase(column.GetColumnName(), candidate.GetAlias())) {
					found = candidate;
					break;
				}
			}
			return found;
		}
	}
}


namespace App.Messaging {
using EvdeFen.Sql;


	/// <summary>
	/// Base for rewriters that rebuild one expression tree. Callers call TryRewrite and then read
	/// GetRewritten. Subclasses override the typed Rewrite overloads they need, while the others
	/// pass nodes through or rebuild them from rewritten children.
	/// </summary>
	internal abstract class ExpressionRewriter {
		protected internal SqlExpression expression;
		/// <summary>
		/// Starts at None and is set on the first top-level Rewrite to Column or Condition, but
		/// never put back to None. An instance reused for several TryRewrite calls therefore keeps
		/// the kind of its first source, and Formula is set only while formula parameters are
		/// rewritten.
		/// </summary>
		protected internal RewriteContext context;
		private SqlExpression rewritten;

		protected internal ExpressionRewriter() {
			this.context = ExpressionRewriter.RewriteContext.None;
		}

		/// <summary>
		/// Returns true when the result is a different instance. Formulas and some overrides always
		/// rebuild, so true alone does not prove the content changed.
		/// </summary>
		protected internal bool TryRewrite(SqlExpression source) {
			this.expression = source;
			this.rewritten = this.Rewrite(this.expression);
			return this.rewritten != this.expression;
		}

		/// <summary>
		/// Holds the result of the latest TryRewrite, or null before the first one.
		/// </summary>
		protected internal SqlExpression GetRewritten() {
			return this.rewritten;
		}

		/// <summary>
		/// Dispatches on the runtime type because the typed overloads are chosen at compile time;
		/// expressions that are neither columns nor condition nodes come back unchanged.
		/// </summary>
		protected internal virtual SqlExpression Rewrite(SqlExpression source) {
			SqlExpression result = source;
			if (source is SqlColumn) {
				if (this.context == RewriteContext.None) {
					this.context = ExpressionRewriter.RewriteContext.Column;
				}
				result = this.Rewrite((SqlColumn) source);
			} else if (source is SqlConditionNode) {
				if (this.context == RewriteContext.None) {
					this.context = RewriteContext.Condition;
				}
				result = this.Rewrite((SqlConditionNode) source);
			}
			return result;
		}

		protected internal virtual SqlColumn Rewrite(SqlColumn column) {
			SqlColumn result = column;
			if (column is SqlGeneralColumn) {
				result = this.Rewrite((SqlGeneralColumn) column);
			} else if (column is SqlFormulaColumn) {
				result = this.Rewrite((SqlFormulaColumn) column);
			} else if (column is SqlOperationColumn) {
				result = this.Rewrite((SqlOperationColumn) column);
			} else if (column is SqlConstantColumn) {
				result = this.Rewrite((SqlConstantColumn) column);
			} else if (column is SqlSubQueryColumn) {
				result = this.Rewrite((SqlSubQueryColumn) column);
			}
			return result;
		}

		protected internal virtual SqlColumn Rewrite(SqlGeneralColumn column) {
			return column;
		}

		/// <summary>
		/// Parameters are rewritten with context set to Formula, and the previous value is restored
		/// afterwards, so nesting returns to the right level. A new formula is always built,
		/// keeping name, alias, alias flag and distinct flag.
		/// </summary>
		protected internal virtual SqlColumn Rewrite(SqlFormulaColumn formula) {
			SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();
			ExpressionRewriter.RewriteContext previous = this.context;
			this.context = ExpressionRewriter.RewriteContext.Formula;
			foreach (SqlExpression parameter in formula.GetParameters()) {
				SqlExpression rewrittenParameter = this.Rewrite(parameter);
				parameters.Add(rewrittenParameter);
			}
			this.context = previous;
			SqlFormulaColumn result = new SqlFormulaColumn(formula.GetColumnName(), formula.GetAlias(), parameters, formula.HasAlias(), null);
			result.SetDistinct(formula.IsDistinct());
			return result;
		}

		/// <summary>
		/// The expression must be a SqlOperationExpression or the cast throws. Both sides go
		/// through the generic dispatch without changing context, and a new column is built only
		/// when a side came back as a different instance.
		/// </summary>
		protected internal virtual SqlColumn Rewrite(SqlOperationColumn column) {
			SqlOperationExpression operation = (SqlOperationExpression) column.GetExpr();
			SqlOperationExpression result = operation;
			SqlExpression left = operation.GetLeft();
			SqlExpression right = operation.GetRight();
			SqlExpression newLeft = this.Rewrite(left);
			SqlExpression newRight = this.Rewrite(right);
			if (newLeft != left || newRight != right) {
				result = new SqlOperationExpression(operation.GetOperator(), newLeft, newRight);
			}
			if (result != operation) {
				return new SqlOperationColumn(column.GetAlias(), result);
			}
			return column;
		}

		protected internal virtual SqlColumn Rewrite(SqlSubQueryColumn column) {
			return column;
		}

		protected internal virtual SqlColumn Rewrite(SqlConstantColumn column) {
			return column;
		}

		/// <summary>
		/// Each side goes back through Rewrite(SqlExpression), so nested conditions and columns
		/// reach the typed overloads. The node is rebuilt only when a side changed instance, and
		/// other node kinds are returned unchanged.
		/// </summary>
		protected internal virtual SqlConditionNode Rewrite(SqlConditionNode node) {
			if (node is SqlCondition) {
				SqlCondition condition = (SqlCondition) node;
				SqlExpression left = condition.GetLeft();
				SqlExpression newLeft = this.Rewrite(left);
				SqlExpression right = condition.GetRight();
				SqlExpression newRight = this.Rewrite(right);
				if (newLeft != left || newRight != right) {
					node = new SqlCondition(newLeft, condition.GetLogicOp(), newRight);
					return node;
				}
			} else if (node is SqlCriteria) {
				SqlCriteria criteria = (SqlCriteria) node;
				SqlExpression left = criteria.GetLeft();
				SqlExpression newLeft = this.Rewrite(left);
				SqlExpression right = criteria.GetRight();
				SqlExpression newRight = this.Rewrite(right);
				if (newLeft != left || newRight != right) {
					node = new SqlCriteria(newLeft, criteria.GetOperator(), criteria.GetCustomOp(), newRight, criteria.GetEscape());
					return node;
				}
			} else if (node is SqlConditionNot) {
				SqlConditionNot not = (SqlConditionNot) node;
				SqlExpression inner = this.Rewrite(not.GetCondition());
				if (inner != not.GetCondition()) {
					return new SqlConditionNot(inner);
				}
			}
			return node;
		}
		/// <summary>
		/// None before the first Rewrite, Column or Condition for the top-level kind, Formula
		/// inside formula parameters.
		/// </summary>
		public enum RewriteContext : int {
			None,
			Column,
			Formula,
			Condition
		}
	}
}


namespace App.Messaging {
using EvdeFen.Sql;


	/// <summary>
	/// Wraps bare operands of logical conditions and NOT as IS TRUE criteria with the custom
	/// operator text PREDICT TRUE, so those operands become condition nodes. For example, flag AND
	/// a = 1 becomes (flag IS TRUE) AND a = 1.
	/// </summary>
	internal sealed class BooleanPredicateRewriter : ExpressionRewriter {

		protected internal override SqlConditionNode Rewrite(SqlConditionNode node) {
			if (node is SqlCondition) {
				SqlCondition condition = (SqlCondition) node;
				SqlExpression left = condition.GetLeft();
				SqlExpression right;
				if (left is SqlConditionNode) {
					left = this.Rewrite((SqlConditionNode) left);
				} else {
					SqlValue leftTrue = new SqlValue(SqlValueType.BOOLEAN, "TRUE");
					left = new SqlCriteria(left, ComparisonType.IS, "PREDICT TRUE", new SqlValueExpression(leftTrue));
				}
				right = condition.GetRight();
				if (right is SqlConditionNode) {
					right = this.Rewrite((SqlConditionNode) right);
				} else {
					SqlValue rightTrue = new SqlValue(SqlValueType.BOOLEAN, "TRUE");
					right = new SqlCriteria(right, ComparisonType.IS, "PREDICT TRUE", new SqlValueExpression(rightTrue));
				}
				// Wrapping always creates a new criteria, so any bare side forces a new
				// SqlCondition; if both sides were nodes and came back unchanged, the original is
				// kept.
				if (left != condition.GetLeft() || right != condition.GetRight()) {
					node = new SqlCondition(left, condition.GetLogicOp(), right);
					return node;
				}
			} else if (node is SqlConditionNot) {
				// A NOT whose operand is already a condition node is returned as it is, without
				// rewriting that operand.
				SqlExpression inner = ((SqlConditionNot) node).GetCondition();
				if (!(inner is SqlConditionNode)) {
					SqlValue innerTrue = new SqlValue(SqlValueType.BOOLEAN, "TRUE");
					return new SqlConditionNot(new SqlCriteria(inner, ComparisonType.IS, "PREDICT TRUE", new SqlValueExpression(innerTrue)));
				}
			} else {
				// Criteria and other node kinds use the base traversal, which rewrites their sides
				// through the dispatch in ExpressionRewriter.
				return base.Rewrite(node);
			}
			return node;
		}
	}
}


namespace App.Messaging {
using EvdeFen.Sql;


	/// <summary>
	/// Replaces outer references to a derived table's columns with the matching select columns of
	/// that table's query, renamed to keep the outer names.
	/// </summary>
	internal sealed class TableSubstitutionRewriter : ExpressionRewriter {
		/// <summary>
		/// The derived table. Its GetQuery must be non-null, because replacements read the query's
		/// table and its join flags.
		/// </summary>
		internal SqlTable table;

		protected internal TableSubstitutionRewriter(SqlTable table) {
			this.table = table;
		}

		/// <summary>
		/// FindMatchingColumn locates the inner column for this reference. The qualifier passed on
		/// is null when the inner query's table has a join, else this column's table. Wildcards are
		/// replaced except inside formulas such as COUNT(*), and other columns only when a match
		/// exists.
		/// </summary>
		protected internal override SqlColumn Rewrite(SqlGeneralColumn column) {
			SqlColumn result = column;
			SqlColumn match = SqlQueryAnalyzer.FindMatchingColumn(column, this.table);
			if (column is SqlWildcardColumn) {
				if (context != ExpressionRewriter.RewriteContext.Formula) {
					result = TableSubstitutionRewriter.BuildReplacement(match, column, this.table.GetQuery().GetTable().HasJoin() ? null : column.GetTable());
				}
			} else if (match != null) {
				result = TableSubstitutionRewriter.BuildReplacement(match, column, this.table.GetQuery().GetTable().HasJoin() ? null : column.GetTable());
				// Inside a formula the replacement's alias is dropped. An aliased general column
				// keeps its source name for a plain query but uses the alias as its column name
				// for a join query. An aliased formula is rebuilt with its parameters and over
				// clause and no alias.
				if (context == ExpressionRewriter.RewriteContext.Formula && result.HasAlias()) {
					if (result is SqlGeneralColumn) {
						if (!this.table.GetQuery().IsJoinQuery()) {
							result = new SqlGeneralColumn(result.GetTable(), result.GetColumnName());
						} else {
							result = new SqlGeneralColumn(result.GetTable(), result.GetAlias());
						}
					} else if (result is SqlFormulaColumn) {
						result = new SqlFormulaColumn(result.GetColumnName(), ((SqlFormulaColumn)result).GetParameters(), ((SqlFormulaColumn)result).GetOverClause());
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Both sides go through the base dispatch, which calls back into these overrides.
		/// Criteria, conditions and NOT nodes are always rebuilt, so TryRewrite on such a node
		/// returns true even when nothing was replaced.
		/// </summary>
		protected internal override SqlConditionNode Rewrite(SqlConditionNode node) {
			SqlConditionNode result = node;
			if (node is SqlCondition) {
				SqlCondition condition = (SqlCondition) node;
				SqlExpression left = base.Rewrite(condition.GetLeft());
				SqlExpression right = base.Rewrite(condition.GetRight());
				result = new SqlCondition(left, condition.GetLogicOp(), right);
			} else if (node is SqlCriteria) {
				SqlCriteria criteria = (SqlCriteria) node;
				SqlExpression left = base.Rewrite(criteria.GetLeft());
				SqlExpression right = base.Rewrite(criteria.GetRight());
				result = new SqlCriteria(left, criteria.GetOperator(), criteria.GetCustomOp(), right, criteria.GetEscape());
			} else if (node is SqlConditionNot) {
				SqlConditionNot not = (SqlConditionNot) node;
				result = new SqlConditionNot(base.Rewrite(not.GetCondition()));
			}
			return result;
		}

		/// <summary>
		/// Builds the outer column from the inner match and the outer reference. For a general
		/// source and non-wildcard reference, the result uses the reference's table. The reference
		/// alias wins; otherwise a reference name that differs from the source name becomes the
		/// alias. For example, reference d.cost over source x.price gives d.price AS cost, and
		/// d.price over x.price gives d.price.
		/// </summary>
		private static SqlColumn BuildReplacement(SqlColumn source, SqlColumn reference, SqlTable qualifierTable) {
			SqlColumn result = source;
			if (source is SqlGeneralColumn) {
				if (reference != null) {
					// For a wildcard reference and a non-wildcard source, the reference's table is
					// used unless the source has a table whose valid name differs ignoring case,
					// and the source alias is kept. A wildcard source is returned as it is.
					if (reference is SqlWildcardColumn) {
						if (!(source is SqlWildcardColumn)) {
							if (reference.GetTable() != null) {
								SqlTable targetTable = reference.GetTable();
								if (source.GetTable() != null) {
									SqlTable sourceTable = source.GetTable();
									SqlTable referenceTable = reference.GetTable();
									if (!StringUtil.EqualsIgnoreCase(sourceTable.GetValidName(), referenceTable.GetValidName())) {
										targetTable = source.GetTable();
									}
								}
								if (source.HasAlias()) {
									result = new SqlGeneralColumn(targetTable, source.GetColumnName(), source.GetAlias());
								} else {
									result = new SqlGeneralColumn(targetTable, source.GetColumnName());
								}
							} else {
								result = source;
							}
						}
					} else {
						SqlTable columnTable = null;
						if (source.GetTable() == null) {
							columnTable = reference.GetTable();
						} else {
							columnTable = reference.GetTable();
						}
						if (reference.HasAlias()) {
							result = new SqlGeneralColumn(columnTable, source.GetColumnName(), reference.GetAlias());
						} else {
							bool renamed = true;
							string sourceName = source.GetColumnName();
							string referenceName = reference.GetColumnName();
							// The comparison is case-sensitive, so source price with reference
							// PRICE gives price AS PRICE.
							if (sourceName.Equals(referenceName)) {
								renamed = false;
							}
							if (renamed) {
								result = new SqlGeneralColumn(columnTable, sourceName, referenceName);
							} else {
								result = new SqlGeneralColumn(columnTable, sourceName);
							}
						}
					}
				} else {
					result = (SqlColumn) source.Clone();
				}
			} else if (source is SqlFormulaColumn) {
				SqlFormulaColumn formula = (SqlFormulaColumn) source;
				if (reference != null) {
					// Parameters are qualified with qualifierTable by one shared
					// TableQualifyingRewriter, and the formula takes the reference's alias. With a
					// null qualifierTable, the parameters keep their own tables.
					SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();
					TableQualifyingRewriter qualifier = new TableQualifyingRewriter(qualifierTable);
					foreach (SqlExpression parameter in formula.GetParameters()) {
						qualifier.TryRewrite(parameter);
						SqlExpression qualified = qualifier.GetRewritten();
						parameters.Add(qualified);
					}
					result = new SqlFormulaColumn(source.GetColumnName(), reference.GetAlias(), parameters);
				} else {
					result = (SqlColumn) source.Clone();
				}
			} else if (source is SqlConstantColumn) {
				// Constants and subqueries keep their expression and take the reference's alias.
				if (reference != null) {
					result = new SqlConstantColumn(reference.GetAlias(), (SqlValueExpression) source.GetExpr());
				} else {
					result = (SqlColumn) source.Clone();
				}
			} else if (source is SqlOperationColumn) {
				if (reference != null) {
					// Operation columns are qualified with the reference's own table rather than
					// qualifierTable, then take the reference's alias.
					TableQualifyingRewriter operationQualifier = new TableQualifyingRewriter(reference.GetTable());
					operationQualifier.TryRewrite(source);
					SqlOperationColumn operation = (SqlOperationColumn) operationQualifier.GetRewritten();
					result = new SqlOperationColumn(reference.GetAlias(), (SqlOperationExpression) operation.GetExpr());
				} else {
					result = (SqlColumn) source.Clone();
				}
			} else if (source is SqlSubQueryColumn) {
				if (reference != null) {
					result = new SqlSubQueryColumn(reference.GetAlias(), (SqlSubQueryExpression) source.GetExpr());
				} else {
					result = (SqlColumn) source.Clone();
				}
			}
			return result;
		}
	}
}


namespace App.Messaging {
using EvdeFen.Sql;


	/// <summary>
	/// Requalifies every general column in an expression, wildcards included, with a new table that
	/// carries only the given table's alias; with a null table each column keeps its own table. For
	/// example, with alias d, x.price AS p becomes d.price AS p and a wildcard becomes d.*.
	/// </summary>
	internal sealed class TableQualifyingRewriter : ExpressionRewriter {
		private SqlTable table;

		protected internal TableQualifyingRewriter(SqlTable table) {
			this.table = table;
		}

		/// <summary>
		/// A new column is always built, so TryRewrite returns true whenever the expression is a
		/// general column. Columns inside formulas, operations and conditions reach here through
		/// the base traversal.
		/// </summary>
		protected internal override SqlColumn Rewrite(SqlGeneralColumn column) {
			SqlColumn result = column;
			SqlTable qualifier = table != null ? (new SqlTable(this.table.GetAlias())) : column.GetTable();
			if (column is SqlWildcardColumn) {
				result = new SqlWildcardColumn(qualifier);
				return result;
			}
			if (column.HasAlias()) {
				result = new SqlGeneralColumn(qualifier, column.GetColumnName(), column.GetAlias());
			} else {
				result = new SqlGeneralColumn(qualifier, column.GetColumnName());
			}
			return result;
		}
	}
}
