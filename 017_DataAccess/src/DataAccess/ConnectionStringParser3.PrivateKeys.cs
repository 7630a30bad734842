/*
 * Turns a key blob into a SessionBase2 by reading a structured buffer and picking a loader class
 * from a type string stored in it. ParseBuffer may first unpack the bytes and, if encrypted,
 * decrypt them before reading the type. CreateReader reads the type directly, with no unpack or
 * decrypt step. Both methods rethrow an AppException unchanged and wrap any other failure in
 * AppException code 271. The two public methods only forward their arguments to BuildRecord.
 */
using System;
using nsoftware.IPWorks;
using nsoftware.IPWorksSSH;

namespace DataAccess
{
	internal partial class ConnectionStringParser3 : DataChannelBase, IClientSession
	{
		/// <summary>
		/// Steps run in a fixed order: unpack, then decrypt, then read the type. The decrypted
		/// bytes replace data and are parsed again from the start, so each step sees the previous
		/// step's output.
		/// </summary>
		private static SessionBase2 ParseBuffer(byte[] data, bool isEncoded, bool isEncrypted, string password, string keyName)
		{
			object result = null;
			ByteBuffer4 buffer;
			try
			{
				if (isEncoded)
				{
					data = KeyExporter.Unpack(data);
				}
				if (isEncrypted)
				{
					buffer = new ByteBuffer4(data);
					// The encrypted payload is the content of child 1 under the first child. The
					// scheme names and their parameters are read from child 0 of that same child.
					data = buffer.GetChild(0).GetChildContent(1);
					string outerScheme = buffer.GetChild(0).GetChild(0).ReadString() as string;
					string kdfScheme = buffer.GetChild(0).GetChild(0).GetChild(1).GetChild(0).ReadString() as string;
					ByteBuffer4 kdfParams = buffer.GetChild(0).GetChild(0).GetChild(1).GetChild(0).GetChild(1) as ByteBuffer4;
					byte[] salt = kdfParams.ReadBytes() as byte[];
					// The KDF parameter block holds the salt first and then the iteration count,
					// read in that order.
					int iterations = kdfParams.ReadInteger();
					ByteBuffer4 cipherParams = buffer.GetChild(0).GetChild(0).GetChild(1).GetChild(1) as ByteBuffer4;
					string cipherScheme = cipherParams.ReadString() as string;
					byte[] iv = cipherParams.ReadBytes() as byte[];
					// Both the KDF and outer scheme names must match their expected values. If
					// either differs, code 271 is thrown before any decryption is attempted.
					if (!(SmpSessionTable.KeysEqual<string, string>(kdfScheme, ResponseParser.DecodeStringAlternate(2, 333550909, 'Â'), '̽', '͓') && SmpSessionTable.KeysEqual<string, string>(outerScheme, StringResolver.DecodeString(1L, null, 994091117, 0), 'ź', 'Ĕ')))
					{
						throw new AppException(271, nsoftware.IPWorks.ECertMgr.Ⴍ(11, 2, 675223975));
					}
					if (!SmpSessionTable.KeysEqual<string, string>(cipherScheme, ReturnValueCommand.DecodeTableEntry(1079440144, 11, 6, 5L), 'ɫ', 'ȅ'))
					{
						throw new AppException(271, StringResolver.DecodeString(8L, null, 994091158, 3));
					}
					// Salt, iteration count and IV from the parsed parameters, together with the
					// caller's password, drive the decryption of the payload.
					data = KeyExporter.DecryptData(data, password, StringResolver.DecodeString(2L, null, 994137796, 3), salt, false, StringResolver.DecodeString(6L, null, 994140114, 4), iterations, iv);
				}
				buffer = new ByteBuffer4(data);
				buffer.ReadHeader();
				// Here the type string is read from child 1; CreateReader reads it from child 0.
				string keyType = buffer.GetChild(1).ReadString() as string;
				if (SmpSessionTable.KeysEqual<string, string>(keyType, ResponseParser.DecodeStringFromTable(8, 851920409, '2'), 'ɦ', 'Ȉ'))
				{
					result = new EncryptedSession(data, keyName);
				}
				else if (SmpSessionTable.KeysEqual<string, string>(keyType, MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'ý', 278923187), '̌', '͢'))
				{
					result = new DsaPrivateKeyLoader(data, keyName);
				}
				else if (SmpSessionTable.KeysEqual<string, string>(keyType, ReturnValueCommand.DecodeTableEntry(1079439707, 21, 8, 8L), '\u0382', 'Ϭ'))
				{
					result = new ChecksumPackageLoader(data, keyName);
				}
				else if (SmpSessionTable.KeysEqual<string, string>(keyType, MelmeTro.core.ConnectionOption.DecodeString(4, 1116069094, 7), 'ʂ', 'ˬ') || SmpSessionTable.KeysEqual<string, string>(keyType, MelmeTro.Formatters.toitalic.Ⴃ(991498684, 'Ö', 8), 'Ǘ', 'ƹ'))
				{
					// Two different type strings both select SignedMessagePart.
					result = new SignedMessagePart(data, keyName);
				}
				else
				{
					// The error message includes the type string that matched no known type.
					string message = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991516124, '`', 7), keyType, 368, 358) as string;
					throw new AppException(271, message);
				}
			}
			catch (AppException)
			{
				// Errors that already carry code 271 pass through without being wrapped a second
				// time.
				throw;
			}
			catch (Exception ex)
			{
				// Any other exception, such as one raised while reading a malformed buffer,
				// becomes code 271 with a prefix followed by the original message.
				throw new AppException(271, ResponseParser.DecodeStringAlternate(1, 333551062, 'Ô') + AppException.GetMessage(ex));
			}
			return result as SessionBase2;
		}

		/// <summary>
		/// Picks one of three loaders from the type string, each given the raw data and keyName.
		/// </summary>
		private static SessionBase2 CreateReader(byte[] data, string keyName)
		{
			object result = null;
			try
			{
				ByteBuffer4 buffer = new ByteBuffer4(data);
				buffer.ReadHeader();
				string keyType = buffer.GetChild(0).ReadString() as string;
				if (SmpSessionTable.KeysEqual<string, string>(keyType, ResponseParser.DecodeStringFromTable(3, 851920402, '\u009B'), '±', 'ß'))
				{
					result = new RsaKeyLoader(data, keyName);
				}
				else if (SmpSessionTable.KeysEqual<string, string>(keyType, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '2', 278923189), '̷', '͙'))
				{
					result = new RsaCrtKeyLoader(data, keyName);
				}
				else if (SmpSessionTable.KeysEqual<string, string>(keyType, ReturnValueCommand.DecodeTableEntry(1079439698, 11, 1, 7L), 'ɝ', 'ȳ'))
				{
					result = new SignedPackageLoader(data, keyName);
				}
				else
				{
					string message = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991516115, 'Ù', 8), keyType, 1, 23) as string;
					throw new AppException(271, message);
				}
			}
			catch (AppException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new AppException(271, ResponseParser.DecodeStringFromTable(3, 851932066, 'E') + AppException.GetMessage(ex));
			}
			return result as SessionBase2;
		}

		public virtual ProfileSettings2 CreateSessionText(string name, string text)
		{
			// Passes name and text through, adding a fixed third argument and null data. The
			// as-cast yields null if BuildRecord returns a different type.
			return BuildRecord(name, text, ResponseParser.DecodeStringAlternate(2, 333513040, 'ï'), null) as ProfileSettings2;
		}

		public virtual ProfileSettings2 CreateSessionBytes(string name, byte[] data)
		{
			// Unlike CreateSessionText, the first two arguments are fixed strings, and name and
			// data come third and fourth.
			return BuildRecord(ResponseParser.DecodeStringAlternate(5, 333513047, 's'), ResponseParser.DecodeStringAlternate(3, 333513041, 'Î'), name, data) as ProfileSettings2;
		}
	}
}
