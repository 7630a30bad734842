/*
 * SQL Server dialect that builds and parses ALTER TABLE column actions and writes column and
 * primary-key definitions. QuoteName escapes names with EncodeIdentifier using bracket quotes and
 * then passes them through the shared RebuildOptions.SQL. BuildAlterAction writes the ADD, ALTER
 * COLUMN and DROP COLUMN forms that ParseAlterAction reads; every other action goes to the base
 * Dialect.
 */
using EvdeFen.Sql;
using System;


namespace App.Messaging
{
	internal class SqlServerDialect : Dialect
	{
		/// <summary>
		/// Only doubles each occurrence of the closing quote's first character and never adds the
		/// quotes, so "a]b" becomes "a]]b". A null or empty identifier, or an empty quote string,
		/// returns the identifier unchanged, and a null quote means brackets.
		/// </summary>
		public override string EncodeIdentifier(string identifier, string openQuote, string closeQuote)
		{
			bool skip = StringUtil.IsNullOrEmpty(identifier);
			if (skip)
			{
				return identifier;
			}
			skip = (openQuote != null && openQuote.Length == 0) || (closeQuote != null && closeQuote.Length == 0);
			if (skip)
			{
				return identifier;
			}
			if (openQuote == null || closeQuote == null)
			{
				openQuote = "[";
				closeQuote = "]";
			}
			char close = closeQuote[0];
			TextBuilder builder = new TextBuilder();
			for (int index = 0; index < identifier.Length; index++)
			{
				char c = identifier[index];
				if (c == close)
				{
					builder.Append(c);
				}
				builder.Append(c);
			}
			return builder.ToString();
		}
		public override string BuildAlterAction(AlterAction action)
		{
			if (action is AlterTableAction)
			{
				AlterTableAction tableAction = (AlterTableAction)action;
				SqlCollection<SqlColumnDefinition> columns = tableAction.GetColumnDefinitions();
				// Each of the three options needs exactly one column definition and throws
				// otherwise; the text it returns starts with a space.
				if (tableAction.GetAlterOption() == SqlAlterOptions.ADD_COLUMN)
				{
					if (columns.Size() != 1)
					{
						throw new MirorelException("SqlServerDialect", "Add column action must have one column definition.");
					}
					TextBuilder addBuilder = new TextBuilder();
					addBuilder.Append(" ADD ");
					// ADD reuses the full column definition, so NOT NULL and UNIQUE are written.
					addBuilder.Append(BuildColumnDefinition(columns.Get(0)));
					return addBuilder.ToString();
				}
				if (tableAction.GetAlterOption() == SqlAlterOptions.ALTER_COLUMN)
				{
					if (columns.Size() != 1)
					{
						throw new MirorelException("SqlServerDialect", "Alter column action must have one column definition.");
					}
					TextBuilder alterBuilder = new TextBuilder();
					// ALTER COLUMN writes only the name and data type; nullability and uniqueness
					// are not written.
					alterBuilder.Append(" ALTER COLUMN");
					SqlColumnDefinition alterColumn = columns.Get(0);
					alterBuilder.Append(" ").Append(QuoteName(alterColumn.ColumnName));
					alterBuilder.Append(" ").Append(DialectUtilities.AppendDataType(alterColumn.DataType, alterColumn.ColumnSize, alterColumn.Scale));
					return alterBuilder.ToString();
				}
				if (tableAction.GetAlterOption() == SqlAlterOptions.DROP_COLUMN)
				{
					if (columns.Size() != 1)
					{
						throw new MirorelException("SqlServerDialect", "Drop column action must have one column definition.");
					}
					TextBuilder dropBuilder = new TextBuilder();
					dropBuilder.Append(" DROP COLUMN");
					SqlColumnDefinition dropColumn = columns.Get(0);
					dropBuilder.Append(" ").Append(QuoteName(dropColumn.ColumnName));
					return dropBuilder.ToString();
				}
			}
			return base.BuildAlterAction(action);
		}
		public override AlterAction ParseAlterAction(SqlTokenizer tokenizer)
		{
			// The token is only looked at, not consumed, so the base parser still sees it when
			// none of the three keywords matches.
			SqlToken token = tokenizer.LookaheadToken2();
			if (token.Equals("ADD"))
			{
				// ADD takes a column definition directly with no COLUMN keyword, while ALTER and
				// DROP require COLUMN next.
				tokenizer.NextToken();
				return new AddColumnAction(new SqlCollection<SqlColumnDefinition>(){this.ParseColumnDefinition(tokenizer)}, false, false);
			}
			if (token.Equals("ALTER"))
			{
				SqlCollection<SqlColumnDefinition> alterColumns = new SqlCollection<SqlColumnDefinition>();
				tokenizer.NextToken();
				tokenizer.EnsureNextToken("COLUMN");
				token = tokenizer.NextToken();
				SqlColumnDefinition alterColumn = new SqlColumnDefinition();
				alterColumn.ColumnName = DialectUtilities.ParseIdentifierName(token, this);
				DataTypeDefinition typeDefinition = DialectUtilities.ParseDataType(tokenizer, null);
				alterColumn.DataType = typeDefinition.GetDataType();
				// The first type factor becomes ColumnSize and the second becomes Scale, so a type
				// without factors sets neither.
				if (typeDefinition.GetFactors().Length >= 1)
				{
					alterColumn.ColumnSize = typeDefinition.GetFactors()[0];
				}
				if (typeDefinition.GetFactors().Length >= 2)
				{
					alterColumn.Scale = typeDefinition.GetFactors()[1];
				}
				alterColumns.Add(alterColumn);
				return new AlterColumnAction(alterColumns);
			}
			if (token.Equals("DROP"))
			{
				SqlCollection<SqlColumnDefinition> dropColumns = new SqlCollection<SqlColumnDefinition>();
				tokenizer.NextToken();
				tokenizer.EnsureNextToken("COLUMN");
				token = tokenizer.NextToken();
				SqlColumnDefinition dropColumn = new SqlColumnDefinition();
				dropColumn.ColumnName = DialectUtilities.ParseIdentifierName(token, this);
				dropColumns.Add(dropColumn);
				return new DropColumnAction(dropColumns, false);
			}
			return base.ParseAlterAction(tokenizer);
		}
		public override string BuildColumnDefinition(SqlColumnDefinition column)
		{
			TextBuilder builder = new TextBuilder();
			builder.Append(this.QuoteName(column.ColumnName));
			builder.Append(" ").Append(DialectUtilities.AppendDataType(column.DataType, column.ColumnSize, column.Scale));
			// This dialect does not write DefaultValue.
			if (!column.IsNullable)
			{
				builder.Append(" NOT NULL");
			}
			if (column.IsUnique)
			{
				builder.Append(" UNIQUE");
			}
			return builder.ToString();
		}
		public override SqlColumnDefinition ParseColumnDefinition(SqlTokenizer tokenizer)
		{
			return DialectUtilities.ParseColumnDefinition(tokenizer, null, this);
		}
		public override string BuildTableConstraint(SqlCollection<SqlColumnDefinition> columns)
		{
			TextBuilder builder = new TextBuilder();
			// Only key columns are listed. Keys a and b give PRIMARY KEY(a, b) with the names
			// quoted, and with no key the base builds the result.
			foreach (SqlColumnDefinition column in columns)
			{
				if (column.IsKey)
				{
					if (builder.Length > 0)
					{
						builder.Append(", ");
					}
					builder.Append(this.QuoteName(column.ColumnName));
				}
			}
			if (builder.Length > 0)
			{
				// The prefix is inserted after the list is built, because the length check decides
				// between this text and the base result.
				builder.Insert(0, "PRIMARY KEY(");
				builder.Append(")");
				return builder.ToString();
			}
			return base.BuildTableConstraint(columns);
		}
		private string QuoteName(string name)
		{
			return QuoteOptions.QuoteIdentifierWithDot(this.EncodeIdentifier(name, "[", "]"));
		}
		/// <summary>
		/// Static, so every instance shares it for name quoting.
		/// </summary>
		private static RebuildOptions QuoteOptions = RebuildOptions.SQL;
	}
}
