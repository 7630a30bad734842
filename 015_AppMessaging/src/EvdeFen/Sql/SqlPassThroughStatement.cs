namespace EvdeFen.Sql
{
	/// <summary>
	/// Statement text sent to the source as it is, without being parsed.
	/// </summary>
	public class SqlPassThroughStatement : SqlStatement
	{
		private readonly string text;

		public SqlPassThroughStatement(string text, Dialect dialectProcessor) : base(dialectProcessor)
		{
			this.text = text;
		}

		public string GetText()
		{
			return text;
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
		}

		public override object Clone()
		{
			SqlPassThroughStatement copy = new SqlPassThroughStatement(text, GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}
	}
}
