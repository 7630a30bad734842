/*
 * Rewrites a parsed SQL statement so that it targets cache tables. Table references may be
 * shortened and moved under the cache catalog. Column references get names that fit the configured
 * length and vowel rules without colliding within a table. The constructor computes the whole
 * old-to-new column name map up front from the supplied table columns and the statement's select
 * list, so the Visit overrides only look names up. Visiting tables also records each table whose
 * name was shortened, which GetRenamedTables hands back once the statement has been modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Messaging {
	/**
  <summary>
  Rewirte the statement for data cache.
  </summary>
*/
	internal sealed class CacheSchemaRewriter : EvdeFen.Sql.SqlModifier {
		/// <summary>
		/// Removed one at a time with case-sensitive Replace when vowels are ignored, so
		/// "CustomerName" becomes "CstmrNm"; "y" and "Y" count as vowels here.
		/// </summary>
		private static string[] _vowels = new[] { "a", "e", "i", "o", "u", "y", "A", "E", "I", "O", "U", "Y" };

		bool _keepSchema;
		bool _ignoreVowels;
		string _cacheCatalog;
		int _maxColumnSize;
		/// <summary>
		/// Maps a table name to a map from an original column name or alias to the name used in the
		/// cache; RenameColumns fills it once in the constructor.
		/// </summary>
		KeyValueMap<string, KeyValueMap<string, string>> _renamedColumnMap;
		/// <summary>
		/// Keyed by the lowercased original table name; holds only tables whose name NormalizeName
		/// changed, each added the first time it is visited.
		/// </summary>
		KeyValueMap<string, EvdeFen.Sql.SqlTable> _cacheTables = new KeyValueMap<string, EvdeFen.Sql.SqlTable>();
		/// <summary>
		/// True while base.Visit walks inside a non-general column such as an expression, so
		/// general columns found there are rebuilt without an alias.
		/// </summary>
		bool _inExpression = false;
		bool _standardTableNull = false;

		/**
    <summary>
    Create a modifier.
    </summary>
    
    <param name='tableColumnMap'>
    the columns of tables
    </param>
    
    <param name='keepSchema'>
    keep scheme if true
    </param>
    
    <param name='cacheCatalog'>
    The catalog the cache tables in
    </param>
    
    <param name='options'>
    The connection options
    </param>
    
    <param name='standardTableNull'>
    Generate the standard sql for table if true
    </param>
  */
		public CacheSchemaRewriter(KeyValueMap<string, ColumnInfoCollection> tableColumnMap, EvdeFen.Sql.SqlStatement statement, bool keepSchema, string cacheCatalog, ConnectionOptions2 options, bool standardTableNull) {
			// These fields must be set before RenameColumns runs below, because it reads the size
			// limit, the vowel rule and the keep-schema flag.
			_ignoreVowels = !options.ColumnNameIncludeVowels;
			_maxColumnSize = options.ColumnNameMaxSize;
			_keepSchema = keepSchema;
			_renamedColumnMap = RenameColumns(tableColumnMap, statement);
			_cacheCatalog = cacheCatalog;
			_standardTableNull = standardTableNull;
		}

		/**
    <summary>
    Return the cache tables.
    </summary>
    
    <returns>
    the cache tables
    </returns>
  */
		public KeyValueMap<string, EvdeFen.Sql.SqlTable> GetRenamedTables() {
			// Stays empty until the statement has been visited with standardTableNull set; the
			// field itself is returned.
			return _cacheTables;
		}

		/**
    <summary>
    Rename the table and move it into the cache catalog.
    </summary>
  */
		protected override EvdeFen.Sql.SqlTable Visit(EvdeFen.Sql.SqlTable table) {
				string newTableName;
				// With standardTableNull the name is shortened by NormalizeName, and a changed
				// name is recorded once per lowercased original name as a bare cache table under
				// the cache catalog.
				if (_standardTableNull) {
					newTableName = NormalizeName(table.GetName());
					if (!StringUtil.EqualsIgnoreCase(newTableName, table.GetName()))
					{

						string key = table.GetName().ToLower();

						if (!_cacheTables.Contains(key)) {
							_cacheTables.Put(key, new EvdeFen.Sql.SqlTable(null, _cacheCatalog, newTableName, null, null, null, null, null));
						}
					}
				}else {
					newTableName = table.GetName();
				}
				// rewirte catalogs
				if (!_keepSchema) {
					// Without keepSchema, a table that has a catalog or a schema, or whose name
					// was just shortened, is rebuilt with no catalog and with the cache catalog in
					// the position VisitTable uses for the schema. Its join table and nested join
					// pass through this same method, so every table in the chain is moved. Alias,
					// subquery and table-valued function are carried over, and any other table
					// falls through to the base visitor.
					if (!StringUtil.IsNullOrEmpty(table.GetCatalog()) || !StringUtil.IsNullOrEmpty(table.GetSchema()) || !StringUtil.EqualsIgnoreCase(newTableName, table.GetName())) {
						EvdeFen.Sql.SqlJoin join = table.GetJoin();
						if (join != null) {
							// The join's condition is kept as it is; only its table is visited.
							EvdeFen.Sql.SqlTable joinTable = Visit(join.GetTable());
							join = new EvdeFen.Sql.SqlJoin(join.GetJoinType(), joinTable, join.GetCondition(), join.IsEach(), join.HasOuter());
						}
						EvdeFen.Sql.SqlTable nestedJoin = table.GetNestedJoin();
						if (nestedJoin != null) {
							nestedJoin = Visit(nestedJoin);
						}
						if (table.HasAlias()) {
							return new EvdeFen.Sql.SqlTable(null, _cacheCatalog, newTableName, table.GetAlias(), join, nestedJoin, table.GetQuery(), table.GetTableValueFunction());
						} else {
							return new EvdeFen.Sql.SqlTable(null, _cacheCatalog, newTableName, null, join, nestedJoin, table.GetQuery(), table.GetTableValueFunction());
						}
					}
				}
			return base.Visit(table);
		}

		/**
    <summary>
    Rename the conflict columns.
    </summary>
    
    <param name='column'>
    the Column
    </param>
  */
		protected override EvdeFen.Sql.SqlColumn Visit(EvdeFen.Sql.SqlColumn column) {
			// Only plain column references are renamed; wildcards and other column kinds go to the
			// base visitor in the else branch.
			if (column is EvdeFen.Sql.SqlGeneralColumn && !(column is EvdeFen.Sql.SqlWildcardColumn)) {
				// With keepSchema an alias is the starting name, but the lookup below uses the
				// column's own name, so a mapped column name overrides the alias.
				string columnName = (column.HasAlias() && _keepSchema) ? column.GetAlias() : column.GetColumnName();
				string tableName = StringUtil.ToLower(column.GetTableName());
				// An unqualified column is taken to belong to the statement's main table, the same
				// way RenameColumns keyed it.
				if (StringUtil.IsNullOrEmpty(tableName)) {
					tableName = _statement.GetTableName().ToLower();
				}

				if (_renamedColumnMap.ContainsKey(tableName)) {
					KeyValueMap<string, string> column2ColumnMap = _renamedColumnMap.Get(tableName);
					if (column2ColumnMap.ContainsKey(column.GetColumnName())) {
						columnName = column2ColumnMap.Get(column.GetColumnName());
					}
				}

				// Keeping the schema leaves the column name untouched and carries the new name as
				// an alias. A column whose alias already equals the new name, ignoring case, is
				// returned as it is. In the select list outside expressions the new name becomes
				// the alias, as in CustomerName AS CstmrNm, and elsewhere the alias is dropped.
				if (_keepSchema) {
					if (StringUtil.EqualsIgnoreCase(column.GetAlias(), columnName)) {
						return column;
					} else if (_clause == EvdeFen.Sql.SqlModifier.CLAUSE_TYPE.COLUMNS && !_inExpression) {
						return new EvdeFen.Sql.SqlGeneralColumn(column.GetTable(), column.GetColumnName(), columnName, column.GetValueExpr());
					} else {
						return new EvdeFen.Sql.SqlGeneralColumn(column.GetTable(), column.GetColumnName(), column.GetValueExpr());
					}
				} else {
					// Without keepSchema the new name replaces the column name, and VisitTable
					// only shortens the column's table, keeping its catalog and schema; the alias
					// survives only in the select list outside expressions.
					EvdeFen.Sql.SqlTable table = VisitTable(column.GetTable());
					if (_clause == EvdeFen.Sql.SqlModifier.CLAUSE_TYPE.COLUMNS && !_inExpression) {
						return new EvdeFen.Sql.SqlGeneralColumn(table, columnName, column.GetAlias(), column.GetValueExpr());
					} else {
						return new EvdeFen.Sql.SqlGeneralColumn(table, columnName, column.GetValueExpr());
					}
				}
			} else {
				// The flag is raised around the base visit so general columns nested in this
				// column lose their alias; afterwards it is set to false, not restored to an
				// earlier value.
				_inExpression = true;
				column = base.Visit(column);
				_inExpression = false;
				return column;
			}
		}

		/**
    <summary>
    Rename the conflicted columns to the new names.
    </summary>
    
    <param name='tableColumnMap'>
    the assigned map
    </param>
    
    <param name='statement'>
    the statement
    </param>
    
    <returns>
    the new map
    </returns>
  */
		private KeyValueMap<string, KeyValueMap<string, string>> RenameColumns(KeyValueMap<string, ColumnInfoCollection> tableColumnMap, EvdeFen.Sql.SqlStatement statement) {
			// Builds the rename map in two passes. The first gives every known column of each
			// table a name unique within that table. The second walks the statement's select list,
			// keyed by lowercased table name, and adds names for aliases (with keepSchema) or for
			// column names not yet mapped. The second pass checks uniqueness only against the
			// names it produced itself for the same table.
			KeyValueMap<string, KeyValueMap<string, string>> table2AllConflictedColumnsMap = new KeyValueMap<string, KeyValueMap<string, string>>();

			// find out all claimed columns
			if (tableColumnMap != null && tableColumnMap.GetCount() > 0) {
				IReadable it = tableColumnMap.GetKeys();
				while (it.HasValue()) {
					string table = (string)it.GetValueObject();
					ColumnInfoCollection columns = tableColumnMap.Get(table);
					List<string> conflictedColumns = new List<string>();
					KeyValueMap<string, string> column2ColumnMap = new KeyValueMap<string, string>();
					table2AllConflictedColumnsMap.Put(table, column2ColumnMap);

					for (int i = 0; i < columns.GetCount(); i++) {
						EvdeFen.Sql.ColumnInfo columnInfo = columns.ColumnAt(i);
						// Each name is checked against the names already chosen for the same
						// table, so two columns that shorten to the same prefix get distinct
						// names.
						string newColumnName = GetUnItentifiedColumn(conflictedColumns, columnInfo.GetColumnName(), _maxColumnSize, _ignoreVowels);
						conflictedColumns.Add(newColumnName);
						column2ColumnMap.Put(columnInfo.GetColumnName(), newColumnName);
					}
				}
			}

			// find out all the cached columns
			KeyValueMap<string, List<string>> table2CachedColumnsMap = new KeyValueMap<string, List<string>>();
			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns2 = statement.GetColumns();
			for (int j = 0; j < columns2.Size(); j++) {
				EvdeFen.Sql.SqlColumn column = columns2.Get(j);
				if (column is EvdeFen.Sql.SqlGeneralColumn && !(column is EvdeFen.Sql.SqlWildcardColumn)) {
					string tableName = column.GetTableName();
					if (StringUtil.IsNullOrEmpty(tableName)) {
						tableName = statement.GetTableName().ToLower();
					} else {
						tableName = tableName.ToLower();
					}

					List<string> columnList;
					KeyValueMap<string, string> column2ColumnMap;
					// The first select-list column of a table starts a fresh name list and reuses
					// that table's map from the first pass when one exists, so both passes write
					// into one map.
					if (!table2CachedColumnsMap.ContainsKey(tableName)) {
						columnList = new List<string>();
						table2CachedColumnsMap.Put(tableName, columnList);
						if (!table2AllConflictedColumnsMap.ContainsKey(tableName)) {
							column2ColumnMap = new KeyValueMap<string, string>();
							table2AllConflictedColumnsMap.Put(tableName, column2ColumnMap);
						} else {
							column2ColumnMap = table2AllConflictedColumnsMap.Get(tableName);
						}
					} else {
						columnList = table2CachedColumnsMap.Get(tableName);
						column2ColumnMap = table2AllConflictedColumnsMap.Get(tableName);
					}

					// Aliases always get a new entry, so a repeated alias overwrites the earlier
					// one in the map while both generated names stay claimed in the list.
					if (column.HasAlias() && _keepSchema) {
						string newColumnName = GetUnItentifiedColumn(columnList, column.GetAlias(), _maxColumnSize, _ignoreVowels);
						columnList.Add(newColumnName);
						column2ColumnMap.Put(column.GetAlias(), newColumnName);
					}else if (!column2ColumnMap.Contains(column.GetColumnName())) {
						string newColumnName = GetUnItentifiedColumn(columnList, column.GetColumnName(), _maxColumnSize, _ignoreVowels);
						columnList.Add(newColumnName);
						column2ColumnMap.Put(column.GetColumnName(), newColumnName);
					}
				}
			}

			return table2AllConflictedColumnsMap;
		}
		private string NormalizeName(string name) {
			string newName = name;
			// Shortens a name only when standardTableNull is set, the limit is positive and the
			// length is at or above the limit. The part from the last underscore is kept whole and
			// the prefix is cut to fit: with a limit of 10, "customer_orders" becomes "cus" +
			// "_orders" = "cus_orders". A name with no underscore past its first character is cut
			// to the limit.
			if (_standardTableNull && _maxColumnSize > 0 && newName.Length >= _maxColumnSize) {
				if (name.LastIndexOf('_') > 0) {
					string prefix = name.Substring(0, name.LastIndexOf('_'));
					string suffix = name.Substring(name.LastIndexOf('_'));
					newName = prefix.Substring(0, _maxColumnSize - suffix.Length) + suffix;
				} else {
					newName = name.Substring(0, _maxColumnSize);
				}
			}

			return newName;
		}
		/// <summary>
		/// Shortens only the name through NormalizeName and keeps catalog, schema, alias, joins and
		/// the rest; a null table, or a name NormalizeName leaves equal, returns the same object.
		/// </summary>
		private EvdeFen.Sql.SqlTable VisitTable(EvdeFen.Sql.SqlTable table) {
			EvdeFen.Sql.SqlTable newTable = table;
			if(table != null) {
				
				string newTableName = NormalizeName(table.GetName());

				if (!StringUtil.EqualsIgnoreCase(newTableName, table.GetName())) {
					if(table.HasAlias()) {
						newTable = new EvdeFen.Sql.SqlTable(table.GetCatalog(), table.GetSchema(), newTableName, table.GetAlias(), table.GetJoin(), table.GetNestedJoin(), table.GetQuery(), table.GetTableValueFunction());
					}else {
						newTable = new EvdeFen.Sql.SqlTable(table.GetCatalog(), table.GetSchema(), newTableName, null, table.GetJoin(), table.GetNestedJoin(), table.GetQuery(), table.GetTableValueFunction());
					}
				}
			}
			return newTable;
		}
		/// <summary>
		/// Produces a name of at most maxColumnSize - 1 characters, with no limit when
		/// maxColumnSize is -1, that differs from every name in conflictedColumns ignoring case;
		/// the caller adds it to the list. With limit 5, "Order" is trimmed to "Orde". If "orde" is
		/// taken, "Ord" leaves 5 - 1 - 3 = 1 place, so "Ord0" to "Ord9" are tried. If all of those
		/// are taken, "Ord" itself is checked, and then "Or" with two places.
		/// </summary>
		private static string GetUnItentifiedColumn(List<string> conflictedColumns, string originalColumnName, int maxColumnSize, bool ignoreVowels) {
			string newColumnName = originalColumnName;

			// remove vowels
			if (ignoreVowels) {
				foreach (string vowel in _vowels) {
					newColumnName = newColumnName.Replace(vowel, "");
				}
			}

			if (maxColumnSize != -1 && newColumnName.Length > maxColumnSize - 1) {
				newColumnName = newColumnName.Substring(0, maxColumnSize - 1);
			}
			int length = newColumnName.Length;
			while (IsConflict(conflictedColumns, newColumnName)) {
				// Reaching length zero while still in conflict throws instead of returning an
				// empty name.
				if (length <= 0) {
					throw ErrorFactory2.Create("CacheSqlModified", "The column [{0}] could not be trimmed to the max column size without conflicting with other columns", new object[] { originalColumnName });
				}
				length--;
				newColumnName = newColumnName.Substring(0, length);
				int num = 0;
				while (maxColumnSize == -1 || maxColumnSize - 1 - length >= ("" + num).Length) {
					if (!IsConflict(conflictedColumns, newColumnName + num)) {
						newColumnName = newColumnName + num;
						break;
					}
					num++;
				}
			}
			return newColumnName;
		}
		/// <summary>
		/// Does a linear scan that ignores case; an empty list never conflicts.
		/// </summary>
		private static bool IsConflict(List<string> conflictedColumns, string newColumnName) {
			for (int i = 0; i < conflictedColumns.Count; i++) {
				if (StringUtil.EqualsIgnoreCase(newColumnName, conflictedColumns[i])) {
					return true;
				}
			}
			return false;
		}
	}
}
