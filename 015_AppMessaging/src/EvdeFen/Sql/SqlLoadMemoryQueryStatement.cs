namespace EvdeFen.Sql
{
	/// <summary>
	/// LOADMEMORYQUERY table query-text: keeps the result of the query text in memory under the
	/// table name.
	/// </summary>
	public partial class SqlLoadMemoryQueryStatement : SqlStatement
	{
		private SqlMemoryQueryStatement memoryQuery;

		public SqlLoadMemoryQueryStatement(SqlTokenizer tokenizer, Dialect dialectProcessor) : base(dialectProcessor)
		{
			memoryQuery = new SqlMemoryQueryStatement(tokenizer, dialectProcessor);
			SetTable(memoryQuery.GetTable());
		}

		private SqlLoadMemoryQueryStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public SqlMemoryQueryStatement GetMemoryQuery()
		{
			return memoryQuery;
		}

		public string GetQuery()
		{
			return memoryQuery == null ? null : memoryQuery.GetQuery();
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
		}

		public override object Clone()
		{
			SqlLoadMemoryQueryStatement copy = new SqlLoadMemoryQueryStatement(GetDialectProcessor());
			copy.Copy(this);
			copy.memoryQuery = CloneOf(memoryQuery);
			return copy;
		}
	}
}
