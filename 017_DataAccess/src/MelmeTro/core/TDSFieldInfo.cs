/*
 * Plain record of column metadata: name, TDS type code, size, precision, scale, and nullable,
 * read-only and key flags.
 */
using System.Net.Sockets;

namespace MelmeTro.core
{
    public class TDSFieldInfo
    {
        public string ColumnName;
        public byte TDSType;
        public int ColumnSize;
        public int Precision;
        public int Scale;
        public bool IsNullable;
        public bool IsReadOnly;
        public bool IsKey;
    }
}
