/*
 * Wraps and unwraps byte data in 8-byte units over six rounds using a 16-byte ECB transform with
 * no padding, and provides a 64-bit-block symmetric algorithm whose encryptor and decryptor each
 * expand the key the same way. ProcessBlocks puts an 8-byte register in front of the data and
 * mixes it into every unit together with a step counter. ProcessBlocksReverse replays those steps
 * in reverse order and throws unless the recovered register equals the IV. CipherAlgorithm2 builds
 * EncryptionTransform and DecryptionTransform, which both fill an 18-word table and four 256-word
 * tables through CipherHelper.ExpandKey.
 */
namespace DataAccess
{
    using System;
    using System.Security.Cryptography;

    internal sealed class CipherEngine2
    {
        /// <summary>
        /// Used whenever a caller passes a null or empty IV. It becomes the starting register when
        /// wrapping and is the value the register is checked against after unwrapping.
        /// </summary>
        private static byte[] DefaultIv;

        static CipherEngine2()
        {
            QueryNormalizer2.RegisterResourceResolver();
            DefaultIv = new byte[] { 166, 166, 166, 166, 166, 166, 166, 166 };
        }

        /// <summary>
        /// Writes value most significant byte first by filling buffer from offset+7 back to offset,
        /// so 0x0102 becomes 00 00 00 00 00 00 01 02. The caller must leave room for eight bytes
        /// from offset.
        /// </summary>
        private static void WriteBigEndian(ulong value, byte[] buffer, int offset)
        {
            for (int index = 7; index >= 0; index--)
            {
                buffer[offset + index] = (byte) (value & 0xFF);
                value >>= 8;
            }
        }

        /// <summary>
        /// Wraps with DefaultIv as the register.
        /// </summary>
        public byte[] EncryptBlocks(byte[] key, byte[] input, int inputOffset, int inputCount)
        {
            return ProcessBlocks(key, null, input, inputOffset, inputCount);
        }

        public byte[] ProcessBlocks(byte[] key, byte[] iv, byte[] input, int inputOffset, int inputCount)
        {
            if (iv == null || iv.Length == 0)
            {
                iv = DefaultIv;
            }

            // inputCount is data only, so at least two 8-byte units are required here, and an
            // explicit IV must be exactly 8 bytes.
            if (inputCount < 16 || inputCount % 8 != 0 || iv.Length != 8)
            {
                throw new CryptographicException(ReturnValueCommand.DecodeTableEntry(1079321395, 18, 8, 12L));
            }

            BlockCipher2 cipher = new BlockCipher2();
            // No padding and ECB mode make every TransformBlock call map exactly 16 bytes to 16
            // bytes with no chaining between calls.
            EmptyRowsResultSet.ApplyPadding<SymmetricAlgorithm>(cipher, PaddingMode.None, 263, 272);
            ScriptLanguageService.ConfigureCipher<SymmetricAlgorithm>(cipher, CipherMode.ECB, 400, 399);
            cipher.SetKeyBytes(key);
            ICryptoTransform encryptor = (ICryptoTransform) EncryptorFactory.CreateEncryptor<SymmetricAlgorithm>(cipher, 'Z', '\'');

            // output[0..7] is the running register and output[8..] holds the n data units, which
            // are rewritten in place on every round.
            byte[] output = new byte[inputCount + 8];
            byte[] block = new byte[16];
            int blockCount = inputCount / 8;
            ByteArrayBridge.CopyArray<Array, Array>(iv, 0, output, 0, 8, 397, 458);
            ByteArrayBridge.CopyArray<Array, Array>(input, inputOffset, output, 8, inputCount, 403, 468);

            // This performs 6n steps. Each step encrypts register||unit, stores the low half back
            // as the unit, and sets the register to the high half XOR t, where t = index +
            // n*round. For a 24-byte input n = 3, so unit 2 in round 1 uses t = 2 + 3*1 = 5.
            for (int round = 0; round <= 5; round++)
            {
                for (int index = 1; index <= blockCount; index++)
                {
                    ByteArrayBridge.CopyArray<Array, Array>(output, 0, block, 0, 8, 33, 102);
                    ByteArrayBridge.CopyArray<Array, Array>(output, index * 8, block, 8, 8, 103, 32);
                    encryptor.TransformBlock(block, 0, block.Length, block, 0);
                    // Overwriting the register is safe here because it was copied into block
                    // before the transform. The XOR loop below then leaves the register holding
                    // the encrypted high half XOR t.
                    WriteBigEndian((ulong) (index + blockCount * round), output, 0);
                    for (int position = 0; position < 8; position++)
                    {
                        output[position] ^= block[position];
                    }
                    ByteArrayBridge.CopyArray<Array, Array>(block, 8, output, index * 8, 8, 875, 812);
                }
            }

            return output;
        }

        /// <summary>
        /// Unwraps and checks the result against DefaultIv.
        /// </summary>
        public byte[] DecryptBlocks(byte[] key, byte[] input, int inputOffset, int inputCount)
        {
            return ProcessBlocksReverse(key, null, input, inputOffset, inputCount);
        }

        public byte[] ProcessBlocksReverse(byte[] key, byte[] iv, byte[] input, int inputOffset, int inputCount)
        {
            if (iv == null || iv.Length == 0)
            {
                iv = DefaultIv;
            }

            // inputCount here includes the 8-byte register, so a valid wrapped input of at least
            // two units is 24 bytes or more.
            if (inputCount < 16 || inputCount % 8 != 0 || iv.Length != 8)
            {
                throw new CryptographicException(ReturnValueCommand.DecodeTableEntry(1079321403, 4, 0, 6L));
            }

            SymmetricCipherBase cipher = new BlockCipher2();
            EmptyRowsResultSet.ApplyPadding<SymmetricAlgorithm>(cipher, PaddingMode.None, 915, 900);
            ScriptLanguageService.ConfigureCipher<SymmetricAlgorithm>(cipher, CipherMode.ECB, 200, 215);
            cipher.SetKeyBytes(key);
            ICryptoTransform decryptor = (ICryptoTransform) MelmeTro.core.ServiceForm.CreateDecryptor<SymmetricAlgorithm>(cipher, '9', 102);

            // The register is dropped from the result, which is inputCount - 8 bytes. The register
            // starts as the first eight input bytes.
            byte[] output = new byte[inputCount - 8];
            byte[] register = new byte[8];
            byte[] block = new byte[16];
            int blockCount = inputCount / 8 - 1;
            ByteArrayBridge.CopyArray<Array, Array>(input, inputOffset, register, 0, 8, 469, 402);
            ByteArrayBridge.CopyArray<Array, Array>(input, inputOffset + 8, output, 0, output.Length, 17, 86);

            // Steps run in exact reverse of ProcessBlocks, rounds 5 to 0 and units n to 1, so
            // every t matches the one used when wrapping. Each step XORs t into the register,
            // decrypts register||unit, keeps the high half as the new register and stores the low
            // half as the unit.
            for (int round = 5; round >= 0; round--)
            {
                for (int index = blockCount; index > 0; index--)
                {
                    WriteBigEndian((ulong) (index + blockCount * round), block, 0);
                    for (int position = 0; position < 8; position++)
                    {
                        block[position] ^= register[position];
                    }
                    ByteArrayBridge.CopyArray<Array, Array>(output, (index - 1) * 8, block, 8, 8, 528, 599);
                    decryptor.TransformBlock(block, 0, block.Length, block, 0);
                    ByteArrayBridge.CopyArray<Array, Array>(block, 0, register, 0, 8, 335, 264);
                    ByteArrayBridge.CopyArray<Array, Array>(block, 8, output, (index - 1) * 8, 8, 227, 164);
                }
            }

            // Any byte of the final register that differs from the IV throws, so no unwrapped data
            // is returned on a mismatch.
            for (int position = 0; position < 8; position++)
            {
                if (iv[position] != register[position])
                {
                    throw new CryptographicException(ReturnValueCommand.DecodeTableEntry(1079321384, 20, 5, 7L));
                }
            }

            return output;
        }
    }

    internal sealed class KeyIvPair
    {
        public byte[] Key;
        public byte[] Iv;

        static KeyIvPair()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

    internal class CipherAlgorithm2 : SymmetricCipherBase
    {
        static CipherAlgorithm2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Keys may be 1 to 448 bits in 1-bit steps, and the only block size is 64 bits. The
        /// defaults are a 128-bit key, CBC mode and no padding.
        /// </summary>
        public CipherAlgorithm2()
        {
            LegalKeySizesValue = new KeySizes[] { new KeySizes(1, 448, 1) };
            LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };

            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }

        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            IDisposable transform;

            // Mode, padding and feedback size are passed by value, so changing these properties
            // later does not alter a transform that already exists.
            transform = new DecryptionTransform(key, iv, ModeValue,
                PaddingValue, FeedbackSizeValue);

            return (transform as ICryptoTransform);
        }

        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            IDisposable transform;

            transform = new EncryptionTransform(key, iv, ModeValue,
                PaddingValue, FeedbackSizeValue);

            return (transform as ICryptoTransform);
        }

        public override void GenerateKey()
        {
            // The key length follows KeySizeValue, so the default 128 bits gives 16 random bytes.
            // GenerateIV likewise gives 64/8 = 8 bytes.
            SetKeyBytes(CryptoHelpers.CreateRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            SetIVBytes(CryptoHelpers.CreateRandomBytes(BlockSizeValue / 8));
        }

        public override void SetKeyBytes(byte[] key)
        {
            base.SetKeyBytes(key);
        }
    }

    /// <summary>
    /// Expands the key once when constructed, then hands InputBuffer and the five tables to
    /// CipherHelper.EncryptBlock for each block.
    /// </summary>
    internal sealed class EncryptionTransform : BlockCipherTransform
    {
        private uint[] substitutionBox;
        private VariancePopFunction.HashState state;

        static EncryptionTransform()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal EncryptionTransform(byte[] key, byte[] iv, CipherMode mode,
            PaddingMode padding, int feedbackSize)
            : base(iv, 8, 8, mode, padding, feedbackSize)
        {
            // ExpandKey fills these tables, so they must be allocated at these sizes before it
            // runs: 18 words for the first and 256 for each of the other four.
            state.Words = new uint[18];
            base.InverseKeys = new uint[256];
            state.Block = new uint[256];
            substitutionBox = new uint[256];
            state.Digest = new uint[256];

            CipherHelper.ExpandKey(key, state.Words, base.InverseKeys, state.Block, substitutionBox, state.Digest);

            ReuseEnabled = true;
            MultiBlockEnabled = true;
        }

        protected override void EncryptBlock()
        {
            CipherHelper.EncryptBlock(InputBuffer, state.Words, base.InverseKeys, state.Block, substitutionBox, state.Digest);
        }
    }

    internal sealed class DecryptionTransform : ModeTransformBase
    {
        private uint[] substitutionBox;
        private EvdeFen.Functions.FILEMODIFIEDTIME.SubkeyTable subkeys;

        static DecryptionTransform()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal DecryptionTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding,
            int feedbackSize)
            : base(iv, 8, 8, mode, padding, feedbackSize)
        {
            // These are the same five tables as in EncryptionTransform, filled by the same
            // ExpandKey call, so both directions use identical key material.
            subkeys = new EvdeFen.Functions.FILEMODIFIEDTIME.SubkeyTable();
            subkeys.PArray = new uint[18];
            this.InverseKeys = new uint[256];
            Workspace = new uint[256];
            substitutionBox = new uint[256];
            subkeys.SBox = new uint[256];

            CipherHelper.ExpandKey(key, subkeys.PArray, this.InverseKeys, Workspace, substitutionBox, subkeys.SBox);

            ReuseEnabled = true;
            MultiBlockEnabled = true;
        }

        protected override void ProcessBlock()
        {
            // CFB and OFB only ever run the block cipher forward to produce keystream, so
            // decryption in those modes calls CipherHelper.EncryptBlock. Every other mode uses
            // CipherHelper.DecryptBlock.
            if ((Mode != CipherMode.CFB))
            {
                if ((Mode != CipherMode.OFB))
                {
                    CipherHelper.DecryptBlock(InputBuffer, subkeys.PArray, this.InverseKeys, Workspace, substitutionBox, subkeys.SBox);
                    return;
                }
            }
            CipherHelper.EncryptBlock(InputBuffer, subkeys.PArray, this.InverseKeys, Workspace, substitutionBox, subkeys.SBox);
        }
    }
}
