/*
 * Filters a byte stream, one chunk at a time, that may be wrapped in CMS PEM markers. FeedBlock
 * matches the begin marker across chunks. It then reports, through GetBlockData, GetBlockOffset
 * and GetBlockLength, the part of each chunk that lies inside the markers, while holding a
 * trailing end marker in its buffer. A true return means those three fields were set for the
 * chunk. After the last chunk, ExtractBlock checks that a begun block ended with exactly the end
 * marker, and returns any begin-marker bytes that were only partly matched.
 */
using System;

namespace App.Messaging
{

    internal sealed class PemBoundaryFilter
    {
        /// <summary>
        /// Starts true and is cleared once the begin marker is fully matched or ruled out.
        /// </summary>
        private bool scanningForBegin = true;
        private ByteBuffer4 buffer = new ByteBuffer4();
        /// <summary>
        /// Set when the begin marker is fully matched and never cleared afterwards.
        /// </summary>
        private bool inBlock = false;
        private byte[] blockData = null;
        private int blockOffset = 0;
        private int blockLength = 0;

        public PemBoundaryFilter()
        {
        }

        public static byte[] BeginMarker = StringUtil2.GetLatin1Bytes("-----BEGIN CMS-----");
        public static byte[] EndMarker = StringUtil2.GetLatin1Bytes("-----END CMS-----");

        public byte[] GetBlockData()
        {
            return blockData;
        }
        public int GetBlockOffset()
        {
            return blockOffset;
        }
        public int GetBlockLength()
        {
            return blockLength;
        }
        public bool IsBlockComplete()
        {
            return inBlock;
        }

        public byte[] ExtractBlock()
        {
            // A begun block must end with exactly the end marker held in the buffer, trailing
            // whitespace already removed; an end marker that never arrived also throws.
            if (inBlock && !ByteBuffer4.ArrayEquals(buffer.ToArray(), EndMarker))
            {
                throw new CodedException(10000, "Invalid PEM data.");
            }

            // Returns the bytes of a begin marker that was only partly matched. For example, a
            // stream consisting of just "-----BEG" returns those 8 bytes.
            if (scanningForBegin && !inBlock)
            {
                if (buffer.GetLength() > 0)
                {
                    byte[] pending = buffer.ToArray();
                    buffer.Reset();
                    scanningForBegin = inBlock = false;
                    return pending;
                }
            }

            return null;
        }

        public bool FeedBlock(byte[] data, int offset, int length)
        {
            bool hasBlock = false;
            if (scanningForBegin)
            {
                // Takes only as many bytes as are needed to complete the 19-byte begin marker.
                int needed = BeginMarker.Length - buffer.GetLength();
                if (length < needed)
                    needed = length;
                buffer.AppendRange(data, offset, offset + needed);
                if (ByteBuffer4.StartsWith(BeginMarker, buffer.ToArray()))
                {
                    // A full match starts the block right after the marker within this chunk. A
                    // partial match returns true with an empty block and keeps the bytes for the
                    // next call.
                    if (buffer.GetLength() == BeginMarker.Length)
                    {
                        inBlock = true;
                        scanningForBegin = false;
                        buffer.Reset();
                        offset += needed;
                        length -= needed;
                        blockData = data;
                        blockOffset = offset;
                        blockLength = length;
                        hasBlock = true;
                    }
                    else
                    {
                        blockData = AuthenticatorSettings.EmptyBytes;
                        blockOffset = blockLength = 0;
                        return true;
                    }
                }
                else
                {
                    scanningForBegin = false;
                    if (needed == buffer.GetLength())
                    {
                        hasBlock = false;
                    }
                    else
                    {
                        // The held bytes and the rest of the chunk go on together as one block of
                        // non-PEM data.
                        buffer.AppendRange(data, offset + needed, offset + length);
                        blockData = buffer.ToArray();
                        blockOffset = 0;
                        blockLength = blockData.Length;
                        hasBlock = true;
                    }
                }
                buffer.Reset();
            }

            if (inBlock)
            {
                // Once an end-marker candidate is held, later chunks are appended to it and yield
                // empty blocks. Anything past the marker must be whitespace, and the buffer is
                // then cut back to the marker's length.
                if (buffer.GetLength() > 0)
                {
                    buffer.AppendRange(data, offset, offset + length);
                    if (buffer.GetLength() > EndMarker.Length)
                    {
                        byte[] tail = buffer.GetRangeFrom(EndMarker.Length);
                        for (int index = 0; index < tail.Length; index++)
                        {
                            if (tail[index] != ' ' && tail[index] != '\t' && tail[index] !=
                                '\r' && tail[index] != '\n')
                            {
                                throw new CodedException(10000, "Invalid PEM data.");
                            }
                        }
                        buffer.RemoveFrom(EndMarker.Length);
                    }
                    blockData = AuthenticatorSettings.EmptyBytes;
                    blockOffset = 0;
                    blockLength = 0;
                    return true;
                }
                else
                {
                    // Base64 has no '-', so the first '-' within the last EndMarker.Length plus 8
                    // bytes is taken as the end marker's start. For example, a chunk ending
                    // "QUJD\r\n-----END CMS-----\r\n" gives a block up to that '-', holds the 17
                    // marker bytes and accepts the trailing CRLF.
                    for (int position = Math.Max(offset, offset + length - EndMarker.Length
                                                   - 8);
                         position < offset + length; position++)
                    {
                        if (data[position] == '-')
                        {
                            buffer.AppendRange(data, position, offset + length);
                            if (buffer.GetLength() > EndMarker.Length)
                            {
                                byte[] tail = buffer.GetRangeFrom(EndMarker.Length);
                                for (int index = 0; index < tail.Length; index++)
                                {
                                    if (tail[index] != ' ' && tail[index] !=
                                        '\t' && tail[index] != '\r' && tail[index] != '\n')
                                    {
                                        throw new CodedException(10000, "Invalid PEM data.");
                                    }
                                }
                                buffer.RemoveFrom(EndMarker.Length);
                            }
                            blockData = data;
                            blockOffset = offset;
                            blockLength = position - offset;
                            return true;
                        }
                    }
                }
            }
            return hasBlock;
        }

    }

}
