namespace EvdeFen.Sql
{
	/// <summary>
	/// RESET [SCHEMA CACHE]; only RESET SCHEMA CACHE asks for the schema cache to be emptied.
	/// </summary>
	public class SqlResetStatement : SqlStatement
	{
		private bool resetSchemaCache;

		public SqlResetStatement(bool resetSchemaCache, Dialect dialectProcessor) : base(dialectProcessor)
		{
			this.resetSchemaCache = resetSchemaCache;
		}

		public bool GetResetSchemaCache()
		{
			return resetSchemaCache;
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
		}

		public override object Clone()
		{
			SqlResetStatement copy = new SqlResetStatement(resetSchemaCache, GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}
	}
}
