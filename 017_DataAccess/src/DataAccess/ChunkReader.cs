/*
 * Strips a leading delimiter and a trailing marker from a byte stream that arrives in pieces.
 * ProcessChunk is called for each incoming chunk, and when it returns true the caller reads the
 * bytes to use from GetBuffer, GetOffset and GetLength. A false return comes only on paths where
 * the chunk needs no trimming, and no output window is set. All state sits in one CipherState: a
 * holding buffer for a partly matched delimiter or the trailer, the output window, and a flag that
 * turns true once the delimiter has fully matched. ReadBuffer is called when input ends, to check
 * the held trailer or to return delimiter-like bytes that never completed a match.
 */
namespace DataAccess
{
    internal sealed class ChunkReader
    {
        /// <summary>
        /// The bytes expected at the very start of the stream, set once by the static constructor.
        /// </summary>
        public static byte[] Delimiter;

        /// <summary>
        /// The bytes that must close the stream; after them only whitespace may follow.
        /// </summary>
        public static byte[] Trailer;

        /// <summary>
        /// True until the first bytes have been compared against Delimiter; after that the
        /// delimiter check never runs again.
        /// </summary>
        private bool atStart;

        private AesAlgorithm.CipherState state;

        public byte[] GetBuffer()
        {
            return state.Buffer;
        }

        public int GetOffset()
        {
            return state.Offset;
        }

        public int GetLength()
        {
            return state.Length;
        }

        /// <summary>
        /// True once the delimiter has matched, and in this class it never goes back to false after
        /// that.
        /// </summary>
        public bool IsEndOfChunk()
        {
            return state.Initialized;
        }

        public byte[] ReadBuffer()
        {
            // After a delimiter match, the held bytes must equal Trailer exactly, so a missing or
            // partial trailer throws here.
            if (state.Initialized)
            {
                if (!ByteBuffer7.ContentEquals(state.Cipher.ToArray(), Trailer))
                {
                    throw new AppException(10000, ResponseParser.DecodeStringAlternate(0, 333565368, 'Û'));
                }
            }

            // Returns null when the trailer was checked or nothing is held; otherwise it returns
            // the held prefix that looked like the start of Delimiter when the stream ended, and
            // resets the buffer.
            if (state.Initialized || state.Cipher.GetPosition() <= 0)
            {
                return null;
            }

            object data = state.Cipher.ToArray();
            state.Cipher.Trim();
            state.Initialized = false;
            atStart = false;
            return data as byte[];
        }

        public bool ProcessChunk(byte[] data, int offset, int count)
        {
            bool result = false;

            if (atStart)
            {
                // Only as many bytes as still complete Delimiter are taken; e.g. a 6-byte
                // delimiter with 4 bytes already held takes at most 2 from this chunk.
                int needed = Delimiter.Length - state.Cipher.GetPosition();
                if (count < needed)
                {
                    needed = count;
                }

                state.Cipher.InsertBytes(data, offset, offset + needed);

                if (ByteBuffer7.StartsWith(Delimiter, state.Cipher.ToArray()))
                {
                    // The held bytes match so far but are shorter than Delimiter, so nothing is
                    // emitted until the next chunk.
                    if (state.Cipher.GetPosition() != Delimiter.Length)
                    {
                        state.Buffer = DataChannelBase.EmptyBytes;
                        state.Length = 0;
                        state.Offset = 0;
                        return true;
                    }

                    // On a full match the delimiter is dropped and the rest of this chunk becomes
                    // the output.
                    state.Initialized = true;
                    atStart = false;
                    state.Cipher.Trim();
                    offset += needed;
                    count -= needed;
                    state.Buffer = data;
                    state.Offset = offset;
                    state.Length = count;
                    result = true;
                }
                else
                {
                    atStart = false;
                    // A position equal to needed means no bytes were held from earlier calls, so
                    // the chunk can be used unchanged and false is returned.
                    if (needed == state.Cipher.GetPosition())
                    {
                        result = false;
                    }
                    else
                    {
                        // Bytes held from earlier calls were real data, so they are joined with
                        // the rest of this chunk into a fresh output buffer.
                        state.Cipher.InsertBytes(data, offset + needed, offset + count);
                        state.Buffer = state.Cipher.ToArray();
                        state.Offset = 0;
                        state.Length = state.Buffer.Length;
                        result = true;
                    }

                    state.Cipher.Trim();
                }
            }

            if (!state.Initialized)
            {
                return result;
            }

            // With no trailer bytes held yet, the first '-' (byte 45) found is taken as the
            // trailer start; matching it against Trailer is left to ReadBuffer.
            if (state.Cipher.GetPosition() <= 0)
            {
                // The start index is derived from offset and offset + count - Trailer.Length - 8;
                // e.g. offset 0, count 100 and a 10-byte trailer give 82 as the second value.
                int index = MelmeTro.Formatters.tostring.Max(offset, offset + count - Trailer.Length - 8, 251, '¹');
                for (; index < offset + count; index++)
                {
                    if (data[index] != 45)
                    {
                        continue;
                    }

                    state.Cipher.InsertBytes(data, index, offset + count);
                    // Past Trailer.Length only space, tab, CR or LF may follow; any other byte
                    // throws, and the whitespace is cut off.
                    if (state.Cipher.GetPosition() > Trailer.Length)
                    {
                        byte[] extra = state.Cipher.SliceFrom(Trailer.Length);
                        for (int i = 0; i < extra.Length; i++)
                        {
                            if (extra[i] != 32 && extra[i] != 9 && extra[i] != 13 && extra[i] != 10)
                            {
                                throw new AppException(10000, ResponseParser.DecodeStringAlternate(0, 333565368, '0'));
                            }
                        }

                        state.Cipher.TruncateFrom(Trailer.Length);
                    }

                    state.Buffer = data;
                    state.Offset = offset;
                    // The output is the part of the chunk before the '-'.
                    state.Length = index - offset;
                    return true;
                }

                // With no '-' found the whole chunk is body, so result stays as set above.
                return result;
            }

            // A trailer is already being held, so the whole chunk belongs to it and no body bytes
            // are emitted.
            state.Cipher.InsertBytes(data, offset, offset + count);
            if (state.Cipher.GetPosition() > Trailer.Length)
            {
                byte[] extra = state.Cipher.SliceFrom(Trailer.Length);
                for (int i = 0; i < extra.Length; i++)
                {
                    if (extra[i] != 32 && extra[i] != 9 && extra[i] != 13 && extra[i] != 10)
                    {
                        throw new AppException(10000, ResponseParser.DecodeStringAlternate(1, 333565369, '\u008B'));
                    }
                }

                state.Cipher.TruncateFrom(Trailer.Length);
            }

            state.Buffer = DataChannelBase.EmptyBytes;
            state.Offset = 0;
            state.Length = 0;
            return true;
        }

        /// <summary>
        /// Starts in delimiter-matching mode with an empty holding buffer and no output window.
        /// </summary>
        public ChunkReader()
        {
            state = new AesAlgorithm.CipherState();
            atStart = true;
            state.Initialized = false;
            state.Buffer = null;
            state.Offset = 0;
            state.Length = 0;
            state.Cipher = new ByteBuffer7();
        }

        static ChunkReader()
        {
            QueryNormalizer2.RegisterResourceResolver();
            Delimiter = StringDecoder.EncodeDefault(StringResolver.DecodeString(4L, null, 994115504, 0));
            Trailer = StringDecoder.EncodeDefault(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 7, 675238166));
        }
    }
}
