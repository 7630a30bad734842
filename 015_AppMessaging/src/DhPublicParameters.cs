namespace App.Messaging
{
	/// <summary>
	/// The numbers of a DSA key as unsigned big-endian bytes for the AsymmetricAlgorithmBase
	/// family (DsaParameters is the same for the other family): the prime P, the subgroup order
	/// Q, the generator G, the public value Y and the private value X. The PGP packets set them
	/// under short names: c P, y Q, o G, n Y, A X.
	/// </summary>
	internal struct DhPublicParameters
	{
		public byte[] P;
		public byte[] Q;
		public byte[] G;
		public byte[] Y;
		public byte[] X;

		public byte[] c
		{
			get { return P; }
			set { P = value; }
		}

		public byte[] y
		{
			get { return Q; }
			set { Q = value; }
		}

		public byte[] o
		{
			get { return G; }
			set { G = value; }
		}

		public byte[] n
		{
			get { return Y; }
			set { Y = value; }
		}

		public byte[] A
		{
			get { return X; }
			set { X = value; }
		}
	}
}
