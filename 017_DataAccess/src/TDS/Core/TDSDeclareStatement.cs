using EvdeFen.Sql;

namespace TDS.Core
{
	/// <summary>
	/// A DECLARE @name type statement of the TDS gateway's dialect: the variable's name and its
	/// data type as written (e.g. nvarchar(50)), which TDS_TYPE_INFO.Parse reads.
	/// </summary>
	internal sealed class TDSDeclareStatement : SqlStatement
	{
		public string VariableName;

		public string VariableDataType;

		public TDSDeclareStatement(SqlTokenizer tokenizer, Dialect dialect) : base(dialect)
		{
			tokenizer.EnsureNextIdentifier("DECLARE");
			VariableName = tokenizer.NextToken().Value;
			if (tokenizer.LookaheadToken2().Equals("AS"))
			{
				tokenizer.NextToken();
			}
			tokenizer.MarkStart();
			while (!tokenizer.EOF() && !tokenizer.LookaheadToken2().Equals(";"))
			{
				tokenizer.NextToken();
			}
			VariableDataType = tokenizer.GetMarkedText();
		}

		private TDSDeclareStatement(Dialect dialect) : base(dialect)
		{
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
		}

		public override object Clone()
		{
			TDSDeclareStatement copy = new TDSDeclareStatement(GetDialectProcessor());
			copy.Copy(this);
			copy.VariableName = VariableName;
			copy.VariableDataType = VariableDataType;
			return copy;
		}
	}
}
