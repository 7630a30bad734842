/*
 * Serializes RSA and DSA key parameters into nested sequences of integers built in ByteBuffer4.
 * The bytes then pass through StringDecoder.DecryptWithKey with a string chosen by whether the key
 * holds private parts, and StringDecoder.DecodeDefault turns the result into text. The Encode
 * methods write the bare key structure, and the two plain Export wrappers call them with armored
 * set to true. The two PrivateKeyString methods instead wrap the key in an outer sequence that
 * carries an algorithm block and then the key data.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class KeyExporter
	{
		public static string ExportRsaKeyString(RSAParameters parameters)
		{
			return StringDecoder.DecodeDefault(EncodeRsaKey(parameters, true));
		}

		public static byte[] EncodeRsaKey(RSAParameters parameters, bool armored)
		{
			ByteBuffer4 buffer = new ByteBuffer4();
			buffer.StartSequence();
			// A key counts as private when D is set, or when both P and Q are. For example, a set
			// with only Modulus and Exponent is public, so no leading 0 is written and just two
			// integers follow.
			bool isPrivate = (parameters.D != null && parameters.D.Length > 0)
				|| (parameters.P != null && parameters.P.Length > 0 && parameters.Q != null && parameters.Q.Length > 0);
			if (isPrivate)
			{
				// The integer 0 is written only for private keys, so the public and private
				// layouts differ in their first element.
				buffer.WriteInteger(0);
			}
			// Each field is written only when non-null and non-empty, in the fixed order Modulus,
			// Exponent, D, P, Q, DP, DQ, InverseQ. A missing field is skipped rather than padded,
			// so every later value moves up one position.
			if (parameters.Modulus != null && parameters.Modulus.Length > 0)
			{
				buffer.WriteBigInteger(parameters.Modulus);
			}
			if (parameters.Exponent != null && parameters.Exponent.Length > 0)
			{
				buffer.WriteBigInteger(parameters.Exponent);
			}
			if (parameters.D != null && parameters.D.Length > 0)
			{
				buffer.WriteBigInteger(parameters.D);
			}
			if (parameters.P != null && parameters.P.Length > 0)
			{
				buffer.WriteBigInteger(parameters.P);
			}
			if (parameters.Q != null && parameters.Q.Length > 0)
			{
				buffer.WriteBigInteger(parameters.Q);
			}
			if (parameters.DP != null && parameters.DP.Length > 0)
			{
				buffer.WriteBigInteger(parameters.DP);
			}
			if (parameters.DQ != null && parameters.DQ.Length > 0)
			{
				buffer.WriteBigInteger(parameters.DQ);
			}
			if (parameters.InverseQ != null && parameters.InverseQ.Length > 0)
			{
				buffer.WriteBigInteger(parameters.InverseQ);
			}
			if (armored)
			{
				// Armored output runs the bytes through DecryptWithKey with a string built from
				// three resolved parts, the middle one chosen by isPrivate, and returns that
				// instead of the raw bytes.
				return StringDecoder.DecryptWithKey(buffer.ToArray(), ConditionNormalizer2.ConcatOrReplace<string, string, string>(
					DaemonDataSourceFactory.ResolveName('?', 0, 1485165110, typeof(execmodel.IOperator)),
					isPrivate ? TDS.Core.TDS_Token.DecodeCachedString(typeof(ErrorResponseTask), 1, 1094158582) : DaemonDataSourceFactory.ResolveName('Ô', 6, 1485175213, typeof(TlsSmpTransport)),
					DaemonDataSourceFactory.ResolveName('\u0003', 7, 1485165098, typeof(IWriteBuffer)),
					'Ŧ', 268));
			}
			// With armored false the raw sequence is returned, which ExportRsaPrivateKeyString
			// needs so it can nest the key.
			return buffer.ToArray();
		}

		public static string ExportDsaKeyString(DSAParameters parameters)
		{
			return StringDecoder.DecodeDefault(EncodeDsaKey(parameters, true));
		}

		public static byte[] EncodeDsaKey(DSAParameters parameters, bool armored)
		{
			ByteBuffer4 buffer = new ByteBuffer4();
			buffer.StartSequence();
			// For DSA, only a non-empty X marks a key as private.
			bool isPrivate = parameters.X != null && parameters.X.Length > 0;
			if (isPrivate)
			{
				buffer.WriteInteger(0);
			}
			// Uses the same skip-if-empty rule as the RSA encoder, in the order P, Q, G, Y, X.
			if (parameters.P != null && parameters.P.Length > 0)
			{
				buffer.WriteBigInteger(parameters.P);
			}
			if (parameters.Q != null && parameters.Q.Length > 0)
			{
				buffer.WriteBigInteger(parameters.Q);
			}
			if (parameters.G != null && parameters.G.Length > 0)
			{
				buffer.WriteBigInteger(parameters.G);
			}
			if (parameters.Y != null && parameters.Y.Length > 0)
			{
				buffer.WriteBigInteger(parameters.Y);
			}
			if (parameters.X != null && parameters.X.Length > 0)
			{
				buffer.WriteBigInteger(parameters.X);
			}
			if (armored)
			{
				// Mirrors the RSA armored path, with its own set of resolved strings.
				return StringDecoder.DecryptWithKey(buffer.ToArray(), ConditionNormalizer2.ConcatOrReplace<string, string, string>(
					MelmeTro.core.ConnectionOption.DecodeString(12, 1116069364, 1),
					isPrivate ? TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.tm), 7, 1094158576) : DaemonDataSourceFactory.ResolveName('µ', 1, 1485175210, typeof(MelmeTro.Formatters.function)),
					DaemonDataSourceFactory.ResolveName('3', 5, 1485165096, typeof(execmodel.VariableBoundary.ConjunctionMethod)),
					'˭', 647));
			}
			return buffer.ToArray();
		}

		public static string ExportRsaPrivateKeyString(RSAParameters parameters)
		{
			ByteBuffer4 buffer = new ByteBuffer4();
			buffer.StartSequence();
			bool isPrivate = (parameters.D != null && parameters.D.Length > 0)
				|| (parameters.P != null && parameters.P.Length > 0 && parameters.Q != null && parameters.Q.Length > 0);
			// The inner RSA structure is built unarmored first. When private it carries its own
			// version 0, separate from the outer one written next.
			byte[] keyData = EncodeRsaKey(parameters, false);
			if (isPrivate)
			{
				buffer.WriteInteger(0);
			}
			// The algorithm block is a nested sequence of an object identifier followed by a null,
			// appended whole into the outer buffer.
			ByteBuffer4 algorithm = new ByteBuffer4();
			algorithm.StartSequence();
			algorithm.WriteObjectIdentifier(ResponseParser.DecodeStringFromTable(7, 851920406, '\u0092'));
			algorithm.WriteNull();
			buffer.Append(algorithm);
			// Private key bytes go under tag 4 and public ones into a tag 3 bit string, so this
			// method exports public keys too.
			if (isPrivate)
			{
				buffer.WriteTagged(keyData, 4);
			}
			else
			{
				buffer.WriteTaggedBitString(keyData, 3);
			}
			// The string passed to DecryptWithKey also depends on isPrivate, and DecodeDefault
			// turns the result into text.
			return StringDecoder.DecodeDefault(StringDecoder.DecryptWithKey(buffer.ToArray(), isPrivate ? MelmeTro.core.ConnectionOption.DecodeString(15, 1116069364, 8) : ResponseParser.DecodeStringAlternate(5, 333558138, 'l')));
		}

		public static string ExportDsaPrivateKeyString(DSAParameters parameters)
		{
			ByteBuffer4 buffer = new ByteBuffer4();
			buffer.StartSequence();
			bool isPrivate = parameters.X != null && parameters.X.Length > 0;
			if (isPrivate)
			{
				buffer.WriteInteger(0);
			}
			ByteBuffer4 algorithm = new ByteBuffer4();
			algorithm.StartSequence();
			algorithm.WriteObjectIdentifier(MelmeTro.core.MIMEPart.DecodeString(null, 5, 'y', 278923188));
			ByteBuffer4 domain = new ByteBuffer4();
			domain.StartSequence();
			// Unlike EncodeDsaKey, this writes P, Q and G without emptiness checks, so callers
			// must supply all three.
			domain.WriteBigInteger(parameters.P);
			domain.WriteBigInteger(parameters.Q);
			domain.WriteBigInteger(parameters.G);
			algorithm.Append(domain);
			buffer.Append(algorithm);
			if (isPrivate)
			{
				// Only one of X or Y is exported. Each is first wrapped as a single integer in its
				// own buffer before being tagged.
				ByteBuffer4 privateValue = new ByteBuffer4();
				privateValue.WriteBigInteger(parameters.X);
				buffer.WriteTagged(privateValue.ToArray(), 4);
			}
			else
			{
				ByteBuffer4 publicValue = new ByteBuffer4();
				publicValue.WriteBigInteger(parameters.Y);
				buffer.WriteTaggedBitString(publicValue.ToArray(), 3);
			}
			return StringDecoder.DecodeDefault(StringDecoder.DecryptWithKey(buffer.ToArray(), isPrivate ? MelmeTro.core.ConnectionOption.DecodeString(12, 1116069368, 4) : ResponseParser.DecodeStringAlternate(6, 333558137, ',')));
		}
	}
}
