namespace EvdeFen.Sql
{
	/// <summary>
	/// UPSERT INTO table (columns) VALUES (...) or UPSERT INTO table (columns) SELECT ...: an insert
	/// that updates the row when its key already exists.
	/// </summary>
	public class SqlUpsertStatement : SqlXsertStatement
	{
		public SqlUpsertStatement() : base(null)
		{
		}

		public SqlUpsertStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public SqlUpsertStatement(SqlTokenizer tokenizer, Dialect dialectProcessor) : base(dialectProcessor)
		{
			ExpressionParser.ParseXsert(this, tokenizer, "UPSERT");
		}

		public override object Clone()
		{
			SqlUpsertStatement copy = new SqlUpsertStatement(GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}
	}
}
