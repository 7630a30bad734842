namespace EvdeFen.Sql
{
	/// <summary>
	/// Base of every statement: the target table, the dialect it was read with and the list of
	/// parameter expressions found in it (shared with its subqueries), in order of appearance.
	/// </summary>
	public abstract class SqlStatement : ISqlElement, ISqlCloneable
	{
		protected SqlTable table;
		protected string tableName;
		protected SqlCollection<SqlValueExpression> parameterList = new SqlCollection<SqlValueExpression>();
		private Dialect _dialect;

		protected SqlStatement(Dialect dialectProcessor)
		{
			_dialect = dialectProcessor;
		}

		public Dialect GetDialectProcessor()
		{
			return _dialect;
		}

		public void SetDialectProcessor(Dialect dialectProcessor)
		{
			_dialect = dialectProcessor;
		}

		public virtual SqlTable GetTable()
		{
			return table;
		}

		public virtual void SetTable(SqlTable table)
		{
			this.table = table;
			this.tableName = table == null ? null : table.GetName();
		}

		public virtual string GetTableName()
		{
			return tableName;
		}

		public string GetCatalogName()
		{
			return table == null ? null : table.GetCatalog();
		}

		public string GetSchemaName()
		{
			return table == null ? null : table.GetSchema();
		}

		public virtual SqlCollection<SqlColumn> GetColumns()
		{
			return null;
		}

		public virtual void SetColumns(SqlCollection<SqlColumn> columns)
		{
		}

		public virtual SqlConditionNode GetCriteria()
		{
			return null;
		}

		public virtual void SetCriteria(SqlConditionNode criteria)
		{
		}

		/// <summary>
		/// ANDs the condition onto the existing criteria.
		/// </summary>
		public virtual void AddCondition(SqlConditionNode condition)
		{
			SqlConditionNode criteria = GetCriteria();
			SetCriteria(criteria == null ? condition : new SqlCondition(criteria, SqlLogicalOperator.And, condition));
		}

		public SqlCollection<SqlValueExpression> GetParameterList()
		{
			return parameterList;
		}

		public void SetParameterList(SqlCollection<SqlValueExpression> parameters)
		{
			parameterList = parameters ?? new SqlCollection<SqlValueExpression>();
		}

		public abstract object Clone();

		public abstract void Accept(ISqlQueryVisitor visitor);

		/// <summary>
		/// Copies the common parts of another statement into this one, cloning the table and the
		/// parameter list.
		/// </summary>
		protected virtual void Copy(SqlStatement obj)
		{
			_dialect = obj._dialect;
			tableName = obj.tableName;
			table = obj.table == null ? null : (SqlTable)obj.table.Clone();
			parameterList = obj.parameterList == null ? new SqlCollection<SqlValueExpression>() : (SqlCollection<SqlValueExpression>)obj.parameterList.Clone();
		}

		protected static T CloneOf<T>(T item) where T : class, ISqlCloneable
		{
			return item == null ? null : (T)item.Clone();
		}

		public override string ToString()
		{
			return SqlBuilder.CreateBuilder(_dialect).Build(this);
		}
	}
}
