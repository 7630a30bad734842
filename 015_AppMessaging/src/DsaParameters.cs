namespace App.Messaging
{
	/// <summary>
	/// The numbers of a DSA key as unsigned big-endian bytes, in the manner of
	/// System.Security.Cryptography.DSAParameters: the prime P, the subgroup order Q, the generator
	/// G, the public value Y, the cofactor J and the private value X. The key readers set them
	/// under short names: w P, h Q, e G, t Y, g X.
	/// </summary>
	internal struct DsaParameters
	{
		public byte[] P;
		public byte[] Q;
		public byte[] G;
		public byte[] Y;
		public byte[] J;
		public byte[] X;

		public byte[] w
		{
			get { return P; }
			set { P = value; }
		}

		public byte[] h
		{
			get { return Q; }
			set { Q = value; }
		}

		public byte[] e
		{
			get { return G; }
			set { G = value; }
		}

		public byte[] t
		{
			get { return Y; }
			set { Y = value; }
		}

		public byte[] g
		{
			get { return X; }
			set { X = value; }
		}
	}
}
