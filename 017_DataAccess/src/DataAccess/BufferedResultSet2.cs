/*
 * Holds query rows in memory and lets callers walk them with a cursor, where the buffer's RowCount
 * field serves as the current row index. Rows are appended with AddRow, the cursor is moved by
 * Next, Previous and Absolute, and GetValue reads the column of the row at that index. Close
 * empties the rows and resets the index.
 */
using System.Drawing;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess;

internal sealed partial class BufferedResultSet2 : IResultSet
{
	private CoreTypeConverter converter;

	private RowBuffer buffer;

	public BufferedResultSet2(ColumnInfo[] columns)
	{
		buffer = new RowBuffer();
		buffer.Rows = new JavaArrayList<object[]>() as JavaArrayList<object[]>;
		// The index starts at -1, before the first row, so the first Next moves it to row 0.
		buffer.RowCount = -1;
		buffer.Columns = columns as ColumnInfo[];
		converter = CoreTypeConverter.Default;
	}

	public void AddRow(object[] row)
	{
		buffer.Rows.Add(row);
	}

	public bool Previous()
	{
		// Previous stops at row 0 and never returns the cursor to -1.
		bool canMove = buffer.RowCount > 0;
		if (!canMove)
		{
			return false;
		}

		buffer.RowCount--;
		return true;
	}

	public bool Next()
	{
		// With no rows, Size() - 1 is -1, which equals the starting index, so Next returns false.
		bool atEnd = buffer.RowCount == buffer.Rows.Size() - 1;
		if (!atEnd)
		{
			buffer.RowCount++;
			return true;
		}

		return false;
	}

	public bool Absolute(int position)
	{
		int num = position;
		if (num < 0)
		{
			return false;
		}

		// An out-of-range position leaves the cursor unchanged.
		bool valid = position < buffer.Rows.Size();
		if (valid)
		{
			buffer.RowCount = position;
		}

		return valid;
	}

	public void Close()
	{
		buffer.RowCount = -1;
		buffer.Rows = new JavaArrayList<object[]>() as JavaArrayList<object[]>;
	}

	public ColumnInfo[] GetMetadata()
	{
		return buffer.Columns as ColumnInfo[];
	}

	public object GetValue(int column)
	{
		// This needs a current row; at -1, before any Next or after Close, there is none.
		return buffer.Rows.Get(buffer.RowCount)[column];
	}

	public object GetValue(int column, int dataType)
	{
		object obj = buffer.Rows.Get(buffer.RowCount)[column];
		bool hasValue = obj != null;
		if (!hasValue)
		{
			return null;
		}

		// Only a type different from the column's own is converted: the value is turned into a
		// string and then parsed with the column's scale.
		bool needsConversion = dataType != buffer.Columns[column].GetDataType();
		if (!needsConversion)
		{
			return obj;
		}

		int num = buffer.Columns[column].GetScale();
		return converter.ConvertToObject(ValueResolver.Stringify<object>(obj, 'ȭ', 551), dataType, num);
	}

	public int GetColumnCount()
	{
		// The count comes from the column metadata, so it does not depend on the cursor.
		return buffer.Columns.Length;
	}

	public int GetRowsAffected()
	{
		return -1;
	}

	public void AddNextPageWatcher(INextPageWatcher watcher)
	{
	}

	internal static Color ChooseColor(int value, short shade)
	{
		if ((shade ^ value) - 112 == 0)
		{
			return Color.LightGray;
		}

		return new Color();
	}

	static BufferedResultSet2()
	{
		QueryNormalizer2.RegisterResourceResolver();
	}
}
