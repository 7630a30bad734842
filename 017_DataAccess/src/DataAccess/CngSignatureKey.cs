namespace DataAccess
{
	/// <summary>
	/// The named curves of the certificate keys (CertificateHandler, ChannelFactory): the curve ids,
	/// names and coordinate sizes are NCryptKeyStore's, the domain parameters of curves 0 to 2
	/// CryptoContext's Primary, Secondary and Tertiary.
	/// </summary>
	internal static class CngSignatureKey
	{
		public static int ParseKeyKind(string name)
		{
			return NCryptKeyStore.AlgorithmNameToId(name);
		}

		public static string GetAlgorithmName(int kind)
		{
			return NCryptKeyStore.IdToAlgorithmName(kind);
		}

		/// <summary>
		/// The coordinate size in bytes of a curve, -1 for an unknown one.
		/// </summary>
		public static int GetKeyFlags(int kind)
		{
			return NCryptKeyStore.GetSeparatorCode(kind);
		}

		/// <summary>
		/// The value left-padded with zeros, or cut to its low size bytes.
		/// </summary>
		public static byte[] PadOrTruncate(byte[] value, int size)
		{
			byte[] result = new byte[size];
			int count = System.Math.Min(size, value.Length);
			System.Array.Copy(value, value.Length - count, result, size - count, count);
			return result;
		}

		public static object GetKeyForIndex(int kind)
		{
			switch (kind)
			{
				case 0:
					return CryptoContext.Primary;
				case 1:
					return CryptoContext.Secondary;
				case 2:
					return CryptoContext.Tertiary;
				default:
					return null;
			}
		}

		/// <summary>
		/// The id of the named curve with the same domain parameters, or -1.
		/// </summary>
		public static int CompareKeys(CryptoContext keys)
		{
			for (int kind = 0; kind <= 2; kind++)
			{
				CryptoContext curve = (CryptoContext)GetKeyForIndex(kind);
				if (Same(curve.Data, keys.Data) && Same(curve.Prefix, keys.Prefix) && Same(curve.Suffix, keys.Suffix)
					&& Same(curve.Salt, keys.Salt) && Same(curve.Nonce, keys.Nonce) && Same(curve.Tag, keys.Tag))
				{
					return kind;
				}
			}
			return -1;
		}

		private static bool Same(byte[] first, byte[] second)
		{
			if (first == null || second == null)
			{
				return first == second;
			}
			return ByteBuffer7.ContentEquals(CryptoHelpers.NormalizeBigInt(first), CryptoHelpers.NormalizeBigInt(second));
		}
	}
}
