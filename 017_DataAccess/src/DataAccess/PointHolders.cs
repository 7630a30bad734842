namespace DataAccess
{
	// The Ed448 point and scalar holders of FieldArithmetic and CipherState, 015's WordPair,
	// WordQuintet, WordQuintetB, WordTriple, WordTripleHolder and ModularContext under 017's names.

	/// <summary>An affine point: x in Header, y in Payload.</summary>
	internal sealed class SegmentHolder
	{
		public UIntBlock Header = new UIntBlock();
		public UIntBlock Payload = new UIntBlock();

		/// <summary>
		/// BufferedReadStream's buffer: the bytes (Data), its capacity (Index), the filled count
		/// (Count), the boundary's offset (Offset), the total read (Length) and whether the last
		/// read returned data (IsFinal).
		/// </summary>
		internal sealed class Segment
		{
			internal byte[] Data;

			internal int Index;

			internal int Count;

			internal int Offset;

			internal long Length;

			internal bool IsFinal;
		}
	}

	/// <summary>A point in extended form (x, y, z and the two factors of x*y).</summary>
	internal sealed class DescriptorHolder
	{
		public UIntBlock First = new UIntBlock();
		public UIntBlock Second = new UIntBlock();
		public UIntBlock Third = new UIntBlock();
		public UIntBlock Fourth = new UIntBlock();
		public UIntBlock Fifth = new UIntBlock();
	}

	/// <summary>A point in the form the ladder and the combs work on.</summary>
	internal sealed class MethodHolder
	{
		public UIntBlock First = new UIntBlock();
		public UIntBlock Second = new UIntBlock();
		public UIntBlock Third = new UIntBlock();
		public UIntBlock Fourth = new UIntBlock();
		public UIntBlock Fifth = new UIntBlock();
	}

	/// <summary>A table entry: y - x, y + x and the scaled x*y.</summary>
	internal sealed partial class DecimalHolder
	{
		public UIntBlock Primary = new UIntBlock();
		public UIntBlock Secondary = new UIntBlock();
		public UIntBlock Tertiary = new UIntBlock();
	}

	/// <summary>A table entry over the denominator Descriptions.</summary>
	internal sealed class TransformPool
	{
		public DecimalHolder Decimals = new DecimalHolder();
		public UIntBlock Descriptions = new UIntBlock();
	}

	/// <summary>
	/// A modulus 2^(32 * Version - 32 + Checksum) minus the Length words of Payload, as the
	/// scalar reductions read it.
	/// </summary>
	internal sealed partial class VersionedData
	{
		public int Version;
		public uint Checksum;
		public int Length;
		public uint[] Payload;

		public VersionedData(int version, uint checksum, int length, uint[] payload)
		{
			Version = version;
			Checksum = checksum;
			Length = length;
			Payload = payload;
		}
	}
}
