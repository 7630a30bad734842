/*
 * Verifies an elliptic-curve signature over a hash, using curve parameters and a public point held
 * in the key state, and derives key material from a shared secret. DecryptAndVerify splits the
 * signature into r and s and loads the modulus, order, base point, coefficients and public
 * coordinates as big numbers. It then builds two scalars from the inverse of s, adds the two
 * scalar multiples, and compares the resulting x, reduced by the order, with r. DeriveSecret
 * checks its inputs, then opens storage and readies the key before computing the shared secret. It
 * passes that secret to either a PRF or a keyed or plain hash.
 */
using System;
using System.Security.Cryptography;
using TDS;
using MelmeTro;

namespace DataAccess
{
	internal sealed partial class NCryptKeyStore : CipherAlgorithmBase2
	{
		private bool DecryptAndVerify(byte[] hash, byte[] signature)
		{
			// Storage must be open and the key ready before the state fields below are read.
			this.OpenStorage();
			this.EnsureKeyReady();
			KeyIvPair parts = new KeyIvPair();
			// When the signature is encoded, ParseAsnKey fills parts with r and s; otherwise the
			// raw signature is split at a fixed offset.
			bool parsed = CryptoHelpers.ParseAsnKey(signature, parts);
			if (!parsed)
			{
				// The first split bytes become r and the remainder becomes s, so a signature no
				// longer than split has no s and fails.
				int split = GetSeparatorCode(BlockSize);
				parts.Key = new byte[split];
				ByteArrayBridge.CopyArray<Array, Array>(signature, 0, parts.Key, 0, split, 596, 531);
				int rest = signature.Length - split;
				if (rest <= 0)
				{
					return false;
				}
				parts.Iv = new byte[rest];
				ByteArrayBridge.CopyArray<Array, Array>(signature, split, parts.Iv, 0, rest, 379, 316);
			}
			byte[] checksum = this.state.Checksum as byte[];
			byte[] header = this.state.Header as byte[];
			byte[] key = this.state.Key as byte[];
			byte[] iv = this.state.Iv as byte[];
			byte[] footer = this.state.Footer as byte[];
			byte[] tag = this.state.Tag as byte[];
			byte[] blob = this.keyBlob;
			byte[] inputBuffer = base.InputBuffer as byte[];
			int flags = this.state.Flags;
			int capacity = this.state.Capacity;
			// Every parameter array must be present and non-empty; a missing one throws rather
			// than returning false.
			bool complete = checksum != null && checksum.Length != 0
				&& header != null && header.Length != 0
				&& key != null && key.Length != 0
				&& iv != null && iv.Length != 0
				&& footer != null && footer.Length != 0
				&& tag != null && tag.Length != 0
				&& blob != null && blob.Length != 0
				&& inputBuffer != null && inputBuffer.Length != 0;
			if (!complete)
			{
				throw new CryptographicException(ResponseParser.DecodeStringFromTable(6, 851926321, 'X'));
			}
			BigNumber2 hashValue = new BigNumber2();
			BigNumber2 pointX = new BigNumber2();
			BigNumber2 pointY = new BigNumber2();
			BigNumber2 curveA = new BigNumber2();
			BigNumber2 curveB = new BigNumber2();
			BigNumber2 order = new BigNumber2();
			BigNumber2 modulus = new BigNumber2();
			BigNumber2 publicX = new BigNumber2();
			BigNumber2 publicY = new BigNumber2();
			BigNumber2 sigR = new BigNumber2();
			BigNumber2 sigS = new BigNumber2();
			BigNumber2 inverse = new BigNumber2();
			BigNumber2 firstX = new BigNumber2();
			BigNumber2 firstY = new BigNumber2();
			BigNumber2 secondX = new BigNumber2();
			BigNumber2 secondY = new BigNumber2();
			BigNumber2 scalar1 = new BigNumber2();
			BigNumber2 scalar2 = new BigNumber2();
			BigNumber2 temp = new BigNumber2();
			// The header supplies the field modulus and the checksum the group order; the
			// remaining parameters are initialized against that modulus.
			BigNumber2.ReadBytesInto(header, 0, header.Length, modulus);
			BigNumber2.ReadBytesInto(checksum, 0, checksum.Length, order);
			CipherState2.InitializeBuffer(footer, modulus, ref pointX);
			CipherState2.InitializeBuffer(tag, modulus, ref pointY);
			CipherState2.InitializeBuffer(key, modulus, ref curveA);
			CipherState2.InitializeBuffer(iv, modulus, ref curveB);
			// This is the modulus length in bytes, rounded up: a 256-bit modulus gives (256+7)>>3
			// = 32 and a 521-bit one gives 66. Longer public coordinates fail verification.
			int byteLength = BigNumber2.BitLength(modulus) + 7 >> 3;
			if (blob.Length > byteLength || inputBuffer.Length > byteLength)
			{
				return false;
			}
			CipherState2.InitializeBuffer(blob, modulus, ref publicX);
			CipherState2.InitializeBuffer(inputBuffer, modulus, ref publicY);
			BigNumber2.ReadBytesInto(hash, 0, hash.Length, hashValue);
			BigNumber2.ReadBytesInto(parts.Key, 0, parts.Key.Length, sigR);
			BigNumber2.ReadBytesInto(parts.Iv, 0, parts.Iv.Length, sigS);
			// Encoded signatures, and decryption mode, keep only the leftmost bits of the hash: a
			// 64-byte hash against a 256-bit order gives an excess of 512-256 = 256 bits, which
			// are shifted out. Otherwise a hash above the order is reduced by it.
			if (parsed || !base.IsEncrypting)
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
			// An r or s above the order fails before any point arithmetic.
			if (BigNumber2.IsGreaterThan(sigR, order) || BigNumber2.IsGreaterThan(sigS, order) || BigNumber2.IsNonZero(sigR) || BigNumber2.IsNonZero(sigS))
			{
				return false;
			}
			// The inverse of s from ExtendedGcd is combined with the hash and with r, and each
			// product is reduced by the order, giving the scalars for the base point and the
			// public point.
			BigNumber2.ExtendedGcd(sigS, order, ref temp, ref inverse);
			BigNumber2.ModPow(inverse, hashValue, ref temp);
			BigNumber2.Divide(temp, order, ref scalar1);
			BigNumber2.ModPow(inverse, sigR, ref temp);
			BigNumber2.Divide(temp, order, ref scalar2);
			// Capacity selects one of two routine sets. Both multiply the base point by scalar1
			// and the public point by scalar2, then combine the results into pointX and pointY,
			// overwriting the base point. Any other value throws.
			if (capacity == 24577)
			{
				BinaryFieldMath.ModularExponentiate(pointX, pointY, modulus, curveA, scalar1, flags, ref firstX, ref firstY);
				BinaryFieldMath.ModularExponentiate(publicX, publicY, modulus, curveA, scalar2, flags, ref secondX, ref secondY);
				BinaryFieldMath.ModularSquareAndReduce(firstX, firstY, secondX, secondY, modulus, curveA, flags, ref pointX, ref pointY);
			}
			else if (capacity == 24578)
			{
				BinaryFieldMath.ModExpMain(pointX, pointY, curveA, curveB, modulus, scalar1, flags, ref firstX, ref firstY);
				BinaryFieldMath.ModExpMain(publicX, publicY, curveA, curveB, modulus, scalar2, flags, ref secondX, ref secondY);
				BinaryFieldMath.KaratsubaCombine(firstX, firstY, secondX, secondY, curveA, modulus, flags, ref pointX, ref pointY);
			}
			else
			{
				throw new CryptographicException(TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedState), 7, 1094128895));
			}
			// An empty x from the combination fails; otherwise x reduced by the order must equal
			// r.
			if (pointX.Length == 0)
			{
				return false;
			}
			BigNumber2.Divide(pointX, order, ref temp);
			return BigNumber2.IsEqual(temp, sigR);
		}

		private byte[] DeriveSecret(CipherTransform2 agreement, int kdf, byte[] label, byte[] seed, byte[] hmacKey)
		{
			// Mode 12 needs a non-empty label and a seed of exactly 64 bytes; other modes need
			// only a non-empty label.
			if (kdf == 12)
			{
				if (label == null || seed == null || seed.Length == 0 || label.Length == 0)
				{
					throw new CryptographicException(TDS.Core.TDS_Token.DecodeCachedString(typeof(IStreamBuffer), 7, 1094143372));
				}
				if (seed.Length != 64)
				{
					throw new CryptographicException(MelmeTro.Formatters.toitalic.Ⴃ(991502184, '¨', 2));
				}
			}
			else if (label == null || label.Length <= 0)
			{
				throw new CryptographicException(ReturnValueCommand.DecodeTableEntry(1079321419, 20, 4, 10L));
			}
			this.OpenStorage();
			this.EnsureKeyReady();
			this.ValidateEnvelope(agreement);
			// The shared secret comes from the output buffer and the peer agreement, after the
			// envelope check.
			byte[] secret = (byte[])DeriveSharedSecret(base.OutputBuffer, agreement, false);
			if (kdf == 12)
			{
				// Mode 12 returns 48 bytes from the PRF instead of hashing.
				return ComputeTlsPrf(secret, label, seed, 48) as byte[];
			}
			ICryptoTransform transform = CreateKdfHash(kdf);
			// Modes 7 through 11 create a keyed hash, so hmacKey is set before any data is hashed.
			if (kdf >= 7 && kdf <= 11)
			{
				EvdeFen.Functions.MOD.SetHashKey<KeyedHashAlgorithm>((KeyedHashAlgorithm)transform, hmacKey, 997, 999);
			}
			HashAlgorithm hasher = (HashAlgorithm)transform;
			// The hash input order is label, then secret, then seed as the final block; changing
			// that order changes the derived bytes.
			PushPatternMocker.TransformHashBlock<HashAlgorithm>(hasher, label, 0, label.Length, label, 0, 'ʫ', 661);
			PushPatternMocker.TransformHashBlock<HashAlgorithm>(hasher, secret, 0, secret.Length, secret, 0, '\u0085', 187);
			execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hasher, seed, 0, seed.Length, 72, 87);
			return CryptoHelpers.ComputeHashBytes(hasher) as byte[];
		}
	}
}
