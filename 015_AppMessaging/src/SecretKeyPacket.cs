/*
 * Models an OpenPGP secret-key packet by extending PublicKeyPacket with an S2K usage octet, a
 * symmetric cipher id, an optional S2K specifier and a secretData buffer that holds the secret
 * fields, either plain or encrypted. ReadBody and WriteBody move these fields to and from the
 * packet body after the public part, and the getters call EnsureParsed first so they see parsed
 * values. DecryptSecretData turns secretData into the d, p, q, u or x values and checks a 2-byte
 * or 20-byte checksum. EncryptSecretData does the reverse and requires those values to be present
 * first. SetPublicKeyParameters and GetKeyParameters convert between these values and
 * RSAParameters, DhPublicParameters or ElGamalParameters, and version 3 packets take separate
 * paths that accept only algorithm 1.
 */
namespace App.Messaging
{
	using System;
	
	
	/// <summary> 
	/// 
	/// Secret-Key Packet (Tag 5) <br/>
	/// 5.5.1.3. Secret-Key Packet (Tag 5) <br/>
	/// 
	/// <p/>
	/// A Secret-Key packet contains all the information that is found in a
	/// Public-Key packet, including the public-key material, but also
	/// includes the secret-key material after all the public-key fields.
	/// Since the key material must be protected, it is encrypted before being
	/// written to the secret key ring file.
	/// </summary>
	internal class SecretKeyPacket:PublicKeyPacket {
		/// <summary>
		/// New packets default to tag 5, usage 0xFE and cipher id 3. EncryptSecretData therefore
		/// takes the S2K path with the 20-byte SHA-1 check unless SetS2kUsage changes the usage.
		/// </summary>
		public SecretKeyPacket():base() {
			this.SetTag(5);
			s2kUsage = 0xFE;
			symmetricAlgorithm = 0x03;
			this.parsedLength = 0; // parsed length
		}
		
		/// <summary> 
		/// Returns the Octet-value telling which secret key encryption method was used.
		/// </summary>
		public int IsSubpacket() {
			// The returned value is the usage octet. 0 means the secret fields are stored in the
			// clear, 0xFE and 0xFF mean the key is derived through stringToKey, and any other
			// value is the cipher id itself, which is how ReadBody reads it.
			EnsureParsed();
			return s2kUsage;
		}
		
		/// <summary> 
		/// Sets the Octet-value telling which secret key encryption method was used.
		/// </summary>
		public void SetS2kUsage(int s2kUsage) {
			// MarkDirty runs only when the value actually changes. secretData is not touched here,
			// so EncryptSecretData must run afterwards for the stored bytes to match the new
			// usage.
			if (this.s2kUsage != s2kUsage) {
				this.s2kUsage = s2kUsage;
				MarkDirty();
			}
		}
		
		/// <summary> 
		/// Returns the Symmetric encryption algorithm Tag
		/// </summary>
		public int GetSymmetricAlgorithm() {
			EnsureParsed();
			return symmetricAlgorithm;
		}
		
		/// <summary> 
		/// Sets the Symmetric encryption algorithm Tag
		/// </summary>
		public void SetSymmetricAlgorithm(int encAlgo) {
			// Only a real change calls MarkDirty. The stored secretData stays encrypted under the
			// old cipher until EncryptSecretData runs again.
			if (this.symmetricAlgorithm != encAlgo) {
				this.symmetricAlgorithm = encAlgo;
				MarkDirty();
			}
		}
		
		/// <summary> 
		/// Returns the S2K data structure.
		/// </summary>
		public StringToKey GetS2k() {
			// This is meaningful only when the usage octet is 0xFE or 0xFF, because ReadBody fills
			// stringToKey and WriteBody writes it only in that case.
			EnsureParsed();
			return this.stringToKey;
		}
		
		/// <summary> 
		/// RSA secret exponent d<br />
		/// Return 'd'.
		/// </summary>
		public byte[] GetTag() {
			EnsureParsed();
			// GetTag returns d, the first RSA value read by DecryptSecretData. It stays empty
			// until decryption or SetDValue fills it.
			return this.secretD.GetBuffer();
		}
		
		/// <summary> 
		/// The bit length of 'd'.
		/// Returns d.bitLength()
		/// </summary>
		public int GetDLength() {
			EnsureParsed();
			// The result is secretD.CountBytes(). Reset() treats any nonzero result as d being
			// present.
			return this.secretD.CountBytes();
		}
		
		/// <summary> 
		/// RSA secret exponent d<br />
		/// Sets 'd'.
		/// </summary>
		public void SetDValue(byte[] d, int d_bitLength) {
			// The second argument is passed to SetFromStart as the count to take; callers in this
			// class pass an array length or a CountBytes value. Unlike the S2K setters, this
			// always calls MarkDirty.
			this.secretD.SetFromStart(d, d_bitLength);
			MarkDirty();
		}
		
		/// <summary> 
		/// RSA multiplicative inverse u<br />
		/// Returns 'u'.
		/// </summary>
		public byte[] GetUValue() {
			EnsureParsed();
			// u is empty until DecryptSecretData, DecryptVersion3 or SetUValue fills it.
			return this.secretU.GetBuffer();
		}
		
		/// <summary> 
		/// The bit length of 'u'.<br />
		/// Returns u.bitLength()
		/// </summary>
		public int GetULength() {
			EnsureParsed();
			// Reset() needs this count and GetDLength() to both be nonzero before an RSA key
			// counts as decrypted.
			return this.secretU.CountBytes();
		}
		
		/// <summary> 
		/// RSA multiplicative inverse u<br />
		/// Sets 'u'.
		/// </summary>
		public void SetUValue(byte[] u, int u_bitLength) {
			// SetPublicKeyParameters calls this with a u it computes from p and q, rather than one
			// taken from the parameters.
			this.secretU.SetFromStart(u, u_bitLength);
			MarkDirty();
		}
		
		/// <summary> 
		/// DSA or Elgamal secret exponent x<br />
		/// Returns 'x'.
		/// </summary>
		public byte[] GetXValue() {
			EnsureParsed();
			// x is the only secret value kept for algorithms 16 and 17.
			return this.secretX.GetBuffer();
		}
		
		/// <summary> 
		/// The bit length of 'x'.<br />
		/// Returns x.bitLength()
		/// </summary>
		public int GetBodyLength() {
			EnsureParsed();
			// Any nonzero result makes Reset() report the key as decrypted, whatever d and u hold.
			return this.secretX.CountBytes();
		}
		
		/// <summary> 
		/// DSA or Elgamal secret exponent x<br />
		/// Sets 'x'.
		/// </summary>
		public void SetBody(byte[] x, int x_bitLength) {
			// This always calls MarkDirty. The stored secretData is not re-encrypted until
			// EncryptSecretData runs.
			this.secretX.SetFromStart(x, x_bitLength);
			MarkDirty();
		}
		
		/// <summary> 
		/// Returns cleartext length.
		/// </summary>
		public override int GetBodyLength2() {
			// GetBody() is called before EnsureParsed. The result is parsedLength, the byte count
			// of the public-key part that ReadBody and WriteBody record just before the secret
			// fields.
			GetBody();
			EnsureParsed();
			return this.parsedLength;
		}
		
		/// <summary> 
		/// Check if the secret-key packet has been successfully decrypted.
		/// </summary>
		public bool Reset() {
			// An RSA key counts as decrypted only when both d and u are non-empty, while DSA and
			// Elgamal need only a non-empty x. For example, after SetDValue alone on an RSA key
			// the result is false because u is still empty.
			return (this.GetDLength() > 0 && this.GetULength() > 0) || this.GetBodyLength() > 0;
		}
		
		/// <summary> 
		/// Check checksum and decrypt by password. <br/>
		/// Usage S2K: checksum after decryption with password. <br />
		/// The checksum is encrypted.
		/// </summary>
		public object GetKeyParameters(string passphrase) {
			
			// This starts from the base packet's public parameters and adds the secret values to
			// them. If the object's type does not match GetAlgorithm(), the casts below throw
			// InvalidCastException.
			object privateKey = GetPublicKeyParameters();
			
			// A wrong passphrase surfaces here as CodedException 122 from DecryptSecretData.
			if (!Reset()) {
				// Do not decrypt two times in a row
				DecryptSecretData(passphrase);
			}
			
			// The value from base.IsSubpacket() is treated as the packet version and must be 3 or
			// 4.
			CheckVersion(base.IsSubpacket());
			switch (GetAlgorithm()) {
				
				case 1:
				case 2:
				case 3: 
					// RSAParameters is a struct, so the cast yields a copy. D, P and Q are set on
					// that copy, which is what gets returned.
					System.Security.Cryptography.RSAParameters RSAPrivateKeyParameters = (System.Security.Cryptography.RSAParameters) privateKey;
					RSAPrivateKeyParameters.D = GetTag();
					RSAPrivateKeyParameters.P = GetThirdMpi();
					RSAPrivateKeyParameters.Q = this.GetFourthMpi();
					return RSAPrivateKeyParameters;
				case 17: 
					// For algorithm 17, x goes into the X field of the object supplied by the base
					// packet.
					DhPublicParameters DSAPrivateKeyParameters = (DhPublicParameters) privateKey;
					DSAPrivateKeyParameters.X = GetXValue();
					return DSAPrivateKeyParameters;
				
				case 16: 
					ElGamalParameters ElGamalPrivateKeyParameters = (ElGamalParameters) privateKey;
					ElGamalPrivateKeyParameters.PrivateKey = GetXValue();
					return ElGamalPrivateKeyParameters;
				
				
				default: 
					// Any other algorithm id throws CodedException 109, with the algorithm's name
					// appended to the message.
					ByteBuffer2 sb = new ByteBuffer2();
					sb.SetText("Unsupport public-key algorithms: ");
					sb.AppendString(PgpHelper.GetPublicKeyName(GetAlgorithm()));
					throw new CodedException(109, sb.GetText());
				
			}
		}
		
		/// <summary> 
		/// Sets the public and the secret key material from the given key parameters.
		/// </summary>
		public override void SetPublicKeyParameters(object privateKey) {
			// The base call stores the public fields first. The branches below then fill the
			// secret fields from the same object and pass to base.IsPartialLengthByte the id that
			// GetKeyParameters maps to that type.
			base.SetPublicKeyParameters(privateKey);

			if (privateKey is System.Security.Cryptography.RSAParameters)
			{
				System.Security.Cryptography.RSAParameters kp = (System.Security.Cryptography.RSAParameters) privateKey;
				SetDValue(kp.D, kp.D.Length);
                SetThirdMpi(kp.P, kp.P.Length);
                SetFourthMpi(kp.Q, kp.Q.Length);
				
				// RSA: u = p^-1 mod q
				ByteBuffer2 mpi_u_pq = new ByteBuffer2();
				
				// u is derived here rather than read: p's inverse modulo q is computed from the
				// stored p and q bytes, then encoded. For example, with p = 3 and q = 7 the
				// inverse is 5, since 3 × 5 = 15 = 2 × 7 + 1.
				mpi_u_pq.Append(PgpHelper.GetEncodedKey((new BigNumber2(1, GetThirdMpi())).ModInverse(new BigNumber2(1, GetFourthMpi()))));
				
				SetUValue(mpi_u_pq.GetBuffer(), mpi_u_pq.CountBytes());
				base.IsPartialLengthByte((byte) 1);
			}
			else if (privateKey is DhPublicParameters)
			{
                DhPublicParameters kp = (DhPublicParameters) privateKey;
                SetBody(kp.X, kp.X.Length);
                base.IsPartialLengthByte((byte) 17);
			}
			else if (privateKey is ElGamalParameters)
			{
                ElGamalParameters kp = (ElGamalParameters) privateKey;
                SetBody(kp.PrivateKey, kp.PrivateKey.Length);
                base.IsPartialLengthByte((byte) 16);
			}
			else
			{
                // Any other parameter type is rejected. The message names the algorithm already
                // stored on the packet, not the type of the object passed in.
                ByteBuffer2 sb = new ByteBuffer2();
				sb.SetText("Unsupport public-key algorithms: ");
				sb.AppendString(PgpHelper.GetPublicKeyName(GetAlgorithm()));
				throw new CodedException(109, sb.GetText());
			}
		}
		
		/// <summary> 
		/// Encrypt SecretKeyMaterial by using the plaintext password.
		/// </summary>
		public void EncryptSecretData(string passphrase) {
			// Checks run in this order: supported version, decrypted values present via Reset(),
			// then a non-empty passphrase unless usage is 0. They sit before the try block, so
			// they keep their own codes.
			CheckVersion(base.IsSubpacket());
			if (!Reset()) {
				throw new CodedException(508, "Have not decrypted, should not happen!");
			}
			if (PgpHelper.IsNullOrEmpty(passphrase) && IsSubpacket() != 0) {
				// Do not allow an empty passphrase if encrypted
				throw new CodedException(122, PgpHelper.GetPgpPacketError(122));
			}
			// Version 3 packets go to EncryptVersion3, which encrypts each value separately
			// instead of using the single-buffer layout built below.
			if (base.IsSubpacket() == 3) {
				EncryptVersion3(passphrase);
				return;
			}
			// skm first collects the serialized values, then the checksum, and at the end becomes
			// IV plus ciphertext.
			ByteBuffer2 skm = new ByteBuffer2(); // Secret-Key Material
			try {
				// Every exception thrown inside this try, including the 109 for an unknown
				// algorithm, is rewrapped by the catch as CodedException 123.
				switch (GetAlgorithm()) {
					
					case 1: 
					case 2: 
					case 3: 
						// RSA writes d, p, q and u in that order, which is the order
						// DecryptSecretData reads them back.
						PgpPacket.WriteMpi(skm, GetTag(), this.GetDLength());
						PgpPacket.WriteMpi(skm, GetThirdMpi(), GetThirdMpiLength());
						PgpPacket.WriteMpi(skm, this.GetFourthMpi(), this.GetFourthMpiLength());
						PgpPacket.WriteMpi(skm, GetUValue(), GetULength());
						break;
					
					case 16: 
					case 17: 
						PgpPacket.WriteMpi(skm, GetXValue(), this.GetBodyLength());
						break;
					
					
					default: 
						ByteBuffer2 sb = new ByteBuffer2();
						sb.SetText("Unsupport public-key algorithms: ");
						sb.AppendString(PgpHelper.GetPublicKeyName(GetAlgorithm()));
						throw new CodedException(109, sb.GetText());

				}
				// The usage octet picks the check. 0xFE appends a 20-byte SHA-1 digest of the
				// values, and every other usage, including 0, appends the 2-byte ComputeChecksum
				// result; DecryptSecretData splits off the same lengths.
				if (IsSubpacket() == 0xFE) {
					// SHA-1 checksum
					HashAlgorithmBase cfbEncrypt = PgpHelper.CreateHashAlgorithm(2);
					PgpHelper.FinishHash(cfbEncrypt, skm.GetBuffer(), skm.CountBytes());
					PgpHelper.AppendDigest(cfbEncrypt, skm);
				} else {
					PgpHelper.ComputeChecksum(skm.GetBuffer(), skm.CountBytes(), skm);
				}

				// Usage 0 skips encryption, so secretData ends up as the plain values followed by
				// the checksum.
				if (IsSubpacket() != 0) {
					//Encrypt
					
					SymmetricAlgorithm md = PgpHelper.CreateSymmetricCipher(GetSymmetricAlgorithm());
					ByteBuffer2 PPTK = new ByteBuffer2();
					// Usages 0xFE and 0xFF derive the key through the S2K specifier at the
					// cipher's key size. Other nonzero usages hash the passphrase bytes with
					// CreateHashAlgorithm(1) and use the digest as the key.
					if (IsSubpacket() == 0xFE || IsSubpacket() == 0xFF) {
						GetS2k().DeriveKey(PPTK, passphrase, PgpHelper.GetKeySizeBits(GetSymmetricAlgorithm()));
					} else {
						ByteBuffer2 sb = new ByteBuffer2();
						PgpHelper.AppendParsedBytes(sb, passphrase);
						HashAlgorithmBase PPTK_md5 = PgpHelper.CreateHashAlgorithm(1);
						PgpHelper.FinishHash(PPTK_md5, sb.GetBuffer(), sb.CountBytes());
						PgpHelper.AppendDigest(PPTK_md5, PPTK);
					}
					
					PgpHelper.InitializeCipher(md, CipherMode2.r);
					PgpHelper.ConfigureCipher(md, CacheLevel.None);
					ByteBuffer2 IVp = new ByteBuffer2();
					// The IV is one cipher block of random bytes. The block size is divided by 8,
					// so a 128-bit block gives a 16-byte IV.
					PgpHelper.AppendRandomBytes(IVp, PgpHelper.GetCipherBlockSize(md)/8);
					IStreamCodec hash = md.CreateEncryptor(PPTK.GetBuffer(), IVp.GetBuffer());
					
					ByteBuffer2 skmsha = new ByteBuffer2();
					skmsha.Append(hash.Process(skm.GetBuffer(), 0, skm.CountBytes()));
					
					// The output is laid out as IV followed by ciphertext. DecryptSecretData reads
					// the first block back as the IV.
					skm.Reset();
					skm.SetFromStart(IVp.GetBuffer(), IVp.CountBytes());
					skm.SetFromStart(skmsha.GetBuffer(), skmsha.CountBytes());
				}
				
				// secretData is written only after every step above has succeeded, so an exception
				// leaves it untouched.
				this.secretData.SetFromStart(skm.GetBuffer(), skm.CountBytes());
				MarkDirty();
			} catch (System.Exception e) {
				throw new CodedException(e, 123, PgpHelper.GetPgpPacketError(123));
			}
		}
		
		/// <summary> 
		/// Decrypt SecretKeyMaterial by using the plaintext password.
		/// </summary>
		public void DecryptSecretData(string passphrase) {
			// The version, empty-data and empty-passphrase checks run outside the try, so they
			// keep their codes 108, 508 and 122.
			CheckVersion(base.IsSubpacket());
			int amount = 0;
			
			amount = this.secretData.CountBytes();
			if (amount <= 0) {
				throw new CodedException(508, "No secret key data, should not happen!");
			}
			if (PgpHelper.IsNullOrEmpty(passphrase) && IsSubpacket() != 0) {
				// Do not allow an empty passphrase if encrypted
				throw new CodedException(122, PgpHelper.GetPgpPacketError(122));
			}
			  // Version 3 data is encrypted value by value and is handled by DecryptVersion3.
			  if (base.IsSubpacket() == 3) {
				DecryptVersion3(passphrase);
				return;
			  }
			ByteBuffer2 cleartext = new ByteBuffer2(); // cleartext
			ByteBuffer2 checksum = new ByteBuffer2(); // 2-octet
			// Every exception inside this try, including a checksum mismatch and 109 for an
			// unknown algorithm, leaves as CodedException 122 wrapping the cause.
			try {

				// With usage 0 everything but the last 2 bytes is key material, and those 2 bytes
				// are the checksum. For example, 100 bytes of secretData give 98 bytes of values
				// and a 2-byte checksum.
				if (IsSubpacket() == 0)
				{
					// Use as-is
					cleartext.SetFromStart(secretData.GetBuffer(), secretData.CountBytes() - 2);
					checksum.SetFromStart(this.secretData.GetTail(secretData.CountBytes() - 2), 2);
					
				} else {
					// The key is derived the same way as in EncryptSecretData, so the two methods
					// must stay in step. The first cipher block of secretData is used as the IV.
					SymmetricAlgorithm md = PgpHelper.CreateSymmetricCipher(GetSymmetricAlgorithm());

					ByteBuffer2 PPTK = new ByteBuffer2();
					if (IsSubpacket() == 0xFE || IsSubpacket() == 0xFF) {
						GetS2k().DeriveKey(PPTK, passphrase, PgpHelper.GetKeySizeBits(GetSymmetricAlgorithm()));
					} else {
						ByteBuffer2 sb = new ByteBuffer2();
						PgpHelper.AppendParsedBytes(sb, passphrase);
						HashAlgorithmBase PPTK_md5 = PgpHelper.CreateHashAlgorithm(1);
						PgpHelper.FinishHash(PPTK_md5, sb.GetBuffer(), sb.CountBytes());
						PgpHelper.AppendDigest(PPTK_md5, PPTK);
					}
					
					PgpHelper.InitializeCipher(md, CipherMode2.r);
					PgpHelper.ConfigureCipher(md, CacheLevel.None );
					IStreamCodec hash = md.CreateDecryptor(PPTK.GetBuffer(), StringUtil2.CopyRange(secretData.GetBuffer(), 0, PgpHelper.GetCipherBlockSize(md)/8));
					cleartext.Append(hash.Process(secretData.GetBuffer(), PgpHelper.GetCipherBlockSize(md)/8, secretData.CountBytes()-PgpHelper.GetCipherBlockSize(md)/8));
					// The trailing check is split off after decryption: 20 bytes for usage 0xFE, 2
					// otherwise. For example, 200 bytes with a 128-bit block give 184 decrypted
					// bytes, of which 164 are values and 20 are the SHA-1 check.
					checksum.SetFromStart(cleartext.GetTail(cleartext.CountBytes()-((IsSubpacket() == 0xFE) ? 20 : 2)), ((IsSubpacket()==0xFE) ? 20 : 2)); // checksum
					cleartext.RemoveFrom(cleartext.CountBytes()-checksum.CountBytes());
				}
				// Algorithm-specific fields for secret keys follow the public-key
				// data in the packet. The length of these fields varies depending
				// on the algorithm.
				if (checksum.CountBytes() == 2) {
					// check the old-style checksum

					ByteBuffer2 cs = new ByteBuffer2();
					// A 2-byte check is compared against ComputeChecksum of the decrypted values.
					// A mismatch, whether from a wrong passphrase or damaged data, throws 122.
					PgpHelper.ComputeChecksum(cleartext.GetBuffer(), cleartext.CountBytes(), cs);
					if (!checksum.ContentEquals(cs.GetBuffer(), cs.CountBytes())) {
						throw new CodedException(122, PgpHelper.GetPgpPacketError(122));
					}
				} else {
					// assume 20 byte checksum (SHA-1)
					HashAlgorithmBase shasum = PgpHelper.CreateHashAlgorithm(2);
					// A 20-byte check is compared with the SHA-1 digest of the decrypted values.
					PgpHelper.FinishHash(shasum, cleartext.GetBuffer(), cleartext.CountBytes());
					ByteBuffer2 csha = new ByteBuffer2();

					PgpHelper.AppendDigest(shasum, csha);
					if (!csha.ContentEquals(checksum.GetBuffer(), checksum.CountBytes())) {
						throw new CodedException(122, PgpHelper.GetPgpPacketError(122));
					}
				}
				// The cleartext is wrapped as a packet body so ReadMpiValue can read the values in
				// sequence. Each target is cleared first so a repeated decryption does not append
				// to old values.
				PgpPacket packetInputStream = new PgpPacket();
				packetInputStream.SetBody(cleartext.GetBuffer(), cleartext.CountBytes());
				switch (GetAlgorithm()) {

					case 1: 
					case 2: 
					case 3: 
						secretD.Reset();
						thirdMpi.Reset();
						this.fourthMpi.Reset();
						secretU.Reset();
						packetInputStream.ReadMpiValue(secretD);
						packetInputStream.ReadMpiValue(thirdMpi);
						packetInputStream.ReadMpiValue(this.fourthMpi);
						packetInputStream.ReadMpiValue(secretU);

						break;
					
					case 16: 
					case 17: 
						secretX.Reset();
						packetInputStream.ReadMpiValue(secretX);
						
						break;
					
					
					default: 
						ByteBuffer2 sb = new ByteBuffer2();
						sb.SetText("Unsupport public-key algorithms: ");
						sb.AppendString(PgpHelper.GetPublicKeyName(GetAlgorithm()));
						throw new CodedException(109, sb.GetText());

				}
			} catch (System.Exception e) {
				throw new CodedException(e, 122, PgpHelper.GetPgpPacketError(122));
			}
		}
		
		/// <summary> 
		/// Version 3 Secret-Key Decryption.
		/// </summary>
		private void DecryptVersion3(string passphrase) {
			// Only algorithm id 1 is accepted. This check sits outside the try, so it keeps code
			// 109.
			if (GetAlgorithm() != 1) {
				throw new CodedException(109, "Version 3 key packet only support RSA public-key algorithm.");
			}
			
			try {
				// Check checksum
				SymmetricAlgorithm hash = PgpHelper.CreateSymmetricCipher(GetSymmetricAlgorithm());
				
				ByteBuffer2 sum = new ByteBuffer2();
				ByteBuffer2 enc = new ByteBuffer2();
				ByteBuffer2 csum = new ByteBuffer2();
				
				// secretData is split into one block of IV, the encrypted values, and a final
				// 2-byte checksum. For example, 150 bytes with a 64-bit block give an 8-byte IV,
				// 140 bytes of values and 2 checksum bytes.
				sum.SetFromStart(secretData.GetBuffer(), PgpHelper.GetCipherBlockSize(hash)/8);
				enc.SetFromStart(this.secretData.GetTail(sum.CountBytes()), secretData.CountBytes()-sum.CountBytes()-2);
				csum.SetFromStart(this.secretData.GetTail(sum.CountBytes()+enc.CountBytes()), 2);
				
				PgpPacket inStream = new PgpPacket();
				inStream.SetBody(enc.GetBuffer(), enc.CountBytes());
				
				ByteBuffer2 MPIs = new ByteBuffer2();
				ByteBuffer2 D = new ByteBuffer2();
				ByteBuffer2 P = new ByteBuffer2();
				ByteBuffer2 Q = new ByteBuffer2();
				ByteBuffer2 MPI_sum = new ByteBuffer2();
				// The four values are read in order from the middle part and are still ciphertext
				// at this point.
				inStream.ReadMpi(MPIs, false);
				inStream.ReadMpi(D, false);
				inStream.ReadMpi(P, false);
				inStream.ReadMpi(Q, false);
				
				ByteBuffer2 pkcs1 = new ByteBuffer2();

				ByteBuffer2 sb = new ByteBuffer2();

				PgpHelper.AppendParsedBytes(sb, passphrase);

				// The key is the CreateHashAlgorithm(1) digest of the passphrase bytes, and the IV
				// is the first block taken from secretData.
				HashAlgorithmBase md5 = PgpHelper.CreateHashAlgorithm(1);
				PgpHelper.FinishHash(md5, sb.GetBuffer(), sb.CountBytes());
				PgpHelper.AppendDigest(md5, pkcs1);
				
				PgpHelper.InitializeCipher(hash, CipherMode2.r);
				PgpHelper.ConfigureCipher(hash, CacheLevel.None);
				PgpHelper.SetCipherData(hash, pkcs1.GetBuffer(), pkcs1.CountBytes());
				PgpHelper.SetCipherParams(hash, sum.GetBuffer(), sum.CountBytes());
				
				IStreamCodec hash_sum = null;
					
				// Each value gets a fresh decryptor. Before the next one is created, the IV is set
				// to the last block of the current value's ciphertext, matching how
				// EncryptVersion3 chains them.
				hash_sum = hash.CreateDecryptor();
				MPI_sum.Reset();
				MPI_sum.Append(hash_sum.Process(MPIs.GetBuffer(), 0, MPIs.CountBytes()));
				PgpHelper.SetCipherParams(hash, MPIs.GetTail(MPIs.CountBytes() - sum.CountBytes()), sum.CountBytes());
				MPIs.AppendBuffer(MPI_sum);
				
				hash_sum = hash.CreateDecryptor();
				MPI_sum.Reset();
				MPI_sum.Append(hash_sum.Process(D.GetBuffer(), 0, D.CountBytes()));
				PgpHelper.SetCipherParams(hash, D.GetTail(D.CountBytes() - sum.CountBytes()), sum.CountBytes());
				D.AppendBuffer(MPI_sum);
				
				hash_sum = hash.CreateDecryptor();
				MPI_sum.Reset();
				MPI_sum.Append(hash_sum.Process(P.GetBuffer(), 0, P.CountBytes()));
				PgpHelper.SetCipherParams(hash, P.GetTail(P.CountBytes() - sum.CountBytes()), sum.CountBytes());
				P.AppendBuffer(MPI_sum);
				
				hash_sum = hash.CreateDecryptor();
				MPI_sum.Reset();
				MPI_sum.Append(hash_sum.Process(Q.GetBuffer(), 0, Q.CountBytes()));
				Q.AppendBuffer(MPI_sum);
				
				// enc is rebuilt from the four values as MPIs so the 2-byte checksum can be
				// recomputed over them and compared with the stored one.
				enc.Reset();
				PgpPacket.WriteMpi(enc, MPIs.GetBuffer(), MPIs.CountBytes());
				PgpPacket.WriteMpi(enc, D.GetBuffer(), D.CountBytes());
				PgpPacket.WriteMpi(enc, P.GetBuffer(), P.CountBytes());
				PgpPacket.WriteMpi(enc, Q.GetBuffer(), Q.CountBytes());

				ByteBuffer2 csum_calculated = new ByteBuffer2();
				PgpHelper.ComputeChecksum(enc.GetBuffer(), enc.CountBytes(), csum_calculated);
				if (!csum.ContentEquals(csum_calculated.GetBuffer(), csum_calculated.CountBytes())) {
					// On a checksum mismatch, the data is still accepted if the first value's byte
					// count is not a multiple of 8 and IsUsableKey succeeds with it; P, Q and D
					// are then cleared. Otherwise the mismatch throws 122.
					if ((MPIs.CountBytes()%8 != 0) && this.IsUsableKey(MPIs.GetBuffer())) {
						P.Reset();
						Q.Reset();
						D.Reset();
					}
					else {
						throw new CodedException(122, PgpHelper.GetPgpPacketError(122));
					}
				}
				// Decrypt OK
				thirdMpi.AppendBuffer(D);
				this.fourthMpi.AppendBuffer(P);
				secretU.AppendBuffer(Q);
				this.secretD.AppendBuffer(MPIs);
				
			} catch (System.Exception e) {
				throw new CodedException(e, 122, PgpHelper.GetPgpPacketError(122));
			}
		}
		
		// Checks whether the key can sign a test message and recover it again
		private bool IsUsableKey(byte[] dData)
		{
			// Builds an RSA key from the candidate d, the exponent from base.Reset() and the
			// modulus from GetFirstMpi(), then runs a fixed text through EncryptKey and
			// DecryptKey. The result is true only if the text comes back unchanged, and only
			// CryptoException is turned into false; other exceptions reach the caller.
			try
			{
				IAsymmetricCipher signer;
				
					signer = (IAsymmetricCipher) CryptographyHelper.CreateAsymmetricAlgorithm("RSA");
				signer.ImportParameters(new System.Security.Cryptography.RSAParameters() {D = dData, Exponent = base.Reset(), Modulus = GetFirstMpi()});
				Byte[] testMsg;
				
				ByteBuffer2 tmp0 = new ByteBuffer2();
				tmp0.SetText("Hello Kitty");
				testMsg = tmp0.GetBuffer();
				Byte[] signed = signer.EncryptKey(testMsg);
				Byte[] recover = signer.DecryptKey(signed);
				return tmp0.ContentEquals(recover);
			}
			catch (CryptoException)
			{
				return false;
			}
		}
		/// <summary>
		/// Counterpart of DecryptVersion3: each RSA value is encrypted with its own encryptor,
		/// chaining the IVs. secretData is rebuilt as the IV, then each value's WriteMpiBitLength
		/// header and ciphertext, then a 2-byte checksum over the plain values.
		/// </summary>
		private void EncryptVersion3(string passphrase) {
			if (GetAlgorithm() != 1) {
				throw new CodedException(109, "Version 3 key packet only support RSA public-key algorithm.");
			}
			// Setting the usage to the cipher id puts the packet on the branch where WriteBody
			// writes only the cipher byte. ReadBody then reads that byte back as both the usage
			// and the cipher.
			SetS2kUsage(GetSymmetricAlgorithm());
			
			try {
				ByteBuffer2 PPTxPHRASE_byte = new ByteBuffer2();
				ByteBuffer2 sb = new ByteBuffer2();

				PgpHelper.AppendParsedBytes(sb, passphrase);
				HashAlgorithmBase md5 = PgpHelper.CreateHashAlgorithm(1);
				PgpHelper.FinishHash(md5, sb.GetBuffer(), sb.CountBytes());
				PgpHelper.AppendDigest(md5, PPTxPHRASE_byte);

				ByteBuffer2 sum = new ByteBuffer2();
				SymmetricAlgorithm hash = PgpHelper.CreateSymmetricCipher(GetSymmetricAlgorithm());
				// The IV is one block of random bytes. It is stored first in secretData so
				// DecryptVersion3 can read it back.
				PgpHelper.AppendRandomBytes(sum, PgpHelper.GetCipherBlockSize(hash)/8);
				
				PgpHelper.InitializeCipher(hash, CipherMode2.r);
				PgpHelper.ConfigureCipher(hash, CacheLevel.None);
				PgpHelper.SetCipherData(hash, PPTxPHRASE_byte.GetBuffer(), PPTxPHRASE_byte.CountBytes());
				PgpHelper.SetCipherParams(hash, sum.GetBuffer(), sum.CountBytes());
				
				IStreamCodec hash_sum = null;

				ByteBuffer2 s_d = new ByteBuffer2();
				hash_sum = hash.CreateEncryptor();
				s_d.Append(hash_sum.Process(GetTag(), 0, this.GetDLength()));
				// The next value's IV is the last block of this value's ciphertext.
				PgpHelper.SetCipherParams(hash, s_d.GetTail(s_d.CountBytes() - sum.CountBytes()), sum.CountBytes());

				ByteBuffer2 s_p = new ByteBuffer2();
				hash_sum = hash.CreateEncryptor();
				s_p.Append(hash_sum.Process(GetThirdMpi(), 0, GetThirdMpiLength()));
				PgpHelper.SetCipherParams(hash, s_p.GetTail(s_p.CountBytes() - sum.CountBytes()), sum.CountBytes());

				ByteBuffer2 s_q = new ByteBuffer2();
				hash_sum = hash.CreateEncryptor();
				s_q.Append(hash_sum.Process(this.GetFourthMpi(), 0, this.GetFourthMpiLength()));
				PgpHelper.SetCipherParams(hash, s_q.GetTail(s_q.CountBytes() - sum.CountBytes()), sum.CountBytes());

				ByteBuffer2 s_u = new ByteBuffer2();
				hash_sum = hash.CreateEncryptor();
				s_u.Append(hash_sum.Process(GetUValue(), 0, GetULength()));
				
				// secretData is cleared and rebuilt so the bit-length headers stay in the clear
				// while each value's bytes are ciphertext.
				secretData.Reset();
				secretData.SetFromStart(sum.GetBuffer(), sum.CountBytes());
				PgpPacket.WriteMpiBitLength(secretData, GetTag(), this.GetDLength());
				secretData.SetFromStart(s_d.GetBuffer(), s_d.CountBytes());
				PgpPacket.WriteMpiBitLength(secretData, GetThirdMpi(), GetThirdMpiLength());
				secretData.SetFromStart(s_p.GetBuffer(), s_p.CountBytes());
				PgpPacket.WriteMpiBitLength(secretData, this.GetFourthMpi(), this.GetFourthMpiLength());
				secretData.SetFromStart(s_q.GetBuffer(), s_q.CountBytes());
				PgpPacket.WriteMpiBitLength(secretData, GetUValue(), GetULength());
				secretData.SetFromStart(s_u.GetBuffer(), s_u.CountBytes());
				
				ByteBuffer2 mout = new ByteBuffer2();
				PgpPacket.WriteMpi(mout, GetTag(), this.GetDLength());
				PgpPacket.WriteMpi(mout, GetThirdMpi(), GetThirdMpiLength());
				PgpPacket.WriteMpi(mout, this.GetFourthMpi(), this.GetFourthMpiLength());
				PgpPacket.WriteMpi(mout, GetUValue(), GetULength());

				// The checksum is taken over the plain values written as MPIs and appended to
				// secretData, matching the check DecryptVersion3 recomputes.
				PgpHelper.ComputeChecksum(mout.GetBuffer(), mout.CountBytes(), secretData);
				
				MarkDirty();
			} catch (System.Exception e) {
				throw new CodedException(e, 123, PgpHelper.GetPgpPacketError(123));
			}
		}
		
		/// <summary> 
		/// Checks that the packet version is supported (either 3 or 4).
		/// </summary>
		private void CheckVersion(int version_secret) {
			// Only versions 3 and 4 pass. Any other value throws CodedException 108 naming the
			// version.
			if (version_secret != 3 && version_secret != 4) {
				ByteBuffer2 sb = new ByteBuffer2();

				sb.SetText("Do not support version ");
				sb.AppendNumber(version_secret);
				
				sb.AppendString(" secret key or secret-subkey packet");
				throw new CodedException(108, sb.GetText());
			}
		}
		/// <summary>
		/// Writes the public fields and records their length in parsedLength. It then writes the
		/// usage and cipher bytes, the S2K specifier when used, and finally the secret bytes.
		/// </summary>
		protected internal override void WriteBody(ByteBuffer2 into) {
			base.WriteBody(into);
			//Set temporary length
			this.parsedLength = into.CountBytes();
			// Usage 0 writes a single zero byte. A usage other than 0, 0xFE or 0xFF writes only
			// the cipher byte, which ReadBody reads back as both values.
			if (s2kUsage == 0) {
				PgpPacket.WriteNumber(into, s2kUsage, 1);
			} else if (s2kUsage == 0xFE || s2kUsage == 0xFF) {
				PgpPacket.WriteNumber(into, s2kUsage, 1);
				PgpPacket.WriteNumber(into, symmetricAlgorithm, 1);
				PgpPacket.WriteItem(into, this.stringToKey);
			} else {
				PgpPacket.WriteNumber(into, symmetricAlgorithm, 1);
			}
			
			// A packet with no secret bytes cannot be written and throws 113. secretData must
			// first be filled by ReadBody, EncryptSecretData or EncryptVersion3.
			if (this.secretData.CountBytes() <= 0) {
				throw new CodedException(113, PgpHelper.GetPgpPacketError(113));
			}
			into.SetFromStart(secretData.GetBuffer(), this.secretData.CountBytes());
		}
		
		protected internal override void ReadBody() {
			base.ReadBody();
			// parsedLength is taken right after the base fields, which marks where the secret part
			// starts.
			this.parsedLength = GetPosition(); // Record the parsed length
			s2kUsage = this.ReadNumber(1); // S2k usage
			if (s2kUsage == 0) {
				symmetricAlgorithm = 0; // Unencrypted
			} else if (s2kUsage == 0xFE || s2kUsage == 0xFF) {
				symmetricAlgorithm = this.ReadNumber(1);
				this.ReadItem(this.stringToKey); // S2k specifier
			} else {
				// Any other first byte is itself the cipher id, and no S2K specifier follows it.
				symmetricAlgorithm = s2kUsage; // Cipher Encrypted
			}

			// secretData is cleared before copying so a repeated parse does not keep old bytes.
			this.secretData.Reset();
			this.CopyBytes(this.secretData, -1); // field secrets
		}
		
		public override string ToString() {
			// base.ToString() fills summaryBuffer with the public fields. Its return value is not
			// used, and the secret fields are appended after it.
			base.ToString();
			summaryBuffer.AppendString("\r\n\tS2K Usage: ");
			summaryBuffer.AppendNumber(IsSubpacket());
			summaryBuffer.AppendString("\r\n\tSecret-Key Encryption: ");
			if (IsSubpacket() == 0) {
				summaryBuffer.AppendString("Unencrypted");
			} else if (IsSubpacket() == 0xFE || IsSubpacket() == 0xFF) {
				summaryBuffer.AppendString("\r\n\t\tSymmetric Alg: ");
				summaryBuffer.AppendString(PgpHelper.GetSymmetricName(GetSymmetricAlgorithm()));
				summaryBuffer.AppendString("\r\n\t\tS2K: ");
				summaryBuffer.AppendString(this.stringToKey.ToString());
			} else {
				summaryBuffer.AppendString("\r\n\t\tSymmetric Alg: ");
				summaryBuffer.AppendString(PgpHelper.GetSymmetricName(GetSymmetricAlgorithm()));
			}
			// Secret values are shown only when d or x has been decrypted or set. Otherwise only
			// the length of the stored secret bytes is printed.
			if (this.GetDLength() > 0 ||
			    this.GetBodyLength() > 0) {
				switch (GetAlgorithm()) {

					case 1: 
					case 2: 
					case 3: 
						summaryBuffer.AppendString("\r\n\td: ");
						PgpHelper.AppendSaltString(GetTag(), this.GetDLength(), summaryBuffer);
						summaryBuffer.AppendString("\r\n\tp: ");
						PgpHelper.AppendSaltString(GetThirdMpi(), GetThirdMpiLength(), summaryBuffer);
						summaryBuffer.AppendString("\r\n\tq: ");
						PgpHelper.AppendSaltString(this.GetFourthMpi(), this.GetFourthMpiLength(), summaryBuffer);
						summaryBuffer.AppendString("\r\n\tu: ");
						PgpHelper.AppendSaltString(GetUValue(), GetULength(), summaryBuffer);
						break;
					
					case 16: 
					case 17: 
						summaryBuffer.AppendString("\r\n\tx: ");
						PgpHelper.AppendSaltString(GetXValue(), GetBodyLength(), summaryBuffer);
						break;
					
					
					default: 
						summaryBuffer.AppendString("\r\n\tUnsupported public-key algorithm!!!");
						break;
					
				}
			} else {
				summaryBuffer.AppendString("\r\n\t[Encrypted Data] len: ");
				summaryBuffer.AppendNumber(this.secretData.CountBytes());
			}
			return summaryBuffer.GetText();
		}
		
		// Secret key format==0xFE or 0xFF
		private StringToKey stringToKey = new StringToKey(); // String to key
		
		/// <summary>
		/// Filled by DecryptSecretData, DecryptVersion3 or SetDValue, and empty while the secret
		/// data is still encrypted.
		/// </summary>
		private ByteBuffer2 secretD = new ByteBuffer2(); // RSA private exponent d.
		
		/// <summary>
		/// Used for algorithms 16 and 17 in place of d, p, q and u.
		/// </summary>
		private ByteBuffer2 secretX = new ByteBuffer2(); // DSA or Elgamal secret exponent x.
		
		private ByteBuffer2 secretU = new ByteBuffer2(); // RSA multiplicative inverse u.
		
		/// <summary>
		/// Decides in ReadBody, WriteBody and both crypto paths whether secretData is plain,
		/// S2K-encrypted or encrypted with the named cipher.
		/// </summary>
		private int s2kUsage; // Octet-value
		
		/// <summary>
		/// Set to 0 when the data is unencrypted, and equal to s2kUsage when that octet names the
		/// cipher directly.
		/// </summary>
		private int symmetricAlgorithm; // Octet-value Sym. Encr. Algorithm
		
		// Secret key
		private ByteBuffer2 secretData = new ByteBuffer2(); // encrypted MPIs
		
		// Parsed length
		private int parsedLength;
	}
}
