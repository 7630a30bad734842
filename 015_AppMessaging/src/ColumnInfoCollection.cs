using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// Column list keyed by column name (without case). Name lookups that take an alias too match
	/// a column by name and, when the column has an alias, by alias; with no name given the
	/// alias is matched against the column's alias, or its name when it has none. A table given to
	/// FindColumnIndex must equal the column's table alias, or its table name when it has no
	/// alias.
	/// </summary>
	internal class ColumnInfoCollection : ItemCollectionBase<ColumnInfo>
	{
		public ColumnInfoCollection() : base(new ColumnInfo[0])
		{
		}

		public ColumnInfoCollection(ColumnInfo[] columns) : base(columns)
		{
		}

		public int GetCount()
		{
			return Count();
		}

		public ColumnInfo ColumnAt(int index)
		{
			return GetItem(index);
		}

		public ColumnInfo ColumnByName(string name)
		{
			return GetByKey(name);
		}

		public bool ContainsColumn(string name)
		{
			return ContainsKey(name);
		}

		public void AddColumns(ColumnInfo[] columns)
		{
			AddRange(columns);
		}

		/// <summary>
		/// The columns without the hidden ones, unless hidden columns are included; a hidden column
		/// the pseudo-column setting names for the table (or with "*") is kept.
		/// </summary>
		public ColumnInfoCollection FilterColumns(string tableName, bool includeHidden, string pseudoColumns)
		{
			ItemList<PseudoColumnOption> pseudo = SqlMetadataHelper.FilterPseudoColumns(pseudoColumns, tableName);
			ColumnInfoCollection result = new ColumnInfoCollection();
			foreach (ColumnInfo column in ToArray())
			{
				bool keep = includeHidden || !column.GetIsHidden();
				for (int index = 0; !keep && index < pseudo.Count(); index++)
				{
					string name = pseudo.Get(index).PseudoColumnName;
					keep = name.Equals("*") || StringUtil.EqualsIgnoreCase(name, column.GetColumnName());
				}
				if (keep)
					result.Add(column);
			}
			return result;
		}

		public ColumnInfo[] ToArray()
		{
			return _list.ToArray();
		}

		public ColumnInfo[] GetColumns()
		{
			return _list.ToArray();
		}

		public string ColumnNameAt(int index)
		{
			return GetItem(index).GetColumnName();
		}

		public string ColumnAliasAt(int index)
		{
			return GetItem(index).GetColumnAlias();
		}

		public string TableNameAt(int index)
		{
			return GetItem(index).GetTableName();
		}

		public string SchemaNameAt(int index)
		{
			return GetItem(index).GetSchemaName();
		}

		public string CatalogNameAt(int index)
		{
			return GetItem(index).GetCatalogName();
		}

		public int OrdinalAt(int index)
		{
			return GetItem(index).GetOrdinal();
		}

		public int DataTypeAt(int index)
		{
			return GetItem(index).GetDataType();
		}

		public bool IsKeyAt(int index)
		{
			return GetItem(index).GetIsKey();
		}

		public bool IsNullableAt(int index)
		{
			return GetItem(index).GetIsNullable();
		}

		public bool IsReadonlyAt(int index)
		{
			return GetItem(index).GetIsReadonly();
		}

		public bool IsDbGeneratedAt(int index)
		{
			return GetItem(index).GetIsDbGenerated();
		}

		public bool IsOwnedByDbAt(int index)
		{
			return GetItem(index).GetIsOwnedByDB();
		}

		public int DataTypeByName(string name)
		{
			return GetByKey(name).GetDataType();
		}

		public int OrdinalByName(string name)
		{
			return GetByKey(name).GetOrdinal();
		}

		public bool IsReadonlyByName(string name)
		{
			return GetByKey(name).GetIsReadonly();
		}

		public bool IsKeyByName(string name)
		{
			return GetByKey(name).GetIsKey();
		}

		public int FindColumnIndex(string name, string alias)
		{
			return FindColumnIndex(null, name, alias);
		}

		/// <summary>
		/// The index of the first matching column, or -1.
		/// </summary>
		public int FindColumnIndex(string table, string name, string alias)
		{
			for (int index = 0; index < Count(); index++)
			{
				ColumnInfo column = GetItem(index);
				if (!string.IsNullOrEmpty(table) && !SameName(table, column.GetTableAlias() ?? column.GetTableName()))
				{
					continue;
				}
				if (name != null)
				{
					if (!SameName(name, column.GetColumnName()))
					{
						continue;
					}
					if (alias != null && column.GetColumnAlias() != null && !SameName(alias, column.GetColumnAlias()))
					{
						continue;
					}
				}
				else if (alias != null && !SameName(alias, column.GetColumnAlias() ?? column.GetColumnName()))
				{
					continue;
				}
				return index;
			}
			return -1;
		}

		public bool ContainsTableColumn(string table, string name)
		{
			return FindColumnIndex(table, name, null) > -1;
		}

		public bool ContainsColumn(string name, string alias)
		{
			return FindColumnIndex(name, alias) > -1;
		}

		public ColumnInfo FindColumnByName(string name, string alias)
		{
			int index = FindColumnIndex(name, alias);
			return index > -1 ? GetItem(index) : null;
		}

		public override string GetExtraInfo3(int index, string name)
		{
			return GetItem(index).GetExtraInfo(name);
		}

		public override string GetExtraInfo2(string key, string name)
		{
			return GetByKey(key).GetExtraInfo(name);
		}

		public override string[] GetExtraInfoList(int index, string name)
		{
			return GetItem(index).ListExtraInfoNames();
		}

		public override string[] GetExtraInfoList(string key)
		{
			return GetByKey(key).ListExtraInfoNames();
		}

		/// <summary>
		/// Orders by ordinal.
		/// </summary>
		public override int CompareItems(ColumnInfo first, ColumnInfo second)
		{
			if (first != null && second != null)
			{
				return first.GetOrdinal().CompareTo(second.GetOrdinal());
			}
			return 0;
		}

		protected internal override string GetKey(ColumnInfo column)
		{
			return column.GetColumnName();
		}

		protected internal override string GetValueByName(ColumnInfo column, string name)
		{
			if (SameName("CatalogName", name))
			{
				return column.GetCatalogName();
			}
			if (SameName("SchemaName", name))
			{
				return column.GetSchemaName();
			}
			if (SameName("TableName", name))
			{
				return column.GetTableName();
			}
			return column.GetColumnName();
		}

		/// <summary>
		/// For the NotFoundError rule, hidden columns never match.
		/// </summary>
		protected internal override bool MatchesRule(ColumnInfo column, int rule, string pattern, string field)
		{
			if (rule == NotFoundError)
			{
				return !column.GetIsHidden();
			}
			return base.MatchesRule(column, rule, pattern, field);
		}

		private static bool SameName(string first, string second)
		{
			return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
		}
	}
}
