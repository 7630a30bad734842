/*
 * Removes escape sequences from byte arrays and returns only the bytes outside them. Escape scans
 * for the ESC byte (27), copies the plain segment before it, then feeds each later byte to
 * ProcessSequenceByte until that method reports the sequence's final byte. The sequence state
 * lives in fields rather than locals, so a sequence cut off at the end of one call carries on into
 * the next call on the same instance. SetInSequence must run on every entry to and exit from a
 * sequence so the quote flag starts false each time.
 */
namespace DataAccess
{
	using System;

	internal sealed class Escaper
	{
		/// <summary>
		/// True between an ESC byte and the byte that ends its sequence; kept across Escape calls.
		/// </summary>
		private bool inSequence;

		/// <summary>
		/// Index in the current input where the next plain segment starts; only meaningful within
		/// one Escape call.
		/// </summary>
		private int segmentStart;

		/// <summary>
		/// Toggled by double-quote bytes inside a sequence; while set, no byte can end the
		/// sequence.
		/// </summary>
		private bool inQuotes;

		/// <summary>
		/// Collects the bytes after ESC (the ESC itself is never written) so the ending checks can
		/// compare the whole sequence.
		/// </summary>
		private MelmeTro.core.j2cs.JavaCollectionEnumeration.ByteSink sequence;

		/// <summary>
		/// Runs once, before the type is first used.
		/// </summary>
		static Escaper()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public Escaper()
		{
			sequence = new MelmeTro.core.j2cs.JavaCollectionEnumeration.ByteSink();
			sequence.Buffer = new ByteBuffer7();
			inSequence = false;
			segmentStart = 0;
			inQuotes = false;
		}

		/// <summary>
		/// Example: input 65,66,27,91,50,74,67. Index 2 is ESC, so bytes 0..2 are copied and a
		/// sequence starts. Bytes 91 and 50 hit the default case and continue it. Byte 74 ends it,
		/// so segmentStart becomes 6. After the loop, byte 6 is copied, giving 65,66,67.
		/// </summary>
		public byte[] Escape(byte[] a)
		{
			ByteBuffer7 output = new ByteBuffer7();
			// Reset per call. A sequence left open by the previous call then ends with
			// segmentStart pointing just past its final byte in this input.
			segmentStart = 0;
			for (int index = 0; index < a.Length; index++)
			{
				if (inSequence)
				{
					// The byte is buffered before the check, so the buffer is never empty when
					// ProcessSequenceByte and IsControlSequence read it.
					sequence.Buffer.WriteByte(a[index]);
					if (ProcessSequenceByte(a[index]))
					{
						segmentStart = index + 1;
						SetInSequence(false);
					}
				}
				else if (a[index] == 27)
				{
					// Copies the plain bytes from segmentStart up to, but not including, the ESC.
					output.InsertBytes(a, segmentStart, index);
					SetInSequence(true);
				}
			}
			// If the input ends inside a sequence, the tail is withheld, because those bytes
			// belong to the unfinished sequence.
			if (!inSequence)
			{
				output.InsertBytes(a, segmentStart, a.Length);
			}
			return output.ToArray();
		}

		/// <summary>
		/// Returns true only when the byte is one of the listed case values and no quote is open.
		/// Any other byte, including a closing quote, continues the sequence. Within a listed case,
		/// the comparisons only choose the text handed to Trace. The result is true whichever
		/// branch matches, or if none does.
		/// </summary>
		private bool ProcessSequenceByte(byte a)
		{
			// The toggle happens before the check. An opening quote therefore already counts as
			// quoted, and a closing quote falls through to the default case.
			if (a == 34)
			{
				inQuotes = !inQuotes;
			}
			if (inQuotes)
			{
				return false;
			}
			string description = ResponseParser.DecodeStringAlternate(7, 333513045, '\u001E');
			// Case 112 has no branches, so it ends the sequence with the initial description.
			switch (a)
			{
			case 99:
				if (SequenceEquals(MelmeTro.Formatters.toitalic.Ⴃ(991548745, '²', 7)))
				{
					description = MelmeTro.core.ConnectionOption.DecodeString(8, 1115951036, 8);
				}
				else if (IsControlSequence())
				{
					description = nsoftware.IPWorks.ECertMgr.Ⴍ(13, 7, 675196639);
				}
				break;
			case 110:
				if (SequenceEquals(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.MetaDataHandler), 6, 1094152674)))
				{
					description = TDS.Core.TDS_Token.DecodeCachedString(typeof(TelnetOption), 6, 1094152600);
				}
				else if (SequenceEquals(ReturnValueCommand.DecodeTableEntry(1079316780, a, 5, 7L)))
				{
					description = ReturnValueCommand.DecodeTableEntry(1079316776, 22, 7, 7L);
				}
				break;
			case 82:
				if (IsControlSequence())
				{
					description = DaemonDataSourceFactory.ResolveName('q', 8, 1485147120, typeof(ProgressRelay));
				}
				break;
			case 104:
				if (SequenceEquals(ResponseParser.DecodeStringFromTable(8, 851917901, '%')))
				{
					description = ResponseParser.DecodeStringFromTable(6, 851917893, 'í');
				}
				else if (SequenceEquals(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 8, 675196669)))
				{
					description = nsoftware.IPWorks.ECertMgr.Ⴍ(15, 1, 675196670);
				}
				break;
			case 108:
				if (SequenceEquals(MelmeTro.Formatters.toitalic.Ⴃ(991481732, '\u008B', 0)))
				{
					description = MelmeTro.Formatters.toitalic.Ⴃ(991481752, 'Ú', 2);
				}
				break;
			case 40:
				if (SequenceEquals(ReturnValueCommand.DecodeTableEntry(1079457837, a, 0, 15L)))
				{
					description = MelmeTro.core.ConnectionOption.DecodeString(1, 1115951011, 4);
				}
				break;
			case 41:
				if (SequenceEquals(MelmeTro.core.ConnectionOption.DecodeString(11, 1116023032, 2)))
				{
					description = nsoftware.IPWorks.ECertMgr.Ⴍ(5, 4, 675195155);
				}
				break;
			case 72:
				if (SequenceEquals(StringResolver.DecodeString(2L, null, 994137552, 4)))
				{
					description = TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock16), 4, 1094152580);
				}
				else if (IsControlSequence())
				{
					description = ReturnValueCommand.DecodeTableEntry(1079316802, 28, 0, 8L);
				}
				break;
			case 65:
				if (IsControlSequence())
				{
					description = nsoftware.IPWorks.ECertMgr.Ⴍ(9, 2, 675195163);
				}
				break;
			case 66:
				if (IsControlSequence())
				{
					description = DaemonDataSourceFactory.ResolveName('\u0085', 8, 1485147113, typeof(DatabaseInfoHolder));
				}
				break;
			case 67:
				if (IsControlSequence())
				{
					description = ResponseParser.DecodeStringAlternate(0, 333567829, 'à');
				}
				break;
			case 68:
				if (SequenceEquals(ResponseParser.DecodeStringAlternate(3, 333518495, 'Ñ')))
				{
					description = MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'Û', 279021171);
				}
				else if (IsControlSequence())
				{
					description = DaemonDataSourceFactory.ResolveName('v', 1, 1485147094, typeof(execmodel.StatementExecutor));
				}
				break;
			case 102:
				if (IsControlSequence())
				{
					description = ResponseParser.DecodeStringAlternate(8, 333567810, '\u0090');
				}
				break;
			case 115:
				if (SequenceEquals(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '«', 279021120)))
				{
					description = MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u0008', 279021140);
				}
				break;
			case 117:
				if (SequenceEquals(MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u0098', 279021121)))
				{
					description = ReturnValueCommand.DecodeTableEntry(1079316853, a, 5, 9L);
				}
				else if (SequenceEquals(ResponseParser.DecodeStringFromTable(4, 851917935, 'è')))
				{
					description = ResponseParser.DecodeStringFromTable(3, 851917922, '\u0017');
				}
				break;
			case 55:
				if (SequenceEquals(StringResolver.DecodeString(6L, null, 994108494, 7)))
				{
					description = StringResolver.DecodeString(15L, null, 994102348, 7);
				}
				break;
			case 56:
				if (SequenceEquals(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 8, 675241186)))
				{
					description = StringResolver.DecodeString(7L, null, 994102387, 2);
				}
				break;
			case 114:
				if (SequenceEquals(StringResolver.DecodeString(13L, null, 994102430, 4)))
				{
					description = StringResolver.DecodeString(5L, null, 994102431, 8);
				}
				else if (IsControlSequence())
				{
					description = StringResolver.DecodeString(6L, null, 994102421, 2);
				}
				break;
			case 77:
				if (SequenceEquals(MelmeTro.core.ConnectionOption.DecodeString(1, 1115951019, 2)))
				{
					description = MelmeTro.core.ConnectionOption.DecodeString(4, 1115951061, 0);
				}
				break;
			case 103:
				if (SequenceEquals(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 4, 675195145)))
				{
					description = nsoftware.IPWorks.ECertMgr.Ⴍ(14, 2, 675195188);
				}
				else if (SequenceEquals(MelmeTro.Formatters.toitalic.Ⴃ(991481775, '5', 1)))
				{
					description = MelmeTro.Formatters.toitalic.Ⴃ(991481772, '(', 8);
				}
				break;
			case 75:
				if (SequenceEquals(MelmeTro.core.ConnectionOption.DecodeString(6, 1115951066, 3)))
				{
					description = MelmeTro.core.ConnectionOption.DecodeString(13, 1115951045, 7);
				}
				else if (SequenceEquals(ResponseParser.DecodeStringFromTable(5, 851917827, 'ù')))
				{
					description = ResponseParser.DecodeStringFromTable(6, 851917850, 'ò');
				}
				else if (SequenceEquals(StringResolver.DecodeString(9L, null, 994102400, 7)))
				{
					description = StringResolver.DecodeString(6L, null, 994102461, 0);
				}
				break;
			case 74:
				if (SequenceEquals(DaemonDataSourceFactory.ResolveName('Q', 7, 1485147078, typeof(MelmeTro.core.SchemaRestrictions))))
				{
					description = DaemonDataSourceFactory.ResolveName('ì', 6, 1485146680, typeof(DateTimeHolder));
				}
				else if (SequenceEquals(ReturnValueCommand.DecodeTableEntry(1079316840, a, 8, 7L)))
				{
					description = ReturnValueCommand.DecodeTableEntry(1079316836, 30, 2, 10L);
				}
				else if (SequenceEquals(ResponseParser.DecodeStringAlternate(2, 333567756, '\u0014')))
				{
					description = ResponseParser.DecodeStringAlternate(2, 333567794, 'E');
				}
				break;
			case 105:
				if (SequenceEquals(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '5', 279021224)))
				{
					description = MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u000E', 279021216);
				}
				else if (SequenceEquals(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.JsonStreamCore), 7, 1094152633)))
				{
					description = TDS.Core.TDS_Token.DecodeCachedString(typeof(LayeredDataModel), 8, 1094152632);
				}
				else if (SequenceEquals(MelmeTro.core.ConnectionOption.DecodeString(3, 1115951096, 6)))
				{
					description = MelmeTro.core.ConnectionOption.DecodeString(9, 1115951088, 8);
				}
				else if (SequenceEquals(ResponseParser.DecodeStringFromTable(3, 851917865, '\u009C')))
				{
					description = ResponseParser.DecodeStringFromTable(5, 851917861, '\u0008');
				}
				break;
			case 112:
				break;
			case 109:
				if (IsControlSequence())
				{
					description = TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.WhereCost), 5, 1094152614);
				}
				break;
			default:
				return false;
			}
			// When the selected description yields zero here, a replacement is built from the
			// buffered sequence text.
			if (execmodel.ExistsExecutor.ParseOrLength<string>(description, 'ʣ', 'ʗ') == 0)
			{
				description = (string)ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(2, 851917872, 'L'), sequence.Buffer.GetAllText(), StringResolver.DecodeString(15L, null, 994161533, 5), 'Ü', 182);
			}
			Trace(description);
			return true;
		}

		/// <summary>
		/// True when the buffered sequence starts with byte 91 and its remaining bytes, decoded and
		/// split, give at least one part.
		/// </summary>
		private bool IsControlSequence()
		{
			byte[] data = sequence.Buffer.ToArray();
			// Indexing is safe because Escape writes the current byte to the buffer before any
			// check runs.
			if (data[0] != 91)
			{
				return false;
			}
			string parameters = StringDecoder.DecodePlatform(data, 1, data.Length - 1);
			string[] parts = StringDecoder.SplitStringSimple(parameters, ReturnValueCommand.DecodeTableEntry(1079453879, 7, 6, 11L));
			return parts.Length > 0;
		}

		private void Trace(string a)
		{
		}

		private bool SequenceEquals(string a)
		{
			// Compares the buffer position with a value derived from the candidate string, and
			// rejects on mismatch before encoding and comparing bytes.
			if (sequence.Buffer.GetPosition() != execmodel.ExistsExecutor.ParseOrLength<string>(a, 'ƒ', 'Ʀ'))
			{
				return false;
			}
			byte[] expected = StringDecoder.EncodeDefault(a);
			// Byte-wise comparison of the whole buffer with the encoded candidate.
			return StringDecoder.BytesEqualLength(sequence.Buffer.ToArray(), expected);
		}

		private void SetInSequence(bool a)
		{
			// The buffer is trimmed on both entering and leaving a sequence.
			sequence.Buffer.Trim();
			inSequence = a;
			// Clears the quote flag so an unclosed quote cannot block the ending of the next
			// sequence.
			inQuotes = false;
		}
	}
}
