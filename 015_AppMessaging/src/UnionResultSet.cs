/*
 * Streams the rows of a two-query UNION or UNION ALL as one result. OpenResult runs both queries,
 * gives the top result to the base loader and keeps the bottom one. BuildColumns must run after
 * OpenResult, because it reads the bottom metadata and builds the merged column map that
 * BindSqlColumns binds. FetchRow returns top rows first and moves to bottom rows once CloseResult
 * has rewound the bottom result and set readingBottom; bottom values are converted to the top
 * column types where the types differ. For plain UNION, seenRows records the hash codes of
 * returned rows and rows with a known hash are skipped.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class UnionResultSet : ResultSetLoader
	{
		/// <summary>
		/// Placeholder stored against each seen row key; only the keys of seenRows are ever
		/// consulted.
		/// </summary>
		private static object RowMarker = new object();

		private IResultSet topResult;

		private IResultSet bottomResult;

		private SqlQueryStatement topQuery;

		private SqlQueryStatement bottomQuery;

		private KeyValueMap<int, object> seenRows;

		private ColumnInfo[] topColumns;

		private ColumnInfo[] bottomColumns;

		/// <summary>
		/// Set by CloseResult; FetchRow reads bottom rows only while it is true and clears it when
		/// the bottom result runs out.
		/// </summary>
		private bool readingBottom;

		/// <summary>
		/// The merged columns of both queries by lower-cased alias (and name), as BindSqlColumns
		/// hands them to the plan.
		/// </summary>
		private KeyValueMap<string, ItemList<ColumnInfo>> mergedColumns = new KeyValueMap<string, ItemList<ColumnInfo>>();

		/// <summary>
		/// A plain UNION drops bottom rows equal to a row already returned; UNION ALL keeps them.
		/// </summary>
		public UnionResultSet(IDataAccess source, QueryContext context, SqlSelectUnionStatement union, JoinType joinType)
			: base(source, context, union.GetTable(), joinType)
		{
			this.topQuery = union.GetLeft();
			this.bottomQuery = union.GetRight();
			if (union.GetUnionType() == UnionType.UNION)
			{
				this.seenRows = new KeyValueMap<int, object>();
			}
		}

		protected override void ReleaseResult(IResultSet result)
		{
			// The bottom result is opened by OpenResult alongside the result the base releases, so
			// it is closed here too; the null check covers a release before OpenResult ran.
			base.ReleaseResult(result);
			if (this.bottomResult != null)
			{
				this.bottomResult.Close();
			}
		}

		protected override IResultSet OpenResult(QueryContext2 context, SqlTable table, ColumnInfo[] columns, int limit)
		{
			if (ExecutionModel.TracingEnabled)
			{
				Console.Out.WriteLine("*** Executing top union query *** ");
			}
			this.topResult = this.ExecuteWithParameters(this.topQuery, limit, context);
			if (ExecutionModel.TracingEnabled)
			{
				Console.Out.WriteLine("*** Executing bottom union query *** ");
			}
			this.bottomResult = this.ExecuteWithParameters(this.bottomQuery, limit, context);
			return this.topResult;
		}

		protected override ColumnInfo[] BuildColumns(IResultSet result, QueryContext2 context)
		{
			this.topColumns = base.BuildColumns(result, context);
			this.bottomColumns = this.bottomResult.GetMetadata();
			this.MergeColumnMetadata();
			return this.topColumns;
		}

		private void MergeColumnMetadata()
		{
			if (this.topColumns.Length != this.bottomColumns.Length)
			{
				throw new Exception(string.Format("Queries combined using a UNION must have an equal number of items in their target lists. Top query items: {0}. Bottom query items: {1}", this.topColumns.Length, this.bottomColumns.Length));
			}
			KeyValueMap<string, ItemList<ColumnInfo>> nameMap = new KeyValueMap<string, ItemList<ColumnInfo>>();
			for (int i = 0; i < this.topColumns.Length; i++)
			{
				ColumnInfo columnInfo = this.topColumns[i];
				ColumnInfo columnInfo2 = this.bottomColumns[i];
				ColumnInfo merged = columnInfo;
				int topSize = columnInfo.GetColumnSize();
				int bottomSize = columnInfo2.GetColumnSize();
				// The size is widened to the bottom size when the top size is non-negative and the
				// bottom one is larger or negative. Top 10 with bottom 20 gives 20, top 10 with
				// bottom -1 gives -1, and a negative top size is kept.
				if (topSize >= 0 && (topSize < bottomSize || bottomSize < 0))
				{
					topSize = bottomSize;
					// The widened MetaInfo copies every other property of the top column, but it
					// goes only into the lookup maps; topColumns keeps the unwidened entry.
					merged = new MetaInfo(merged.GetOrdinal(), merged.GetCatalogName(), merged.GetSchemaName(), merged.GetTableName(), merged.GetTableAlias(), merged.GetColumnName(), merged.GetColumnAlias(), merged.GetDataType(), 0, topSize, merged.GetPrecision(), merged.GetScale(), merged.GetIsDbGenerated(), merged.GetIsOwnedByDB(), merged.GetIsHidden(), merged.GetIsNullable(), merged.GetIsReadonly(), merged.GetIsKey(), merged.GetIsAutoIncrement(), merged.GetDescription(), merged.GetReference(), InfoUtilities.CloneExtraInfo(merged));
				}
				string columnName = merged.GetColumnName();
				string alias = merged.GetColumnAlias();
				if (IdentifierComparison.IsNullOrEmptyName(alias))
				{
					alias = columnName;
				}
				alias = alias.ToLower();
				columnName = columnName.ToLower();
				// Alias keys go straight into mergedColumns and may collect several columns. A
				// plain name that differs from the alias waits in nameMap, where the first column
				// with that name wins.
				this.AddColumnMapping(this.mergedColumns, alias, merged, true);
				if (!IdentifierComparison.EqualsIgnoreCase(columnName, alias))
				{
					this.AddColumnMapping(nameMap, columnName, merged, false);
				}
			}
			// Name keys are added only where no alias already uses the same key, so an alias takes
			// precedence over a column name.
			foreach (string name in nameMap.GetKeyCollection())
			{
				if (!this.mergedColumns.ContainsKey(name))
				{
					this.mergedColumns.Put(name, nameMap.Get(name));
				}
			}
		}

		/// <summary>
		/// Appends column to the list under key, creating the list for a new key. For an existing
		/// key, allowExistingKey false leaves the list untouched, and true appends only if no
		/// listed column has the same name and alias, ignoring case.
		/// </summary>
		private void AddColumnMapping(KeyValueMap<string, ItemList<ColumnInfo>> map, string key, ColumnInfo column, bool allowExistingKey)
		{
			ItemList<ColumnInfo> list;
			if (map.ContainsKey(key))
			{
				if (!allowExistingKey)
				{
					return;
				}
				list = map.Get(key);
				using (ItemEnumerator2<ColumnInfo> enumerator = list.Iterate())
				{
					while (enumerator.MoveNext())
					{
						ColumnInfo existing = enumerator.s;
						if (IdentifierComparison.EqualsIgnoreCase(existing.GetColumnName(), column.GetColumnName()) && IdentifierComparison.EqualsIgnoreCase(existing.GetColumnAlias(), column.GetColumnAlias()))
						{
							return;
						}
					}
				}
			}
			else
			{
				list = new ItemList<ColumnInfo>();
				map.Put(key, list);
			}
			list.Add(column);
		}

		protected override void BindSqlColumns(SqlTable table, QueryContext2 context, ColumnInfo[] columns)
		{
			ItemList<SqlTable> tables = new ItemList<SqlTable>();
			tables.Add(table);
			// Binds against the single union table using the map built in MergeColumnMetadata, so
			// BuildColumns must have run first.
			context.BindColumns(false, false, tables, this.mergedColumns, columns, 0);
		}

		private ItemList<ColumnNode> CreateColumnNodes(ColumnInfo[] columns, UnionSelectPlan.UnionColumnExpression template)
		{
			ItemList<ColumnNode> nodes = new ItemList<ColumnNode>();
			ColumnInfo[] array = columns;
			foreach (ColumnInfo columnInfo in array)
			{
				int ordinal = columnInfo.GetOrdinal();
				ColumnNode node = template.CloneWithPosition(template.GetSortOrder(), template.GetSourceLocation());
				nodes.Add(node);
				node.Bind(ordinal, columnInfo);
			}
			return nodes;
		}

		protected override void CloseResult(IResultSet result)
		{
			base.CloseResult(result);
			// Rewinds the bottom result to before its first row and switches FetchRow over to it;
			// seenRows is emptied at this point.
			this.bottomResult.Absolute(QueryResultSet.BeforeFirstRow);
			this.readingBottom = true;
			if (this.seenRows != null)
			{
				this.seenRows.Clear();
			}
		}

		protected override IEvaluationContext FetchRow(IResultSet result, IEvaluationContext row)
		{
			IEvaluationContext fetched = base.FetchRow(result, row);
			// A plain UNION skips a row equal to one already returned, in either query.
			while (fetched != null && this.seenRows != null && this.seenRows.ContainsKey(this.GetRowKey(fetched)))
			{
				// The row is cleared before each refetch so that items from the skipped row don't
				// mix with the next one.
				row.Clear();
				fetched = base.FetchRow(result, row);
			}
			if (fetched == null)
			{
				do
				{
					row.Clear();
					// A false readingBottom or an exhausted bottom result ends the rows and leaves
					// readingBottom false, so later calls that find the top exhausted return null
					// at once.
					if (!this.readingBottom || !this.bottomResult.Next())
					{
						this.readingBottom = false;
						return null;
					}
					for (int count = this.bottomResult.GetColumnCount(), i = 0; i < count; i++)
					{
						// Each bottom value is converted to the top column's type and wrapped with
						// that type as its format code; topColumns has one entry per bottom
						// column, as MergeColumnMetadata enforced.
						row.AddItem(new RankedValue(this.ConvertValue(i, this.bottomResult.GetValue(i)), this.topColumns[i].GetDataType()));
					}
				}
				while (this.seenRows != null && this.seenRows.ContainsKey(this.GetRowKey(row)));
			}
			if (this.seenRows != null)
			{
				this.seenRows.Put(this.GetRowKey(row), UnionResultSet.RowMarker);
			}
			return row;
		}

		private object ConvertValue(int index, object value)
		{
			// Matching types pass through unchanged; otherwise the value is formatted to text and
			// converted into the top column's type and scale.
			if (this.topColumns[index].GetDataType() == this.bottomColumns[index].GetDataType())
			{
				return value;
			}
			return ParameterContext.GetSettings(true).ConvertValue(ParameterContext.GetSettings(true).FormatValue(value), this.topColumns[index].GetDataType(), this.topColumns[index].GetScale());
		}

		private int GetRowKey(IEvaluationContext row)
		{
			// Duplicate detection rests on this hash code, so two rows count as equal exactly when
			// their IEvaluationContext hash codes match.
			return row.GetHashCode();
		}

		protected override void SetPageWatcher(IResultSet result, INextPageWatcher watcher)
		{
			result.AddNextPageWatcher(watcher);
			if (this.bottomResult != null)
			{
				this.bottomResult.AddNextPageWatcher(watcher);
			}
		}
	}
}
