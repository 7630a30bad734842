/*
 * Builds equality filters that pick out a row by a chosen set of columns, and keeps loaded rows
 * next to those filters. RowFilterBuilder finds each filter column's position among the base
 * table's columns once, at construction. BuildCriteria then turns a row into an AND chain of
 * column = parameter tests, wrapped in an ExpressionWrapper, and ToQueryParameters walks that
 * chain to list the parameter values in the same order. RowCursor copies each result-set row,
 * builds its filter at once, and keeps both lists aligned by index under a forward-moving
 * position.
 */
using System;

using MelmeTro.core;
using MelmeTro.core.j2cs;

using EvdeFen.Sql;

namespace DataAccess {
    internal sealed class RowFilterBuilder  {
        private ColumnInfo[] cacheColumns = null;
        private RequestHandler.ColumnHolder baseColumns = new RequestHandler.ColumnHolder();

        /// <summary>
        /// Each cache column must match a base column by case-insensitive name, or the constructor
        /// throws. Ordinals[i] holds that base position, so BuildCriteria can read cache column i
        /// from a row laid out in base-table order.
        /// </summary>
        public RowFilterBuilder(ColumnInfo[] cache_cols, ColumnInfo[] base_cols) {
            cacheColumns = cache_cols;

            // Set the column list to the base table columns
            baseColumns.ColumnInfos = base_cols;

            // column_index stores the index of the cached column in the base table column array.
            baseColumns.Ordinals = new int[cache_cols.Length];
            for (int i = 0; i < cacheColumns.Length; i++) {
                ColumnInfo cacheCol = ((ColumnInfo)cacheColumns[i]);
                int idx = FindColumnIndex(baseColumns.ColumnInfos, cacheCol.GetColumnName());
                if (idx == -1) {
                    throw new Exception("Invalid cache column");
                }
                baseColumns.Ordinals[i] = idx;
            }

        }

    
        /// <summary>
        /// The row must follow base-table column order. Tests nest to the left, so columns A, B, C
        /// give ((A = ?A AND B = ?B) AND C = ?C). With no cache columns the wrapper holds null.
        /// </summary>
        public ExpressionSource BuildCriteria(object[] row) {
            SqlExpression sc = null;
            for (int i = 0; i < baseColumns.Ordinals.Length; i++) {
                ColumnInfo cacheCol = (ColumnInfo)cacheColumns[i];
                int index = baseColumns.Ordinals[i];
                if (index == -1) {
                    continue;
                }

                // The value takes the cache column's data type, not the base column's, and reuses
                // the same name for both the column and the parameter.
                SqlValue rightValue = new SqlValue(cacheCol.GetDataType(), row[index],
                         SqlValue.DEFAULTDATETIMEFORMAT);

                SqlValueExpression right = new SqlValueExpression("?" + cacheCol.GetColumnName(), rightValue);
                SqlCriteria criteria = new SqlCriteria(new SqlGeneralColumn(cacheCol.GetColumnName()),
                        ComparisonType.EQUAL,
                        right);

                if (sc == null) {
                    sc = criteria;
                } else {
                    sc = new SqlCondition(sc, SqlLogicalOperator.And, criteria);
                }
            }

            ExpressionSource rt = new ExpressionWrapper(sc);

            return rt;
        }

    

        /// <summary>
        /// Returns the first case-insensitive match, so a later column with the same name is never
        /// found. Returns -1 when nothing matches.
        /// </summary>
        private static int FindColumnIndex(ColumnInfo[] cols, string columnName) {
            int ret = -1;
            for (int i = 0; i < cols.Length; i++) {
                ColumnInfo col = (ColumnInfo)cols[i];
                if (Utilities.EqualIgnoreCase(col.GetColumnName(), columnName)) {
                    ret = i;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Key columns keep their input order, and the result is an empty array when no column is
        /// marked as a key.
        /// </summary>
        public static ColumnInfo[] SelectKeyColumns(ColumnInfo[] cols) {
            ColumnCollection keyCols = new ColumnCollection();
            for (int i = 0; i < ((ColumnInfo[])cols).Length; i++) {
                IExtraInfo col = (IExtraInfo)cols[i];
                if (((ColumnInfo)col).GetIsKey()) {
                    keyCols.Add((ColumnInfo)col); //Add KeyCols
                }
            }

            return ((ColumnInfo[])keyCols.ToArray()); 
        }

    
        public static QueryParameterCollection ToQueryParameters(SqlExpression expr) {
            QueryParameterCollection ret = new QueryParameterCollection();
            AddQueryParameters(ret, expr);
            return ret;
        }

        /// <summary>
        /// Visits left before right, so the parameters come out in the same column order that
        /// BuildCriteria used. A criteria's right side must be a SqlValueExpression or the cast
        /// throws. Any other expression, including null, adds nothing.
        /// </summary>
        private static void AddQueryParameters(QueryParameterCollection queryParameters,
                    SqlExpression expr) {
            if (expr is SqlCriteria) {
                SqlCriteria criteria = (SqlCriteria)expr;
                SqlValueExpression right = (SqlValueExpression)criteria.GetRight();
                queryParameters.Add(new QueryParameter(right.GetParameterName(),
                        right.GetParameterValue()));
            } else if (expr is SqlCondition) {
                AddQueryParameters(queryParameters, (SqlExpression)(((SqlCondition)expr).GetLeft()));
                AddQueryParameters(queryParameters, (SqlExpression)(((SqlCondition)expr).GetRight()));
            }
        }


        /// <summary>
        /// Both arguments must actually be strings or the cast throws. The result has the sign
        /// rules of string.Compare.
        /// </summary>
        internal static int CompareStrings<T0, T1>(T0 a, T1 b, bool ignoreCase, int key1, int key2) where T0 : class where T1 : class
        {
            return string.Compare((string)(object)a, (string)(object)b, ignoreCase);
        }
    }


    internal sealed class RowCursor {
        private CursorStateHolder.CursorState state = new CursorStateHolder.CursorState();
        /// <summary>
        /// rows and state.filters are parallel: filter i is built from row i, so every add or clear
        /// must touch both.
        /// </summary>
        private JavaArrayList<object[]> rows = new JavaArrayList<object[]>();

        public RowCursor(RowFilterBuilder pkey) {
            state.filters = new JavaArrayList<ExpressionSource>();
            state.position = -1;
            state.builder = pkey;
        }


        public int RowCount() {
            return rows.Size();
        }

        /// <summary>
        /// Copies the result set's current row without moving it, so the caller must advance the
        /// result set between calls.
        /// </summary>
        public void LoadRows(IResultSet row) {
            int length = row.GetColumnCount();
            object[] buffer = new object[length];

            for (int i = 0; (i < length); i++) {
                ((object[])buffer)[i] = row.GetValue(i);
            }
            rows.Add((object[])buffer);

            state.filters.Add(state.builder.BuildCriteria((object[])buffer));
        }


        public object[] GetRowAt(int index) {
            object[] ret = null;
            if (index >= 0 && index < rows.Size()) {
                ret = (object[])rows.Get(index);
            }
            return ret;
        }

        public ExpressionSource GetExpressionAt(int index) {
            ExpressionSource ret = null;
            if (index >= 0 && index < rows.Size()) {
                ret = (ExpressionSource)state.filters.Get(index);
            }
            return ret;
        }

        /// <summary>
        /// Past the end the position stops at RowCount. With two rows it steps -1→0 (true), 0→1
        /// (true), 1→2 (false), then stays at 2 and keeps returning false. An empty cursor returns
        /// false and stays at -1.
        /// </summary>
        public Boolean MoveNext() {
            Boolean ret = false;
            if (rows.Size() != 0) {
                if (state.position < rows.Size()) {
                    ret = (++state.position < rows.Size());
                }
            }
            return ret;
        }

        public int GetPosition() {
            return state.position;
        }

        /// <summary>
        /// No bounds check, so an out-of-range position makes the GetRowAt and GetExpressionAt
        /// lookups return null.
        /// </summary>
        public void SetPosition(int index) {
            state.position = index;
        }

        public void Reset() {
            rows.Clear();
            state.filters.Clear();
            state.position = -1;
        }

    }


    internal sealed class ExpressionWrapper : ExpressionSource {
        private RangeInfo.Context2 context = new RangeInfo.Context2();

        public ExpressionWrapper(SqlExpression expression) {
            context.expression = (SqlExpression)expression;
        }

        public override SqlExpression GetExpression() {
            return (SqlExpression)context.expression;
        }
    }

}
