/*
 * Holds one sort key, a column index and a direction, which CsvTable.GetRowRange reads while
 * ordering rows. ParseSortCriterion builds one from a token such as "+name" or "-age": the first
 * character gives the direction and the rest names the column.
 */
using System;

namespace App.Messaging
{
	internal class SortCriterion
	{
		public const string AscendingPrefix = "+"; 
		public const string DescendingPrefix = "-";
		private int columnIndex;
		private bool ascending;
		public int GetColumnIndex() {
			return columnIndex;
		}
		public bool IsAscending() {
			return ascending;
		}
		public void SetColumnIndex(int i) {
			columnIndex = i;
		}
		public void SetAscending(bool i) {
			ascending = i;
		}
		public SortCriterion(int i) {
			columnIndex = i;
			ascending = true;
		}
		public SortCriterion(int i, bool bAscending) {
			columnIndex = i;
			ascending = bAscending;
		}
        public static SortCriterion ParseSortCriterion(string s1, CsvTable m) {
            // A token needs a sign and at least one column character, so "+" alone is rejected.
            if (CsvOperations.IsEmpty(s1) || s1.Length <= 1) {
                throw new WrappedException2("Invalid sort argument.");
            }
            string i = StringHelper.Substring(s1, 0, 1);
			String cn = StringHelper.Substring(s1, 1);
			// The column is checked before the sign. "Name" is read as the sign "N" with the
			// column "ame", so an unknown-column error can come before the invalid-sort error.
			CsvOperations.ValidateColumnExists(cn, m.GetHeaders());
			SortCriterion b = new SortCriterion(m.FindColumnIndex(cn));
			if ("+".Equals(i)) {
				b.SetAscending(true);
			} else if ("-".Equals(i)) {
				b.SetAscending(false);
			} else {
                throw new WrappedException2("Invalid sort argument.");
			}
			return b;
		}
	}
}
