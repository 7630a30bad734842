/*
 * Orders PropertySet rows by the string each holds under the "ColumnName" key, and returns that
 * same string as a row's sort text.
 */
namespace Aggregates {
	using System;
	using System.Windows.Forms;
	using Microsoft.VisualBasic;
	using Microsoft.VisualBasic.CompilerServices;

	internal class ColumnNameComparer : ComparerBase<PropertySet> {
		/// <summary>
		/// 列名を指定して並び替えるための比較メソッド
		/// </summary>
		public override int Compare(PropertySet left, PropertySet right) {
			// If either row is null, the pair is reported as equal (0).
			if (left != null && right != null) {
				string[] columnNames = new string[] { "ColumnName" };
				int result = 0;
				// A PropertyException ends the loop and returns the result so far, which is 0 if
				// it arose on the first key.
				try {
					for (int index = 0; index < columnNames.Length; index += 1) {
						string Item = left.Fc(columnNames[index]);
						string Item2 = right.Fc(columnNames[index]);
						// This is a culture-sensitive string comparison, and the first non-zero
						// key decides the order.
						result = Item.CompareTo(Item2);
						if (result != 0) {
							break;
						}
					}
				} catch (PropertyException) {
				}
				return result;
			}
			return 0;
		}

		/// <summary>
		/// ソート比較にする列の値を文字列化して返します。
		/// </summary>
		protected internal override string GetColumnName(PropertySet row) {
			string result;
			try {
				result = row.Fc("ColumnName");
			} catch (PropertyException) {
				// A row lacking the key sorts by the empty string.
				result = "";
			}
			return result;
		}
	}
}
