using System;

namespace App.Messaging
{
	/// <summary>
	/// DSA (FIPS 186-2) signatures with SHA-1: the signature is r and s, 20 bytes each. Without an
	/// imported key, a new key of KeySize bits (512 to 1024 in steps of 64) is made on first use.
	/// </summary>
	internal sealed class DsaAlgorithm : AsymmetricCipher
	{
		private const int SubgroupBits = 160;
		private const int PartLength = 20;

		private BigNumber p;
		private BigNumber q;
		private BigNumber g;
		private BigNumber y;
		private BigNumber x;

		public DsaAlgorithm()
		{
			legalKeySizes = new KeySizeRange[] { new KeySizeRange(512, 1024, 64) };
			currentKeySize = 1024;
		}

		public override string GetName()
		{
			return null;
		}

		public override string GetShortName()
		{
			return "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
		}

		/// <summary>
		/// DSA signs SHA-1 digests here, so the name is not used.
		/// </summary>
		public override void SetHashAlgorithm(string hashAlgorithm)
		{
		}

		/// <summary>
		/// As for RSA (RsaProviderBase), the text form is empty; ExportKeyParameters gives the key.
		/// </summary>
		public override string ExportParameters(bool includePrivate)
		{
			return "";
		}

		public DsaParameters ExportKeyParameters(bool includePrivate)
		{
			if (p == null)
			{
				GenerateKey();
			}
			DsaParameters parameters = new DsaParameters();
			parameters.P = CryptoHelper.ToUnsignedBytes(p);
			parameters.Q = CryptoHelper.ToUnsignedBytes(q);
			parameters.G = CryptoHelper.ToUnsignedBytes(g);
			parameters.Y = CryptoHelper.ToUnsignedBytes(y);
			parameters.J = CryptoHelper.ToUnsignedBytes(p.Subtract(BigNumber.One).Divide(q));
			if (includePrivate && x != null)
			{
				parameters.X = CryptoHelper.ToUnsignedBytes(x);
			}
			return parameters;
		}

		public void ImportParameters(DsaParameters parameters)
		{
			if (parameters.P == null || parameters.Q == null || parameters.G == null)
			{
				throw new CipherException("Missing DSA parameters: P, Q and G must be present.");
			}
			if (parameters.Y == null && parameters.X == null)
			{
				throw new CipherException("Missing DSA parameters: Y or X must be present.");
			}
			p = new BigNumber(1, parameters.P);
			q = new BigNumber(1, parameters.Q);
			g = new BigNumber(1, parameters.G);
			x = parameters.X == null ? null : new BigNumber(1, parameters.X);
			y = parameters.Y == null ? g.ModPow(x, p) : new BigNumber(1, parameters.Y);
			currentKeySize = p.BitLength();
		}

		public byte[] SignData(byte[] data)
		{
			return SignHash(CryptoHelper.CreateHashAlgorithm("SHA1").ComputeHash(data));
		}

		public bool VerifyData(byte[] data, byte[] signature)
		{
			return VerifyHash(CryptoHelper.CreateHashAlgorithm("SHA1").ComputeHash(data), signature);
		}

		/// <summary>
		/// Signs the digest; the hash name is not used.
		/// </summary>
		public byte[] SignHash(byte[] hash, string hashName)
		{
			return SignHash(hash);
		}

		/// <summary>
		/// Verifies the signature of the digest; the hash name is not used.
		/// </summary>
		public bool VerifyHash(byte[] hash, string hashName, byte[] signature)
		{
			return VerifyHash(hash, signature);
		}

		private byte[] SignHash(byte[] hash)
		{
			if (p == null)
			{
				GenerateKey();
			}
			if (x == null)
			{
				throw new CipherException("The DSA key has no private part.");
			}
			BigNumber digest = DigestValue(hash);
			BigNumber r;
			BigNumber s;
			do
			{
				BigNumber k = RandomBelow(q);
				r = g.ModPow(k, p).Mod(q);
				s = k.ModInverse(q).Multiply(digest.Add(x.Multiply(r))).Mod(q);
			}
			while (r.Equals(BigNumber.Zero) || s.Equals(BigNumber.Zero));
			byte[] signature = new byte[2 * PartLength];
			CopyPart(r, signature, 0);
			CopyPart(s, signature, PartLength);
			return signature;
		}

		private bool VerifyHash(byte[] hash, byte[] signature)
		{
			if (p == null || signature == null || signature.Length != 2 * PartLength)
			{
				return false;
			}
			byte[] part = new byte[PartLength];
			ArrayUtil.Copy(signature, 0, part, 0, PartLength);
			BigNumber r = new BigNumber(1, part);
			ArrayUtil.Copy(signature, PartLength, part, 0, PartLength);
			BigNumber s = new BigNumber(1, part);
			if (r.CompareTo(BigNumber.Zero) <= 0 || r.CompareTo(q) >= 0 || s.CompareTo(BigNumber.Zero) <= 0 || s.CompareTo(q) >= 0)
			{
				return false;
			}
			BigNumber inverse = s.ModInverse(q);
			BigNumber first = DigestValue(hash).Multiply(inverse).Mod(q);
			BigNumber second = r.Multiply(inverse).Mod(q);
			BigNumber v = g.ModPow(first, p).Multiply(y.ModPow(second, p)).Mod(p).Mod(q);
			return v.Equals(r);
		}

		/// <summary>
		/// The leftmost 160 bits of the digest as a number.
		/// </summary>
		private static BigNumber DigestValue(byte[] hash)
		{
			int length = Math.Min(hash.Length, SubgroupBits / 8);
			byte[] part = new byte[length];
			ArrayUtil.Copy(hash, 0, part, 0, length);
			return new BigNumber(1, part);
		}

		private static void CopyPart(BigNumber value, byte[] target, int offset)
		{
			byte[] bytes = CryptoHelper.ToUnsignedBytes(value);
			ArrayUtil.Copy(bytes, 0, target, offset + PartLength - bytes.Length, bytes.Length);
		}

		/// <summary>
		/// A random number from 1 to limit - 1.
		/// </summary>
		private static BigNumber RandomBelow(BigNumber limit)
		{
			BigNumber value;
			do
			{
				value = new BigNumber(1, CryptoHelper.GenerateRandomBytes((limit.BitLength() + 7) / 8));
			}
			while (value.Equals(BigNumber.Zero) || value.CompareTo(limit) >= 0);
			return value;
		}

		/// <summary>
		/// A prime q of 160 bits, a prime p of KeySize bits with q dividing p - 1, a generator g of
		/// the subgroup of order q, and the key pair x, y = g^x mod p.
		/// </summary>
		private void GenerateKey()
		{
			SecureRandomSource random = new SecureRandomSource();
			BigNumber two = BigNumber.ValueOf(2);
			BigNumber newQ = new BigNumber(SubgroupBits, 80, random);
			BigNumber twiceQ = newQ.Multiply(two);
			BigNumber newP;
			while (true)
			{
				BigNumber candidate = new BigNumber(currentKeySize - 1, random).Add(two.Pow(currentKeySize - 1));
				newP = candidate.Subtract(candidate.Mod(twiceQ).Subtract(BigNumber.One));
				if (newP.BitLength() == currentKeySize && newP.IsProbablePrime(80))
				{
					break;
				}
			}
			BigNumber exponent = newP.Subtract(BigNumber.One).Divide(newQ);
			BigNumber newG;
			BigNumber h = two;
			do
			{
				newG = h.ModPow(exponent, newP);
				h = h.Add(BigNumber.One);
			}
			while (newG.Equals(BigNumber.One));
			p = newP;
			q = newQ;
			g = newG;
			x = RandomBelow(newQ);
			y = g.ModPow(x, p);
		}

		protected override void DisposeCore(bool disposing)
		{
		}
	}
}
