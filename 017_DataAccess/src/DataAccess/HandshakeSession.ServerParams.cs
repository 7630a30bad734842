/*
 * Parses a sequence of server handshake messages into the shared `context.LastSegment`, then sends
 * the client's reply. `ReadSessionItems` and `ReadByteBlock` check `context.Width` on entry and
 * mark a certificate as requested. The three key-parameter readers record the exact byte range
 * they parse and pass it to `VerifySignature` with an algorithm name chosen from cipher state and
 * a code that follows the range. They then store the result as `KeyExchange` or RSA parameters.
 * `RestoreSession` relies on the `CertificateRequested` flag set earlier to decide which messages
 * to write, and in what order.
 */
using System.Security.Cryptography;
using Community.CsharpSqlite;
using nsoftware.IPWorks;
using MelmeTro.core;
using MelmeTro.Formatters;
using TDS.Core;
namespace DataAccess
{
    internal sealed partial class HandshakeSession : IStreamCodec
    {
        /// <summary>
        /// `remaining` starts as the message body length and drops by every field read, including
        /// length bytes, so the optional trailing blocks can be detected and overruns rejected.
        /// </summary>
        private void ReadSessionItems(ByteBuffer3 buffer, int remaining)
        {
            FireStatus(ConnectionOption.DecodeString(0, 1116060403, 8));
            // This reader expects state 31; any other value is sent to `ReportError`.
            if (context.Width != 31)
            {
                ReportError(ReturnValueCommand.DecodeTableEntry(1079433696, 2, 4, 3L));
            }
            byte idLength = buffer.ReadByte();
            remaining--;
            context.LastSegment.SessionId = buffer.ReadByteArray(idLength);
            remaining -= idLength;
            ItemList offered = new ItemList();
            // `ReadSegment` returns the number of bytes it consumed; that count, not the item
            // count, is subtracted from `remaining`.
            int consumed = ReadSegment(buffer, 2, 2, offered);
            remaining -= consumed;
            int selected = 0;
            // The local list of acceptable values comes from the configured certificate; an empty
            // list aborts with error 40, naming `clientCertFile`.
            ItemList supported = ReadResultSet(certificate, clientCertFile) as ItemList;
            if (supported.CountItems() == 0)
            {
                ThrowProtocolError(40, QueryPreparationStatement.ConcatenateValues<string, string>(MIMEPart.DecodeString(null, 4, '\u0012', 278947390), clientCertFile, 964, 978));
            }
            // `break` leaves only the inner loop, so the last offered value that is also supported
            // wins. For offered [5, 7, 9] and supported [7, 9], `selected` becomes 7 and then 9.
            for (int h = 0; h < offered.CountItems(); h++)
            {
                int candidate = (int)offered.GetValueAt(h);
                for (int j = 0; j < supported.CountItems(); j++)
                {
                    if (candidate == (int)supported.GetValueAt(j))
                    {
                        selected = candidate;
                        break;
                    }
                }
            }
            // Zero is the "no match" sentinel, so a matching value of 0 would also land here.
            if (selected == 0)
            {
                ThrowProtocolError(109, DaemonDataSourceFactory.ResolveName('Â', 7, 1485152378, typeof(Sqlite3.sqlite3_mem_methods)));
            }
            if (isSecure)
            {
                WriteMessage(QueryPreparationStatement.ConcatenateValues<string, string>(TDS_Token.DecodeCachedString(typeof(Sqlite3.dxWalCallback), 1, 1094144987), CipherTables.ErrorMessageFor(selected), 135, 145));
            }
            // The negotiated value is kept on the segment for later record processing.
            context.LastSegment.ServerMacLength = selected;
            // Both blocks are optional. Each is read only while bytes remain, and anything left
            // after the second block is error 50. For example, if the list consumed the whole
            // message, both are skipped.
            if (remaining > 0)
            {
                ItemList firstIds = new ItemList();
                ItemList firstValues = new ItemList();
                consumed = ReadBlock(buffer, 2, 0, 2, firstIds, firstValues);
                remaining -= consumed;
            }
            if (remaining > 0)
            {
                ItemList secondIds = new ItemList();
                ItemList secondValues = new ItemList();
                consumed = ReadBlock(buffer, 2, 2, 2, secondIds, secondValues);
                remaining -= consumed;
                if (remaining > 0)
                {
                    ThrowProtocolError(50, ResponseParser.DecodeStringFromTable(7, 851931447, 'È'));
                }
            }
            // Advances the state and sets the flag that makes `RestoreSession` send the chain and
            // signed credentials.
            context.Width = 3;
            context.LastSegment.CertificateRequested = true;
        }
        /// <summary>
        /// Reads a one-byte count of one-byte type codes, then a 16-bit length of name data that is
        /// read past without being kept. It expects state 1.
        /// </summary>
        private void ReadByteBlock(ByteBuffer3 buffer, int length)
        {
            FireStatus(ConnectionOption.DecodeString(14, 1116060411, 0));
            if (context.Width != 1)
            {
                ReportError(ReturnValueCommand.DecodeTableEntry(1079433700, 5, 0, 8L));
            }
            int typeCount = buffer.ReadByte() & 65535;
            int[] types = new int[typeCount];
            for (int i = 0; i < typeCount; i++)
            {
                types[i] = buffer.ReadByte();
            }
            int namesLength = buffer.ReadInt16();
            buffer.ReadByteArray(namesLength);
            context.LastSegment.CertificateRequested = true;
        }
        /// <summary>
        /// The block must start with type byte 3, followed by a 16-bit identifier and a point with
        /// a one-byte length. The bytes from `start` to `end` are the data the signature covers.
        /// </summary>
        private void ReadTaggedValue(ByteBuffer3 buffer, int length)
        {
            object hash = BlockHashBase.CreateCombined();
            int start = buffer.GetPosition();
            byte curveType = buffer.ReadByte();
            if (curveType != 3)
            {
                throw new AppException(SQLBrokerSettingsBuilder.ConcatenateValues<object, object>(ECertMgr.DecodeString(length, 7, 675235125), curveType, 'Ώ', 989));
            }
            int curveId = buffer.ReadInt16() & 65535;
            FireStatus(QueryPreparationStatement.ConcatenateValues<string, string>(ConnectionOption.DecodeString(length, 1116060215, 1), CipherTables.CodeToDescription(curveId), 624, 614));
            byte[] point = buffer.ReadByteArray(buffer.ReadByte() & 255);
            // `CreateCombined` must yield a `BlobSessionStore`, or this cast throws
            // `InvalidCastException`.
            BlobSessionStore store = (BlobSessionStore)hash;
            store.Apply(curveId, false);
            store.FeedBytes(point);
            // `end` is taken before any algorithm bytes are read, so those bytes stay outside
            // `signedData`.
            int end = buffer.GetPosition();
            byte[] signedData = (byte[])buffer.CopyRange(start, end - start);
            // Verification happens only when `IsModeAllowed` is false. The default name depends on
            // whether the read cipher is initialized.
            if (!context.LastSegment.ReadCipher.Inner.IsModeAllowed())
            {
                string algorithm = context.LastSegment.ReadCipher.Inner.IsInitialized()
                    ? ReturnValueCommand.DecodeTableEntry(1079442564, 6, 5, 5L)
                    : ReturnValueCommand.DecodeTableEntry(1079448483, 27, 0, 1L);
                if (context.LastSegment.IsTls12())
                {
                    // Two bytes precede the signature; only the first selects the name. Codes 1–6
                    // map to fixed names, and any other code keeps the default.
                    int hashAlgorithm = buffer.ReadByte();
                    buffer.ReadByte();
                    if (hashAlgorithm == 1)
                    {
                        algorithm = ReturnValueCommand.DecodeTableEntry(1079458856, 10, 5, 11L);
                    }
                    else if (hashAlgorithm == 2)
                    {
                        algorithm = ReturnValueCommand.DecodeTableEntry(1079448486, 5, 5, 13L);
                    }
                    else if (hashAlgorithm == 3)
                    {
                        algorithm = DaemonDataSourceFactory.ResolveName('U', 5, 1485170891, typeof(MelmeTro.MIRORELEventService));
                    }
                    else if (hashAlgorithm == 4)
                    {
                        algorithm = ResponseParser.DecodeStringAlternate(3, 333546374, '\u0085');
                    }
                    else if (hashAlgorithm == 5)
                    {
                        algorithm = ECertMgr.DecodeString(length, 0, 675225982);
                    }
                    else if (hashAlgorithm == 6)
                    {
                        algorithm = toitalic.DecodeString(991511229, '\u0018', 7);
                    }
                }
                VerifySignature(signedData, buffer, algorithm);
            }
            // `as` yields null if the store is not a `BlockHashBase`, leaving `KeyExchange` null.
            context.LastSegment.KeyExchange = hash as BlockHashBase;
        }
        private void ReadSessionKey(ByteBuffer3 buffer, int length)
        {
            BlockHashBase keyHash = BlockHashBase.CreateForward() as BlockHashBase;
            int start = buffer.GetPosition();
            // Three fields, each with a 16-bit length, are read in fixed order into the buffer,
            // the input bytes, and the fed data.
            keyHash.SetBuffer(buffer.ReadByteArray(buffer.ReadInt16()));
            keyHash.SetInputBytes(buffer.ReadByteArray(buffer.ReadInt16()));
            keyHash.FeedBytes(buffer.ReadByteArray(buffer.ReadInt16()));
            // Unless `useCompression` is set, the first field must be at least 1024 bits. A
            // 96-byte value is 768 bits, which triggers alert (2, 47) and `AppException` 286.
            bool strongEnough = useCompression || keyHash.GetBufferBytes().Length * 8 >= 1024;
            if (!strongEnough)
            {
                WriteAlert(2, 47);
                throw new AppException(286, MIMEPart.DecodeString(null, 8, '¶', 278936318));
            }
            int end = buffer.GetPosition();
            byte[] signedData = (byte[])buffer.CopyRange(start, end - start);
            if (!context.LastSegment.ReadCipher.Inner.IsModeAllowed())
            {
                string algorithm = context.LastSegment.ReadCipher.Inner.IsInitialized()
                    ? ReturnValueCommand.DecodeTableEntry(1079442569, 7, 8, 12L)
                    : ReturnValueCommand.DecodeTableEntry(1079448487, 10, 4, 11L);
                // The 16-bit code follows the signed range. If the cipher is initialized, its
                // name, or the `SecurityLevel` 2 name, replaces the default. Codes 513, 1025 and
                // 1537 then override everything, and other codes keep the earlier choice.
                if (context.LastSegment.IsTls12())
                {
                    int signatureAlgorithm = buffer.ReadInt16();
                    if (context.LastSegment.ReadCipher.Inner.IsInitialized())
                    {
                        algorithm = ResponseParser.DecodeStringAlternate(0, 333546373, 'Î');
                        if (context.LastSegment.SecurityLevel == 2)
                        {
                            algorithm = ECertMgr.DecodeString(length, 4, 675225978);
                        }
                    }
                    if (signatureAlgorithm == 513)
                    {
                        algorithm = ReturnValueCommand.DecodeTableEntry(1079448480, 31, 3, 5L);
                    }
                    if (signatureAlgorithm == 1025)
                    {
                        algorithm = ResponseParser.DecodeStringAlternate(3, 333546374, 'z');
                    }
                    if (signatureAlgorithm == 1537)
                    {
                        algorithm = toitalic.DecodeString(991511231, 'n', 5);
                    }
                }
                VerifySignature(signedData, buffer, algorithm);
            }
            context.LastSegment.KeyExchange = keyHash;
        }
        /// <summary>
        /// Unlike the other key readers, this one verifies the signature unconditionally, and it
        /// does so before the modulus and exponent are stored.
        /// </summary>
        private void ReadRsaParameters(ByteBuffer3 buffer, int length)
        {
            RSAParameters parameters = new RSAParameters();
            int start = buffer.GetPosition();
            parameters.Modulus = buffer.ReadByteArray(buffer.ReadInt16());
            parameters.Exponent = buffer.ReadByteArray(buffer.ReadInt16());
            int end = buffer.GetPosition();
            byte[] signedData = (byte[])buffer.CopyRange(start, end - start);
            string algorithm = context.LastSegment.ReadCipher.Inner.IsInitialized()
                ? ReturnValueCommand.DecodeTableEntry(1079442560, 19, 1, 3L)
                : ReturnValueCommand.DecodeTableEntry(1079448484, 27, 7, 10L);
            if (context.LastSegment.IsTls12())
            {
                // Same selection order as in `ReadSessionKey`: cipher-state name first, then the
                // three explicit codes override.
                int signatureAlgorithm = buffer.ReadInt16();
                if (context.LastSegment.ReadCipher.Inner.IsInitialized())
                {
                    algorithm = ResponseParser.DecodeStringAlternate(7, 333546370, '\u0095');
                    if (context.LastSegment.SecurityLevel == 2)
                    {
                        algorithm = ECertMgr.DecodeString(0, 4, 675225978);
                    }
                }
                if (signatureAlgorithm == 513)
                {
                    algorithm = ReturnValueCommand.DecodeTableEntry(1079448483, 21, 0, 15L);
                }
                if (signatureAlgorithm == 1025)
                {
                    algorithm = ResponseParser.DecodeStringAlternate(0, 333546373, '\u001A');
                }
                if (signatureAlgorithm == 1537)
                {
                    algorithm = toitalic.DecodeString(991511227, '\u0083', 1);
                }
            }
            VerifySignature(signedData, buffer, algorithm);
            context.LastSegment.SetRsaParameters(parameters);
        }
        /// <summary>
        /// Sets state 8 and allocates the output buffer. It sends the chain when requested, runs
        /// `ProcessState`, sends signed credentials when requested, and ends with the client
        /// certificate and the finished message.
        /// </summary>
        private void RestoreSession(int value)
        {
            FireStatus(MIMEPart.DecodeString(null, 2, 'u', 278936472));
            context.Width = 8;
            InitializeBuffer();
            try
            {
                if (context.LastSegment.CertificateRequested)
                {
                    SendCertificateChain();
                }
                ProcessState();
                // The signed credentials come after `ProcessState`, so they follow whatever state
                // that call establishes.
                if (context.LastSegment.CertificateRequested)
                {
                    SendSignedCredentials();
                }
                SendClientCertificate();
                WriteFinishedMessage(context.LastSegment);
            }
            finally
            {
                // The buffer is released in `finally`, so it is freed even when any send throws.
                ReleaseBuffer();
            }
        }
    }
}
