/*
 * A schema source that exposes only column definitions. The constructor gathers the columns of
 * every ColumnIndexMap in the given map into one list, and GetRows and GetRowCount report that
 * list. The reading members return fixed values: Read is always false, GetValue and GetValueAt
 * return null and GetFieldCount is 0. A read loop over this source therefore yields no rows.
 */
using System.Collections.Generic;

using System.Data.Common;

namespace App.Errors
{
    internal sealed class SchemaRowSource : ISchemaSource
    {
        private PropertyMap<string, ColumnIndexMap> columnMaps;
        private ResultList<ColumnDefinition> columns;

        public SchemaRowSource(PropertyMap<string, ColumnIndexMap> columnMaps)
        {
            this.columnMaps = columnMaps;
            this.columns = new ResultList<ColumnDefinition>();

            // A null map leaves the column list empty instead of failing.
            if (null != this.columnMaps)
            {
                KeyEnumerator keys = this.columnMaps.GetKeyEnumerator();
                while (keys.MoveNext())
                {
                    string key = (string)keys.GetCurrent();
                    ColumnIndexMap map = this.columnMaps.Get(key);

                    this.columns.AddRange(map.GetColumns());
                }
            }
        }

        public bool IsDbNull(int ordinal)
        {
            bool flag = false;
            return flag;
        }

        public void Attach(ExecutionContext context)
        {
        }

        public void Close()
        {
        }

        public int GetRowCount()
        {
            // Counts collected column definitions, not data rows.
            int result = this.columns.Count;
            return result;
        }

        public ColumnDefinition[] GetRows()
        {
            ColumnDefinition[] result = this.columns.ToArray();
            return result;
        }

        public int GetFieldCount()
        {
            int result = 0;
            return result;
        }

        public object GetValue(int ordinal)
        {
            object result = null;
            return result;
        }

        public object GetValueAt(int row, int ordinal)
        {
            object result = null;
            return result;
        }

        public bool Read()
        {
            bool result = false;
            return result;
        }

        public bool IsClosed()
        {
            bool result = false;
            return result;
        }
    }
}
