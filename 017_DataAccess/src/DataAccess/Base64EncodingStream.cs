/*
 * Encodes the bytes of a wrapped source stream as Base64 text, which callers pull one byte or one
 * buffer at a time. ReadByte serves bytes from an output buffer and, once it is drained, calls
 * EncodeNextBlock to read the next chunk of the source. That method encodes whole three-byte
 * groups and holds back the one or two leftover bytes for the next chunk. The running line length
 * is kept across chunks, so a line break lands after every 76 output characters, and padding is
 * written only when the source yields no more data.
 */
using System.IO;

namespace DataAccess {
    internal sealed class Base64EncodingStream : ByteStream {
        /// <summary>
        /// Maps each 6-bit value (0–63) to its Base64 character, and is indexed directly by the
        /// shifted and masked bits.
        /// </summary>
        private static char[] alphabet;
        private int position;
        private int available;
        /// <summary>
        /// Holds the zero to two source bytes that did not fill a group, prepended to the next
        /// chunk's input.
        /// </summary>
        private byte[] remainder;
        private SqlBatchPacketHandler.BatchState state;
        static Base64EncodingStream() {
            QueryNormalizer2.RegisterResourceResolver();
            alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/".ToCharArray();
        }
        public Base64EncodingStream(ByteStream source) {
            state = new SqlBatchPacketHandler.BatchState();
            // Sized for one chunk's output: 196608 input bytes give 65536 groups, which is 262144
            // characters plus two bytes per 76-character line.
            state.payload = new byte[327680];
            this.position = 0;
            available = 0;
            const int initialLength = 0;
            state.length = initialLength;
            remainder = new byte[0];
            state.source = source;
        }
        /// <summary>
        /// Returns -1 only when not even one byte is available; an IOException after the first byte
        /// ends the loop and returns the count read so far.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int length) {
            int value = ReadByte();
            if(value == -1) {
                return -1;
            }
            buffer[offset] = (byte)value;
            int read = 1;
            try {
                while(read < length) {
                    value = ReadByte();
                    if(value == -1) {
                        break;
                    }
                    buffer[offset + read] = (byte)value;
                    read++;
                }
            } catch(IOException) {
            }
            return read;
        }
        public override int Read(byte[] buffer) {
            var read = Read(buffer, 0, buffer.Length);
            return read;
        }
        public override int ReadByte() {
            while(true) {
                // Output is refilled only after every encoded byte has been served, which lets
                // EncodeNextBlock overwrite the buffer from index zero.
                if(this.position < available) {
                    return state.payload[this.position++];
                }
                EncodeNextBlock();
                if(available == 0) {
                    return -1;
                }
            }
        }
        public override void CloseStream() {
            state.source.CloseStream();
        }
        private void EncodeNextBlock() {
            // A multiple of 3, so a full read with no remainder encodes into whole groups.
            byte[] input = new byte[196608];
            TimeHelper.CopyBlock(remainder, 0, input, 0, remainder.Length);
            int read = state.source.Read(input, remainder.Length, input.Length - remainder.Length);
            // A negative return from the source counts as zero bytes, leaving only the held-back
            // remainder.
            int total = (read < 0 ? 0 : read) + remainder.Length;
            this.position = available = 0;
            int groups = total / 3;
            // For example, a total of 10 gives 3 groups and keeps input[9] as a one-byte
            // remainder.
            remainder = new byte[total % 3];
            TimeHelper.CopyBlock(input, total - remainder.Length, remainder, 0, remainder.Length);
            for(int group = 0; group < groups; group++) {
                int offset = group * 3;
                byte[] payload = state.payload;
                payload[available++] = (byte)alphabet[input[offset] >> 2 & 63];
                payload[available++] = (byte)alphabet[(input[offset] << 4 & 48) + (input[offset + 1] >> 4 & 15)];
                payload[available++] = (byte)alphabet[(input[offset + 1] << 2 & 60) + (input[offset + 2] >> 6 & 3)];
                payload[available++] = (byte)alphabet[input[offset + 2] & 63];
                // state.length counts characters on the current line; it reaches 76 after 19
                // groups.
                state.length = state.length + 4;
                if(state.length == 76) {
                    payload[available++] = DataChannelBase.CrBytes[0];
                    payload[available++] = DataChannelBase.LfBytes[0];
                    state.length = 0;
                }
            }
            // Padding is written only once the source yields no more bytes, so leftover bytes
            // wait until the end of the stream.
            if(read <= 0 && remainder.Length > 0) {
                byte[] payload = state.payload;
                if(remainder.Length == 1) {
                    payload[available++] = (byte)alphabet[remainder[0] >> 2 & 63];
                    payload[available++] = (byte)alphabet[remainder[0] << 4 & 48];
                    payload[available++] = 61;
                    payload[available++] = 61;
                } else if(remainder.Length == 2) {
                    payload[available++] = (byte)alphabet[remainder[0] >> 2 & 63];
                    payload[available++] = (byte)alphabet[(remainder[0] << 4 & 48) + (remainder[1] >> 4 & 15)];
                    payload[available++] = (byte)alphabet[remainder[1] << 2 & 60];
                    payload[available++] = 61;
                }
                remainder = new byte[0];
                state.length = state.length + 4;
                if(state.length == 76) {
                    payload[available++] = DataChannelBase.CrBytes[0];
                    payload[available++] = DataChannelBase.LfBytes[0];
                    state.length = 0;
                }
            }
            // Bytes were read but none completed a group, so read again before reporting output.
            if(available == 0 && read > 0) {
                EncodeNextBlock();
            }
        }
    }
}
