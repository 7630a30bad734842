/*
 * Keeps the select list sent to the source from being empty once constant columns are removed. In
 * the COLUMNS clause it drops constant columns when the option says the source cannot resolve
 * them. If nothing remains, or the list was empty to begin with, it substitutes a single column.
 * That column is a constant when there is no connection or table, otherwise the table's first key
 * column, then its first column, then a constant.
 */
using EvdeFen.Sql;

namespace App.Messaging {
    internal sealed class KeyColumnFallbackModifier : SqlModifier
    {
        private IDataConnection Connection { get; }

        private DbOption Option { get; }

        private SqlParser Parser { get; }

        public KeyColumnFallbackModifier(SqlParser parser, DbOption option, IDataConnection connection)
        {
            this.Parser = parser;
            this.Option = option;
            this.Connection = connection;
        }

        protected override SqlCollection<T> Visit<T>(SqlCollection<T> items)
        {
            if (this._clause != SqlModifier.CLAUSE_TYPE.COLUMNS)
            {
                return items;
            }
            SqlCollection<T> sqlCollection = new SqlCollection<T>();
            bool removed = false;
            foreach (T item in items)
            {
                // Constant columns are dropped only when the source does not resolve them; every
                // other item is kept in order.
                if ((object)item is SqlConstantColumn && !this.Option.GetSourceResolvesConstantColumns())
                {
                    removed = true;
                }
                else
                {
                    sqlCollection.Add(item);
                }
            }
            // The original list is returned when nothing was dropped and the list was not empty;
            // for example SELECT a, 1 with unsupported constants returns a new list holding only
            // a.
            if (!removed && items.Size() != 0)
            {
                return items;
            }
            if (sqlCollection.Size() > 0)
            {
                return sqlCollection;
            }
            SqlTable table = this._statement.GetTable();
            // Without a connection, column metadata cannot be read, so a constant column is used.
            // With a connection but no table, a constant column is also used.
            if (this.Connection == null || table == null)
            {
                sqlCollection.Add((T)(object)new SqlConstantColumn("COLUMN0", new SqlValueExpression(SqlValueType.NUMBER, "1")));
                return sqlCollection;
            }
            // For a table, column metadata is read through the connection by catalog, schema and
            // name.
            ColumnInfo[] columns = this.Connection.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
            SqlColumn sqlColumn = null;
            foreach (ColumnInfo columnInfo in columns)
            {
                // The first column flagged as a key wins and is aliased with its own name; for
                // example SELECT 1 on a table whose columns are id (a key) and name becomes SELECT
                // id.
                if (columnInfo.GetIsKey())
                {
                    sqlColumn = new SqlGeneralColumn(table, columnInfo.GetColumnName(), columnInfo.GetColumnName());
                    break;
                }
            }
            if (sqlColumn == null)
            {
                // A table with no key column falls back to its first column, and a table with no
                // columns at all falls back to the constant column.
                if (columns.Length != 0)
                {
                    sqlColumn = new SqlGeneralColumn(table, columns[0].GetColumnName(), columns[0].GetColumnName());
                }
                else
                {
                    sqlColumn = new SqlConstantColumn("COLUMN0", new SqlValueExpression(SqlValueType.NUMBER, "1"));
                }
            }
            sqlCollection.Add((T)(object)sqlColumn);
            return sqlCollection;
        }
    }
}
