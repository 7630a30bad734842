/*
 * Common base for the metadata result schemas. Subclasses declare columns through AddColumn in
 * DefineColumns, EnsureRows turns the declared columns into the row set, AddRow appends rows to
 * it, and CreateResultSet wraps it in a query command. The row set is built once from the columns
 * declared at that moment, so columns added after EnsureRows or the first AddRow never reach it.
 */
using System;
using System.Text;

namespace App.Errors
{
    internal abstract class TableSchemaBase
    {
        private ResultList<ColumnDefinition2> columns = new ResultList<ColumnDefinition2>();
        private RowSet rowSet = null;

        public abstract string TableTypeName { get; }
        public abstract void DefineColumns();

        protected void EnsureRows()
        {
            if (null == this.rowSet)
            { // meta data no set
                this.rowSet = new RowSet(
                    this.columns.ToArray(typeof(ColumnDefinition2)));
            }
        }

        /// <summary>
        /// Maps the column kind to a type code and length: String 16 with 512, Integer 11 with 4,
        /// SmallInt 10 with 2, Numeric 5 with 0, anything else 16 with 0. The one-based ordinal is
        /// stored zero-based.
        /// </summary>
        protected void AddColumn(int ordinal, string name, ColumnKind kind, string sourceName)
        {
            int sqlType;
            int length = 0;

            switch (kind)
            {
                case ColumnKind.String:
                    sqlType = 16;
                    length = 0x200; // 512
                    break;
                case ColumnKind.Integer:
                    sqlType = 11;
                    length = 4;
                    break;
                case ColumnKind.SmallInt:
                    sqlType = 10;
                    length = 2;
                    break;
                case ColumnKind.Numeric:
                    sqlType = 5;
                    break;
                default:
                    sqlType = 16;
                    break;
            }

            // Every column is attributed to a table named after TableTypeName, with an empty
            // catalog and schema.
            ColumnDefinition2 column = new ColumnDefinition2(
                ordinal - 1, string.Empty, string.Empty,
                this.TableTypeName, this.TableTypeName, // table name
                name, name, sqlType, 0, length, length,
                0, false, false, false, true, true,
                false, false, string.Empty, string.Empty,
                new ResultList<string>());
            this.columns.Add(column);
        }

        public void AddRow(DataRow2 row)
        {
            if (null == this.rowSet)
            { // meta data no set
                this.EnsureRows();
            }

            this.rowSet.Add(row);
        }


        public QueryCommand CreateResultSet(IConnectionHandle connection)
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Builds a statement such as 'SELECT TABLE_CAT, TABLE_SCHEM FROM TABLE_EMPTY' from the
            // declared names, parses it with the configured or default query options, and lets
            // ColumnCollector see the columns before the command is created.
            stringBuilder.Append("SELECT ");
            for (int i = 0; i < this.columns.Size(); i++)
            {
                if (i > 0)
                {
                    stringBuilder.Append(", ");
                }

                stringBuilder.Append(this.columns[i].GetName());
            }
            stringBuilder.Append(" FROM TABLE_EMPTY");

            object obj = DataSourceSettings.Options.GetValue(ServiceKey.QueryOptions);
            ExecutionOptions queryCharset = obj is ExecutionOptions ?
                (ExecutionOptions)obj : CommandDefinition.CreateDefaultOptions();

            CommandDefinition definition = CommandDefinition.Parse(
                stringBuilder.ToString(), queryCharset);

            definition.GetStatement().Accept(new ColumnCollector(this.columns));

            // The row set is still null if neither EnsureRows nor AddRow has run, so DefineColumns
            // should come first.
            QueryCommand instance = new QueryCommand(this.rowSet, definition.GetQuery(), connection);

            return instance;
        }
    }
}
