/*
 * Reads a password-protected container of certificate entries and key entries, then answers
 * lookups against them. SendSessionBytes stores the password in Label, normalizes the input bytes
 * and hands them to ParseContainer. ParseContainer decrypts encrypted content through Decrypt and
 * DecryptWithAlgorithm, and ParseSafeBags splits the bags into the inherited Entries list and the
 * private keyEntries list. Key bags stay encrypted until FindSession, MakeSessionA or
 * GetSessionCount decrypts them; each of these overwrites the shared bagType field. Label must
 * therefore be set before any parsing or key lookup, because every decryption path reads it.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class ResultSetReader : ConnectionStringParser3
	{
		/// <summary>
		/// Holds the identifier title of the last decrypted key structure. DecryptKey,
		/// GetSessionCount and MakeSessionA overwrite it, and FindSession reads it right after
		/// DecryptKey to choose how to decode the key bytes.
		/// </summary>
		private string bagType = ResponseParser.DecodeStringAlternate(1, 333513043, '~');
		/// <summary>
		/// Key entries collected by ParseSafeBags in bag order. Certificate entries go to the
		/// inherited Entries list instead, and FindKeyEntry searches this list by LabelText.
		/// </summary>
		private ItemList keyEntries = new ItemList();

		static ResultSetReader()
		{
			// Runs once, before the first use of the type, so the resolver is registered before
			// any instance parses data.
			QueryNormalizer2.RegisterResourceResolver();
		}

		protected internal ResultSetReader()
		{
		}

		public override void SendSessionBytes(int status, byte[] data, string password)
		{
			// Label, Payload6 and Status are assigned before any early return, so they keep the
			// new values even when nothing is parsed.
			Label = password;
			Payload6 = StringDecoder.CloneBytes(data);
			Status = status;
			// When status is 2, the bytes are read as UTF-8 text and decompressed. A null or empty
			// result ends the call with no entries added.
			if (status == 2)
			{
				byte[] decoded = KeyExporter.DecompressToBytes(StringDecoder.BytesToUtf8(data)) as byte[];
				if (decoded == null || decoded.Length == 0)
				{
					return;
				}
				data = decoded;
			}
			// Empty input leaves both entry lists as they were.
			if (data.Length == 0)
			{
				return;
			}
			// Bytes that fail the ASCII check are passed through ApplyCipherBytes before parsing,
			// and ASCII bytes are parsed as they stand.
			if (!StringDecoder.IsAscii(data))
			{
				data = StringDecoder.ApplyCipherBytes(1, data);
			}
			try
			{
				ParseContainer(data);
			}
			catch (AppException ex)
			{
				// Only AppException is rewrapped, with the original kept as the inner exception,
				// so other exception types propagate unchanged.
				throw new AppException(ex, TDS.Core.TDS_Token.DecodeCachedString(typeof(Rc4RandomGenerator2), 4, 1094133409));
			}
		}

		/// <summary>
		/// Parses the outer envelope and continues only when its body wraps a DataEventSink;
		/// otherwise it returns without error. That buffer holds a list of content items. Plain
		/// items (DataEventSink) go straight to ParseSafeBags, encrypted ones (TypeRouter) are
		/// decrypted first, and items of any other kind are skipped.
		/// </summary>
		private void ParseContainer(byte[] data)
		{
			KeyEnvelope container = new KeyEnvelope();
			container.Parse(data);
			CompositeNode safeContents = new CompositeNode();
			if (!(container.Body.Buffer10.Inner is DataEventSink))
			{
				return;
			}
			safeContents.Parse(((DataEventSink)container.Body.Buffer10.Inner).Buffer);
			for (int index = 0; index < safeContents.GetCount(); index++)
			{
				// Casting through object throws InvalidCastException if a child is not a
				// PipelineStage, and that exception is not rewrapped by SendSessionBytes.
				PipelineStage contentInfo = (PipelineStage)(object)safeContents.GetChild(index);
				if (contentInfo.Buffer10.Inner is DataEventSink)
				{
					ParseSafeBags(((DataEventSink)contentInfo.Buffer10.Inner).Buffer);
				}
				else if (contentInfo.Buffer10.Inner is TypeRouter)
				{
					TypeRouter encryptedData = (TypeRouter)contentInfo.Buffer10.Inner;
					string algorithm = encryptedData.Secondary.ContentEncryptionAlgorithm.Identifier.Title;
					object parameters = encryptedData.Secondary.ContentEncryptionAlgorithm.Parameters;
					// Decrypt uses the current Label and may retry once with an alternate
					// password.
					byte[] decrypted = Decrypt(encryptedData.Secondary.EncryptedContent.Buffer, algorithm, (MessageBase)parameters);
					ParseSafeBags(decrypted);
				}
			}
		}

		/// <summary>
		/// Walks every bag. A certificate-kind bag is kept only when its header title matches one
		/// identifier; its body is parsed into a DigestBuilder and stored in Entries with two
		/// attributes. A GuidFactory bag is stored still encrypted in keyEntries. Other bag kinds
		/// are ignored.
		/// </summary>
		private void ParseSafeBags(byte[] data)
		{
			KeyWriter bags = new KeyWriter();
			bags.Parse(data);
			for (int index = 0; index < bags.GetCount(); index++)
			{
				PacketCodec bag = (PacketCodec)(object)bags.GetChild(index);
				if (bag.Buffer8.Inner is RecordDeserializer)
				{
					RecordDeserializer certificateBag = (RecordDeserializer)bag.Buffer8.Inner;
					if (!SmpSessionTable.KeysEqual<string, string>(certificateBag.HeaderReader.Title, MelmeTro.Formatters.toitalic.DecodeString(991517105, '3', 8), 'ħ', 'ŉ'))
					{
						continue;
					}
					DigestBuilder certificate = new DigestBuilder();
					certificate.Parse(((DoubleConverter)certificateBag.BodyBuffer.Inner).Buffer);
					SqlSettings entry = new SqlSettings();
					// If the attribute is missing, GetAttribute returns its fallback string rather
					// than null.
					entry.ConnectionText = GetAttribute(bag.Listing.Items, DaemonDataSourceFactory.ResolveName('o', 4, 1485168948, typeof(BasePushOptimizer)));
					entry.CommandText = GetAttribute(bag.Listing.Items, MelmeTro.core.ConnectionOption.DecodeString(2, 1116051178, 7));
					entry.ActiveSession = certificate;
					MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(Entries, entry, 684, 669);
				}
				else if (bag.Buffer8.Inner is GuidFactory)
				{
					ConnectionSettings15 keyEntry = new ConnectionSettings15();
					keyEntry.LabelText = GetAttribute(bag.Listing.Items, DaemonDataSourceFactory.ResolveName('õ', 7, 1485168951, typeof(SocketChannel.CallbackState)));
					keyEntry.CaptionText = GetAttribute(bag.Listing.Items, MelmeTro.core.ConnectionOption.DecodeString(3, 1116051173, 8));
					keyEntry.Store = (GuidFactory)bag.Buffer8.Inner;
					MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(keyEntries, keyEntry, 835, 882);
				}
			}
		}

		/// <summary>
		/// Scans the attributes in order and looks only at the first value of each attribute whose
		/// key title matches attributeId. Two ids are handled: a 4-byte value is read as a checked
		/// Int32 and turned into text, and a 30-byte value is decoded with a named encoding and
		/// then has trailing NULs stripped. A matching attribute that fits neither case does not
		/// end the scan, and if nothing qualifies the fallback string is returned.
		/// </summary>
		private string GetAttribute(ItemList attributes, string attributeId)
		{
			for (int index = 0; index < attributes.CountItems(); index++)
			{
				ExtendedPairBuilder attribute = (ExtendedPairBuilder)attributes.GetValueAt(index);
				if (!SmpSessionTable.KeysEqual<string, string>(attribute.Keys.Title, attributeId, 'ʣ', 'ˍ'))
				{
					continue;
				}
				object value = attribute.Values.GetChild(0);
				byte[] content = (value as MessageBase).Buffer;
				if (SmpSessionTable.KeysEqual<string, string>(attributeId, DaemonDataSourceFactory.ResolveName('\0', 0, 1485168944, typeof(RecordDeserializer)), 'į', 'Ł') && (value as MessageBase).Length == 4)
				{
					return SubExpressionWrapper.ToText<object>((object)StringDecoder.ReadInt32Checked(content, 0, content.Length), '˙', 666) as string;
				}
				if (SmpSessionTable.KeysEqual<string, string>(attributeId, MelmeTro.core.ConnectionOption.DecodeString(11, 1116051182, 3), 'γ', 'ϝ') && ((MessageBase)value).Length == 30)
				{
					string text = StringDecoder.DecodeBytes(content, ResponseParser.DecodeStringFromTable(2, 851941829, '\u008A')) as string;
					// Removes one trailing NUL per pass, so decoded text such as "ab\0\0" becomes
					// "ab". An empty string ends the loop.
					while (execmodel.ExistsExecutor.GetLength<string>(text, 'ª', '\u009E') > 0 && EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(text, execmodel.ExistsExecutor.GetLength<string>(text, 'ͤ', '͐') - 1, '̍', 867) == '\0')
					{
						text = StringDecoder.Substring(text, 0, execmodel.ExistsExecutor.GetLength<string>(text, '˾', 'ˊ') - 1);
					}
					return text;
				}
			}
			return ResponseParser.DecodeStringAlternate(8, 333513050, 'a');
		}

		/// <summary>
		/// Picks a certificate entry and returns its author name. One particular alias selects the
		/// first entry and stops at once. Otherwise a later match overwrites an earlier one, so the
		/// last entry whose key name contains the alias, or whose payload bytes compare equal to
		/// the thumbprint, wins. For example, with entries [A, B] whose names both contain the
		/// alias, the result comes from B.
		/// </summary>
		public override string MakeSessionB(string alias, byte[] thumbprint)
		{
			SqlSettings match = null;
			for (int index = 0; index < Entries.CountItems(); index++)
			{
				SqlSettings entry = (SqlSettings)Entries.GetValueAt(index);
				if (SmpSessionTable.KeysEqual<string, string>(alias, ResponseParser.DecodeStringFromTable(2, 851956682, 'Q'), 'Χ', 'ω'))
				{
					match = entry;
					break;
				}
				if (IndexEncoder.IndexOfSequence<string, string>(ConnectionStringParser3.GetKeyName(entry.ActiveSession), alias, 113, 110) > -1)
				{
					match = entry;
				}
				if (StringDecoder.BytesEqualLength(thumbprint, this.GetPayloadBytes(entry.ActiveSession)))
				{
					match = entry;
				}
			}
			return ConnectionStringParser3.GetAuthorName(match.ActiveSession);
		}

		/// <summary>
		/// Decrypts once with Label. When Label equals either of two particular values, the result
		/// must pass IsWellFormed; for any other Label it is accepted as is. On failure it retries
		/// once with an alternate password and keeps the retry only if that output is well-formed.
		/// Errors in the retry are swallowed, and the first result is returned otherwise.
		/// </summary>
		private byte[] Decrypt(byte[] data, string algorithm, MessageBase parameters)
		{
			byte[] result = DecryptWithAlgorithm(data, algorithm, parameters);
			bool usable;
			if (SmpSessionTable.KeysEqual<string, string>(Label, ResponseParser.DecodeStringAlternate(4, 333513046, 'ü'), 'φ', 'Ψ') || SmpSessionTable.KeysEqual<string, string>(Label, ResponseParser.DecodeStringFromTable(1, 851940198, ':'), 'Ï', '¡'))
			{
				usable = ByteBuffer4.IsWellFormed(result);
			}
			else
			{
				usable = true;
			}
			if (usable)
			{
				return result;
			}
			string savedLabel = Label;
			try
			{
				try
				{
					// Which alternate is tried depends on which of the two checked values Label
					// held.
					Label = SmpSessionTable.KeysEqual<string, string>(Label, ResponseParser.DecodeStringAlternate(4, 333513046, '¹'), 'Į', 'ŀ') ? ResponseParser.DecodeStringFromTable(3, 851940196, '\u00AD') : ResponseParser.DecodeStringAlternate(3, 333513041, 'H');
					byte[] retried = DecryptWithAlgorithm(data, algorithm, parameters);
					if (ByteBuffer4.IsWellFormed(retried))
					{
						result = retried;
					}
				}
				catch (Exception)
				{
				}
			}
			finally
			{
				// Restoring Label in finally makes the retry password invisible to later
				// decryptions, even when the retry throws.
				Label = savedLabel;
			}
			return result;
		}

		/// <summary>
		/// Handles two families of algorithm identifiers. The first reads all of its settings from
		/// nested parameters and delegates to KeyExporter.DecryptData. The second derives the key
		/// and IV through HttpAuthenticator and decrypts with a System.Security.Cryptography
		/// symmetric algorithm.
		/// </summary>
		private byte[] DecryptWithAlgorithm(byte[] data, string algorithm, MessageBase parameters)
		{
			if (SmpSessionTable.KeysEqual<string, string>(algorithm, StringResolver.DecodeString(10L, null, 994091112, 5), 'ŏ', 'ġ'))
			{
				ByteBuffer4 schemeParameters = new ByteBuffer4(parameters.Buffer);
				// The first child's second child supplies salt, count and hash name (the hash name
				// is its last child); the second child supplies the cipher name and IV.
				ByteBuffer4 derivation = (ByteBuffer4)schemeParameters.GetChild(0).GetChild(1);
				byte[] salt = derivation.ReadBytes() as byte[];
				int iterations = derivation.ReadInteger();
				string hashName = derivation.GetLastChild().ReadString();
				ByteBuffer4 encryption = (ByteBuffer4)schemeParameters.GetChild(1);
				string cipherName = encryption.ReadString();
				byte[] iv = encryption.ReadBytes() as byte[];
				// Only one hash name is accepted. Any other throws code 271 with the rejected name
				// appended to the message.
				if (!SmpSessionTable.KeysEqual<string, string>(hashName, ResponseParser.DecodeStringFromTable(1, 851909877, '±'), 'ǻ', 'ƕ'))
				{
					throw new AppException(271, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 7, 'ç', 278947012), hashName, 235, 253));
				}
				// After the check, the accepted hash name is replaced with a fixed name before it
				// is passed to KeyExporter.
				hashName = StringResolver.DecodeString(2L, null, 994140105, 0);
				// Each of three accepted cipher identifiers is mapped to a fixed cipher name, and
				// any other identifier throws code 271.
				if (SmpSessionTable.KeysEqual<string, string>(cipherName, MelmeTro.core.MIMEPart.DecodeString(null, 6, '\u0097', 278947172), '\u0382', 'Ϭ'))
				{
					cipherName = DaemonDataSourceFactory.ResolveName('k', 0, 1485164608, typeof(DeepJoinPushdownOptimizer));
				}
				else if (SmpSessionTable.KeysEqual<string, string>(cipherName, StringResolver.DecodeString(13L, null, 994109874, 0), '͆', '̨'))
				{
					cipherName = MelmeTro.Formatters.toitalic.DecodeString(991517330, 'T', 5);
				}
				else if (SmpSessionTable.KeysEqual<string, string>(cipherName, ReturnValueCommand.DecodeTableEntry(1079440145, 28, 7, 15L), 'Ġ', 'Ŏ'))
				{
					cipherName = StringResolver.DecodeString(1L, null, 994137795, 4);
				}
				else
				{
					throw new AppException(271, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 5, 'â', 278947149), cipherName, 420, 434));
				}
				return KeyExporter.DecryptData(data, Label, cipherName, salt, false, hashName, iterations, iv) as byte[];
			}

			// keySize is in bits and stays 0 for identifiers not listed. A matched identifier sets
			// it to 128, 40 or 192.
			int keySize = 0;
			if (SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.Formatters.toitalic.DecodeString(991517283, 's', 8), 'ȣ', 'ɍ'))
			{
				keySize = 128;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(algorithm, TDS.Core.TDS_Token.DecodeCachedString(typeof(MySQL.Core.MySqlError), 1, 1094134289), 'ʧ', 'ˉ'))
			{
				keySize = 40;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(algorithm, ReturnValueCommand.DecodeTableEntry(1079439491, 3, 5, 9L), 'ˁ', 'ʯ'))
			{
				keySize = 192;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.Formatters.toitalic.DecodeString(991517303, '\u008B', 2), 'ȷ', 'ə'))
			{
				keySize = 128;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.Formatters.toitalic.DecodeString(991517083, 'u', 4), '<', 'R'))
			{
				keySize = 128;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(algorithm, TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnMetadata), 3, 1094134412), 'Ÿ', 'Ė'))
			{
				keySize = 40;
			}

			// The parameters header buffer becomes the HttpAuthenticator key input and the body
			// value drives both digests, with a fixed user name and Label as the password. The key
			// length is keySize / 8, for example 192 → 24 bytes or 40 → 5 bytes, and the IV is
			// always 8 bytes.
			RecordSerializer pbeParameters = new RecordSerializer();
			pbeParameters.Parse(parameters.GetBytes());
			HttpAuthenticator keyGenerator = new HttpAuthenticator();
			keyGenerator.SetKey(pbeParameters.HeaderWriter.Buffer);
			keyGenerator.SetUserName(ReturnValueCommand.DecodeTableEntry(1079448485, 22, 6, 2L));
			keyGenerator.SetPassword(Label);
			try
			{
				byte[] key = keyGenerator.ComputeInnerDigest(pbeParameters.BodyWriter.Value, keySize / 8) as byte[];
				byte[] iv = keyGenerator.ComputeOuterDigest(pbeParameters.BodyWriter.Value, 8) as byte[];
				object decryptor = null;
				// For this pair of identifiers a CryptographicException is thrown when
				// DataChannelBase.CachedValue is true. Otherwise the data and key go to
				// UnsupportedCipher.ThrowUnsupportedVerify and its result is returned.
				if (SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.Formatters.toitalic.DecodeString(991517293, '\u0012', 6), '\u001E', 'p') || SmpSessionTable.KeysEqual<string, string>(algorithm, TDS.Core.TDS_Token.DecodeCachedString(typeof(Sha1Hasher), 5, 1094134293), 'ǉ', 'Ƨ'))
				{
					if (DataChannelBase.CachedValue)
					{
						throw new CryptographicException(ReturnValueCommand.DecodeTableEntry(1079326338, 3, 1, 10L));
					}
					return UnsupportedCipher.ThrowUnsupportedVerify(data, key) as byte[];
				}
				// Creates the symmetric algorithm by name with PKCS7 padding and CBC mode, then
				// decrypts the whole buffer in one TransformFinalBlock call. Padding removal makes
				// the output shorter than the input.
				if (SmpSessionTable.KeysEqual<string, string>(algorithm, ReturnValueCommand.DecodeTableEntry(1079439494, 12, 0, 14L), '΅', 'ϫ') || SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.Formatters.toitalic.DecodeString(991517302, '\u0081', 3), 'ǜ', 'Ʋ'))
				{
					SymmetricAlgorithm tripleDes = CryptoHelpers.CreateSymmetric(StringResolver.DecodeString(7L, null, 994136103, 3)) as SymmetricAlgorithm;
					CryptoHelpers.ApplyPaddingMode(tripleDes, PaddingMode.PKCS7);
					CryptoHelpers.ApplyCipherMode(tripleDes, CipherMode.CBC);
					decryptor = EncryptorEventHandler.CreateDecryptor<SymmetricAlgorithm>(tripleDes, key, iv, 2, 43);
					return ((ICryptoTransform)decryptor).TransformFinalBlock(data, 0, data.Length);
				}
				if (SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.Formatters.toitalic.DecodeString(991517086, '\u0083', 1), '\u0093', 'ý') || SmpSessionTable.KeysEqual<string, string>(algorithm, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.current_date), 0, 1094134415), 'Å', '«'))
				{
					SymmetricAlgorithm rc2 = CryptoHelpers.CreateSymmetric(StringResolver.DecodeString(9L, null, 994136162, 6)) as SymmetricAlgorithm;
					CryptoHelpers.ApplyPaddingMode(rc2, PaddingMode.PKCS7);
					CryptoHelpers.ApplyCipherMode(rc2, CipherMode.CBC);
					// Setting the key size before CreateDecryptor makes the algorithm accept the
					// short derived key, such as 5 bytes for keySize 40.
					CryptoHelpers.ApplyKeySize(rc2, keySize);
					decryptor = rc2.CreateDecryptor(key, iv);
					return ((ICryptoTransform)decryptor).TransformFinalBlock(data, 0, data.Length);
				}
				// An identifier matching none of the three pairs returns an empty array rather
				// than throwing.
				return DataChannelBase.EmptyBytes;
			}
			catch (Exception ex)
			{
				// Every failure in this block, including the CryptographicException thrown above,
				// surfaces as AppException 271 with the cause kept as the inner exception.
				throw new AppException(ex, 271, DaemonDataSourceFactory.ResolveName('@', 8, 1485168983, typeof(execmodel.BaseValue.NegatedShortOperand)));
			}
		}

		public override void CloseSessionName(string name)
		{
			// Always throws code 702, whatever name is passed.
			throw new AppException(702, nsoftware.IPWorks.ECertMgr.DecodeString(0, 6, 675233236));
		}

		/// <summary>
		/// Linear search that returns the first key entry whose LabelText matches, so with
		/// duplicate labels the earlier bag wins. Returns null when nothing matches.
		/// </summary>
		private ConnectionSettings15 FindKeyEntry(string name)
		{
			for (int index = 0; index < keyEntries.CountItems(); index++)
			{
				ConnectionSettings15 keyEntry = (ConnectionSettings15)keyEntries.GetValueAt(index);
				if (SmpSessionTable.KeysEqual<string, string>(keyEntry.LabelText, name, 'ί', 'ρ'))
				{
					return keyEntry;
				}
			}
			return null;
		}

		public override string FindSession(string alias, string format)
		{
			// A missing alias throws code 289 before any decryption is attempted.
			ConnectionSettings15 keyEntry = this.FindKeyEntry(alias);
			if (keyEntry == null)
			{
				throw new AppException(289, ReturnValueCommand.DecodeTableEntry(1079429035, 27, 7, 12L));
			}
			try
			{
				byte[] keyData = DecryptKey(keyEntry.Store);
				// This check depends on DecryptKey having just set bagType; each recognized type
				// selects its own fixed key for DecryptWithKey.
				if (SmpSessionTable.KeysEqual<string, string>(bagType, ResponseParser.DecodeStringFromTable(5, 851920404, '\u007F'), 'Ò', '¼'))
				{
					return StringDecoder.DecodeDefault(StringDecoder.DecryptWithKey(keyData, ResponseParser.DecodeStringFromTable(8, 851931992, '¥')));
				}
				if (SmpSessionTable.KeysEqual<string, string>(bagType, MelmeTro.core.MIMEPart.DecodeString(null, 1, 'º', 278923184), 'ʟ', '˱'))
				{
					return StringDecoder.DecodeDefault(StringDecoder.DecryptWithKey(keyData, TDS.Core.TDS_Token.DecodeCachedString(typeof(AssemblyResolver.ResultHandler), 2, 1094133297)));
				}
				if (SmpSessionTable.KeysEqual<string, string>(bagType, ReturnValueCommand.DecodeTableEntry(1079439703, 28, 4, 10L), '̵', '͛')
					|| SmpSessionTable.KeysEqual<string, string>(bagType, MelmeTro.core.ConnectionOption.DecodeString(12, 1116069094, 7), 'Ν', 'ϳ')
					|| SmpSessionTable.KeysEqual<string, string>(bagType, MelmeTro.Formatters.toitalic.DecodeString(991498676, '3', 0), 'Ü', '²'))
				{
					return StringDecoder.DecodeDefault(StringDecoder.DecryptWithKey(keyData, MelmeTro.core.ConnectionOption.DecodeString(11, 1116069370, 6)));
				}
				// An unrecognized bagType yields a fixed string instead of an exception.
				return ResponseParser.DecodeStringAlternate(0, 333513042, 'Ö');
			}
			catch (Exception)
			{
				// Any failure while decrypting or decoding becomes code 289 with a message
				// different from the not-found case.
				throw new AppException(289, ReturnValueCommand.DecodeTableEntry(1079429036, 13, 0, 15L));
			}
		}

		/// <summary>
		/// Decrypts a key bag, parses the result and records its identifier title in bagType. One
		/// type is rebuilt as a fresh Pipeline holding only Source 0, the same identifier and a
		/// copy of the secondary buffer; its other fields are dropped. A second type returns the
		/// full decrypted bytes, and a third group returns only the secondary buffer. Any other
		/// type returns null.
		/// </summary>
		private byte[] DecryptKey(GuidFactory keyBag)
		{
			if (keyBag == null)
			{
				return null;
			}
			string algorithm = keyBag.EncryptionAlgorithm.Identifier.Title;
			object parameters = keyBag.EncryptionAlgorithm.Parameters;
			byte[] decrypted = Decrypt(keyBag.EncryptedData.Buffer, algorithm, parameters as MessageBase);
			Pipeline keyInfo = new Pipeline();
			keyInfo.Parse(decrypted);
			bagType = keyInfo.Primary.Identifier.Title;
			if (SmpSessionTable.KeysEqual<string, string>(bagType, ResponseParser.DecodeStringFromTable(2, 851920403, '{'), '̂', 'ͬ'))
			{
				byte[] privateKey = StringDecoder.CloneBytes(keyInfo.Secondary.Buffer);
				keyInfo = new Pipeline();
				keyInfo.Source.Value = 0;
				keyInfo.Primary.Identifier.Title = bagType;
				keyInfo.Secondary.Buffer = privateKey;
				return StringDecoder.CloneBytes(keyInfo.GetBytes());
			}
			if (SmpSessionTable.KeysEqual<string, string>(bagType, MelmeTro.core.MIMEPart.DecodeString(null, 8, '\u001D', 278923193), 'κ', 'ϔ'))
			{
				return StringDecoder.CloneBytes(decrypted);
			}
			if (SmpSessionTable.KeysEqual<string, string>(bagType, ReturnValueCommand.DecodeTableEntry(1079439698, 14, 1, 12L), 'ȣ', 'ɍ')
				|| SmpSessionTable.KeysEqual<string, string>(bagType, MelmeTro.core.ConnectionOption.DecodeString(11, 1116069097, 8), 'ͩ', '̇')
				|| SmpSessionTable.KeysEqual<string, string>(bagType, MelmeTro.Formatters.toitalic.DecodeString(991498679, ':', 3), '\0', 'n'))
			{
				return StringDecoder.CloneBytes(keyInfo.Secondary.Buffer);
			}
			return null;
		}

		public override bool HasSession(string name)
		{
			// Checks labels only; it does not decrypt anything.
			return this.FindKeyEntry(name) != null;
		}

		public override string GetSessionName(string name)
		{
			ConnectionSettings15 keyEntry = this.FindKeyEntry(name);
			if (keyEntry == null)
			{
				// Missing entries give a fallback string instead of null or an exception.
				return ResponseParser.DecodeStringAlternate(8, 333513050, 'f');
			}
			return keyEntry.CaptionText;
		}

		/// <summary>
		/// Returns -1 when there are no key entries. Otherwise it decrypts only the first key entry
		/// and returns 1 or 2 for two recognized identifier titles, or 0 for any other. It also
		/// overwrites bagType as a side effect.
		/// </summary>
		public override int GetSessionCount()
		{
			if (keyEntries.CountItems() <= 0)
			{
				return -1;
			}
			GuidFactory keyBag = ((ConnectionSettings15)keyEntries.GetValueAt(0)).Store;
			string algorithm = keyBag.EncryptionAlgorithm.Identifier.Title;
			object parameters = keyBag.EncryptionAlgorithm.Parameters;
			byte[] decrypted = Decrypt(keyBag.EncryptedData.Buffer, algorithm, (MessageBase)parameters);
			Pipeline keyInfo = new Pipeline();
			keyInfo.Parse(decrypted);
			bagType = keyInfo.Primary.Identifier.Title;
			if (SmpSessionTable.KeysEqual<string, string>(bagType, ResponseParser.DecodeStringFromTable(7, 851920406, '\u0002'), 'ɨ', 'Ȇ'))
			{
				return 1;
			}
			if (SmpSessionTable.KeysEqual<string, string>(bagType, MelmeTro.core.MIMEPart.DecodeString(null, 6, 'U', 278923191), 'ɤ', 'Ȋ'))
			{
				return 2;
			}
			return 0;
		}

		public override ValueReader MakeSessionA(string alias, string format)
		{
			// Unknown aliases throw code 289 before any decryption.
			ConnectionSettings15 keyEntry = this.FindKeyEntry(alias);
			if (keyEntry == null)
			{
				throw new AppException(289, ReturnValueCommand.DecodeTableEntry(1079429034, 7, 6, 10L));
			}
			object result;
			try
			{
				byte[] keyData = null;
				// Store is never null for entries built by ParseSafeBags. If it were, keyData
				// would stay null and be passed to Parse anyway.
				if (keyEntry.Store != null)
				{
					string algorithm = keyEntry.Store.EncryptionAlgorithm.Identifier.Title;
					object parameters = keyEntry.Store.EncryptionAlgorithm.Parameters;
					keyData = Decrypt(keyEntry.Store.EncryptedData.Buffer, algorithm, parameters as MessageBase);
				}
				Pipeline keyInfo = new Pipeline();
				keyInfo.Parse(keyData);
				bagType = keyInfo.Primary.Identifier.Title;
				if (SmpSessionTable.KeysEqual<string, string>(bagType, ResponseParser.DecodeStringFromTable(0, 851920401, ','), 'ʒ', '˼'))
				{
					// Eight numbers are read from successive fields of the parsed structure and
					// passed to RecordNode in the same order. The node is then converted by an
					// ExpressionNode parsed from a fixed string.
					RecordWriter4 rsaKey = new RecordWriter4();
					rsaKey.Parse(keyInfo.Secondary.Buffer);
					BigNumber modulus = new BigNumber(1, rsaKey.Name.Buffer);
					BigNumber publicExponent = new BigNumber(1, rsaKey.Address.Buffer);
					BigNumber privateExponent = new BigNumber(1, rsaKey.Phone.Buffer);
					BigNumber prime1 = new BigNumber(1, rsaKey.Email.Buffer);
					BigNumber prime2 = new BigNumber(1, rsaKey.Notes.Buffer);
					BigNumber exponent1 = new BigNumber(1, rsaKey.Extra.Buffer);
					BigNumber exponent2 = new BigNumber(1, rsaKey.Items.Buffer);
					BigNumber coefficient = new BigNumber(1, rsaKey.Summary.Buffer);
					object keyNode = new RecordNode(modulus, publicExponent, privateExponent, prime1, prime2, exponent1, exponent2, coefficient);
					result = ((ExpressionNode)ExpressionNode.Parse(nsoftware.IPWorks.ECertMgr.DecodeString(13, 5, 675227300))).ConvertToTuple((ITypedNode)keyNode);
				}
				else if (SmpSessionTable.KeysEqual<string, string>(bagType, MelmeTro.core.MIMEPart.DecodeString(null, 7, 'â', 278923190), 'Ű', 'Ğ'))
				{
					// This type draws three numbers from the identifier's parameters and one from
					// the secondary buffer, then converts them through a different fixed
					// ExpressionNode.
					ReadCommandStage dsaParameters = new ReadCommandStage();
					dsaParameters.Parse(keyInfo.Primary.Parameters.GetBytes());
					ShortMessage dsaPrivate = new ShortMessage();
					dsaPrivate.Parse(keyInfo.Secondary.Buffer);
					BigNumber privateValue = new BigNumber(1, dsaPrivate.Buffer);
					BigNumber prime = new BigNumber(1, dsaParameters.Header.Buffer);
					BigNumber subprime = new BigNumber(1, dsaParameters.Body.Buffer);
					BigNumber generator = new BigNumber(1, dsaParameters.Footer.Buffer);
					object keyNode = new ConnectionContext(privateValue, prime, subprime, generator);
					result = ((ExpressionNode)ExpressionNode.Parse(ReturnValueCommand.DecodeTableEntry(1079441760, 17, 0, 15L))).ConvertToTuple(keyNode as ITypedNode);
				}
				else if (SmpSessionTable.KeysEqual<string, string>(bagType, ReturnValueCommand.DecodeTableEntry(1079439707, 0, 8, 12L), 'ǋ', 'ƥ'))
				{
					// These types hand the entire decrypted key data to a loader and return its
					// header instead of building numbers here.
					ChecksumPackageLoader loader = new ChecksumPackageLoader(keyData, null);
					result = loader.GetHeader();
				}
				else if (SmpSessionTable.KeysEqual<string, string>(bagType, MelmeTro.core.ConnectionOption.DecodeString(11, 1116069090, 3), 'Ǚ', 'Ʒ')
					|| SmpSessionTable.KeysEqual<string, string>(bagType, MelmeTro.Formatters.toitalic.DecodeString(991498677, 'k', 1), 'ȏ', 'ɡ'))
				{
					SignedMessagePart loader = new SignedMessagePart(keyData, null);
					result = loader.GetHeader();
				}
				else
				{
					// An unrecognized bagType yields null, not an exception.
					result = null;
				}
			}
			catch (Exception)
			{
				// Any failure while parsing or converting becomes code 289.
				throw new AppException(289, ReturnValueCommand.DecodeTableEntry(1079429034, 1, 6, 9L));
			}
			// The as cast turns any result that is not a ValueReader into null.
			return result as ValueReader;
		}

		/// <summary>
		/// Writes one row per certificate entry, in list order. Each row holds the payload bytes
		/// transformed with a fixed key, the key name, source, description, and whether a key
		/// entry's LabelText equals the entry's ConnectionText.
		/// </summary>
		public override void AttachSession(CertificateBuilder writer)
		{
			for (int index = 0; index < Entries.CountItems(); index++)
			{
				SqlSettings entry = (SqlSettings)Entries.GetValueAt(index);
				DigestBuilder certificate = entry.ActiveSession;
				writer.AddRow(StringDecoder.DecryptWithKey(this.GetPayloadBytes(certificate), ResponseParser.DecodeStringFromTable(7, 851946229, '\u00AD')), ConnectionStringParser3.GetKeyName(certificate), this.GetSourceName(certificate), this.GetDescriptionText(certificate), this.HasSession(entry.ConnectionText));
			}
		}

		/// <summary>
		/// Matches an entry the same way as MakeSessionB, including the last-match-wins rule. It
		/// returns null when nothing matched, otherwise ResolveValue of the certificate cast to
		/// ComparableValue, which is null if the value has another type.
		/// </summary>
		public override ComparableValue MakeSessionC(string alias, byte[] thumbprint)
		{
			SqlSettings match = null;
			for (int index = 0; index < Entries.CountItems(); index++)
			{
				SqlSettings entry = (SqlSettings)Entries.GetValueAt(index);
				if (SmpSessionTable.KeysEqual<string, string>(alias, ResponseParser.DecodeStringFromTable(5, 851956685, '+'), 'ǩ', 'Ƈ'))
				{
					match = entry;
					break;
				}
				if (IndexEncoder.IndexOfSequence<string, string>(ConnectionStringParser3.GetKeyName(entry.ActiveSession), alias, 997, 1018) > -1)
				{
					match = entry;
				}
				if (StringDecoder.BytesEqualLength(thumbprint, this.GetPayloadBytes(entry.ActiveSession)))
				{
					match = entry;
				}
			}
			if (match == null)
			{
				return null;
			}
			return this.ResolveValue(match.ActiveSession) as ComparableValue;
		}
	}
}
