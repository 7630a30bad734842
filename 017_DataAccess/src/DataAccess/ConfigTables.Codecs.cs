/*
 * Converts config records between delimited text, parsed byte blocks and codec objects.
 * ParseRecord splits text into key:value entries and builds a ReaderCodec of tagged ItemHandler
 * items. DecodeText parses a block and rebuilds text, putting a prefix chosen by each item's
 * IsVisible value before its Level. The other methods take a BufferDecoder and branch on the
 * runtime type of its ActiveTransform or on its PrimaryCodec identifier text, to give a padded
 * size, a name, a key blob or a hex string. All methods are static and share no state.
 */
using System;

namespace DataAccess {
	internal sealed partial class ConfigTables
    {
		public static ReaderCodec ParseRecord(string text) {
			ReaderCodec result = new ReaderCodec();
			string[] parts = ByteConverter.SplitTextSimple(text, nsoftware.IPWorks.ECertMgr.DecodeString(2, 5, 675265679));
			for (int index = 0; index < parts.Length; index++) {
				string entry = parts[index];
				int separator = Sha256Variant.IndexOfChar<string>(entry, ':', 9, 127);
				// An entry is rejected when the separator position is at or below zero or at or
				// past the entry length. Each accepted entry therefore has a non-empty key and a
				// split point inside the entry.
				if (separator <= 0 || separator >= execmodel.ExistsExecutor.GetLength<string>(entry, 'ǆ', 'ǲ')) {
					throw new ProtocolException(MelmeTro.Formatters.toitalic.DecodeString(991521684, 'Æ', 6));
				}
				// For the entry "ab:cd" the separator is 2, so the key is "ab" (normalized before
				// matching) and the value is "cd". For "k:" the separator is 1 and the length is
				// 2, so the value is empty and the substring start of 2 stays in range.
				string key = (string)(object)StringConverter2.Normalize<string>(MelmeTro.core.j2cs.Converter.GetSubstring(entry, 0, separator), '$', '>');
				string value = MelmeTro.core.j2cs.Converter.GetSubstring(entry, separator + 1);
				int tag;
				// The value is stored as Level before the key is classified, but the item is only
				// added once a tag has been chosen, so entries that throw never reach the result.
				ItemHandler item = new ItemHandler();
				item.Level = value;
				// Matches are tried in order and the first match wins. Five keys give the tags 1,
				// 6, 2, 8 and 7. Two further keys throw with a message built from the key, and any
				// other key throws too.
				if (StringMatcher3.AreEqual<string, string>(key, ResponseParser.DecodeStringAlternate(5, 333550978, '\u0083'), '%', 'E')) {
					tag = 1;
				}
				else if (StringMatcher3.AreEqual<string, string>(key, MelmeTro.Formatters.toitalic.DecodeString(991532381, '©', 8), 'ȥ', 'Ʌ')) {
					tag = 6;
				}
				else if (StringMatcher3.AreEqual<string, string>(key, ReturnValueCommand.DecodeTableEntry(1079429068, 11, 6, 2L), 'ͯ', '̏')) {
					tag = 2;
				}
				else if (StringMatcher3.AreEqual<string, string>(key, StringResolver.DecodeString(12L, null, 994091394, 2), '͇', '̧')) {
					tag = 8;
				}
				else if (StringMatcher3.AreEqual<string, string>(key, DaemonDataSourceFactory.ResolveName('p', 0, 1485174944, typeof(execmodel.MockingDataAccess)), 'Đ', 'Ű')) {
					tag = 7;
				}
				else if (StringMatcher3.AreEqual<string, string>(key, ReturnValueCommand.DecodeTableEntry(1079429106, 12, 2, 2L), 'ɋ', 'ȫ')) {
					throw new ProtocolException(QueryPreparationStatement.ConcatenateValues<string, string>(key, MelmeTro.core.ConnectionOption.DecodeString(5, 1116060924, 2), 499, 485));
				}
				else if (StringMatcher3.AreEqual<string, string>(key, ResponseParser.DecodeStringFromTable(5, 851931885, 'd'), 'z', '\u001A')) {
					throw new ProtocolException(QueryPreparationStatement.ConcatenateValues<string, string>(key, MelmeTro.core.ConnectionOption.DecodeString(5, 1116060926, 0), 546, 564));
				}
				else {
					throw new ProtocolException(key + MelmeTro.core.ConnectionOption.DecodeString(0, 1116060925, 3));
				}
				// The tag is combined with bit 128, so tag 6 is stored as 134 and tag 1 as 129.
				item.SetLevel(tag | 128);
				result.Add(item);
			}
			return result;
		}
        public static string DecodeText(byte[] data) {
			// The first byte is read before any length check, so data must be non-empty. When that
			// byte is 4, the block is unwrapped once and its Payload is parsed instead.
			if (data[0] == 4) {
				BytesItem wrapper = new BytesItem();
				wrapper.ParseBlock(data);
				data = wrapper.Payload;
			}
			ReaderCodec codec = new ReaderCodec();
			codec.ParseBlock(data);
			string text = ResponseParser.DecodeStringAlternate(4, 333513046, 'é');
			for (int index = 0; index < codec.Count(); index++) {
				ItemHandler item = (ItemHandler)codec.GetItem(index);
				// An item with a null Level adds neither a joiner nor a prefix.
				if (item.Level == null) {
					continue;
				}
				// The joiner goes in only when the accumulated text already has length above zero,
				// so it falls between emitted entries.
				if (execmodel.ExistsExecutor.GetLength<string>(text, '\'', '\u0013') > 0) {
					text = QueryPreparationStatement.ConcatenateValues<string, string>(text, nsoftware.IPWorks.ECertMgr.DecodeString(14, 2, 675265672), 117, 99);
				}
				// Case 0 adds no prefix. The values 1, 2, 4, 6, 7 and 8 each add their own prefix,
				// and any other value such as 3 or 5 aborts the whole conversion.
				switch (item.IsVisible) {
				case 0:
					break;
				case 1:
					text = QueryPreparationStatement.ConcatenateValues<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079429112, 26, 2, 7L), 349, 331);
					break;
				case 2:
					text = QueryPreparationStatement.ConcatenateValues<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079429095, 13, 4, 6L), 4, 18);
					break;
				case 4:
					text = QueryPreparationStatement.ConcatenateValues<string, string>(text, ResponseParser.DecodeStringAlternate(8, 333550983, '/'), 543, 521);
					break;
				case 6:
					text = QueryPreparationStatement.ConcatenateValues<string, string>(text, DaemonDataSourceFactory.ResolveName('×', 8, 1485174933, typeof(MelmeTro.core.j2cs.JavaSortedMap<,>)), 700, 682);
					break;
				case 7:
					text = QueryPreparationStatement.ConcatenateValues<string, string>(text, StringResolver.DecodeString(0L, null, 994094650, 4), 264, 286);
					break;
				case 8:
					text = QueryPreparationStatement.ConcatenateValues<string, string>(text, DaemonDataSourceFactory.ResolveName('ª', 2, 1485170392, typeof(execmodel.InsensitiveComparator)), 598, 576);
					break;
				default:
					throw new ProtocolException(ResponseParser.DecodeStringFromTable(3, 851931786, 'Ï'));
				}
				text = text + item.Level;
			}
			return text;
		}
        /// <summary>
        /// A DualPipelineEncoder is measured by its Primary payload only. Any other transform type,
        /// or a null transform, since the type checks then fail, gives 0.
        /// </summary>
        public static int ComputeSize(BufferDecoder decoder) {
			object transform = decoder.ActiveTransform;
			if (transform is DualPipelineEncoder) {
				return PaddedLength(((DualPipelineEncoder)transform).Primary.Payload);
			}
			if (transform is FixedReader) {
				return PaddedLength(((FixedReader)transform).Payload);
			}
			return 0;
		}
        public static string GetName(BufferDecoder decoder) {
			string identifier = decoder.PrimaryCodec.Identifier.Text;
			// The three identifier checks run in order. An identifier that matches none of them
			// falls through to the default name.
			if (SmpSessionTable.KeysEqual<string, string>(identifier, ResponseParser.DecodeStringFromTable(4, 851920405, '¦'), 'K', '%')) {
				return MelmeTro.Formatters.toitalic.DecodeString(991517442, 'è', 6);
			}
			if (SmpSessionTable.KeysEqual<string, string>(identifier, MelmeTro.core.MIMEPart.DecodeString(null, 6, '\u0080', 278923191), 'ƪ', 'Ǆ')) {
				return MelmeTro.core.MIMEPart.DecodeString(null, 0, 'Ë', 278923115);
			}
			if (SmpSessionTable.KeysEqual<string, string>(identifier, ReturnValueCommand.DecodeTableEntry(1079439701, 13, 6, 3L), '̲', '͜')) {
				return ReturnValueCommand.DecodeTableEntry(1079428897, 15, 4, 12L);
			}
			return ResponseParser.DecodeStringAlternate(4, 333513046, 'p');
		}
        public static IKeyBlob BuildQuery(BufferDecoder decoder) {
			IBytesProvider result = null;
			object transform = decoder.ActiveTransform;
			// Each branch wraps its parsing and evaluation in a try block. Any exception is
			// replaced by a ProtocolException with code 280 and a branch-specific message, so the
			// original exception is not passed on.
			if (transform is DualPipelineEncoder) {
				try {
					SqlExpression2 expression = (SqlExpression2)SqlExpression2.Parse(nsoftware.IPWorks.ECertMgr.DecodeString(6, 7, 675227302));
					// Both numbers are built with the same leading argument 1, from the Primary
					// and Secondary payloads, in that order.
					BigNumber4 first = new BigNumber4(1, ((DualPipelineEncoder)transform).Primary.Payload);
					BigNumber4 second = new BigNumber4(1, ((DualPipelineEncoder)transform).Secondary.Payload);
					result = expression.Visit(new BinaryExpression(first, second));
				} catch (Exception) {
					throw new ProtocolException(280, (string)DaemonDataSourceFactory.ResolveName('Á', 3, 1485174935, typeof(ErrorInfo)));
				}
			}
			else if (transform is FixedReader) {
				try {
					FileWriter parameters = new FileWriter();
					// The codec's Parameters bytes are parsed into three values. Together with the
					// transform payload as the first value, they give the four numbers for the
					// node, in that order.
					parameters.ParseBlock(decoder.PrimaryCodec.Parameters.GetBytes());
					BigNumber4 first = new BigNumber4(1, ((FixedReader)transform).Payload);
					BigNumber4 second = new BigNumber4(1, parameters.Primary.Payload);
					BigNumber4 third = new BigNumber4(1, parameters.Secondary.Payload);
					BigNumber4 fourth = new BigNumber4(1, parameters.Tertiary.Payload);
					TimeRangeNode node = new TimeRangeNode(first, second, third, fourth);
					SqlExpression2 expression = (SqlExpression2)SqlExpression2.Parse(ReturnValueCommand.DecodeTableEntry(1079441760, 10, 0, 3L));
					result = expression.Visit(node);
				} catch (Exception) {
					throw new ProtocolException(280, (string)DaemonDataSourceFactory.ResolveName('g', 2, 1485174934, typeof(MelmeTro.core.CreateSchemaBase)));
				}
			}
			else if (transform is BinaryPayloadMessage) {
				try {
					SqlExpression2 expression = (SqlExpression2)SqlExpression2.Parse(nsoftware.IPWorks.ECertMgr.DecodeString(5, 0, 675226099));
					// One parameter text feeds both the request context and the pair parsing. A
					// failed cast of the parameters or the transform is caught and rethrown as
					// code 280.
					string parameterText = ((TextItem)(object)decoder.PrimaryCodec.Parameters).Text;
					RequestContext context = (RequestContext)CertificateHandler.ParseRecord(parameterText);
					ConnectionPair2 pair = (ConnectionPair2)CertificateHandler.ParsePair(((BufferReader)transform).Payload, parameterText);
					result = expression.Visit(new RequestHandler(pair, context));
				} catch (Exception) {
					throw new ProtocolException(280, (string)DaemonDataSourceFactory.ResolveName('ë', 5, 1485174929, typeof(nsoftware.IPWorksSSH.ESCP)));
				}
			}
			else {
				// An unrecognized transform type, including null, is rejected with the same code
				// 280.
				throw new ProtocolException(280, MelmeTro.Formatters.toitalic.DecodeString(991521309, 'ª', 5));
			}
			// This cast sits outside the try blocks, so a result that is not an IKeyBlob raises
			// InvalidCastException rather than ProtocolException.
			return (IKeyBlob)result;
		}
        public static string ToStringValue(BufferDecoder decoder) {
			byte[] data = decoder.GetBytes();
			string identifier = decoder.PrimaryCodec.Identifier.Text;
			// Two identifiers have their bytes passed through LoadBytesFromSource, each with its
			// own second argument, before hex encoding. Any other identifier is hex-encoded from
			// the raw bytes.
			if (SmpSessionTable.KeysEqual<string, string>(identifier, ResponseParser.DecodeStringFromTable(3, 851920402, '\u0098'), 'ȏ', 'ɡ')) {
				data = ByteConverter.LoadBytesFromSource(data, ResponseParser.DecodeStringFromTable(2, 851931971, 'c'));
			}
			else if (SmpSessionTable.KeysEqual<string, string>(identifier, MelmeTro.core.MIMEPart.DecodeString(null, 1, 'ù', 278923184), '̞', 'Ͱ')) {
				data = ByteConverter.LoadBytesFromSource(data, ReturnValueCommand.DecodeTableEntry(1079428951, 27, 2, 9L));
			}
			return ByteConverter.ToHexString(data);
		}
	}
}
