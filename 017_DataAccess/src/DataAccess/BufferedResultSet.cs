using System;
using System.IO;


namespace DataAccess
{
	internal sealed class BufferedResultSet : EvdeFen.Sql.IResultSet
	{
		private MelmeTro.core.j2cs.JavaArrayList<object[]> rows;

		/// <summary>
		/// Starts at -1, before the first row, so the first Next moves to row 0.
		/// </summary>
		private int position;

		private nsoftware.IPWorks.DefaultEXMLwEvents.ColumnHolder columnHolder;

		public BufferedResultSet(EvdeFen.Sql.ColumnInfo[] columns)
		{
			columnHolder = new nsoftware.IPWorks.DefaultEXMLwEvents.ColumnHolder();
			rows = new MelmeTro.core.j2cs.JavaArrayList<object[]>();
			position = -1;
			columnHolder.Columns = columns;
		}

		public void AddRow(object[] row)
		{
			rows.Add(row);
		}

		/// <summary>
		/// Only forward movement is supported; Previous and Absolute always return false.
		/// </summary>
		public bool Previous()
		{
			bool moved = false;
			return moved;
		}

		public bool Next()
		{
			bool hasNext;
			// Example: with 2 rows, Next succeeds for positions 0 and 1, then returns false and
			// position stays at 1.
			hasNext = position + 1 < rows.Size();
			if (!hasNext)
			{
				return false;
			}
			position = position + 1;
			hasNext = position < rows.Size();
			return hasNext;
		}

		public bool Absolute(int row)
		{
			bool moved;
			moved = false;
			return moved;
		}

		/// <summary>
		/// Clears the buffered rows but keeps the column metadata.
		/// </summary>
		public void Close()
		{
			rows.Clear();
		}

		public EvdeFen.Sql.ColumnInfo[] GetMetadata()
		{
			object columns = columnHolder.Columns;
			return (EvdeFen.Sql.ColumnInfo[])columns;
		}

		public object GetValue(int column)
		{
			object value;
			value = GetValue(column, columnHolder.Columns[column].GetDataType());
			return value;
		}

		public object GetValue(int column, int dataType)
		{
			object value;
			// No bounds check: reading before Next has succeeded, or after Close, uses an
			// out-of-range position.
			value = rows.Get(position)[column];
			return value;
		}

		public int GetColumnCount()
		{
			int count;
			count = columnHolder.Columns.Length;
			return count;
		}

		/// <summary>
		/// Always -1; the count is not tracked in this set.
		/// </summary>
		public int GetRowsAffected()
		{
			int affected;
			affected = -1;
			return affected;
		}

		public void AddNextPageWatcher(EvdeFen.Sql.INextPageWatcher watcher)
		{
		}

		static BufferedResultSet()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static void SetLastAccessTime<T0>(T0 target, DateTime time, char key, short seed) where T0 : FileSystemInfo
		{
			if ((key ^ seed) - 86 == 0)
			{
				target.LastAccessTime = time;
			}
		}
	}
}
