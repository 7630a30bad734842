namespace App.Messaging
{
	/// <summary>
	/// An elliptic curve key: o the internal curve id, R and j the public point, b the private
	/// scalar; for Ed25519/Ed448, U the public and X the private key bytes. avx holds the domain
	/// parameters once looked up (p()). CurveId, PublicX, PublicY, PrivateValue and GetPublicPoint
	/// are the same under the names other callers use.
	/// </summary>
	internal sealed class DsaPublicKey
	{
		public int o = -1;
		public byte[] R;
		public byte[] j;
		public byte[] b;
		public byte[] U;
		public byte[] X;
		public CurveParams2 avx;

		public int CurveId
		{
			get { return o; }
			set { o = value; }
		}

		public byte[] PublicX
		{
			get { return R; }
			set { R = value; }
		}

		public byte[] PublicY
		{
			get { return j; }
			set { j = value; }
		}

		public byte[] PrivateValue
		{
			get { return b; }
			set { b = value; }
		}

		public byte[] GetPublicPoint(bool compressed)
		{
			return v(compressed);
		}

		/// <summary>
		/// The domain parameters of the key's curve, looked up from o on first use.
		/// </summary>
		public CurveParams2 p()
		{
			if (avx == null)
			{
				avx = CurveParams2.y(o);
			}
			return avx;
		}

		/// <summary>
		/// The public point as X9.62 octets (04 X Y, or 02/03 X when compressed).
		/// </summary>
		public byte[] v(bool compressed)
		{
			return CurveParams2.B(R, j, p(), compressed, false);
		}

		/// <summary>
		/// The big-endian value at exactly size bytes: left-padded with zeros, or with leading bytes
		/// dropped when longer.
		/// </summary>
		public static byte[] y(byte[] value, int size)
		{
			if (value == null || value.Length == size)
			{
				return value;
			}
			byte[] result = new byte[size];
			if (value.Length < size)
			{
				System.Array.Copy(value, 0, result, size - value.Length, value.Length);
			}
			else
			{
				System.Array.Copy(value, value.Length - size, result, 0, size);
			}
			return result;
		}
	}
}
