/*
 * Holds a parsed interval literal: a sign flag, the interval value, a start field and an optional
 * end field. It never reports itself evaluatable, and Evaluate returns the null value, so
 * consumers read the parts through the getters.
 */
namespace EvdeFen.Sql
{
    public sealed class SqlIntervalExpression : SqlExpression
    {
		private readonly bool _sign;

		private readonly SqlIntervalField _startField;

		private readonly SqlIntervalField _endField;

		private readonly SqlValue _iv_str;

		public SqlIntervalExpression(bool sign, SqlValue iv_value, SqlIntervalField start, SqlIntervalField end)
		{
			_sign = sign;
			_iv_str = iv_value;
			_startField = start;
			_endField = end;
		}

		public override bool IsEvaluatable()
		{
			return false;
		}

		public override SqlValue Evaluate()
		{
			return SqlValue.GetNullValueInstance();
		}

		public override object Clone()
		{
			// Deep-clones the value and the fields; the end field may be absent and then stays
			// null in the clone.
			return new SqlIntervalExpression(_sign, (SqlValue)_iv_str.Clone(), (SqlIntervalField)_startField.Clone(), (_endField != null) ? ((SqlIntervalField)_endField.Clone()) : null);
		}

		protected override void Copy(SqlExpression obj)
		{
		}

		public bool GetSign()
		{
			return _sign;
		}

		public SqlIntervalField GetEndField()
		{
			return _endField;
		}

		public SqlIntervalField GetStartField()
		{
			return _startField;
		}

		public SqlValue GetIvValue()
		{
			return _iv_str;
		}
    }
}
