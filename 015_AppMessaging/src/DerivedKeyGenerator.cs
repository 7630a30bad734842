/*
 * Derives key bytes from a salt, a password hash and an iteration count by chaining HMAC calls
 * into 20-byte blocks. All three inputs come from the constructor or the setters and must be set
 * before DeriveKey, which builds one block per 20 bytes requested and trims the last block to fit.
 */
namespace App.Messaging
{
    internal sealed class DerivedKeyGenerator
    {
        internal byte[] salt;

        internal byte[] passwordHash;

        internal int spinCount;

        public DerivedKeyGenerator()
        {
        }

        public DerivedKeyGenerator(byte[] salt, byte[] passwordHash, int spinCount)
        {
            this.salt = salt;
            this.passwordHash = passwordHash;
            this.spinCount = spinCount;
        }

        public void SetSalt(byte[] value)
        {
            salt = value;
        }

        public void SetPasswordHash(byte[] value)
        {
            passwordHash = value;
        }

        public void SetSpinCount(int value)
        {
            spinCount = value;
        }

        private byte[] ComputeHmac(byte[] key, byte[] message)
        {
            return new HmacSha1(key).p(message);
        }

        private byte[] DeriveBlock(byte[] key, byte[] message, int blockIndex)
        {
            // The message gets a four-byte suffix that holds the 1-based block index in its last
            // byte; the other three bytes stay zero.
            byte[] input = new byte[message.Length + 4];
            ArrayUtil.Copy(message, 0, input, 0, message.Length);
            input[message.Length + 3] = (byte)blockIndex;
            byte[] current = input;
            byte[] block = new byte[20];
            for (int iteration = 1; iteration <= spinCount; iteration++)
            {
                // Each output is fed back in as the next message and XORed into block.
                current = ComputeHmac(key, current);
                for (int index = 0; index < current.Length; index++)
                {
                    block[index] ^= current[index];
                }
            }
            return block;
        }

        public byte[] DeriveKey(int length)
        {
            int blockSize = 20;
            // Ceiling division: length 45 gives 3 blocks, padding 15 and a last block of 5 bytes.
            int blockCount = 1 + (length - 1) / blockSize;
            int padding = blockSize * blockCount - length;
            int lastBlockLength = blockSize - padding;
            byte[] result = new byte[length];
            for (int blockIndex = 0; blockIndex < blockCount; blockIndex++)
            {
                // The salt serves as the HMAC key and the password hash as the message.
                byte[] block = this.DeriveBlock(salt, passwordHash, blockIndex + 1);
                int count = blockSize;
                if (blockIndex + 1 == blockCount)
                {
                    count = lastBlockLength;
                }
                ArrayUtil.Copy(block, 0, result, 20 * blockIndex, count);
            }
            return result;
        }
    }
}
