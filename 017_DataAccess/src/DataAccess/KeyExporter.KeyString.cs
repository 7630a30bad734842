using System;

namespace DataAccess
{
	internal sealed partial class KeyExporter
	{
		public static string DeriveKeyString(string data, string contenttransferencoding, string charset)
		{
			object session = null;
			object keyData;
			string label = ResponseParser.DecodeStringAlternate(6, 333513044, 'µ');
			// The first marker matched chooses the decoding label. Text with none of the three
			// markers falls through to the last decoding.
			if (EvdeFen.Functions.ACOS.Contains<string, string>(data, ResponseParser.DecodeStringFromTable(0, 851931984, '\u0090'), '\u0012', 102))
			{
				keyData = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(data), ResponseParser.DecodeStringFromTable(7, 851931991, '6'));
			}
			else if (EvdeFen.Functions.ACOS.Contains<string, string>(data, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxSync), 8, 1094133307), '\u0098', 236))
			{
				keyData = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(data), TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSL.IESMTPSEvents), 8, 1094133307));
			}
			else if (EvdeFen.Functions.ACOS.Contains<string, string>(data, StringResolver.DecodeString(9L, null, 994091260, 4), 'Ȯ', 602))
			{
				keyData = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(data), StringResolver.DecodeString(11L, null, 994091256, 0));
			}
			else
			{
				keyData = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(data), MelmeTro.core.ConnectionOption.DecodeString(9, 1116069373, 1));
			}
			// The format name found in the decoded bytes picks the loader. A failed read returns a
			// fixed string, which matches no branch, so the method throws with that name appended.
			string keyFormat = TryReadText((byte[])keyData);
			if (SmpSessionTable.KeysEqual<string, string>(keyFormat, ResponseParser.DecodeStringFromTable(6, 851920407, '»'), 'ɋ', 'ȥ'))
			{
				session = new EncryptedSession((byte[])keyData, label);
			}
			else if (SmpSessionTable.KeysEqual<string, string>(keyFormat, MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'Z', 278923187), 'Ö', '¸'))
			{
				session = new DsaPrivateKeyLoader((byte[])keyData, label);
			}
			else if (SmpSessionTable.KeysEqual<string, string>(keyFormat, ReturnValueCommand.DecodeTableEntry(1079439701, 16, 6, 8L), 'ȡ', 'ɏ'))
			{
				session = new ChecksumPackageLoader((byte[])keyData, label);
			}
			else if (SmpSessionTable.KeysEqual<string, string>(keyFormat, MelmeTro.core.ConnectionOption.DecodeString(10, 1116069095, 6), 'B', ',') || SmpSessionTable.KeysEqual<string, string>(keyFormat, MelmeTro.Formatters.toitalic.Ⴃ(991498676, '¡', 0), 'ǫ', 'ƅ'))
			{
				session = new SignedMessagePart((byte[])keyData, label);
			}
			else
			{
				throw new AppException(ReturnValueCommand.DecodeTableEntry(1079326722, 11, 0, 5L) + keyFormat);
			}
			return (string)StringDecoder.DecodeAll(StringDecoder.DecryptWithKey(ConnectionStringParser3.GetKeyBytes((SessionBase2)session, contenttransferencoding, charset), TDS.Core.TDS_Token.DecodeCachedString(typeof(KeyEncoding), 7, 1094140765)));
		}
	}
}
