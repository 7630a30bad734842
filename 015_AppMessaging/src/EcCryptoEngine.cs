/*
 * Wraps one elliptic-curve engine for signing, verifying, encryption, decryption and shared-secret
 * derivation, configured through getters, setters and the named settings handled by ApplySetting.
 * Key material sits in three EccKey slots: sender for signing, decrypting and derivation, signer
 * for verification, and recipient for encryption and as the derivation peer. Each operation
 * exports its slot, or a certificate, into the shared engine after setting the curve index.
 * Signing and verifying first run PrepareInput, which hashes a file, byte array or stream into
 * inputData when one of them is set. ResetState clears keys, inputs, signature and output between
 * uses.
 */
using System;
using System.Security;

namespace App.Messaging
{
	internal sealed class EcCryptoEngine:AuthenticatorSettings
	{
		/// <summary>
		/// Hash selector codes held in hashAlgorithm; GetHashName turns each into the name passed
		/// to CreateHashAlgorithm, and ResetState defaults to HashSha256.
		/// </summary>
		public const int HashSha1 = 0;
		public const int HashSha224 = 1;
		public const int HashSha256 = 2;
		public const int HashSha384 = 3;
		public const int HashSha512 = 4;
		public const int HashMd2 = 5;
		public const int HashMd4 = 6;
		public const int HashMd5 = 7;
		public const int HashMd5Sha1 = 8;
		public const int HashRipemd160 = 9;

		/// <summary>
		/// One engine serves every operation, so each operation reimports its key and curve index
		/// before use; ApplySetting replaces it when the FIPS setting changes.
		/// </summary>
		private EcdsaCng2 cryptoEngine;
		private int hashAlgorithm;
		/// <summary>
		/// Chooses the DeriveSecret path: 13 uses the KDF with the party and supplemental info, 12
		/// uses the TLS label and seed, and any other value uses the prepend and append secrets.
		/// ResetState sets it to 1.
		/// </summary>
		private int operationType;
		/// <summary>
		/// When true, inputData and signature are hex text rather than raw bytes, and digests of
		/// file or stream input are re-encoded into that text form.
		/// </summary>
		private bool preHashed;
		private IProgressListener2 listener;
		/// <summary>
		/// Caller-set streams are closed only when closeInputStreamAfterProcessing is true; streams
		/// OpenInput creates itself are always closed.
		/// </summary>
		protected internal ByteStream InputStream;
		/// <summary>
		/// Set by OpenInput; -1 when the size could not be read, which turns off percentages in
		/// AdvanceProgress.
		/// </summary>
		private long totalBytes;
		private long bytesRead;
		private CertificateHolder keyCertificate;
		private CertificateHolder signerCertificate;
		private bool closeInputStream;
		/// <summary>
		/// 0 means no size chosen, so ApplyCurveSettings skips it; SetCurve, the KeySize setting
		/// and each key import set it.
		/// </summary>
		private int keySize;
		private int eciesHashAlg;
		private int eciesMacAlg;
		private int eciesSymAlg;
		private int eciesKdfType;
		/// <summary>
		/// Passed to SetUseP1363Format before every signature; the constructor sets it to true.
		/// </summary>
		private bool usePlainSignature;
		internal static int[] LookupTable;

		/// <summary>
		/// Setters for these slots replace the EccKey object itself, so the caller's object is then
		/// shared with this engine.
		/// </summary>
		private EccKey senderKeys = new EccKey();
		private EccKey signerKeys = new EccKey();
		private EccKey recipientKeys = new EccKey();

		private ByteBuffer2 signature = new ByteBuffer2();
		private ByteBuffer2 inputData = new ByteBuffer2();
		private ByteBuffer2 output = new ByteBuffer2();
		private ByteBuffer2 inputFileName = new ByteBuffer2();
		private ByteBuffer2 inputBytes = new ByteBuffer2();
		/// <summary>
		/// Receives the result of both EncryptCore and DecryptCore.
		/// </summary>
		private ByteBuffer2 cipherText = new ByteBuffer2();

		private bool closeInputStreamAfterProcessing = true;

		private ByteBuffer2 prependSecret = new ByteBuffer2();
		private ByteBuffer2 appendSecret = new ByteBuffer2();
		private ByteBuffer2 hmacKey = new ByteBuffer2();
		private ByteBuffer2 tlsLabel = new ByteBuffer2();
		private ByteBuffer2 tlsSeed = new ByteBuffer2();
		/// <summary>
		/// Keeps the Curve setting so ApplyCurveSettings can reapply it after the engine's key
		/// material is cleared; SetKeySize empties it so an explicit size wins.
		/// </summary>
		private ByteBuffer2 curveName = new ByteBuffer2();
		private ByteBuffer2 cngKeyText = new ByteBuffer2();
		private ByteBuffer2 algorithmId = new ByteBuffer2();
		private ByteBuffer2 partyUInfo = new ByteBuffer2();
		private ByteBuffer2 partyVInfo = new ByteBuffer2();
		private ByteBuffer2 suppPubInfo = new ByteBuffer2();
		private ByteBuffer2 suppPrivInfo = new ByteBuffer2();
		private ByteBuffer2 kdfOptionalInfo = new ByteBuffer2();
		private ByteBuffer2 hmacOptionalInfo = new ByteBuffer2();
		private ByteBuffer2 initVector = new ByteBuffer2();

		/// <summary>
		/// Only an IProgressListener2 argument becomes the listener; anything else leaves progress
		/// and messages unreported. The engine must exist before ResetState runs, because
		/// ResetState calls ClearKeyMaterial on it.
		/// </summary>
		public EcCryptoEngine(object args, object behavior):base(behavior)
		{
            if (args is IProgressListener2) 
            {
				listener = (IProgressListener2) args;
            }
			appendSecret.Reset();
			prependSecret.Reset();
			hmacKey.Reset();
			tlsSeed.Reset();
			tlsLabel.Reset();
			curveName.Reset();
			algorithmId.Reset();
			partyUInfo.Reset();
			partyVInfo.Reset();
			suppPubInfo.Reset();
			suppPrivInfo.Reset();
			keySize = 0;
			usePlainSignature = true;
			cryptoEngine = CreateEngine();
			ResetState();
		}

		public byte[] GetInputData()
		{
			return inputData.GetBuffer();
		}

		/// <summary>
		/// Choosing raw data drops any stream, byte input and file name, because PrepareInput
		/// hashes those sources instead whenever one is present.
		/// </summary>
		public void SetInputData(byte[] value)
		{
			InputStream = null;
			inputBytes.Reset();
			inputFileName.Reset();
			inputData.Append(value);
		}

		public byte[] GetSignature()
		{
			return signature.GetBuffer();
		}

		public void SetSignature(byte[] value)
		{
			signature.Append(value);
		}

		public byte[] GetOutput()
		{
			return output.GetBuffer();
		}

		public void SetOutput(byte[] value)
		{
			output.Append(value);
		}

		public int GetHashAlgorithm()
		{
			return hashAlgorithm;
		}

		public void SetHashAlgorithm(int value)
		{
			hashAlgorithm = value;
		}

		public byte[] GetInputBytes()
		{
			return inputBytes.GetBuffer();
		}

		/// <summary>
		/// Byte input is hashed for signing and is also the plaintext or ciphertext for EncryptCore
		/// and DecryptCore; clearing inputData lets the PrepareInput digest land in an empty
		/// buffer.
		/// </summary>
		public void SetInputBytes(byte[] value)
		{
			inputData.Reset();
			inputBytes.Append(value);
		}

		public byte[] GetCipherText()
		{
			return cipherText.GetBuffer();
		}

		/// <summary>
		/// Renders cipherText through ComputeHashBytes into the caller's buffer after clearing it;
		/// the getHexOutputMessage setting reads the result this way.
		/// </summary>
		public void CopyCipherTextTo(ByteBuffer2 hexOutput)
		{
			hexOutput.Reset();
			SignatureHelpers.ComputeHashBytes(cipherText.GetBuffer(), cipherText.CountBytes(), hexOutput);
		}

		public string GetInputFileName()
		{
			return inputFileName.GetText();
		}

		/// <summary>
		/// Clears inputData for the same reason as SetInputBytes; the file is opened only later, in
		/// OpenInput.
		/// </summary>
		public void SetInputFileName(string value)
		{
			inputData.Reset();
			inputFileName.SetText(value);
		}

		public void SetCurveIndex(int value)
		{
			cryptoEngine.SetCurveId(value);
		}

		public int GetCurveIndex()
		{
			return cryptoEngine.GetCurveId();
		}

		public bool IsPreHashed()
		{
			return preHashed;
		}

		public void SetPreHashed(bool value)
		{
			preHashed = value;
		}

		public void SetOperationType(int value)
		{
			operationType = value;
		}

		public int GetOperationType()
		{
			return operationType;
		}

		public void SetHmacKey(string value)
		{
			SetValue(value, hmacKey);
		}

		/// <summary>
		/// Returns hmacKey rendered through ComputeHashBytes, not the stored bytes themselves.
		/// </summary>
		public string GetHmacKey()
		{
			ByteBuffer2 hexText = new ByteBuffer2();
			SignatureHelpers.ComputeHashBytes(hmacKey.GetBuffer(), hmacKey.CountBytes(), hexText);
			return hexText.GetText();
		}

		/// <summary>
		/// Text whose first two characters are alphanumeric is decoded as hex, the engine key is
		/// cleared, curve settings are reapplied and the bytes are imported as a CNG blob. The
		/// engine's parameters, private part included, then fill the signer and recipient slots;
		/// the sender slot gets them only when a private value exists.
		/// </summary>
		public void ImportKeyBlob(string value)
		{
			ByteBuffer2 blob = new ByteBuffer2();
			blob.SetText(value);
			if (blob.CountBytes() >= 2 && SignatureHelpers.IsAlphanumeric(blob.CharAt(0)) && SignatureHelpers.IsAlphanumeric(blob.CharAt(1)))
			{
				blob.Reset();
				SignatureHelpers.DecodeHexInto(value, blob);
				cryptoEngine.ClearKeyMaterial();
				this.ApplyCurveSettings();
				cryptoEngine.ImportCngKeyBlob(blob.GetBuffer());
			}
			try
			{
				DsaPublicKey keyInfo = cryptoEngine.ExportParameters(true);
				if (keyInfo.privateValue != null && keyInfo.privateValue.Length != 0)
				{
					this.senderKeys.ImportParams(keyInfo);
				}
				signerKeys.ImportParams(keyInfo);
				recipientKeys.ImportParams(keyInfo);
			}
			catch (CryptoException ex)
			{
				throw new CodedException((Exception) ex);
			}
		}

		/// <summary>
		/// forKeyExchange is false for CNGECDSAKey reads and true for CNGECDHKey reads; both read
		/// paths pass includePrivate as false.
		/// </summary>
		public string GetCngKey(bool includePrivate, bool forKeyExchange)
		{
			ByteBuffer2 blob = new ByteBuffer2();
			cngKeyText.Reset();
			blob.Append(cryptoEngine.ExportCngKeyBlob(includePrivate, forKeyExchange));
			SignatureHelpers.ComputeHashBytes(blob.GetBuffer(), blob.CountBytes(), cngKeyText);
			return cngKeyText.GetText();
		}

		public void SetTlsSeed(string value)
		{
			SetValue(value, tlsSeed);
		}

		/// <summary>
		/// Maps the curve index back to bits: 0 gives 256, 1 gives 384, 2 gives 521, and any other
		/// index gives 0.
		/// </summary>
		public int GetKeySize() 
		{
			if (GetCurveIndex() == 0)
				return 256;
			if (GetCurveIndex() == 1)
				return 384;
			if (GetCurveIndex() == 2)
				return 521;
			return 0;
		}	

		/// <summary>
		/// Accepts 256, 384, 521 and 520; for example SetKeySize(520) selects curve index 2, so
		/// GetKeySize then returns 521. Any other value throws code 108.
		/// </summary>
		public void SetKeySize(int value)
		{
			switch (value)
			{
				case 256:
					SetCurveIndex(0);
					break;
				case 384:
					SetCurveIndex(1);
					break;
				case 521:
                case 520:
					SetCurveIndex(2);
					break;
				default:
                    throw new CodedException(108, "Invalid key Size.");
			}
			// Clears the stored curve name so ApplyCurveSettings does not later reapply an older
			// Curve setting over this size.
			curveName.Reset();
		}

        /// <summary>
        /// Byte setters store bytes as given, while the matching string setters go through SetValue
        /// and its hex detection.
        /// </summary>
        public void SetAlgorithmIdBytes(byte[] value)
		{
			algorithmId.Append(value);
		}

		public void SetAlgorithmId(string value)
		{
			SetValue(value, algorithmId);
		}

		public byte[] GetAlgorithmId()
		{
			return algorithmId.GetBuffer();
		}

		public void SetPartyUInfoBytes(byte[] value)
		{
			partyUInfo.Append(value);
		}

		public void SetPartyUInfo(string value)
		{
			SetValue(value, partyUInfo);
		}

		public byte[] GetPartyUInfo()
		{
			return partyUInfo.GetBuffer();
		}

		public void SetPartyVInfoBytes(byte[] value)
		{
			partyVInfo.Append(value);
		}

		public void SetPartyVInfo(string value)
		{
			SetValue(value, partyVInfo);
		}

		public byte[] GetPartyVInfo()
		{
			return partyVInfo.GetBuffer();
		}

		public void SetSuppPubInfoBytes(byte[] value)
		{
			suppPubInfo.Append(value);
		}

		public void SetSuppPubInfo(string value)
		{
			SetValue(value, suppPubInfo);
		}

		public byte[] GetSuppPubInfo()
		{
			return suppPubInfo.GetBuffer();
		}

		public void SetSuppPrivInfoBytes(byte[] value)
		{
			suppPrivInfo.Append(value);
		}

		public void SetSuppPrivInfo(string value)
		{
			SetValue(value, suppPrivInfo);
		}

		public byte[] GetSuppPrivInfo()
		{
			return suppPrivInfo.GetBuffer();
		}

		public void SetKdfOptionalInfo(string value)
		{
			SetValue(value, kdfOptionalInfo);
		}

		public void SetHmacOptionalInfo(string value)
		{
			SetValue(value, hmacOptionalInfo);
		}

		public void SetInitVector(string value)
		{
			SetValue(value, initVector);
		}

		public void SetEciesMacAlg(int value)
		{
			eciesMacAlg = value;
		}

		public int GetEciesMacAlg()
		{
			return eciesMacAlg;
		}

		public void SetEciesHashAlg(int value)
		{
			eciesHashAlg = value;
		}

		public int GetEciesHashAlg()
		{
			return eciesHashAlg;
		}

		public void SetEciesSymAlg(int value)
		{
			eciesSymAlg = value;
		}

		public int GetEciesSymAlg()
		{
			return eciesSymAlg;
		}

		public void SetEciesKdfType(int value)
		{
			eciesKdfType = value;
		}

		public int GetEciesKdfType()
		{
			return eciesKdfType;
		}

		public EccKey GetSenderKeys()
		{
			return senderKeys;
		}

		public void SetSenderKeys(EccKey value)
		{
			senderKeys = value;
		}

		public EccKey GetSignerKeys()
		{
			return signerKeys;
		}

		public void SetSignerKeys(EccKey value)
		{
			signerKeys = value;
		}

		public EccKey GetRecipientKeys()
		{
			return recipientKeys;
		}

		public void SetRecipientKeys(EccKey value)
		{
			recipientKeys = value;
		}

		/// <summary>
		/// Toggles the engine's native provider directly; the UseInternalSecurityAPI setting calls
		/// this with the inverse of its value.
		/// </summary>
		public void SetUseInternalSecurity(bool value)
		{
			cryptoEngine.SetNativeProviderEnabled(value);
		}

		public bool GetUseInternalSecurity()
		{
			return cryptoEngine.IsNativeProviderEnabled();
		}

		public void SetKeyCertificate(CertificateHolder value)
		{
			keyCertificate = value;
		}

		public CertificateHolder GetKeyCertificate()
		{
			return keyCertificate;
		}

		public void SetSignerCertificate(CertificateHolder value)
		{
			signerCertificate = value;
		}

		public CertificateHolder GetSignerCertificate()
		{
			return signerCertificate;
		}

		/// <summary>
		/// For each known name, a read returns the current value and a write applies the new one
		/// and returns "". Names handled here only on write (TLSSeed, AlgorithmID, party and
		/// supplemental info, KDF and HMAC optional info, IV, BCCompatible) pass reads to the base
		/// class, as do unmatched names. Reading Encrypt or Decrypt runs that operation.
		/// </summary>
		protected internal override string ApplySetting(ConfigRequest p)
		{
			if (p.IsNamed ("CloseInputStreamAfterProcessing")) 
			{
				if (p.IsRead ()) 
				{
					return closeInputStreamAfterProcessing.ToString ()?? "";
				}
				closeInputStreamAfterProcessing = p.GetBool ();
			} 
            else if (p.IsNamed ("Curve")) 
			{
				if (p.IsRead ()) 
				{
					return this.GetCurveName ()?? "";
				}
				// The text is stored before SetCurve validates it, which throws code 120 for an
				// unknown name.
				curveName.SetText (p.GetValue ());
				this.SetCurve (curveName.GetText());
			} 
            else if (p.IsNamed ("KeySize")) 
			{
				if (p.IsRead ()) 
				{
					return string.Concat(this.GetKeySize ());
				}
				// keySize is stored first and then checked by SetKeySize, which throws code 108
				// for an unsupported size.
				keySize = p.GetInt ();
				SetKeySize (keySize);
			} 
            else if (p.IsNamed ("PrependSecret")) 
			{
				if (p.IsRead ()) 
				{
					return prependSecret.GetText()?? "";
				}
				prependSecret.SetText (p.GetValue ());
			} 
            else if (p.IsNamed ("AppendSecret")) 
			{
				if (p.IsRead ()) 
				{
					return appendSecret.GetText()?? "";
				}
				appendSecret.SetText (p.GetValue ());
			} 
            else if (p.IsNamed ("TLSLabel")) 
			{
				if (p.IsRead ()) 
				{
					return tlsLabel.GetText()?? "";
				}
				tlsLabel.SetText (p.GetValue ());
			}
            else if (p.IsNamed ("HMACKey")) 
			{
				if (p.IsRead ()) 
				{
					return this.GetHmacKey()?? "";
				}
				this.SetHmacKey (p.GetRawValue());
			}
            else if (p.IsNamed ("TLSSeed") && !p.IsRead ()) 
			{
				SetTlsSeed(p.GetRawValue());
			} 
            else if (p.IsNamed ("CNGECDSAKey"))
			{
				if (p.IsRead ()) 
				{
					return GetCngKey (false, false)?? "";
				}
				ImportKeyBlob (p.GetRawValue());
			} 
            else if (p.IsNamed ("CNGECDHKey")) 
			{
				if (p.IsRead ()) 
				{
					return GetCngKey (false, true)?? "";
				}
				ImportKeyBlob (p.GetRawValue());
			} 
            else if (p.IsNamed ("UseFIPSCompliantAPI")) 
			{
				if (p.IsRead ()) 
				{
					return base.ApplySetting (p);
				}
				// The engine is rebuilt only when the mode actually changes, after the base class
				// has recorded it; the new engine holds no key material and has its native
				// provider enabled.
				if (AuthenticatorSettings.FipsMode != p.GetBool ()) 
				{
					base.ApplySetting (p);
					cryptoEngine = CreateEngine();
				}
			}
            else if (p.IsNamed ("AlgorithmID") && !p.IsRead ())
			{
				SetAlgorithmId(p.GetRawValue());
			} 
            else if (p.IsNamed ("PartyUInfo") && !p.IsRead ()) 
			{
				SetPartyUInfo(p.GetRawValue());
			} 
            else if (p.IsNamed ("PartyVInfo") && !p.IsRead ()) 
			{
				SetPartyVInfo(p.GetRawValue());
			} 
            else if (p.IsNamed ("SuppPubInfo") && !p.IsRead ()) 
			{
				SetSuppPubInfo(p.GetRawValue());
			} 
            else if (p.IsNamed ("SuppPrivInfo") && !p.IsRead ()) 
			{
				SetSuppPrivInfo(p.GetRawValue());
			} 
            else if (p.IsNamed ("UseInternalSecurityAPI")) 
			{
				if (p.IsRead ()) 
				{
					return string.Concat(IsInternalSecurityApi());
				}
				// The native provider ends up enabled when this setting is false and disabled when
				// it is true.
				SetUseInternalSecurity(!p.GetBool());
				base.ApplySetting (p);
			} 
            else if (p.IsNamed ("usePlainECDSASignature"))
			{
				if (p.IsRead ()) 
				{
					return this.usePlainSignature.ToString()?? "";
				}
				this.usePlainSignature = p.GetBool();
			}
            else if (p.IsRead () && p.IsNamed ("Encrypt")) 
			{
				// Both operations run on a read and return ""; their result is read from
				// cipherText.
				Encrypt();
			} 
            else if (p.IsRead () && p.IsNamed ("Decrypt")) 
			{
				Decrypt();
			} 
            else if (p.IsRead () && p.IsNamed ("getHexOutputMessage"))
			{
				ByteBuffer2 hexOutput=new ByteBuffer2 ();
				this.CopyCipherTextTo(hexOutput);
				return hexOutput.GetText();
			}
            else if (!p.IsRead () && p.IsNamed ("KDFOptionalInfo"))
			{
				SetKdfOptionalInfo(p.GetRawValue());
			}
            else if (!p.IsRead () && p.IsNamed ("HMACOptionalInfo"))
			{
				SetHmacOptionalInfo(p.GetRawValue());
			}
            else if (!p.IsRead () && p.IsNamed ("IV"))
			{
				SetInitVector(p.GetRawValue());
			}
            else if (!p.IsRead () && p.IsNamed ("BCCompatible")) 
			{
				cryptoEngine.SetPrependPayload(p.GetBool());
			} 
            else if (p.IsNamed ("ECIESHMACAlg"))
			{
				if (p.IsRead ()) 
				{
					return string.Concat(GetEciesMacAlg());
				}
				SetEciesMacAlg(p.GetInt());
			}
            else if (p.IsNamed ("ECIESHashAlg"))
			{
				if (p.IsRead ()) 
				{
					return string.Concat(GetEciesHashAlg());
				}
				SetEciesHashAlg(p.GetInt());
			}
            else if (p.IsNamed ("ECIESSymAlg"))
			{
				if (p.IsRead ()) 
				{
					return string.Concat(GetEciesSymAlg());
				}
				SetEciesSymAlg(p.GetInt());
			}
            else if (p.IsNamed ("ECIESKDFType"))
			{
				if (p.IsRead ()) 
				{
					return string.Concat(GetEciesKdfType());
				}
				SetEciesKdfType(p.GetInt());
			}
            else
			{
				return base.ApplySetting (p);
			}
			return "";
		}

		/// <summary>
		/// Clears the engine, reapplies curve name and size, then copies the engine's parameters,
		/// private part included, into senderKeys. A CryptoException becomes a CodedException.
		/// </summary>
		public void PrepareEngine()
		{
			cryptoEngine.ClearKeyMaterial();
			this.ApplyCurveSettings();
			try
			{
				DsaPublicKey keyInfo=cryptoEngine.ExportParameters(true);
				this.senderKeys.ImportParams (keyInfo);
			}
			catch (CryptoException ex) 
			{
				throw new CodedException ((Exception) ex);
			}
		}

		public void Reset()
		{
			ResetState();
		}

		/// <summary>
		/// PrepareInput runs first so inputData holds either the digest of file, byte or stream
		/// input or the caller's own value.
		/// </summary>
		public void SignData()
		{
			PrepareInput();
			ComputeSignature();
		}

		public bool VerifySignature()
		{
			PrepareInput();
			return CheckSignature();
		}

		public void Encrypt()
		{
			EncryptCore();
		}

		public void Decrypt()
		{
			DecryptCore();
		}

		/// <summary>
		/// Rejected in FIPS mode. PrepareSenderKey loads the own key into the engine, and the
		/// recipient's point and curve id form the peer key; the derived bytes are appended to
		/// output.
		/// </summary>
		public void DeriveSecret()
		{
			CheckFipsAllowed(false);
			DsaPublicKey candidate = new DsaPublicKey ();
			PrepareSenderKey ();
			if (recipientKeys.IsEmpty()) 
			{
                throw new CodedException(102, "No recipientKey specified.");
			}
			candidate.publicX = recipientKeys.GetPointX ();
			candidate.publicY = recipientKeys.GetPointY ();
			candidate.curveId = recipientKeys.GetCurveId ();
	        byte[] secret = null;
			try 
			{
				if (operationType == 13) 
				{
					secret = cryptoEngine.DeriveSecretWithKdf (candidate, "", algorithmId.GetBuffer (), partyUInfo.GetBuffer (), partyVInfo.GetBuffer (), suppPubInfo.GetBuffer (), suppPrivInfo.GetBuffer ());
				}
				else
				{
					// For operationType 12 the TLS label and seed take the places of the prepend
					// and append secrets; hmacKey is passed on every path except 13.
					secret = cryptoEngine.DeriveKeyMaterial (candidate, operationType, (operationType == 12) ? (tlsLabel.GetBuffer ()) : (prependSecret.GetBuffer ()), (operationType == 12) ? (tlsSeed.GetBuffer ()) : (appendSecret.GetBuffer ()), hmacKey.GetBuffer ());
				}
			}
			catch (CryptoException ex)
			{
				throw new CodedException ((Exception) ex);
			}
			output.Append(secret);
		}

		public void SetInputStream(ByteStream source)
		{
			inputData.Reset();
			InputStream = source;
		}

		/// <summary>
		/// Any failure, including a failed cast of the returned key, is reported as code 121.
		/// </summary>
		public static DsaPublicKey LoadCertificateInfo (CertificateHolder certificate)
		{
			try
			{
                return (DsaPublicKey)KeyCodec.GetPublicKey(certificate);
			} 
			catch (Exception)
			{
				throw new CodedException (121, "The specified certificate is not suitable for this operation.");
			}
		}

		/// <summary>
		/// Curve name, key size, secrets, KDF info and the listener survive; operationType returns
		/// to 1, hashing to SHA-256, preHashed to false and the four selectors to 0. CloseInput
		/// closes only a stream OpenInput marked for closing.
		/// </summary>
		protected internal void ResetState()
		{
			cryptoEngine.ClearKeyMaterial();
			senderKeys.ResetKey();
			signerKeys.ResetKey();
			recipientKeys.ResetKey();
			inputData.Reset();
			signature.Reset();
			output.Reset();
			inputBytes.Reset();
			inputFileName.Reset();
			CloseInput();
			operationType = 1;
			hashAlgorithm = HashSha256;
			totalBytes = 0;
			bytesRead = 0;
			preHashed = false;
			eciesSymAlg=0;
			eciesMacAlg=0;
			eciesHashAlg=0;
			eciesKdfType=0;
		}

		/// <summary>
		/// Without a key certificate, the sender slot must hold more than a public key or code 102
		/// is thrown. The certificate is used only when the sender slot is empty, so a filled slot
		/// wins over a set certificate. The curve index is set before import so the engine matches
		/// the key, and keySize is then refreshed from it.
		/// </summary>
		private void PrepareSenderKey()
        {
			bool useCertificate = (keyCertificate != null);
			if (!useCertificate && senderKeys.IsPublicOnly())
			{
				throw new CodedException(102, "No Key specified.");
			}
			
			DsaPublicKey srcKeyData = new DsaPublicKey();
			if (useCertificate && senderKeys.IsEmpty())
			{
				srcKeyData = LoadCertificateInfo(keyCertificate);
				SetCurveIndex (srcKeyData.curveId);
			}
			else
			{
				senderKeys.ExportParams( ref srcKeyData);
                SetCurveIndex (senderKeys.GetCurveId());
			}

			try
			{
				cryptoEngine.ImportParameters(srcKeyData);
			}
			catch (CryptoException ex) 
			{
				throw new CodedException ((Exception) ex);
			}

			keySize = GetKeySize();
		}

		/// <summary>
		/// The recipient path needs a filled recipient slot; the signer path needs the signer slot
		/// or a signer certificate, and uses the certificate only when the slot is empty.
		/// CheckSignature calls this with false.
		/// </summary>
		private void PrepareVerifyKey(bool forRecipient)
		{
			bool useCertificate = (signerCertificate != null);

			if (forRecipient && recipientKeys.IsEmpty())
			{
				throw new CodedException(102, "No RecipientKey specified.");
			}
			if (!forRecipient && !useCertificate && signerKeys.IsEmpty())
			{
				throw new CodedException(102, "No SignerKey specified.");
			}

			DsaPublicKey keyInfo = new DsaPublicKey();		
			if (forRecipient)
			{
				recipientKeys.ExportParams(ref keyInfo);
				SetCurveIndex(recipientKeys.GetCurveId());
			}
			else if (useCertificate && signerKeys.IsEmpty())
			{
				keyInfo = LoadCertificateInfo(signerCertificate);
				SetCurveIndex(keyInfo.curveId);
			}
			else
			{
				signerKeys.ExportParams(ref keyInfo);
				SetCurveIndex(signerKeys.GetCurveId());
			}
			try
			{
				cryptoEngine.ImportParameters(keyInfo);
			}
			catch (CryptoException ex)
			{
				throw new CodedException((Exception) ex);
			}

			keySize = GetKeySize();
		}

		/// <summary>
		/// File, byte or stream input takes precedence over inputData and is hashed into it; when
		/// none of them is set, inputData itself must be non-empty or code 113 is thrown.
		/// </summary>
		private void PrepareInput()
        {
			if (inputFileName.CountBytes()>0 || inputBytes.CountBytes()>0 || InputStream!=null) 
			{
				HashInput (inputData);
				// Rewrites the digest into the text form that ComputeSignature and CheckSignature
				// later read back with DecodeHexInto.
				if (preHashed)
				{
					ByteBuffer2 temp = new ByteBuffer2();
                    SignatureHelpers.ComputeHashBytes(inputData.GetBuffer(), inputData.CountBytes(), temp);
					inputData.SetFromStart(temp.GetBuffer(),temp.CountBytes());
				}
			} 
			else if (inputData.CountBytes() <= 0)
			{
				throw new CodedException(113, "Input data or HashValue must be specified.");
			}
		}

		/// <summary>
		/// With no stream set, opens the file name or wraps inputBytes in a memory stream and marks
		/// it for closing; a caller's stream follows closeInputStreamAfterProcessing. A missing
		/// file throws code 305.
		/// </summary>
		private void OpenInput()
		{
			totalBytes = bytesRead = 0;
			closeInputStream = false;
			bool fromFile=false;
			if (InputStream == null) 
			{
				closeInputStream = true;
				if (inputFileName.CountBytes() > 0) 
				{
					fromFile=true;
					try 
					{
						InputStream = new FileInputStream (inputFileName.GetText());
					} 
					catch (System.IO.FileNotFoundException ioEx)
					{
						throw new CodedException(305, "An I/O exception has occurred: " + CodedException.GetMessage(ioEx));
					}
				}
				else 
				{
					InputStream = new MemoryByteInputStream(inputBytes.GetBuffer());
				}
			} 
			else 
			{
				closeInputStream = closeInputStreamAfterProcessing;
			}
			try 
			{
				if (fromFile) 
				{
					// totalBytes comes from the file size or Available(); an IOException leaves it
					// at -1 so progress is reported without a percentage.
					totalBytes = SignatureHelpers.GetFileSize(inputFileName.GetText());
				}
				else 
				{
					totalBytes = InputStream.Available ();
				}
			}
			catch (System.IO.IOException)
			{
				totalBytes = -1;
			}
		}

		private void CloseInput()
		{		
			try 
			{
				if (closeInputStream && InputStream != null) 
				{
					InputStream.Close ();
					InputStream = null;
				}
			} 
			catch (System.IO.IOException)
			{
                throw new CodedException(304, "Error writing data.");
			}
		}

		/// <summary>
		/// Reads 256 KiB chunks until ReadOrMinusOne returns zero or less, feeding each chunk to
		/// the hash and to the progress count. The finally block closes the input even when reading
		/// fails; I/O errors become code 104 and crypto errors code 106.
		/// </summary>
		private void HashInput(ByteBuffer2 hashOutput)
		{
			string hashName = GetHashName (hashAlgorithm);		
            
			byte[] buffer = new byte[1024*256];
			int len = 0;

			this.OpenInput();
			try 
			{
				HashAlgorithmBase hash = CryptographyHelper.CreateHashAlgorithm(hashName);
				do 
				{
					len = InputStream.ReadOrMinusOne (buffer);
					if (len > 0) 
					{
						SignatureHelpers.ProcessCipher(hash, buffer, len, false, hashOutput);
					}
					this.AdvanceProgress(len);
				} 
				while (len > 0);
				// A zero-length call with the final flag set completes the digest into hashOutput.
				SignatureHelpers.ProcessCipher(hash, AuthenticatorSettings.EmptyBytes, 0, true, hashOutput);
			} 
			catch (System.IO.IOException ioEx) 
			{
				throw new CodedException(104, "An I/O exception has occurred: " + CodedException.GetMessage(ioEx));
			} 
			catch (CryptoException ex) 
			{
                throw new CodedException(106, CodedException.GetMessage(ex));
			} 
			finally 
			{
				this.CloseInput();
			}
		}

		/// <summary>
		/// When preHashed, inputData's hex text is decoded to bytes before signing and the
		/// signature is stored through ComputeHashBytes; otherwise inputData's bytes go to SignHash
		/// as they are and the raw signature is stored.
		/// </summary>
		private void ComputeSignature()
		{
			ByteBuffer2 hashValue=new ByteBuffer2 ();
			signature.Reset();

			PrepareSenderKey();

			cryptoEngine.SetUseP1363Format(usePlainSignature);

			if (preHashed)
			{
				SignatureHelpers.DecodeHexInto (inputData.GetText(), hashValue);
			}
			else 
			{
				hashValue.SetFromStart (inputData.GetBuffer(), inputData.CountBytes());
			}

			try 
			{
				if (preHashed)
				{
					ByteBuffer2 value = new ByteBuffer2();
					value.Append (cryptoEngine.SignHash(hashValue.GetBuffer()));
					SignatureHelpers.ComputeHashBytes(value.GetBuffer(),value.CountBytes(),signature);
				}
				else 
				{
					signature.Append(cryptoEngine.SignHash(hashValue.GetBuffer()));
				}
			}
			catch (CryptoException ex)
			{
				throw new CodedException((Exception) ex);
			}
		}

		/// <summary>
		/// The key is loaded before the signature is checked for presence, so a missing signer key
		/// reports code 102 ahead of code 124. When preHashed, both hash and signature are decoded
		/// from hex first.
		/// </summary>
		private bool CheckSignature()
        {
			ByteBuffer2 hashValue=new ByteBuffer2 ();
			ByteBuffer2 signatureValue=new ByteBuffer2 ();
			this.PrepareVerifyKey(false);
			if (signature.CountBytes() <= 0)
			{
				throw new CodedException(124, "HashSignature must be specified.");
			}

			if (preHashed)
			{
				SignatureHelpers.DecodeHexInto(inputData.GetText(), hashValue);
				SignatureHelpers.DecodeHexInto(signature.GetText(), signatureValue);
			}
			else 
			{
				hashValue.SetFromStart (inputData.GetBuffer(), inputData.CountBytes());
				signatureValue.SetFromStart (signature.GetBuffer(), signature.CountBytes());
			}

			try
			{
				return cryptoEngine.VerifyHash(hashValue.GetBuffer(), signatureValue.GetBuffer());
			}
			catch (CryptoException ex) 
			{
				throw new CodedException((Exception) ex);
			}
		}

		/// <summary>
		/// Encrypts only inputBytes, using the recipient's public key. The selectors and optional
		/// buffers are pushed into the engine on every call because the engine is shared and may
		/// have been reconfigured.
		/// </summary>
		private void EncryptCore()
		{
			this.CheckFipsAllowed(false);
			if (recipientKeys.IsEmpty())
			{
                throw new CodedException(102, "No recipientKey specified.");
			}
			DsaPublicKey candidate = new DsaPublicKey ();
			recipientKeys.ExportParams(ref candidate);
			SetCurveIndex(recipientKeys.GetCurveId());
			try
			{
				cryptoEngine.ImportParameters(candidate);
				cryptoEngine.SetHmacAlgorithm(eciesMacAlg);
				cryptoEngine.SetCipherAlgorithm(eciesSymAlg);
				cryptoEngine.SetHashAlgorithm(eciesHashAlg);
				cryptoEngine.SetKdfMode(eciesKdfType);
				cryptoEngine.SetKdfSalt(kdfOptionalInfo.GetBuffer());
				cryptoEngine.SetMacData(hmacOptionalInfo.GetBuffer());
				cryptoEngine.SetInitVector(initVector.GetBuffer());
				byte[] tempVal = cryptoEngine.EncryptData (inputBytes.GetBuffer());
			    cipherText.Append(tempVal);
			}
			catch (CryptoException ex)
			{
				throw new CodedException((Exception) ex);
			}
		}

		/// <summary>
		/// Decrypts inputBytes with the own key loaded by PrepareSenderKey, pushing the same seven
		/// settings that EncryptCore uses; rejected in FIPS mode.
		/// </summary>
		private void DecryptCore()
		{
			this.CheckFipsAllowed(false);
			PrepareSenderKey();
			try
			{
				cryptoEngine.SetHmacAlgorithm(eciesMacAlg);
				cryptoEngine.SetCipherAlgorithm(eciesSymAlg);
				cryptoEngine.SetHashAlgorithm(eciesHashAlg);
				cryptoEngine.SetKdfMode(eciesKdfType);
				cryptoEngine.SetKdfSalt(kdfOptionalInfo.GetBuffer());
				cryptoEngine.SetMacData(hmacOptionalInfo.GetBuffer());
				cryptoEngine.SetInitVector(initVector.GetBuffer());
				byte[] tempVal = cryptoEngine.DecryptData(inputBytes.GetBuffer());
				cipherText.Append(tempVal);
			}
			catch (CryptoException ex)
			{
				throw new CodedException((Exception) ex);
			}
		} 

		/// <summary>
		/// Reads the current InputStream in 256 KiB chunks until ReadOrMinusOne returns zero or
		/// less, passing each chunk to destination.SetFromStart.
		/// </summary>
		private void ReadInputInto(ByteBuffer2 destination)
		{
			byte[] dataBlob = new byte[1024*256];
			int len = 0;
			do 
			{
				len = InputStream.ReadOrMinusOne (dataBlob);
				if (len > 0)
				{
					destination.SetFromStart(dataBlob, len);
				}
			} while (len > 0);
		}

		/// <summary>
		/// An unknown code gives "", which HashInput then passes to CreateHashAlgorithm.
		/// </summary>
		private string GetHashName(int algorithm)
		{
			switch (algorithm)
			{
				case HashSha1:
					return "SHA1";
				case HashSha224:
					return "SHA224";
				case HashSha256:
					return "SHA256";
				case HashSha384:
					return "SHA384";
				case HashSha512:
					return "SHA512";
				case HashMd2:
					return "MD2";
				case HashMd4:
					return "MD4";
				case HashMd5:
					return "MD5";
				case HashMd5Sha1:
					return "MD5SHA1";
				case HashRipemd160:
					return "RIPEMD160";
				default:
					return "";
			}
		}

		/// <summary>
		/// Applies the name first and the size second; SetKeySize also empties curveName, so after
		/// this call only keySize carries the choice.
		/// </summary>
		private void ApplyCurveSettings()
		{
			if (curveName.CountBytes() > 0) 
			{
				SetCurve (curveName.GetText());
			}
			if (keySize > 0)
			{
				SetKeySize (keySize);
			}
		}

		/// <summary>
		/// Null names are ignored; the rest are matched ignoring case against the three listed
		/// curves, each setting both curve index and keySize, and any other name throws code 120.
		/// </summary>
		private void SetCurve(string name)
		{
			if (name == null || g(name) <= 0)
			{
				return;
			}

			ByteBuffer2 curve=new ByteBuffer2 ();
			curve.SetText (name);
			if (curve.TextEqualsIgnoreCase ("secp256r1"))
			{
				SetCurveIndex (0);
				keySize = 256;
			}
			else if (curve.TextEqualsIgnoreCase ("secp384r1"))
			{
				SetCurveIndex (1);
				keySize = 384;
			}			
			else if (curve.TextEqualsIgnoreCase ("secp521r1"))
			{
				SetCurveIndex (2);
				keySize = 521;
			} 
			else
			{
                throw new CodedException(120, "Invalid curve.");
			}
		}

		/// <summary>
		/// Reverses SetCurve's mapping; an index outside 0 to 2 gives "".
		/// </summary>
		private string GetCurveName()
		{
			switch (GetCurveIndex())
			{
				case 0:
					return "secp256r1";
				case 1:
					return "secp384r1";
				case 2:
					return "secp521r1";
			}
			return "";
		}

		/// <summary>
		/// Text whose first two characters are alphanumeric is decoded as hex; for example "0A1B"
		/// becomes two bytes, while "#abc" is kept as text.
		/// </summary>
		private void SetValue(string s, ByteBuffer2 dst)
		{
			dst.SetText(s);
			if (dst.CountBytes()>= 2 && SignatureHelpers.IsAlphanumeric(dst.CharAt(0)) && SignatureHelpers.IsAlphanumeric(dst.CharAt(1))) 
			{
				dst.Reset();
				SignatureHelpers.DecodeHexInto(s, dst);
			}
		}
		
		/// <summary>
		/// With false, throws code 101 only while FIPS mode is on; with true it never throws.
		/// </summary>
		private void CheckFipsAllowed(bool allowed) 
		{
			if (allowed == false) 
			{
                if (AuthenticatorSettings.FipsMode == true)
				{
                    throw new CodedException(101, "This operation is not supported in FIPS compliance mode.");
				}
			}
		}

		/// <summary>
		/// Every new engine starts with its native provider enabled, including the one rebuilt
		/// after a FIPS change.
		/// </summary>
		private static EcdsaCng2 CreateEngine()
		{
			EcdsaCng2 engine = (EcdsaCng2)(object)SignatureHelpers.ParseCertificate("ecdsa");
			engine.SetNativeProviderEnabled (true);
			return engine;
		}
			
		/// <summary>
		/// Non-positive counts are ignored. For example, with totalBytes 200 and bytesRead reaching
		/// 300 the percentage is 150, capped to 100; when totalBytes is 0 or -1 the percentage sent
		/// is -1.
		/// </summary>
		public void AdvanceProgress(long readCount)
		{			
			if (readCount <= 0)
			{
				return;
			}			
			bytesRead += readCount;
			int percent=-1;
			if (totalBytes > 0)
			{
				percent = (int) ((bytesRead * 100) / totalBytes);
				if (percent > 100)
				{
					percent = 100;
				}
			}
			this.NotifyProgress(bytesRead, percent);
		}

       /// <summary>
       /// Forwarded only when the constructor received a listener; otherwise the message is
       /// dropped.
       /// </summary>
       public override void ReportMessage(int errNum, string errMsg)
		{			
			if (listener != null)
			{
                listener.w(errNum, errMsg);
			}
		}

       /// <summary>
       /// Like ReportMessage, progress reaches the listener only when one was given to the
       /// constructor.
       /// </summary>
       public void NotifyProgress(long totCount, int percent)
		{
			if (listener != null)
			{
				listener.D (totCount, percent);
			}
		}
    }
}
