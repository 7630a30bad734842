/*
 * Turns parsed INSERT and UPDATE statements into rows of a BufferedResultSet and looks up column
 * metadata for insert columns. GetColumnInfos matches each insert column by name against the data
 * source's columns for one table. InsertValues adds one row per value list, and UpdateValues adds
 * a single row with one slot per metadata column. The comparer and filter are static and shared by
 * every call, so each is re-pointed at the current column name just before it is used.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using TDS.Core;
namespace DataAccess
{
    internal sealed class StatementBinder
    {
        private static AliasComparer<SqlColumn> columnComparer;
        private static ColumnNameFilter columnFilter;

        /// <summary>
        /// All members are static, so the private constructor only keeps the class from being
        /// instantiated.
        /// </summary>
        private StatementBinder()
        {
        }

        /// <summary>
        /// Runs once before first use and builds the shared comparer and filter that UpdateValues
        /// reconfigures for each column.
        /// </summary>
        static StatementBinder()
        {
            columnComparer = new AliasComparer<SqlColumn>();
            columnFilter = new ColumnNameFilter(ResponseParser.DecodeStringAlternate(6, 333513044, 'Ó'));
        }

        // this function binds the insert columns with their metadata so that they can be evaluated correctly. e.g. Date values being interpreted as strings  etc. 
        public static EvdeFen.Sql.ColumnInfo[] GetColumnInfos(SqlCollection<SqlColumn> columns, MelmeTro.core.DaemonDataSource dataSource, string catalog, string schema, string table)
        {
            ColumnInfo[] inserCols;
            int i;
            // The table's columns are fetched once, and every insert column is then resolved
            // against that collection by name.
            ColumnCollection columnCollection = new ColumnCollection(dataSource.GetColumns(catalog, schema, table));
            // The result keeps the statement's column order, so entry i describes the i-th insert
            // column.
            inserCols = new ColumnInfo[columns.Size()];
            for (i = 0; i < columns.Size(); i++)
            {
                inserCols[i] = columnCollection.GetColumnInfo(columns.Get(i).GetColumnName());
            }
            return inserCols;
        }
        
        /// <summary>
        /// Each expression is looked up in the metadata by its position, so the result set's
        /// metadata must list columns in the same order as the values.
        /// </summary>
        public static void InsertValues(BufferedResultSet resultSet, SqlInsertStatement statement)
        {
            SqlCollection<SqlCollection<SqlExpression>> columnValues;
            int rowIndex;
            SqlExpression[] columnExpr;
            int colIndex;
            SqlValue value;
            object[] row;
            columnValues = statement.GetValues();
            for (rowIndex = 0; rowIndex < columnValues.Size(); rowIndex++)
            {
                columnExpr = columnValues.Get(rowIndex).ToArray();
                row = new object[columnExpr.Length];
                for (colIndex = 0; colIndex < columnExpr.Length; colIndex++)
                {
                    value = columnExpr[colIndex].Evaluate();
                    // Strings, like any type not handled below, keep their original value without
                    // conversion.
                    if (value.GetValueType() == SqlValueType.STRING)
                    {
                        row[colIndex] = value.GetOriginalValue();
                        continue;
                    }
                    if (value.GetValueType() == SqlValueType.NULL)
                    {
                        row[colIndex] = null;
                        continue;
                    }
                    if (value.GetValueType() == SqlValueType.NUMBER)
                    {
                        // Numbers are rendered as text and converted to the target column's data
                        // type and scale, so a value such as 5 bound to a decimal column with
                        // scale 2 takes that column's type instead of staying a generic number.
                        ColumnInfo temColumnInfo = resultSet.GetMetadata()[colIndex];
                        row[colIndex] = MelmeTro.core.CoreTypeConverter.Default.ConvertToObject(value.GetValueAsString(ResponseParser.DecodeStringAlternate(8, 333513050, '\u001D')), temColumnInfo.GetDataType(), temColumnInfo.GetScale());
                        continue;
                    }
                    if (value.GetValueType() == SqlValueType.BOOLEAN)
                    {
                        row[colIndex] = value.GetValueAsBool(false);
                        continue;
                    }
                    row[colIndex] = value.GetOriginalValue();
                }
                resultSet.AddRow(row);
            }
        }
        public static void UpdateValues(BufferedResultSet resultSet, SqlUpdateStatement statement)
        {
            SqlCollection<SqlColumn> columns;
            object[] rowValues;
            int i;
            SqlCollection<SqlColumn> matchedColumns;
            SqlCollection<SqlConditionNode> conditions;
            ConditionCollector collector;
            ConditionElement criteria;

            SqlValue value;

            columns = statement.GetColumns();
            // Slots for metadata columns that the statement neither sets nor names in its criteria
            // stay null.
            rowValues = new object[resultSet.GetMetadata().Length];
            matchedColumns = new SqlCollection<SqlColumn>();
            conditions = new SqlCollection<SqlConditionNode>();
            collector = new ConditionCollector(conditions, columnFilter);
            criteria = new ConditionElement(statement.GetCriteria());
            for (i = 0; i < rowValues.Length; i++) //now we populate the data
            {
                // Both collections are reused for every metadata column, so leftovers from the
                // previous column must be cleared first.
                matchedColumns.Clear();
                conditions.Clear();
                ColumnInfo MetaDataColumn = resultSet.GetMetadata()[i];
                //we bind each metadata column to the one in the column collection. We need this information to perform conversion. e.g. the target column Id might be of type integer
                columnComparer.SetAlias(MetaDataColumn.GetColumnName());
                // Collects the SET columns whose alias matches the metadata column name; only the
                // first match is evaluated.
                EvdeFen.Sql.SqlUtilities.FetchElement<SqlColumn>(columns, matchedColumns, columnComparer);
                value = null;
                if (matchedColumns.Size() > 0)
                {
                    value = matchedColumns.Get(0).GetValueExpr().Evaluate();
                }
                else
                {
                    // otherwise the value is taken from the criteria of the statement
                    columnFilter.SetColumnName(MetaDataColumn.GetColumnName());
                    // Walks the WHERE criteria with the collector, which was built with the shared
                    // filter and the reused conditions collection.
                    criteria.Accept(collector);
                    if (conditions.Size() > 0)
                    {
                        // The first collected condition is treated as a comparison, and its
                        // right-hand operand supplies the value, as with Id = 7 yielding 7.
                        value = ((SqlCriteria)conditions.Get(0)).GetRight().Evaluate();
                    }
                }
                if (value != null)
                {
                    rowValues[i] = value.GetOriginalValue();
                }

            }
            resultSet.AddRow(rowValues);
        }
        /// <summary>
        /// Matches columns by alias without regard to case: CompareTo returns 0 for an equal alias
        /// or for any wildcard column and -1 otherwise, including for null, so a wildcard column
        /// matches every metadata column name.
        /// </summary>
        private sealed class AliasComparer<TColumn> : ISqlElementComparable<TColumn> where TColumn : SqlColumn
        {
            private string alias;

            public void SetAlias(string alias)
            {
                this.alias = alias;
            }

            public int CompareTo(TColumn column)
            {
                int result;
                if (null != (object)column)
                {
                    if (Utilities.EqualIgnoreCase(this.alias, column.GetAlias()))
                    {
                        result = 0;
                    }
                    else if ((object)column is SqlWildcardColumn)
                    {
                        result = 0;
                    }
                    else
                    {
                        result = -1;
                    }
                }
                else
                {
                    result = -1;
                }
                return result;
            }
        }
    }
}
