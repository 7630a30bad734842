/*
 * Turns RSA and DSA key parameters from a ConnectionDescriptor into text, with ExportKey choosing
 * the exporter by key type. Each exporter first pads its own copy of the parameters to fixed byte
 * widths through PadRsaParameters or PadDsaParameters, both built on ResizeBytes. It then appends
 * one element per non-empty field through WriteElement. The other helpers read a whole file into
 * memory, turn a hash into text, and unwrap a key blob when a pattern match on its text succeeds.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class KeyExporter
	{
		public static void PadDsaParameters(ref DSAParameters parameters)
		{
			// Addition binds tighter than &, so this is (bits + 8) rounded down to a multiple of
			// 64, which tolerates one extra or one missing byte. For example, P of 129 bytes gives
			// 1040 & -64 = 1024, and P of 127 bytes gives 1024 as well. P and Q must be non-null
			// because both are dereferenced.
			int keyBits = parameters.P.Length * 8 + 8 & -64;
			int subgroupBits;
			// A Q that is not 31 to 33 bytes long has its width chosen from the key size. A Q near
			// 32 bytes is simply forced to 32 bytes, and P, G and Y are then left at their given
			// lengths.
			bool flag = parameters.Q.Length > 33 || parameters.Q.Length < 31;
			if (flag)
			{
				parameters.Y = ResizeBytes(keyBits / 8, parameters.Y);
				parameters.G = ResizeBytes(keyBits / 8, parameters.G);
				parameters.P = ResizeBytes(keyBits / 8, parameters.P);
				flag = (keyBits >= 2048);
				if (flag)
				{
					flag = (keyBits >= 3072);
					if (flag)
					{
						subgroupBits = 256;
					}
					else
					{
						subgroupBits = 224;
					}
				}
				else
				{
					subgroupBits = 160;
				}
			}
			else
			{
				subgroupBits = 256;
			}
			// X shares Q's width because it is reduced modulo Q.
			parameters.Q = ResizeBytes(subgroupBits / 8, parameters.Q);
			parameters.X = ResizeBytes(subgroupBits / 8, parameters.X);
		}

		public static void PadRsaParameters(ref RSAParameters parameters)
		{
			bool flag = parameters.Modulus != null;
			if (flag)
			{
				// Rounds the modulus length to the nearest multiple of 8 bytes, rounding down when
				// the remainder is below 4. For example, 257 bytes gives 256 and 255 bytes gives
				// 256, so both become 2048 bits. Exponent is never resized.
				int keyBits = (parameters.Modulus.Length - parameters.Modulus.Length % 8 + ((parameters.Modulus.Length % 8 < 4) ? 0 : 8)) * 8;
				parameters.Modulus = ResizeBytes(keyBits / 8, parameters.Modulus);
				parameters.D = ResizeBytes(keyBits / 8, parameters.D);
				// The primes and CRT values are half the modulus width. A null modulus skips all
				// padding.
				parameters.P = ResizeBytes(keyBits / 16, parameters.P);
				parameters.Q = ResizeBytes(keyBits / 16, parameters.Q);
				parameters.DP = ResizeBytes(keyBits / 16, parameters.DP);
				parameters.DQ = ResizeBytes(keyBits / 16, parameters.DQ);
				parameters.InverseQ = ResizeBytes(keyBits / 16, parameters.InverseQ);
			}
		}

		/// <summary>
		/// Null input gives null, and an input of the requested length is returned as the same
		/// array. Otherwise a new array is made and the input is never written to.
		/// </summary>
		public static byte[] ResizeBytes(int length, byte[] data)
		{
			bool flag = data == null;
			if (flag)
			{
				return null;
			}
			int difference = length - data.Length;
			flag = (difference == 0);
			byte[] array;
			if (flag)
			{
				array = data;
			}
			else
			{
				array = new byte[data.Length + difference];
				flag = (difference > 0);
				if (flag)
				{
					// Growing left-pads with zeros. For example, length 4 with {1,2,3} gives
					// difference 1 and the result {0,1,2,3}.
					TimeHelper.CopyBlock(data, 0, array, difference, data.Length);
				}
				else
				{
					// Shrinking drops leading bytes. For example, length 2 with {0,1,2} copies
					// from index 1 and gives {1,2}.
					TimeHelper.CopyBlock(data, -difference, array, 0, array.Length);
				}
			}
			return array;
		}

		/// <summary>
		/// Unsupported input comes back as a returned string, not an exception. Key type 1 exports
		/// RSA, key type 2 exports DSA, and a null descriptor, any other key type or a failed key build
		/// each get their own text.
		/// </summary>
		public static string ExportKey(ConnectionDescriptor descriptor, bool includePrivate)
		{
			bool flag = descriptor == null;
			string result;
			if (flag)
			{
				result = ResponseParser.DecodeStringAlternate(5, 333513047, '\u0012');
			}
			else
			{
				flag = (descriptor.GetKeyType() == 1);
				if (flag)
				{
					// A non-null result must be a boxed RSAParameters, otherwise the cast throws
					// InvalidCastException.
					object obj = CreateKeyObject(descriptor);
					flag = (obj != null);
					if (flag)
					{
						result = ExportRsaXml((RSAParameters)obj, includePrivate);
					}
					else
					{
						result = ResponseParser.DecodeStringAlternate(5, 333513047, 'ó');
					}
				}
				else
				{
					flag = (descriptor.GetKeyType() == 2);
					if (flag)
					{
						// As with the RSA branch, a non-null result must be a boxed DSAParameters
						// for the cast to succeed.
						object obj2 = BuildDsaWrapper(descriptor);
						flag = (obj2 != null);
						if (flag)
						{
							result = ExportDsaXml((DSAParameters)obj2, includePrivate);
						}
						else
						{
							result = ResponseParser.DecodeStringAlternate(8, 333513050, '\u001B');
						}
					}
					else
					{
						result = ResponseParser.DecodeStringAlternate(1, 333513043, '\u0095');
					}
				}
			}
			return result;
		}

		public static string ExportRsaXml(RSAParameters parameters, bool includePrivate)
		{
			TextBuffer buffer = new TextBuffer();
			// Padding changes only this method's copy of the struct, so the caller's fields keep
			// their original arrays.
			PadRsaParameters(ref parameters);
			buffer.Append(MelmeTro.Formatters.toitalic.DecodeString(991517320, '\\', 2));
			WriteElement(buffer, nsoftware.IPWorks.ECertMgr.DecodeString(12, 0, 675233634), parameters.Modulus);
			WriteElement(buffer, MelmeTro.core.ConnectionOption.DecodeString(10, 1116051039, 4), parameters.Exponent);
			// Modulus and Exponent are always written. The private fields come only on request, in
			// the order P, Q, DP, DQ, InverseQ, D.
			bool flag = includePrivate;
			if (flag)
			{
				WriteElement(buffer, MelmeTro.Formatters.toitalic.DecodeString(991553210, 'Q', 6), parameters.P);
				WriteElement(buffer, MelmeTro.Formatters.toitalic.DecodeString(991533331, 'º', 2), parameters.Q);
				WriteElement(buffer, StringResolver.DecodeString(14L, null, 994137748, 4), parameters.DP);
				WriteElement(buffer, ReturnValueCommand.DecodeTableEntry(1079439448, 18, 2, 1L), parameters.DQ);
				WriteElement(buffer, MelmeTro.core.MIMEPart.DecodeString(null, 7, 'Æ', 278923197), parameters.InverseQ);
				WriteElement(buffer, ResponseParser.DecodeStringAlternate(5, 333518489, 's'), parameters.D);
			}
			buffer.Append(ResponseParser.DecodeStringAlternate(6, 333547946, '\u0005'));
			return buffer.ToText();
		}

		public static string ExportDsaXml(DSAParameters parameters, bool includePrivate)
		{
			PadDsaParameters(ref parameters);
			TextBuffer buffer = new TextBuffer();
			buffer.Append(MelmeTro.core.ConnectionOption.DecodeString(0, 1116051018, 4));
			WriteElement(buffer, MelmeTro.Formatters.toitalic.DecodeString(991553211, '4', 7), parameters.P);
			WriteElement(buffer, MelmeTro.Formatters.toitalic.DecodeString(991533334, '-', 7), parameters.Q);
			WriteElement(buffer, StringResolver.DecodeString(9L, null, 994178333, 8), parameters.G);
			WriteElement(buffer, MelmeTro.core.MIMEPart.DecodeString(null, 3, '\u0018', 278964030), parameters.Y);
			// J is written without padding. Seed and Counter are never written.
			WriteElement(buffer, DaemonDataSourceFactory.ResolveName('ë', 3, 1485120755, typeof(MelmeTro.core.SQLBrokerExceptions)), parameters.J);
			bool flag = includePrivate;
			if (flag)
			{
				WriteElement(buffer, DaemonDataSourceFactory.ResolveName('&', 6, 1485131873, typeof(MelmeTro.core.JsonWriter2)), parameters.X);
			}
			buffer.Append(StringResolver.DecodeString(11L, null, 994137740, 1));
			return buffer.ToText();
		}

		private static void WriteElement(TextBuffer buffer, string name, byte[] value)
		{
			// Null or empty values produce no output at all, so absent optional fields simply
			// disappear from the text.
			bool flag = value != null && value.Length > 0;
			if (flag)
			{
				buffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.DecodeString(4, 0, 675264705), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(MetadataIntFormula), 0, 1094168027), 'Õ', 191));
				// The value passes through StringDecoder.TransformBytes and DecodeAll between the
				// opening and closing text built around the same name.
				buffer.Append(StringDecoder.DecodeAll(StringDecoder.TransformBytes(value, false)));
				buffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079453572, 26, 7, 13L), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.ProxyIDataAccess), 6, 1094168029), 'Ō', 294));
			}
		}

		private static byte[] ReadKeyBytes(BigNumber number)
		{
			// A null number gives null, and so does any ToByteArray result that is not a byte
			// array, because of the as cast.
			bool flag = number != null;
			object result;
			if (flag)
			{
				result = number.ToByteArray();
			}
			else
			{
				result = null;
			}
			return result as byte[];
		}

		public static byte[] ReadAllBytes(string path)
		{
			FileBuffer file;
			try
			{
				// Failing to open the file raises AppException 303 with the path in its message.
				file = new FileBuffer(path);
			}
			catch (IOException)
			{
				string message = ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(8, 333547605, 'Â'), path, MelmeTro.core.MIMEPart.DecodeString(null, 1, 'P', 278967183), 'Ǧ', 396);
				throw new AppException(303, message);
			}
			FileLocator fileInfo = new FileLocator(path);
			// The buffer is sized from the reported file size, so a file that grows while being
			// read is cut at that size.
			byte[] buffer = new byte[(int)fileInfo.Size()];
			int offset = 0;
			try
			{
				int read;
				// Reading stops when Read returns 0 or the buffer is full. An empty file yields an
				// empty array.
				while ((read = file.Read(buffer, offset, buffer.Length - offset)) > 0 && offset < buffer.Length)
				{
					offset += read;
				}
			}
			catch (IOException)
			{
				throw new AppException(305, ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxShmUnmap), 5, 1094134473), path, MelmeTro.core.MIMEPart.DecodeString(null, 5, 'º', 278967179), 'ϐ', 954));
			}
			finally
			{
				try
				{
					// The stream is closed on every path, and a failure while closing is swallowed
					// so it cannot hide the earlier result or exception.
					file.CloseStream();
				}
				catch (IOException)
				{
				}
			}
			// Fewer bytes than the reported size raises AppException 305, the same code used for
			// read errors.
			bool flag = offset >= buffer.Length;
			if (!flag)
			{
				string message2 = ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(2L, null, 994137788, 2), path, MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u009E', 278967179), 'Ɵ', 501);
				throw new AppException(305, message2);
			}
			return buffer;
		}

		public static string ComputeHash(string algorithm, byte[] data)
		{
			bool flag;
			// Null or empty data returns fixed text without creating a hasher.
			if (data != null)
			{
				flag = (data.Length == 0);
			}
			else
			{
				flag = true;
			}
			bool flag2 = !flag;
			string result;
			if (flag2)
			{
				object hash = DataChannelBase.EmptyBytes;
				try
				{
					// Any failure to create the hasher or to compute the hash is swallowed,
					// leaving hash at DataChannelBase.EmptyBytes. An unusable algorithm name
					// therefore yields the text for that value instead of an exception.
					object hasher = ResultListBase.CreateHasher<string>(algorithm, 840, '̔');
					hash = MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>((HashAlgorithm)hasher, data, 121, 41);
				}
				catch (Exception)
				{
				}
				byte[] hashBytes = hash as byte[];
				result = StringDecoder.DecodeDefault(StringDecoder.DecryptRange(8, hashBytes, 0, hashBytes.Length));
			}
			else
			{
				result = ResponseParser.DecodeStringAlternate(4, 333513046, 'À');
			}
			return result;
		}

		protected internal static byte[] DecodeKeyBlob(byte[] data)
		{
			// The bytes are matched as text, and the IsExhausted result decides which branch runs.
			MatchCursor match = (MatchCursor)DsaWriter.Match(StringDecoder.DecodeAll(data));
			bool flag = match.IsExhausted();
			byte[] result;
			if (flag)
			{
				// Group 9 of the match is turned back into bytes and passed to Unpack.
				result = Unpack(StringDecoder.EncodeDefault(match.GetGroupValue(9)));
			}
			else
			{
				// When the match test fails, the input array itself is returned unchanged.
				result = data;
			}
			return result;
		}
	}
}
