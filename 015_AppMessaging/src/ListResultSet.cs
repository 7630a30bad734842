/*
 * Serves rows held in memory as a scrollable result set, with fixed column metadata given at
 * construction. The cursor starts at -1, before the first row. AddRow appends rows, and Close
 * discards them all and rewinds.
 */
namespace App.Messaging;

using System;
using EvdeFen.Sql;

internal partial class ListResultSet : IResultSet {
    private int rowIndex = -1;
    private ColumnInfo[] columns;
    private ValueConverter converter;
    private ItemList<ObjectList3> rows;

    public ListResultSet(ColumnInfo[] columnInfos) {
        rows = new ItemList<ObjectList3>();
        rowIndex = -1;
        columns = columnInfos;
        converter = ValueConverter.Instance;
    }

    public void AddRow(ObjectList3 row) {
        rows.Add(row);
    }

    public bool Previous() {
        if (rowIndex == 0) {
            return false;
        }
        rowIndex--;
        return true;
    }

    public bool Next() {
        // At the last row, or on an empty list where -1 equals size minus one, Next reports no row
        // and keeps the cursor where it is.
        if (rowIndex == rows.Size() - 1) {
            return false;
        }
        rowIndex++;
        return true;
    }

    public bool Absolute(int row) {
        if (row < 0 || row >= rows.Size()) {
            return false;
        }
        rowIndex = row;
        return true;
    }

    public void Close() {
        rowIndex = -1;
        rows = new ItemList<ObjectList3>();
    }

    public ColumnInfo[] GetMetadata() {
        return columns;
    }

    public object GetValue(int column) {
        return rows.Get(rowIndex).Get(column);
    }

    public object GetValue(int column, int dataType) {
        object value = rows.Get(rowIndex).Get(column);
        if (value == null) {
            return value;
        }
        // A value is converted through its string form, using the column's scale, only when the
        // requested type differs from the column's declared type; nulls pass through.
        if (dataType != columns[column].GetDataType()) {
            int scale = columns[column].GetScale();
            return converter.ConvertValue(Convert.ToString(value), dataType, scale);
        }
        return value;
    }

    public int GetColumnCount() {
        return columns.Length;
    }

    public int GetRowsAffected() {
        return -1;
    }

    public void AddNextPageWatcher(INextPageWatcher watcher) {
    }
}
