using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// A result set over items: each row is an item, each column the item's attribute of the
	/// column's name, converted to the type asked for by the converter. The cursor starts before
	/// the first row.
	/// </summary>
	public class DaemonSysResultSet : IResultSet
	{
		protected ColumnInfo[] columns;
		protected JavaArrayList<MIRORELItem> rows;
		protected CoreTypeConverter converter;
		private int row = -1;

		public DaemonSysResultSet(ColumnInfo[] columns, JavaArrayList<MIRORELItem> rows, CoreTypeConverter converter)
		{
			this.columns = columns;
			this.rows = rows;
			this.converter = converter;
		}

		public bool Previous()
		{
			if (row <= 0)
			{
				return false;
			}
			row--;
			return true;
		}

		public bool Next()
		{
			if (rows == null || row >= rows.Size() - 1)
			{
				return false;
			}
			row++;
			return true;
		}

		public bool Absolute(int position)
		{
			if (rows == null || position < 0 || position >= rows.Size())
			{
				return false;
			}
			row = position;
			return true;
		}

		public void Close()
		{
			row = -1;
		}

		public ColumnInfo[] GetMetadata()
		{
			return columns;
		}

		public object GetValue(int column)
		{
			return rows.Get(row).GetAttr(columns[column].GetColumnName());
		}

		public object GetValue(int column, int dataType)
		{
			string text = rows.Get(row).GetAttr(columns[column].GetColumnName());
			if (text == null || dataType == 16)
			{
				return text;
			}
			return converter.ConvertToObject(text, dataType, columns[column].GetScale());
		}

		public int GetColumnCount()
		{
			return columns == null ? 0 : columns.Length;
		}

		public virtual int GetRowsAffected()
		{
			return -1;
		}

		public void AddNextPageWatcher(INextPageWatcher watcher)
		{
		}
	}
}
