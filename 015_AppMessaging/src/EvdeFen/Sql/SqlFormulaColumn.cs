namespace EvdeFen.Sql
{
	/// <summary>
	/// A function call; its column name is the function name. CASE keeps the operand (null for a
	/// searched CASE), then WHEN/THEN pairs, then the ELSE value; CAST keeps the value, the type
	/// name and the optional length and scale.
	/// </summary>
	public class SqlFormulaColumn : SqlColumn
	{
		private SqlCollection<SqlExpression> _parameters;
		private SqlOverClause _overClause;
		private bool _distinct;

		public SqlFormulaColumn(string name, SqlCollection<SqlExpression> parameters)
			: this(name, null, parameters, false, null)
		{
		}

		public SqlFormulaColumn(string name, string alias, SqlCollection<SqlExpression> parameters)
			: this(name, alias, parameters, true, null)
		{
		}

		public SqlFormulaColumn(string name, SqlCollection<SqlExpression> parameters, SqlOverClause overClause)
			: this(name, null, parameters, false, overClause)
		{
		}

		public SqlFormulaColumn(string name, string alias, SqlCollection<SqlExpression> parameters, SqlOverClause overClause)
			: this(name, alias, parameters, true, overClause)
		{
		}

		public SqlFormulaColumn(string name, string alias, SqlCollection<SqlExpression> parameters, bool hasAlias, SqlOverClause overClause)
			: base(null, name, alias, null, hasAlias)
		{
			_parameters = parameters ?? new SqlCollection<SqlExpression>();
			_overClause = overClause;
		}

		public SqlCollection<SqlExpression> GetParameters()
		{
			return _parameters;
		}

		/// <summary>
		/// The function name as written, schema prefix included.
		/// </summary>
		public string GetFullName()
		{
			return _columnName;
		}

		/// <summary>
		/// True for the aggregate functions (COUNT, SUM, AVG, MIN, MAX and the like).
		/// </summary>
		public bool IsAggregate()
		{
			return IsAggregateName(_columnName);
		}

		/// <summary>
		/// True for a function computed row by row: neither an aggregate nor a windowed call.
		/// </summary>
		public bool IsScalarFunction()
		{
			return !IsAggregate() && _overClause == null;
		}

		internal static bool IsAggregateName(string name)
		{
			if (name == null)
			{
				return false;
			}
			switch (name.ToUpperInvariant())
			{
				case "COUNT":
				case "COUNT_BIG":
				case "SUM":
				case "AVG":
				case "MIN":
				case "MAX":
				case "STDEV":
				case "STDEVP":
				case "VAR":
				case "VARP":
				case "GROUP_CONCAT":
				case "STRING_AGG":
				case "LISTAGG":
					return true;
				default:
					return false;
			}
		}

		public SqlOverClause GetOverClause()
		{
			return _overClause;
		}

		public bool IsWindowed()
		{
			return _overClause != null;
		}

		/// <summary>
		/// True for an aggregate written with DISTINCT, as in COUNT(DISTINCT x).
		/// </summary>
		public bool IsDistinct()
		{
			return _distinct;
		}

		public void SetDistinct(bool distinct)
		{
			_distinct = distinct;
		}

		public override object Clone()
		{
			SqlFormulaColumn copy = new SqlFormulaColumn(_columnName, _alias,
				(SqlCollection<SqlExpression>)_parameters.Clone(), _hasAlias,
				_overClause == null ? null : (SqlOverClause)_overClause.Clone());
			copy._distinct = _distinct;
			copy._table = _table;
			copy._valueExpr = _valueExpr;
			copy._metadata = _metadata;
			return copy;
		}
	}
}
