/*
 * Converts text between a UTF-7 style form and plain characters, using '+' and '-' as shift
 * markers, or '&' and '-' with ',' in place of '/' when canSeek is set. Encode reads shifted runs,
 * base64-decodes them through DecodeBlocks and joins the bytes into UTF-16 characters. Decode
 * gathers characters that cannot be written directly and hands them to TranslateBlock, which
 * base64-encodes them through EncodeBlocks between the two markers. Both methods work on the
 * string argument when it is non-null; otherwise they stream from Source to Target and call
 * ReleaseBuffer while reading.
 */
namespace DataAccess {
    using System;
    using App.Messaging;
    
    
    internal sealed partial class ArchiveReader2 : ConnectionHandler2 {
        
        /// <summary>
        /// Turns shifted runs back into characters and copies everything outside a shift through
        /// unchanged; for a non-null argument it returns the result, while for a null argument it
        /// writes to Target and returns an empty string.
        /// </summary>
        internal string Encode(string a) {
            // The two entries are the shift-start and shift-end markers; only the start marker
            // depends on canSeek.
            byte[] markers = new byte[2] {
                    43,
                    45};
            if (canSeek) {
                markers[0] = 38;
            }
            TextBuffer text = new TextBuffer();
            ByteBuffer7 pending = new ByteBuffer7();
            bool inShift = false;
            MemoryBuffer decoded = new MemoryBuffer();
            ByteStream input = Source;
            bool fromSource = true;
            if (a != null) {
                fromSource = false;
                input = new MemoryWrapper(StringDecoder.GetBytes(a));
            }
            while (true) {
                if (fromSource) {
                    ReleaseBuffer();
                }
                int value = input.ReadByte();
                if (value < 0) {
                    break;
                }
                // Only the low seven bits of each byte are used, so 0xAB is handled as 0x2B, the
                // '+' marker.
                byte current = (byte)(value & 127);
                if (!inShift && current == markers[0]) {
                    inShift = true;
                    pending.Trim();
                    continue;
                }
                if (inShift && current == markers[1]) {
                    inShift = false;
                    if (pending.GetPosition() != 0) {
                        // Base64 input must be a multiple of four characters, so '=' is added: the
                        // run "AOk" becomes "AOk=", which decodes to 00 E9, the character U+00E9.
                        while (pending.GetPosition() % 4 != 0) {
                            pending.WriteInt(61);
                        }
                        MemoryWrapper block = new MemoryWrapper(pending.ToArray());
                        decoded.Clear();
                        DecodeBlocks(block, decoded, false);
                        byte[] bytes = decoded.ToArray();
                        TextBuffer chars = new TextBuffer();
                        // Decoded bytes are read as big-endian pairs, high byte first, to form
                        // each UTF-16 character.
                        for (int n = 0; n < bytes.Length; n += 2) {
                            chars.Append((char)(((bytes[n] & 255) << 8) | (bytes[n + 1] & 255)));
                        }
                        if (fromSource) {
                            Target.Write(StringDecoder.GetBytes(chars.ToText()));
                        }
                        else {
                            text.Append(chars.ToText());
                        }
                    }
                    else if (fromSource) {
                        Target.WriteByte(markers[0]);
                    }
                    else {
                        text.Append((char)(markers[0] & 255));
                    }
                    continue;
                }
                if (inShift) {
                    // In the canSeek form ',' takes the place of the base64 '/', so it is mapped
                    // back before decoding.
                    if (canSeek && current == 44) {
                        current = 47;
                    }
                    pending.WriteInt(current);
                }
                else if (fromSource) {
                    Target.WriteByte(current);
                }
                else {
                    text.Append((char)(current & 255));
                }
            }
            return text.ToText();
        }
        
        /// <summary>
        /// Builds the shifted form: directly allowed characters pass through and all other
        /// characters are gathered into base64 runs; output goes to Target when the argument is
        /// null, otherwise to the returned string.
        /// </summary>
        internal string Decode(string a) {
            ByteBuffer7 input = new ByteBuffer7();
            ByteBuffer7 output = new ByteBuffer7();
            string text;
            bool toTarget;
            if (a == null) {
                byte[] chunk = new byte[1000];
                int count;
                // The whole of Source is read in 1000-byte chunks until Read returns -1, and only
                // then converted to text.
                while ((count = Source.Read(chunk)) != -1) {
                    ReleaseBuffer();
                    input.InsertBytes(chunk, 0, count);
                }
                text = StringUtil.GetString(input.ToArray());
                toTarget = true;
            }
            else {
                text = a;
                toTarget = false;
            }
            if (text == null) {
                return output.ToText();
            }
            byte[] markers = new byte[2] {
                    43,
                    45};
            if (canSeek) {
                markers[0] = 38;
            }
            byte[] pair = new byte[2];
            ByteBuffer7 pending = new ByteBuffer7();
            for (int k = 0; k < text.Length; k++) {
                // Each character is split into its high and low bytes; any character above 0xFF
                // always goes into the pending run.
                pair[0] = (byte)(text[k] >> 8);
                pair[1] = (byte)text[k];
                if (pair[0] != 0) {
                    pending.WriteBuffer(pair);
                    continue;
                }
                byte current = pair[1];
                // A literal start marker is written as marker plus end marker, so '+' becomes
                // "+-", after any pending run is flushed first.
                if (current == markers[0]) {
                    if (toTarget) {
                        Target.Write(TranslateBlock(pending, markers));
                        Target.Write(markers);
                    }
                    else {
                        output.WriteBuffer(TranslateBlock(pending, markers));
                        output.WriteBuffer(markers);
                    }
                    continue;
                }
                bool direct;
                // With canSeek every printable ASCII character is direct; otherwise only the
                // listed letters, digits and punctuation, plus space, tab, CR and LF.
                if (canSeek) {
                    direct = current >= 32 && current <= 126;
                }
                else {
                    direct = (current >= 39 && current <= 41)
                                || (current >= 44 && current <= 58)
                                || current == 63
                                || (current >= 65 && current <= 90)
                                || (current >= 97 && current <= 122);
                    if (!direct) {
                        direct = current == 32 || current == 9 || current == 13 || current == 10;
                    }
                }
                if (direct) {
                    if (toTarget) {
                        Target.Write(TranslateBlock(pending, markers));
                        Target.WriteByte(current);
                    }
                    else {
                        output.WriteBuffer(TranslateBlock(pending, markers));
                        output.WriteInt(current & 255);
                    }
                }
                else {
                    // A character below 0x100 that is not direct is stored as two bytes, with a
                    // zero high byte, so runs hold whole UTF-16 units.
                    pending.WriteBuffer(pair);
                }
            }
            // Flushes any run still pending when the text ends.
            if (toTarget) {
                Target.Write(TranslateBlock(pending, markers));
            }
            else {
                output.WriteBuffer(TranslateBlock(pending, markers));
            }
            return output.ToText();
        }
        
        /// <summary>
        /// Wraps the base64 of the pending bytes in the two markers and applies Trim to the pending
        /// buffer; an empty or null buffer gives no bytes, so no empty shift is written between
        /// direct characters.
        /// </summary>
        private byte[] TranslateBlock(ByteBuffer7 a, byte[] b) {
            if (a == null || a.GetPosition() <= 0) {
                return DataChannelBase.EmptyBytes;
            }
            MemoryWrapper input = new MemoryWrapper(a.ToArray());
            MemoryBuffer output = new MemoryBuffer();
            output.WriteByte(b[0]);
            EncodeBlocks(input, output, false, false, false);
            output.WriteByte(b[1]);
            byte[] result = output.ToArray();
            // The canSeek form writes ',' wherever base64 produced '/'.
            if (canSeek) {
                for (int f = 0; f < result.Length; f++) {
                    if (result[f] == 47) {
                        result[f] = 44;
                    }
                }
            }
            a.Trim();
            return result;
        }
    }
}
