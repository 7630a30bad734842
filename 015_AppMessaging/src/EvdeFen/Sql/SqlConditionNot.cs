namespace EvdeFen.Sql
{
	public partial class SqlConditionNot : SqlConditionNode
	{
		private SqlExpression _condition;

		public SqlConditionNot(SqlExpression condition)
		{
			_condition = condition;
		}

		public SqlExpression GetCondition()
		{
			return _condition;
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
			if (_condition is SqlConditionNode)
			{
				((SqlConditionNode)_condition).Accept(visitor);
			}
		}

		public override bool IsEvaluatable()
		{
			return _condition != null && _condition.IsEvaluatable();
		}

		public override SqlValue Evaluate()
		{
			return Bool(!_condition.Evaluate().GetValueAsBool(false));
		}

		public override object Clone()
		{
			return new SqlConditionNot(_condition == null ? null : (SqlExpression)_condition.Clone());
		}
	}
}
