/*
 * Collects index-statistics rows for a thirteen-column Statistics schema table and then pushes
 * them into the base table. Callers define the columns with DefineColumns, buffer rows through
 * AddStatistic, may order them with SortRows, and finally call FlushRows. FlushRows runs
 * AdjustRows over the buffer and then adds each row in buffer order. Because FlushRows does not
 * sort, SortRows must run before it if the output should be ordered.
 */
using System;

namespace App.Errors
{
    internal sealed class StatisticsSchema : TableSchemaBase
    {
        /// <summary>
        /// Private buffer of pending rows; nothing in it reaches the base table until FlushRows.
        /// </summary>
        private ResultList<DataRow2> rows = new ResultList<DataRow2>();

        public StatisticsSchema()
        {
        }

        public override string TableTypeName
        {
            get
            {
                return "Statistics";
            }
        }

        /// <summary>
        /// Ordinals run from 1 to 13, and INDEX_QUALIFIER and ASC_OR_DESC get an empty fourth
        /// argument. EnsureRows is called only after every column has been added.
        /// </summary>
        public override void DefineColumns()
        {
            base.AddColumn(1, "TABLE_CAT", ColumnKind.String, "CatalogName");
            base.AddColumn(2, "TABLE_SCHEM", ColumnKind.String, "SchemaName");
            base.AddColumn(3, "TABLE_NAME", ColumnKind.String, "TableName");
            base.AddColumn(4, "NON_UNIQUE", ColumnKind.SmallInt, "NON_UNIQUE");
            base.AddColumn(5, "INDEX_QUALIFIER", ColumnKind.String, "");
            base.AddColumn(6, "INDEX_NAME", ColumnKind.String, "INDEX_NAME");
            base.AddColumn(7, "TYPE", ColumnKind.SmallInt, "TYPE");
            base.AddColumn(8, "ORDINAL_POSITION", ColumnKind.SmallInt, "Ordinal");
            base.AddColumn(9, "COLUMN_NAME", ColumnKind.String, "ColumnName");
            base.AddColumn(10, "ASC_OR_DESC", ColumnKind.String, "");
            base.AddColumn(11, "CARDINALITY", ColumnKind.Integer, "CARDINALITY");
            base.AddColumn(12, "PAGES", ColumnKind.Integer, "PAGES");
            base.AddColumn(13, "FILTER_CONDITION", ColumnKind.String, "FILTER_CONDITION");

            base.EnsureRows();
        }

        /// <summary>
        /// Rows are only buffered here; FlushRows adjusts them once all have been added.
        /// </summary>
        public void AddStatistic(DataRow2 row)
        {
            this.rows.Add(row);
        }

        /// <summary>
        /// Null rows sort first. Next come rows whose value at index 3, the slot AdjustRows reads
        /// as NON_UNIQUE, is null, and then the rest in ascending order of that value. That value
        /// must be a boxed int, or the cast throws. Example: values 1 and 0 give 1 - 0 = 1, so the
        /// row with 0 comes first.
        /// </summary>
        public void SortRows()
        {
            this.rows.Sort(
                delegate(DataRow2 left, DataRow2 right)
                {
                    if (null == left && null == right)
                    {
                        return 0;
                    }

                    if (null == left)
                    {
                        return -1;
                    }
                    if (null == right)
                    {
                        return 1;
                    }

                    object objB = left.GetValue(3);
                    object objC = right.GetValue(3);
                    if (null != objB && null != objC)
                    {
                        return (int)objB - (int)objC;
                    }
                    else if (null != objB)
                    {
                        return 1;
                    }
                    else if (null != objC)
                    {
                        return -1;
                    }
                    return 0;
                }
            );
        }

        /// <summary>
        /// Runs AdjustRows over the whole buffer first. Calling this twice adds the buffered rows
        /// twice, since the buffer is never cleared.
        /// </summary>
        public void FlushRows()
        {
            this.AdjustRows();

            foreach (DataRow2 row in this.rows)
            {
                // Rows are handed over in the buffer's current order, sorted only if SortRows ran
                // earlier.
                this.AddRow(row);
            }
        }

        /// <summary>
        /// With fewer than 2 buffered rows, any row whose NON_UNIQUE is 0 gets NON_UNIQUE and
        /// INDEX_NAME cleared and TYPE set to 0. A null NON_UNIQUE is left as it is.
        /// </summary>
        private void AdjustRows()
        {
            // Counting stops at 2, so the loop only finds whether the buffer holds fewer than two
            // rows, not its full size; an empty buffer skips the adjustment.
            int nCnt = 0;
            foreach (DataRow2 row in this.rows)
            {
                nCnt++;
                if (nCnt >= 2)
                {
                    break;
                }
            }

            if (nCnt < 2)
            {
                foreach (DataRow2 row in this.rows)
                {
                    // The is-int test keeps the cast from throwing on null or non-int values, and
                    // rows with such values are left unchanged.
                    if (row.GetValue(3) is int && (int)row.GetValue(3) == 0)
                    {
                        row.SetValue(null, 3);
                        row.SetValue(null, 5);
                        row.SetValue((int)0, 6);
                    }
                }
            }
        }
    }
}
