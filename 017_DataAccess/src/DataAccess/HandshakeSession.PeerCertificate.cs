/*
 * Handshake message parsing runs against the shared context, whose Width field acts as a stage
 * marker that each method checks on entry and advances on success. A header scan peeks for one
 * extension without moving the buffer. The certificate-list parser stores the first entry as the
 * peer key and moves Width to 4. The signature step then requires Width 4, hashes the buffered
 * bytes, verifies the signature and sets Width 8. A separate dispatcher requires Width 1 and
 * routes by key type.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess {

    internal sealed partial class HandshakeSession : IStreamCodec {

        /// <summary>
        /// Scans a header for the extension of type 43 and copies its first 16-bit value into
        /// version[0]; returns false if the header has none, is too short or fails to parse.
        /// </summary>
        private bool TryReadHeader(ByteBuffer3 buffer, int[] version)
        {
            // The finally block restores this position, so the caller's buffer is never advanced,
            // even on success.
            int restore = buffer.GetPosition();
            try
            {
                // Skips a one-byte-length-prefixed field, then a 16-bit field and a single byte,
                // before reaching the extension block.
                buffer.ReadByteArray(buffer.ReadByte());
                buffer.ReadInt16();
                buffer.ReadByte();

                // With two bytes or fewer left there is no room for the block's own 16-bit length,
                // so the scan stops here.
                if (buffer.GetRemaining() <= 2)
                    return false;

                int headerLen = buffer.ReadInt16();
                // The end is measured from after the length field: length 10 read at position 40
                // gives an end of 50.
                int afterHeader = headerLen + buffer.GetPosition();
                while (buffer.GetPosition() < afterHeader)
                {
                    int extensionType = buffer.ReadInt16();
                    int length = buffer.ReadInt16();
                    // The 16-bit value is read without checking the entry length against it; any
                    // other entry is skipped whole by its length.
                    if (extensionType == 43)
                    {
                        version[0] = buffer.ReadInt16();
                        return true;
                    }
                    buffer.ReadByteArray(length);
                }
                return false;
            }
            catch (Exception)
            {
                // Any read past the end surfaces as an exception and is reported as not found.
                return false;
            }
            finally
            {
                buffer.SetPosition(restore);
            }
        }

        /// <summary>
        /// Parses a certificate list, keeps the first entry as the peer key, then moves Width to 4
        /// unless the context is active and uncompressed.
        /// </summary>
        private void ProcessRecord(ByteBuffer3 buffer, int type)
        {
            this.FireStatus(DaemonDataSourceFactory.ResolveName('\u0089', 0, 1485176080, typeof(UpdateOperator)));

            // The accepted entry stage depends on the mode: Width 3 or 31 when compressed,
            // otherwise 1 when active or 3 when not.
            if (isCompressed)
            {
                if (context.Width != 3 && context.Width != 31)
                    this.ReportError(nsoftware.IPWorks.ECertMgr.Ⴍ(type, 8, 675224110));
            }
            else
            {
                bool expected = context.IsActive ? context.Width == 1 : context.Width == 3;
                if (!expected)
                    this.ReportError(nsoftware.IPWorks.ECertMgr.Ⴍ(4, 2, 675224100));
            }

            if (isCompressed)
            {
                // Compressed mode prefixes the list with a one-byte-length context field, which is
                // read and dropped.
                int contextLength = buffer.ReadByte();
                buffer.ReadByteArray(contextLength);
            }

            ItemList certificates = new ItemList();
            // The read counter covers both length prefixes and payloads: one 900-byte entry gives
            // 903, plus 2 and the parsed extension bytes when compressed.
            int listLength = buffer.ReadInt24();
            int read = 0;
            while (read < listLength)
            {
                int length = buffer.ReadInt24();
                read += 3;
                // A zero-length entry advances the counter by its three-byte prefix only and adds
                // nothing to the list.
                if (length <= 0)
                    continue;

                var certificate = buffer.ReadByteArray(length) as byte[];
                MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(certificates, certificate, 689, 640);
                read += length;

                if (isCompressed)
                {
                    int extensionsLength = buffer.ReadInt16();
                    read += 2;
                    if (extensionsLength > 0)
                    {
                        int parsed = this.ReadBlock(buffer, 2, 2, 2, new ItemList(), new ItemList());
                        read += parsed;
                        // The extension block must consume exactly its declared length, otherwise
                        // a protocol error with code 50 is raised.
                        if (extensionsLength != parsed)
                            this.ThrowProtocolError(50, DaemonDataSourceFactory.ResolveName('°', 4, 1485152276, typeof(Community.CsharpSqlite.Sqlite3.WhereAndInfo)));
                    }
                }

                // When blocking is disabled, only the first non-empty entry is read and the rest
                // of the list is left in the buffer.
                if (!this.IsBlockingEnabled())
                    break;
            }

            if (certificates.CountItems() > 0)
                context.LastSegment.PeerPublicKey = new ConnectionDescriptor((byte[])certificates.GetValueAt(0));

            if (context.LastSegment.PeerPublicKey == null)
            {
                // An empty list is tolerated only when the context is not active and a read is
                // pending; otherwise it throws.
                if (context.IsActive || !hasPendingRead)
                    throw new AppException(276, MelmeTro.core.ConnectionOption.DecodeString(10, 1116060337, 4));
            }
            else
            {
                this.ProcessRecords(context.LastSegment.PeerPublicKey, certificates);
                int kind = context.LastSegment.ReadCipher.Inner.GetKeyType();
                // For key types 13 and 14, the key exchange is seeded with a combined hash whose
                // count and data come from the peer certificate.
                if (kind == 13 || kind == 14)
                {
                    BlockHashBase hash = BlockHashBase.CreateCombined() as BlockHashBase;
                    BlobSessionStore store = (BlobSessionStore)(object)hash;
                    CipherTransform2 certificateData = (CipherTransform2)KeyExporter.BuildCertificateData(context.LastSegment.PeerPublicKey);
                    store.SetCount(certificateData.Position);
                    store.SetData(certificateData.Trailer, certificateData.Digest);
                    context.LastSegment.KeyExchange = hash;
                }
            }

            if (!context.IsActive || isCompressed)
                context.Width = 4;
        }

        /// <summary>
        /// Verifies the peer signature over the buffered handshake bytes and advances Width from 4
        /// to 8; a mismatch throws.
        /// </summary>
        private void ComputeResponse(ByteBuffer3 buffer, int type)
        {
            this.FireStatus(ResponseParser.DecodeStringFromTable(2, 851931415, 'º'));
            if (context.Width != 4)
                this.ReportError(ResponseParser.DecodeStringAlternate(0, 333551535, '\''));

            if (context.LastSegment.IsTls12() || context.LastSegment.IsTls13())
            {
                // On TLS 1.2 and 1.3 a 16-bit scheme code precedes the signature; it is kept in
                // ClientMacLength for the TLS 1.3 branch below.
                context.LastSegment.ClientMacLength = buffer.ReadInt16();
                if (isSecure)
                    this.WriteMessage(QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('N', 0, 1485152314, typeof(MelmeTro.core.XmlUtilities)), CipherTables.ErrorMessageFor(context.LastSegment.ClientMacLength), 282, 268));
            }

            var signature = buffer.ReadByteArray(buffer.ReadInt16()) as byte[];
            this.WriteHexDump(DaemonDataSourceFactory.ResolveName('v', 4, 1485176179, typeof(Community.CsharpSqlite.Sqlite3.AggInfo)), signature);
            byte[] data = this.GetBufferedBytes() as byte[];
            this.WriteHexDump(MelmeTro.Formatters.toitalic.Ⴃ(991520818, '\0', 3), data);

            bool isRsa = context.LastSegment.PeerPublicKey.GetKeyType() == 1;
            // Key type 1 is treated as RSA; every other type gets the second default name.
            string hashName = isRsa
                ? ReturnValueCommand.DecodeTableEntry(1079442563, 9, 2, 9L)
                : ReturnValueCommand.DecodeTableEntry(1079448487, 6, 4, 13L);
            // For RSA, the session's SecurityLevel can replace the default hash name chosen above.
            if (isRsa && context.LastSegment.SecurityLevel == 1)
                hashName = ResponseParser.DecodeStringAlternate(6, 333546371, 'á');
            if (isRsa && context.LastSegment.SecurityLevel == 2)
                hashName = nsoftware.IPWorks.ECertMgr.Ⴍ(type, 1, 675225983);

            byte[] hash;
            // The digest depends on the protocol: SSL 3 derives it from the write key material,
            // TLS 1.3 uses the session MAC, RSA the finished-hash routine, and other keys a named
            // hash over the data.
            if (context.LastSegment.IsSsl3())
            {
                hash = this.DeriveKeys(null, context.LastSegment.WriteKeyMaterial, data) as byte[];
            }
            else if (context.LastSegment.IsTls13())
            {
                // On this branch the hash name comes from the scheme code read earlier into ClientMacLength and
                // overrides the RSA choice.
                hashName = CipherTables.CodeToName(context.LastSegment.ClientMacLength);
                hash = context.LastSegment.ComputeMac(data, false) as byte[];
            }
            else if (isRsa)
            {
                hash = context.LastSegment.ComputeFinishedHash(data);
            }
            else
            {
                hash = MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(CryptoHelpers.CreateHashNamed(ReturnValueCommand.DecodeTableEntry(1079448485, 29, 6, 9L)), data, 517, 597);
            }

            this.WriteHexDump(nsoftware.IPWorks.ECertMgr.Ⴍ(type, 8, 675224096), hash);
            if (!context.LastSegment.VerifySignature(hash, signature, hashName))
            {
                this.FireStatus(DaemonDataSourceFactory.ResolveName('N', 2, 1485176169, typeof(Community.CsharpSqlite.SQLiteClient.SqliteParameter)));
                throw new AppException(276, ResponseParser.DecodeStringAlternate(4, 333551175, 'V'));
            }

            // Width 8 is set only after verification succeeds, so a failed check leaves the stage
            // at 4.
            context.Width = 8;
        }

        private void DispatchRecordType(ByteBuffer3 buffer, int type)
        {
            this.FireStatus(MelmeTro.Formatters.toitalic.Ⴃ(991522699, '@', 3));
            if (context.Width != 1)
                this.ReportError(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '>', 278936251));

            // The key type comes from the read cipher, which is the same source the certificate
            // step uses for its 13 and 14 check.
            switch (context.LastSegment.ReadCipher.Inner.GetKeyType())
            {
                case 1:
                    this.ReadRsaParameters(buffer, type);
                    break;
                case 2:
                    this.ReadSessionKey(buffer, type);
                    break;
                case 11:
                case 12:
                case 13:
                case 15:
                    this.ReadTaggedValue(buffer, type);
                    break;
                case 14:
                    this.ReportError(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u009A', 278936244));
                    break;
                // Unlisted key types consume nothing from the buffer and leave Width unchanged.
                default:
                    break;
            }
        }
    }
}
