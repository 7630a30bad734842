/*
 * Produces a byte stream that carries a source's data followed by a signature block built over it
 * or, in finished mode, only the signature. Reads are served from an internal buffer that
 * FillBuffer refills through a small state machine: first a leading boundary line, then 64 KiB
 * chunks copied from the BufferedChannel, then a trailer holding the boundary, header text and the
 * signature, after which reads report end of stream. DecryptPayload builds the signature
 * container, adding one signer entry per certificate through CreateHeaderPart, ReadEntries,
 * BuildPart and AppendEntries. Failures surface as AppException.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess {
    internal sealed class DecryptingStream2 : ByteStream {
        /// <summary>
        /// Selector passed to CreateHeaderPart, which accepts only 1 to 6. When it is 0, the
        /// trailer step passes null instead of source.GetResult() to DecryptBlock.
        /// </summary>
        private int hashAlgorithm;
        private bool includeCertificates;
        private bool manualPadding;
        private bool finished;
        private int count;
        /// <summary>
        /// Holds the bytes most recently produced by FillBuffer. position indexes the next unread
        /// byte and count is the number of valid bytes, so position &gt;= count means the buffer is
        /// used up.
        /// </summary>
        private byte[] buffer;
        private int position;
        private string boundary;
        private BufferedChannel source;
        /// <summary>
        /// Values: 0 emits the boundary line, 1 copies the source, 3 builds the trailer, 5 emits
        /// the signature only, and 4 is terminal. No case handles 4, so FillBuffer leaves count at
        /// 0 and every read then reports end.
        /// </summary>
        private int state;
        private ItemList signers;
        private bool binaryOutput;
        private bool signedAttributes;
        private bool usePss;
        private bool wrapDigestInfo;

        /// <summary>
        /// Registers the resolver once, before any instance resolves the boundary or header
        /// strings.
        /// </summary>
        static DecryptingStream2() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal DecryptingStream2(BufferedChannel source, string boundaryId,
            bool binaryOutput, bool signedAttributes, bool includeCertificates,
            bool includeChain, int hashAlgorithm, ItemList signers,
            bool manualPadding, bool usePss, bool wrapDigestInfo) {
            this.source = source;
            // The boundary is a resolved prefix followed by the caller's boundaryId. It is reused
            // at the start of the stream and twice in the trailer.
            this.boundary = DaemonDataSourceFactory.ResolveName('¾', 2, 1485143893, typeof(MelmeTro.core.Privileges)) + boundaryId;
            this.binaryOutput = binaryOutput;
            this.signedAttributes = signedAttributes;
            this.includeCertificates = includeCertificates;
            base.IncludeChain = includeChain;
            this.hashAlgorithm = hashAlgorithm;
            this.signers = signers;
            this.manualPadding = manualPadding;
            this.usePss = usePss;
            this.wrapDigestInfo = wrapDigestInfo;
        }

        public void SetFinished(bool value) {
            finished = value;
            // true selects signature-only output (state 5) and false restarts at the boundary
            // (state 0). position and count are not reset, so the change applies at the next
            // refill and should be made before the first read.
            state = finished ? 5 : 0;
        }

        public override int ReadByte() {
            // Refills only when the buffer is used up. An empty refill, which happens in state 4,
            // yields -1.
            if (position >= count) {
                FillBuffer();
                if (count == 0)
                    return -1;
            }
            return buffer[position++];
        }

        public override int Read(byte[] data) {
            return Read(data, 0, data.Length);
        }

        public override int Read(byte[] data, int offset, int length) {
            int total = 0;
            // Keeps refilling until length bytes are copied or a refill yields nothing. At end the
            // method returns 0 rather than -1, and a short count means the stream ended partway
            // through.
            while (total < length) {
                if (position >= count) {
                    FillBuffer();
                    if (count <= 0)
                        break;
                }
                // The copy size comes from ComputeSlot, given the bytes still wanted and the bytes
                // still buffered. Both position and total advance by it.
                int chunk = TableBuilder.ComputeSlot(length - total, count - position, 950, 'ϗ');
                Array.Copy(buffer, position, data, offset + total, chunk);
                total += chunk;
                position += chunk;
            }
            return total;
        }

        public override int Available() {
            // Counts buffered bytes plus what the source reports, clamped at 0. Boundary and
            // trailer bytes that are not yet generated are not included.
            int available = count - position + source.Available();
            return available > 0 ? available : 0;
        }

        public override void CloseStream() {
            // Only the source is closed; the internal buffer is left as is.
            source.CloseStream();
        }

        private void FillBuffer() {
            // Every refill discards the previous buffer. If the current state has no case, count
            // stays 0, which callers treat as end of stream.
            position = count = 0;
            switch (state) {
            case 0:
                // State 0 emits the boundary plus a resolved suffix as one block, then moves to
                // copying.
                buffer = StringDecoder.GetBytes(boundary + DaemonDataSourceFactory.ResolveName(';', 4, 1485138186, typeof(JsonParser)));
                count = buffer.Length;
                state = 1;
                break;
            case 1:
                buffer = new byte[65536];
                // A fresh 64 KiB array is read each time. A non-positive result switches to state
                // 3 and recurses immediately, so the caller receives the trailer instead of an
                // empty buffer.
                count = source.Read(buffer);
                if (count <= 0) {
                    state = 3;
                    FillBuffer();
                }
                break;
            case 3: {
                // The trailer is CRLF, boundary, CRLF, three header texts (the last chosen by
                // binaryOutput), the signature, a blank line, the boundary with a closing suffix,
                // and a final CRLF.
                ByteBuffer7 output = new ByteBuffer7();
                output.WriteBuffer(DataChannelBase.CrLfBytes);
                output.WriteText(boundary);
                output.WriteBuffer(DataChannelBase.CrLfBytes);
                output.WriteText(nsoftware.IPWorks.ECertMgr.DecodeText(3, 5, 675239167));
                output.WriteText(StringResolver.DecodeString(7L, null, 994114585, 4));
                if (binaryOutput)
                    output.WriteText(DaemonDataSourceFactory.ResolveName('É', 7, 1485156595, typeof(BinaryExpression2)));
                else
                    output.WriteText(MelmeTro.Formatters.toitalic.DecodeText(991508399, '\u0089', 0));
                byte[] content = null;
                // GetResult is read only after the source has reported its end in state 1.
                if (hashAlgorithm != 0)
                    content = source.GetResult();
                byte[] signature = DecryptBlock(content);
                // With binaryOutput the signature bytes are written raw; otherwise they go through
                // StringDecoder.ProcessBytes first.
                output.WriteBuffer(binaryOutput ? signature : StringDecoder.ProcessBytes(signature, 0, signature.Length, true));
                output.WriteBuffer(DataChannelBase.DoubleCrLf);
                output.WriteText(boundary + DaemonDataSourceFactory.ResolveName('Ë', 0, 1485143895, typeof(NntpHelper)));
                output.WriteBuffer(DataChannelBase.CrLfBytes);
                buffer = output.ToArray();
                count = buffer.Length;
                state = 4;
                break;
            }
            case 5: {
                // Signature-only mode drains the whole source and discards its bytes, so that
                // GetResult reflects all of the input, then emits just the signature.
                byte[] chunk = new byte[65536];
                int read;
                do {
                    read = source.Read(chunk);
                } while (read > 0);
                byte[] signed = DecryptBlock(source.GetResult());
                buffer = binaryOutput ? signed : StringDecoder.ProcessBytes(signed, 0, signed.Length, true);
                count = buffer.Length;
                state = 4;
                break;
            }
            }
        }

        public byte[] DecryptBlock(byte[] data) {
            // Forwards this instance's settings, so trailer signatures and signature-only output
            // are built the same way.
            return DecryptPayload(data, signers, hashAlgorithm, signedAttributes, includeCertificates,
                base.IncludeChain, manualPadding, usePss, wrapDigestInfo);
        }

        public static byte[] DecryptPayload(byte[] data, ItemList signers, int hashAlgorithm,
            bool signedAttributes, bool includeCertificates, bool includeChain,
            bool manualPadding, bool usePss, bool wrapDigestInfo) {
            try {
                // Built first because the same identifier object is listed in the container and
                // shared by every signer entry.
                EncryptorFactory digestAlgorithm = CreateHeaderPart(hashAlgorithm);
                ChannelRouter signedData = new ChannelRouter();
                // Sets version 1 and registers the single digest algorithm before any signer is
                // added.
                signedData.Sink.Value = 1;
                signedData.Relay.AddChild(digestAlgorithm);
                signedData.Logger.ContentType.Title = MelmeTro.core.MIMEPart.DecodeText(null, 4, 'R', 278923137);
                signedData.Logger.Content.Inner = new IntegerMessage();
                // The content part is marked inactive, while the certificate part is active only
                // when certificates are requested.
                signedData.Logger.Content.SetActive(false);
                signedData.Reader.SetActive(includeCertificates);
                ComboItemWriter certificates = new ComboItemWriter();
                // Signer entries follow the order of the signers list. An empty list still
                // produces a container, just without signer entries. Items that are not
                // ConnectionDescriptor fail the cast and are wrapped below.
                for (int index = 0; index < signers.CountItems(); index++) {
                    ConnectionDescriptor signer = (ConnectionDescriptor)signers.GetValueAt(index);
                    SignerKey key = ReadEntries(signer);
                    StreamNode signerInfo = BuildPart(data, digestAlgorithm, signedAttributes, key, signer, manualPadding, usePss, wrapDigestInfo);
                    signedData.Sender.AddChild(signerInfo);
                    if (includeCertificates)
                        AppendEntries(certificates, signer, key, includeChain);
                }
                // Replaces Reader with the writer filled in the loop, holding each signer's
                // certificate and, with includeChain, its chain.
                if (includeCertificates)
                    signedData.Reader = certificates;
                PipelineStage contentInfo = new PipelineStage();
                contentInfo.Primary.Title = MelmeTro.core.MIMEPart.DecodeText(null, 2, 'Ø', 278923340);
                contentInfo.Buffer10.Inner = signedData;
                return contentInfo.GetBytes();
            } catch (AppException) {
                throw;
            } catch (Exception ex) {
                throw new AppException(220, ResponseParser.DecodeStringFromTable(5, 851905763, '\u0018') + AppException.GetMessage(ex));
            }
        }

        public static StreamNode BuildPart(byte[] data, EncryptorFactory digestAlgorithm, bool signedAttributes,
            SignerKey key, ConnectionDescriptor certificate, bool manualPadding, bool usePss, bool wrapDigestInfo) {
            StreamNode signerInfo = new StreamNode();
            // With signed attributes, the incoming data goes into the third attribute, so callers
            // must pass the content digest. The data is then replaced by a digest of the encoded
            // attributes, and that is what gets signed.
            if (signedAttributes) {
                signerInfo.dataWriter.SetActive(true);
                PairBuilder contentType = new PairBuilder();
                contentType.Keys.Title = StringResolver.DecodeString(1L, null, 994138046, 3);
                TextBlock contentTypeValue = new TextBlock();
                contentTypeValue.Title = MelmeTro.core.MIMEPart.DecodeText(null, 8, 'À', 278923149);
                contentType.Values.AddChild(contentTypeValue);
                signerInfo.dataWriter.AddChild(contentType);
                PairBuilder signingTime = new PairBuilder();
                signingTime.Keys.Title = MelmeTro.core.MIMEPart.DecodeText(null, 4, 'z', 278923424);
                TokenBlock time = new TokenBlock();
                time.Refresh();
                signingTime.Values.AddChild(time);
                signerInfo.dataWriter.AddChild(signingTime);
                PairBuilder messageDigest = new PairBuilder();
                messageDigest.Keys.Title = ReturnValueCommand.DecodeTableEntry(1079440018, 15, 6, 0L);
                EncoderHolder digest = new EncoderHolder();
                digest.Buffer = data;
                messageDigest.Values.AddChild(digest);
                signerInfo.dataWriter.AddChild(messageDigest);
                byte[] attributes = signerInfo.dataWriter.GetBytes();
                // The first byte of the array being hashed is overwritten with 49 before
                // ComputeDigest runs.
                attributes[0] = 49;
                data = ComputeDigest(attributes, digestAlgorithm.Identifier.Title);
            }

            // The same value, -1, goes to the signing call and to the PSS parameters recorded
            // below, so the two stay consistent.
            int saltLength = -1;
            // Truth table: manualPadding false always uses the provider; manualPadding true with
            // usePss true also uses the provider; only manualPadding true with usePss false takes
            // the manual padding branch.
            bool useProvider = manualPadding ? usePss : true;
            byte[] signature;
            if (useProvider) {
                object signingKey = null;
                // Key type 1 and key type 3 build different key objects. For any other type
                // signingKey stays null and is passed on as null.
                if (certificate.GetKeyType() == 1)
                    signingKey = KeyExporter.CreateKeyObject(certificate);
                else if (certificate.GetKeyType() == 3)
                    signingKey = KeyExporter.BuildCertificateData(certificate);
                try {
                    string hashName = StringConverter.ConvertValue(digestAlgorithm.Identifier.Title) as string;
                    // hashName is passed twice, and a separate flag marks key type 3. Only
                    // CryptographicException is wrapped here; other errors reach DecryptPayload's
                    // handler.
                    signature = CryptoHelpers.EncryptRsaCore(signingKey, data, hashName, usePss, hashName, saltLength,
                        certificate.GetKeyType() == 3, wrapDigestInfo);
                } catch (CryptographicException ex) {
                    throw new AppException(ex, 220, DaemonDataSourceFactory.ResolveName('Y', 3, 1485156559, typeof(BodyFilter)));
                }
            } else {
                object toSign = data;
                // With wrapDigestInfo, the digest is encoded together with its algorithm
                // identifier before padding; otherwise the bare digest bytes are padded.
                if (wrapDigestInfo) {
                    PrimaryRouter digestInfo = new PrimaryRouter();
                    digestInfo.Primary.Identifier = digestAlgorithm.Identifier;
                    digestInfo.Secondary.Buffer = data;
                    toSign = digestInfo.GetBytes();
                }
                // Uses the certificate's RSA exponent and modulus bytes directly instead of a
                // provider key object.
                signature = Pkcs1Padder.PadAndEncrypt(toSign as byte[], certificate.GetRsaExponentBytes(), certificate.GetRsaModulusBytes(), true);
            }

            // Version 1, with the signer identified by the parsed certificate's issuer and serial
            // number. Both the objects and their raw bytes are copied.
            signerInfo.headerWriter.Value = 1;
            signerInfo.bodyWriter.Issuer = key.Content.Issuer;
            signerInfo.bodyWriter.Issuer.RawData = key.Content.Issuer.RawData;
            signerInfo.bodyWriter.SerialNumber = key.Content.SerialNumber;
            signerInfo.bodyWriter.SerialNumber.Buffer = key.Content.SerialNumber.Buffer;
            signerInfo.encryptorFactory = digestAlgorithm;
            // Key type 3 selects a signature algorithm identifier separate from RSA. The PSS
            // parameters repeat the digest algorithm for both hash and mask generation, with the
            // same salt length used when signing.
            if (certificate.GetKeyType() == 3) {
                signerInfo.cryptoWriter.Identifier.Title = ReturnValueCommand.DecodeTableEntry(1079439696, 4, 3, 14L);
            } else if (usePss) {
                signerInfo.cryptoWriter.Identifier.Title = DaemonDataSourceFactory.ResolveName('\u001A', 8, 1485174417, typeof(MySqlValueConverter));
                signerInfo.cryptoWriter.Parameters = new ConstraintInfo(digestAlgorithm.Identifier.Title, digestAlgorithm.Identifier.Title, saltLength);
            } else {
                signerInfo.cryptoWriter.Identifier.Title = ResponseParser.DecodeStringFromTable(5, 851920404, 'Ñ');
            }
            // Whichever branch ran, its signature bytes become the entry's final value.
            signerInfo.addressSizer.Buffer = signature;
            return signerInfo;
        }

        public static EncryptorFactory CreateHeaderPart(int algorithm) {
            EncryptorFactory identifier = new EncryptorFactory();
            // Each selector from 1 to 6 sets its own identifier title. Any other value, including
            // 0, throws code 194.
            switch (algorithm) {
            case 1:
                identifier.Identifier.Title = MelmeTro.core.MIMEPart.DecodeText(null, 7, 'ñ', 278921409);
                break;
            case 2:
                identifier.Identifier.Title = DaemonDataSourceFactory.ResolveName('|', 5, 1485153835, typeof(RadioButtonConfigurator));
                break;
            case 3:
                identifier.Identifier.Title = StringResolver.DecodeString(2L, null, 994136241, 4);
                break;
            case 4:
                identifier.Identifier.Title = TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.fn), 2, 1094128497);
                break;
            case 5:
                identifier.Identifier.Title = MelmeTro.core.ConnectionOption.DecodeString(algorithm, 1116045363, 8);
                break;
            case 6:
                identifier.Identifier.Title = ResponseParser.DecodeStringFromTable(6, 851926521, '\u0003');
                break;
            default:
                throw new AppException(194, ResponseParser.DecodeStringAlternate(4, 333564496, '\u0017'));
            }
            return identifier;
        }

        /// <summary>
        /// Any parse failure is reported as code 10280, with the certificate's description and
        /// serial number in the message.
        /// </summary>
        public static SignerKey ReadEntries(ConnectionDescriptor certificate) {
            // The encoded certificate is kept in RawData before parsing. The parsed Content later
            // supplies the issuer and serial number used by BuildPart.
            SignerKey key = new SignerKey();
            try {
                key.RawData = certificate.GetEncoded();
                key.Parse(key.RawData);
            } catch (Exception) {
                throw new AppException(10280, string.Concat(new string[] {
                    ResponseParser.DecodeStringAlternate(1, 333564534, '\u0089'),
                    certificate.GetIssuerName(),
                    DaemonDataSourceFactory.ResolveName('\u00AD', 7, 1485157236, typeof(nsoftware.IPWorks.DefaultEWebFormEvents)),
                    certificate.GetSerialNumberHex(),
                    MelmeTro.core.ConnectionOption.DecodeString(6, 1116023036, 6)
                }));
            }
            return key;
        }

        public static void AppendEntries(ComboItemWriter certificates, ConnectionDescriptor certificate, SignerKey key, bool includeChain) {
            DigestBuilder entry = new DigestBuilder();
            entry.Certificate = key;
            certificates.AddChild(entry);
            // When includeChain is false or GetRecords returns null, only the signer's own
            // certificate is added.
            ConnectionDescriptor[] chain = includeChain ? certificate.GetRecords() : null;
            if (chain != null) {
                // Starts at index 1, so the first chain entry is skipped. Each entry is parsed
                // through ReadEntries, so a bad chain certificate throws code 10280.
                for (int index = 1; index < chain.Length; index++) {
                    DigestBuilder item = new DigestBuilder();
                    item.Certificate = ReadEntries(chain[index]);
                    certificates.AddChild(item);
                }
            }
        }

        private static byte[] ComputeDigest(byte[] data, string algorithm) {
            string hashName;
            // Maps each of six recognised algorithm identifiers to a hash name. An unrecognised
            // identifier throws code 220 before any hashing is done.
            if (SmpSessionTable.KeysEqual<string, string>(algorithm, DaemonDataSourceFactory.ResolveName('ü', 6, 1485153832, typeof(SecureStreamWrapper)), 'γ', 'ϝ'))
                hashName = StringResolver.DecodeString(13L, null, 994177131, 5);
            else if (SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.core.MIMEPart.DecodeText(null, 4, '8', 278921410), 'Ͱ', '̞'))
                hashName = TDS.Core.TDS_Token.DecodeCachedString(typeof(AggregateOperator.FirstAccumulator), 6, 1094184772);
            else if (SmpSessionTable.KeysEqual<string, string>(algorithm, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.VariableBoundary.EqualGreaterThan), 6, 1094128501), 'ķ', 'ř'))
                hashName = StringResolver.DecodeString(8L, null, 994140057, 4);
            else if (SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.core.ConnectionOption.DecodeString(6, 1116045368, 3), '˲', 'ʜ'))
                hashName = ResponseParser.DecodeStringFromTable(2, 851926943, '\u0014');
            else if (SmpSessionTable.KeysEqual<string, string>(algorithm, ResponseParser.DecodeStringFromTable(7, 851926520, 'L'), 'ͭ', '̃'))
                hashName = MelmeTro.core.ConnectionOption.DecodeString(6, 1116046292, 2);
            else if (SmpSessionTable.KeysEqual<string, string>(algorithm, StringResolver.DecodeString(6L, null, 994136242, 7), '\u001D', 's'))
                hashName = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.EvdeFenConnection), 7, 1094128637);
            else
                throw new AppException(220, MelmeTro.core.MIMEPart.DecodeText(null, 6, 's', 279026735));

            try {
                // A CryptographicException from hashing is rethrown wrapped in AppException.
                return HashDigest.ProtectWithKey(hashName, data);
            } catch (CryptographicException ex) {
                throw new AppException(ex);
            }
        }
    }
}
