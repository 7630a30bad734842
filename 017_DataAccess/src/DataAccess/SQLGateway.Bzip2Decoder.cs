/*
 * Decompresses LZW data in the compress format with magic 0x1F9D. After checking the magic bytes
 * and a flag byte, it reads codes through a BitReader, expands them with a growing dictionary and
 * writes each expanded string to output. Codes start at 9 bits and widen up to the flag's limit as
 * the dictionary fills, and in block mode code 256 resets the dictionary. Each string is reported
 * as progress, and decoding ends when the input is exhausted with fewer bits left than one code.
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
	internal sealed class Bzip2Decoder
	{
		public static void Decode(ByteStream input, ByteStream output, nsoftware.core.IBaseEvents events, long totalLength)
		{
			long bytesRead = 1;
			int value = input.ReadByte();
			if (value < 0) throw new AppException(102, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 6, 675195028));
			bytesRead++;
			int magic = (value & 0xFF) << 8;
			value = input.ReadByte();
			if (value < 0) throw new AppException(102, nsoftware.IPWorks.ECertMgr.Ⴍ(7, 1, 675195027));
			magic += value & 0xFF;
			if (magic != 0x1F9D) throw new AppException(102, ResponseParser.DecodeStringFromTable(3, 851911378, 'º'));
			bytesRead++;
			int flags = input.ReadByte();
			if (flags < 0) throw new AppException(102, DaemonDataSourceFactory.ResolveName('?', 0, 1485146840, typeof(DaysOffsetRange)));
			// The high flag bit selects block mode, which reserves 256 as the clear code so that
			// new entries start at 257. The low five bits give the largest code width.
			bool blockMode = (flags & 0x80) > 0;
			int maxBits = flags & 0x1F;
			// Widths above 16 are rejected, which caps the dictionary at 65,536 slots and keeps
			// each code within the 17 bits ReadBits can extract.
			if (maxBits > 16) throw new AppException(102, SqlExpression2.JoinStrings<object, object, object>(MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u009D', 279021317), maxBits, StringResolver.DecodeString(11L, null, 994102825, 3), 206, 217));
			if ((flags & 0x20) > 0) throw new AppException(102, nsoftware.IPWorks.ECertMgr.Ⴍ(9, 1, 675195061));
			if ((flags & 0x40) > 0) throw new AppException(102, nsoftware.IPWorks.ECertMgr.Ⴍ(12, 3, 675195048));
			int bitCount = 9;
			int maxCode = 511;
			bool moreInput = true;
			byte[] previous = null;
			byte[][] table = new byte[1 << maxBits][];
			int nextCode = blockMode ? 257 : 256;
			BitReader reader = new BitReader();
			while (true)
			{
				// Once the next free code no longer fits, the reader skips to the end of the
				// current group of bitCount bytes before widening, for example from 9 to 10 bits
				// with maxCode going from 511 to 1023.
				if (nextCode > maxCode && bitCount < maxBits)
				{
					reader.AlignToBytes(bitCount);
					reader.AlignBits();
					bitCount++;
					maxCode = (1 + maxCode) * 2 - 1;
				}
				// A read that returns zero or less clears moreInput, and after that no further
				// reads are tried.
				if (moreInput && reader.HasBits(bitCount))
				{
					int count = reader.FillBuffer(input);
					bytesRead += count > 0 ? count : 0;
					moreInput = count > 0;
				}
				if (!moreInput && reader.RemainingBits() < bitCount) return;
				int code = reader.ReadBits(bitCount);
				// A clear code empties the dictionary and returns to 9-bit codes after the same
				// group alignment that widening uses.
				if (blockMode && code == 256)
				{
					reader.AlignToBytes(bitCount);
					reader.AlignBits();
					table = new byte[1 << maxBits][];
					nextCode = 257;
					bitCount = 9;
					maxCode = 511;
					previous = null;
					continue;
				}
				byte[] entry;
				if (code > 255 && table[code] != null && table[code].Length > 0)
				{
					entry = table[code];
				}
				else if (previous == null || code <= 255)
				{
					entry = new byte[] { (byte)code };
				}
				else
				{
					// A code that is not yet in the dictionary can only be the one about to be
					// added, so its string is the previous string plus that string's first byte.
					entry = Append(previous, previous[0]);
				}
				if (events != null)
				{
					int percent = 0;
					if (totalLength != 0) percent = (int)(100L * bytesRead / totalLength);
					events.FireProgress(entry, ResponseParser.DecodeStringAlternate(8, 333513050, '.'), bytesRead, percent);
				}
				if (output != null) output.Write(entry);
				// Every step after the first adds the previous string plus the first byte of the
				// current one. Once the table is full, no more entries are added.
				if (previous != null && nextCode < table.Length)
				{
					table[nextCode++] = Append(previous, entry[0]);
				}
				previous = entry;
			}
		}
		private static byte[] Append(byte[] data, byte value)
		{
			byte[] result = new byte[data.Length + 1];
			for (int index = 0; index < data.Length; ++index)
			{
				result[index] = data[index];
			}
			result[data.Length] = value;
			return result;
		}
	}
}
