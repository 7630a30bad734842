/*
 * Turns certificate keys and raw bytes into exportable text and reads whole files into byte
 * arrays. ExportRsaKey picks RSA or DSA by the certificate's key type and extracts its parameters.
 * ExportRsaParameters or ExportDsaParameters then pads them, writes an opening string, one
 * AppendField entry per non-empty component and a closing string into a ByteBuffer, and converts
 * the buffer to text. The file readers wrap read failures in ProtocolException, with code 303 for
 * a failed open and 305 for a failed or short read. The helpers share no state.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class ConfigTables
	{
		public static int PaddedLength(byte[] data)
		{
			// The bit length is rounded up to a whole number of bytes but returned in bits: 1023
			// bits gives 1030 / 8 = 128, times 8 = 1024, and 1024 stays 1024.
			int bitLength = new BigNumber4(data).GetBitLength();
			return (bitLength + 7) / 8 * 8;
		}

		public static byte[] PadBytes(int length, byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			// A positive difference pads zeros on the left: length 4 with 3 bytes gives [0, b0,
			// b1, b2]. A negative one drops leading bytes: length 2 with 4 bytes copies from
			// offset 2, keeping b2 and b3. When the lengths are equal the same array is returned,
			// not a copy.
			int difference = length - data.Length;
			if (difference == 0)
			{
				return data;
			}
			byte[] result = new byte[data.Length + difference];
			if (difference > 0)
			{
				TimeHelper.CopyBlock(data, 0, result, difference, data.Length);
			}
			else
			{
				TimeHelper.CopyBlock(data, -difference, result, 0, result.Length);
			}
			return result;
		}

		public static string ExportRsaKey(Certificate certificate, bool includePrivate)
		{
			if (certificate == null)
			{
				return ResponseParser.DecodeStringAlternate(2, 333513040, ';') as string;
			}
			// Key type 1 is handled as RSA and 2 as DSA. Any other type, a null certificate, or a
			// failed extraction returns a fixed decoded string instead of throwing.
			if (certificate.GetKeyType() == 1)
			{
				object rsaKey = ExtractRsaKey(certificate);
				if (rsaKey == null)
				{
					return ResponseParser.DecodeStringAlternate(4, 333513046, '\u000C') as string;
				}
				return ExportRsaParameters((RSAParameters)rsaKey, includePrivate);
			}
			if (certificate.GetKeyType() == 2)
			{
				object dsaKey = ExtractDsaKey(certificate);
				if (dsaKey == null)
				{
					return ResponseParser.DecodeStringAlternate(5, 333513047, 'a') as string;
				}
				return ExportDsaParameters((DSAParameters)dsaKey, includePrivate);
			}
			return ResponseParser.DecodeStringAlternate(4, 333513046, '\u0013') as string;
		}

		public static string ExportRsaParameters(RSAParameters parameters, bool includePrivate)
		{
			MelmeTro.core.j2cs.ByteBuffer buffer = new MelmeTro.core.j2cs.ByteBuffer();
			// RSAParameters is a struct passed by value, so padding through ref changes only this
			// method's copy, never the caller's.
			PadRsaParameters(ref parameters);
			buffer.Append(MelmeTro.Formatters.toitalic.Ⴃ(991517325, '¡', 7));
			AppendField(buffer, nsoftware.IPWorks.ECertMgr.Ⴍ(9, 6, 675233636), parameters.Modulus);
			AppendField(buffer, MelmeTro.core.ConnectionOption.DecodeString(15, 1116051038, 5), parameters.Exponent);
			// Only the public modulus and exponent are written unless includePrivate is set. The
			// private components follow in this order.
			if (includePrivate)
			{
				AppendField(buffer, MelmeTro.Formatters.toitalic.Ⴃ(991553211, 'Ù', 7), parameters.P);
				AppendField(buffer, MelmeTro.Formatters.toitalic.Ⴃ(991533337, 'Ü', 8), parameters.Q);
				AppendField(buffer, StringResolver.DecodeString(5L, null, 994137744, 0), parameters.DP);
				AppendField(buffer, ReturnValueCommand.DecodeTableEntry(1079439450, 9, 0, 15L), parameters.DQ);
				AppendField(buffer, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'K', 278923197), parameters.InverseQ);
				AppendField(buffer, ResponseParser.DecodeStringAlternate(4, 333518488, 'Ã'), parameters.D);
			}
			buffer.Append(ResponseParser.DecodeStringAlternate(2, 333547950, '¸'));
			return ObjectHelper.ToText<object>(buffer, 418, 'ƕ') as string;
		}

		public static string ExportDsaParameters(DSAParameters parameters, bool includePrivate)
		{
			PadDsaParameters(ref parameters);
			MelmeTro.core.j2cs.ByteBuffer buffer = new MelmeTro.core.j2cs.ByteBuffer();
			buffer.Append(MelmeTro.core.ConnectionOption.DecodeString(9, 1116051020, 2));
			AppendField(buffer, MelmeTro.Formatters.toitalic.Ⴃ(991553215, 'Á', 3), parameters.P);
			AppendField(buffer, MelmeTro.Formatters.toitalic.Ⴃ(991533334, '5', 7), parameters.Q);
			AppendField(buffer, StringResolver.DecodeString(8L, null, 994178321, 4), parameters.G);
			AppendField(buffer, MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u0004', 278964029), parameters.Y);
			// For DSA, J is written with the public values. X is the only component held back when
			// includePrivate is false.
			AppendField(buffer, DaemonDataSourceFactory.ResolveName(' ', 4, 1485120756, typeof(ConnectionPool2)), parameters.J);
			if (includePrivate)
			{
				AppendField(buffer, DaemonDataSourceFactory.ResolveName('Ä', 7, 1485131872, typeof(Community.CsharpSqlite.Sqlite3.dxFreeMem)), parameters.X);
			}
			buffer.Append(StringResolver.DecodeString(4L, null, 994137740, 1));
			return ObjectHelper.ToText<object>(buffer, 762, 'ˍ') as string;
		}

		private static void AppendField(MelmeTro.core.j2cs.ByteBuffer buffer, string name, byte[] value)
		{
			// Null or empty components are skipped, so an absent parameter leaves no entry in the
			// output.
			if (value == null || value.Length <= 0)
			{
				return;
			}
			buffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(5, 8, 675264713), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(AddressSizeReader), 6, 1094168029), '¡', 203));
			// The value is converted by ByteConverter.TransformWithFlag with the flag false, then
			// to text, between an opening string and a closing string that both carry the field
			// name.
			buffer.Append(ByteConverter.DecodeFullText(ByteConverter.TransformWithFlag(value, false)));
			buffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079453569, 26, 2, 4L), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.DefaultEXMLpEvents), 6, 1094168029), 'ͽ', 791));
		}

		private static byte[] ReadKeyBytes(BigNumber4 number)
		{
			if (number == null)
			{
				return null;
			}
			// The cast uses "as", so if ToByteArray yields an Array that is not a byte[], null is
			// returned.
			Array bytes = number.ToByteArray();
			return bytes as byte[];
		}

		public static byte[] ReadFileBytes(string path)
		{
			MelmeTro.core.j2cs.JavaFile file = new MelmeTro.core.j2cs.JavaFile(path);
			// A missing file returns DeferredResult.EmptyBytes instead of raising an error, so
			// callers cannot tell it from an empty file.
			if (!file.Exists())
			{
				return DeferredResult.EmptyBytes;
			}
			ByteBuffer2 output = new ByteBuffer2();
			byte[] buf = new byte[65536];
			int count = 0;

			FileReadStream stream = null;
			try
			{
				stream = new FileReadStream(file);
				// The file is read in 64 KiB chunks until Read returns 0, and each chunk is added
				// to the growing output.
				while ((count = stream.Read(buf)) > 0)
				{
					output.WriteRange(buf, 0, count);
				}
				stream.Close();
			}
			catch (System.Exception)
			{
				// Every exception, including one from Close, becomes a ProtocolException with code
				// 305 and the file path.
				throw new ProtocolException(305, ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.DecodeString(5, 4, 675225198), file.GetPath(), MelmeTro.core.MIMEPart.DecodeString(null, 4, '\u0011', 278967178), '͜', 822));
			}
			finally
			{
				if (stream != null)
				{
					try
					{
						stream.Close();
					}
					catch (System.Exception)
					{
					}
				}
			}

			return output.ToArray();
		}

		public static byte[] ReadFileBytes2(string path)
		{
			FileReadStream stream = null;
			try
			{
				stream = new FileReadStream(path);
			}
			catch (IOException)
			{
				throw new ProtocolException(303, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(2, 333547615, '\u009C'), path, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '$', 278967176), 'M', 39));
			}
			MelmeTro.core.j2cs.JavaFile file = new MelmeTro.core.j2cs.JavaFile(path);
			// The buffer is sized from the file length taken after opening. If the file grows
			// later, only that many bytes are returned.
			byte[] buffer = new byte[(int)file.Length()];
			int read = 0;
			int offset = 0;
			try
			{
				try
				{
					while ((read = stream.Read(buffer, offset, buffer.Length - offset)) > 0)
					{
						offset += read;
						if (offset >= buffer.Length)
						{
							break;
						}
					}
				}
				catch (IOException)
				{
					throw new ProtocolException(305, ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.SlicingMode.Restriction), 5, 1094134473), path, MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u0095', 278967181), 'ɇ', 557));
				}
			}
			finally
			{
				try
				{
					stream.Close();
				}
				catch (IOException)
				{
				}
			}
			// If the stream ended before the buffer was full, for example because the file shrank,
			// code 305 is raised instead of returning a partly filled array.
			if (offset < buffer.Length)
			{
				throw new ProtocolException(305, ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(4L, null, 994137790, 0), path, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '®', 278967177), 'Ό', 998));
			}
			return buffer;
		}

		public static string ComputeMd5Text(string algorithmName, byte[] data)
		{
			// Null or empty input returns a fixed decoded string without creating a hasher.
			if (data == null || data.Length == 0)
			{
				return ResponseParser.DecodeStringAlternate(6, 333513044, 'N') as string;
			}
			object hash = DeferredResult.EmptyBytes;
			try
			{
				object hasher = ResultListBase.CreateHasher<string>(algorithmName, 724, 'ʈ');
				hash = MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>((HashAlgorithm)hasher, data, 998, 950);
			}
			catch (Exception)
			{
			}
			byte[] hashBytes = (byte[])hash;
			return ByteConverter.ႠႣ(ByteConverter.ApplyKeyedRange(8, hashBytes, 0, hashBytes.Length)) as string;
		}

		protected internal static byte[] DecodeBytes(byte[] data)
		{
			// The text form of the data is matched. Only a complete match has group 9 turned back
			// into bytes and normalized; otherwise the input array is returned unchanged.
			MatchFormatter match = (MatchFormatter)ActiveEncoder.Match(ByteConverter.DecodeFullText(data));
			if (match.IsComplete())
			{
				return NormalizeBytes(ByteConverter.LoadDefaultBytes(match.GetGroupValue(9)));
			}
			return data;
		}

		public static byte[] NormalizeBytes(byte[] data)
		{
			// Data that is already all ASCII passes through. Anything else is XORed using key
			// selector 1.
			if (!ByteConverter.IsAsciiBytes(data))
			{
				data = ByteConverter.XorBytesWithKey(1, data);
			}
			return data;
		}

		public static byte[] WrapPayload(byte[] payload, string cipherName, string keyText, byte[] keyBytes, bool flag)
		{
			// The call forwards the five arguments to KeyExporter.DecryptData with null and zero
			// for the rest. The "as" cast yields null if the result is not a byte[].
			return KeyExporter.DecryptData(payload, cipherName, keyText, keyBytes, flag, null, 0, null) as byte[];
		}
	}
}
