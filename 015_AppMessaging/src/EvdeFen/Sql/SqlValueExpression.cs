namespace EvdeFen.Sql
{
	/// <summary>
	/// A literal or a parameter. A parameter has a name (such as @id or ?) and gets its value only
	/// when it is bound through UpdateValue; until then it is not evaluatable.
	/// </summary>
	public class SqlValueExpression : SqlExpression
	{
		private string _parameterName;
		private SqlValue _value;

		public SqlValueExpression()
		{
			_value = SqlValue.GetNullValueInstance();
		}

		public SqlValueExpression(SqlValue value)
		{
			_value = value;
		}

		public SqlValueExpression(string parameterName)
		{
			_parameterName = parameterName;
		}

		public SqlValueExpression(string parameterName, SqlValue value)
		{
			_parameterName = parameterName;
			_value = value;
		}

		public SqlValueExpression(SqlValueType type, string value)
		{
			_value = new SqlValue(type, value);
		}

		/// <summary>
		/// A new NULL literal.
		/// </summary>
		public static SqlValueExpression GetNullValueInstance()
		{
			return new SqlValueExpression(SqlValue.GetNullValueInstance());
		}

		public bool IsParameter()
		{
			return _parameterName != null;
		}

		public string GetParameterName()
		{
			return _parameterName;
		}

		/// <summary>
		/// The parameter's name as the target writes it (see RebuildOptions.FormatParameter).
		/// </summary>
		public string GetValueAsNamedParameter(RebuildOptions options)
		{
			return options == null ? _parameterName : options.FormatParameter(_parameterName);
		}

		public void UpdateValue(SqlValue value)
		{
			_value = value;
		}

		public SqlValue GetValue()
		{
			return _value;
		}

		public object GetParameterValue()
		{
			return _value == null ? null : _value.GetOriginalValue();
		}

		public string GetParameterValueAsString()
		{
			return _value == null ? null : _value.GetValueAsString();
		}

		public int GetParameterDataType()
		{
			return _value == null ? 16 : _value.GetDataType();
		}

		public object GetOriginalValue()
		{
			return _value == null ? null : _value.GetOriginalValue();
		}

		public SqlValueType GetValueType()
		{
			return _value == null ? SqlValueType.UNKNOWN : _value.GetValueType();
		}

		public int GetDataType()
		{
			return GetParameterDataType();
		}

		public string GetValueAsString()
		{
			return GetParameterValueAsString();
		}

		public string GetValueAsString(string defaultValue)
		{
			return _value == null ? defaultValue : _value.GetValueAsString(defaultValue);
		}

		public bool GetValueAsBool(bool defaultValue)
		{
			return _value == null ? defaultValue : _value.GetValueAsBool(defaultValue);
		}

		public object GetValueAsDate(object defaultValue)
		{
			return _value == null ? defaultValue : _value.GetValueAsDate(defaultValue);
		}

		public object GetValueAsNumber(object defaultValue)
		{
			return _value == null ? defaultValue : _value.GetValueAsNumber(defaultValue);
		}

		public override bool IsEvaluatable()
		{
			return _value != null;
		}

		public override SqlValue Evaluate()
		{
			return _value ?? SqlValue.GetNullValueInstance();
		}

		public override object Clone()
		{
			return new SqlValueExpression(_parameterName, _value);
		}

		protected override void Copy(SqlExpression obj)
		{
			SqlValueExpression other = (SqlValueExpression)obj;
			_parameterName = other._parameterName;
			_value = other._value;
		}

		public override string ToString()
		{
			return SqlBuilder.CreateBuilder().BuildExpr(this);
		}
	}
}
