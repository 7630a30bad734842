/*
 * Converts printable ASCII text to a packed bit stream and back, using a table of variable-length
 * bit codes. Two static lists form the table: entry i of codes is the bit pattern for entry i of
 * symbols. The bit patterns store one bit per byte, each 0 or 1. The tables are built once, by the
 * initializer of the initialized field, before any member reads them. Encode looks each character
 * up in symbols and packs the matching code from codes into bytes. Decode takes the bytes apart
 * again bit by bit and passes the growing bit sequence to the DecodeTree created at the end of
 * table setup.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// Every member is static, so all callers share one copy of the tables and the tree.
	/// </summary>
	internal sealed class BitStringCodec
	{
		/// <summary>
		/// Builds the tables on the first call and returns true. The flag is set before the lists
		/// are filled, so any later call returns at once. The initializer of the initialized field
		/// calls this method and stores the returned true back into that same flag.
		/// </summary>
		internal static bool EnsureTables()
		{
			if (BitStringCodec.initialized)
			{
				return BitStringCodec.initialized;
			}
			BitStringCodec.initialized = true;
			// Both lists are filled in lockstep: the n-th code added belongs to the n-th symbol
			// added further down. Inserting or removing an entry in one list without the other
			// shifts every later pairing.
			BitStringCodec.codes = new ObjectList3();
			BitStringCodec.symbols = new ObjectList3();
			// Each array is one code, first bit first, with one byte per bit. The codes range from
			// 5 to 19 entries in length.
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				1,
				0,
				1,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				1,
				0,
				1,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				0,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				0,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				0,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				1,
				0,
				1,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				1,
				0,
				1,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				1,
				1,
				0,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[5]);
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				0,
				0,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				0,
				0,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				1,
				1,
				0,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				1,
				1,
				0,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				1,
				1,
				0,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				1,
				1,
				1,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				1,
				1,
				1,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				1,
				1,
				1,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				1,
				1,
				1,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				1,
				1,
				1,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				0,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				0,
				0,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				0,
				0,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				1,
				1,
				1,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				1,
				1,
				1,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				1,
				1,
				1,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				0,
				0,
				0,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				0,
				0,
				0,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				0,
				0,
				0,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				0,
				0,
				0,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				0,
				0,
				1,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				0,
				0,
				1,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				0,
				0,
				1,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				0,
				0,
				1,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				0,
				1,
				0,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				0,
				1,
				0,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				0,
				1,
				0,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				0,
				1,
				0,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				0,
				1,
				1,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				0,
				1,
				1,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				0,
				1,
				1,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				0,
				1,
				1,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				0,
				0,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				0,
				0,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				0,
				0,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				0,
				0,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				0,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				0,
				0,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				0,
				0,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				0,
				0,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				0,
				1,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				0,
				1,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				0,
				1,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				0,
				1,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				0,
				1,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				0,
				1,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				0,
				1,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				0,
				1,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				0,
				1,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				1,
				0,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				1,
				0,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				1,
				0,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				0,
				1,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				1,
				0,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				0,
				1,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				1,
				1,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				1,
				0,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				0,
				1,
				0,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				0,
				1,
				1,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				0,
				1,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				0,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				0,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				0,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				0,
				1,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				0
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				1
			});
			BitStringCodec.codes.Add(new byte[]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				0,
				1
			});
			// These are the 95 characters from space through tilde, in character order. They pair
			// by position with the 95 codes above.
			BitStringCodec.symbols.Add(' ');
			BitStringCodec.symbols.Add('!');
			BitStringCodec.symbols.Add('"');
			BitStringCodec.symbols.Add('#');
			BitStringCodec.symbols.Add('$');
			BitStringCodec.symbols.Add('%');
			BitStringCodec.symbols.Add('&');
			BitStringCodec.symbols.Add('\'');
			BitStringCodec.symbols.Add('(');
			BitStringCodec.symbols.Add(')');
			BitStringCodec.symbols.Add('*');
			BitStringCodec.symbols.Add('+');
			BitStringCodec.symbols.Add(',');
			BitStringCodec.symbols.Add('-');
			BitStringCodec.symbols.Add('.');
			BitStringCodec.symbols.Add('/');
			BitStringCodec.symbols.Add('0');
			BitStringCodec.symbols.Add('1');
			BitStringCodec.symbols.Add('2');
			BitStringCodec.symbols.Add('3');
			BitStringCodec.symbols.Add('4');
			BitStringCodec.symbols.Add('5');
			BitStringCodec.symbols.Add('6');
			BitStringCodec.symbols.Add('7');
			BitStringCodec.symbols.Add('8');
			BitStringCodec.symbols.Add('9');
			BitStringCodec.symbols.Add(':');
			BitStringCodec.symbols.Add(';');
			BitStringCodec.symbols.Add('<');
			BitStringCodec.symbols.Add('=');
			BitStringCodec.symbols.Add('>');
			BitStringCodec.symbols.Add('?');
			BitStringCodec.symbols.Add('@');
			BitStringCodec.symbols.Add('A');
			BitStringCodec.symbols.Add('B');
			BitStringCodec.symbols.Add('C');
			BitStringCodec.symbols.Add('D');
			BitStringCodec.symbols.Add('E');
			BitStringCodec.symbols.Add('F');
			BitStringCodec.symbols.Add('G');
			BitStringCodec.symbols.Add('H');
			BitStringCodec.symbols.Add('I');
			BitStringCodec.symbols.Add('J');
			BitStringCodec.symbols.Add('K');
			BitStringCodec.symbols.Add('L');
			BitStringCodec.symbols.Add('M');
			BitStringCodec.symbols.Add('N');
			BitStringCodec.symbols.Add('O');
			BitStringCodec.symbols.Add('P');
			BitStringCodec.symbols.Add('Q');
			BitStringCodec.symbols.Add('R');
			BitStringCodec.symbols.Add('S');
			BitStringCodec.symbols.Add('T');
			BitStringCodec.symbols.Add('U');
			BitStringCodec.symbols.Add('V');
			BitStringCodec.symbols.Add('W');
			BitStringCodec.symbols.Add('X');
			BitStringCodec.symbols.Add('Y');
			BitStringCodec.symbols.Add('Z');
			BitStringCodec.symbols.Add('[');
			BitStringCodec.symbols.Add('\\');
			BitStringCodec.symbols.Add(']');
			BitStringCodec.symbols.Add('^');
			BitStringCodec.symbols.Add('_');
			BitStringCodec.symbols.Add('`');
			BitStringCodec.symbols.Add('a');
			BitStringCodec.symbols.Add('b');
			BitStringCodec.symbols.Add('c');
			BitStringCodec.symbols.Add('d');
			BitStringCodec.symbols.Add('e');
			BitStringCodec.symbols.Add('f');
			BitStringCodec.symbols.Add('g');
			BitStringCodec.symbols.Add('h');
			BitStringCodec.symbols.Add('i');
			BitStringCodec.symbols.Add('j');
			BitStringCodec.symbols.Add('k');
			BitStringCodec.symbols.Add('l');
			BitStringCodec.symbols.Add('m');
			BitStringCodec.symbols.Add('n');
			BitStringCodec.symbols.Add('o');
			BitStringCodec.symbols.Add('p');
			BitStringCodec.symbols.Add('q');
			BitStringCodec.symbols.Add('r');
			BitStringCodec.symbols.Add('s');
			BitStringCodec.symbols.Add('t');
			BitStringCodec.symbols.Add('u');
			BitStringCodec.symbols.Add('v');
			BitStringCodec.symbols.Add('w');
			BitStringCodec.symbols.Add('x');
			BitStringCodec.symbols.Add('y');
			BitStringCodec.symbols.Add('z');
			BitStringCodec.symbols.Add('{');
			BitStringCodec.symbols.Add('|');
			BitStringCodec.symbols.Add('}');
			BitStringCodec.symbols.Add('~');
			// The tree is created only after both lists hold all of their entries.
			BitStringCodec.decodeTree = new DecodeTree();
			return BitStringCodec.initialized;
		}

		/// <summary>
		/// Returns 95 once the tables are filled, the same as the number of symbols.
		/// </summary>
		public static int GetCodeCount()
		{
			return BitStringCodec.codes.Size();
		}

		/// <summary>
		/// Returns the code for the character that GetSymbol returns at the same index.
		/// </summary>
		public static byte[] GetCode(int index)
		{
			return (byte[])BitStringCodec.codes.Get(index);
		}

		/// <summary>
		/// Symbols are stored boxed in an untyped list, so they are cast back to char here.
		/// </summary>
		public static char GetSymbol(int index)
		{
			return (char)BitStringCodec.symbols.Get(index);
		}

		/// <summary>
		/// Concatenates the code of each character and packs the bits eight to a byte, most
		/// significant bit first. A character that is not in symbols is dropped with no marker, so
		/// it does not survive a round trip. Empty text gives an empty array.
		/// </summary>
		public static byte[] Encode(string text)
		{
			ByteBuffer5 buffer = new ByteBuffer5();
			// bitCount is the number of bits already placed in current. It stays between 0 and 7
			// between codes.
			int bitCount = 0;
			byte current = 0;
			for (int i = 0; i < text.Length; i++)
			{
				int index = BitStringCodec.symbols.IndexOf(text[i]);
				// IndexOf gives -1 for characters outside the table, and those characters are
				// skipped.
				if (index >= 0)
				{
					byte[] array = (byte[])BitStringCodec.codes.Get(index);
					foreach (byte bit in array)
					{
						if (bit == 1)
						{
							// Subtraction binds tighter than the shift, so a 1 bit lands at 1 <<
							// (7 - bitCount). For example, bitCount 0 sets 0x80 and bitCount 2
							// sets 0x20. Zero bits only advance the count.
							current |= (byte)(1 << 7 - bitCount);
						}
						bitCount++;
						// A full byte is flushed and the accumulator restarts. This lets a code
						// span a byte boundary.
						if (bitCount == 8)
						{
							buffer.Append(current);
							current = 0;
							bitCount = 0;
						}
					}
				}
			}
			// The last partial byte is filled with 1 bits. For example, with 3 bits used,
			// positions 4 down to 0 are set, adding 0x1F. When the stream ends on a byte boundary,
			// no padding byte is added.
			if (bitCount != 0)
			{
				for (int j = bitCount; j < 8; j++)
				{
					current |= (byte)(1 << 7 - j);
				}
				buffer.Append(current);
			}
			return buffer.ToArray();
		}

		/// <summary>
		/// Reverses Encode by walking every bit of data, starting from the most significant bit of
		/// each byte. Each bit is appended as a 0 or 1 byte to a bit buffer. After each bit,
		/// decodeTree.E is called with the whole buffer and the output text. When that call returns
		/// true, the buffer is replaced with an empty one and collection starts over.
		/// </summary>
		public static string Decode(byte[] data)
		{
			TextBuilder text = new TextBuilder();
			ByteBuffer5 bits = new ByteBuffer5();
			for (int i = 0; i < data.Length; i++)
			{
				for (int j = 0; j < 8; j++)
				{
					// Tests mask 1 << (7 - j): j 0 tests 0x80 and j 7 tests 0x01, matching the
					// order Encode wrote the bits in.
					if ((data[i] & 1 << 7 - j) > 0)
					{
						bits.WriteByte(1);
					}
					else
					{
						bits.WriteByte(0);
					}
					// A new array is taken from the buffer on every bit, so each check sees all
					// bits gathered since the last reset.
					if (BitStringCodec.decodeTree.E(bits.ToArray(), text))
					{
						bits = new ByteBuffer5();
					}
				}
			}
			// Bits still in the buffer when data runs out are discarded without any error.
			return text.ToString();
		}

		/// <summary>
		/// Holds one byte[] bit pattern per symbol, in the same order as symbols.
		/// </summary>
		private static ObjectList3 codes;

		/// <summary>
		/// Holds the characters, whose positions index into codes.
		/// </summary>
		private static ObjectList3 symbols;

		/// <summary>
		/// Built once at the end of EnsureTables; Decode calls it for every bit.
		/// </summary>
		private static DecodeTree decodeTree;

		/// <summary>
		/// Static initializers run in textual order. This line comes after the three fields it
		/// fills, and they have no initializers of their own, so nothing resets the tables after
		/// they are built.
		/// </summary>
		private static bool initialized = BitStringCodec.EnsureTables();
	}
}
