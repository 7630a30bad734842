/*
 * Stores cached rows by integer cursor position, one row per position, and hands out a single
 * converter that all rows it creates share.
 */
namespace App.Messaging;


internal class RowCache {
    private KeyValueMap<int,CachedRow> rows;
    private ArgumentConverter converter;

    public RowCache() {
        rows = new KeyValueMap<int,CachedRow>();
    }

    public void SetRow(int position, object[] values) {
        // Null values are ignored and leave any existing row in place. Otherwise the row at that
        // position is replaced, and its assigned flags are discarded.
        if (values != null) {
            if (HasRow(position)) {
                RemoveRow(position);
            }
            CachedRow row = new CachedRow(this, values);
            rows.Put(position, row);
        }
    }

    public void RemoveRow(int position) {
        if (HasRow(position)) {
            rows.RemoveKey(position);
        }
    }

    public bool HasRow(int position) {
        if (rows.ContainsKey(position)) {
            return true;
        }
        return false;
    }

    public CachedRow GetRow(int position) {
        if (HasRow(position)) {
            return rows.Get(position);
        }
        return null;
    }

    internal ArgumentConverter GetConverter() {
        // Created on the first request and then reused.
        if (converter == null) {
            converter = new ArgumentConverter();
        }
        return converter;
    }
}
