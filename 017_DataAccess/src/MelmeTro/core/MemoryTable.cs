/*
 * Keeps an in-memory table: a column schema plus a list of row items tied to a SqlTable.
 * AddColumnIfNotExist records each column's position in keyIndex under both its given and
 * lower-cased name, and in keyIndex_ under the lower-cased name only. GetKeyIndex and Exists can
 * therefore match either spelling. Rows are appended directly, or built from value vectors that
 * receive keyIndex_. GetSchema reports the registered columns, or the first row's attribute names
 * when no column collection exists.
 */
using System;
using System.Text.RegularExpressions;
using DataAccess;

namespace MelmeTro.core {
	using EvdeFen.Sql;
	using j2cs;
	public class MemoryTable  {
		/// <summary>
		/// Created by the first added column, so it stays null until then.
		/// </summary>
		private ColumnCollection columns_;
		private SqlTable sqlTable_;
		private JavaArrayList<MIRORELItem> results_;
		/// <summary>
		/// Maps a lower-cased name to a column position; GetColumnCount reports its size, and rows
		/// built from vectors receive it.
		/// </summary>
		private JavaHashtable keyIndex_;
		public  MemoryTable(EvdeFen.Sql.SqlTable sqlTable, JavaArrayList<ColumnInfo> schema) {
			sqlTable_ = sqlTable;
			results_ = new JavaArrayList<MIRORELItem>();
			if (schema != null) {
				foreach(ColumnInfo column in schema) {
					AddColumnIfNotExist(column);
				}
			}
		}
		/// <summary>
		/// Maps the original and lower-cased name to the same position, e.g. "UserId" and "userid"
		/// both to 0.
		/// </summary>
		private JavaHashtable<string, int> keyIndex = new JavaHashtable<string, int>();
		public  int GetColumnCount() {
			if ((keyIndex_ != null)) {
				return keyIndex_.Size();
			}
			else {
				return 0;
			}
		}
		/// <summary>
		/// The position is the column count before adding, so the first column gets 0 and the next
		/// gets 1. A name present in either form, e.g. "ID" when "id" exists, is skipped and false
		/// returned.
		/// </summary>
		public  bool AddColumnIfNotExist(ColumnInfo column) {
			string columnName = column.GetColumnName();
			if (!keyIndex.ContainsKey(columnName)) {
				string lowerCase = columnName.ToLower();
				if (!keyIndex.ContainsKey(lowerCase)) {
					if ((columns_ == null)) {
						columns_ = new ColumnCollection();
					}
					int val = ((columns_ != null) ? columns_.GetCount() : 0);
					keyIndex.Put(columnName, val);
					keyIndex.Put(lowerCase, val);
					if ((keyIndex_ == null)) {
						keyIndex_ = new JavaHashtable();
					}
					keyIndex_.Put(lowerCase, val);
					columns_.Add(column);
					columns_.InvalidateMapping();
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Same registration as the ColumnInfo overload, building a ColumnInfo that uses the SQL
		/// column's name for both arguments.
		/// </summary>
		public  bool AddColumnIfNotExist(SqlColumn column) {
			string columnName = column.GetColumnName();
			if (!keyIndex.ContainsKey(columnName)) {
				string lowerCase = columnName.ToLower();
				if (!keyIndex.ContainsKey(lowerCase)) {
					if ((columns_ == null)) {
						columns_ = new ColumnCollection();
					}
					int val = ((columns_ != null) ? columns_.GetCount() : 0);
					keyIndex.Put(columnName, val);
					keyIndex.Put(lowerCase, val);
					if ((keyIndex_ == null)) {
						keyIndex_ = new JavaHashtable();
					}
					keyIndex_.Put(lowerCase, val);
					columns_.Add(new ColumnInfo(columnName, columnName));
					columns_.InvalidateMapping();
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Same registration again, starting from a bare name.
		/// </summary>
		public  bool AddColumnIfNotExist(string columnName) {
			if (!keyIndex.ContainsKey(columnName)) {
				string lowerCase = columnName.ToLower();
				if (!keyIndex.ContainsKey(lowerCase)) {
					if ((columns_ == null)) {
						columns_ = new ColumnCollection();
					}
					int val = ((columns_ != null) ? columns_.GetCount() : 0);
					keyIndex.Put(columnName, val);
					keyIndex.Put(lowerCase, val);
					if ((keyIndex_ == null)) {
						keyIndex_ = new JavaHashtable();
					}
					keyIndex_.Put(lowerCase, val);
					columns_.Add(new ColumnInfo(columnName, columnName));
					columns_.InvalidateMapping();
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Tries the exact name first, then the lower-cased form, so "USERID" finds a column
		/// registered as "UserId".
		/// </summary>
		public  bool Exists(string columnName) {
			bool exists = false;
			if (keyIndex.ContainsKey(columnName)) {
				exists = true;
			}
			else {
				string lowerCase = columnName.ToLower();
				if (keyIndex.ContainsKey(lowerCase)) {
					exists = true;
				}
			}
			return exists;
		}
		/// <summary>
		/// Same two-step lookup as Exists; returns -1 when neither form is registered.
		/// </summary>
		public  int GetKeyIndex(string columnName) {
			int index = -1;
			if (keyIndex.ContainsKey(columnName)) {
				index = keyIndex.Get(columnName);
			}
			else {
				string lowerCase = columnName.ToLower();
				if (keyIndex.ContainsKey(lowerCase)) {
					index = keyIndex.Get(lowerCase);
				}
			}
			return index;
		}
		public  JavaHashtable GetKeyIndex() {
			return keyIndex_;
		}
		public  void SetKeyIndex(JavaHashtable val) {
			keyIndex_ = val;
		}
		/// <summary>
		/// Adds only names missing from the column collection; keyIndex and keyIndex_ are left as
		/// they are.
		/// </summary>
		public  void SetColumns(JavaArrayList<string> columnNames) {
			if ((columnNames != null)) {
				if ((columns_ == null)) {
					columns_ = new ColumnCollection();
				}
				bool exists = false;
				for (int i = 0; (i < columnNames.Size()); i++) {
					object name = columnNames.Get(i);
					if (!columns_.Exists((string)(name))) {
						columns_.Add(new ColumnInfo((string)(name), (string)(name)));
						// Records that at least one column was added, so the mapping is
						// invalidated once after the loop.
						exists = true;
					}
				}
				if (exists) {
					columns_.InvalidateMapping();
				}
			}
		}
		public  SqlTable GetSqlTable() {
			return sqlTable_;
		}
		public  ColumnInfo[] GetSchema() {
			JavaArrayList<ColumnInfo> schema = new JavaArrayList<ColumnInfo>();
			if ((columns_ != null)) {
				return columns_.ToArray() as ColumnInfo[];
			}
			// With no column collection, the first row's attribute names become the schema.
			if ((results_.Size() > 0)) {
				object names = results_.Get(0).ListAttrs();
				foreach(string name in (String[])names) {
					ColumnInfo columnInfo = new ColumnInfo(name, name);
					schema.Add(columnInfo);
				}
			}
			return schema.ToArray(typeof(ColumnInfo)) as ColumnInfo[];
		}
		/// <summary>
		/// Returns a new list, so adding to or removing from it leaves the table's rows unchanged.
		/// </summary>
		public  JavaArrayList<MIRORELItem> GetResults() {
			var rc = new JavaArrayList<MIRORELItem>();
			foreach(MIRORELItem cur in results_) {
				rc.Add(cur);
			}
			return rc;
		}
		public  void Add(MIRORELItem record) {
			results_.Add(record);
		}
		public  void Add(JavaVector values) {
			// The row item receives keyIndex_, which is still null if no column has been added.
			this.Add(new VectorMirorelItem(new ConfigNode(ResponseParser.DecodeStringAlternate(2, 333513040, '\u0091'), new ValueCache(false, keyIndex_, values, (JavaVector)null)), true));
		}
		public  void Clear() {
			results_.Clear();
		}
		internal static Match MatchPattern<T0, T1>(T1 regex, T0 input, short c, int d) where T0 : class where T1 : Regex {
			// A non-string input reaches Match as null, which Regex rejects with
			// ArgumentNullException.
			return regex.Match(input as string);
		}
		internal static int NextRandomInt<T0>(T0 random, int minValue, int maxValue, char d, short e) where T0 : Random {
			return random.Next(minValue, maxValue);
		}
	}
}
