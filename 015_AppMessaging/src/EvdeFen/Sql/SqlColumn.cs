using System;

namespace EvdeFen.Sql
{
	/// <summary>
	/// An item of a select list, or a column reference inside an expression. The alias defaults
	/// to the column name; HasAlias tells whether one was written. A column of an INSERT or UPDATE
	/// also carries the value expression assigned to it.
	/// </summary>
	public abstract partial class SqlColumn : SqlExpression, ISqlElement
	{
		protected SqlTable _table;
		protected string _columnName;
		protected string _alias;
		protected bool _hasAlias;
		protected SqlExpression _valueExpr;
		protected SqlColumnMeta _metadata;

		protected SqlColumn()
		{
		}

		protected SqlColumn(SqlTable table, string columnName, string alias, SqlExpression valueExpr, bool hasAlias)
		{
			_table = table;
			_columnName = columnName;
			_alias = alias ?? columnName;
			_hasAlias = hasAlias && alias != null;
			_valueExpr = valueExpr;
		}

		public SqlTable GetTable()
		{
			return _table;
		}

		public void SetTable(SqlTable table)
		{
			_table = table;
		}

		public string GetTableName()
		{
			return _table == null ? null : _table.GetName();
		}

		public string GetColumnName()
		{
			return _columnName;
		}

		public string GetAlias()
		{
			return _alias;
		}

		public bool HasAlias()
		{
			return _hasAlias;
		}

		/// <summary>
		/// Sets the alias; null removes it, so the alias falls back to the column name.
		/// </summary>
		public void SetAlias(string alias)
		{
			_alias = alias ?? _columnName;
			_hasAlias = alias != null;
		}

		public SqlExpression GetValueExpr()
		{
			return _valueExpr;
		}

		public void SetValueExpr(SqlExpression valueExpr)
		{
			_valueExpr = valueExpr;
		}

		/// <summary>
		/// The expression this column stands for; a plain column stands for itself.
		/// </summary>
		public virtual SqlExpression GetExpr()
		{
			return this;
		}

		public bool IsValueParameter()
		{
			return _valueExpr is SqlValueExpression && ((SqlValueExpression)_valueExpr).IsParameter();
		}

		/// <summary>
		/// True when the value is the literal NULL.
		/// </summary>
		public bool IsValueNull()
		{
			return _valueExpr is SqlValueExpression && !((SqlValueExpression)_valueExpr).IsParameter()
				&& ((SqlValueExpression)_valueExpr).Evaluate().GetValueType() == SqlValueType.NULL;
		}

		public string GetValueParameterName()
		{
			return IsValueParameter() ? ((SqlValueExpression)_valueExpr).GetParameterName() : null;
		}

		public SqlValue EvaluateValue()
		{
			if (_valueExpr == null)
			{
				return SqlValue.GetNullValueInstance();
			}
			return _valueExpr.Evaluate();
		}

		public SqlColumnMeta GetMetadata()
		{
			return _metadata;
		}

		public void SetMetadata(SqlColumnMeta metadata)
		{
			_metadata = metadata;
		}

		public virtual void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
		}

		public override bool IsEvaluatable()
		{
			return false;
		}

		public override SqlValue Evaluate()
		{
			return SqlValue.GetNullValueInstance();
		}

		protected override void Copy(SqlExpression obj)
		{
			SqlColumn other = (SqlColumn)obj;
			_table = other._table == null ? null : (SqlTable)other._table.Clone();
			_columnName = other._columnName;
			_alias = other._alias;
			_hasAlias = other._hasAlias;
			_valueExpr = other._valueExpr == null ? null : (SqlExpression)other._valueExpr.Clone();
			_metadata = other._metadata;
		}

		/// <summary>
		/// A string compares with the column name, ignoring case; anything else by reference.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is string)
			{
				return string.Equals(_columnName, (string)obj, StringComparison.OrdinalIgnoreCase);
			}
			return ReferenceEquals(this, obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return SqlBuilder.CreateBuilder().BuildExpr(this);
		}
	}
}
