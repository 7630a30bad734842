/*
 * Decrypts CMS enveloped content that arrives in pieces and passes the plain bytes to the data
 * events' FireDecryptedData. Read may unwrap chunk framing and checks the first 512 bytes to
 * choose Base64 decoding. It then feeds a PipelineStage parser, which calls FireData back with
 * encrypted content. The first FireData call runs InitializeDecryptor, which picks the matching
 * recipient, recovers the content key with the certificate's RSA key and builds a PKCS7-padded
 * symmetric decryptor. FireData buffers up to 64 KiB for DecryptBlocks, which always holds the
 * last block back. FlushDecryption must come after the last Read: it drains every buffer and
 * transforms that final block.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// Decrypts enveloped message content as it streams in and passes the plain data on.
	/// </summary>
	internal sealed class SmimeCipherStream : nsoftware.core.IDataEvents
	{
		/// <summary>
		/// Candidate recipient certificates: the constructor's certificate is added first and
		/// AddChunk appends more; InitializeDecryptor scans them in order.
		/// </summary>
		private ItemList certificates;
		private PipelineStage parser;
		/// <summary>
		/// Stays null until the first FireData; it is built once, so certificates added after that
		/// call are never tried.
		/// </summary>
		private ICryptoTransform decryptor;
		protected internal Hashtable options;
		/// <summary>
		/// Number of cipher bytes held back in state.RequestBody; 0 until DecryptBlocks runs,
		/// afterwards between 1 and one cipher block.
		/// </summary>
		private int pendingLength;
		/// <summary>
		/// Bytes the parser left unconsumed, put in front of the next Read's data.
		/// </summary>
		private byte[] headerBuffer;
		/// <summary>
		/// Bytes currently waiting in state.ResponseBody for DecryptBlocks.
		/// </summary>
		private int bufferedCount;
		/// <summary>
		/// True until Read has decided whether the input needs Base64 decoding.
		/// </summary>
		private bool detectEncoding;
		/// <summary>
		/// Gathers the first input bytes until at least 512 are present for the encoding check; set
		/// to null once used.
		/// </summary>
		private ByteBuffer7 probeBuffer;
		private ChunkReader chunkReader;
		private string algorithmId;
		private string certificatePath;
		private string keyAlgorithmName;
		/// <summary>
		/// When true, a failed non-OAEP key decryption is replaced by a random content key instead
		/// of an exception.
		/// </summary>
		private bool useRandomKeyOnFailure;
		/// <summary>
		/// When true, key transport without OAEP is rejected in both key paths.
		/// </summary>
		private bool pkcs1Disabled;
		private ByteBuffer7 cipherBuffer;
		private nsoftware.core.ISmimeEvents events;
		/// <summary>
		/// Shared request state whose fields are reused: RequestBody holds the held-back cipher
		/// tail, ResponseBody the 64 KiB input buffer, Kind the Base64 decoder, Events the output
		/// sink, Url the certificate store, IsComplete the usePkcs1Padder flag and IsCancelled
		/// whether a random key was substituted.
		/// </summary>
		private HttpSession.RequestState state;

		internal SmimeCipherStream(nsoftware.core.ISmimeEvents smimeEvents, nsoftware.core.ICMSDataEvents dataEvents, ConnectionDescriptor certificate, string certificateFile, string certificateStore, bool usePkcs1Padder)
		{
			state = new HttpSession.RequestState();
			certificates = new ItemList();
			parser = null;
			decryptor = null;
			options = new Hashtable();
			pendingLength = 0;
			state.RequestBody = null;
			headerBuffer = new byte[0];
			bufferedCount = 0;
			// Input buffer for FireData; once buffered plus new bytes would reach 65536,
			// everything is decrypted at once.
			state.ResponseBody = new byte[65536];
			detectEncoding = true;
			probeBuffer = new ByteBuffer7();
			state.Kind = null;
			chunkReader = new ChunkReader();
			pkcs1Disabled = false;
			cipherBuffer = new ByteBuffer7();
			events = smimeEvents;
			state.Events = dataEvents;
			// The list is cleared and then gets the constructor's certificate as its first entry.
			NextMonthRange2.ClearList<ArrayList>(certificates, 'ͺ', 779);
			MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(certificates, certificate, 900, 949);
			// The parser gets this object as its data sink, so parsed content comes back through
			// FireData.
			parser = new PipelineStage((nsoftware.core.IDataEvents)this);
			certificatePath = certificateFile;
			state.Url = certificateStore;
			// When true and the recipient does not use OAEP, the content key is decrypted through
			// Pkcs1Padder with the certificate's exponent and modulus.
			state.IsComplete = usePkcs1Padder;
			useRandomKeyOnFailure = true;
			state.IsCancelled = false;

			// Ten string pairs are stored here; MatchesIssuer uses this table to replace an
			// attribute type by its mapped name when it builds the issuer text.
			NetworkUtilities.SetDictionaryValue(options, MelmeTro.core.MIMEPart.GetText(null, 8, 'U', 278923061), MelmeTro.core.MIMEPart.GetText(null, 7, 'F', 278964002));
			NetworkUtilities.SetDictionaryValue(options, ReturnValueCommand.DecodeTableEntry(1079443442, 1, 7, 8L), MelmeTro.core.ConnectionOption.DecodeString(6, 1116050967, 3));
			NetworkUtilities.SetDictionaryValue(options, StringResolver.DecodeString(15L, null, 994137646, 3), MelmeTro.core.MIMEPart.GetText(null, 3, 'Ü', 278979833));
			NetworkUtilities.SetDictionaryValue(options, DaemonDataSourceFactory.ResolveName('d', 0, 1485172230, typeof(EvdeFen.Sql.IWarningsSupport)), TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.BoolOperand), 3, 1094134030));
			NetworkUtilities.SetDictionaryValue(options, ResponseParser.DecodeStringFromTable(3, 851920567, '^'), MelmeTro.core.ConnectionOption.DecodeString(0, 1116021746, 2));
			NetworkUtilities.SetDictionaryValue(options, MelmeTro.Formatters.toitalic.GetText(991517515, 'ý', 6), MelmeTro.core.MIMEPart.GetText(null, 1, '(', 278923013));
			NetworkUtilities.SetDictionaryValue(options, MelmeTro.core.ConnectionOption.DecodeString(4, 1116050960, 1), MelmeTro.core.MIMEPart.GetText(null, 0, '8', 278964025));
			NetworkUtilities.SetDictionaryValue(options, nsoftware.IPWorks.ECertMgr.GetText(8, 6, 675233554), StringResolver.DecodeString(1L, null, 994137638, 1));
			NetworkUtilities.SetDictionaryValue(options, TDS.Core.TDS_Token.DecodeCachedString(typeof(SqlDbFactory.QueryModifier), 6, 1094134023), ReturnValueCommand.DecodeTableEntry(1079457973, 22, 2, 13L));
			NetworkUtilities.SetDictionaryValue(options, ResponseParser.DecodeStringAlternate(3, 333547931, 'm'), ResponseParser.DecodeStringFromTable(5, 851920459, 'C'));

			// A certificate with a private key is required, plus at least one of file, store or serial
			// to identify the key.
			if (certificate == null || !certificate.HasPrivateKey())
			{
				throw new AppException(222, nsoftware.IPWorks.ECertMgr.GetText(4, 1, 675239826));
			}

			// The constructor throws unless the certificate has a private key and at least one of
			// file, store or GetThumbprintMD5 text is non-empty; every field is already set when
			// it throws.
			string serialNumber = certificate.GetThumbprintMD5();
			bool hasSource = (certificateFile != null && execmodel.ExistsExecutor.GetLength<string>(certificateFile, '̅', '̱') != 0)
				|| (certificateStore != null && execmodel.ExistsExecutor.GetLength<string>(certificateStore, 'ò', 'Æ') != 0)
				|| (serialNumber != null && execmodel.ExistsExecutor.GetLength<string>(serialNumber, '\u0010', '$') != 0);
			if (!hasSource)
			{
				throw new AppException(201, TDS.Core.TDS_Token.DecodeCachedString(typeof(SocketSession2), 6, 1094149831));
			}
		}

		/// <summary>
		/// Registers the resource resolver once, before any instance is created.
		/// </summary>
		static SmimeCipherStream()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Appends another candidate certificate; only useful before the first FireData, because
		/// recipient selection runs just once.
		/// </summary>
		public void AddChunk(ConnectionDescriptor certificate)
		{
			MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(certificates, certificate, 601, 616);
		}

		/// <summary>
		/// Returns the content-encryption algorithm identifier, which stays null until
		/// InitializeDecryptor has run.
		/// </summary>
		public string GetContentType()
		{
			return algorithmId;
		}

		/// <summary>
		/// Returns the classified key-encryption algorithm of the chosen recipient, set during
		/// InitializeDecryptor.
		/// </summary>
		public string GetSubject()
		{
			return keyAlgorithmName;
		}

		/// <summary>
		/// Sets whether a random key replaces a failed key decryption and clears the earlier
		/// substitution flag.
		/// </summary>
		public void SetErrorsEnabled(bool value)
		{
			useRandomKeyOnFailure = value;
			state.IsCancelled = false;
		}

		/// <summary>
		/// Returns true when a random content key was used because key decryption failed, so the
		/// decrypted output is not the real content.
		/// </summary>
		public bool IsComplete()
		{
			return state.IsCancelled;
		}

		/// <summary>
		/// Stores the flag that makes both key paths reject non-OAEP key transport.
		/// </summary>
		public void SetAborted(bool value)
		{
			pkcs1Disabled = value;
		}

		/// <summary>
		/// Returns the number of bytes the parser consumed from the combined leftover-plus-decoded
		/// data, not from the caller's input; 0 while the 512-byte check is still collecting.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count)
		{
			// When the chunk reader takes the input, its unwrapped payload replaces buffer, offset
			// and count; an empty payload ends the call.
			if (chunkReader.ProcessChunk(buffer, offset, count))
			{
				buffer = chunkReader.GetBuffer();
				offset = chunkReader.GetOffset();
				count = chunkReader.GetLength();
				if (count == 0)
				{
					return 0;
				}
				// If the chunk ends before any decoder was chosen, Base64 is forced and the
				// 512-byte check is skipped.
				if (state.Kind == null && chunkReader.IsEndOfChunk())
				{
					detectEncoding = false;
					state.Kind = new Base64Decoder2();
				}
			}

			if (detectEncoding)
			{
				if (probeBuffer != null)
				{
					probeBuffer.InsertBytes(buffer, offset, count);
					// Example: a first call with 300 bytes returns 0 and keeps them; a second call
					// with 300 more gives 600, and all 600 bytes are checked and processed
					// together.
					if (probeBuffer.GetPosition() < 512)
					{
						return 0;
					}
					buffer = probeBuffer.ToArray();
					offset = 0;
					count = buffer.Length;
					probeBuffer = null;
				}
				// Input that IsSafeAscii accepts is treated as Base64 text; anything else is
				// passed on as binary.
				if (SmimeProcessor.IsSafeAscii(buffer, offset, count))
				{
					state.Kind = new Base64Decoder2();
				}
				detectEncoding = false;
			}

			// Once chosen, the decoder stays in state.Kind and decodes every later piece.
			if (state.Kind != null)
			{
				buffer = state.Kind.Decode(buffer, offset, count);
				offset = 0;
				count = buffer.Length;
			}

			byte[] combined = new byte[headerBuffer.Length + count];
			TimeHelper.CopyBlock(headerBuffer, 0, combined, 0, headerBuffer.Length);
			TimeHelper.CopyBlock(buffer, offset, combined, headerBuffer.Length, count);
			// The parser reports how many bytes it used; the rest is kept in headerBuffer, so a
			// structure split across calls is completed by the next Read.
			int consumed = parser.ParseFrame(combined, 0);
			headerBuffer = new byte[combined.Length - consumed];
			TimeHelper.CopyBlock(combined, consumed, headerBuffer, 0, combined.Length - consumed);
			return consumed;
		}

		/// <summary>
		/// Called by the parser with encrypted content bytes; the first call builds the decryptor
		/// before any data is buffered.
		/// </summary>
		public void FireData(byte[] buffer, int offset, int count)
		{
			if (decryptor == null)
			{
				InitializeDecryptor();
			}

			// Strict comparison: with 65000 bytes buffered and 536 arriving, the total of 65536 is
			// not below the buffer length, so all 65536 bytes go straight to DecryptBlocks and the
			// buffer is reset.
			if (bufferedCount + count < state.ResponseBody.Length)
			{
				TimeHelper.CopyBlock(buffer, offset, state.ResponseBody, bufferedCount, count);
				bufferedCount += count;
			}
			else
			{
				byte[] data = new byte[bufferedCount + count];
				TimeHelper.CopyBlock(state.ResponseBody, 0, data, 0, bufferedCount);
				TimeHelper.CopyBlock(buffer, offset, data, bufferedCount, count);
				DecryptBlocks(data, 0, data.Length);
				bufferedCount = 0;
			}
		}

		/// <summary>
		/// Returns true when some relative name of the recipient's issuer has every attribute value
		/// contained in subject; an empty relative name never matches. It also writes the readable
		/// issuer text into issuerName[0], which acts as an output slot.
		/// </summary>
		private static bool MatchesIssuer(string subject, RecordWriter3 identifier, Hashtable attributeNames, string[] issuerName)
		{
			bool matched = false;
			ItemList relativeNames = (ItemList)identifier.Issuer.Name.Items;
			for (int nameIndex = 0; nameIndex < relativeNames.CountItems(); nameIndex++)
			{
				ItemList attributes = (ItemList)((TableWriter)relativeNames.GetValueAt(nameIndex)).Items;
				bool allFound = attributes.CountItems() > 0;
				for (int attributeIndex = 0; attributeIndex < attributes.CountItems(); attributeIndex++)
				{
					ConverterSequence attribute = (ConverterSequence)attributes.GetValueAt(attributeIndex);
					string type = attribute.Primary.Title;
					string value;
					// Values whose length is 30 are decoded with a named charset; all other values
					// use the default decoding.
					if (attribute.Secondary.Length == 30)
					{
						value = StringDecoder.DecodeWithCharset(attribute.Secondary.Buffer, ResponseParser.DecodeStringFromTable(3, 851941828, '\u008F'));
					}
					else
					{
						value = StringDecoder.DecodeDefault(attribute.Secondary.Buffer);
					}

					if (IndexEncoder.IndexOfSequence<string, string>(subject, value, 626, 621) == -1)
					{
						allFound = false;
					}

					// If the options table maps this attribute type, the mapped name replaces it
					// in the issuer text.
					if (NetworkUtilities.GetDictionaryValue(attributeNames, type) != null)
					{
						type = (string)NetworkUtilities.GetDictionaryValue(attributeNames, type);
					}

					// Each new type-value pair is put in front of the text built so far, with a
					// separator only when that text is non-empty, so the last attribute comes
					// first.
					issuerName[0] = EvdeFen.Functions.MINUTE.ConcatAll<string, string, string, string>(
						type,
						ResponseParser.DecodeStringAlternate(4, 333513751, '¡'),
						value,
						execmodel.ExistsExecutor.GetLength<string>(issuerName[0], 'Ì', 'ø') > 0
							? QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(2, 333517660, '\u009E'), issuerName[0], 911, 921)
							: issuerName[0],
						'3', '/');
				}
				matched |= allFound;
			}
			return matched;
		}

		/// <summary>
		/// Selects the recipient, recovers the content key and creates the decryptor; it needs the
		/// parser to have produced the envelope before FireData runs. Every failure, including
		/// AppException, is rethrown as DateTimeParseException code 192.
		/// </summary>
		private void InitializeDecryptor()
		{
			string recipientName = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0096');
			byte[] serialBytes = null;
			byte[] keyIdentifier = null;
			try
			{
				// The recipient's identity comes first from the certificate file, else from the
				// store, else from the certificate list.
				if (certificatePath != null && execmodel.ExistsExecutor.GetLength<string>(certificatePath, '\u008E', 'º') > 0)
				{
					ConnectionDescriptor loaded = new ConnectionDescriptor(7, certificatePath, ResponseParser.DecodeStringAlternate(7, 333513045, '('), ResponseParser.DecodeStringFromTable(6, 851956686, 'é'));
					recipientName = loaded.GetIssuerName();
					serialBytes = StringDecoder.HexToBytes(loaded.GetThumbprintMD5());
					keyIdentifier = loaded.GetSubjectKeyId();
				}
				else if (state.Url != null && execmodel.ExistsExecutor.GetLength<string>(state.Url, '\u007F', 'K') > 0)
				{
					ConnectionDescriptor loaded = new ConnectionDescriptor(6, state.Url, ResponseParser.DecodeStringAlternate(2, 333513040, 'K'), ResponseParser.DecodeStringFromTable(1, 851956681, '¬'));
					recipientName = loaded.GetIssuerName();
					serialBytes = StringDecoder.HexToBytes(loaded.GetThumbprintMD5());
					keyIdentifier = loaded.GetSubjectKeyId();
				}
				else
				{
					// With only the list to go on, it throws when no certificate has either
					// GetThumbprintMD5 text or a subject key identifier.
					bool noSerials = true;
					bool noIdentifiers = true;
					for (int index = 0; index < certificates.CountItems(); index++)
					{
						ConnectionDescriptor candidate = (ConnectionDescriptor)certificates.GetValueAt(index);
						if (noSerials)
						{
							noSerials = StringDecoder.IsNullOrEmpty(candidate.GetThumbprintMD5());
						}
						if (noIdentifiers)
						{
							noIdentifiers = candidate.GetSubjectKeyId() == null || candidate.GetSubjectKeyId().Length == 0;
						}
					}
					if (noSerials && noIdentifiers)
					{
						throw new AppException(201, TDS.Core.TDS_Token.DecodeCachedString(typeof(AlternateDbFactory), 3, 1094149826));
					}
				}

				CompositeReader envelope = parser.Buffer10.Inner as CompositeReader;
				if (envelope == null)
				{
					throw new AppException(193, ResponseParser.DecodeStringAlternate(6, 333564440, 'M'));
				}
				// The parsed structure must be an envelope of the expected content type, or code
				// 193 is thrown.
				if (!SmpSessionTable.KeysEqual<string, string>(envelope.Reader.ContentType.Title, MelmeTro.core.MIMEPart.GetText(null, 1, 'ç', 278923140), 'ĕ', 'Ż'))
				{
					throw new AppException(193, MelmeTro.core.ConnectionOption.DecodeString(7, 1116076058, 6));
				}

				algorithmId = envelope.Reader.ContentEncryptionAlgorithm.Identifier.Title;
				// Seven algorithm identifiers are accepted; anything else fails with code 194.
				bool supported = SmpSessionTable.KeysEqual<string, string>(algorithmId, ReturnValueCommand.DecodeTableEntry(1079440158, 30, 8, 11L), 'ϯ', '\u0381')
					|| SmpSessionTable.KeysEqual<string, string>(algorithmId, DaemonDataSourceFactory.ResolveName('\u008D', 7, 1485168821, typeof(TripleDesEncryptor)), 'P', '>')
					|| SmpSessionTable.KeysEqual<string, string>(algorithmId, StringResolver.DecodeString(3L, null, 994093213, 3), '\u0011', '\u007F')
					|| SmpSessionTable.KeysEqual<string, string>(algorithmId, ReturnValueCommand.DecodeTableEntry(1079440483, 29, 0, 10L), 'ō', 'ģ')
					|| SmpSessionTable.KeysEqual<string, string>(algorithmId, StringResolver.DecodeString(2L, null, 994109879, 5), 'Ȍ', 'ɢ')
					|| SmpSessionTable.KeysEqual<string, string>(algorithmId, MelmeTro.core.MIMEPart.GetText(null, 8, 'ã', 278949851), ')', 'G')
					|| SmpSessionTable.KeysEqual<string, string>(algorithmId, MelmeTro.core.MIMEPart.GetText(null, 4, 'Ì', 278947174), 'ʚ', '˴');
				if (!supported)
				{
					throw new AppException(194, StringResolver.DecodeString(7L, null, 994114914, 5));
				}

				MessageBase parameters = (MessageBase)envelope.Reader.ContentEncryptionAlgorithm.Parameters;
				byte[] iv = null;
				// For two identifiers and one prefix the IV is the raw parameter buffer; one
				// further identifier gets no IV, and all others parse their parameters through
				// ReportWriter2 to get it.
				if (SmpSessionTable.KeysEqual<string, string>(algorithmId, ReturnValueCommand.DecodeTableEntry(1079440147, 2, 5, 8L), '¨', 'Æ')
					|| SmpSessionTable.KeysEqual<string, string>(algorithmId, ReturnValueCommand.DecodeTableEntry(1079440482, 9, 1, 0L), 'Χ', 'ω')
					|| StringMatcher3.StartsWith<string, string>(algorithmId, nsoftware.IPWorks.ECertMgr.GetText(13, 4, 675239740), '»', 'Û'))
				{
					iv = parameters.Buffer;
				}
				else if (!SmpSessionTable.KeysEqual<string, string>(algorithmId, DaemonDataSourceFactory.ResolveName('(', 4, 1485168822, typeof(DataSession)), '\u0090', 'þ'))
				{
					ReportWriter2 rc2Parameters = new ReportWriter2();
					rc2Parameters.Parse(parameters.GetBytes());
					iv = rc2Parameters.Formatter.Buffer;
				}

				// Prefix-matched algorithms need a 16-byte IV; all others, except one identifier
				// and that prefix, need 8 bytes.
				if (StringMatcher3.StartsWith<string, string>(algorithmId, nsoftware.IPWorks.ECertMgr.GetText(8, 1, 675239737), 'ʹ', '̔') && iv.Length != 16)
				{
					throw new AppException(192, ReturnValueCommand.DecodeTableEntry(1079314329, 2, 7, 11L));
				}
				if (!SmpSessionTable.KeysEqual<string, string>(algorithmId, StringResolver.DecodeString(14L, null, 994093212, 2), 'Ȍ', 'ɢ')
					&& !StringMatcher3.StartsWith<string, string>(algorithmId, nsoftware.IPWorks.ECertMgr.GetText(0, 1, 675239737), 'η', 'ϗ')
					&& iv.Length != 8)
				{
					throw new AppException(192, StringResolver.DecodeString(12L, null, 994115080, 1));
				}

				if (envelope.Visitor.GetCount() == 0)
				{
					throw new AppException(192, MelmeTro.core.MIMEPart.GetText(null, 4, 'ä', 279026954));
				}

				CompositeWriter recipient = null;
				int recipientIndex = -1;
				int certificateIndex = -1;
				string failures = ResponseParser.DecodeStringAlternate(3, 333513041, '\u009B');
				// Recipients are tried in order; the first one matched by serial plus issuer, or
				// by key identifier, is accepted.
				for (int index = 0; index < envelope.Visitor.GetCount(); index++)
				{
					CompositeWriter info = (CompositeWriter)envelope.Visitor.GetChild(index);
					byte[] recipientSerial = info.CipherWriter.SerialNumber.Buffer;
					byte[] recipientKeyId = info.HeaderWriter.Buffer;
					byte[] serial = new BigNumber(1, recipientSerial).ToByteArray();
					string serialText = MelmeTro.core.InfoConsts.ToUpperText<string>(new BigNumber(1, recipientSerial).ToRadixString(16), 454, 'ǿ');
					// Odd-length hex serial text gets a prefix before it is reported and compared.
					if (execmodel.ExistsExecutor.GetLength<string>(serialText, '¼', '\u0088') % 2 == 1)
					{
						serialText = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(8, 1116023732, 4), serialText, 501, 483);
					}
					string[] issuerName = new string[] { ResponseParser.DecodeStringAlternate(4, 333513046, 'X') };
					bool serialMatched = false;
					bool nameMatched = false;
					bool keyIdMatched = false;

					// A serial from the file or store is checked first; the key then comes from
					// the last certificate in the list.
					if (serialBytes != null && KeyExporter.BytesEqual(serial, serialBytes))
					{
						serialMatched = true;
						nameMatched = MatchesIssuer(recipientName, ((CompositeWriter)envelope.Visitor.GetChild(index)).CipherWriter, options, issuerName);
						recipientIndex = index;
						certificateIndex = certificates.CountItems() - 1;
					}
					else if (keyIdentifier != null && keyIdentifier.Length > 0 && BytesEqual(recipientKeyId, keyIdentifier))
					{
						keyIdMatched = true;
						recipientIndex = index;
						certificateIndex = certificates.CountItems() - 1;
					}
					else
					{
						// Otherwise each listed certificate is tried: a serial match stops the
						// scan only when the issuer also matches, while a key-identifier match
						// stops it at once.
						for (int candidateIndex = 0; candidateIndex < certificates.CountItems(); candidateIndex++)
						{
							ConnectionDescriptor candidate = (ConnectionDescriptor)certificates.GetValueAt(candidateIndex);
							string candidateSerial = candidate.GetThumbprintMD5();
							if (execmodel.ExistsExecutor.GetLength<string>(candidateSerial, '̃', '̷') % 2 == 1)
							{
								candidateSerial = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(8, 1116023730, 2), candidateSerial, 913, 903);
							}

							if (!StringDecoder.IsNullOrEmpty(candidateSerial))
							{
								serialBytes = StringDecoder.HexToBytes(candidateSerial);
								if (KeyExporter.BytesEqual(serial, serialBytes))
								{
									serialMatched = true;
									recipientIndex = index;
									certificateIndex = candidateIndex;
									recipientName = candidate.GetIssuerName();
									nameMatched = MatchesIssuer(recipientName, ((CompositeWriter)envelope.Visitor.GetChild(index)).CipherWriter, options, issuerName);
									if (nameMatched)
									{
										break;
									}
								}
							}

							byte[] candidateKeyId = candidate.GetSubjectKeyId();
							if (candidateKeyId != null && candidateKeyId.Length > 0 && BytesEqual(recipientKeyId, candidateKeyId))
							{
								keyIdMatched = true;
								recipientIndex = index;
								certificateIndex = candidateIndex;
								recipientName = candidate.GetIssuerName();
								break;
							}
						}
					}

					// When no issuer text was built yet, it is built now so the event below can
					// report it.
					if (StringDecoder.IsNullOrEmpty(issuerName[0]))
					{
						nameMatched = MatchesIssuer(recipientName, ((CompositeWriter)envelope.Visitor.GetChild(index)).CipherWriter, options, issuerName);
					}

					// Each examined recipient is reported, whether or not it is then accepted.
					if (events != null)
					{
						events.FireRecipientInfo(issuerName[0], serialText, algorithmId);
					}

					if ((serialMatched && nameMatched) || keyIdMatched)
					{
						recipient = (CompositeWriter)envelope.Visitor.GetChild(index);
						break;
					}

					// Serial and issuer of every rejected recipient are added to the text used in
					// the error event.
					failures = EvdeFen.Functions.MINUTE.ConcatAll<string, string, string, string>(failures, nsoftware.IPWorks.ECertMgr.GetText(7, 4, 675239434), serialText, MelmeTro.core.ConnectionOption.DecodeString(5, 1116076443, 1), 'Ĥ', 'ĸ');
					failures = ConditionNormalizer2.ConcatOrReplace<string, string, string>(failures, ResponseParser.DecodeStringFromTable(3, 851915506, 'Ã'), issuerName[0], 'μ', 982);
				}

				// With no full match, the last recipient whose serial alone matched is used.
				if (recipient == null && recipientIndex != -1)
				{
					recipient = (CompositeWriter)envelope.Visitor.GetChild(recipientIndex);
				}

				// With no usable recipient, an error event carrying the collected details fires
				// before code 201 is thrown.
				if (recipient == null)
				{
					string message = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(11, 1116076468, 3), failures, 557, 571);
					if (events != null)
					{
						events.FireError(201, message);
					}
					throw new AppException(201, MelmeTro.core.MIMEPart.GetText(null, 0, 'å', 279027091));
				}

				byte[] encryptedKey = recipient.Emitter.Buffer;
				ConnectionDescriptor keyCertificate = (ConnectionDescriptor)certificates.GetValueAt(certificateIndex);
				object contentKey = null;
				keyAlgorithmName = StringConverter.ClassifyKind(recipient.ArgumentWriter.Identifier.Title);

				bool useOaep;
				// One key-encryption identifier selects non-OAEP decryption and another selects
				// OAEP; any other fails with code 194.
				if (SmpSessionTable.KeysEqual<string, string>(recipient.ArgumentWriter.Identifier.Title, ResponseParser.DecodeStringFromTable(7, 851920406, '\u0014'), 'Ȅ', 'ɪ'))
				{
					useOaep = false;
				}
				else if (SmpSessionTable.KeysEqual<string, string>(recipient.ArgumentWriter.Identifier.Title, MelmeTro.Formatters.toitalic.GetText(991503461, '¸', 1), 'ʼ', '˒'))
				{
					useOaep = true;
				}
				else
				{
					throw new AppException(194, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.GetText(null, 1, 'Ð', 279027202), recipient.ArgumentWriter.Identifier.Title, ResponseParser.DecodeStringFromTable(0, 851915449, '2'), 'ó', 153));
				}

				// The Pkcs1Padder path runs only when usePkcs1Padder is set and OAEP is not
				// required; every other case takes this path.
				if (!state.IsComplete || useOaep)
				{
					RSAParameters key = (RSAParameters)KeyExporter.CreateKeyObject(keyCertificate);
					byte[] label = null;
					string hashName = null;
					string maskHashName = null;
					if (useOaep)
					{
						// Hash, mask hash and label stay null whenever the OAEP parameters leave
						// them out.
						LoginRequest oaepParameters = (LoginRequest)recipient.ArgumentWriter.Parameters;
						if (oaepParameters != null)
						{
							if (oaepParameters.Columns != null)
							{
								hashName = StringConverter.ConvertValue(oaepParameters.Columns.Identifier.Title);
							}
							if (oaepParameters.Values != null)
							{
								maskHashName = StringConverter.ConvertValue(oaepParameters.Values.Algorithm.Algorithm.Value);
							}
							if (oaepParameters.Parameters != null
								&& oaepParameters.Parameters.Parameters != null
								&& oaepParameters.Parameters.Parameters.Buffer != null
								&& oaepParameters.Parameters.Parameters.Buffer.Length > 0)
							{
								label = oaepParameters.Parameters.Parameters.Buffer;
							}
						}
					}
					else if (pkcs1Disabled)
					{
						throw new AppException(192, ResponseParser.DecodeStringFromTable(5, 851915329, '\u0095'));
					}

					try
					{
						contentKey = CryptoHelpers.EncryptDsaPlain(key, encryptedKey, useOaep, label, hashName, maskHashName);
					}
					catch (Exception)
					{
						// OAEP failures and failures with the fallback turned off are rethrown
						// unchanged.
						if (useOaep || !useRandomKeyOnFailure)
						{
							throw;
						}
						// Key length in bits comes from the algorithm; for 128 this gives 16
						// random bytes, and a negative value rethrows.
						int keyBits = StringConverter.GetLengthCode(algorithmId);
						if (keyBits < 0)
						{
							throw;
						}
						contentKey = new byte[keyBits / 8];
						CryptoHelpers.FillRandom((byte[])contentKey);
						// Lets FlushDecryption ignore a final-block error produced by the random
						// key.
						state.IsCancelled = true;
					}
				}
				else
				{
					if (pkcs1Disabled)
					{
						throw new AppException(192, ResponseParser.DecodeStringFromTable(6, 851915330, '\u009A'));
					}

					try
					{
						contentKey = Pkcs1Padder.DecryptBlock(encryptedKey, keyCertificate.GetRsaExponentBytes(), keyCertificate.GetRsaModulusBytes());
					}
					catch (Exception)
					{
						// Same fallback as the other path, with no OAEP exception here.
						if (!useRandomKeyOnFailure)
						{
							throw;
						}
						int keyBits = StringConverter.GetLengthCode(algorithmId);
						if (keyBits < 0)
						{
							throw;
						}
						contentKey = new byte[keyBits / 8];
						CryptoHelpers.FillRandom((byte[])contentKey);
						state.IsCancelled = true;
					}
				}

				SymmetricAlgorithm cipher;
				// The cipher is chosen by algorithm identifier; an unmatched identifier falls back
				// to the same creation as the third branch.
				if (SmpSessionTable.KeysEqual<string, string>(algorithmId, ReturnValueCommand.DecodeTableEntry(1079440148, 23, 2, 9L), 'Θ', '϶'))
				{
					cipher = CryptoHelpers.CreateSymmetric(StringResolver.DecodeString(13L, null, 994136097, 5)) as SymmetricAlgorithm;
				}
				else if (SmpSessionTable.KeysEqual<string, string>(algorithmId, DaemonDataSourceFactory.ResolveName('\u0080', 6, 1485168820, typeof(MelmeTro.core.IErrorParser)), '˧', 'ʉ'))
				{
					cipher = CryptoHelpers.CreateSymmetric(StringResolver.DecodeString(3L, null, 994136166, 2)) as SymmetricAlgorithm;
				}
				else if (SmpSessionTable.KeysEqual<string, string>(algorithmId, ReturnValueCommand.DecodeTableEntry(1079440484, 9, 7, 10L), 'ǲ', 'Ɯ'))
				{
					cipher = CryptoHelpers.CreateSymmetric(StringResolver.DecodeString(11L, null, 994136151, 0)) as SymmetricAlgorithm;
				}
				else if (SmpSessionTable.KeysEqual<string, string>(algorithmId, StringResolver.DecodeString(5L, null, 994093208, 6), '¹', '×'))
				{
					cipher = CryptoHelpers.CreateSymmetric(StringResolver.DecodeString(7L, null, 994136113, 4)) as SymmetricAlgorithm;
				}
				else if (StringMatcher3.StartsWith<string, string>(algorithmId, nsoftware.IPWorks.ECertMgr.GetText(0, 3, 675239739), '͂', '̢'))
				{
					cipher = CryptoHelpers.CreateSymmetric(MelmeTro.Formatters.toitalic.GetText(991527723, '\u0002', 2)) as SymmetricAlgorithm;
				}
				else
				{
					cipher = CryptoHelpers.CreateSymmetric(StringResolver.DecodeString(11L, null, 994136151, 0)) as SymmetricAlgorithm;
				}

				// With PKCS7 padding, TransformFinalBlock in FlushDecryption removes the padding
				// from the last block.
				CryptoHelpers.ApplyPaddingMode(cipher, PaddingMode.PKCS7);
				decryptor = cipher.CreateDecryptor((byte[])contentKey, iv);
				// Sized to one cipher block to hold the tail that DecryptBlocks keeps back.
				state.RequestBody = new byte[decryptor.InputBlockSize];
			}
			catch (Exception error)
			{
				// For an AppException, its code is added to the message before the exception is
				// rethrown.
				string message = DaemonDataSourceFactory.ResolveName('¯', 3, 1485156930, typeof(BufferedByteWriter)) + AppException.GetMessage(error);
				AppException appError = error as AppException;
				if (appError != null)
				{
					message = string.Concat(new object[]
					{
						message,
						ResponseParser.DecodeStringFromTable(3, 851915218, '»'),
						appError.GetCode(),
						MelmeTro.core.ConnectionOption.DecodeString(5, 1116023033, 3)
					});
				}
				throw new DateTimeParseException(192, message);
			}
		}

		/// <summary>
		/// Ends decryption in order: pending chunk data, then a probe buffer still under 512 bytes,
		/// then buffered content, then the final padded block.
		/// </summary>
		public void FlushDecryption()
		{
			byte[] remaining = chunkReader.ReadBuffer();
			if (remaining != null)
			{
				Read(remaining, 0, remaining.Length);
			}

			if (detectEncoding && probeBuffer != null && probeBuffer.GetPosition() > 0)
			{
				byte[] probed = probeBuffer.ToArray();
				// Setting probeBuffer to null first makes Read check these bytes directly instead
				// of collecting them again.
				probeBuffer = null;
				Read(probed, 0, probed.Length);
			}

			if (bufferedCount > 0)
			{
				DecryptBlocks(state.ResponseBody, 0, bufferedCount);
			}

			// Code 447 is thrown if the parser has not reached the end of the structure.
			if (!parser.IsDone)
			{
				throw new DateTimeParseException(447, ReturnValueCommand.DecodeTableEntry(1079443074, 22, 6, 13L));
			}

			// This value is sent unchanged when the final transform fails after a random key was
			// used.
			byte[] plain = DataChannelBase.Buffered;
			try
			{
				// The held-back tail always holds the last block, so the padding is checked and
				// removed here.
				plain = decryptor.TransformFinalBlock(state.RequestBody, 0, pendingLength);
			}
			catch (Exception)
			{
				if (!state.IsCancelled)
				{
					throw new DateTimeParseException(192, StringResolver.DecodeString(2L, null, 994115339, 8));
				}
			}

			// The final flag marks the end of the plain data.
			state.Events.FireDecryptedData(plain, 0, plain.Length, true);
		}

		/// <summary>
		/// Joins the held-back tail with new data and transforms every complete block except the
		/// last bytes. Example with 16-byte blocks: a tail of 16 plus 40 new bytes gives 56; 56 %
		/// 16 = 8, so 48 are transformed and 8 kept; with 64 bytes the remainder is 0, so a full
		/// 16-byte block is kept.
		/// </summary>
		private void DecryptBlocks(byte[] buffer, int offset, int count)
		{
			cipherBuffer.Trim();
			cipherBuffer.InsertBytes(state.RequestBody, 0, pendingLength);
			cipherBuffer.InsertBytes(buffer, offset, offset + count);
			pendingLength = cipherBuffer.GetPosition() % decryptor.InputBlockSize;
			// A whole block is kept even on an exact fit, so TransformFinalBlock always gets the
			// padded block.
			pendingLength = pendingLength > 0 ? pendingLength : decryptor.InputBlockSize;
			// Only whole blocks ahead of the held-back tail go through TransformBlock. Their count
			// may be zero, for example when exactly one block is buffered; the transform is then
			// skipped.
			int length = cipherBuffer.GetPosition() - pendingLength;
			TimeHelper.CopyBlock(cipherBuffer.ToArray(), length, state.RequestBody, 0, pendingLength);

			byte[] output = new byte[length];
			int written = 0;
			try
			{
				if (length > 0)
				{
					written = decryptor.TransformBlock(cipherBuffer.ToArray(), 0, length, output, 0);
				}
			}
			catch (Exception error)
			{
				throw new DateTimeParseException(220, QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(3, 851905718, 'Â'), AppException.GetMessage(error), 606, 584));
			}

			// Fires even when nothing was written, with a count of 0 and final set to false.
			state.Events.FireDecryptedData(output, 0, written, false);
		}

		/// <summary>
		/// Two nulls count as equal and one null as unequal; otherwise the lengths must match and
		/// the loop stops at the first differing byte.
		/// </summary>
		public static bool BytesEqual(byte[] first, byte[] second)
		{
			if (first == null && second == null)
			{
				return true;
			}
			if (first == null || second == null)
			{
				return false;
			}
			if (first.Length != second.Length)
			{
				return false;
			}
			for (int index = 0; index < first.Length; index++)
			{
				if (first[index] != second[index])
				{
					return false;
				}
			}
			return true;
		}
	}
}
