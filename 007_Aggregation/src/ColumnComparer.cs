/*
 * Orders DataRecord objects by the text vW returns for the "ColumnName" key, and reports that text
 * for a single record. When a ReadException is thrown, the pair counts as equal or an empty string
 * is returned. Two static constructors also set static fields to 0, 1 and 2.
 */
namespace Aggregation
{
    using System;
    using System.Windows.Forms;

    internal class ColumnComparer : ComparerBase<DataRecord> {

        public override int Compare(DataRecord first, DataRecord second) {
            // A null on either side makes the pair compare equal instead of throwing.
            if ((first == null) || (second == null)) {
                return 0;
            }
            string[] columns = new string[] {
                    "ColumnName"};
            int result = 0;
            // A ReadException leaves the result from earlier columns; with one column that is 0,
            // so the pair counts as equal.
            try {
                for (int index = 0; index < columns.Length; index++) {
                    string left = first.vW(columns[index]);
                    string right = second.vW(columns[index]);
                    // String.CompareTo is culture-sensitive, so the order follows the current
                    // culture.
                    result = left.CompareTo(right);
                    // The first column that differs decides the order.
                    if (result != 0) {
                        break;
                    }
                }
            } catch (ReadException) {
            }
            return result;
        }

        protected internal override string GetColumnName(DataRecord record) {
            try {
                return record.vW("ColumnName");
            } catch (ReadException) {
                // A read failure gives an empty name, not an exception.
                return "";
            }
        }
    }

    internal sealed partial class SortDirection : EnumBase {
        static SortDirection() {
            Q = 0;
            i = 1;
            y = 2;
        }
    }

    internal sealed partial class ColumnKind : OptionBase {
        static ColumnKind() {
            G = 0;
            e = 1;
            J = 2;
        }
    }
}
