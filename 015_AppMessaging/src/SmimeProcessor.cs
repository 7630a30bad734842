/*
 * Runs S/MIME signing, encryption, verification and decryption over a message stream, configured
 * through setters and named settings. Callers set certificates, algorithms and flags, supply input
 * and output as provided streams, file paths or byte arrays, and then call one of the Begin
 * methods. Each Begin call goes through RunOperation, which empties the digest, records the
 * operation code, opens streams in PrepareStreams, runs the matching stream method and releases
 * streams in CleanupStreams. Most stream methods pass the work to a lazily created
 * NativeSmimeBridge when the internal security API is off. Otherwise they use SmimeEncoder or
 * CmsStreamDecoder and copy headers, certificates and algorithm results back into shared fields.
 * Listener events are forwarded to the CmsSettings object given to the constructor, if there is
 * one.
 */
using System;
using System.IO;

namespace App.Messaging
{
	/// <summary>
	/// Every operation reads and writes these shared fields. Results such as OutputHeaders,
	/// ResultCertificate, RecipientInfos and output bytes stay readable after a run until the next
	/// run or a setter changes them.
	/// </summary>
	internal sealed class SmimeProcessor : AuthenticatorSettings, CmsSettings
	{
	
		// Possible values defining the mode of operation.
		public const int ModeDefault				= 0;
		public const int ModeSign					= 1;
		public const int ModeEncrypt				= 2; 
		public const int ModeSignDetached			= 3;
		public const int ModeEncryptSigned			= 4;
		public const int ModeVerify					= 5;
		public const int ModeDecrypt				= 6;

		// Operation codes.
		internal const int OpReset				= 0;
		/// <summary>
		/// RunOperation's switch matches these values as numeric literals 0 to 8, so renumbering
		/// one means changing the switch as well. OpReset and OpFinish both lead only to
		/// ResetDefaults.
		/// </summary>
		internal const int OpFinish				= 1;
		internal const int OpEncrypt			= 2;
		internal const int OpSign				= 3;
		internal const int OpSignEncrypt		= 4;
		internal const int OpVerify				= 5;
		internal const int OpVerifyOpaque		= 6;	
		internal const int OpDecrypt			= 7;	
		internal const int OpProcessContent		= 8;	

		/// <summary>
		/// RunOperation sets this before streams are prepared and puts it back to OpReset after a
		/// successful run. PrepareStreams and CleanupStreams read it so that OpProcessContent skips
		/// the native bridge and output capture.
		/// </summary>
		protected internal int CurrentOperation;

		/// <summary>
		/// SetEncryptionAlgorithm derives this from the algorithm name: 40, 64, 128, 192 or 256 for
		/// the listed RC2 and AES names. It is 128 for two specific OIDs when the name gave no
		/// size, and 0 otherwise.
		/// </summary>
		protected internal int KeySizeBits;

		/// <summary>
		/// Set directly by SetContentBinary, or as the inverse of the ApplyB64Encoding setting. The
		/// encoders receive it through SetSigningEnabled.
		/// </summary>
		protected internal bool SkipBase64Encoding;

		protected internal int DigestAlgorithmId;

		/// <summary>
		/// PrepareStreams sets these when it opened the stream itself from a file path or a byte
		/// array. Owned streams are closed by CleanupStreams, or on failure by RunOperation's error
		/// path.
		/// </summary>
		protected internal bool OwnsInputStream;
		protected internal bool OwnsOutputStream;
		protected internal bool IncludeCertificates;
		protected internal bool SigningEnabled;
		protected internal bool IncludeCertificateChain;
		/// <summary>
		/// Exposed as the IncludeHeaders setting. When true, the encoders' content headers are
		/// written into the output ahead of the body, and the verify and decrypt paths always read
		/// headers from the front of the input. When false, encoder headers are parsed into
		/// OutputHeaders instead.
		/// </summary>
		protected internal bool OutputBase64Encoded;
		protected internal bool UseOaep;
		protected internal bool UsePss;
		protected internal bool RequireOaep;
		protected internal bool RequirePss;

		/// <summary>
		/// Caller-supplied streams take precedence over file paths and byte arrays in
		/// PrepareStreams. They are not owned, so they are closed only when the matching
		/// close-after-process flag is set.
		/// </summary>
		protected internal ByteStream ProvidedInput;
		protected internal ByteStream ProvidedOutput;
		/// <summary>
		/// The only setting made on it here is header folding, through SetEncoderFlag.
		/// </summary>
		protected internal MultipartMessage EncoderHelper;
		/// <summary>
		/// Non-null only while VerifyOpaqueStream is running, so SetResultCertificate can push an
		/// updated verifier list into the decoder during that run.
		/// </summary>
		private CmsStreamDecoder activeDecoder;
		protected internal CertificateHolder SigningCertificate;
		protected internal CertificateHolder ResultCertificate;
		protected internal CertificateHolder SenderCertificate;
		protected internal CertificateHolder SignerCertificate;
		/// <summary>
		/// Created on first use by GetNativeBridge and kept for all later operations on this
		/// instance.
		/// </summary>
		private object nativeBridge;
		/// <summary>
		/// Stays null unless the constructor's first argument implements CmsSettings. The Notify
		/// methods drop events while it is null, and decoders receive it as it stands.
		/// </summary>
		private CmsSettings listener;
		/// <summary>
		/// After ProvidedInput, PrepareStreams tries a non-empty file path first and falls back to
		/// the byte array.
		/// </summary>
		private string inputFilePath;
		private byte[] inputBytes;
		private string outputFilePath;
		/// <summary>
		/// CleanupStreams fills this after a run when the owned output stream is a
		/// MemoryOutputStream or wraps a MemoryStream. In any other case the field keeps its
		/// previous value.
		/// </summary>
		private byte[] outputBytes;
		private ByteStream inputStream;
		private ByteStream outputStream;
		/// <summary>
		/// Set through the CloseInputStreamAfterProcess and CloseOutputStreamAfterProcess settings.
		/// They make CleanupStreams also close streams it does not own.
		/// </summary>
		private bool closeInputStream;
		private bool closeOutputStream;

		/// <summary>
		/// True to generate Base-64 encoded output. False to generate a binary output.
		/// </summary>
		protected internal bool ApplyBase64Encoding = true;

		/// <summary>
		/// True to generate a time stamp for the signature. False otherwise.
		/// </summary>
		protected internal bool GenerateSignatureTimestamp = true;
		
		/// <summary>
		/// When false, EncryptStream and SignStream pass an empty header text to the encoder
		/// instead of MimeHeaderText. SignEncryptStream and EncryptWithOptions always pass
		/// MimeHeaderText.
		/// </summary>
		protected internal bool IncludeInternalHeaders = true;
        protected internal bool ParseInternalHeaders = true;
        /// <summary>
        /// Cleared in the constructor when FIPS compliance is on, and also when UseFIPSCompliantAPI
        /// is set to true. Encoders receive it as SetOcspEnabled and decoders as SetAllowWeakHash.
        /// </summary>
        protected internal bool UseOldRsa = true;
        /// <summary>
        /// ResetDefaults restores this to true. VerifyStream and DecryptStream pass it to the
        /// decoder as SetStrictDecrypt.
        /// </summary>
        protected internal bool UseRandomFilling = true;
        protected internal bool CheckRsaDigestInfo = true;
        protected internal bool WrapDigestInfoEnabled = true;

		/// <summary>
		/// Use SHA-256 as a default. 
		/// </summary>
		private string oaepHashAlgorithm = "sha256";
		/// <summary>
		/// Together with oaepHashAlgorithm these go to SmimeEncoder as hash algorithm, content key
		/// alias and recipient hint, in that order. ResetDefaults does not change any of the three.
		/// </summary>
		private string mgf1HashAlgorithm = "", oaepParams = "";

        /// <summary>
        /// ReadInputHeaders fills this from the input stream and BuildMimeHeaders works on a clone
        /// of it. The decoders receive it as header text.
        /// </summary>
        protected internal ObjectList InputHeaders = new ObjectList();
        protected internal ObjectList OutputHeaders = new ObjectList();
        
        /// <summary>
        /// When non-empty, BuildMimeHeaders uses these to replace or add the Content-Type and
        /// Content-Transfer-Encoding headers. A non-empty transfer encoding also makes the encoders
        /// get SetBase64Input(true).
        /// </summary>
        protected internal string InputContentType = "", InputContentTransferEncoding = "";
		/// <summary>
		/// RequireEncryptionCertificate casts every item to CertificateHolder.
		/// AddEncryptionCertificate appends, SetEncryptionCertificates replaces the whole list and
		/// ResetDefaults clears it.
		/// </summary>
		protected internal ObjectList EncryptionCertificates = new ObjectList();
		/// <summary>
		/// The decoder paths replace this with the decoder's signer infos, but VerifyDetached
		/// appends to it. ResetDefaults leaves it as it is.
		/// </summary>
		protected internal ObjectList RecipientInfos = new ObjectList();
		protected internal string DetachedSignatureName = "";
        protected internal string ContentLocation = "";
        
        /// <summary>
        /// EncryptionAlgorithmOid and HashAlgorithmName hold values already passed through
        /// AlgorithmMapper.ToOid. MimeHeaderText is rebuilt by BuildMimeHeaders at the start of
        /// each non-native encrypt or sign.
        /// </summary>
        protected internal string ContentDisposition = "", EncryptionAlgorithmOid = "", HashAlgorithmName = "", MimeHeaderText = "", CspName = "", RecipientCert = "", RecipientCertFile = "", SmimeCapabilities = "";
        protected internal string SignatureScheme = "", EncryptionPaddingScheme = "";

		/// <summary>
		/// Emptied at the start of every RunOperation. It is filled by ComputeDigest, by
		/// VerifyDetached with the content digest and by ProcessWithOptions with the decoder's
		/// plain content; GetDigestValue hex-encodes whichever is current.
		/// </summary>
		protected internal byte[] DigestValue = AuthenticatorSettings.EmptyBytes;

		/// <summary>
		/// GetVerifierCertificates copies all its items into the verifier certificate list handed
		/// to decoders and to the detached verifier.
		/// </summary>
		protected internal ObjectList ExtraHeaders = new ObjectList();

		/// <summary>
		/// Keyed by dotted OID with short name labels as values. The constructor fills in the
		/// default entries.
		/// </summary>
		protected internal CloneableDictionary OidNames = new CloneableDictionary();


		/// <summary>
		/// obj1 goes both to the base settings and to the MultipartMessage helper. ResetDefaults
		/// runs before the OID map is filled. ResetDefaults never touches UseOldRsa, so the FIPS
		/// override below survives later resets.
		/// </summary>
		public SmimeProcessor(object obj, object obj1) : base(obj1)
		{
			if (obj is CmsSettings)
			{
				listener = (CmsSettings)obj;
			}
			EncoderHelper = new MultipartMessage(null, obj1);
			ResetDefaults();
			
			//Load the default X509 name local map.
			Platform.SetValue(this.OidNames, "1.2.840.113549.1.9.1", "E");
			Platform.SetValue(this.OidNames, "2.5.4.3", "CN");
			Platform.SetValue(this.OidNames, "2.5.4.6", "C");
			Platform.SetValue(this.OidNames, "2.5.4.7", "L");
			Platform.SetValue(this.OidNames, "2.5.4.8", "S");
			Platform.SetValue(this.OidNames, "2.5.4.9", "STREET");
			Platform.SetValue(this.OidNames, "2.5.4.10", "O");
			Platform.SetValue(this.OidNames, "2.5.4.11", "OU");
			Platform.SetValue(this.OidNames, "2.5.4.12", "T");
			Platform.SetValue(this.OidNames, "2.5.4.17", "PostalCode");

            // FipsCompliant is a static flag of the base settings and is read once here. Later
            // changes through UseFIPSCompliantAPI update UseOldRsa themselves.
            if (AuthenticatorSettings.FipsCompliant == true)
            {
                this.UseOldRsa = false;
            }
		}

		/// <summary>
		/// Public entry point for named settings; it returns exactly what GetContentText returns.
		/// </summary>
		public string GetSetting(ConfigRequest v_property)
		{
			return GetContentText(v_property);
		}


		/// <summary>
		/// Gets or sets the specified property.
		/// </summary>
		protected internal override string GetContentText(ConfigRequest v_property)
		{
			// Each branch matches one setting name. A set stores the value and returns an empty
			// string, and a query returns the value as text, booleans as True or False. Unmatched
			// names, sets of query-only names such as InputMessageSigned, and sets of the three
			// OAEP values fall through to the base implementation, whose result is returned.
			string value_Renamed;

            if (v_property.Matches("GenerateSignatureTimestamp"))
            {
                // The query and the set both throw code 204 while the internal security API is
                // off.
                if (!IsInternalSecurityApi())
					throw new CodedException(204, "Generating timestamps is not configurable when using the Crypto API.");

                if (!v_property.IsQuery())
                {
                    this.GenerateSignatureTimestamp = (v_property.GetBooleanValue());
                    return "";
                }
                else
                {
                    return System.Convert.ToString(this.GenerateSignatureTimestamp);
                }
            }
            else if (v_property.Matches("IncludeHeaders"))
            {
                if (!v_property.IsQuery())
                {
                    // The IncludeHeaders setting is stored in OutputBase64Encoded, which decides
                    // where encoder headers go and whether input headers are read.
                    this.OutputBase64Encoded = (v_property.GetBooleanValue());
                    return "";
                }
                else
                {
                    return System.Convert.ToString(this.OutputBase64Encoded);
                }

            }
            else if (v_property.Matches("UseRandomFilling"))
			{
                if (!v_property.IsQuery())
                {
					this.UseRandomFilling = v_property.GetBooleanValue();
					return "";
				}
                else
                {
                    return System.Convert.ToString(this.UseRandomFilling);
                }
			}
            else if (v_property.Matches("RecipientCert"))
			{
                if (!v_property.IsQuery())
                {
					this.RecipientCert = v_property.GetValue();
					return "";
				}
                else
                {
                    return this.RecipientCert;
                }
            }
            else if (v_property.Matches("RecipientCertFile"))
			{
                if (!v_property.IsQuery())
                {
					this.RecipientCertFile = v_property.GetValue();
					return "";
				}
                else
                {
					return this.RecipientCertFile;
				}
            }
            else if (v_property.Matches("ApplyB64Encoding"))
            {
                    if (!v_property.IsQuery())
                    {
                        this.ApplyBase64Encoding = (v_property.GetBooleanValue());
                        // This setting keeps SkipBase64Encoding as the inverse, so
                        // ApplyB64Encoding=false marks the content binary. SetApplyBase64Encoding
                        // and SetContentBinary each change only one of the two fields.
                        SkipBase64Encoding = (!this.ApplyBase64Encoding);
                        return "";
                    }
                    else
                    {
                        return System.Convert.ToString(this.ApplyBase64Encoding);
                    }

            }
            else if (v_property.Matches("ParseInternalHeaders"))
			{
                if (!v_property.IsQuery())
                {
					this.ParseInternalHeaders = v_property.GetBooleanValue();
					return "";
				}
                else
                {
                    return System.Convert.ToString(this.ParseInternalHeaders);
                }
            }
            else if (v_property.Matches("IncludeInternalHeaders"))
			{
                if (!v_property.IsQuery())
                {
					this.IncludeInternalHeaders = v_property.GetBooleanValue();
					return "";
				}
                else
                {
                    return System.Convert.ToString(this.IncludeInternalHeaders);
                }
            }

            else if (v_property.Matches("InputMessageSigned"))
			{
                // Query-only: the answer comes from InputHeaders through IsSignedInput. A set of
                // this name reaches the base implementation.
                if (v_property.IsQuery())
                {
					return System.Convert.ToString(this.IsSignedInput());
				}
			}
            else if (v_property.Matches("InputMessageEncrypted"))
			{
                if (v_property.IsQuery())
                {
					return System.Convert.ToString(IsEncryptedInput());
				}
			}
            else if (v_property.Matches("useOAEP"))
			{
                if (!v_property.IsQuery())
                {
					this.UseOaep = v_property.GetBooleanValue();
					return "";
				}
                else
                {
                    return System.Convert.ToString(this.UseOaep);
                }
            }
            else if (v_property.Matches("OAEPRSAHashAlgorithm"))
			{
                if (!v_property.IsQuery())
                {
					// This set does not return, so the same request also goes to
					// base.GetContentText and that result is returned. The two OAEP branches below
					// behave the same way.
					SetOaepHashAlgorithm(v_property.GetValue());
				}
                else
                {
                    return GetOaepHashAlgorithm() ?? "";
                }
            }
            else if (v_property.Matches("OAEPMGF1HashAlgorithm"))
			{
                if (!v_property.IsQuery())
                {
					SetMgf1HashAlgorithm(v_property.GetValue());
				}
                else
                {
                    return GetMgf1HashAlgorithm() ?? "";
                }
            }
            else if (v_property.Matches("OAEPParams"))
			{
                if (!v_property.IsQuery())
                {
					SetOaepParams(v_property.GetValue());
				}
                else
                {
                    return this.GetOaepParams() ?? "";
                }
            }
            else if (v_property.Matches("UseOldRSA"))
			{
                if (!v_property.IsQuery())
                {
					this.UseOldRsa = v_property.GetBooleanValue();
					return "";
				}
                else
                {
                    return System.Convert.ToString(this.UseOldRsa);
                }
            }
            else if (v_property.Matches("UsePSS"))
			{
                if (!v_property.IsQuery())
                {
					this.UsePss = v_property.GetBooleanValue();
					return "";
				}
                else
                {
                    return System.Convert.ToString(this.UsePss);
                }
            }
            else if (v_property.Matches("RequireOAEP"))
			{
                if (!v_property.IsQuery())
                {
					this.RequireOaep = v_property.GetBooleanValue();
					return "";
				}
                else
                {
                    return System.Convert.ToString(this.RequireOaep);
                }
            }
            else if (v_property.Matches("RequirePSS"))
			{
                if (!v_property.IsQuery())
                {
					this.RequirePss = v_property.GetBooleanValue();
					return "";
				}
                else
                {
                    return System.Convert.ToString(this.RequirePss);
                }
            }
            else if (v_property.Matches("CheckRSADigestInfo"))
			{
                if (!v_property.IsQuery())
                {
					this.CheckRsaDigestInfo = v_property.GetBooleanValue();
					return "";
				}
                else
                {
                    return System.Convert.ToString(this.CheckRsaDigestInfo);
                }
            }
            else if (v_property.Matches("WrapDigestInfo"))
			{
                if (v_property.IsQuery())
                {
					return this.IsWrapDigestInfo().ToString();
				}
                else
                {
					SetWrapDigestInfo(v_property.GetBooleanValue());
					return "";
				}
			}
            else if (v_property.Matches("CloseInputStreamAfterProcess"))
			{
                if (v_property.IsQuery())
                {
					return this.closeInputStream.ToString();
				}
                else
                {
					this.closeInputStream = v_property.GetBooleanValue();
					return "";
				}
			}
            else if (v_property.Matches("CloseOutputStreamAfterProcess"))
			{
                if (v_property.IsQuery())
                {
					return this.closeOutputStream.ToString();
				}
                else
                {
					this.closeOutputStream = v_property.GetBooleanValue();
					return "";
				}
			}
            else if (v_property.Matches("SMIMECapabilities"))
			{
                if (v_property.IsQuery())
                {
					return SmimeCapabilities;
				}
			}
            else if (v_property.Matches("SignatureScheme"))
			{
                if (v_property.IsQuery())
                {
					return SignatureScheme;
				}
			}
			else if(v_property.Matches("EncryptionPaddingScheme"))
			{
                if (v_property.IsQuery())
                {
					return EncryptionPaddingScheme;
				}
			}
            else if (v_property.Matches("InputContentType"))
			{
                if (!v_property.IsQuery())
                {
					InputContentType = v_property.GetValue();
					return "";
				}
                else
                {
					return InputContentType;
				}
			}
			else if(v_property.Matches("InputContentTransferEncoding"))
			{
                if (!v_property.IsQuery())
                {
					InputContentTransferEncoding = v_property.GetValue();
					return "";
				}
                else
                {
                    return InputContentTransferEncoding;
                }
            }
            else if (v_property.Matches("UseCryptoAPI"))
			{
                if (!v_property.IsQuery())
                {
					// UseCryptoAPI is the inverse of UseInternalSecurityAPI. Setting it to true
					// turns the internal API off, which sends operations through the native
					// bridge.
					SetInternalSecurityApi(!v_property.GetBooleanValue());
					return "";
				}
                else
                {
                    return (!IsInternalSecurityApi()).ToString();
                }
            }
            else if (v_property.Matches("CSP"))
			{
                // The CSP name can be read or set only while the internal API is off; otherwise
                // code 204 is thrown.
                if (IsInternalSecurityApi())
                {
					throw new CodedException(204, "Getting the CSP is not available when not using the Crypto API.");
				}
                else
                {
                    if (!v_property.IsQuery())
                    {
						SetCspName(v_property.GetRawValue());
						return "";
					}
                    else
                    {
                        return GetCspName();
                    }
                }
            }
            else if (v_property.Matches("UseInternalSecurityAPI"))
			{
                if (!v_property.IsQuery())
                {
					SetInternalSecurityApi(v_property.GetBooleanValue());
					return "";
				}
                else
                {
                    return (IsInternalSecurityApi()).ToString();
                }
            }
            else if (v_property.Matches("UseFIPSCompliantAPI"))
			{
                if (!v_property.IsQuery())
                {
					// Setting FIPS on clears UseOldRsa and setting it off sets it, and the base
					// implementation then handles the setting itself. A query reads the static
					// FipsCompliant flag instead.
					this.UseOldRsa = !v_property.GetBooleanValue();
					return (base.GetContentText(v_property));
				}
                else
                {
                    return AuthenticatorSettings.FipsCompliant.ToString();
                }
            }
 
			// Every unmatched name, and every branch above that does not return, ends up here.
			value_Renamed = base.GetContentText(v_property);
			
			return value_Renamed;
		}

		/// <summary>
		/// A stream set here is used by every later operation until it is replaced with null. It is
		/// closed only when CloseInputStreamAfterProcess is set.
		/// </summary>
		public void SetProvidedInput(ByteStream stream)
		{
			ProvidedInput = stream;
		}

		/// <summary>
		/// Same rules as SetProvidedInput, with CloseOutputStreamAfterProcess deciding whether
		/// CleanupStreams closes it.
		/// </summary>
		public void SetProvidedOutput(ByteStream stream)
		{
			ProvidedOutput = stream;
		}

		/// <summary>
		/// Appends to the recipient list without checking for duplicates.
		/// </summary>
		public void AddEncryptionCertificate(byte[] certificateData)
		{
			CertificateHolder certificate = new CertificateHolder(certificateData);
			EncryptionCertificates.Add(certificate);
		}

		/// <summary>
		/// Each Begin method runs the whole operation through RunOperation before returning, so the
		/// result is in the output stream, file or GetOutputBytes once the call returns.
		/// </summary>
		public void BeginEncrypt()
		{
			RunOperation(OpEncrypt);
		}

		public void BeginSign()
		{
			RunOperation(OpSign);
		}

		public void BeginSignEncrypt()
		{
			RunOperation(OpSignEncrypt);
		}

		public void BeginVerify()
		{
			RunOperation(OpVerify);
		}

		public void BeginVerifyOpaque()
		{
			RunOperation(OpVerifyOpaque);
		}

		public void BeginDecrypt()
		{
			RunOperation(OpDecrypt);
		}

		/// <summary>
		/// Runs OpFinish, which only restores defaults through ResetDefaults. No streams are opened
		/// or closed.
		/// </summary>
		public void ResetState()
		{
			RunOperation(OpFinish);
		}

		/// <summary>
		/// ComputeDigest produces a digest only for ids 1 to 6. The sign paths set this back to 0
		/// before encoding.
		/// </summary>
		public void SetDigestAlgorithm(int value)
		{
			DigestAlgorithmId = value;
		}

		public void SetSigningCertificate(CertificateHolder certificate)
		{
			SigningCertificate = certificate;
		}

		public CertificateHolder GetSigningCertificate()
		{
			return SigningCertificate;
		}

		public void SetSignerCertificate(CertificateHolder certificate)
		{
			SignerCertificate = certificate;
		}

		public CertificateHolder GetSignerCertificate()
		{
			return SignerCertificate;
		}

		public void SetSenderCertificate(CertificateHolder certificate)
		{
			SenderCertificate = certificate;
		}

		/// <summary>
		/// While VerifyOpaqueStream's decoder is live, the new certificate list is pushed into it
		/// at once. At other times it is only stored for the next run.
		/// </summary>
		public void SetResultCertificate(CertificateHolder certificate)
		{
			ResultCertificate = certificate;
			if (activeDecoder != null)
			{
				activeDecoder.SetVerifierCerts(GetVerifierCertificates());
			}
		}

		public CertificateHolder GetResultCertificate()
		{
			return ResultCertificate;
		}

		public ObjectList GetExtraHeaders()
		{
			return ExtraHeaders;
		}

		/// <summary>
		/// Only SkipBase64Encoding changes here; ApplyBase64Encoding keeps its value.
		/// </summary>
		public void SetContentBinary(bool value)
		{
			SkipBase64Encoding = value;
		}

		public bool IsContentBinary()
		{
			return SkipBase64Encoding;
		}

		public void SetIncludeCertificates(bool value)
		{
			this.IncludeCertificates = value;
		}

		public bool IsIncludeCertificates()
		{
			return this.IncludeCertificates;
		}

		public void SetWrapDigestInfo(bool value)
		{
			WrapDigestInfoEnabled = value;
		}

		public bool IsWrapDigestInfo()
		{
			return WrapDigestInfoEnabled;
		}

		/// <summary>
		/// The name is upper-cased first, so a null value throws. The key size is picked from the
		/// upper-cased, normalized name before it is mapped to an OID. For example, a name that
		/// normalizes to AESCBC192 gives 192 bits, and a name with no listed size gives 0.
		/// </summary>
		public void SetEncryptionAlgorithm(string value)
		{
            value = value.ToUpper();
			EncryptionAlgorithmOid = StringUtil2.Normalize(value);
			if (EncryptionAlgorithmOid.Equals("RC2CBC40"))
			{
				KeySizeBits = 40;
			}
			else if (EncryptionAlgorithmOid.Equals("RC2CBC64"))
			{
				KeySizeBits = 64;
			}
			else if (EncryptionAlgorithmOid.Equals("RC2CBC128"))
			{
				KeySizeBits = 128;
			}
			else if (EncryptionAlgorithmOid.Equals("AESCBC128"))
			{
				KeySizeBits = 128;
			}
			else if (EncryptionAlgorithmOid.Equals("AESCBC192"))
			{
				KeySizeBits = 192;
			}
			else if (EncryptionAlgorithmOid.Equals("AESCBC256"))
			{
				KeySizeBits = 256;
			}
			else
			{
				KeySizeBits = 0;
			}
			// After mapping, the two OIDs checked below get 128 bits only when the name gave no
			// size, so a name that already set 40 keeps 40.
			EncryptionAlgorithmOid = AlgorithmMapper.ToOid(EncryptionAlgorithmOid);
			if (EncryptionAlgorithmOid.Equals("1.2.840.113549.3.2") || EncryptionAlgorithmOid.Equals("2.16.840.1.101.3.4.1.2"))
			{
				if (KeySizeBits == 0)
				{
					KeySizeBits = 128;
				}
			}
		}

		public string GetEncryptionAlgorithm()
		{
			return EncryptionAlgorithmOid;
		}

		public void SetSigningEnabled(bool value)
		{
			SigningEnabled = value;
		}

		public bool IsSigningEnabled()
		{
			return SigningEnabled;
		}

		/// <summary>
		/// BuildMimeHeaders overwrites this field before each non-native encrypt or sign. Among the
		/// encoder paths, only EncryptWithOptions uses a value set here unchanged.
		/// </summary>
		public void SetMimeHeaderText(string value)
		{
			MimeHeaderText = StringUtil2.Normalize(value);
		}

		public string GetMimeHeaderText()
		{
			return MimeHeaderText;
		}

		public void SetCertificateChainIncluded(bool value)
		{
			IncludeCertificateChain = value;
		}

		public bool IsCertificateChainIncluded()
		{
			return IncludeCertificateChain;
		}

		public ObjectList GetInputHeaders()
		{
			return InputHeaders;
		}

		/// <summary>
		/// Builds compact text from InputHeaders; the decoders in VerifyStream and
		/// VerifyOpaqueStream receive this form.
		/// </summary>
		public string GetInputHeaderText()
		{
			return FormatHeadersCompact(InputHeaders);
		}

		public void SetInputHeaders(ObjectList headers)
		{
			InputHeaders = headers;
		}

		/// <summary>
		/// HeaderParser parses the text into the existing InputHeaders list rather than creating a
		/// new one.
		/// </summary>
		public void SetInputHeaderText(string text)
		{
			HeaderParser.ParseInto(InputHeaders, text);
		}

		public ObjectList GetOutputHeaders()
		{
			return this.OutputHeaders;
		}

		/// <summary>
		/// Each entry becomes its name, a colon, a space and its value, ending with CRLF. For
		/// example, ("Content-Type", "text/plain") gives "Content-Type: text/plain\r\n". An entry
		/// with an empty name gives " value\r\n" with a leading space. Every item must be a
		/// CertificateEntry2, or the cast throws.
		/// </summary>
		public string FormatHeadersCompact(ObjectList list)
		{
			string result = "";

			for (int i = 0; i < list.GetCount(); i++)
			{
				if (((CertificateEntry2) list.GetItem(i)).GetName().Length > 0)
				{
					result = result + ((CertificateEntry2) list.GetItem(i)).GetName() + ":";
				}
				
				result = result + " " + ((CertificateEntry2) list.GetItem(i)).GetValue() + "\r\n";
			}
			
			return result;
		}

		public void SetOutputHeaders(ObjectList headers)
		{
			this.OutputHeaders = headers;
		}

		public void SetOutputHeaderText(string text)
		{
			// Parses into the existing OutputHeaders list; the encoder and decoder paths use this
			// to store their resulting headers.
			HeaderParser.ParseInto(this.OutputHeaders, text);
		}

		public string GetOutputHeaderText()
		{
			return FormatHeadersCompact(this.OutputHeaders);
		}

		/// <summary>
		/// Lower-cases the whole compact text of OutputHeaders and looks for any of three markers
		/// anywhere in it. So "Content-Type: Application/PKCS7-Signature" returns true, and a
		/// marker inside any other header value also counts.
		/// </summary>
		public bool HasSignedContentType()
		{
			string tempStr = FormatHeadersCompact(this.OutputHeaders).ToLower();
			
			if(tempStr.IndexOf("application/pkcs7-signature") != -1)
			{
				return true;
			}
			
			if(tempStr.IndexOf("application/x-pkcs7-signature") != -1)
			{
				return true;
			}

			if(tempStr.IndexOf("signed-data") != -1)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Looks only for the enveloped-data marker anywhere in the lower-cased OutputHeaders text.
		/// </summary>
		public bool HasEnvelopedContentType()
		{
			if(FormatHeadersCompact(this.OutputHeaders).ToLower().ToLower().IndexOf("enveloped-data") != -1)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Uses the same three markers as HasSignedContentType, searched in InputHeaders. The
		/// InputMessageSigned setting reports this result.
		/// </summary>
		public bool IsSignedInput()
		{
			string tempStr = FormatHeadersCompact(InputHeaders).ToLower();
			
			if(tempStr.IndexOf("application/pkcs7-signature") != -1)
			{
				return true;
			}
			
			if(tempStr.IndexOf("application/x-pkcs7-signature") != -1)
			{
				return true;
			}

			if(tempStr.IndexOf("signed-data") != -1)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// True when InputHeaders mention either pkcs7-mime content type or enveloped-data, in any
		/// letter case.
		/// </summary>
		public bool IsEncryptedInput()
		{
			string tempStr = FormatHeadersCompact(InputHeaders).ToLower();
			if(tempStr.IndexOf("application/pkcs7-mime") != -1)
			{
				return true;
			}
			
			if(tempStr.IndexOf("application/x-pkcs7-mime") != -1)
			{
				return true;
			}

			if(tempStr.ToLower().IndexOf("enveloped-data") != -1)
			{
				return true;
			}
			return false;
		}

		public void SetEncryptionCertificates(ObjectList certificates)
		{
			EncryptionCertificates = certificates;
		}

		public ObjectList GetEncryptionCertificates()
		{
			return EncryptionCertificates;
		}

		public ObjectList GetRecipientInfos()
		{
			return RecipientInfos;
		}

		public string GetHashAlgorithmName()
		{
			return HashAlgorithmName;
		}

		/// <summary>
		/// Upper-cases (so null throws), normalizes and maps to an OID. The sign paths pass the
		/// result to the encoder as the signer name.
		/// </summary>
		public void SetHashAlgorithmName(string value)
		{
            value = value.ToUpper();
			HashAlgorithmName = AlgorithmMapper.ToOid(StringUtil2.Normalize(value));
		}

		public string GetDetachedSignatureName()
		{
			return this.DetachedSignatureName;
		}

		public void SetDetachedSignatureName(string value)
		{
			DetachedSignatureName = value;
		}

		public string GetContentLocation()
		{
			return ContentLocation;
		}

		public void SetContentLocation(string value)
		{
			ContentLocation = value;
		}

		public string GetContentDisposition()
		{
			return this.ContentDisposition;
		}

		public void SetContentDisposition(string value)
		{
			this.ContentDisposition = value;
		}

		/// <summary>
		/// Returns the hex encoding of DigestValue, or null if encoding throws. An empty
		/// DigestValue, as after each RunOperation, goes through the same encoding.
		/// </summary>
		public byte[] GetDigestValue()
		{
			try
			{
				return StringUtil2.HexEncode(DigestValue, false);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public bool IsApplyBase64Encoding()
		{
			return this.ApplyBase64Encoding;
		}

		public void SetApplyBase64Encoding(bool value)
		{
			ApplyBase64Encoding = value;
		}

		/// <summary>
		/// Only changes header folding on the MultipartMessage helper.
		/// </summary>
		public void SetEncoderFlag(bool value)
		{
			EncoderHelper.SetFoldHeaders(value);
		}

		protected internal string GetCspName()
		{
			return (CspName);
		}

		protected internal void SetCspName(string value)
		{
			CspName = value;
		}

		/// <summary>
		/// Like FormatHeadersCompact, but the space sits inside the separator: named entries give
		/// "Name: value\r\n" and nameless entries give "value\r\n" with no leading space.
		/// </summary>
		public string FormatHeaders(ObjectList list)
		{
			string result = "";

			for (int i = 0; i < list.GetCount(); i++)
			{
				CertificateEntry2 tempHeader = ((CertificateEntry2) list.GetItem(i));
				
				if(tempHeader.GetName().Length > 0)
				{
					result += tempHeader.GetName() + ": ";
				}
				
				result += tempHeader.GetValue() + "\r\n";
			}
			
			return result;
		}

		public string GetInputHeadersText()
		{
			return FormatHeaders(this.OutputHeaders);
		}

		public bool IsUseOldRsa()
		{
			return UseOldRsa;
		}

		public void SetUseOldRsa(bool value)
		{
			UseOldRsa = value;
		}

		public bool IsUsePss()
		{
			return UsePss;
		}

		public void SetUsePss(bool value)
		{
			UsePss = value;
		}

		public void SetOaepHashAlgorithm(string strValue)
		{
			oaepHashAlgorithm = strValue;
		}

		public string GetOaepHashAlgorithm()
		{
			return oaepHashAlgorithm;
		}

		public string GetMgf1HashAlgorithm()
		{
			return mgf1HashAlgorithm;
		}

		public void SetMgf1HashAlgorithm(string strValue)
		{
			mgf1HashAlgorithm = strValue;
		}

		public void SetOaepParams(string strValue)
		{
			oaepParams = strValue;
		}

		public string GetOaepParams()
		{
			return oaepParams;
		}

        /// <summary>
        /// Stored in an object field and cast back on each call. The same bridge instance serves
        /// every later operation.
        /// </summary>
        private NativeSmimeBridge GetNativeBridge()
		{
            if (nativeBridge == null)
                nativeBridge = new NativeSmimeBridge(this);

			return (NativeSmimeBridge) nativeBridge;
		}

		/// <summary>
		/// Computes a digest from the given data.
		/// </summary>
		/// <param name="data"></param>
		protected internal void ComputeDigest(byte[] data)
		{
			// Maps the id to a hash name: 1 sha1, 2 md5, 3 sha-224, 4 sha-256, 5 sha-384, 6
			// sha-512.
			string algorithm = "";

            if (this.DigestAlgorithmId == 2)
			{
				algorithm = "md5";
			}
			else if (this.DigestAlgorithmId == 1)
			{
				algorithm = "sha1";
			}
			else if (this.DigestAlgorithmId == 4)
			{
				algorithm = "sha-256";
			}
			else if (this.DigestAlgorithmId == 5)
			{
				algorithm = "sha-384";
			}
			else if (this.DigestAlgorithmId == 6)
			{
				algorithm = "sha-512";
			}
			else if (this.DigestAlgorithmId == 3)
			{
				algorithm = "sha-224";
			}
			else
				return;
            // Ids outside 1 to 6, including the 0 set by the sign paths, return above and leave
            // DigestValue unchanged. A CryptoException from the hash engine is rethrown wrapped in
            // CodedException.
            try
            {
                // Compute a new digest value.
                this.DigestValue = HashEngine.ComputeHash(algorithm, data);
            }
            catch (CryptoException ex)
            {
                throw new CodedException((System.Exception) ex);
            }

        }

		/// <summary>
		/// Resets the digest value.
		/// </summary>
		internal void ResetDigest()
		{
			DigestValue = AuthenticatorSettings.EmptyBytes;
		}

        /// <summary>
        /// Restores per-message state and algorithm defaults. Provided streams, certificates other
        /// than ResultCertificate, the OAEP and PSS flags, UseOldRsa and RecipientInfos are left as
        /// they are.
        /// </summary>
        public void ResetDefaults()
		{
            this.CurrentOperation = 0;

			SigningEnabled = true;
			this.IncludeCertificates = true;
			inputBytes = AuthenticatorSettings.EmptyBytes;
			outputBytes = AuthenticatorSettings.EmptyBytes;
			InputHeaders.Clear();
			
			this.OutputHeaders.Clear();

			EncryptionCertificates.Clear();

			/* Init algorithm to use on encryption functions. */
			SetInternalSecurityApi(true);
			// Goes through the same name-to-size and OID mapping as a caller's value. No listed
			// size matches, so KeySizeBits is 0 unless the mapped OID is one of the two defaulted
			// to 128.
			SetEncryptionAlgorithm("3DES");
			/* Init digest. */
			SetHashAlgorithmName("SHA256"); //the default digest for signing.
			
			// This default header text stays until BuildMimeHeaders or SetMimeHeaderText replaces
			// it.
			MimeHeaderText = "Content-Type: text/plain\r\n";
			inputFilePath = "";
            outputFilePath = "";
	
			closeInputStream = false;
			closeOutputStream = false;
			UseRandomFilling = true;

            //Reinit the Content-Type and Content-Transfer-Encoding.
            InputContentType = "";
            InputContentTransferEncoding = "";
			ResultCertificate = null;
        }

		/// <summary>
		/// Invokes the specified method.
		/// </summary>
		/// <param name="method"></param>
		internal void RunOperation(int method)
		{
			// The digest is emptied before every operation, reset included, so GetDigestValue
			// never reports a previous run's value after a new one starts.
			ResetDigest();

            this.CurrentOperation = method;

			// Reset and finish do not touch streams, which is also why they return before
			// CleanupStreams.
			if(method != OpReset && method != OpFinish)
			{
                PrepareStreams();
			}
			
			try
			{
				switch (method)
				{
					// The case labels are the Op constant values: 0 and 1 restore defaults, and 2
					// to 8 run encrypt, sign, sign-encrypt, verify, opaque verify, decrypt and
					// content processing.
					case 0:
					case 1:
						ResetDefaults();
						return;
					
					case 2:
						EncryptStream();
						break;
					
					case 3:
						SignStream();
						break;
					
					case 4:
						SignEncryptStream();
						break;
					
					case 5:
						VerifyStream();
						break;
					
					case 6:
						VerifyOpaqueStream();
						break;
					
					case 7:
						DecryptStream();
						break;
					
					case 8:
						ProcessContent();
						break;
				}
			}
			catch (CodedException ex)
			{
				//Always clear the context variables.
				if(ManagedApiEnabled())
				{
					// With the native bridge, the bridge's own cleanup runs instead of closing
					// streams here.
					GetNativeBridge().Cleanup();
				}
				else
				{
					try
					{
						// On failure only streams opened by PrepareStreams are closed. Close
						// errors are swallowed so the original CodedException is the one that
						// propagates.
						if (this.OwnsInputStream == true)
						{
							inputStream.Close();
							inputStream = null;
						}

						if (this.OwnsOutputStream == true)
						{
							outputStream.Close();
							outputStream = null;
						}
					}
					catch (System.Exception)
					{
					}
				}
				
				throw ex;
			}

			// CleanupStreams must run before CurrentOperation is reset, because it checks for
			// OpProcessContent to skip native cleanup and output capture.
			CleanupStreams();

			//reset the operation method.
            this.CurrentOperation = OpReset;
		}

		public void BeginProcessContent()
		{
			RunOperation(OpProcessContent);
		}

		/// <summary>
		/// Reads recipient information through EnvelopedRecipientReader, which reports to the
		/// listener. The output stream is not written, and CleanupStreams skips output capture for
		/// this operation.
		/// </summary>
		public void ProcessContent()
		{
			EnvelopedRecipientReader reader = new EnvelopedRecipientReader(listener);
			reader.DecodeStream(FormatHeaders(InputHeaders), inputStream);
		}

		/// <summary>
		/// With the native bridge the work is handed over at once and the header building and
		/// certificate check below do not run.
		/// </summary>
		public void EncryptStream()
		{
			if(ManagedApiEnabled())
			{
				GetNativeBridge().Encrypt(inputStream, outputStream, InputHeaders, this.OutputHeaders);
				return;
			}

			// Builds MimeHeaderText from a copy of InputHeaders, adding encrypt defaults when that
			// copy is empty.
			this.BuildMimeHeaders(2);

			// Throws code 199 when no recipient certificate has a non-empty encoding.
			this.RequireEncryptionCertificate();

			SmimeEncoder encoder = new SmimeEncoder(base.Owner);

			encoder.SetEncryptionAlgorithm(EncryptionAlgorithmOid);
			encoder.SetRecipients(EncryptionCertificates);
			encoder.SetOaepEnabled(UseOaep);
			encoder.SetHashAlgorithm(GetOaepHashAlgorithm());
			encoder.SetContentKeyAlias(GetMgf1HashAlgorithm());
			encoder.SetRecipientHint(this.GetOaepParams());
			encoder.SetOcspEnabled(UseOldRsa);
			encoder.SetBase64Input(!StringUtil2.IsNullOrEmpty(InputContentTransferEncoding));
			
			// From EncryptWithOptions' parameter order, the flags mean encrypt true, compress
			// false and sign false. The header text is empty when IncludeInternalHeaders is off.
			ByteStream encryptedResult = encoder.BuildOutputStream(inputStream, true, false, false, IncludeInternalHeaders ? MimeHeaderText : "", ApplyBase64Encoding, 0);
	
			try
			{
				// Build headers
				
				if (OutputBase64Encoded == true)
				{
					// Headers and body share the output stream when OutputBase64Encoded is set;
					// the headers are written first as Latin-1 bytes.
					outputStream.WriteBytes(StringUtil2.GetLatin1Bytes(encoder.GetContentHeaders()));
				}
				else
				{
					this.SetOutputHeaderText(encoder.GetContentHeaders());
				}

				int bytesRead = 0;
				byte[] resultBuf = new byte[65536];

				// Copies the encoder's result in 64 KiB chunks until Read returns zero or less. An
				// IOException becomes code 220.
				while ((bytesRead = encryptedResult.Read(resultBuf)) > 0)
				{
					outputStream.Write(resultBuf, 0, bytesRead);
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new CodedException(220, "Unable to encrypt stream (" + CodedException.GetTrimmedMessage(ex, true) +").");
			}
		}

		/// <summary>
		/// Same flow as EncryptStream, but the header defaults come from method 3 and the encoder
		/// signs instead of encrypting.
		/// </summary>
		public void SignStream()
		{
			if(ManagedApiEnabled())
            {
                GetNativeBridge().Sign(inputStream, outputStream, InputHeaders, this.OutputHeaders);
                return;
			}

			this.BuildMimeHeaders(3);

			// Throws code 222 unless SigningCertificate is set and has a private key.
			this.RequireDigitalId();

			this.DigestAlgorithmId = 0;
			
			SmimeEncoder encoder = new SmimeEncoder(base.Owner);
			encoder.SetSigningEnabled(SkipBase64Encoding);
			encoder.SetFirstCertificate(SigningCertificate);
			encoder.SetSecondCertificate(SignerCertificate);
			encoder.SetMultipartSigned(this.IncludeCertificates);
			encoder.SetIncludeSignerCert(GenerateSignatureTimestamp);
			encoder.SetSignerName(HashAlgorithmName);
			encoder.SetIncludeChain(SigningEnabled);
			encoder.SetIncludeCertificates(IncludeCertificateChain);
			encoder.SetCrlCheckEnabled(WrapDigestInfoEnabled);
			encoder.SetOcspEnabled(UseOldRsa);
			encoder.SetExtraFlag(UsePss);
			encoder.SetBase64Input(!StringUtil2.IsNullOrEmpty(InputContentTransferEncoding));
			
			// Flags mean encrypt false, compress false and sign true.
			ByteStream signedResult = encoder.BuildOutputStream(inputStream, false, false, true, IncludeInternalHeaders ? MimeHeaderText : "", ApplyBase64Encoding, 0);
			
			try
			{
				// Build headers
				
				if (OutputBase64Encoded == true)
				{
					outputStream.WriteBytes(StringUtil2.GetLatin1Bytes(encoder.GetContentHeaders()));
				}
				else
				{
					this.SetOutputHeaderText(encoder.GetContentHeaders());
				}

				int signedBytesRead = 0;
				byte[] signedResultBuf = new byte[65536];

				while ((signedBytesRead = signedResult.Read(signedResultBuf)) > 0)
				{
					outputStream.Write(signedResultBuf, 0, signedBytesRead);
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new CodedException(220, "Unable to encrypt stream (" + CodedException.GetTrimmedMessage(ex, true) +").");
			}
		}

		/// <summary>
		/// Combines the sign and encrypt settings on one encoder. Only the encryption certificate
		/// check runs before encoding.
		/// </summary>
		public void SignEncryptStream()
		{
			if(ManagedApiEnabled())
			{
				GetNativeBridge().SignEncrypt(inputStream, outputStream, InputHeaders, this.OutputHeaders);
				return;
			}

			this.BuildMimeHeaders(4);

			this.RequireEncryptionCertificate();
			
			this.DigestAlgorithmId = 0;

            SmimeEncoder encoder = new SmimeEncoder(base.Owner);

			encoder.SetSigningEnabled(SkipBase64Encoding);
			encoder.SetFirstCertificate(SigningCertificate);
			encoder.SetSecondCertificate(SignerCertificate);
			encoder.SetMultipartSigned(this.IncludeCertificates);
			encoder.SetEncryptionAlgorithm(EncryptionAlgorithmOid);
			encoder.SetIncludeSignerCert(GenerateSignatureTimestamp);
			encoder.SetSignerName(HashAlgorithmName);
			encoder.SetIncludeChain(SigningEnabled);
			encoder.SetIncludeCertificates(IncludeCertificateChain);
			encoder.SetRecipients(EncryptionCertificates);
			encoder.SetOaepEnabled(UseOaep);
			encoder.SetHashAlgorithm(GetOaepHashAlgorithm());
			encoder.SetContentKeyAlias(GetMgf1HashAlgorithm());
			encoder.SetRecipientHint(this.GetOaepParams());
			encoder.SetCrlCheckEnabled(WrapDigestInfoEnabled);
			encoder.SetOcspEnabled(UseOldRsa);
			encoder.SetExtraFlag(UsePss);
			encoder.SetBase64Input(!StringUtil2.IsNullOrEmpty(InputContentTransferEncoding));
	
			ByteStream signedEnvelopedResult;
			// Both encrypt and sign are true here, and MimeHeaderText is passed whatever
			// IncludeInternalHeaders holds.
			signedEnvelopedResult = encoder.BuildOutputStream(inputStream, true, false, true, MimeHeaderText, ApplyBase64Encoding, 0);

			try
			{
				// Build headers
				
				if (OutputBase64Encoded == true)
				{
					outputStream.WriteBytes(StringUtil2.GetLatin1Bytes(encoder.GetContentHeaders()));
				}
				else
				{
					this.SetOutputHeaderText(encoder.GetContentHeaders());
				}
				
				int signedBytesRead = 0;
				byte[] signedResultBuf = new byte[65536];

				while ((signedBytesRead = signedEnvelopedResult.Read(signedResultBuf)) > 0)
				{
					outputStream.Write(signedResultBuf, 0, signedBytesRead);
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new CodedException(220, "Unable to encrypt stream (" + CodedException.GetTrimmedMessage(ex, true) +").");
			}

		}

		public void VerifyStream()
		{
			// When OutputBase64Encoded is true the check short-circuits. DetectMimeSignature,
			// which also swaps in a buffered input stream, runs only when that flag is false.
			if(OutputBase64Encoded == true || DetectMimeSignature())
			{
				this.ReadInputHeaders();
			}

			if(ManagedApiEnabled())
			{
				GetNativeBridge().Verify(inputStream, outputStream, InputHeaders, this.OutputHeaders);
				return;
			}

			// The decoder writes to outputStream and reports to the listener. The flags below copy
			// this instance's RSA, chain and certificate settings.
			CmsStreamDecoder decoder = new CmsStreamDecoder(listener, base.Owner, outputStream);

            decoder.SetStrictDecrypt(this.UseRandomFilling);
            decoder.SetEnvelopeExpected(true);
            decoder.SetAllowWeakHash(this.UseOldRsa);
            decoder.SetStreamingDecrypt(this.RequireOaep);
            decoder.SetStrictVerify(this.RequirePss);
            decoder.SetCheckChain(this.CheckRsaDigestInfo);
            decoder.SetRecipientCert(SigningCertificate);
            decoder.SetRolloverCert(SenderCertificate);
            decoder.SetRecipientCertPath(RecipientCert);
            decoder.SetRecipientCertFile(this.RecipientCertFile);
            decoder.SetEmitOutput(this.ParseInternalHeaders);

            // The compact text matches FormatHeaders' output except that nameless entries gain a
            // leading space.
            decoder.ProcessMessage(GetInputHeaderText(), inputStream);
				
            // SetEncryptionAlgorithm recomputes EncryptionAlgorithmOid and KeySizeBits from the
            // decoder's algorithm name.
            this.SetOutputHeaderText(decoder.GetContentKeyAlias());
			SetEncryptionAlgorithm(decoder.GetDecryptedAlgorithm());
			EncryptionPaddingScheme = decoder.GetDecryptedKeyName();

			if(decoder.IsDecryptionSucceeded())
				throw new CodedException(192, "Unable to decrypt message.");
		}
		
		/// <summary>
		/// Verifies data that carries its own signature. The decoder is kept in a field for the run
		/// so that SetResultCertificate can update its verifier list.
		/// </summary>
		public void VerifyOpaqueStream()
		{
			if(OutputBase64Encoded == true || DetectMimeSignature())
			{
				this.ReadInputHeaders();
			}

			if(ManagedApiEnabled())
			{
				GetNativeBridge().VerifyOpaque(inputStream, outputStream, InputHeaders, this.OutputHeaders);
				return;
			}

			// The results are copied only after ProcessMessage finishes. A failure part-way
			// through leaves the earlier ResultCertificate, RecipientInfos and SmimeCapabilities
			// in place.
			try
			{
				activeDecoder = new CmsStreamDecoder(listener, base.Owner, outputStream);
				activeDecoder.SetSignatureDetected(true);
				activeDecoder.SetAllowWeakHash(this.UseOldRsa);
				activeDecoder.SetStreamingDecrypt(this.RequireOaep);
				activeDecoder.SetStrictVerify(this.RequirePss);
				activeDecoder.SetCheckChain(this.CheckRsaDigestInfo);
				activeDecoder.SetVerifierCerts(GetVerifierCertificates());
				activeDecoder.SetEmitOutput(this.ParseInternalHeaders);
				activeDecoder.ProcessMessage(GetInputHeaderText(), inputStream);
				SetOutputHeaderText(activeDecoder.GetContentKeyAlias());
				ResultCertificate = activeDecoder.GetVerifierCertificate();
				RecipientInfos = activeDecoder.GetSignerInfos();
				SmimeCapabilities = activeDecoder.GetSignatureAlgorithm();
			}
			catch (System.Exception ex)
			{
				// A CodedException with code 201 keeps that code. Code 220, for example, becomes
				// 196, as does any exception of another type; all are wrapped in
				// SignatureException.
				if (ex is CodedException)
				{
					int code = ((CodedException) ex).GetCode();
					if (code != 201)
					{
						code = 196;
					}
					throw new SignatureException(ex, code, "Unable to verify signature: " + CodedException.GetMessage(ex));
				}
				throw new SignatureException(ex, 196, "Unable to verify signature: " + CodedException.GetMessage(ex));
			}
			finally
			{
				// Cleared on both success and failure, so SetResultCertificate stops forwarding
				// once the run is over.
				activeDecoder = null;
			}
		}

		/// <summary>
		/// Works on byte arrays without PrepareStreams or RunOperation, so neither streams nor
		/// CurrentOperation are involved.
		/// </summary>
		public void VerifyDetached(byte[] content, byte[] signature)
		{
			try
			{
				SmimeVerifier verifier = new SmimeVerifier(null, null, GetVerifierCertificates(), "", UseOldRsa, CheckRsaDigestInfo);
				verifier.SetRequirePss(this.RequirePss);
				VerificationResult result = verifier.VerifyDetached(content, signature);
				// Appends rather than replaces, so certificates from repeated detached
				// verifications build up in RecipientInfos.
				RecipientInfos.AddAll(verifier.GetAdditionalCertificates());
				ResultCertificate = result.Certificate;
				// The digest name from the result goes through the same upper-casing and OID
				// mapping as a caller's value.
				SetHashAlgorithmName(result.DigestAlgorithm);
				DigestValue = result.ContentDigest;
				SmimeCapabilities = result.SmimeCapabilities;
				SignatureScheme = result.SignatureAlgorithm;
			}
			catch (System.Exception ex)
			{
				if (ex is CodedException)
				{
					int code = ((CodedException) ex).GetCode();
					if (code != 201)
					{
						code = 196;
					}
					throw new SignatureException(ex, code, "Unable to verify signature: " + CodedException.GetMessage(ex));
				}
				throw new SignatureException(ex, 196, "Unable to verify signature: " + CodedException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Builds a new list on each call: all ExtraHeaders items followed by ResultCertificate
		/// when it is set, so an empty list results when neither has anything.
		/// </summary>
		private ObjectList GetVerifierCertificates()
		{
			ObjectList certificates = new ObjectList();
			if (ExtraHeaders != null && ExtraHeaders.GetCount() > 0)
			{
				certificates.AddAll(ExtraHeaders);
			}
			if (ResultCertificate != null)
			{
				certificates.Add(ResultCertificate);
			}
			return certificates;
		}

		/// <summary>
		/// The decoder is told to expect both an envelope and a signature, so signed-then-encrypted
		/// input yields the plain content along with signer details.
		/// </summary>
		public void DecryptStream()
		{
			if(OutputBase64Encoded == true || DetectMimeSignature())
			{
				this.ReadInputHeaders();
			}

			if(ManagedApiEnabled())
			{
				GetNativeBridge().Decrypt(inputStream, outputStream, InputHeaders, this.OutputHeaders);
				return;
			}

			// Decryption needs the private key, so SigningCertificate must be present with one;
			// otherwise code 222 is thrown.
			this.RequireDigitalId();

			CmsStreamDecoder decoder = new CmsStreamDecoder(listener, base.Owner, outputStream);

			decoder.SetStrictDecrypt(this.UseRandomFilling);
			decoder.SetEnvelopeExpected(true);
			decoder.SetSignatureDetected(true);
			decoder.SetAllowWeakHash(this.UseOldRsa);
			decoder.SetStreamingDecrypt(this.RequireOaep);
			decoder.SetStrictVerify(this.RequirePss);
			decoder.SetCheckChain(this.CheckRsaDigestInfo);
			decoder.SetRecipientCert(SigningCertificate);
			decoder.SetRecipientCertPath(RecipientCert);
			decoder.SetRecipientCertFile(this.RecipientCertFile);
			decoder.SetVerifierCerts(GetVerifierCertificates());
			
            // Unlike the verify paths, the headers are passed in FormatHeaders form.
            decoder.ProcessMessage(FormatHeaders(InputHeaders), inputStream);

			this.SetOutputHeaderText(decoder.GetContentKeyAlias());
			ResultCertificate = decoder.GetVerifierCertificate();
			RecipientInfos = decoder.GetSignerInfos();
			if (decoder.IsDecryptionSucceeded())
			{
				throw new CodedException(192, "Unable to decrypt message.");
			}
		}
		
		/// <summary>
		/// Peeks up to 4096 bytes and returns true when the bytes before the first HeaderSeparator
		/// pass CmsStreamDecoder.LooksLikeCmsBlob. If no separator is found, or nothing is read,
		/// the result is false.
		/// </summary>
		public bool DetectMimeSignature()
		{
			try
			{
				bool requiresLoading = false;
				
				// Read since the first headers (Content-Type)
				BufferedReadStream bis = new BufferedReadStream(inputStream);
				
				byte[] buff = new byte[4096];
				int bytesRead = bis.Read(buff);
				
				if(bytesRead > 0)
				{
					ByteBuffer4 tempResultBuf = new ByteBuffer4(buff, 0, bytesRead);
					int valuePos = tempResultBuf.IndexOfAll(AuthenticatorSettings.HeaderSeparator);
					
					if (valuePos >= 0 && CmsStreamDecoder.LooksLikeCmsBlob(tempResultBuf.GetRange(0, valuePos), true))
					{
						requiresLoading = true;
					}
					
					// The peeked bytes are pushed back so that later reads see the input from its
					// first byte.
					bis.PushBack(tempResultBuf.ToArray());
				}
				
				// inputStream is replaced by the buffered wrapper even when the result is false.
				// Later steps must read through this field, not through a stream reference held
				// from before.
				inputStream = bis;
				
				return requiresLoading;
			}
			catch (System.IO.IOException ex)
			{
				throw new CodedException(0, "Error reading data:" +  CodedException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Reads the headers of the input message up to the first empty line and stores them as input headers.
		/// </summary>
		public void ReadInputHeaders()
		{
			try
			{
				ByteBuffer4 headerBuffer = new ByteBuffer4();
				int current = 0;

				// Appends every byte read and stops after LF LF or LF CR LF, so the blank line is
				// consumed and the body starts at the next read. For example, "A: b\r\n\r\nbody"
				// stops after the second LF with "body" left in the stream. End of input also ends
				// the loop.
				while ((current = inputStream.ReadByte()) > -1)
				{
					headerBuffer.AppendInt((byte) current);

					if (current == 10)
					{
						current = inputStream.ReadByte();
						headerBuffer.AppendInt((byte) current);

						if (current == 13)
						{
							current = inputStream.ReadByte();
							headerBuffer.AppendInt((byte) current);

							if (current != 10)
							{
								// After LF CR not followed by LF, scanning continues with the next
								// byte.
								continue;
							}
							break;
						}

						if (current == 10)
						{
							break;
						}
					}
				}
				
				// The collected bytes, blank line included, are parsed into the existing
				// InputHeaders list.
				SetInputHeaderText(headerBuffer.GetEncodedString());
			}
			catch (System.IO.IOException ex)
			{
				throw new CodedException(0, "Error reading data:" +  CodedException.GetMessage(ex));
			}
		}

		/// <summary>
		/// True when the internal security API is off, which is when the stream methods hand their
		/// work to the native bridge.
		/// </summary>
		bool ManagedApiEnabled()
		{
			if (!IsInternalSecurityApi())
			{
				return true;
			}
			
			return false;
		}

		protected internal void PrepareStreams()
		{
			// The native bridge is prepared for every operation except content processing, which
			// never uses it.
			if (ManagedApiEnabled() && CurrentOperation != OpProcessContent)
			{
				GetNativeBridge().Prepare();
			}

			// Ownership is decided afresh on each call: a provided stream leaves the flag false,
			// and a stream opened here sets it true.
			OwnsInputStream = OwnsOutputStream = false;

			inputStream = ProvidedInput;
			if (inputStream == null)
			{
				if (!StringUtil2.IsNullOrEmpty(inputFilePath))
				{
					try
					{
						// A FileNotFoundException from opening the file is rethrown as
						// CodedException.
						inputStream = (ByteStream)(Stream) new BufferedInput(new FileInputStream(inputFilePath));
					}
					catch (FileNotFoundException ex)
					{
						throw new CodedException((System.Exception) ex);
					}
				}
				else
				{
					inputStream = new MemoryByteInputStream(inputBytes);
				}
				OwnsInputStream = true;
			}

			outputStream = ProvidedOutput;
			if (outputStream == null)
			{
				if (!StringUtil2.IsNullOrEmpty(outputFilePath))
				{
					try
					{
						outputStream = (ByteStream)(Stream) new BufferedOutput(new FileOutputStream(outputFilePath));
					}
					catch (FileNotFoundException ex)
					{
						throw new CodedException((System.Exception) ex);
					}
				}
				else
				{
					// Without a provided stream or an output path, output goes to memory and
					// CleanupStreams later copies it into outputBytes.
					outputStream = new MemoryOutputStream();
				}
				OwnsOutputStream = true;
			}
		}

		/// <summary>
		/// Runs after the operation method, while CurrentOperation still holds its code. An
		/// IOException from closing is rethrown as code 0.
		/// </summary>
		protected internal void CleanupStreams()
		{
			if (ManagedApiEnabled() && CurrentOperation != OpProcessContent)
			{
				GetNativeBridge().Cleanup();
			}

			try
			{
				// A stream that is not owned is closed only when the caller asked for it through
				// the close-after-process flag.
				if (OwnsInputStream || closeInputStream)
				{
					inputStream.Close();
					inputStream = null;
				}

				// Captures output bytes only from an owned stream, because a provided or file
				// output is left for the caller to read.
				if (OwnsOutputStream && CurrentOperation != OpProcessContent)
				{
					if (outputStream != null)
					{
						Stream baseStream = outputStream.BaseStream;
						if (baseStream is MemoryStream)
						{
							outputBytes = ((MemoryStream) baseStream).ToArray();
						}
					}

					// When both checks match, the GetBytes result is the one kept, because it is
					// assigned second.
					if (outputStream is MemoryOutputStream)
					{
						outputBytes = ((MemoryOutputStream) outputStream).GetBytes();
					}
				}

				if (OwnsOutputStream || closeOutputStream)
				{
					outputStream.Close();
					outputStream = null;
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new CodedException(0, "Error writing data (" + CodedException.GetTrimmedMessage(ex, true) + ").");
			}
		}

		/// <summary>
		/// Used before signing and decrypting: a signing certificate without a private key fails
		/// the same way as a missing one.
		/// </summary>
		protected internal void RequireDigitalId()
		{
			if (SigningCertificate == null || !SigningCertificate.HasPrivateKey())
			{
				throw new CodedException(222, "No digital id was specified.");
			}
		}

		/// <summary>
		/// Opens streams through PrepareStreams directly without setting CurrentOperation, so the
		/// stream checks use whatever operation code is left in that field. It passes the flags
		/// straight to the encoder, and CleanupStreams runs in the finally block even when encoding
		/// throws.
		/// </summary>
		public void EncryptWithOptions(bool compress, bool sign, bool encrypt, int options)
		{
			PrepareStreams();
			try
			{
				SmimeEncoder encoder = new SmimeEncoder(base.Owner);
				encoder.SetSigningEnabled(SkipBase64Encoding);
				encoder.SetFirstCertificate(SigningCertificate);
				encoder.SetSecondCertificate(SignerCertificate);
				encoder.SetMultipartSigned(this.IncludeCertificates);
				encoder.SetEncryptionAlgorithm(EncryptionAlgorithmOid);
				encoder.SetSignerName(HashAlgorithmName);
				encoder.SetRecipients(EncryptionCertificates);
				encoder.SetOaepEnabled(UseOaep);
				encoder.SetHashAlgorithm(GetOaepHashAlgorithm());
				encoder.SetContentKeyAlias(GetMgf1HashAlgorithm());
				encoder.SetRecipientHint(this.GetOaepParams());
				encoder.SetCrlCheckEnabled(WrapDigestInfoEnabled);
				encoder.SetOcspEnabled(UseOldRsa);
				encoder.SetExtraFlag(UsePss);

				ByteStream result = encoder.BuildOutputStream(inputStream, encrypt, compress, sign, MimeHeaderText, ApplyBase64Encoding, options);
				try
				{
					int bytesRead = 0;
					byte[] resultBuf = new byte[65536];

					while ((bytesRead = result.Read(resultBuf)) > 0)
					{
						outputStream.Write(resultBuf, 0, bytesRead);
					}

					result.Close();
					// Owned or flagged output is closed here, and the encoder's headers are then
					// stored in OutputHeaders.
					if (OwnsOutputStream || closeOutputStream)
					{
						outputStream.Close();
					}
					SetOutputHeaderText(encoder.GetContentHeaders());
				}
				catch (System.IO.IOException ex)
				{
					throw new CodedException(220, "Unable to encrypt stream(" + CodedException.GetTrimmedMessage(ex, true) + ").");
				}
			}
			finally
			{
				CleanupStreams();
			}
		}

		/// <summary>
		/// Configures an encoder with the current signing, recipient and RSA settings and returns
		/// what VerifyAndExtract gives for the data. No streams are opened.
		/// </summary>
		public byte[] SignRaw(byte[] data)
		{
			SmimeEncoder encoder = new SmimeEncoder(base.Owner);
			encoder.SetSigningEnabled(SkipBase64Encoding);
			encoder.SetFirstCertificate(SigningCertificate);
			encoder.SetSecondCertificate(SignerCertificate);
			encoder.SetMultipartSigned(this.IncludeCertificates);
			encoder.SetEncryptionAlgorithm(EncryptionAlgorithmOid);
			encoder.SetSignerName(HashAlgorithmName);
			encoder.SetRecipients(EncryptionCertificates);
			encoder.SetCrlCheckEnabled(WrapDigestInfoEnabled);
			encoder.SetOcspEnabled(UseOldRsa);
			encoder.SetExtraFlag(UsePss);
			return encoder.VerifyAndExtract(data);
		}

		public void ProcessWithFlags(bool expectEnvelope, bool expectSignature)
		{
			// Same as ProcessWithOptions with both extra decoder options false.
			this.ProcessWithOptions(expectEnvelope, expectSignature, false, false);
		}

		/// <summary>
		/// Runs the decoder outside RunOperation with caller-chosen envelope and signature
		/// expectations. Afterwards DigestValue holds the decoder's plain content, so
		/// GetDigestValue returns it hex-encoded.
		/// </summary>
		public void ProcessWithOptions(bool expectEnvelope, bool expectSignature, bool firstOption, bool secondOption)
		{
			PrepareStreams();
			try
			{
				CmsStreamDecoder decoder = new CmsStreamDecoder(listener, base.Owner, outputStream, false, firstOption, secondOption);
				decoder.SetEnvelopeExpected(expectEnvelope);
				decoder.SetSignatureDetected(expectSignature);
				decoder.SetAllowWeakHash(this.UseOldRsa);
				decoder.SetStreamingDecrypt(this.RequireOaep);
				decoder.SetStrictVerify(this.RequirePss);
				decoder.SetCheckChain(this.CheckRsaDigestInfo);
				decoder.SetRecipientCert(SigningCertificate);
				decoder.SetVerifierCerts(GetVerifierCertificates());
				decoder.ProcessMessage(FormatHeaders(InputHeaders), inputStream);
				SetOutputHeaderText(decoder.GetContentKeyAlias());
				ResultCertificate = decoder.GetVerifierCertificate();
				RecipientInfos = decoder.GetSignerInfos();
				DigestValue = StringUtil2.CloneBytes(decoder.GetPlainContent());
			}
			finally
			{
				CleanupStreams();
			}
		}

		/// <summary>
		/// Counts recipients whose encoding is non-empty. An empty list, or one where every
		/// encoding is empty, throws code 199.
		/// </summary>
		protected internal void RequireEncryptionCertificate()
		{
			int validCount = 0;
			for (int i = 0; i < EncryptionCertificates.GetCount(); i++)
			{
				if (((CertificateHolder) EncryptionCertificates.GetItem(i)).GetEncoded().Length != 0)
				{
					validCount++;
				}
			}
			if (validCount == 0)
			{
				throw new CodedException(199, "An encryption certificate was not specified.");
			}
		}
		
		/// <summary>
		/// These forward to the listener when one was given to the constructor. Without a listener
		/// the call does nothing.
		/// </summary>
		public override void NotifyError(int code, string message)
		{
			if(this.listener != null)
			{
				listener.NotifyError(code, message);
			}
		}

		public void NotifyStatus(string x509Certificate, string str1, string str2)
		{
			if(this.listener != null)
			{
				listener.NotifyStatus(x509Certificate, str1, str2);
			}
		}

		public void NotifyDetail(string searchResult, string password)
		{
			if(this.listener != null)
			{
				listener.NotifyDetail(searchResult, password);
			}
		}
		
		/// <summary>
		/// Returns an empty string when either val or oid is empty. Otherwise it encodes "val: "
		/// with oid and len through MimeCodec and appends CRLF.
		/// </summary>
		public static string FormatHeaderLine(string val, string oid, int len)
		{
			if(!oid.Equals("") && !val.Equals(""))
			{
				return MimeCodec.EncodeHeaderValue(val + ": ", oid, len, "") + "\r\n";
			}
			else
			{
				return "";
			}
		}

        public static string FormatHeaderLineDefault(string val, string oid)
        {
            // Int32.MaxValue as the length passes the largest possible limit to the encoder.
            return FormatHeaderLine(val, oid, System.Int32.MaxValue);
        }

		public static string HashHeader(ObjectList list, string key)
		{
			// Looks up the header by key, unfolds it and decodes it, in that order.
			return MimeCodec.DecodeHeaderValue(HeaderParser.Unfold(HeaderParser.GetHeaderValue(list, key)));
		}

		/// <summary>
		/// Used only when no ProvidedInput is set. A non-empty path takes precedence over the input
		/// byte array.
		/// </summary>
		public void SetInputFilePath(string value)
		{
			inputFilePath = value;
		}

		public string GetInputFilePath()
		{
			return inputFilePath;
		}

        /// <summary>
        /// The array is read through MemoryByteInputStream only when neither a provided stream nor
        /// an input path is set. ResetDefaults replaces it with an empty array.
        /// </summary>
        public void SetInputBytes(byte[] buff)
        {
            inputBytes = buff;
        }

		public byte[] GetInputBytes()
		{
			return inputBytes;
		}

		/// <summary>
		/// Used only when no ProvidedOutput is set. A non-empty path sends output to the file, so
		/// outputBytes is not refreshed from it.
		/// </summary>
		public void SetOutputFilePath(string value)
		{
			outputFilePath = value;
		}

		public string GetOutputFilePath()
		{
			return outputFilePath;
		}

		/// <summary>
		/// Overwritten by CleanupStreams after a run that writes to an owned in-memory stream.
		/// </summary>
		public void SetOutputBytes(byte[] obuff)
		{
			outputBytes = obuff;
		}

		public byte[] GetOutputBytes()
		{
			return outputBytes;
		}
		
		/// <summary>
		/// Works on a clone, so InputHeaders is left unchanged. Method 2 with no headers gets
		/// text/plain and 8bit. Methods 3 and 4 with no headers get text/plain and 7bit, or 8bit is
		/// added when headers exist but lack a transfer encoding. For example, empty headers,
		/// method 3 and InputContentType "text/html" give "Content-Type:
		/// text/html\r\nContent-Transfer-Encoding: 7bit\r\n".
		/// </summary>
		private void BuildMimeHeaders(int method)
		{
			ObjectList extraHeaders = (ObjectList) InputHeaders.Clone();
			
			// Header should be default MIME type = text/plain according to rfc2045
			
			if(method == 2)
			{
				if (extraHeaders.GetCount() == 0)
				{
					extraHeaders.Add(new CertificateEntry2("Content-Type", "text/plain; charset=\"iso-8859-1\""));
					extraHeaders.Add(new CertificateEntry2("Content-Transfer-Encoding", "8bit"));
				}
			}
			else if(method == 3 || method == 4)
			{
				if (extraHeaders.GetCount() == 0)
				{
					extraHeaders.Add(new CertificateEntry2("Content-Type", "text/plain; charset=\"iso-8859-1\""));
					extraHeaders.Add(new CertificateEntry2("Content-Transfer-Encoding", "7bit"));
				}
				else
				{
					if (this.FindHeaderIndex(extraHeaders, "Content-Transfer-Encoding") < 0)
					{
						extraHeaders.Add(new CertificateEntry2("Content-Transfer-Encoding", "8bit"));
					}
				}
				
			}

			// The indexes are looked up after the defaults are added, so InputContentType
			// overrides a default Content-Type instead of adding a second one.
			int contentTypeHeader = this.FindHeaderIndex(extraHeaders, "Content-Type");
			int contentTransferEncodingHeader = this.FindHeaderIndex(extraHeaders, "Content-Transfer-Encoding");
			
			if(StringUtil2.IsNullOrEmpty(this.InputContentType) == false)
			{
				if(contentTypeHeader < 0)
				{
					extraHeaders.Add(new CertificateEntry2("Content-Type", this.InputContentType));
				}
				else
				{
					((CertificateEntry2) extraHeaders.GetAt(contentTypeHeader)).SetValue(this.InputContentType);
				}
			}
			
			if(StringUtil2.IsNullOrEmpty(this.InputContentTransferEncoding) == false)
			{
				if(contentTransferEncodingHeader < 0)
				{
					extraHeaders.Add(new CertificateEntry2("Content-Transfer-Encoding", this.InputContentTransferEncoding));
				}
				else
				{
					((CertificateEntry2) extraHeaders.GetAt(contentTransferEncodingHeader)).SetValue(this.InputContentTransferEncoding);
				}
			}
			
            this.MimeHeaderText = FormatHeaders(extraHeaders);
		}

		/// <summary>
		/// Compares lower-cased names and returns the first match, skipping null entries. It
		/// returns -1 when no header matches.
		/// </summary>
		private int FindHeaderIndex(ObjectList headers, string headerName)
		{			
			for (int i=0; i<headers.GetCount(); i++)
			{
				CertificateEntry2 tempHeader = (CertificateEntry2) headers.GetItem(i);
				if(tempHeader != null)
				{
					if (StringUtil2.Compare(tempHeader.GetName().ToLower(), headerName.ToLower()) == 0)
					{
						return i;
					}
				}
			}
			
			return -1;
		}
	}
}
