/*
 * Stores little-endian integers as one byte value per char, addressed by absolute offsets from
 * which BaseOffset is subtracted before indexing. The array holds size units plus two 12-unit
 * records, and NewFrame and NewRef point at those two records, found from the size kept in
 * state.Value.
 */
namespace DataAccess
{
	internal sealed class PageBuffer2
	{
		public PageBuffer2(int size)
		{
			this.data = new char[size + 12 + 12];
			this.state.Value = size;
		}
		public Frame NewFrame()
		{
			return new Frame(this, this.state.Value + PageBuffer2.BaseOffset) as Frame;
		}
		public CursorKey NewRef()
		{
			return new CursorKey(this, this.state.Value + PageBuffer2.BaseOffset + 12) as CursorKey;
		}
		public char[] ReadChars(int offset, int count)
		{
			char[] array = new char[count];
			for (int i = 0; i < count; i++)
			{
				// Offsets below BaseOffset or past BaseOffset plus the array length throw
				// IndexOutOfRangeException.
				array[i] = this.data[offset + i - PageBuffer2.BaseOffset];
			}
			return (char[])array;
		}
		public void WriteChars(int offset, char[] chars)
		{
			for (int i = 0; i < chars.Length; i++)
			{
				this.data[offset + i - PageBuffer2.BaseOffset] = chars[i];
			}
		}
		public char ReadChar(int offset)
		{
			return this.data[offset - PageBuffer2.BaseOffset];
		}
		public void WriteChar(int offset, char value)
		{
			this.data[offset - PageBuffer2.BaseOffset] = value;
		}
		public long ReadUInt32(int offset)
		{
			char c = this.ReadChar(offset);
			char c2 = this.ReadChar(offset + 1);
			char c3 = this.ReadChar(offset + 2);
			char c4 = this.ReadChar(offset + 3);
			// Bytes are read lowest first: chars 0x01, 0x02, 0, 0 give 0x0201 = 513, and the mask
			// keeps the result within 0 to 4294967295.
			return 4294967295L & (((int)c4 << 24) + ((int)c3 << 16) + ((int)c2 << 8) + (int)c);
		}
		/// <summary>
		/// Writes the low byte first, so ReadUInt32 at the same offset returns the low 32 bits of
		/// the value.
		/// </summary>
		public void WriteUInt32(int offset, long value)
		{
			char a_ = (char)(value >> 24 & 255L);
			char a_2 = (char)(value >> 16 & 255L);
			char a_3 = (char)(value >> 8 & 255L);
			char a_4 = (char)(value & 255L);
			this.WriteChar(offset, a_4);
			this.WriteChar(offset + 1, a_3);
			this.WriteChar(offset + 2, a_2);
			this.WriteChar(offset + 3, a_);
		}
		public int ReadUInt16(int offset)
		{
			char c = this.ReadChar(offset);
			char c2 = this.ReadChar(offset + 1);
			return 65535 & (((int)c2 << 8) + (int)c);
		}
		public void WriteUInt16(int offset, int value)
		{
			char a_ = (char)(value >> 8 & 255);
			char a_2 = (char)(value & 255);
			this.WriteChar(offset, a_2);
			this.WriteChar(offset + 1, a_);
		}
		public static int BaseOffset = 5439552;
		private char[] data;
		private NetworkUtilities.ParseState state;
	}
}
