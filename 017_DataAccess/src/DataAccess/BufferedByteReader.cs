/*
 * Serves bytes from one of three sources, chosen by the constructor: a file handle, a core stream,
 * or a byte array. Each reader method checks the file first, then the stream, then the array. A
 * separate generator keeps three 32-bit keys. Initialize seeds them, each byte passed to
 * UpdateKeys stirs them, and GenerateByte derives one output byte from them without changing them.
 * The keys hold their starting values only after Initialize runs, either directly or through the
 * byte-array constructor.
 */
namespace DataAccess
{
	internal sealed class BufferedByteReader
	{
		private FileHandle file;
		/// <summary>
		/// This is the read cursor into the array source; the file and stream sources never move
		/// it.
		/// </summary>
		private int offset;
		private long mark;
		/// <summary>
		/// Holds the stream source, the position tracked while reading it, and the array source.
		/// </summary>
		private ColumnFilterModifier2.QualifiedColumnFilter.ReadState state;

		public BufferedByteReader(MelmeTro.core.j2cs.JavaFile a, string b)
		{
			state = new ColumnFilterModifier2.QualifiedColumnFilter.ReadState();
			file = null;
			state.Buffer = null;
			this.offset = 0;
			state.Stream = null;
			state.Position = 0L;
			mark = -1L;
			file = new FileHandle(a, b);
		}

		public BufferedByteReader(byte[] a)
		{
			state = new ColumnFilterModifier2.QualifiedColumnFilter.ReadState();
			file = null;
			state.Buffer = null;
			this.offset = 0;
			state.Stream = null;
			state.Position = 0L;
			mark = -1L;
			state.Buffer = ByteConverter.CopyBytes(a);
		}

		public BufferedByteReader(MelmeTro.core.j2cs.CoreStream a)
		{
			state = new ColumnFilterModifier2.QualifiedColumnFilter.ReadState();
			file = null;
			state.Buffer = null;
			this.offset = 0;
			state.Stream = null;
			state.Position = 0L;
			mark = -1L;
			state.Stream = a;
		}

		public bool IsOpen()
		{
			return file != null;
		}

		/// <summary>
		/// Delegates to the file or the stream when either is set. For the array source it returns
		/// -1 once the cursor reaches the end; otherwise it clamps the count to what remains. For
		/// example, with 10 bytes left and c = 16, it copies and returns 10.
		/// </summary>
		public int Read(byte[] a, int b, int c)
		{
			if (file != null)
			{
				return file.Read(a, b, c);
			}
			if (state.Stream != null)
			{
				int count = state.Stream.Read(a, b, c);
				// Only positive counts advance the tracked position, so an end-of-stream result
				// leaves it unchanged.
				if (count > 0)
				{
					state.Position += count;
				}
				return count;
			}
			if (this.offset >= state.Buffer.Length)
			{
				return -1;
			}
			if (c > state.Buffer.Length - this.offset)
			{
				c = state.Buffer.Length - this.offset;
			}
			TimeHelper.CopyBlock(state.Buffer, this.offset, a, b, c);
			this.offset += c;
			return c;
		}

		public long GetPosition()
		{
			if (file != null)
			{
				return file.Length();
			}
			if (state.Stream != null)
			{
				return state.Position;
			}
			return this.offset;
		}

		public void Seek(long a)
		{
			if (file != null)
			{
				file.Seek(a);
				return;
			}
			if (state.Stream != null)
			{
				state.Stream.Skip(-state.Position);
				state.Stream.Skip(a);
				state.Position = a;
				return;
			}
			if (a < 0L)
			{
				throw new System.IO.IOException("Cannot skip to negative position");
			}
			// The end itself is a valid target, after which Read returns -1 and ReadByte throws.
			if (a > state.Buffer.Length)
			{
				throw new System.IO.IOException("Cannot skip beyond end of data");
			}
			this.offset = (int)a;
		}

		public long Length()
		{
			if (file != null)
			{
				return file.Length();
			}
			if (state.Stream != null)
			{
				// The stream length is computed as the bytes already consumed plus the bytes the
				// stream reports as available.
				return state.Position + state.Stream.Available();
			}
			return state.Buffer.Length;
		}

		public void Close()
		{
			if (file != null)
			{
				file.Close();
			}
		}

		public byte ReadByte()
		{
			if (file != null)
			{
				return file.ReadByte();
			}
			if (state.Stream != null)
			{
				int value = state.Stream.Read();
				if (value > -1)
				{
					state.Position += 1L;
				}
				return (byte)value;
			}
			// At the end, the array source throws instead of returning a sentinel value.
			if (this.offset == state.Buffer.Length)
			{
				throw new System.IO.IOException("No more data to read");
			}
			return state.Buffer[this.offset++];
		}

		static BufferedByteReader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal sealed class OperatorState
		{
			internal bool IsReady;
			internal MelmeTro.core.j2cs.JavaTreeMap<string, execmodel.ISourceList> SourceLists;
			internal MelmeTro.core.j2cs.JavaArrayList<execmodel.IOperator> Operators;
			internal int Counter;
			internal MelmeTro.core.j2cs.JavaArrayList<execmodel.IOperator> PendingOperators;
			internal bool HasChanged;
			internal execmodel.CorrelationMap Correlations;
			internal int Index;

			internal OperatorState()
			{
			}
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct LayoutRecord
		{
			internal HandshakeSession2 Header;
			internal ByteBuffer6 First;
			internal ByteBuffer6 Second;
		}
	}

	internal sealed class KeyStreamGenerator
	{
		private uint key0;
		private uint key2;
		private SqlCatalogModifier.RowCounter key1;

		public KeyStreamGenerator()
		{
			key1 = new SqlCatalogModifier.RowCounter();
			key0 = 0u;
			key1.Ticks = 0u;
			key2 = 0u;
		}

		public KeyStreamGenerator(byte[] a)
		{
			key1 = new SqlCatalogModifier.RowCounter();
			key0 = 0u;
			key1.Ticks = 0u;
			key2 = 0u;
			this.Initialize(a);
		}

		public void Initialize(byte[] a)
		{
			key0 = 305419896u;
			key1.Ticks = 591751049u;
			key2 = 878082192u;
			ProcessKeys(a);
		}

		public byte GenerateByte()
		{
			// Forcing bit 1 on keeps temp nonzero. The product of temp and temp with its lowest
			// bit flipped is shifted right by 8 and truncated to a byte. For example, key2 = 0
			// gives temp 2, then 2 * 3 = 6, and 6 >> 8 = 0.
			uint temp = key2 & 65535u | 2u;
			return (byte)((temp * (temp ^ 1u)) >> 8);
		}

		public void UpdateKeys(byte a)
		{
			// Each byte goes through key0's CRC step, and key0's low byte is added into key1. key1
			// then takes a multiply-and-add step modulo 2^32, and its top byte goes through key2's
			// CRC step, so the three updates must run in this order.
			key0 = Crc32.CrcStep(key0, a);
			key1.Ticks = key1.Ticks + (key0 & 255u);
			key1.Ticks = key1.Ticks * 134775813u + 1u;
			key2 = Crc32.CrcStep(key2, (byte)(key1.Ticks >> 24));
		}

		public void ProcessKeys(byte[] a)
		{
			int b = 0;
			// Bytes are applied in array order; an empty array leaves the keys as they were.
			while (b < a.Length)
			{
				this.UpdateKeys(a[b++]);
			}
		}

		static KeyStreamGenerator()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static System.Management.PropertyDataCollection FindProperties<T0>(T0 a, char b, int c) where T0 : System.Management.ManagementBaseObject
		{
			return a.Properties;
		}
	}
}
