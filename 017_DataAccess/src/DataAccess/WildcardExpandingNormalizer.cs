/*
 * Expands wildcard columns in a select list in place, handling each side of a union on its own.
 * The visitor runs first, so nested subqueries are already expanded when an outer wildcard copies
 * their column aliases. A bare * becomes one table wildcard per table in the query. A
 * table-qualified wildcard over a subquery with explicit columns becomes that subquery's aliases.
 * Over a source table it becomes the metadata column names when column validation is on.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DataAccess
{
	internal sealed class WildcardExpandingNormalizer : QryNormalizePipeLine
	{
		private readonly bool validateColumns;

		/// <summary>
		/// With validateColumns false, wildcards over source tables are left unexpanded.
		/// </summary>
		public WildcardExpandingNormalizer(QryNormalizePipeLine next, IList<Exception> exceptions)
			: this(next, exceptions, validateColumns: false)
		{
		}

		public WildcardExpandingNormalizer(QryNormalizePipeLine next, IList<Exception> exceptions, bool validateColumns)
			: base(next, exceptions)
		{
			this.validateColumns = validateColumns;
		}

		public override void Normalize(SqlStatement query, IDataMetadata dataMetadata)
		{
			if (query is SqlSelectUnionStatement)
			{
				Normalize(((SqlSelectUnionStatement)query).GetLeft(), dataMetadata);
				Normalize(((SqlSelectUnionStatement)query).GetRight(), dataMetadata);
				return;
			}
			NormalizingQueryVisitor visitor = new NormalizingQueryVisitor(this, exceptions, dataMetadata);
			query.Accept(visitor);
			SqlCollection<SqlTable> tables = null;
			SqlCollection<SqlColumn> columns = (SqlCollection<SqlColumn>)query.GetColumns();
			int count = columns.Size();
			int index = 0;
			while (index < count)
			{
				SqlColumn column = columns.Get(index);
				if (!(column is SqlWildcardColumn))
				{
					index++;
					continue;
				}
				SqlTable table = column.GetTable();
				if (table == null)
				{
					if (tables == null)
					{
						// Fetched lazily, only once, and reused for any later bare wildcards.
						tables = SqlUtilities.GetTables(query, new TableMatcher2()) as SqlCollection<SqlTable>;
					}
					int tableCount = tables.Size();
					for (int i = 0; i < tables.Size(); i++)
					{
						// With tables A and B at index 0, A.* and B.* go in at 0 and 1, pushing *
						// to 2, where it is removed; count grows by one. Index is not advanced, so
						// the new A.* is checked next. With no tables, only the * is removed.
						columns.Add(index + i, new SqlWildcardColumn(tables.Get(i)));
					}
					count += tableCount;
					columns.RemoveAt(index + tableCount);
					count--;
				}
				else if (table.IsNestedQueryTable() && !table.GetQuery().IsAsteriskQuery())
				{
					SqlCollection<SqlColumn> queryColumns = (SqlCollection<SqlColumn>)table.GetQuery().GetColumns();
					int queryColumnCount = queryColumns.Size();
					for (int i = 0; i < queryColumns.Size(); i++)
					{
						columns.Add(index + i, new SqlGeneralColumn(table, queryColumns.Get(i).GetAlias()));
					}
					count += queryColumnCount;
					// A subquery with no columns inserts nothing, so the wildcard is kept and
					// skipped.
					if (queryColumnCount <= 0)
					{
						index++;
					}
					else
					{
						columns.RemoveAt(index + queryColumnCount);
						count--;
						// Skips the inserted columns, which are not wildcards.
						index += queryColumnCount;
					}
				}
				else if (table.IsSourceTable() && dataMetadata != null && validateColumns)
				{
					ColumnInfo[] columnInfos = (ColumnInfo[])dataMetadata.GetTableMetadata(table.GetCatalog(), table.GetSchema(), table.GetName());
					for (int i = 0; i < columnInfos.Length; i++)
					{
						columns.Add(index + i, new SqlGeneralColumn(table, columnInfos[i].GetColumnName()));
					}
					count += columnInfos.Length;
					// Index stays put; the next pass sees a plain column and moves on. With no
					// metadata columns this just drops the wildcard.
					columns.RemoveAt(index + columnInfos.Length);
					count--;
				}
				else
				{
					// Kept as is, for example over an asterisk subquery or when validation or
					// metadata is missing.
					index++;
				}
			}
		}

		internal sealed class Options
		{
			internal bool isEnabled;

			internal string[] names;

			internal string name;

			internal string label;

			internal CultureInfo QueryNormalization;

			internal bool isStrict;

			internal int limit;

			internal long offset;

			internal int app;

			internal Options()
			{
			}
		}
	}
}
