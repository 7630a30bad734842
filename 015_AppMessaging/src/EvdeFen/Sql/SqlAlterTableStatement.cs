namespace EvdeFen.Sql
{
	/// <summary>
	/// ALTER TABLE table action, where the action (add, alter, drop or rename a column, rename the
	/// table) is read and written by the dialect.
	/// </summary>
	public class SqlAlterTableStatement : SqlStatement
	{
		private AlterAction action;
		private bool ifExists;

		public SqlAlterTableStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public SqlAlterTableStatement(bool ifExists, AlterTableAction action) : base(null)
		{
			this.ifExists = ifExists;
			this.action = action;
		}

		public SqlAlterTableStatement(SqlTokenizer tokenizer, Dialect dialectProcessor) : base(dialectProcessor)
		{
			ExpressionParser.ParseAlterTable(this, tokenizer);
		}

		public AlterAction GetAlterAction()
		{
			return action;
		}

		public AlterTableAction GetAlterTableAction()
		{
			return action as AlterTableAction;
		}

		public void SetAlterTableAction(AlterAction action)
		{
			this.action = action;
		}

		public SqlCollection<SqlColumnDefinition> GetColumnDefinitions()
		{
			AlterTableAction tableAction = action as AlterTableAction;
			return tableAction == null ? new SqlCollection<SqlColumnDefinition>() : tableAction.GetColumnDefinitions();
		}

		public bool HasIfExists()
		{
			return ifExists;
		}

		public void SetIfExists(bool value)
		{
			ifExists = value;
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
			if (table != null)
			{
				table.Accept(visitor);
			}
		}

		public override object Clone()
		{
			SqlAlterTableStatement copy = new SqlAlterTableStatement(GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}

		protected override void Copy(SqlStatement obj)
		{
			base.Copy(obj);
			SqlAlterTableStatement other = (SqlAlterTableStatement)obj;
			action = other.action;
			ifExists = other.ifExists;
		}
	}
}
