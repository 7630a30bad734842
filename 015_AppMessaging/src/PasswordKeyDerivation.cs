/*
 * Derives a key from a password and salt, either through Pbkdf2Derivation with a keyed hash (mode
 * 1) or through PasswordKeyDeriver (every other mode), which receives the password as text.
 * Callers set the hash index, mode, iteration count, key length, password and salt, call Derive,
 * then read the result through GetKey. Derive checks the settings first and leaves the derived
 * bytes in the key buffer, which GetKey returns raw or passes through ComputeHashBytes.
 * ProcessOption exposes the two boolean flags as named options.
 */
namespace App.Messaging
{
	internal sealed class PasswordKeyDerivation : AuthenticatorSettings
	{
		/// <summary>
		/// Index values taken by SetHashAlgorithm and turned into algorithm names by GetHashName;
		/// Validate allows indexes 7 to 9 only in mode 0.
		/// </summary>
		public const int HmacSha1Index = 0;

		public const int HmacSha224Index = 1;

		public const int DefaultHashIndex = 0;

		public const int PbkdfIndexOne = 1;

		public const int HmacSha256Index = 2;

		public const int HmacSha384Index = 3;

		public const int HmacSha512Index = 4;

		public const int HmacMd5Index = 5;

		public const int HmacRipemd160Index = 6;

		public const int Sha1Index = 7;

		public const int Md5Index = 8;

		public const int Md2Index = 9;

		private int hashAlgorithm;

		private int iterationCount;

		private int keyLength;

		private int derivationMode;

		protected internal CryptoComponentBase host;

		private bool encodeKey;

		private bool allowEmptyPassword;

		private ByteBuffer2 password = new ByteBuffer2();

		private ByteBuffer2 salt = new ByteBuffer2();

		private ByteBuffer2 key = new ByteBuffer2();

		public PasswordKeyDerivation(object owner, object settings)
			: base(settings)
		{
			if (owner is CryptoComponentBase)
			{
				host = (CryptoComponentBase)owner;
			}
			// Defaults are index 0 (HMACSHA1), 10000 iterations, key length 1024 and mode 1, the
			// Pbkdf2Derivation path.
			hashAlgorithm = 0;
			iterationCount = 10000;
			keyLength = 1024;
			derivationMode = 1;
			encodeKey = false;
			allowEmptyPassword = false;
			ResetBuffers();
		}

		public void SetHashAlgorithm(int value)
		{
			hashAlgorithm = value;
		}

		public int GetHashAlgorithm()
		{
			return hashAlgorithm;
		}

		public void SetDerivationMode(int value)
		{
			derivationMode = value;
		}

		public int GetDerivationMode()
		{
			return derivationMode;
		}

		public void SetIterationCount(int value)
		{
			iterationCount = value;
		}

		public int GetIterationCount()
		{
			return iterationCount;
		}

		public void SetKeyLength(int value)
		{
			keyLength = value;
		}

		public int GetKeyLength()
		{
			return keyLength;
		}

		public byte[] GetPassword()
		{
			return password.GetBytes();
		}

		public void SetPassword(byte[] value)
		{
			password.SetBytes(value);
		}

		public void SetSalt(byte[] value)
		{
			salt.SetBytes(value);
		}

		public byte[] GetSalt()
		{
			return salt.GetBytes();
		}

		public byte[] GetKey()
		{
			// When EncodeKey is set, the encoded form of the derived bytes is returned instead
			// of the raw bytes.
			if (encodeKey)
			{
				ByteBuffer2 encoded = new ByteBuffer2();
				SignatureHelpers.ComputeHashBytes(key.GetBytes(), key.Length(), encoded);
				return encoded.GetBytes();
			}
			return key.GetBytes();
		}

		public bool GetEncodeKey()
		{
			return encodeKey;
		}

		public void SetEncodeKey(bool value)
		{
			encodeKey = value;
		}

		public bool GetAllowEmptyPassword()
		{
			return allowEmptyPassword;
		}

		public void SetAllowEmptyPassword(bool value)
		{
			allowEmptyPassword = value;
		}

		public void Reset()
		{
			ResetBuffers();
		}

		public void Derive()
		{
			// Validate runs outside the try, so its CodedExceptions reach the caller unchanged;
			// only a CryptoException from the derivation itself is rewrapped with code 117.
			Validate();
			try
			{
				// Mode 1 passes the key length to Pbkdf2Derivation as it is. Every other mode
				// passes it divided by 8 and the password as text, so 256 becomes 32.
				if (derivationMode == 1)
				{
					Pbkdf2Derivation derivation = new Pbkdf2Derivation();
					// If the derivation throws, SetBytes is never reached and key keeps its
					// previous bytes.
					key.SetBytes(derivation.ComputeDerivedKey(CryptographyHelper.CreateKeyedHashAlgorithm(GetHashName(hashAlgorithm)), password.GetBytes(), salt.GetBytes(), iterationCount, keyLength));
					return;
				}
				key.SetBytes(PasswordKeyDeriver.DeriveKeyBytesCore(iterationCount, GetHashName(hashAlgorithm), password.GetText(), salt.GetBytes(), keyLength / 8, false));
			}
			catch (CryptoException ex)
			{
				throw new CodedException(117, ex.Message);
			}
		}

		protected internal override string ProcessOption(ConfigRequest request)
		{
			if (request.IsNamed("EncodeKey"))
			{
				if (request.IsGet())
				{
					return GetEncodeKey().ToString();
				}
				SetEncodeKey(request.GetBool());
			}
			else if (request.IsNamed("AllowEmptyPassword"))
			{
				if (request.IsGet())
				{
					return GetAllowEmptyPassword().ToString();
				}
				SetAllowEmptyPassword(request.GetBool());
			}
			else
			{
				return base.ProcessOption(request);
			}
			// A set request for either flag answers with an empty string, while a get returns the
			// bool's text.
			return "";
		}

		/// <summary>
		/// Clears password, salt and key together; both the constructor and Reset go through here.
		/// </summary>
		protected internal void ResetBuffers()
		{
			password.Clear();
			salt.Clear();
			key.Clear();
		}

		private void Validate()
		{
			// An empty password is rejected unless AllowEmptyPassword is set.
			if (!allowEmptyPassword && password.Length() <= 0)
			{
				throw new CodedException(116, "No password specified.");
			}
			// The length must be a positive multiple of 8. For example, 100 fails because 100 % 8
			// is 4, and -8 passes the remainder test but fails the lower bound.
			if (keyLength % 8 != 0 || keyLength < 1)
			{
				throw new CodedException(108, "Invalid key length, the value must be divisible by 8.");
			}
			if (derivationMode == 0)
			{
				// Mode 0 accepts only the plain digests SHA1, MD5 and MD2, and caps the length at
				// their digest sizes: 128 for MD5 and MD2, 160 for SHA1.
				if (hashAlgorithm != 7 && hashAlgorithm != 8 && hashAlgorithm != 9)
				{
					throw new CodedException(118, "Invalid hash algorithm for PBKDF1.");
				}
				if (hashAlgorithm == 8 || hashAlgorithm == 9)
				{
					if (keyLength > 128)
					{
						throw new CodedException(108, "Invalid key length, the maximum value is 128.");
					}
				}
				if (hashAlgorithm == 7 && keyLength > 160)
				{
					throw new CodedException(108, "Invalid key length, the maximum value is 160.");
				}
			}
			else if (derivationMode == 1 && (hashAlgorithm == 7 || hashAlgorithm == 8 || hashAlgorithm == 9))
			{
				// Mode 1 rejects the three plain digests that mode 0 requires.
				throw new CodedException(118, "Invalid hash algorithm for PBKDF2.");
			}
		}

		private string GetHashName(int index)
		{
			// The name goes to CryptographyHelper or PasswordKeyDeriver; any index outside 0 to 9
			// yields an empty name.
			switch (index)
			{
			case 0:
				return "HMACSHA1";
			case 1:
				return "HMACSHA224";
			case 2:
				return "HMACSHA256";
			case 3:
				return "HMACSHA384";
			case 4:
				return "HMACSHA512";
			case 5:
				return "HMACMD5";
			case 6:
				return "HMACRIPEMD160";
			case 7:
				return "SHA1";
			case 8:
				return "MD5";
			case 9:
				return "MD2";
			default:
				return "";
			}
		}
	}
}
