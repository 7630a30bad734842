namespace EvdeFen.Sql
{
	/// <summary>
	/// A binary arithmetic or concatenation: left operator right.
	/// </summary>
	public class SqlOperationExpression : SqlExpression
	{
		private SqlOperationType _operator;
		private SqlExpression _left;
		private SqlExpression _right;

		public SqlOperationExpression(SqlOperationType op, SqlExpression left, SqlExpression right)
		{
			_operator = op;
			_left = left;
			_right = right;
		}

		public SqlOperationType GetOperator()
		{
			return _operator;
		}

		public SqlExpression GetLeft()
		{
			return _left;
		}

		public SqlExpression GetRight()
		{
			return _right;
		}

		public string GetOperatorAsString()
		{
			return OperatorToString(_operator);
		}

		public static string OperatorToString(SqlOperationType op)
		{
			switch (op)
			{
				case SqlOperationType.CONCAT:
					return "||";
				case SqlOperationType.PLUS:
					return "+";
				case SqlOperationType.MINUS:
					return "-";
				case SqlOperationType.MULTIPLY:
					return "*";
				case SqlOperationType.DIVIDE:
					return "/";
				default:
					return "%";
			}
		}

		public override bool IsEvaluatable()
		{
			return _left != null && _right != null && _left.IsEvaluatable() && _right.IsEvaluatable();
		}

		/// <summary>
		/// Folds constant operands: numbers by arithmetic, CONCAT (and + on two strings) by joining
		/// text. A NULL operand gives NULL.
		/// </summary>
		public override SqlValue Evaluate()
		{
			SqlValue left = _left.Evaluate();
			SqlValue right = _right.Evaluate();
			if (left.GetValueType() == SqlValueType.NULL || right.GetValueType() == SqlValueType.NULL)
			{
				return SqlValue.GetNullValueInstance();
			}
			// '+' joins two strings, and adds otherwise when both read as numbers.
			object l = left.GetValueAsNumber(null);
			object r = right.GetValueAsNumber(null);
			bool text = left.GetValueType() == SqlValueType.STRING && right.GetValueType() == SqlValueType.STRING;
			if (_operator == SqlOperationType.CONCAT || ((text || l == null || r == null) && _operator == SqlOperationType.PLUS))
			{
				return new SqlValue(SqlValueType.STRING, left.GetValueAsString() + right.GetValueAsString());
			}
			if (l == null || r == null)
			{
				return SqlValue.GetNullValueInstance();
			}
			if (l is long && r is long && _operator != SqlOperationType.DIVIDE)
			{
				long a = (long)l;
				long b = (long)r;
				switch (_operator)
				{
					case SqlOperationType.PLUS:
						return Number(a + b);
					case SqlOperationType.MINUS:
						return Number(a - b);
					case SqlOperationType.MULTIPLY:
						return Number(a * b);
					default:
						return b == 0 ? SqlValue.GetNullValueInstance() : Number(a % b);
				}
			}
			decimal x = System.Convert.ToDecimal(l, System.Globalization.CultureInfo.InvariantCulture);
			decimal y = System.Convert.ToDecimal(r, System.Globalization.CultureInfo.InvariantCulture);
			switch (_operator)
			{
				case SqlOperationType.PLUS:
					return Number(x + y);
				case SqlOperationType.MINUS:
					return Number(x - y);
				case SqlOperationType.MULTIPLY:
					return Number(x * y);
				case SqlOperationType.DIVIDE:
					return y == 0 ? SqlValue.GetNullValueInstance() : Number(x / y);
				default:
					return y == 0 ? SqlValue.GetNullValueInstance() : Number(x % y);
			}
		}

		private static SqlValue Number(object value)
		{
			// The number itself is the original value, which EXPR hands on to aggregates.
			return new SqlValue(value is long ? 12 : 7, value);
		}

		public override object Clone()
		{
			return new SqlOperationExpression(_operator,
				_left == null ? null : (SqlExpression)_left.Clone(),
				_right == null ? null : (SqlExpression)_right.Clone());
		}

		protected override void Copy(SqlExpression obj)
		{
			SqlOperationExpression other = (SqlOperationExpression)obj;
			_operator = other._operator;
			_left = other._left;
			_right = other._right;
		}

		public override string ToString()
		{
			return SqlBuilder.CreateBuilder().BuildExpr(this);
		}
	}
}
