/*
 * Holds the state of one TLS connection: the negotiated version and cipher suite, the randoms, the
 * session id and ticket, the local and peer certificates, and separate read and write
 * record-cipher states. IsClient decides which state receives client-side or server-side keys and
 * which finished label counts as local. InitCipherAlgorithm sets PrfAlgorithm from the write
 * state's parameters and the version. PrfAlgorithm then picks the handshake hash in ComputeHash,
 * the PRF in ComputePrfInternal and the RSA hash in SignHash; until it is set it is 0, which
 * selects MD5SHA1 for hashing. Private helpers turn certificate keys into RSAParameters or
 * DsaParameters for the signing, verifying and encryption methods.
 */
using System;

namespace App.Messaging
{
    internal sealed class TlsContext2
    {

      
		/// <summary>
		/// Version checks compare ProtocolVersion, the two-byte wire value, e.g. 770 is TLS 1.1;
		/// IsTls12 is an exact match, so it is false under TLS 1.3.
		/// </summary>
		public bool IsSsl30()
		{
			return this.ProtocolVersion == 768;
		}

		public bool IsTls10OrLater()
		{
			return this.ProtocolVersion >= 769;
		}

		public bool IsTls11OrLater()
		{
			return this.ProtocolVersion >= 770;
		}

		public bool IsTls12()
		{
			return this.ProtocolVersion == 771;
		}

		public bool IsTls13()
		{
			return TlsContext2.IsTls13Version(this.ProtocolVersion);
		}

		/// <summary>
		/// read selects ReadState's parameters; otherwise WriteState's parameters are returned.
		/// </summary>
		public CipherSuite GetSecurityParameters(bool read)

		{
			if (!read)
			{
				return this.WriteState.Parameters;
			}
			return this.ReadState.Parameters;
		}

		public bool ReadUsesAead()
		{
			return this.ReadState.UsesAead();
		}

		public bool WriteUsesAead()
		{
			return this.WriteState.UsesAead();
		}

		public void SetRsaParameters(System.Security.Cryptography.RSAParameters parameters)
		{
			this.rsaParameters = parameters;
			this.hasRsaParameters = true;
		}

		/// <summary>
		/// The order of checks matters: a PskContext answers first, then a true export check
		/// reports 512, and only otherwise is the modulus read. A client reads it from
		/// LocalCertificate's public key and a server from PeerCertificate's private key. Any
		/// failure while reading, such as a missing certificate, gives 0 rather than an exception.
		/// </summary>
		public int GetRsaKeyBits()
		{
			if (this.PskContext != null)
			{
				return this.PskContext.GetKeyBits();
			}
			if (this.IsRsaKeyLargeEnough())
			{
				return 512;
			}
			int result;
			try
			{
				System.Security.Cryptography.RSAParameters parameters = this.IsClient ? this.GetPublicRsaParameters(this.LocalCertificate) : this.GetPrivateRsaParameters(this.PeerCertificate);
				BigNumber modulus = new BigNumber(1, parameters.Modulus);
				result = modulus.BitLength();
			}
			catch (System.Exception)
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// On a client the pair goes to ReadState and on a server to WriteState. UpdateWriteKeys is
		/// the mirror image, so the same pair lands in opposite directions depending on the role.
		/// </summary>
		public void UpdateReadKeys(byte[] first, byte[] second)

		{
			if (this.IsClient)
			{
				this.ReadState.SetKeys(first, second);
				return;
			}
			this.WriteState.SetKeys(first, second);
		}

		public void UpdateWriteKeys(byte[] first, byte[] second)

		{
			if (this.IsClient)
			{
				this.WriteState.SetKeys(first, second);
				return;
			}
			this.ReadState.SetKeys(first, second);
		}

		/// <summary>
		/// Client: serverKey goes to WriteState and clientKey to ReadState; a server does the
		/// reverse. SwapCipherKeys follows the same pattern for cipher keys.
		/// </summary>
		public void SwapSequenceKeys(byte[] clientKey, byte[] serverKey)

		{
			if (this.IsClient)
			{
				this.WriteState.SetSequenceKey(serverKey);
				this.ReadState.SetSequenceKey(clientKey);
				return;
			}
			this.WriteState.SetSequenceKey(clientKey);
			this.ReadState.SetSequenceKey(serverKey);
		}

		public void SwapCipherKeys(byte[] clientKey, byte[] serverKey)

		{
			if (this.IsClient)
			{
				this.WriteState.SetCipherKey(serverKey);
				this.ReadState.SetCipherKey(clientKey);
				return;
			}
			this.WriteState.SetCipherKey(clientKey);
			this.ReadState.SetCipherKey(serverKey);
		}

		/// <summary>
		/// True for 772 and for the four draft values 32530 to 32533.
		/// </summary>
		public static bool IsTls13Version(short version)

		{
			return version == 772 || version == 32530 || version == 32531 || version == 32532 || version == 32533;
		}

		/// <summary>
		/// Needs WriteState.Parameters and ProtocolVersion to be set first; the result drives
		/// ComputeHash, ComputePrfInternal and SignHash.
		/// </summary>
		public void InitCipherAlgorithm()
		{
			this.PrfAlgorithm = this.WriteState.Parameters.GetPrfAlgorithm((int)this.ProtocolVersion);
		}

		/// <summary>
		/// PrfAlgorithm 0 hashes with the combined MD5SHA1, 1 with SHA256 and 2 with SHA384; any
		/// other value throws MailException with code 276.
		/// </summary>
		public byte[] ComputeHash(byte[] data)
		{
			switch (this.PrfAlgorithm)
			{
				case 0:
				return CryptoHelper.CreateTlsHashAlgorithm("MD5SHA1").ComputeHash(data);
				case 1:
				return CryptoHelper.CreateHashAlgorithm("SHA256").ComputeHash(data);
				case 2:
				return CryptoHelper.CreateHashAlgorithm("SHA384").ComputeHash(data);
			}
			throw new MailException(276, "Unsupported TLS version.");
		}

		/// <summary>
		/// Builds the TLS 1.3 CertificateVerify content: 64 bytes of value 32, a context label, a
		/// zero byte, then the ComputeHash digest of the handshake bytes. The whole buffer is then
		/// hashed with the hash named by ServerVerifyHashId when server is set, else by
		/// ClientVerifyHashId. GetSignatureHashName throws for ids it does not map, such as the
		/// EdDSA schemes.
		/// </summary>
		public byte[] ComputeCertificateVerify(byte[] handshake, bool server)

		{
			byte[] array = this.ComputeHash(handshake);
			ByteBuffer5 buffer = new ByteBuffer5();
			for (int i = 0; i < 64; i++)
			{
				buffer.WriteByte(32);
			}
			// The label depends on both role and flag: a client uses ClientCertVerifyLabel when
			// server is true and ServerCertVerifyLabel otherwise, while a server uses the label
			// that matches the flag.
			if (this.IsClient)
			{
				if (server)
				{
					buffer.Write(TlsConstants2.ClientCertVerifyLabel);
				}
				else
				{
					buffer.Write(TlsConstants2.ServerCertVerifyLabel);
				}
			}
			else
			{
				if (server)
				{
					buffer.Write(TlsConstants2.ServerCertVerifyLabel);
				}
				else
				{
					buffer.Write(TlsConstants2.ClientCertVerifyLabel);
				}
			}
			buffer.WriteByte(0);
			buffer.Write(array);
			return CryptoHelper.CreateHashAlgorithm(TlsConstants2.GetSignatureHashName(server ? this.ServerVerifyHashId : this.ClientVerifyHashId)).ComputeHash(buffer.ToArray());
		}

		/// <summary>
		/// local selects this side's label, otherwise the peer's label is returned. Example: a
		/// client asking for the peer's label gets ServerFinishedLabel, or ServerSenderLabel when
		/// the version is SSL 3.0.
		/// </summary>
		public byte[] GetFinishedLabel(bool local)

		{
			if (local)
			{
				if (this.IsSsl30())
				{
					if (!this.IsClient)
					{
						return TlsConstants2.ServerSenderLabel;
					}
					return TlsConstants2.ClientSenderLabel;
				}
				else
				{
					if (!this.IsClient)
					{
						return TlsConstants2.ServerFinishedLabel;
					}
					return TlsConstants2.ClientFinishedLabel;
				}
			}
			else
			{
				if (this.IsSsl30())
				{
					if (!this.IsClient)
					{
						return TlsConstants2.ClientSenderLabel;
					}
					return TlsConstants2.ServerSenderLabel;
				}
				else
				{
					if (!this.IsClient)
					{
						return TlsConstants2.ClientFinishedLabel;
					}
					return TlsConstants2.ServerFinishedLabel;
				}
			}
		}

		public TlsSession CreateRandomPair()
		{
			return new TlsSession(this.ClientRandom, this.ServerRandom);
		}

		/// <summary>
		/// Copies the session-level fields from other; the read and write states, PskContext, key
		/// material, verify hash ids, IsRenegotiation, VerifyCount and IsClient keep their current
		/// values. Arrays and certificates are shared by reference, not cloned.
		/// </summary>
		public void CopyFrom(TlsContext2 other)
		{
			this.SessionId = other.SessionId;
			this.CipherSuite = other.CipherSuite;
			this.IsResumed = other.IsResumed;
			this.ServerRandom = other.ServerRandom;
			this.rsaParameters = other.rsaParameters;
			this.hasRsaParameters = other.hasRsaParameters;
			this.PeerCertificate = other.PeerCertificate;
			this.LocalCertificate = other.LocalCertificate;
			this.ProtocolVersion = other.ProtocolVersion;
			this.SessionTicket = other.SessionTicket;
			this.ClientRandom = other.ClientRandom;
			this.PrfAlgorithm = other.PrfAlgorithm;
		}

		/// <summary>
		/// Returns false whenever the write state's suite is not an export suite. For export suites
		/// it returns true when there is no peer certificate, when the peer modulus exceeds 512
		/// bits, or when reading the key throws CipherException. Only a peer modulus of 512 bits or
		/// fewer gives false, and other exception types propagate.
		/// </summary>
		public bool IsRsaKeyLargeEnough()

		{
			bool result;
			if (this.WriteState.Parameters.IsExport())
			{
				if (this.PeerCertificate != null)
				{
					try
					{
						System.Security.Cryptography.RSAParameters rSAParameters = this.GetPrivateRsaParameters(this.PeerCertificate);
						BigNumber modulus = new BigNumber(1, rSAParameters.Modulus);
						result = (modulus.BitLength() > 512);
					}
					catch (CipherException)
					{
						result = true;
					}
					return result;
				}
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Creates one 512-bit RSA key per process on first use and hands its exported parameters,
		/// private parts included, to every later caller. The flag is tested again inside the lock,
		/// so two threads that both pass the first check still generate the key only once.
		/// </summary>
		public static System.Security.Cryptography.RSAParameters GetGeneratedRsaParameters()
		{
			if (!TlsContext2.generatedRsaReady)
			{
				object obj = TlsContext2.generatedRsaLock;
				lock (obj)
				{
					if (!TlsContext2.generatedRsaReady)
					{
						RsaProviderBase rsa = (RsaProviderBase)CryptoHelper.CreateAsymmetricAlgorithm("RSA");
						CryptoHelper.SetAsymmetricKeySize(rsa, 512);
						TlsContext2.generatedRsaParameters = rsa.ExportKeyParameters(true);
						TlsContext2.generatedRsaReady = true;
					}
				}
			}
			return TlsContext2.generatedRsaParameters;
		}

		/// <summary>
		/// Puts label in front of seed when label is non-empty, e.g. the 13-byte "master secret"
		/// and a 64-byte seed give a 77-byte input, then derives length bytes from secret.
		/// </summary>
		public byte[] ComputePrf(byte[] secret, byte[] label, byte[] seed, int length)
		{
			byte[] array = seed;
			if (label.Length != 0)
			{
				array = TlsConstants2.ConcatTwoArrays(label, seed);
			}
			return this.ComputePrfInternal(secret, array, length);
		}

		/// <summary>
		/// SSL 3.0 uses DeriveKeyBytes whatever PrfAlgorithm holds; otherwise 1 and 2 select their
		/// own routines, and every other value, 0 included, uses ApplyCascadedCipher.
		/// </summary>
		public byte[] ComputePrfInternal(byte[] secret, byte[] seed, int length)
		{
			byte[] array;
			if (this.IsSsl30())
			{
				array = CipherHelper.DeriveKeyBytes(secret, seed, length);
			}
			else
			{
				if (this.PrfAlgorithm == 1)
				{
					array = CipherHelper.ApplyCipherOne(secret, seed, length);
				}
				else
				{
					if (this.PrfAlgorithm == 2)
					{
						array = CipherHelper.ApplyCipherTwo(secret, seed, length);
					}
					else
					{
						array = CipherHelper.ApplyCascadedCipher(secret, seed, length);
					}
				}
			}
			return array;
		}

		/// <summary>
		/// Only certificates with key type 1 are accepted; any other type throws MailException 278.
		/// The output is written whole because p equals its length. WriteLength adds a length
		/// prefix only for TLS 1.0 and later, so under SSL 3.0 the raw bytes are written.
		/// </summary>
		public void EncryptPublicKey(byte[] data, ByteReader output)

		{
			Certificate2 certificate = this.LocalCertificate;
			byte[] array = null;
			if (certificate.GetKeyType() == 1)
			{
				array = CryptoHelper.EncryptPublicKey(this.GetPublicRsaParameters(certificate), data, false);
				int p = array.Length;
				if (this.IsTls10OrLater())
				{
					output.WriteLength(p);
				}
				output.Write(array, array.Length - p, p);
				return;
			}
			throw new MailException(278, "Public Key Encryption only supported with RSA certificates");
		}

		/// <summary>
		/// Runs DecryptPublicKey with the shared generated key when IsRsaKeyLargeEnough is true,
		/// else with the peer certificate's private parameters, then removes one leading zero byte
		/// from the output.
		/// </summary>
		public byte[] EncryptWithPeerKey(byte[] data)

		{
			Certificate2 certificate = this.PeerCertificate;
			if (certificate.GetKeyType() == 1)
			{
				return TlsContext2.StripLeadingZero(CryptoHelper.DecryptPublicKey(this.IsRsaKeyLargeEnough() ? TlsContext2.GetGeneratedRsaParameters() : this.GetPrivateRsaParameters(certificate), data, false));
			}
			throw new MailException(278, "Public Key Encryption only supported with RSA certificates");
		}

		public bool VerifySignatureLocal(byte[] data, byte[] signature, string hashName)

		{
			return this.VerifySignature(this.LocalCertificate, data, signature, hashName);
		}

		/// <summary>
		/// Key type 1 takes the RSA route. Every other type is treated as DSA, and
		/// GetPublicDsaParameters throws unless the type is 2.
		/// </summary>
		public bool VerifySignature(Certificate2 certificate, byte[] data, byte[] signature, string hashName)
		{
			if (certificate.GetKeyType() == 1)
			{
				return CryptoHelper.VerifySignature(this.GetPublicRsaParameters(certificate), signature, data, hashName);
			}
			return CryptoHelper.VerifySignature(this.GetPublicDsaParameters(certificate), signature, data, hashName);
		}

		/// <summary>
		/// Signs with PeerCertificate's private key. For RSA the hash name follows PrfAlgorithm
		/// (MD5SHA1, SHA256 or SHA384), and under TLS 1.3 it is replaced by the one for
		/// ServerVerifyHashId. For DSA the output is read as a 20-byte r followed by s and
		/// re-encoded as an ASN.1 sequence of the two.
		/// </summary>
		public byte[] SignHash(byte[] hash)

		{
			Certificate2 certificate = this.PeerCertificate;
			if (certificate.GetKeyType() == 1)
			{
				string text = "MD5SHA1";
				if (this.PrfAlgorithm == 1)
				{
					text = "SHA256";
				}
				if (this.PrfAlgorithm == 2)
				{
					text = "SHA384";
				}
				System.Security.Cryptography.RSAParameters rSAParameters = this.GetPrivateRsaParameters(certificate);
				int num = rSAParameters.Modulus.Length;
				if (this.IsTls13())
				{
					text = TlsConstants2.GetSignatureHashName(this.ServerVerifyHashId);
				}
				byte[] array = CryptoHelper.ComputeSignatureNoPadding(rSAParameters, hash, text);
				// Under TLS 1.3, a signature as long as the modulus is returned unchanged and a
				// shorter one goes through PrependZeroIfNegative. Longer signatures, and every
				// signature under earlier versions, lose one leading zero byte.
				if (this.IsTls13())
				{
					if (array.Length == num)
					{
						return array;
					}
					if (array.Length < num)
					{
						return CryptoHelper.PrependZeroIfNegative(array);
					}
				}
				return TlsContext2.StripLeadingZero(array);
			}
			byte[] array2 = CryptoHelper.ComputeSignatureNoPadding(this.GetPrivateDsaParameters(certificate), hash, "SHA1");
			// r is always 20 bytes and s takes the remainder, so an output shorter than 20 bytes
			// gives a negative array size and throws OverflowException.
			byte[] array3 = new byte[20];
			byte[] array4 = new byte[array2.Length - array3.Length];
			ArrayUtil.Copy(array2, 0, array3, 0, array3.Length);
			ArrayUtil.Copy(array2, array3.Length, array4, 0, array4.Length);
			Asn1Buffer sequence = new Asn1Buffer();
			sequence.SetSequenceTag();
			sequence.WriteBytes(array3, 2);
			sequence.WriteBytes(array4, 2);
			return sequence.GetEncodedBytes();
		}

		/// <summary>
		/// Removes a single leading zero byte, e.g. {0, 0x80, 1} gives {0x80, 1}, while {0, 0, 5}
		/// loses only the first zero. Otherwise the same array instance is returned, not a copy. An
		/// empty array throws IndexOutOfRangeException.
		/// </summary>
		public static byte[] StripLeadingZero(byte[] data)
		{
			byte[] result;
			if (data[0] == 0)
			{
				byte[] array = new byte[data.Length - 1];
				ArrayUtil.Copy(data, 1, array, 0, array.Length);
				result = array;
			}
			else
			{
				result = data;
			}
			return result;
		}

		/// <summary>
		/// Takes the modulus from ResolveExpression and D from ResolveCompound. The public exponent
		/// and the CRT values are filled only when the key is an RsaPrivateCrtKeyStructure and stay
		/// null otherwise.
		/// </summary>
		private System.Security.Cryptography.RSAParameters GetPrivateRsaParameters(Certificate2 certificate)

		{
			if (certificate == null)
			{
				throw new MailException(278, "Have no Certificate to get private keys from");
			}
			System.Security.Cryptography.RSAParameters result = default(System.Security.Cryptography.RSAParameters);
			ICompositeSource key = (ICompositeSource)certificate.GetPrivateKey();
			result.Modulus = this.ToUnsignedBytes(key.ResolveExpression());
			result.D = this.ToUnsignedBytes(key.ResolveCompound());
			if (key is RsaPrivateCrtKeyStructure)
			{
				RsaPrivateCrtKeyStructure crtKey = (RsaPrivateCrtKeyStructure)key;
				result.Exponent = this.ToUnsignedBytes(crtKey.GetPublicExponent());
				result.P = this.ToUnsignedBytes(crtKey.GetPrime1());
				result.Q = this.ToUnsignedBytes(crtKey.GetPrime2());
				result.DP = this.ToUnsignedBytes(crtKey.GetExponent1());
				result.DQ = this.ToUnsignedBytes(crtKey.GetExponent2());
				result.InverseQ = this.ToUnsignedBytes(crtKey.GetCoefficient());
			}
			return result;
		}

		/// <summary>
		/// After the type check, parameters stored by SetRsaParameters take precedence over the
		/// certificate's own key. A null public key yields an RSAParameters whose Modulus and
		/// Exponent are null.
		/// </summary>
		private System.Security.Cryptography.RSAParameters GetPublicRsaParameters(Certificate2 certificate)

		{
			if (certificate == null || certificate.GetKeyType() != 1)
			{
				throw new MailException(278, "No RSA Public Key Available");
			}
			if (this.hasRsaParameters)
			{
				return this.rsaParameters;
			}
			RsaPublicKey2 publicKey = (RsaPublicKey2)certificate.GetPublicKey();
			System.Security.Cryptography.RSAParameters result = default(System.Security.Cryptography.RSAParameters);
			if (publicKey != null)
			{
				result.Modulus = this.ToUnsignedBytes(publicKey.ResolveExpression());
				result.Exponent = this.ToUnsignedBytes(publicKey.GetExponent());
			}
			return result;
		}

		/// <summary>
		/// X is filled only when a private key is present, and P, Q and G only when it carries
		/// domain parameters; missing parts are left unset rather than raising an error.
		/// </summary>
		private DsaParameters GetPrivateDsaParameters(Certificate2 certificate)

		{
			if (certificate == null)
			{
				throw new MailException(278, "Have no Certificate to get private keys from");
			}
			DsaPrivateKeyStructure dsaKey = (DsaPrivateKeyStructure)certificate.GetPrivateKey();
			DsaParameters parameters = new DsaParameters();
			IQueryFactory domain = null;
			if (dsaKey != null)
			{
				parameters.X = this.ToUnsignedBytes(dsaKey.GetX());
				domain = dsaKey.GetParameters();
			}
			if (domain != null)
			{
				parameters.P = this.ToUnsignedBytes(domain.BuildSelect());
				parameters.Q = this.ToUnsignedBytes(domain.BuildUpdate());
				parameters.G = this.ToUnsignedBytes(domain.BuildInsert());
			}
			return parameters;
		}

		/// <summary>
		/// Maps the public key the same way, taking Y from BuildRecordSet; a null public key throws
		/// MailException 278.
		/// </summary>
		private DsaParameters GetPublicDsaParameters(Certificate2 certificate)

		{
			if (certificate == null || certificate.GetKeyType() != 2)
			{
				throw new MailException(278, "No DSA Public Key Available");
			}
			IRecordSource dsaPublic = (IRecordSource)certificate.GetPublicKey();
			if (dsaPublic != null)
			{
				DsaParameters parameters = new DsaParameters();
				IQueryFactory domain = null;
				if (dsaPublic != null)
				{
					parameters.Y = this.ToUnsignedBytes(dsaPublic.BuildRecordSet());
					domain = dsaPublic.GetParameters();
				}
				if (domain != null)
				{
					parameters.P = this.ToUnsignedBytes(domain.BuildSelect());
					parameters.Q = this.ToUnsignedBytes(domain.BuildUpdate());
					parameters.G = this.ToUnsignedBytes(domain.BuildInsert());
				}
				return parameters;
			}
			throw new MailException(278, "No DSA Public Key Available");
		}

		/// <summary>
		/// Null passes through as null. Otherwise the value is rebuilt as a positive BigNumber, and
		/// a leading zero byte in its encoding is removed by StripLeadingZero.
		/// </summary>
		private byte[] ToUnsignedBytes(BigNumber value)
		{
			byte[] result;
			if (value == null)
			{
				result = null;
			}
			else
			{
				result = TlsContext2.StripLeadingZero(new BigNumber(1, value.ToByteArray()).ToByteArray());
			}
			return result;
		}
        /// <summary>
        /// Defaults to true. The role decides key direction in the Update and Swap methods, the
        /// finished and CertificateVerify labels, and which certificate GetRsaKeyBits reads.
        /// </summary>
        public bool IsClient = true;

        public TlsContext2()
        {
        }

        public short ProtocolVersion;

        public short CipherSuite;

        public bool IsResumed;

        public byte[] SessionId;

        public byte[] ClientRandom;

        public byte[] ServerRandom;

        public TlsRecordCipher WriteState = new TlsRecordCipher();

        public TlsRecordCipher ReadState = new TlsRecordCipher();

        private System.Security.Cryptography.RSAParameters rsaParameters;

        private bool hasRsaParameters;

        public Certificate2 PeerCertificate;

        public Certificate2 LocalCertificate;

        /// <summary>
        /// Holds 0, 1 or 2 as read by ComputeHash, ComputePrfInternal and SignHash; it is set by
        /// InitCipherAlgorithm or CopyFrom.
        /// </summary>
        public int PrfAlgorithm;

        public byte[] SessionTicket;

        public KeyAgreement2 PskContext;

        public byte[] ClientMacKey;

        public byte[] ServerMacKey;

        public byte[] ClientWriteKey;

        public byte[] ServerWriteKey;

        public byte[] ClientIv;

        public byte[] ServerIv;

        /// <summary>
        /// Signature scheme id that ComputeCertificateVerify resolves through GetSignatureHashName
        /// when server is false.
        /// </summary>
        public int ClientVerifyHashId;

        public byte[] KeyBlock;

        /// <summary>
        /// Scheme id that ComputeCertificateVerify uses when server is true and that SignHash uses
        /// under TLS 1.3.
        /// </summary>
        public int ServerVerifyHashId;

        public bool IsRenegotiation;

        public int VerifyCount;

        /// <summary>
        /// Process-wide cache behind GetGeneratedRsaParameters; generatedRsaReady is set only after
        /// the parameters are stored, inside generatedRsaLock.
        /// </summary>
        private static System.Security.Cryptography.RSAParameters generatedRsaParameters;

        private static object generatedRsaLock = new object();

        private static bool generatedRsaReady = false;

    }
}
