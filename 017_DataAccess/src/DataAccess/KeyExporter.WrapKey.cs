/*
 * Serializes a key held in a KeyBlob into a labelled text document made of the key type, an
 * encryption name, a comment, encoded public and private sections and a hex MAC. The public and
 * private sections are built as two separate ByteBuffer3 blobs, with a different field layout for
 * each key type. When the passphrase is non-empty, the private blob is padded to a 16-byte
 * multiple, the MAC key takes in the passphrase, and the private blob is encrypted before
 * encoding. The MAC is computed over the plaintext, padded private blob, so padding must happen
 * before both the MAC and the encryption steps.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
    internal sealed partial class KeyExporter
    {
        /// <summary>
        /// Returns the whole document as bytes via StringDecoder.EncodeDefault. Unsupported key
        /// types, unknown curve indexes and cryptographic failures all surface as AppException.
        /// </summary>
        public static byte[] WrapKey(KeyBlob key, string passphrase, string comment)
        {
            // keyType holds this default only until a type branch assigns its own value; the
            // type-3 branch with an unknown curve throws before using it.
            string keyType = ResponseParser.DecodeStringAlternate(0, 333513042, 'Î');
            string keyComment = comment;
            string encryption;
            // The encryption name is picked once here and reused later in the MAC input, in the
            // document header and in the case-insensitive check that chooses the cipher.
            if (execmodel.ExistsExecutor.GetLength<string>(passphrase, '˙', '˭') > 0)
            {
                encryption = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.j2cs.Converter), 4, 1094134424);
            }
            else
            {
                encryption = ResponseParser.DecodeStringFromTable(2, 851951738, ')');
            }
            // privateBlob collects the secret fields and publicBlob the public ones; both are
            // later written into the MAC input as length-prefixed blobs.
            ByteBuffer3 privateBlob = new ByteBuffer3();
            ByteBuffer3 publicBlob = new ByteBuffer3();
            DateValue date = new DateValue();
            int type = key.KeyType;
            if (type == 1)
            {
                keyType = nsoftware.IPWorks.ECertMgr.DecodeString(1, 6, 675233545);
                // An empty comment is replaced by a fixed prefix joined with the current local
                // date, so the header never carries an empty comment; each key type uses its own
                // prefix.
                if (execmodel.ExistsExecutor.GetLength<string>(keyComment, 'Ç', 'ó') == 0)
                {
                    keyComment = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(2, 1116068414, 2), date.FormatLocal(StringResolver.DecodeString(9L, null, 994086318, 4)), 780, 794);
                }
                publicBlob.WriteString(nsoftware.IPWorks.ECertMgr.DecodeString(11, 3, 675233548));
                // The public blob holds the exponent before the modulus, and the private blob
                // holds D, P, Q and then InverseQ; any reader of this output depends on this
                // order.
                publicBlob.WriteBlob(key.RsaParameters.Exponent);
                publicBlob.WriteBlob(key.RsaParameters.Modulus);
                privateBlob.WriteBlob(key.RsaParameters.D);
                privateBlob.WriteBlob(key.RsaParameters.P);
                privateBlob.WriteBlob(key.RsaParameters.Q);
                privateBlob.WriteBlob(key.RsaParameters.InverseQ);
            }
            else if (type == 2)
            {
                keyType = TDS.Core.TDS_Token.DecodeCachedString(typeof(QueryEvaluationResult3), 6, 1094134053);
                if (execmodel.ExistsExecutor.GetLength<string>(keyComment, 'ɀ', 'ɴ') == 0)
                {
                    keyComment = QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(5, 851907162, '^'), date.FormatLocal(StringResolver.DecodeString(15L, null, 994086316, 6)), 732, 714);
                }
                publicBlob.WriteString(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.FROM_DAYS), 1, 1094134050));
                // The DSA public part stores P, Q, G and Y, and only X goes into the private part.
                publicBlob.WriteBlob(key.DsaParameters.P);
                publicBlob.WriteBlob(key.DsaParameters.Q);
                publicBlob.WriteBlob(key.DsaParameters.G);
                publicBlob.WriteBlob(key.DsaParameters.Y);
                privateBlob.WriteBlob(key.DsaParameters.X);
            }
            else if (type == 3)
            {
                if (execmodel.ExistsExecutor.GetLength<string>(keyComment, '˩', '˝') == 0)
                {
                    keyComment = QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.DecodeString(15, 4, 675248018), date.FormatLocal(StringResolver.DecodeString(9L, null, 994086315, 1)), 416, 438);
                }
                // The curve index from key.PublicKey.Position picks both keyType and the two
                // identifier strings at the head of the public blob; only 0, 1 and 2 are accepted.
                int curve = key.PublicKey.Position;
                if (curve == 0)
                {
                    keyType = nsoftware.IPWorks.ECertMgr.DecodeString(4, 7, 675223948);
                    publicBlob.WriteString(nsoftware.IPWorks.ECertMgr.DecodeString(5, 0, 675223947));
                    publicBlob.WriteString(MelmeTro.Formatters.toitalic.DecodeString(991516676, 'ø', 8));
                }
                else if (curve == 1)
                {
                    keyType = TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.smdxNext), 1, 1094140904);
                    publicBlob.WriteString(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.AddColumnAction), 8, 1094140897));
                    publicBlob.WriteString(DaemonDataSourceFactory.ResolveName('\u0008', 1, 1485169465, typeof(ParameterNameDialect)));
                }
                else if (curve == 2)
                {
                    keyType = TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.DoubleDifference), 0, 1094140819);
                    publicBlob.WriteString(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IIpinfoEvents), 2, 1094140817));
                    publicBlob.WriteString(ReturnValueCommand.DecodeTableEntry(1079440352, 26, 8, 15L));
                }
                else
                {
                    throw new AppException(283, ResponseParser.DecodeStringAlternate(8, 333547717, '+'));
                }
                // The public point is built from the key's Trailer and Digest together with the
                // curve index, then stored as a single blob after the two identifier strings.
                byte[] point = DbSessionWrapper.ModularExponentiate(key.PublicKey.Trailer, key.PublicKey.Digest, curve);
                publicBlob.WriteBlob(point);
                privateBlob.WriteBlob(key.PublicKey.Header);
            }
            else if (type == 4)
            {
                byte[] publicBytes = key.PrivateKey.Checksum;
                string algorithm;
                // Position 3 selects one of two algorithm names, and the same test later picks the
                // matching default-comment prefix, so the two choices always agree.
                if (key.PrivateKey.Position == 3)
                {
                    algorithm = TDS.Core.TDS_Token.DecodeCachedString(typeof(BinaryExpression), 1, 1094133425);
                }
                else
                {
                    algorithm = StringResolver.DecodeString(2L, null, 994089339, 6);
                }
                keyType = algorithm;
                if (execmodel.ExistsExecutor.GetLength<string>(keyComment, '͆', 'Ͳ') == 0)
                {
                    string prefix;
                    if (key.PrivateKey.Position == 3)
                    {
                        prefix = nsoftware.IPWorks.ECertMgr.DecodeString(2, 5, 675248030);
                    }
                    else
                    {
                        prefix = MelmeTro.core.MIMEPart.DecodeString(null, 4, '\u0013', 278951367);
                    }
                    keyComment = QueryPreparationStatement.ConcatenateValues<string, string>(prefix, date.FormatLocal(StringResolver.DecodeString(5L, null, 994086315, 1)), 499, 485);
                }
                publicBlob.WriteString(algorithm);
                publicBlob.WriteBlob(publicBytes);
                byte[] privateBytes = key.PrivateKey.Signature;
                // The private bytes are written as an explicit Int32 length followed by the raw
                // bytes, giving a length-prefixed field built by hand.
                privateBlob.WriteInt32(privateBytes.Length);
                privateBlob.WriteBytes(privateBytes);
            }
            else
            {
                throw new AppException(ResponseParser.DecodeStringAlternate(0, 333558076, 'Ý'));
            }

            if (execmodel.ExistsExecutor.GetLength<string>(passphrase, 'Í', 'ù') > 0)
            {
                // Rounds the private blob length up to the next multiple of 16. For example, 37
                // bytes gives (37 + 15) / 16 * 16 = 48, so 11 padding bytes are added, while 48
                // bytes stays at 48 with no padding.
                int paddedLength = (privateBlob.GetLength() + 16 - 1) / 16 * 16;
                int padding = paddedLength - privateBlob.GetLength();
                if (padding > 0)
                {
                    try
                    {
                        // The padding bytes are the first 'padding' bytes of a hash of the current
                        // private blob, so they depend on the key content. This keeps the length a
                        // multiple of 16, which the later no-padding CBC encryption needs.
                        byte[] hash = HashDigest.ProtectWithKey(ReturnValueCommand.DecodeTableEntry(1079448487, 13, 4, 0L), privateBlob.ToArray());
                        privateBlob.WriteRange(hash, 0, padding);
                    }
                    catch (CryptographicException ex)
                    {
                        throw new AppException(283, AppException.GetMessage(ex));
                    }
                }
            }

            string mac;
            try
            {
                // The MAC key is a hash of a fixed text, with the passphrase appended only when it
                // is non-empty, so unprotected keys still get a MAC under a fixed key.
                ByteBuffer6 macKeyData = new ByteBuffer6();
                macKeyData.AppendText(MelmeTro.core.ConnectionOption.DecodeString(3, 1116068395, 8));
                if (execmodel.ExistsExecutor.GetLength<string>(passphrase, 'Ƙ', 'Ƭ') > 0)
                {
                    macKeyData.AppendText(passphrase);
                }
                // The MAC covers the type, encryption name, comment and both blobs in that order.
                // The private blob here is still plaintext but already padded, so changing the
                // padding or the field order changes the MAC.
                ByteBuffer3 macData = new ByteBuffer3();
                macData.WriteString(keyType);
                macData.WriteString(encryption);
                macData.WriteString(keyComment);
                macData.WriteBlob(publicBlob.ToArray());
                macData.WriteBlob(privateBlob.ToArray());
                KeyedHashAlgorithm hmac = CryptoHelpers.CreateKeyedHash(ResponseParser.DecodeStringAlternate(4, 333546601, 'u'));
                MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(hmac, 930, 'Φ');
                CryptoHelpers.ApplyHmacKey(hmac, HashDigest.ProtectWithKey(ReturnValueCommand.DecodeTableEntry(1079448483, 25, 0, 8L), macKeyData.GetBytes()));
                execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hmac, macData.ToArray(), 0, macData.GetLength(), 834, 861);
                // The finished HMAC output is stored as hex text and placed at the end of the
                // document.
                mac = StringDecoder.BytesToHex(CryptoHelpers.ComputeHashBytes(hmac));
            }
            catch (CryptographicException ex)
            {
                throw new AppException(283, AppException.GetMessage(ex));
            }

            ByteBuffer6 privateData = new ByteBuffer6();
            if (execmodel.ExistsExecutor.GetLength<string>(passphrase, 'Ϳ', '͋') > 0)
            {
                try
                {
                    // The 32-byte key and 16-byte IV are filled in only when the encryption name
                    // matches the one checked on the next line.
                    byte[] cipherKey = new byte[32];
                    byte[] iv = new byte[16];
                    byte[] payload = privateBlob.ToArray();
                    if (StringDecoder.EqualsIgnoreCase(encryption, TDS.Core.TDS_Token.DecodeCachedString(typeof(BlockEncoder2), 8, 1094134420)))
                    {
                        SymmetricAlgorithm cipher = CryptoHelpers.CreateSymmetric(MelmeTro.Formatters.toitalic.DecodeString(991527723, '\u00AD', 2));
                        ByteBuffer3 keyData = new ByteBuffer3();
                        // Two hashes of (Int32 counter, passphrase bytes) are taken, with counter
                        // 0 and then counter 1. The first 20 bytes of the first hash and the first
                        // 12 bytes of the second make up the 32-byte cipher key.
                        keyData.WriteInt32(0);
                        keyData.WriteBytes(StringDecoder.EncodeBytes(passphrase));
                        byte[] firstHash = HashDigest.ProtectWithKey(ReturnValueCommand.DecodeTableEntry(1079448485, 30, 6, 5L), keyData.ToArray());
                        // Reset clears the buffer so the second hash input starts with counter 1
                        // instead of being appended after the first input.
                        keyData.Reset();
                        keyData.WriteInt32(1);
                        keyData.WriteBytes(StringDecoder.EncodeBytes(passphrase));
                        byte[] secondHash = HashDigest.ProtectWithKey(ReturnValueCommand.DecodeTableEntry(1079448486, 5, 5, 2L), keyData.ToArray());
                        TimeHelper.CopyBlock(firstHash, 0, cipherKey, 0, 20);
                        TimeHelper.CopyBlock(secondHash, 0, cipherKey, 20, 12);
                        // The IV is all zeros and padding is disabled, so the ciphertext is
                        // exactly as long as the padded private blob.
                        ArrayUtilities.FillArray<byte>(iv, 0);
                        CryptoHelpers.ApplyCipherMode(cipher, CipherMode.CBC);
                        CryptoHelpers.ApplyPaddingMode(cipher, PaddingMode.None);
                        ICryptoTransform encryptor = nsoftware.IPWorksSSH.ESExec.CreateEncryptor<SymmetricAlgorithm>(cipher, cipherKey, iv, 827, '̥');
                        try
                        {
                            payload = encryptor.TransformFinalBlock(payload, 0, payload.Length);
                            privateData.AppendBytes(payload);
                        }
                        catch (Exception inner)
                        {
                            throw new AppException(283, AppException.GetMessage(inner));
                        }
                    }
                }
                catch (CryptographicException ex)
                {
                    throw new AppException(271, QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079326766, 22, 6, 9L), AppException.GetMessage(ex), 374, 352));
                }
            }
            else
            {
                // With no passphrase, the private section is the unpadded, unencrypted private
                // blob.
                privateData.AppendBytes(privateBlob.ToArray());
            }

            ArchiveReader2 publicEncoder = new ArchiveReader2(null, new object());
            ArchiveReader2 privateEncoder = new ArchiveReader2(null, new object());
            // Each section is passed through an ArchiveReader2 set up with position 1 and a buffer
            // size of 64, and then PumpWorker produces the encoded output read back below.
            publicEncoder.StoreSegment(publicBlob.ToArray(), 0, publicBlob.GetLength());
            publicEncoder.SetPosition(1);
            publicEncoder.SetBufferSize(64);
            publicEncoder.PumpWorker();
            privateEncoder.StoreSegment(privateData.GetBytes(), 0, privateData.GetLength());
            privateEncoder.SetPosition(1);
            privateEncoder.SetBufferSize(64);
            privateEncoder.PumpWorker();
            string publicText = StringDecoder.DecodeDefault(publicEncoder.GetStopRequested());
            // When the encoded text ends with the given marker, its last two characters are
            // removed so the text does not end the document line twice.
            if (StringMatcher3.EndsWith<string, string>(publicText, DaemonDataSourceFactory.ResolveName('\u001F', 7, 1485138185, typeof(MelmeTro.MIRORELIterator)), 'ί', 'ώ'))
            {
                publicText = StringDecoder.Substring(publicText, 0, execmodel.ExistsExecutor.GetLength<string>(publicText, '\u0380', 'δ') - 2);
            }
            string privateText = StringDecoder.DecodeDefault(privateEncoder.GetStopRequested());
            if (StringMatcher3.EndsWith<string, string>(privateText, DaemonDataSourceFactory.ResolveName('\u0014', 4, 1485138186, typeof(HandlerRegistry.SocketHandler)), '΄', 'ϥ'))
            {
                privateText = StringDecoder.Substring(privateText, 0, execmodel.ExistsExecutor.GetLength<string>(privateText, 'ĵ', 'ā') - 2);
            }

            // The document alternates fixed label strings with values: type, encryption, comment,
            // public line count and text, private line count and text, and finally the MAC.
            object[] parts = new object[17];
            parts[0] = ReturnValueCommand.DecodeTableEntry(1079326795, 30, 6, 13L);
            parts[1] = keyType;
            parts[2] = MelmeTro.Formatters.toitalic.DecodeString(991498323, '/', 8);
            parts[3] = encryption;
            parts[4] = ResponseParser.DecodeStringAlternate(5, 333558236, 'Ú');
            parts[5] = keyComment;
            parts[6] = DaemonDataSourceFactory.ResolveName('ë', 1, 1485165219, typeof(NativeApi.InitializeModuleDelegate));
            // The line count is the section length divided by 48 and rounded up. For example, 100
            // bytes gives (100 + 47) / 48 = 3 and 96 bytes gives 2.
            parts[7] = (publicBlob.GetLength() + 47) / 48;
            parts[8] = DaemonDataSourceFactory.ResolveName('\u0084', 2, 1485138188, typeof(RecordWriter7));
            parts[9] = publicText;
            parts[10] = ReturnValueCommand.DecodeTableEntry(1079326820, 5, 3, 3L);
            // This uses the length of privateData, which is the padded and encrypted data when a
            // passphrase is set, not the length of privateBlob.
            parts[11] = (privateData.GetLength() + 47) / 48;
            parts[12] = DaemonDataSourceFactory.ResolveName('?', 5, 1485138187, typeof(ParseToken));
            parts[13] = privateText;
            parts[14] = ReturnValueCommand.DecodeTableEntry(1079326872, 21, 3, 12L);
            parts[15] = mac;
            parts[16] = DaemonDataSourceFactory.ResolveName('+', 5, 1485138187, typeof(FileChecker));
            // The parts are joined as they are, so every separator and line break has to come from
            // the label strings themselves.
            return StringDecoder.EncodeDefault(string.Concat(parts));
        }
    }
}
