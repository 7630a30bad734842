namespace EvdeFen.Sql
{
	/// <summary>
	/// INSERT INTO table [(columns)] VALUES (...)[, (...)] or INSERT INTO table [(columns)] SELECT ...
	/// </summary>
	public class SqlInsertStatement : SqlXsertStatement
	{
		public SqlInsertStatement() : base(null)
		{
		}

		public SqlInsertStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public SqlInsertStatement(SqlTokenizer tokenizer, Dialect dialectProcessor) : base(dialectProcessor)
		{
			ExpressionParser.ParseXsert(this, tokenizer, "INSERT");
		}

		public override object Clone()
		{
			SqlInsertStatement copy = new SqlInsertStatement(GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}
	}
}
