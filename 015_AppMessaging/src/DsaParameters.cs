namespace App.Messaging
{
	/// <summary>
	/// The numbers of a DSA key as unsigned big-endian bytes, in the manner of
	/// System.Security.Cryptography.DSAParameters: the prime P, the subgroup order Q, the generator
	/// G, the public value Y, the cofactor J and the private value X.
	/// </summary>
	internal struct DsaParameters
	{
		public byte[] P;
		public byte[] Q;
		public byte[] G;
		public byte[] Y;
		public byte[] J;
		public byte[] X;
	}
}
