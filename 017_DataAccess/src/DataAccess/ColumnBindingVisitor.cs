/*
 * Binds column references in a visited SQL query to metadata taken from a list of column items.
 * The constructor picks a table name, asks a system context for column metadata on that table and
 * keeps it as Columns. Each visited SqlColumn is looked up in Columns and given matching or
 * fallback metadata, while tables, statements and conditions are left alone. When no column items
 * are passed, Columns stays null and every column gets the fallback.
 */
using EvdeFen.Sql;
using MelmeTro;
using System;
namespace DataAccess
{
	internal sealed class ColumnBindingVisitor : ISqlQueryVisitor
	{
		private MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem> inputItems;

		protected internal MelmeTro.core.ColumnCollection Columns;

		private FeedSession.StringHolder tableHolder = new FeedSession.StringHolder();

		/// <summary>
		/// Runs once per process, before the first instance is created, so the resolver is
		/// registered before any binding takes place.
		/// </summary>
		static ColumnBindingVisitor()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public ColumnBindingVisitor(MelmeTro.core.EvdeFenConnection connection, string defaultTable, MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem> items, MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem> columnItems)
		{
			this.inputItems = items;
			string tableName = null;
			if (columnItems != null)
			{
				string text = MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'N', 278969624);
				// The search stops at the first item whose attribute is not null; an empty value
				// found first also stops it and then falls back to defaultTable.
				for (int i = 0; i < columnItems.Size() && tableName == null; i++)
				{
					tableName = columnItems.Get(i).GetAttr(text);
				}
				if (MelmeTro.core.Utilities.IsNullOrEmpty(tableName))
				{
					tableName = defaultTable;
				}
				MelmeTro.core.MIRORELSysContext context = new MelmeTro.core.MIRORELSysContext(connection, null);
				ColumnInfo[] infos = context.BuildColumnInfos(tableName, columnItems, false);
				ColumnInfo[] columns = new ColumnInfo[infos.Length];
				// Each ColumnInfo is paired with the item at the same position, so
				// BuildColumnInfos must return one entry per item in item order.
				for (int i = 0; i < infos.Length; i++)
				{
					ColumnInfo info = infos[i];
					string alias = columnItems.Get(i).GetAttr(ReturnValueCommand.DecodeTableEntry(1079447457, 24, 0, 12L));
					if (alias == null)
					{
						alias = info.GetColumnName();
					}
					// The ordinal is the item position, and the table name fills both table slots.
					columns[i] = MetaInfo.CreateFrom(i, info.GetTableName(), info.GetTableName(), alias, info.GetColumnName(), info);
				}
				this.Columns = new MelmeTro.core.ColumnCollection(columns);
			}
			this.tableHolder.Text = tableName;
		}

		public MelmeTro.core.ColumnCollection GetColumns()
		{
			return Columns;
		}

		public void Visit(SqlTable table)
		{
		}

		public void Visit(SqlStatement statement)
		{
		}

		public void Visit(SqlColumn column)
		{
			BindColumn(column, Columns);
			if (column.GetMetadata() == null)
			{
				throw MelmeTro.core.CoreProviderExceptions.Exception(ReturnValueCommand.DecodeTableEntry(1079447508, 15, 6, 14L), MelmeTro.core.ConnectionOption.DecodeString(12, 1116024999, 1), new object[2]
				{
					column.GetColumnName(),
					ResponseParser.DecodeStringAlternate(7, 333513045, '\u0088')
				});
			}
		}

		public void Visit(SqlConditionNode condition)
		{
		}

		private void BindColumn(SqlColumn column, MelmeTro.core.ColumnCollection columns)
		{
			string columnName = column.GetColumnName();
			string alias = column.GetAlias();
			string tableName = column.GetTableName();
			ColumnInfo info = null;
			if (columns != null)
			{
				// Tries an exact match on table, name and alias first, then retries without the
				// table.
				int index = columns.IndexOf(tableName, columnName, alias);
				if (index == -1)
				{
					index = columns.IndexOf(columnName, alias);
				}
				if (index > -1)
				{
					info = columns.GetItem(index);
				}
			}
			if (info != null)
			{
				column.SetMetadata(CreateColumnMeta(columnName, alias, info));
			}
			else
			{
				// Unmatched columns get ordinal -1 and a VARCHAR type of length 2000.
				column.SetMetadata(new SqlColumnMeta(new MetaInfo(-1, ResponseParser.DecodeStringAlternate(6, 333513044, '·'), ResponseParser.DecodeStringAlternate(8, 333513050, '&'), ResponseParser.DecodeStringAlternate(8, 333513050, '\u0084'), ResponseParser.DecodeStringAlternate(7, 333513045, 'h'), columnName, column.GetAlias(), EvdeFen.Sql.ColumnInfo.DATA_TYPE_VARCHAR, 0, 2000, 0, 0, false, false, false, true, true, false, false, null, null, null)));
			}
		}

		private SqlColumnMeta CreateColumnMeta(string columnName, string alias, ColumnInfo info)
		{
			SqlColumnMeta meta = new SqlColumnMeta(MetaInfo.CreateFrom(info.GetOrdinal(), info.GetTableName(), info.GetTableAlias(), columnName, alias, info));
			// OriginalName keeps the alias stored in the matched collection entry.
			meta.OriginalName = info.GetColumnAlias();
			return meta;
		}
	}
}
