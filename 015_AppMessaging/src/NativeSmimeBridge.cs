/*
 * Holds the SmimeProcessor it is built with and offers one method per message operation, with
 * ReadAll draining a ByteStream into a byte array and SignAndEncrypt composing Sign and Encrypt
 * through memory buffers.
 */
namespace App.Messaging {
    internal sealed class NativeSmimeBridge {
        private SmimeProcessor processor;

        public NativeSmimeBridge(SmimeProcessor owner) {
            processor = owner;
        }

        protected internal void Initialize() {
        }

        public static byte[] ReadAll(ByteStream input) {
            ByteBuffer4 buffer = new ByteBuffer4();
            int count = 0;
            // Reads in 64 KiB chunks until Read returns 0 or less, so the whole input is held in
            // memory at once.
            byte[] chunk = new byte[65536];
            try {
                while ((count = input.Read(chunk)) > 0) {
                    buffer.AppendRange(chunk, 0, count);
                }
            } catch (System.IO.IOException ex) {
                throw new CodedException(ex);
            }
            return buffer.ToArray();
        }

        protected internal void Release() {
        }

        public void Decrypt(ByteStream input,ByteStream output,ObjectList inputItems,ObjectList outputItems) {
        }

        public void Verify(ByteStream input,ByteStream output,ObjectList inputItems,ObjectList outputItems) {
        }

        public void DecryptAndVerify(ByteStream input,ByteStream output,ObjectList inputItems,ObjectList outputItems) {
        }

        public void Sign(ByteStream input,ByteStream output,ObjectList inputItems,ObjectList outputItems) {
        }

        public void Encrypt(ByteStream input,ByteStream output,ObjectList inputItems,ObjectList outputItems) {
        }

        public void SignAndEncrypt(ByteStream input,ByteStream output,ObjectList inputItems,ObjectList outputItems) {
            // The signed message is buffered in full, and Sign must finish before Encrypt reads
            // those bytes back.
            MemoryOutputStream signedOutput = new MemoryOutputStream();
            ObjectList signedItems = new ObjectList();
            // Items produced by Sign become the input items for Encrypt, so the caller's
            // inputItems are seen only by Sign.
            Sign(input, signedOutput, inputItems, signedItems);
            MemoryByteInputStream signedInput = new MemoryByteInputStream(signedOutput.ToArray());
            Encrypt(signedInput, output, signedItems, outputItems);
        }
    }
}
