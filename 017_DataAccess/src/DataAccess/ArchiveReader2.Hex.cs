/*
 * Converts between raw bytes and two-character hex text for the reader's Source and Target
 * streams, and calls ReleaseBuffer after each successful read. DecodeHexStream copies bytes
 * through, turning each '=' followed by two hex digits into one byte. CopyBlocks and the static
 * EncodeHex family turn bytes into hex text, choosing the digit table by IsEncrypted.
 * TransformStream and DecodeHexChars turn hex text back into bytes. ComputeFileHash writes a
 * digest of Source, either raw or as hex text.
 */
namespace DataAccess
{
	using System;
	using System.IO;
	using System.Security.Cryptography;

	internal sealed partial class ArchiveReader2 : ConnectionHandler2
	{
		internal void DecodeHexStream(bool lenient)
		{
			// Holds the two bytes after an '=' escape, or the two bytes after a second '='.
			byte[] array = new byte[2];
			int j;
			while ((j = Source.ReadByte()) != -1)
			{
				this.ReleaseBuffer();
				// 61 is ASCII '='; any other byte is copied to Target unchanged.
				if (j != 61)
				{
					this.Target.WriteByte(j);
					continue;
				}
				int i = Source.ReadByte();
				// An '=' at the very end of Source is dropped and decoding stops.
				if (i == -1)
				{
					return;
				}
				this.ReleaseBuffer();
				// "==" must be followed by CR LF and then one more byte; that byte then goes on as
				// the first character of an ordinary escape.
				if (i == 61)
				{
					int count = Source.Read(array);
					this.ReleaseBuffer();
					try
					{
						if (count != 2)
						{
							throw new AppException(1, MelmeTro.Formatters.toitalic.Ⴃ(991541603, '¡', 2));
						}
						if (array[0] != 13 || array[1] != 10)
						{
							throw new AppException(1, MelmeTro.Formatters.toitalic.Ⴃ(991541604, 'C', 5));
						}
						if ((i = Source.ReadByte()) == -1)
						{
							throw new AppException(1, MelmeTro.Formatters.toitalic.Ⴃ(991541604, '\u008C', 5));
						}
						this.ReleaseBuffer();
					}
					catch (AppException ex)
					{
						// In lenient mode, only code-1 errors are recovered: the bytes read are
						// written out as they came and decoding goes on.
						if (!lenient || ex.GetCode() != 1)
						{
							throw;
						}
						this.Target.WriteByte(j);
						this.Target.WriteByte(i);
						this.Target.Write(array, 0, count);
						continue;
					}
				}
				array[0] = (byte)i;
				if ((i = Source.ReadByte()) == -1)
				{
					throw new AppException(1, MelmeTro.Formatters.toitalic.Ⴃ(991541602, '&', 3));
				}
				array[1] = (byte)i;
				this.ReleaseBuffer();
				// "=" followed by CR LF is a line break that is removed from the output.
				if (array[0] == 13 && array[1] == 10)
				{
					continue;
				}
				bool valid = ((array[0] >= 48 && array[0] <= 57) || (array[0] >= 65 && array[0] <= 70) || (array[0] >= 97 && array[0] <= 102))
					&& ((array[1] >= 48 && array[1] <= 57) || (array[1] >= 65 && array[1] <= 70) || (array[1] >= 97 && array[1] <= 102));
				if (valid)
				{
					// Maps a digit to its value: 'a'-'f' minus 87, 'A'-'F' minus 55, '0'-'9' minus
					// 48. For example, "3F" gives 3 << 4 = 48, then 48 | 15 = 63.
					int num = (byte)(array[0] - (array[0] > 96 ? 87 : array[0] > 64 ? 55 : 48) << 4 & 240);
					num |= (byte)(array[1] - (array[1] > 96 ? 87 : array[1] > 64 ? 55 : 48) & 15);
					this.Target.WriteByte(num);
				}
				else if (!lenient)
				{
					throw new AppException(1, MelmeTro.Formatters.toitalic.Ⴃ(991541602, '^', 3));
				}
				else
				{
					// An invalid pair in lenient mode is written out after a fixed prefix rather
					// than decoded.
					this.Target.Write(StringDecoder.EncodeDefault(ResponseParser.DecodeStringAlternate(1, 333513746, 'p')));
					this.Target.Write(array);
				}
			}
		}

		internal void ComputeFileHash(string algorithm)
		{
			try
			{
				object hash = CryptoHelpers.CreateHash(algorithm);
				byte[] array = (byte[])ColumnRewriter.HashStream<HashAlgorithm, Stream>((HashAlgorithm)hash, this.Source.BaseStream, 810, 787);
				// When isLocked is set, the digest is written as hex text whose digit table
				// depends on IsEncrypted; otherwise the raw digest bytes are written.
				if (this.isLocked)
				{
					this.Target.Write(DecodeHex(array, base.IsEncrypted));
				}
				else
				{
					this.Target.Write(array);
				}
			}
			catch (Exception ex)
			{
				throw new AppException(ex);
			}
		}

		public void SetFinalBlock(bool value)
		{
			base.IsEncrypted = value;
		}

		private void CopyBlocks()
		{
			try
			{
				byte[] array = new byte[4096];
				// Each input byte becomes two output bytes, so the output buffer is twice the size
				// of the input buffer.
				byte[] array2 = new byte[array.Length * 2];
				int num = 0;
				while ((num = Source.Read(array, 0, array.Length)) > 0)
				{
					this.ReleaseBuffer();
					num = EncodeHex(array, 0, array2, 0, num, base.IsEncrypted);
					this.Target.Write(array2, 0, num);
				}
			}
			catch (Exception ex)
			{
				throw new AppException(ex);
			}
		}

		public static byte[] DecodeHex(byte[] data, bool upperCase)
		{
			return (byte[])DecodeHexRange(data, 0, data.Length, upperCase);
		}

		public static byte[] DecodeHexRange(byte[] data, int offset, int count, bool upperCase)
		{
			byte[] result;
			// Clamps count so the read stays inside data; the result is twice the clamped count in
			// length.
			if (offset + count > data.Length)
			{
				count = data.Length - offset;
			}
			byte[] array = new byte[count * 2];
			EncodeHex(data, offset, array, 0, count, upperCase);
			result = array;
			return (byte[])result;
		}

		public static int EncodeHex(byte[] source, int sourceOffset, byte[] destination, int destinationOffset, int count, bool upperCase)
		{
			// Count is clamped first to the source length and then to half the free destination
			// space, so the loop never goes out of bounds.
			if (sourceOffset + count > source.Length)
			{
				count = source.Length - sourceOffset;
			}
			if (destinationOffset + count * 2 > destination.Length)
			{
				count = (destination.Length - destinationOffset) / 2;
			}
			char[] array = upperCase ? HexDigits : charTableC;
			int num = sourceOffset + count;
			while (sourceOffset < num)
			{
				byte b2 = source[sourceOffset];
				// For 0xAB, the table is indexed at 10 and then at 11.
				destination[destinationOffset++] = (byte)array[b2 >> 4 & 15];
				destination[destinationOffset++] = (byte)array[b2 & 15];
				sourceOffset++;
			}
			// Returns the number of bytes written, which is twice the clamped count.
			return count * 2;
		}

		private void RunTransfer()
		{
			TransformStream(Source, Target, this);
		}

		public static byte[] TransformBytes(byte[] data, int offset, int count)
		{
			MemoryBuffer output = new MemoryBuffer();
			// Wraps the given range so the shared stream decoder can run without a reader; null is
			// passed, so ReleaseBuffer is skipped.
			ByteStream input = new MemoryWrapper(data, offset, count);
			object result;
			try
			{
				TransformStream(input, output, null);
				result = output.ToArray();
			}
			finally
			{
				try
				{
					output.CloseStream();
				}
				catch (IOException)
				{
				}
			}
			return (byte[])result;
		}

		public static void TransformStream(ByteStream input, ByteStream output, ArchiveReader2 reader)
		{
			try
			{
				int num = 0;
				byte[] array = new byte[4096];
				// Two hex characters give one byte, so half the input size is enough.
				byte[] array2 = new byte[array.Length / 2];
				while ((num = input.Read(array)) > 0)
				{
					// Each chunk read must hold whole pairs of digits; an odd count is rejected.
					if (num % 2 != 0)
					{
						throw new AppException(1, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 2, 675263058));
					}
					if (reader != null)
					{
						reader.ReleaseBuffer();
					}
					int length = DecodeHexChars(array, 0, array2, 0, num);
					output.Write(array2, 0, length);
				}
			}
			catch (Exception ex)
			{
				throw new AppException(ex);
			}
		}

		/// <summary>
		/// Does no checking of the digits and reads source two positions at a time, so count must
		/// be even and every byte must be a valid hex digit.
		/// </summary>
		private static int DecodeHexChars(byte[] source, int sourceOffset, byte[] destination, int destinationOffset, int count)
		{
			int written = 0;
			int value = 0;
			int position = 0;
			while (position < count)
			{
				value = source[sourceOffset + position];
				destination[destinationOffset + written] = (byte)(value - (value > 96 ? 87 : value > 64 ? 55 : 48) << 4 & 240);
				value = source[sourceOffset + position + 1];
				destination[destinationOffset + written] |= (byte)(value - (value > 96 ? 87 : value > 64 ? 55 : 48) & 15);
				position += 2;
				written++;
			}
			return written;
		}

		public static byte ReadHexByte(byte[] data, int offset)
		{
			byte[] array = new byte[1];
			// Decodes exactly the two characters starting at offset.
			DecodeHexChars(data, offset, array, 0, 2);
			return array[0];
		}
	}
}
