/*
 * Keeps the settings and the active certificate for certificate-store work, and turns them into
 * store operations, exports and text listings. Settings come in by name through GetConfigSetting
 * or through the typed getters and setters. Each store operation gets its store from OpenStore,
 * which picks a store class from storeType and loads it from storeBytes and storePath, and calls
 * OnLoaded in a finally block. ExportCertificate fills savedCert in the format named by
 * CertificateOutputFormat, and SaveExportedCert fills exportedCert in the format named by
 * ExportFormat; both results can then be read back as settings. Listing methods write
 * tab-separated lines to the shared output writer and pass each one to the optional ExportLogger.
 */
using System;
using ms = System.IO;

namespace App.Messaging
{
	internal sealed class CertificateProvider : AuthenticatorSettings
	{
		/// <summary>
		/// keyLength starts at this value, so a new provider asks for a key length of 1024 until
		/// CertKeyLength or SetKeyLength changes it.
		/// </summary>
		public const int   DefaultBufferSize = 1024;

		/// <summary>
		/// Set through CertKeyType and passed to SaveKeyData in WriteStore.
		/// </summary>
		private int        keyType;
		private int        flags;
		/// <summary>
		/// OpenStore picks the store class from this value. ResetFields sets it to 0, which
		/// OpenStore rejects with code 271 until a supported type is set.
		/// </summary>
		private int        storeType;          // type of X509 store to work with
		/// <summary>
		/// Read and written only through the CertValidityOffset setting. It is passed together with
		/// validityDays to SaveToStore, ImportCertificate and ExportPkcs12.
		/// </summary>
		private int        validityOffset;
		private bool       replaceKey;
		/// <summary>
		/// ExportStoreAsText and ListCertificates replace this writer. It stays null until one of
		/// them runs, so the Write methods need one of those calls first.
		/// </summary>
		private ms.StringWriter output;
		/// <summary>
		/// Passed unchanged to SaveKeyFile by ImportToStore.
		/// </summary>
		private int        importCertAction  = 3;
		private int        validityDays      = 365;              // certificate valid time, days since now
		private int        keyLength         = DefaultBufferSize;

		private string     certComment       = "";
		private string     distinguishedName = "";
		/// <summary>
		/// Holds the mode-8 encoding produced by SetPasswordHash, not the raw text.
		/// </summary>
		private string     passwordHash      = "";
		private string     hashAlgorithm     = "SHA256";         // hashing algorithm required for signing
		private string     publicKeyAlgorithm = "";              // key scheme required when generating a key pair
		private string     storePath         = "";
		private string     resultText        = "";
		private string     statusText        = "";
		private string     cryptoProvider    = "Microsoft Base Cryptographic Provider v1.0";   // cryptographic service provider
		private byte[]     storeBytes        = StringUtil2.GetLatin1Bytes("MY");   // X509 store name (default "MY")
		/// <summary>
		/// Filled by SaveExportedCert and read through the ExportedCert setting.
		/// </summary>
		private byte[]     exportedCert      = AuthenticatorSettings.EmptyBytes;
		/// <summary>
		/// Filled by ExportCertificate and read through the SavedCert setting.
		/// </summary>
		private byte[]     savedCert         = AuthenticatorSettings.EmptyBytes;
		/// <summary>
		/// Only the first entry chooses the format. For SSH2PUBLICKEY, a second entry sets the line
		/// length.
		/// </summary>
		private string[]   outputFormats     = new string[] { "PEM" };  // certificate output format
		/// <summary>
		/// ExportPrivateKey reads only the first entry, compared without regard to case.
		/// </summary>
		private string[]   exportFormats     = new string[] { "PFX" };  // type of exported certificate format
		/// <summary>
		/// A semicolon-separated list that this class reads and writes only through CACertFilePaths
		/// and the two accessors.
		/// </summary>
		private string     caBundlePaths     = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem"; // paths to the CA certificate bundle
		private string     requestSubjectAltNames = "";          // subject alternative names for certs requests

		/// <summary>
		/// Gives true only on Windows when useInternalApi is false.
		/// </summary>
		internal bool IsInternalApiUsed()
		{
			return AuthenticatorSettings.IsWindows && !useInternalApi;
		}

		private void Initialize()
		{
		}

		/// <summary>
		/// Same as the three-argument constructor with internalApi false, so Initialize runs.
		/// </summary>
		internal CertificateProvider(object logger, object owner): this(logger, owner, false)
		{
		}

		private CertificateHolder certificate = new CertificateHolder();   // active certificate
		/// <summary>
		/// Replaced by SetCertificate from the holder's GetExtensions. Generate and Create pass
		/// this list on as the key argument.
		/// </summary>
		private ObjectList chain = new ObjectList();                        // cert chain for active certificate
		private ExportLogger logger;                                        // callback handler for output
		public bool   useInternalApi;

		/// <summary>
		/// Keeps the logger only if it is an ExportLogger. Any other object leaves the field null,
		/// and then every callback below is skipped and only the output writer gets lines.
		/// </summary>
		internal CertificateProvider(object logger, object owner, bool internalApi): base(owner)
		{
			if (logger is ExportLogger)
			{
				this.logger = (ExportLogger) logger;
			}
			useInternalApi = internalApi;
			if (!internalApi)
			{
				this.Initialize();
			}
			// Runs last so that the store defaults, a null certificate and a fresh password hash
			// are in place whichever path was taken.
			ResetFields();
		}

		private string EncodeBytes(byte[] data)
		{
			return StringUtil2.ToLatin1String(StringUtil2.Encode(8, data));
		}

		/// <summary>
		/// Returns the chain list, not a key object. Generate and Create send it to the store in
		/// the key position.
		/// </summary>
		internal ObjectList GetPrivateKey()
		{
			return chain;
		}

		internal CertificateHolder GetCertificate()
		{
			return certificate;
		}

		/// <summary>
		/// A null value clears the certificate but leaves chain as it was. DeleteCertificate and
		/// ResetFields therefore keep the last chain.
		/// </summary>
		internal void SetCertificate(CertificateHolder value)
		{
			certificate = value;
			if (value != null)
			{
				chain = value.GetExtensions();
			}
		}

		internal void SetStoreType(int value)
		{
			storeType = value;
		}

		internal int GetStoreType()
		{
			return storeType;
		}

		/// <summary>
		/// A null array throws NullReferenceException when value.Length is read.
		/// </summary>
		internal void SetStoreBytes(byte[] value)
		{
			SetStoreBytesRange(value, 0, value.Length);
		}

		internal void SetStoreBytesRange(byte[] value, int offset, int length)
		{
			storeBytes = StringUtil2.CopyRange(value, offset, length);
		}

		internal byte[] GetStoreBytes()
		{
			return storeBytes;
		}

		internal void SetStorePath(string value)
		{
			this.storePath = value;
		}

		internal string GetStorePath()
		{
			return this.storePath;
		}

		internal int GetValidityDays()
		{
			return validityDays;
		}

		internal void SetValidityDays(int value)
		{
			validityDays = value;
		}

		internal int GetKeyLength()
		{
			return keyLength;
		}

		internal void SetKeyLength(int value)
		{
			keyLength = value;
		}

		internal int GetKeyType()
		{
			return keyType;
		}

		internal void SetKeyType(int value)
		{
			keyType = value;
		}

		internal string GetCryptoProvider()
		{
			return cryptoProvider;
		}

		internal void SetCryptoProvider(string value)
		{
			cryptoProvider = value;
		}

		internal int GetFlags()
		{
			return flags;
		}

		internal void SetFlags(int value)
		{
			flags = value;
		}

		/// <summary>
		/// Null is stored as an empty string, so later reads never see null.
		/// </summary>
		internal void SetDistinguishedName(string value)
		{
			distinguishedName = value != null ? value : "";
		}

		/// <summary>
		/// Null becomes an empty string before it is encoded, so the stored hash is always the
		/// output of StringUtil2.Encode.
		/// </summary>
		internal void SetPasswordHash(string value)
		{
			if (value == null)
			{
				value = "";
			}
			passwordHash = StringUtil2.Encode(8, value);
		}

		internal void SetHashAlgorithm(string value)
		{
			hashAlgorithm = value != null ? value : "";
		}

		internal string GetHashAlgorithm()
		{
			return hashAlgorithm;
		}

		internal void SetPublicKeyAlgorithm(string value)
		{
			this.publicKeyAlgorithm = value != null ? value : "";
		}

		internal string GetPublicKeyAlgorithm()
		{
			return this.publicKeyAlgorithm;
		}

		internal string GetCaBundlePaths()
		{
			return this.caBundlePaths;
		}

		internal void SetCaBundlePaths(string value)
		{
			this.caBundlePaths = value;
		}

		/// <summary>
		/// Walks the known setting names in order. A read returns the current value as text. A
		/// write stores the parsed value and falls through to the final empty-string return. Names
		/// not matched here go to the base class.
		/// </summary>
		protected internal override string GetConfigSetting(ConfigRequest request)
		{
			if (request.IsNamed("CertValidityTime"))
			{
				if (request.IsRead())
				{
					// For example, the default 365 days reads back as "365".
					return (GetValidityDays()).ToString();
				}
				SetValidityDays(request.GetInt());
			}
			else
			{
				if (request.IsNamed("CertValidityOffset"))
				{
					if (request.IsRead())
					{
						return (validityOffset).ToString();
					}
					validityOffset = request.GetInt();
				}
				else
				{
					if (request.IsNamed("CertKeyLength"))
					{
						if (request.IsRead())
						{
							return (GetKeyLength()).ToString();
						}
						SetKeyLength(request.GetInt());
					}
					else
					{
						if (request.IsNamed("CSP"))
						{
							if (request.IsRead())
							{
								return GetCryptoProvider();
							}
							SetCryptoProvider(request.GetRawValue());
						}
						else
						{
							if (request.IsNamed("CertKeyType"))
							{
								if (request.IsRead())
								{
									return (GetKeyType()).ToString();
								}
								SetKeyType(request.GetInt());
							}
							else
							{
								if (request.IsNamed("CertFriendlyName"))
								{
									// A read gives the certificate's issuer text. A write, or a
									// read with no certificate, changes nothing and returns "".
									if (request.IsRead())
									{
										if (certificate != null)
										{
											return certificate.GetIssuer();
										}
									}
								}
								else
								{
									if (request.IsNamed("CertificateOutputFormat"))
									{
										if (request.IsRead())
										{
											// For example, the entries SSH2PUBLICKEY and 64 read
											// back as "SSH2PUBLICKEY|64".
											return StringUtil2.Join(outputFormats, "|");
										}
										outputFormats = StringUtil2.Split(request.GetRawValue(), "|", true);
									}
									else
									{
										if (request.IsNamed("ExportFormat"))
										{
											if (request.IsRead())
											{
												return StringUtil2.Join(exportFormats, "|");
											}
											exportFormats = StringUtil2.Split(request.GetRawValue(), "|", true);
										}
										else
										{
											if (request.IsNamed("CertComment"))
											{
												if (request.IsRead())
												{
													return certComment;
												}
												certComment = request.GetRawValue();
											}
											else
											{
												if (request.IsNamed("ImportCertAction"))
												{
													if (request.IsRead())
													{
														return (importCertAction).ToString();
													}
													importCertAction = request.GetInt();
												}
												else
												{
													if (request.IsNamed("CertSignatureAlgorithm"))
													{
														if (request.IsRead())
														{
															return GetHashAlgorithm();
														}
														SetHashAlgorithm(request.GetRawValue());
													}
													else
													{
														if (request.IsNamed("CertPublicKeyAlgorithm"))
														{
															if (request.IsRead())
															{
																return GetPublicKeyAlgorithm();
															}
															SetPublicKeyAlgorithm(request.GetRawValue());
														}
														else
														{
															if (request.IsNamed("ReplaceKey"))
															{
																if (request.IsRead())
																{
																	// Gives "True" or "False" as produced by
																	// Boolean.ToString.
																	return (replaceKey).ToString();
																}
																replaceKey = request.GetBool();
															}
															else
															{
																if (request.IsNamed("KeyFormat"))
																{
																	if (request.IsRead())
																	{
																		// The value is kept on KeyCodec, not in this
																		// provider's fields, so ResetFields does not restore
																		// it.
																		return (KeyCodec.KeyFormat).ToString();
																	}
																	KeyCodec.KeyFormat = request.GetInt();
																}
																else
																{
																	if (request.IsNamed("RequestSubjectAltNames"))
																	{
																		if (request.IsRead())
																		{
																			return requestSubjectAltNames;
																		}
																		requestSubjectAltNames = request.GetValue();
																	}
																	else
																	{
																		if (request.IsNamed("CertUsageFlags"))
																		{
																			// With no certificate, a read gives "0" and a write
																			// is ignored without an error.
																			if (request.IsRead())
																			{
																				if (certificate != null)
																				{
																					return (certificate.GetKeyUsageBits()).ToString();
																				}
																				return "0";
																			}
																			if (certificate != null)
																			{
                                                                                // The entry is marked as new only while the setter
                                                                                // runs. The finally block restores the earlier flag
                                                                                // even if the setter throws. CertUsage and
                                                                                // SubjectAltNames below use the same pattern.
                                                                                bool wasNew = certificate.IsNewEntry();
                                                                                try
																				{
																					certificate.SetNew(true);
																					certificate.SetKeyUsageBits(request.GetInt());
																				}
																				finally
																				{
																					certificate.SetNew(wasNew);
																				}
																			}
																		}
																		else
																		{
																			if (request.IsNamed("CertUsage"))
																			{
																				if (request.IsRead())
																				{
																					if (certificate != null)
																					{
																						return certificate.GetKeyUsageText();
																					}
																					return "";
																				}
																				if (certificate != null)
																				{
                                                                                    bool wasNew = certificate.IsNewEntry();
                                                                                    try
																					{
																						certificate.SetNew(true);
																						certificate.SetKeyUsageText(request.GetRawValue());
																					}
																					finally
																					{
																						certificate.SetNew(wasNew);
																					}
																				}
																			}
																			else
																			{
																				if (request.IsNamed("SubjectAltNames"))
																				{
																					if (request.IsRead())
																					{
																						if (certificate != null)
																						{
																							return certificate.GetSubjectAltNameText();
																						}
																						return "";
																					}
																					if (certificate != null)
																					{
                                                                                        bool wasNew = certificate.IsNewEntry();
                                                                                        try
																						{
																							certificate.SetNew(true);
																							certificate.SetSubjectAltNames(request.GetRawValue());
																						}
																						finally
																						{
																							certificate.SetNew(wasNew);
																						}
																					}
																				}
																				else
																				{
																					// A write to CertIsGenerated or SavedCert matches
																					// none of the later names and ends up in the base
																					// class.
																					if (request.IsNamed("CertIsGenerated") && request.IsRead())
																					{
																						// True only when a certificate is set and reports
																						// private key information.
																						return (certificate != null && certificate.HasPrivateKeyInfo()).ToString();
																					}
																					if (request.IsNamed("ExportedCert"))
																					{
																						// Answers reads and writes alike. Binary content
																						// goes through Encode with mode 8 first; text
																						// content is returned as Latin-1 as it is.
																						return StringUtil2.ToLatin1String(StringUtil2.IsBinary(exportedCert) ? StringUtil2.Encode(8, exportedCert) : exportedCert);
																					}
																					if (request.IsNamed("SavedCert") && request.IsRead())
																					{
																						return StringUtil2.ToLatin1String(StringUtil2.IsBinary(savedCert) ? StringUtil2.Encode(8, savedCert) : savedCert);
																					}
																					if (request.IsNamed("JWKAlgorithm"))
																					{
																						if (request.IsRead())
																						{
																							if (certificate != null)
																							{
																								return (string) Platform.GetValue(certificate.GetKeyInfo(), "JWK_2_alg");
																							}
																							return "";
																						}
																						// JWK writes need a certificate because the value
																						// goes into its key info. Reads without one return
																						// "". The three JWK settings below follow the same
																						// rule.
																						if (certificate == null)
																						{
																							throw new CodedException(202, "Cert must be set before attempting to set this configuration setting.");
																						}
																						Platform.SetValue(certificate.GetKeyInfo(), "JWK_2_alg", request.GetValue());
																					}
																					else
																					{
																						if (request.IsNamed("JWKKeyId"))
																						{
																							if (request.IsRead())
																							{
																								if (certificate != null)
																								{
																									return (string) Platform.GetValue(certificate.GetKeyInfo(), "JWK_2_kid");
																								}
																								return "";
																							}
																							if (certificate == null)
																							{
																								throw new CodedException(202, "Cert must be set before attempting to set this configuration setting.");
																							}
																							Platform.SetValue(certificate.GetKeyInfo(), "JWK_2_kid", request.GetValue());
																						}
																						else
																						{
																							if (request.IsNamed("JWKKeyOps"))
																							{
																								if (request.IsRead())
																								{
																									if (certificate != null)
																									{
																										return (string) Platform.GetValue(certificate.GetKeyInfo(), "JWK_1_key_ops");
																									}
																									return "";
																								}
																								if (certificate == null)
																								{
																									throw new CodedException(202, "Cert must be set before attempting to set this configuration setting.");
																								}
																								Platform.SetValue(certificate.GetKeyInfo(), "JWK_1_key_ops", request.GetValue());
																							}
																							else
																							{
																								if (request.IsNamed("JWKUse"))
																								{
																									if (request.IsRead())
																									{
																										if (certificate != null)
																										{
																											return (string) Platform.GetValue(certificate.GetKeyInfo(), "JWK_2_use");
																										}
																										return "";
																									}
																									if (certificate == null)
																									{
																										throw new CodedException(202, "Cert must be set before attempting to set this configuration setting.");
																									}
																									Platform.SetValue(certificate.GetKeyInfo(), "JWK_2_use", request.GetValue());
																								}
																								else
																								{
																									if (request.IsNamed("CACertFilePaths"))
																									{
																										if (request.IsRead())
																										{
																											return caBundlePaths;
																										}
																										caBundlePaths = request.GetValue();
																									}
																									else
																									{
																										return base.GetConfigSetting(request);
																									}
																								}
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Every write that matches a name, and a CertFriendlyName request, ends here.
			return "";
		}

		internal void LoadCertificate(string value)
		{
			// Goes through SetCertificate so that chain is refreshed from the new holder.
			SetCertificate(new CertificateHolder(value));
		}

		/// <summary>
		/// Builds savedCert from the active certificate in the first CertificateOutputFormat entry
		/// and, when fileName is given, writes it to that file. A missing certificate throws 272,
		/// and an unknown format throws 202.
		/// </summary>
		internal void ExportCertificate(string fileName)
		{
			string format;
			FileOutputStream stream;
			if (certificate == null)
			{
				string message = "A certificate must be specified prior to this operation.";
				throw new CodedException(272, message);
			}
			format = "";
			// With no format entries, format stays "" and the PEM branch is used.
			if (outputFormats.Length != 0)
			{
				format = outputFormats[0].ToUpper();
			}
			switch (format)
			{
				case "OPENSSHPUBLICKEY":
				case "SSH2PUBLICKEY":
				{
					// The public-key blob starts with the algorithm name and continues with the
					// key's numbers as blocks. SSH2PUBLICKEY and OPENSSHPUBLICKEY both start from
					// this packet and differ only in how it is wrapped.
					PacketBuffer packet = new PacketBuffer();
					int curveId = 0;
					// Key types 1 to 4 select RSA, DSA, ECDSA and EdDSA. Any other type throws
					// 202.
					if (certificate.GetKeyType() == 1)
					{
						packet.WriteString("ssh-rsa");
						RsaKey rsaKey = (RsaKey) certificate.GetAsymmetricKey();
						packet.WriteBlock(rsaKey.GetModulus().ToUnsignedByteArray());
						packet.WriteBlock(rsaKey.GetPublicExponent().ToUnsignedByteArray());
					}
					else
					{
						if (certificate.GetKeyType() == 2)
						{
							packet.WriteString("ssh-dss");
							DsaKey2 dsaKey = (DsaKey2) certificate.GetAsymmetricKey();
							packet.WriteBlock(dsaKey.GetParameters().GetP().ToUnsignedByteArray());
							packet.WriteBlock(dsaKey.GetParameters().GetQ().ToUnsignedByteArray());
							packet.WriteBlock(dsaKey.GetParameters().GetG().ToUnsignedByteArray());
							packet.WriteBlock(dsaKey.GetY().ToUnsignedByteArray());
						}
						else
						{
							if (certificate.GetKeyType() == 3)
							{
								EcKey ecKey = (EcKey) certificate.GetAsymmetricKey();
								// Curve ids 0, 1 and 2 select the nistp256, nistp384 and nistp521
								// names. Any other id throws before anything else is written.
								curveId = EcKeyParameters.GetCurveId(ecKey.GetParameters());
								if (curveId == 0)
								{
									packet.WriteString("ecdsa-sha2-nistp256");
								}
								else
								{
									if (curveId == 1)
									{
										packet.WriteString("ecdsa-sha2-nistp384");
									}
									else
									{
										if (curveId == 2)
										{
											packet.WriteString("ecdsa-sha2-nistp521");
										}
										else
										{
											throw new CodedException(202, "Unsupported key algorithm");
										}
									}
								}
								// After the algorithm name, the curve name and the encoded public
								// point are written as separate fields.
								packet.WriteString(EcKeyParameters.GetCurveName(EcdsaCng2.GetCurveOid(curveId)));
								packet.WriteBlock(EcKeyParameters.EncodePoint(ecKey.GetPublicPoint().GetX().ToUnsignedByteArray(), ecKey.GetPublicPoint().GetY().ToUnsignedByteArray(), curveId));
							}
							else
							{
								if (certificate.GetKeyType() == 4)
								{
									EdDsaEncodedPublicKey edKey = (EdDsaEncodedPublicKey) certificate.GetAsymmetricKey();
									// For EdDSA only curve ids 3 and 4 are accepted, and the raw
									// key bytes form the only key field.
									curveId = edKey.GetCurve().GetCurveId();
									if (curveId == 3)
									{
										packet.WriteString("ssh-ed25519");
									}
									else
									{
										if (curveId == 4)
										{
											packet.WriteString("ssh-ed448");
										}
										else
										{
											throw new CodedException(202, "Invalid EdDSA curve.");
										}
									}
									packet.WriteBlock(edKey.GetKeyBytes());
								}
								else
								{
									throw new CodedException(202, "Unsupported key algorithm");
								}
							}
						}
					}
					// Wraps the blob in SSH2 PUBLIC KEY armor with the comment. The value 4 passed
					// to ToSsh2Key is kept as it is.
					if (format == "SSH2PUBLICKEY")
					{
						int lineLength = 72;
						if (outputFormats.Length > 1)
						{
							// For example, CertificateOutputFormat "SSH2PUBLICKEY|64" gives
							// 64-character lines. A second entry that is not a number makes
							// int.Parse throw FormatException.
							lineLength = int.Parse(outputFormats[1]);
						}
						savedCert = StringUtil2.ToSsh2Key(packet.ToArray(), "SSH2 PUBLIC KEY", 4, lineLength, certComment);
					}
					else
					{
						// Builds the single-line form. It reuses the curveId set above, so the
						// prefix matches the name already inside the blob.
						string line = "";
						if (certificate.GetKeyType() == 1)
						{
							line = "ssh-rsa ";
						}
						else
						{
							if (certificate.GetKeyType() == 2)
							{
								line = "ssh-dss ";
							}
							else
							{
								if (certificate.GetKeyType() == 3)
								{
									if (curveId == 0)
									{
										line = "ecdsa-sha2-nistp256 ";
									}
									else
									{
										if (curveId == 1)
										{
											line = "ecdsa-sha2-nistp384 ";
										}
										else
										{
											if (curveId == 2)
											{
												line = "ecdsa-sha2-nistp521 ";
											}
										}
									}
								}
								else
								{
									if (certificate.GetKeyType() == 4)
									{
										if (curveId == 3)
										{
											line = "ssh-ed25519 ";
										}
										else
										{
											if (curveId == 4)
											{
												line = "ssh-ed448 ";
											}
										}
									}
								}
							}
						}
						// Removes the CRLF breaks from the base64 text, so the key stays on one
						// line. For example, an Ed25519 key becomes "ssh-ed25519 ", then the
						// base64 text, then a space and the comment if CertComment is set.
						line += StringUtil2.ToLatin1String(StringUtil2.EncodeBase64Lines(packet.ToArray())).Replace("\r\n", "");
						if (certComment.Length > 0)
						{
							line = line + " " + certComment;
						}
						savedCert = StringUtil2.GetLatin1Bytes(line);
					}
					break;
				}

				// XML, P7B and JWK each take their bytes directly from one CertificateHolder
				// method, with no further encoding here.
				case "XML":
				{
					savedCert = certificate.GetPemExport();
					break;
				}

				case "P7B":
				{
					savedCert = certificate.GetChainBytes();
					break;
				}

				case "JWK":
				{
					savedCert = certificate.GetPkcs7Bytes(false);
					break;
				}

				case "PEM":
				case "":
				{
					savedCert = certificate.GetCertificateData();
					break;
				}

				default:
				{
					string message = string.Format("CertificateOutputFormat \"{0}\" not supported.", format);
					throw new CodedException(202, message);
				}

			}
			// With an empty or null file name only savedCert is updated, and nothing is written.
			if (StringUtil2.IsNullOrEmpty(fileName))
			{
				return;
			}
			stream = null;
			try
			{
				stream = new FileOutputStream(fileName);
				stream.WriteBytes(savedCert);
			}
			catch (CodedException)
			{
				// Only CodedException is mapped. A null stream means opening failed (303);
				// otherwise the write failed (305). Other exception types pass through unchanged.
				if (stream == null)
				{
					throw new CodedException(303, "Can't open certificate file.");
				}
				throw new CodedException(305, "Can't read from certificate file.");
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
		}

		/// <summary>
		/// Asks the store to create a certificate for subject and then reloads it by subject as the
		/// active certificate. For Ed25519, Ed448 and ECDSA_ algorithms the internal API is forced
		/// on for the whole call.
		/// </summary>
		internal void GenerateCertificate(string subject, int serialNumber)
		{
            bool previousInternalApi = useInternalApi;
			string algorithm = this.publicKeyAlgorithm.ToUpper();
			// The check is done on the upper-cased name, so "Ed25519" and "ed448" both match.
			if (algorithm.Equals("ED25519") || algorithm.Equals("ED448") || algorithm.StartsWith("ECDSA_"))
			{
				useInternalApi = true;
			}
			try
			{
				CertificateStore store = OpenStore();
				try
				{
					// Passes the current certificate's entry when one is set, plus the chain list
					// and every key and validity setting.
					store.SaveToStore(subject, serialNumber, validityOffset, validityDays, null, certificate == null ? null : certificate.GetEntry(), this.GetPrivateKey(), cryptoProvider, keyLength, hashAlgorithm, this.publicKeyAlgorithm);
				}
				finally
				{
					store.OnLoaded();
				}
				// Boolean.ToString gives, for example, "UseInternalSecurityAPI=True".
				string options = "UseInternalSecurityAPI=" + useInternalApi;
				certificate = new CertificateHolder(storeType, storeBytes, this.storePath, subject, options);
			}
			finally
			{
				// Restores the caller's setting even if the store or the reload throws.
				useInternalApi = previousInternalApi;
			}
		}

		/// <summary>
		/// Like GenerateCertificate, but passes the whole current certificate to ImportCertificate.
		/// It does not change useInternalApi and reloads without an options string.
		/// </summary>
		internal void CreateCertificate(string subject, int serialNumber)
		{
			CertificateStore store = OpenStore();
			try
			{
				store.ImportCertificate(subject, serialNumber, validityOffset, validityDays, certificate, null, this.GetPrivateKey(), cryptoProvider, keyLength, hashAlgorithm);
			}
			finally
			{
				store.OnLoaded();
			}
			// The field is set directly, so chain keeps its earlier value.
			certificate = new CertificateHolder(storeType, storeBytes, this.storePath, subject);
		}

		internal void DeleteCertificate()
		{
			if (certificate == null)
			{
				string message = "A certificate must be specified prior to this operation.";
				throw new CodedException(272, message);
			}
			// The entry is committed before the reference is dropped. Once cleared, the holder can
			// no longer be reached from here.
			certificate.CommitEntry();
			SetCertificate((CertificateHolder) null);
		}

		internal void ImportToStore(string fileName, string password, string subject)
		{
			CertificateStore store = OpenStore();
			try
			{
				// importCertAction is 3 unless ImportCertAction changed it.
				store.SaveKeyFile(fileName, password, subject, importCertAction);
			}
			finally
			{
				store.OnLoaded();
			}
		}

		internal void SaveExportedCert(string fileName, string password)
		{
			// exportedCert is replaced before the file write, so the ExportedCert setting shows
			// the new bytes even if the write fails.
			exportedCert = ExportPrivateKey(password);
			try
			{
				// A null or empty file name only fills exportedCert.
				if (!StringUtil2.IsNullOrEmpty(fileName))
				{
					ms. File.WriteAllBytes(fileName, exportedCert);
				}
			}
			catch (Exception ex)
			{
				string message = "Cannot export certificate: " + CodedException.GetMessage(ex);
				throw new CodedException(288, message);
			}
		}

		internal void RunUnsupportedLoad(string value)
		{
			// This and the other Unsupported and GetUnsupported methods always throw 702 with the
			// platform name and never return.
			throw new CodedException(702, "Functionality not available on " + EmptyArrays.GetPlatformName() + ".");
		}

		internal void RunUnsupportedSave(string value)
		{
			throw new CodedException(702, "Functionality not available on " + EmptyArrays.GetPlatformName() + ".");
		}

		internal string RunUnsupportedQuery(string value, string option)
		{
			throw new CodedException(702, "Functionality not available on " + EmptyArrays.GetPlatformName() + ".");
		}

		internal string SignData(byte[] data, long serialNumber)
		{
			// Uses the store of the active certificate, so a certificate must be set.
			return certificate.GetStore().ExportPkcs12(data, serialNumber, validityOffset, validityDays, hashAlgorithm);
		}

		internal string LoadCertificateWithPassword(string value)
		{
			// ParseCsr puts its second result in this one-element array, and that result is the
			// return value.
			string[] result  = new string[1];
			// The field is set directly, not through SetCertificate, so chain is not refreshed.
			certificate      = KeyCodec.ParseCsr(value, result);
			return result[0];
		}

		internal void WriteStore(byte[] data, string password)
		{
			CertificateStore store = OpenStore();
			// Data that starts with the PKCS7 armor header is first loaded as type 12, and only
			// its root certificate is saved.
			if (ByteBuffer4.StartsWith(data, StringUtil2.GetLatin1Bytes("-----BEGIN PKCS7-----")))
			{
				Pkcs12Store pkcs7Store = new Pkcs12Store();
				pkcs7Store.Load(12, data, "");
				data = pkcs7Store.FindRootCertificate();
			}
			try
			{
				store.SaveKeyData(data, password, cryptoProvider, keyType);
			}
			finally
			{
				store.OnLoaded();
			}
		}

		internal string GetUnsupportedText()
		{
			throw new CodedException(702, "Functionality not available on " + EmptyArrays.GetPlatformName() + ".");
		}

		private string ReadNullTerminated(byte[] data)
		{
			// The length is the position of the first zero byte, so the string ends just before
			// it.
			int length = ByteBuffer4.IndexOfFromStart(data, new byte[1]);
			return StringUtil2.ToLatin1String(data, 0, length);
		}

		internal void ResetState()
		{
			ResetFields();
		}

		/// <summary>
		/// Clears the certificate, status and result texts and the distinguished name, and puts the
		/// store back to type 0, name "MY" and an empty path. Key, validity, format and algorithm
		/// settings keep their values.
		/// </summary>
		private void ResetFields()
		{
			statusText = "";
			SetCertificate((CertificateHolder) null);
			storeType = 0;
			storeBytes = StringUtil2.GetLatin1Bytes("MY");
			storePath = "";
			resultText = "";
			distinguishedName = "";
			// Seeds the hash from the current tick count, so each reset stores a different value.
			SetPasswordHash((System.DateTime.Now.Ticks).ToString());
		}

		internal string GetUnsupportedInfo()
		{
			throw new CodedException(702, "Functionality not available on " + EmptyArrays.GetPlatformName() + ".");
		}

		internal string GetUnsupportedDetails()
		{
			throw new CodedException(702, "Functionality not available on " + EmptyArrays.GetPlatformName() + ".");
		}

		private string NormalizeList(string value)
		{
			// Splits the text on commas and joins the parts again with single commas.
			return StringUtil2.Join(StringUtil2.Split(value, ",", true, false), ",");
		}

		/// <summary>
		/// A new writer is created before the store is opened, so any Write call the store makes on
		/// this provider during ExportCertificates goes into the text returned here.
		/// </summary>
		internal string ExportStoreAsText()
		{
			output = new ms. StringWriter();
			CertificateStore store = OpenStore();
			try
			{
				store.ExportCertificates(this);
			}
			finally
			{
				store.OnLoaded();
			}
			return output.ToString();
		}

		/// <summary>
		/// Types 11 and 12 use Pkcs12Store. Any other type of 6 or more uses PemKeyStore, and types
		/// 2 and 3 use Pkcs12Store2. Types 0, 1, 4, 5 and negatives throw 271. The caller must call
		/// OnLoaded on the loaded store it gets back.
		/// </summary>
		private CertificateStore OpenStore()
		{
			CertificateStore store = null;
			if (storeType == 11 || storeType == 12)
			{
				store = new Pkcs12Store();
			}
			else
			{
				if (storeType >= 6)
				{
					store = new PemKeyStore();
				}
				else
				{
					if (storeType == 3 || storeType == 2)
					{
						store = new Pkcs12Store2();
					}
					else
					{
						throw new CodedException(271, "Store type not supported.");
					}
				}
			}
			store.Load(storeType, storeBytes, this.storePath);
			return store;
		}

		/// <summary>
		/// Writes one line per certificate in the active certificate's chain, in the order GetChain
		/// returns them, and returns all lines as one text. The logger sees each entry as it is
		/// written.
		/// </summary>
		internal string ListCertificates()
		{
			int keyFlags, usageFlags;
			if (certificate == null)
			{
				string message = "A certificate must be specified prior to this operation.";
				throw new CodedException(272, message);
			}
			output     = new ms. StringWriter();
			// Both stay 0, so every line ends with two "0" hex fields.
			keyFlags   = 0;
			usageFlags = 0;
			foreach (CertificateHolder entry in certificate.GetChain())
			{
				WriteListEntry(entry.GetCertificateData(), entry.GetSubjectName(), entry.GetIssuerName(), entry.GetSerialNumberHex(), keyFlags, usageFlags);
			}
			return output.ToString();
		}

		/// <summary>
		/// PKCS1 and PEM, PKCS8, OPENSSHPRIVATEKEY, PPK and JWK are converted from the stored key
		/// text. PFX, PKCS12 or no format fall through to the store's own bytes. Any other name
		/// fails, and errors inside the try become code 288.
		/// </summary>
		private byte[] ExportPrivateKey(string password)
		{
			try
			{
				string format = exportFormats.Length != 0 ? exportFormats[0].ToUpper() : "";
				if (format.Equals("PKCS1") || format.Equals("PEM"))
				{
					return StringUtil2.GetLatin1Bytes(KeyCodec.ConvertPrivateKeyToPem(certificate.GetStoreKeyData(), password));
				}
				else
				{
					if (format.Equals("PKCS8"))
					{
						return StringUtil2.GetLatin1Bytes(KeyCodec.EncodePrivateKeyPem(certificate.GetStoreKeyData(), password));
					}
					else
					{
						if (format.Equals("OPENSSHPRIVATEKEY"))
						{
							return StringUtil2.GetLatin1Bytes(KeyCodec.ToOpenSshPrivateKey(certificate.GetStoreKeyData(), password, certificate.GetEcdsaCurveName()));
						}
						else
						{
							if (format.Equals("PPK"))
							{
								return StringUtil2.GetLatin1Bytes(KeyCodec.ConvertToPuttyKey(certificate.GetStoreKeyData(), password, certComment));
							}
							else
							{
								if (format.Equals("JWK"))
								{
									string keyData = certificate.GetStoreKeyData();
									KeyMaterial keyMaterial = new KeyMaterial();
									KeyCodec.LoadKeyFromPem(keyMaterial, keyData);
									// The JWK output takes its extra fields from the holder's key
									// info, the same place the JWK settings write to.
									keyMaterial.SecretKey = certificate.GetKeyInfo();
									return StringUtil2.GetLatin1Bytes(KeyCodec.ToJwk(keyMaterial, true));
								}
								else
								{
									// The exception here is caught just below and reported as 288,
									// not passed out as a plain Exception.
									if (format.Length > 0 && !format.Equals("PFX") && !format.Equals("PKCS12"))
									{
										throw new Exception("ExportFormat \"" + format + "\" not supported.");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				string message = "Cannot export certificate: " + CodedException.GetMessage(ex);
				throw new CodedException(288, message);
			}
			// This call lies outside the try, so its failures are not turned into code 288.
			return certificate.GetStore().ReadStoreBytes(password);
		}

		/// <summary>
		/// Static, so every provider in the process shares this one dictionary.
		/// </summary>
		private static CloneableDictionary sharedEntries = new CloneableDictionary();

		/// <summary>
		/// Keeps a PemKeyStore together with a long timestamp.
		/// </summary>
		private sealed class TimestampedStore
		{
			public PemKeyStore Store;
			public long   Timestamp;
		}

		/// <summary>
		/// Converts the native UTF-16 message to a string and sends it through WriteOutputLine. It
		/// returns true when the inherited field o is null.
		/// </summary>
		private bool OnNativeMessage(IntPtr message, uint code, IntPtr context, IntPtr reserved, IntPtr userData)
		{
			WriteOutputLine(System.Runtime.InteropServices.Marshal.PtrToStringUni(message));
			return base.o == null;
		}

		/// <summary>
		/// Prints keyFlags and usageFlags in hex without padding; for example, 255 appears as "ff".
		/// The logger, if present, gets the raw data before the line is written.
		/// </summary>
		internal void WriteListEntry(byte[] data, string subject, string issuer, string keyParams, int keyFlags, int usageFlags)
		{
			if (logger != null)
			{
				logger.CheckChainElement(data, subject, issuer, keyParams, keyFlags, usageFlags);
			}
			output.WriteLine("{0}\t{1}\t{2}\t{3:x}\t{4:x}", new object[] { subject, issuer, keyParams, keyFlags, usageFlags });
		}

		/// <summary>
		/// Prints the flag as "True" or "False" in the fourth column after the logger has seen the
		/// entry.
		/// </summary>
		internal void WriteFlagEntry(byte[] data, string subject, string issuer, string keyParams, bool flag)
		{
			if (logger != null)
			{
				logger.AddRootIfMissing(data, subject, issuer, keyParams, flag);
			}
			output.WriteLine("{0}\t{1}\t{2}\t{3}", new object[] { subject, issuer, keyParams, flag });
		}

		/// <summary>
		/// Prints the code and value in decimal, unlike the hex columns in WriteListEntry.
		/// </summary>
		internal void WriteEntry(string name, int code, string text, int value)
		{
			if (logger != null)
			{
				logger.OnChainDepth(name, code, text, value);
			}
			output.WriteLine("{0}\t{1}\t{2}\t{3}", new object[] { name, code, text, value });
		}

		/// <summary>
		/// Only informs the logger. No line is added to output.
		/// </summary>
		public override void ReportProgress(int code, string message)
		{
			if (logger != null)
			{
				logger.OnChainStart(code, message);
			}
		}

		/// <summary>
		/// The line goes to the logger first and then to output, which must already exist.
		/// </summary>
		internal void WriteOutputLine(string line)
		{
			if (logger != null)
			{
				logger.OnChainEnd(line);
			}
			output.WriteLine(line);
		}
	}
}
