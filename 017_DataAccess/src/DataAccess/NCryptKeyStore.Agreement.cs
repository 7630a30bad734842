namespace DataAccess
{
	internal sealed partial class NCryptKeyStore : CipherAlgorithmBase2
	{
		/// <summary>
		/// The managed Diffie-Hellman secret of the encryption (InitializeCipher) and the key derivation
		/// (DeriveSecret): the x coordinate of d·Q on the peer key's curve, cut to the field's
		/// byte length, as 015's EcdsaCng2.ComputeEcdhSecret computes it. CipherState2 keeps no cofactor, and
		/// both callers pass the flag false, so the cofactor step of that twin has nothing to do here.
		/// </summary>
		private static byte[] DeriveSharedSecret(byte[] secretKey, CipherTransform2 otherKey, bool useCofactor)
		{
			CipherState2 parameters = otherKey.GetReader();
			BigNumber2 otherX = new BigNumber2();
			BigNumber2 otherY = new BigNumber2();
			BigNumber2 curveA = new BigNumber2();
			BigNumber2 curveB = new BigNumber2();
			BigNumber2 modulus = new BigNumber2();
			BigNumber2 secret = new BigNumber2();
			BigNumber2 sharedX = new BigNumber2();
			BigNumber2 sharedY = new BigNumber2();
			BigNumber2.ReadBytesInto(otherKey.Trailer, 0, otherKey.Trailer.Length, otherX);
			BigNumber2.ReadBytesInto(otherKey.Digest, 0, otherKey.Digest.Length, otherY);
			BigNumber2.ReadBytesInto(secretKey, 0, secretKey.Length, secret);
			BigNumber2.ReadBytesInto(parameters.Header, 0, parameters.Header.Length, modulus);
			BigNumber2.ReadBytesInto(parameters.Key, 0, parameters.Key.Length, curveA);
			BigNumber2.ReadBytesInto(parameters.Iv, 0, parameters.Iv.Length, curveB);
			if (parameters.Capacity == 24577)
			{
				BinaryFieldMath.ModularExponentiate(otherX, otherY, modulus, curveA, secret, parameters.Flags, ref sharedX, ref sharedY);
			}
			else if (parameters.Capacity == 24578)
			{
				BinaryFieldMath.ModExpMain(otherX, otherY, curveA, curveB, modulus, secret, parameters.Flags, ref sharedX, ref sharedY);
			}
			else
			{
				throw new System.Security.Cryptography.CryptographicException(TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedState), 7, 1094128895));
			}
			byte[] shared = BinaryFieldMath.ToFixedBytes(sharedX, sharedX.Length * 4);
			int fieldLength = parameters.GetByteLength();
			if (shared.Length <= fieldLength)
			{
				return shared;
			}
			byte[] trimmed = new byte[fieldLength];
			System.Array.Copy(shared, shared.Length - fieldLength, trimmed, 0, fieldLength);
			return trimmed;
		}

		/// <summary>
		/// Readies the encryption of ProcessBlocks: a fresh key pair on the store's curve, whose uncompressed
		/// public point leads the output (pendingBuffer) and, with the stored public key, keys the cipher, as
		/// 015's EcdsaCng2.PrepareCipherState does; EncryptBlocks reads that point back on the other side.
		/// </summary>
		private void InitializeTransform()
		{
			if (this.keyBlob == null || base.InputBuffer == null)
			{
				throw new System.Security.Cryptography.CryptographicException("ECC key not set.");
			}
			CipherTransform2 ephemeral = new CipherTransform2();
			ephemeral.Position = this.BlockSize;
			ImportKeyBlob(ephemeral);
			this.pendingBuffer = ephemeral.Finish(false);
			CipherTransform2 recipient = new CipherTransform2();
			recipient.Position = this.BlockSize;
			recipient.Trailer = this.keyBlob;
			recipient.Digest = base.InputBuffer;
			this.InitializeCipher(ephemeral.Header, recipient, this.pendingBuffer, true);
		}
	}
}
