/*
 * Reads and writes the fields of one cell in a PageBuffer2: a short at the cell index, a second
 * short in the next slot, and a 32-bit cursor key two slots on, where 0 stands for no cursor.
 */
namespace DataAccess
{
	internal sealed class CellRef
	{
		private PageBuffer2 buffer;
		internal int cellIndex;

		public CellRef(PageBuffer2 _buffer, int _cellIndex)
		{
			buffer = _buffer;
			cellIndex = _cellIndex;
		}

		public CellRef Clone()
		{
			return new CellRef(buffer, cellIndex);
		}

		public short ReadShort()
		{
			return (short) buffer.ReadChar(cellIndex);
		}

		public void WriteChar(short value)
		{
			buffer.WriteChar(cellIndex, (char) value);
		}

		public short ReadNextShort()
		{
			return (short) buffer.ReadChar(cellIndex + 1);
		}

		public void WriteShortTail(short value)
		{
			buffer.WriteChar(cellIndex + 1, (char) value);
		}

		/// <summary>
		/// The sum is cast back to short, so it wraps on overflow.
		/// </summary>
		public void AddShort(short delta)
		{
			WriteShortTail((short) (ReadNextShort() + delta));
		}

		public CursorKey ReadCursor()
		{
			int key = (int) buffer.ReadUInt32(cellIndex + 2);
			if(key == 0)
			{
				return null;
			}
			else
			{
				return new CursorKey(buffer, key);
			}
		}

		public void WriteCursorRef(CursorKey key)
		{
			buffer.WriteUInt32(cellIndex + 2, (long) (key == null ? 0 : key.GetKey()));
		}

		/// <summary>
		/// The PageRecord shares this cell's buffer and index.
		/// </summary>
		public PageRecord ToNodeRef()
		{
			return new PageRecord(buffer, cellIndex);
		}
	}
}
