namespace App.Messaging
{
	/// <summary>
	/// An elliptic curve key: curveId the internal curve id, publicX and publicY the public point, privateValue the private
	/// scalar; for Ed25519/Ed448, publicKeyBytes the public and privateKeyBytes the private key bytes. curveParams holds the domain
	/// parameters once looked up (GetCurveParams()). CurveId, PublicX, PublicY and PrivateValue
	/// are the same under the names other callers use.
	/// </summary>
	internal sealed class DsaPublicKey
	{
		public int curveId = -1;
		public byte[] publicX;
		public byte[] publicY;
		public byte[] privateValue;
		public byte[] publicKeyBytes;
		public byte[] privateKeyBytes;
		public CurveParams2 curveParams;

		public int CurveId
		{
			get { return curveId; }
			set { curveId = value; }
		}

		public byte[] PublicX
		{
			get { return publicX; }
			set { publicX = value; }
		}

		public byte[] PublicY
		{
			get { return publicY; }
			set { publicY = value; }
		}

		public byte[] PrivateValue
		{
			get { return privateValue; }
			set { privateValue = value; }
		}

		/// <summary>
		/// The public point as X9.62 octets (04 X Y, or 02/03 X when compressed).
		/// </summary>
		public byte[] GetPublicPoint(bool compressed)
		{
			return CurveParams2.EncodePoint(publicX, publicY, GetCurveParams(), compressed, false);
		}

		/// <summary>
		/// The domain parameters of the key's curve, looked up from curveId on first use.
		/// </summary>
		public CurveParams2 GetCurveParams()
		{
			if (curveParams == null)
			{
				curveParams = CurveParams2.GetNamedCurve(curveId);
			}
			return curveParams;
		}

		/// <summary>
		/// The big-endian value at exactly size bytes: left-padded with zeros, or with leading bytes
		/// dropped when longer.
		/// </summary>
		public static byte[] FitToSize(byte[] value, int size)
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
