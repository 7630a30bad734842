/*
 * Converts key material held by a MessageCodec2 into other forms: a readable multi-line
 * description, .NET RSAParameters or DSAParameters structures, and password-protected or plain key
 * strings. The type of codec.Fallback picks the path: a RelayStage is handled as RSA, a
 * ShortMessage as DSA, and anything else is either described as a raw buffer or rejected. DSA
 * domain values P, Q and G are not on the key object itself; they come from parsing
 * codec.Prefix.Parameters with a ReadCommandStage. EncryptPayload builds nested sequences with
 * ByteBuffer4, and ImportKeyString chooses RSA or DSA loading by looking for a marker in the key
 * text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DataAccess
{
    internal sealed partial class KeyExporter
    {
        /// <summary>
        /// Each component is printed with FormatBytes using the caller's indent, width and
        /// separator. A failure inside the RSA or DSA branch appends a single fallback line instead
        /// of throwing, so a half-built description is returned. The final branch is outside any
        /// try, so a Fallback that is not a MessageBase ends in an InvalidCastException from the
        /// cast.
        /// </summary>
        public static string BuildKeyDescription(MessageCodec2 codec, string indent, int width, string separator)
        {
            StringBuilder text = new StringBuilder();
            object key = codec.Fallback;
            if (key is RelayStage)
            {
                try
                {
                    text.Append(indent + TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.FlattenSchemaBuilder), 3, 1094140478));
                    // The First buffer is printed as a byte block. ExtractKeyParameters uses this
                    // same buffer as the RSA modulus.
                    text.Append(FormatBytes(((RelayStage)key).First.Buffer, indent + ResponseParser.DecodeStringFromTable(2, 851932845, '®'), ResponseParser.DecodeStringFromTable(1, 851956695, ':'), false, width, separator));
                    text.Append(indent + DaemonDataSourceFactory.ResolveName('\u0002', 2, 1485165238, typeof(CommandDispatchHandler)));
                    // The Second buffer is read as a number so the exponent can be shown as an
                    // integer, followed by a label that IntToLabel derives from that same integer.
                    BigNumber exponent = new BigNumber(1, ((RelayStage)key).Second.Buffer);
                    text.Append(string.Concat(exponent.GetIntValue(), MelmeTro.core.MIMEPart.DecodeString(null, 1, '¢', 278943621)));
                    text.Append(StringDecoder.IntToLabel(exponent.GetIntValue()));
                    text.Append(ResponseParser.DecodeStringAlternate(3, 333558026, 'î'));
                }
                catch (Exception)
                {
                    text.Append(indent + nsoftware.IPWorks.ECertMgr.DecodeString(13, 0, 675247971));
                }
            }
            else if (key is ShortMessage)
            {
                try
                {
                    // The parameters are parsed again on every call. Header, Body and Footer then
                    // hold the values that ExtractKeyParameters assigns to P, Q and G.
                    ReadCommandStage parameters = new ReadCommandStage();
                    parameters.Parse(codec.Prefix.Parameters.GetBytes());
                    text.Append(indent + ResponseParser.DecodeStringAlternate(0, 333558066, '°'));
                    // The ShortMessage buffer is shown first. It is the value that becomes DSA Y.
                    text.Append(FormatBytes(((ShortMessage)key).Buffer, indent + ResponseParser.DecodeStringFromTable(8, 851932839, 'z'), ResponseParser.DecodeStringFromTable(3, 851956693, 'Z'), false, width, separator));
                    text.Append(indent + ResponseParser.DecodeStringAlternate(1, 333558075, 'Ö'));
                    text.Append(FormatBytes(parameters.Header.Buffer, indent + ResponseParser.DecodeStringFromTable(4, 851932843, '²'), ResponseParser.DecodeStringFromTable(4, 851956690, '×'), false, width, separator));
                    text.Append(indent + MelmeTro.core.MIMEPart.DecodeString(null, 0, '2', 278951369));
                    text.Append(FormatBytes(parameters.Body.Buffer, indent + ResponseParser.DecodeStringFromTable(6, 851932841, '²'), ResponseParser.DecodeStringFromTable(2, 851956692, '\u00A0'), false, width, separator));
                    text.Append(indent + ReturnValueCommand.DecodeTableEntry(1079326750, 10, 2, 14L));
                    text.Append(FormatBytes(parameters.Footer.Buffer, indent + ResponseParser.DecodeStringFromTable(5, 851932842, 'u'), ResponseParser.DecodeStringFromTable(6, 851956688, 'n'), false, width, separator));
                }
                catch (Exception)
                {
                    text.Append(indent + nsoftware.IPWorks.ECertMgr.DecodeString(width, 1, 675247970));
                }
            }
            else
            {
                text.Append(indent + DaemonDataSourceFactory.ResolveName('\u008B', 4, 1485165229, typeof(MelmeTro.core.IDataConnectionEvents)));
                // Here the byte width is fixed at 16 and does not use the width argument, and the
                // separator is a fixed string rather than the caller's.
                text.Append(FormatBytes(((MessageBase)key).Buffer, indent + ResponseParser.DecodeStringFromTable(8, 851932839, '$'), ResponseParser.DecodeStringFromTable(4, 851956690, '\u0008'), false, 16, DaemonDataSourceFactory.ResolveName('ü', 3, 1485138571, typeof(LookupTables.FixedBlock5))));
            }
            return text.ToString();
        }

        /// <summary>
        /// The result is returned boxed as object, either RSAParameters or DSAParameters, so
        /// callers must test its type. Any failure while reading the components is rethrown as
        /// AppException with code 0, and the original exception is not attached.
        /// </summary>
        public static object ExtractKeyParameters(MessageCodec2 codec)
        {
            object key = codec.Fallback;
            if (key is RelayStage)
            {
                try
                {
                    RSAParameters rsaParameters = new RSAParameters();
                    // Only Modulus and Exponent are filled, so the result describes a public key
                    // only.
                    rsaParameters.Modulus = ((RelayStage)key).First.Buffer;
                    rsaParameters.Exponent = ((RelayStage)key).Second.Buffer;
                    return rsaParameters;
                }
                catch (Exception)
                {
                    throw new AppException(0, TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTableSet), 8, 1094140449));
                }
            }
            if (key is ShortMessage)
            {
                try
                {
                    ReadCommandStage parameters = new ReadCommandStage();
                    // If Prefix or Parameters is null, or the bytes fail to parse, the catch below
                    // turns the error into an AppException.
                    parameters.Parse(codec.Prefix.Parameters.GetBytes());
                    DSAParameters dsaParameters = new DSAParameters();
                    dsaParameters.Y = ((ShortMessage)key).Buffer;
                    dsaParameters.P = parameters.Header.Buffer;
                    dsaParameters.Q = parameters.Body.Buffer;
                    dsaParameters.G = parameters.Footer.Buffer;
                    return dsaParameters;
                }
                catch (Exception)
                {
                    throw new AppException(0, MelmeTro.Formatters.toitalic.DecodeString(991498269, 'ø', 0));
                }
            }
            // Reached for every Fallback type other than RelayStage and ShortMessage, including
            // null, because the type tests fail on null.
            throw new AppException(0, TDS.Core.TDS_Token.DecodeCachedString(typeof(ConstantColumnNormalizer), 4, 1094140875));
        }

        /// <summary>
        /// The name is checked against six fixed candidates in order, and the first match returns
        /// its paired name. With no match it throws AppException, and the message contains the
        /// rejected name between two fixed strings.
        /// </summary>
        public static string ResolveAlgorithmName(string name)
        {
            if (SmpSessionTable.KeysEqual<string, string>(name, nsoftware.IPWorks.ECertMgr.DecodeString(11, 3, 675233643), '\u032A', '\u0344'))
            {
                return ReturnValueCommand.DecodeTableEntry(1079448487, 29, 4, 6L);
            }
            if (SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringFromTable(3, 851921771, 'ï'), '\u0243', '\u022D'))
            {
                return ResponseParser.DecodeStringAlternate(0, 333546373, 'N');
            }
            if (SmpSessionTable.KeysEqual<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedSocketChannel), 7, 1094134336), '\u03BD', '\u03D3'))
            {
                return ReturnValueCommand.DecodeTableEntry(1079448491, 13, 8, 3L);
            }
            if (SmpSessionTable.KeysEqual<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079439722, 1, 1, 3L), '\u02F8', '\u0296'))
            {
                return ResponseParser.DecodeStringAlternate(2, 333546375, '\u0094');
            }
            if (SmpSessionTable.KeysEqual<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.dayofyear), 2, 1094134378), '\u01CE', '\u01A0'))
            {
                return nsoftware.IPWorks.ECertMgr.DecodeString(5, 6, 675225976);
            }
            if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.Formatters.toitalic.DecodeString(991517248, '\u000B', 3), '\u01F0', '\u019E'))
            {
                return MelmeTro.Formatters.toitalic.DecodeString(991511229, '¸', 7);
            }
            throw new AppException(0, StringResolver.DecodeString(6L, null, 994089665, 6) + name + TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.ACOS), 5, 1094158635));
        }

        /// <summary>
        /// The output is one outer sequence that holds a scheme description and then an octet
        /// string of the processed data. The salt and IV placed in the header are the same values
        /// handed to DecryptBlock, so whoever reads the header can rebuild its inputs.
        /// </summary>
        public static byte[] EncryptPayload(string password, byte[] data)
        {
            // The iteration count is written into the header and is also passed to DecryptBlock,
            // so both must keep the same value.
            int iterations = 2048;
            string schemeName = StringResolver.DecodeString(7L, null, 994091118, 3);
            string kdfName = ResponseParser.DecodeStringAlternate(3, 333550908, '\u0008');
            string cipherName = ReturnValueCommand.DecodeTableEntry(1079440150, 31, 0, 4L);
            // Salt and IV are 8 random bytes each and are new on every call, so two calls with
            // equal input give different output.
            byte[] salt = CryptoHelpers.CreateRandomBytes(8);
            byte[] iv = CryptoHelpers.CreateRandomBytes(8);

            // The innermost sequence holds the salt and then the iteration count. Each buffer is
            // wrapped before it is appended to its parent, so the nesting closes from the inside
            // out.
            ByteBuffer4 kdfParameters = new ByteBuffer4();
            kdfParameters.WriteOctetString(salt);
            kdfParameters.WriteInteger(iterations);
            kdfParameters.WrapSequence();

            ByteBuffer4 kdf = new ByteBuffer4();
            kdf.WriteObjectIdentifier(kdfName);
            kdf.Append(kdfParameters);
            kdf.WrapSequence();

            // The scheme parameters are wrapped only after both the KDF and the cipher sequences
            // have been appended, so they sit side by side inside one sequence.
            ByteBuffer4 schemeParameters = new ByteBuffer4();
            schemeParameters.Append(kdf);

            ByteBuffer4 cipher = new ByteBuffer4();
            cipher.WriteObjectIdentifier(cipherName);
            cipher.WriteOctetString(iv);
            cipher.WrapSequence();
            schemeParameters.Append(cipher);
            schemeParameters.WrapSequence();

            ByteBuffer4 scheme = new ByteBuffer4();
            scheme.WriteObjectIdentifier(schemeName);
            scheme.Append(schemeParameters);
            scheme.WrapSequence();

            ByteBuffer4 result = new ByteBuffer4();
            result.Append(scheme);
            // The data is processed only after the header is built. Its output is stored as the
            // last element of the outer sequence.
            byte[] encrypted = DecryptBlock(data, password, StringResolver.DecodeString(2L, null, 994137793, 6), salt, StringResolver.DecodeString(0L, null, 994140115, 5), iterations, iv);
            result.WriteOctetString(encrypted);
            result.WrapSequence();
            return result.ToArray();
        }

        /// <summary>
        /// Key text that contains the marker is loaded as RSA, and any other text is loaded as DSA.
        /// Each component is copied with ToByteArray, and a component the loader left null stays
        /// null.
        /// </summary>
        public static string ImportKeyString(string keyText, string password)
        {
            byte[] keyData;
            if (EvdeFen.Functions.ACOS.Contains<string, string>(keyText, nsoftware.IPWorks.ECertMgr.DecodeString(5, 5, 675227300), ':', 78))
            {
                // The text is turned into bytes with EncodeDefault and passed with a label to
                // DecodeSecured before EncryptedSession parses it.
                keyData = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(keyText), ResponseParser.DecodeStringFromTable(8, 851931992, '\u0018'));
                EncryptedSession rsaKey = new EncryptedSession(keyData, ResponseParser.DecodeStringAlternate(8, 333513050, 'Á'));
                RSAParameters rsaParameters = new RSAParameters();
                rsaParameters.Exponent = rsaKey.Salt == null ? null : rsaKey.Salt.ToByteArray();
                rsaParameters.Modulus = rsaKey.Key == null ? null : rsaKey.Key.ToByteArray();
                rsaParameters.D = rsaKey.Nonce == null ? null : rsaKey.Nonce.ToByteArray();
                rsaParameters.DP = rsaKey.Digest == null ? null : rsaKey.Digest.ToByteArray();
                rsaParameters.DQ = rsaKey.Signature == null ? null : rsaKey.Signature.ToByteArray();
                rsaParameters.P = rsaKey.Tag == null ? null : rsaKey.Tag.ToByteArray();
                rsaParameters.Q = rsaKey.Token == null ? null : rsaKey.Token.ToByteArray();
                rsaParameters.InverseQ = rsaKey.Checksum == null ? null : rsaKey.Checksum.ToByteArray();
                // With a null or empty password the key string is returned without any protection.
                if (StringDecoder.IsNullOrEmpty(password))
                {
                    return ExportRsaKeyString(rsaParameters);
                }
                // With a password, the exported key string goes through the same byte conversion
                // again, is passed with a label and the password to DecryptEnvelope, and the
                // resulting bytes are turned back into a string by DecodeAll.
                byte[] encrypted = DecryptEnvelope(StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(ExportRsaKeyString(rsaParameters)), ResponseParser.DecodeStringFromTable(7, 851931991, 'Ø')), ResponseParser.DecodeStringFromTable(7, 851931991, 'Å'), password);
                return StringDecoder.DecodeAll(encrypted);
            }

            keyData = StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(keyText), TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlSelectUnionStatement), 3, 1094133296));
            DsaPrivateKeyLoader dsaKey = new DsaPrivateKeyLoader(keyData, ResponseParser.DecodeStringAlternate(6, 333513044, '±'));
            DSAParameters dsaParameters = new DSAParameters();
            // The DSA fields are filled from the loader properties exactly as written here, and
            // those property names do not match the DSA fields they fill.
            dsaParameters.P = dsaKey.P == null ? null : dsaKey.P.ToByteArray();
            dsaParameters.Q = dsaKey.InverseQ == null ? null : dsaKey.InverseQ.ToByteArray();
            dsaParameters.G = dsaKey.D == null ? null : dsaKey.D.ToByteArray();
            dsaParameters.X = dsaKey.Q == null ? null : dsaKey.Q.ToByteArray();
            dsaParameters.Y = dsaKey.Exponent == null ? null : dsaKey.Exponent.ToByteArray();
            if (StringDecoder.IsNullOrEmpty(password))
            {
                return ExportDsaKeyString(dsaParameters);
            }
            // This follows the same password path as the RSA branch, but calls ExportDsaKeyString
            // and uses different label strings.
            byte[] encryptedDsa = DecryptEnvelope(StringDecoder.DecodeSecured(StringDecoder.EncodeDefault(ExportDsaKeyString(dsaParameters)), TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.IndexCollection), 3, 1094133296)), TDS.Core.TDS_Token.DecodeCachedString(typeof(MySQL.Core.MySqlFieldPacket), 7, 1094133300), password);
            return StringDecoder.DecodeAll(encryptedDsa);
        }
    }
}
