using System;
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	/// <summary>
	/// A statement together with its text and kind. Parse and ParseAll read text; a statement
	/// that cannot be read leaves no statement and keeps the error in failedParseException, which
	/// the caller throws when it needs the statement.
	/// </summary>
	public partial class SqlParser : ISqlCloneable
	{
		public Exception failedParseException;

		private string original;
		private SqlStatement statement;
		private StatementType statementType;
		private Dialect dialect;

		public SqlParser(SqlStatement statement)
			: this(null, statement, TypeOf(statement))
		{
		}

		public SqlParser(string original, SqlStatement statement, StatementType statementType)
		{
			this.original = original;
			this.statement = statement;
			this.statementType = statementType;
			dialect = statement == null ? null : statement.GetDialectProcessor();
		}

		public static SqlParser Parse(string text)
		{
			return Parse(text, null);
		}

		/// <summary>
		/// Reads one statement. Text that cannot be read gives a parser without a statement, of
		/// type UNKNOWN, whose GetFailedParseException tells what is wrong and where.
		/// </summary>
		public static SqlParser Parse(string text, Dialect dialect)
		{
			SqlParser parser = new SqlParser(text, null, StatementType.UNKNOWN);
			parser.dialect = dialect;
			try
			{
				SqlTokenizer tokenizer = new SqlTokenizer(text);
				SqlStatement statement = ParseStatement(tokenizer, dialect);
				while (tokenizer.LookaheadToken2().Equals(";"))
				{
					tokenizer.NextToken();
				}
				if (!tokenizer.LookaheadToken2().IsEmpty())
				{
					throw tokenizer.MalformedSql(string.Format("Unexpected '{0}' after the end of the statement.", tokenizer.LookaheadToken2().Value));
				}
				parser.statement = statement;
				parser.statementType = TypeOf(statement);
			}
			catch (Exception ex)
			{
				parser.failedParseException = ex;
			}
			return parser;
		}

		public static SqlParser[] ParseAll(string text)
		{
			return ParseAll(text, null);
		}

		/// <summary>
		/// Reads every statement of a batch; statements end at ';' (or at the dialect's own
		/// delimiter words, such as GO) outside brackets. Empty statements are skipped.
		/// </summary>
		public static SqlParser[] ParseAll(string text, Dialect dialect)
		{
			List<SqlParser> parsers = new List<SqlParser>();
			foreach (string part in Split(text ?? "", dialect))
			{
				parsers.Add(Parse(part, dialect));
			}
			return parsers.ToArray();
		}

		private static List<string> Split(string text, Dialect dialect)
		{
			List<string> parts = new List<string>();
			string[] delimiters = dialect == null ? null : dialect.GetStatementDelimiter();
			SqlTokenizer tokenizer;
			try
			{
				tokenizer = new SqlTokenizer(text);
			}
			catch (Exception)
			{
				parts.Add(text);
				return parts;
			}
			int start = 0;
			int depth = 0;
			while (true)
			{
				SqlToken token = tokenizer.NextToken();
				if (token.IsEmpty())
				{
					break;
				}
				if (token.Kind == TokenKind.Open)
				{
					depth++;
				}
				else if (token.Kind == TokenKind.Close)
				{
					depth--;
				}
				else if (depth <= 0 && IsDelimiter(token, delimiters))
				{
					AddPart(parts, text.Substring(start, token.Position - start));
					start = token.Position + token.Value.Length;
				}
			}
			AddPart(parts, text.Substring(start));
			return parts;
		}

		private static bool IsDelimiter(SqlToken token, string[] delimiters)
		{
			if (token.Equals(";"))
			{
				return true;
			}
			if (delimiters != null)
			{
				foreach (string delimiter in delimiters)
				{
					if (delimiter != null && delimiter != ";" && token.Equals(delimiter))
					{
						return true;
					}
				}
			}
			return false;
		}

		private static void AddPart(List<string> parts, string part)
		{
			if (part.Trim().Length > 0)
			{
				parts.Add(part.Trim());
			}
		}

		/// <summary>
		/// Reads one statement from the tokenizer, asking the dialect first.
		/// </summary>
		public static SqlStatement ParseStatement(SqlTokenizer tokenizer, Dialect dialect)
		{
			if (dialect != null)
			{
				SqlStatement own = dialect.Parse(tokenizer);
				if (own != null)
				{
					return own;
				}
			}
			SqlToken token = tokenizer.LookaheadToken2();
			if (token.IsEmpty())
			{
				throw tokenizer.MalformedSql("The statement is empty.");
			}
			if (token.Equals("SELECT") || (token.Kind == TokenKind.Open && IsQueryAhead(tokenizer)))
			{
				return ParseQueryOrSelectInto(tokenizer, dialect);
			}
			if (token.Kind == TokenKind.ESCInitiator)
			{
				return new SqlExecStatement(tokenizer, dialect);
			}
			if (token.Kind == TokenKind.Operator && token.Value == "<")
			{
				return new SqlXmlStatement(tokenizer.GetStatementText().Trim(), dialect);
			}
			string keyword = token.Value.ToUpperInvariant();
			switch (keyword)
			{
				case "INSERT":
					return new SqlInsertStatement(tokenizer, dialect);
				case "UPSERT":
					return new SqlUpsertStatement(tokenizer, dialect);
				case "UPDATE":
					return new SqlUpdateStatement(tokenizer, dialect);
				case "DELETE":
					return new SqlDeleteStatement(tokenizer, dialect);
				case "EXEC":
				case "EXECUTE":
				case "CALL":
					return new SqlExecStatement(tokenizer, dialect);
				case "CREATE":
					return new SqlCreateTableStatement(tokenizer, dialect);
				case "DROP":
					return new SqlDropStatement(tokenizer, dialect);
				case "ALTER":
					return new SqlAlterTableStatement(tokenizer, dialect);
				case "MERGE":
					return new SqlMergeStatement(tokenizer, dialect);
				case "CACHE":
					return new SqlCacheStatement(tokenizer, dialect);
				case "REPLICATE":
					return new SqlReplicateStatement(tokenizer, dialect);
				case "CHECKCACHE":
					return new SqlCheckCacheStatement(tokenizer, dialect);
				case "GETDELETED":
					return new SqlGetDeletedStatement(tokenizer, dialect);
				case "MEMORYQUERY":
					return new SqlMemoryQueryStatement(tokenizer, dialect);
				case "LOADMEMORYQUERY":
					return new SqlLoadMemoryQueryStatement(tokenizer, dialect);
				case "METAQUERY":
					return new SqlMetaQueryStatement(tokenizer, dialect);
				case "WITH":
					return ParseWith(tokenizer, dialect);
				case "COMMIT":
					tokenizer.NextToken();
					if (tokenizer.LookaheadToken2().Equals("TRANSACTION") || tokenizer.LookaheadToken2().Equals("WORK"))
					{
						tokenizer.NextToken();
					}
					return new SqlCommitStatement(dialect);
				case "RESET":
					tokenizer.NextToken();
					bool schemaCache = false;
					if (tokenizer.LookaheadToken2().Equals("SCHEMA"))
					{
						tokenizer.NextToken();
						tokenizer.EnsureNextToken("CACHE");
						schemaCache = true;
					}
					return new SqlResetStatement(schemaCache, dialect);
			}
			throw tokenizer.MalformedSql(string.Format("Unknown statement '{0}'.", token.Value));
		}

		/// <summary>
		/// WITH name [(columns)] AS (query), ... statement: the named queries become tables of the
		/// statement's WITH clause.
		/// </summary>
		private static SqlStatement ParseWith(SqlTokenizer tokenizer, Dialect dialect)
		{
			tokenizer.EnsureNextToken("WITH");
			SqlCollection<SqlTable> named = new SqlCollection<SqlTable>();
			SqlCollection<SqlValueExpression> parameters = new SqlCollection<SqlValueExpression>();
			do
			{
				if (named.Size() > 0)
				{
					tokenizer.NextToken();
				}
				string name = DialectUtilities.ParseIdentifierName(tokenizer.NextIdentifier(), dialect);
				tokenizer.EnsureNextToken("AS");
				tokenizer.EnsureNextToken("(");
				SqlQueryStatement query = ExpressionParser.ParseQuery(tokenizer, dialect, parameters);
				tokenizer.EnsureNextToken(")");
				named.Add(new SqlTable(query, name, name));
			}
			while (tokenizer.LookaheadToken2().Equals(","));
			SqlStatement statement = ParseStatement(tokenizer, dialect);
			statement.SetWithClause(named);
			foreach (SqlValueExpression parameter in statement.GetParameterList())
			{
				parameters.Add(parameter);
			}
			statement.SetParameterList(parameters);
			return statement;
		}

		private static bool IsQueryAhead(SqlTokenizer tokenizer)
		{
			int n = 1;
			SqlToken token = tokenizer.LookaheadToken(n);
			while (token.Kind == TokenKind.Open)
			{
				token = tokenizer.LookaheadToken(++n);
			}
			return token.Equals("SELECT");
		}

		private static SqlStatement ParseQueryOrSelectInto(SqlTokenizer tokenizer, Dialect dialect)
		{
			if (tokenizer.LookaheadToken2().Equals("SELECT"))
			{
				int start = tokenizer.CurrentPosition();
				SqlSelectStatement select = new SqlSelectStatement(dialect);
				SqlTable into;
				string intoDatabase;
				ExpressionParser.ParseSelect(select, tokenizer, out into, out intoDatabase);
				if (into != null)
				{
					return new SqlSelectIntoStatement(select, into, intoDatabase, dialect);
				}
				tokenizer.Backtrack(start);
			}
			return ExpressionParser.ParseQuery(tokenizer, dialect, null);
		}

		private static StatementType TypeOf(SqlStatement statement)
		{
			if (statement == null)
			{
				return StatementType.UNKNOWN;
			}
			if (statement is SqlQueryStatement)
			{
				return StatementType.SELECT;
			}
			if (statement is SqlInsertStatement)
			{
				return StatementType.INSERT;
			}
			if (statement is SqlUpsertStatement)
			{
				return StatementType.UPSERT;
			}
			if (statement is SqlUpdateStatement)
			{
				return StatementType.UPDATE;
			}
			if (statement is SqlDeleteStatement)
			{
				return StatementType.DELETE;
			}
			if (statement is SqlExecStatement)
			{
				return ((SqlExecStatement)statement).IsCall() ? StatementType.CALL : StatementType.EXEC;
			}
			if (statement is SqlCreateTableStatement)
			{
				return StatementType.CREATE;
			}
			if (statement is SqlDropStatement)
			{
				return StatementType.DROP;
			}
			if (statement is SqlAlterTableStatement)
			{
				return StatementType.ALTERTABLE;
			}
			if (statement is SqlSelectIntoStatement)
			{
				return StatementType.SELECTINTO;
			}
			if (statement is SqlMergeStatement)
			{
				return StatementType.MERGE;
			}
			if (statement is SqlReplicateStatement)
			{
				return StatementType.REPLICATE;
			}
			if (statement is SqlCacheStatement)
			{
				return StatementType.CACHE;
			}
			if (statement is SqlCheckCacheStatement)
			{
				return StatementType.CHECKCACHE;
			}
			if (statement is SqlGetDeletedStatement)
			{
				return StatementType.GETDELETED;
			}
			if (statement is SqlMemoryQueryStatement)
			{
				return StatementType.MEMORYQUERY;
			}
			if (statement is SqlLoadMemoryQueryStatement)
			{
				return StatementType.LOADMEMORYQUERY;
			}
			if (statement is SqlMetaQueryStatement)
			{
				return StatementType.METAQUERY;
			}
			if (statement is SqlCommitStatement)
			{
				return StatementType.COMMIT;
			}
			if (statement is SqlResetStatement)
			{
				return StatementType.RESET;
			}
			if (statement is SqlXmlStatement)
			{
				return StatementType.XML;
			}
			return StatementType.SQL;
		}

		public Exception GetFailedParseException()
		{
			return failedParseException;
		}

		/// <summary>
		/// The text the statement was read from; for a statement built in code, its text as the
		/// default builder writes it.
		/// </summary>
		public string GetOriginal()
		{
			if (original == null && statement != null)
			{
				original = SqlBuilder.CreateBuilder(dialect).Build(statement);
			}
			return original;
		}

		public SqlStatement GetStatement()
		{
			return statement;
		}

		public StatementType GetStatementType()
		{
			return statementType;
		}

		public Dialect GetDialectProcessor()
		{
			return dialect;
		}

		/// <summary>
		/// A procedure name given as the command text (command type StoredProcedure), or an
		/// EXEC/EXECUTE/CALL statement.
		/// </summary>
		public bool IsStoredProcedure()
		{
			return statementType == StatementType.SP || statement is SqlExecStatement;
		}

		public SqlQueryStatement GetSelect()
		{
			return statement as SqlQueryStatement;
		}

		public SqlInsertStatement GetInsert()
		{
			return statement as SqlInsertStatement;
		}

		public SqlUpsertStatement GetUpsert()
		{
			return statement as SqlUpsertStatement;
		}

		public SqlUpdateStatement GetUpdate()
		{
			return statement as SqlUpdateStatement;
		}

		public SqlDeleteStatement GetDelete()
		{
			return statement as SqlDeleteStatement;
		}

		public SqlExecStatement GetExec()
		{
			SqlExecStatement exec = statement as SqlExecStatement;
			return exec != null && !exec.IsCall() ? exec : null;
		}

		public SqlExecStatement GetCallable()
		{
			SqlExecStatement exec = statement as SqlExecStatement;
			return exec != null && exec.IsCall() ? exec : null;
		}

		public SqlCreateTableStatement GetCreateTable()
		{
			return statement as SqlCreateTableStatement;
		}

		public SqlDropStatement GetDrop()
		{
			return statement as SqlDropStatement;
		}

		public SqlAlterTableStatement GetAlterTable()
		{
			return statement as SqlAlterTableStatement;
		}

		public SqlSelectIntoStatement GetSelectInto()
		{
			return statement as SqlSelectIntoStatement;
		}

		public SqlMergeStatement GetMerge()
		{
			return statement as SqlMergeStatement;
		}

		public SqlCacheStatement GetCache()
		{
			return statement as SqlCacheStatement;
		}

		public SqlReplicateStatement GetReplicate()
		{
			return statement as SqlReplicateStatement;
		}

		public SqlCheckCacheStatement GetCheckCache()
		{
			return statement as SqlCheckCacheStatement;
		}

		public SqlGetDeletedStatement GetGetDeleted()
		{
			return statement as SqlGetDeletedStatement;
		}

		public SqlMemoryQueryStatement GetMemoryQuery()
		{
			return statement as SqlMemoryQueryStatement;
		}

		public SqlLoadMemoryQueryStatement GetLoadMemoryQuery()
		{
			return statement as SqlLoadMemoryQueryStatement;
		}

		public SqlMetaQueryStatement GetMetaQuery()
		{
			return statement as SqlMetaQueryStatement;
		}

		public SqlCommitStatement GetCommit()
		{
			return statement as SqlCommitStatement;
		}

		public SqlResetStatement GetReset()
		{
			return statement as SqlResetStatement;
		}

		public SqlXmlStatement GetXml()
		{
			return statement as SqlXmlStatement;
		}

		public object Clone()
		{
			SqlParser copy = new SqlParser(original, statement == null ? null : (SqlStatement)statement.Clone(), statementType);
			copy.dialect = dialect;
			copy.failedParseException = failedParseException;
			return copy;
		}

		public override string ToString()
		{
			return GetOriginal();
		}
	}
}
