/*
 * Decodes deflate data with a resumable state machine. SetInput hands bytes to the BitReader2.
 * Inflate drains the sliding window and calls DecodeStep whenever more output is needed.
 * DecodeStep reads block headers, stored blocks and Huffman trees, then passes Huffman blocks to
 * DecodeHuffman. Both methods keep their progress in state and innerState, so when input runs out
 * they return and later resume at the same point.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// Decompresses data in the deflate format (RFC 1951).
	/// </summary>
	internal class DeflateInflateEngine
	{
		protected internal const int StateBlockType = 0;
		/// <summary>
		/// The stored-block path runs through StateStoredLength (length), StateStoredCopy
		/// (complement check) and StateStaticBlock (byte copy).
		/// </summary>
		protected internal const int StateStoredLength = 1;
		protected internal const int StateStoredCopy = 2;
		protected internal const int StateStaticBlock = 3;
		private const int StateDynamicHeader = 6;
		protected internal const int StateDone = 7;
		private const int StateHuffman = 8;

		private const int DecodeLiteral = 10;
		private const int DecodeLengthBits = 11;
		private const int DecodeDistance = 12;
		private const int DecodeDistanceBits = 13;

		/// <summary>
		/// These tables are static, so filling them from any instance changes them for all
		/// instances.
		/// </summary>
		protected internal static int[] LengthBase = new int[29];
		protected internal static int[] LengthExtraBits = new int[29];
		protected internal static int[] DistanceBase = new int[32];
		protected internal static int[] DistanceExtraBits = new int[32];

		protected internal int state;
		internal int innerState;
		internal int lengthExtraBits;
		internal int copyLength;
		internal int copyDistance;
		internal int storedLength;
		protected internal BitReader2 bitReader;
		private bool isLastBlock;
		protected internal SlidingWindow2 window;
		protected internal int totalIn;
		protected internal int totalOut;
		private DynamicHeaderReader2 dynamicHeader;
		private HuffmanTree literalTree;
		private HuffmanTree distanceTree;

		public DeflateInflateEngine()
		{
			InitTables();
			totalIn = 0;
			totalOut = 0;
			bitReader = new BitReader2();
			window = new SlidingWindow2(32768);
			state = StateBlockType;
		}

		protected internal virtual void InitTables()
		{
			int[] lengthBase =
			{
				3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
				35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258
			};
			int[] lengthExtra =
			{
				0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2,
				3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0
			};
			int[] distanceBase =
			{
				1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
				257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577
			};
			int[] distanceExtra =
			{
				0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6,
				7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13
			};
			Array.Copy(lengthBase, LengthBase, lengthBase.Length);
			Array.Copy(lengthExtra, LengthExtraBits, lengthExtra.Length);
			Array.Copy(distanceBase, DistanceBase, distanceBase.Length);
			Array.Copy(distanceExtra, DistanceExtraBits, distanceExtra.Length);
		}

		public bool IsStreamFinished()
		{
			return state == StateDone && window.GetPendingBytes() == 0;
		}

		public int AvailableBytes()
		{
			return window.GetPendingBytes();
		}

		public bool NeedsInput()
		{
			return bitReader.IsAtEnd();
		}

		/// <summary>
		/// Returns false when the bit reader runs out mid-symbol, and true when the window needs
		/// draining or the block ended. It only decodes while at least 258 bytes are free, enough
		/// for the longest base-table match.
		/// </summary>
		private bool DecodeHuffman()
		{
			int symbol;
			int free = window.GetFreeSpace();
			while (free >= 258)
			{
				if (innerState == DecodeLiteral)
				{
					// Symbols 0 to 255 are literals; -1 (no input) and 256 and above fall through
					// to the checks below.
					while (((symbol = literalTree.DecodeSymbol(bitReader)) & ~255) == 0)
					{
						window.WriteByte(symbol);
						if (--free < 258)
						{
							return true;
						}
					}
					if (symbol == -1)
					{
						return false;
					}
					if (symbol == 256)
					{
						state = StateBlockType;
						return true;
					}
					// Length symbols index from 257. Example: symbol 266 gives base 13 with 1
					// extra bit, so length 13 or 14.
					copyLength = LengthBase[symbol - 257];
					lengthExtraBits = LengthExtraBits[symbol - 257];
					innerState = DecodeLengthBits;
				}
				if (innerState == DecodeLengthBits)
				{
					if (lengthExtraBits > 0)
					{
						// The bits are peeked and skipped only once all are present, so returning
						// false leaves the reader ready to retry this step.
						int extra = bitReader.PeekBits(lengthExtraBits);
						if (extra < 0)
						{
							return false;
						}
						copyLength += extra;
						bitReader.SkipBits(lengthExtraBits);
					}
					innerState = DecodeDistance;
				}
				if (innerState == DecodeDistance)
				{
					symbol = distanceTree.DecodeSymbol(bitReader);
					if (symbol == -1)
					{
						return false;
					}
					// Example: distance symbol 4 gives base 5 with 1 extra bit, so distance 5 or
					// 6.
					copyDistance = DistanceBase[symbol];
					lengthExtraBits = DistanceExtraBits[symbol];
					innerState = DecodeDistanceBits;
				}
				if (innerState == DecodeDistanceBits)
				{
					// Waits for the window to drain; innerState stays at DecodeDistanceBits so the
					// match resumes here.
					if (copyLength > free)
					{
						return true;
					}
					if (lengthExtraBits > 0)
					{
						int extra = bitReader.PeekBits(lengthExtraBits);
						if (extra < 0)
						{
							return false;
						}
						copyDistance += extra;
						bitReader.SkipBits(lengthExtraBits);
					}
					window.CopyMatch(copyLength, copyDistance);
					free -= copyLength;
					innerState = DecodeLiteral;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true while progress can continue and false when more input is needed or the
		/// stream is done. The state checks are not chained with else, so one call can run through
		/// several states.
		/// </summary>
		protected internal virtual bool DecodeStep()
		{
			try
			{
				if (state == StateDone)
				{
					return false;
				}
				if (state == StateBlockType)
				{
					// Once the block flagged as last has ended, the stream is complete.
					if (isLastBlock)
					{
						state = StateDone;
						return false;
					}
					int header = bitReader.ReadBits(3);
					if (header == -1)
					{
						return false;
					}
					// Bit 0 is the last-block flag and bits 1 and 2 give the type. Example: header
					// 5 (binary 101) is a last block of type 2, dynamic.
					isLastBlock = (header & 1) == 1;
					switch (header >> 1)
					{
						case 0:
							bitReader.AlignToByte();
							state = StateStoredLength;
							break;
						case 1:
							literalTree = HuffmanTree.CreateFixedLiteralTree();
							distanceTree = HuffmanTree.CreateFixedDistanceTree();
							innerState = DecodeLiteral;
							state = StateHuffman;
							break;
						case 2:
							state = StateDynamicHeader;
							dynamicHeader = new DynamicHeaderReader2();
							break;
						default:
							throw new MailException(101, "Unknown block type.");
					}
					return true;
				}
				if (state == StateStoredLength)
				{
					storedLength = bitReader.ReadBits(16);
					if (storedLength == -1)
					{
						return false;
					}
					state = StateStoredCopy;
				}
				if (state == StateStoredCopy)
				{
					int complement = bitReader.ReadBits(16);
					if (complement == -1)
					{
						return false;
					}
					// Example: a length of 5 needs the complement 65530.
					if (complement != (storedLength ^ 65535))
					{
						throw new MailException(101, "Bad length.");
					}
					state = StateStaticBlock;
				}
				if (state == StateStaticBlock)
				{
					int copied = window.FillFrom(bitReader, storedLength);
					storedLength -= copied;
					if (storedLength == 0)
					{
						state = StateBlockType;
						return true;
					}
					// A partial copy continues only while input remains.
					return !bitReader.IsAtEnd();
				}
				if (state == StateDynamicHeader)
				{
					if (!dynamicHeader.ReadHeader(bitReader))
					{
						return false;
					}
					literalTree = dynamicHeader.GetLiteralTree();
					distanceTree = dynamicHeader.GetDistanceTree();
					state = StateHuffman;
					innerState = DecodeLiteral;
				}
				if (state == StateHuffman)
				{
					return DecodeHuffman();
				}
				throw new MailException(199, "End of case statement!");
			}
			catch (Exception)
			{
				// This also catches the MailExceptions thrown above, so every failure reaches the
				// caller as code 101 with this message.
				throw new MailException(101, "Error decoding compressed data.");
			}
		}

		public void SetInput(byte[] input)
		{
			SetInputRange(input, 0, input.Length);
		}

		public void SetInputRange(byte[] input, int offset, int count)
		{
			bitReader.SetInput(input, offset, count);
			// totalIn counts bytes handed in, not bytes consumed.
			totalIn += count;
		}

		/// <summary>
		/// Fills buffer with up to count bytes and may return fewer once decoding stalls or the
		/// stream ends.
		/// </summary>
		public int Inflate(byte[] buffer, int offset, int count)
		{
			if (count <= 0)
			{
				throw new MailException(199, "Can't inflate <= 0 bytes of input!");
			}
			int total = 0;
			do
			{
				int read = window.ReadOut(buffer, offset, count);
				offset += read;
				total += read;
				totalOut += read;
				count -= read;
				if (count == 0)
				{
					// With the request met and the window empty, runs one more step, which can
					// advance state (for example to StateDone) before the next call.
					if (window.GetPendingBytes() <= 0)
					{
						DecodeStep();
					}
					return total;
				}
			}
			while (DecodeStep() || window.GetPendingBytes() > 0);
			return total;
		}

		public int GetAvailableInput()
		{
			return bitReader.GetRemainingBytes();
		}

		/// <summary>
		/// The size is taken before AlignToByte, and any leftover bits of a partial byte are
		/// dropped.
		/// </summary>
		public byte[] ExtractRemaining()
		{
			byte[] remaining = new byte[bitReader.GetRemainingBytes()];
			bitReader.AlignToByte();
			bitReader.ReadBytes(remaining, 0, remaining.Length);
			return remaining;
		}

		public byte[] ExtractBytes(int count)
		{
			if (count > GetAvailableInput())
			{
				count = GetAvailableInput();
			}
			byte[] extracted = new byte[count];
			bitReader.AlignToByte();
			bitReader.ReadBytes(extracted, 0, extracted.Length);
			return extracted;
		}

		public virtual void OnEndedEarly()
		{
			throw new MailException(150, "Deflated stream ends early.");
		}
	}
}
