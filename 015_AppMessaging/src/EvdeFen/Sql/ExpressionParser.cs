using System;
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	/// <summary>
	/// Reads the parts of statements from a tokenizer: names, expressions, conditions, FROM
	/// sources and clauses, and the statements themselves. Parameters met on the way are added to
	/// the parameter list of the statement being read, which its subqueries share.
	/// </summary>
	public static class ExpressionParser
	{
		private static readonly HashSet<string> AliasStopWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"OPTION", "EACH", "SEMI", "ANTI", "ROWS", "ROW", "NULLS", "FOR", "WINDOW", "LAST", "GO",
		};

		private static readonly HashSet<string> FunctionKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"LEFT", "RIGHT", "INSERT",
		};

		private static readonly HashSet<string> DatePartFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"DATEADD", "DATEDIFF", "DATEPART", "DATENAME",
		};

		// ---- small checks used by callers

		public static bool IsParameter(SqlExpression expression)
		{
			return expression is SqlValueExpression && ((SqlValueExpression)expression).IsParameter();
		}

		public static bool IsParameterExpression(SqlExpression expression)
		{
			return IsParameter(expression);
		}

		public static bool IsValueExpression(SqlExpression expression)
		{
			return expression is SqlValueExpression;
		}

		// ---- names

		/// <summary>
		/// Reads catalog.schema.name and returns the three parts, with null for those not
		/// written. Leading EXEC, EXECUTE, CALL and { are skipped.
		/// </summary>
		public static string[] ParseProcedureName(SqlTokenizer tokenizer)
		{
			while (tokenizer.LookaheadToken2().Equals("EXEC") || tokenizer.LookaheadToken2().Equals("EXECUTE")
				|| tokenizer.LookaheadToken2().Equals("CALL") || tokenizer.LookaheadToken2().Kind == TokenKind.ESCInitiator)
			{
				tokenizer.NextToken();
			}
			return ParseTableName(tokenizer);
		}

		public static string[] SplitIdentifier(SqlTokenizer tokenizer)
		{
			return ParseTableName(tokenizer);
		}

		public static string[] ParseTableName(SqlTokenizer tokenizer)
		{
			return ToThreeParts(ParseQualifiedName(tokenizer, null));
		}

		public static string[] ParseFrom(SqlTokenizer tokenizer, Dialect dialect)
		{
			return ToThreeParts(ParseQualifiedName(tokenizer, dialect));
		}

		public static string[] ParseTableNameParts(SqlTokenizer tokenizer)
		{
			return ParseQualifiedName(tokenizer, null);
		}

		/// <summary>
		/// Reads a dotted name and returns its parts as written (an empty part, as in a..b, is
		/// null).
		/// </summary>
		public static string[] ParseQualifiedName(SqlTokenizer tokenizer, Dialect dialect)
		{
			List<string> parts = new List<string>();
			parts.Add(ReadName(tokenizer, dialect));
			ReadNameTail(tokenizer, dialect, parts);
			return parts.ToArray();
		}

		/// <summary>
		/// Like ParseQualifiedName, but the first part is the token read last.
		/// </summary>
		public static string[] ParseQualifiedNameFromLast(SqlTokenizer tokenizer, Dialect dialect)
		{
			SqlToken first = tokenizer.LastToken();
			if (!SqlTokenizer.IsName(first))
			{
				throw tokenizer.MalformedSql(string.Format("Expected an identifier but found '{0}'.", first.Value));
			}
			List<string> parts = new List<string>();
			parts.Add(NameOf(first, dialect));
			ReadNameTail(tokenizer, dialect, parts);
			return parts.ToArray();
		}

		private static void ReadNameTail(SqlTokenizer tokenizer, Dialect dialect, List<string> parts)
		{
			while (tokenizer.LookaheadToken2().Kind == TokenKind.Dot)
			{
				tokenizer.NextToken();
				if (tokenizer.LookaheadToken2().Kind == TokenKind.Dot)
				{
					parts.Add(null);
					continue;
				}
				parts.Add(ReadName(tokenizer, dialect));
			}
		}

		private static string[] ToThreeParts(string[] parts)
		{
			string[] result = new string[3];
			int offset = 3 - Math.Min(3, parts.Length);
			for (int i = Math.Max(0, parts.Length - 3); i < parts.Length; i++)
			{
				result[offset++] = parts[i];
			}
			return result;
		}

		private static string ReadName(SqlTokenizer tokenizer, Dialect dialect)
		{
			return NameOf(tokenizer.NextIdentifier(), dialect);
		}

		private static string NameOf(SqlToken token, Dialect dialect)
		{
			return dialect != null ? dialect.ParseIdentifierName(token) : token.Value;
		}

		private static Dialect DialectOf(SqlStatement statement)
		{
			return statement == null ? null : statement.GetDialectProcessor();
		}

		/// <summary>
		/// An alias: after AS any name or string; without AS only a name that is not a keyword.
		/// Returns null when there is none.
		/// </summary>
		internal static string ParseAlias(SqlTokenizer tokenizer, Dialect dialect)
		{
			SqlToken token = tokenizer.LookaheadToken2();
			if (token.Equals("AS"))
			{
				tokenizer.NextToken();
				token = tokenizer.LookaheadToken2();
				if (token.Kind == TokenKind.Str)
				{
					return tokenizer.NextToken().Value;
				}
				return ReadName(tokenizer, dialect);
			}
			if (token.Kind == TokenKind.Identifier && (token.Quoted || !AliasStopWords.Contains(token.Value)))
			{
				return NameOf(tokenizer.NextToken(), dialect);
			}
			if (token.Kind == TokenKind.Str)
			{
				return tokenizer.NextToken().Value;
			}
			return null;
		}

		// ---- expressions

		public static SqlExpression ParseExpression(SqlTokenizer tokenizer, SqlStatement statement)
		{
			return ParseOr(tokenizer, statement);
		}

		/// <summary>
		/// Reads a condition; an expression that is not one is taken as expression = TRUE.
		/// </summary>
		public static SqlConditionNode ParseCondition(SqlTokenizer tokenizer, SqlStatement statement)
		{
			return AsCondition(ParseOr(tokenizer, statement));
		}

		private static SqlConditionNode AsCondition(SqlExpression expression)
		{
			if (expression is SqlConditionNode)
			{
				return (SqlConditionNode)expression;
			}
			return new SqlCriteria(expression, ComparisonType.EQUAL, new SqlValueExpression(SqlValueType.BOOLEAN, "TRUE"));
		}

		private static SqlExpression ParseOr(SqlTokenizer tokenizer, SqlStatement statement)
		{
			SqlExpression left = ParseAnd(tokenizer, statement);
			while (tokenizer.LookaheadToken2().Equals("OR"))
			{
				tokenizer.NextToken();
				SqlExpression right = ParseAnd(tokenizer, statement);
				left = new SqlCondition(AsCondition(left), SqlLogicalOperator.Or, AsCondition(right));
			}
			return left;
		}

		private static SqlExpression ParseAnd(SqlTokenizer tokenizer, SqlStatement statement)
		{
			SqlExpression left = ParseNot(tokenizer, statement);
			while (tokenizer.LookaheadToken2().Equals("AND"))
			{
				tokenizer.NextToken();
				SqlExpression right = ParseNot(tokenizer, statement);
				left = new SqlCondition(AsCondition(left), SqlLogicalOperator.And, AsCondition(right));
			}
			return left;
		}

		private static SqlExpression ParseNot(SqlTokenizer tokenizer, SqlStatement statement)
		{
			if (tokenizer.LookaheadToken2().Equals("NOT"))
			{
				tokenizer.NextToken();
				return new SqlConditionNot(AsCondition(ParseNot(tokenizer, statement)));
			}
			return ParseComparison(tokenizer, statement);
		}

		private static SqlExpression ParseComparison(SqlTokenizer tokenizer, SqlStatement statement)
		{
			SqlExpression left = ParseAdditive(tokenizer, statement);
			Dialect dialect = DialectOf(statement);
			if (dialect != null)
			{
				string customOp = dialect.GetCustomCompareOp(tokenizer);
				if (customOp != null)
				{
					tokenizer.NextToken();
					return new SqlCriteria(left, ComparisonType.CUSTOM, customOp, ParseAdditive(tokenizer, statement));
				}
			}
			SqlToken token = tokenizer.LookaheadToken2();
			ComparisonType op = ComparisonOperator(token);
			if (op != ComparisonType.NONE)
			{
				tokenizer.NextToken();
				SqlToken next = tokenizer.LookaheadToken2();
				if ((next.Equals("ANY") || next.Equals("SOME") || next.Equals("ALL")) && tokenizer.LookaheadToken(2).Kind == TokenKind.Open)
				{
					tokenizer.NextToken();
					SqlQueryStatement subQuery = ParseParenthesizedQuery(tokenizer, statement);
					return new SqlConditionInSelect(left, subQuery, next.Equals("ALL"), op);
				}
				return new SqlCriteria(left, op, ParseAdditive(tokenizer, statement));
			}
			if (token.Equals("IS"))
			{
				tokenizer.NextToken();
				ComparisonType isOp = ComparisonType.IS;
				if (tokenizer.LookaheadToken2().Equals("NOT"))
				{
					tokenizer.NextToken();
					isOp = ComparisonType.IS_NOT;
				}
				return new SqlCriteria(left, isOp, ParseAdditive(tokenizer, statement));
			}
			bool negated = false;
			if (token.Equals("NOT"))
			{
				SqlToken after = tokenizer.LookaheadToken(2);
				if (after.Equals("LIKE") || after.Equals("ILIKE") || after.Equals("IN") || after.Equals("BETWEEN"))
				{
					tokenizer.NextToken();
					negated = true;
					token = tokenizer.LookaheadToken2();
				}
			}
			if (token.Equals("LIKE") || token.Equals("ILIKE"))
			{
				tokenizer.NextToken();
				SqlExpression pattern = ParseAdditive(tokenizer, statement);
				SqlExpression escape = null;
				if (tokenizer.LookaheadToken2().Equals("ESCAPE"))
				{
					tokenizer.NextToken();
					escape = ParseAdditive(tokenizer, statement);
				}
				SqlConditionNode like = new SqlCriteria(left, ComparisonType.LIKE, null, pattern, escape);
				return negated ? new SqlConditionNot(like) : like;
			}
			if (token.Equals("IN"))
			{
				tokenizer.NextToken();
				if (tokenizer.LookaheadToken2().Kind != TokenKind.Open)
				{
					throw tokenizer.MalformedSql("Expected '(' after IN.");
				}
				if (StartsQuery(tokenizer, 2))
				{
					SqlQueryStatement subQuery = ParseParenthesizedQuery(tokenizer, statement);
					// The engine evaluates an IN sub-query; NOT IN is its negation, as for LIKE.
					SqlConditionNode inSelect = new SqlConditionInSelect(left, subQuery, false, ComparisonType.IN);
					return negated ? new SqlConditionNot(inSelect) : inSelect;
				}
				tokenizer.NextToken();
				List<SqlExpression> items = new List<SqlExpression>();
				if (tokenizer.LookaheadToken2().Kind != TokenKind.Close)
				{
					items.Add(ParseOr(tokenizer, statement));
					while (tokenizer.LookaheadToken2().Equals(","))
					{
						tokenizer.NextToken();
						items.Add(ParseOr(tokenizer, statement));
					}
				}
				tokenizer.EnsureNextToken(")");
				return new SqlCriteria(left, negated ? ComparisonType.NOT_IN : ComparisonType.IN, new SqlExpressionList(items.ToArray()));
			}
			if (token.Equals("BETWEEN"))
			{
				tokenizer.NextToken();
				SqlExpression low = ParseAdditive(tokenizer, statement);
				tokenizer.EnsureNextToken("AND");
				SqlExpression high = ParseAdditive(tokenizer, statement);
				SqlConditionNode between = new SqlCondition(
					new SqlCriteria(left, ComparisonType.BIGGER_EQUAL, low), SqlLogicalOperator.And,
					new SqlCriteria((SqlExpression)left.Clone(), ComparisonType.SMALLER_EQUAL, high));
				return negated ? new SqlConditionNot(between) : between;
			}
			if (token.Equals("CONTAINS") && tokenizer.LookaheadToken(2).Kind != TokenKind.Open)
			{
				tokenizer.NextToken();
				return new SqlCriteria(left, ComparisonType.CONTAINS, ParseAdditive(tokenizer, statement));
			}
			return left;
		}

		private static ComparisonType ComparisonOperator(SqlToken token)
		{
			if (token.Kind != TokenKind.Operator)
			{
				return ComparisonType.NONE;
			}
			switch (token.Value)
			{
				case "=":
				case "==":
					return ComparisonType.EQUAL;
				case "<>":
				case "!=":
					return ComparisonType.NOT_EQUAL;
				case "<":
					return ComparisonType.SMALLER;
				case "<=":
					return ComparisonType.SMALLER_EQUAL;
				case ">":
					return ComparisonType.BIGGER;
				case ">=":
					return ComparisonType.BIGGER_EQUAL;
				default:
					return ComparisonType.NONE;
			}
		}

		private static SqlExpression ParseAdditive(SqlTokenizer tokenizer, SqlStatement statement)
		{
			SqlExpression left = ParseMultiplicative(tokenizer, statement);
			while (true)
			{
				SqlToken token = tokenizer.LookaheadToken2();
				SqlOperationType op;
				if (token.Kind != TokenKind.Operator)
				{
					break;
				}
				if (token.Value == "+")
				{
					op = SqlOperationType.PLUS;
				}
				else if (token.Value == "-")
				{
					op = SqlOperationType.MINUS;
				}
				else if (token.Value == "||")
				{
					op = SqlOperationType.CONCAT;
				}
				else
				{
					break;
				}
				tokenizer.NextToken();
				left = new SqlOperationExpression(op, left, ParseMultiplicative(tokenizer, statement));
			}
			return left;
		}

		private static SqlExpression ParseMultiplicative(SqlTokenizer tokenizer, SqlStatement statement)
		{
			SqlExpression left = ParseUnary(tokenizer, statement);
			while (true)
			{
				SqlToken token = tokenizer.LookaheadToken2();
				SqlOperationType op;
				if (token.Kind != TokenKind.Operator)
				{
					break;
				}
				if (token.Value == "*")
				{
					op = SqlOperationType.MULTIPLY;
				}
				else if (token.Value == "/")
				{
					op = SqlOperationType.DIVIDE;
				}
				else if (token.Value == "%")
				{
					op = SqlOperationType.MODULUS;
				}
				else
				{
					break;
				}
				tokenizer.NextToken();
				left = new SqlOperationExpression(op, left, ParseUnary(tokenizer, statement));
			}
			return left;
		}

		private static SqlExpression ParseUnary(SqlTokenizer tokenizer, SqlStatement statement)
		{
			SqlToken token = tokenizer.LookaheadToken2();
			if (token.Kind == TokenKind.Operator && (token.Value == "-" || token.Value == "+"))
			{
				tokenizer.NextToken();
				SqlToken next = tokenizer.LookaheadToken2();
				if (next.Kind == TokenKind.Number)
				{
					tokenizer.NextToken();
					return new SqlValueExpression(SqlValueType.NUMBER, token.Value == "-" ? "-" + next.Value : next.Value);
				}
				SqlExpression operand = ParseUnary(tokenizer, statement);
				if (token.Value == "+")
				{
					return operand;
				}
				SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();
				parameters.Add(operand);
				return new SqlFormulaColumn("NEGATE", parameters);
			}
			return ParsePrimary(tokenizer, statement);
		}

		private static SqlExpression ParsePrimary(SqlTokenizer tokenizer, SqlStatement statement)
		{
			Dialect dialect = DialectOf(statement);
			if (dialect != null)
			{
				SqlExpression term = dialect.ReadTerm(tokenizer);
				if (term != null)
				{
					return term;
				}
			}
			SqlToken token = tokenizer.LookaheadToken2();
			switch (token.Kind)
			{
				case TokenKind.Number:
					tokenizer.NextToken();
					return new SqlValueExpression(SqlValueType.NUMBER, token.Value);
				case TokenKind.Str:
					tokenizer.NextToken();
					return new SqlValueExpression(SqlValueType.STRING, token.Value);
				case TokenKind.Null:
					tokenizer.NextToken();
					return new SqlValueExpression(SqlValue.GetNullValueInstance());
				case TokenKind.Bool:
					tokenizer.NextToken();
					return new SqlValueExpression(SqlValueType.BOOLEAN, token.Value.ToUpperInvariant());
				case TokenKind.Parameter:
					tokenizer.NextToken();
					return NewParameter(token.Value, statement);
				case TokenKind.Open:
					return ParseParenthesized(tokenizer, statement);
				case TokenKind.ESCInitiator:
					return ParseOdbcEscape(tokenizer, statement);
				case TokenKind.Operator:
					if (token.Value == "*")
					{
						tokenizer.NextToken();
						return new SqlWildcardColumn();
					}
					break;
				case TokenKind.Identifier:
				case TokenKind.Keyword:
					if (!token.Quoted)
					{
						if (token.Equals("CASE"))
						{
							return ParseCase(tokenizer, statement);
						}
						if (token.Equals("CAST") && tokenizer.LookaheadToken(2).Kind == TokenKind.Open)
						{
							return ParseCast(tokenizer, statement);
						}
						if (token.Equals("CONVERT") && tokenizer.LookaheadToken(2).Kind == TokenKind.Open)
						{
							return ParseConvert(tokenizer, statement);
						}
						if (token.Equals("EXISTS"))
						{
							tokenizer.NextToken();
							return new SqlConditionExists(ParseParenthesizedQuery(tokenizer, statement));
						}
						// VALUES ends an INSERT's column list only; in an expression it names a column
						// (sys_connection_props has one).
						if (token.Kind == TokenKind.Keyword && !token.Equals("VALUES") && !(FunctionKeywords.Contains(token.Value) && tokenizer.LookaheadToken(2).Kind == TokenKind.Open))
						{
							break;
						}
					}
					return ParseNameTerm(tokenizer, statement);
			}
			if (token.IsEmpty())
			{
				throw tokenizer.MalformedSql("Expected an expression but the statement ended.");
			}
			throw tokenizer.MalformedSql(string.Format("Unexpected '{0}' where an expression was expected.", token.Value));
		}

		private static SqlValueExpression NewParameter(string name, SqlStatement statement)
		{
			SqlValueExpression parameter = new SqlValueExpression(name);
			if (statement != null && !name.StartsWith("@@", StringComparison.Ordinal))
			{
				statement.GetParameterList().Add(parameter);
			}
			return parameter;
		}

		private static SqlExpression ParseParenthesized(SqlTokenizer tokenizer, SqlStatement statement)
		{
			if (StartsQuery(tokenizer, 2))
			{
				return new SqlSubQueryExpression(ParseParenthesizedQuery(tokenizer, statement));
			}
			tokenizer.NextToken();
			SqlExpression first = ParseOr(tokenizer, statement);
			if (tokenizer.LookaheadToken2().Equals(","))
			{
				List<SqlExpression> items = new List<SqlExpression>();
				items.Add(first);
				while (tokenizer.LookaheadToken2().Equals(","))
				{
					tokenizer.NextToken();
					items.Add(ParseOr(tokenizer, statement));
				}
				tokenizer.EnsureNextToken(")");
				return new SqlExpressionList(items.ToArray());
			}
			tokenizer.EnsureNextToken(")");
			return first;
		}

		/// <summary>
		/// Whether the n-th token ahead starts a query (SELECT, possibly after more brackets).
		/// </summary>
		private static bool StartsQuery(SqlTokenizer tokenizer, int n)
		{
			SqlToken token = tokenizer.LookaheadToken(n);
			while (token.Kind == TokenKind.Open)
			{
				token = tokenizer.LookaheadToken(++n);
			}
			return token.Equals("SELECT");
		}

		private static SqlQueryStatement ParseParenthesizedQuery(SqlTokenizer tokenizer, SqlStatement statement)
		{
			tokenizer.EnsureNextToken("(");
			SqlQueryStatement query = ParseQuery(tokenizer, DialectOf(statement), statement == null ? null : statement.GetParameterList());
			tokenizer.EnsureNextToken(")");
			return query;
		}

		private static SqlExpression ParseCase(SqlTokenizer tokenizer, SqlStatement statement)
		{
			tokenizer.NextToken();
			SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();
			if (tokenizer.LookaheadToken2().Equals("WHEN"))
			{
				parameters.Add(null);
			}
			else
			{
				parameters.Add(ParseOr(tokenizer, statement));
			}
			if (!tokenizer.LookaheadToken2().Equals("WHEN"))
			{
				throw tokenizer.MalformedSql("CASE needs at least one WHEN.");
			}
			while (tokenizer.LookaheadToken2().Equals("WHEN"))
			{
				tokenizer.NextToken();
				parameters.Add(ParseOr(tokenizer, statement));
				tokenizer.EnsureNextToken("THEN");
				parameters.Add(ParseOr(tokenizer, statement));
			}
			if (tokenizer.LookaheadToken2().Equals("ELSE"))
			{
				tokenizer.NextToken();
				parameters.Add(ParseOr(tokenizer, statement));
			}
			tokenizer.EnsureNextToken("END");
			return new SqlFormulaColumn("CASE", parameters);
		}

		private static SqlExpression ParseCast(SqlTokenizer tokenizer, SqlStatement statement)
		{
			tokenizer.NextToken();
			tokenizer.EnsureNextToken("(");
			SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();
			parameters.Add(ParseOr(tokenizer, statement));
			tokenizer.EnsureNextToken("AS");
			DataTypeDefinition type = DialectUtilities.ParseDataType(tokenizer, null);
			tokenizer.EnsureNextToken(")");
			return CastOf(parameters, type);
		}

		/// <summary>
		/// CONVERT(type, expression) is the CAST of the expression to the type.
		/// </summary>
		private static SqlExpression ParseConvert(SqlTokenizer tokenizer, SqlStatement statement)
		{
			tokenizer.NextToken();
			tokenizer.EnsureNextToken("(");
			DataTypeDefinition type = DialectUtilities.ParseDataType(tokenizer, null);
			tokenizer.EnsureNextToken(",");
			SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();
			parameters.Add(ParseOr(tokenizer, statement));
			tokenizer.EnsureNextToken(")");
			return CastOf(parameters, type);
		}

		private static SqlFormulaColumn CastOf(SqlCollection<SqlExpression> parameters, DataTypeDefinition type)
		{
			parameters.Add(new SqlValueExpression(SqlValueType.STRING, type.GetDataType()));
			foreach (string factor in type.GetFactors())
			{
				double number;
				bool numeric = double.TryParse(factor, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number);
				parameters.Add(new SqlValueExpression(numeric ? SqlValueType.NUMBER : SqlValueType.STRING, factor));
			}
			return new SqlFormulaColumn("CAST", parameters);
		}

		/// <summary>
		/// ODBC escapes: {fn function(...)}, {d '...'}, {t '...'}, {ts '...'}.
		/// </summary>
		private static SqlExpression ParseOdbcEscape(SqlTokenizer tokenizer, SqlStatement statement)
		{
			tokenizer.NextToken();
			SqlToken kind = tokenizer.NextToken();
			SqlExpression result;
			if (kind.Equals("fn"))
			{
				result = ParseOr(tokenizer, statement);
			}
			else if (kind.Equals("d") || kind.Equals("t") || kind.Equals("ts"))
			{
				SqlToken literal = tokenizer.NextToken();
				if (literal.Kind != TokenKind.Str)
				{
					throw tokenizer.MalformedSql("Expected a date or time literal.");
				}
				result = new SqlValueExpression(SqlValueType.DATETIME, literal.Value);
			}
			else
			{
				throw tokenizer.MalformedSql(string.Format("Unknown escape '{{{0}'.", kind.Value));
			}
			if (tokenizer.LookaheadToken2().Kind != TokenKind.ESCTerminator)
			{
				throw tokenizer.MalformedSql("Expected '}'.");
			}
			tokenizer.NextToken();
			return result;
		}

		/// <summary>
		/// A column (name, table.name, table.*) or a function call with its OVER clause.
		/// </summary>
		private static SqlExpression ParseNameTerm(SqlTokenizer tokenizer, SqlStatement statement)
		{
			Dialect dialect = DialectOf(statement);
			List<string> parts = new List<string>();
			parts.Add(NameOf(tokenizer.NextToken(), dialect));
			while (tokenizer.LookaheadToken2().Kind == TokenKind.Dot)
			{
				tokenizer.NextToken();
				SqlToken next = tokenizer.LookaheadToken2();
				if (next.Kind == TokenKind.Operator && next.Value == "*")
				{
					tokenizer.NextToken();
					return new SqlWildcardColumn(TableOf(parts, parts.Count));
				}
				parts.Add(ReadName(tokenizer, dialect));
			}
			if (tokenizer.LookaheadToken2().Kind == TokenKind.Open)
			{
				return ParseFunction(string.Join(".", parts.ToArray()), tokenizer, statement);
			}
			string column = parts[parts.Count - 1];
			return new SqlGeneralColumn(TableOf(parts, parts.Count - 1), column);
		}

		private static SqlTable TableOf(List<string> parts, int count)
		{
			switch (count)
			{
				case 0:
					return null;
				case 1:
					return new SqlTable(parts[0]);
				case 2:
					return new SqlTable((string)null, parts[0], parts[1]);
				default:
					return new SqlTable(parts[count - 3], parts[count - 2], parts[count - 1]);
			}
		}

		private static SqlFormulaColumn ParseFunction(string name, SqlTokenizer tokenizer, SqlStatement statement)
		{
			tokenizer.EnsureNextToken("(");
			SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();
			bool distinct = false;
			if (tokenizer.LookaheadToken2().Equals("DISTINCT"))
			{
				tokenizer.NextToken();
				distinct = true;
			}
			else if (tokenizer.LookaheadToken2().Equals("ALL"))
			{
				tokenizer.NextToken();
			}
			if (tokenizer.LookaheadToken2().Kind != TokenKind.Close)
			{
				parameters.Add(ParseOr(tokenizer, statement));
				while (tokenizer.LookaheadToken2().Equals(","))
				{
					tokenizer.NextToken();
					parameters.Add(ParseOr(tokenizer, statement));
				}
			}
			tokenizer.EnsureNextToken(")");
			// The date part (DATEADD(day, ...)) is a keyword, not a column: the functions read
			// it as its name.
			if (DatePartFunctions.Contains(name) && parameters.Size() > 0 && parameters.Get(0) is SqlGeneralColumn && ((SqlGeneralColumn)parameters.Get(0)).GetTable() == null)
			{
				parameters.Set(0, new SqlValueExpression(SqlValueType.STRING, ((SqlGeneralColumn)parameters.Get(0)).GetColumnName()));
			}
			SqlOverClause over = null;
			if (tokenizer.LookaheadToken2().Equals("OVER"))
			{
				tokenizer.NextToken();
				over = ParseOver(tokenizer, statement);
			}
			SqlFormulaColumn formula = new SqlFormulaColumn(name, parameters, over);
			formula.SetDistinct(distinct);
			return formula;
		}

		private static SqlOverClause ParseOver(SqlTokenizer tokenizer, SqlStatement statement)
		{
			tokenizer.EnsureNextToken("(");
			SqlCollection<SqlExpression> partition = null;
			SqlCollection<SqlOrderSpec> order = null;
			SqlFrameClause frame = null;
			if (tokenizer.LookaheadToken2().Equals("PARTITION"))
			{
				tokenizer.NextToken();
				tokenizer.EnsureNextToken("BY");
				partition = ParseExpressionList(tokenizer, statement);
			}
			if (tokenizer.LookaheadToken2().Equals("ORDER"))
			{
				tokenizer.NextToken();
				tokenizer.EnsureNextToken("BY");
				order = ParseOrderSpecs(tokenizer, statement);
			}
			if (tokenizer.LookaheadToken2().Equals("ROWS") || tokenizer.LookaheadToken2().Equals("RANGE"))
			{
				WinFrameType frameType = tokenizer.NextToken().Equals("ROWS") ? WinFrameType.ROWS : WinFrameType.RANGE;
				WinFrameOption start;
				WinFrameOption end = null;
				if (tokenizer.LookaheadToken2().Equals("BETWEEN"))
				{
					tokenizer.NextToken();
					start = ParseFrameBound(tokenizer, statement);
					tokenizer.EnsureNextToken("AND");
					end = ParseFrameBound(tokenizer, statement);
				}
				else
				{
					start = ParseFrameBound(tokenizer, statement);
				}
				frame = new SqlFrameClause(frameType, start, end);
			}
			tokenizer.EnsureNextToken(")");
			return new SqlOverClause(partition, order, frame);
		}

		private static WinFrameOption ParseFrameBound(SqlTokenizer tokenizer, SqlStatement statement)
		{
			if (tokenizer.LookaheadToken2().Equals("UNBOUNDED"))
			{
				tokenizer.NextToken();
				if (tokenizer.LookaheadToken2().Equals("FOLLOWING"))
				{
					tokenizer.NextToken();
					return new WinFrameOption(WinFrameOptionType.UNBOUNDED_FOLLOWING, null);
				}
				tokenizer.EnsureNextToken("PRECEDING");
				return new WinFrameOption(WinFrameOptionType.UNBOUNDED_PRECEDING, null);
			}
			if (tokenizer.LookaheadToken2().Equals("CURRENT"))
			{
				tokenizer.NextToken();
				tokenizer.EnsureNextToken("ROW");
				return new WinFrameOption(WinFrameOptionType.CURRENT_ROW, null);
			}
			SqlExpression offset = ParseAdditive(tokenizer, statement);
			if (tokenizer.LookaheadToken2().Equals("FOLLOWING"))
			{
				tokenizer.NextToken();
				return new WinFrameOption(WinFrameOptionType.FOLLOWING, offset);
			}
			tokenizer.EnsureNextToken("PRECEDING");
			return new WinFrameOption(WinFrameOptionType.PRECEDING, offset);
		}

		private static SqlCollection<SqlExpression> ParseExpressionList(SqlTokenizer tokenizer, SqlStatement statement)
		{
			SqlCollection<SqlExpression> items = new SqlCollection<SqlExpression>();
			items.Add(ParseOr(tokenizer, statement));
			while (tokenizer.LookaheadToken2().Equals(","))
			{
				tokenizer.NextToken();
				items.Add(ParseOr(tokenizer, statement));
			}
			return items;
		}

		// ---- clauses

		/// <summary>
		/// Reads WHERE condition when the next token is WHERE; returns null otherwise.
		/// </summary>
		public static SqlConditionNode ParseConditionalExpression(SqlTokenizer tokenizer, SqlStatement statement)
		{
			if (!tokenizer.LookaheadToken2().Equals("WHERE"))
			{
				return null;
			}
			tokenizer.NextToken();
			return ParseCondition(tokenizer, statement);
		}

		public static void ParseOrderByClause(SqlQueryStatement query, SqlTokenizer tokenizer)
		{
			if (tokenizer.LookaheadToken2().Equals("ORDER"))
			{
				tokenizer.NextToken();
				tokenizer.EnsureNextToken("BY");
				query.SetOrderBy(ParseOrderSpecs(tokenizer, query));
			}
		}

		/// <summary>
		/// ORDER BY 2 sorts by the second column of the select list (of the left query of a
		/// union): by its alias, or by the column itself when it has none. A position at or past
		/// a * waits for the list with the * expanded (SelectExecutor.RewriteQuery).
		/// </summary>
		internal static void ResolveOrderPositions(SqlQueryStatement query, SqlCollection<SqlColumn> columns)
		{
			SqlCollection<SqlOrderSpec> specs = query.GetOrderBy();
			int known = 0;
			while (columns != null && known < columns.Size() && !(columns.Get(known) is SqlWildcardColumn))
			{
				known++;
			}
			for (int i = 0; specs != null && columns != null && i < specs.Size(); i++)
			{
				SqlValueExpression position = specs.Get(i).GetExpr() as SqlValueExpression;
				int n;
				if (position != null && !position.IsParameter() && position.GetValueType() == SqlValueType.NUMBER && int.TryParse(position.GetValueAsString(), out n)
					&& n >= 1 && n <= known)
				{
					SqlColumn column = columns.Get(n - 1);
					SqlExpression target = column.HasAlias() ? new SqlGeneralColumn(column.GetAlias()) : (SqlExpression)column.Clone();
					specs.Set(i, new SqlOrderSpec(target, specs.Get(i).GetOrder(), specs.Get(i).IsNullsFirst(), specs.Get(i).HasNulls()));
				}
			}
		}

		private static SqlCollection<SqlOrderSpec> ParseOrderSpecs(SqlTokenizer tokenizer, SqlStatement statement)
		{
			SqlCollection<SqlOrderSpec> specs = new SqlCollection<SqlOrderSpec>();
			do
			{
				if (specs.Size() > 0)
				{
					tokenizer.NextToken();
				}
				SqlExpression expr = ParseOr(tokenizer, statement);
				SortOrder order = SortOrder.Asc;
				if (tokenizer.LookaheadToken2().Equals("ASC"))
				{
					tokenizer.NextToken();
				}
				else if (tokenizer.LookaheadToken2().Equals("DESC"))
				{
					tokenizer.NextToken();
					order = SortOrder.Desc;
				}
				bool hasNulls = false;
				bool nullsFirst = false;
				if (tokenizer.LookaheadToken2().Equals("NULLS"))
				{
					tokenizer.NextToken();
					hasNulls = true;
					if (tokenizer.LookaheadToken2().Equals("FIRST"))
					{
						tokenizer.NextToken();
						nullsFirst = true;
					}
					else
					{
						tokenizer.EnsureNextToken("LAST");
					}
				}
				specs.Add(new SqlOrderSpec(expr, order, nullsFirst, hasNulls));
			}
			while (tokenizer.LookaheadToken2().Equals(","));
			return specs;
		}

		/// <summary>
		/// LIMIT n [OFFSET m], LIMIT m, n, or OFFSET m [ROWS] [FETCH FIRST|NEXT n ROWS ONLY].
		/// </summary>
		public static void ParseLimitClause(SqlQueryStatement query, SqlTokenizer tokenizer)
		{
			if (tokenizer.LookaheadToken2().Equals("LIMIT"))
			{
				tokenizer.NextToken();
				SqlExpression first = ParseAdditive(tokenizer, query);
				if (tokenizer.LookaheadToken2().Equals(","))
				{
					tokenizer.NextToken();
					query.SetOffsetExpr(first);
					query.SetLimitExpr(ParseAdditive(tokenizer, query));
				}
				else
				{
					query.SetLimitExpr(first);
				}
			}
			if (tokenizer.LookaheadToken2().Equals("OFFSET"))
			{
				tokenizer.NextToken();
				query.SetOffsetExpr(ParseAdditive(tokenizer, query));
				if (tokenizer.LookaheadToken2().Equals("ROWS") || tokenizer.LookaheadToken2().Equals("ROW"))
				{
					tokenizer.NextToken();
				}
			}
			if (tokenizer.LookaheadToken2().Equals("FETCH"))
			{
				tokenizer.NextToken();
				if (!tokenizer.LookaheadToken2().Equals("FIRST"))
				{
					tokenizer.EnsureNextToken("NEXT");
				}
				else
				{
					tokenizer.NextToken();
				}
				query.SetLimitExpr(ParseAdditive(tokenizer, query));
				if (tokenizer.LookaheadToken2().Equals("ROWS") || tokenizer.LookaheadToken2().Equals("ROW"))
				{
					tokenizer.NextToken();
				}
				tokenizer.EnsureNextToken("ONLY");
			}
		}

		/// <summary>
		/// The clauses a statement kept in memory may carry: WHERE, ORDER BY and LIMIT, which
		/// are read and checked but not kept.
		/// </summary>
		public static void ParseLocalClauses(SqlStatement statement, SqlTokenizer tokenizer)
		{
			SqlConditionNode condition = ParseConditionalExpression(tokenizer, statement);
			if (condition != null)
			{
				statement.AddCondition(condition);
			}
			SqlSelectStatement holder = new SqlSelectStatement(statement.GetDialectProcessor());
			holder.SetParameterList(statement.GetParameterList());
			ParseOrderByClause(holder, tokenizer);
			ParseLimitClause(holder, tokenizer);
		}

		// ---- FROM sources

		private static SqlCollection<SqlTable> ParseTableList(SqlTokenizer tokenizer, SqlStatement statement)
		{
			SqlCollection<SqlTable> tables = new SqlCollection<SqlTable>();
			tables.Add(ParseJoinedTable(tokenizer, statement));
			while (tokenizer.LookaheadToken2().Equals(","))
			{
				tokenizer.NextToken();
				tables.Add(ParseJoinedTable(tokenizer, statement));
			}
			return tables;
		}

		internal static SqlTable ParseJoinedTable(SqlTokenizer tokenizer, SqlStatement statement)
		{
			SqlTable first = ParseTablePrimary(tokenizer, statement);
			SqlTable current = first;
			while (true)
			{
				bool outer;
				bool each;
				JoinType joinType;
				if (!ReadJoinKeywords(tokenizer, out joinType, out outer, out each))
				{
					break;
				}
				SqlTable next = ParseTablePrimary(tokenizer, statement);
				SqlConditionNode condition = null;
				if (tokenizer.LookaheadToken2().Equals("ON"))
				{
					tokenizer.NextToken();
					condition = ParseCondition(tokenizer, statement);
				}
				current.SetJoin(new SqlJoin(joinType, next, condition, each, outer));
				current = next;
			}
			return first;
		}

		private static bool ReadJoinKeywords(SqlTokenizer tokenizer, out JoinType joinType, out bool outer, out bool each)
		{
			outer = false;
			each = false;
			joinType = JoinType.INNER;
			SqlToken token = tokenizer.LookaheadToken2();
			int start = tokenizer.CurrentPosition();
			if (token.Equals("JOIN"))
			{
				tokenizer.NextToken();
			}
			else
			{
				if (token.Equals("INNER"))
				{
					joinType = JoinType.INNER;
				}
				else if (token.Equals("LEFT"))
				{
					joinType = JoinType.LEFT;
				}
				else if (token.Equals("RIGHT"))
				{
					joinType = JoinType.RIGHT;
				}
				else if (token.Equals("FULL"))
				{
					joinType = JoinType.FULL;
				}
				else if (token.Equals("CROSS"))
				{
					if (tokenizer.LookaheadToken(2).Equals("APPLY"))
					{
						return false;
					}
					joinType = JoinType.CROSS;
				}
				else if (token.Equals("NATURAL"))
				{
					joinType = JoinType.NATURAL;
				}
				else
				{
					return false;
				}
				tokenizer.NextToken();
				if (joinType == JoinType.LEFT && tokenizer.LookaheadToken2().Equals("SEMI"))
				{
					tokenizer.NextToken();
					joinType = JoinType.LEFT_SEMI;
				}
				else if (joinType == JoinType.LEFT && tokenizer.LookaheadToken2().Equals("ANTI"))
				{
					tokenizer.NextToken();
					joinType = JoinType.LEFT_ANTI;
				}
				if (tokenizer.LookaheadToken2().Equals("OUTER"))
				{
					tokenizer.NextToken();
					outer = true;
				}
				if (!tokenizer.LookaheadToken2().Equals("JOIN"))
				{
					tokenizer.Backtrack(start);
					return false;
				}
				tokenizer.NextToken();
			}
			if (tokenizer.LookaheadToken2().Equals("EACH"))
			{
				tokenizer.NextToken();
				each = true;
			}
			return true;
		}

		private static SqlTable ParseTablePrimary(SqlTokenizer tokenizer, SqlStatement statement)
		{
			Dialect dialect = DialectOf(statement);
			SqlToken token = tokenizer.LookaheadToken2();
			SqlTable table;
			if (token.Kind == TokenKind.Open)
			{
				if (StartsQuery(tokenizer, 2))
				{
					SqlQueryStatement query = ParseParenthesizedQuery(tokenizer, statement);
					table = new SqlTable(query, ParseAlias(tokenizer, dialect));
				}
				else
				{
					tokenizer.NextToken();
					SqlTable nested = ParseJoinedTable(tokenizer, statement);
					tokenizer.EnsureNextToken(")");
					table = new SqlTable(ParseAlias(tokenizer, dialect), nested);
				}
			}
			else if (token.Kind == TokenKind.ESCInitiator)
			{
				tokenizer.NextToken();
				tokenizer.EnsureNextToken("oj");
				table = ParseJoinedTable(tokenizer, statement);
				if (tokenizer.LookaheadToken2().Kind != TokenKind.ESCTerminator)
				{
					throw tokenizer.MalformedSql("Expected '}'.");
				}
				tokenizer.NextToken();
				return table;
			}
			else
			{
				if (!SqlTokenizer.IsName(token) || (token.Kind == TokenKind.Keyword && !token.Quoted))
				{
					throw tokenizer.MalformedSql(token.IsEmpty()
						? "Expected a table name but the statement ended."
						: string.Format("Expected a table name but found '{0}'.", token.Value));
				}
				string[] parts = ToThreeParts(ParseQualifiedName(tokenizer, dialect));
				if (tokenizer.LookaheadToken2().Kind == TokenKind.Open)
				{
					string name = parts[1] == null ? parts[2] : parts[1] + "." + parts[2];
					SqlFormulaColumn function = ParseFunction(name, tokenizer, statement);
					string functionAlias = ParseAlias(tokenizer, dialect);
					table = new SqlTable(null, null, name, functionAlias, null, null, null, function, null);
				}
				else
				{
					table = new SqlTable(parts[0], parts[1], parts[2], ParseAlias(tokenizer, dialect));
				}
			}
			SqlCrossApply last = null;
			while (tokenizer.LookaheadToken2().Equals("CROSS") && tokenizer.LookaheadToken(2).Equals("APPLY"))
			{
				tokenizer.NextToken();
				tokenizer.NextToken();
				SqlCrossApply apply = ParseCrossApply(tokenizer, statement);
				if (last == null)
				{
					table.SetCrossApply(apply);
				}
				else
				{
					last.SetCrossApply(apply);
				}
				last = apply;
			}
			return table;
		}

		private static SqlCrossApply ParseCrossApply(SqlTokenizer tokenizer, SqlStatement statement)
		{
			Dialect dialect = DialectOf(statement);
			string name = string.Join(".", ParseQualifiedName(tokenizer, dialect));
			SqlFormulaColumn function = ParseFunction(name, tokenizer, statement);
			SqlCollection<SqlColumnDefinition> definitions = new SqlCollection<SqlColumnDefinition>();
			if (tokenizer.LookaheadToken2().Equals("WITH"))
			{
				tokenizer.NextToken();
				tokenizer.EnsureNextToken("(");
				do
				{
					if (definitions.Size() > 0)
					{
						tokenizer.NextToken();
					}
					SqlColumnDefinition definition = new SqlColumnDefinition();
					definition.ColumnName = ReadName(tokenizer, dialect);
					DataTypeDefinition type = DialectUtilities.ParseDataType(tokenizer, null);
					definition.DataType = type.GetDataType();
					if (type.GetFactors().Length >= 1)
					{
						definition.ColumnSize = type.GetFactors()[0];
					}
					if (type.GetFactors().Length >= 2)
					{
						definition.Scale = type.GetFactors()[1];
					}
					if (tokenizer.LookaheadToken2().Kind == TokenKind.Str)
					{
						definition.Path = tokenizer.NextToken().Value;
					}
					definitions.Add(definition);
				}
				while (tokenizer.LookaheadToken2().Equals(","));
				tokenizer.EnsureNextToken(")");
			}
			string alias = ParseAlias(tokenizer, dialect);
			return new SqlCrossApply(function, definitions, alias ?? function.GetColumnName(), null);
		}

		// ---- queries

		/// <summary>
		/// Reads a query: SELECTs joined by UNION [ALL], EXCEPT or INTERSECT, with ORDER BY and
		/// LIMIT after the last one applying to the whole.
		/// </summary>
		public static SqlQueryStatement ParseQuery(SqlTokenizer tokenizer, Dialect dialect, SqlCollection<SqlValueExpression> parameters)
		{
			bool parenthesized;
			SqlQueryStatement left = ParseQueryTerm(tokenizer, dialect, parameters, out parenthesized);
			SqlQueryStatement last = left;
			bool lastParenthesized = parenthesized;
			while (true)
			{
				SqlToken token = tokenizer.LookaheadToken2();
				UnionType unionType;
				if (token.Equals("UNION"))
				{
					tokenizer.NextToken();
					unionType = UnionType.UNION;
					if (tokenizer.LookaheadToken2().Equals("ALL"))
					{
						tokenizer.NextToken();
						unionType = UnionType.UNION_ALL;
					}
					else if (tokenizer.LookaheadToken2().Equals("DISTINCT"))
					{
						tokenizer.NextToken();
					}
				}
				else if (token.Equals("EXCEPT") || token.Equals("MINUS"))
				{
					tokenizer.NextToken();
					unionType = UnionType.EXCEPT;
				}
				else if (token.Equals("INTERSECT"))
				{
					tokenizer.NextToken();
					unionType = UnionType.INTERSECT;
				}
				else
				{
					break;
				}
				SqlQueryStatement right = ParseQueryTerm(tokenizer, dialect, parameters, out lastParenthesized);
				SqlSelectUnionStatement union = new SqlSelectUnionStatement(left, dialect);
				union.SetParameterList(left.GetParameterList());
				union.SetUnionType(unionType);
				union.SetRight(right);
				left = union;
				last = right;
			}
			if (parenthesized && left == last)
			{
				if (left.GetOrderBy().Size() == 0)
				{
					ParseOrderByClause(left, tokenizer);
				}
				if (left.GetLimitExpr() == null && left.GetOffsetExpr() == null)
				{
					ParseLimitClause(left, tokenizer);
				}
			}
			if (left is SqlSelectUnionStatement)
			{
				if (!lastParenthesized)
				{
					left.SetOrderBy(last.GetOrderBy());
					left.SetLimitExpr(last.GetLimitExpr());
					left.SetOffsetExpr(last.GetOffsetExpr());
					last.SetOrderBy(null);
					last.SetLimitExpr(null);
					last.SetOffsetExpr(null);
				}
				if (left.GetOrderBy().Size() == 0)
				{
					ParseOrderByClause(left, tokenizer);
				}
				if (left.GetLimitExpr() == null && left.GetOffsetExpr() == null)
				{
					ParseLimitClause(left, tokenizer);
				}
			}
			ResolveOrderPositions(left, left.GetColumns());
			return left;
		}

		private static SqlQueryStatement ParseQueryTerm(SqlTokenizer tokenizer, Dialect dialect, SqlCollection<SqlValueExpression> parameters, out bool parenthesized)
		{
			if (tokenizer.LookaheadToken2().Kind == TokenKind.Open)
			{
				tokenizer.NextToken();
				SqlQueryStatement inner = ParseQuery(tokenizer, dialect, parameters);
				tokenizer.EnsureNextToken(")");
				parenthesized = true;
				return inner;
			}
			parenthesized = false;
			SqlSelectStatement select = new SqlSelectStatement(dialect);
			if (parameters != null)
			{
				select.SetParameterList(parameters);
			}
			SqlTable into;
			string intoDatabase;
			ParseSelect(select, tokenizer, out into, out intoDatabase);
			if (into != null)
			{
				throw tokenizer.MalformedSql("SELECT INTO is not allowed here.");
			}
			return select;
		}

		public static void ParseSelect(SqlSelectStatement select, SqlTokenizer tokenizer)
		{
			SqlTable into;
			string intoDatabase;
			ParseSelect(select, tokenizer, out into, out intoDatabase);
			if (into != null)
			{
				throw tokenizer.MalformedSql("SELECT INTO is not allowed here.");
			}
		}

		internal static void ParseSelect(SqlSelectStatement select, SqlTokenizer tokenizer, out SqlTable into, out string intoDatabase)
		{
			Dialect dialect = select.GetDialectProcessor();
			into = null;
			intoDatabase = null;
			tokenizer.EnsureNextToken("SELECT");
			if (tokenizer.LookaheadToken2().Equals("DISTINCT"))
			{
				tokenizer.NextToken();
				select.SetDistinct(true);
			}
			else if (tokenizer.LookaheadToken2().Equals("ALL"))
			{
				tokenizer.NextToken();
			}
			if (tokenizer.LookaheadToken2().Equals("TOP"))
			{
				tokenizer.NextToken();
				select.SetLimitExpr(tokenizer.LookaheadToken2().Kind == TokenKind.Open ? ParsePrimary(tokenizer, select) : ParseUnary(tokenizer, select));
			}
			SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
			columns.Add(ParseSelectItem(tokenizer, select));
			while (tokenizer.LookaheadToken2().Equals(","))
			{
				tokenizer.NextToken();
				columns.Add(ParseSelectItem(tokenizer, select));
			}
			select.SetColumns(columns);
			if (tokenizer.LookaheadToken2().Equals("INTO"))
			{
				tokenizer.NextToken();
				string[] parts = ToThreeParts(ParseQualifiedName(tokenizer, dialect));
				into = new SqlTable(parts[0], parts[1], parts[2]);
				if (tokenizer.LookaheadToken2().Equals("IN"))
				{
					tokenizer.NextToken();
					SqlToken database = tokenizer.EnsureNextToken();
					intoDatabase = database.Value;
				}
			}
			if (tokenizer.LookaheadToken2().Equals("FROM"))
			{
				tokenizer.NextToken();
				if (tokenizer.LookaheadToken2().Equals("LAST") && SqlTokenizer.IsName(tokenizer.LookaheadToken(2)) && tokenizer.LookaheadToken(2).Kind != TokenKind.Keyword)
				{
					tokenizer.NextToken();
					select.SetFromLast(true);
				}
				select.SetTables(ParseTableList(tokenizer, select));
			}
			select.SetCriteria(ParseConditionalExpression(tokenizer, select));
			if (tokenizer.LookaheadToken2().Equals("GROUP"))
			{
				tokenizer.NextToken();
				bool each = false;
				if (tokenizer.LookaheadToken2().Equals("EACH"))
				{
					tokenizer.NextToken();
					each = true;
				}
				tokenizer.EnsureNextToken("BY");
				select.SetGroupByClause(ParseExpressionList(tokenizer, select), each);
			}
			if (tokenizer.LookaheadToken2().Equals("HAVING"))
			{
				tokenizer.NextToken();
				select.SetHavingClause(ParseCondition(tokenizer, select));
			}
			ParseOrderByClause(select, tokenizer);
			if (select.GetLimitExpr() == null)
			{
				ParseLimitClause(select, tokenizer);
			}
			if (tokenizer.LookaheadToken2().Equals("OPTION") && tokenizer.LookaheadToken(2).Kind == TokenKind.Open)
			{
				tokenizer.NextToken();
				tokenizer.NextToken();
				tokenizer.MarkStart();
				int depth = 1;
				while (true)
				{
					SqlToken token = tokenizer.LookaheadToken2();
					if (token.IsEmpty())
					{
						throw tokenizer.MalformedSql("Expected ')' to close OPTION.");
					}
					if (token.Kind == TokenKind.Open)
					{
						depth++;
					}
					else if (token.Kind == TokenKind.Close && --depth == 0)
					{
						break;
					}
					tokenizer.NextToken();
				}
				select.SetOption(tokenizer.GetMarkedText());
				tokenizer.NextToken();
			}
		}

		private static SqlColumn ParseSelectItem(SqlTokenizer tokenizer, SqlStatement statement)
		{
			SqlExpression expr = ParseOr(tokenizer, statement);
			string alias = expr is SqlWildcardColumn ? null : ParseAlias(tokenizer, statement.GetDialectProcessor());
			return ToColumn(expr, alias);
		}

		/// <summary>
		/// Makes a select-list item of an expression, with the alias when one is given.
		/// </summary>
		internal static SqlColumn ToColumn(SqlExpression expr, string alias)
		{
			if (expr is SqlColumn)
			{
				SqlColumn column = (SqlColumn)expr;
				if (alias != null)
				{
					column.SetAlias(alias);
				}
				return column;
			}
			if (expr is SqlValueExpression)
			{
				return new SqlConstantColumn(alias, (SqlValueExpression)expr);
			}
			if (expr is SqlOperationExpression)
			{
				return new SqlOperationColumn(alias, (SqlOperationExpression)expr);
			}
			if (expr is SqlSubQueryExpression)
			{
				return new SqlSubQueryColumn(alias, (SqlSubQueryExpression)expr);
			}
			SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();
			parameters.Add(expr);
			return alias == null ? new SqlFormulaColumn("EXPR", parameters) : new SqlFormulaColumn("EXPR", alias, parameters);
		}

		// ---- statements

		/// <summary>
		/// OUTPUT columns [INTO table], when the next token is OUTPUT.
		/// </summary>
		private static void ParseOutputClause(SqlStatement statement, SqlTokenizer tokenizer)
		{
			if (!tokenizer.LookaheadToken2().Equals("OUTPUT"))
			{
				return;
			}
			tokenizer.NextToken();
			SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
			columns.Add(ParseSelectItem(tokenizer, statement));
			while (tokenizer.LookaheadToken2().Equals(","))
			{
				tokenizer.NextToken();
				columns.Add(ParseSelectItem(tokenizer, statement));
			}
			SqlTable into = null;
			if (tokenizer.LookaheadToken2().Equals("INTO"))
			{
				tokenizer.NextToken();
				string[] parts = ToThreeParts(ParseQualifiedName(tokenizer, statement.GetDialectProcessor()));
				into = new SqlTable(parts[0], parts[1], parts[2]);
			}
			statement.SetOutputClause(new SqlOutputClause(columns, into));
		}

		internal static void ParseXsert(SqlXsertStatement statement, SqlTokenizer tokenizer, string keyword)
		{
			Dialect dialect = statement.GetDialectProcessor();
			tokenizer.EnsureNextToken(keyword);
			if (tokenizer.LookaheadToken2().Equals("INTO"))
			{
				tokenizer.NextToken();
			}
			string[] parts = ToThreeParts(ParseQualifiedName(tokenizer, dialect));
			statement.SetTable(new SqlTable(parts[0], parts[1], parts[2]));
			List<SqlColumn> names = new List<SqlColumn>();
			if (tokenizer.LookaheadToken2().Kind == TokenKind.Open && !StartsQuery(tokenizer, 2))
			{
				tokenizer.NextToken();
				do
				{
					if (names.Count > 0)
					{
						tokenizer.NextToken();
					}
					string[] columnParts = ParseQualifiedName(tokenizer, dialect);
					names.Add(new SqlGeneralColumn(columnParts[columnParts.Length - 1]));
				}
				while (tokenizer.LookaheadToken2().Equals(","));
				tokenizer.EnsureNextToken(")");
			}
			ParseOutputClause(statement, tokenizer);
			SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
			if (tokenizer.LookaheadToken2().Equals("VALUES"))
			{
				tokenizer.NextToken();
				SqlCollection<SqlCollection<SqlExpression>> rows = new SqlCollection<SqlCollection<SqlExpression>>();
				do
				{
					if (rows.Size() > 0)
					{
						tokenizer.NextToken();
					}
					tokenizer.EnsureNextToken("(");
					SqlCollection<SqlExpression> row = ParseExpressionList(tokenizer, statement);
					tokenizer.EnsureNextToken(")");
					if (names.Count > 0 && row.Size() != names.Count)
					{
						throw tokenizer.MalformedSql("The number of values does not match the number of columns.");
					}
					if (rows.Size() > 0 && row.Size() != rows.Get(0).Size())
					{
						throw tokenizer.MalformedSql("Every VALUES row must have the same number of values.");
					}
					rows.Add(row);
				}
				while (tokenizer.LookaheadToken2().Equals(","));
				SqlCollection<SqlExpression> first = rows.Get(0);
				for (int i = 0; i < first.Size(); i++)
				{
					string name = names.Count > 0 ? names[i].GetColumnName() : null;
					columns.Add(new SqlGeneralColumn(name, first.Get(i)));
				}
				rows.RemoveAt(0);
				statement.SetValues(rows);
			}
			else if (tokenizer.LookaheadToken2().Equals("SELECT") || tokenizer.LookaheadToken2().Kind == TokenKind.Open)
			{
				foreach (SqlColumn name in names)
				{
					columns.Add(name);
				}
				statement.SetSelect(ParseQuery(tokenizer, dialect, statement.GetParameterList()));
			}
			else
			{
				throw tokenizer.MalformedSql("Expected VALUES or SELECT.");
			}
			statement.SetColumns(columns);
		}

		internal static void ParseUpdate(SqlUpdateStatement statement, SqlTokenizer tokenizer)
		{
			Dialect dialect = statement.GetDialectProcessor();
			tokenizer.EnsureNextToken("UPDATE");
			string[] parts = ToThreeParts(ParseQualifiedName(tokenizer, dialect));
			string alias = null;
			if (!tokenizer.LookaheadToken2().Equals("SET"))
			{
				alias = ParseAlias(tokenizer, dialect);
			}
			statement.SetTable(new SqlTable(parts[0], parts[1], parts[2], alias));
			if (tokenizer.LookaheadToken2().Equals("SELECT") || tokenizer.LookaheadToken2().Kind == TokenKind.Open)
			{
				statement.SetSelect(ParseQuery(tokenizer, dialect, statement.GetParameterList()));
				return;
			}
			tokenizer.EnsureNextToken("SET");
			SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
			do
			{
				if (columns.Size() > 0)
				{
					tokenizer.NextToken();
				}
				List<string> names = new List<string>(ParseQualifiedName(tokenizer, dialect));
				tokenizer.EnsureNextToken("=");
				SqlExpression value = ParseOr(tokenizer, statement);
				columns.Add(new SqlGeneralColumn(TableOf(names, names.Count - 1), names[names.Count - 1], value));
			}
			while (tokenizer.LookaheadToken2().Equals(","));
			statement.SetColumns(columns);
			ParseOutputClause(statement, tokenizer);
			if (tokenizer.LookaheadToken2().Equals("FROM"))
			{
				tokenizer.NextToken();
				statement.SetFromClause(ParseTableList(tokenizer, statement));
			}
			statement.SetCriteria(ParseConditionalExpression(tokenizer, statement));
		}

		internal static void ParseDelete(SqlDeleteStatement statement, SqlTokenizer tokenizer)
		{
			Dialect dialect = statement.GetDialectProcessor();
			tokenizer.EnsureNextToken("DELETE");
			if (tokenizer.LookaheadToken2().Equals("FROM"))
			{
				tokenizer.NextToken();
			}
			string[] parts = ToThreeParts(ParseQualifiedName(tokenizer, dialect));
			string alias = ParseAlias(tokenizer, dialect);
			statement.SetTable(new SqlTable(parts[0], parts[1], parts[2], alias));
			ParseOutputClause(statement, tokenizer);
			if (tokenizer.LookaheadToken2().Equals("SELECT") || tokenizer.LookaheadToken2().Kind == TokenKind.Open)
			{
				statement.SetSelect(ParseQuery(tokenizer, dialect, statement.GetParameterList()));
				return;
			}
			statement.SetCriteria(ParseConditionalExpression(tokenizer, statement));
		}

		/// <summary>
		/// EXEC[UTE] procedure [@name = value | value], ..., CALL procedure(values) or
		/// {call procedure(values)}.
		/// </summary>
		internal static void ParseExec(SqlExecStatement statement, SqlTokenizer tokenizer)
		{
			Dialect dialect = statement.GetDialectProcessor();
			bool escaped = false;
			if (tokenizer.LookaheadToken2().Kind == TokenKind.ESCInitiator)
			{
				tokenizer.NextToken();
				escaped = true;
			}
			SqlToken keyword = tokenizer.NextToken();
			bool call = keyword.Equals("CALL");
			if (!call && !keyword.Equals("EXEC") && !keyword.Equals("EXECUTE"))
			{
				throw tokenizer.MalformedSql("Expected EXEC, EXECUTE or CALL.");
			}
			statement.SetCall(call || escaped);
			string[] parts = ToThreeParts(ParseQualifiedName(tokenizer, dialect));
			statement.SetTable(new SqlTable(parts[0], parts[1], parts[2]));
			SqlCollection<SqlColumn> arguments = new SqlCollection<SqlColumn>();
			bool parenthesized = tokenizer.LookaheadToken2().Kind == TokenKind.Open;
			if (parenthesized)
			{
				tokenizer.NextToken();
			}
			SqlToken next = tokenizer.LookaheadToken2();
			bool hasArguments = parenthesized ? next.Kind != TokenKind.Close
				: !(next.IsEmpty() || next.Equals(";") || next.Kind == TokenKind.ESCTerminator);
			if (hasArguments)
			{
				do
				{
					if (arguments.Size() > 0)
					{
						tokenizer.NextToken();
					}
					SqlToken first = tokenizer.LookaheadToken2();
					SqlToken second = tokenizer.LookaheadToken(2);
					if (first.Kind == TokenKind.Parameter && second.Kind == TokenKind.Operator && second.Value == "=")
					{
						tokenizer.NextToken();
						tokenizer.NextToken();
						arguments.Add(new SqlGeneralColumn(first.Value, ParseOr(tokenizer, statement)));
					}
					else
					{
						arguments.Add(new SqlGeneralColumn(null, ParseOr(tokenizer, statement)));
					}
				}
				while (tokenizer.LookaheadToken2().Equals(","));
			}
			if (parenthesized)
			{
				tokenizer.EnsureNextToken(")");
			}
			if (escaped)
			{
				if (tokenizer.LookaheadToken2().Kind != TokenKind.ESCTerminator)
				{
					throw tokenizer.MalformedSql("Expected '}'.");
				}
				tokenizer.NextToken();
			}
			statement.SetColumns(arguments);
		}

		internal static void ParseCreateTable(SqlCreateTableStatement statement, SqlTokenizer tokenizer)
		{
			Dialect dialect = statement.GetDialectProcessor() ?? Dialect.Default;
			tokenizer.EnsureNextToken("CREATE");
			tokenizer.EnsureNextToken("TABLE");
			if (tokenizer.LookaheadToken2().Equals("IF"))
			{
				tokenizer.NextToken();
				tokenizer.EnsureNextToken("NOT");
				tokenizer.EnsureNextToken("EXISTS");
				statement.SetCreateIfNotExists(true);
			}
			string[] parts = ToThreeParts(ParseQualifiedName(tokenizer, statement.GetDialectProcessor()));
			statement.SetTable(new SqlTable(parts[0], parts[1], parts[2]));
			tokenizer.EnsureNextToken("(");
			SqlCollection<SqlColumnDefinition> definitions = new SqlCollection<SqlColumnDefinition>();
			bool first = true;
			while (first || tokenizer.LookaheadToken2().Equals(","))
			{
				if (!first)
				{
					tokenizer.NextToken();
				}
				first = false;
				if (tokenizer.LookaheadToken2().Equals("PRIMARY") && tokenizer.LookaheadToken(2).Equals("KEY"))
				{
					tokenizer.NextToken();
					tokenizer.NextToken();
					tokenizer.EnsureNextToken("(");
					bool firstKey = true;
					while (firstKey || tokenizer.LookaheadToken2().Equals(","))
					{
						if (!firstKey)
						{
							tokenizer.NextToken();
						}
						firstKey = false;
						string keyName = ReadName(tokenizer, statement.GetDialectProcessor());
						foreach (SqlColumnDefinition definition in definitions)
						{
							if (string.Equals(definition.ColumnName, keyName, StringComparison.OrdinalIgnoreCase))
							{
								definition.IsKey = true;
							}
						}
					}
					tokenizer.EnsureNextToken(")");
					continue;
				}
				definitions.Add(dialect.ParseColumnDefinition(tokenizer));
			}
			tokenizer.EnsureNextToken(")");
			statement.SetColumnDefinition(definitions);
		}

		internal static void ParseDrop(SqlDropStatement statement, SqlTokenizer tokenizer)
		{
			tokenizer.EnsureNextToken("DROP");
			tokenizer.EnsureNextToken("TABLE");
			if (tokenizer.LookaheadToken2().Equals("IF"))
			{
				tokenizer.NextToken();
				tokenizer.EnsureNextToken("EXISTS");
				statement.SetIfExists(true);
			}
			string[] parts = ToThreeParts(ParseQualifiedName(tokenizer, statement.GetDialectProcessor()));
			statement.SetTable(new SqlTable(parts[0], parts[1], parts[2]));
		}

		internal static void ParseAlterTable(SqlAlterTableStatement statement, SqlTokenizer tokenizer)
		{
			Dialect dialect = statement.GetDialectProcessor() ?? Dialect.Default;
			tokenizer.EnsureNextToken("ALTER");
			tokenizer.EnsureNextToken("TABLE");
			if (tokenizer.LookaheadToken2().Equals("IF"))
			{
				tokenizer.NextToken();
				tokenizer.EnsureNextToken("EXISTS");
				statement.SetIfExists(true);
			}
			string[] parts = ToThreeParts(ParseQualifiedName(tokenizer, statement.GetDialectProcessor()));
			statement.SetTable(new SqlTable(parts[0], parts[1], parts[2]));
			AlterAction action = dialect.ParseAlterAction(tokenizer);
			if (action == null)
			{
				throw tokenizer.MalformedSql("Unknown ALTER TABLE action.");
			}
			statement.SetAlterTableAction(action);
		}

		private static SqlCollection<SqlCacheOption> ParseCacheOptions(SqlTokenizer tokenizer)
		{
			SqlCollection<SqlCacheOption> options = new SqlCollection<SqlCacheOption>();
			if (!tokenizer.LookaheadToken2().Equals("WITH"))
			{
				return options;
			}
			tokenizer.NextToken();
			do
			{
				if (options.Size() > 0)
				{
					tokenizer.NextToken();
				}
				string name = tokenizer.NextIdentifier().Value;
				string value = null;
				if (tokenizer.LookaheadToken2().Equals("="))
				{
					tokenizer.NextToken();
					value = tokenizer.EnsureNextToken().Value;
				}
				options.Add(new SqlCacheOption(name, value));
			}
			while (tokenizer.LookaheadToken2().Equals(","));
			return options;
		}

		private static bool StartsStatementQuery(SqlTokenizer tokenizer)
		{
			return tokenizer.LookaheadToken2().Equals("SELECT") || (tokenizer.LookaheadToken2().Kind == TokenKind.Open && StartsQuery(tokenizer, 2));
		}

		internal static void ParseCache(SqlCacheStatement statement, SqlTokenizer tokenizer)
		{
			Dialect dialect = statement.GetDialectProcessor();
			tokenizer.EnsureNextToken("CACHE");
			SqlToken token = tokenizer.LookaheadToken2();
			if (token.Equals("RENAME") && !tokenizer.LookaheadToken(2).IsEmpty() && !StartsStatementQuery(tokenizer))
			{
				tokenizer.NextToken();
				string[] parts = ToThreeParts(ParseQualifiedName(tokenizer, dialect));
				statement.SetTable(new SqlTable(parts[0], parts[1], parts[2]));
				tokenizer.EnsureNextToken("TO");
				statement.SetNewTableName(ReadName(tokenizer, dialect));
				return;
			}
			if ((token.Equals("BEGIN") || token.Equals("COMMIT") || token.Equals("ROLLBACK")) && tokenizer.LookaheadToken(2).Equals("TRANSACTION"))
			{
				tokenizer.NextToken();
				tokenizer.NextToken();
				string id = null;
				if (!tokenizer.LookaheadToken2().IsEmpty() && !tokenizer.LookaheadToken2().Equals(";"))
				{
					id = tokenizer.NextToken().Value;
				}
				statement.SetTransaction(token.Value, id);
				return;
			}
			if (!StartsStatementQuery(tokenizer) && !tokenizer.LookaheadToken2().Equals("WITH"))
			{
				string[] parts = ToThreeParts(ParseQualifiedName(tokenizer, dialect));
				statement.SetTable(new SqlTable(parts[0], parts[1], parts[2]));
			}
			statement.SetOptions(ParseCacheOptions(tokenizer));
			if (StartsStatementQuery(tokenizer))
			{
				statement.SetCacheStatement(ParseQuery(tokenizer, dialect, statement.GetParameterList()));
			}
			else if (statement.GetTable() != null)
			{
				SqlSelectStatement select = new SqlSelectStatement(dialect);
				SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
				columns.Add(new SqlWildcardColumn());
				select.SetColumns(columns);
				select.SetTable((SqlTable)statement.GetTable().Clone());
				statement.SetCacheStatement(select);
			}
			else
			{
				throw tokenizer.MalformedSql("CACHE needs a table or a query.");
			}
		}

		internal static void ParseReplicate(SqlReplicateStatement statement, SqlTokenizer tokenizer)
		{
			Dialect dialect = statement.GetDialectProcessor();
			tokenizer.EnsureNextToken("REPLICATE");
			if (tokenizer.LookaheadToken2().Equals("ALL"))
			{
				tokenizer.NextToken();
				statement.SetReplicateAll(true);
				while (true)
				{
					if (tokenizer.LookaheadToken2().Equals("INCLUDE"))
					{
						tokenizer.NextToken();
						statement.SetIncludedTables(ParseTableNames(tokenizer, dialect));
					}
					else if (tokenizer.LookaheadToken2().Equals("EXCLUDE") && tokenizer.LookaheadToken(2).Equals("COLUMNS"))
					{
						tokenizer.NextToken();
						tokenizer.NextToken();
						SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
						foreach (SqlTable name in ParseTableNames(tokenizer, dialect))
						{
							columns.Add(new SqlGeneralColumn(name.GetSchema() == null ? null : new SqlTable(name.GetCatalog(), null, name.GetSchema()), name.GetName()));
						}
						statement.SetExcludedColumns(columns);
					}
					else if (tokenizer.LookaheadToken2().Equals("EXCLUDE"))
					{
						tokenizer.NextToken();
						statement.SetExcludedTables(ParseTableNames(tokenizer, dialect));
					}
					else
					{
						break;
					}
				}
				statement.SetOptions(ParseCacheOptions(tokenizer));
				return;
			}
			if (!StartsStatementQuery(tokenizer) && !tokenizer.LookaheadToken2().Equals("WITH"))
			{
				string[] parts = ToThreeParts(ParseQualifiedName(tokenizer, dialect));
				statement.SetTable(new SqlTable(parts[0], parts[1], parts[2]));
			}
			statement.SetOptions(ParseCacheOptions(tokenizer));
			if (StartsStatementQuery(tokenizer))
			{
				statement.SetCacheStatement(ParseQuery(tokenizer, dialect, statement.GetParameterList()));
			}
			else if (statement.GetTable() != null)
			{
				SqlSelectStatement select = new SqlSelectStatement(dialect);
				SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
				columns.Add(new SqlWildcardColumn());
				select.SetColumns(columns);
				select.SetTable((SqlTable)statement.GetTable().Clone());
				statement.SetCacheStatement(select);
			}
			else
			{
				throw tokenizer.MalformedSql("REPLICATE needs a table or a query.");
			}
		}

		private static SqlCollection<SqlTable> ParseTableNames(SqlTokenizer tokenizer, Dialect dialect)
		{
			SqlCollection<SqlTable> tables = new SqlCollection<SqlTable>();
			tokenizer.EnsureNextToken("(");
			do
			{
				if (tables.Size() > 0)
				{
					tokenizer.NextToken();
				}
				string[] parts = ToThreeParts(ParseQualifiedName(tokenizer, dialect));
				tables.Add(new SqlTable(parts[0], parts[1], parts[2]));
			}
			while (tokenizer.LookaheadToken2().Equals(","));
			tokenizer.EnsureNextToken(")");
			return tables;
		}

		internal static void ParseCheckCache(SqlCheckCacheStatement statement, SqlTokenizer tokenizer)
		{
			Dialect dialect = statement.GetDialectProcessor();
			tokenizer.EnsureNextToken("CHECKCACHE");
			string[] parts = ToThreeParts(ParseQualifiedName(tokenizer, dialect));
			statement.SetTable(new SqlTable(parts[0], parts[1], parts[2]));
			if (tokenizer.LookaheadToken2().Equals("AGAINST"))
			{
				tokenizer.NextToken();
				string[] against = ToThreeParts(ParseQualifiedName(tokenizer, dialect));
				statement.SetAgainstTable(new SqlTable(against[0], against[1], against[2]));
			}
			if (tokenizer.LookaheadToken2().Equals("WITH"))
			{
				tokenizer.NextToken();
				tokenizer.EnsureNextToken("REPAIR");
				statement.SetRepair(true);
				SqlExpression start = null;
				SqlExpression end = null;
				if (tokenizer.LookaheadToken2().Equals("START"))
				{
					tokenizer.NextToken();
					start = ParseAdditive(tokenizer, statement);
				}
				if (tokenizer.LookaheadToken2().Equals("END"))
				{
					tokenizer.NextToken();
					end = ParseAdditive(tokenizer, statement);
				}
				statement.SetRange(start, end);
			}
		}

		internal static void ParseMerge(SqlMergeStatement statement, SqlTokenizer tokenizer)
		{
			Dialect dialect = statement.GetDialectProcessor();
			tokenizer.EnsureNextToken("MERGE");
			if (tokenizer.LookaheadToken2().Equals("INTO"))
			{
				tokenizer.NextToken();
			}
			string[] parts = ToThreeParts(ParseQualifiedName(tokenizer, dialect));
			statement.SetTable(new SqlTable(parts[0], parts[1], parts[2], ParseAlias(tokenizer, dialect)));
			tokenizer.EnsureNextToken("USING");
			statement.SetSourceTable(ParseTablePrimary(tokenizer, statement));
			tokenizer.EnsureNextToken("ON");
			statement.SetCondition(ParseCondition(tokenizer, statement));
			while (tokenizer.LookaheadToken2().Equals("WHEN"))
			{
				tokenizer.NextToken();
				bool matched = true;
				if (tokenizer.LookaheadToken2().Equals("NOT"))
				{
					tokenizer.NextToken();
					matched = false;
				}
				tokenizer.EnsureNextToken("MATCHED");
				tokenizer.EnsureNextToken("THEN");
				if (matched)
				{
					if (tokenizer.LookaheadToken2().Equals("DELETE"))
					{
						tokenizer.NextToken();
						statement.SetMatchedSpec(new SqlMergeDeleteSpec());
						continue;
					}
					tokenizer.EnsureNextToken("UPDATE");
					tokenizer.EnsureNextToken("SET");
					SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
					do
					{
						if (columns.Size() > 0)
						{
							tokenizer.NextToken();
						}
						List<string> names = new List<string>(ParseQualifiedName(tokenizer, dialect));
						tokenizer.EnsureNextToken("=");
						columns.Add(new SqlGeneralColumn(TableOf(names, names.Count - 1), names[names.Count - 1], ParseOr(tokenizer, statement)));
					}
					while (tokenizer.LookaheadToken2().Equals(","));
					statement.SetMatchedSpec(new SqlMergeUpdateSpec(columns));
				}
				else
				{
					tokenizer.EnsureNextToken("INSERT");
					List<string> names = new List<string>();
					if (tokenizer.LookaheadToken2().Kind == TokenKind.Open)
					{
						tokenizer.NextToken();
						do
						{
							if (names.Count > 0)
							{
								tokenizer.NextToken();
							}
							string[] columnParts = ParseQualifiedName(tokenizer, dialect);
							names.Add(columnParts[columnParts.Length - 1]);
						}
						while (tokenizer.LookaheadToken2().Equals(","));
						tokenizer.EnsureNextToken(")");
					}
					tokenizer.EnsureNextToken("VALUES");
					tokenizer.EnsureNextToken("(");
					SqlCollection<SqlExpression> values = ParseExpressionList(tokenizer, statement);
					tokenizer.EnsureNextToken(")");
					if (names.Count > 0 && names.Count != values.Size())
					{
						throw tokenizer.MalformedSql("The number of values does not match the number of columns.");
					}
					SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
					for (int i = 0; i < values.Size(); i++)
					{
						columns.Add(new SqlGeneralColumn(names.Count > 0 ? names[i] : null, values.Get(i)));
					}
					statement.SetNotMatchedSpec(new SqlMergeInsertSpec(columns));
				}
			}
		}
	}
}
