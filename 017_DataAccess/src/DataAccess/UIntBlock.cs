namespace DataAccess
{
	/// <summary>
	/// A field element of FieldArithmetic (p = 2^448 - 2^224 - 1): sixteen 28-bit words, Word1 the
	/// lowest. A reference type, as 015's WordBlock: SetZero, SetOne and the point holders change
	/// an element passed without ref in place.
	/// </summary>
	internal sealed class UIntBlock
	{
		public uint Word1;
		public uint Word2;
		public uint Word3;
		public uint Word4;
		public uint Word5;
		public uint Word6;
		public uint Word7;
		public uint Word8;
		public uint Word9;
		public uint Word10;
		public uint Word11;
		public uint Word12;
		public uint Word13;
		public uint Word14;
		public uint Word15;
		public uint Word16;
	}
}
