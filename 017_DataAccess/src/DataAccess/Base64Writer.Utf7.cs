/*
 * Converts text between plain form and UTF-7, in either the standard form or, when bms is set, the
 * modified form. Both directions either take a string argument and return the result, or, given
 * null, read the instance's input stream and write to its output stream. Non-direct characters go
 * through the inherited base64 routines as big-endian UTF-16 byte pairs. EncodeShifted wraps those
 * pairs in the shift characters and empties the pending buffer. Decode relies on that emptying so
 * each shifted run is written once.
 */
namespace DataAccess {
    using MelmeTro.core.j2cs;
    
    
    internal sealed partial class Base64Writer : ConnectionBuffer {
        
        /// <summary>
        ///Turns UTF-7 text back into plain text. When bms is set, the modified form with '&amp;' and ',' is read.
        ///A null argument reads the input stream and writes the result to the output stream.
        ///</summary>
        internal string Encode(string text) {
            // Starts as '+' and '-'. The modified form swaps only the opening shift to '&'; the
            // closing '-' stays the same.
            byte[] shiftChars = {43,45};
            if (this.bms) {
                shiftChars[0] = 38;
            }
            ByteBuffer data = new ByteBuffer();
            ByteBuffer2 encoded = new ByteBuffer2();
            bool inBase64 = false;
            TruncatingStream decoded = new TruncatingStream();
            CoreStream input = this.inputStream;
            bool streaming = true;
            if (text != null) {
                streaming = false;
                input = new MemoryBufferStream(ByteConverter.EncodeUtf8Bytes(text));
            }
            while (true) {
                if (streaming) {
                    // Progress is reported once per byte, and only while reading from the stream.
                    this.ReportProgress();
                }
                int raw_c = input.Read();
                if (raw_c < 0) {
                    break;
                }
                byte c = ((byte)(raw_c & 127));
                if (!inBase64 && c == shiftChars[0]) {
                    inBase64 = true;
                    encoded.ResetBuffer();
                    continue;
                }
                if (inBase64 && c == shiftChars[1]) {
                    inBase64 = false;
                    if (encoded.GetPosition() == 0) {
                        // an empty shifted sequence stands for the shift character itself
                        if (streaming) {
                            this.outputStream.Write((int)shiftChars[0]);
                        }
                        else {
                            data.Append(((char)(shiftChars[0] & 255)));
                        }
                        continue;
                    }
                    while (encoded.GetPosition() % 4 != 0) {
                        encoded.SetInt(61);
                    }
                    MemoryBufferStream source = new MemoryBufferStream(encoded.ToArray());
                    decoded.ResetContent();
                    this.DecodeStream(source, decoded, false);
                    byte[] bytes = decoded.ToByteArray();
                    ByteBuffer chars = new ByteBuffer();
                    for (int n = 0; n < bytes.Length; n = (n + 2)) {
                        // Each byte pair is read as one big-endian UTF-16 code unit, with the
                        // first byte as the high byte.
                        chars.Append(((char)(((bytes[n] & 255) << 8) | (bytes[n + 1] & 255))));
                    }
                    if (streaming) {
                        this.outputStream.Write(ByteConverter.EncodeUtf8Bytes((string)ValueConverter.GetValueOr<object>(chars, 417, 'Ɩ')));
                    }
                    else {
                        data.Append((string)ValueConverter.GetValueOr<object>(chars, 678, 'ʑ'));
                    }
                    continue;
                }
                if (inBase64) {
                    // In the modified form ',' stands for the base64 '/', so it is changed back
                    // before collecting.
                    if (this.bms && c == 44) {
                        c = 47;
                    }
                    encoded.SetInt(c);
                    continue;
                }
                // Bytes outside a shifted run are copied through unchanged.
                if (streaming) {
                    this.outputStream.Write((int)c);
                }
                else {
                    data.Append(((char)(c & 255)));
                }
            }
            return ((string)ValueConverter.GetValueOr<object>(data, 212, 'ã'));
        }
        
        /// <summary>
        ///Turns plain text into UTF-7. When bms is set, the modified form with '&amp;' and ',' is written.
        ///A null argument reads the input stream and writes the result to the output stream.
        ///</summary>
        internal string Decode(string text) {
            ByteBuffer2 received = new ByteBuffer2();
            ByteBuffer2 result = new ByteBuffer2();
            string source = text;
            bool streaming = false;
            if (text == null) {
                byte[] chunk = new byte[1000];
                int count;
                // Reads the whole input in 1000-byte chunks before converting, so the full text is
                // held in memory.
                while ((count = this.inputStream.Read(chunk)) != -1) {
                    this.ReportProgress();
                    received.WriteRange(chunk, 0, count);
                }
                source = TextUtility.DecodeText(received.ToArray());
                streaming = true;
                if (source == null) {
                    return result.ToText();
                }
            }
            byte[] shiftChars = {43,45};
            if (this.bms) {
                shiftChars[0] = 38;
            }
            byte[] pair = new byte[2];
            ByteBuffer2 pending = new ByteBuffer2();
            for (int k = 0; k < execmodel.ExistsExecutor.GetLength<string>(source, 'ŏ', 'Ż'); k++) {
                pair[0] = ((byte)(EvdeFen.Sql.SqlMergeUpdateSpec.GetCharCode<string>(source, k, 'ʻ', 725) >> 8));
                pair[1] = ((byte)EvdeFen.Sql.SqlMergeUpdateSpec.GetCharCode<string>(source, k, '×', 185));
                // Any character whose high byte is non-zero must be base64-encoded. Its two bytes
                // are queued in pending, which keeps consecutive such characters in one run.
                if (pair[0] != 0) {
                    pending.SetBytes(pair);
                    continue;
                }
                byte ch = pair[1];
                if (ch == shiftChars[0]) {
                    // the shift character itself is written as an empty shifted sequence
                    if (streaming) {
                        // Pending characters are flushed before the shift character so the output
                        // keeps the input order. The shift character is then written as shift plus
                        // '-', for example "&-" in the modified form.
                        this.outputStream.Write(this.EncodeShifted(pending, shiftChars));
                        this.outputStream.Write(shiftChars);
                    }
                    else {
                        result.SetBytes(this.EncodeShifted(pending, shiftChars));
                        result.SetBytes(shiftChars);
                    }
                    continue;
                }
                bool direct;
                if (this.bms) {
                    direct = (ch >= 32 && ch <= 126);
                }
                else {
                    // In the standard form only this set is written directly: the apostrophe,
                    // parentheses, the range ',' through ':', '?', letters, space, tab, CR and LF.
                    // Any other ASCII character is queued as a pair with a zero high byte.
                    direct = ((ch >= 39 && ch <= 41)
                              || (ch >= 44 && ch <= 58)
                              || ch == 63
                              || (ch >= 65 && ch <= 90)
                              || (ch >= 97 && ch <= 122)
                              || ch == 32 || ch == 9 || ch == 13 || ch == 10);
                }
                if (!direct) {
                    pending.SetBytes(pair);
                    continue;
                }
                if (streaming) {
                    this.outputStream.Write(this.EncodeShifted(pending, shiftChars));
                    this.outputStream.Write((int)ch);
                }
                else {
                    result.SetBytes(this.EncodeShifted(pending, shiftChars));
                    result.SetInt((ushort)(ch & 255));
                }
            }
            // Flushes characters still queued at the end of the input, which would otherwise be
            // dropped.
            if (streaming) {
                this.outputStream.Write(this.EncodeShifted(pending, shiftChars));
            }
            else {
                result.SetBytes(this.EncodeShifted(pending, shiftChars));
            }
            return result.ToText();
        }
        
        /// <summary>
        ///Writes the pending UTF-16 bytes as a base64 sequence between the shift characters and empties the buffer.
        ///</summary>
        private byte[] EncodeShifted(ByteBuffer2 pending, byte[] shiftChars) {
            // With nothing queued, an empty array is returned so callers can write it without
            // producing a stray "+-".
            if (pending == null || pending.GetPosition() <= 0) {
                return DeferredResult.EmptyBytes;
            }
            MemoryBufferStream source = new MemoryBufferStream(pending.ToArray());
            TruncatingStream target = new TruncatingStream();
            target.Write((int)shiftChars[0]);
            this.EncodeStream(source, target, false, false, false);
            target.Write((int)shiftChars[1]);
            byte[] encoded = target.ToByteArray();
            // The modified form uses ',' in place of '/'. Neither shift byte is 47, so only base64
            // output bytes are changed.
            if (this.bms) {
                for (int f = 0; f < encoded.Length; f++) {
                    if (encoded[f] == 47) {
                        encoded[f] = 44;
                    }
                }
            }
            // Emptying the buffer here is what lets Decode call this method after every direct
            // character without repeating earlier runs.
            pending.ResetBuffer();
            return encoded;
        }
    }
}
