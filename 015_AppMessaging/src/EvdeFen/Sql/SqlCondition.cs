namespace EvdeFen.Sql
{
	/// <summary>
	/// Two conditions joined by AND or OR.
	/// </summary>
	public class SqlCondition : SqlConditionNode
	{
		private SqlExpression _left;
		private SqlLogicalOperator _logicOp;
		private SqlExpression _right;

		public SqlCondition(SqlExpression left, SqlLogicalOperator logicOp, SqlExpression right)
		{
			_left = left;
			_logicOp = logicOp;
			_right = right;
		}

		public SqlExpression GetLeft()
		{
			return _left;
		}

		public SqlExpression GetRight()
		{
			return _right;
		}

		public SqlLogicalOperator GetLogicOp()
		{
			return _logicOp;
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
			if (_left is SqlConditionNode)
			{
				((SqlConditionNode)_left).Accept(visitor);
			}
			if (_right is SqlConditionNode)
			{
				((SqlConditionNode)_right).Accept(visitor);
			}
		}

		public override bool IsEvaluatable()
		{
			return _left != null && _right != null && _left.IsEvaluatable() && _right.IsEvaluatable();
		}

		public override SqlValue Evaluate()
		{
			bool left = _left.Evaluate().GetValueAsBool(false);
			bool right = _right.Evaluate().GetValueAsBool(false);
			return Bool(_logicOp == SqlLogicalOperator.Or ? (left || right) : (left && right));
		}

		public override object Clone()
		{
			return new SqlCondition(_left == null ? null : (SqlExpression)_left.Clone(), _logicOp,
				_right == null ? null : (SqlExpression)_right.Clone());
		}
	}
}
