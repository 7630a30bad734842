/*
 * Parses CSV text into a table of rows, where each row is an ObjectList3 of string cells padded
 * with null to the widest row. Column names are lowercased and de-duplicated, taken from the first
 * row or generated as c1, c2 and so on. Callers fill the live filter, sort and column-selection
 * lists returned by the getters. GetRowRange then applies them in a fixed order: filter, sort,
 * project, skip fromRow, cap at maxRows. With a header, the header row stays at index 0 of the
 * parsed rows and of every result, and the skip and cap counts only cover the rows after it.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace App.Messaging
{
	internal class CsvTable
	{
		public const string CommaKeyword = "comma"; 
		public const string TabKeyword = "tab"; 
		public const string CsvFormat = "CSV"; 
		private const char QuoteChar = '\"';
		private const string QuoteText = "\"";
		public const string CommaSeparator = ",";
		public const string TabSeparator = "\t";
		public const string DefaultColumnPrefix = "c";
		/// <summary>
		/// The platform newline. Where it is "\r\n", the three-argument constructor takes the
		/// string-based parser, because the delimiter is longer than one character.
		/// </summary>
		public static String LineSeparator = System.Environment.NewLine;
		string columnSeparator = ",";
		string lineSeparator = LineSeparator;
		String source;
		ObjectList3 filters = new ObjectList3();
		ObjectList3 selectedColumns = new ObjectList3();
		ObjectList3 sortCriteria = new ObjectList3();
		ObjectList3 rows;
		ObjectList3 headers;
		/// <summary>
		/// Drives GetHeaderRowCount, which is 1 or 0 and serves as the offset of the first data row
		/// everywhere.
		/// </summary>
		bool hasHeader = true;
		public ObjectList3 GetHeaders() {
			return headers;
		}
		public string GetSource() {
            return source;
		}
		public ObjectList3 GetParsedRows() {
			return rows;
		}
		/// <summary>
		/// The live list is returned, so FilterCriterion2 items added to it take effect in later
		/// GetRowRange calls.
		/// </summary>
		public ObjectList3 GetFilters() {
			return filters;
		}
		public ObjectList3 GetSelectedColumns() {
			return selectedColumns;
		}
		/// <summary>
		/// The list holds boxed int column indices, which are read back through
		/// CsvOperations.UnboxInt.
		/// </summary>
		public void SetSelectedColumns(ObjectList3 columns) {
			selectedColumns = columns;
		}
		/// <summary>
		/// The live list of SortCriterion items. The first criterion has the highest priority.
		/// </summary>
		public ObjectList3 GetSortCriteria() {
			return sortCriteria;
		}
		public bool HasRows() {
			return GetParsedRows().Size() > 0;
		}
		public string GetColumnSeparator() {
			return this.columnSeparator;
		}
		/// <summary>
		/// Only the stored value changes; rows already parsed in the constructor are not parsed
		/// again.
		/// </summary>
		public void SetColumnSeparator(string separator) {
			this.columnSeparator = separator;
		}
		public bool HasHeader() {
			return hasHeader;
		}
		public int GetHeaderRowCount() {
			if (hasHeader) {
				return 1;
			} else {
				return 0;
			}
		}
		public CsvTable(String data, String separator, bool header)
                        : this(data, separator, LineSeparator, header) {
		}
		/// <summary>
		/// All parsing happens here. hasHeader must be set before BuildHeaders runs, because the
		/// header row is picked through GetHeaderRowCount.
		/// </summary>
		public CsvTable(String data, String separator, String delimiter, bool header) {
			this.columnSeparator = separator;
			this.lineSeparator = delimiter;
			source = data;
			hasHeader = header;
			// The char parser serves single-character separators, such as "," with "\n". Anything
			// longer, such as "\r\n", goes to the string parser.
			if (this.columnSeparator.Length == 1 && this.lineSeparator.Length == 1) {
				rows = ParseRows(data, this.columnSeparator[0], this.lineSeparator[0]);
			} else {
				rows = ParseRows(data, this.columnSeparator, this.lineSeparator);
			}
			headers = BuildHeaders(rows);
		}
		/// <summary>
		/// Returns the selected column names in selection order, or the live headers list itself
		/// when nothing is selected.
		/// </summary>
		public ObjectList3 ProjectSelectedColumns() {
            ObjectList3 proj = new ObjectList3();
            if (selectedColumns.Size() > 0) {
				for (int i = 0; i < selectedColumns.Size(); i++) {
					proj.Add(headers.Get(CsvOperations.UnboxInt(selectedColumns.Get(i))));
				}
			} else {
				return headers;
			}
			return proj;
		}
		public ObjectList3 GetAllRows() {
            return GetRowRange(0, -1);
		}
		/// <summary>
		/// Returns null when there are no parsed rows. The filter, sort and projection steps work
		/// on a new result list, but the row lists themselves are shared with rows until projection
		/// replaces them.
		/// </summary>
		public ObjectList3 GetRowRange(int fromRow, int maxRows) {
            if (!HasRows()) {
				return null;
			}
			ObjectList3 result = new ObjectList3();
			// A shared cache for CompareValues, so each distinct cell text is parsed once across
			// both the filtering and the sorting.
			PropertyMap map = new PropertyMap();
			// Criteria combine with AND: a row is kept only if every criterion matches, and
			// checking stops at the first failure. The header row is copied through untested.
			if (filters.Size() > 0) {
				if (HasHeader()) {
					for (int j = 0; j < GetHeaderRowCount(); j++) {
						result.Add(rows.Get(j));
					}
				}
                for (int i = GetHeaderRowCount(); i < rows.Size(); i++) {
					ObjectList3 row = (ObjectList3) rows.Get(i);
					bool match = true;
					for (int j = 0; j < filters.Size(); j++) {
						FilterCriterion2 cri = (FilterCriterion2) filters.Get(j);
						match = cri.Matches((string) row.Get(cri.GetColumnIndex()), map);
						if (!match) {
							break;
						}
					}
					if (match) {
						result.Add(row);
					}
				}
			} else {
				// Without filters, every row is copied, including the header row.
				result.AddAll(rows);
			}
			// Sorting only runs with more than one data row. Each pass walks from the end toward
			// start and swaps neighbours. The first criterion that finds the two rows different
			// decides, and rows equal on all criteria are never swapped, so their input order is
			// kept.
			if (result.Size() - GetHeaderRowCount() > 1 && sortCriteria.Size() > 0) {
				for (int row = result.Size(), start = GetHeaderRowCount(); start <= row - 1 - GetHeaderRowCount(); start++) {
					for (int i = row - 1; i > start; i--) {
						for (int j = 0; j < sortCriteria.Size(); j++) {
							SortCriterion csort = (SortCriterion) sortCriteria.Get(j);
							String row1 = (string) ((ObjectList3) result.Get(i)).Get(csort.GetColumnIndex());						
							string row2 = (string) ((ObjectList3) result.Get(i-1)).Get(csort.GetColumnIndex());
							int comres = CsvOperations.CompareValues(row1, row2, map);
							if (comres != 0) {
								// comres compares the lower row with the upper one. Ascending
								// swaps when the lower row is smaller: with "3" above "1",
								// CompareValues("1","3") gives -1 and the rows are swapped.
								if (!((csort.IsAscending() && comres < 0) || (!csort.IsAscending() && comres > 0))) {
									break;
								}
								ObjectList3 tmp = (ObjectList3) result.Get(i);
								result.SetAt(result.Get(i-1), i);
								result.SetAt(tmp, i-1);
								break;
							}
						}
					}
				}
			}
			// Projection rebuilds every result row, the header row included, with only the
			// selected columns in selection order. The rows in the table itself are left intact.
			if (result.Size() > GetHeaderRowCount() && selectedColumns.Size() > 0) {
				for (int i = 0; i < result.Size(); i++) {
					ObjectList3 details = new ObjectList3();
					for (int j = 0; j < selectedColumns.Size(); j++) {
						details.Add (((ObjectList3) result.Get(i)).Get(CsvOperations.UnboxInt(selectedColumns.Get(j))));
					}
					result.SetAt(details, i);
				}
			}
			// A negative fromRow, or one at or beyond the number of data rows, gives null. With 5
			// data rows, fromRow 5 returns null, while fromRow 2 drops the first two data rows
			// behind the header.
			if (fromRow != 0) {
				if (fromRow < 0 || fromRow >= result.Size() - GetHeaderRowCount()) {
                    return null;
				}
                for (int i = GetHeaderRowCount(); i < GetHeaderRowCount() + fromRow; i++) {
					result.RemoveItemAt(GetHeaderRowCount());
				}
			}
			// maxRows -1, or any value at least the data row count, keeps everything, and values
			// below -1 give null. With 5 data rows, maxRows 2 removes the last three.
			if (maxRows > -1 && maxRows < result.Size() - GetHeaderRowCount()) {
				while (maxRows < result.Size() - GetHeaderRowCount()) {
					result.RemoveItemAt(result.Size() - 1);
				}
			} else if (maxRows < -1) {
				return null;
			}
			return result;
		}
		/// <summary>
		/// The name is lowercased to match the headers. An unknown name throws, so the returned
		/// index is never -1 for a non-null name.
		/// </summary>
		public int FindColumnIndex(String name) {
			if (name != null)
				name = name.ToLower();
			CsvOperations.ValidateColumnExists(name, headers);
			return headers.IndexOf(name);
		}
		/// <summary>
		/// The width comes from the first row; ParseRows pads every row to the same width. A blank
		/// header cell becomes "c" plus its 1-based position.
		/// </summary>
		private ObjectList3 BuildHeaders(ObjectList3 m) {
            ObjectList3 headers = new ObjectList3();
			if (m.Size() <= 0) {
				return headers;
			}
			PropertyMap num_map = new PropertyMap();
            for (int i = 0; i < ((ObjectList3)m.Get(0)).Size(); i++) {
				String name;
				if (HasHeader()) {
					String orig_name = (string)((ObjectList3) m.Get(GetHeaderRowCount() - 1)).Get(i);
					name = CsvOperations.IsEmpty(orig_name)
                            ? ("c" + (i + 1))
                            : orig_name;
					name = name.ToLower();
				} else {
					name = "c" + (i + 1);
				}
				// Repeated names get a running suffix: "id", "id", "id" become "id", "id1", "id2".
				if (num_map.ContainsKey(name)) {
					headers.Add(name + num_map.Get(name));
					num_map.Put(name, CsvOperations.UnboxInt(num_map.Get(name)) + 1);
				} else {
					headers.Add(name);
					num_map.Put(name, 1);
				}
			}
			return headers;
		}		
		/// <summary>
		/// Works on the accumulated buffer so that separators and line delimiters of any length are
		/// matched as suffixes of it. Empty input gives an empty list, which leaves the headers
		/// empty too.
		/// </summary>
		private static ObjectList3 ParseRows(String rows, string separator, String delim) {
            ObjectList3 list = new ObjectList3();
			if (CsvOperations.IsEmpty(rows)) {
				return list;
			}
            ObjectList3 row = new ObjectList3();
			StringBuilder buf = new StringBuilder();
			bool quotes = false;
			int maxLength = -1;
			const int qlen = 1;
			int dlen = delim.Length;
			int slen = separator.Length;
			// A missing final delimiter is appended so the last line is flushed by the loop. Text
			// that already ends with one gains no extra empty row.
			if (!rows.EndsWith(delim)) {
				rows += delim;
			}
			for (int i=0; i<rows.Length; i++) {
				buf.Append(rows[i]);
				if (buf.Length >= qlen && QuoteText.Equals(buf.ToString(buf.Length-qlen, qlen))) {
					// Inside quotes, a doubled quote keeps the quote already in the buffer and
					// skips the second one, so "" becomes ".
					if (quotes && rows.Length >= i+1+qlen && QuoteText.Equals(rows.Substring(i+1, qlen))) {
						i += qlen;
						continue;
					}
					// A single quote is dropped and toggles quoting. Text outside the quotes is
					// still joined, so a"b,c"d yields the one cell ab,cd.
					buf.Remove(buf.Length-qlen, qlen);
                    quotes = !quotes;
                    continue;
				}
				// Outside quotes, a separator at the end of the buffer closes the current cell.
				// Inside quotes it stays part of the cell text.
				if (!quotes && buf.Length >= slen && separator.Equals(buf.ToString(buf.Length-slen, slen))) {
					buf.Remove(buf.Length-slen, slen);
					row.Add(buf.ToString());
					buf.Length = 0;
					continue;
				}
				if (!quotes && buf.Length >= dlen && delim.Equals(buf.ToString(buf.Length-dlen, dlen))) {
					buf.Remove(buf.Length-dlen, dlen);
					row.Add(buf.ToString());
					list.Add(row);
					maxLength = System.Math.Max(maxLength, row.Size());
					// Each completed row raises maxLength when it is wider, and a fresh row starts
					// for the next line.
					row = new ObjectList3(maxLength);
					buf.Length = 0;
					continue;
				}
			}
			// Shorter rows are padded with null up to the widest row, so every row has the same
			// number of cells.
			for (int i=0; i<list.Size(); i++) {
				ObjectList3 rw = (ObjectList3) list.Get(i);
				while (rw.Size() < maxLength) {
					rw.Add(null);
				}
			}
			return list;
		}
		/// <summary>
		/// Follows the same rules as the string version, checking one character at a time. For
		/// example, a,"b,c",d gives ["a","b,c","d"].
		/// </summary>
		private static ObjectList3 ParseRows(string rows, char separator, char delim) {
            ObjectList3 list = new ObjectList3();
			if (CsvOperations.IsEmpty(rows)) {
				return list;
			}
            ObjectList3 row = new ObjectList3();
			StringBuilder buf = new StringBuilder();
			bool quotes = false;
			int maxLength = -1;
			if (!rows.EndsWith(delim.ToString())) {
				rows += delim;
			}
			for (int i=0; i<rows.Length; i++) {
				char ch = rows[i];
				if (ch == '\"') {
					// Inside quotes, "" appends a single quote and skips the next character.
					if (quotes && rows.Length >= i+2 && '\"' == rows[i+1]) {
						i++;
						buf.Append(ch);
					} else {
						quotes = !quotes;
					}
				} else if (!quotes && ch == separator) {
					row.Add(buf.ToString());
					buf.Length = 0;
				} else if (!quotes && ch == delim) {
					row.Add(buf.ToString());
					list.Add(row);
					maxLength = System.Math.Max(maxLength, row.Size());
					row = new ObjectList3(maxLength);
					buf.Length = 0;
				} else {
					buf.Append(ch);
				}
			}
			for (int i=0; i<list.Size(); i++) {
				ObjectList3 rw = (ObjectList3) list.Get(i);
				while (rw.Size() < maxLength) {
					rw.Add(null);
				}
			}
			return list;
		}
    }
}
