/*
 * Supplies the per-mode loops that turn input into output using a derived class's ProcessBlock,
 * which transforms InputBuffer in place. Each loop moves a block or byte into InputBuffer, calls
 * ProcessBlock, XORs or copies the result out, and keeps the chaining value in IV so later calls
 * continue the stream. TransformFinalBlock chooses the final-block path: a single ProcessBlock
 * over the whole input when FinalBlockPending is set, ciphertext stealing for CTS, or the mode
 * loop followed by padding removal. IV and InputBuffer are shared state, so calls on one instance
 * must run in order.
 */
namespace DataAccess {
    using System;
    using System.Security.Cryptography;

    internal abstract class ModeTransformBase : SymmetricTransformBase {
        internal uint[] RoundKeys;
        internal int Rounds;
        internal HashState Engine;
        internal byte[] Pending;
        internal int Offset;
        internal uint[] InverseKeys;
        internal uint[] Workspace;

        protected abstract void ProcessBlock();

        protected ModeTransformBase(byte[] array, int PTextLength, int CTextLength, CipherMode mode, PaddingMode padding, int feedbackSize)
            : base(array, PTextLength, CTextLength, mode, padding, feedbackSize) {
        }

        /// <summary>
        /// Each block is independent. count must be a multiple of InputBlockBytes, or the final
        /// copy reads past the data.
        /// </summary>
        protected override void ProcessEcbBlock(byte[] cypherText, int cypherOffSet, int count, byte[] plainText, int plainOffSet) {
            while (count > 0) {
                Buffer.BlockCopy(cypherText, cypherOffSet, InputBuffer, 0, InputBlockBytes);
                cypherOffSet += InputBlockBytes;
                ProcessBlock();
                Buffer.BlockCopy(InputBuffer, 0, plainText, plainOffSet, InputBlockBytes);

                plainOffSet += InputBlockBytes;
                count -= InputBlockBytes;
            }
        }

        /// <summary>
        /// After each block is transformed, the previous IV is XORed in and the consumed input
        /// block becomes the next IV.
        /// </summary>
        protected override void ProcessCbcBlock(byte[] cypherText, int cypherOffSet, int count, byte[] plainText, int plainOffSet) {
            while (count > 0) {
                Buffer.BlockCopy(cypherText, cypherOffSet, InputBuffer, 0, InputBlockBytes);
                ProcessBlock();
                for (int num = 0; num < InputBlockBytes; num++) {
                    InputBuffer[num] ^= IV[num];
                    // This reads the input before plainText is written, so it still works when
                    // both buffers are the same array.
                    IV[num] = cypherText[cypherOffSet++];
                }

                Buffer.BlockCopy(InputBuffer, 0, plainText, plainOffSet, InputBlockBytes);

                plainOffSet += InputBlockBytes;
                count -= InputBlockBytes;
            }
        }

        /// <summary>
        /// The transformed block is never replaced by input, so each call to ProcessBlock runs on
        /// its own earlier output; input only changes what is XORed with the output. The final
        /// state is saved into IV.
        /// </summary>
        protected override void ProcessCfbBlock(byte[] cypherText, int cypherOffSet, int count, byte[] plainText, int plainOffSet) {
            Buffer.BlockCopy(IV, 0, InputBuffer, 0, InputBlockBytes);
            while (count > 0) {
                ProcessBlock();
                // The result is used as the number of bytes taken from this transformed block.
                int i = TableBuilder.ComputeSlot(count, InputBlockBytes, 630, '\u0217');
                for (int num = 0; num < i; num++) {
                    plainText[plainOffSet++] = (byte)(InputBuffer[num] ^ cypherText[cypherOffSet++]);
                    count--;
                }
            }

            Array.Copy(InputBuffer, 0, IV, 0, InputBlockBytes);
        }

        /// <summary>
        /// Runs one byte per ProcessBlock call: the 16-byte register is copied to array,
        /// transformed, and its first byte is XORed with one input byte.
        /// </summary>
        protected override void ProcessOfbBlock(byte[] cypherText, int cypherOffSet, int count, byte[] plainText, int plainOffSet) {
            Buffer.BlockCopy(IV, 0, InputBuffer, 0, InputBlockBytes);
            byte[] array = new byte[InputBlockBytes];
            while (count > 0) {
                Buffer.BlockCopy(InputBuffer, 0, array, 0, InputBlockBytes);
                ProcessBlock();
                plainText[plainOffSet++] = (byte)(InputBuffer[0] ^ cypherText[cypherOffSet++]);
                count--;
                // The register then moves one byte left and takes the transformed byte as its last
                // byte. For example, with register r0..r15, the new register is r1..r15 followed
                // by E[0].
                InputBuffer[InputBlockBytes - 1] = InputBuffer[0];
                Buffer.BlockCopy(array, 1, InputBuffer, 0, InputBlockBytes - 1);
            }

            Array.Copy(InputBuffer, 0, IV, 0, InputBlockBytes);
        }

        /// <summary>
        /// Same one-byte shift as the OFB loop, except the byte shifted in is the input byte rather
        /// than the transformed byte, so the output depends on earlier input.
        /// </summary>
        protected override void EncryptBlockCore(byte[] cypherText, int cypherOffSet, int count, byte[] plainText, int plainOffSet) {
            Buffer.BlockCopy(IV, 0, InputBuffer, 0, InputBlockBytes);
            byte[] array = new byte[InputBlockBytes];
            while (count > 0) {
                Buffer.BlockCopy(InputBuffer, 0, array, 0, InputBlockBytes);
                ProcessBlock();
                byte b = (byte)(InputBuffer[0] ^ cypherText[cypherOffSet]);
                // The input byte is read before plainText is written, so passing the same buffer
                // for both is handled.
                InputBuffer[InputBlockBytes - 1] = cypherText[cypherOffSet++];
                plainText[plainOffSet++] = b;
                count--;
                Buffer.BlockCopy(array, 1, InputBuffer, 0, InputBlockBytes - 1);
            }

            Array.Copy(InputBuffer, 0, IV, 0, InputBlockBytes);
        }

        /// <summary>
        /// Each transformed byte is XORed with input, and InputBuffer then takes the input byte, so
        /// the next ProcessBlock call runs on the previous block of input.
        /// </summary>
        protected override void ProcessCtsBlock(byte[] cypherText, int cypherOffSet, int count, byte[] plainText, int plainOffSet) {
            Buffer.BlockCopy(IV, 0, InputBuffer, 0, InputBlockBytes);
            while (count > 0) {
                ProcessBlock();
                int num = TableBuilder.ComputeSlot(count, InputBlockBytes, 746, '\u028B');
                for (int i = 0; i < num; i++) {
                    byte b = (byte)(InputBuffer[i] ^ cypherText[cypherOffSet]);
                    InputBuffer[i] = cypherText[cypherOffSet++];
                    plainText[plainOffSet++] = b;
                    count--;
                }
            }

            Array.Copy(InputBuffer, 0, IV, 0, InputBlockBytes);
        }

        /// <summary>
        /// Transforms the whole range with one ProcessBlock call. InputBuffer is resized to count,
        /// which later calls inherit.
        /// </summary>
        protected override void DecryptBlockCore(byte[] plainText, int plainOffSet, int count, byte[] cypherText, int cypherOffSet) {
            if (InputBuffer == null || InputBuffer.Length != count) {
                InputBuffer = new byte[count];
            }

            Buffer.BlockCopy(plainText, plainOffSet, InputBuffer, 0, count);
            ProcessBlock();
            Buffer.BlockCopy(InputBuffer, 0, cypherText, cypherOffSet, count);
        }

        /// <summary>
        /// Ciphertext stealing for a final run longer than one block but not longer than two. For
        /// example, with 20 buffered bytes, the last 4 are a partial block.
        /// </summary>
        protected override byte[] PadFinalBlock(byte[] inputBuffer, int offset, int count) {
            byte[] array4 = new byte[count + BufferedCount];
            int num = BufferAndTransform(inputBuffer, offset, count, array4, 0);
            // At most one block buffered leaves nothing to steal, so this throws.
            if (BufferedCount <= InputBlockBytes) {
                throw new Exception(MelmeTro.core.ConnectionOption.DecodeString(0, 1116045990, 7));
            }

            // The IV is saved because ProcessCbcBlock overwrites it. The first block is decrypted
            // with the partial tail, padded with zeros, as its IV.
            byte[] savedIv = new byte[InputBlockBytes];
            Buffer.BlockCopy(IV, 0, savedIv, 0, InputBlockBytes);
            Buffer.BlockCopy(OutputBuffer, InputBlockBytes, IV, 0, BufferedCount - InputBlockBytes);
            for (int i = BufferedCount - InputBlockBytes; i < InputBlockBytes; i++) {
                IV[i] = 0;
            }

            byte[] array = new byte[InputBlockBytes];
            // In the 20-byte example, array now holds the 4 final output bytes first and the 12
            // stolen input bytes after them.
            ProcessCbcBlock(OutputBuffer, 0, InputBlockBytes, array, 0);
            Buffer.BlockCopy(savedIv, 0, IV, 0, InputBlockBytes);

            byte[] array3 = new byte[InputBlockBytes];
            Buffer.BlockCopy(OutputBuffer, InputBlockBytes, array3, 0, BufferedCount - InputBlockBytes);
            // The tail plus the 12 stolen bytes make a full block, which is decrypted with the
            // real IV to give the second-to-last output block.
            Buffer.BlockCopy(array, BufferedCount - InputBlockBytes, array3, BufferedCount - InputBlockBytes, (2 * InputBlockBytes) - BufferedCount);
            byte[] array2 = new byte[InputBlockBytes];
            ProcessCbcBlock(array3, 0, InputBlockBytes, array2, 0);

            // Output is the earlier blocks, then that block, then the short last block: num + 16 +
            // 4 bytes in the example.
            byte[] alloc = new byte[num + BufferedCount];
            Buffer.BlockCopy(array4, 0, alloc, 0, num);
            Buffer.BlockCopy(array2, 0, alloc, num, array2.Length);
            Array.Copy(array, 0, alloc, num + array2.Length, BufferedCount - InputBlockBytes);
            return alloc;
        }

        public virtual void ApplyIv(byte[] iv, byte[] key, byte[] numArray, int startAt) {
        }

        /// <summary>
        /// Throws if the range goes past the end of inputBuffer.
        /// </summary>
        public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputLength) {
            if (inputOffset + inputLength > inputBuffer.Length) {
                throw new Exception(DaemonDataSourceFactory.ResolveName('2', 1, 1485170725, typeof(EvdeFen.Sql.SqlXmlStatement)));
            }

            if (FinalBlockPending) {
                byte[] block = new byte[inputLength];
                DecryptBlockCore(inputBuffer, inputOffset, inputLength, block, 0);
                return block;
            }

            if (Mode == CipherMode.CTS) {
                return PadFinalBlock(inputBuffer, inputOffset, inputLength);
            }

            // Block modes other than CFB and OFB need whole blocks. CFB and OFB return at once and
            // never strip padding.
            if (Mode != CipherMode.CFB && Mode != CipherMode.OFB && inputLength % InputBlockBytes != 0) {
                throw new Exception(ResponseParser.DecodeStringFromTable(6, 851926882, '+'));
            }

            byte[] output = new byte[inputLength];
            ProcessInputBlocks(inputBuffer, inputOffset, inputLength, output, 0);
            if (Mode == CipherMode.CFB || Mode == CipherMode.OFB) {
                return output;
            }

            // num is the count of padding bytes to drop. Modes not listed here, such as None,
            // leave it at 0.
            int num = 0;
            PaddingMode paddingMode = Padding;
            switch (paddingMode) {
                case PaddingMode.PKCS7:
                case PaddingMode.ISO10126:
                    // The last byte gives the padding length. For example, a final byte of 0x05
                    // removes 5 bytes.
                    num = output.Length > 0 ? output[output.Length - 1] : 0;
                    break;
                case PaddingMode.Zeros:
                    // Counts trailing zero bytes, and stops at the start of the buffer if every
                    // byte is zero.
                    while (num < output.Length && output[output.Length - (1 + num)] == 0) {
                        num++;
                    }
                    break;
                case PaddingMode.ANSIX923:
                    num = output.Length > 0 ? output[output.Length - 1] : 0;
                    break;
            }

            // A length byte larger than the output is rejected with an exception rather than
            // trimmed.
            if (num > output.Length) {
                throw new CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(5, 1116046272, 4));
            }

            if (num > 0) {
                byte[] array = new byte[output.Length - num];
                Buffer.BlockCopy(output, 0, array, 0, array.Length);
                output = array;
            }

            return output;
        }
    }
}
