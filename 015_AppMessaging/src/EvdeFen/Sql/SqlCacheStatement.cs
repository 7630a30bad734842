using System;

namespace EvdeFen.Sql
{
	/// <summary>
	/// CACHE [table] [WITH option [= value], ...] [query] copies the rows of a query into the
	/// local cache table; CACHE RENAME a TO b renames a cached table; CACHE BEGIN | COMMIT |
	/// ROLLBACK TRANSACTION [id] controls a cache transaction.
	/// </summary>
	public partial class SqlCacheStatement : SqlStatement
	{
		public const string OPTION_TRUNCATE = "TRUNCATE";
		public const string OPTION_DROPEXISTING = "DROPEXISTING";
		public const string OPTION_SCHEMAONLY = "SCHEMAONLY";
		public const string OPTION_KEEPSCHEMA = "KEEPSCHEMA";
		public const string OPTION_SKIPDELETED = "SKIPDELETED";

		private SqlStatement cacheStatement;
		private SqlCollection<SqlCacheOption> options = new SqlCollection<SqlCacheOption>();
		private SqlCollection<SqlColumnDefinition> columnDefinitions = new SqlCollection<SqlColumnDefinition>();
		private string newTableName;
		private string transactionCommand;
		private string transactionId;

		public SqlCacheStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public SqlCacheStatement(SqlTokenizer tokenizer, Dialect dialectProcessor) : base(dialectProcessor)
		{
			ExpressionParser.ParseCache(this, tokenizer);
		}

		/// <summary>
		/// The query whose rows are cached.
		/// </summary>
		public SqlStatement GetCacheStatement()
		{
			return cacheStatement;
		}

		public void SetCacheStatement(SqlStatement statement)
		{
			cacheStatement = statement;
			if (statement != null)
			{
				parameterList = statement.GetParameterList();
			}
		}

		public SqlCollection<SqlCacheOption> GetOptions()
		{
			return options;
		}

		public void SetOptions(SqlCollection<SqlCacheOption> options)
		{
			this.options = options ?? new SqlCollection<SqlCacheOption>();
		}

		/// <summary>
		/// The cache table's column definitions, as CREATE TABLE holds its own: REPLICATE's table
		/// steps copy them from the statement, and hand them to the CACHE statements they run.
		/// </summary>
		public SqlCollection<SqlColumnDefinition> GetColumnDefinitions()
		{
			return columnDefinitions;
		}

		public void SetColumnDefinitions(SqlCollection<SqlColumnDefinition> definitions)
		{
			columnDefinitions = definitions ?? new SqlCollection<SqlColumnDefinition>();
		}

		public string GetOption(string name)
		{
			foreach (SqlCacheOption option in options)
			{
				if (string.Equals(option.GetOpName(), name, StringComparison.OrdinalIgnoreCase))
				{
					return option.GetOpValue() ?? "";
				}
			}
			return null;
		}

		private bool HasOption(string name)
		{
			string value = GetOption(name);
			return value != null && !string.Equals(value, "false", StringComparison.OrdinalIgnoreCase);
		}

		public bool IsTruncate()
		{
			return HasOption(OPTION_TRUNCATE);
		}

		public bool IsDropExisting()
		{
			return HasOption(OPTION_DROPEXISTING);
		}

		public bool IsSchemaOnly()
		{
			return HasOption(OPTION_SCHEMAONLY);
		}

		public bool IsKeepSchema()
		{
			return HasOption(OPTION_KEEPSCHEMA);
		}

		public bool IsSkipDeleted()
		{
			return HasOption(OPTION_SKIPDELETED);
		}

		public bool IsRenameStatement()
		{
			return newTableName != null;
		}

		public string GetNewTableName()
		{
			return newTableName;
		}

		public void SetNewTableName(string name)
		{
			newTableName = name;
		}

		public bool IsTransactionStatement()
		{
			return transactionCommand != null;
		}

		/// <summary>
		/// BEGIN, COMMIT or ROLLBACK for a transaction statement, else null.
		/// </summary>
		public string GetTransactionCommand()
		{
			return transactionCommand;
		}

		public void SetTransaction(string command, string id)
		{
			transactionCommand = command == null ? null : command.ToUpperInvariant();
			transactionId = id;
		}

		public bool IsOpenTransaction()
		{
			return transactionCommand == "BEGIN";
		}

		public bool IsCommitTransaction()
		{
			return transactionCommand == "COMMIT";
		}

		public bool IsRollbackTransaction()
		{
			return transactionCommand == "ROLLBACK";
		}

		public string GetTransactionId()
		{
			return transactionId;
		}

		public override SqlTable GetTable()
		{
			if (table == null && cacheStatement != null)
			{
				return cacheStatement.GetTable();
			}
			return table;
		}

		public override string GetTableName()
		{
			SqlTable target = GetTable();
			return target == null ? null : target.GetName();
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
			if (table != null)
			{
				table.Accept(visitor);
			}
			if (cacheStatement != null)
			{
				cacheStatement.Accept(visitor);
			}
		}

		public override object Clone()
		{
			SqlCacheStatement copy = new SqlCacheStatement(GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}

		protected override void Copy(SqlStatement obj)
		{
			base.Copy(obj);
			SqlCacheStatement other = (SqlCacheStatement)obj;
			cacheStatement = CloneOf(other.cacheStatement);
			options = (SqlCollection<SqlCacheOption>)other.options.Clone();
			columnDefinitions = (SqlCollection<SqlColumnDefinition>)other.columnDefinitions.Clone();
			newTableName = other.newTableName;
			transactionCommand = other.transactionCommand;
			transactionId = other.transactionId;
			if (cacheStatement != null)
			{
				parameterList = cacheStatement.GetParameterList();
			}
		}
	}
}
