/*
 * Decodes Base64 text, given as bytes, into raw bytes, and keeps an unfinished group of four
 * characters between calls. A static table maps each character to its 6-bit value, to -1 for
 * characters that are skipped, or to 99 for padding. Decode fills groups from the table and writes
 * one to three bytes per group.
 */
namespace DataAccess
{
	internal sealed class Base64Decoder2
	{
		/// <summary>
		/// 99 lies outside the 0–63 range of real digits, so it cannot be mistaken for data.
		/// </summary>
		private const sbyte PaddingValue = 99;

		private static sbyte[] decodeTable;

		private static int decodeTableLength;

		private sbyte[] quad = new sbyte[4];

		private int quadCount = 0;

		static Base64Decoder2()
		{
			QueryNormalizer2.RegisterResourceResolver();
			decodeTable = new sbyte[128];
			decodeTableLength = decodeTable.Length;
			// Each of these slots starts at -1, so Decode skips characters such as whitespace or
			// line breaks.
			for (int index = 0; index <= 'z'; index++)
			{
				decodeTable[index] = -1;
			}
			decodeTable['+'] = 62;
			decodeTable['/'] = 63;
			for (int index = 0; index < 10; index++)
			{
				decodeTable['0' + index] = (sbyte)(52 + index);
			}
			decodeTable['='] = PaddingValue;
			for (int index = 0; index < 26; index++)
			{
				decodeTable['A' + index] = (sbyte)index;
				decodeTable['a' + index] = (sbyte)(26 + index);
			}
		}

		public byte[] Decode(byte[] data, int offset, int length)
		{
			int end = length + offset;
			ByteBuffer7 buffer = new ByteBuffer7();
			int position = offset;
			while (position < end)
			{
				// Characters are collected until four are held; a shorter group stays in quad and
				// quadCount, so the next call continues it.
				while (quadCount < 4)
				{
					if (position >= end)
					{
						return buffer.ToArray();
					}
					// Bytes of 128 or more, and characters mapped below zero, are dropped without
					// raising quadCount.
					if (data[position] < decodeTableLength && decodeTable[data[position]] >= 0)
					{
						quad[quadCount++] = decodeTable[data[position]];
					}
					position++;
				}

				int byteCount;
				// Padding in the last slot gives two bytes, and padding in the last two slots
				// gives one. For example, "TQ==" gives 19<<2 | 16>>4 = 77, which is 'M'.
				if (quad[3] == PaddingValue)
				{
					byteCount = quad[2] == PaddingValue ? 1 : 2;
				}
				else
				{
					byteCount = 3;
				}

				switch (byteCount)
				{
				case 1:
					buffer.WriteByte((byte)((quad[0] << 2 | quad[1] >> 4) & 255));
					break;
				case 2:
					buffer.WriteByte((byte)((quad[0] << 2 | quad[1] >> 4) & 255));
					buffer.WriteByte((byte)((quad[1] << 4 | quad[2] >> 2) & 255));
					break;
				case 3:
					// The four 6-bit values make 24 bits, which are split into three bytes. For
					// example, "TWFu" gives "Man".
					buffer.WriteByte((byte)((quad[0] << 2 | quad[1] >> 4) & 255));
					buffer.WriteByte((byte)((quad[1] << 4 | quad[2] >> 2) & 255));
					buffer.WriteByte((byte)((quad[2] << 6 | (byte)quad[3]) & 255));
					break;
				}
				// The group is reset so that the next four characters start a fresh group.
				quadCount = 0;
			}
			return buffer.ToArray();
		}
	}
}
