/*
 * Implements ElGamal-style public-key encryption over a Diffie-Hellman group: a prime modulus, a
 * generator, a private exponent and the public value g^x mod p. Keys come either from
 * GenerateKeys, which runs lazily the first time key material is read, or from WriteKeyBlock,
 * which imports them. Encrypt pads a message into one modulus-sized number and returns two blocks,
 * g^k and m·y^k. Decrypt reverses this with the private exponent and strips the padding.
 * SecureRandom feeds the key generator with bytes from RandomNumberGenerator.
 */
using System;
using System.Text;

using System.Security.Cryptography;
using Community.CsharpSqlite;
using System.Security.Cryptography.X509Certificates;

namespace DataAccess {
    internal sealed class DiffieHellmanManaged : KeyAlgorithmBase {
        private BigNumber prime = null;
        private BigNumber generator = null;
        private Community.CsharpSqlite.SQLiteClient.SqliteException.ValueHolder publicKey = new Community.CsharpSqlite.SQLiteClient.SqliteException.ValueHolder();
        private BigNumber privateKey = (BigNumber)null;

        /// <summary>
        /// A static constructor runs once, before the first instance or static member of this type
        /// is used.
        /// </summary>
        static DiffieHellmanManaged() {
            QueryNormalizer2.RegisterResourceResolver();
        }
        
        public DiffieHellmanManaged()
            : this(false) {
        }
        public DiffieHellmanManaged(bool checkKeySize) {
            this.publicKey.Value = null;
            this.IsReady = false;
            // IsReady holds checkKeySize; WriteKeyBlock reads it to decide whether an imported
            // prime's bit length is checked against the legal sizes.
            this.IsReady = checkKeySize;
            // Legal sizes run from 512 to 4096 bits in steps of 64, and the default is 1024.
            this.LegalKeySizesValue = new KeySizes[] { new KeySizes(512, 4096, 64) };
            base.KeySizeValue = 1024;
        }
        
        public override byte[] JoinBlocks(byte[][] blocks) {
            return (byte[])this.Decrypt(blocks);
        }
        public override byte[][] SplitBlocks(byte[] data) {
            return this.Encrypt(data);
        }
        /// <summary>
        /// Key material uses these slots: Salt holds the prime, Iv the generator, Nonce the public
        /// value and Padding the private exponent. If no keys exist yet, a full-length exponent is
        /// generated first.
        /// </summary>
        public override KeyMaterial ReadKeyBlock(bool includePrivateKey) {
            if (this.generator == null) {
                this.GenerateKeys(true);
            }
            KeyMaterial keyMaterial = new KeyMaterial();
            keyMaterial.Salt = CryptoHelpers.GetBytesFromBigInt(this.prime);
            keyMaterial.Iv = CryptoHelpers.GetBytesFromBigInt(this.generator);
            keyMaterial.Nonce = CryptoHelpers.GetBytesFromBigInt(this.publicKey.Value);
            if (includePrivateKey) {
                keyMaterial.Padding = CryptoHelpers.GetBytesFromBigInt(this.privateKey);
            }
            return keyMaterial;
        }
        public KeyMaterial GetKeyMaterial(bool includePrivateKey, bool fullExponent) {
            var result = default(KeyMaterial);
            // This step must come before ReadKeyBlock. If it is skipped, ReadKeyBlock would
            // generate keys with a full exponent instead of the shorter size from GetExponentSize.
            if (this.generator == null && !fullExponent) {
                this.GenerateKeys(false);
            }
            result = this.ReadKeyBlock(includePrivateKey);
            return result;
        }
        public override void WriteKeyBlock(KeyMaterial keyMaterial) {
            if (keyMaterial.Salt == null) {
                throw new CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(2, 1116052532, 7));
            }
            BigNumber newPrime = new BigNumber(1, keyMaterial.Salt);
            // A prime whose IntValue is 0 is rejected, and so is material with no generator or
            // public value.
            if (newPrime.IntValue() == 0 || keyMaterial.Iv == null || keyMaterial.Nonce == null) {
                throw new CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(2, 1116052532, 7));
            }
            if (this.IsReady && !CryptoHelpers.IsValidKeySize(LegalKeySizesValue, newPrime.BitCount())) {
                CryptoHelpers.ValidateKeySizes(LegalKeySizesValue);
            }
            // The key size follows the imported prime's actual bit length, not the previous
            // setting.
            base.KeySizeValue = newPrime.BitCount();
            this.prime = newPrime;
            this.generator = new BigNumber(1, keyMaterial.Iv);
            if (keyMaterial.Nonce != null) {
                this.publicKey.Value = new BigNumber(1, keyMaterial.Nonce);
            }
            // When no private exponent is supplied, the old one is kept, so Decrypt may still use
            // it.
            if (keyMaterial.Padding != null) {
                this.privateKey = new BigNumber(1, keyMaterial.Padding);
            }
        }
        ~DiffieHellmanManaged()
        {
            this.Dispose(false);
        }
        protected override void Dispose(bool disposing)
        {
        }
        public override string KeyExchangeAlgorithm
        {
            get
            {
                return null;
            }
        }
        public override string SignatureAlgorithm
        {
            get
            {
                return (string)TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.BulkWriteOptions), 3, 1094128879);
            }
        }
        private byte[] Decrypt(byte[][] blocks) {
            if (blocks == null) {
                throw new ArgumentNullException(ResponseParser.DecodeStringAlternate(0, 333546225, '\u000E'));
            }
            if (blocks.Length != 2) {
                throw new CryptographicException(nsoftware.IPWorks.ECertMgr.DecodeString(9, 3, 675225721));
            }
            if (this.generator == null) {
                throw new CryptographicException(nsoftware.IPWorks.ECertMgr.DecodeString(15, 2, 675225751));
            }
            if (this.privateKey == null) {
                throw new CryptographicException(nsoftware.IPWorks.ECertMgr.DecodeString(8, 8, 675225791));
            }
            // The byte length is rounded up from the bit count, so a 1024-bit prime gives
            // (1024+7)/8 = 128 bytes.
            int size = (this.prime.BitCount() + 7) / 8;
            BigNumber first = new BigNumber(1, blocks[0]);
            BigNumber second = new BigNumber(1, blocks[1]);
            // Raising the first block to p-1-x works as multiplying by (g^k)^-x, because a^(p-1) =
            // 1 mod p for a prime p. Multiplying by the second block, m·y^k, therefore leaves m.
            BigNumber shared = first.ModPow(this.prime.Subtract(BigNumber.One).Subtract(this.privateKey), this.prime);
            shared = shared.Multiply(second).Mod(this.prime);
            byte[] decoded = shared.GetBytes();
            if (decoded.Length > size) {
                throw new CryptographicException(ResponseParser.DecodeStringFromTable(2, 851926209, '\u0019'));
            }
            if (decoded[0] > 2) {
                object message = DaemonDataSourceFactory.ResolveName('\u009F', 0, 1485171567, typeof(ServerSettings));
                throw new CryptographicException(message as string);
            }
            // The scan starts after the leading byte and stops at the first zero, which separates
            // the padding from the data.
            int index = 1;
            while (index < decoded.Length && decoded[index] != 0) {
                index++;
            }
            // An index below 9 means fewer than eight nonzero padding bytes came before the
            // separator.
            if (index < 9) {
                throw new CryptographicException(MelmeTro.Formatters.toitalic.DecodeString(991511158, '\t', 8));
            }
            if (index == decoded.Length) {
                throw new CryptographicException(ResponseParser.DecodeStringAlternate(1, 333546234, '\u0094'));
            }
            // The result is everything after the separator; for example, decoded length 127 with
            // separator at 116 yields 10 bytes.
            byte[] result = new byte[decoded.Length - index - 1];
            ByteArrayBridge.CopyBlock<Array, Array>(decoded, index + 1, result, 0, result.Length, 473, 414);
            return result;
        }
        public byte[][] Encrypt(byte[] data) {
            if (data == null) {
                throw new ArgumentNullException(ResponseParser.DecodeStringAlternate(4, 333546229, 'c'));
            }
            if (this.generator == null) {
                throw new CryptographicException(nsoftware.IPWorks.ECertMgr.DecodeString(6, 5, 675225744));
            }
            int size = (this.prime.BitCount() + 7) / 8;
            // At least 11 bytes are reserved for framing: two marker bytes, at least eight random
            // bytes and one zero separator. With a 128-byte modulus, at most 117 data bytes fit.
            if (data.Length > size - 11) {
                throw new CryptographicException(MelmeTro.core.MIMEPart.DecodeString(null, 1, '«', 278921520));
            }
            // Layout: byte 0 stays 0, byte 1 is 2, then random bytes, then a zero, then the data
            // at the end. For 10 bytes in 128: random bytes fill indexes 2..116, index 117 is the
            // separator and the data fills 118..127.
            byte[] padded = new byte[size];
            padded[1] = 2;
            CryptoHelpers.FillBytes(padded, 2, size - data.Length - 3);
            // Any zero among the random bytes is changed to 1, so the first zero Decrypt finds is
            // the separator.
            for (int index = 2; index < size - data.Length - 1; index++) {
                if (padded[index] == 0) {
                    padded[index] = 1;
                }
            }
            ByteArrayBridge.CopyBlock<Array, Array>(data, 0, padded, size - data.Length, data.Length, 933, 994);
            BigNumber message = new BigNumber(1, padded);
            BigNumber ephemeral = new BigNumber(1, CryptoHelpers.CreateRandomBytes(KeySizeValue - 1));
            // The ephemeral exponent is drawn again once if it is greater than p-1.
            if (ephemeral.CompareTo(this.prime.Subtract(BigNumber.One)) > 0) {
                ephemeral = new BigNumber(1, CryptoHelpers.CreateRandomBytes(KeySizeValue - 1));
            }
            byte[][] blocks = new byte[2][];
            // The first block is g^k mod p. The second is m·y^k mod p, where y is the public
            // value; only the holder of x can remove y^k.
            blocks[0] = this.generator.ModPow(ephemeral, this.prime).GetBytes();
            BigNumber shared = this.publicKey.Value.ModPow(ephemeral, this.prime);
            blocks[1] = message.Multiply(shared).Mod(this.prime).GetBytes();
            return blocks;
        }
        /// <summary>
        /// After Clear, ReadKeyBlock generates fresh keys, while Encrypt and Decrypt throw until
        /// keys exist again.
        /// </summary>
        public void Clear() {
            this.prime = null;
            this.generator = null;
            this.publicKey.Value = null;
            this.privateKey = null;
        }
        private void GenerateKeys(bool useFullExponent) {
            Random random = new SecureRandom();
            int exponentBits = KeySizeValue - 1;
            if (!useFullExponent) {
                exponentBits = this.GetExponentSize(KeySizeValue);
            }
            // The order value is sized by exponentBits: either KeySizeValue-1 or the shorter table
            // size from GetExponentSize.
            BigNumber order = new BigNumber(exponentBits, 100, random);
            this.prime = new BigNumber(KeySizeValue, 100, random);
            BigNumber squared;
            BigNumber power;
            // A generator is redrawn while either its square (by a random two-bit exponent) or its
            // power by order has an IntValue of 1.
            do {
                this.generator = new BigNumber(KeySizeValue / 2, random);
                squared = this.generator.ModPow(new BigNumber(2, random), this.prime);
                power = this.generator.ModPow(order, this.prime);
            } while (squared.IntValue() == 1 || power.IntValue() == 1);
            // The private exponent is redrawn until it is below p-1.
            do {
                this.privateKey = new BigNumber(KeySizeValue, random);
            } while (this.privateKey.CompareTo(this.prime.Subtract(BigNumber.One)) >= 0);
            this.publicKey.Value = this.generator.ModPow(this.privateKey, this.prime);
        }
        /// <summary>
        /// The exponent bit length grows stepwise with key size, for example 1024 → 165 and 2048 →
        /// 225. Above 5120 it is keySize/8+200, so 6144 → 968.
        /// </summary>
        private int GetExponentSize(int keySize) {
            if (keySize <= 512) return 119;
            if (keySize <= 768) return 145;
            if (keySize <= 1024) return 165;
            if (keySize <= 1280) return 183;
            if (keySize <= 1536) return 198;
            if (keySize <= 1792) return 212;
            if (keySize <= 2048) return 225;
            if (keySize <= 2304) return 237;
            if (keySize <= 2560) return 249;
            if (keySize <= 2816) return 249;
            if (keySize <= 3072) return 259;
            if (keySize <= 3328) return 269;
            if (keySize <= 3584) return 279;
            if (keySize <= 3840) return 288;
            if (keySize <= 4096) return 296;
            if (keySize <= 4352) return 305;
            if (keySize <= 4608) return 313;
            if (keySize <= 4864) return 320;
            if (keySize <= 5120) return 328;
            return keySize / 8 + 200;
        }

        /// <summary>
        /// This Random subclass takes all of its output from RandomNumberGenerator, so callers that
        /// expect a Random get cryptographic bytes.
        /// </summary>
        private sealed class SecureRandom : Random {
            private readonly RandomNumberGenerator source = RandomNumberGenerator.Create();

            protected override double Sample() {
                byte[] buffer = new byte[8];
                this.source.GetBytes(buffer);
                // Shifting 64 random bits right by 11 leaves 53 bits. Dividing by 2^53 gives a
                // double in [0,1); all ones gives (2^53-1)/2^53, just under 1.
                return (BitConverter.ToUInt64(buffer, 0) >> 11) / (double)(1UL << 53);
            }
            public override int Next() {
                return (int)(this.Sample() * int.MaxValue);
            }
            public override int Next(int maxValue) {
                return (int)(this.Sample() * maxValue);
            }
            public override int Next(int minValue, int maxValue) {
                // The range is computed in long so that maxValue minus minValue cannot overflow.
                // For example, int.MinValue to int.MaxValue gives 2^32-1.
                return minValue + (int)(this.Sample() * ((long)maxValue - minValue));
            }
            public override void NextBytes(byte[] buffer) {
                this.source.GetBytes(buffer);
            }
        }
    }
    
}
