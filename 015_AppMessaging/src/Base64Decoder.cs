namespace App.Messaging
{
    internal sealed class Base64Decoder
    {
        /// <summary>
        /// Maps each 7-bit character code to its six-bit value. Letters, digits, '+' and '/' map to
        /// 0..63, '=' maps to the padding marker 99, and other codes from 0 up to 'z' map to -1.
        /// </summary>
        private static sbyte[] decodeTable;
        private static int decodeTableLength = 0;
        /// <summary>
        /// Counts the sextets held in quad. It belongs to the instance, so a four-character group
        /// split across two Decode calls is completed by the next call.
        /// </summary>
        private int quadCount = 0;

        static Base64Decoder()
        {
            decodeTable = new sbyte[128];
            decodeTableLength = decodeTable.Length;

            for (int index = 0; index <= 'z'; index++)
            {
                decodeTable[index] = -1;
            }
            for (int index = 0; index < 26; index++)
            {
                decodeTable['A' + index] = (sbyte)index;
                decodeTable['a' + index] = (sbyte)(26 + index);
            }
            for (int index = 0; index < 10; index++)
            {
                decodeTable['0' + index] = (sbyte)(52 + index);
            }
            decodeTable['+'] = 62;
            decodeTable['/'] = 63;
            decodeTable['='] = 99;
        }

        private sbyte[] quad = new sbyte[4];

        public Base64Decoder()
        {
        }

        /// <summary>
        /// Decodes length bytes starting at offset. Bytes with no table entry (a negative value, or
        /// 128 and above), such as CR and LF, are skipped without breaking a group. Example: "TWFu"
        /// gives sextets 19, 22, 5, 46, then (19&lt;&lt;2)|(22&gt;&gt;4)=77,
        /// ((22&lt;&lt;4)|(5&gt;&gt;2))&amp;0xff=97 and ((5&lt;&lt;6)|46)&amp;0xff=110.
        /// </summary>
        public byte[] Decode(byte[] data, int offset, int length)
        {
            int end = length + offset;
            ByteBuffer4 result = new ByteBuffer4();
            while (offset < end)
            {
                if (data[offset] < decodeTableLength && decodeTable[(int)(data[offset])] >= 0)
                {
                    quad[quadCount++] = decodeTable[(int)(data[offset])];
                }
                offset++;
                if (quadCount == 4)
                {
                    // Padding sets how many bytes a group yields. '=' in both of the last two
                    // slots yields one byte, '=' only in the last slot yields two, and no padding
                    // yields three.
                    switch ((quad[3] == 99 ? (quad[2] == 99 ? 1 : 2) : 3))
                    {
                        case 1:
                            result.AppendByte((byte)((((quad[0] << 2) | (quad[1] >> 4)) & 0xff)));
                            break;
                        case 2:
                            result.AppendByte((byte)((((quad[0] << 2) | (quad[1] >> 4)) & 0xff)));
                            result.AppendByte((byte)((((quad[1] << 4) | (quad[2] >> 2)) & 0xff)));
                            break;
                        case 3:
                            result.AppendByte((byte)((((quad[0] << 2) | (quad[1] >> 4)) & 0xff)));
                            result.AppendByte((byte)((((quad[1] << 4) | (quad[2] >> 2)) & 0xff)));
                            result.AppendByte((byte)((((quad[2] << 6) | (byte)(quad[3])) & 0xff)));
                            break;
                    }
                    quadCount = 0;
                }
            }
            return result.ToArray();
        }

    }

}
