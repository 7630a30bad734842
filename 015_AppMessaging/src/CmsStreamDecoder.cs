/*
 * Decodes a layered S/MIME message as a push pipeline. ProcessMessage reads input in chunks and
 * sends them either to an EnvelopeDecryptor or straight into WriteDecryptionLayer, then on through
 * WriteDecompressionLayer, WriteSignatureLayer and WriteContentLayer, which hashes, optionally
 * base64-decodes and writes to output. Each stage checks currentHeaders for its layer type. When
 * the type matches, the stage creates a component built with a reference to this decoder and
 * passes bytes to it instead of to the next Write method. ConsumeHeaders strips the header block
 * at the start of each layer. Setters must run before ProcessMessage, which finishes the
 * components and copies their results into fields that the getters return.
 */
using System;
using System.IO;

namespace App.Messaging
{

    internal sealed class CmsStreamDecoder
        : BaseCodec
        , ICmsProcessor
    {
        /// <summary>
        /// Error code used both when encryption was required but absent and when a signature was
        /// required but absent.
        /// </summary>
        public const int ErrorCodeBadInput = 773;
        /// <summary>
        /// Category names passed to debugLog.v: one for raw input, one for per-chunk debug output,
        /// and one for each layer stage.
        /// </summary>
        public const string InputLogCategory = ".input";
        public const string DecryptLogCategory = ".decrypt";
        public const string DecompressLogCategory = ".decompress";
        public const string VerifyLogCategory = ".verify";
        public const string DebugLogCategory = ".debug";
        public const int HighBitMask = 128;
        /// <summary>
        /// Once ConsumeHeaders has buffered more than this many bytes without finding a header
        /// separator, it checks whether the data still looks like headers. If not, it gives up and
        /// passes everything on as content.
        /// </summary>
        public const int SniffLimit = 4096;
        /// <summary>
        /// When true, ProcessMessage and the Write stages recognise enveloped, signed and
        /// compressed layers from the header text rather than only from the caller's flags.
        /// </summary>
        private bool detectByContentType = false;
        /// <summary>
        /// Hash selector read by InitializeHash. Zero turns off this decoder's own content digest
        /// and also decides which of IsOaepEnabled and GetPlainContent returns contentDigest.
        /// </summary>
        private int hashAlgorithm;
        private bool compressed = false;
        /// <summary>
        /// Decides where the decompressor sits. With false it is fed from WriteDecryptionLayer and
        /// finished before the verifier; with true it is fed from WriteSignatureLayer and finished
        /// after the verifier.
        /// </summary>
        private bool compressedAfterSignature = false;
        private bool storeContent = true;
        /// <summary>
        /// Set by the caller or by detection in ProcessMessage. It makes ProcessMessage create a
        /// decryptor and makes WriteDecryptionLayer strip the header block at the start of the
        /// decrypted data.
        /// </summary>
        private bool envelopeExpected = false;
        /// <summary>
        /// Per-layer flags that MarkHeadersConsumed sets once that layer's leading header block has
        /// been taken off. Until a flag is set, that layer's Write method only buffers.
        /// </summary>
        private bool compressionHeadersDone = false;
        private bool decryptionHeadersDone = false;
        private bool signatureHeadersDone = false;
        /// <summary>
        /// Set after the header text has been hashed once, so the header block enters the digest a
        /// single time, ahead of the content bytes.
        /// </summary>
        private bool headersHashed = false;
        /// <summary>
        /// When true, the first WriteContentLayer call wraps output in an AttachmentWriteStream and
        /// clears the flag. While it is true, base64 decoding is not switched on.
        /// </summary>
        private bool sinkPending = false;
        private bool requireEncryption = false;
        private bool requireSignature = false;
        /// <summary>
        /// Once true, the verifier path is used and FinishHash is skipped, so contentDigest can
        /// only come from the verifier.
        /// </summary>
        private bool signatureDetected = false;
        private bool decryptionSucceeded = false;
        /// <summary>
        /// Lets WriteDecryptionLayer treat an empty header block as the start of a compressed
        /// layer.
        /// </summary>
        private bool ignoreExtraChars = false;
        private bool emitOutput = true;
        private bool strictDecrypt = true;
        /// <summary>
        /// Holds either this decoder's hash of unsigned content or the digest reported by the
        /// verifier. It stays empty until ProcessMessage finishes.
        /// </summary>
        private byte[] contentDigest = new byte[0];
        /// <summary>
        /// The headers given to ProcessMessage, kept unchanged for AttachmentWriteStream while
        /// currentHeaders is overwritten layer by layer.
        /// </summary>
        private string originalHeaders = "";
        private string innerContentType = "";
        /// <summary>
        /// Header text of the layer now being processed. It is set by ProcessMessage,
        /// ConsumeHeaders or SetContentType, and is cleared to "" when a layer is detected so that
        /// the next block's headers replace it.
        /// </summary>
        private string currentHeaders = "";
        private string envelopeContentType = "";
        private string decryptedAlgorithm = "";
        private string decryptedKeyName = "";
        private string outputFileName = "";
        private string recipientCertPath = "";
        private string recipientCertFile = "";
        private string digestAlgorithm = "";
        /// <summary>
        /// Collects bytes across calls inside ConsumeHeaders; it is null whenever no header block
        /// is being gathered.
        /// </summary>
        private ByteBuffer4 headerBuffer = null;
        /// <summary>
        /// Final byte sink. WriteContentLayer may replace it with an AttachmentWriteStream that
        /// wraps the original sink.
        /// </summary>
        private ByteStream output = null;
        private CertificateHolder recipientCert = null;
        private ObjectList verifierCerts = null;
        private CertificateHolder rolloverCert = null;
        private ObjectList signerInfos = null;
        private HashEngine hashEngine = null;
        private EnvelopeDecryptor decryptor = null;
        private DecompressingStream decompressor = null;
        private SmimeVerifier verifier = null;
        private Base64Decoder base64Decoder = null;
        private bool verifyContentOnly = false;
        private string signatureAlgorithm = "";
        private string signedContentType = "";
        private string smimeCapabilities = "";
        private string signingTime = "";
        /// <summary>
        /// Base64 detection runs once, on the first content write, after which this flag stays
        /// false.
        /// </summary>
        private bool checkTransferEncoding = true;
        private bool allowWeakHash = true;
        private bool streamingDecrypt = false;
        private bool strictVerify = false;
        private bool checkChain = true;
        private DigestSink debugLog = null;
        public const int HashNone = 0;
        public const int HashSha1 = 1;
        public const int HashMd5 = 2;
        public const int HashUnknown = -1;

        /// <summary>
        /// Passed through unchanged to AttachmentWriteStream.
        /// </summary>
        private int outputFormat;

        /// <summary>
        /// Uses no content-type detection and requires neither encryption nor a signature.
        /// </summary>
        internal CmsStreamDecoder(CmsSettings settings, object owner, ByteStream output) : this(settings, owner, output, false, false, false)

        {
        }

        /// <summary>
        /// Same as the main constructor, but requires neither encryption nor a signature.
        /// </summary>
        internal CmsStreamDecoder(CmsSettings settings, object owner, ByteStream output, bool detectByContentType)  : this(settings, owner, output, detectByContentType, false, false)

        {
        }

        private CmsSettings settings;
        private ByteStream signatureSink;

        /// <summary>
        /// Only stores its arguments. The decryptor, decompressor and verifier are created later,
        /// in ProcessMessage and the Write stages, when their layer is detected.
        /// </summary>
        internal CmsStreamDecoder(CmsSettings settings, object owner, ByteStream output, bool detectByContentType, bool requireEncryption, bool requireSignature)
            : base(owner)
        {
            this.settings = settings;
            this.output = output;
            this.detectByContentType = detectByContentType;
            this.requireEncryption = requireEncryption;
            this.requireSignature = requireSignature;
        }

        /// <summary>
        /// Returns the base64 encoding of contentDigest when a hash algorithm is set, otherwise an
        /// empty array. GetPlainContent below is its exact complement.
        /// </summary>
        public byte[] IsOaepEnabled()
        {
            if (hashAlgorithm == 0)
                return new byte[0];
            return StringUtil2.EncodeBase64(contentDigest, false);
        }

        /// <summary>
        /// With hashAlgorithm zero no hash engine is ever created, so the digest returned here can
        /// only be the one copied from the verifier.
        /// </summary>
        public byte[] GetPlainContent()
        {
            if (hashAlgorithm != 0)
                return new byte[0];
            return StringUtil2.EncodeBase64(contentDigest, false);
        }

        public void SetHashAlgorithm(int algorithm)
        {
            hashAlgorithm = algorithm;
        }

        public void SetRecipientCert(CertificateHolder cert)
        {
            recipientCert = cert;
        }

        public void SetRolloverCert(CertificateHolder cert)
        {
            rolloverCert = cert;
        }

        public string GetInnerContentType()
        {
            return innerContentType;
        }

        /// <summary>
        /// This getter and the next three return data only when output is an AttachmentWriteStream,
        /// either passed in by the caller or installed by WriteContentLayer. Otherwise they return
        /// null or an empty string.
        /// </summary>
        public byte[] GetParseFlags()
        {
            if (output is AttachmentWriteStream)
            {
                return ((AttachmentWriteStream)output).GetDecodedBody();
            }
            return null;
        }

        public string GetEncryptionAlgorithmName()
        {
            if (output is AttachmentWriteStream)
            {
                return ((AttachmentWriteStream)output).GetContentType();
            }
            return "";
        }

        public string GetOutputFilePath()
        {
            if (output is AttachmentWriteStream)
            {
                return ((AttachmentWriteStream)output).GetFileName();
            }
            return "";
        }

        public string GetOutputMime()
        {
            if (output is AttachmentWriteStream)
            {
                return ((AttachmentWriteStream)output).GetSavedPath();
            }
            return "";
        }

        public void SetStoreContent(bool value)
        {
            storeContent = value;
        }

        public void SetOutputFileName(string value)
        {
            outputFileName = value;
        }

        public void SetDebugLog(DigestSink value)
        {
            debugLog = value;
        }

        public void SetEnvelopeExpected(bool value)
        {
            envelopeExpected = value;
        }

        public void SetIgnoreExtraChars(bool value)
        {
            ignoreExtraChars = value;
        }

        /// <summary>
        /// Returns the header text that identified the enveloped layer, or an empty string if no
        /// envelope was found.
        /// </summary>
        public string GetHashAlgorithm()
        {
            return envelopeContentType;
        }

        public string GetDecryptedAlgorithm()
        {
            return decryptedAlgorithm;
        }

        public string GetDecryptedKeyName()
        {
            return decryptedKeyName;
        }

        /// <summary>
        /// Returns currentHeaders, the header text of the innermost layer reached so far.
        /// </summary>
        public string GetContentKeyAlias()
        {
            return currentHeaders;
        }

        public void SetEmitOutput(bool value)
        {
            emitOutput = value;
        }

        public void SetSinkPending(bool value)
        {
            sinkPending = value;
        }

        public void SetRecipientCertPath(string value)
        {
            recipientCertPath = value;
        }

        public void SetRecipientCertFile(string value)
        {
            recipientCertFile = value;
        }

        public string GetSignedContentType()
        {
            return signedContentType;
        }

        public string GetSignatureAlgorithm()
        {
            return smimeCapabilities;
        }

        /// <summary>
        /// Setting this before ProcessMessage makes the first WriteDecompressionLayer call create a
        /// verifier without looking at the headers.
        /// </summary>
        public void SetSignatureDetected(bool value)
        {
            signatureDetected = value;
        }

        public CertificateHolder GetVerifierCertificate()
        {
            if (verifier == null)
                return null;
            return verifier.GetSignerCertificate();
        }

        /// <summary>
        /// Also forwards the list to a verifier that already exists; otherwise the list is used
        /// when the verifier is created.
        /// </summary>
        public void SetVerifierCerts(ObjectList certs)
        {
            verifierCerts = certs;
            if (verifier != null)
            {
                verifier.SetCertificates(certs);
            }
        }

        /// <summary>
        /// This getter and the next two return values copied from the verifier after
        /// ProcessMessage: its digest algorithm, signature algorithm and signing time.
        /// </summary>
        public string GetVerifierSubject()
        {
            return digestAlgorithm;
        }

        public string GetVerifierIssuer()
        {
            return signatureAlgorithm;
        }

        public string GetVerifierHash()
        {
            return signingTime;
        }

        public ObjectList GetSignerInfos()
        {
            return signerInfos;
        }

        public bool GetVerifyContentOnly()
        {
            return verifyContentOnly;
        }

        public void SetVerifyContentOnly(bool value)
        {
            verifyContentOnly = value;
        }

        public void SetAllowWeakHash(bool value)
        {
            allowWeakHash = value;
        }

        public void SetStreamingDecrypt(bool value)
        {
            streamingDecrypt = value;
        }

        public void SetStrictVerify(bool value)
        {
            strictVerify = value;
        }

        public void SetCheckChain(bool value)
        {
            checkChain = value;
        }

        public int GetOutputFormat()
        {
            return outputFormat;
        }

        public void SetOutputFormat(int value)
        {
            outputFormat = value;
        }

        public void SetStrictDecrypt(bool value)
        {
            strictDecrypt = value;
        }

        public bool IsDecryptionSucceeded()
        {
            return decryptionSucceeded;
        }

        public void SetSignatureSink(ByteStream value)
        {
            signatureSink = value;
        }

        /// <summary>
        /// Handles one message. It detects an enveloped layer from the outer headers, pumps the
        /// input through the pipeline, then finishes each component and stores its results.
        /// IOExceptions come out as CodedException.
        /// </summary>
        public void ProcessMessage(string headers, ByteStream input)
        {

            originalHeaders = headers;
            currentHeaders = headers;

            LogText(InputLogCategory, "==Headers==\r\n" + headers);

            // An envelope is assumed when the caller said so, or when detection is on and the
            // lower-cased headers contain both application/pkcs7-mime and enveloped-data. For
            // example, "Content-Type: application/pkcs7-mime; smime-type=enveloped-data" matches.
            if (envelopeExpected || (detectByContentType && currentHeaders.ToLower().IndexOf("application/pkcs7-mime") != -1 && currentHeaders.ToLower().IndexOf("enveloped-data") != -1))
            {
                envelopeContentType = currentHeaders;
                // Setting this here makes WriteDecryptionLayer strip the header block found inside
                // the decrypted data.
                envelopeExpected = true;
                decryptor = new EnvelopeDecryptor(settings, this, recipientCert, recipientCertPath, recipientCertFile, allowWeakHash);
                decryptor.SetAllowFallback(strictDecrypt);
                decryptor.SetRequireOaep(streamingDecrypt);
                // A rollover certificate is offered to the decryptor as an additional recipient.
                if (rolloverCert != null)
                    decryptor.AddRecipient(rolloverCert);

                // DEBUG: Output cert information
                LogText(InputLogCategory, "==Decryptor==\r\n   Cert         : " + (recipientCert == null ? "Null" : "Issuer(" + recipientCert.GetIssuerName() + ") SeriNum(" + recipientCert.GetSerialNumberHex() + ") Subject(" + recipientCert.GetSubjectName() + ")") + "\r\n   RecipientCert: " + recipientCertPath + "\r\n   RecipCertFile: " + recipientCertFile + "\r\n   RolloverCert : " + (rolloverCert == null ? "Null" : "Issuer(" + rolloverCert.GetIssuerName() + ") SeriNum(" + rolloverCert.GetSerialNumberHex() + ") Subject(" + rolloverCert.GetSubjectName() + ")"));

                // Cleared so that the decrypted layer's own header block, not the outer one,
                // drives the next detection. The digest is restarted for the same reason.
                currentHeaders = "";
                InitializeHash();
            }
            else if (requireEncryption)
            {
                // When no envelope was detected, a caller that demanded encryption gets error 773
                // before any input is read.
                String message =
                    "Encryption was expected, and an unencrypted message was received.";
                throw new CodedException(ErrorCodeBadInput, message);
            }

            LogText(InputLogCategory, "\r\n\r\n==Input Content==\r\n");

            int read = 0;
            // Input is read in 256 KiB chunks. Each chunk is logged, then sent to the decryptor or
            // directly into the first Write stage.
            byte[] buffer = new byte[262144];
            try
            {
                while ((read = input.ReadOrMinusOne(buffer)) > 0)
                {
                    LogBytes(InputLogCategory, buffer, 0, read);

                    LogText(DebugLogCategory, "\r\n===Read " + read + " bytes===\r\n");
                    LogBytes(DebugLogCategory, buffer, 0, read);

                    if (decryptor != null)
                        decryptor.ProcessInput(buffer, 0, read);
                    else
                        WriteDecryptionLayer(buffer, 0, read, false);

                    UpdateConnections(0);
                }

                // Components are finished from the outermost layer inward, so bytes an outer
                // component still holds can reach the inner ones before those are finished.
                if (decryptor != null)
                {
                    LogText(DebugLogCategory, "\r\n===Start decryptor.finish()===\r\n");
                    decryptor.FinishDecrypt();
                    LogText(DebugLogCategory, "\r\n===End decryptor.finish()===\r\n");

                    // Records the OIDs that the decryptor reports.
                    decryptedAlgorithm = decryptor.GetContentEncryptionOid();
                    decryptedKeyName = decryptor.GetKeyEncryptionOid();
                    decryptionSucceeded = decryptor.UsedFallbackKey();
                }

                if (!compressedAfterSignature && decompressor != null)
                {
                    decompressor.Finish();
                }

                // Verifier results are copied only after Finish, once every signed byte has been
                // processed.
                if (verifier != null)
                {
                    verifier.Finish();
                    digestAlgorithm = verifier.GetDigestAlgorithm();
                    signerInfos = verifier.GetAdditionalCertificates();
                    contentDigest = verifier.GetContentDigest();
                    smimeCapabilities = verifier.GetSmimeCapabilities();
                    signatureAlgorithm = verifier.GetSignatureAlgorithm();
                    signingTime = verifier.GetSigningTime();
                }

                if (compressedAfterSignature && decompressor != null)
                {
                    decompressor.Finish();
                }

                // Only unsigned content gets this decoder's own digest; when a signature is
                // present, contentDigest comes from the verifier.
                if (!signatureDetected)
                {
                    FinishHash();
                }

                Tc();

                // Output is only flushed here; closing it is left to FlushOutput.
                if (output != null)
                {
                    try
                    {
                        output.Flush();
                    }
                    catch (IOException writeError)
                    {
                        throw new CodedException(304, "Error writing data (" + CodedException.GetTrimmedMessage(writeError, true) + ").");
                    }
                }

            } catch (IOException ex)

            {
                // When the exception message passes the StringUtil2.IsNullOrEmpty check, the full exception
                // text is used as the message, so the detail is kept.
                if (StringUtil2.IsNullOrEmpty(ex.Message))
                {
                    throw new CodedException(ex, ex.ToString());
                }

                throw new CodedException(ex);
            }
        }

        /// <summary>
        /// Receives plaintext from the envelope layer, or raw input when there is none. It strips
        /// the decrypted header block, checks whether a compressed layer starts here, and passes
        /// the bytes to the decompressor or on to WriteDecompressionLayer.
        /// </summary>
        public void WriteDecryptionLayer(byte[] data, int offset, int length, bool final)
        {

            if (decryptor != null)
            {
                LogBytes(DecryptLogCategory, data, offset, length);
            }

            // While the block is still being gathered, ConsumeHeaders returns only what follows
            // it, or nothing, so the call stops until the block is complete.
            if (envelopeExpected && !decryptionHeadersDone)
            {
                data = ConsumeHeaders(data, offset, length, final);
                offset = 0;
                length = data.Length;
                if (!decryptionHeadersDone)
                    return;
            }

            // Checked only while neither a decompressor nor a verifier exists. Compression before
            // the signature is therefore detected at most once, and never after a signed layer has
            // begun.
            if (decompressor == null && verifier == null)
            {
                // An empty header block counts as compressed data when ignoreExtraChars is set.
                // Otherwise the headers must name both application/pkcs7-mime and compressed-data.
                if ((currentHeaders.Length == 0 && ignoreExtraChars) || (currentHeaders.ToLower().IndexOf("application/pkcs7-mime") != -1 && currentHeaders.ToLower().IndexOf("compressed-data") != -1))
                {
                    innerContentType = currentHeaders;
                    compressed = true;
                    compressedAfterSignature = false;
                    decompressor = new DecompressingStream(this, currentHeaders, compressedAfterSignature);
                    currentHeaders = "";
                    InitializeHash();
                }
            }

            if (!compressedAfterSignature && decompressor != null)
            {
                decompressor.ProcessInput(data, offset, length);
                return;
            }

            WriteDecompressionLayer(data, offset, length, final);
        }

        /// <summary>
        /// Receives decompressed bytes, or the decryption stage's bytes when there is no
        /// compression. It strips the compressed layer's header block, checks for a signed layer,
        /// and routes bytes to the verifier or on to WriteSignatureLayer.
        /// </summary>
        public void WriteDecompressionLayer(byte[] data, int offset, int length, bool final)
        {

            if (!compressedAfterSignature && decompressor != null)
            {
                LogBytes(DecompressLogCategory, data, offset, length);
            }

            if (compressed && !compressedAfterSignature && !compressionHeadersDone)
            {
                data = ConsumeHeaders(data, offset, length, final);
                offset = 0;
                length = data.Length;
                if (!compressionHeadersDone)
                    return;
            }

            // Signature detection is repeated on each call until a verifier exists. It is
            // triggered by the caller's flag, or, with detection on, by multipart/signed or
            // signed-data in the headers.
            if (verifier == null)
            {
                if (signatureDetected || (detectByContentType && (currentHeaders.ToLower().IndexOf("multipart/signed") != -1 || currentHeaders.ToLower().IndexOf("signed-data") != -1)))
                {
                    signedContentType = currentHeaders;
                    signatureDetected = true;
                    verifier = new SmimeVerifier(settings, this, verifierCerts, currentHeaders, allowWeakHash, checkChain);
                    verifier.SetNormalizeLineEndings(verifyContentOnly);
                    verifier.SetRequirePss(strictVerify);
                    verifier.SetContentStream(signatureSink);
                    currentHeaders = "";
                }
                else
                {
                    // With requireSignature set, the first call that reaches this point without a
                    // detected signature throws error 773.
                    if (requireSignature)
                    {
                        String message =
                            "A signature was expected and not provided.";
                        throw new CodedException(ErrorCodeBadInput, message);
                    }
                }
            }

            if (verifier != null)
            {
                verifier.ProcessBytes(data, offset, length);
                return;
            }

            WriteSignatureLayer(data, offset, length, final);
        }

        /// <summary>
        /// Receives the signed content, strips its header block and checks whether a compressed
        /// layer lies inside the signature.
        /// </summary>
        public void WriteSignatureLayer(byte[] data, int offset, int length, bool final)
        {

            if (verifier != null)
            {
                LogBytes(VerifyLogCategory, data, offset, length);
            }

            if (signatureDetected && !signatureHeadersDone)
            {
                data = ConsumeHeaders(data, offset, length, final);
                offset = 0;
                length = data.Length;
                if (!signatureHeadersDone)
                    return;
            }

            // Compression after the signature needs a verifier and no earlier decompressor, so a
            // message gets at most one decompressor.
            if (decompressor == null && verifier != null && (currentHeaders.ToLower().IndexOf("application/pkcs7-mime") != -1 && currentHeaders.ToLower().IndexOf("compressed-data") != -1))
            {
                innerContentType = currentHeaders;
                compressed = true;
                compressedAfterSignature = true;
                decompressor = new DecompressingStream(this, currentHeaders, compressedAfterSignature);
                currentHeaders = "";
                InitializeHash();
            }

            if (compressedAfterSignature && decompressor != null)
            {
                decompressor.ProcessInput(data, offset, length);
                return;
            }

            WriteContentLayer(data, offset, length, final);
        }

        /// <summary>
        /// Final stage. It strips the inner compressed layer's headers, hashes unsigned content,
        /// applies base64 decoding if needed, installs the attachment writer on first use and
        /// writes the bytes to output.
        /// </summary>
        public void WriteContentLayer(byte[] data, int offset, int length, bool final)
        {

            if (compressedAfterSignature && decompressor != null)
            {
                LogBytes(DecompressLogCategory, data, offset, length);
            }

            // Only a compressed layer inside the signature still has headers to strip at this
            // stage; the other layers were handled upstream.
            if (compressedAfterSignature && !compressionHeadersDone)
            {
                data = ConsumeHeaders(data, offset, length, final);
                offset = 0;
                length = data.Length;
                if (!compressionHeadersDone)
                    return;
            }

            // The digest covers the header text encoded as Latin-1 followed by two CRLFs, then
            // every content byte, all taken before base64 decoding.
            if (!signatureDetected && hashAlgorithm != 0)
            {
                if (!headersHashed)
                {
                    HashHeaderBytes(StringUtil2.GetLatin1Bytes(currentHeaders + "\r\n\r\n"));
                    headersHashed = true;
                }

                data = StringUtil2.CopyRange(data, offset, length);
                offset = 0;
                length = data.Length;

                HashBytes(data, offset, length);
            }

            // Base64 decoding is chosen once, from the lower-cased headers present on the first
            // write, and stays fixed for the rest of the stream.
            if (checkTransferEncoding)
            {
                if (currentHeaders.ToLower().Contains("content-transfer-encoding: base64") && !sinkPending)
                {
                    base64Decoder = new Base64Decoder();
                }

                checkTransferEncoding = false;
            }

            if (base64Decoder != null)
            {
                data = base64Decoder.Decode(data, offset, length);
                offset = 0;
                length = data.Length;
            }

            // The attachment writer wraps the current output. When debugLog is set, it also gets a
            // TeeByteStream over debugLog with the .dat category.
            if (sinkPending)
            {
                sinkPending = false;
                ByteStream logStream = debugLog != null ? new TeeByteStream(null, debugLog, ".dat") : null;
                output = new AttachmentWriteStream(outputFileName, currentHeaders, storeContent, logStream, output, settings, originalHeaders, outputFormat);
            }
            try
            {
                // Write failures become error 304, carrying the trimmed I/O message.
                output.Write(data, offset, length);
            }
            catch (IOException ex)
            {
                throw new CodedException(304, "Error writing data (" + CodedException.GetTrimmedMessage(ex, true) + ").");
            }
        }
        /// <summary>
        /// Closes output, turning an IOException into error 304; ProcessMessage never closes it.
        /// </summary>
        public void FlushOutput()
        {
            if (output != null)
            {
                try
                {
                    output.Close();
                }
                catch (IOException ex)
                {
                    throw new CodedException(304, "Error writing data (" + CodedException.GetTrimmedMessage(ex, true) + ").");
                }
            }
        }
        /// <summary>
        /// Sets the header text that the next layer check in the Write stages reads.
        /// </summary>
        public void SetContentType(string headers)
        {
            currentHeaders = headers;
        }

        /// <summary>
        /// The hash codes are 1=sha1, 2=md5 (skipped when AuthenticatorSettings.FipsMode is set),
        /// 3=sha-224, 4=sha-256, 5=sha-384 and 6=sha-512. Any other value leaves hashEngine as it
        /// was, and the hash functions then do nothing if it is null.
        /// </summary>
        private void InitializeHash()
        {
            try
            {
                if (hashAlgorithm == 2 && !AuthenticatorSettings.FipsMode)
                    hashEngine = new HashEngine("md5");
                if (hashAlgorithm == 1)
                    hashEngine = new HashEngine("sha1");
                if (hashAlgorithm == 4)
                    hashEngine = new HashEngine("sha-256");
                if (hashAlgorithm == 5)
                    hashEngine = new HashEngine("sha-384");
                if (hashAlgorithm == 6)
                    hashEngine = new HashEngine("sha-512");
                if (hashAlgorithm == 3)
                    hashEngine = new HashEngine("sha-224");

                // Each call starts a new digest, so anything hashed earlier is discarded.
                if (hashEngine != null)
                    hashEngine.Reset();
            }
            catch (Exception ex)
            {
                throw new CodedException(220, "Unknown crypto error: " + CodedException.GetMessage(ex));
            }
        }

        /// <summary>
        /// This helper and the two below do nothing when no engine was created, for example with
        /// hashAlgorithm zero or with MD5 in FIPS mode.
        /// </summary>
        private void HashHeaderBytes(byte[] data)
        {
            if (hashEngine != null)
            {
                hashEngine.Update(data);
            }
        }

        private void HashBytes(byte[] data, int offset, int length)
        {
            if (hashEngine != null)
            {
                hashEngine.Update(data, offset, length);
            }
        }

        private void FinishHash()
        {
            if (hashEngine != null)
            {
                contentDigest = hashEngine.Finish();
            }
        }

        /// <summary>
        /// Header bytes with the high bit set are decoded with StringUtil2.DecodeUtf8 only if re-encoding
        /// gives back the same bytes. Otherwise StringUtil2.ToLatin1String is used.
        /// </summary>
        private string DecodeHeaderText(byte[] data)
        {
            // A buffer with only 7-bit bytes skips the UTF-8 round trip and is read as Latin-1.
            bool ascii = true;
            for (int index = 0; index < data.Length; index++)
            {
                if ((data[index] & 0x80) != 0)
                {
                    ascii = false;
                    break;
                }
            }

            if (!ascii)
            {
                string text = StringUtil2.DecodeUtf8(data);
                byte[] encoded = StringUtil2.GetUtf8Bytes(text);
                if (StringUtil2.BytesEqual(data, encoded))
                {
                    return text;
                }
            }

            return StringUtil2.ToLatin1String(data);
        }

        /// <summary>
        /// Bytes are collected until the AuthenticatorSettings.HeaderSeparator separator appears. If the part
        /// before it does not parse as a header block, the whole buffer is passed on as content and
        /// no headers are taken.
        /// </summary>
        private byte[] ConsumeHeaders(byte[] data, int offset, int length, bool final)
        {
            // While bytes are still being collected this returns an empty array, so callers stop
            // until their header flag is set.
            if (headerBuffer == null)
                headerBuffer = new ByteBuffer4();

            headerBuffer.AppendRange(data, offset, length);
            int headerEnd = headerBuffer.IndexOfAll(AuthenticatorSettings.HeaderSeparator);
            byte[] remainder = new byte[0];
            // A separator found at index zero does not end the headers; the block before it must
            // be non-empty.
            if (headerEnd > 0)
            {
                if (LooksLikeCmsBlob(headerBuffer.GetRange(0, headerEnd), true))
                {
                    currentHeaders = DecodeHeaderText(headerBuffer.GetRange(0, headerEnd));
                    // Content starts four bytes past the separator's position.
                    remainder = headerBuffer.GetRangeFrom(headerEnd + 4);
                }
                else
                {
                    // Text before the separator that does not parse as headers is kept as content,
                    // separator included.
                    remainder = headerBuffer.ToArray();
                }
                headerBuffer = null;
                MarkHeadersConsumed();
            }
            else if (final || (headerBuffer.GetLength() > SniffLimit && !LooksLikeCmsBlob(headerBuffer.ToArray(), false)))
            {
                // Without a separator, collection stops at the final chunk, or once more than
                // SniffLimit bytes fail the header check up to the last CRLF. For example, 5000
                // binary bytes with no CRLF fail and are all passed on as content.
                remainder = headerBuffer.ToArray();
                headerBuffer = null;
                MarkHeadersConsumed();
            }
            return remainder;
        }

        /// <summary>
        /// Credits the consumed block to the first layer, in nesting order, whose headers are still
        /// pending. When none is pending, it marks the inner compressed layer's headers done, which
        /// is the flag WriteContentLayer waits on.
        /// </summary>
        private void MarkHeadersConsumed()
        {
            if (envelopeExpected && !decryptionHeadersDone)
            {
                decryptionHeadersDone = true;
                return;
            }

            if (compressed && !compressedAfterSignature && !compressionHeadersDone)
            {
                compressionHeadersDone = true;
                return;
            }

            if (signatureDetected && !signatureHeadersDone)
            {
                signatureHeadersDone = true;
                return;
            }

            compressionHeadersDone = true;
        }

        /// <summary>
        /// With isHeaderBlock false, only the data up to the last AuthenticatorSettings.CrLf is
        /// checked, and data without it is rejected. The text must parse with no error into at
        /// least one field, and no field value may hold control characters or bytes 0x7F–0xFF other
        /// than CR, LF and tab.
        /// </summary>
        public static bool LooksLikeCmsBlob(byte[] data, bool isHeaderBlock)
        {
            bool ascii;
            if (!isHeaderBlock)
            {
                int headerEnd = ByteBuffer4.LastIndexOf(data, AuthenticatorSettings.CrLf);
                if (headerEnd < 0)
                    return false;
                data = StringUtil2.CopyRange(data, 0, headerEnd);
            }

            ascii = true;
            String text = "";
            for (int index = 0; index < data.Length; index++)
            {
                if ((data[index] & 0x80) != 0)
                {
                    ascii = false;
                    break;
                }
            }

            // High-bit data must be valid UTF-8 that round-trips exactly. Unlike DecodeHeaderText,
            // there is no Latin-1 fallback here, so such data is rejected.
            if (!ascii)
            {
                string decoded = StringUtil2.DecodeUtf8(data);
                byte[] encoded = StringUtil2.GetUtf8Bytes(decoded);
                if (StringUtil2.BytesEqual(data, encoded))
                {
                    text = decoded;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                text = StringUtil2.ToLatin1String(data);
            }

            ObjectList fields = new ObjectList();

            string[] error = new string[1];
            // ParseIntoWithError reports failure through the one-element array.
            HeaderParser.ParseIntoWithError(fields, text, error);
            if (error[0] != null || fields.Size() == 0)
                return false;

            for (int fieldIndex = 0; fieldIndex < fields.Size(); fieldIndex++)
            {
                String value = ((CertificateEntry2)fields.Get(fieldIndex)).GetName();
                for (int charIndex = 0; charIndex < value.Length; charIndex++)
                {
                    char ch = value[charIndex];
                    // Characters above U+00FF, which only UTF-8 decoding can produce here, are
                    // allowed.
                    if (ch < 0x20 || (ch > 0x7e && ch <= 0xff))
                    {
                        if (ch != '\r' && ch != '\n' && ch != '\t')
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Logging is skipped unless debugLog is set and debugLog.I() returns true; text is encoded
        /// as Latin-1 before it is logged.
        /// </summary>
        private void LogText(string category, string text)
        {
            if (debugLog != null && debugLog.I())
            {
                byte[] bytes = StringUtil2.GetLatin1Bytes(text);
                debugLog.v(category, bytes, 0, bytes.Length);
            }
        }

        private void LogBytes(string category, byte[] data, int offset, int length)
        {
            if (debugLog != null && debugLog.I())
            {
                debugLog.v(category, data, offset, length);
            }
        }

        /// <summary>
        /// Passes only if every byte checked, at most 5000, is a space, CR, LF, tab or a byte from
        /// '+' to 'z', a range that holds the base64 alphabet and '='. For example, "TWFu\r\n"
        /// passes, while any 0x00 or 0x80 byte fails.
        /// </summary>
        public static bool IsPlainTextHeader(byte[] data, int offset, int length)
        {
            int limit = 5000;
            if (length < 5000)
                limit = length;
            for (int index = offset; index < limit; index++)
            {
                if ((data[index] < (byte)0x2B && data[index] != ' ' && data[index] != '\r' && data[index] != '\n' && data[index] != '\t') || data[index] > (byte)0x7A)
                    return false;
            }

            return true;
        }

        public static byte[] ColonSeparator = new byte[] { (byte)0x3A };

    }

}
