/*
 * Turns a parsed SELECT statement into expression trees and binds each column reference in them to
 * a table of its FROM sources. ResolveTables runs the clauses in a fixed order: join conditions,
 * select list, WHERE, GROUP BY and ORDER BY, HAVING, then limit and offset. For each clause the
 * Build*Node methods make the node tree, ExpandColumnNodes collects its leaf columns (putting
 * select-list items in place of positional or alias references), and ResolveColumn binds them and
 * records clones in the shared columnMap. BindResult later merges that map with the inner
 * resolver's map, checks the grouping rules and hands the grouped columns and the
 * orderByUnresolved flag to the QueryContext2. Subqueries are resolved by a separate QueryResolver
 * to find the outer columns they use.
 */
namespace App.Messaging {
	using System;
	using System.Text.RegularExpressions;
	using EvdeFen.Sql;

	internal partial class QueryResolver : StatementNode<IDataConnection> {
		private QueryContext queryContext;
		/// <summary>
		/// Every bound column of this statement, keyed by table alias and column alias; filled by
		/// ResolveColumn, trimmed when ORDER BY items merge into GROUP BY, and emptied by
		/// ResetColumns.
		/// </summary>
		private QueryResolver.ColumnMap columnMap = new QueryResolver.ColumnMap();
		/// <summary>
		/// Set by ResolveGroupOrderColumns when an ORDER BY column is windowed or an ORDER BY item
		/// has no equal GROUP BY item; while set, the GROUP BY clause node is built without the
		/// ORDER BY specs, and BindResult passes the flag on to the context.
		/// </summary>
		private bool orderByUnresolved;
		private IParameterContext parameterContext;
		internal QueryResolver(IDataConnection conn, QueryContext queryContext, SqlStatement statement, StatementNode<IDataConnection> parent, IParameterContext parameterContext) : base(conn, statement, parent) {
			AddToParent();
			this.queryContext = queryContext;
			this.parameterContext = parameterContext;
		}
		/// <summary>
		/// Compares case-insensitively against the eleven AggregateFunctionNames constants and is
		/// true on the first match.
		/// </summary>
		public static bool IsAggregateFunction(string s) {
			return IdentifierComparison.EqualsIgnoreCase(s, AggregateFunctionNames.AverageName) || IdentifierComparison.EqualsIgnoreCase(s, AggregateFunctionNames.MedianName) || IdentifierComparison.EqualsIgnoreCase(s, AggregateFunctionNames.CountName) || IdentifierComparison.EqualsIgnoreCase(s, AggregateFunctionNames.CountBigName) || IdentifierComparison.EqualsIgnoreCase(s, AggregateFunctionNames.MinName) || IdentifierComparison.EqualsIgnoreCase(s, AggregateFunctionNames.MaxName) || IdentifierComparison.EqualsIgnoreCase(s, AggregateFunctionNames.SumName) || IdentifierComparison.EqualsIgnoreCase(s, AggregateFunctionNames.VarName) || IdentifierComparison.EqualsIgnoreCase(s, AggregateFunctionNames.StdevName) || IdentifierComparison.EqualsIgnoreCase(s, AggregateFunctionNames.StdevPName) || IdentifierComparison.EqualsIgnoreCase(s, AggregateFunctionNames.VarPName);
		}
		/// <summary>
		/// Always throws; the table part of the message is added only when the table and its full
		/// name are both present.
		/// </summary>
		public static void ThrowAmbiguousColumn(string name, SqlTable table) {
			throw new Exception("Ambiguous column name '" + name + "' " + (table == null || table.GetFullName() == null ? "" : " for '" + table.GetFullName() + "'"));
		}
		private static void ThrowStarNotAllowed(ColumnNode column) {
			ExpressionNode parent = column == null ? null : column.GetParent();
			if (parent != null) {
				for (; parent.GetParent() != null; parent = parent.GetParent()) {

				}
			}
			throw new Exception("* cannot be put into clause " + parent.GetName2());
		}
		/// <summary>
		/// Climbs from the column's parent to the root node, so the message names the whole clause
		/// rather than the nearest subexpression; with no parent the message has the column name
		/// alone, and a null column shows as "..".
		/// </summary>
		private static void ThrowUnknownColumn(ColumnNode column, Exception ex) {
			string name = column == null ? ".." : column.GetColumnName();
			ExpressionNode parent = column == null ? null : column.GetParent();
			if (parent != null) {
				for (; parent.GetParent() != null; parent = parent.GetParent()) {

				}
				throw new Exception("Unknown column name '" + name + "'in " + parent.GetName2(), ex);
			}
			throw new Exception("Unknown column name '" + name + "'", ex);
		}
		/// <summary>
		/// Always throws, naming the expression and the clause it was found in.
		/// </summary>
		private static void ThrowNotInGroupBy(string name, string clause) {
			TextBuilder sb = new TextBuilder();
			sb.Append("Column or expression '").Append(name).Append("' is invalid in the ").Append(clause).Append(" clause because it is not contained in either an aggregate function or the GROUP BY clause.");
			throw new Exception(sb.ToString());
		}
		/// <summary>
		/// Merges this resolver's columns (src) into the inner resolver's map (dest); with no inner
		/// map nothing happens. Star entries in dest are replaced by one non-correlated column from
		/// each src entry, named columns take their state from the matching src entry, and last
		/// every correlated src column is added to dest.
		/// </summary>
		private void MergeParentColumns(QueryResolver.ColumnMap dest, QueryResolver.ColumnMap src, int target) {
			if (dest == null) {
				return;
			}
			// The dest nodes are copied into rep first because the loop below adds entries to dest
			// and removes entries from it, which would disturb a live walk over dest.Values.
			ItemList<ColumnNode> rep = new ItemList<ColumnNode>();
			ItemEnumerator2<ColumnNode> iterator3;
			foreach (QueryResolver.ColumnMap.ColumnEntry item in dest.Values) {
				iterator3 = item.GetNodes().Iterate();
				try {
					while (iterator3.MoveNext()) {
						ColumnNode c = iterator3.s;
						rep.Add(c);
					}
				} finally {
					if (iterator3 != null) {
						((IDisposable)iterator3).Dispose();
					}
				}
			}
			iterator3 = rep.Iterate();
			try {
				while (iterator3.MoveNext()) {
					ColumnNode column = iterator3.s;
					string columnName = column.GetColumnName();
					string tableName = column.GetTable().GetName();
					// Example: the star has ordinal 3 and src holds two entries; they are added
					// with ordinals 3 and 4, unless the column is aggregate or ordered, in which
					// case ResolvePosition gives it int.MaxValue.
					if (columnName.Equals("*")) {
						int i = column.GetOrdinal();
						foreach (QueryResolver.ColumnMap.ColumnEntry ctx in src.Values) {
							// An entry whose non-correlated nodes number two or more cannot be
							// picked for the star without guessing, so it throws.
							if (ctx.HasMultipleNodes()) {
								ThrowAmbiguousColumn(column.GetColumnName(), column.GetTable());
							}
							// The ordinal is read once from the star column, so each entry's
							// column carries on numbering from the last one.
							dest.RemoveEntry(column);
							ItemEnumerator2<ColumnNode> iterator4 = ctx.GetNodes().Iterate();
							try {
								while (iterator4.MoveNext()) {
									ColumnNode c = iterator4.s;
									// Only the first non-correlated node of each entry is taken,
									// because of the break below.
									if (!c.IsCorrelated()) {
										dest.AddEntry(c.GetSortOrder(), i++, c);
										break;
									}
								}
							} finally {
								if (iterator4 != null) {
									((IDisposable)iterator4).Dispose();
								}
							}
						}
					} else {
						// The key takes the form "table.column", the same form
						// ColumnMap.BuildColumnId builds, so the lookup in src finds entries added
						// under that table alias and column alias.
						string columnId = column.GetTableAlias() + "." + column.GetColumnAlias();
						// A dest column with no equal key in src is left as it is.
						if (src.ContainsKey(columnId)) {
							QueryResolver.ColumnMap.ColumnEntry ctx = src.GetOrDefault(columnId);
							if (ctx.HasMultipleNodes()) {
								ThrowAmbiguousColumn(column.GetColumnName(), column.GetTable());
							}
							ItemEnumerator2<ColumnNode> iterator4 = ctx.GetNodes().Iterate();
							try {
								while (iterator4.MoveNext()) {
									ColumnNode c = iterator4.s;
									// Every non-correlated node is copied in turn, so when there
									// are several the last one decides; the ambiguity check above
									// allows at most one.
									if (!c.IsCorrelated()) {
										column.CopyStateFrom(c);
									}
								}
							} finally {
								if (iterator4 != null) {
									((IDisposable)iterator4).Dispose();
								}
							}
						}
					}
				}
			} finally {
				if (iterator3 != null) {
					((IDisposable)iterator3).Dispose();
				}
			}
			// Correlated columns are added with columnTarget -1; ResolvePosition gives any
			// correlated column int.MaxValue, so they are ordered after all others.
			foreach (QueryResolver.ColumnMap.ColumnEntry item2 in src.Values) {
				iterator3 = item2.GetNodes().Iterate();
				try {
					while (iterator3.MoveNext()) {
						ColumnNode c = iterator3.s;
						if (c.IsCorrelated()) {
							dest.AddEntry(c.GetSortOrder(), -1, (ColumnNode)c);
						}
					}
				} finally {
					if (iterator3 != null) {
						((IDisposable)iterator3).Dispose();
					}
				}
			}
		}
		/// <summary>
		/// Records a bound column at this resolver's depth; columnTarget -1 lets ColumnMap give it
		/// the next free ordinal, unless it is correlated, aggregate or ordered.
		/// </summary>
		private void AddColumn(ColumnNode column) {
			Guard.Assert(column.GetTable() != null);
			columnMap.AddEntry(GetDepth(), -1, column);
		}
		/// <summary>
		/// Binds a column that has no table: with no FROM source it throws unknown column; with one
		/// source, or with a pseudo column, it takes the first source; with several sources an
		/// unqualified "*" becomes one clone per table source and any other name throws ambiguous.
		/// A column that already has a table is recorded as it is.
		/// </summary>
		protected void ResolveColumn(ColumnNode column, ItemList<SqlTable> from) {
			Guard.Assert(column != null);
			Guard.Assert(column.HasExpression() || !IdentifierComparison.IsNullOrEmptyName(column.GetColumnName()));
			SqlTable table = column.GetTable();
			if (table == null) {
				string name = column.GetColumnName();
				if (from.Size() == 0) {
					ThrowUnknownColumn(column, null);
				}
				if (from.Size() > 1 && !((ExpressionBase)column).IsPseudoColumn()) {
					if (StringHelper.EqualsIgnoreCase(name, "*")) {
						// Each FROM entry is opened into its table sources by GetTableSources, so
						// a nested join or a cross apply gives its own clone of the star column.
						using (ItemEnumerator2<SqlTable> itr = from.Iterate()) {
							while (itr.MoveNext()) {
								using (ItemEnumerator2<SqlTable> itr2 = GetTableSources(itr.s).Iterate()) {
									while (itr2.MoveNext()) {
										SqlTable tbl = itr2.s;
										ColumnNode tblColumn = (ColumnNode)column.CloneWithPosition(column.GetSortOrder(), column.GetSourceLocation());
										tblColumn.SetTable(tbl);
										AddColumn(tblColumn);
									}
								}
							}
						}
						// The original star column is not recorded; only its per-table clones are.
						return;
					}

					ThrowAmbiguousColumn(name, null);
				} else {
					// This branch also takes a pseudo column when there are several sources; it is
					// bound to the first one.
					table = from.Get(0);
					column.SetTable(table);
				}
			}
			AddColumn(column);
		}
		/// <summary>
		/// Adds the tables of a join chain, recursing into the joined table before adding the
		/// current one, so "A JOIN B" gives [B, A]. A nested join is opened in place of its table,
		/// while a table over a subquery is added as one source and not opened.
		/// </summary>
		private static void CollectJoinTables(ItemList<SqlTable> tables, SqlTable table) {
			if (table.HasJoin()) {
				CollectJoinTables(tables, table.GetJoin().GetTable());
			}
			SqlTable nestedTable = table.GetNestedJoin();
			SqlQueryStatement subQuery = table.GetQuery();
			if (nestedTable == null && subQuery == null) {
				tables.Add(table);
				return;
			}
			if (nestedTable != null) {
				table = nestedTable;
			} else if (subQuery != null) {
				tables.Add(table);
				return;
			}
			CollectJoinTables(tables, table);
		}
		/// <summary>
		/// Returns the tables a FROM entry stands for: the tables inside its nested join, or else
		/// the entry itself, followed by the pseudo table of each cross apply in its chain.
		/// </summary>
		public static ItemList<SqlTable> GetTableSources(SqlTable table) {
			ItemList<SqlTable> tables = new ItemList<SqlTable>();
			if (table.GetNestedJoin() != null) {
				CollectJoinTables(tables, table.GetNestedJoin());
			} else {
				tables.Add(table);
			}
			SqlCrossApply crossApply;
			for (crossApply = table.GetCrossApply(); crossApply != null; crossApply = crossApply.GetCrossApply()) {
				tables.Add(crossApply.GetPseudoTable());
			}
			return tables;
		}
		/// <summary>
		/// Builds the node for a select-list or argument column. A formula becomes an aggregate,
		/// DISTINCT, value-function, server-side function or ordinary function node, and its
		/// arguments are then built and handed to that node one by one; a column that wraps another
		/// expression is built from that expression, a plain column becomes a SqlColumnExpression,
		/// and anything else throws.
		/// </summary>
		private ExpressionBase BuildColumnNode(SqlColumn column, ExpressionNode parent, bool subselect, ItemList<SqlTable> from) {
			SqlExpression origExpr;
			int i;
			if (column is SqlFormulaColumn) {
				SqlFormulaColumn formula = (SqlFormulaColumn)column;
				ExpressionBase node = null;
				ExpressionBase aggregate = null;
				string name = formula.GetColumnName();
				if (name != null) {
					// The name is upper-cased once here; the comparisons below are
					// case-insensitive anyway.
					name = name.ToUpper();
				}
				bool translatable = false;
				if (IsAggregateFunction(name)) {
					// An aggregate directly under a windowed node is refused here.
					if (parent != null && parent.IsWindowed()) {
						throw new Exception("Cannot perform an aggregate function on an expression containing an aggregate");
					}
					node = new AggregateColumn(formula, parent);
					if (formula.IsDistinct()) {
						// The parser marks F(DISTINCT x) on the formula; the engine counts the
						// arguments through a DISTINCT node under the aggregate.
						aggregate = node;
						node = new DistinctFormula(formula, aggregate);
						aggregate.SetChildren(null, node);
					}
				} else if (IdentifierComparison.EqualsIgnoreCase(name, "DISTINCT")) {
					node = new DistinctFormula(formula, parent);
				} else if (IdentifierComparison.EqualsIgnoreCase(name, ValueFuncNode.ValueMarker)) {
					node = new ValueFuncNode(name, parent);
				} else {
					IFunction function = this.GetData().GetFunctionResolver(GetStatement()).ResolveFunction(formula);
					Guard.Assert(function != null);
					// A server-side function returns early without argument children: its
					// parameters are built only to find which tables they read. Example: F(a.x,
					// a.y) uses one alias and is bound to table a; F(a.x, b.y) uses two and
					// throws; F(1) uses none and gets a null table.
					if (function != null && function.IsServerSideFunction()) {
						KeyValueMap<string, SqlTable> usedTables2 = new KeyValueMap<string, SqlTable>();
						foreach (SqlExpression parameter in formula.GetParameters()) {
							ExpressionBase node2 = this.BuildExpressionNode(parameter, formula.GetAlias(), null, null, subselect, from);
							CollectUsedTables(node2, usedTables2);
						}
						if (usedTables2.GetCount() > 1) {
							throw new Exception("Statement clause with server-side function is not supported: " + SqlBuilder.CreateBuilder().BuildExpr(formula));
						}
						SqlTable underlyingTable = null;
						foreach (SqlTable usedTable in usedTables2.Values) {
							underlyingTable = usedTable;
							break;
						}
						return new FormulaColumnExpression(formula, parent, underlyingTable);
					}
					// Under a value function or a windowed, correlated, aggregate or ordered
					// parent the call stays one function node; elsewhere it becomes a composite
					// node whose arguments are built with no parent (translatable).
					if (parent != null && (parent is ValueFuncNode || parent.IsWindowed() || parent.IsCorrelated() || parent.IsAggregate() || parent.IsOrdered())) {
						node = new FormulaColumnExpression2(formula, name, parent, function);
					} else {
						node = new CompositeNode(name, parent);
						translatable = true;
					}
				}
				i = 0;
				SqlExpression p;
				while (i < formula.GetParameters().Size()) {
					p = formula.GetParameters().Get(i);
					ExpressionBase arg = this.BuildExpressionNode(p, formula.GetAlias(), translatable ? null : node, null, subselect, from);
					((ExpressionNode)node).SetChildren((ExpressionBase)null, arg);
					i++;
				}
				// For F(DISTINCT x) the aggregate is returned, with the DISTINCT node holding the
				// arguments beneath it.
				return aggregate != null ? aggregate : node;
			}
			origExpr = column.GetExpr();
			// The reference check keeps a column that returns itself from GetExpr from recursing
			// without end.
			if (origExpr != null && origExpr != column) {
				return this.BuildExpressionNode(origExpr, column.GetAlias(), parent, null, subselect, from);
			}
			if (column is SqlGeneralColumn) {
				return new SqlColumnExpression(column, parent, column.GetTable());
			}
			throw new Exception("Not supported clause: " + column.GetColumnName());
		}
		/// <summary>
		/// Walks the subtree depth-first and adds the table of each column node keyed by its
		/// upper-cased alias, so two columns of one alias count once; columns with no table, no
		/// alias or the constant-marker alias are skipped.
		/// </summary>
		private void CollectUsedTables(ExpressionNode node, KeyValueMap<string, SqlTable> usedTables) {
			if (node.GetChildren() != null) {
				using (ItemEnumerator2<ExpressionBase> qbsVar = node.GetChildren().Iterate()) {
					while (qbsVar.MoveNext()) {
						ExpressionNode c = qbsVar.s;
						CollectUsedTables(c, usedTables);
					}
				}
			}
			if (node is ColumnNode) {
				SqlTable table = ((ColumnNode)node).GetTable();
				if (table != null) {
					string usedTableAlias = table.GetAlias();
					if (usedTableAlias != null && !StringHelper.EqualsIgnoreCase(usedTableAlias, ColumnExpressionBase.ConstMarker)) {
						usedTables.Put(usedTableAlias.ToUpper(), table);
					}
				}
			}
		}
		/// <summary>
		/// Builds condition nodes: AND/OR, comparisons, NOT and EXISTS; the join is passed on only
		/// to the operand under NOT, and any other condition type throws.
		/// </summary>
		private ExpressionBase BuildConditionNode(SqlConditionNode condition, string tableAlias, ExpressionNode parent, SqlJoin tableJoin, bool subselect, ItemList<SqlTable> from) {
			if (condition is SqlCondition) {
				LogicalCondition node = new LogicalCondition((SqlCondition)condition, parent, tableJoin, subselect);
				node.SetLeft(this.BuildExpressionNode(((SqlCondition)condition).GetLeft(), null, node, null, subselect, from));
				node.SetRight(this.BuildExpressionNode(((SqlCondition)condition).GetRight(), null, node, null, subselect, from));
				return node;
			}
			if (condition is SqlCriteria) {
				CriteriaCondition node = new CriteriaCondition((SqlCriteria)condition, parent, tableJoin, subselect);
				SqlExpression one = ((SqlCriteria)condition).GetLeft();
				SqlExpression two = ((SqlCriteria)condition).GetRight();
				// A comparison with one side missing gets the literal true on that side; with both
				// missing both stay null and BuildExpressionNode turns each into a NULL literal.
				if (one == null && two != null) {
					one = new SqlValueExpression(SqlValueType.BOOLEAN, "true");
				}
				if (two == null && one != null) {
					two = new SqlValueExpression(SqlValueType.BOOLEAN, "true");
				}
				ExpressionBase left = this.BuildExpressionNode(one, null, node, null, subselect, from);
				ExpressionBase right = this.BuildExpressionNode(two, null, node, null, subselect, from);
				node.SetLeft(left);
				node.SetRight(right);
				return node;
			}
			if (condition is SqlConditionNot) {
				NotCondition negExpression = new NotCondition((SqlConditionNot)condition, parent, tableJoin, subselect);
				negExpression.SetChildren((ExpressionBase)null, this.BuildExpressionNode(((SqlConditionNot)condition).GetCondition(), null, negExpression, tableJoin, subselect, from));
				return negExpression;
			}
			if (condition is SqlConditionExists) {
				// EXISTS is tied to the outer columns its subquery uses, found by
				// GetCorrelatedColumns.
				SqlQueryStatement subQuery = ((SqlConditionExists)condition).GetSubQuery();
				ItemList<ColumnNode> columns = GetCorrelatedColumns(subQuery, from);
				SqlSubQueryExpression expr = new SqlSubQueryExpression(subQuery);
				return new SubQueryNode(columns, expr, tableAlias, parent, subselect, queryContext, this.GetData());
			}

			throw new Exception("Expression is not supported by condition clause: " + condition.ToString());
		}
		/// <summary>
		/// Resolves the subquery with its own resolver and plan, then returns the columns it uses
		/// from each outer FROM table. An outer table is skipped when the subquery's own join chain
		/// has the same alias (compared lower-cased) over a table of the same name, as that alias
		/// then refers to the subquery's table.
		/// </summary>
		private ItemList<ColumnNode> GetCorrelatedColumns(SqlQueryStatement subQuery, ItemList<SqlTable> from) {
			QueryResolver subResolver = new QueryResolver(this.GetData(), queryContext, subQuery, null, parameterContext);
			QueryContext2 subContext = new QueryPlan();
			// The sub-plan must be resolved and initialized before GetDistinctColumns is asked for
			// any alias below.
			subResolver.ResolveAll(subContext);
			subContext.Initialize(parameterContext, null);
			KeyValueMap<string, SqlTable> usedTables = new KeyValueMap<string, SqlTable>();
			SqlTable table = subQuery.GetTable();
			while (table != null) {
				if (!IdentifierComparison.IsNullOrEmptyName(table.GetAlias())) {
					usedTables.Put(table.GetAlias().ToLower(), table);
				}
				SqlJoin join = table.GetJoin();
				table = join == null ? null : join.GetTable();
			}
			ItemList<ColumnNode> subQueryResult = new ItemList<ColumnNode>();
			using (ItemEnumerator2<SqlTable> itr = from.Iterate()) {
				while (itr.MoveNext()) {
					SqlTable tbl = itr.s;
					string alias = tbl.GetAlias();
					// An empty or null alias is passed on without lower-casing.
					if (!IdentifierComparison.IsNullOrEmptyName(alias)) {
						alias = alias.ToLower();
					}
					if (usedTables.ContainsKey(alias)) {
						table = usedTables.Get(alias);
						if (IdentifierComparison.EqualsIgnoreCase(tbl.GetName(), table.GetName())) {
							continue;
						}
					}
					using (ItemEnumerator2<ColumnNode> itr2 = subContext.GetDistinctColumns(tbl.GetAlias()).Iterate()) {
						while (itr2.MoveNext()) {
							ColumnNode c = itr2.s;
							subQueryResult.Add(c);
						}
					}
				}
			}
			return subQueryResult;
		}
		/// <summary>
		/// Dispatches a parsed expression to the builder for its kind; a null expression is treated
		/// as a NULL literal, and a subquery that is not a SELECT, like any other unknown kind,
		/// throws.
		/// </summary>
		private ExpressionBase BuildExpressionNode(SqlExpression expression, string tableAlias, ExpressionNode parent, SqlJoin tableJoin, bool subselect, ItemList<SqlTable> from) {
			if (expression == null) {
				expression = new SqlValueExpression(SqlValue.GetNullValueInstance());
			}
			if (expression is SqlColumn) {
				return this.BuildColumnNode((SqlColumn)expression, parent, subselect, from);
			}
			if (expression is SqlOperationExpression && parent == null) {
				// Arithmetic of the select list goes as the EXPR function (operator, left, right),
				// which the layer above evaluates on the result rows.
				return this.BuildColumnNode((SqlColumn)new OperationFormulaRewriter().Rewrite(expression), parent, subselect, from);
			}
			if (expression is SqlConditionNode) {
				return this.BuildConditionNode((SqlConditionNode)expression, tableAlias, parent, tableJoin, subselect, from);
			}
			if (expression is SqlValueExpression) {
				return new ExpressionColumn((SqlValueExpression)expression, parent, tableAlias);
			}
			if (expression is SqlSubQueryExpression) {
				SqlQueryStatement subQuery = ((SqlSubQueryExpression)expression).GetQuery();
				if (subQuery is SqlSelectStatement) {
					// A SELECT subquery is a scalar value unless its parent is a comparison that
					// reports IsInSelect, where it is an IN list; a scalar one that uses outer
					// columns becomes a correlated node, whose first argument tells whether it has
					// a parent.
					if (parent == null || !(parent is CriteriaCondition) || !((CriteriaCondition)parent).IsInSelect()) {
						ItemList<ColumnNode> columns = this.GetCorrelatedColumns(subQuery, from);
						if (columns != null && columns.Size() != 0) {
							return new ScalarSubQueryNode(parent != null, columns, (SqlSubQueryExpression)expression, tableAlias, parent, subselect, this.queryContext, this.GetData());
						}

						return new ScalarSubQuery((SqlSubQueryExpression)expression, tableAlias, parent, subselect, this.queryContext, this.GetData());
					}

					return new InListSubQuery((SqlSubQueryExpression)expression, tableAlias, parent, subselect, this.queryContext, this.GetData());
				}
			}
			if (expression is SqlExpressionList) {
				return this.BuildListNode((SqlExpressionList)expression, tableAlias, parent, tableJoin, subselect, from);
			}
			throw new Exception("Expression is not supported: " + expression.ToString());
		}
		/// <summary>
		/// Builds an IN composite node with one child per list item, each built with the IN node as
		/// parent.
		/// </summary>
		private ExpressionBase BuildListNode(SqlExpressionList list, string tableAlias, ExpressionNode parent, SqlJoin tableJoin, bool subselect, ItemList<SqlTable> from) {
			SqlExpression[] items = list.GetExprList();
			ExpressionBase node = new CompositeNode("IN", parent);
			SqlExpression[] array = items;
			int i = 0;
			while (i < items.Length) {
				SqlExpression e = array[i];
				((ExpressionNode)node).SetChildren((ExpressionBase)null, this.BuildExpressionNode(e, tableAlias, node, tableJoin, subselect, from));
				i++;
			}
			return node;
		}
		/// <summary>
		/// Returns the leaf column nodes of a tree, children first. When a column under an ORDER
		/// BY, aggregate or DISTINCT matches a select-list item by position or alias, the item's
		/// expression is built, put in its place in the parent, and its own leaves returned
		/// instead.
		/// </summary>
		protected ItemList<ColumnNode> ExpandColumnNodes(ExpressionNode node, SqlCollection<SqlColumn> columns, SqlJoin join, bool subselect, ItemList<SqlTable> from) {
			ItemList<ColumnNode> result = new ItemList<ColumnNode>();
			if (node == null) {
				return result;
			}
			ItemList<ExpressionBase> children = node.GetChildren();
			if (children != null) {
				// The children are copied first, since the recursion can swap a child of node for
				// a select-list expression while this loop runs.
				foreach (ExpressionNode c in children.ToArray(typeof(ExpressionBase))) {
					result.AddAll(this.ExpandColumnNodes(c, columns, join, subselect, from));
				}
			}
			// A subquery node is never returned as a leaf, though the columns under it are still
			// collected.
			if (node is ColumnNode && !(node is SubQueryNode)) {
				ColumnNode jNode = (ColumnNode)node;
				int columnIndex = -1;
				if (jNode.IsOrdered()) {
					// In an ordered clause a purely numeric name such as "2" is taken as a
					// select-list position. It is one-based, so "2" selects the
					// second column.
					columnIndex = this.ParsePosition(jNode.GetColumnAlias());
				}
				// Example: SELECT a, b + 1 ORDER BY 2 finds index 1, so the ORDER BY column is
				// swapped for the node of b + 1 and column b is returned.
				if (columnIndex < 0 && (jNode.IsOrdered() || node.IsAggregate() || node.IsDistinct())) {
					columnIndex = this.FindSelectColumn(jNode, columns);
				}
				if (columnIndex >= 0) {
					SqlColumn column = columns.Get(columnIndex);
					ExpressionBase first = this.BuildExpressionNode(column, column.GetAlias(), node.GetParent(), join, subselect, from);
					if (node.GetParent() != null) {
						node.GetParent().SetChildren((ExpressionBase)jNode, first);
					}
					// The recursion gets no select list, so an alias inside the substituted
					// expression is not substituted again.
					return this.ExpandColumnNodes(first, null, join, subselect, from);
				}
				result.Add(jNode);
			}
			return result;
		}
		private SqlTable ApplyCrossJoin(SqlStatement statement, SqlTable table) {
			return this.BuildCrossJoin(statement, table);
		}
		private void ResolveGroupAndOrder(SqlStatement query, ItemList<SqlTable> from) {
			this.ResolveGroupOrderColumns(this.GetGroupBy(query), this.GetOrderBy(query), from, this.GetColumns(query));
		}
		private SqlCollection<SqlExpression> GetGroupBy(SqlStatement query) {
			return this.GetGroupBy2(query);
		}
		private SqlCollection<SqlOrderSpec> GetOrderBy(SqlStatement query) {
			return this.GetOrderBy2(query);
		}
		private SqlCollection<SqlColumn> GetColumns(SqlStatement query) {
			return this.GetColumns2(query);
		}
		private void ResolveHaving(SqlStatement query, ItemList<SqlTable> from) {
			this.ApplyHavingClause(query, from);
		}
		private void ResolveLimit(SqlStatement query, QueryContext2 portions) {
			this.ApplyLimitClause(query, portions);
		}
		/// <summary>
		/// Adds the joined tables to from and resolves their conditions; an empty from list is left
		/// alone.
		/// </summary>
		private void ExpandJoins(ItemList<SqlTable> from) {
			if (from.Size() > 0) {
				this.ExpandJoinTables(from);
			}
		}
		private void ResolveSelectColumns(SqlStatement query, ItemList<SqlTable> from) {
			this.ProcessSelectColumns(query.GetColumns(), from);
		}
		/// <summary>
		/// Returns the select-list index whose alias equals the column's alias, or -1. Only a
		/// column directly under the clause root is looked up; one nested deeper gives -1. When
		/// both sides have a table alias, a matching alias returns at once and a differing one is
		/// skipped; two matches without that check throw ambiguous.
		/// </summary>
		private int FindSelectColumn(ColumnNode column, SqlCollection<SqlColumn> columns) {
			if (columns == null) {
				return -1;
			}
			if (column.GetParent() != null && column.GetParent().GetParent() != null) {
				return -1;
			}
			string name = column.GetColumnAlias();
			SqlTable table = column.GetTable();
			string tableAlias = table == null ? null : table.GetAlias();
			int i = -1;
			int foundIndex = -1;
			foreach (SqlColumn c in columns) {
				i++;
				if (IdentifierComparison.EqualsIgnoreCase(name, c.GetAlias())) {
					if (tableAlias != null) {
						SqlTable table2 = c.GetTable();
						if (table2 != null) {
							string colTableAlias = table2.GetAlias();
							if (!IdentifierComparison.IsNullOrEmptyName(colTableAlias)) {
								if (!IdentifierComparison.EqualsIgnoreCase(colTableAlias, tableAlias)) {
									continue;
								}
								return i;
							}
						}
					}
					if (foundIndex >= 0) {
						ThrowAmbiguousColumn(name, table);
					}
					foundIndex = i;
				}
			}
			return foundIndex;
		}
		/// <summary>
		/// Builds and binds the ORDER BY and GROUP BY clauses and then merges ORDER BY items into
		/// GROUP BY. Each clause is expanded twice: the first pass, with the select list,
		/// substitutes references and binds the leaves, and the second, without it, collects the
		/// clones that binding put into the trees.
		/// </summary>
		private void ResolveGroupOrderColumns(SqlCollection<SqlExpression> groupBy, SqlCollection<SqlOrderSpec> orderBy, ItemList<SqlTable> sources, SqlCollection<SqlColumn> actualColumns) {
			if ((groupBy == null || groupBy.Size() == 0) && (orderBy == null || orderBy.Size() == 0)) {
				return;
			}
			ItemList<ColumnNode> orderByColumns = null;
			OrderGroupClause orderByPo = null;
			KeyValueMap<ExpressionNode, SqlOrderSpec> orderSpecMap = null;
			this.orderByUnresolved = false;
			if (orderBy != null && orderBy.Size() > 0) {
				orderSpecMap = new KeyValueMap<ExpressionNode, SqlOrderSpec>();
				orderByPo = new OrderGroupClause(null, orderBy);
				orderByPo.SetColumnSpecMap(orderSpecMap);
				foreach (SqlOrderSpec orderSpec in orderBy) {
					ExpressionBase orderNode = this.BuildExpressionNode(orderSpec.GetExpr(), null, orderByPo, null, false, sources);
					orderByPo.SetChildren((ExpressionBase)null, orderNode);
					// The map lets the ORDER BY clause node find the spec, and so the sort
					// direction, of each item it holds.
					orderSpecMap.Put(orderNode, orderSpec);
				}
				orderByColumns = this.ExpandColumnNodes(orderByPo, actualColumns, null, false, sources);
				using (ItemEnumerator2<ColumnNode> orderByIterator2 = orderByColumns.Iterate()) {
					while (orderByIterator2.MoveNext()) {
						ColumnNode column = orderByIterator2.s;
						this.ResolveColumn(column, sources);
					}
				}
				orderByColumns = this.ExpandColumnNodes(orderByPo, null, null, false, sources);
				using (ItemEnumerator2<ColumnNode> orderByIterator3 = orderByColumns.Iterate()) {
					while (orderByIterator3.MoveNext()) {
						// One windowed ORDER BY column is enough to leave the ORDER BY unresolved.
						if (((ExpressionNode)orderByIterator3.s).IsWindowed()) {
							this.orderByUnresolved = true;
							break;
						}
					}
				}
			}
			ItemList<ColumnNode> groupByColumns = null;
			OrderGroupClause gPO = null;
			if (groupBy != null && groupBy.Size() > 0) {
				gPO = new OrderGroupClause(groupBy, this.orderByUnresolved ? null : orderBy);
				foreach (SqlExpression e in groupBy) {
					ExpressionBase node = this.BuildExpressionNode(e, null, gPO, null, false, sources);
					gPO.SetChildren((ExpressionBase)null, node);
				}
				groupByColumns = this.ExpandColumnNodes(gPO, actualColumns, null, false, sources);
				using (ItemEnumerator2<ColumnNode> groupByIterator2 = groupByColumns.Iterate()) {
					while (groupByIterator2.MoveNext()) {
						ColumnNode column = groupByIterator2.s;
						this.ResolveColumn(column, sources);
					}
				}
				groupByColumns = this.ExpandColumnNodes(gPO, null, null, false, sources);
			}
			// Walks the ORDER BY items from last to first; each must equal a GROUP BY item.
			// Example: GROUP BY a, b ORDER BY b: b is promoted in the GROUP BY clause, its columns
			// leave columnMap and its spec leaves ORDER BY; adding ORDER BY c would set
			// orderByUnresolved and end the walk.
			if (!this.orderByUnresolved && orderByColumns != null && groupByColumns != null) {
				ItemList<ExpressionBase> orderByNodes = orderByPo.GetChildren();
				ItemList<ExpressionBase> groupByNodes = gPO.GetChildren();
				for (int i = orderByNodes.Size() - 1; i >= 0; i--) {
					ExpressionBase orderByNode = orderByNodes.Get(i);
					bool matched = false;
					checked {
						for (int j = 0; j < groupByNodes.Size(); j++) {
							ExpressionBase groupByNode = groupByNodes.Get(j);
							if (orderByNode.IsSameAs(groupByNode)) {
								gPO.PromoteOperand(groupByNode);
								using (ItemEnumerator2<ColumnNode> groupByIterator3 = this.ExpandColumnNodes(orderByNode, null, null, false, sources).Iterate()) {
									while (groupByIterator3.MoveNext()) {
										ColumnNode columnToSort = groupByIterator3.s;
										this.columnMap.RemoveEntry(columnToSort);
									}
								}
								orderByPo.RemoveOrderSpec(orderByNode);
								matched = true;
								break;
							}
						}
						if (!matched) {
							this.orderByUnresolved = true;
							break;
						}
					}
				}
			}
		}
		/// <summary>
		/// Gives the zero-based select-list index for a numeric ORDER BY name. "0" turns into -1,
		/// so it counts as no position and the name is then looked up as an alias.
		/// </summary>
		private int ParsePosition(string number) {
			// Only plain digits count as a position, so "-1", "1a" and "" give -1. A digit string
			// too large for int fails TryParse and also gives -1.
			if (number == null || !Regex.IsMatch(number, "^\\d+$")) {
				return -1;
			}
			int position = -1;
			return int.TryParse(number, out position) ? position - 1 : -1;
		}
		/// <summary>
		/// Builds a condition tree with no parent, expands it (substituting from preferableColumns
		/// when given) and binds each leaf against from; a null condition does nothing.
		/// </summary>
		private void ResolveCondition(SqlConditionNode condition, ItemList<SqlTable> from, SqlJoin join, bool subselect, SqlCollection<SqlColumn> preferableColumns) {
			if (condition != null) {
				ExpressionNode rootNode = this.BuildExpressionNode(condition, null, null, join, subselect, from);
				using (ItemEnumerator2<ColumnNode> iterator2 = this.ExpandColumnNodes(rootNode, preferableColumns, join, subselect, from).Iterate()) {
					while (iterator2.MoveNext()) {
						ColumnNode c = iterator2.s;
						this.ResolveColumn(c, from);
					}
				}
			}
		}
		/// <summary>
		/// Checks the grouping rules over every bound column. Star columns under a correlated or
		/// aggregate node throw, as do windowed stars whose root is windowed and not a count star.
		/// Aggregate columns give their roots to the GROUP BY set (a windowed one throws), ordered
		/// columns give theirs to the ORDER BY set, and plain distinct columns to a third set.
		/// </summary>
		private static void ValidateGrouping(GroupedColumns<string, ClauseNodes> sources) {
			bool aggregated = false;
			KeyValueMap<ExpressionBase, ExpressionBase> toGroupBy = new KeyValueMap<ExpressionBase, ExpressionBase>();
			KeyValueMap<ExpressionBase, ExpressionBase> orderBy = new KeyValueMap<ExpressionBase, ExpressionBase>();
			KeyValueMap<ExpressionBase, ExpressionBase> usedInExpr = new KeyValueMap<ExpressionBase, ExpressionBase>();
			foreach (ClauseNodes pathNode in sources.Values) {
				using (ItemEnumerator2<ColumnNode> iterator = pathNode.AsList().Iterate()) {
					while (iterator.MoveNext()) {
						ColumnNode column = iterator.s;
						aggregated = (aggregated || column.IsWindowed());
						if (IdentifierComparison.EqualsIgnoreCase(column.GetColumnName(), "*")) {
							if (column.IsCorrelated() || column.IsAggregate()) {
								ThrowStarNotAllowed(column);
							}
							if (column.IsWindowed()) {
								ExpressionNode t = column;
								while (t.GetParent() != null) {
									t = t.GetParent();
								}
								if (t.IsWindowed() && !((ColumnFlagNode)t).IsCountStar()) {
									ThrowStarNotAllowed(column);
								}
							}
						}
						if (column.IsAggregate()) {
							if (column.IsWindowed()) {
								throw new Exception("Cannot use an aggregate in GROUP BY clause");
							}
							AddRootNode(column, toGroupBy);
						} else if (column.IsOrdered()) {
							AddRootNode(column, orderBy);
						} else if (!((ExpressionNode)column).IsWindowed() && !((ExpressionNode)column).HasExpression() && ((ExpressionNode)column).IsDistinct()) {
							AddRootNode((ColumnNode)column, usedInExpr);
						}
					}
				}
			}
			// The ORDER BY roots are checked only when some column is windowed or the GROUP BY set
			// is not empty; the third set is always checked and reported under HAVING.
			if (aggregated || toGroupBy.GetCount() > 0) {
				CheckCovered(orderBy, toGroupBy, "ORDER BY");
			}
			CheckCovered(usedInExpr, toGroupBy, "HAVING");
		}
		/// <summary>
		/// Stores the node just below the clause root. Example: for column x inside F under a
		/// clause node, the loop stops at F, since the clause node has no parent; the map key drops
		/// a root seen twice.
		/// </summary>
		private static void AddRootNode(ColumnNode column, KeyValueMap<ExpressionBase, ExpressionBase> list) {
			ExpressionBase finish = column;
			for (ExpressionNode current = finish; current is ExpressionBase && current.GetParent() != null; current = current.GetParent()) {
				finish = (ExpressionBase)current;
			}
			list.Put(finish, finish);
		}
		private static void CheckCovered(KeyValueMap<ExpressionBase, ExpressionBase> nodesToCheck, KeyValueMap<ExpressionBase, ExpressionBase> trueNodes, string clause) {
			foreach (ExpressionBase trueNode in nodesToCheck.GetKeyCollection()) {
				if (!((ExpressionNode)trueNode).IsWindowed() && !IsCovered(trueNode, trueNodes)) {
					ThrowNotInGroupBy(trueNode.GetName2(), clause);
				}
			}
		}
		/// <summary>
		/// A node is covered when it equals a GROUP BY root, when its parent is a subquery
		/// expression, or when every child without an expression that is not windowed is covered in
		/// turn. Example: with GROUP BY a, a + 1 is covered through its child a; a leaf that
		/// matches nothing is not.
		/// </summary>
		private static bool IsCovered(ExpressionNode node, KeyValueMap<ExpressionBase, ExpressionBase> list) {
			foreach (ExpressionNode tn in list.GetKeyCollection()) {
				if (node.IsSameAs(tn)) {
					return true;
				}
			}
			if (node.GetParent() != null && node.GetParent() is SubQueryExpressionBase) {
				return true;
			}
			ItemList<ExpressionBase> children = node.GetChildren();
			if (children != null) {
				using (ItemEnumerator2<ExpressionBase> qbsVar = children.Iterate()) {
					while (qbsVar.MoveNext()) {
						ExpressionNode c = qbsVar.s;
						if (!c.HasExpression() && !c.IsWindowed() && !IsCovered(c, list)) {
							return false;
						}
					}
				}
				return true;
			}
			return false;
		}
		private GroupedColumns<string, ClauseNodes> GetColumnGroups() {
			return this.columnMap.GetNodeGroups();
		}
		/// <summary>
		/// Order matters: ExpandJoins adds the joined tables to from, so the select list, WHERE,
		/// GROUP BY, ORDER BY and HAVING see every table of the join chain.
		/// </summary>
		protected override ItemList<SqlTable> ResolveTables(QueryContext2 portions, SqlStatement statement) {
			ItemList<SqlTable> from = base.ResolveTables(portions, statement);
			this.ExpandJoins(from);
			this.ResolveSelectColumns(statement, from);
			this.ResolveCondition(statement.GetCriteria(), from, null, false, null);
			this.ResolveGroupAndOrder(statement, from);
			this.ResolveHaving(statement, from);
			this.ResolveLimit(statement, portions);
			return from;
		}
		protected override void ResetColumns(ItemList<ResultSet<IDataConnection>> targets) {
			base.ResetColumns(targets);
			this.columnMap.Clear();
		}
		protected override void BindResult(int index, QueryContext2 portions) {
			// This resolver's columns are merged into the inner resolver's map, and the grouping
			// is checked on this resolver's map only after that merge.
			this.MergeParentColumns((this.GetInner() == null) ? null : ((QueryResolver)this.GetInner()).columnMap, this.columnMap, index);
			ValidateGrouping(this.GetColumnGroups());
			// The second GetColumnGroups call returns the cached grouping, as nothing is removed
			// in between.
			portions.SetSources(this.GetColumnGroups(), this.orderByUnresolved);
		}
		protected override SqlTable ResolveFromTable(SqlStatement statement) {
			SqlTable table = base.ResolveFromTable(statement);
			return this.ApplyCrossJoin(statement, table);
		}
		/// <summary>
		/// Builds each select item, passing its alias as the table alias, and binds every leaf; no
		/// select-list substitution is done here.
		/// </summary>
		protected virtual void ProcessSelectColumns(SqlCollection<SqlColumn> columns, ItemList<SqlTable> from) {
			foreach (SqlColumn n in columns) {
				ExpressionBase node = this.BuildExpressionNode(n, n.GetAlias(), null, null, false, from);
				using (ItemEnumerator2<ColumnNode> iterator = this.ExpandColumnNodes(node, null, null, false, from).Iterate()) {
					while (iterator.MoveNext()) {
						ColumnNode column = iterator.s;
						ResolveColumn(column, from);
					}
				}
			}
		}
		protected virtual SqlCollection<SqlExpression> GetGroupBy2(SqlStatement statement) {
			SqlSelectStatement select = (SqlSelectStatement)statement;
			// SELECT DISTINCT without GROUP BY, * or aggregates is grouped by its select items.
			if (select.IsDistinct() && select.GetGroupBy().Size() == 0 && !select.IsAsteriskQuery() && !SqlQueryAnalyzer.HasAggregateColumn(select.GetColumns())) {
				SqlCollection<SqlExpression> items = new SqlCollection<SqlExpression>();
				foreach (SqlColumn column in select.GetColumns()) {
					items.Add(column);
				}
				return items;
			}
			return select.GetGroupBy();
		}
		protected virtual SqlCollection<SqlOrderSpec> GetOrderBy2(SqlStatement statement) {
			return ((SqlSelectStatement)statement).GetOrderBy();
		}
		protected virtual SqlCollection<SqlColumn> GetColumns2(SqlStatement statement) {
			return statement.GetColumns();
		}
		/// <summary>
		/// HAVING is resolved as a subselect and with the select list given, so an aggregate or
		/// distinct reference in it can be matched to a select item by alias.
		/// </summary>
		protected virtual void ApplyHavingClause(SqlStatement statement, ItemList<SqlTable> from) {
			SqlSelectStatement selectStatement = (SqlSelectStatement)statement;
			this.ResolveCondition(selectStatement.GetHavingClause(), from, null, true, statement.GetColumns());
		}
		/// <summary>
		/// Passes the statement's limit to SetTableCount and its offset to SetColumnCount.
		/// </summary>
		protected virtual void ApplyLimitClause(SqlStatement statement, QueryContext2 portions) {
			SqlSelectStatement selectStatement = (SqlSelectStatement)statement;
			portions.SetTableCount(selectStatement.GetLimit());
			portions.SetColumnCount(selectStatement.GetOffset());
		}
		/// <summary>
		/// Expects from to hold one table and walks its join chain, adding each joined table before
		/// resolving that join's condition, so a condition can refer to the tables up to its own
		/// join and not to later ones.
		/// </summary>
		protected virtual void ExpandJoinTables(ItemList<SqlTable> sources) {
			Guard.Assert(sources.Size() == 1);
			SqlTable source = sources.Get(0);
			SqlJoin join = source.GetJoin();
			while (join != null) {
				source = join.GetTable();
				sources.Add(source);
				this.ResolveCondition(join.GetCondition(), sources, join, false, null);
				join = source.GetJoin();
			}
		}
		/// <summary>
		/// For a comma-separated FROM with no explicit join, rebuilds the tables as a chain of
		/// inner joins from right to left. Example: FROM a, b, c gives a joined to b joined to c,
		/// and the WHERE condition goes only to the b-c join, the first one built; a single table
		/// or an existing join is returned as it is.
		/// </summary>
		protected virtual SqlTable BuildCrossJoin(SqlStatement statement, SqlTable table) {
			SqlSelectStatement selectStatement = (SqlSelectStatement)statement;
			SqlConditionNode mfCondition = statement.GetCriteria();
			SqlCollection<SqlTable> sel_table = selectStatement.GetTables();
			if (table.GetJoin() == null && sel_table.Size() > 1) {
				SqlTable tab = sel_table.Get(sel_table.Size() - 1);
				checked {
					for (int i = sel_table.Size() - 2; i >= 0; i--) {
						SqlJoin j = new SqlJoin(JoinType.INNER, tab, mfCondition);
						SqlTable tbl = sel_table.Get(i);
						tbl = new SqlTable(tbl.GetCatalog(), tbl.GetSchema(), tbl.GetName(), tbl.GetAlias(), j, (SqlTable)null, tbl.GetQuery(), (SqlFormulaColumn)null, tbl.GetCrossApply());
						tab = tbl;
						mfCondition = null;
					}
					table = tab;
				}
			}
			return table;
		}

		public sealed partial class ColumnMap : GroupedColumns<string, QueryResolver.ColumnMap.ColumnEntry> {
			/// <summary>
			/// Grouping by table full name built by GetNodeGroups; RemoveEntry clears it so the
			/// next call rebuilds it.
			/// </summary>
			private GroupedColumns<string, ClauseNodes> cachedGroups;
			/// <summary>
			/// Last ordinal handed out for a column without a given one; starts at -1.
			/// </summary>
			private int lastPosition;
			public ColumnMap() : base(new CaseInsensitiveStringComparer()) {
				lastPosition = -1;
			}
			/// <summary>
			/// Correlated, aggregate and ordered columns always get int.MaxValue; otherwise a given
			/// non-negative ordinal is kept, and -1 takes the next step of 10000. Example: the
			/// first two calls with -1 give 9999 and 19999.
			/// </summary>
			private int ResolvePosition(int providedPosition, ExpressionBase ln) {
				if (ln != null) {
					if (ln.IsCorrelated() || ln.IsAggregate() || ln.IsOrdered()) {
						return int.MaxValue;
					}
				}
				if (providedPosition >= 0) {
					return providedPosition;
				}
				lastPosition += 10000;
				return lastPosition;
			}
			private string BuildColumnId(string fieldName, string tableName) {
				return tableName + "." + fieldName;
			}
			/// <summary>
			/// Adds the column to the entry for its "tableAlias.columnAlias" key, making the entry
			/// if needed; the comparer makes the key case-insensitive.
			/// </summary>
			public void AddEntry(int position, int columnTarget, ColumnNode column) {
				ColumnEntry tl;
				string columnId = BuildColumnId(column.GetColumnAlias(), ((ExpressionNode)column).GetTableAlias());
				if (ContainsKey(columnId)) {
					tl = this.GetOrDefault(columnId);
				} else {
					tl = new ColumnEntry();
					this[columnId] = tl;
				}
				tl.AddNode(position, ResolvePosition(columnTarget, (ExpressionBase)column), column);
			}
			/// <summary>
			/// Works only on a clone made by ColumnEntry.AddNode, whose source location is the
			/// entry it lives in; the key is dropped once that entry is empty.
			/// </summary>
			public void RemoveEntry(ColumnNode column) {
				ColumnEntry tl = column.GetSourceLocation();
				string columnId = BuildColumnId(column.GetColumnAlias(), ((ExpressionNode)column).GetTableAlias());
				Guard.Check(tl != null, "Associated node is not assigned");
				tl.GetNodes().Remove(column);
				if (tl.GetNodes().Size() == 0) {
					Remove(columnId);
				}
				this.cachedGroups = null;
			}
			/// <summary>
			/// Groups every recorded clone by its table's full name, compared case-insensitively,
			/// and caches the result until RemoveEntry runs.
			/// </summary>
			public GroupedColumns<string, ClauseNodes> GetNodeGroups() {
				if (cachedGroups != null) {
					return cachedGroups;
				}

				GroupedColumns<string, ClauseNodes> toReturn = new GroupedColumns<string, ClauseNodes>(new CaseInsensitiveStringComparer());
				foreach (ColumnEntry tl in Values) {
					using (ItemEnumerator2<ColumnNode> iterator3 = tl.GetNodes().Iterate()) {
						while (iterator3.MoveNext()) {
							ColumnNode column = iterator3.s;
							ClauseNodes path;
							string fullTableName = column.GetTable().GetFullName();
							if (toReturn.ContainsKey(fullTableName)) {
								path = toReturn.GetOrDefault(fullTableName);
							} else {
								path = new ClauseNodeSet();
								toReturn[fullTableName] = path;
							}
							path.Add(column);
						}
					}
				}
				this.cachedGroups = toReturn;
				return toReturn;
			}
			/// <summary>
			/// Gathers the clones of every entry into one new list, entry by entry.
			/// </summary>
			public ItemList<ColumnNode> GetAllNodes() {
				ItemList<ColumnNode> toReturn = new ItemList<ColumnNode>();
				foreach (ColumnEntry tl in Values) {
					using (ItemEnumerator2<ColumnNode> iterator2 = tl.GetNodes().Iterate()) {
						while (iterator2.MoveNext()) {
							ColumnNode column = iterator2.s;
							toReturn.Add(column);
						}
					}
				}
				return toReturn;
			}
			public sealed partial class ColumnEntry {
				private ItemList<ColumnNode> nodes;
				public ColumnEntry() {
					nodes = new ItemList<ColumnNode>();
				}
				/// <summary>
				/// Stores a clone with the given position and ordinal, not the node itself; the
				/// clone takes the node's place in its parent, so later walks of the tree meet the
				/// clone that RemoveEntry can find.
				/// </summary>
				public void AddNode(int position, int ordinal, ColumnNode node) {
					Guard.Assert(node != null);
					ExpressionNode parent = node.GetParent();
					ColumnNode clone = node.CloneWithPosition(position, this);
					clone.SetOrdinal(ordinal);
					if (parent != null) {
						parent.SetChildren((ExpressionBase)node, (ExpressionBase)clone);
					}
					nodes.Add(clone);
				}
				/// <summary>
				/// Correlated nodes are not counted, so an entry is ambiguous only with two or more
				/// non-correlated nodes.
				/// </summary>
				public bool HasMultipleNodes() {
					int n = 0;
					using (ItemEnumerator2<ColumnNode> iterator = nodes.Iterate()) {
						while (iterator.MoveNext()) {
							if (!((ExpressionNode)iterator.s).IsCorrelated()) {
								n++;
							}
						}
					}
					return n > 1;
				}
				public ItemList<ColumnNode> GetNodes() {
					return nodes;
				}
			}
		}
	}
}
