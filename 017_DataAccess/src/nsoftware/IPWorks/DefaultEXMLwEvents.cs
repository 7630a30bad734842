/*
 * A base event handler whose FireError does nothing, plus two static generic helpers: one returns
 * a shallow copy of a Hashtable, the other parses a string into a byte.
 */
using System;
using System.Collections;
using EvdeFen.Sql;

namespace nsoftware.IPWorks {
    public abstract class DefaultEXMLwEvents : IEXMLwEvents {
        public virtual void FireError(int errorCode, string description) {}

        internal static object CloneTable<T>(T table, short key, int check) where T : Hashtable {
            return table.Clone();
        }

        internal static byte ParseByte<T>(T value, int fromBase, char key, short check) where T : class {
            // The value is cast to string through object, so any T other than string throws
            // InvalidCastException; for example "ff" with fromBase 16 gives 255, and "100" with
            // fromBase 16 overflows a byte.
            return Convert.ToByte((string)(object)value, fromBase);
        }

        internal sealed class ColumnHolder {
            internal ColumnInfo[] Columns;
        }
    }
}
