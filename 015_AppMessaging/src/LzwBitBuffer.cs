namespace App.Messaging
{
    /// <summary>
    /// A bit array almost identical to what gzip would do.
    /// </summary>
    sealed class LzwBitBuffer
    {
        /// <summary>
        /// The curent operation index, in bits.
        /// </summary>
        internal int bitPosition;

        /// <summary>
        /// The number of octets in the dictionary.
        /// </summary>
        internal int bufferLength;

        /// <summary>
        /// The octets in the dictionary.
        /// </summary>
        internal byte[] buffer = new byte[65536];

        /// <summary>
        /// Creates an uninitialised BitsArary.
        /// </summary>
        public LzwBitBuffer()
        {
        }

        /// <summary>
        /// Removes any unused octets from the dictionary.
        /// </summary>
        public void DiscardConsumedBytes()
        {
            int consumed = bitPosition / 8;
            bufferLength -= consumed;
            ArrayUtil.Copy(buffer, consumed, buffer, 0, bufferLength);
            bitPosition %= 8;
        }

        /// <returns> true if the buffered codes of {@code count} bits are used up </returns>
        public bool CanReadCodes(int count)
        {
            int limit = ((bufferLength - (bufferLength % count)) << 3);
            return (bitPosition >= limit);
        }

        /// <summary>
        /// Reads a maximum of 65535 octets from the input stream.
        /// </summary>
        /// <returns> the number of octets read in </returns>
        public int FillBuffer(ByteStream input)
        {
            this.DiscardConsumedBytes();
            int read = input.ReadOrMinusOne(buffer, bufferLength, buffer.Length - bufferLength - 1);
            if (read <= 0)
            {
                return read;
            }

            bufferLength += read;
            return read;
        }

        /// <returns> the number of bits in the dictionary </returns>
        public int GetBitsRemaining()
        {
            return ((bufferLength - (bitPosition / 8)) * 8) - (bitPosition % 8);
        }

        /// <summary>
        /// Pops the next {@code count} bits from the stack.
        /// </summary>
        /// <param name="count">     number of bits </param>
        /// <returns> the next {@code count} bits from the stack </returns>
        public int ReadBits(int count)
        {
            int index = bitPosition / 8;
            int value = (((buffer[index] & 255) | ((buffer[index + 1] & 255) << 8) | ((buffer[index + 2] & 255) << 16)) >> (bitPosition % 8)) & ~(-1 << count);
            bitPosition += count;
            return value;
        }

        /// <summary>
        /// Makes the bit array aware of how many bits are popped out on each read-rollback operation.
        /// </summary>
        /// <param name="count">     number of bits </param>
        public void AlignBits(int count)
        {
            int groupBits = count * 8;
            bitPosition = bitPosition - 1 + groupBits - (bitPosition - 1 + groupBits) % groupBits;
        }
    }
}
