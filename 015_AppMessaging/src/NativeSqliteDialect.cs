/*
 * SQLite dialect for ALTER TABLE. It builds and parses only a single-column ADD, throws on ALTER
 * COLUMN and DROP COLUMN in both directions, and leaves every other action to the base Dialect.
 * Column definitions are written with the shared SQLite RebuildOptions.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
    internal class NativeSqliteDialect : Dialect
    {
        private static RebuildOptions options = RebuildOptions.SQLite;

        public NativeSqliteDialect()
        {
        }

        /// <summary>
        /// An ADD must carry exactly one column definition. Zero or several throw before any text
        /// is returned, and actions that are not AlterTableAction go to the base class.
        /// </summary>
        public override string BuildAlterAction(AlterAction action)
        {
            if (action is AlterTableAction)
            {
                AlterTableAction tableAction = (AlterTableAction)action;
                SqlCollection<SqlColumnDefinition> definitions = tableAction.GetColumnDefinitions();
                if (tableAction.GetAlterOption() == SqlAlterOptions.ADD_COLUMN)
                {
                    TextBuilder builder = new TextBuilder();
                    builder.Append(" ADD");
                    if (definitions.Size() != 1)
                    {
                        throw new MirorelException("NativeSqliteDialect", "Add column action must have one column definition.");
                    }
                    builder.Append(DialectUtilities.BuildColumnDefinition(definitions.Get(0), options));
                    return builder.ToString();
                }
                if (tableAction.GetAlterOption() == SqlAlterOptions.ALTER_COLUMN)
                {
                    throw new MirorelException("NativeSqliteDialect", "The Sqlite does not support alter column action.");
                }
                if (tableAction.GetAlterOption() == SqlAlterOptions.DROP_COLUMN)
                {
                    throw new MirorelException("NativeSqliteDialect", "The Sqlite does not support drop column action.");
                }
            }
            return base.BuildAlterAction(action);
        }

        public override AlterAction ParseAlterAction(SqlTokenizer tokenizer)
        {
            // The token is peeked, not consumed, so the base parser still sees it when no keyword
            // here matches. ADD is consumed and must be followed by one column definition. ALTER
            // and DROP throw without consuming anything.
            SqlToken token = tokenizer.LookaheadToken2();
            if (token.Equals("ADD"))
            {
                tokenizer.NextToken();
                return new AddColumnAction(new SqlCollection<SqlColumnDefinition>
                {
                    ParseColumnDefinition(tokenizer)
                }, false, false);
            }
            if (token.Equals("ALTER"))
            {
                throw new MirorelException("NativeSqliteDialect", "The Sqlite does not support alter column action.");
            }
            if (token.Equals("DROP"))
            {
                throw new MirorelException("NativeSqliteDialect", "The Sqlite does not support drop column action.");
            }
            return base.ParseAlterAction(tokenizer);
        }
    }
}
