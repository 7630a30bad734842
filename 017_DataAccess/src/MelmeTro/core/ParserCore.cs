using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// Parser helpers the normalizer steps share.
	/// </summary>
	public static partial class ParserCore
	{
		/// <summary>
		/// A table name counts as valid when it names something: null, empty and blank names do
		/// not.
		/// </summary>
		public static bool IsValidTableName(string name)
		{
			return name != null && name.Trim().Length > 0;
		}

		/// <summary>
		/// Appends the joins hanging off the table, in chain order, after those already in joins.
		/// </summary>
		public static void FlattenJoins(SqlCollection<SqlJoin> joins, SqlTable table)
		{
			while (table != null && table.HasJoin())
			{
				SqlJoin join = table.GetJoin();
				joins.Add(join);
				table = join.GetTable();
			}
		}

		public static bool IsParameterExpression(SqlExpression expression)
		{
			return ExpressionParser.IsParameterExpression(expression);
		}

		/// <summary>
		/// Reads a dotted name (catalog.schema.table) into three parts, missing leading parts null.
		/// </summary>
		public static string[] ParsePeriodTableName(SqlTokenizer tokenizer)
		{
			return ExpressionParser.ParseTableName(tokenizer);
		}

		/// <summary>
		/// Reads a WHERE clause when the next token is WHERE (null otherwise).
		/// </summary>
		public static SqlConditionNode ParseWhere(SqlTokenizer tokenizer, SqlStatement statement)
		{
			return ExpressionParser.ParseConditionalExpression(tokenizer, statement);
		}

		public static SqlExpression ReadExpression(SqlTokenizer tokenizer, SqlStatement statement)
		{
			return ExpressionParser.ParseExpression(tokenizer, statement);
		}

		/// <summary>
		/// Passes over the comments ahead of the statement's next token, so the statement reads the
		/// name that follows its keyword (the TDS gateway's USE and alias commands).
		/// </summary>
		public static void ParseComment(SqlStatement statement, SqlTokenizer tokenizer)
		{
			SqlToken token;
			while ((token = tokenizer.LookaheadToken2()) != null && token.Kind == TokenKind.Comment)
			{
				tokenizer.NextToken();
			}
		}
	}
}
