/*
 * Provides a 64-bit-block symmetric algorithm whose keys are screened against two fixed byte
 * tables before being accepted. Generated or supplied keys pass through ApplyKeyBytes, which
 * rejects any key whose first eight bytes match a table entry. Encryptors are DesEncryptor3
 * instances that expand the key into a 32-word schedule once and reuse it for every block, while
 * decryptors come from KeyedBlockTransform; both receive the algorithm's current mode and padding.
 */
using System.Security.Cryptography;

namespace DataAccess
{
    internal class DesAlgorithm3 : CipherAlgorithmBase
    {
        /// <summary>
        /// Runs once, before the first instance is created or any static member is used.
        /// </summary>
        static DesAlgorithm3()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public override void GenerateKey()
        {
            // KeySizeValue is 64, so this draws 8 random bytes; routing them through ApplyKeyBytes
            // means a random key matching a table throws instead of being retried.
            ApplyKeyBytes(CryptoHelper.CreateRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // Sized from FeedbackSizeValue, which is 64, so the IV is 8 bytes.
            ApplyIvBytes(CryptoHelper.CreateRandomBytes(FeedbackSizeValue / 8));
        }

        public override void ApplyKeyBytes(byte[] key)
        {
            // Validation runs before the base stores the key, so a rejected key leaves the
            // previous key in place.
            ValidateKey(key, 0);
            base.ApplyKeyBytes(key);
        }

        /// <summary>
        /// Both checks read bytes 0–7 whatever index is passed, so the key needs at least 8 bytes
        /// or indexing throws.
        /// </summary>
        protected static void ValidateKey(byte[] key, int index)
        {
            if (IsSemiWeakKeyAt(key, 0))
            {
                throw new CryptographicException(ResponseParser.DecodeStringFromTable(8, 851926863, '\u0082'));
            }

            if (IsWeakKeyAt(key, 0))
            {
                throw new CryptographicException(ResponseParser.DecodeStringFromTable(8, 851926863, '\u0082'));
            }
        }

        public static bool IsWeakKey(byte[] rgbKey)
        {
            return IsWeakKeyAt(rgbKey, 0);
        }

        /// <summary>
        /// Scans the 12-entry table and returns true on the first entry whose 8 bytes all equal
        /// key[index..index+7]; e.g. {1,254,1,254,1,254,1,254} matches the first row.
        /// </summary>
        public static bool IsWeakKeyAt(byte[] key, int index)
        {
            bool result = false;
            for (int i = 0; i < semiWeakKeys.Length; i++)
            {
                bool flag = true;
                for (int j = 0; j < 8; j++)
                {
                    if (semiWeakKeys[i][j] != key[j + index])
                    {
                        flag = false;
                        break;
                    }
                }

                if (flag)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        public static bool IsSemiWeakKey(byte[] rgbKey)
        {
            return IsSemiWeakKeyAt(rgbKey, 0);
        }

        /// <summary>
        /// Same scan as IsWeakKeyAt, but against the 4-entry table; {1,1,1,1,1,1,1,1} matches row
        /// 0.
        /// </summary>
        public static bool IsSemiWeakKeyAt(byte[] key, int index)
        {
            bool result = false;
            for (int i = 0; i < weakKeys.Length; i++)
            {
                bool flag = true;
                for (int j = 0; j < 8; j++)
                {
                    if (weakKeys[i][j] != key[j + index])
                    {
                        flag = false;
                        break;
                    }
                }

                if (flag)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        private static byte[][] semiWeakKeys = new byte[][]
        {
            new byte[] {1, 254, 1, 254, 1, 254, 1, 254},
            new byte[] {254, 1, 254, 1, 254, 1, 254, 1},
            new byte[] {31, 224, 31, 224, 14, 241, 14, 241},
            new byte[] {224, 31, 224, 31, 241, 14, 241, 14},
            new byte[] {1, 224, 1, 224, 1, 241, 1, 241},
            new byte[] {224, 1, 224, 1, 241, 1, 241, 1},
            new byte[] {31, 254, 31, 254, 14, 254, 14, 254},
            new byte[] {254, 31, 254, 31, 254, 14, 254, 14},
            new byte[] {1, 31, 1, 31, 1, 14, 1, 14},
            new byte[] {31, 1, 31, 1, 14, 1, 14, 1},
            new byte[] {224, 254, 224, 254, 241, 254, 241, 254},
            new byte[] {254, 224, 254, 224, 254, 241, 254, 241}
        };

        private static byte[][] weakKeys = new byte[][]
        {
            new byte[] {1, 1, 1, 1, 1, 1, 1, 1},
            new byte[] {254, 254, 254, 254, 254, 254, 254, 254},
            new byte[] {31, 31, 31, 31, 14, 14, 14, 14},
            new byte[] {224, 224, 224, 224, 241, 241, 241, 241}
        };

        public DesAlgorithm3()
        {
            // Key and block sizes are each limited to exactly 64 bits (8 bytes).
            LegalKeySizesValue = new[] {new KeySizes(64, 64, 0)};
            LegalBlockSizesValue = new[] {new KeySizes(64, 64, 0)};
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 64;
            ModeValue = CipherMode.CBC;
            // With no padding, input lengths must be whole multiples of the 8-byte block.
            PaddingValue = PaddingMode.None;
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new KeyedBlockTransform(rgbKey, rgbIV, ModeValue, PaddingValue);
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new DesEncryptor3(rgbKey, rgbIV, ModeValue, PaddingValue);
        }
    }

    internal sealed class DesEncryptor3 : CipherModeTransform
    {
        /// <summary>
        /// Filled once in the constructor and reused for every block.
        /// </summary>
        private uint[] keySchedule = new uint[32];

        static DesEncryptor3()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal DesEncryptor3(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            // Takes the key bytes from offset 0; the IV, mode and padding go to the base class.
            XteaKeyLoader.ExpandKey(key, 0, keySchedule);
            IsReusable = true;
            AllowsMultipleBlocks = true;
        }

        protected override void ProcessBlock()
        {
            // Each block is handed to EncryptBlock together with the schedule built in the
            // constructor.
            XteaKeyLoader.EncryptBlock(ChainBlock, keySchedule);
        }
    }
}
