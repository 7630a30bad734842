/*
 * Builds key values from a MessageCodec2. The kind of value is chosen by the runtime type of its
 * Fallback (RelayStage, ShortMessage or ByteBlock) and by the Title of Prefix.Identifier, which is
 * compared with decoded strings through SmpSessionTable.KeysEqual. GetDamage, ConvertToText,
 * BuildComparison and ExtractText each read the codec on their own and share no state, so they can
 * be called in any order. BuildEntries and ResolveName walk a SectionWriter's children as
 * PairBuilder items and act only on items whose key matches a decoded name.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.ServiceProcess;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Windows.Forms;
using System.IO.Compression;
using System.Management;
using System.Data.SqlTypes;
using System.Data;
using System.Configuration.Install;
using System.Data.Common;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace DataAccess
{
	internal sealed partial class KeyExporter
	{
		/// <summary>
		/// Returns the padded length of the buffer in Fallback. For a RelayStage only the First
		/// buffer counts, and any other type, null included, gives 0.
		/// </summary>
		public static int GetDamage(MessageCodec2 a)
		{
			object obj = a.Fallback;
			return (obj is RelayStage) ? ComputePaddedLength(((RelayStage)obj).First.Buffer) : ((obj is ShortMessage) ? ComputePaddedLength(((ShortMessage)obj).Buffer) : ((obj is ByteBlock) ? ComputePaddedLength(((ByteBlock)obj).Buffer) : 0));
		}

		/// <summary>
		/// Maps the identifier Title to one of several decoded labels. The checks run in order and
		/// the first match wins. The final string is the default when nothing matches or Title is
		/// not a string, because the as cast then gives null.
		/// </summary>
		public static string ConvertToText(MessageCodec2 a)
		{
			string text = a.Prefix.Identifier.Title as string;
			if (SmpSessionTable.KeysEqual<string, string>(text, ResponseParser.DecodeStringFromTable(1, 851920400, 'i'), '\u008F', 'á'))
			{
				return MelmeTro.Formatters.toitalic.DecodeString(991517442, '@', 6);
			}
			if (SmpSessionTable.KeysEqual<string, string>(text, MelmeTro.core.MIMEPart.DecodeString(null, 7, 'ª', 278923190), '͡', '̏'))
			{
				return MelmeTro.core.MIMEPart.DecodeString(null, 1, '\u0089', 278923114);
			}
			if (SmpSessionTable.KeysEqual<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079439699, 10, 0, 9L), 'ƣ', 'Ǎ'))
			{
				return ReturnValueCommand.DecodeTableEntry(1079428898, 27, 7, 7L);
			}
			// Two different identifier values lead to the same label.
			if (SmpSessionTable.KeysEqual<string, string>(text, MelmeTro.core.ConnectionOption.DecodeString(5, 1116069092, 5), '\u0006', 'h') || SmpSessionTable.KeysEqual<string, string>(text, MelmeTro.Formatters.toitalic.DecodeString(991498673, 'Ì', 5), 'a', '\u000F'))
			{
				return ReturnValueCommand.DecodeTableEntry(1079321409, 11, 6, 6L);
			}
			return ResponseParser.DecodeStringAlternate(4, 333513046, '\u0010');
		}

		/// <summary>
		/// Turns Fallback into a ComparableValue. Each branch replaces any failure with
		/// AppException 280 and its own message, so the caught exception is not passed on.
		/// </summary>
		public static ComparableValue BuildComparison(MessageCodec2 a)
		{
			IBlockPayloadSource source = null;
			object value = a.Fallback;
			if (value is RelayStage)
			{
				try
				{
					RelayStage stage = (RelayStage)value;
					ExpressionNode node = ExpressionNode.Parse(nsoftware.IPWorks.ECertMgr.DecodeString(7, 0, 675227297));
					// Both buffers are read as non-negative big numbers (sign 1) and given to the
					// parsed expression node as one pair.
					BigNumber first = new BigNumber(1, stage.First.Buffer);
					BigNumber second = new BigNumber(1, stage.Second.Buffer);
					source = node.ConvertToPair(new PairNode(first, second));
				}
				catch (Exception)
				{
					throw new AppException(280, DaemonDataSourceFactory.ResolveName('É', 6, 1485174930, typeof(MelmeTro.Formatters.SingleValueFormatter)));
				}
			}
			else if (value is ShortMessage)
			{
				try
				{
					// The four numbers come from the message buffer and from the Header, Body and
					// Footer parsed out of Prefix.Parameters, and they go into CommandContext in
					// that order.
					ReadCommandStage stage = new ReadCommandStage();
					stage.Parse(a.Prefix.Parameters.GetBytes());
					BigNumber y = new BigNumber(1, ((ShortMessage)value).Buffer);
					BigNumber p = new BigNumber(1, stage.Header.Buffer);
					BigNumber q = new BigNumber(1, stage.Body.Buffer);
					BigNumber g = new BigNumber(1, stage.Footer.Buffer);
					CommandContext context = new CommandContext(y, p, q, g);
					ExpressionNode node = ExpressionNode.Parse(ReturnValueCommand.DecodeTableEntry(1079441765, 17, 5, 6L));
					source = node.ConvertToPair(context);
				}
				catch (Exception)
				{
					throw new AppException(280, DaemonDataSourceFactory.ResolveName('\u0010', 0, 1485174932, typeof(SessionCommandHandler)));
				}
			}
			else if (value is ByteBlock)
			{
				try
				{
					// Starts from a decoded default name. It is replaced by the Title of the
					// parameters when they are Active, or else by one of two NCryptKeyStore names
					// chosen by the identifier. If neither applies, the default stays.
					string name = ResponseParser.DecodeStringAlternate(5, 333513047, 'Ê');
					MessageBase parameters = a.Prefix.Parameters;
					if (parameters.Active)
					{
						// Active parameters are cast to TextBlock. A failed cast ends up as the
						// AppException below.
						name = ((TextBlock)parameters).Title;
					}
					else
					{
						string algorithm = a.Prefix.Identifier.Title as string;
						if (SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.core.ConnectionOption.DecodeString(5, 1116069092, 5), 'ɳ', 'ȝ'))
						{
							name = NCryptKeyStore.AlgorithmNameThree;
						}
						else if (SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.Formatters.toitalic.DecodeString(991498676, ';', 0), '\\', '2'))
						{
							name = NCryptKeyStore.AlgorithmNameFour;
						}
					}
					int id = NCryptKeyStore.AlgorithmNameToId(name);
					// Ids 3 and 4 keep the raw buffer with a ModeSelector. Every other id parses
					// the buffer into a key pair and stores both halves with a record built for
					// that id.
					if (id == 3 || id == 4)
					{
						source = new BinaryPayload(((ByteBlock)value).Buffer, new ModeSelector(id));
					}
					else
					{
						ReaderState state = DbSessionWrapper.CreateRecord(id);
						KeyPair pair = DbSessionWrapper.ParseKeyPair(((ByteBlock)value).Buffer, name);
						source = new ConnectionRecord(pair.GetFirst(), pair.GetSecond(), state, name);
					}
				}
				catch (Exception)
				{
					throw new AppException(280, DaemonDataSourceFactory.ResolveName('\u0002', 7, 1485174931, typeof(EmptyResultStatement)));
				}
			}
			else
			{
				// Any other Fallback type, null included, is rejected with the same error code.
				throw new AppException(280, MelmeTro.Formatters.toitalic.DecodeString(991521305, 'k', 1));
			}
			// This cast is outside the try blocks, so a result that is not a ComparableValue fails
			// with InvalidCastException rather than AppException.
			return (ComparableValue)source;
		}

		/// <summary>
		/// Decrypts the codec bytes with a key chosen by the identifier Title, then decodes them to
		/// text. When no identifier matches, the bytes are decoded without decryption.
		/// </summary>
		public static string ExtractText(MessageCodec2 a)
		{
			object obj = a.GetBytes();
			string text = a.Prefix.Identifier.Title as string;
			if (SmpSessionTable.KeysEqual<string, string>(text, ResponseParser.DecodeStringFromTable(6, 851920407, '='), '́', 'ͯ'))
			{
				obj = StringDecoder.DecryptWithKey(obj as byte[], ResponseParser.DecodeStringFromTable(7, 851931974, 'J'));
			}
			else if (SmpSessionTable.KeysEqual<string, string>(text, MelmeTro.core.MIMEPart.DecodeString(null, 7, '\u009A', 278923190), 'ǅ', 'ƫ') || SmpSessionTable.KeysEqual<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079439707, 19, 8, 5L), '͐', '̾'))
			{
				obj = StringDecoder.DecryptWithKey(obj as byte[], ReturnValueCommand.DecodeTableEntry(1079428945, 0, 4, 14L));
			}
			else if (SmpSessionTable.KeysEqual<string, string>(text, MelmeTro.core.ConnectionOption.DecodeString(12, 1116069095, 6), 'Ϛ', 'δ') || SmpSessionTable.KeysEqual<string, string>(text, MelmeTro.Formatters.toitalic.DecodeString(991498677, 'à', 1), '̾', '͐'))
			{
				obj = StringDecoder.DecryptWithKey(obj as byte[], ResponseParser.DecodeStringAlternate(6, 333558137, 'ò'));
			}
			return StringDecoder.DecodeDefault(obj as byte[]);
		}

		/// <summary>
		/// For each matching child, reads the first value's buffer as a ByteBuffer4. Each entry
		/// becomes a row holding the text at index 0 and the content of child 1, with Critical set
		/// to false.
		/// </summary>
		public static ValueBuilder BuildEntries(SectionWriter a)
		{
			ValueBuilder rows = new ValueBuilder();
			for (int i = 0; i < a.GetCount(); i++)
			{
				PairBuilder item = (PairBuilder)a.GetChild(i);
				if (SmpSessionTable.KeysEqual<string, string>(item.Keys.Title as string, nsoftware.IPWorks.ECertMgr.DecodeString(14, 4, 675223763), 'Ƅ', 'Ǫ'))
				{
					ByteBuffer4 buffer = new ByteBuffer4(item.Values.GetChild(0).Buffer);
					// The loop has no upper bound. It stops at the first exception from GetChild,
					// of whatever kind, and keeps the rows already added.
					for (int j = 0; ; j++)
					{
						ByteBuffer4 entry;
						try
						{
							entry = buffer.GetChild(j);
						}
						catch (Exception)
						{
							break;
						}
						DataRow2 row = new DataRow2();
						row.Identifier.Title = entry.GetText(0);
						row.Value.Buffer = entry.GetChild(1).Content;
						row.Critical.Active = false;
						rows.AddChild(row);
					}
				}
			}
			return rows;
		}

		public static string ResolveName(string a, SectionWriter b)
		{
			// Every matching child appends to this decoded starting text, so several matches build
			// up in child order.
			string text = ResponseParser.DecodeStringAlternate(5, 333513047, 'À');
			for (int i = 0; i < b.GetCount(); i++)
			{
				PairBuilder item = (PairBuilder)b.GetChild(i);
				string key = item.Keys.Title as string;
				if (SmpSessionTable.KeysEqual<string, string>(key, nsoftware.IPWorks.ECertMgr.DecodeString(13, 8, 675223775), 'H', '&'))
				{
					// Appends the argument, the matched key and a decoded separator.
					text = EvdeFen.Functions.MINUTE.ConcatenateValues<string, string, string, string>(text, a, key, MelmeTro.Formatters.toitalic.DecodeString(991498613, '¿', 7), '£', '¿');
					// Then appends the formatted first value buffer, labelled with the argument
					// joined to a decoded suffix.
					text = QueryPreparationStatement.ConcatenateValues<string, string>(text, FormatBytes(item.Values.GetChild(0).Buffer, QueryPreparationStatement.ConcatenateValues<string, string>(a, ResponseParser.DecodeStringFromTable(2, 851932845, 'Ä'), 17, 7), ResponseParser.DecodeStringFromTable(4, 851956690, '\u008E'), false, 16, DaemonDataSourceFactory.ResolveName('z', 3, 1485138571, typeof(MemoryWrapper))), 119, 97);
				}
			}
			return text;
		}
	}
}
