namespace EvdeFen.Sql
{
	/// <summary>
	/// DROP TABLE [IF EXISTS] table.
	/// </summary>
	public class SqlDropStatement : SqlStatement
	{
		private bool ifExists;

		public SqlDropStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public SqlDropStatement(SqlTokenizer tokenizer, Dialect dialectProcessor) : base(dialectProcessor)
		{
			ExpressionParser.ParseDrop(this, tokenizer);
		}

		public bool HasIfExists()
		{
			return ifExists;
		}

		public bool GetDropIfExist()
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
			SqlDropStatement copy = new SqlDropStatement(GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}

		protected override void Copy(SqlStatement obj)
		{
			base.Copy(obj);
			ifExists = ((SqlDropStatement)obj).ifExists;
		}
	}
}
