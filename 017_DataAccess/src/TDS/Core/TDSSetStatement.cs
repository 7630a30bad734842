using System.Text;
using EvdeFen.Sql;

namespace TDS.Core
{
	/// <summary>
	/// A SET statement of the TDS gateway's dialect: a variable assignment (SET @name = value,
	/// whose value the gateway selects from the session's data source), or a session option (SET
	/// name value, SET TRANSACTION ISOLATION LEVEL level) kept as its key and value and as one
	/// "key = value" operation. A subquery assigned to a variable is an operation as well.
	/// </summary>
	internal sealed class TDSSetStatement : SqlStatement
	{
		private SqlCollection<SqlExpression> operations = new SqlCollection<SqlExpression>();

		public string SettingKey;

		public string SettingValue;

		public string VariableName;

		public SqlExpression VariableValue;

		public TDSSetStatement(SqlTokenizer tokenizer, Dialect dialect) : base(dialect)
		{
			tokenizer.EnsureNextIdentifier("SET");
			SqlToken first = tokenizer.NextToken();
			if (first.Kind == TokenKind.Parameter)
			{
				VariableName = first.Value;
				tokenizer.EnsureNextToken("=");
				VariableValue = ExpressionParser.ParseExpression(tokenizer, this);
				if (VariableValue is SqlSubQueryExpression)
				{
					operations.Add(VariableValue);
				}
				return;
			}
			SettingKey = first.Value;
			// The executor tells the isolation level apart by this key.
			if (first.Equals("TRANSACTION"))
			{
				tokenizer.EnsureNextIdentifier("ISOLATION");
				tokenizer.EnsureNextIdentifier("LEVEL");
				SettingKey = "isolationlevel";
			}
			StringBuilder value = new StringBuilder();
			while (!tokenizer.EOF() && !tokenizer.LookaheadToken2().Equals(";"))
			{
				if (value.Length > 0)
				{
					value.Append(' ');
				}
				value.Append(tokenizer.NextToken().Value);
			}
			SettingValue = value.ToString();
			operations.Add(new SqlCriteria(new SqlGeneralColumn(SettingKey), ComparisonType.EQUAL, new SqlValueExpression(new SqlValue(SqlValueType.STRING, SettingValue))));
		}

		private TDSSetStatement(Dialect dialect) : base(dialect)
		{
		}

		public SqlCollection<SqlExpression> GetOperations()
		{
			return operations;
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
		}

		public override object Clone()
		{
			TDSSetStatement copy = new TDSSetStatement(GetDialectProcessor());
			copy.Copy(this);
			copy.operations = operations;
			copy.SettingKey = SettingKey;
			copy.SettingValue = SettingValue;
			copy.VariableName = VariableName;
			copy.VariableValue = VariableValue;
			return copy;
		}
	}
}
