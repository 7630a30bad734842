/*
 * Holds one row's values by zero-based column index, plus a per-column flag that marks which
 * values were written through SetValue. Typed reads use the shared converter of the owning
 * RowCache. A row built without a cache can only be read with type code -99 or for null values,
 * since those return before the converter is fetched.
 */
namespace App.Messaging;

using System;

internal class CachedRow {
    private const byte AssignedFlag = 1;
    private object[] values;
    /// <summary>
    /// One byte per column, sized in the constructor to match values; 1 means SetValue wrote that
    /// column since the row was built.
    /// </summary>
    private byte[] assigned = null;
    private RowCache cache;

    public CachedRow(RowCache rowCache, object[] rowValues) {
        cache = rowCache;
        values = rowValues;
        assigned = new byte[rowValues.Length];
    }

    public bool IsAssigned(int column) {
        return column > -1 && column < assigned.Length && assigned[column] == 1;
    }

    public object[] GetValues() {
        return values;
    }

    public object GetTypedValue(int column, int dataType) {
        // Any column outside 0 to length minus one falls through to the exception at the end. Each
        // case passes the converter a default of the matching type.
        if (column > -1 && column < assigned.Length) {
            object value = values[column];
            if (value == null || dataType == -99) {
                return value;
            }
            ArgumentConverter converter = cache.GetConverter();
            switch (dataType) {
                case 3:
                    return converter.ToBoolean(value, false);
                case 2:
                    return converter.ToByte(value, 0);
                case 5:
                    return converter.ToDateValue(value, null);
                case 8:
                    return converter.ToDouble(value, 0.0d);
                case 10:
                    return converter.ToInt16(value, 0);
                case 11:
                    return converter.ToInt32(value, 0);
                case 12:
                    return converter.ToInt64(value, 0L);
                case 15:
                    return converter.ToSingle(value, 0.0f);
                case 16:
                    return converter.ToStringValue(value, null);
                default:
                    return value;
            }
        }
        throw new MirorelException("ResultSetCacheRow", ErrorFactory2.Format("Index out of range: The index must be between 1 and {0}.", new object[]{column}));
    }

    public void SetValue(int column, object value) {
        // Out-of-range columns are ignored silently, so a zero-length row accepts no values at
        // all.
        if (-1 < column && column < values.Length) {
            values[column] = value;
            assigned[column] = 1;
        }
    }
}
