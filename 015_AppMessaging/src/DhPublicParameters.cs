namespace App.Messaging
{
	/// <summary>
	/// The numbers of a DSA key as unsigned big-endian bytes for the AsymmetricAlgorithmBase
	/// family (DsaParameters is the same for the other family): the prime P, the subgroup order
	/// Q, the generator G, the public value Y and the private value X.
	/// </summary>
	internal struct DhPublicParameters
	{
		public byte[] P;
		public byte[] Q;
		public byte[] G;
		public byte[] Y;
		public byte[] X;
	}
}
