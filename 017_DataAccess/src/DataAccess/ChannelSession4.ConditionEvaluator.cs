/*
 * Lists certificates, encodes their distinguished names as DER, checks certificate chains, and
 * writes hex dumps of byte arrays. The nested evaluator passes itself to each CertificateBuilder
 * as its event handler, so results come back through its Fire callbacks and are stored in the
 * shared resultSet. Authenticate and GetEntries read that state only after the builder call that
 * fills it has run. LogHexDump turns a byte array into hex rows with a printable-text column and
 * writes the whole dump in one WriteLine call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace DataAccess
{
	internal sealed partial class ChannelSession4
	{
		private sealed partial class ConditionEvaluator : nsoftware.core.ICertmgrEvents
		{
			/// <summary>
			/// Maps attribute short names to identifiers for ResolveIdentifier; it stays null until
			/// GetEntries runs its first search.
			/// </summary>
			private MelmeTro.core.j2cs.JavaHashtable settings;

			/// <summary>
			/// State shared by the public methods and the callbacks that the builders invoke.
			/// </summary>
			private prirolor.RealDbSingleResultSet.ResultState resultSet;

			/// <summary>
			/// Authenticate does not reset ResultCode, so if no chain callback fires, the value
			/// left by an earlier call is returned.
			/// </summary>
			public int Authenticate(Certificate certificate, string distinguishedName)
			{
				CertificateBuilder client = new CertificateBuilder(this, this, true);
				client.SetCaBundlePaths(distinguishedName);
				client.SetCertificate(certificate);
				client.ListChain();
				return resultSet.ResultCode;
			}

			public MelmeTro.core.j2cs.JavaVector GetEntries()
			{
				if (resultSet.Entries == null)
				{
					// This must run before ListCertificates, because FireCertList calls
					// EncodeName, which reads settings through ResolveIdentifier.
					PopulateSettings();
					CertificateBuilder client = new CertificateBuilder(this, this);
					resultSet.Entries = new MelmeTro.core.j2cs.JavaHashtable();
					// The search fills resultSet.Entries through the FireCertList callback, so the
					// table must exist before ListCertificates runs.
					client.UseInternalApi = true;
					client.SetStore(ByteConverter.LoadDefaultBytes(ResponseParser.Encode(8, 333518752, 'y')));
					client.SetStoreType(1);
					client.ListCertificates();
					client.Reset();
					client.SetStore(ByteConverter.LoadDefaultBytes(ResponseParser.Encode(3, 333518763, '\r')));
					client.SetStoreType(0);
				}
				// A new vector is built on every call from the cached table, so only the first
				// call, while Entries is null, runs the certificate search.
				MelmeTro.core.j2cs.JavaVector entries = new MelmeTro.core.j2cs.JavaVector();
				IEnumerator enumerator = (IEnumerator)NetworkHelper.GetKeyEnumerator(resultSet.Entries);
				while (enumerator.MoveNext())
				{
					MelmeTro.core.ValueResultSet.AddElement<object, ArrayList>(entries, NetworkHelper.GetValue(resultSet.Entries, enumerator.Current), 421, 404);
				}
				return entries;
			}

			public void FireCertChain(byte[] data, string distinguishedName, string matchedName, string description, int resultCode, int messageId)
			{
				// The chain result reaches Authenticate only through this callback, which sets
				// resultSet.ResultCode before it is read.
				resultSet.ResultCode = resultCode;
			}

			public void FireCertList(byte[] data, string distinguishedName, string attributeName, string attributeValue, bool isLast)
			{
				// Only the first certificate seen with a given distinguished name is encoded;
				// later duplicates are skipped.
				bool exists = ShellChannel.ContainsKeyOf<Hashtable, object>(resultSet.Entries, distinguishedName, 415, 397);
				if (!exists)
				{
					NetworkHelper.SetValue(resultSet.Entries, distinguishedName, EncodeName(distinguishedName));
				}
			}

			public void FireError(int errorCode, string description)
			{
			}

			public void FireKeyList(string url, int messageId, string description, int resultCode)
			{
			}

			public void FireStoreList(string message)
			{
			}

			/// <summary>
			/// The attribute names a distinguished name may use, each with its object identifier,
			/// as 015's CertificateChainValidator maps them.
			/// </summary>
			private void PopulateSettings()
			{
				settings = new MelmeTro.core.j2cs.JavaHashtable();
				NetworkHelper.SetValue(settings, "E", App.Messaging.CertificateChainValidator.EmailAddressOid);
				NetworkHelper.SetValue(settings, "DC", App.Messaging.CertificateChainValidator.DomainComponentOid);
				NetworkHelper.SetValue(settings, "CN", App.Messaging.CertificateChainValidator.CommonNameOid);
				NetworkHelper.SetValue(settings, "C", App.Messaging.CertificateChainValidator.CountryOid);
				NetworkHelper.SetValue(settings, "L", App.Messaging.CertificateChainValidator.LocalityOid);
				NetworkHelper.SetValue(settings, "S", App.Messaging.CertificateChainValidator.StateOid);
				NetworkHelper.SetValue(settings, "STREET", App.Messaging.CertificateChainValidator.StreetOid);
				NetworkHelper.SetValue(settings, "O", App.Messaging.CertificateChainValidator.OrganizationOid);
				NetworkHelper.SetValue(settings, "OU", App.Messaging.CertificateChainValidator.OrganizationalUnitOid);
				NetworkHelper.SetValue(settings, "T", App.Messaging.CertificateChainValidator.TitleOid);
				NetworkHelper.SetValue(settings, "PostalCode", App.Messaging.CertificateChainValidator.PostalCodeOid);
				NetworkHelper.SetValue(settings, "SERIALNUMBER", App.Messaging.CertificateChainValidator.SerialNumberOid);
				NetworkHelper.SetValue(settings, "UNSTRUCTUREDNAME", App.Messaging.CertificateChainValidator.UnstructuredNameOid);
				NetworkHelper.SetValue(settings, "UNSTRUCTUREDADDRESS", App.Messaging.CertificateChainValidator.UnstructuredAddressOid);
			}

			private byte[] EncodeName(string name)
			{
				ByteBuffer4 sequence = new ByteBuffer4();
				MelmeTro.core.j2cs.ByteBuffer attributeName = new MelmeTro.core.j2cs.ByteBuffer();
				MelmeTro.core.j2cs.ByteBuffer attributeValue = new MelmeTro.core.j2cs.ByteBuffer();
				// A small parser with three flags: readingName collects text before '=', inQuotes
				// keeps commas inside quoted values, and complete marks an attribute as ready to
				// emit. For "CN=Bob, O=Acme" the comma completes (CN, Bob), the space before O is
				// dropped while the name is read, and the last character completes (O, Acme).
				bool readingName = true;
				bool inQuotes = false;
				bool complete = false;
				for (int index = 0; index < execmodel.ExistsExecutor.GetLength<string>(name, 'č', 'Ĺ'); index++)
				{
					char current = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(name, index, 'ȕ', 635);
					if (readingName)
					{
						if (current == '=')
						{
							// The '=' is consumed here, so spaces just after it become part of the
							// value; only spaces in the name are dropped.
							readingName = false;
						}
						else if (current != ' ')
						{
							attributeName.Append(current);
						}
						// This skips the end-of-string check, so trailing text with no '=' adds no
						// attribute.
						continue;
					}
					if (inQuotes)
					{
						if (current != '"')
						{
							attributeValue.Append(current);
							// An unterminated quote running to the end also skips the end check,
							// so that value is not emitted.
							continue;
						}
						// The closing quote is dropped but still reaches the end check, so O="A,
						// B" at the end of the string yields the value A, B.
						inQuotes = false;
					}
					else if (current == '"')
					{
						inQuotes = true;
					}
					else if (current != ',')
					{
						attributeValue.Append(current);
					}
					else
					{
						readingName = true;
						complete = true;
					}
					if (index == execmodel.ExistsExecutor.GetLength<string>(name, 'ɖ', 'ɢ') - 1)
					{
						complete = true;
					}
					if (complete)
					{
						ByteBuffer4 pair = EncodeAttribute(ValueConverter.GetValueOr<object>(attributeName, 200, 'ÿ'), ValueConverter.GetValueOr<object>(attributeValue, 94, 'i'));
						// Each attribute gets its own SET, which becomes one element of the outer
						// sequence.
						sequence.Append(WrapInSet(pair));
						// Both buffers are cleared so the next attribute starts empty. readingName
						// was already set back to true at the comma.
						attributeValue.SetLength(0);
						attributeName.SetLength(0);
						complete = false;
					}
				}
				// Tag 48 is the DER SEQUENCE tag. It is set after all the SETs are appended.
				sequence.SetTag(48);
				return (byte[])(object)sequence.ToArray();
			}

			private ByteBuffer4 WrapInSet(ByteBuffer4 attribute)
			{
				ByteBuffer4 set = new ByteBuffer4();
				// Tag 49 is the DER SET tag.
				set.SetTag(49);
				set.Append(attribute);
				return set;
			}

			private ByteBuffer4 EncodeAttribute(string name, string value)
			{
				ByteBuffer4 pair = new ByteBuffer4();
				string identifier = ResolveIdentifier(name);
				// Writes the identifier with tag 6, the DER OBJECT IDENTIFIER tag. The value
				// follows with a string tag chosen from that identifier.
				pair.WriteIdentifier(identifier, 6);
				pair.WriteTagged(ByteConverter.EncodeAsciiBytes(value), GetStringTag(identifier));
				pair.StartSequence();
				return pair;
			}

			private string ResolveIdentifier(string name)
			{
				string identifier = (string)NetworkHelper.GetValue(settings, name);
				// Names missing from settings are used unchanged as the identifier.
				return (identifier == null) ? name : identifier;
			}

			private int GetStringTag(string identifier)
			{
				int result;
				// Three identifiers get tag 19 (PrintableString) and four get tag 22 (IA5String).
				// All others fall back to 12 (UTF8String).
				if (SmpSessionTable.KeysEqual<string, string>(identifier, StringResolver.CreateValue(9L, null, 994137643, 6), 'ǈ', 'Ʀ') || SmpSessionTable.KeysEqual<string, string>(identifier, MelmeTro.Formatters.toitalic.DecodeText(991516515, 'Ø', 5), 'ë', '\u0085') || SmpSessionTable.KeysEqual<string, string>(identifier, nsoftware.IPWorks.ECertMgr.DecodeText(5, 2, 675233382), 'ǩ', 'Ƈ'))
				{
					result = 19;
				}
				else if (SmpSessionTable.KeysEqual<string, string>(identifier, MelmeTro.core.MIMEPart.DecodeText(null, 2, '\'', 278923071), '×', '¹') || SmpSessionTable.KeysEqual<string, string>(identifier, ReturnValueCommand.CreateSized(1079439419, 23, 0, 13L), 'φ', 'Ψ') || SmpSessionTable.KeysEqual<string, string>(identifier, ResponseParser.GetString2(8, 851920389, 'Ñ'), 'υ', 'Ϋ') || identifier.Equals(nsoftware.IPWorks.ECertMgr.DecodeText(5, 8, 675233603)))
				{
					result = 22;
				}
				else
				{
					result = 12;
				}
				return result;
			}
		}

		internal void LogHexDump(string label, byte[] data)
		{
			// Nothing is formatted unless IsPending is true, so the dump costs nothing otherwise.
			if (!IsPending)
			{
				return;
			}
			object[] parts = new object[5]
			{
				StringResolver.CreateValue(1L, null, 994161685, 3),
				label,
				ResponseParser.GetString2(4, 851932821, 'p'),
				data.Length,
				MelmeTro.core.MIMEPart.DecodeText(null, 0, '½', 278936994)
			};
			string text = (string)ArrayJoiner.JoinValues(parts, 'Ο', 'ϵ');
			string hexDigits = (string)ResponseParser.Encode(6, 333551969, 'Ý');
			string printable = (string)ResponseParser.Encode(4, 333513046, 'Ò');
			for (int i = 0; i < data.Length; i++)
			{
				// Each byte adds two hex digits, taken from hexDigits by its high and low nibble,
				// plus a separator. For 0x4A these are hexDigits[4] and hexDigits[10].
				text = (string)ArrayJoiner.JoinValues(new object[4]
				{
					text,
					EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(hexDigits, (data[i] & 0xFF) >> 4, '\u0086', 232),
					EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(hexDigits, data[i] & 0xF, 'Ƽ', 466),
					ReturnValueCommand.CreateSized(1079453775, 29, 8, 4L)
				}, '¦', 'Ì');
				// Bytes 32 to 126 are shown as their ASCII character and all others as '.'.
				if (data[i] >= 32 && data[i] <= 126)
				{
					printable = (string)MelmeTro.core.SQLBrokerSettingsBuilder.Append<object, object>(printable, (char)data[i], '̔', 838);
				}
				else
				{
					printable = (string)MelmeTro.core.SQLBrokerSettingsBuilder.Append<object, object>(printable, '.', 'Ċ', 344);
				}
				// After every 16th byte the printable column closes the row and is reset.
				if ((i + 1) % 16 == 0)
				{
					text = (string)EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(text, ResponseParser.GetString2(1, 851932846, '?'), printable, DaemonDataSourceFactory.ResolveName('¾', 2, 1485138188, typeof(DesEncryptor2)), 'ǀ', 'ǜ');
					printable = (string)ResponseParser.Encode(8, 333513050, 'ö');
				}
			}
			if (execmodel.ExistsExecutor.GetLength<string>(printable, 'Ġ', 'Ĕ') > 0)
			{
				// Pads a short final row so its printable column lines up. If printable holds five
				// characters, 11 filler pieces are added.
				int padding = 16 - printable.Length;
				for (int j = 0; j < padding; j++)
				{
					text = (string)QueryPreparationStatement.ConcatenateValues<string, string>(text, MelmeTro.core.MIMEPart.DecodeText(null, 0, 'q', 278928986), 434, 420);
				}
				text = text + ResponseParser.GetString2(2, 851932845, '.') + printable;
			}
			this.WriteLine(text);
		}

		static ChannelSession4()
		{
			// Runs once, before any instance or static member of ChannelSession4 is used.
			QueryNormalizer2.RegisterResourceResolver();
			sequenceNumber = 1073741824L;
		}
	}
}
