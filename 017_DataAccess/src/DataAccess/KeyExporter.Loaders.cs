/*
 * Each method tests the input text against an ordered chain of marker strings, decodes it with
 * StringDecoder.DecodeSecured using the argument paired with the first marker found, and then
 * works on the resulting bytes. ConvertText turns those bytes back into a string, passing them
 * through EncryptPayload first when a passphrase is supplied. CreateSession and CreateLoader read
 * a kind string from the bytes and build the SessionBase2 subclass whose key matches, handing it
 * the same bytes and a fixed name. The methods keep no shared state, so calls are independent and
 * need no ordering.
 */
namespace DataAccess {
    internal sealed partial class KeyExporter {
        public static string ConvertText(string text, string passphrase) {
            byte[] data;
            // The tests run top to bottom, so the first marker the text contains decides the
            // decode argument; if none matches, the final else still decodes with a default
            // argument, so ConvertText never rejects text at this stage.
            if (EvdeFen.Functions.ACOS.Contains<string, string>(text, ResponseParser.DecodeStringFromTable(6, 851931990, '9'), 'ý', 137)) {
                data = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(text), ResponseParser.DecodeStringFromTable(5, 851931989, '®'));
            } else if (EvdeFen.Functions.ACOS.Contains<string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlExpressionList), 5, 1094133302), '˚', 686)) {
                data = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(text), TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.EXML), 4, 1094133303));
            } else if (EvdeFen.Functions.ACOS.Contains<string, string>(text, StringResolver.DecodeString(2L, null, 994091257, 1), 'ϫ', 927)) {
                data = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(text), StringResolver.DecodeString(14L, null, 994091256, 0));
            } else {
                data = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(text), MelmeTro.core.ConnectionOption.DecodeString(7, 1116069369, 5));
            }

            // With no passphrase the decoded bytes skip EncryptPayload and go straight to
            // DecryptWithKey, whose second argument differs from the one used on the passphrase
            // path below.
            if (StringDecoder.IsNullOrEmpty(passphrase)) {
                return StringDecoder.DecodeAll(StringDecoder.DecryptWithKey(data, MelmeTro.core.ConnectionOption.DecodeString(7, 1116069370, 6)));
            }

            // On this path the bytes handed to DecryptWithKey are the output of EncryptPayload,
            // not the decoded bytes themselves.
            byte[] encrypted = EncryptPayload(passphrase, data);
            return StringDecoder.DecodeAll(StringDecoder.DecryptWithKey(encrypted, ResponseParser.DecodeStringFromTable(0, 851907255, '\n')));
        }

        public static SessionBase2 CreateSession(string text) {
            SessionBase2 session = null;
            // The name is resolved once before any branching, so every constructor below receives
            // the same value.
            string name = ResponseParser.DecodeStringAlternate(3, 333513041, 'ó');
            byte[] data;
            // As in ConvertText, unmatched text falls through to a default decode, so every input
            // reaches the kind check.
            if (EvdeFen.Functions.ACOS.Contains<string, string>(text, ResponseParser.DecodeStringFromTable(7, 851931991, '÷'), 'ϸ', 908)) {
                data = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(text), ResponseParser.DecodeStringFromTable(8, 851931992, '\u008D'));
            } else if (EvdeFen.Functions.ACOS.Contains<string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(DataSourceSettings), 7, 1094133300), 'ƪ', 478)) {
                data = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(text), TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.RangeReplacements), 8, 1094133307));
            } else if (EvdeFen.Functions.ACOS.Contains<string, string>(text, StringResolver.DecodeString(5L, null, 994091262, 6), 'ǚ', 430)) {
                data = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(text), StringResolver.DecodeString(13L, null, 994091261, 5));
            } else {
                data = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(text), MelmeTro.core.ConnectionOption.DecodeString(1, 1116069375, 3));
            }

            // The as-cast gives null when TryReadText returns anything other than a string; a null
            // kind matches no key and ends at the throw below.
            string kind = TryReadText(data) as string;
            if (SmpSessionTable.KeysEqual<string, string>(kind, ResponseParser.DecodeStringFromTable(4, 851920405, 'b'), 'Ͷ', '̘')) {
                session = new EncryptedSession(data, name);
            } else if (SmpSessionTable.KeysEqual<string, string>(kind, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'ú', 278923186), 'ɫ', 'ȅ')) {
                session = new DsaPrivateKeyLoader(data, name);
            } else if (SmpSessionTable.KeysEqual<string, string>(kind, ReturnValueCommand.DecodeTableEntry(1079439701, 25, 6, 9L), 'k', '\u0005')) {
                session = new ChecksumPackageLoader(data, name);
            } else if (SmpSessionTable.KeysEqual<string, string>(kind, MelmeTro.core.ConnectionOption.DecodeString(8, 1116069097, 8), '̬', '͂')
                || SmpSessionTable.KeysEqual<string, string>(kind, MelmeTro.Formatters.toitalic.Ⴃ(991498673, 'Æ', 5), 'Ά', 'Ϩ')) {
                session = new SignedMessagePart(data, name);
            } else {
                // The kind is appended to the message so the rejected value appears in the error;
                // a null kind leaves only the prefix, since concatenating null adds nothing.
                throw new AppException(ReturnValueCommand.DecodeTableEntry(1079326725, 6, 7, 15L) + kind);
            }
            return session;
        }

        public static SessionBase2 CreateLoader(string text) {
            SessionBase2 loader = null;
            byte[] data = null;
            string name = ResponseParser.DecodeStringAlternate(4, 333513046, 'M');
            // Unlike CreateSession, this chain has no default branch: text containing none of the
            // four markers throws with code 271 before any bytes are read.
            if (EvdeFen.Functions.ACOS.Contains<string, string>(text, MelmeTro.core.ConnectionOption.DecodeString(5, 1116060792, 5), 'c', 23)) {
                data = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(text), ResponseParser.DecodeStringFromTable(6, 851931975, 'ï'));
            } else if (EvdeFen.Functions.ACOS.Contains<string, string>(text, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '¸', 278934852), 'ͮ', 794)) {
                data = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(text), ReturnValueCommand.DecodeTableEntry(1079428951, 3, 2, 13L));
            } else if (EvdeFen.Functions.ACOS.Contains<string, string>(text, ResponseParser.DecodeStringFromTable(1, 851932033, '/'), 'ģ', 343)) {
                data = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(text), TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.Element<>), 1, 1094133250));
            } else if (EvdeFen.Functions.ACOS.Contains<string, string>(text, DaemonDataSourceFactory.ResolveName('\u0085', 7, 1485175212, typeof(EvdeFen.Sql.DbOptionBuilder)), 'ʩ', 733)) {
                data = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(text), ResponseParser.DecodeStringAlternate(4, 333558139, 'r'));
            } else {
                throw new AppException(271, MelmeTro.Formatters.toitalic.Ⴃ(991498295, 'M', 8));
            }

            // The kind comes from DecodeText here, while CreateSession uses TryReadText, so the
            // two factories may read the same bytes differently.
            string kind = DecodeText(data) as string;
            // Each key comparison is tried in order and only the first match constructs a loader;
            // the keys in this chain select a different set of subclasses than those in
            // CreateSession.
            if (SmpSessionTable.KeysEqual<string, string>(kind, ResponseParser.DecodeStringFromTable(0, 851920401, '\u0017'), 'ǯ', 'Ɓ')) {
                loader = new RsaKeyLoader(data, name);
            } else if (SmpSessionTable.KeysEqual<string, string>(kind, MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u0097', 278923186), '˥', 'ʋ')) {
                loader = new RsaCrtKeyLoader(data, name);
            } else if (SmpSessionTable.KeysEqual<string, string>(kind, ReturnValueCommand.DecodeTableEntry(1079439696, 27, 3, 6L), 'ė', 'Ź')) {
                loader = new SignedPackageLoader(data, name);
            } else {
                // Unknown kinds raise the same code 271 as unmatched text, with the kind appended
                // to the message.
                throw new AppException(271, MelmeTro.Formatters.toitalic.Ⴃ(991516121, 'Ç', 2) + kind);
            }
            return loader;
        }
    }
}
