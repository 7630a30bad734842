namespace EvdeFen.Sql
{
	/// <summary>
	/// Common shape of INSERT and UPSERT: the target table, its columns each carrying the value of
	/// the first VALUES row, further VALUES rows, or a SELECT that supplies the rows.
	/// </summary>
	public abstract class SqlXsertStatement : SqlStatement
	{
		protected SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
		protected SqlCollection<SqlCollection<SqlExpression>> values = new SqlCollection<SqlCollection<SqlExpression>>();
		protected SqlQueryStatement select;

		protected SqlXsertStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public override SqlCollection<SqlColumn> GetColumns()
		{
			return columns;
		}

		public override void SetColumns(SqlCollection<SqlColumn> columns)
		{
			this.columns = columns ?? new SqlCollection<SqlColumn>();
		}

		/// <summary>
		/// The VALUES rows after the first one; the first row's values sit on the columns.
		/// </summary>
		public SqlCollection<SqlCollection<SqlExpression>> GetValues()
		{
			return values;
		}

		public void SetValues(SqlCollection<SqlCollection<SqlExpression>> values)
		{
			this.values = values ?? new SqlCollection<SqlCollection<SqlExpression>>();
		}

		public SqlQueryStatement GetSelect()
		{
			return select;
		}

		public void SetSelect(SqlQueryStatement select)
		{
			this.select = select;
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
			if (table != null)
			{
				table.Accept(visitor);
			}
			foreach (SqlColumn column in columns)
			{
				column.Accept(visitor);
			}
			if (select != null)
			{
				select.Accept(visitor);
			}
		}

		protected override void Copy(SqlStatement obj)
		{
			base.Copy(obj);
			SqlXsertStatement other = (SqlXsertStatement)obj;
			columns = (SqlCollection<SqlColumn>)other.columns.Clone();
			values = new SqlCollection<SqlCollection<SqlExpression>>();
			foreach (SqlCollection<SqlExpression> row in other.values)
			{
				values.Add((SqlCollection<SqlExpression>)row.Clone());
			}
			select = CloneOf(other.select);
			parameterList = SqlTreeWalker.CollectParameters(this);
		}
	}
}
