/*
 * Verifies a signed message that arrives in chunks and reports the signed content as it goes. The
 * input is either a multipart body cut on a boundary, with a content part and a later signature
 * part, or an encoded signed-data structure that is decoded and fed to a PipelineStage parser,
 * which calls back into FireData. Content bytes pass through every hash object that was created
 * and go to dataEvents.FireVerifiedData. FlushBuffer drains the rest of the input, finishes the
 * hashes and runs VerifySignedData, which tries each signer through VerifySigner; results land in
 * fields that the getters return. Callers construct, use the setters, call ProcessChunk
 * repeatedly, then FlushBuffer, then read results; DecryptWithKeys checks detached content in a
 * single call.
 */
using System;
using System.Collections;
using System.Net;
using System.Security.Cryptography;
using nsoftware.core;

namespace DataAccess
{

    internal sealed class CmsDataProcessor : IDataEvents
    {
        /// <summary>
        /// Receives every block of content that is hashed, so the caller sees exactly the bytes
        /// that the digests cover.
        /// </summary>
        private ICMSDataEvents dataEvents;
        /// <summary>
        /// Content digest picked by the last successful verification (result.Salt); it stays an
        /// empty array until FlushBuffer succeeds.
        /// </summary>
        private byte[] digestValue;
        /// <summary>
        /// Raw bytes of the signature part, collected by ProcessChunk state 4 in multipart mode and
        /// parsed in FlushBuffer.
        /// </summary>
        private byte[] signatureBytes;
        /// <summary>
        /// An empty array selects the encoded-structure path in ProcessChunk. A non-empty array is
        /// a decoded prefix joined to the boundary parameter and switches on the multipart state
        /// machine.
        /// </summary>
        private byte[] boundary;
        /// <summary>
        /// Certificate of the signer that verified, set from result.ActiveConnection in
        /// FlushBuffer.
        /// </summary>
        private ConnectionDescriptor signerCertificate;
        /// <summary>
        /// Caller-supplied certificates that VerifySigner searches for the signer before it falls
        /// back to certificates embedded in the message.
        /// </summary>
        private ItemList candidateCertificates;
        /// <summary>
        /// Each hash object is null unless the constructor created it. UpdateHashes and
        /// FinishDigest skip null ones, so only the selected algorithms cost work.
        /// </summary>
        private HashAlgorithm digest1;
        private HashAlgorithm digest4;
        private HashAlgorithm digest5;
        /// <summary>
        /// Holds multipart input across ProcessChunk calls until the marker sought by the current
        /// state appears.
        /// </summary>
        private ByteBuffer7 buffer;
        /// <summary>
        /// Multipart parse state: 0 seeks the first boundary, 1 reads the content part headers, 2
        /// streams content, 3 skips the signature part headers, 4 collects signature bytes, 5 is
        /// finished. The switch has no case for 5, so later input is dropped.
        /// </summary>
        private int state;
        /// <summary>
        /// Gathers encoded input into usable chunks; ProcessChunk proceeds only when it reports
        /// that data is ready.
        /// </summary>
        private ChunkReader chunkReader;
        private string issuerName;
        private string signingTime;
        private bool useOaepPadding;
        private bool crossPlatform;
        private string signatureAlgorithm;
        private ICMSLogger logger;
        /// <summary>
        /// Shared mutable state: the parser, the pending unparsed bytes, the FireData buffer, the
        /// decoder choice, the flags and three of the hash objects.
        /// </summary>
        private CmsHelpers.CmsSession session;

        /// <summary>
        /// The static constructor registers the resource resolver once, before any instance uses
        /// the decoded strings.
        /// </summary>
        static CmsDataProcessor()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Delegates to the full constructor with pUseOldOID set to false.
        /// </summary>
        internal CmsDataProcessor(ISmimeEvents isEvents, ICMSDataEvents iEvents, ItemList encryptionCerts, string deprecatedCipher, bool bOAEPPadding, bool bCrossPlatform)
            : this(isEvents, iEvents, encryptionCerts, deprecatedCipher, bOAEPPadding, bCrossPlatform, false)
        {
        }

        /// <summary>
        /// Sets defaults first, then takes the caller's arguments, then reads the content type to
        /// find the boundary and the algorithm name, and creates the matching hash objects.
        /// </summary>
        internal CmsDataProcessor(ISmimeEvents isEvents, ICMSDataEvents iEvents, ItemList encryptionCerts, string deprecatedCipher, bool bOAEPPadding, bool bCrossPlatform, bool pUseOldOID)
        {
            // The session must exist before the following lines assign its members.
            session = new CmsHelpers.CmsSession();
            dataEvents = null;
            session.SignedMessage = null;
            session.PendingBytes = new byte[0];
            digestValue = new byte[0];
            signatureBytes = new byte[0];
            boundary = new byte[0];
            signerCertificate = null;
            candidateCertificates = null;
            digest1 = null;
            session.Digest2 = null;
            session.Digest3 = null;
            digest4 = null;
            digest5 = null;
            session.Digest6 = null;
            // Only the multipart path uses the buffer and state; they are created either way so
            // ProcessChunk needs no null checks.
            buffer = new ByteBuffer7();
            state = 0;
            session.Certificates = new ItemList();
            session.IsFirstChunk = true;
            session.Decoder = null;
            chunkReader = new ChunkReader();
            session.BufferedCount = 0;
            // FireData collects parser output here and forwards it in batches once it would reach
            // 65536 bytes.
            session.Buffer = new byte[65536];
            session.DigestAlgorithm = ResponseParser.DecodeStringAlternate(4, 333513046, 'á');
            issuerName = ResponseParser.DecodeStringAlternate(3, 333513041, '\u008B');
            signingTime = ResponseParser.DecodeStringAlternate(2, 333513040, 'È');
            session.VerifyMode = false;
            useOaepPadding = true;
            crossPlatform = true;
            session.StrictMode = false;
            signatureAlgorithm = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0082');
            session.Events = null;
            session.ContentStream = null;
            logger = null;
            // The defaults above are overwritten here with the caller's values; the order matters
            // because the assignments above reset these same members.
            session.Events = isEvents;
            dataEvents = iEvents;
            candidateCertificates = encryptionCerts;
            useOaepPadding = bOAEPPadding;
            crossPlatform = bCrossPlatform;
            // The parser receives this instance as its IDataEvents, so decoded content comes back
            // through FireData.
            session.SignedMessage = new PipelineStage(this);
            try
            {
                string[] oCipher = new string[] { ResponseParser.DecodeStringAlternate(4, 333513046, '%') };
                string[] oParams = new string[] { ResponseParser.DecodeStringAlternate(6, 333513044, '\u0083') };
                // ParseContentType resets both array slots before filling them, so the initial
                // values written above are not what the checks below see.
                ParseContentType(deprecatedCipher, oCipher, oParams);
                // The boundary is set only when the parameter is non-empty; otherwise it stays
                // empty and ProcessChunk takes the encoded path.
                if (oParams[0] != null && execmodel.ExistsExecutor.GetLength<string>(oParams[0], 'Į', 'Ě') > 0)
                {
                    boundary = StringDecoder.ToAsciiBytes(QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('\u001E', 2, 1485143893, typeof(DefaultOptions)), oParams[0], 996, 1010));
                }
                // With pUseOldOID the parsed algorithm name is replaced by a fixed value before
                // the matching below.
                if (pUseOldOID)
                {
                    oCipher[0] = ResponseParser.DecodeStringAlternate(0, 333513042, ')');
                }
                // Each branch compares the name case-insensitively against one or two accepted
                // spellings and creates exactly one hash object. Only the digest named in the
                // content type is then computed while streaming.
                if (StringDecoder.EqualsIgnoreCase(oCipher[0], TDS.Core.TDS_Token.DecodeCachedString(typeof(SymmetricCipherBase), 6, 1094184772)) ||
                    StringDecoder.EqualsIgnoreCase(oCipher[0], MelmeTro.core.ConnectionOption.DecodeString(6, 1116046300, 0)))
                {
                    session.Digest2 = CryptoHelpers.CreateHash(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ComboResultSet), 2, 1094184768));
                }
                else if (StringDecoder.EqualsIgnoreCase(oCipher[0], StringResolver.DecodeString(7L, null, 994177131, 5)))
                {
                    digest1 = CryptoHelpers.CreateHash(StringResolver.DecodeString(14L, null, 994177135, 1));
                }
                else if (StringDecoder.EqualsIgnoreCase(oCipher[0], StringResolver.DecodeString(3L, null, 994140060, 1)) ||
                    StringDecoder.EqualsIgnoreCase(oCipher[0], MelmeTro.core.ConnectionOption.DecodeString(12, 1116046148, 1)))
                {
                    session.Digest3 = CryptoHelpers.CreateHash(StringResolver.DecodeString(1L, null, 994140053, 8));
                }
                else if (StringDecoder.EqualsIgnoreCase(oCipher[0], ResponseParser.DecodeStringFromTable(4, 851926937, '3')) ||
                    StringDecoder.EqualsIgnoreCase(oCipher[0], TDS.Core.TDS_Token.DecodeCachedString(typeof(SecureSession2), 8, 1094128598)))
                {
                    digest4 = CryptoHelpers.CreateHash(ResponseParser.DecodeStringFromTable(8, 851926933, '\u0004'));
                }
                else if (StringDecoder.EqualsIgnoreCase(oCipher[0], MelmeTro.core.ConnectionOption.DecodeString(2, 1116046288, 6)) ||
                    StringDecoder.EqualsIgnoreCase(oCipher[0], MelmeTro.core.MIMEPart.DecodeString(null, 7, '©', 278921298)))
                {
                    digest5 = CryptoHelpers.CreateHash(MelmeTro.core.ConnectionOption.DecodeString(3, 1116046288, 6));
                }
                else if (StringDecoder.EqualsIgnoreCase(oCipher[0], TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.allownull), 5, 1094128639)) ||
                    StringDecoder.EqualsIgnoreCase(oCipher[0], StringResolver.DecodeString(0L, null, 994140039, 4)))
                {
                    session.Digest6 = CryptoHelpers.CreateHash(TDS.Core.TDS_Token.DecodeCachedString(typeof(LoggingStream2), 5, 1094128639));
                }
                else
                {
                    // No name matched, which includes an empty parameter. Several hash objects are
                    // created so that whichever digest the signer names in VerifySigner is
                    // available.
                    session.Digest2 = CryptoHelpers.CreateHash(TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock16), 4, 1094184774));
                    // A failure to create this hash is swallowed and leaves digest1 null;
                    // VerifySigner then gets null for that digest.
                    try
                    {
                        digest1 = CryptoHelpers.CreateHash(StringResolver.DecodeString(4L, null, 994177133, 3));
                    }
                    catch (Exception)
                    {
                    }
                    // Unlike the two guarded creations, failures here and on the next two lines
                    // reach the outer catch if they are CryptographicException.
                    session.Digest3 = CryptoHelpers.CreateHash(StringResolver.DecodeString(11L, null, 994140063, 2));
                    digest4 = CryptoHelpers.CreateHash(ResponseParser.DecodeStringFromTable(7, 851926938, '\u0011'));
                    digest5 = CryptoHelpers.CreateHash(MelmeTro.core.ConnectionOption.DecodeString(14, 1116046295, 1));
                    try
                    {
                        session.Digest6 = CryptoHelpers.CreateHash(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.NegatedDouble), 8, 1094128626));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (CryptographicException ex)
            {
                // Only CryptographicException is turned into AppException code 220; other
                // exceptions from parsing or hash creation propagate unchanged.
                throw new AppException(220, ex.Message);
            }
        }

        /// <summary>
        /// Returns an empty array until FlushBuffer has verified a signer.
        /// </summary>
        public byte[] GetOutput()
        {
            return digestValue;
        }

        /// <summary>
        /// Returns null until FlushBuffer succeeds.
        /// </summary>
        public ConnectionDescriptor GetCurrentItem()
        {
            return signerCertificate;
        }

        /// <summary>
        /// Must be called before FlushBuffer to affect the signer lookup in VerifySigner.
        /// </summary>
        public void SetItemList(ItemList recipientCerts)
        {
            candidateCertificates = recipientCerts;
        }

        /// <summary>
        /// Returns the certificates collected from the message's embedded list, not the candidate
        /// list. It is filled only when VerifySigner falls back to embedded certificates.
        /// </summary>
        public ItemList GetItemList()
        {
            return session.Certificates;
        }

        /// <summary>
        /// Holds the constructor default until FlushBuffer replaces it with the matched digest
        /// label.
        /// </summary>
        public string GetDefaultName()
        {
            return session.DigestAlgorithm;
        }

        public string GetSignerName()
        {
            return signatureAlgorithm;
        }

        public string GetLabel()
        {
            return issuerName;
        }

        public string GetAlternateName()
        {
            return signingTime;
        }

        /// <summary>
        /// When true, multipart content is converted to CRLF line endings before it is hashed and
        /// reported.
        /// </summary>
        public void SetVerifyMode(bool pIsOpportunistic)
        {
            session.VerifyMode = pIsOpportunistic;
        }

        /// <summary>
        /// When true, VerifySigner rejects every signer with code 192 once it has read the
        /// signature algorithm.
        /// </summary>
        public void SetStrictMode(bool pIsSigned_Partial)
        {
            session.StrictMode = pIsSigned_Partial;
        }

        /// <summary>
        /// When set, FlushBuffer reads the content from this stream and hashes it, and skips
        /// flushing the FireData buffer.
        /// </summary>
        public void SetProgressCallback(ByteStream pCompType)
        {
            session.ContentStream = pCompType;
        }

        public void SetLogger(ICMSLogger pCryptoLogger)
        {
            logger = pCryptoLogger;
        }

        /// <summary>
        /// In multipart mode this always returns 0 and emits content as boundaries are found.
        /// Otherwise it returns how many bytes of the pending-plus-new buffer the parser consumed.
        /// </summary>
        public int ProcessChunk(byte[] pBytesTransferred, int iStart, int iLength)
        {
            try
            {
                if (boundary.Length > 0)
                {
                    int position;
                    int end = iStart + iLength;
                    bool advance = true;
                    // A state change sets advance so the next state runs on the bytes already
                    // buffered, without waiting for another call.
                    while (advance)
                    {
                        advance = false;
                        switch (state)
                        {
                            case 0:
                                // Each state appends the new bytes once and then moves iStart to
                                // end, so a follow-on state in the same call appends nothing
                                // twice.
                                buffer.InsertBytes(pBytesTransferred, iStart, end);
                                iStart = end;
                                position = buffer.FindFirst(boundary);
                                if (position >= 0)
                                {
                                    // Removes everything through the boundary and the two bytes
                                    // after it, leaving the content part headers at the front.
                                    buffer.RemoveRange(0, position + boundary.Length + 2);
                                    state = 1;
                                    advance = true;
                                }
                                break;
                            case 1:
                                buffer.InsertBytes(pBytesTransferred, iStart, end);
                                iStart = end;
                                position = buffer.FindFirst(DataChannelBase.DoubleCrLf);
                                if (position >= 0)
                                {
                                    // The part headers are hashed and reported as content too, so
                                    // the digest covers them along with the body.
                                    byte[] headers = buffer.Slice(0, position + DataChannelBase.DoubleCrLf.Length);
                                    buffer.RemoveRange(0, position + DataChannelBase.DoubleCrLf.Length);
                                    UpdateHashes(headers);
                                    dataEvents.FireVerifiedData(headers, 0, headers.Length, false);
                                    state = 2;
                                    advance = true;
                                }
                                break;
                            case 2:
                                buffer.InsertBytes(pBytesTransferred, iStart, end);
                                iStart = end;
                                position = buffer.FindFirst(boundary);
                                if (position >= 0)
                                {
                                    // The two bytes before the boundary are its leading line break
                                    // and are left out of the content. If the boundary sits at
                                    // position 0 or 1, nothing is emitted and state 3 discards the
                                    // rest through the next blank line.
                                    if (position > 1)
                                    {
                                        // Example: with the boundary at position 10, bytes 0 to 7
                                        // are content, and bytes 8 onward through the boundary and
                                        // its two trailing bytes are removed.
                                        byte[] pData = buffer.Slice(0, position - 2);
                                        if (session.VerifyMode)
                                        {
                                            pData = ToCanonicalLineEndings(pData);
                                        }
                                        UpdateHashes(pData);
                                        buffer.RemoveRange(0, position + boundary.Length + 2);
                                        dataEvents.FireVerifiedData(pData, 0, pData.Length, false);
                                    }
                                    state = 3;
                                    advance = true;
                                }
                                else if (buffer.GetPosition() > boundary.Length + 2)
                                {
                                    // Example: a 20-byte boundary with 100 bytes buffered emits 78
                                    // bytes and keeps 22.
                                    byte[] pData = buffer.Slice(0, buffer.GetPosition() - (boundary.Length + 2));
                                    // The count is taken before line-ending conversion, because
                                    // conversion can lengthen the data and the buffer must lose
                                    // only the raw bytes.
                                    int consumed = pData.Length;
                                    if (session.VerifyMode)
                                    {
                                        pData = ToCanonicalLineEndings(pData);
                                    }
                                    UpdateHashes(pData);
                                    buffer.RemoveRange(0, consumed);
                                    dataEvents.FireVerifiedData(pData, 0, pData.Length, false);
                                }
                                break;
                            case 3:
                                buffer.InsertBytes(pBytesTransferred, iStart, end);
                                iStart = end;
                                position = buffer.FindFirst(DataChannelBase.DoubleCrLf);
                                if (position >= 0)
                                {
                                    // Skips the signature part headers through the blank line; 4
                                    // is the length of the double CRLF.
                                    buffer.RemoveRange(0, position + 4);
                                    state = 4;
                                    advance = true;
                                }
                                break;
                            case 4:
                                buffer.InsertBytes(pBytesTransferred, iStart, end);
                                iStart = end;
                                position = buffer.FindFirst(boundary);
                                if (position >= 0)
                                {
                                    // The buffer is not trimmed and the state stays terminal, so
                                    // the signature is taken once, up to the next boundary.
                                    signatureBytes = buffer.Slice(0, position);
                                    state = 5;
                                }
                                break;
                        }
                    }
                    return 0;
                }

                // A false result means chunkReader has not yet got enough input; nothing is parsed
                // and 0 is returned.
                if (!chunkReader.ProcessChunk(pBytesTransferred, iStart, iLength))
                {
                    return 0;
                }
                pBytesTransferred = chunkReader.GetBuffer();
                iStart = chunkReader.GetOffset();
                iLength = chunkReader.GetLength();
                // An empty chunk returns 0 before the decoder choice below is made, so the
                // first-chunk test waits for real data.
                if (iLength == 0)
                {
                    return 0;
                }
                // If chunkReader signals end of chunk before any decoder was chosen, decoding is
                // forced and the first-chunk test is skipped.
                if (session.Decoder == null && chunkReader.IsEndOfChunk())
                {
                    session.IsFirstChunk = false;
                    session.Decoder = new Base64Decoder2();
                }
                // The decoder choice is made once, on the first non-empty chunk. Input that passes
                // IsSafeAscii is decoded; anything else is parsed as raw bytes for the rest of the
                // stream.
                if (session.IsFirstChunk)
                {
                    if (SmimeProcessor.IsSafeAscii(pBytesTransferred, iStart, iLength))
                    {
                        session.Decoder = new Base64Decoder2();
                    }
                    session.IsFirstChunk = false;
                }
                if (session.Decoder != null)
                {
                    pBytesTransferred = session.Decoder.Decode(pBytesTransferred, iStart, iLength);
                    iStart = 0;
                    iLength = pBytesTransferred.Length;
                }
                // Bytes the parser did not consume last time are put in front of the new ones, so
                // a frame split across chunks still parses.
                byte[] combined = new byte[session.PendingBytes.Length + iLength];
                TimeHelper.CopyBlock(session.PendingBytes, 0, combined, 0, session.PendingBytes.Length);
                TimeHelper.CopyBlock(pBytesTransferred, iStart, combined, session.PendingBytes.Length, iLength);
                // Example: 3 pending plus 10 new bytes make 13. If ParseFrame consumes 8, the 5
                // remaining become the pending bytes for the next call.
                int parsed = session.SignedMessage.ParseFrame(combined, 0);
                session.PendingBytes = new byte[combined.Length - parsed];
                TimeHelper.CopyBlock(combined, parsed, session.PendingBytes, 0, combined.Length - parsed);
                return parsed;
            }
            catch (Exception ex)
            {
                // ParseException and SessionHandler2 pass through unchanged. AppException codes
                // 447 and 304 become ParseWarning with the same code, and anything else becomes
                // ParseWarning 196.
                if (ex is ParseException) throw;
                if (ex is SessionHandler2) throw;
                AppException appException = ex as AppException;
                if (appException != null && appException.GetCode() == 447)
                    throw new ParseWarning(ex, 447, StringResolver.DecodeString(6L, null, 994114899, 2));
                if (appException != null && appException.GetCode() == 304)
                    throw new ParseWarning(ex, 304, AppException.GetMessage(ex));
                throw new ParseWarning(ex, 196, ResponseParser.DecodeStringAlternate(7, 333564961, 's'));
            }
        }

        /// <summary>
        /// Drains the remaining input, flushes buffered content, parses the signature in multipart
        /// mode, optionally hashes an external content stream, then finishes all digests and
        /// verifies them.
        /// </summary>
        public void FlushBuffer()
        {
            try
            {
                // Leftover bytes held by chunkReader go through ProcessChunk so they reach the
                // parser before verification.
                byte[] pContent = chunkReader.ReadBuffer();
                if (pContent != null)
                {
                    ProcessChunk(pContent, 0, pContent.Length);
                }
                // Content FireData held below its flush threshold is hashed and reported here with
                // the final flag true. This is skipped when an external content stream supplies
                // the content.
                if (session.BufferedCount > 0 && session.ContentStream == null)
                {
                    UpdateHashes(session.Buffer, 0, session.BufferedCount);
                    dataEvents.FireVerifiedData(session.Buffer, 0, session.BufferedCount, true);
                }
                if (boundary.Length > 0)
                {
                    // The signature part may be text or binary; DecodeIfBase64 decides from its
                    // bytes before parsing.
                    signatureBytes = DecodeIfBase64(signatureBytes);
                    session.SignedMessage.Parse(signatureBytes);
                }
                if (session.ContentStream != null)
                {
                    byte[] chunk = new byte[65536];
                    int iRead;
                    // The external stream is read in 64 KB blocks until Read returns 0; each block
                    // is hashed and reported in order.
                    while ((iRead = session.ContentStream.Read(chunk)) > 0)
                    {
                        UpdateHashes(chunk, 0, iRead);
                        dataEvents.FireVerifiedData(chunk, 0, iRead, false);
                    }
                }
                // Hashes that were never created give null here, and VerifySigner fails with code
                // 196 only if the signer names one of those.
                EncryptionConstants result = VerifySignedData(session.SignedMessage, session.Events
                                        , FinishDigest(digest1)
                                        , FinishDigest(session.Digest2)
                                        , FinishDigest(session.Digest3)
                                        , FinishDigest(digest4)
                                        , FinishDigest(digest5)
                                        , FinishDigest(session.Digest6)
                                        );
                // Fields are updated only after verification returns, so a failure leaves the
                // previous results in place.
                session.DigestAlgorithm = result.HeaderLabel;
                digestValue = result.Salt;
                signerCertificate = result.ActiveConnection;
                issuerName = result.TrailerLabel;
                signatureAlgorithm = result.PrefixLabel;
                signingTime = result.SuffixLabel;
            }
            catch (Exception ex)
            {
                // An AppException keeps its code and description in the ParseWarning; any other
                // exception becomes code 196.
                if (ex is AppException)
                {
                    var exception = ex as AppException;
                    throw new ParseWarning(exception, exception.GetCode(), exception.GetDescription());
                }
                else
                    throw new ParseWarning(ex, 196, AppException.GetMessage(ex));
            }
        }

        /// <summary>
        /// Verifies detached content held fully in memory. It parses pDERSignature with a parser
        /// that has no data events, hashes pContent with every algorithm, and returns the result
        /// without updating this object's fields.
        /// </summary>
        public EncryptionConstants DecryptWithKeys(byte[] pContent, byte[] pDERSignature)
        {
            try
            {
                // No events are attached because the content is given directly and nothing needs
                // to be streamed back.
                PipelineStage pMessage = new PipelineStage((IDataEvents)null);
                pMessage.Parse(pDERSignature);
                return VerifySignedData(pMessage, null,
                    HashDigest.ProtectWithKey(StringResolver.DecodeString(14L, null, 994177129, 7), pContent),
                    HashDigest.ProtectWithKey(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ResultSetBuilder), 3, 1094184769), pContent),
                    HashDigest.ProtectWithKey(StringResolver.DecodeString(11L, null, 994140063, 2), pContent),
                    HashDigest.ProtectWithKey(ResponseParser.DecodeStringFromTable(8, 851926933, 'è'), pContent),
                    HashDigest.ProtectWithKey(MelmeTro.core.ConnectionOption.DecodeString(10, 1116046290, 4), pContent),
                    HashDigest.ProtectWithKey(TDS.Core.TDS_Token.DecodeCachedString(typeof(FormatterBase), 3, 1094128633), pContent));
            }
            catch (Exception ex)
            {
                if (ex is AppException)
                {
                    var exception = ex as AppException;
                    throw new ParseWarning(exception, exception.GetCode(), exception.GetDescription());
                }
                else
                    throw new ParseWarning(ex, 196, AppException.GetMessage(ex));
            }
        }

        /// <summary>
        /// Checks the parsed structure's shape, then verifies a signer. A single signer's error
        /// propagates directly; with several, the first signer that verifies wins.
        /// </summary>
        private EncryptionConstants VerifySignedData(PipelineStage pSigned, ISmimeEvents pEvents, byte[] pDigest1, byte[] pDigest2, byte[] pDigest3, byte[] pDigest4, byte[] pDigest5, byte[] pDigest6)
        {
            // The parse must be complete, else code 447; ProcessChunk's handler maps that code to
            // a specific warning.
            if (!pSigned.IsDone)
                throw new ParseWarning(447, ReturnValueCommand.DecodeTableEntry(1079443075, 21, 7, 5L));
            if (!(pSigned.Buffer10.Inner is ChannelRouter))
                throw new ParseWarning(196, ResponseParser.DecodeStringAlternate(0, 333564966, '\u0095'));

            ChannelRouter signedData = (ChannelRouter)pSigned.Buffer10.Inner;
            // At least one signer entry is required, and exactly one digest algorithm entry
            // (Relay) is required on the next check.
            if (!(signedData.Sender.GetCount() > 0))
                throw new ParseWarning(196, StringResolver.DecodeString(3L, null, 994111492, 2));
            if (signedData.Relay.GetCount() != 1)
                throw new ParseWarning(196, DaemonDataSourceFactory.ResolveName('£', 8, 1485157078, typeof(EvdeFen.Sql.SqlOffsetFetch)));

            if (signedData.Sender.GetCount() == 1)
            {
                return VerifySigner(pSigned, 0, pEvents, pDigest1, pDigest2, pDigest3, pDigest4, pDigest5, pDigest6);
            }

            // Only the error from signer 0 is kept, so when every signer fails the caller sees why
            // the first one failed.
            ParseWarning firstError = null;
            for (int i = 0; i < signedData.Sender.GetCount(); i++)
            {
                try
                {
                    return VerifySigner(pSigned, i, pEvents, pDigest1, pDigest2, pDigest3, pDigest4, pDigest5, pDigest6);
                }
                catch (ParseWarning ex)
                {
                    if (i == 0)
                    {
                        firstError = ex;
                    }
                }
            }
            throw firstError;
        }

        /// <summary>
        /// Verifies one signer entry. It checks the digest algorithm, builds the issuer name and
        /// serial text, finds the signer certificate, picks the precomputed content digest, checks
        /// the signed attributes, then checks the signature with the public key.
        /// </summary>
        private EncryptionConstants VerifySigner(PipelineStage pSigned, int pSignatureIndex, ISmimeEvents pEvents, byte[] pDigest1, byte[] pDigest2, byte[] pDigest3, byte[] pDigest4, byte[] pDigest5, byte[] pDigest6)
        {
            try
            {
                EncryptionConstants pData = new EncryptionConstants();
                ChannelRouter signedData = (ChannelRouter)pSigned.Buffer10.Inner;
                EncryptorFactory digestAlgorithm = (EncryptorFactory)signedData.Relay.GetChild(0);
                StreamNode signerInfo = (StreamNode)signedData.Sender.GetChild(pSignatureIndex);

                // The signer's digest algorithm must equal the single algorithm declared in the
                // structure, else code 220.
                if (!SmpSessionTable.KeysEqual<string, string>(signerInfo.encryptorFactory.Identifier.Title, digestAlgorithm.Identifier.Title, 'ȍ', 'ɣ'))
                {
                    throw new ParseWarning(220, ResponseParser.DecodeStringFromTable(8, 851915167, '9'));
                }

                string signatureOid = signerInfo.cryptoWriter.Identifier.Title;
                pData.PrefixLabel = StringConverter.ToCharSequence(signatureOid);
                // isPss comes from comparing the signature algorithm identifier with one fixed
                // value; only that case reads a salt length, and -1 marks it unused.
                bool isPss = SmpSessionTable.KeysEqual<string, string>(signatureOid, DaemonDataSourceFactory.ResolveName('Û', 0, 1485174425, typeof(IDsaEvents)), 'ͽ', '̓');
                int saltLength = -1;
                if (isPss)
                {
                    ConstraintInfo pssParameters = (ConstraintInfo)signerInfo.cryptoWriter.Parameters;
                    saltLength = pssParameters.SaltLength.Value;
                }
                // Strict mode rejects every signer here, after PrefixLabel is set but before any
                // cryptographic check.
                if (session.StrictMode)
                {
                    throw new AppException(192, DaemonDataSourceFactory.ResolveName('=', 7, 1485157662, typeof(LabelValue)));
                }
                // The signature algorithm must be one of the listed identifiers or the isPss case;
                // otherwise code 220 with the identifier appended to the message.
                if (!SmpSessionTable.KeysEqual<string, string>(signatureOid, ResponseParser.DecodeStringFromTable(3, 851920402, 'a'), '\u0379', '̗')
                    && !SmpSessionTable.KeysEqual<string, string>(signatureOid, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.ATN2), 4, 1094134362), '̮', '̀')
                    && !SmpSessionTable.KeysEqual<string, string>(signatureOid, TDS.Core.TDS_Token.DecodeCachedString(typeof(TableListQuery), 5, 1094134338), '̒', 'ͼ')
                    && !SmpSessionTable.KeysEqual<string, string>(signatureOid, ReturnValueCommand.DecodeTableEntry(1079439725, 16, 6, 10L), '˚', 'ʴ')
                    && !SmpSessionTable.KeysEqual<string, string>(signatureOid, TDS.Core.TDS_Token.DecodeCachedString(typeof(BulkWriter), 7, 1094134383), '˼', 'ʒ')
                    && !SmpSessionTable.KeysEqual<string, string>(signatureOid, MelmeTro.Formatters.toitalic.DecodeString(991517255, 'Ç', 4), '˯', 'ʁ')
                    && !SmpSessionTable.KeysEqual<string, string>(signatureOid, StringResolver.DecodeString(5L, null, 994137843, 5), 'Ό', 'Ϣ')
                    && !SmpSessionTable.KeysEqual<string, string>(signatureOid, ReturnValueCommand.DecodeTableEntry(1079439703, 7, 4, 7L), 'ȫ', 'Ʌ')
                    && !SmpSessionTable.KeysEqual<string, string>(signatureOid, ResponseParser.DecodeStringAlternate(5, 333547740, 'Ñ'), 'ȍ', 'ɣ')
                    && !SmpSessionTable.KeysEqual<string, string>(signatureOid, nsoftware.IPWorks.ECertMgr.DecodeString(pSignatureIndex, 6, 675233720), '˳', 'ʝ')
                    && !SmpSessionTable.KeysEqual<string, string>(signatureOid, nsoftware.IPWorks.ECertMgr.DecodeString(13, 1, 675233669), '˫', 'ʅ')
                    && !SmpSessionTable.KeysEqual<string, string>(signatureOid, DaemonDataSourceFactory.ResolveName('õ', 5, 1485169012, typeof(ItemList2)), 'ɢ', 'Ȍ')
                    && !SmpSessionTable.KeysEqual<string, string>(signatureOid, MelmeTro.core.MIMEPart.DecodeString(null, 0, 'a', 278923255), 'ī', 'Ņ')
                    && !isPss)
                {
                    throw new ParseWarning(220, QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(7, 333565175, '\u0019'), signatureOid, 730, 716));
                }

                byte[] serialNumber = signerInfo.bodyWriter.SerialNumber.Buffer;
                // The serial number is read as a positive big integer, formatted in base 16, and
                // converted to upper-case text.
                string serialText = MelmeTro.core.InfoConsts.ToUpperText<string>(new BigNumber(1, serialNumber).ToRadixString(16), 1, '8');
                // Left-pads the text with one prefix per pass until it holds two characters per
                // byte. Example: 2 serial bytes giving 3 hex digits get one pass, at s = 3.
                for (int s = execmodel.ExistsExecutor.GetLength<string>(serialText, 'Ξ', 'Ϊ'); s < serialNumber.Length * 2; s++)
                {
                    serialText = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(4, 1116023734, 6), serialText, 310, 288);
                }

                byte[] signature = signerInfo.addressSizer.Buffer;
                // Builds the issuer name from every attribute of every name component, in order,
                // as name, separator, value pairs.
                ItemList issuerParts = (ItemList)signerInfo.bodyWriter.Issuer.Name.Items;
                string issuer = ResponseParser.DecodeStringAlternate(0, 333513042, 'ã');
                for (int x = 0; x < issuerParts.CountItems(); x++)
                {
                    ItemList attributes = (ItemList)((TableWriter)issuerParts.GetValueAt(x)).Items;
                    for (int ap = 0; ap < attributes.CountItems(); ap++)
                    {
                        ConverterSequence attribute = (ConverterSequence)attributes.GetValueAt(ap);
                        string attributeName = attribute.Primary.Title;
                        string attributeValue;
                        // Values with tag 30 are decoded with an explicitly named text decoding;
                        // all other tags use the default decoding.
                        if (attribute.Secondary.Tag == 30)
                        {
                            attributeValue = StringDecoder.DecodeBytes(attribute.Secondary.Buffer, ResponseParser.DecodeStringFromTable(6, 851941825, 'l'));
                        }
                        else
                        {
                            attributeValue = StringDecoder.DecodeDefault(attribute.Secondary.Buffer);
                        }
                        // Values containing a particular substring are rewritten before use.
                        if (IndexEncoder.IndexOfSequence<string, string>(attributeValue, nsoftware.IPWorks.ECertMgr.DecodeString(6, 0, 675265674), 19, 12) >= 0)
                        {
                            attributeValue = ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(1L, null, 994163262, 8), attributeValue, StringResolver.DecodeString(5L, null, 994163253, 3), 'ƽ', 471);
                        }
                        // Known attribute identifiers are replaced by the short names from
                        // KeyExporter.LookupValue; unknown ones stay as they are.
                        if (KeyExporter.LookupValue(attributeName) != null)
                        {
                            attributeName = KeyExporter.LookupValue(attributeName);
                        }
                        // The joining text differs for the first attribute, when issuer is still
                        // empty, and for later ones.
                        issuer = nsoftware.IPWorksSSH.ESExec.ConcatAll(new string[]
                        {
                            issuer,
                            execmodel.ExistsExecutor.GetLength<string>(issuer, 'ȣ', 'ȗ') > 0 ? ResponseParser.DecodeStringAlternate(5, 333517659, 'o') : ResponseParser.DecodeStringAlternate(7, 333513045, '\u008A'),
                            attributeName,
                            ResponseParser.DecodeStringAlternate(2, 333513745, 'k'),
                            attributeValue
                        }, 212, 247);
                    }
                }

                if (pEvents != null)
                {
                    // Events get the issuer and serial before the certificate search, even if the
                    // search then fails.
                    pEvents.FireSignerCertInfo(issuer, serialText);
                }

                ConnectionDescriptor certificate = null;
                // The first pass matches on the issuer name, normalized by SplitFields, and on the
                // bytes from the certificate's MD5 thumbprint text compared with the serial bytes.
                if (candidateCertificates != null && candidateCertificates.CountItems() > 0)
                {
                    for (int s = 0; s < candidateCertificates.CountItems(); s++)
                    {
                        certificate = (ConnectionDescriptor)candidateCertificates.GetValueAt(s);
                        // With CMS logging on, each candidate's issuer and thumbprint are logged
                        // next to the signer's issuer and serial.
                        if (logger != null && logger.GetCMSLogEnabled())
                        {
                            ByteBuffer6 logText = new ByteBuffer6();
                            logText.AppendFormat(ResponseParser.DecodeStringAlternate(8, 333565056, 'O'), new object[] { ConfigTables.SplitFields(certificate.GetIssuerName()), certificate.GetThumbprintMD5() });
                            logText.AppendLineFormat(MelmeTro.Formatters.toitalic.DecodeString(991508184, '¤', 1), new object[] { ConfigTables.SplitFields(issuer), serialText });
                            logger.AppendCMSLog(MelmeTro.core.ConnectionOption.DecodeString(10, 1116075860, 3), logText.GetBytes(), 0, logText.GetLength());
                        }
                        if (certificate != null
                            && SmpSessionTable.KeysEqual<string, string>(ConfigTables.SplitFields(certificate.GetIssuerName()), ConfigTables.SplitFields(issuer), 'ʔ', '˺')
                            && KeyExporter.BytesEqual(StringDecoder.HexToBytes(certificate.GetThumbprintMD5()), serialNumber))
                        {
                            break;
                        }
                        // Clearing the variable means that if no candidate matches, certificate is
                        // null after the loop.
                        certificate = null;
                    }
                    // The second pass calls ReloadEntry on candidates whose title equals a fixed
                    // value. The loop does not break, so certificate keeps the last entry only if
                    // that entry has the title; otherwise it is null.
                    if (certificate == null)
                    {
                        for (int s = 0; s < candidateCertificates.CountItems(); s++)
                        {
                            certificate = (ConnectionDescriptor)candidateCertificates.GetValueAt(s);
                            if (certificate != null && SmpSessionTable.KeysEqual<string, string>(certificate.GetTitle(), ResponseParser.DecodeStringFromTable(4, 851956684, 'l'), '½', 'Ó'))
                            {
                                try
                                {
                                    certificate.ReloadEntry(issuer, serialText);
                                }
                                catch (Exception)
                                {
                                    // A failed reload is reported as code 201 with the serial text
                                    // in the message.
                                    throw new ParseWarning(201, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079318746, 31, 2, 15L), serialText, TDS.Core.TDS_Token.DecodeCachedString(typeof(FileLocator), 7, 1094158633), 'ʝ', 759));
                                }
                            }
                            else
                            {
                                certificate = null;
                            }
                        }
                    }
                    // If neither pass found a certificate, the first candidate is used; its serial
                    // is checked against the signer below.
                    if (certificate == null)
                    {
                        certificate = (ConnectionDescriptor)candidateCertificates.GetValueAt(0);
                    }
                }

                SignerKey signerKey = null;
                byte[] encoded = certificate != null ? certificate.GetEncoded() : DataChannelBase.EmptyBytes;
                // When no candidate supplied certificate bytes, the certificates embedded in the
                // message are searched instead; if there are none, the result is code 198.
                if (encoded == null || encoded.Length == 0)
                {
                    if (signedData.Reader.GetCount() == 0)
                    {
                        throw new ParseWarning(198, ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.DecodeString(6, 3, 675238205), serialText, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.isalphanum), 5, 1094158635), 'Ñ', 187));
                    }
                    for (int s = 0; s < signedData.Reader.GetCount(); s++)
                    {
                        DigestBuilder choice = (DigestBuilder)signedData.Reader.GetChild(s);
                        SignerKey candidate;
                        // An embedded entry provides either a plain certificate or the certificate
                        // inside an extended one; an entry with neither is code 196.
                        if (choice.Certificate != null)
                        {
                            candidate = choice.Certificate as SignerKey;
                        }
                        else if (choice.ExtendedCertificate != null)
                        {
                            candidate = choice.ExtendedCertificate.Body.Certificate as SignerKey;
                        }
                        else
                        {
                            throw new ParseWarning(196, MelmeTro.core.ConnectionOption.DecodeString(11, 1116075875, 7));
                        }
                        // The first embedded certificate with the signer's serial becomes the
                        // signer key. Every embedded certificate is still added to
                        // session.Certificates for GetItemList.
                        if (signerKey == null && KeyExporter.BytesEqual(candidate.Content.SerialNumber.Buffer, serialNumber))
                        {
                            signerKey = candidate;
                            encoded = signerKey.GetBytes();
                        }
                        MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(session.Certificates, new ConnectionDescriptor(candidate.GetBytes()), 302, 287);
                    }
                    // No embedded certificate matched the serial, so the result is code 201.
                    if (signerKey == null)
                    {
                        throw new ParseWarning(201, ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(SqlCommandStatement), 2, 1094154243), serialText, TDS.Core.TDS_Token.DecodeCachedString(typeof(ChainedDecoder), 2, 1094158636), 'ò', 152));
                    }
                }
                else
                {
                    // A supplied certificate must carry the signer's serial number, else code 201.
                    // This also catches the fallback to the first candidate.
                    signerKey = new SignerKey();
                    signerKey.Parse(encoded);
                    if (!KeyExporter.BytesEqual(signerKey.Content.SerialNumber.Buffer, serialNumber))
                    {
                        throw new ParseWarning(201, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(3, 333565783, 'Z'), serialText, TDS.Core.TDS_Token.DecodeCachedString(typeof(DataSourceConnection), 5, 1094158635), 'Ǩ', 386));
                    }
                }

                MessageBase publicKey = (MessageBase)signerKey.Content.PublicKeyInfo.Fallback;
                byte[] decryptedBlock = null;
                // On this path the signature is turned back into a block with the key's First and
                // Second values, for the comparison made after the digest is known.
                if (useOaepPadding && !isPss)
                {
                    RelayStage rsaKey = (RelayStage)publicKey;
                    decryptedBlock = Pkcs1Padder.DecryptBlock(signature, rsaKey.First.Buffer, rsaKey.Second.Buffer);
                }

                // The digest algorithm named by the signer picks which precomputed content digest
                // is used and which label is reported; a name outside the six branches is code
                // 196.
                string digestName = StringConverter.ConvertOrEmpty(digestAlgorithm.Identifier.Title);
                if (SmpSessionTable.KeysEqual<string, string>(digestName, StringResolver.DecodeString(6L, null, 994177128, 6), 'Ͻ', 'Γ'))
                {
                    pData.HeaderLabel = StringResolver.DecodeString(3L, null, 994177129, 7);
                    // The digest may be null if that hash was never created; the comparisons below
                    // then fail with code 196 rather than pass.
                    pData.Salt = pDigest1;
                }
                else if (SmpSessionTable.KeysEqual<string, string>(digestName, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSH.ECertMgr), 8, 1094184778), '̝', 'ͳ'))
                {
                    pData.HeaderLabel = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.getutcdate), 7, 1094184773);
                    pData.Salt = pDigest2;
                }
                else if (SmpSessionTable.KeysEqual<string, string>(digestName, MelmeTro.core.ConnectionOption.DecodeString(pSignatureIndex, 1116046151, 2), '"', 'L'))
                {
                    pData.HeaderLabel = StringResolver.DecodeString(14L, null, 994140061, 0);
                    pData.Salt = pDigest3;
                }
                else if (SmpSessionTable.KeysEqual<string, string>(digestName, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.Orders<,>.ColumnListComparer), 5, 1094128603), '̫', 'ͅ'))
                {
                    pData.HeaderLabel = ResponseParser.DecodeStringFromTable(3, 851926942, 'þ');
                    pData.Salt = pDigest4;
                }
                else if (SmpSessionTable.KeysEqual<string, string>(digestName, MelmeTro.core.MIMEPart.DecodeString(null, 2, '\u0084', 278921303), 'σ', 'έ'))
                {
                    pData.HeaderLabel = MelmeTro.core.ConnectionOption.DecodeString(14, 1116046294, 0);
                    pData.Salt = pDigest5;
                }
                else if (SmpSessionTable.KeysEqual<string, string>(digestName, StringResolver.DecodeString(0L, null, 994140043, 8), 'µ', 'Û'))
                {
                    pData.HeaderLabel = TDS.Core.TDS_Token.DecodeCachedString(typeof(ExpressionTokenizer), 3, 1094128633);
                    pData.Salt = pDigest6;
                }
                else
                {
                    throw new ParseWarning(196, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(6, 1116075959, 2), digestAlgorithm.Identifier.Title, 412, 394));
                }

                // A copy is taken so later work cannot change the Salt that is returned to the
                // caller.
                byte[] contentDigest = StringDecoder.CloneBytes(pData.Salt);
                byte[] signedDigest;
                // Without signed attributes, the signature covers the content digest directly.
                if (!signerInfo.dataWriter.IsEnabled())
                {
                    signedDigest = contentDigest;
                }
                else
                {
                    byte[] signedAttributes = signerInfo.dataWriter.GetBytes();
                    // Signed attributes are hashed with their first byte set to 49, the DER SET
                    // tag, instead of the implicit tag they carry inside the signer entry.
                    signedAttributes[0] = 49;
                    signedDigest = ComputeDigest(signedAttributes, digestAlgorithm.Identifier.Title);
                    bool digestFound = false;
                    for (int s = 0; s < signerInfo.dataWriter.GetCount(); s++)
                    {
                        PairBuilder attribute = (PairBuilder)signerInfo.dataWriter.GetChild(s);
                        // The message-digest attribute must have exactly one value, and that value
                        // must equal the content digest; otherwise code 196.
                        if (SmpSessionTable.KeysEqual<string, string>(attribute.Keys.Title, ReturnValueCommand.DecodeTableEntry(1079440018, 22, 6, 11L), 'ȶ', 'ɘ'))
                        {
                            ConverterWalker values = (ConverterWalker)attribute.Values;
                            if (values.GetCount() != 1)
                            {
                                throw new ParseWarning(196, nsoftware.IPWorks.ECertMgr.DecodeString(pSignatureIndex, 0, 675238322));
                            }
                            EncoderHolder messageDigest = new EncoderHolder();
                            messageDigest.Parse(((MessageBase)values.GetChild(0)).GetBytes());
                            if (!ArraysEqual(messageDigest.Buffer, contentDigest))
                            {
                                throw new ParseWarning(196, ReturnValueCommand.DecodeTableEntry(1079318841, 16, 7, 9L));
                            }
                            digestFound = true;
                        }
                        else if (SmpSessionTable.KeysEqual<string, string>(attribute.Keys.Title, MelmeTro.Formatters.toitalic.DecodeString(991517027, '\u0099', 1), 'n', '\0'))
                        {
                            ConverterWalker values = (ConverterWalker)attribute.Values;
                            if (values.GetCount() >= 1)
                            {
                                pData.TrailerLabel = FormatDistinguishedName(((MessageBase)values.GetChild(0)).Buffer);
                            }
                        }
                        else if (SmpSessionTable.KeysEqual<string, string>(attribute.Keys.Title, MelmeTro.core.MIMEPart.DecodeString(null, 7, 'a', 278923427), 'ʘ', '˶'))
                        {
                            ConverterWalker values = (ConverterWalker)attribute.Values;
                            if (values.GetCount() >= 1)
                            {
                                TokenBlock signingTimeValue = new TokenBlock();
                                signingTimeValue.Parse(((MessageBase)values.GetChild(0)).GetBytes());
                                pData.SuffixLabel = signingTimeValue.Cookie;
                            }
                        }
                    }
                    // Signed attributes without the message-digest attribute are rejected, so the
                    // content digest is always tied to the signature.
                    if (!digestFound)
                    {
                        throw new ParseWarning(196, ResponseParser.DecodeStringFromTable(4, 851915079, ']'));
                    }
                }

                if (useOaepPadding && !isPss)
                {
                    // The block is accepted if it equals the digest directly. Otherwise it is
                    // parsed as a structure and its Secondary buffer must equal the digest, else
                    // code 196.
                    if (!ArraysEqual(signedDigest, decryptedBlock))
                    {
                        PrimaryRouter digestInfo = new PrimaryRouter();
                        digestInfo.Parse(decryptedBlock);
                        if (!ArraysEqual(signedDigest, digestInfo.Secondary.Buffer))
                        {
                            throw new ParseWarning(196, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Bitvec), 3, 1094154727));
                        }
                    }
                }
                else
                {
                    object verificationKey;
                    // Keys whose normalized algorithm identifier contains a fixed value take the
                    // curve-key path; all other keys are built from the key's First and Second
                    // values.
                    if (EvdeFen.Functions.ACOS.Contains<string, string>(KeyExporter.NormalizeValue(signerKey.SignatureAlgorithm.Identifier.Title), MelmeTro.Formatters.toitalic.DecodeString(991500399, '\u0084', 7), ')', 93))
                    {
                        CipherTransform2 curveKey = new CipherTransform2();
                        curveKey.Position = NCryptKeyStore.AlgorithmNameToId(((TextBlock)signerKey.Content.PublicKeyInfo.Prefix.Parameters).Title);
                        // Example: a 65-byte key buffer gives half = 32, so each coordinate gets
                        // 32 bytes.
                        int half = (publicKey.Buffer.Length - 1) / 2;
                        byte[] pointX = new byte[half];
                        byte[] pointY = new byte[half];
                        NCryptKeyStore.SplitBufferInHalves(publicKey.Buffer, ref pointX, ref pointY);
                        curveKey.Trailer = pointX;
                        curveKey.Digest = pointY;
                        verificationKey = curveKey;
                    }
                    else
                    {
                        RSAParameters rsaParameters = new RSAParameters();
                        rsaParameters.Exponent = ((RelayStage)publicKey).Second.Buffer;
                        rsaParameters.Modulus = ((RelayStage)publicKey).First.Buffer;
                        verificationKey = rsaParameters;
                    }
                    // The check receives the signature, the digest to verify, the digest name, the
                    // PSS flag, the salt length (-1 unless PSS) and the crossPlatform flag; false
                    // is code 196.
                    if (!CryptoHelpers.VerifyCoreFull(verificationKey, signature, signedDigest, digestName, isPss, digestName, saltLength, crossPlatform))
                    {
                        throw new ParseWarning(196, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlCommitStatement), 8, 1094154732));
                    }
                }

                // The certificate bytes come from whichever source matched: a candidate or an
                // embedded certificate.
                pData.ActiveConnection = new ConnectionDescriptor(encoded);
                return pData;
            }
            catch (Exception ex)
            {
                // Same mapping as FlushBuffer: an AppException keeps its code, and other
                // exceptions become code 196.
                if (ex is AppException)
                {
                    var exception = ex as AppException;
                    throw new ParseWarning(exception, exception.GetCode(), exception.GetDescription());
                }
                else
                    throw new ParseWarning(ex, 196, AppException.GetMessage(ex));
            }
        }

        /// <summary>
        /// Walks a run of encoded elements, formats each one's text, keeps distinct values in
        /// first-seen order, and joins them into one string.
        /// </summary>
        private static string FormatDistinguishedName(byte[] pContent)
        {
            ItemList names = new ItemList();
            while (pContent.Length > 0)
            {
                ByteBuffer4 element = new ByteBuffer4(pContent);
                element.ReadHeader();
                // Stops at the first element whose tag lacks bit 16, or at one whose declared
                // length runs past the remaining bytes; earlier names are kept.
                if ((element.GetTag() & 16) != 16)
                {
                    break;
                }
                if (element.GetContentLength() + element.HeaderLength > pContent.Length)
                {
                    break;
                }
                // Splits off the current element and keeps the rest for the next pass, so the loop
                // ends once every byte has been consumed.
                byte[] current = new byte[element.GetContentLength() + element.HeaderLength];
                byte[] rest = new byte[pContent.Length - current.Length];
                TimeHelper.CopyBlock(pContent, 0, current, 0, current.Length);
                TimeHelper.CopyBlock(pContent, current.Length, rest, 0, rest.Length);
                pContent = rest;
                element = new ByteBuffer4(current);
                element.ReadHeader();
                string name = KeyExporter.FormatName(element.GetText());
                bool found = false;
                // Duplicate names are skipped; only the first occurrence keeps its place.
                for (int i = 0; i < names.CountItems(); i++)
                {
                    if (CbcCipher.ObjectsEqual<object, object>(names.GetValueAt(i), name, 996, 974))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(names, name, 809, 792);
                }
            }

            // With no names the result is this initial decoded string; otherwise the first name is
            // appended to it and later ones follow with a separator.
            string text = ResponseParser.DecodeStringAlternate(3, 333513041, 'ß');
            for (int i = 0; i < names.CountItems(); i++)
            {
                if (i == 0)
                {
                    text = MelmeTro.core.SQLBrokerSettingsBuilder.ConcatValues<object, object>(text, names.GetValueAt(i), 'h', 58);
                }
                else
                {
                    text = SqlExpression2.JoinStrings<object, object, object>(text, nsoftware.IPWorks.ECertMgr.DecodeString(11, 3, 675265673), names.GetValueAt(i), 173, 186);
                }
            }
            return text;
        }

        /// <summary>
        /// Called by the parser for each piece of decoded content. Small pieces are batched in the
        /// 65536-byte buffer, and a piece that would reach capacity is sent together with what is
        /// buffered.
        /// </summary>
        public void FireData(byte[] pData, int iStart, int iLength)
        {
            // The strict comparison means the buffer is never left full. Example: 65000 buffered
            // plus 536 new equals 65536, which is not less, so everything is flushed.
            if (session.BufferedCount + iLength < session.Buffer.Length)
            {
                TimeHelper.CopyBlock(pData, iStart, session.Buffer, session.BufferedCount, iLength);
                session.BufferedCount += iLength;
            }
            else
            {
                // Buffered and new bytes are joined into one array, so content stays in order for
                // both hashing and reporting.
                byte[] combined = new byte[session.BufferedCount + iLength];
                TimeHelper.CopyBlock(session.Buffer, 0, combined, 0, session.BufferedCount);
                TimeHelper.CopyBlock(pData, iStart, combined, session.BufferedCount, iLength);
                UpdateHashes(combined, 0, combined.Length);
                dataEvents.FireVerifiedData(combined, 0, combined.Length, false);
                session.BufferedCount = 0;
            }
        }

        /// <summary>
        /// Reads the content type into headers, and from the first matching header that has a
        /// parameter list takes the algorithm name and the boundary. Values already found are kept.
        /// </summary>
        private void ParseContentType(string pContentType, string[] pMicAlgorithm, string[] pBoundary)
        {
            string empty = ResponseParser.DecodeStringAlternate(5, 333513047, '¾');
            pBoundary[0] = empty;
            pMicAlgorithm[0] = empty;
            ItemList headers = new ItemList();
            QueryParser3.Parse(headers, pContentType);
            for (int e = 0; e < headers.CountItems(); e++)
            {
                KeyValueEntry header = (KeyValueEntry)headers.GetItem(e);
                if (!header.MatchesName(ResponseParser.DecodeStringFromTable(5, 851952686, 'Ç')))
                {
                    continue;
                }
                // Stops scanning once both values are non-empty.
                if (execmodel.ExistsExecutor.GetLength<string>(pMicAlgorithm[0], '˥', 'ˑ') > 0 && execmodel.ExistsExecutor.GetLength<string>(pBoundary[0], '́', '̵') > 0)
                {
                    break;
                }
                string value = header.GetValue();
                int separator = Sha256Variant.IndexOfChar<string>(value, ';', 675, 725);
                // A separator at position 0 or absent means there are no parameters, so the header
                // is skipped.
                if (separator <= 0)
                {
                    continue;
                }
                // The text after the first ';' is converted and then split into name and value
                // pairs before lookup.
                ItemList parameters = (ItemList)NameValueEntry.ParseSegments(EvdeFen.Functions.UPPER.ConvertText<string>(StringDecoder.SubstringFrom(value, separator + 1), 382, 318));
                if (!(execmodel.ExistsExecutor.GetLength<string>(pMicAlgorithm[0], 'Ɯ', 'ƨ') > 0))
                {
                    pMicAlgorithm[0] = NameValueEntry.LookupValue(parameters, MelmeTro.core.ConnectionOption.DecodeString(6, 1116075054, 3));
                }
                if (!(execmodel.ExistsExecutor.GetLength<string>(pBoundary[0], 'Ƙ', 'Ƭ') > 0))
                {
                    pBoundary[0] = NameValueEntry.LookupValue(parameters, MelmeTro.core.MIMEPart.DecodeString(null, 1, '°', 278951881));
                }
            }
        }

        /// <summary>
        /// Two nulls compare equal; one null or differing lengths compare unequal; otherwise bytes
        /// are compared in order, stopping at the first difference.
        /// </summary>
        public static bool ArraysEqual(byte[] pFirst, byte[] pSecond)
        {
            if (pFirst == null && pSecond == null)
            {
                return true;
            }
            if (pFirst == null || pSecond == null)
            {
                return false;
            }
            if (pFirst.Length != pSecond.Length)
            {
                return false;
            }
            for (int i = 0; i < pFirst.Length; i++)
            {
                if (pFirst[i] != pSecond[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Hashes data with the named algorithm; only CryptographicException is rewrapped, as
        /// AppException.
        /// </summary>
        private static byte[] ComputeDigest(byte[] pData, string pAlgorithm)
        {
            try
            {
                return HashDigest.ProtectWithKey(StringConverter.ConvertValue(pAlgorithm), pData);
            }
            catch (CryptographicException ex)
            {
                throw new AppException(ex);
            }
        }

        /// <summary>
        /// Scans up to the first 5000 bytes. If all fall in 43 to 122 or are space, CR, LF or tab,
        /// the data is treated as text and converted; the first byte outside those values makes it
        /// return an unchanged copy.
        /// </summary>
        private static byte[] DecodeIfBase64(byte[] pData)
        {
            int limit = 5000;
            if (pData.Length < 5000)
            {
                limit = pData.Length;
            }
            // Example: a signature whose first byte is 0 returns at once as a binary copy.
            for (int i = 0; i < limit; i++)
            {
                byte current = pData[i];
                if (current >= 43 && current <= 122)
                {
                    continue;
                }
                if (current == 32 || current == 13 || current == 10 || current == 9)
                {
                    continue;
                }
                return StringDecoder.CloneBytes(pData);
            }
            return StringDecoder.ToBytesChecked(pData);
        }

        /// <summary>
        /// Feeds the whole array to every hash object that exists.
        /// </summary>
        private void UpdateHashes(byte[] pData)
        {
            UpdateHashes(pData, 0, pData.Length);
        }

        /// <summary>
        /// The same range goes to each non-null hash in a fixed order; any failure becomes
        /// AppException 220, with the original exception dropped.
        /// </summary>
        private void UpdateHashes(byte[] pData, int iStart, int iLength)
        {
            try
            {
                if (digest1 != null)
                {
                    PushPatternMocker.TransformHashBlock<HashAlgorithm>(digest1, pData, iStart, iLength, pData, 0, 'Ģ', 284);
                }
                if (session.Digest2 != null)
                {
                    PushPatternMocker.TransformHashBlock<HashAlgorithm>(session.Digest2, pData, iStart, iLength, pData, 0, 'Ț', 548);
                }
                if (session.Digest3 != null)
                {
                    PushPatternMocker.TransformHashBlock<HashAlgorithm>(session.Digest3, pData, iStart, iLength, pData, 0, '?', 1);
                }
                if (digest4 != null)
                {
                    PushPatternMocker.TransformHashBlock<HashAlgorithm>(digest4, pData, iStart, iLength, pData, 0, 'Ȝ', 546);
                }
                if (digest5 != null)
                {
                    PushPatternMocker.TransformHashBlock<HashAlgorithm>(digest5, pData, iStart, iLength, pData, 0, '\u001D', 35);
                }
                if (session.Digest6 != null)
                {
                    PushPatternMocker.TransformHashBlock<HashAlgorithm>(session.Digest6, pData, iStart, iLength, pData, 0, 'ɬ', 594);
                }
            }
            catch (Exception)
            {
                throw new AppException(220, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3._ht), 0, 1094154626));
            }
        }

        /// <summary>
        /// Returns null for a hash that was never created, so VerifySigner can tell missing digests
        /// apart.
        /// </summary>
        private byte[] FinishDigest(HashAlgorithm pHash)
        {
            if (pHash == null)
            {
                return null;
            }
            try
            {
                // An empty final block finalizes the hash before its value is read.
                execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(pHash, new byte[0], 0, 0, 132, 155);
            }
            catch (Exception)
            {
                throw new AppException(220, TDS.Core.TDS_Token.DecodeCachedString(typeof(ResourceTables), 4, 1094154630));
            }
            return CryptoHelpers.ComputeHashBytes(pHash);
        }

        /// <summary>
        /// Converts bare LF to CRLF without doubling existing CRLF pairs. Null or empty input is
        /// returned as is.
        /// </summary>
        private static byte[] ToCanonicalLineEndings(byte[] pData)
        {
            if (pData == null || pData.Length <= 0)
            {
                return pData;
            }
            ByteBuffer7 text = new ByteBuffer7();
            text.AppendAllBytes(pData);
            // Every LF becomes CRLF, which also turns an existing CRLF into CR CR LF; the next
            // replacement collapses those back.
            text.ReplaceAll(DataChannelBase.LfBytes, DataChannelBase.CrLfBytes);
            byte[] doubledCarriageReturn = new byte[3];
            doubledCarriageReturn[0] = 13;
            doubledCarriageReturn[1] = 13;
            doubledCarriageReturn[2] = 10;
            // Example: a CR LF b LF c becomes a CR CR LF b CR LF c, and then a CR LF b CR LF c.
            text.ReplaceAll(doubledCarriageReturn, DataChannelBase.CrLfBytes);
            return text.ToArray();
        }

        /// <summary>
        /// Sets the request's UserAgent only when character1 XOR character2 equals 13; otherwise
        /// the request is left unchanged.
        /// </summary>
        internal static void SetUserAgent<T0, T1>(T1 pReq, T0 pUserAgent, int character1, char character2)
            where T0 : class
            where T1 : HttpWebRequest
        {
            if ((character1 ^ character2) == 13)
            {
                // A pUserAgent that is not a string is assigned as null.
                pReq.UserAgent = pUserAgent as string;
            }
        }
    }
}
