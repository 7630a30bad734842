/*
 * One row filter, made of a column index, an operator and a comparison value, which Matches tests
 * against a single cell. CsvTable.GetRowRange calls Matches for each data row with one PropertyMap
 * for the whole filter and sort pass. CompareValues uses that map as a cache of parsed values.
 */
using System;
using System.Text.RegularExpressions;

namespace App.Messaging
{
	internal class FilterCriterion2
	{
		public const string EqualsOperator = "="; 
		public const string NotEqualsOperator = "<>"; 
		public const string GreaterOperator = ">"; 
		public const string LessOperator = "<"; 
		public const string GreaterOrEqualOperator = ">="; 
		public const string LessOrEqualOperator = "<="; 
		public const string LikeOperator = "LIKE"; 
		public const string WildcardAny = "%"; 
		public const string WildcardSingle = "?"; 
		private	int columnIndex;
		private const string RegexStart = "^";
		private const string RegexEnd = "$";
		private const string AnyCharsPattern = "(.|\n)*";
		private const string AnyCharPattern = "(.|\n)?";
		string op = "=";
		String value = "";
		public int GetColumnIndex() {
			return columnIndex;
		}
		public String GetOperator() {
			return this.op;
		}
		public String GetValue() {
			return value;
		}
		public void SetColumnIndex(int i) {
			columnIndex = i;
		}
		public void SetOperator(string o) {
			this.op = o;
		}
		public void SetValue(String v) {
			value = v;
		}
		internal FilterCriterion2() { }
		public FilterCriterion2(int i, String v) {
			columnIndex = i;
			value = v;
		}
		public FilterCriterion2(int i, String o, String v) {
			columnIndex = i;
			op = o;
			value = v;
		}
		/// <summary>
		/// LIKE builds an anchored regex from value, and a null cell is treated as "". Every other
		/// operator works from CompareValues(value, cell).
		/// </summary>
		public bool Matches(string r, PropertyMap s) {
			if (LikeOperator.Equals(this.op)) {
				if (r == null) {
					r = "";
				}
				// % becomes "(.|\n)*" and ? becomes "(.|\n)?". ? is replaced in its escaped form
				// \? because Regex.Escape escapes it. Example: a?c gives ^a(.|\n)?c$, which
				// matches both "abc" and "ac".
				string val = CsvOperations.ReplaceText(Regex.Escape(value), WildcardAny, AnyCharsPattern);
				val = CsvOperations.ReplaceText(val, Regex.Escape(WildcardSingle), AnyCharPattern);
				Regex patt = new Regex(RegexStart + val + RegexEnd, RegexOptions.Multiline);
				return patt.Match(r).Success;
			} else {
				// The order is criterion value first, so ">" holds when cmp < 0. For example, the
				// value "10" against the cell "12" gives -1, and the cell passes ">". An operator
				// outside the known set throws.
				int cmp = CsvOperations.CompareValues(value, r, s);
				if (("=").Equals(this.op)) {
					return cmp == 0;
				} else if (FilterCriterion2.NotEqualsOperator.Equals(this.op)) {
					return cmp != 0;
				} else if (FilterCriterion2.GreaterOperator.Equals(this.op)) {
					return cmp < 0;
				} else if (FilterCriterion2.LessOperator.Equals(this.op)) {
					return cmp > 0;
				} else if (GreaterOrEqualOperator.Equals(this.op)) {
					return cmp <= 0;
				} else if (LessOrEqualOperator.Equals(this.op)) {
					return cmp >= 0;
				} else {
                    throw new WrappedException2("Invalid operator " + this.op);
				}
			}
		}

	}
}
