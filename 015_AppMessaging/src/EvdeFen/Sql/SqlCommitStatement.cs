namespace EvdeFen.Sql
{
	/// <summary>
	/// COMMIT [TRANSACTION | WORK].
	/// </summary>
	public class SqlCommitStatement : SqlStatement
	{
		public SqlCommitStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
		}

		public override object Clone()
		{
			SqlCommitStatement copy = new SqlCommitStatement(GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}
	}
}
