/*
 * Buffers input bytes in a 64 KB array and hands out little-endian bit fields of variable width.
 * BytePosition counts the valid bytes in Data and BitPosition counts the bits already consumed
 * from Data[0]. FillBuffer first calls AlignBits to drop fully consumed bytes, then appends new
 * input after the remaining ones.
 */
using System.Security.Cryptography;
using Microsoft.VisualBasic;
using System.Media;
using System.Windows.Forms;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Management;
using System.Security.Principal;
using nsoftware.IPWorksSSH;
namespace DataAccess
{
	internal sealed class BitReader
	{
		internal byte[] Data = new byte[65536];
		internal int BitPosition = 0;
		internal int BytePosition = 0;
		public BitReader()
		{
		}
		public void AlignBits()
		{
			int shift = BitPosition / 8;
			BytePosition -= shift;
			TimeHelper.CopyBlock(Data, shift, Data, 0, BytePosition);
			BitPosition %= 8;
		}
		public bool HasBits(int size)
		{
			// Example: with 10 bytes buffered and size 9, limit is (10 - 1) << 3 = 72, so the
			// result is true once 72 or more bits are used.
			int limit = BytePosition - (BytePosition % size) << 3;
			return (BitPosition >= limit);
		}
		public int FillBuffer(ByteStream input)
		{
			AlignBits();
			int count = input.Read(Data, BytePosition, Data.Length - BytePosition - 1);
			if (count > 0)
			{
				BytePosition += count;
				return count;
			}
			else return count;
		}
		public int RemainingBits()
		{
			int length = BytePosition - BitPosition / 8;
			int result = length * 8 - BitPosition % 8;
			return result;
		}
		public int ReadBits(int count)
		{
			int position = BitPosition / 8;
			// Three bytes are combined so that a field of up to 17 bits can start at any bit
			// offset. For example, BitPosition 3 with count 9 yields bits 3 to 11.
			int value = (Data[position] & 0xFF | (Data[position + 1] & 0xFF) << 8 | (Data[position + 2] & 0xFF) << 16) >> BitPosition % 8 & ~(-1 << count);
			BitPosition += count;
			return value;
		}
		public void AlignToBytes(int size)
		{
			int bits = size * 8;
			// Rounds BitPosition up to the next multiple of size*8 bits, so with size 9 a position
			// of 10 becomes 72 while 0 and 72 stay the same.
			BitPosition = BitPosition - 1 + bits - (BitPosition - 1 + bits) % bits;
		}
	}
}
