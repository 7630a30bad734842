/*
 * Holds the negotiated state of one TLS connection and performs its crypto steps: version,
 * randoms, session data, certificates, PRF choice and the client and server CipherState objects.
 * UseClientKeys chooses which CipherState receives each key, MAC key and IV, and which finished or
 * CertificateVerify label applies. SelectPrfVersion fills CipherSuite from the client cipher
 * factory, and DigestPrf, PrfForVersion and SignHash branch on that value, so it must run after
 * ProtocolVersion is set. RSA and DSA key material is turned from CertificateHolder objects into
 * parameter structures through ToUnsignedBytes. A 512-bit RSA key is generated once per process
 * for the export path.
 */
using System;
using System.Security.Cryptography;

namespace App.Messaging
{
internal sealed class TlsContext
{
	/// <summary>
	/// Lock and flag for the double-checked, one-time creation of cachedRsaParameters, which every
	/// TlsContext shares.
	/// </summary>
	private static object syncRoot = new object();

	private static bool rsaParametersCached = false;

	public bool IsExtendedMasterSecret;

	/// <summary>
	/// Wire version number, 768 for SSL 3.0 through 772 for TLS 1.3, which the Is* helpers test.
	/// </summary>
	public short ProtocolVersion;

	public short ServerVersion;

	public byte[] SessionId;

	public byte[] SessionHash;

	public byte[] ClientRandom;

	public byte[] ServerRandom;

	public CertificateHolder LocalCertificate;

	/// <summary>
	/// Despite its name, this holds the PRF type from GetPrfType: 0 selects MD5SHA1, 1 selects
	/// SHA-256 and 2 selects SHA-384 in DigestPrf, SignHash and PrfForVersion.
	/// </summary>
	public int CipherSuite;

	public CertificateHolder PeerCertificate;

	/// <summary>
	/// Set only through SetPrivateRsaParameters. Once the flag is set, GetPublicRsaParameters
	/// returns this value for any RSA certificate instead of reading the certificate's key.
	/// </summary>
	private System.Security.Cryptography.RSAParameters privateRsaParameters;

	private bool hasPrivateRsaParameters;

	/// <summary>
	/// When non-null, GetRsaKeyBits takes the key size from here and does not look at the
	/// certificates.
	/// </summary>
	public KeyAgreement SecurityParameters;

	public byte[] ClientWriteMac;

	public byte[] ServerWriteMac;

	public byte[] ClientWriteIv;

	public byte[] ServerWriteIv;

	public byte[] PreMasterSecret;

	public byte[] MasterSecret;

	public int SignatureAlgorithm;

	public byte[] ExporterSecret;

	public int HashAlgorithmId;

	public bool IsResumed;

	public int KeyLength;

	public byte[] ExportedBlock;

	private static RSAParameters cachedRsaParameters;

	/// <summary>
	/// Default true. It flips which CipherState the Apply, SetMacKeys and SetIvs methods write, and
	/// which labels SenderLabelFor and CertificateVerifyHash pick.
	/// </summary>
	public bool UseClientKeys = true;

	public CipherState ClientCipherState = new CipherState();

	public CipherState ServerCipherState = new CipherState();

	public bool IsSsl30()
	{
		return ProtocolVersion == 768;
	}

	/// <summary>
	/// Also true for TLS 1.3 (772), because this is a &gt;= test.
	/// </summary>
	public bool IsTls10OrLater()
	{
		return ProtocolVersion >= 769;
	}

	public bool IsTls11OrLater()
	{
		return ProtocolVersion >= 770;
	}

	/// <summary>
	/// Exact match, so TLS 1.3 returns false.
	/// </summary>
	public bool IsTls12()
	{
		return ProtocolVersion == 771;
	}

	public bool IsTls13()
	{
		return IsTls13Version((int)ProtocolVersion);
	}

	public CipherStateFactory GetCipherState(bool server)
	{
		if (!server)
		{
			return ClientCipherState.Factory;
		}
		return ServerCipherState.Factory;
	}

	public bool ClientIsWriteCipher()
	{
		return ServerCipherState.IsWriteCipher();
	}

	public bool ServerIsWriteCipher()
	{
		return ClientCipherState.IsWriteCipher();
	}

	public void SetPrivateRsaParameters(System.Security.Cryptography.RSAParameters parameters)
	{
		this.privateRsaParameters = parameters;
		hasPrivateRsaParameters = true;
	}

	/// <summary>
	/// Tries three sources in order: SecurityParameters, then a fixed 512 for an export cipher
	/// whose RSA key is large, then the bit length of a certificate's RSA modulus. For example, a
	/// 256-byte modulus with its top bit set gives 2048.
	/// </summary>
	public int GetRsaKeyBits()
	{
		if (SecurityParameters != null)
		{
			return SecurityParameters.GetKeySizeBits();
		}
		if (IsLargeRsaKey())
		{
			return 512;
		}
		// With UseClientKeys it reads the local certificate's public parameters, otherwise the
		// peer certificate's private ones.
		try
		{
			System.Security.Cryptography.RSAParameters parameters = (UseClientKeys ? this.GetPublicRsaParameters(LocalCertificate) : GetPrivateRsaParameters(PeerCertificate));
			return new BigNumber2(1, parameters.Modulus).BitLength();
		}
		catch (System.Exception)
		{
			// Any failure reading the key, such as a missing certificate, gives 0 instead of an
			// exception.
			return 0;
		}
	}

	/// <summary>
	/// When UseClientKeys is true, these keys go to ServerCipherState, and ApplyServerKeys writes
	/// ClientCipherState. When it is false, the targets swap.
	/// </summary>
	public void ApplyClientKeys(byte[] first, byte[] second)
	{
		if (UseClientKeys)
		{
			ServerCipherState.SetKeys(first, second);
		}
		else
		{
			ClientCipherState.SetKeys(first, second);
		}
	}

	public void ApplyServerKeys(byte[] first, byte[] second)
	{
		if (UseClientKeys)
		{
			ClientCipherState.SetKeys(first, second);
		}
		else
		{
			ServerCipherState.SetKeys(first, second);
		}
	}

	/// <summary>
	/// When UseClientKeys is true, the client state gets the second key and the server state the
	/// first. When it is false, the client state gets the first. SetIvs follows the same pattern.
	/// </summary>
	public void SetMacKeys(byte[] first, byte[] second)
	{
		if (UseClientKeys)
		{
			ClientCipherState.SetMacKey(second);
			ServerCipherState.SetMacKey(first);
		}
		else
		{
			ClientCipherState.SetMacKey(first);
			ServerCipherState.SetMacKey(second);
		}
	}

	public void SetIvs(byte[] first, byte[] second)
	{
		if (UseClientKeys)
		{
			ClientCipherState.SetIv(second);
			ServerCipherState.SetIv(first);
		}
		else
		{
			ClientCipherState.SetIv(first);
			ServerCipherState.SetIv(second);
		}
	}

	public static bool IsTls13Version(int version)
	{
		return version == 772;
	}

	/// <summary>
	/// Needs ProtocolVersion and ClientCipherState.Factory to be set first. Every CipherSuite-based
	/// branch relies on the value stored here.
	/// </summary>
	public void SelectPrfVersion()
	{
		CipherSuite = ClientCipherState.Factory.GetPrfType((int)ProtocolVersion);
	}

	/// <summary>
	/// Hashes data with the algorithm for the current CipherSuite value; any value other than 0, 1
	/// or 2 throws.
	/// </summary>
	public byte[] DigestPrf(byte[] data)
	{
		switch (CipherSuite)
		{
		case 2:
			return CryptographyHelper.CreateHashAlgorithm("SHA384").ComputeHash(data);
		case 1:
			return CryptographyHelper.CreateHashAlgorithm("SHA256").ComputeHash(data);
		case 0:
			return CryptographyHelper.CreateTlsHashAlgorithm("MD5SHA1").ComputeHash(data);
		}
		throw new CodedException(276, "Unsupported TLS version.");
	}

	/// <summary>
	/// Builds the TLS 1.3 CertificateVerify content: 64 bytes of value 32, a context string, one
	/// zero byte, then the transcript hash from DigestPrf. It returns the hash of that content, not
	/// the content itself.
	/// </summary>
	public byte[] CertificateVerifyHash(byte[] data, bool client)
	{
		byte[] transcriptHash = DigestPrf(data);
		ByteBuffer4 buffer = new ByteBuffer4();
		for (int i = 0; i < 64; i++)
		{
			buffer.AppendByte(32);
		}
		// With UseClientKeys, client=true picks the client context. Without UseClientKeys the
		// choice reverses.
		if (UseClientKeys)
		{
			if (client)
			{
				buffer.Append(TlsConstants.ClientCertVerifyContext);
			}
			else
			{
				buffer.Append(TlsConstants.ServerCertVerifyContext);
			}
		}
		else if (client)
		{
			buffer.Append(TlsConstants.ServerCertVerifyContext);
		}
		else
		{
			buffer.Append(TlsConstants.ClientCertVerifyContext);
		}
		buffer.AppendByte(0);
		buffer.Append(transcriptHash);
		// The hash comes from HashAlgorithmId for the client case and from SignatureAlgorithm
		// otherwise. It throws for Ed25519 or Ed448 ids, which HashAlgorithmName does not map.
		return CryptographyHelper.CreateHashAlgorithm(TlsConstants.HashAlgorithmName(client ? HashAlgorithmId : SignatureAlgorithm)).ComputeHash(buffer.ToArray());
	}

	/// <summary>
	/// For the local side with UseClientKeys, the client label is returned. The remote side, or
	/// UseClientKeys false, gives the server label, and both false gives the client label again.
	/// SSL 3.0 returns the four-byte sender values instead of the finished labels.
	/// </summary>
	public byte[] SenderLabelFor(bool local)
	{
		if (local)
		{
			if (IsSsl30())
			{
				if (!UseClientKeys)
				{
					return TlsConstants.ServerSenderLabel;
				}
				return TlsConstants.ClientSenderLabel;
			}
			if (!UseClientKeys)
			{
				return TlsConstants.ServerFinishedLabel;
			}
			return TlsConstants.ClientFinishedLabel;
		}
		if (IsSsl30())
		{
			if (!UseClientKeys)
			{
				return TlsConstants.ClientSenderLabel;
			}
			return TlsConstants.ServerSenderLabel;
		}
		if (!UseClientKeys)
		{
			return TlsConstants.ClientFinishedLabel;
		}
		return TlsConstants.ServerFinishedLabel;
	}

	public TlsSession CreateSessionKeys()
	{
		return new TlsSession(this.SessionId, SessionHash);
	}

	/// <summary>
	/// Copies the listed fields by reference, so the byte arrays are shared with other. It does not
	/// copy keys, secrets, cipher states, UseClientKeys, SecurityParameters, HashAlgorithmId or
	/// SignatureAlgorithm.
	/// </summary>
	public void CopyFrom(TlsContext other)
	{
		ClientRandom = other.ClientRandom;
		ServerVersion = other.ServerVersion;
		IsExtendedMasterSecret = other.IsExtendedMasterSecret;
		SessionHash = other.SessionHash;
		privateRsaParameters = other.privateRsaParameters;
		hasPrivateRsaParameters = other.hasPrivateRsaParameters;
		PeerCertificate = other.PeerCertificate;
		LocalCertificate = other.LocalCertificate;
		ProtocolVersion = other.ProtocolVersion;
		ServerRandom = other.ServerRandom;
		SessionId = other.SessionId;
		CipherSuite = other.CipherSuite;
	}

	/// <summary>
	/// Only export ciphers can return true. The key counts as large when the peer certificate is
	/// missing, when its modulus is over 512 bits, or when reading it raises CryptoException. For
	/// example, 1024 bits gives true and 512 gives false.
	/// </summary>
	public bool IsLargeRsaKey()
	{
		if (ClientCipherState.Factory.IsExportCipher())
		{
			if (PeerCertificate != null)
			{
				try
				{
					System.Security.Cryptography.RSAParameters rsaParameters = this.GetPrivateRsaParameters(PeerCertificate);
					return new BigNumber2(1, rsaParameters.Modulus).BitLength() > 512;
				}
				catch (CryptoException)
				{
					// Only CryptoException is caught here; other exceptions from reading the key
					// propagate.
					return true;
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Generates a 512-bit RSA key pair, including its private parts, on first use. The inner check
	/// under the lock keeps two threads from both generating one.
	/// </summary>
	public static System.Security.Cryptography.RSAParameters GetCachedRsaParameters()
	{
		if (!rsaParametersCached)
		{
			lock (syncRoot)
			{
				if (!rsaParametersCached)
				{
					IAsymmetricCipher rsa = (IAsymmetricCipher)CryptographyHelper.CreateAsymmetricAlgorithm("RSA");
					CryptographyHelper.SetAsymmetricKeySize((AsymmetricAlgorithmBase)rsa, 512);
					cachedRsaParameters = rsa.ExportParameters(true);
					rsaParametersCached = true;
				}
			}
		}
		return cachedRsaParameters;
	}

	/// <summary>
	/// A non-empty label is put in front of the seed, e.g. a 13-byte label and a 64-byte seed give
	/// a 77-byte PRF input. With an empty label, the seed array is passed through as-is.
	/// </summary>
	public byte[] PrfWithSeed(byte[] secret, byte[] label, byte[] seed, int length)
	{
		byte[] array = seed;
		if (label.Length != 0)
		{
			array = TlsConstants.ConcatBytes(label, seed);
		}
		return PrfForVersion(secret, array, length);
	}

	/// <summary>
	/// SSL 3.0 is checked first, whatever CipherSuite holds. Otherwise 1 and 2 pick the HMAC PRF
	/// variants, and any other value uses TlsPrf.
	/// </summary>
	public byte[] PrfForVersion(byte[] secret, byte[] seed, int length)
	{
		if (IsSsl30())
		{
			return KeyDerivation2.DeriveKeyBytes(secret, seed, length);
		}
		if (CipherSuite == 1)
		{
			return KeyDerivation2.HmacPrfA(secret, seed, length);
		}
		if (CipherSuite == 2)
		{
			return KeyDerivation2.HmacPrfB(secret, seed, length);
		}
		return KeyDerivation2.TlsPrf(secret, seed, length);
	}

	/// <summary>
	/// RSA-encrypts data with the LocalCertificate public parameters, or with the stored parameters
	/// if SetPrivateRsaParameters was called. Only key type 1 is accepted; others throw. A null
	/// LocalCertificate throws on GetKeyType.
	/// </summary>
	public void EncryptPublicKey(byte[] data, PacketBuffer output)
	{
		CertificateHolder certificate = LocalCertificate;
		byte[] array = null;
		if (certificate.GetKeyType() == 1)
		{
			array = CryptographyHelper.EncryptPublicData(this.GetPublicRsaParameters(certificate), data, false);
			int length = array.Length;
			// TLS 1.0 and later put a 2-byte length before the ciphertext. SSL 3.0 writes the
			// ciphertext bare.
			if (IsTls10OrLater())
			{
				output.AppendUInt16(length);
			}
			// length equals array.Length, so the offset is 0 and the whole ciphertext is written.
			output.WriteRange(array, array.Length - length, length);
			return;
		}
		throw new CodedException(278, "Public Key Encryption only supported with RSA certificates");
	}

	/// <summary>
	/// Decrypts with the peer certificate's RSA private key, or with the shared 512-bit key when
	/// IsLargeRsaKey is true. Then it removes one leading zero byte from the result.
	/// </summary>
	public byte[] DecryptPublicKey(byte[] data)
	{
		CertificateHolder certificate = this.PeerCertificate;
		if (certificate.GetKeyType() == 1)
		{
			return StripLeadingZero(CryptographyHelper.DecryptPublicData(IsLargeRsaKey() ? GetCachedRsaParameters() : GetPrivateRsaParameters(certificate), data, false));
		}
		throw new CodedException(278, "Public Key Encryption only supported with RSA certificates");
	}

	public bool VerifySignature(byte[] signature, byte[] data, string hashName)
	{
		return VerifyWithCertificate(LocalCertificate, signature, data, hashName);
	}

	/// <summary>
	/// Key type 1 verifies with RSA, type 3 with the key from KeyCodec, and any other type goes to
	/// the DSA path. That path throws unless the type is 2.
	/// </summary>
	public bool VerifyWithCertificate(CertificateHolder certificate, byte[] signature, byte[] data, string hashName)
	{
		if (certificate.GetKeyType() == 1)
		{
			// PSS padding is used only when IsRsaPssScheme accepts SignatureAlgorithm, which means
			// TLS 1.3 with id 2052 to 2054.
			return CryptographyHelper.VerifyDataWithOptions(this.GetPublicRsaParameters(certificate), data, signature, hashName, IsRsaPssScheme(SignatureAlgorithm), hashName, -1);
		}
		if (certificate.GetKeyType() == 3)
		{
			return CryptographyHelper.VerifyDataDefault(GetCertificatePublicKey(certificate), data, signature, hashName);
		}
		return CryptographyHelper.VerifyDataDefault(GetPublicDsaParameters(certificate), data, signature, hashName);
	}

	/// <summary>
	/// Signs with the PeerCertificate key. The RSA and type-3 paths pick the hash from CipherSuite
	/// (MD5SHA1, SHA256 or SHA384). In TLS 1.3 the name from HashAlgorithmId replaces it.
	/// </summary>
	public byte[] SignHash(byte[] data)
	{
		CertificateHolder certificate = this.PeerCertificate;
		string text;
		switch (certificate.GetKeyType())
		{
		case 1:
		{
			text = "MD5SHA1";
			if (CipherSuite == 1)
			{
				text = "SHA256";
			}
			if (CipherSuite == 2)
			{
				text = "SHA384";
			}
			System.Security.Cryptography.RSAParameters rsaKeyParameters = this.GetPrivateRsaParameters(certificate);
			if (IsTls13())
			{
				text = TlsConstants.HashAlgorithmName(HashAlgorithmId);
			}
			// PSS padding only when TLS 1.3 and HashAlgorithmId is 2052 to 2054.
			return CryptographyHelper.SignDataWithFlag(rsaKeyParameters, data, text, IsRsaPssScheme(HashAlgorithmId));
		}
		case 3:
		{
			string text2 = "MD5SHA1";
			if (CipherSuite == 1)
			{
				text2 = "SHA256";
			}
			if (CipherSuite == 2)
			{
				text2 = "SHA384";
			}
			if (IsTls13())
			{
				text2 = TlsConstants.HashAlgorithmName(HashAlgorithmId);
			}
			return CryptographyHelper.SignDataWithOptions(this.GetCertificatePublicKey(certificate), data, text2, false, null, 0, true);
		}
		default:
		{
			// The DSA signature is made over SHA1. The raw output is split into its first 20 bytes
			// and the rest, e.g. 40 bytes gives two 20-byte halves. Output shorter than 20 bytes
			// makes array3's length negative, which throws OverflowException.
			byte[] array = CryptographyHelper.SignDataWithName(this.GetPrivateDsaParameters(certificate), data, "SHA1");
			byte[] array2 = new byte[20];
			byte[] array3 = new byte[array.Length - array2.Length];
			ArrayUtil.Copy(array, 0, array2, 0, array2.Length);
			ArrayUtil.Copy(array, array2.Length, array3, 0, array3.Length);
			// Wraps the two halves as a sequence of two tag-2 elements (INTEGER in ASN.1).
			Asn1Writer writer = new Asn1Writer();
			writer.BeginSequence();
			writer.WriteTaggedBytes(array2, 2);
			writer.WriteTaggedBytes(array3, 2);
			return writer.GetEncodedBytes();
		}
		}
	}

	/// <summary>
	/// Removes exactly one leading zero byte, e.g. {0,0,5} becomes {0,5}. An empty array throws
	/// IndexOutOfRangeException on data[0].
	/// </summary>
	public static byte[] StripLeadingZero(byte[] data)
	{
		if (data[0] == 0)
		{
			byte[] array = new byte[data.Length - 1];
			ArrayUtil.Copy(data, 1, array, 0, array.Length);
			return array;
		}
		return data;
	}

	/// <summary>
	/// A null certificate throws. A private key that is not an RsaPrivateKeyStructure throws on the
	/// cast. Only the extended key type fills Exponent and the CRT fields; otherwise they stay
	/// null.
	/// </summary>
	private System.Security.Cryptography.RSAParameters GetPrivateRsaParameters(CertificateHolder certificate)
	{
		if (certificate == null)
		{
			throw new CodedException(278, "Have no Certificate to get private keys from");
		}
		System.Security.Cryptography.RSAParameters result = default(System.Security.Cryptography.RSAParameters);
		RsaPrivateKeyStructure privateKey = (RsaPrivateKeyStructure)certificate.GetPrivateKey();
		result.Modulus = this.ToUnsignedBytes(privateKey.GetModulus());
		result.D = this.ToUnsignedBytes(privateKey.GetPrivateExponent());
		if (privateKey is RsaPrivateKeyExtended)
		{
			RsaPrivateKeyExtended extendedKey = (RsaPrivateKeyExtended)privateKey;
			result.Exponent = this.ToUnsignedBytes(extendedKey.GetPublicExponent());
			result.P = this.ToUnsignedBytes(extendedKey.GetPrime1());
			result.Q = this.ToUnsignedBytes(extendedKey.GetPrime2());
			result.DP = this.ToUnsignedBytes(extendedKey.GetExponent1());
			result.DQ = this.ToUnsignedBytes(extendedKey.GetExponent2());
			result.InverseQ = this.ToUnsignedBytes(extendedKey.GetCoefficient());
		}
		return result;
	}

	/// <summary>
	/// Needs an RSA certificate (key type 1). If the certificate has no key, the result comes back
	/// with a null Modulus and Exponent.
	/// </summary>
	private System.Security.Cryptography.RSAParameters GetPublicRsaParameters(CertificateHolder certificate)
	{
		if (certificate != null && certificate.GetKeyType() == 1)
		{
			if (hasPrivateRsaParameters)
			{
				return this.privateRsaParameters;
			}
			RsaKey rsaCertificate = (RsaKey)certificate.GetAsymmetricKey();
			System.Security.Cryptography.RSAParameters result = default(System.Security.Cryptography.RSAParameters);
			if (rsaCertificate != null)
			{
				result.Modulus = ToUnsignedBytes(rsaCertificate.GetModulus());
				result.Exponent = ToUnsignedBytes(rsaCertificate.GetPublicExponent());
			}
			return result;
		}
		throw new CodedException(278, "No RSA Public Key Available");
	}

	/// <summary>
	/// Fills X and the P, Q and G domain values. A null private key or null domain leaves those
	/// fields unset instead of throwing.
	/// </summary>
	private DhPublicParameters GetPrivateDsaParameters(CertificateHolder certificate)
	{
		if (certificate == null)
		{
			throw new CodedException(278, "Have no Certificate to get private keys from");
		}
		global::DsaKeyParameters privateKey = (global::DsaKeyParameters)certificate.GetPrivateKey();
		DhPublicParameters parameters = new DhPublicParameters();
		DsaParameterSet domain = null;
		if (privateKey != null)
		{
			parameters.X = this.ToUnsignedBytes(privateKey.GetX());
			domain = privateKey.GetParameters();
		}
		if (domain != null)
		{
			parameters.P = this.ToUnsignedBytes(domain.GetP());
			parameters.Q = this.ToUnsignedBytes(domain.GetQ());
			parameters.G = this.ToUnsignedBytes(domain.GetG());
		}
		return parameters;
	}

	/// <summary>
	/// Throws unless the certificate has key type 2 and a non-null key. It fills Y plus the P, Q
	/// and G domain values.
	/// </summary>
	private DhPublicParameters GetPublicDsaParameters(CertificateHolder certificate)
	{
		if (certificate != null && certificate.GetKeyType() == 2)
		{
			DsaKey2 publicKey = (DsaKey2)certificate.GetAsymmetricKey();
			if (publicKey != null)
			{
				DsaParameterSet domain = null;
				DhPublicParameters parameters = new DhPublicParameters();
				if (publicKey != null)
				{
					parameters.Y = this.ToUnsignedBytes(publicKey.GetY());
					domain = publicKey.GetParameters();
				}
				if (domain != null)
				{
					parameters.P = this.ToUnsignedBytes(domain.GetP());
					parameters.Q = this.ToUnsignedBytes(domain.GetQ());
					parameters.G = this.ToUnsignedBytes(domain.GetG());
				}
				return parameters;
			}
		}
		throw new CodedException(278, "No DSA Public Key Available");
	}

	private DsaPublicKey GetCertificatePublicKey(CertificateHolder certificate)
	{
		return (DsaPublicKey)KeyCodec.GetPublicKey(certificate);
	}

	/// <summary>
	/// Returns null for null. Otherwise it re-encodes the value with sign 1 and removes one leading
	/// zero byte if present, e.g. {0,128} becomes {128}, so the parameter fields get no sign byte.
	/// </summary>
	private byte[] ToUnsignedBytes(BigNumber2 value)
	{
		if (value == null)
		{
			return null;
		}
		byte[] number = value.ToByteArray();
		return StripLeadingZero(new BigNumber2(1, number).ToByteArray());
	}

	/// <summary>
	/// Always false before TLS 1.3, whatever the scheme id.
	/// </summary>
	private bool IsRsaPssScheme(int scheme)
	{
		return IsTls13() && (scheme == 2052 || scheme == 2053 || scheme == 2054);
	}
}
}
