/*
 * Wraps an array of DataRow2 rows as a keyed, sortable collection of column entries. Each entry is
 * read through its "NAME" and "VALUE" fields, by position or by key. GetKey and CompareItems both
 * use the "ColumnName" field instead.
 */
namespace App.Messaging {

    internal class ColumnInfoList : ItemCollectionBase<DataRow2> {
        public ColumnInfoList(DataRow2[] rows) : base(rows) {
        }

        public string GetColumnNameAt(int index) {
            return GetItem(index).GetValue("NAME");
        }

        public string GetColumnNameByName(string name) {
            return GetByKey(name).GetValue("NAME");
        }

        public string GetColumnValueAt(int index) {
            return GetItem(index).GetValue("VALUE");
        }

        public string GetColumnValueByName(string name) {
            return GetByKey(name).GetValue("VALUE");
        }

        /// <summary>
        /// Compares the "ColumnName" values with string.CompareTo, and a null row on either side
        /// counts as equal. A MirorelException while reading a field ends the loop and returns the
        /// result so far, which is 0 if the first read fails.
        /// </summary>
        public override int CompareItems(DataRow2 first, DataRow2 second) {
            if (first != null && second != null) {
                string[] fields = new string[] { "ColumnName" };
                int result = 0;
                try {
                    for (int index = 0; index < fields.Length; index++) {
                        string left = first.GetValue(fields[index]);
                        string right = second.GetValue(fields[index]);
                        result = left.CompareTo(right);
                        if (result != 0) {
                            break;
                        }
                    }
                } catch (MirorelException) {
                }
                return result;
            }
            return 0;
        }

        /// <summary>
        /// A row whose "ColumnName" cannot be read gets the empty string as its key.
        /// </summary>
        protected internal override string GetKey(DataRow2 row) {
            try {
                return row.GetValue("ColumnName");
            } catch (MirorelException) {
            }
            return "";
        }
    }
}
