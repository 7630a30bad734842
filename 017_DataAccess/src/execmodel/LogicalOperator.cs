using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace execmodel
{
	/// <summary>
	/// A condition of two operands (the left one is GetLeft, the right one GetRight) over the SQL node it
	/// wraps: Exec combines the operands' values with CalcFunction, Finalize their final values with
	/// CalcFinalizeFunction. LogicOp is the node's AND/OR, Having whether it was built for HAVING. A
	/// condition is HAVING or join criteria when the condition it belongs to is.
	/// </summary>
	public abstract class LogicalOperator : BaseOperator, IConditionOperator
	{
		private readonly SqlConditionNode node;

		private BaseOperator left;

		private BaseOperator right;

		protected internal SqlLogicalOperator LogicOp;

		protected internal bool Having;

		protected LogicalOperator(string name, IOperator parent, SqlConditionNode node) : base(name, parent)
		{
			this.node = node;
			AddSqlElement(node);
		}

		public SqlConditionNode GetSqlConditionNode()
		{
			return node;
		}

		public virtual SqlJoin GetSqlJoin()
		{
			return null;
		}

		public void SetLeft(IOperand operand)
		{
			left = (BaseOperator)operand;
		}

		public void SetRight(IOperand operand)
		{
			right = (BaseOperator)operand;
		}

		public BaseOperator GetLeft()
		{
			return left;
		}

		public BaseOperator GetRight()
		{
			return right;
		}

		public override JavaArrayList<IOperand> Children()
		{
			JavaArrayList<IOperand> children = new JavaArrayList<IOperand>();
			if (left != null)
			{
				children.Add((IOperand)left);
			}
			if (right != null)
			{
				children.Add((IOperand)right);
			}
			return children;
		}

		public override void ReplaceChild(IOperand oldChild, IOperand newChild)
		{
			if (ReferenceEquals(left, oldChild))
			{
				left = (BaseOperator)newChild;
			}
			if (ReferenceEquals(right, oldChild))
			{
				right = (BaseOperator)newChild;
			}
		}

		protected abstract IValue CalcFunction(IValue leftArg, IValue rightArg);

		protected abstract IValue CalcFinalizeFunction(IValue leftArg, IValue rightArg);

		protected override IValue OnExec(IRow row)
		{
			return CalcFunction(left.Exec(row), right.Exec(row));
		}

		public override IValue Finalize(IRow row)
		{
			IValue forced = GetForcedServerResult();
			return forced ?? CalcFinalizeFunction(left.Finalize(row), right.Finalize(row));
		}

		public virtual bool IsHavingCriteria()
		{
			return Parent() is LogicalOperator && ((LogicalOperator)Parent()).IsHavingCriteria();
		}

		public virtual bool IsCriteria()
		{
			return false;
		}

		public virtual bool IsJoinCriteria()
		{
			return Parent() is LogicalOperator && ((LogicalOperator)Parent()).IsJoinCriteria();
		}

		public bool IsPseudoSrc()
		{
			return false;
		}

		public bool IsServerFunc()
		{
			return false;
		}
	}
}
