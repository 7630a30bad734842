/*
 * A logical AND or OR node in a query operator tree wraps a SQL condition, can be tied to a join
 * and can be flagged as HAVING criteria. Prepare folds constant results: if both children have
 * forced server results that are values, they are combined through CalcFunction. Otherwise the
 * first non-null side can short-circuit the node. CalcFunction combines values through
 * BooleanValue helpers, and the finalize step reuses it.
 */
using System.Diagnostics;

using EvdeFen.Sql;

namespace execmodel
{
	public class ConditionalExecutor : LogicalOperator, IOperator, IProjectedSqlCollection
	{
		private sealed class JoinHolder
		{
			internal SqlJoin Join;
		}

		/// <summary>
		/// A null Join marks the node as not tied to a join, which IsJoinCriteria and
		/// TargetRecordset both check.
		/// </summary>
		private JoinHolder joinHolder = new JoinHolder();

		static ConditionalExecutor()
		{
			global::DataAccess.QueryNormalizer2.RegisterResourceResolver();
		}

		public ConditionalExecutor(SqlCondition wrappedNode, IOperator parentOperator, SqlJoin join, bool having): base(global::DataAccess.ResponseParser.DecodeStringFromTable(6, 851938955, '±'), parentOperator, wrappedNode)
		{
			this.LogicOp = wrappedNode.GetLogicOp();
			this.joinHolder.Join = join as SqlJoin;
			base.Having = having;
		}

		public override SqlJoin GetSqlJoin()
		{
			return this.joinHolder.Join as SqlJoin;
		}

		public SqlLogicalOperator GetLogicalOperator()
		{
			return this.LogicOp;
		}

		public override void Prepare(ICompilationResult queryCompilationResult)
		{
			base.Prepare(queryCompilationResult);
			var leftResult = this.GetLeft().GetForcedServerResult();
			var rightResult = this.GetRight().GetForcedServerResult();
			// With neither side forced, nothing can be folded at prepare time.
			if (leftResult == null && rightResult == null)
			{
				return;
			}

			if (leftResult is IValue && rightResult is IValue)
			{
				this.SetForcedServerResult(this.CalcFunction((IValue)leftResult, (IValue)rightResult));
				return;
			}

			// The left result is used when it is non-null. Example: for AND with the left side
			// forced to False, the node becomes False whatever the right side is.
			var forcedValue = leftResult != null ? leftResult as IValue : (IValue)rightResult;
			if (this.GetLogicalOperator() == SqlLogicalOperator.And)
			{
				if (forcedValue == BooleanValue.FalseValue)
				{
					this.SetForcedServerResult(forcedValue);
				}
			}
			else if (this.GetLogicalOperator() == SqlLogicalOperator.Or)
			{
				if (forcedValue == BooleanValue.TrueValue)
				{
					this.SetForcedServerResult(forcedValue);
				}
			}
		}

		protected override IValue CalcFunction(IValue leftArg, IValue rightArg)
		{
			object result;
			if (this.GetLogicalOperator() == SqlLogicalOperator.And)
			{
				result = BooleanValue.AndCompare(leftArg, rightArg);
			}
			else if (this.GetLogicalOperator() == SqlLogicalOperator.Or)
			{
				result = BooleanValue.OrCompare(leftArg, rightArg);
			}
			else
			{
				// Any operator other than And or Or trips the assertion in debug builds and yields
				// NullBoolean.
				System.Diagnostics.Debug.Assert(false, MelmeTro.core.ConnectionOption.DecodeString(11, 1116040430, 0) + this.LogicOp);
				result = BooleanValue.NullBoolean;
			}

			return result as IValue;
		}

		protected override IValue CalcFinalizeFunction(IValue leftArg, IValue rightArg)
		{
			return this.CalcFunction(leftArg, rightArg) as IValue;
		}

		public override bool IsHavingCriteria()
		{
			// Counts as HAVING if the base says so or if the constructor flag was set.
			return base.IsHavingCriteria() ? true : base.Having;
		}

		public override bool IsCriteria()
		{
			return true;
		}

		public override bool IsJoinCriteria()
		{
			return this.joinHolder.Join != null ? true : base.IsJoinCriteria();
		}

		public override string TargetRecordset()
		{
			// Gives the join table's alias, or null when there is no join or it has no table.
			return this.joinHolder.Join != null ? this.joinHolder.Join.GetTable() != null ? this.joinHolder.Join.GetTable().GetAlias() : null : null;
		}
	}
}
