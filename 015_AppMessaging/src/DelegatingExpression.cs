/*
 * Function node that wraps one inner expression and forwards resolution, alias lookup, the
 * expression check and column metadata to it. Subclasses change the inner node's values through
 * TransformValue and TransformRowValue. The inner node is the second argument of SetChildren, and
 * the first argument is ignored.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal abstract class DelegatingExpression : ScalarFunctionBase
	{
		private ExpressionBase inner;

		private ItemList<ExpressionBase> cachedChildren;

		protected DelegatingExpression(string sn, ExpressionNode expression)
			: base(sn, expression)
		{
		}

		protected ExpressionNode GetParentNode()
		{
			return inner;
		}

		public override void SetChildren(ExpressionBase bt, ExpressionBase thn)
		{
			inner = thn;
			cachedChildren = null;
		}

		public override ItemList<ExpressionBase> GetChildren()
		{
			// The one-item list is built on first use and reused until SetChildren replaces the
			// inner node; without an inner node it stays null.
			if (cachedChildren != null)
			{
				return cachedChildren;
			}
			if (inner != null)
			{
				cachedChildren = new ItemList<ExpressionBase>();
				cachedChildren.Add(inner);
			}
			return cachedChildren;
		}

		public override bool HasExpression()
		{
			return inner.HasExpression();
		}

		public override string GetTableAlias()
		{
			return ((ExpressionNode)inner).GetTableAlias();
		}

		public override void Resolve(QueryContext2 tw)
		{
			((ExpressionNode)inner).Resolve(tw);
		}

		protected override IValue EvaluateValue(IEvaluationContext el)
		{
			return TransformValue(inner.GetValueForRow(el));
		}

		public override IValue GetRowValue(IEvaluationContext ep)
		{
			return TransformRowValue(((ExpressionNode)inner).GetRowValue(ep));
		}

		protected override EvdeFen.Sql.ColumnInfo GetColumnInfo2(int rv, int dz)
		{
			if (inner != null)
			{
				return ((ExpressionNode)inner).GetColumnInfo(rv, dz);
			}
			return BuildMetaColumn(rv);
		}

		protected abstract IValue TransformValue(IValue lq);

		protected abstract IValue TransformRowValue(IValue lq);
	}
}
