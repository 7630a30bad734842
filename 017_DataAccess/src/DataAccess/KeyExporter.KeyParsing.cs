using System;
using System.Collections;
using System.Configuration.Install;
using System.Management;
using System.ServiceProcess;
using System.Windows.Forms;
using DataAccess;
namespace DataAccess
{
	internal sealed partial class KeyExporter
	{
		/// <summary>
		/// Reads one key text into instance: sets KeyType, the public or private key parts, and one
		/// Attributes entry per header. Throws AppException 271 when the opening check fails, the
		/// key kind is not recognised, or a required part is missing.
		/// </summary>
		public static void ParseRsaKey(KeyBlob instance, string SMTPAuth_val)
		{
			ColumnReader3 reader = new ColumnReader3(null, new object());
			// The reader is put into this mode and marked compressed and encrypted before any text
			// is added, so the text is read with these settings.
			reader.SetMode(1);
			reader.SetCompressed(true);
			reader.SetEncrypted(true);
			reader.AppendText(SMTPAuth_val);
			// Stops before anything on instance is changed when the text does not open as
			// expected.
			if (!reader.CheckQuery(ResponseParser.DecodeStringAlternate(5, 333558268, '¹')))
			{
				throw new AppException(271, ResponseParser.DecodeStringFromTable(6, 851907096, 'ü'));
			}
			string keyType = reader.ReadCurrentText();
			// Only two key kinds are accepted: KeyType 1, which fills RsaParameters, and KeyType
			// 3, which fills PublicKey and PrivateKey. Any other kind throws.
			if (SmpSessionTable.KeysEqual<string, string>(keyType, nsoftware.IPWorks.ECertMgr.Ⴍ(9, 8, 675227305), '\u0002', 'l'))
			{
				instance.KeyType = 1;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(keyType, nsoftware.IPWorks.ECertMgr.Ⴍ(13, 3, 675226096), '\u000C', 'b'))
			{
				instance.KeyType = 3;
			}
			else
			{
				throw new AppException(271, ResponseParser.DecodeStringFromTable(4, 851907191, 'ª'));
			}
			reader.ValidateQuery(ResponseParser.DecodeStringAlternate(3, 333531826, 'ù'));
			object headers = reader.GetCurrentCursor();
			// Each header is read in the order given by the cursor. Later code relies on KeyType
			// having been set above.
			for (int index = 0; index < ((ItemList)headers).CountItems(); index++)
			{
				TreeNode4 node = (TreeNode4)((ItemList)headers).GetValueAt(index);
				string name = node.GetHeaderSeparator();
				reader.ValidateQuery(QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(0, 333531825, '}'), name, 1001, 1023));
				string value = reader.ReadCurrentText();
				if (instance.KeyType == 3)
				{
					// For KeyType 3, this header's value must be one of three known values, and
					// anything else throws. The first value writes to PublicKey while the other
					// two write to PrivateKey.
					if (SmpSessionTable.KeysEqual<string, string>(StringResolver.DecodeString(5L, null, 994089739, 7), name, '\u0007', 'i'))
					{
						if (SmpSessionTable.KeysEqual<string, string>(MelmeTro.core.ConnectionOption.DecodeString(14, 1116068498, 6), value, '\u009F', 'ñ'))
						{
							instance.PublicKey.Position = 0;
						}
						else if (SmpSessionTable.KeysEqual<string, string>(ReturnValueCommand.DecodeTableEntry(1079326883, 19, 3, 11L), value, 'ǔ', 'ƺ'))
						{
							instance.PrivateKey.Position = 1;
						}
						else if (SmpSessionTable.KeysEqual<string, string>(MelmeTro.core.ConnectionOption.DecodeString(15, 1116068500, 8), value, 'ǧ', 'Ɖ'))
						{
							instance.PrivateKey.Position = 2;
						}
						else
						{
							throw new AppException(271, MelmeTro.core.ConnectionOption.DecodeString(10, 1116068480, 4));
						}
					}
					else if (SmpSessionTable.KeysEqual<string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(2, 5, 675263089), name, '\u0332', '\u035C'))
					{
						instance.PublicKey.Trailer = StringDecoder.EncodeToCipher(value);
					}
					else if (SmpSessionTable.KeysEqual<string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u001A', 278968135), name, 'ǵ', 'ƛ'))
					{
						instance.PublicKey.Digest = StringDecoder.EncodeToCipher(value);
					}
					else if (SmpSessionTable.KeysEqual<string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'Æ', 278967482), name, 'Ļ', 'ŕ'))
					{
						instance.PublicKey.Header = StringDecoder.EncodeToCipher(value);
					}
				}
				else if (instance.KeyType == 1)
				{
					// Every value is converted before the name is matched, even when the name
					// matches no RSA part. A repeated name overwrites the earlier part.
					object data = StringDecoder.EncodeToCipher(value);
					if (SmpSessionTable.KeysEqual<string, string>(ResponseParser.DecodeStringFromTable(4, 851953868, '\u0097'), name, 'ǜ', 'Ʋ'))
					{
						instance.RsaParameters.Modulus = (byte[])data;
					}
					else if (SmpSessionTable.KeysEqual<string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 0, '{', 278964013), name, 'J', '$'))
					{
						instance.RsaParameters.Exponent = (byte[])data;
					}
					else if (SmpSessionTable.KeysEqual<string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'È', 278967472), name, '\u036C', '\u0302'))
					{
						instance.RsaParameters.D = (byte[])data;
					}
					else if (SmpSessionTable.KeysEqual<string, string>(ResponseParser.DecodeStringFromTable(6, 851964413, '1'), name, 'Ν', 'ϳ'))
					{
						instance.RsaParameters.P = (byte[])data;
					}
					else if (SmpSessionTable.KeysEqual<string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 1, 675282717), name, 'Ĥ', 'Ŋ'))
					{
						instance.RsaParameters.Q = (byte[])data;
					}
					else if (SmpSessionTable.KeysEqual<string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(QueryNormalizer3.QueryClauses), 0, 1094140852), name, 'ȸ', 'ɖ'))
					{
						instance.RsaParameters.DP = (byte[])data;
					}
					else if (SmpSessionTable.KeysEqual<string, string>(ReturnValueCommand.DecodeTableEntry(1079326909, 3, 6, 13L), name, 'ƻ', 'Ǖ'))
					{
						instance.RsaParameters.DQ = (byte[])data;
					}
					else if (SmpSessionTable.KeysEqual<string, string>(ResponseParser.DecodeStringFromTable(0, 851907171, '\u009E'), name, 'ŭ', 'ă'))
					{
						instance.RsaParameters.InverseQ = (byte[])data;
					}
				}
				// Every header is stored in Attributes for both key kinds, whether or not it was
				// matched above. The key joins two fixed strings, the current column value and the
				// header name.
				Hashtable attributes = instance.Attributes;
				object[] parts = new object[4];
				parts[0] = TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.WhereMaskSet), 6, 1094140853);
				parts[1] = reader.ReadColumnValue();
				parts[2] = ResponseParser.DecodeStringAlternate(8, 333518617, '$');
				parts[3] = name;
				NetworkUtilities.SetDictionaryValue(attributes, ArrayJoiner.JoinValues(parts, 'r', '\u0018'), value);
			}
			// An RSA key needs at least Modulus and Exponent. The other parts may be absent, as
			// for a public-only key.
			if (instance.KeyType == 1)
			{
				if (instance.RsaParameters.Modulus == null || instance.RsaParameters.Exponent == null)
				{
					throw new AppException(271, MelmeTro.core.ConnectionOption.DecodeString(3, 1116068536, 3));
				}
			}
			if (instance.KeyType == 3)
			{
				// A KeyType 3 key needs both of these parts. The third part may stay null.
				if (instance.PublicKey.Trailer == null || instance.PublicKey.Digest == null)
				{
					throw new AppException(271, ReturnValueCommand.DecodeTableEntry(1079326894, 21, 6, 12L));
				}
			}
		}
		/// <summary>
		/// Picks one of two readers by testing the text against a fixed marker, then fills instance
		/// from the resulting session.
		/// </summary>
		public static void ParseKeyBlob(KeyBlob instance, string SMTPAuth_val)
		{
			object session = null;
			if (EvdeFen.Functions.ACOS.Contains<string, string>(SMTPAuth_val, MelmeTro.core.ConnectionOption.DecodeString(15, 1116069368, 4), 'ͷ', 771))
			{
				session = CreateSession(SMTPAuth_val);
			}
			else
			{
				session = CreateLoader(SMTPAuth_val);
			}
			LoadKeyParameters(instance, (SessionBase2)session);
		}
		/// <summary>
		/// Parses data into a new KeyBlob and returns the wrapped key as a string using the given
		/// transfer encoding and charset.
		/// </summary>
		public static string ProcessKeyText(string data, string contenttransferencoding, string charset)
		{
			KeyBlob blob = new KeyBlob();
			ParseKeyBlob(blob, data);
			return (string)StringDecoder.DecodeAll(WrapKey(blob, contenttransferencoding, charset));
		}
		/// <summary>
		/// Drops one leading zero byte, so a value such as 00 A1 B2 becomes A1 B2. Data must hold
		/// at least one byte, or the index throws.
		/// </summary>
		private static byte[] TrimLeadingZero(byte[] data)
		{
			if (data[0] == 0)
			{
				return StringDecoder.SliceBytes(data, 1, data.Length - 1);
			}
			return data;
		}
		public static string TryReadText(byte[] str)
		{
			// Any exception while reading is caught, so callers always get a string and never an
			// exception from this method.
			string result;
			try
			{
				ByteBuffer4 buffer = new ByteBuffer4(str);
				// These calls run in a fixed order and advance the buffer, so the string is read
				// from the position they leave.
				buffer.ReadHeader();
				buffer.ReadInteger();
				buffer.ReadHeader();
				result = (string)buffer.ReadString();
			}
			catch (Exception)
			{
				return ResponseParser.DecodeStringAlternate(2, 333513040, '¹');
			}
			return result;
		}
	}
}
