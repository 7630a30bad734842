/*
 * Reads one record header from a ByteBuffer3 into public fields, passing each column name, decoded
 * from a length-prefixed byte block, to Values. A byte block of names follows the column count.
 * Version 1 then reads an offset, a flag byte, a row count and a length-prefixed index block;
 * every other version reads a single key index instead. A trailing Length is read only when the
 * declared size still leaves at least four unread bytes.
 */
using System;
using System.Globalization;

namespace DataAccess
{
    internal sealed class RecordReader
    {
        public int FieldCount;
        public int ColumnCount;
        public int KeyIndex;
        public int Offset;
        public int Flags;
        public int Length;
        public int RowCount;
        public ByteBuffer6 Names = new ByteBuffer6();
        public ObjectFormatter Values = new ObjectFormatter();
        public ByteWriter Indexes = new ByteWriter();

        public RecordReader()
        {
            FieldCount = 0;
            ColumnCount = 0;
            KeyIndex = 0;
            Offset = 0;
            Flags = 0;
            Length = 0;
            RowCount = 0;
        }

        public void ReadRecord(int version, ByteBuffer3 buffer)
        {
            FieldCount = buffer.ReadInt32();
            // iStart is taken after FieldCount, so FieldCount is measured as the byte size of what
            // follows it.
            int iStart = buffer.GetPosition();
            ColumnCount = buffer.ReadInt16();

            Names.SetBytes(buffer.ReadByteArray(buffer.ReadInt16()));
            for (int iColumn = 0; iColumn < ColumnCount; iColumn++)
            {
                Values.WriteName(StringDecoder.DecodeDefault(buffer.ReadByteArray(buffer.ReadInt16())));
            }

            if (version == 1)
            {
                Offset = buffer.ReadInt32();
                Flags = buffer.ReadByte();
                RowCount = buffer.ReadInt16();
                int iIndexSize = buffer.ReadInt16();
                Indexes.WriteSegment(buffer.ReadByteArray(iIndexSize), iIndexSize);
            }
            else
            {
                KeyIndex = buffer.ReadInt32();
            }

            // Remaining bytes are FieldCount minus the bytes consumed since iStart; with
            // FieldCount 40 and 36 bytes consumed, 4 remain and Length is read.
            if (FieldCount - buffer.GetPosition() + iStart >= 4)
            {
                Length = buffer.ReadInt32();
            }
        }

        internal sealed class Column
        {
            internal int Ordinal;
            internal EvdeFen.Sql.SqlValueType Kind;
            internal object Value;
            internal CultureInfo Culture;
            internal string Label;

            internal Column()
            {
            }
        }
    }
}
