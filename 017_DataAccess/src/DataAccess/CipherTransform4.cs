/*
 * Holds a modular-exponentiation exchange: ProcessMessage picks a hexadecimal modulus (Input) and
 * a decimal base (Output) from string tables by requested bit size, then draws a random exponent
 * (Block) and stores Output.ModPow(Block, Input) as the local value. The caller reads that local
 * value with GetTrimmedOutput, supplies the peer's value with SetCarryFromBytes, and
 * GetFinalOutput or EncodeResult raise the peer value to the same exponent modulo Input. The two
 * nested subclasses differ only in which of the Buffer and Carry fields holds the local value and
 * which holds the peer value. ProcessMessage must run before the peer value is used, because
 * ProcessBlock needs Block and Input.
 */
namespace DataAccess
{
    internal abstract class CipherTransform4
    {
        public static string DefaultLabel;
        public static string AlternateLabel;
        public static string SecondLabel;
        public static string ThirdLabel;
        public static string FourthLabel;
        public static string FifthLabel;

        /// <summary>
        /// KeySizes[i] pairs with KeySizeNames[i], and AlternateKeySizes[i] with
        /// AlternateKeySizeNames[i], so each pair of arrays must keep the same length and order.
        /// </summary>
        public static int[] KeySizes;
        public static string[] KeySizeNames;
        public static int[] AlternateKeySizes;
        public static string[] AlternateKeySizeNames;

        protected internal BigNumber4 Input;
        protected internal BigNumber4 Output;
        protected internal BigNumber4 Block;
        protected internal BigNumber4 Result;
        protected internal BigNumber4 Buffer;
        protected internal BigNumber4 Carry;
        protected internal BigNumber4 Pending;

        /// <summary>
        /// Bit size of the current modulus, set by SetInput from the byte count or by
        /// ProcessMessage from the chosen table entry; it also sets the random exponent length and
        /// the expected output length.
        /// </summary>
        private int keySizeBits;

        private NetworkUtilities.ParseState state;

        public abstract byte[] GetOutputBytes();

        public abstract void SetBuffer(BigNumber4 value);

        public abstract void SetCarry(BigNumber4 value);

        public abstract void ProcessBlock();

        public int GetStateCounter()
        {
            return state.Value;
        }

        public byte[] GetOutputArray()
        {
            System.Array output = Output.ToByteArray();
            return output as byte[];
        }

        public void SetOutput(byte[] value)
        {
            Output = new BigNumber4(1, value);
        }

        public byte[] GetInput()
        {
            object value = Input.ToByteArray();
            return value as byte[];
        }

        public void SetInput(byte[] value)
        {
            // The bit size comes from the raw array length, so 128 bytes give 1024 bits even if
            // leading bytes are zero.
            keySizeBits = value.Length * 8;
            Input = new BigNumber4(1, value);
        }

        public void AppendStoredLength()
        {
            AppendLength(keySizeBits);
        }

        public void AppendLength(int bits)
        {
            // The exponent length in bytes is bits / 8, so 1024 bits draw 128 random bytes; any
            // bits left over after whole bytes are dropped.
            TransformBlocks(new BigNumber4(CryptoHelper.CreateRandomBytes(bits / 8)));
        }

        public void TransformBlocks(BigNumber4 value)
        {
            // Block is kept because ProcessBlock raises the peer value to this same exponent.
            Block = value;
            SetBuffer(Output.ModPow(Block, Input));
        }

        public void SetCarryFromBytes(byte[] value)
        {
            SetCarry(new BigNumber4(1, value));
        }

        public void ProcessMessage(bool useFixedSize, int requestedSize, bool useAlternate)
        {
            if (useAlternate)
            {
                // In alternate mode the raw requested value is kept in state, so GetStateCounter
                // returns it, while requestedSize becomes whatever MapCodeToFlags returns for it.
                state.Value = requestedSize;
                requestedSize = ResourceTables.MapCodeToFlags(state.Value);
            }

            Output = new BigNumber4(MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'z', 278967183), 10);

            if (useFixedSize)
            {
                Input = new BigNumber4(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '³', 278933780), 16);
                keySizeBits = 512;
            }
            else
            {
                Input = new BigNumber4(useAlternate ? AlternateLabel : DefaultLabel, 16);
                keySizeBits = useAlternate ? 2048 : 1024;
                // A larger table entry is chosen only on an exact size match. For example, with
                // useAlternate false and requestedSize 3072, the default of 1024 is replaced by
                // KeySizeNames[3] and 3072 bits. A size of 1500 matches nothing and stays at 1024,
                // as does any size at or below the default.
                if (requestedSize > keySizeBits)
                {
                    int[] sizes = useAlternate ? AlternateKeySizes : KeySizes;
                    string[] names = useAlternate ? AlternateKeySizeNames : KeySizeNames;
                    // The loop starts at index 1 because index 0 holds the default modulus already
                    // loaded above, and it cannot match a size larger than the default.
                    for (int index = 1; index < sizes.Length; index++)
                    {
                        if (requestedSize == sizes[index])
                        {
                            Input = new BigNumber4(names[index], 16);
                            keySizeBits = sizes[index];
                            break;
                        }
                    }
                }
            }

            // Generates the random exponent and the local value only after the modulus and
            // keySizeBits are final.
            AppendStoredLength();
        }

        public byte[] GetFinalOutput()
        {
            // Result is computed once and cached; later calls return the same value until Result
            // is cleared.
            if (Result == null)
            {
                ProcessBlock();
            }
            object value = Result.ToByteArray();
            return value as byte[];
        }

        private int GetResultLength()
        {
            // Result.BitLength() is doubled and rounded up to whole bytes, then divided by 8 again. For
            // example, 512 becomes 1024 bits, then 128 bytes, then 16.
            int bits = Result.BitLength() * 2;
            int bytes = bits / 8 + ((bits & 7) == 0 ? 0 : 1);
            return bytes / 8;
        }

        public byte[] EncodeResult()
        {
            byte[] output = GetFinalOutput();
            int expected = GetResultLength();
            if (output.Length == expected)
            {
                return output;
            }
            // An array longer than expected goes to StripLeadingZero; one shorter gets a single
            // zero byte in front, whatever the gap.
            if (output.Length >= expected)
            {
                return CryptoHelper.StripLeadingZero(output);
            }
            byte[] padded = new byte[output.Length + 1];
            TimeHelper.CopyBlock(output, 0, padded, 1, output.Length);
            padded[0] = 0;
            return padded;
        }

        public int GetBitLength()
        {
            int result = keySizeBits;
            return result;
        }

        public byte[] GetTrimmedOutput()
        {
            // The expected length is the modulus size in whole bytes, for example 1024 bits give
            // 128 bytes. A 129-byte output goes to StripLeadingZero, and a 127-byte one gets one
            // zero byte in front.
            int expected = keySizeBits / 8;
            byte[] output = GetOutputBytes();
            if (output.Length == expected)
            {
                return output;
            }
            if (output.Length >= expected)
            {
                return CryptoHelper.StripLeadingZero(output);
            }
            byte[] padded = new byte[output.Length + 1];
            TimeHelper.CopyBlock(output, 0, padded, 1, output.Length);
            padded[0] = 0;
            return padded;
        }

        public static CipherTransform4 CreateDefault()
        {
            return new CipherTransform4.StandardTransform();
        }

        public static CipherTransform4 CreateAlternate()
        {
            return new CipherTransform4.AlternateTransform();
        }

        protected CipherTransform4()
        {
            // Every number starts null, so ProcessMessage or SetInput and SetOutput must run
            // before any ModPow call.
            Input = null;
            Output = null;
            Block = null;
            Result = null;
            Buffer = null;
            Carry = null;
            Pending = null;
            int size = 0;
            state.Value = size;
        }

        static CipherTransform4()
        {
            // The resolver is registered before the label strings are loaded, and the labels are
            // loaded before the arrays that include them are built.
            QueryNormalizer2.RegisterResourceResolver();
            DefaultLabel = nsoftware.IPWorks.ECertMgr.Ⴍ(13, 1, 675231739);
            AlternateLabel = nsoftware.IPWorks.ECertMgr.Ⴍ(10, 5, 675231484);
            SecondLabel = nsoftware.IPWorks.ECertMgr.Ⴍ(7, 6, 675229922);
            ThirdLabel = nsoftware.IPWorks.ECertMgr.Ⴍ(2, 5, 675220966);
            FourthLabel = nsoftware.IPWorks.ECertMgr.Ⴍ(4, 7, 675219945);
            FifthLabel = nsoftware.IPWorks.ECertMgr.Ⴍ(14, 0, 675219437);
            KeySizes = new int[7]{
                1024,
                1536,
                2048,
                3072,
                4096,
                6144,
                8192
            };
            KeySizeNames = new string[7]
            {
                DefaultLabel,
                ReturnValueCommand.DecodeTableEntry(1079429658, 13, 1, 0L),
                MelmeTro.core.ConnectionOption.DecodeString(9, 1116057499, 3),
                ReturnValueCommand.DecodeTableEntry(1079430041, 13, 7, 12L),
                MelmeTro.core.ConnectionOption.DecodeString(9, 1116056967, 0),
                ReturnValueCommand.DecodeTableEntry(1079430891, 11, 7, 5L),
                MelmeTro.core.ConnectionOption.DecodeString(13, 1116055045, 4)
            };
            AlternateKeySizes = new int[5]{
                2048,
                3072,
                4096,
                6144,
                8192
            };
            AlternateKeySizeNames = new string[5]{
                AlternateLabel,
                SecondLabel,
                ThirdLabel,
                FourthLabel,
                FifthLabel
            };
        }

        /// <summary>
        /// Stores the local value in Buffer and the peer value in Carry.
        /// </summary>
        internal sealed class StandardTransform : CipherTransform4
        {
            public override byte[] GetOutputBytes()
            {
                object value = Buffer.ToByteArray();
                return value as byte[];
            }

            public override void SetBuffer(BigNumber4 value)
            {
                Buffer = value;
            }

            public override void SetCarry(BigNumber4 value)
            {
                Carry = value;
            }

            public override void ProcessBlock()
            {
                Result = Carry.ModPow(Block, Input);
            }
        }

        /// <summary>
        /// Swaps the fields: the local value goes to Carry and the peer value to Buffer, so
        /// GetOutputBytes and ProcessBlock still read the right value.
        /// </summary>
        private sealed class AlternateTransform : CipherTransform4
        {
            public override byte[] GetOutputBytes()
            {
                object value = Carry.ToByteArray();
                return value as byte[];
            }

            public override void SetBuffer(BigNumber4 value)
            {
                Carry = value;
            }

            public override void SetCarry(BigNumber4 value)
            {
                Buffer = value;
            }

            public override void ProcessBlock()
            {
                Result = Buffer.ModPow(Block, Input);
            }
        }
    }
}
