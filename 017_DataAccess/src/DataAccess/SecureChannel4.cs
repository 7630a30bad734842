/*
 * Loads a container of certificate and key records from raw bytes or from a file, and serves
 * lookups over them. Initialize parses the outer block, decrypts any encrypted content parts with
 * a key derived from Locator, and sorts the bags inside into certificate rows (Rows) and key
 * entries (entries). Key entries stay encrypted and are decrypted on demand by DecryptString,
 * GetRecordType and GetInnerRecord through DecryptWithRetry. Those methods write the decoded
 * record type into the shared state holder, and DecryptString reads it back after DecodeValue sets
 * it. Execute rebuilds a signed token and either writes it to a file or keeps it in IvBytes,
 * depending on Status.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using MelmeTro.core.j2cs;
namespace DataAccess
{
	internal sealed partial class SecureChannel4 : ConnectionSession4
	{
		/// <summary>
		/// Key entries in the order their bags appear, still encrypted. FindEntry returns the first
		/// one whose name matches.
		/// </summary>
		private JavaVector entries;
		/// <summary>
		/// Type label of the last decrypted key entry. DecodeValue, GetRecordType and
		/// GetInnerRecord overwrite it on every call, so its value depends on which of them ran
		/// last.
		/// </summary>
		private FeedSession.StringHolder state;

		/// <summary>
		/// Runs once, before the type is first used, so that resolver registration happens before
		/// any instance parses data.
		/// </summary>
		static SecureChannel4()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Gives the state holder a default label before anything is decrypted.
		/// </summary>
		protected internal SecureChannel4()
		{
			state = new FeedSession.StringHolder();
			state.Text = ResponseParser.DecodeStringAlternate(7, 333513045, 'O');
			this.entries = new JavaVector();
		}

		/// <summary>
		/// Stores the locator, a copy of the input bytes and the status before parsing, because
		/// Execute later uses IvBytes and Status to decide where the rebuilt token goes. Parsing
		/// failures come back as a ProtocolException that wraps the inner one.
		/// </summary>
		public override void Initialize(int status, byte[] data, string locator)
		{
			Locator = locator;
			IvBytes = ByteConverter.CopyBytes(data);
			Status = status;

			// With status 2 the input bytes are not the content: they go through ByteConverter.ႠႼ
			// and ConfigTables.ReadFileBytes, and that file's bytes are parsed instead. A missing
			// or empty file returns early, leaving no records loaded.
			if (status == 2)
			{
				byte[] fileData = ConfigTables.ReadFileBytes(ByteConverter.ႠႼ(data)) as byte[];
				if (fileData == null || fileData.Length == 0)
					return;
				data = fileData;
			}
			else if (data.Length == 0)
			{
				return;
			}

			// Input that is not plain ASCII goes through XorBytesWithKey with key 1 first. ASCII
			// input is parsed as it stands.
			if (!ByteConverter.IsAsciiBytes(data))
				data = ByteConverter.XorBytesWithKey(1, data);

			try
			{
				ParseEntries(data);
			}
			catch (ProtocolException e)
			{
				throw new ProtocolException(e, TDS.Core.TDS_Token.DecodeCachedString(typeof(MemoryQueryStatement), 2, 1094133415));
			}
		}

		/// <summary>
		/// Walks the outer container. Each content item holds either a plain payload or an
		/// encrypted payload that carries its algorithm name and parameters. Both kinds end up in
		/// ReadEntries, and items of any other shape are skipped.
		/// </summary>
		private void ParseEntries(byte[] data)
		{
			ChunkedPacketWriter store = new ChunkedPacketWriter();
			store.ParseBlock(data);
			RecordEncoder contents = new RecordEncoder();
			// If the body is not a BufferedEncoder, contents stays empty and the loop below adds
			// nothing.
			if (store.bodyWriter.Ⴄ.Ⴄ is BufferedEncoder)
				contents.ParseBlock(((BufferedEncoder)store.bodyWriter.Ⴄ.Ⴄ).Payload);

			for (int i = 0; i < contents.Count(); i++)
			{
				PipelineEncoder info = (PipelineEncoder)contents.GetItem(i);
				if (info.Secondary.Ⴄ is BufferedEncoder)
				{
					this.ReadEntries(((BufferedEncoder)info.Secondary.Ⴄ).Payload);
				}
				else if (info.Secondary.Ⴄ is TableCodec)
				{
					// The algorithm name and parameter block sit next to the ciphertext and are
					// passed on, so each encrypted part can use its own scheme.
					TableCodec encrypted = (TableCodec)info.Secondary.Ⴄ;
					string algorithm = encrypted.Back.Ⴈ.Ⴓ.Ⴄ as string;
					BufferReader parameters = encrypted.Back.Ⴈ.Ⴅ as BufferReader;
					byte[] decrypted = DecryptWithRetry(encrypted.Back.Ⴐ.Payload, algorithm, parameters);
					this.ReadEntries(decrypted);
				}
			}
		}

		/// <summary>
		/// Sorts bags by their item type. A certificate bag with the matching provider becomes a
		/// RecordEntry2 in Rows, carrying two attribute values and the parsed certificate. A
		/// DbCommandFactory bag becomes a RecordEntry in entries, with its encrypted payload kept
		/// for later. Any other bag is ignored.
		/// </summary>
		private void ReadEntries(byte[] data)
		{
			ChunkWriter bags = new ChunkWriter();
			bags.ParseBlock(data);

			for (int i = 0; i < bags.Count(); i++)
			{
				StreamDecoder3 bag = (StreamDecoder3)bags.GetItem(i);
				if (bag.Items.Ⴄ is TextDecodingFilter)
				{
					TextDecodingFilter certificateBag = (TextDecodingFilter)bag.Items.Ⴄ;
					// Certificate bags whose provider does not match are dropped without error.
					if (SmpSessionTable.KeysEqual<string, string>(certificateBag.Provider.Ⴄ, MelmeTro.Formatters.toitalic.Ⴃ(991517114, '\u0004', 3), '\u0001', 'o'))
					{
						ChainedReader certificate = new ChainedReader();
						certificate.ParseBlock(((FormCloser)certificateBag.Throttle.Ⴄ).Payload);
						RecordEntry2 entry = new RecordEntry2();
						entry.Key = ExtractValue(bag.Counter.Ⴀ, DaemonDataSourceFactory.ResolveName('\u001F', 0, 1485168944, typeof(ArrayJoiner)));
						entry.Text = ExtractValue(bag.Counter.Ⴀ, MelmeTro.core.ConnectionOption.DecodeString(6, 1116051179, 6));
						entry.Data = certificate;
						MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(Rows, entry, 559, 542);
					}
				}
				else if (bag.Items.Ⴄ is DbCommandFactory)
				{
					// Only the command object is stored here. Nothing is decrypted until a caller
					// asks for this entry by name.
					RecordEntry entry = new RecordEntry();
					entry.Ⴐ = ExtractValue(bag.Counter.Ⴀ, DaemonDataSourceFactory.ResolveName('x', 0, 1485168944, typeof(ProbeTypeFour)));
					entry.Ⴗ = ExtractValue(bag.Counter.Ⴀ, MelmeTro.core.ConnectionOption.DecodeString(6, 1116051176, 5));
					entry.Ⴈ = (DbCommandFactory)bag.Items.Ⴄ;
					MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(this.entries, entry, 30, 47);
				}
			}
		}

		/// <summary>
		/// Returns the value of the first attribute whose name matches, read from the payload of
		/// its first item. If no attribute matches, it returns a fixed decoded fallback string
		/// instead of null.
		/// </summary>
		private string ExtractValue(JavaVector attributes, string name)
		{
			for (int i = 0; i < attributes.Size(); i++)
			{
				ExtendedFilter attribute = (ExtendedFilter)attributes.Get(i);
				if (!SmpSessionTable.KeysEqual<string, string>(attribute.Ⴐ.Ⴄ, name, '΅', 'ϫ'))
					continue;

				BufferReader item = attribute.Ⴀ.GetItem(0) as BufferReader;
				byte[] value = item.Payload;

				// For this one attribute name, when the item's Level is 4, the bytes are read as a
				// variable-length integer and returned as text, not decoded as characters.
				if (SmpSessionTable.KeysEqual<string, string>(name, DaemonDataSourceFactory.ResolveName('Å', 0, 1485168944, typeof(BufferedChannel)), 'ˣ', 'ʍ') && item.Level == 4)
					return SubExpressionWrapper.ToText<object>((object)ByteConverter.ReadVarIntRange(value, 0, value.Length), 'λ', 1016);

				string text = ByteConverter.DecodeWithName(value, ResponseParser.DecodeStringFromTable(3, 851941828, 'e'));
				// Drops trailing '\0' characters one at a time. For example, a value decoded as
				// "abc\0\0" comes back as "abc".
				while (execmodel.ExistsExecutor.ParseOrLength<string>(text, '˳', 'ˇ') > 0 && EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(text, execmodel.ExistsExecutor.ParseOrLength<string>(text, 'ˀ', '˴') - 1, 'Ⱦ', 592) == '\0')
				{
					text = MelmeTro.core.j2cs.Converter.GetSubstring(text, 0, execmodel.ExistsExecutor.ParseOrLength<string>(text, 'ȋ', 'ȿ') - 1);
				}
				return text;
			}

			return ResponseParser.DecodeStringAlternate(0, 333513042, '5');
		}

		/// <summary>
		/// Scans every row and keeps the last one that matches, so a later match replaces an
		/// earlier one. When key equals the special value, the test does not depend on the row, so
		/// every row matches. With three rows, the third one is returned.
		/// </summary>
		public override string ReadRecordString(string key, byte[] rawBytes)
		{
			RecordEntry2 match = null;
			for (int i = 0; i < Rows.Size(); i++)
			{
				RecordEntry2 entry = (RecordEntry2)Rows.Get(i);
				if (SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringFromTable(4, 851956684, 'ú'), '\u0089', 'ç'))
					match = entry;
				else if (IndexEncoder.IndexOfSequence<string, string>(ConnectionSession4.GetSerialText(entry.Data), key, 163, 188) > -1)
					match = entry;

				// An exact match on the raw certificate bytes also counts, and it is checked on
				// every row whether or not the key test passed.
				if (ByteConverter.BytesEqual(rawBytes, GetRawBytes(entry.Data)))
					match = entry;
			}

			return ConnectionSession4.GetIssuerName(match.Data);
		}

		/// <summary>
		/// Decrypts once with the current Locator. Only for two particular Locator values, and only
		/// when the output fails IsWellFormed, it retries with the alternate Locator. The retried
		/// output is kept only if it is well formed. Errors during the retry are swallowed, and the
		/// first result is returned.
		/// </summary>
		private byte[] DecryptWithRetry(byte[] data, string algorithm, BufferReader parameters)
		{
			byte[] result = DecryptBlock(data, algorithm, parameters);

			bool retryLocator = SmpSessionTable.KeysEqual<string, string>(Locator, ResponseParser.DecodeStringAlternate(7, 333513045, '¡'), '\u009D', 'ó')
				|| SmpSessionTable.KeysEqual<string, string>(Locator, ResponseParser.DecodeStringFromTable(4, 851940195, 'Ú'), 'ȱ', 'ɟ');

			if (retryLocator && !ByteBuffer4.IsWellFormed(result))
			{
				// DecryptBlock reads Locator as key material, so the alternate value is swapped in
				// temporarily. The finally block puts the caller's value back even when the retry
				// throws.
				string savedLocator = Locator;
				try
				{
					Locator = SmpSessionTable.KeysEqual<string, string>(Locator, ResponseParser.DecodeStringAlternate(8, 333513050, 'Á'), '\u0090', 'þ')
						? ResponseParser.DecodeStringFromTable(8, 851940207, 'V')
						: ResponseParser.DecodeStringAlternate(3, 333513041, '\u0082');
					byte[] retried = DecryptBlock(data, algorithm, parameters);
					if (ByteBuffer4.IsWellFormed(retried))
						result = retried;
				}
				catch (Exception)
				{
				}
				finally
				{
					Locator = savedLocator;
				}
			}

			return result;
		}

		/// <summary>
		/// Derives a key and IV from the parameter block and Locator, then decrypts according to
		/// the algorithm name. Any failure, including in key derivation, comes back as a
		/// ProtocolException with code 271.
		/// </summary>
		private byte[] DecryptBlock(byte[] data, string algorithm, BufferReader parameters)
		{
			// An unrecognised algorithm leaves keyBits at 0, which asks the generator below for a
			// zero-length key.
			int keyBits = 0;

			if (SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.Formatters.toitalic.Ⴃ(991517289, '\u0016', 2), 'ȓ', 'ɽ'))
				keyBits = 128;
			else if (SmpSessionTable.KeysEqual<string, string>(algorithm, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.CountCtx), 0, 1094134288), '˨', 'ʆ'))
				keyBits = 40;
			else if (SmpSessionTable.KeysEqual<string, string>(algorithm, ReturnValueCommand.DecodeTableEntry(1079439488, 9, 6, 0L), 'ȓ', 'ɽ'))
				keyBits = 192;
			else if (SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.Formatters.toitalic.Ⴃ(991517300, 'ö', 1), 'Ɗ', 'Ǥ'))
				keyBits = 128;
			else if (SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.Formatters.toitalic.Ⴃ(991517086, '0', 1), 'Ɍ', 'Ȣ'))
				keyBits = 128;
			else if (SmpSessionTable.KeysEqual<string, string>(algorithm, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ExprEvalException), 3, 1094134412), 'ǖ', 'Ƹ'))
				keyBits = 40;

			byte[] parameterBytes = parameters.GetBytes();
			SignalWaitFilter pbeParameters = new SignalWaitFilter();
			pbeParameters.ParseBlock(parameterBytes);

			// The salt-like payload from the parameter block, a fixed decoded value and Locator
			// are all fed in before any key bytes are requested, so changing Locator changes both
			// the key and the IV.
			ByteChannel keyGenerator = new ByteChannel();
			keyGenerator.ႠႥ(pbeParameters.Writer.Payload);
			keyGenerator.ႠႤ(ReturnValueCommand.DecodeTableEntry(1079448480, 0, 3, 10L));
			keyGenerator.ႠႠ(Locator);

			try
			{
				// The key length is keyBits / 8: 128 bits gives 16 bytes, 192 gives 24, and 40
				// gives 5. The IV is always requested as 8 bytes.
				byte[] key = keyGenerator.ႨႳ(pbeParameters.ChunkWriter.Ⴈ, keyBits / 8);
				byte[] iv = keyGenerator.ႨႨ(pbeParameters.ChunkWriter.Ⴈ, 8);

				// These two algorithm names are passed to NotSupportedCipher.EncryptUnsupported,
				// not to a CBC decryptor.
				if (SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.Formatters.toitalic.Ⴃ(991517283, 'U', 8), '˨', 'ʆ')
					|| SmpSessionTable.KeysEqual<string, string>(algorithm, TDS.Core.TDS_Token.DecodeCachedString(typeof(EncryptedEnvelopeStream), 4, 1094134292), 'ɏ', 'ȡ'))
				{
					return NotSupportedCipher.EncryptUnsupported(data, key);
				}

				// CBC with PKCS7 padding, so TransformFinalBlock strips the padding and throws if
				// the padding is invalid. That exception is wrapped by the catch below.
				if (SmpSessionTable.KeysEqual<string, string>(algorithm, ReturnValueCommand.DecodeTableEntry(1079439492, 27, 2, 14L), '˯', 'ʁ')
					|| SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.Formatters.toitalic.Ⴃ(991517301, 'C', 0), 'ơ', 'Ǐ'))
				{
					SymmetricAlgorithm cryptoAlgorithm = CryptoHelper.CreateSymmetricAlgorithm(StringResolver.DecodeString(7L, null, 994136096, 4)) as SymmetricAlgorithm;
					CryptoHelper.SetPaddingMode(cryptoAlgorithm, PaddingMode.PKCS7);
					CryptoHelper.SetCipherMode(cryptoAlgorithm, CipherMode.CBC);
					ICryptoTransform decryptor = EncryptorEventHandler.CreateDecryptor<SymmetricAlgorithm>(cryptoAlgorithm, key, iv, 857, 880) as ICryptoTransform;
					return decryptor.TransformFinalBlock(data, 0, data.Length);
				}

				if (SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.Formatters.toitalic.Ⴃ(991517079, 'g', 8), '\u0344', '̪')
					|| SmpSessionTable.KeysEqual<string, string>(algorithm, TDS.Core.TDS_Token.DecodeCachedString(typeof(FieldDescriptor), 2, 1094134413), 'ȉ', 'ɧ'))
				{
					SymmetricAlgorithm cryptoAlgorithm = CryptoHelper.CreateSymmetricAlgorithm(StringResolver.DecodeString(10L, null, 994136164, 0)) as SymmetricAlgorithm;
					CryptoHelper.SetPaddingMode(cryptoAlgorithm, PaddingMode.PKCS7);
					CryptoHelper.SetCipherMode(cryptoAlgorithm, CipherMode.CBC);
					// Key size is set from keyBits, so the derived key length matches the
					// algorithm's configured key size.
					cryptoAlgorithm.KeySize = keyBits;
					ICryptoTransform decryptor = cryptoAlgorithm.CreateDecryptor(key, iv);
					return decryptor.TransformFinalBlock(data, 0, data.Length);
				}

				// An algorithm that matches none of the branches yields the empty byte array, not
				// an exception.
				return DeferredResult.EmptyBytes;
			}
			catch (Exception e)
			{
				throw new ProtocolException(e, 271, DaemonDataSourceFactory.ResolveName('Â', 0, 1485168991, typeof(EvdeFen.SQLBroker.ProjectInstaller)));
			}
		}

		/// <summary>
		/// Always throws code 702; the name argument is not consulted.
		/// </summary>
		public override void RaiseUnsupported(string name)
		{
			throw new ProtocolException(702, nsoftware.IPWorks.ECertMgr.Ⴍ(13, 7, 675233237));
		}

		/// <summary>
		/// Linear search in insertion order, returning null when nothing matches. When two entries
		/// share a name, the first one wins.
		/// </summary>
		private RecordEntry FindEntry(string name)
		{
			for (int i = 0; i < this.entries.Size(); i++)
			{
				RecordEntry entry = (RecordEntry)this.entries.Get(i);
				if (SmpSessionTable.KeysEqual<string, string>(entry.Ⴐ, name, '̦', '͈'))
					return entry;
			}

			return null;
		}

		/// <summary>
		/// Decodes the named key entry and converts it to text only for the two record types
		/// checked here. Any other type returns a fixed decoded string. Any exception becomes code
		/// 289.
		/// </summary>
		public override string DecryptString(string name, string password)
		{
			RecordEntry entry = FindEntry(name);
			if (entry == null)
				throw new ProtocolException(289, ReturnValueCommand.DecodeTableEntry(1079429035, 1, 7, 5L));

			try
			{
				byte[] valueBytes = DecodeValue(entry.Ⴈ);
				// state.Text is read here only because DecodeValue has just set it from the
				// decrypted record.
				if (SmpSessionTable.KeysEqual<string, string>(state.Text, ResponseParser.DecodeStringFromTable(8, 851920409, '>'), 'ŧ', 'ĉ'))
					return ByteConverter.ႠႣ(ByteConverter.LoadBytesFromSource(valueBytes, ResponseParser.DecodeStringFromTable(3, 851931987, 'Ê')));
				if (SmpSessionTable.KeysEqual<string, string>(state.Text, MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u009A', 278923186), 'ǯ', 'Ɓ'))
					return ByteConverter.ႠႣ(ByteConverter.LoadBytesFromSource(valueBytes, TDS.Core.TDS_Token.DecodeCachedString(typeof(GuidFactory), 0, 1094133299)));
				return ResponseParser.DecodeStringAlternate(2, 333513040, 'È');
			}
			catch (Exception)
			{
				throw new ProtocolException(289, ReturnValueCommand.DecodeTableEntry(1079429036, 1, 0, 0L));
			}
		}

		/// <summary>
		/// Decrypts a key entry and reads its type label into state.Text. For one type it rebuilds
		/// the record with header value 0 and the same body, then returns the serialized copy. For
		/// another type it returns the decrypted bytes unchanged, and for any other type it returns
		/// null.
		/// </summary>
		private byte[] DecodeValue(DbCommandFactory command)
		{
			byte[] valueBytes = null;

			if (command != null)
			{
				string algorithm = command.Ⴈ.Ⴓ.Ⴄ as string;
				BufferReader parameters = command.Ⴈ.Ⴅ as BufferReader;
				valueBytes = DecryptWithRetry(command.Ⴀ.Payload, algorithm, parameters);
			}

			BufferedStreamFilter response = new BufferedStreamFilter();
			response.ParseBlock(valueBytes);
			state.Text = response.Encoder.Ⴓ.Ⴄ as string;

			if (SmpSessionTable.KeysEqual<string, string>(state.Text, ResponseParser.DecodeStringFromTable(1, 851920400, 'h'), 'Ƣ', 'ǌ'))
			{
				byte[] body = ByteConverter.CopyBytes(response.Decoder.Payload);
				response = new BufferedStreamFilter();
				response.Header.Ⴈ = 0;
				response.Encoder.Ⴓ.Ⴄ = state.Text;
				response.Decoder.Payload = body;
				return ByteConverter.CopyBytes(response.GetBytes());
			}

			if (SmpSessionTable.KeysEqual<string, string>(state.Text, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u0011', 278923184), '\u0010', '~'))
				return ByteConverter.CopyBytes(valueBytes);

			return null;
		}

		public override bool HasValue(string name)
		{
			return FindEntry(name) != null;
		}

		public override string GetDefaultName(string name)
		{
			RecordEntry entry = FindEntry(name);
			if (entry != null)
				return entry.Ⴗ;
			else
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'C');
		}

		/// <summary>
		/// Classifies the store by the first key entry only, returning 1 or 2 for the two known
		/// types and -1 otherwise. The decryption also overwrites state.Text.
		/// </summary>
		public override int GetRecordType()
		{
			// An empty store returns -1 without decrypting anything.
			if (this.entries.Size() <= 0)
				return -1;

			DbCommandFactory command = ((RecordEntry)this.entries.Get(0)).Ⴈ;
			string algorithm = command.Ⴈ.Ⴓ.Ⴄ as string;
			BufferReader parameters = command.Ⴈ.Ⴅ as BufferReader;
			byte[] valueBytes = DecryptWithRetry(command.Ⴀ.Payload, algorithm, parameters);

			BufferedStreamFilter response = new BufferedStreamFilter();
			response.ParseBlock(valueBytes);
			state.Text = response.Encoder.Ⴓ.Ⴄ as string;

			if (SmpSessionTable.KeysEqual<string, string>(state.Text, ResponseParser.DecodeStringFromTable(7, 851920406, ')'), 'ȇ', 'ɩ'))
				return 1;
			if (SmpSessionTable.KeysEqual<string, string>(state.Text, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '§', 278923191), '\u0013', '}'))
				return 2;
			return -1;
		}

		/// <summary>
		/// Rebuilds a key object from the decrypted entry. One type supplies eight numeric parts
		/// and the other supplies four, split between the record header and its body. Each set of
		/// parts is rendered through an SqlExpression2 parsed from a decoded name.
		/// </summary>
		public override IKeyEncoder GetInnerRecord(string name, string password)
		{
			RecordEntry entry = FindEntry(name);
			if (entry == null)
				throw new ProtocolException(289, ReturnValueCommand.DecodeTableEntry(1079429036, 5, 0, 12L));

			// Stays null, and null is returned, when the entry has no encrypted command or its
			// type matches neither branch.
			IBytesProvider key = null;
			try
			{
				if (entry.Ⴈ != null)
				{
					string algorithm = entry.Ⴈ.Ⴈ.Ⴓ.Ⴄ as string;
					BufferReader parameters = entry.Ⴈ.Ⴈ.Ⴅ as BufferReader;
					byte[] valueBytes = DecryptWithRetry(entry.Ⴈ.Ⴀ.Payload, algorithm, parameters);

					BufferedStreamFilter keyInfo = new BufferedStreamFilter();
					keyInfo.ParseBlock(valueBytes);
					state.Text = keyInfo.Encoder.Ⴓ.Ⴄ as string;

					if (SmpSessionTable.KeysEqual<string, string>(state.Text, ResponseParser.DecodeStringFromTable(8, 851920409, '\u009B'), '@', '.'))
					{
						StateSerializer keyParts = new StateSerializer();
						keyParts.ParseBlock(keyInfo.Decoder.Payload);
						SqlNode keySpec = new MultiPartExpression(
							new BigNumber4(1, keyParts.Body.Payload),
							new BigNumber4(1, keyParts.Footer.Payload),
							new BigNumber4(1, keyParts.Trailer.Payload),
							new BigNumber4(1, keyParts.Prefix.Payload),
							new BigNumber4(1, keyParts.Suffix.Payload),
							new BigNumber4(1, keyParts.Separator.Payload),
							new BigNumber4(1, keyParts.Terminator.Payload),
							new BigNumber4(1, keyParts.Padding.Payload));
						SqlExpression2 keyFactory = SqlExpression2.Parse(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 2, 675227299));
						key = keyFactory.Render(keySpec);
					}
					else if (SmpSessionTable.KeysEqual<string, string>(state.Text, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u0082', 278923184), 'Ñ', '¿'))
					{
						// In this branch the domain numbers come from the header parameters and
						// the secret number comes from the body. The order of constructor
						// arguments fixes which part is which.
						FileWriter domain = new FileWriter();
						domain.ParseBlock(keyInfo.Encoder.Ⴅ.GetBytes());
						RequestMethodResolver secret = new RequestMethodResolver();
						secret.ParseBlock(keyInfo.Decoder.Payload);
						SqlNode keySpec = new SlotRangeNode(
							new BigNumber4(1, secret.Payload),
							new BigNumber4(1, domain.Primary.Payload),
							new BigNumber4(1, domain.Secondary.Payload),
							new BigNumber4(1, domain.Tertiary.Payload));
						SqlExpression2 keyFactory = SqlExpression2.Parse(ReturnValueCommand.DecodeTableEntry(1079441763, 18, 3, 4L));
						key = keyFactory.Render(keySpec);
					}
				}
			}
			catch (Exception)
			{
				// Any parse or decryption failure is reported as code 289, like a missing entry.
				throw new ProtocolException(289, ReturnValueCommand.DecodeTableEntry(1079429033, 18, 5, 3L));
			}

			return (IKeyEncoder)key;
		}

		/// <summary>
		/// Passes each certificate row to the builder, in Rows order, together with its serial,
		/// subject, public key text and whether a key entry exists under the row's Key.
		/// </summary>
		public override void WriteRecords(CertificateBuilder builder)
		{
			for (int i = 0; i < Rows.Size(); i++)
			{
				ChainedReader record = ((RecordEntry2)Rows.Get(i)).Data;
				builder.ႷႷ(ByteConverter.LoadBytesFromSource(GetRawBytes(record), ResponseParser.DecodeStringFromTable(7, 851946229, 'ã')),
					ConnectionSession4.GetSerialText(record),
					base.GetSubjectName(record),
					this.GetPublicKeyText(record),
					this.HasValue(((RecordEntry2)Rows.Get(i)).Key));
			}
		}

		/// <summary>
		/// Matches in the same way as ReadRecordString, with the last matching row winning. It
		/// returns null when no row matches, and otherwise converts that row's certificate.
		/// </summary>
		public override IKeyBlob FindRecordByKey(string key, byte[] rawBytes)
		{
			RecordEntry2 match = null;
			for (int i = 0; i < Rows.Size(); i++)
			{
				RecordEntry2 entry = (RecordEntry2)Rows.Get(i);
				if (SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringFromTable(3, 851956683, '\t'), '\u001D', 's'))
					match = entry;
				else if (IndexEncoder.IndexOfSequence<string, string>(ConnectionSession4.GetSerialText(entry.Data), key, 46, 49) > -1)
					match = entry;

				if (ByteConverter.BytesEqual(rawBytes, GetRawBytes(entry.Data)))
					match = entry;
			}

			if (match == null) return null;
			else return (IKeyBlob)this.ConvertToRecord(match.Data);
		}

		/// <summary>
		/// Builds a signed token from the arguments and the current Locator. Any failure is
		/// reported as code 291, carrying the formatted inner exception.
		/// </summary>
		public override void Execute(string name, int version, int kind, int count, Certificate certificate, ProviderOptions3 options, JavaVector values, string label, int flags, string extra)
		{
			try
			{
				byte[] token = (byte[])ConfigTables.CreateSignedToken(name, version, Locator, kind, count, certificate, options, values, flags, extra);
				// Status 2 means Initialize read from a file derived from IvBytes, so the token is
				// written back through that same derivation. Otherwise the token replaces the
				// in-memory bytes.
				if (Status == 2)
				{
					FileWriteStream stream = new FileWriteStream(ByteConverter.ႠႼ(IvBytes));
					stream.Write(token);
					stream.Close();
				}
				else
				{
					IvBytes = ByteConverter.CopyBytes(token);
				}
			}
			catch (Exception e)
			{
				throw new ProtocolException(291, ProtocolException.FormatException(e));
			}
		}

		/// <summary>
		/// Returns the byte count reported by Socket.Send for the given range and flags.
		/// </summary>
		internal static int SendToSocket<TSocket>(TSocket socket, byte[] buffer, int offset, int size, SocketFlags socketFlags, short check1, short check2) where TSocket : Socket
		{
			return socket.Send(buffer, offset, size, socketFlags);
		}
	}
}
