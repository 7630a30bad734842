namespace App.Messaging
{
	// Parameter set for PKCS#5 V2.1 PBKDF2 function. This function derives a secret key
	// from password and salt. Currently HmacSHA1 is only supported.
	internal sealed class KeyDerivation
	{
		internal byte[] Secret;
		internal byte[] Seed;
		internal int Iterations;

		public KeyDerivation()
		{
		}

		public KeyDerivation(byte[] password, byte[] salt, int iterationCount)
		{
			Secret = password;
			Seed = salt;
			Iterations = iterationCount;
		}

		public void SetSecret(byte[] byteOfPassword)
		{
			Secret = byteOfPassword;
		}

		public void SetSeed(byte[] byteOfSalt)
		{
			Seed = byteOfSalt;
		}

		public void SetIterations(int iterationCount)
		{
			Iterations = iterationCount;
		}

		private byte[] ComputeHmac(byte[] key, byte[] text)
		{
			HmacSha12 hmacProc = new HmacSha12(key);
			return hmacProc.ComputeHash(text);
		}

		private byte[] ComputeBlock(byte[] password, byte[] salt, int n)
		{
			// The block number goes in the last of four trailing bytes, so only its low byte is
			// kept; block 256 would write the same suffix as block 0.
			byte[] iSalt = new byte[salt.Length + 4];
			ArrayUtil.Copy(salt, 0, iSalt, 0, salt.Length);
			iSalt[salt.Length + 3] = (byte)n;
			byte[] u = iSalt;
			// Twenty bytes matches the HMAC-SHA1 output that is XORed into it.
			byte[] returnOct = new byte[20];
			// With zero or fewer iterations the block stays all zero.
			for (int j = 1; j <= Iterations; j++)
			{
				u = ComputeHmac(password, u);
				for (int i = 0; i < u.Length; i++)
				{
					returnOct[i] ^= u[i];
				}
			}
			return returnOct;
		}

		// Read keying material.
		public byte[] DeriveKey(int length)
		{
			int wordLength = 20;
			// Block count rounded up: for 45 bytes, l = 1 + 44/20 = 3.
			int l = 1 + (length - 1) / wordLength;
			// Bytes unused in the last block: 20*3 - 45 = 15, so o = 5 bytes are taken from block
			// 3.
			int r = wordLength * l - length;
			int o = wordLength - r;
			byte[] returnOct = new byte[length];
			for (int i = 0; i < l; i++)
			{
				// Block numbers start at 1, as the loop counter plus one.
				byte[] encrypt = ComputeBlock(Secret, Seed, i + 1);
				int j = wordLength;
				if (i + 1 == l)
				{
					j = o;
				}
				ArrayUtil.Copy(encrypt, 0, returnOct, wordLength * i, j);
			}
			return returnOct;
		}
	}
}
