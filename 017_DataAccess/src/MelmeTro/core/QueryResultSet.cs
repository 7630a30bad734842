using System;
using System.Net;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// The rows (items) a query gave, with the columns its statement selects: a selected column
	/// takes the metadata of the table's column of that name (a wildcard takes all of them), and
	/// is read from the item attribute of that name.
	/// </summary>
	internal class QueryResultSet : DaemonSysResultSet
	{
		private readonly SqlStatement statement;
		private readonly ICoreConnection connection;
		private readonly EvdeFenStatement owner;

		public QueryResultSet(JavaArrayList<MIRORELItem> rows, SqlStatement statement, ICoreConnection connection, EvdeFenStatement owner) : this(statement, connection, owner)
		{
			this.rows = rows;
			Initialize();
		}

		public QueryResultSet(SqlStatement statement, ICoreConnection connection, EvdeFenStatement owner) : base(new ColumnInfo[0], new JavaArrayList<MIRORELItem>(), ConverterOf(connection))
		{
			this.statement = statement;
			this.connection = connection;
			this.owner = owner;
		}

		private static CoreTypeConverter ConverterOf(ICoreConnection connection)
		{
			CoreTypeConverter converter = connection == null ? null : connection.GetClientTypeConverter();
			return converter ?? CoreTypeConverter.Default;
		}

		/// <summary>
		/// Sets the rows.
		/// </summary>
		public void SetRows(JavaArrayList<MIRORELItem> data)
		{
			rows = data;
		}

		/// <summary>
		/// Works out the columns from the statement.
		/// </summary>
		public void Initialize()
		{
			ColumnInfo[] tableColumns = null;
			SqlTable table = statement == null ? null : statement.GetTable();
			if (table != null && connection != null)
			{
				try
				{
					tableColumns = connection.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
				}
				catch (Exception)
				{
				}
			}
			JavaArrayList<ColumnInfo> result = new JavaArrayList<ColumnInfo>();
			SqlCollection<SqlColumn> selected = statement == null ? null : statement.GetColumns();
			for (int index = 0; selected != null && index < selected.Size(); index++)
			{
				SqlColumn column = selected.Get(index);
				if (column is SqlWildcardColumn)
				{
					if (tableColumns != null)
					{
						result.AddAll(tableColumns);
					}
					continue;
				}
				string name = column.GetColumnName();
				string alias = column.GetAlias() ?? name;
				ColumnInfo found = null;
				for (int c = 0; tableColumns != null && c < tableColumns.Length && found == null; c++)
				{
					if (Utilities.EqualIgnoreCase(tableColumns[c].GetColumnName(), name))
					{
						found = tableColumns[c];
					}
				}
				result.Add(found != null ? new ColumnInfo(name, alias, found.GetDataType(), found.GetColumnSize()) : new ColumnInfo(name, alias));
			}
			columns = result.ToArray();
		}

		/// <summary>
		/// The rows.
		/// </summary>
		public JavaArrayList<MIRORELItem> GetRows()
		{
			return rows;
		}

		internal static class HostProxies
		{
			internal static IPAddress[] GetAddressList<T0>(T0 entry, int key1, int key2) where T0 : IPHostEntry
			{
				return entry.AddressList;
			}
		}
	}
}
