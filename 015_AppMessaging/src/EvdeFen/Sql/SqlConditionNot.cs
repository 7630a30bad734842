namespace EvdeFen.Sql
{
	public class SqlConditionNot : SqlConditionNode
	{
		private SqlConditionNode _condition;

		public SqlConditionNot(SqlConditionNode condition)
		{
			_condition = condition;
		}

		public SqlConditionNode GetCondition()
		{
			return _condition;
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
			if (_condition != null)
			{
				_condition.Accept(visitor);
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
			return new SqlConditionNot(_condition == null ? null : (SqlConditionNode)_condition.Clone());
		}
	}
}
