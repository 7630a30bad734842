/*
 * Mutable holder for a column's precision, scale, flags, definition, index, length, buffer and
 * mode, with no logic of its own.
 */
namespace App.Errors
{
    internal sealed class ColumnDescriptor
    {
        public int Precision;
        public int Scale;
        public short Flags;
        public ColumnDefinition Value;
        public int Index;
        public int Length;
        public byte[] Buffer = null;
        public int Mode = 0;

        public ColumnDescriptor()
        {
        }
    }
}
