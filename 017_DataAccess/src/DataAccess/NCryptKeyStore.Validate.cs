namespace DataAccess
{
	internal sealed partial class NCryptKeyStore : CipherAlgorithmBase2
	{
		/// <summary>
		/// Whether the stored key is sound on its curve (EnsureKeyReady, when keys are checked), as 015's twin store
		/// EcdsaCng2.ValidateKeyPair checks it: a public point below the field and on the curve, a private scalar
		/// below the order, and, with both, the point equal to d·G.
		/// </summary>
		private static bool VerifyKeyBlob(CipherState2 parameters, byte[] secretKey, byte[] x, byte[] y)
		{
			int xLength = x == null ? 0 : x.Length;
			int yLength = y == null ? 0 : y.Length;
			int secretLength = secretKey == null ? 0 : secretKey.Length;
			if (secretLength == 0 && (xLength == 0 || yLength == 0))
			{
				return false;
			}
			BigNumber2 curveA = new BigNumber2();
			BigNumber2 curveB = new BigNumber2();
			BigNumber2 modulus = new BigNumber2();
			BigNumber2 generatorX = new BigNumber2();
			BigNumber2 generatorY = new BigNumber2();
			BigNumber2 computedX = new BigNumber2();
			BigNumber2 computedY = new BigNumber2();
			BigNumber2 order = new BigNumber2();
			BigNumber2 secret = new BigNumber2();
			BigNumber2 pointX = new BigNumber2();
			BigNumber2 pointY = new BigNumber2();
			BigNumber2.ReadBytesInto(parameters.Header, 0, parameters.Header.Length, modulus);
			BigNumber2.ReadBytesInto(parameters.Checksum, 0, parameters.Checksum.Length, order);
			CipherState2.InitializeBuffer(parameters.Key, modulus, ref curveA);
			CipherState2.InitializeBuffer(parameters.Iv, modulus, ref curveB);
			CipherState2.InitializeBuffer(parameters.Footer, modulus, ref generatorX);
			CipherState2.InitializeBuffer(parameters.Tag, modulus, ref generatorY);
			if (xLength > 0)
			{
				CipherState2.InitializeBuffer(x, modulus, ref pointX);
			}
			if (yLength > 0)
			{
				CipherState2.InitializeBuffer(y, modulus, ref pointY);
			}
			if (secretLength > 0)
			{
				BigNumber2.ReadBytesInto(secretKey, 0, secretKey.Length, secret);
			}
			bool prime = parameters.Capacity == 24577;
			bool valid = false;
			if (xLength > 0 && yLength > 0)
			{
				valid = BinaryFieldMath.CompareWords(pointX, modulus, modulus) == -1 && BinaryFieldMath.CompareWords(pointY, modulus, modulus) == -1;
				if (!valid)
				{
					return false;
				}
				valid = prime ? BinaryFieldMath.IsModularResultZero(pointX, pointY, curveA, curveB, modulus, parameters.Flags) : BinaryFieldMath.VerifyProduct(pointX, pointY, curveA, curveB, modulus, parameters.Flags);
				if (!valid)
				{
					return false;
				}
			}
			if (secretLength > 0)
			{
				valid = BigNumber2.IsGreaterThan(order, secret);
				if (!valid)
				{
					return false;
				}
				if (xLength > 0 && yLength > 0)
				{
					if (prime)
					{
						BinaryFieldMath.ModularExponentiate(generatorX, generatorY, modulus, curveA, secret, parameters.Flags, ref computedX, ref computedY);
					}
					else
					{
						BinaryFieldMath.ModExpMain(generatorX, generatorY, curveA, curveB, modulus, secret, parameters.Flags, ref computedX, ref computedY);
					}
					valid = BinaryFieldMath.CompareWords(pointX, computedX, modulus) == 0 && BinaryFieldMath.CompareWords(pointY, computedY, modulus) == 0;
				}
			}
			return valid;
		}
	}
}
