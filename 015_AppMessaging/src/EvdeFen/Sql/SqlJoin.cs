namespace EvdeFen.Sql
{
	/// <summary>
	/// The join from a table to the next: its kind, the joined table (which may carry the next
	/// join) and the ON condition. HasOuter records a written OUTER, IsEach a written EACH.
	/// </summary>
	public class SqlJoin : ISqlElement, ISqlCloneable
	{
		internal static byte[] ႰႠ;

		private JoinType _joinType;
		private SqlTable _table;
		private SqlConditionNode _condition;
		private bool _each;
		private bool _outer;

		public SqlJoin(JoinType joinType, SqlTable table, SqlConditionNode condition)
			: this(joinType, table, condition, false, false)
		{
		}

		public SqlJoin(JoinType joinType, SqlTable table, SqlConditionNode condition, bool isEach, bool hasOuter)
		{
			_joinType = joinType;
			_table = table;
			_condition = condition;
			_each = isEach;
			_outer = hasOuter;
		}

		public JoinType GetJoinType()
		{
			return _joinType;
		}

		public SqlTable GetTable()
		{
			return _table;
		}

		public string GetTableName()
		{
			return _table == null ? null : _table.GetName();
		}

		public SqlConditionNode GetCondition()
		{
			return _condition;
		}

		public bool IsEach()
		{
			return _each;
		}

		public bool HasOuter()
		{
			return _outer;
		}

		/// <summary>
		/// Visits the joined table and the ON condition.
		/// </summary>
		public void Accept(ISqlQueryVisitor visitor)
		{
			if (_table != null)
			{
				_table.Accept(visitor);
			}
			if (_condition != null)
			{
				_condition.Accept(visitor);
			}
		}

		public object Clone()
		{
			return new SqlJoin(_joinType, _table == null ? null : (SqlTable)_table.Clone(),
				_condition == null ? null : (SqlConditionNode)_condition.Clone(), _each, _outer);
		}
	}
}
