using System;
using DataAccess;
using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// Builds the statement that runs a command's text or one parsed statement on a connection, the
	/// statement class chosen by the kind of the parsed statement (015's CommandFactory under 017's
	/// names: Create is BuildPlan, CreateSingleStatement BuildCommand).
	/// </summary>
	internal class ADOStatementFactory : IStatementFactory
	{
		public EvdeFenStatement Create(EvdeFenConnection dataConnection, int commandType, String sql)
		{
			EvdeFenStatement statement = null;
			SqlParser parser = null;
			Dialect dialect = dataConnection.GetDialect();
			// When EscapedSQL is false, every backslash is doubled before parsing, so the parser
			// treats it as a literal character.
			if (!dataConnection.GetConnectionPropertyAsBoolean("EscapedSQL", true) && sql != null)
			{
				sql = sql.Replace("\\", "\\\\");
			}
			if (commandType == 1)
			{
				SqlParser[] parsers;
				// With query passthrough and SQL parsing switched off, the text is passed through
				// whole as one unparsed statement.
				if (dataConnection.GetQueryPassthrough() && !ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.ParseSql, true))
				{
					parsers = new SqlParser[] { new SqlParser(sql, null, StatementType.UNPARSED) };
				}
				else
				{
					parsers = SqlParser.ParseAll(sql, dialect);
				}
				// No statement of 017 runs a batch, so only a single statement is built.
				if (parsers.Length == 1)
				{
					parser = parsers[0];
					statement = CreateSingleStatement(dataConnection, parser);
				}
			}
			else if (commandType == 4)
			{
				statement = new StoredProcedureStatement();
				// Text in the form {call ...} has its braces removed and is then parsed. Any other
				// text is kept as a raw stored-procedure name.
				string trimmed = sql == null ? null : sql.Trim();
				if (trimmed != null && trimmed.Length > 2 && trimmed.StartsWith("{") && trimmed.EndsWith("}"))
				{
					parser = SqlParser.Parse(trimmed.Substring(1, trimmed.Length - 2).Trim(), dialect);
				}
				else
				{
					parser = new SqlParser(sql, null, StatementType.SP);
				}
			}
			if (statement == null)
			{
				throw new MIRORELException("EvdeFenStatement", "Invalid statement for the command type specified. " + sql);
			}
			// A parse failure is thrown only when the connection is online without query
			// passthrough, and the statement is neither a pass-through nor a stored procedure.
			if (!dataConnection.GetOffline() && !dataConnection.GetQueryPassthrough() && !(parser.GetStatement() is SqlPassThroughStatement) && parser.GetFailedParseException() != null && parser.GetStatementType() != StatementType.SP)
			{
				throw parser.GetFailedParseException();
			}
			statement.SetDataConnection(dataConnection);
			statement.SetQuery(parser);
			statement.SetCommandType(commandType);
			return statement;
		}

		/// <summary>
		/// The order of the checks sets the precedence: system tables, the cache statements,
		/// temp tables, and only then the ordinary kinds of statement.
		/// </summary>
		public EvdeFenStatement CreateSingleStatement(EvdeFenConnection dataConnection, SqlParser parser)
		{
			EvdeFenStatement statement = null;
			if (IsSystemTableQuery(parser))
			{
				statement = new QueryPreparationStatement();
			}
			else if (parser.GetReplicate() != null)
			{
				statement = new ReplicateStatement();
			}
			else if (parser.GetCheckCache() != null)
			{
				statement = new ConstraintCheckedStatement();
			}
			else if (parser.GetMemoryQuery() != null)
			{
				statement = new MemoryQueryStatement();
			}
			else if (parser.GetLoadMemoryQuery() != null)
			{
				statement = new CacheQueryStatement2();
			}
			else if (IsTempTableStatement(parser))
			{
				statement = new QueryStatement();
			}
			else if (parser.GetSelectInto() != null)
			{
				statement = new SelectIntoCommand();
			}
			else if (parser.GetSelect() != null)
			{
				if (parser.GetSelect().GetFromLast())
				{
					statement = new SqlQueryPreparer();
				}
				else if (IsScopeIdentityQuery(parser, parser.GetSelect().GetTableName()))
				{
					statement = new CachedResultStatement();
				}
				else
				{
					statement = new QueryCommand5();
				}
			}
			else if (parser.GetUpdate() != null)
			{
				statement = new SqlQueryExecutor();
			}
			else if (parser.GetInsert() != null)
			{
				statement = new BulkInsertStatement();
			}
			else if (parser.GetDelete() != null)
			{
				statement = new DeleteQueryHandler();
			}
			else if (parser.GetUpsert() != null)
			{
				statement = new UpsertQueryHandler();
			}
			else if (parser.GetMerge() != null)
			{
				statement = new PassthroughQueryHandler();
			}
			else if (parser.GetExec() != null)
			{
				statement = new QueryParameterBinder();
			}
			else if (parser.GetGetDeleted() != null)
			{
				statement = new MetadataQueryStatement();
			}
			else if (parser.GetCreateTable() != null)
			{
				statement = new ColumnsQueryStatement();
			}
			else if (parser.GetDrop() != null)
			{
				statement = new SimpleQueryStatement();
			}
			else if (parser.GetAlterTable() != null)
			{
				statement = new PlainQueryStatement();
			}
			else if (parser.IsStoredProcedure())
			{
				statement = new StoredProcedureStatement();
			}
			else if (dataConnection.GetQueryPassthrough() || parser.GetStatement() is SqlPassThroughStatement)
			{
				statement = new PassThroughStatement();
			}
			// When no statement fits, the original parse error is preferred over the generic
			// message.
			if (statement == null)
			{
				if (parser.GetFailedParseException() != null)
				{
					throw parser.GetFailedParseException();
				}
				throw new MIRORELException("EvdeFenStatement", "Invalid statement for the command type specified. " + parser.GetOriginal());
			}
			statement.SetDataConnection(dataConnection);
			statement.SetQuery(parser);
			// Each statement of a command is marked as plain text, whatever command type the
			// outer call used.
			statement.SetCommandType(1);
			statement.Initialize();
			return statement;
		}

		private static bool IsSystemTableQuery(SqlParser parser)
		{
			if (parser.GetSelect() != null)
			{
				string tableName = parser.GetSelect().GetTableName();
				// Only names starting with sys_ are checked against the list of system tables.
				if (!Utilities.IsNullOrEmpty(tableName) && tableName.ToLower().StartsWith("sys_"))
				{
					return App.Messaging.SqlMetadataHelper.IsSystemTableNameExact(tableName.ToLower());
				}
			}
			return false;
		}

		/// <summary>
		/// A SELECT with no table and one formula column named SCOPE_IDENTITY, in any case.
		/// </summary>
		private static bool IsScopeIdentityQuery(SqlParser parser, string tableName)
		{
			return tableName != null && tableName.Equals("") && parser.GetSelect().GetColumns().Size() == 1 && parser.GetSelect().GetColumns().Get(0) is SqlFormulaColumn && parser.GetSelect().GetColumns().Get(0).GetColumnName().ToUpper().Equals("SCOPE_IDENTITY");
		}

		private static bool IsTempTableStatement(SqlParser parser)
		{
			if (parser.GetStatement() == null)
			{
				return false;
			}
			string tableName = parser.GetStatement().GetTableName();
			return tableName != null && SqlUtilities.IsTempTable(tableName);
		}
	}
}
