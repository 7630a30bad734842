/*
 * Rewrites a parsed SQL query that uses CROSS APPLY so that the cross-applied function becomes
 * extra columns in the select list. RewriteQueryForCrossApply clones the query and runs
 * CrossApplyPushdownModifier over the clone. The modifier removes the cross apply from the table,
 * drops select columns that the cross apply declares, and prunes conditions that use them. The
 * rewriter then reads the cross-apply chain from the untouched original and appends one aliased
 * column per link, built from each function's first parameter. The parameter helpers assume the
 * table-valued function is a SqlFormulaColumn and read its positional arguments.
 */
namespace DataAccess {
    internal sealed class CrossApplyRewriter {
        /// <summary>
        /// Returns the function's first argument, or null when the function has no arguments.
        /// </summary>
        public static EvdeFen.Sql.SqlExpression GetFirstParameter(EvdeFen.Sql.SqlCrossApply crossApply) {
            object temp = GetParameterExpression(crossApply, 0);
            return temp as EvdeFen.Sql.SqlExpression;
        }

        /// <summary>
        /// Returns null when the function has fewer than two arguments. It throws when the second
        /// argument can't be evaluated to a constant. Otherwise it evaluates the argument and
        /// converts the resulting SqlValue to a string.
        /// </summary>
        public static string EvaluateSecondParameterAsString(EvdeFen.Sql.SqlCrossApply crossApply) {
            object temp = GetParameterExpression(crossApply, 1);
            if (temp as EvdeFen.Sql.SqlExpression == null) {
                return null;
            }
            if (!(temp as EvdeFen.Sql.SqlExpression).IsEvaluatable()) {
                throw ErrorMessages.CreateException(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 7, 675258097), MelmeTro.Formatters.toitalic.Ⴃ(991555625, 'n', 4), new object[] { ReturnValueCommand.DecodeTableEntry(1079450027, 4, 4, 4L), GetFunctionFullName(crossApply) });
            }
            EvdeFen.Sql.SqlValue evaluatedResult = (temp as EvdeFen.Sql.SqlExpression).Evaluate() as EvdeFen.Sql.SqlValue;
            return evaluatedResult.GetValueAsString(ResponseParser.DecodeStringAlternate(2, 333513040, 'È'));
        }

        /// <summary>
        /// Works like the string variant for the third argument, but returns 0 when the argument is
        /// absent. For example, a two-argument function gives Size() 2, which is not greater than
        /// 2, so the result is 0.
        /// </summary>
        public static int EvaluateThirdParameterAsInt(EvdeFen.Sql.SqlCrossApply crossApply) {
            object temp = GetParameterExpression(crossApply, 2);
            if (temp as EvdeFen.Sql.SqlExpression == null) {
                return 0;
            }
            if (!(temp as EvdeFen.Sql.SqlExpression).IsEvaluatable()) {
                throw ErrorMessages.CreateException(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 4, 675258098), MelmeTro.Formatters.toitalic.Ⴃ(991555624, 'Ì', 5), new object[] { StringResolver.DecodeString(8L, null, 994153216, 3), GetFunctionFullName(crossApply) });
            }
            EvdeFen.Sql.SqlValue evaluatedResult = (temp as EvdeFen.Sql.SqlExpression).Evaluate() as EvdeFen.Sql.SqlValue;
            return evaluatedResult.GetValueAsInt(0);
        }

        public static EvdeFen.Sql.SqlExpression GetParameterExpression(EvdeFen.Sql.SqlCrossApply crossApply, int index) {
            // The bounds check turns an out-of-range index into null rather than an error. The
            // cast requires the table-valued function to be a SqlFormulaColumn.
            object variableValue = ((EvdeFen.Sql.SqlFormulaColumn)crossApply.GetTableValuedFunction()).GetParameters().Size() > index ? ((EvdeFen.Sql.SqlFormulaColumn)crossApply.GetTableValuedFunction()).GetParameters().Get(index) : null;
            return (EvdeFen.Sql.SqlExpression)variableValue;
        }

        public static string GetFunctionFullName(EvdeFen.Sql.SqlCrossApply crossApply) {
            return ((EvdeFen.Sql.SqlFormulaColumn)crossApply.GetTableValuedFunction()).GetFullName();
        }

        /// <summary>
        /// columnCount must have at least one element. Element 0 receives the number of select
        /// columns left after pruning, so it excludes the columns appended afterwards.
        /// </summary>
        public static EvdeFen.Sql.SQLQuery RewriteQueryForCrossApply(EvdeFen.Sql.SQLQuery query, int[] columnCount) {
            // The clone is what gets modified, so the caller's query keeps its cross apply.
            // AppendCrossApplyColumns depends on this, because it reads the chain from the
            // original.
            EvdeFen.Sql.SqlParser parser = (EvdeFen.Sql.SqlParser) query.GetQuery().Clone();
            (new CrossApplyRewriter.CrossApplyPushdownModifier()).Modify(parser);
            // This count must be taken before the append step, which adds the cross-apply columns
            // to the same collection.
            columnCount[0] = parser.GetSelect().GetColumns().Size();
            parser = AppendCrossApplyColumns(query.GetQuery(), parser);
            // The result keeps the source query's command type, batch id and settings.
            EvdeFen.Sql.SQLQuery result = new EvdeFen.Sql.SQLQuery(parser, query.GetCommandType(), (string) null, query.GetBatchId());
            result.SetSettings(query.GetSettings());
            return result;
        }

        private static EvdeFen.Sql.SqlParser AppendCrossApplyColumns(EvdeFen.Sql.SqlParser original, EvdeFen.Sql.SqlParser modified) {
            int index = default;
            EvdeFen.Sql.SqlStatement newStatement = modified.GetSelect();
            // The chain is read from the original because the modifier has already removed it from
            // the modified statement's table.
            object newQueryColumns = original.GetSelect().GetTable().GetCrossApply();
            object columns = ((EvdeFen.Sql.SqlQueryStatement) newStatement).GetColumns();
            // Each link of the chain adds one column. Two chained cross applies give aliases built
            // from index 0 and index 1.
            for (index = 0; newQueryColumns != null; index++) {
                EvdeFen.Sql.ISqlCloneable newColExpression = GetFirstParameter(newQueryColumns as EvdeFen.Sql.SqlCrossApply);
                // A cross-applied function with no first argument has nothing to project, so it is
                // rejected.
                if (newColExpression as EvdeFen.Sql.SqlExpression == null) {
                    throw ErrorMessages.CreateException(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 3, 675258101), MelmeTro.Formatters.toitalic.Ⴃ(991555707, '[', 1), new object[0]);
                }
                // The alias joins a fixed prefix with the link's position in the chain.
                object newCol = CreateAliasedColumn(newColExpression as EvdeFen.Sql.SqlExpression, MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(ResponseParser.DecodeStringFromTable(5, 851961148, '\u0089'), index, '̓', 833));
                ((object) columns as EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>).Add(newCol as EvdeFen.Sql.SqlColumn);
                newQueryColumns = ((EvdeFen.Sql.SqlCrossApply) newQueryColumns).GetCrossApply();
            }
            ((object) newStatement as EvdeFen.Sql.SqlQueryStatement).SetColumns(columns as EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>);
            // The result is a new parser around the modified statement, which now holds the
            // extended column list.
            object newQuery = new EvdeFen.Sql.SqlParser(newStatement as EvdeFen.Sql.SqlStatement);
            return newQuery as EvdeFen.Sql.SqlParser;
        }

        /// <summary>
        /// Rebuilds an expression as a select column that carries the given alias. The column kinds
        /// are tested before the bare expression kinds, so a column is rebuilt from its own parts.
        /// Any other expression kind throws.
        /// </summary>
        private static EvdeFen.Sql.SqlColumn CreateAliasedColumn(EvdeFen.Sql.SqlExpression expression, string alias) {
            EvdeFen.Sql.SqlColumn newColumn;
            if (expression is EvdeFen.Sql.SqlGeneralColumn) {
                EvdeFen.Sql.SqlGeneralColumn colRef = (EvdeFen.Sql.SqlGeneralColumn) expression;
                newColumn = new EvdeFen.Sql.SqlGeneralColumn(colRef.GetTable(), colRef.GetColumnName(), alias);
            }
            else if (expression is EvdeFen.Sql.SqlConstantColumn) {
                EvdeFen.Sql.SqlConstantColumn colRef = (EvdeFen.Sql.SqlConstantColumn) expression;
                newColumn = new EvdeFen.Sql.SqlConstantColumn(alias, (EvdeFen.Sql.SqlValueExpression) colRef.GetExpr());
            }
            else if (expression is EvdeFen.Sql.SqlFormulaColumn) {
                EvdeFen.Sql.SqlFormulaColumn colRef = (EvdeFen.Sql.SqlFormulaColumn) expression;
                newColumn = new EvdeFen.Sql.SqlFormulaColumn(colRef.GetColumnName(), alias, colRef.GetParameters(), ((EvdeFen.Sql.SqlFormulaColumn) colRef).GetOverClause());
            }
            else if (expression is EvdeFen.Sql.SqlOperationColumn) {
                EvdeFen.Sql.SqlOperationColumn colRef = (EvdeFen.Sql.SqlOperationColumn) expression;
                newColumn = new EvdeFen.Sql.SqlOperationColumn(alias, (EvdeFen.Sql.SqlOperationExpression) colRef.GetExpr());
            } else if (expression is EvdeFen.Sql.SqlOperationExpression) {
                // A bare operation expression is wrapped directly.
                newColumn = new EvdeFen.Sql.SqlOperationColumn(alias, (object) expression as EvdeFen.Sql.SqlOperationExpression);
            } else if (expression is EvdeFen.Sql.SqlValueExpression) {
                EvdeFen.Sql.SqlValueExpression colRef = (EvdeFen.Sql.SqlValueExpression) expression;
                // A bare value expression becomes a constant column.
                newColumn = new EvdeFen.Sql.SqlConstantColumn(alias, (object) colRef as EvdeFen.Sql.SqlValueExpression);
            } else if (expression is EvdeFen.Sql.SqlSubQueryExpression) {
                EvdeFen.Sql.SqlSubQueryExpression subqueryRef = (EvdeFen.Sql.SqlSubQueryExpression) expression;
                newColumn = new EvdeFen.Sql.SqlSubQueryColumn(alias, (EvdeFen.Sql.SqlSubQueryExpression) subqueryRef);
            } else {
                throw new System.Exception(DaemonDataSourceFactory.ResolveName('\u001F', 1, 1485135789, typeof(AttributeCollector)));
            }
            return (EvdeFen.Sql.SqlColumn) newColumn;
        }

        static CrossApplyRewriter()
		{
			// Runs once, before the class is first used.
			QueryNormalizer2.RegisterResourceResolver();
		}

        internal static void DockControl<T0>(T0 control, System.Windows.Forms.DockStyle dock, short key1, short key2) where T0: System.Windows.Forms.Control
		{
			control.Dock = dock;
		}

		/// <summary>
		/// Strips the cross apply from a statement. Any SqlColumn the cross apply declares is
		/// visited as null, and that null spreads upward so that enclosing conditions can be
		/// pruned.
		/// </summary>
		private sealed class CrossApplyPushdownModifier: EvdeFen.Sql.SqlModifier
		{
			/// <summary>
			/// Holds the cross apply most recently removed from a table. GetCurrentCrossApply falls
			/// back to it.
			/// </summary>
			private EvdeFen.Sql.SqlCrossApply crossApply;

			protected override EvdeFen.Sql.SqlTable Visit(EvdeFen.Sql.SqlTable table)
			{
				if(table.HasCrossApply())
				{
					crossApply = table.GetCrossApply();
					// The copy keeps every table part except the cross apply, which is passed as
					// null.
					return new EvdeFen.Sql.SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias(), table.GetJoin(), table.GetNestedJoin(), table.GetQuery(), table.GetTableValueFunction(), null);
				}
				return table;
			}

			/// <summary>
			/// A null result means the whole condition is dropped. When the operands are unchanged,
			/// the original node goes through the base visit; otherwise the node is rebuilt from
			/// the visited operands.
			/// </summary>
			protected override EvdeFen.Sql.SqlConditionNode Visit(EvdeFen.Sql.SqlConditionNode condition)
			{
				EvdeFen.Sql.SqlConditionNode result;
				if(condition is EvdeFen.Sql.SqlCondition)
				{
					result = this.PruneCondition((EvdeFen.Sql.SqlCondition) condition);
				}
				else if(condition is EvdeFen.Sql.SqlConditionInSelect)
				{
					EvdeFen.Sql.SqlConditionInSelect conditionRef = (EvdeFen.Sql.SqlConditionInSelect) condition;
					// A null left operand means it referred to a cross-apply column, so the IN/ALL
					// subquery condition can't be kept.
					object left = (Visit(conditionRef.GetLeft()));
					if(left != null)
					{
						if(left == conditionRef.GetLeft())
						{
							result = base.Visit(condition);
						}
						else
						{
							result = new EvdeFen.Sql.SqlConditionInSelect((EvdeFen.Sql.SqlExpression) left, conditionRef.GetRightQuery(), conditionRef.IsAll(), conditionRef.GetOperator());
						}
					}
					else
					{
						result = null;
					}
				}
				else if (condition is EvdeFen.Sql.SqlCriteria)
				{
					EvdeFen.Sql.SqlCriteria criteriaClone = (EvdeFen.Sql.SqlCriteria) condition;
					EvdeFen.Sql.ISqlCloneable left = (Visit(criteriaClone.GetLeft()));
					// When a right operand exists, the condition is dropped if either operand was
					// pruned. The escape is visited as well but does not decide the drop.
					if(criteriaClone.GetRight() != null)
					{
						EvdeFen.Sql.ISqlCloneable right = (Visit(criteriaClone.GetRight()));
						EvdeFen.Sql.ISqlCloneable escape = (Visit(criteriaClone.GetEscape()));
						if(!(left is EvdeFen.Sql.SqlExpression) || right as EvdeFen.Sql.SqlExpression == null)
						{
							result = null;
						}
						else if((EvdeFen.Sql.SqlExpression) left == criteriaClone.GetLeft() && (EvdeFen.Sql.SqlExpression) right == criteriaClone.GetRight() && (EvdeFen.Sql.SqlExpression) escape == criteriaClone.GetEscape())
						{
							result = base.Visit(condition);
						}
						else
						{
							result = new EvdeFen.Sql.SqlCriteria((EvdeFen.Sql.SqlExpression) left, criteriaClone.GetOperator(), criteriaClone.GetCustomOp(), right as EvdeFen.Sql.SqlExpression, escape as EvdeFen.Sql.SqlExpression);
						}
					}
					else if(left as EvdeFen.Sql.SqlExpression == null)
					{
						result = null;
					}
					else if( (EvdeFen.Sql.SqlExpression) left == criteriaClone.GetLeft())
					{
						result = base.Visit(condition);
					}
					else
					{
						result = new EvdeFen.Sql.SqlCriteria((EvdeFen.Sql.SqlExpression) left, criteriaClone.GetOperator(), criteriaClone.GetCustomOp(), null, criteriaClone.GetEscape());
					}
				}
				else
				{
					result = base.Visit(condition);
				}
				return result;
			}

			/// <summary>
			/// Under AND, a pruned side is removed and the other side is kept. For example, "a = 1
			/// AND x.c = 2" becomes "a = 1" when x.c belongs to the cross apply. Under any other
			/// operator, a pruned side drops the whole condition, because keeping one branch of an
			/// OR would narrow the filter. If both sides are pruned under AND, the result is null.
			/// </summary>
			private EvdeFen.Sql.SqlConditionNode PruneCondition(EvdeFen.Sql.SqlCondition condition)
			{
				EvdeFen.Sql.ISqlCloneable left = Visit(condition.GetLeft());
				EvdeFen.Sql.ISqlCloneable right = Visit(condition.GetRight());
				object newExp;
				if(left as EvdeFen.Sql.SqlExpression != null && right as EvdeFen.Sql.SqlExpression != null)
				{
					if( (EvdeFen.Sql.SqlExpression) left == condition.GetLeft() && (EvdeFen.Sql.SqlExpression) right == condition.GetRight())
					{
						newExp = condition;
					}
					else
					{
						newExp = new EvdeFen.Sql.SqlCondition((EvdeFen.Sql.SqlExpression) left, condition.GetLogicOp(), right as EvdeFen.Sql.SqlExpression);
					}
				}
				else if(condition.GetLogicOp() == EvdeFen.Sql.SqlLogicalOperator.And)
				{
					if(left as EvdeFen.Sql.SqlExpression != null)
					{
						newExp = left as EvdeFen.Sql.SqlConditionNode;
					}
					else
					{
						newExp = right as EvdeFen.Sql.SqlConditionNode;
					}
				}
				else
				{
					newExp = null;
				}
				return newExp as EvdeFen.Sql.SqlConditionNode;
			}

			protected override EvdeFen.Sql.SqlColumn Visit(EvdeFen.Sql.SqlColumn column)
			{
				// Returning null is the signal that removes the column from the select list and
				// marks enclosing conditions for pruning.
				return this.IsCrossApplyColumn(column) ? null : column;
			}

			private bool IsCrossApplyColumn(EvdeFen.Sql.SqlColumn column)
			{
				// Only plain column references are checked, and only when a cross apply is known.
				return !(column as EvdeFen.Sql.SqlGeneralColumn == null) && !(this.GetCurrentCrossApply() as EvdeFen.Sql.SqlCrossApply == null) && ((EvdeFen.Sql.SqlCrossApply) this.GetCurrentCrossApply()).DeclaresColumn(column, true) == true;
			}

			private EvdeFen.Sql.SqlCrossApply GetCurrentCrossApply()
			{
				EvdeFen.Sql.SqlCrossApply result;
				// The statement's own cross apply is preferred. Once the table has been stripped,
				// the cross apply saved by Visit(SqlTable) is used instead.
				EvdeFen.Sql.SqlCrossApply statementCrossApply = _statement.GetTable().GetCrossApply();
				if(statementCrossApply == null)
				{
					result = crossApply;
				}
				else
				{
					result = statementCrossApply;
				}
				return result;
			}

			static CrossApplyPushdownModifier()
		{
			// Runs once, before the nested class is first used.
			QueryNormalizer2.RegisterResourceResolver();
		}
		}
    }
}
