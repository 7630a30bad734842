namespace EvdeFen.Sql
{
	/// <summary>
	/// METAQUERY 'query' (or METAQUERY followed by the query): a query over the metadata tables,
	/// kept as text.
	/// </summary>
	public class SqlMetaQueryStatement : SqlStatement
	{
		private string query;

		public SqlMetaQueryStatement(SqlTokenizer tokenizer, Dialect dialectProcessor) : base(dialectProcessor)
		{
			tokenizer.EnsureNextToken("METAQUERY");
			if (tokenizer.LookaheadToken2().Kind == TokenKind.Str)
			{
				query = tokenizer.NextToken().Value;
				return;
			}
			tokenizer.MarkStart();
			while (!tokenizer.LookaheadToken2().IsEmpty() && !tokenizer.LookaheadToken2().Equals(";"))
			{
				tokenizer.NextToken();
			}
			query = tokenizer.GetMarkedText();
		}

		private SqlMetaQueryStatement(string query, Dialect dialectProcessor) : base(dialectProcessor)
		{
			this.query = query;
		}

		public string GetQuery()
		{
			return query;
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
		}

		public override object Clone()
		{
			SqlMetaQueryStatement copy = new SqlMetaQueryStatement(query, GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}
	}
}
