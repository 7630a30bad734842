/*
 * Handles a channel's outgoing traffic: it builds a signature blob for a packet, sends data as
 * packets of type 94 against a StreamBuffer's window, and writes raw bytes to the connection.
 * WriteAll blocks by pumping DoEvents until the buffer's total is non-zero, then sends each chunk
 * through WriteChunk under a lock on Payload. WriteBuffered never waits: it sends through
 * ProcessPacket, counts progress in the buffer's page size, and records each failure by ORing bit
 * 1, 2 or 4 into the buffer's page index. ApplyCipher sets bit 4 on every buffer in Handles when a
 * write fails with code 135.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace DataAccess
{
    /// <summary>
    /// A channel over a secure connection.
    /// </summary>
    internal abstract partial class ChannelStream : ProtocolSession2
    {
        /// <summary>
        /// Signs the data with the session key and writes the signature blob to the packet.
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="data"></param>
        /// <param name="keyType"></param>
        protected internal void ReadEncrypted(ByteBuffer3 packet, byte[] data, string keyType)
        {
            // Any CryptographicException raised while signing or writing the blob is turned into
            // AppException 1013, with the exception's message appended.
            try
            {
                byte[] signature = null;
                object key = null;
                // This default hash name is passed to SignDataWithKey unless the key kind or
                // keyType below replaces it.
                string hashName = ReturnValueCommand.DecodeTableEntry(1079448486, 12, 5, 7L);
                try
                {
                    // The export first runs with false; the variant with true is tried only in the
                    // fault handler below.
                    key = ExportKeyParameters(ActiveSession, false);
                    CipherTransform2 transform = key as CipherTransform2;
                    if (transform != null)
                    {
                        // Position 0, 1 and 2 each pick a hash name; for any other Position an
                        // exportable kind sets the name to null, and otherwise the default stays.
                        if (transform.Position == 0)
                        {
                            hashName = ResponseParser.DecodeStringAlternate(3, 333546374, '@');
                        }
                        else if (transform.Position == 1)
                        {
                            hashName = nsoftware.IPWorks.ECertMgr.Ⴍ(14, 8, 675225974);
                        }
                        else if (transform.Position == 2)
                        {
                            hashName = MelmeTro.Formatters.toitalic.Ⴃ(991511228, '\u0016', 6);
                        }
                        else if (NCryptKeyStore.IsExportableKind(transform))
                        {
                            hashName = null;
                        }
                    }

                    // The keyType checks run after the Position checks, so the second and third
                    // matches override the hash chosen there; all three rewrite keyType, which
                    // later becomes the type name for non-CipherTransform2 keys.
                    if (SmpSessionTable.KeysEqual<string, string>(keyType, StringResolver.DecodeString(9L, null, 994111814, 8), '*', 'D'))
                    {
                        keyType = nsoftware.IPWorks.ECertMgr.Ⴍ(10, 8, 675233543);
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(keyType, StringResolver.DecodeString(6L, null, 994111845, 8), '\u008F', 'á'))
                    {
                        hashName = ResponseParser.DecodeStringAlternate(8, 333546381, '¡');
                        keyType = StringResolver.DecodeString(12L, null, 994111882, 3);
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(keyType, ReturnValueCommand.DecodeTableEntry(1079319098, 23, 6, 7L), 'Ν', 'ϳ'))
                    {
                        hashName = MelmeTro.Formatters.toitalic.Ⴃ(991511224, '\u0008', 2);
                        keyType = ReturnValueCommand.DecodeTableEntry(1079319104, 14, 0, 5L);
                    }

                    signature = CryptoHelpers.SignDataWithKey(key, data, hashName);

                    // Every key except a non-exportable CipherTransform2 keeps the signature as
                    // returned; for the rest it is split into two halves of Length/2 bytes, each
                    // padded by PadPositive and written as its own blob, so a 64-byte signature
                    // becomes bytes 0–31 and 32–63.
                    bool plain = !(key is CipherTransform2) || NCryptKeyStore.IsExportableKind((CipherTransform2)key);
                    if (!plain)
                    {
                        ByteBuffer3 halves = new ByteBuffer3();
                        int half = signature.Length / 2;
                        halves.WriteBlob(CryptoHelpers.PadPositive(StringDecoder.SliceBytes(signature, 0, half)));
                        halves.WriteBlob(CryptoHelpers.PadPositive(StringDecoder.SliceBytes(signature, half, half)));
                        signature = halves.ToArray();
                    }
                }
                catch (ChannelFault fault)
                {
                    // The fallback is tried only when DataChannelBase.CachedReady is set;
                    // otherwise the fault propagates unchanged.
                    if (!DataChannelBase.CachedReady)
                    {
                        throw;
                    }
                    try
                    {
                        key = ExportKeyParameters(ActiveSession, true);
                        if (ScriptBuilder.HandlesDiffer(ActiveSession.GetHandleValue(), IntPtr.Zero, 166, 'Ç'))
                        {
                            // The handle-based signature replaces the earlier one only when the
                            // session holds a non-zero handle; otherwise the original fault is
                            // rethrown.
                            signature = ByteArrayBridge.CopyToBytes(data, ActiveSession.GetHandleValue(), 32772);
                        }
                        else
                        {
                            throw fault;
                        }
                    }
                    catch
                    {
                        // Any failure inside the fallback, including the throw in its else branch,
                        // ends with the original fault being thrown rather than the new error.
                        throw fault;
                    }
                }

                // This default type name stays only for a CipherTransform2 whose Position is
                // outside 0–4.
                string typeName = ResponseParser.DecodeStringAlternate(5, 333513047, 'â');
                // For RSAParameters and for keys that are not CipherTransform2, a non-empty
                // keyType (possibly rewritten above) is written as the type name, and a fixed name
                // is used otherwise; CipherTransform2 keys ignore keyType.
                if (key is RSAParameters)
                {
                    if (StringDecoder.IsNullOrEmpty(keyType))
                    {
                        typeName = nsoftware.IPWorks.ECertMgr.Ⴍ(3, 6, 675233545);
                    }
                    else
                    {
                        typeName = keyType;
                    }
                }
                else if (key is CipherTransform2)
                {
                    CipherTransform2 transform = (CipherTransform2)key;
                    if (transform.Position == 0)
                    {
                        typeName = nsoftware.IPWorks.ECertMgr.Ⴍ(12, 6, 675223949);
                    }
                    else if (transform.Position == 1)
                    {
                        typeName = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.WinCharsetMap), 2, 1094140907);
                    }
                    else if (transform.Position == 2)
                    {
                        typeName = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.urlencode), 3, 1094140816);
                    }
                    else if (transform.Position == 3)
                    {
                        typeName = TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.ISshreversetunnelEvents), 7, 1094133431);
                    }
                    else if (transform.Position == 4)
                    {
                        typeName = StringResolver.DecodeString(3L, null, 994089341, 0);
                    }
                }
                else
                {
                    if (StringDecoder.IsNullOrEmpty(keyType))
                    {
                        typeName = TDS.Core.TDS_Token.DecodeCachedString(typeof(SocketRelay), 5, 1094134054);
                    }
                    else
                    {
                        typeName = keyType;
                    }
                }

                // The length prefix adds 8 to the name's character count and the signature's byte
                // count, so a 7-character name with a 64-byte signature gives 79.
                packet.WriteInt32(typeName.Length + signature.Length + 8);
                packet.WriteString(typeName);
                packet.WriteBlob(signature);
            }
            catch (CryptographicException ex)
            {
                string exceptionDetails = ResponseParser.DecodeStringFromTable(2, 851914897, '.') + AppException.GetMessage(ex);
                throw new AppException(1013, exceptionDetails);
            }
        }

        /// <summary>
        /// Sends one data packet for the buffer and updates its window.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="len"></param>
        protected internal virtual void WriteChunk(StreamBuffer buffer, byte[] data, int offset, int len)
        {
            // The packet is laid out as the buffer's mode as an int followed by the data segment.
            ByteBuffer3 packet = CreatePacket(94);
            packet.WriteInt32(buffer.GetMode());
            packet.WriteSegment(data, offset, len);
            SendPacket(packet);
            // The count is charged only after SendPacket returns, so a send that throws leaves the
            // buffer untouched.
            buffer.DecrementOffset(len);
            // With a positive block size the new value is now in Unix milliseconds plus blockSize
            // × RetryInterval, for example now + 3000 for block size 3 and interval 1000.
            if (buffer.GetBlockSize() > 0)
            {
                buffer.SetOffset(TimeHelper.GetUnixTimeMilliseconds() + buffer.GetBlockSize() * base.RetryInterval);
            }
        }

        /// <summary>
        /// Sends all data, waiting while the remote window is full.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="len"></param>
        protected internal virtual void WriteAll(StreamBuffer buffer, byte[] data, int offset, int len)
        {
            int i = 0;
            int ret = 0;
            // i counts the bytes already sent and moves by whatever chunk size ReadNumber grants.
            while (i < len)
            {
                // The state and lock checks run after every DoEvents, so a channel that closes or
                // locks while the window is zero ends the wait with AppException 1001 instead of
                // spinning.
                while (buffer.GetTotal() == 0L)
                {
                    this.DoEvents();
                    if (!this.IsStateComplete() || buffer.IsLocked())
                    {
                        throw new AppException(1001, ReturnValueCommand.DecodeTableEntry(1079319117, 25, 2, 7L));
                    }
                }
                // Holding Payload keeps the chunk size decision and its send together with respect
                // to other code that locks Payload.
                lock (Payload)
                {
                    // The request is for all remaining bytes (len - i) together with
                    // State.ReadCount; a return of 0 sends an empty chunk and the outer loop runs
                    // again.
                    ret = buffer.ReadNumber(len - i, State.ReadCount);
                    this.WriteChunk(buffer, data, offset + i, ret);
                    i += ret;
                }
            }
        }

        /// <summary>
        /// Sends the whole array through WriteAll, so it blocks while the window is full; data must
        /// not be null because data.Length is read.
        /// </summary>
        protected internal void WriteWhole(StreamBuffer buffer, byte[] data)
        {
            this.WriteAll(buffer, data, 0, data.Length);
        }

        /// <summary>
        /// Sends the whole array through WriteBuffered, which fails rather than waits when the
        /// window is full.
        /// </summary>
        protected internal void WriteWholeBuffered(StreamBuffer buffer, byte[] data)
        {
            this.WriteBuffered(buffer, data, 0, data.Length);
        }

        /// <summary>
        /// Sends all data without waiting, marking the buffer when the channel fails.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="len"></param>
        protected internal void WriteBuffered(StreamBuffer buffer, byte[] data, int offset, int len)
        {
            int ret = 0;
            // Page size is reset to 0 and then counts the bytes sent by this call, serving both as
            // the loop bound and as the offset into data.
            buffer.SetPageSize(0);
            // A buffer that is not empty is refused with code 135 before anything is sent.
            if (!buffer.IsEmpty())
            {
                throw new AppException(135, StringResolver.DecodeString(3L, null, 994111929, 1));
            }
            while (buffer.GetPageSize() < len)
            {
                // The flag bits are ORed in and never cleared here: 1 means the window was zero, 2
                // means the channel was not ready or ProcessPacket reported 135, and 4 marks codes
                // 1133 and 1130.
                if (!this.IsReady5())
                {
                    buffer.SetPageIndex(buffer.GetPageIndex() | 2);
                    throw new AppException(135, StringResolver.DecodeString(1L, null, 994111939, 7));
                }
                if (buffer.GetTotal() == 0L)
                {
                    buffer.SetPageIndex(buffer.GetPageIndex() | 1);
                    throw new AppException(135, ReturnValueCommand.DecodeTableEntry(1079319228, 13, 0, 4L));
                }
                ret = buffer.ReadNumber(len - buffer.GetPageSize(), State.ReadCount);
                ByteBuffer3 packet = CreatePacket(94);
                packet.WriteInt32(buffer.GetMode());
                packet.WriteSegment(data, offset + buffer.GetPageSize(), ret);
                try
                {
                    this.ProcessPacket(packet, false, true);
                }
                catch (AppException exc)
                {
                    if (exc.GetCode() == 135)
                    {
                        buffer.SetPageIndex(buffer.GetPageIndex() | 2);
                        throw new AppException(135, TDS.Core.TDS_Token.DecodeCachedString(typeof(FormulaFunction), 1, 1094154815));
                    }
                    // For code 1133 the chunk is counted as sent before rethrowing, so the window
                    // and page size include it; code 1130 does not count the chunk and is reported
                    // as code 135.
                    if (exc.GetCode() == 1133)
                    {
                        buffer.DecrementOffset(ret);
                        buffer.SetPageSize(buffer.GetPageSize() + ret);
                        buffer.SetPageIndex(buffer.GetPageIndex() | 4);
                        throw;
                    }
                    if (exc.GetCode() == 1130)
                    {
                        buffer.SetPageIndex(buffer.GetPageIndex() | 4);
                        throw new AppException(135, ReturnValueCommand.DecodeTableEntry(1079440770, 12, 3, 12L));
                    }
                    throw;
                }
                // Success path: charge the chunk against the window and advance the progress count
                // used as the next offset.
                buffer.DecrementOffset(ret);
                buffer.SetPageSize(buffer.GetPageSize() + ret);
            }
        }

        /// <summary>
        /// Writes the data to the connection; on a closed connection all streams are marked and the rest is kept.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="len"></param>
        protected internal void ApplyCipher(byte[] data, int len)
        {
            try
            {
                WriteBytes(data, 0, len);
            }
            catch (AppException exc)
            {
                if (exc.GetCode() == 135)
                {
                    // On code 135 every StreamBuffer stored in Handles gets bit 4 in its page
                    // index.
                    IEnumerator keys = (IEnumerator)NetworkUtilities.GetDictionaryKeys(Handles);
                    while (keys.MoveNext())
                    {
                        StreamBuffer buffer = (StreamBuffer)NetworkUtilities.GetDictionaryValue(Handles, keys.Current);
                        buffer.SetPageIndex(buffer.GetPageIndex() | 4);
                    }
                    // The bytes from offset ReadAvailable() up to len are handed to transport2,
                    // and the original exception is then rethrown; any other code is rethrown
                    // without these steps.
                    transport2.WriteBytes(data, this.ReadAvailable(), len - this.ReadAvailable());
                }
                throw;
            }
        }
    }
}
