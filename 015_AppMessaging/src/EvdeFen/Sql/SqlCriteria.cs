using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace EvdeFen.Sql
{
	/// <summary>
	/// A comparison: left operator right. LIKE may carry an escape character; CUSTOM keeps the
	/// dialect's operator text in the custom operator.
	/// </summary>
	public partial class SqlCriteria : SqlConditionNode
	{
		private SqlExpression _left;
		private ComparisonType _operator;
		private string _customOp;
		private SqlExpression _right;
		private SqlExpression _escape;

		public SqlCriteria(SqlExpression left, ComparisonType op, SqlExpression right)
			: this(left, op, null, right, null)
		{
		}

		/// <summary>
		/// A criteria with the dialect's own operator (CUSTOM).
		/// </summary>
		public SqlCriteria(SqlExpression left, string customOp, SqlExpression right)
			: this(left, ComparisonType.CUSTOM, customOp, right, null)
		{
		}

		public SqlCriteria(SqlExpression left, ComparisonType op, string customOp, SqlExpression right)
			: this(left, op, customOp, right, null)
		{
		}

		public SqlCriteria(SqlExpression left, ComparisonType op, string customOp, SqlExpression right, SqlExpression escape)
		{
			_left = left;
			_operator = op;
			_customOp = customOp;
			_right = right;
			_escape = escape;
		}

		public SqlExpression GetLeft()
		{
			return _left;
		}

		public SqlExpression GetRight()
		{
			return _right;
		}

		public ComparisonType GetOperator()
		{
			return _operator;
		}

		public string GetCustomOp()
		{
			return _customOp;
		}

		/// <summary>
		/// The ESCAPE expression of a LIKE, or null.
		/// </summary>
		public SqlExpression GetEscape()
		{
			return _escape;
		}

		public bool IsLeftParameter()
		{
			return _left is SqlValueExpression && ((SqlValueExpression)_left).IsParameter();
		}

		public bool IsRightParameter()
		{
			return _right is SqlValueExpression && ((SqlValueExpression)_right).IsParameter();
		}

		/// <summary>
		/// The column name on the left side, or null when the left side is not a column.
		/// </summary>
		public string GetResolvedLeftName()
		{
			return _left is SqlColumn ? ((SqlColumn)_left).GetColumnName() : null;
		}

		public string GetResolvedRightName()
		{
			return _right is SqlColumn ? ((SqlColumn)_right).GetColumnName() : null;
		}

		public string GetOperatorAsString()
		{
			return OperatorToString(_operator, _customOp);
		}

		public static string OperatorToString(ComparisonType op, string customOp)
		{
			switch (op)
			{
				case ComparisonType.EQUAL:
					return "=";
				case ComparisonType.BIGGER_EQUAL:
					return ">=";
				case ComparisonType.BIGGER:
					return ">";
				case ComparisonType.SMALLER_EQUAL:
					return "<=";
				case ComparisonType.SMALLER:
					return "<";
				case ComparisonType.NOT_EQUAL:
					return "<>";
				case ComparisonType.IS_NOT:
					return "IS NOT";
				case ComparisonType.IS:
					return "IS";
				case ComparisonType.LIKE:
					return "LIKE";
				case ComparisonType.ILIKE:
					return "ILIKE";
				case ComparisonType.IN:
					return "IN";
				case ComparisonType.NOT_IN:
					return "NOT IN";
				case ComparisonType.CONTAINS:
					return "CONTAINS";
				case ComparisonType.CUSTOM:
					return customOp;
				default:
					return "";
			}
		}

		public override bool IsEvaluatable()
		{
			if (_operator == ComparisonType.FALSE)
			{
				return true;
			}
			if (_operator == ComparisonType.CUSTOM || _operator == ComparisonType.CONTAINS || _operator == ComparisonType.IN || _operator == ComparisonType.NOT_IN)
			{
				return false;
			}
			return _left != null && _right != null && _left.IsEvaluatable() && _right.IsEvaluatable();
		}

		/// <summary>
		/// Compares two constant sides: numbers numerically, anything else as text (ignoring case).
		/// A comparison with NULL is false except for IS and IS NOT.
		/// </summary>
		public override SqlValue Evaluate()
		{
			if (_operator == ComparisonType.FALSE)
			{
				return Bool(false);
			}
			SqlValue left = _left.Evaluate();
			SqlValue right = _right.Evaluate();
			bool leftNull = left.GetValueType() == SqlValueType.NULL;
			bool rightNull = right.GetValueType() == SqlValueType.NULL;
			if (_operator == ComparisonType.IS || _operator == ComparisonType.IS_NOT)
			{
				bool same = (leftNull && rightNull) || (!leftNull && !rightNull && Compare(left, right) == 0);
				return Bool(_operator == ComparisonType.IS ? same : !same);
			}
			if (leftNull || rightNull)
			{
				return Bool(false);
			}
			if (_operator == ComparisonType.LIKE || _operator == ComparisonType.ILIKE)
			{
				char escape = '\0';
				if (_escape != null && _escape.IsEvaluatable())
				{
					string text = _escape.Evaluate().GetValueAsString();
					escape = string.IsNullOrEmpty(text) ? '\0' : text[0];
				}
				return Bool(Like(left.GetValueAsString(), right.GetValueAsString(), escape));
			}
			int order = Compare(left, right);
			switch (_operator)
			{
				case ComparisonType.EQUAL:
					return Bool(order == 0);
				case ComparisonType.NOT_EQUAL:
					return Bool(order != 0);
				case ComparisonType.BIGGER:
					return Bool(order > 0);
				case ComparisonType.BIGGER_EQUAL:
					return Bool(order >= 0);
				case ComparisonType.SMALLER:
					return Bool(order < 0);
				case ComparisonType.SMALLER_EQUAL:
					return Bool(order <= 0);
				default:
					return SqlValue.GetNullValueInstance();
			}
		}

		private static int Compare(SqlValue left, SqlValue right)
		{
			double a;
			double b;
			if (double.TryParse(left.GetValueAsString(), NumberStyles.Float, CultureInfo.InvariantCulture, out a)
				&& double.TryParse(right.GetValueAsString(), NumberStyles.Float, CultureInfo.InvariantCulture, out b))
			{
				return a.CompareTo(b);
			}
			return string.Compare(left.GetValueAsString(), right.GetValueAsString(), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// SQL LIKE: % matches any run, _ one character; the escape character makes the next one
		/// literal.
		/// </summary>
		public static bool Like(string value, string pattern, char escape)
		{
			if (value == null || pattern == null)
			{
				return false;
			}
			System.Text.StringBuilder regex = new System.Text.StringBuilder("^");
			for (int i = 0; i < pattern.Length; i++)
			{
				char c = pattern[i];
				if (escape != '\0' && c == escape && i + 1 < pattern.Length)
				{
					regex.Append(Regex.Escape(pattern[++i].ToString()));
				}
				else if (c == '%')
				{
					regex.Append(".*");
				}
				else if (c == '_')
				{
					regex.Append('.');
				}
				else
				{
					regex.Append(Regex.Escape(c.ToString()));
				}
			}
			regex.Append('$');
			return Regex.IsMatch(value, regex.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		public override object Clone()
		{
			return new SqlCriteria(_left == null ? null : (SqlExpression)_left.Clone(), _operator, _customOp,
				_right == null ? null : (SqlExpression)_right.Clone(), _escape == null ? null : (SqlExpression)_escape.Clone());
		}
	}
}
