/*
 * Builds a ProfileSettings2 record either from the raw Body bytes or from one entry of Entries,
 * chosen by comparing fields of each entry's ActiveSession with the caller's names and payload.
 * Each small Get helper reads one field of DigestBuilder.Certificate (issuer, subject, serial
 * number, validity dates, public key info, extensions, signature algorithm or version) and turns
 * it into text or a value through KeyExporter and related helpers. BuildRecord uses most of these
 * helpers to fill the record. CurrentRow must be set before BuildRecord runs, and the call may
 * overwrite TableName and always overwrites Buffer.
 */
using System;

namespace DataAccess
{
	internal partial class ConnectionStringParser3 : DataChannelBase, IClientSession
	{
		protected internal virtual ProfileSettings2 BuildRecord(String sourceName, String description, String keyName, byte[] payload)
		{
			SqlSettings match = null;
			int index = 0;
			// A missing CurrentRow ends the call with AppException 272 before any entry is
			// examined, so the later GetVersion and GetLevel calls have a row to read.
			if (CurrentRow == null)
			{
				throw new AppException(272, TDS.Core.TDS_Token.DecodeCachedString(typeof(WorkItem), 3, 1094133017));
			}
			// With an empty Entries, match stays null and only the Body branch below can fill the
			// result.
			for (; index < Entries.CountItems(); index++)
			{
				SqlSettings entry = (SqlSettings)Entries.GetValueAt(index);
				// When both sourceName and description are non-empty, only the issuer name and
				// serial text are compared, and continue skips the key and payload checks; the
				// loop does not break, so the last matching entry wins.
				if (execmodel.ExistsExecutor.GetLength<string>(sourceName, 'Ύ', 'κ') > 0 && execmodel.ExistsExecutor.GetLength<string>(description, '͊', ';') > 0)
				{
					String entrySource = GetSourceName(entry.ActiveSession);
					String entryDescription = GetDescriptionText(entry.ActiveSession);
					// Both serial texts pass through the same ToUpperText call, so they are
					// compared in one normalised form.
					if (SmpSessionTable.KeysEqual<string, string>(entrySource, sourceName, 'Ώ', 'ϡ')
						&& SmpSessionTable.KeysEqual<string, string>(MelmeTro.core.InfoConsts.ToUpperText<string>(entryDescription, 196, 'ý'), MelmeTro.core.InfoConsts.ToUpperText<string>(description, 341, 'Ŭ'), 'ü', '\u0092'))
					{
						match = entry;
					}
					continue;
				}
				String entryKey = GetKeyName(entry.ActiveSession);
				// This compares keyName with a fixed string rather than with the entry, so when it
				// holds, the first entry is taken and the scan stops.
				if (SmpSessionTable.KeysEqual<string, string>(keyName, ResponseParser.DecodeStringFromTable(2, 851956682, 'v'), 'Ǖ', 'ƻ'))
				{
					match = entry;
					break;
				}
				// An exact case-insensitive match of the subject name, either directly or after
				// SplitFields on both sides, is final and stops the scan.
				if (StringDecoder.EqualsIgnoreCase(entryKey, keyName) || StringDecoder.EqualsIgnoreCase(ConfigTables.SplitFields(entryKey), ConfigTables.SplitFields(keyName)))
				{
					match = entry;
					break;
				}
				// A containment match is only tentative: it is kept only if nothing matched
				// earlier, and a later exact key match or payload match still replaces it.
				if (match == null
					&& (IndexEncoder.IndexOfSequence<string, string>(StringConverter2.Normalize<string>(entryKey, 'Ϝ', 'φ'), StringConverter2.Normalize<string>(keyName, 'ɡ', 'ɻ'), 596, 587) > -1
						|| IndexEncoder.IndexOfSequence<string, string>(StringConverter2.Normalize<string>(ConfigTables.SplitFields(entryKey), '\u034F', '͕'), ConfigTables.SplitFields(StringConverter2.Normalize<string>(keyName, 'g', '}')), 410, 389) > -1))
				{
					match = entry;
				}
				// Equal payload bytes replace any earlier match without stopping the scan, so the
				// last entry with equal bytes is kept unless a later exact key match breaks first.
				if (StringDecoder.BytesEqualLength(payload, GetPayloadBytes(entry.ActiveSession)))
				{
					match = entry;
				}
			}
			ProfileSettings2 result = new ProfileSettings2();
			// A non-empty Body takes priority: the record is built from Body alone and any match
			// found above is ignored.
			if (Body != null && Body.Length > 0)
			{
				result.SetPayload(Body);
				// Versions 1 to 4 each set a different fixed password string; any other version
				// leaves the password unset.
				if (CurrentRow.GetVersion() == 1)
				{
					result.SetPassword(MelmeTro.Formatters.toitalic.DecodeString(991517445, 'ñ', 1));
				}
				else if (CurrentRow.GetVersion() == 2)
				{
					result.SetPassword(MelmeTro.core.MIMEPart.DecodeString(null, 4, '§', 278923119));
				}
				else if (CurrentRow.GetVersion() == 3)
				{
					result.SetPassword(ReturnValueCommand.DecodeTableEntry(1079428898, 21, 7, 12L));
				}
				else if (CurrentRow.GetVersion() == 4)
				{
					result.SetPassword(ReturnValueCommand.DecodeTableEntry(1079321423, 25, 8, 1L));
				}
				byte[] keyData;
				// The check chooses how Body becomes key bytes: DecodeKeyBlob when the match
				// cursor over the decoded Body is exhausted, Unpack otherwise.
				if ((KeyExporter.DsaWriter.Match(StringDecoder.DecodeAll(Body)) as MatchCursor).IsExhausted())
				{
					keyData = KeyExporter.DecodeKeyBlob(Body);
				}
				else
				{
					keyData = KeyExporter.Unpack(Body);
				}
				// The three hashes use the same key bytes with different fixed labels, so charset,
				// owner name and file path differ only by label.
				result.SetCharset(KeyExporter.ComputeHash(ReturnValueCommand.DecodeTableEntry(1079458862, 27, 3, 5L), keyData));
				result.SetOwnerName(KeyExporter.ComputeHash(ReturnValueCommand.DecodeTableEntry(1079448482, 16, 1, 0L), keyData));
				result.SetFilePath(KeyExporter.ComputeHash(ResponseParser.DecodeStringAlternate(8, 333546381, 'ë'), keyData));
				if (CurrentRow != null)
				{
					result.SetRevision(CurrentRow.GetLevel());
				}
			}
			else if (match != null)
			{
				// TableName is overwritten with the matched subject name, which is then copied
				// into the record's database field.
				TableName = GetKeyName(match.ActiveSession);
				byte[] entryPayload = GetPayloadBytes(match.ActiveSession);
				result.SetPayload(entryPayload);
				// Label receives the NotBefore date text and RecordTag the NotAfter date text.
				result.SetLabel(GetTimestampText(match.ActiveSession));
				result.SetRecordTag(GetLabelText(match.ActiveSession));
				result.SetProfiles(GetNodeValue(match.ActiveSession));
				result.SetHost(GetSourceName(match.ActiveSession));
				result.SetToken(GetCommentText(match.ActiveSession));
				result.SetUser(match.ConnectionText);
				result.SetPassword(GetOwnerName(match.ActiveSession));
				result.SetRevision(GetFlagsValue(match.ActiveSession));
				result.SetSchema(GetDescriptionText(match.ActiveSession));
				result.SetLocale(GetCategoryName(match.ActiveSession));
				result.SetDatabase(TableName);
				result.SetServer(GetTitleText(match.ActiveSession));
				result.SetCharset(KeyExporter.ComputeHash(ReturnValueCommand.DecodeTableEntry(1079458853, 9, 8, 0L), entryPayload));
				result.SetOwnerName(KeyExporter.ComputeHash(ReturnValueCommand.DecodeTableEntry(1079448487, 7, 4, 6L), entryPayload));
				result.SetFilePath(KeyExporter.ComputeHash(ResponseParser.DecodeStringAlternate(5, 333546368, '¬'), entryPayload));
				result.SetEncoding(GetTagValue(match.ActiveSession));
				result.SetAlias(match.CommandText);
				result.SetEnabled(match.IsOpen);
			}
			// Buffer is replaced even when neither branch ran, taking whatever payload a fresh
			// ProfileSettings2 holds.
			Buffer = result.GetPayload();
			return result;
		}

		/// <summary>
		/// Always throws AppException 702, whatever name is passed.
		/// </summary>
		public virtual void CloseSessionName(String name)
		{
			throw new AppException(702, nsoftware.IPWorks.ECertMgr.DecodeString(13, 1, 675233235));
		}

		protected internal byte[] GetPayloadBytes(DigestBuilder item)
		{
			// BuildRecord compares and hashes the bytes returned here, not the result of
			// item.GetBytes directly.
			return StringDecoder.CloneBytes(item.GetBytes());
		}

		protected internal String GetTimestampText(DigestBuilder item)
		{
			DateTime date = KeyExporter.ParseDate(item.Certificate.Content.Validity.NotBefore.Length, item.Certificate.Content.Validity.NotBefore.Cookie);
			return DateValue.FormatDate(date, nsoftware.IPWorks.ECertMgr.DecodeString(0, 4, 675232929));
		}

		protected internal String GetLabelText(DigestBuilder item)
		{
			DateTime date = KeyExporter.ParseDate(item.Certificate.Content.Validity.NotAfter.Length, item.Certificate.Content.Validity.NotAfter.Cookie);
			return DateValue.FormatDate(date, nsoftware.IPWorks.ECertMgr.DecodeString(14, 5, 675232928));
		}

		protected internal ItemList GetNodeValue(DigestBuilder item)
		{
			// Without enabled extensions, an empty list is returned and the extension buffer is
			// never parsed.
			if (!item.Certificate.Content.Extensions.IsEnabled())
			{
				return new ItemList();
			}
			ValueBuilder builder = new ValueBuilder();
			builder.Parse(item.Certificate.Content.Extensions.Buffer);
			return KeyExporter.BuildResults(builder);
		}

		protected internal String GetSourceName(DigestBuilder item)
		{
			return KeyExporter.ToText(item.Certificate.Content.Issuer.Name);
		}

		protected internal String GetCommentText(DigestBuilder item)
		{
			return KeyExporter.BuildString(item.Certificate.Content.Issuer.Name, true);
		}

		protected internal static String GetAuthorName(DigestBuilder item)
		{
			return KeyExporter.ExtractText(item.Certificate.Content.PublicKeyInfo);
		}

		protected internal String GetOwnerName(DigestBuilder item)
		{
			return KeyExporter.ConvertToText(item.Certificate.Content.PublicKeyInfo);
		}

		protected internal int GetFlagsValue(DigestBuilder item)
		{
			return KeyExporter.GetDamage(item.Certificate.Content.PublicKeyInfo);
		}

		protected internal ComparableValue ResolveValue(DigestBuilder item)
		{
			return KeyExporter.BuildComparison(item.Certificate.Content.PublicKeyInfo);
		}

		protected internal String GetDescriptionText(DigestBuilder item)
		{
			byte[] serial = item.Certificate.Content.SerialNumber.Buffer;
			// BigNumber with sign 1 reads the serial bytes as a non-negative value before the
			// base-16 conversion.
			String text = MelmeTro.core.InfoConsts.ToUpperText<string>(new BigNumber(1, serial).ToRadixString(16), 77, 't');
			int length = execmodel.ExistsExecutor.GetLength<string>(text, 'Ź', 'ō');
			// The loop prepends the decoded string once per missing character up to two per serial
			// byte, counting iterations rather than re-measuring text; for a two-byte serial whose
			// hex text has three characters, it runs once.
			for (; length < serial.Length * 2; length++)
			{
				text = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(14, 1116023736, 8), text, 566, 544);
			}
			return text;
		}

		protected internal String GetCategoryName(DigestBuilder item)
		{
			return KeyExporter.NormalizeValue(item.Certificate.SignatureAlgorithm.Identifier.Title);
		}

		protected internal static String GetKeyName(DigestBuilder item)
		{
			return KeyExporter.ToText(item.Certificate.Content.Subject.Name);
		}

		protected internal static String GetTitleText(DigestBuilder item)
		{
			return KeyExporter.BuildString(item.Certificate.Content.Subject.Name, true);
		}

		protected internal String GetTagValue(DigestBuilder item)
		{
			// The cast throws InvalidCastException if Version.Inner is not a DataRowWriter.
			int version = ((DataRowWriter)item.Certificate.Content.Version.Inner).Value;
			// Versions 0, 1 and 2 each map to their own fixed string, and every other value maps
			// to a fourth.
			switch (version)
			{
				case 0:
					return ResponseParser.DecodeStringAlternate(5, 333513047, 'Ô');
				case 1:
					return StringResolver.DecodeString(15L, null, 994091204, 7);
				case 2:
					return TDS.Core.TDS_Token.DecodeCachedString(typeof(DeferredResult), 3, 1094133409);
				default:
					return MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u0087', 278934953);
			}
		}

		public virtual ValueReader MakeSessionA(String name, String value)
		{
			// With no current row there is no header to return, so the result is null.
			if (CurrentRow == null)
			{
				return null;
			}
			IBlockPayloadSource header = CurrentRow.GetHeader();
			// The as cast also yields null when the header is not a ValueReader.
			return header as ValueReader;
		}
	}
}
