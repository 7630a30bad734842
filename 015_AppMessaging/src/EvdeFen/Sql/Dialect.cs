using System.Text;

namespace EvdeFen.Sql
{
	/// <summary>
	/// Hooks through which a SQL dialect takes part in reading and writing statements. Every
	/// hook has a neutral default: the parse and term hooks return null to leave the work to the
	/// standard parser and builder.
	/// </summary>
	public class Dialect
	{
		internal static readonly Dialect Default = new Dialect();

		/// <summary>
		/// Reads a whole statement the dialect handles itself, or returns null.
		/// </summary>
		public virtual SqlStatement Parse(SqlTokenizer tokenizer)
		{
			return null;
		}

		/// <summary>
		/// Reads a term of an expression the dialect handles itself, or returns null.
		/// </summary>
		public virtual SqlExpression ReadTerm(SqlTokenizer tokenizer)
		{
			return null;
		}

		/// <summary>
		/// Writes an expression the dialect handles itself, or returns null.
		/// </summary>
		public virtual string WriteTerm(SqlExpression expression)
		{
			return null;
		}

		/// <summary>
		/// The dialect's own comparison operator when the next token is one, else null. The
		/// token is left for the parser to consume.
		/// </summary>
		public virtual string GetCustomCompareOp(SqlTokenizer tokenizer)
		{
			return null;
		}

		public virtual string GetProviderType(string ddlType)
		{
			return ddlType;
		}

		public virtual string[] GetStatementDelimiter()
		{
			return new string[] { ";" };
		}

		public virtual RebuildOptions GetRebuildOptions()
		{
			return null;
		}

		/// <summary>
		/// The name an identifier token stands for.
		/// </summary>
		public virtual string ParseIdentifierName(SqlToken token)
		{
			return token.Value;
		}

		/// <summary>
		/// Escapes an identifier for the given quotes by doubling the closing quote inside it.
		/// </summary>
		public virtual string EncodeIdentifier(string identifier, string openQuote, string closeQuote)
		{
			if (string.IsNullOrEmpty(identifier) || string.IsNullOrEmpty(closeQuote))
			{
				return identifier;
			}
			return identifier.Replace(closeQuote, closeQuote + closeQuote);
		}

		/// <summary>
		/// What follows a FROM source for its alias: " AS alias", or "" when it has none.
		/// </summary>
		public virtual string BuildTableAlias(SqlTable table)
		{
			if (!table.HasAlias())
			{
				return "";
			}
			return " AS " + Quote(table.GetAlias());
		}

		public virtual string BuildColumnDefinition(SqlColumnDefinition column)
		{
			return DialectUtilities.BuildColumnDefinition(column, GetRebuildOptions()).TrimStart();
		}

		public virtual SqlColumnDefinition ParseColumnDefinition(SqlTokenizer tokenizer)
		{
			return DialectUtilities.ParseColumnDefinition(tokenizer, null, this);
		}

		/// <summary>
		/// The constraint list of CREATE TABLE: PRIMARY KEY of the key columns, or null.
		/// </summary>
		public virtual string BuildTableConstraint(SqlCollection<SqlColumnDefinition> columns)
		{
			StringBuilder keys = new StringBuilder();
			foreach (SqlColumnDefinition column in columns)
			{
				if (column.IsKey)
				{
					if (keys.Length > 0)
					{
						keys.Append(", ");
					}
					keys.Append(Quote(column.ColumnName));
				}
			}
			return keys.Length == 0 ? null : "PRIMARY KEY(" + keys + ")";
		}

		/// <summary>
		/// The text after ALTER TABLE name: " ADD ...", " ALTER COLUMN ...", " DROP COLUMN ...",
		/// " RENAME TO ..." or " RENAME COLUMN a TO b".
		/// </summary>
		public virtual string BuildAlterAction(AlterAction action)
		{
			AlterTableAction tableAction = action as AlterTableAction;
			if (tableAction == null)
			{
				return "";
			}
			SqlCollection<SqlColumnDefinition> columns = tableAction.GetColumnDefinitions();
			StringBuilder text = new StringBuilder();
			switch (tableAction.GetAlterOption())
			{
				case SqlAlterOptions.ADD_COLUMN:
					text.Append(" ADD");
					if (tableAction.HasIfExistsForColumn())
					{
						text.Append(" IF NOT EXISTS");
					}
					for (int i = 0; i < columns.Size(); i++)
					{
						text.Append(i == 0 ? " " : ", ").Append(BuildColumnDefinition(columns.Get(i)));
					}
					break;
				case SqlAlterOptions.ALTER_COLUMN:
					for (int i = 0; i < columns.Size(); i++)
					{
						text.Append(i == 0 ? " ALTER COLUMN " : ", ALTER COLUMN ").Append(BuildColumnDefinition(columns.Get(i)));
					}
					break;
				case SqlAlterOptions.DROP_COLUMN:
					for (int i = 0; i < columns.Size(); i++)
					{
						text.Append(i == 0 ? " DROP COLUMN " : ", DROP COLUMN ");
						if (tableAction.HasIfExistsForColumn())
						{
							text.Append("IF EXISTS ");
						}
						text.Append(Quote(columns.Get(i).ColumnName));
					}
					break;
				case SqlAlterOptions.RENAME_COLUMN:
					if (tableAction is ReNameColumnAction)
					{
						ReNameColumnAction rename = (ReNameColumnAction)tableAction;
						text.Append(" RENAME COLUMN ").Append(Quote(rename.GetSrcColumn().GetColumnName())).Append(" TO ").Append(Quote(rename.GetNameToColumn().GetColumnName()));
					}
					else if (columns.Size() == 2)
					{
						text.Append(" RENAME COLUMN ").Append(Quote(columns.Get(0).ColumnName)).Append(" TO ").Append(Quote(columns.Get(1).ColumnName));
					}
					break;
				case SqlAlterOptions.RENAME_TABLE:
					if (tableAction is ReNameTableAction)
					{
						text.Append(" RENAME TO ").Append(Quote(((ReNameTableAction)tableAction).GetNameToTable().GetName()));
					}
					else if (columns.Size() == 1)
					{
						text.Append(" RENAME TO ").Append(Quote(columns.Get(0).ColumnName));
					}
					break;
			}
			return text.ToString();
		}

		/// <summary>
		/// Reads the action after ALTER TABLE name: ADD [COLUMN] definition, ALTER COLUMN
		/// definition, DROP [COLUMN] [IF EXISTS] name, RENAME TO name or RENAME COLUMN a TO b.
		/// Returns null for anything else.
		/// </summary>
		public virtual AlterAction ParseAlterAction(SqlTokenizer tokenizer)
		{
			SqlToken token = tokenizer.LookaheadToken2();
			SqlCollection<SqlColumnDefinition> columns = new SqlCollection<SqlColumnDefinition>();
			if (token.Equals("ADD"))
			{
				tokenizer.NextToken();
				if (tokenizer.LookaheadToken2().Equals("COLUMN"))
				{
					tokenizer.NextToken();
				}
				bool ifNotExists = false;
				if (tokenizer.LookaheadToken2().Equals("IF"))
				{
					tokenizer.NextToken();
					tokenizer.EnsureNextToken("NOT");
					tokenizer.EnsureNextToken("EXISTS");
					ifNotExists = true;
				}
				columns.Add(ParseColumnDefinition(tokenizer));
				while (tokenizer.LookaheadToken2().Equals(","))
				{
					tokenizer.NextToken();
					columns.Add(ParseColumnDefinition(tokenizer));
				}
				return new AddColumnAction(columns, false, ifNotExists);
			}
			if (token.Equals("ALTER"))
			{
				tokenizer.NextToken();
				tokenizer.EnsureNextToken("COLUMN");
				columns.Add(ParseColumnDefinition(tokenizer));
				return new AlterColumnAction(columns);
			}
			if (token.Equals("DROP"))
			{
				tokenizer.NextToken();
				if (tokenizer.LookaheadToken2().Equals("COLUMN"))
				{
					tokenizer.NextToken();
				}
				bool ifExists = false;
				if (tokenizer.LookaheadToken2().Equals("IF"))
				{
					tokenizer.NextToken();
					tokenizer.EnsureNextToken("EXISTS");
					ifExists = true;
				}
				SqlColumnDefinition column = new SqlColumnDefinition();
				column.ColumnName = ParseIdentifierName(tokenizer.NextIdentifier());
				columns.Add(column);
				return new DropColumnAction(columns, ifExists);
			}
			if (token.Equals("RENAME"))
			{
				tokenizer.NextToken();
				if (tokenizer.LookaheadToken2().Equals("TO"))
				{
					tokenizer.NextToken();
					SqlColumnDefinition table = new SqlColumnDefinition();
					table.ColumnName = ParseIdentifierName(tokenizer.NextIdentifier());
					columns.Add(table);
					return new AlterTableAction(SqlAlterOptions.RENAME_TABLE, columns, false, false, false);
				}
				if (tokenizer.LookaheadToken2().Equals("COLUMN"))
				{
					tokenizer.NextToken();
				}
				SqlColumnDefinition from = new SqlColumnDefinition();
				from.ColumnName = ParseIdentifierName(tokenizer.NextIdentifier());
				tokenizer.EnsureNextToken("TO");
				SqlColumnDefinition to = new SqlColumnDefinition();
				to.ColumnName = ParseIdentifierName(tokenizer.NextIdentifier());
				columns.Add(from);
				columns.Add(to);
				return new AlterTableAction(SqlAlterOptions.RENAME_COLUMN, columns, false, false, false);
			}
			return null;
		}

		/// <summary>
		/// Quotes a name with the dialect's rebuild options, or with brackets when it needs quotes
		/// and the dialect has none.
		/// </summary>
		protected string Quote(string name)
		{
			RebuildOptions options = GetRebuildOptions();
			string open;
			string close;
			if (options != null && options.SplitPattern(out open, out close))
			{
				return options.QuoteIdentifier(EncodeIdentifier(name, open, close));
			}
			return SqlBuilder.QuoteIfNeeded(name);
		}
	}
}
