/*
 * Decodes the DEFLATE dynamic Huffman block header in resumable stages: three counts are read
 * first, then codeLengthCount values are placed into a 19-entry table in permutation order, and
 * that table becomes a FrameBuffer that DecodeBlock uses to expand run-coded lengths into
 * codeLengths. The stage, position and mode fields persist between calls, so after a -1 read makes
 * ReadFrame return false, a later call continues where it stopped. The finished lengths are split
 * into a Count-sized part and a distanceCount-sized part, and the two Create methods wrap each
 * part in a FrameBuffer.
 */
using System;

namespace DataAccess
{
	internal sealed class FrameDecoder
	{
		public int[] BuildPermutation()
		{
			return new int[]
				{
					16, 17, 18, 0, 8, 7, 9, 6, 10, 5,
					11, 4, 12, 3, 13, 2, 14, 1, 15
				};
		}

		private static int[] codeLengthOrder;
		private int distanceCount;
		private byte[] distanceLengths;
		private byte[] codeLengths;
		internal int position;
		internal int bytesRead;
		internal int stage;
		internal int mode;
		internal int codeLengthCount;
		internal byte flags = 0;
		private ByteStreamBase.Description description = new ByteStreamBase.Description();

		static FrameDecoder()
		{
			QueryNormalizer2.RegisterResourceResolver();
			codeLengthOrder = new int[19];
		}

		public FrameDecoder()
		{
			codeLengthOrder = BuildPermutation();
			stage = 0;
		}

		/// <summary>
		/// Fills lengths from position onward. Mode 6 means a new symbol must be fetched from
		/// table, and mode 7 means bytesRead holds a symbol not yet applied, so a failed extra read
		/// keeps that symbol for the next call. Symbols 16 to 18 are repeat codes, and any other
		/// symbol is stored as one length.
		/// </summary>
		internal bool DecodeBlock(InnerStream2 input, byte[] lengths, FrameBuffer table)
		{
			while (position < lengths.Length)
			{
				if (mode == 6)
				{
					this.bytesRead = table.ႠႥ(input);

					if (this.bytesRead == -1)
					{
						return false;
					}

					mode = 7;
				}

				int count;
				switch (this.bytesRead)
				{
					case 16:
					{
						byte previous = lengths[position - 1];
						// Repeats the previous length 3 to 6 times for extra values 0 to 3. A
						// count of 2 means the extra read returned -1.
						count = 3 + input.ႠႰ(2);

						if (count == 2)
						{
							return false;
						}

						mode = 6;
						for (int i = 0; i < count; i++)
						{
							lengths[position++] = previous;
						}
						break;
					}

					case 17:
					{
						// Writes 3 to 10 zeros for extra values 0 to 7.
						count = 3 + input.ႠႰ(3);

						if (count == 2)
						{
							return false;
						}

						mode = 6;
						for (int i = 0; i < count; i++)
						{
							lengths[position++] = 0;
						}
						break;
					}

					case 18:
					{
						// Writes 11 to 138 zeros for extra values 0 to 127. A count of 10 means
						// the extra read returned -1.
						count = 11 + input.ႠႰ(7);

						if (count == 10)
						{
							return false;
						}

						mode = 6;
						for (int i = 0; i < count; i++)
						{
							lengths[position++] = 0;
						}
						break;
					}

					default:
					{
						lengths[position++] = (byte) this.bytesRead;
						mode = 6;
						break;
					}
				}
			}

			return true;
		}

		public bool ReadFrame(InnerStream2 input)
		{
			int value;
			try
			{
				// Each stage advances stage only after its own read succeeds, so a retry re-reads
				// only the field that failed.
				if (stage == 0)
				{
					value = input.ႠႥ(5);
					if (value == -1)
					{
						return false;
					}

					description.Count = value + 257;
					stage = 1;
				}

				if (stage == 1)
				{
					value = input.ႠႥ(5);
					if (value == -1)
					{
						return false;
					}

					distanceCount = value + 1;
					stage = 2;
					codeLengths = new byte[description.Count + distanceCount];
				}

				if (stage == 2)
				{
					value = input.ႠႥ(4);
					if (value == -1)
					{
						return false;
					}

					codeLengthCount = value + 4;
					description.Source = new byte[19];
					position = 0;
					stage = 3;
				}

				if (stage == 3)
				{
					while (position < codeLengthCount)
					{
						value = input.ႠႰ(3);
						if (value == -1)
						{
							return false;
						}

						// The permutation maps the i-th value read to its slot in Source, and
						// slots beyond codeLengthCount stay zero.
						description.Source[codeLengthOrder[position]] = (byte) value;
						position++;
					}

					description.Frame = new FrameBuffer(description.Source);
					position = 0;
					stage = 4;
					mode = 6;
				}

				if (stage == 4)
				{
					if (!this.DecodeBlock(input, this.codeLengths, this.description.Frame))
					{
						return false;
					}

					// The first Count lengths go to description.Target and the remaining distanceCount go
					// to distanceLengths.
					this.description.Target = new byte[this.description.Count];
					distanceLengths = new byte[distanceCount];
					TimeHelper.CopyBlock(this.codeLengths, 0, this.description.Target,
											0, this.description.Target.Length);
					TimeHelper.CopyBlock(this.codeLengths, this.description.Target.Length, 
									distanceLengths, 0, distanceLengths.Length);
				}
			}
			catch (AppException)
			{
				throw;
			}
			catch (Exception)
			{
				// Other exceptions are rethrown as AppException 101, while an AppException passes
				// through unchanged.
				throw new AppException(101, MelmeTro.Formatters.toitalic.Ⴃ(991521771, '\u0087', 5));
			}

			return true;
		}

		/// <summary>
		/// Uses the Target lengths that stage 4 of ReadFrame fills.
		/// </summary>
		public FrameBuffer CreateBufferReader()
		{
			return new FrameBuffer(description.Target);
		}

		public FrameBuffer CreateInputReader()
		{
			return new FrameBuffer(distanceLengths);
		}
	}
}
