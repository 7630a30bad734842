/*
 * Orders DataRow objects by the string that so returns for "ColumnName", and GetColumnName reads
 * that same column.
 */
using System;

namespace Aggregates {
	internal class ColumnComparer: ComparerBase<DataRow> {
		public override int Compare(DataRow left, DataRow right) {
			if (left == null || right == null) {
				return 0;
			}

			string[] columns = new string[1];
			columns[0] = "ColumnName";
			int result = 0;

			// A ReadFailure stops the loop and keeps the last result, which is 0 if the first read
			// fails, so those rows count as equal.
			try {
				for (int index = 0; index < columns.Length; index++) {
					string leftValue = left.so(columns[index]);
					string rightValue = right.so(columns[index]);
					result = leftValue.CompareTo(rightValue);

					if (result != 0) {
						break;
					}
				}
			} catch(ReadFailure) {

			}

			return result;
		}

		protected internal override string GetColumnName(DataRow row) {
			try {
				return row.so("ColumnName");
			} catch(ReadFailure) {
				return "";
			}
		}
	}
}
