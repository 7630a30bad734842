/*
 * Gives PostgreSQL-specific parsing and building of ALTER TABLE actions, column definitions and
 * primary key constraints, and hands every other case to the base Dialect. The parse side reads
 * tokens into AddColumnAction, AlterColumnAction, DropColumnAction and rename actions; the build
 * side turns those same actions back into SQL fragments. Unquoted identifiers are folded to lower
 * case when parsed, and every name written out is formatted and quoted through the shared options.
 * The dataTypes list supplies the type names known to the column and type parsers.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
    internal class PostgreSqlDialect2 : Dialect
    {
        /// <summary>
        /// Shared by every Build method for formatting and quoting identifiers.
        /// </summary>
        private static RebuildOptions options = RebuildOptions.PostgreSQL;
        /// <summary>
        /// Passed as the known type names to DialectUtilities when parsing column definitions and
        /// ALTER COLUMN types; it includes multi-word names such as double precision.
        /// </summary>
        private static string[] dataTypes = new string[]
        {
            "bigint",
            "int8",
            "bigserial",
            "serial8",
            "bit",
            "bit varying",
            "varbit",
            "boolean",
            "bool",
            "box",
            "bytea",
            "character varying",
            "varchar",
            "character",
            "char",
            "cidr",
            "circle",
            "date",
            "double precision",
            "float8",
            "inet",
            "integer",
            "int",
            "int4",
            "interval",
            "line",
            "lseg",
            "macaddr",
            "money",
            "numeric",
            "decimal",
            "path",
            "point",
            "polygon",
            "real",
            "float4",
            "smallint",
            "int2",
            "serial",
            "serial4",
            "text",
            "time",
            "timetz",
            "timestamp",
            "timestamptz",
            "tsquery",
            "tsvector",
            "txid_snapshot",
            "uuid",
            "xml"
        };

        public PostgreSqlDialect2()
        {
        }

        public override string ParseIdentifierName(SqlToken token)
        {
            // A quoted token keeps its case, while an unquoted MyCol becomes mycol.
            if (token.WasQuoted)
            {
                return token.Value;
            }
            return StringUtil.ToLower(token.Value);
        }

        /// <summary>
        /// Builds the text that follows ALTER TABLE and the table name, and each fragment starts
        /// with a space. Actions that are not AlterTableAction, or that carry other options, go to
        /// the base class.
        /// </summary>
        public override string BuildAlterAction(AlterAction action)
        {
            if (action is AlterTableAction)
            {
                AlterTableAction tableAction = (AlterTableAction)action;
                SqlCollection<SqlColumnDefinition> definitions = tableAction.GetColumnDefinitions();
                SqlAlterOptions option = tableAction.GetAlterOption();
                switch (option)
                {
                    case SqlAlterOptions.ADD_COLUMN:
                        {
                            // Exactly one definition is required; an empty collection or one with
                            // several columns throws.
                            if (definitions.Size() != 1)
                            {
                                throw new MirorelException("PostgreSqlDialect", "Add column action must have one column definition.");
                            }
                            TextBuilder addBuilder = new TextBuilder();
                            addBuilder.Append(" ADD COLUMN");
                            addBuilder.Append(" ").Append(BuildColumnDefinition(definitions.Get(0)));
                            return addBuilder.ToString();
                        }
                    case SqlAlterOptions.ALTER_COLUMN:
                        {
                            if (definitions.Size() != 1)
                            {
                                throw new MirorelException("PostgreSqlDialect", "Alter column action must have one column definition.");
                            }
                            TextBuilder alterBuilder = new TextBuilder();
                            alterBuilder.Append(" ALTER COLUMN");
                            SqlColumnDefinition alterDefinition = definitions.Get(0);
                            alterBuilder.Append(" ").Append(options.QuoteIdentifierWithDot(IdentifierFormatter.Format(alterDefinition.ColumnName, options)));
                            // Only ColumnSize is written, not Scale. Example: column price, type
                            // numeric and size 10 give ALTER COLUMN, the quoted price, then SET
                            // DATA TYPE numeric(10).
                            alterBuilder.Append(" SET DATA TYPE ").Append(alterDefinition.DataType);
                            if (!StringUtil.IsNullOrEmpty(alterDefinition.ColumnSize))
                            {
                                alterBuilder.Append("(").Append(alterDefinition.ColumnSize).Append(")");
                            }
                            return alterBuilder.ToString();
                        }
                    case SqlAlterOptions.DROP_COLUMN:
                        {
                            if (definitions.Size() != 1)
                            {
                                throw new MirorelException("PostgreSqlDialect", "Drop column action must have one column definition.");
                            }
                            TextBuilder dropBuilder = new TextBuilder();
                            dropBuilder.Append(" DROP COLUMN");
                            // IF EXISTS is written only when the parsed DROP carried it.
                            if (tableAction.HasIfExistsForColumn())
                            {
                                dropBuilder.Append(" IF EXISTS");
                            }
                            SqlColumnDefinition dropDefinition = definitions.Get(0);
                            dropBuilder.Append(" ").Append(options.QuoteIdentifierWithDot(IdentifierFormatter.Format(dropDefinition.ColumnName, options)));
                            return dropBuilder.ToString();
                        }
                    case SqlAlterOptions.RENAME_TABLE:
                        {
                            // This cast assumes the option matches the action type; any other
                            // AlterTableAction carrying RENAME_TABLE throws InvalidCastException.
                            ReNameTableAction renameTable = (ReNameTableAction)tableAction;
                            TextBuilder renameTableBuilder = new TextBuilder();
                            renameTableBuilder.Append(" RENAME TO");
                            renameTableBuilder.Append(" ").Append(options.QuoteIdentifierWithDot(IdentifierFormatter.Format(renameTable.GetNameToTable().GetName(), options)));
                            return renameTableBuilder.ToString();
                        }
                    case SqlAlterOptions.RENAME_COLUMN:
                        {
                            ReNameColumnAction renameColumn = (ReNameColumnAction)tableAction;
                            TextBuilder renameColumnBuilder = new TextBuilder();
                            renameColumnBuilder.Append(" RENAME COLUMN");
                            // Only the column names are written; the table and catalog held by the
                            // source column are left out.
                            renameColumnBuilder.Append(" ").Append(options.QuoteIdentifierWithDot(IdentifierFormatter.Format(renameColumn.GetSrcColumn().GetColumnName(), options)));
                            renameColumnBuilder.Append(" TO ").Append(options.QuoteIdentifierWithDot(IdentifierFormatter.Format(renameColumn.GetNameToColumn().GetColumnName(), options)));
                            return renameColumnBuilder.ToString();
                        }
                }
            }
            return base.BuildAlterAction(action);
        }

        /// <summary>
        /// Reads the clause after ALTER TABLE and its name. LookaheadToken2 peeks without consuming
        /// and NextToken consumes. Unsupported ALTER COLUMN forms return null, and other leading
        /// keywords go to the base parser.
        /// </summary>
        public override AlterAction ParseAlterAction(SqlTokenizer tokenizer)
        {
            SqlToken token = tokenizer.LookaheadToken2();
            if (token.Equals("ADD"))
            {
                SqlCollection<SqlColumnDefinition> addDefinitions = new SqlCollection<SqlColumnDefinition>();
                tokenizer.NextToken();
                token = tokenizer.LookaheadToken2();
                // The COLUMN keyword is optional, so both ADD x int and ADD COLUMN x int are
                // accepted.
                if (token.Equals("COLUMN"))
                {
                    tokenizer.NextToken();
                }
                addDefinitions.Add(ParseColumnDefinition(tokenizer));
                return new AddColumnAction(addDefinitions, false, false);
            }
            if (token.Equals("ALTER"))
            {
                tokenizer.NextToken();
                // After ALTER is consumed, this token is either COLUMN or already the column name.
                token = tokenizer.NextToken();
                if (token.Equals("COLUMN"))
                {
                    token = tokenizer.NextToken();
                }
                SqlCollection<SqlColumnDefinition> alterDefinitions = new SqlCollection<SqlColumnDefinition>();
                SqlColumnDefinition alterDefinition = new SqlColumnDefinition();
                alterDefinition.ColumnName = DialectUtilities.ParseIdentifierName(token, this);
                token = tokenizer.LookaheadToken2();
                // SET must be followed by DATA, so forms such as SET DEFAULT return null. Without
                // SET the TYPE keyword is checked directly, so both ALTER x TYPE int and ALTER x
                // SET DATA TYPE int are accepted.
                if (token.Equals("SET"))
                {
                    tokenizer.NextToken();
                    token = tokenizer.LookaheadToken2();
                    if (token.Equals("DATA"))
                    {
                        tokenizer.NextToken();
                        token = tokenizer.LookaheadToken2();
                    }
                    else
                    {
                        return null;
                    }
                }
                if (token.Equals("TYPE"))
                {
                    tokenizer.NextToken();
                    DataTypeDefinition dataType = DialectUtilities.ParseDataType(tokenizer, dataTypes);
                    alterDefinition.DataType = dataType.GetDataType();
                    // Only the first factor becomes ColumnSize: numeric(10,2) stores 10, and the
                    // second factor is dropped.
                    if (dataType.GetFactors().Length >= 1)
                    {
                        alterDefinition.ColumnSize = dataType.GetFactors()[0];
                    }
                    alterDefinitions.Add(alterDefinition);
                    return new AlterColumnAction(alterDefinitions);
                }
                // Any other word after the column name, such as DROP NOT NULL, yields null instead
                // of an action.
                return null;
            }
            if (token.Equals("DROP"))
            {
                tokenizer.NextToken();
                token = tokenizer.NextToken();
                if (token.Equals("COLUMN"))
                {
                    token = tokenizer.NextToken();
                }
                bool ifExists = false;
                // IF must be followed by EXISTS or EnsureNextToken fails; the token after that is
                // the column name.
                if (token.Equals("IF"))
                {
                    tokenizer.EnsureNextToken("EXISTS");
                    token = tokenizer.NextToken();
                    ifExists = true;
                }
                SqlCollection<SqlColumnDefinition> dropDefinitions = new SqlCollection<SqlColumnDefinition>();
                SqlColumnDefinition dropDefinition = new SqlColumnDefinition();
                dropDefinition.ColumnName = DialectUtilities.ParseIdentifierName(token, this);
                dropDefinitions.Add(dropDefinition);
                return new DropColumnAction(dropDefinitions, ifExists);
            }
            if (token.Equals("RENAME"))
            {
                tokenizer.NextToken();
                token = tokenizer.LookaheadToken2();
                // RENAME TO renames the table. Otherwise the clause is read as a column rename,
                // with an optional COLUMN keyword.
                if (token.Equals("TO"))
                {
                    tokenizer.NextToken();
                    token = tokenizer.NextToken();
                    return new ReNameTableAction(new SqlTable(DialectUtilities.ParseIdentifierName(token, this)));
                }
                string catalog = null;
                string table = null;
                string column = null;
                string newName = null;
                if (token.Equals("COLUMN"))
                {
                    tokenizer.NextToken();
                }
                string[] parts = ExpressionParser.ParseQualifiedName(tokenizer, this);
                // The parts are mapped by count: a.b.c gives catalog a, table b and column c;
                // orders.id gives table orders and column id; a single part is just the column.
                // Any other count throws.
                if (parts.Length == 3)
                {
                    catalog = parts[0];
                    table = parts[1];
                    column = parts[2];
                }
                else if (parts.Length == 2)
                {
                    table = parts[0];
                    column = parts[1];
                }
                else if (parts.Length == 1)
                {
                    column = parts[0];
                }
                else
                {
                    throw new MirorelException("PostgreSQLDialect", "Invalid column name : " + StringUtil.Join(",", parts));
                }
                tokenizer.EnsureNextToken("TO");
                token = tokenizer.NextToken();
                newName = DialectUtilities.ParseIdentifierName(token, this);
                // The source column keeps its table and catalog qualifiers, while the new name is
                // a bare column.
                return new ReNameColumnAction(new SqlGeneralColumn(new SqlTable((string)null, catalog, table), column), new SqlGeneralColumn(newName));
            }
            return base.ParseAlterAction(tokenizer);
        }

        /// <summary>
        /// Writes the formatted, quoted name followed by the type, with size and scale added by
        /// AppendDataType.
        /// </summary>
        public override string BuildColumnDefinition(SqlColumnDefinition definition)
        {
            TextBuilder builder = new TextBuilder();
            builder.Append(options.QuoteIdentifierWithDot(IdentifierFormatter.Format(definition.ColumnName, options)));
            builder.Append(" ").Append(DialectUtilities.AppendDataType(definition.DataType, definition.ColumnSize, definition.Scale));
            return builder.ToString();
        }

        /// <summary>
        /// Collects the key columns in their given order, so key columns id and code give PRIMARY
        /// KEY(id, code) with quoted names. When no column is a key, the base class decides the
        /// result.
        /// </summary>
        public override string BuildTableConstraint(SqlCollection<SqlColumnDefinition> definitions)
        {
            TextBuilder builder = new TextBuilder();
            foreach (SqlColumnDefinition definition in definitions)
            {
                if (definition.IsKey)
                {
                    // The builder's length doubles as the test for an earlier column, which is why
                    // the PRIMARY KEY( prefix is inserted only after the loop.
                    if (builder.Length > 0)
                    {
                        builder.Append(", ");
                    }
                    builder.Append(options.QuoteIdentifierWithDot(IdentifierFormatter.Format(definition.ColumnName, options)));
                }
            }
            if (builder.Length > 0)
            {
                builder.Insert(0, "PRIMARY KEY(");
                builder.Append(")");
                return builder.ToString();
            }
            return base.BuildTableConstraint(definitions);
        }

        public override SqlColumnDefinition ParseColumnDefinition(SqlTokenizer tokenizer)
        {
            // Delegates to the shared parser with this dialect's type list and with this dialect
            // for identifier handling.
            return DialectUtilities.ParseColumnDefinition(tokenizer, dataTypes, this);
        }
    }
}
