/*
 * Decodes a stream framed as hexadecimal length lines, each followed by that many data bytes and
 * two more bytes, and returns the data bytes one at a time. ReadNext alternates between reading a
 * length line and serving chunk bytes. It prefetches up to 65536 bytes of each chunk into a buffer
 * and reads the rest straight from the inner stream. A length of zero or less, or the end of
 * input, sets a flag that makes every later call return -1.
 */
namespace DataAccess
{
	internal sealed class LineDecodingStream : ByteStream
	{
		private int phase;

		private ByteStream inner;

		private long chunkLength;

		private long chunkPosition;

		private byte[] chunkBuffer;

		private FormatterStateHolder.ConnectionStateFlags stateFlags;

		public LineDecodingStream(ByteStream source)
		{
			stateFlags = new FormatterStateHolder.ConnectionStateFlags();
			phase = 0;
			inner = null;
			chunkLength = 0L;
			chunkPosition = 0L;
			stateFlags.flag = false;
			chunkBuffer = null;
			inner = source;
		}

		private int ReadCurrentByte()
		{
			// Once the buffer is used up it is dropped, so the rest of a chunk longer than 65536
			// bytes, or of one cut short by a partial Read, comes from the inner stream. For
			// example, a 0x20000-byte chunk serves 65536 buffered bytes, then 65536 direct reads.
			if (chunkBuffer == null || chunkPosition >= chunkBuffer.Length)
			{
				chunkBuffer = null;
				return inner.ReadByte();
			}
			return chunkBuffer[(int)chunkPosition] & 0xFF;
		}

		public int ReadNext()
		{
			if (stateFlags.flag)
			{
				return -1;
			}
			while (true)
			{
				switch (phase)
				{
				case 0:
					{
						string line = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0096') as string;
						while (true)
						{
							int ch = ReadCurrentByte();
							if (ch == -1)
							{
								stateFlags.flag = true;
								return -1;
							}
							// A CR is dropped and the byte after it is used, so both CRLF and a
							// bare LF end the line.
							if (ch == 13)
							{
								ch = ReadCurrentByte();
							}
							if (ch == 10)
							{
								break;
							}
							line += (char)ch;
						}
						chunkLength = StringDecoder.ParseHexLong(line);
						if (chunkLength <= 0L)
						{
							stateFlags.flag = true;
							chunkBuffer = null;
							return -1;
						}
						chunkPosition = 0L;
						const int bufferLimit = 65536;
						chunkBuffer = new byte[(int)System.Math.Min(chunkLength, (long)bufferLimit)];
						int count = inner.Read(chunkBuffer);
						if (count > 0)
						{
							if (count != chunkBuffer.Length)
							{
								chunkBuffer = StringDecoder.SliceBytes(chunkBuffer, 0, count);
							}
						}
						else
						{
							chunkBuffer = null;
						}
						phase = 1;
						break;
					}
				case 1:
					if (chunkPosition < chunkLength)
					{
						int value = ReadCurrentByte();
						if (value >= 0)
						{
							chunkPosition++;
						}
						else
						{
							stateFlags.flag = true;
						}
						return value;
					}
					// Skips the two bytes after the chunk data so the next read starts at the next
					// length line.
					chunkBuffer = null;
					ReadCurrentByte();
					ReadCurrentByte();
					phase = 0;
					break;
				default:
					return -1;
				}
			}
		}

		public override int Read(byte[] target)
		{
			int count = 0;
			while (count < target.Length)
			{
				int value = ReadNext();
				if (value < 0)
				{
					// A count below target.Length means the decoded stream has ended.
					return count;
				}
				target[count] = (byte)(255 & value);
				count++;
			}
			return target.Length;
		}

		static LineDecodingStream()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static bool TryMatch<T0, T1>(T0 a, T1 b, int key1, int key2) where T0 : class where T1 : class
		{
			return string.Equals((string)(object)a, (string)(object)b);
		}

		internal static System.Type ResolveType<T0, T1>(T1 assembly, T0 typeName, int key1, char key2) where T0 : class where T1 : System.Reflection.Assembly
		{
			return assembly.GetType((string)(object)typeName);
		}
	}
}
