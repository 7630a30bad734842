/*
 * Rewrites a SELECT whose WHERE clause filters through IN or comparison subqueries, or through
 * EXISTS, into joins on its first FROM table, as one stage of a normalization pipeline. Normalize
 * splits unions, runs NormalizingQueryVisitor, then hands the criteria to RewriteCriteria.
 * RewriteCriteria walks AND, OR and NOT recursively and returns the new first table, the remaining
 * criteria and the subquery's LIMIT and OFFSET through small arrays. ResolveJoinType and
 * ResolveKeyJoinType turn a semi join into an inner join when metadata shows both sides join on
 * their single key column. The constructor's option picks the starting join type and which
 * subquery forms are rewritten.
 */
using System;

using System.Collections.Generic;

using TDS.Core;

using MelmeTro.core;

using MelmeTro.core.j2cs;

using EvdeFen.Sql;

namespace DataAccess {
	internal sealed class SemiJoinNormalizer : QryNormalizePipeLine {
		/// <summary>
		/// Holds the join type chosen in the constructor and the option that decides which subquery
		/// forms RewriteCriteria handles.
		/// </summary>
		private MelmeTro.core.MultipleStatement.SemiJoinSettings joinSettings;
		private readonly TableAliasRewriter aliasRewriter = new TableAliasRewriter();

		/// <summary>
		/// The IN and EXISTS options start from LEFT_SEMI, so NOT branches can later become anti
		/// joins; every other option starts from INNER.
		/// </summary>
		public SemiJoinNormalizer(NormalizationOptions option, QryNormalizePipeLine link, IList<Exception> exceptions) : base(link, exceptions) {
			if (option == NormalizationOptions.SemiAntiJoinIN || option == NormalizationOptions.SemiAntiJoinEXISTS) {
				this.joinSettings.Join = JoinType.LEFT_SEMI;
			} else {
				this.joinSettings.Join = JoinType.INNER;
			}
			this.joinSettings.Option = option;
		}

		/// <summary>
		/// Statements that are not query statements are left untouched, and each side of a union is
		/// normalized on its own.
		/// </summary>
		public override void Normalize(SqlStatement stmt, IDataMetadata cols) {
			if (stmt is SqlQueryStatement) {
				if (stmt is SqlSelectUnionStatement) {
					Normalize(((SqlSelectUnionStatement)stmt).GetLeft(), cols);
					Normalize(((SqlSelectUnionStatement)stmt).GetRight(), cols);
				} else {
					NormalizingQueryVisitor q = new NormalizingQueryVisitor(this, exceptions, cols);
					stmt.Accept(q);
				SqlSelectStatement sel = (SqlSelectStatement) stmt;
				SqlCollection<SqlColumn> columns = (SqlCollection<SqlColumn>) sel.GetColumns();
				SqlConditionNode criteria = sel.GetCriteria();
				SqlTable t1 = sel.GetTable();
				SqlCollection<SqlTable> tables = (SqlCollection<SqlTable>) sel.GetTables();
				// One-slot arrays act as in/out parameters: RewriteCriteria may replace the first
				// table with a joined one and replace or null the criteria. The expressions array
				// receives the subquery's LIMIT at index 0 and its OFFSET at index 1.
				SqlTable[] tempTables = new SqlTable[] {t1};
				SqlConditionNode[] arCriteria = new SqlConditionNode[] {criteria};
				SqlExpression[] expressions = new SqlExpression[2];
				RewriteCriteria(columns, tempTables, arCriteria, this.joinSettings.Join, expressions, cols);
				t1 = tempTables[0];
				criteria = arCriteria[0];

				// A changed reference is the only sign that a rewrite happened; otherwise the
				// statement is not modified.
				if (!ReferenceEquals(criteria, sel.GetCriteria())) {
					// The remaining criteria are re-pointed at the first table's alias, which the
					// rewrite may have changed.
					criteria = (SqlConditionNode) QueryRewriter.RewriteExpression(criteria, null, this.aliasRewriter.WithTable(new SqlTable(t1.GetAlias())));
					tables.Set(0, t1);
					sel.SetTables(tables);

					sel.SetCriteria(criteria);
					// The outer LIMIT and OFFSET win; the subquery's values fill in only where the
					// outer query set none.
					if (null == sel.GetLimitExpr()) {
						sel.SetLimitExpr(expressions[0]);
					}
					if (null == sel.GetOffsetExpr()) {
						sel.SetOffsetExpr(expressions[1]);
					}
				}
				}
			}
		}

		/// <summary>
		/// Promotes LEFT_SEMI to INNER only when both tables have exactly one key column and c1 and
		/// c2 are those keys by case-insensitive name. Then each outer row matches at most one
		/// inner row, so an inner join yields the same rows. Null metadata, missing or composite
		/// keys, or any other join type such as LEFT_ANTI return oldJoinType unchanged.
		/// </summary>
		private JoinType ResolveKeyJoinType(SqlTable t1, SqlGeneralColumn c1, SqlTable t2, SqlGeneralColumn c2, IDataMetadata metadata, JoinType oldJoinType) {
			if (metadata != null && oldJoinType == JoinType.LEFT_SEMI) {
				JavaArrayList<ColumnInfo> t1Keys = GetKeyColumns(metadata, null, t1.GetSchema(), t1.GetName());
				if (t1Keys != null && t1Keys.Size() == 1) {
					JavaArrayList<ColumnInfo> t2Keys = GetKeyColumns(metadata, null, t2.GetSchema(), t2.GetName());
					if (t2Keys != null && t2Keys.Size() == 1 && MelmeTro.core.Utilities.EqualIgnoreCase(c1.GetColumnName(), t1Keys.Get(0).GetColumnName()) && MelmeTro.core.Utilities.EqualIgnoreCase(c2.GetColumnName(), t2Keys.Get(0).GetColumnName())) {
						return JoinType.INNER;
					}
				}
			}
			return oldJoinType;
		}

		private JoinType ResolveJoinType(SqlExpression criteria, IDataMetadata metadata, SqlTable t1, SqlTable t2, JoinType oldJoinType) {
			if(criteria is SqlCriteria) {
				SqlCriteria c = (SqlCriteria) criteria;
				SqlGeneralColumn c1 = c.GetLeft() as SqlGeneralColumn, c2 = c.GetRight() as SqlGeneralColumn;
				if (c1 != null && c2 != null) {
					// Orders the pair so c1 belongs to t1; for sub.id = outer.id with t2 aliased
					// sub, the columns are swapped before the key check.
					if (c1.GetTable() != null && MelmeTro.core.Utilities.EqualIgnoreCase(c1.GetTable().GetAlias(), t2.GetAlias())) {
						SqlGeneralColumn c3 = c2; c2 = c1; c1 = c3;
					}
					return ResolveKeyJoinType(t1, c1, t2, c2, metadata, oldJoinType);
				}
				// A comparison that is not column to column cannot prove a one-to-one match.
				return oldJoinType;
			}
			if (criteria is SqlCondition) {
				SqlCondition c = (SqlCondition) criteria;
				ISqlCloneable left = c.GetLeft(), right = c.GetRight();
				// Under AND one INNER branch already limits each outer row to one match; under OR
				// both branches must yield INNER for the whole condition to be INNER.
				bool isAnd = c.GetLogicOp() == SqlLogicalOperator.And;
				JoinType l = ResolveJoinType((SqlExpression) left, metadata, t1, t2, oldJoinType);
				if (l == JoinType.INNER && isAnd)
					return JoinType.INNER;
				if (l != JoinType.INNER && !isAnd)
					return oldJoinType;
				JoinType r = ResolveJoinType((SqlExpression) right, metadata, t1, t2, oldJoinType);
				return r == JoinType.INNER ? JoinType.INNER : oldJoinType;
			}
			return oldJoinType;
		}

		/// <summary>
		/// Returns the key columns, or an empty list when the table has none. It returns null when
		/// reading the metadata throws, because the list is created only after that call. A failure
		/// inside the loop returns the keys found so far.
		/// </summary>
		private JavaArrayList<ColumnInfo> GetKeyColumns(IDataMetadata cols, string pCatalog, string pSchema, string pName) {
			object oResult = null;
			try {
				System.Array chCols = cols.GetTableMetadata(pCatalog, pSchema, pName);
				JavaArrayList<ColumnInfo> keys = new JavaArrayList<ColumnInfo>();
				oResult = keys;
				for (int i = 0; i < ((ColumnInfo[]) chCols).Length; i ++) {
					ColumnInfo c = ((ColumnInfo[])chCols)[i];
					if(c.GetIsKey()) keys.Add(c);
				}
			} catch (Exception) {
			}
			return (JavaArrayList<ColumnInfo>)(oResult);
		}

		/// <summary>
		/// The tables, criteria and expressions arrays are shared outputs, so a rewrite in one
		/// AND/OR branch changes the first table the next branch sees. joinType is passed by value
		/// and affects only this branch.
		/// </summary>
		private void RewriteCriteria(SqlCollection<SqlColumn> columns, SqlTable[] tables, SqlConditionNode[] criteria, JoinType joinType, SqlExpression[] expressions, IDataMetadata cols) {
			ISqlElement cond = criteria[0];
			// Handles a column compared with a subquery on the right side, when the option allows
			// it; other conditions fall through to the EXISTS, AND/OR and NOT cases.
			if ((cond is SqlConditionInSelect || cond is SqlCriteria) && ((SqlCriteria) cond).GetRight() is SqlSubQueryExpression && (joinSettings.Option == NormalizationOptions.SemiAntiJoinIN || joinSettings.Option == NormalizationOptions.CriteriaWithSubQuery)) {
				SqlTable t1 = tables[0];
				SqlCriteria c = (SqlCriteria) cond;
				SqlSubQueryExpression exp = (SqlSubQueryExpression) c.GetRight();
				SqlQueryStatement subSelect = (SqlQueryStatement) exp.GetQuery();
				// Throws when the analyzer reports a non-aggregate select column, or when the
				// subquery groups. It also throws when either side is not a source table, or when
				// either compared operand is not a plain column.
				if (SqlQueryAnalyzer.ContainsNonAggregateColumn(subSelect.GetColumns())
					|| subSelect.GetGroupBy().Size() != 0
					|| !subSelect.GetTable().IsSourceTable()
					|| !t1.IsSourceTable()
					|| !(c.GetLeft() is SqlGeneralColumn)
					|| !(subSelect.GetColumns().Get(0) is SqlGeneralColumn))
					throw ErrorMessages.CreateException(ResponseParser.DecodeStringAlternate(6, 333513044, '{'), TDS_Token.DecodeCachedString(typeof(AesDecryptor), 6, 1094184378), new object[] { ValueConverter.GetValueOr<object>(subSelect, 555, '\u021C') });
				string t2Alias = t1.GetAlias(); string subTableAlias = subSelect.GetTable().GetAlias();
				// The subquery alias is always extended; the outer alias is extended only when
				// KeysEqual reports it matching the subquery alias.
				if(SmpSessionTable.KeysEqual<string, string>(t2Alias, subTableAlias, '\u0262', 'Ȍ'))
					t2Alias = QueryPreparationStatement.ConcatenateValues<string, string>(t2Alias, ResponseParser.DecodeStringFromTable(6, 851953111, '\u009c'), 697, 687);
				subTableAlias = QueryPreparationStatement.ConcatenateValues<string, string>(subTableAlias, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '¶', 278967176), 798, 776);
				SqlTable t1_ = new SqlTable(subSelect.GetTable().GetCatalog(), subSelect.GetTable().GetSchema(), subSelect.GetTable().GetName(), subTableAlias);
				// t2_ and t1new carry the new alias in the name slot too and serve only as targets
				// for rewriting column references.
				SqlTable t2_ = new SqlTable(t1.GetCatalog(), t1.GetSchema(), t2Alias, t2Alias);
				SqlTable t1new = new SqlTable(t1_.GetCatalog(), t1.GetSchema(), subTableAlias, subTableAlias);
				// The join condition is always EQUAL between the outer column and the subquery's
				// first column, keeping the original custom operator.
				SqlCriteria join = new SqlCriteria(QueryRewriter.RewriteExpression(c.GetLeft(), c, aliasRewriter.WithTable(t2_)), ComparisonType.EQUAL, c.GetCustomOp(), QueryRewriter.RewriteExpression(subSelect.GetColumns().Get(0), null, aliasRewriter.WithTable(t1new)));
				joinType = ResolveKeyJoinType(t1, (SqlGeneralColumn) c.GetLeft(), subSelect.GetTable(), (SqlGeneralColumn) subSelect.GetColumns().Get(0), cols, joinType);
				SqlJoin sqlJoin = new SqlJoin(joinType, t1_, join);
				// The outer table is rebuilt under its new alias with the join attached, keeping
				// its nested join, query, table-valued function and cross apply.
				t1 = new SqlTable(t1.GetCatalog(), t1.GetSchema(), t1.GetName(), t2Alias, sqlJoin, t1.GetNestedJoin(), t1.GetQuery(), t1.GetTableValueFunction(), t1.GetCrossApply());
				tables[0] = t1;
				// The subquery's own WHERE takes this condition's place, now pointing at the
				// joined table's alias.
				criteria[0] = (SqlConditionNode) QueryRewriter.RewriteExpression(subSelect.GetCriteria(), null, aliasRewriter.WithTable(t1new));
				expressions[0] = subSelect.GetLimitExpr();
				expressions[1] = subSelect.GetOffsetExpr();
				for (int i = 0; i < columns.Size(); i ++) {
					// Select-list columns move to the outer table's new alias, and a column is
					// replaced only when the rewrite returned a different object.
					SqlColumn o = columns.Get(i); SqlColumn col; if(ReferenceEquals(col = (SqlColumn) QueryRewriter.RewriteExpression(o, null, aliasRewriter.WithTable(t2_)), o)) continue;
					columns.Set(i, col);
				}
			} else if (cond is SqlConditionExists && (joinSettings.Option == NormalizationOptions.SemiAntiJoinEXISTS || joinSettings.Option == NormalizationOptions.CriteriaWithSubQuery)) {
				SqlConditionExists exists = (SqlConditionExists) cond;
				SqlQueryStatement subSelect = (SqlQueryStatement) exists.GetSubQuery();
				SqlCollection<SqlTable> rightTables = new SqlCollection<SqlTable>();
				SqlTable t1 = tables[0];
				rightTables.Add(new SqlTable(t1.GetName(), t1.GetAlias()));
				rightTables.Add(new SqlTable(subSelect.GetTable().GetName(), subSelect.GetTable().GetAlias()));
				// ValidateJoinChain checks the subquery criteria against both tables' name and
				// alias pairs, and the rewrite goes ahead only when it returns true.
				bool existsRelatedColumnAtRight = QueryRewriter.ValidateJoinChain(subSelect.GetCriteria(), rightTables);
				if(!SqlQueryAnalyzer.ContainsNonAggregateColumn(subSelect.GetColumns())
					&& subSelect.GetGroupBy().Size() == 0
					&& subSelect.GetTable().IsSourceTable()
					&& existsRelatedColumnAtRight)
				{
					joinType = ResolveJoinType(subSelect.GetCriteria(), cols, t1, subSelect.GetTable(), joinType);
					t1 = QueryRewriter.AppendJoin(t1, subSelect.GetTable(), joinType, false, false, subSelect.GetCriteria());
					tables[0] = t1;
					// The EXISTS is absorbed into the join, so no condition remains for this
					// branch.
					criteria[0] = null;
				}
				else
					throw ErrorMessages.CreateException(ResponseParser.DecodeStringAlternate(4, 333513046, '\u0006'), TDS_Token.DecodeCachedString(typeof(SchemaColumnRenamer), 5, 1094184377), new object[] { ValueConverter.GetValueOr<object>(subSelect, 383, '\u0148') });
			} else if (cond is SqlCondition) {
				SqlCondition c = (SqlCondition) cond;
				ISqlCloneable left = c.GetLeft();
				SqlConditionNode[] args1 = new SqlConditionNode[] {(SqlConditionNode) left};
				ISqlCloneable right = c.GetRight();
				SqlConditionNode[] args2 = new SqlConditionNode[] {(SqlConditionNode) right};
				RewriteCriteria(columns, tables, args1, joinType, expressions, cols);
				RewriteCriteria(columns, tables, args2, joinType, expressions, cols);
				if(! ReferenceEquals(args1[0], left) || ! ReferenceEquals(args2[0], right)) {
					// A branch absorbed into a join drops out, so x AND EXISTS(...) leaves only x;
					// if both branches are null the result is null.
					if (args2[0] == null)
						criteria[0] = args1[0];
					else if (args1[0] == null)
						criteria[0] = args2[0];
					else
						criteria[0] = new SqlCondition(args1[0], c.GetLogicOp(), args2[0]);
				}
			} else if (cond is SqlConditionNot && joinType == JoinType.LEFT_SEMI) {
				ISqlCloneable subCond = ((SqlConditionNot) cond).GetCondition();
				if (subCond is SqlConditionNode) {
					SqlConditionNode[] args = new SqlConditionNode[] {(SqlConditionNode) subCond};
					RewriteCriteria(columns, tables, args, JoinType.LEFT_ANTI, expressions, cols);
					if(! ReferenceEquals(args[0], subCond))
						criteria[0] = args[0];
				}
			}
		}

		/// <summary>
		/// Runs once before the type is first used, so the resolver is registered before any
		/// normalization.
		/// </summary>
		static SemiJoinNormalizer() {
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
