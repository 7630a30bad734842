namespace DataAccess
{
	internal sealed partial class NCryptKeyStore : CipherAlgorithmBase2
	{
		/// <summary>
		/// Signs a hash with the stored private scalar on the managed curve arithmetic (when the native provider
		/// is off), the signing twin of DecryptAndVerify: a random nonce k, r = (k·G).x mod n and
		/// s = k⁻¹(h + d·r) mod n, returned as r and s of the order's length, encoded as an integer pair when the
		/// key is not exportable, as SignHash returns the native signature.
		/// </summary>
		private byte[] ProcessKeyBlock(byte[] hash)
		{
			this.OpenStorage();
			this.EnsureKeyReady();
			byte[] checksum = this.state.Checksum as byte[];
			byte[] header = this.state.Header as byte[];
			byte[] key = this.state.Key as byte[];
			byte[] iv = this.state.Iv as byte[];
			byte[] footer = this.state.Footer as byte[];
			byte[] tag = this.state.Tag as byte[];
			byte[] secretBytes = base.OutputBuffer as byte[];
			int flags = this.state.Flags;
			int capacity = this.state.Capacity;
			bool complete = checksum != null && checksum.Length != 0
				&& header != null && header.Length != 0
				&& key != null && key.Length != 0
				&& iv != null && iv.Length != 0
				&& footer != null && footer.Length != 0
				&& tag != null && tag.Length != 0
				&& secretBytes != null && secretBytes.Length != 0;
			if (!complete)
			{
				throw new System.Security.Cryptography.CryptographicException(ResponseParser.DecodeStringFromTable(6, 851926321, 'X'));
			}
			BigNumber2 hashValue = new BigNumber2();
			BigNumber2 pointX = new BigNumber2();
			BigNumber2 pointY = new BigNumber2();
			BigNumber2 curveA = new BigNumber2();
			BigNumber2 curveB = new BigNumber2();
			BigNumber2 order = new BigNumber2();
			BigNumber2 modulus = new BigNumber2();
			BigNumber2 secret = new BigNumber2();
			BigNumber2 resultX = new BigNumber2();
			BigNumber2 sigR = new BigNumber2();
			BigNumber2 sigS = new BigNumber2();
			BigNumber2 product = new BigNumber2();
			BigNumber2 nonce = new BigNumber2();
			BigNumber2 inverse = new BigNumber2();
			BigNumber2 temp = new BigNumber2();
			BigNumber2.ReadBytesInto(header, 0, header.Length, modulus);
			BigNumber2.ReadBytesInto(checksum, 0, checksum.Length, order);
			CipherState2.InitializeBuffer(footer, modulus, ref pointX);
			CipherState2.InitializeBuffer(tag, modulus, ref pointY);
			CipherState2.InitializeBuffer(key, modulus, ref curveA);
			CipherState2.InitializeBuffer(iv, modulus, ref curveB);
			int orderLength = BigNumber2.BitLength(order) + 7 >> 3;
			BigNumber2.ReadBytesInto(hash, 0, hash.Length, hashValue);
			BigNumber2.ReadBytesInto(secretBytes, 0, secretBytes.Length, secret);
			if (isExportable || !base.IsEncrypting)
			{
				int excess = (hash.Length << 3) - BigNumber2.BitLength(order);
				if (excess > 0)
				{
					BigNumber2.ShiftRightBits(hashValue, excess);
				}
			}
			else if (BigNumber2.IsGreaterThan(hashValue, order))
			{
				BigNumber2.Divide(hashValue, order, ref temp);
				BigNumber2.CopyFrom(ref hashValue, temp);
			}
			// IsNonZero is true for a zero value.
			do
			{
				BigNumber2.FillRandom(nonce, orderLength + 3 >> 2);
				BigNumber2.Divide(nonce, order, ref temp);
				if (BigNumber2.IsNonZero(temp))
				{
					BigNumber2.AddWord(temp, 1u, nonce);
				}
				else
				{
					BigNumber2.CopyFrom(ref nonce, temp);
				}
				if (capacity == 24577)
				{
					BinaryFieldMath.ModularExponentiate(pointX, pointY, modulus, curveA, nonce, flags, ref resultX, ref product);
				}
				else if (capacity == 24578)
				{
					BinaryFieldMath.ModExpMain(pointX, pointY, curveA, curveB, modulus, nonce, flags, ref resultX, ref product);
				}
				else
				{
					throw new System.Security.Cryptography.CryptographicException(TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedState), 7, 1094128895));
				}
				BigNumber2.Divide(resultX, order, ref sigR);
			}
			while (BigNumber2.IsNonZero(sigR));
			BigNumber2.ExtendedGcd(nonce, order, ref temp, ref inverse);
			BigNumber2.ModPow(secret, sigR, ref product);
			BigNumber2.Add(product, hashValue, resultX);
			BigNumber2.ModPow(resultX, inverse, ref product);
			BigNumber2.Divide(product, order, ref sigS);
			byte[] signature = new byte[orderLength * 2];
			System.Array.Copy(BinaryFieldMath.ToFixedBytes(sigR, orderLength), 0, signature, 0, orderLength);
			System.Array.Copy(BinaryFieldMath.ToFixedBytes(sigS, orderLength), 0, signature, orderLength, orderLength);
			if (!isExportable)
			{
				signature = SplitAndHash(signature);
			}
			return signature;
		}
	}
}
