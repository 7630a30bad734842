using System;
using System.Linq;

using EvdeFen.Sql;

namespace App.Messaging {
	/**
  <summary>
  Normalize the column name and make sure the column name is unique.
  </summary>
*/
	internal class ColumnNameNormalizer : EvdeFen.Sql.SqlModifier {
		private bool _ignoreVowels;
		private int _maxColumnSize;
		private KeyValueMap<string, string> _conflictedColumnList;

		/**
    <summary>
    Create a normalizer.
    </summary>
  */
		public ColumnNameNormalizer() : base() {
			_conflictedColumnList = new KeyValueMap<string, string>();
		}

		/**
    <summary>
    To set the maximum column size.
    </summary>
    
    <param name='maxColumnSize'>
    the maximum column size
    </param>
  */
		public void SetMaxLength(int maxColumnSize) {
			_maxColumnSize = maxColumnSize;
		}
		public void SetStripVowels(bool value) {
			_ignoreVowels = value;
		}

		/**
    <summary>
    Replace the column name with a normalized name.
    </summary>
  */
		protected override SqlColumn Visit(SqlColumn column) {
			if (column is SqlGeneralColumn) {
				SqlTable table = column.GetTable();
				SqlTable actualTable = _statement.GetResolvedTable(table == null ? null : table.GetName());

				string originalColName = column.GetColumnName();
				string key = StringUtil.ToLower(actualTable.GetFullName() + "[" + originalColName + "]");
				string newColName;
				if (_conflictedColumnList.ContainsKey(key)) {
					newColName = _conflictedColumnList.Get(key);
				}
				else {
					newColName = TrimColumnName(_conflictedColumnList, actualTable, originalColName, _maxColumnSize, _ignoreVowels);
					_conflictedColumnList.Put(key, newColName);
				}

				SqlGeneralColumn newCol;
				if (_statement.GetColumns().IndexOf(column) > -1) {
					newCol = new SqlGeneralColumn(column.GetTable(), newColName, column.GetAlias(), column.GetValueExpr());
				} else {
					newCol = new SqlGeneralColumn(column.GetTable(), newColName, column.GetValueExpr());
				}
				return newCol;
			} else if (column is SqlSubQueryColumn) {
				SqlQueryStatement query = (SqlQueryStatement)((SqlSubQueryExpression)column.GetExpr()).GetQuery().Clone();
				bool modified = Modify(new SqlParser(query));
				if (modified) {
					return new SqlSubQueryColumn(column.GetAlias(), new SqlSubQueryExpression(query));
				}
				return column;
			}
			return base.Visit(column);
		}
		private static string[] _vowels = new[] {"a", "e", "i", "o", "u", "y", "A", "E", "I", "O", "U", "Y"};
		/**
    <summary>
    Generate a safe column name.
    </summary>
    
    <param name='conflictedColumnList'>
    a list of conflicted columns
    </param>
    
    <param name='table'>
    the table of column name is in
    </param>
    
    <param name='columnName'>
    the column name to be normalized
    </param>
    
    <param name='maxColumnSize'>
    The max size of column name
    </param>
    
    <param name='ignoreVowels'>
    remove vowels from the column name if it is true
    </param>
    
    <returns>
    a safe column name without conflict
    </returns>
  */
		public static string TrimColumnName(KeyValueMap<string, string> conflictedColumnList, SqlTable table, string columnName, int maxColumnSize, bool ignoreVowels) {
			string newColumnName = columnName;

			// remove vowels
			if (ignoreVowels) {
				foreach (string vowel in _vowels) {
					newColumnName = newColumnName.Replace(vowel, "");
				}
			}

			maxColumnSize--;
			if(maxColumnSize > 0 && newColumnName.Length > maxColumnSize) {
				newColumnName = newColumnName.Substring(0, maxColumnSize);
			}

			if(IsConflict(conflictedColumnList, table, newColumnName)) {
				// if the new name conflict with another name in cache
				// trim it to append something to resolve the conflict
				newColumnName = ResolveConflict(conflictedColumnList, table, newColumnName, maxColumnSize);
				if(newColumnName == null) {
					throw ErrorFactory2.Create("ColumnNameNormalizer", "Cannot resolve the conflicted column [{0}]", new object[] { columnName });
				}
			}
			
			return newColumnName;
		}

		/**
    <summary>
    Check if the new column name conflict with calimed names.
    </summary>
    
    <param name='conflictedColumnList'>
    The calimed names
    </param>
    
    <param name='table'>
    The table of column name belong
    </param>
    
    <param name='newColumnName'>
    The new column name
    </param>
    
    <returns>
    <c>true</c> if is conflictted with claimed names; otherwise, <c>false</c>.
    </returns>
  */
		private static bool IsConflict(KeyValueMap<string, string> conflictedColumnList, SqlTable table, string newColumnName) {
			if (conflictedColumnList != null) {
				string tablePrefix = StringUtil.ToLower(table.GetFullName() + "[");
				IReadable it = conflictedColumnList.GetKeys();
				while (it.HasValue()) {
					string key = (string)it.GetValueObject();
					if (StringUtil.EqualsIgnoreCase(newColumnName, conflictedColumnList.Get(key)) && key.Length > tablePrefix.Length) {
						string tablePrefixInKey = key.Substring(0, tablePrefix.Length);
						if (StringUtil.EqualsIgnoreCase(tablePrefix, tablePrefixInKey)) {
							return true;
						}
					}
				}
			}
			return false;
		}

		/**
    <summary>
    Append a digital to the end of column name until there is no conflict.
    </summary>
    
    <param name='conflictedColumnList'>
    The claimed names
    </param>
    
    <param name='table'>
    The table of column name belong
    </param>
    
    <param name='newColumnName'>
    The new column name
    </param>
    
    <param name='maxColumnSize'>
    The max size of column name
    </param>
    
    <returns>
    A non conflicted name.
    </returns>
  */
		private static string ResolveConflict(KeyValueMap<string, string> conflictedColumnList, SqlTable table, string newColumnName, int maxColumnSize) {
			// Can not trim a empty column name
			if (StringUtil.IsNullOrEmpty(newColumnName)) {
				return null;
			}

			// append a number to the end of column name
			string tempColumnName = newColumnName.Substring(0, newColumnName.Length - 1);
			int length = maxColumnSize - tempColumnName.Length;
			int num = 0;
			while (true) {
				if (maxColumnSize > 0 && ("" + num).Length > length) {
					return ResolveConflict(conflictedColumnList, table, tempColumnName, maxColumnSize);
				}

				if (!IsConflict(conflictedColumnList, table, tempColumnName + num)) {
					return tempColumnName + num;
				}

				num++;
			}
		}
	}
}
