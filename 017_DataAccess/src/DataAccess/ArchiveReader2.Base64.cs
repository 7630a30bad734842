/*
 * Converts bytes between binary and Base64 text, reading from Source and writing to Target. The
 * encode entry points choose padding, URL-safe symbols and CRLF wrapping, then call EncodeBlocks.
 * EncodeBlocks turns each read of up to 3 bytes into alphabet indexes, and ToBase64Char maps those
 * indexes to characters. The decode entry points call DecodeBlocks, which collects four 6-bit
 * values per group from 64 KB reads and writes one to three bytes. When the instance's own Source
 * and Target are in use, ReleaseBuffer runs after every read.
 */
namespace DataAccess
{
	internal sealed partial class ArchiveReader2 : ConnectionHandler2
	{
		/// <summary>
		/// ShouldLog doubles as the line-wrapping switch that both encode entry points pass to
		/// EncodeBlocks.
		/// </summary>
		public bool GetFinalFlag()
		{
			return base.ShouldLog;
		}

		public void SetFinalFlag(bool value)
		{
			base.ShouldLog = value;
		}

		internal void CompleteEncoding()
		{
			// Uses the URL-safe symbols with no '=' padding, and never wraps lines, because
			// wrapping requires urlSafe to be false.
			EncodeBlocks(Source, Target, base.ShouldLog, false, true);
		}

		internal void EncodeChunk()
		{
			// Uses the standard alphabet with '=' padding, and wraps lines when the flag is set.
			EncodeBlocks(Source, Target, base.ShouldLog, true, false);
		}

		private void EncodeBlocks(ByteStream source, ByteStream target, bool wrapLines, bool pad, bool urlSafe)
		{
			byte[] block = new byte[3];
			int column = 0;

			while (true)
			{
				// A read returning -1 ends encoding; a final short read of 1 or 2 bytes yields 2
				// or 3 characters.
				int count = source.Read(block);
				if (source == Source && target == Target)
				{
					ReleaseBuffer();
				}
				switch (count)
				{
					case -1:
						return;
					case 0:
						break;
					case 1:
						target.Write(ToBase64Char((block[0] >> 2) & 0x3f, urlSafe));
						target.Write(ToBase64Char(((block[0] << 4) & 0x30), urlSafe));
						if (pad && !urlSafe)
						{
							target.Write('=');
							target.Write('=');
						}
						break;
					case 2:
						target.Write(ToBase64Char((block[0] >> 2) & 0x3f, urlSafe));
						target.Write(ToBase64Char(((block[0] << 4 & 0x30) + (block[1] >> 4 & 0xf)), urlSafe));
						target.Write(ToBase64Char((block[1] << 2 & 0x3c), urlSafe));
						if (pad && !urlSafe)
						{
							target.Write('=');
						}
						break;
					case 3:
						// Example: bytes 0x4D 0x61 0x6E give indexes 19, 22, 5 and 46.
						target.Write(ToBase64Char((block[0] >> 2) & 0x3f, urlSafe));
						target.Write(ToBase64Char((block[0] << 4 & 0x30) + (block[1] >> 4 & 0xf), urlSafe));
						target.Write(ToBase64Char((block[1] << 2 & 0x3c) + (block[2] >> 6 & 0x3), urlSafe));
						target.Write(ToBase64Char(block[2] & 0x3f, urlSafe));
						break;
					default:
						break;
				}
				if (wrapLines && !urlSafe)
				{
					// Because column grows by 4 per read and is compared with ==, a line break is
					// written only when settings.Depth is a multiple of 4.
					column += 4;
					if (column == settings.Depth)
					{
						target.Write(DataChannelBase.CrBytes);
						target.Write(DataChannelBase.LfBytes);
						column = 0;
					}
				}
			}
		}

		private static char ToBase64Char(int value, bool urlSafe)
		{
			char result = '\u0000';
			// Only indexes 62 and 63 differ between the standard and URL-safe alphabets.
			switch (value)
			{
				case 62:
					result = (urlSafe ? '-' : alphabet[value]);
					break;
				case 63:
					result = (urlSafe ? '_' : alphabet[value]);
					break;
				default:
					result = alphabet[value];
					break;
			}
			return result;
		}

		internal void DecodeFinal()
		{
			// This mode accepts a trailing unpadded group and the '-' and '_' symbols.
			DecodeBlocks(Source, Target, true);
		}

		internal void DecodeChunk()
		{
			DecodeBlocks(Source, Target, false);
		}

		private void DecodeBlocks(ByteStream source, ByteStream target, bool allowUnpadded)
		{
			// The value 99 marks a sextet position that received no input.
			sbyte[] quad = new sbyte[4];
			byte[] readBuffer = new byte[65536];
			int position = 0;
			int count = 0;
			int j, byteCount;
			int current;
			while (true)
			{
				for (j = 0; j < 4; )
				{
					if (position >= count)
					{
						position = 0;
						count = source.Read(readBuffer);
						if (source == Source && target == Target)
						{
							ReleaseBuffer();
						}
						if (count <= 0)
						{
							// Without allowUnpadded, a trailing incomplete group is dropped rather
							// than written.
							if (!allowUnpadded || j <= 0)
								return;
							while (j < 4)
							{
								quad[j++] = 99;
							}
							break;
						}
					}
					current = readBuffer[position++];
					// A byte outside decodeTable's range, or one the table maps to a negative
					// value, is accepted only as '-' (62) or '_' (63) under allowUnpadded, or
					// skipped as CR, LF, space or tab when GetIsDisposed returns true; any other
					// such byte throws AppException 26.
					if (current >= signLimit || decodeTable[current] < 0)
					{
						if (allowUnpadded && current == 45)
						{
							quad[j++] = 62;
						}
						else if (allowUnpadded && current == 95)
						{
							quad[j++] = 63;
						}
						else if (GetIsDisposed() && (current == 13 || current == 10 || current == 32 || current == 9))
						{
							continue;
						}
						else
						{
							throw new AppException(26, "Byte Array Property Failed To Decode");
						}
					}
					else
					{
						quad[j++] = decodeTable[current];
					}
				}
				// The first sentinel position sets the output size, so two real sextets give one
				// byte and three give two.
				if (quad[3] != 99)
				{
					byteCount = 3;
				}
				else if (quad[2] != 99)
				{
					byteCount = 2;
				}
				else
				{
					byteCount = 1;
				}
				switch (byteCount)
				{
					case 1:
						target.WriteByte(((quad[0] << 2) | (quad[1] >> 4)) & 0xFF);
						break;
					case 2:
						target.WriteByte(((quad[0] << 2) | (quad[1] >> 4)) & 0xFF);
						target.WriteByte(((quad[1] << 4) | (quad[2] >> 2)) & 0xFF);
						break;
					case 3:
						// Example: sextets 19, 22, 5 and 46 give 0x4D, 0x61 and 0x6E; the & 0xFF
						// mask drops bits shifted above the low byte.
						target.WriteByte(((quad[0] << 2) | (quad[1] >> 4)) & 0xFF);
						target.WriteByte(((quad[1] << 4) | (quad[2] >> 2)) & 0xFF);
						target.WriteByte(((quad[2] << 6) | (byte)quad[3]) & 0xFF);
						break;
				}
				// A negative count ends decoding after the padded final group has been written.
				if (count < 0)
				{
					return;
				}
			}
		}
	}
}
