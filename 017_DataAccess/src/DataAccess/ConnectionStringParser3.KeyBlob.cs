/*
 * Reads a password-protected private key blob and builds a key object from it. ParseKeyBlob walks
 * a length-prefixed buffer field by field and takes the salt and round count from the header. It
 * calls DeriveKeyAndIv to turn the password into a 32-byte key and a 16-byte IV. It decrypts the
 * private section in place when needed, then picks an RSA, DSA or other key loader from the
 * key-type text. Every failure reaches the caller as an AppException.
 */
using System;
using System.Security.Cryptography;

#pragma warning disable  RECS0165

namespace DataAccess
{

    internal partial class ConnectionStringParser3 : DataChannelBase, IClientSession
    {
        /// <summary>
        /// Derives output bytes from password a, salt c and round count d into e (from offset 0)
        /// and f (from offset 32), only when name b matches the expected constant. Otherwise it
        /// returns early and leaves e and f unchanged.
        /// </summary>
        internal static void DeriveKeyAndIv(string a, string b, byte[] c, int d, byte[] e, byte[] f)
        {
            // A set DataChannelBase.CachedValue blocks derivation outright, before any name check.
            if (DataChannelBase.CachedValue)
            {
                throw new CryptographicException(MelmeTro.Formatters.toitalic.DecodeString(991502806, 'ï', 5));
            }

            if (!StringDecoder.EqualsIgnoreCase(b, StringResolver.DecodeString(7L, null, 994091127, 3)))
            {
                return;
            }

            // With 48 output bytes and 32-byte blocks, num2 = (48 + 31) / 32 = 2 blocks and
            // perBlock = (48 + 1) / 2 = 24 bytes are taken from each block. total keeps the
            // original 48 as the bound while num counts down.
            byte[] bytes = new byte[48];
            byte[] block = new byte[32];
            byte[] round = new byte[32];
            int num = 48;
            int num2 = (num + 32 - 1) / 32;
            int perBlock = (num + num2 - 1) / num2;
            int total = num;

            // The password is hashed once up front. Every block then reuses the same hash object,
            // so it is reset before each use.
            HashAlgorithm hash = CryptoHelpers.CreateHash(MelmeTro.core.MIMEPart.DecodeString(null, 4, 'ñ', 278921297)) as HashAlgorithm;
            MelmeTro.Formatters.toupper.ResetHash<HashAlgorithm>(hash, 742, 'ˢ');
            byte[] passwordBytes = StringDecoder.ToPasswordBytes(a) as byte[];
            execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, passwordBytes, 0, passwordBytes.Length, 907, 916);
            byte[] passwordHash = CryptoHelpers.ComputeHashBytes(hash) as byte[];

            // The salt buffer has four extra bytes at the end for the block counter j.
            byte[] salted = new byte[c.Length + 4];
            NetworkUtilities.CopyBytes(c, 0, salted, 0, c.Length);

            int j = 1;
            while (num > 0)
            {
                // Writes j in big-endian order after the salt, so block 1 appends 00 00 00 01 and
                // block 2 appends 00 00 00 02.
                salted[c.Length] = (byte)((j & 4278190080L) >> 24);
                salted[c.Length + 1] = (byte)((j & 16711680) >> 16);
                salted[c.Length + 2] = (byte)((j & 65280) >> 8);
                salted[c.Length + 3] = (byte)(j & 255);

                MelmeTro.Formatters.toupper.ResetHash<HashAlgorithm>(hash, 420, 'Ơ');
                execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, salted, 0, salted.Length, 637, 610);
                byte[] digest = CryptoHelpers.ComputeHashBytes(hash) as byte[];
                // The first round combines the password hash with the digest of salt plus counter
                // into block. round keeps a copy so later rounds can chain from it.
                CipherHelper.CombineDigest(passwordHash, digest, block);
                ByteArrayBridge.CopyBlock<Array, Array>(block, 0, round, 0, round.Length, 690, 757);

                // Each further round hashes the previous round output, combines it with the
                // password hash again and XORs it into block. With d of 0 or 1 only the first
                // round runs.
                for (int k = 1; k < d; k++)
                {
                    MelmeTro.Formatters.toupper.ResetHash<HashAlgorithm>(hash, 335, 'ŋ');
                    execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, round, 0, round.Length, 897, 926);
                    digest = CryptoHelpers.ComputeHashBytes(hash) as byte[];
                    CipherHelper.CombineDigest(passwordHash, digest, round);
                    for (int l = 0; l < 32; l++)
                    {
                        block[l] ^= round[l];
                    }
                }

                // Caps the last block's share so the final pass never takes more bytes than
                // remain.
                if (perBlock > num)
                {
                    perBlock = num;
                }

                int copied = 0;
                while (copied < perBlock)
                {
                    // Output bytes are interleaved across blocks rather than concatenated. Block j
                    // = 1 fills indices 0, 2, …, 46 and block j = 2 fills 1, 3, …, 47.
                    int num4 = copied * num2 + (j - 1);
                    // Guards the interleaved index against running past the 48-byte buffer.
                    if (num4 >= total)
                    {
                        break;
                    }

                    bytes[num4] = block[copied];
                    copied++;
                }

                num -= copied;
                j++;
            }

            // Both copies come from the same 48 bytes. e takes its length from offset 0 and f
            // takes its length from offset 32, so 32 + 16 bytes use the whole buffer without
            // overlap.
            Array.Copy(bytes, 0, e, 0, e.Length);
            Array.Copy(bytes, 32, f, 0, f.Length);
        }

        /// <summary>
        /// Parses blob a using password b and passes c to whichever key object is built. It returns
        /// null when the key type matches none of the known names.
        /// </summary>
        private static SessionBase2 ParseKeyBlob(byte[] a, string b, string c)
        {
            SessionBase2 result4 = null;
            try
            {
                // These defaults apply when no salt or round fields are read. An empty salt and
                // zero rounds then reach DeriveKeyAndIv.
                byte[] salt = new byte[0];
                byte[] result2 = new byte[32];
                byte[] result3 = new byte[16];
                int iterations = 0;
                ByteBuffer3 dataReader = new ByteBuffer3(a);
                string text = dataReader.ReadString();
                // The leading string must match the expected marker, or parsing stops with an
                // AppException before anything else is read.
                if (!StringDecoder.EqualsIgnoreCase(text, MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u0094', 278934874)))
                {
                    throw new AppException(nsoftware.IPWorks.ECertMgr.DecodeString(10, 6, 675223957));
                }

                dataReader.ReadText();
                string text2 = dataReader.ReadText();
                // text2 decides two later steps: whether a salt and round count are read here, and
                // whether the private section is decrypted.
                if (!StringDecoder.EqualsIgnoreCase(text2, ResponseParser.DecodeStringFromTable(6, 851951742, 'Ü')))
                {
                    dataReader.ReadInt32();
                    salt = dataReader.ReadPrefixedBytes();
                    iterations = dataReader.ReadInt32();
                }
                else
                {
                    dataReader.ReadText();
                }

                dataReader.ReadInt32();
                dataReader.ReadInt32();
                // The key and IV are derived before the private section is reached, because that
                // section may need them for decryption.
                DeriveKeyAndIv(b, text2, salt, iterations, result2, result3);

                // text3 only controls how many fields are skipped. Each branch consumes the fields
                // for that type so the reader lands on the length that follows.
                string text3 = dataReader.ReadText();
                if (StringDecoder.EqualsIgnoreCase(text3, nsoftware.IPWorks.ECertMgr.DecodeString(11, 8, 675233543)))
                {
                    dataReader.ReadPrefixedBytes();
                    dataReader.ReadPrefixedBytes();
                }
                else if (StringDecoder.EqualsIgnoreCase(text3, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.sqlite3StatType), 2, 1094134049)))
                {
                    dataReader.ReadPrefixedBytes();
                    dataReader.ReadPrefixedBytes();
                    dataReader.ReadPrefixedBytes();
                    dataReader.ReadPrefixedBytes();
                    dataReader.ReadPrefixedBytes();
                }
                else if (StringMatcher3.MatchesText<string, string>(text3, MelmeTro.core.ConnectionOption.DecodeString(6, 1116050936, 2), 'ȑ', 'ɱ'))
                {
                    dataReader.ReadText();
                    dataReader.ReadPrefixedBytes();
                }
                else if (StringDecoder.EqualsIgnoreCase(text3, TDS.Core.TDS_Token.DecodeCachedString(typeof(KeyEnvelope), 5, 1094133429))
                    || StringDecoder.EqualsIgnoreCase(text3, StringResolver.DecodeString(7L, null, 994089336, 5)))
                {
                    dataReader.ReadPrefixedBytes();
                }

                // length is the byte count of the private section that follows.
                int length = dataReader.ReadInt32();
                if (StringDecoder.EqualsIgnoreCase(text2, StringResolver.DecodeString(15L, null, 994091127, 3)))
                {
                    SymmetricAlgorithm symmetricAlgorithm;
                    try
                    {
                        symmetricAlgorithm = CryptoHelpers.CreateSymmetric(MelmeTro.Formatters.toitalic.DecodeString(991527725, 'q', 4)) as SymmetricAlgorithm;
                    }
                    catch (Exception ex)
                    {
                        throw new AppException(271, AppException.GetMessage(ex));
                    }

                    // With no padding, TransformFinalBlock needs length to be a multiple of the
                    // cipher block size. Any other length throws a CryptographicException, which
                    // is wrapped below.
                    CryptoHelpers.ApplyCipherMode(symmetricAlgorithm, CipherMode.CBC);
                    CryptoHelpers.ApplyPaddingMode(symmetricAlgorithm, PaddingMode.None);
                    ICryptoTransform transform = (ICryptoTransform)EncryptorEventHandler.CreateDecryptor<SymmetricAlgorithm>(symmetricAlgorithm, result2, result3, 440, 401);
                    byte[] array7 = transform.TransformFinalBlock(dataReader.ReadByteArray(length), 0, length);
                    // Reset followed by CopyFrom swaps the reader's contents for the plaintext, so
                    // the reads below parse decrypted data from its start.
                    dataReader.Reset();
                    dataReader.CopyFrom(array7, 0, array7.Length);
                }

                // These two integers are read and discarded before the key-type text.
                dataReader.ReadInt32();
                dataReader.ReadInt32();
                string s = dataReader.ReadText();
                if (StringDecoder.EqualsIgnoreCase(s, nsoftware.IPWorks.ECertMgr.DecodeString(10, 4, 675233547)))
                {
                    // RSA parts are read in the blob's order (modulus, exponent, D, InverseQ, P,
                    // Q) and assigned by name, so the reads must stay in this sequence.
                    RSAParameters parameters = default(RSAParameters);
                    parameters.Modulus = dataReader.ReadPrefixedBytes();
                    parameters.Exponent = dataReader.ReadPrefixedBytes();
                    parameters.D = dataReader.ReadPrefixedBytes();
                    parameters.InverseQ = dataReader.ReadPrefixedBytes();
                    parameters.P = dataReader.ReadPrefixedBytes();
                    parameters.Q = dataReader.ReadPrefixedBytes();
                    result4 = new RsaParametersLoader(parameters, c);
                }
                else if (StringDecoder.EqualsIgnoreCase(s, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.CellInfo), 8, 1094134059)))
                {
                    // DSA parts are read in the blob's order P, Q, G, Y, X.
                    DSAParameters dsaParameters = default(DSAParameters);
                    dsaParameters.P = dataReader.ReadPrefixedBytes();
                    dsaParameters.Q = dataReader.ReadPrefixedBytes();
                    dsaParameters.G = dataReader.ReadPrefixedBytes();
                    dsaParameters.Y = dataReader.ReadPrefixedBytes();
                    dsaParameters.X = dataReader.ReadPrefixedBytes();
                    result4 = new DsaParametersLoader(dsaParameters, c);
                }
                else if (StringMatcher3.MatchesText<string, string>(s, MelmeTro.core.ConnectionOption.DecodeString(15, 1116050939, 1), '\u0088', 'è'))
                {
                    // The curve name is resolved to an alias first, because ParseKeyPair needs
                    // that alias to read the key point. The following field becomes the BigNumber.
                    string alias = DbSessionWrapper.ResolveAlias(dataReader.ReadText()) as string;
                    KeyPair keyPair = DbSessionWrapper.ParseKeyPair(dataReader.ReadPrefixedBytes(), alias) as KeyPair;
                    BigNumber number = new BigNumber(1, dataReader.ReadPrefixedBytes());
                    result4 = new PackageEntry(alias, keyPair, number, c);
                }
                else if (StringDecoder.EqualsIgnoreCase(s, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.REPLICATE), 0, 1094133424)))
                {
                    byte[] publicKey = dataReader.ReadPrefixedBytes();
                    byte[] privateData = dataReader.ReadPrefixedBytes();
                    string keyName = dataReader.ReadText();
                    // Only the first 32 bytes of the private field are kept for this type.
                    byte[] privateKey = new byte[32];
                    TimeHelper.CopyBlock(privateData, 0, privateKey, 0, 32);
                    result4 = new MessagePart(3, publicKey, privateKey, keyName, c);
                }
                else if (StringDecoder.EqualsIgnoreCase(s, StringResolver.DecodeString(11L, null, 994089339, 6)))
                {
                    byte[] publicKey = dataReader.ReadPrefixedBytes();
                    byte[] privateData = dataReader.ReadPrefixedBytes();
                    string keyName = dataReader.ReadText();
                    // This type keeps the first 57 bytes of the private field and passes 4 where
                    // the previous branch passes 3.
                    byte[] privateKey = new byte[57];
                    TimeHelper.CopyBlock(privateData, 0, privateKey, 0, 57);
                    result4 = new MessagePart(4, publicKey, privateKey, keyName, c);
                }
            }
            catch (AppException)
            {
                // Rethrowing AppException as is stops the general handler below from wrapping
                // errors this method already raised, such as a wrong marker.
                throw;
            }
            catch (CryptographicException ex)
            {
                // Cryptographic failures, such as a bad block length, get code 271 and a prefixed
                // message.
                throw new AppException(271, QueryPreparationStatement.ConcatenateValues<string, string>(
                    ResponseParser.DecodeStringAlternate(8, 333550878, '\u0002'), AppException.GetMessage(ex), 630, 608));
            }
            catch (Exception ex)
            {
                // Any other exception, such as a read past the end of the buffer, is also reported
                // with code 271.
                throw new AppException(271, ResponseParser.DecodeStringAlternate(1, 333550871, '\u0081') + AppException.GetMessage(ex));
            }

            return result4;
        }
    }
}
