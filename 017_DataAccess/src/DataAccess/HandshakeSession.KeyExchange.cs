/*
 * Runs the key-exchange and verification steps of a TLS handshake. Two hello formats are built:
 * the standard one in WriteResponse and a two-byte-header form with a 16-byte challenge in
 * DeriveKeyBlock, and ProcessRecords picks between them. Incoming key-exchange data is decoded
 * according to the key type of context.LastSegment. Each resulting secret goes to
 * WriteCertificateVerify and is then wiped. context.Width acts as a step counter: the hello
 * builders set it to 0, the key-exchange and verify steps require 4 or 8, and BuildErrorMessage
 * sets it to 10. ReportError writes an alert and always throws, so callers do not continue after
 * it.
 */
namespace DataAccess
{
    internal sealed partial class HandshakeSession : IStreamCodec
    {

        /// <summary>
        /// Reads `length` bytes from the peer and compares them with the value ProcessMessage
        /// derives from context.FirstSegment's key block. Each value is hex-dumped first.
        /// </summary>
        private void SendFinished(ByteBuffer3 buffer, int length)
        {
            // Only valid at step 8. ReportError throws, so the return is never reached.
            if (context.Width != 8) {
                ReportError(ReturnValueCommand.DecodeTableEntry(1079433754, 12, 3, 9L));
                return;
            }
            byte[] received = buffer.ReadByteArray(length);
            WriteHexDump(ResponseParser.DecodeStringFromTable(5, 851931351, 'Ñ'), received);
            byte[] keyBlock = (byte[])context.FirstSegment.SelectKeyBlock(false);
            WriteHexDump(MelmeTro.core.ConnectionOption.DecodeString(3, 1116060419, 6), keyBlock);
            byte[] expected = (byte[])ProcessMessage(context.FirstSegment, keyBlock, false);
            WriteHexDump(MelmeTro.core.ConnectionOption.DecodeString(length, 1116060430, 3), expected);
            // On a mismatch, alert (2, 40) is written before the exception, because nothing after
            // the throw runs.
            if (!StringDecoder.BytesEqualLength(expected, received)) {
                WriteAlert(2, 40);
                throw new AppException(286, DaemonDataSourceFactory.ResolveName('\n', 8, 1485175808, typeof(MelmeTro.core.ConfigSetting)));
            }
            FireStatus(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.MIMEDecodeResult), 0, 1094137961));
        }

        /// <summary>
        /// Dispatches on the pending handshake's key type. Each branch reads its own length format
        /// from `buffer`, and `length` only matters for type 1. Key types other than 1, 2 and 11–15
        /// leave the buffer unread.
        /// </summary>
        private void ProcessHandshakeMessage(ByteBuffer3 buffer, int length)
        {
            // Accepts steps 4 and 8. Any other value throws inside ReportError.
            if (context.Width != 8 && context.Width != 4) {
                ReportError(ReturnValueCommand.DecodeTableEntry(1079433734, 10, 2, 7L));
            }
            int keyType = context.LastSegment.ReadCipher.Inner.GetKeyType();
            switch (keyType) {
            case 1:
                ReadRecordHeader(buffer, length);
                break;
            case 2:
                ValidateKeyExchange(buffer, length);
                break;
            case 11:
            case 12:
            case 13:
            case 14:
            case 15:
                WriteClientHello(buffer);
                break;
            }
        }

        /// <summary>
        /// Decrypts an encrypted pre-master secret and checks that its first two bytes carry the
        /// version stored in CompressionMethod.
        /// </summary>
        private void ReadRecordHeader(ByteBuffer3 buffer, int length)
        {
            FireStatus(DaemonDataSourceFactory.ResolveName('\u0018', 8, 1485175889, typeof(PayloadWriter)));
            int size = length;
            // Before TLS 1.0 the whole `length` is the ciphertext. From TLS 1.0 on, a 16-bit
            // length prefix overrides it.
            if (context.LastSegment.IsTls10OrLater()) {
                size = buffer.ReadInt16();
            }
            byte[] encrypted = buffer.ReadByteArray(size);
            byte[] preMaster = (byte[])context.LastSegment.DecryptPreMasterSecret(encrypted);
            // CompressionMethod holds the version written into the hello by WriteResponse or
            // DeriveKeyBlock. For 771 (0x0303), major is 3 and minor is 3.
            byte major = (byte)(context.LastSegment.CompressionMethod >> 8);
            byte minor = (byte)(context.LastSegment.CompressionMethod & 255);
            // A version mismatch does not throw here. The secret is replaced with 48 random bytes,
            // so the handshake goes on with keys the peer cannot share.
            if (preMaster[0] != major || preMaster[1] != minor) {
                preMaster = CryptoHelpers.CreateRandomBytes(48);
                FireStatus(ReturnValueCommand.DecodeTableEntry(1079433787, 22, 3, 0L));
            }
            WriteCertificateVerify(preMaster);
            // Wiped only after WriteCertificateVerify has consumed it.
            ClearBuffer(preMaster);
        }

        /// <summary>
        /// Reads a public value with a 16-bit length prefix, feeds it to the key exchange and
        /// passes the computed secret on.
        /// </summary>
        private void ValidateKeyExchange(ByteBuffer3 buffer, int length)
        {
            FireStatus(ResponseParser.DecodeStringFromTable(0, 851931360, '½'));
            byte[] publicValue = buffer.ReadByteArray(buffer.ReadInt16());
            // An empty value is rejected with code 276 when no local public key exists, and with
            // code 278 otherwise.
            if (publicValue.Length == 0) {
                if (context.LastSegment.LocalPublicKey == null) {
                    throw new AppException(276, ResponseParser.DecodeStringAlternate(7, 333551124, 'E'));
                }
                throw new AppException(278, MelmeTro.Formatters.toitalic.DecodeString(991522568, 'ß', 2));
            }
            context.LastSegment.KeyExchange.FeedBytes(publicValue);
            byte[] secret = context.LastSegment.KeyExchange.GetOutputBytes();
            // RemoveLeadingZero's result is forwarded, while the unstripped array is the one
            // cleared afterwards.
            WriteCertificateVerify(TlsSessionState.RemoveLeadingZero(secret));
            ClearBuffer(secret);
        }

        /// <summary>
        /// Handles key types 11–15 like ValidateKeyExchange, but the public value has a one-byte
        /// length, so it is 0 to 255 bytes.
        /// </summary>
        private void WriteClientHello(ByteBuffer3 buffer)
        {
            FireStatus(DaemonDataSourceFactory.ResolveName('ì', 2, 1485152436, typeof(EvdeFen.Functions.LEAST)));
            int size = buffer.ReadByte() & 255;
            byte[] publicValue = buffer.ReadByteArray(size);
            if (publicValue.Length == 0) {
                if (context.LastSegment.LocalPublicKey == null) {
                    throw new AppException(276, StringResolver.DecodeString(1L, null, 994110022, 1));
                }
                throw new AppException(278, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.ISortedKey), 3, 1094145029));
            }
            context.LastSegment.KeyExchange.FeedBytes(publicValue);
            // For types 13 and 14, a record built from `certificate` must be set on the key
            // exchange before GetOutputBytes is called.
            if (context.LastSegment.ReadCipher.Inner.GetKeyType() == 14 || context.LastSegment.ReadCipher.Inner.GetKeyType() == 13) {
                CipherTransform2 record = (CipherTransform2)KeyExporter.BuildCertificateData(certificate);
                ((BlobSessionStore)(object)context.LastSegment.KeyExchange).SetRecord(record);
            }
            byte[] secret = context.LastSegment.KeyExchange.GetOutputBytes();
            WriteCertificateVerify(secret);
            ClearBuffer(secret);
        }

        /// <summary>
        /// Assembles a status line describing the negotiated session from context.FirstSegment,
        /// then marks the handshake finished.
        /// </summary>
        private void BuildErrorMessage()
        {
            string text = ReturnValueCommand.DecodeTableEntry(1079433828, 12, 0, 14L);
            text = (string)QueryPreparationStatement.ConcatenateValues<string, string>(text, ResponseParser.DecodeStringFromTable(5, 851931322, '£'), 602, 588);
            // Wire versions 768–772 are 0x0300–0x0304, meaning SSL 3.0 through TLS 1.3. Any other
            // value adds no version text.
            switch (context.FirstSegment.ProtocolVersion) {
            case 768:
                text = (string)QueryPreparationStatement.ConcatenateValues<string, string>(text, MelmeTro.core.ConnectionOption.DecodeString(6, 1116060467, 2), 584, 606);
                break;
            case 769:
                text = (string)QueryPreparationStatement.ConcatenateValues<string, string>(text, ResponseParser.DecodeStringAlternate(6, 333551148, '\0'), 95, 73);
                break;
            case 770:
                text = (string)QueryPreparationStatement.ConcatenateValues<string, string>(text, StringResolver.DecodeString(10L, null, 994091927, 5), 0, 22);
                break;
            case 771:
                text = (string)QueryPreparationStatement.ConcatenateValues<string, string>(text, MelmeTro.Formatters.toitalic.DecodeString(991522637, 'Ø', 8), 567, 545);
                break;
            case 772:
                text = (string)QueryPreparationStatement.ConcatenateValues<string, string>(text, StringResolver.DecodeString(10L, null, 994092078, 7), 450, 468);
                break;
            }
            CryptoContext2 cipher = (CryptoContext2)context.FirstSegment.ReadCipher.Inner;
            object[] parts = new object[5];
            parts[0] = text;
            parts[1] = StringResolver.DecodeString(2L, null, 994091918, 5);
            parts[2] = cipher.GetPasswordText();
            parts[3] = MelmeTro.core.ConnectionOption.DecodeString(15, 1116060477, 5);
            // Block size is in bytes and is reported in bits, so 16 becomes 128.
            parts[4] = cipher.GetBlockSize() * 8;
            text = (string)ArrayJoiner.JoinValues(parts, 'ɯ', 'ȅ');
            if (!cipher.IsEncryptorReady()) {
                text = ConditionNormalizer2.ConcatOrReplace<string, string, string>(text, StringResolver.DecodeString(9L, null, 994091961, 6), cipher.GetKeyDescription(), 'ǆ', 428);
                text = ConditionNormalizer2.ConcatOrReplace<string, string, string>(text, ResponseParser.DecodeStringAlternate(5, 333551144, '\u0014'), StringDecoder.Int64ToHex(cipher.GetHashSize(), 4), 'ĥ', 335);
            }
            // Round index and MAC lengths are included only when isCompressed is set. A MAC length
            // of 0 gets a fixed text instead of a table lookup.
            if (isCompressed) {
                text = ConditionNormalizer2.ConcatOrReplace<string, string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(CommandRunner), 8, 1094137915), CipherTables.CodeToDescription(context.FirstSegment.KeyExchange.RoundIndex), 'ȋ', 609);
            }
            text = ConditionNormalizer2.ConcatOrReplace<string, string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(AesAlgorithm), 8, 1094137915), cipher.GetKeyName(), '˦', 652);
            text = (string)SqlExpression2.JoinStrings<object, object, object>(text, MelmeTro.Formatters.toitalic.DecodeString(991522651, '\u000E', 7), context.FirstSegment.GetKeyExchangeSize(), 473, 462);
            if (isCompressed) {
                text = ConditionNormalizer2.ConcatOrReplace<string, string, string>(text, StringResolver.DecodeString(3L, null, 994110095, 7), context.FirstSegment.ServerMacLength == 0 ? StringResolver.DecodeString(9L, null, 994094155, 8) : CipherTables.ErrorMessageFor(context.FirstSegment.ServerMacLength), 'Ǫ', 384);
                text = text + MelmeTro.core.MIMEPart.DecodeString(null, 8, 'Q', 278947513) + (context.FirstSegment.ClientMacLength == 0 ? StringResolver.DecodeString(0L, null, 994094147, 0) : CipherTables.ErrorMessageFor(context.FirstSegment.ClientMacLength));
            }
            FireStatus(text);
            // Drops the output buffer and sets step 10. This also disables the resume path in
            // WriteResponse, which needs a non-null outputBuffer.
            outputBuffer = null;
            context.Width = 10;
            context.FirstSegment.IsExtendedMasterSecret = false;
            SetLastError(null);
        }

        /// <summary>
        /// Writes alert (2, 10), reports the message, and always throws AppException 276 with the
        /// same text.
        /// </summary>
        private void ReportError(string message)
        {
            WriteAlert(2, 10);
            FireStatus(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.ConnectionOption.DecodeString(3, 1116060497, 4), message, MelmeTro.Formatters.toitalic.DecodeString(991522680, 'H', 1), 'ɂ', 552));
            throw new AppException(276, message);
        }

        private void ProcessRecords()
        {
            // The two-byte-header hello is used only when session flags are set and timeout flags
            // are not. Every other case gets the standard hello.
            if (HasSessionFlags() && !HasTimeoutFlags()) {
                DeriveKeyBlock();
            } else {
                WriteResponse();
            }
        }

        /// <summary>
        /// A TLS client hello (ChannelSession4.BuildServerResponse is its twin): a fresh handshake
        /// state unless a TLS 1.3 hello is sent again for a retry request, the version, random and
        /// session id, the offered suites (kept in context.ModifiedAt), no compression and the
        /// extensions.
        /// </summary>
        private void WriteResponse()
        {
            // Restarts the step counter and discards any pending data before a new hello.
            context.Width = 0;
            pendingBuffer = null;
            // Keeps the existing buffer and handshake state only for a repeated hello with timeout
            // flags set, when the previous state is missing or has IsExtendedMasterSecret set.
            // Otherwise both are recreated, which also draws a new state from
            // CreateHandshakeState.
            bool resume = outputBuffer != null && HasTimeoutFlags() && (context.LastSegment == null || context.LastSegment.IsExtendedMasterSecret);
            if (!resume) {
                outputBuffer = new ByteBuffer3();
                context.LastSegment = (TlsSessionState)CreateHandshakeState();
            }
            ByteBuffer3 message = CreateFrame(1);
            context.LastSegment.CompressionMethod = SelectProtocolVersion();
            context.LastSegment.ProtocolVersion = context.LastSegment.CompressionMethod;
            message.WriteShort(context.LastSegment.CompressionMethod);
            message.WriteBytes(context.LastSegment.MacSecret);
            FireStatus(ReadText());
            byte[] sessionId = context.LastSegment.SessionId;
            if (sessionId != null) {
                message.WriteInt8(sessionId.Length);
                message.WriteBytes(sessionId);
            } else {
                message.WriteInt8(0);
            }
            // With TLS 1.3 enabled the suites are chosen for version 772, whatever version the
            // hello carries.
            int[] cipherCodes = CryptoContext2.BuildIndexArray(serverName, HasTimeoutFlags() ? 772 : context.LastSegment.CompressionMethod, useCompression, key);
            // The list length is in bytes: 5 suites of 2 bytes each give 10.
            message.WriteInt16(cipherCodes.Length * 2);
            // Cleared first so the set holds only the suites of this hello.
            context.ModifiedAt.Clear();
            for (int i = 0; i < cipherCodes.Length; i++) {
                message.WriteInt16(cipherCodes[i]);
                context.ModifiedAt.Add(cipherCodes[i]);
            }
            FireStatus(ConvertCodesToString(cipherCodes));
            // One compression method, value 0.
            message.WriteInt8(1);
            message.WriteInt8(0);
            ByteBuffer3 extensions = BuildHelloExtensions();
            // An empty extension block is left out entirely, including its length field.
            if (extensions.GetLength() > 0) {
                message.WriteInt16(extensions.GetLength());
                message.WriteBytes(extensions.ToArray());
            }
            ProcessBuffer(message);
        }

        /// <summary>
        /// Builds a hello with a two-byte header, 3-byte suite codes and a 16-byte challenge,
        /// always with a fresh handshake state.
        /// </summary>
        private void DeriveKeyBlock()
        {
            context.Width = 0;
            pendingBuffer = null;
            outputBuffer = new ByteBuffer3();
            context.LastSegment = (TlsSessionState)CreateHandshakeState();
            ByteBuffer3 message = new ByteBuffer3();
            // Placeholder for the header, which is filled in once the body length is known.
            message.WriteInt16(0);
            message.WriteByte(1);
            context.LastSegment.CompressionMethod = SelectProtocolVersion();
            message.WriteShort(context.LastSegment.CompressionMethod);
            FireStatus(ReadText());
            int[] cipherCodes = CryptoContext2.BuildIndexArray(serverName, context.LastSegment.CompressionMethod, useCompression, key);
            byte[] sessionId = context.LastSegment.SessionId;
            if (sessionId == null) {
                sessionId = DataChannelBase.EmptyBytes;
            }
            // Writes three lengths in order: suite bytes (codes are 24-bit, so 4 suites give 12),
            // session id bytes, and challenge bytes.
            message.WriteInt16(cipherCodes.Length * 3);
            message.WriteInt16(sessionId.Length);
            message.WriteInt16(16);
            for (int i = 0; i < cipherCodes.Length; i++) {
                message.WriteInt24(cipherCodes[i]);
            }
            FireStatus(ConvertCodesToString(cipherCodes));
            message.WriteBytes(sessionId);
            // Zeroing the first 16 bytes leaves MacSecret as 16 zero bytes followed by the 16-byte
            // challenge sent below.
            for (int i = 0; i < 16; i++) {
                context.LastSegment.MacSecret[i] = 0;
            }
            message.WriteRange(context.LastSegment.MacSecret, 16, 16);
            // Excludes the header itself, keeps 15 bits and sets the top bit. A 46-byte body gives
            // 46 | 32768 = 0x802E.
            int header = message.GetLength() - 2;
            header = header & 32767 | 32768;
            message.WriteInt16At(0, header);
            // Only the body after the two header bytes is kept in outputBuffer, while the whole
            // message is flushed.
            outputBuffer.WriteRange(message.GetBuffer(), 2, message.GetLength() - 2);
            FlushBuffer(message);
            FireStatus(ResponseParser.DecodeStringFromTable(2, 851931215, '\0'));
        }
    }
}
