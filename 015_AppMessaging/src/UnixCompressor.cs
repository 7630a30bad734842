namespace App.Messaging
{
    /// <summary>
    /// A unix compress stream filter.
    /// </summary>
    sealed class UnixCompressor
    {
        /// <summary>
        /// The next index to assign to a string.
        /// </summary>
        private const int FirstFreeCode = 257;

        /// <summary>
        /// The size of the hash table.
        /// </summary>
        private const int HashTableSize = 69019;

        /// <summary>
        /// The maximum number of bits per code.
        /// </summary>
        private const int MaxBits = 16;

        // ----------

        /// <summary>
        /// Compress {@code input} into {@code output}.
        /// </summary>
        /// <param name="input">     raw input </param>
        /// <param name="output">    compressed output </param>
        public static void CompressStream(ByteStream input, ByteStream output, IErrorHandler handler, long totalLength)
        {
            output.WriteByte(31); // magic number
            output.WriteByte(157);
            output.WriteByte(144); // maxcode | HEADER[2] & BLOCK_MODE

            int[] hashKeys = new int[HashTableSize]; // hashed prefix and suffix keys
            int[] hashCodes = new int[HashTableSize]; // codes assigned to the hashed keys

            for (int index = 0; index < HashTableSize; index++)
            {
                hashKeys[index] = -1;
            }

            int bitsPerCode = 9; // bits per code currently in use
            int maxCode = 1 << bitsPerCode; // largest code for N bits
            int nextCode = FirstFreeCode; // first free code not initially in the table

            bool tableFull = false; // filling up the table?

            long bytesRead = 0; // bytes read from input

            long shifted = 0;
            long bitBuffer = 0; // used to accumulate compressed codes and output them as

            int bitCount = 0; // octets

            int prefix = 0; // codeword currently being extended

            int readByte;
            while ((readByte = input.ReadByte()) != -1)
            {
                short current = (short)(readByte & 255);

                bytesRead++; // next input character

                if (bytesRead <= 1)
                {
                    prefix = current;
                }
                else
                {
                    if (tableFull == false && nextCode > maxCode)
                    {
                        if (bitsPerCode < MaxBits)
                        {
                            if ((bitsPerCode = bitsPerCode + 1) >= MaxBits)
                            {
                                maxCode = (1 << bitsPerCode) - 1;
                            }
                            else
                            {
                                maxCode = 1 << bitsPerCode;
                            }
                        }
                        else
                        {
                            tableFull = true;
                        }
                    }

                    int hashIndex = (current << 8) ^ prefix;
                    int key = (current << MaxBits) | prefix;

                    // coding the longest prefix in the table
                    int entryKey = hashKeys[hashIndex];
                    if (entryKey != -1 && entryKey != key)
                    {
                        int displacement = HashTableSize - hashIndex - 1; // secondary hash

                        int probe;
                        do
                        {
                            if ((hashIndex = hashIndex - displacement) < 0)
                            {
                                hashIndex = hashIndex + HashTableSize;
                            }

                            probe = hashKeys[hashIndex];
                            entryKey = probe;
                        } while (probe != key && entryKey != -1);
                    }

                    if (entryKey == -1)
                    { // entry not found in table
                        shifted = (long)prefix << bitCount;
                        bitBuffer |= shifted; // emit code

                        bitCount += bitsPerCode; // a code is n bits long

                        if (bitCount > 32)
                        {
                            byte[] octets = ToOctets(bitBuffer);

                            if (handler != null)
                            {
                                int percent = 0;
                                if (totalLength != 0)
                                {
                                    percent = (int)((100 * bytesRead) / totalLength);
                                }

                                handler.OnProgress(octets, "", bytesRead, percent);
                            }

                            output.Write(octets, 0, octets.Length);

                            bitBuffer >>= 32;
                            bitCount -= 32; // 32 bits in an int
                        }

                        // handling continuation of entry
                        if (tableFull == false)
                        {
                            hashKeys[hashIndex] = key;
                            hashCodes[hashIndex] = nextCode++;
                        }

                        prefix = current;
                    }
                    else
                    {
                        prefix = hashCodes[hashIndex]; // continue trying to extend it
                    }
                }
            }

            if (bytesRead > 0)
            {
                shifted = (long)prefix << bitCount;
                bitBuffer |= shifted; // emit code

                bitCount += bitsPerCode; // a code is n bits long

                if (bitCount > 32)
                {
                    byte[] octets = ToOctets(bitBuffer);

                    if (handler != null)
                    {
                        int percent = 0;
                        if (totalLength != 0)
                        {
                            percent = (int)((100 * bytesRead) / totalLength);
                        }

                        handler.OnProgress(octets, "", bytesRead, percent);
                    }

                    output.Write(octets, 0, octets.Length);

                    bitBuffer >>= 32;
                    bitCount -= 32; // 32 bits in an int
                }

                // Output remaining octets; 0 < bits < 32
                for (int octetIndex = 0; bitCount > 0 && octetIndex < 4; bitCount -= 8, octetIndex++)
                {
                    byte octet = (byte)(bitBuffer & 255);

                    if (handler != null)
                    {
                        int percent = 0;
                        if (totalLength != 0)
                        {
                            percent = (int)((100 * bytesRead) / totalLength);
                        }

                        handler.OnProgress(new byte[] {octet}, "", bytesRead, percent);
                    }

                    output.WriteByte(octet);
                    bitBuffer >>= 8;
                }
            }
        }

        /// <summary>
        /// Splits an LSB int into four octets. LSB octet order, surprisingly.
        /// </summary>
        private static byte[] ToOctets(long value)
        {
            byte[] octets = new byte[4];
            for (int index = 0; index < 4; index++)
            {
                byte octet = (byte)(value & 255);
                octets[index] = octet;
                value >>= 8;
            }

            return octets;
        }

        /// <summary>
        /// Extract {@code input} into {@code output}.
        /// </summary>
        /// <param name="input">     compressed input </param>
        /// <param name="output">    raw output </param>
        public static void DecompressStream(ByteStream input, ByteStream output, IErrorHandler handler, long totalLength)
        {
            // header
            long bytesRead = 1;

            int header = input.ReadByte();
            if (header < 0)
            {
                throw new CodedException(102, "Unable to read magic number");
            }
            bytesRead++;

            int magic = ((header & 255) << 8);
            header = input.ReadByte();
            if (header < 0)
            {
                throw new CodedException(102, "Unable to read magic number");
            }
            if ((magic + (header & 255)) != 8093)
            {
                throw new CodedException(102, "Invalid input magic number.");
            }
            bytesRead++;

            int flags = input.ReadByte();
            if (flags < 0)
            {
                throw new CodedException(102, "Unable to read header");
            }

            bool blockMode = (flags & 128) > 0; // Is this a UNIX block?

            int maxBits = flags & 31; // ALSO KNOWN AS, NBITS.

            if (maxBits > MaxBits)
            {
                throw new CodedException(102, "Data compressed with " + maxBits + " but can only handle 16.");
            }

            if ((flags & 32) > 0)
            {
                throw new CodedException(102, "Header extension bit set");
            }

            if ((flags & 64) > 0)
            {
                throw new CodedException(102, "Header bit 6 set");
            }

            int bitsPerCode = 9; // starting bits/code value
            int nextBump = 511; // next hit value to bump up starting bits (always 2^x - 1)

            bool moreInput = true;
            byte[] previous = null;
            byte[][] table = new byte[1 << maxBits][];
            int nextCode = blockMode ? FirstFreeCode : 256;

            LzwBitBuffer bits = new LzwBitBuffer();
            while (moreInput || bits.GetBitsRemaining() >= bitsPerCode)
            { // Here, 'moreInput' tells you if there is stuff.
                // Once it's false, Nothing else to read in.

                if (nextCode > nextBump && bitsPerCode < maxBits)
                {
                    bits.AlignBits(bitsPerCode);
                    bits.DiscardConsumedBytes();
                    bitsPerCode++;
                    nextBump = (1 + nextBump) * 2 - 1;
                }

                // Read SOMETHING in
                if (moreInput && bits.CanReadCodes(bitsPerCode))
                {
                    int read = bits.FillBuffer(input);
                    bytesRead += (read > 0) ? read : 0;
                    moreInput = read > 0;
                }

                // nothing else to pop out, and no else to read.
                if (!moreInput && bits.GetBitsRemaining() < bitsPerCode)
                {
                    break;
                }

                int code = bits.ReadBits(bitsPerCode);

                if (blockMode && code == 256)
                {
                    bits.AlignBits(bitsPerCode);
                    bits.DiscardConsumedBytes();
                    table = new byte[1 << maxBits][];
                    nextCode = FirstFreeCode;
                    bitsPerCode = 9;
                    nextBump = 511;
                    previous = null;
                }
                else
                {
                    byte[] entryBytes = null;
                    if (code > 255 && table[code] != null && table[code].Length != 0)
                    {
                        entryBytes = table[code];
                    }
                    else if (previous != null && code > 255)
                    {
                        entryBytes = AppendByte(previous, previous[0]);
                    }
                    else
                    {
                        entryBytes = new byte[] {(byte)code};
                    }

                    // --- PROGRESS ---
                    if (handler != null)
                    {
                        int percent = 0;
                        if (totalLength != 0)
                        {
                            percent = (int)((100 * bytesRead) / totalLength);
                        }

                        handler.OnProgress(entryBytes, "", bytesRead, percent);
                    }
                    // --- PROGRESS ---

                    if (output != null)
                    {
                        output.WriteBytes(entryBytes);
                    }

                    if (previous != null && nextCode < table.Length)
                    {
                        table[nextCode++] = AppendByte(previous, entryBytes[0]);
                    }

                    previous = entryBytes;

                }
            }
        }

        /// <summary>
        /// Concatenates a raw byte array and a byte
        /// </summary>
        /// <param name="data">     </param>
        /// <param name="value">     </param>
        /// <returns> data + value
        ///  </returns>
        private static byte[] AppendByte(byte[] data, byte value)
        {
            byte[] result = new byte[data.Length + 1];
            for (int index = 0; index < data.Length; index++)
            {
                result[index] = data[index];
            }

            result[data.Length] = value;
            return result;
        }


    }
}
