/*
 * Two unrelated parts. PrimeGenerator sieves a window of the sequence start + step·i for terms
 * with no factor in a table of small primes, hands out the survivors in order, and slides the
 * window forward until it passes end. CbcCipher configures a 64-bit-block, 128-bit-key symmetric
 * algorithm whose SaltLength value serves as the round count. Its factory methods pass that count
 * to CbcEncryptor or CbcDecryptor, which load the key into four words and run the TeaCipher block
 * routines.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using static EvdeFen.Functions.DATE_FORMAT;

namespace DataAccess
{
    internal sealed class PrimeGenerator
    {
        /// <summary>
        /// Distance between consecutive terms; NextPrime returns PrimaryHandle + step·index.
        /// </summary>
        private BigNumber step;
        /// <summary>
        /// Next position in FlagTable to examine; NextPrime advances it past each value it returns.
        /// </summary>
        private int index;
        private LookupTables tables = new LookupTables();

        /// <summary>
        /// The small-prime table must be built before the first Sieve, because Sieve reads every
        /// entry of IndexTable.
        /// </summary>
        public PrimeGenerator(BigNumber start, BigNumber end, BigNumber step)
        {
            tables.IndexTable = new int[3511];
            tables.PrimaryHandle = start;
            tables.SecondaryHandle = end;
            this.step = step;
            index = 0;
            BuildSmallPrimes();
            Sieve();
        }

        /// <summary>
        /// Entry 0 is 1, then odd primes from 3 upward are stored. Candidates are trial-divided
        /// only by entries 1 through 53 at most; the largest of these already exceeds the square
        /// root of 32719.
        /// </summary>
        private void BuildSmallPrimes()
        {
            int divisorCount = 1;
            int count = 0;
            tables.IndexTable[count++] = 1;
            for (int candidate = 3; candidate <= 32719; candidate += 2)
            {
                int divisor = 1;
                while (divisor < divisorCount && candidate % tables.IndexTable[divisor] != 0)
                {
                    divisor++;
                }
                if (divisor == divisorCount)
                {
                    tables.IndexTable[count] = candidate;
                    // Caps the divisor count at 54 so trial division stops growing once enough
                    // primes exist.
                    divisorCount = 54 < count ? 54 : count;
                    count++;
                }
            }
        }

        /// <summary>
        /// Returns null once the window moves past SecondaryHandle. Results are terms with no
        /// factor in the table, not proven primes.
        /// </summary>
        public BigNumber NextPrime()
        {
            int candidate = index;
            while (candidate < tables.FlagTable.Length && tables.FlagTable[candidate])
            {
                candidate++;
            }
            index = candidate;
            // When the window is used up, start moves forward by one full window length and the
            // flags are rebuilt. The recursive call then scans the new window from index 0.
            if (index == tables.FlagTable.Length)
            {
                tables.PrimaryHandle = tables.PrimaryHandle.Add(step.Multiply(BigNumber.ValueOf((long)tables.FlagTable.Length)));
                if (tables.PrimaryHandle.CompareTo(tables.SecondaryHandle) <= 0)
                {
                    index = 0;
                    Sieve();
                    return NextPrime();
                }
                return null;
            }
            index++;
            return tables.PrimaryHandle.Add(step.Multiply(BigNumber.ValueOf((long)(index - 1))));
        }

        /// <summary>
        /// The window length is (end − start) / step + 1, capped at 32768 flags. Each table prime
        /// marks the positions that it divides.
        /// </summary>
        private void Sieve()
        {
            if (step.Equals(0))
            {
                throw new CryptographicException(ResponseParser.DecodeStringAlternate(0, 333547353, '\u000C'));
            }
            int count = tables.SecondaryHandle.Subtract(tables.PrimaryHandle).Divide(step).Add(BigNumber.One).IntValue();
            tables.FlagTable = new bool[count < 32768 ? count : 32768];
            for (int i = 0; i < 3511; i++)
            {
                BigNumber inverse = step.ModInverse(BigNumber.ValueOf((long)tables.IndexTable[i])) as BigNumber;
                MarkMultiples(tables.FlagTable, tables.IndexTable[i], tables.PrimaryHandle, step, inverse.IntValue());
            }
        }

        /// <summary>
        /// Offset solves start + increment·offset ≡ 0 (mod prime) as (−start)·inverse mod prime.
        /// For example, with start 10, increment 3 and prime 7: the remainder is 3, the inverse is
        /// 5, and the offset is (7 − 3)·5 % 7 = 6, giving 10 + 18 = 28. A non-positive inverse
        /// skips that prime.
        /// </summary>
        private void MarkMultiples(bool[] flags, int prime, BigNumber start, BigNumber increment, int inverse)
        {
            if (inverse <= 0)
            {
                return;
            }
            BigNumber remainder = start.Mod(BigNumber.ValueOf((long)prime)) as BigNumber;
            int offset = (prime - remainder.IntValue()) * inverse % prime;
            // For a start that fits in one 32-bit word, the first hit can be the prime itself. It
            // is skipped so that the prime is not struck from the sequence.
            if ((start.BitLength() + 31) / 32 <= 1 && start.Add(increment.Multiply(BigNumber.ValueOf((long)offset))).IntValue() == prime)
            {
                offset += prime;
            }
            while (offset < tables.FlagTable.Length)
            {
                flags[offset] = true;
                offset += prime;
            }
        }
    }
}

namespace DataAccess {
    internal partial class CbcCipher : SymmetricCipherBase {
        public CbcCipher() {
            LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
            LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
            // SaltLength holds the round count handed to both transforms, 64 by default.
            SaltLength = 64;
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }

        public override void GenerateKey() {
            SetKeyBytes(CryptoHelpers.CreateRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV() {
            SetIVBytes(CryptoHelpers.CreateRandomBytes(BlockSizeValue / 8));
        }

        /// <summary>
        /// Stores the round count used by transforms created after this call.
        /// </summary>
        public void SetRounds(int rounds) {
            SaltLength = rounds;
        }

        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv) {
            return new CbcDecryptor(key, iv, ModeValue, PaddingValue, SaltLength, FeedbackSizeValue);
        }

        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv) {
            return new CbcEncryptor(key, iv, ModeValue, PaddingValue, SaltLength, FeedbackSizeValue);
        }

        /// <summary>
        /// Resolves a property by name through reflection. name must be a string at run time for
        /// the cast to succeed.
        /// </summary>
        internal static PropertyInfo FindProperty<TName, TType>(TType type, TName name, BindingFlags flags, char key, short check) where TName : class where TType : Type {
            return type.GetProperty((string)(object)name, flags);
        }

        internal static void SuspendControlLayout<TControl>(TControl control, char key, char check) where TControl : Control {
            control.SuspendLayout();
        }
    }

    internal sealed class CbcEncryptor : BlockCipherTransform {
        private int rounds;
        private PipelineEncoder.WordTable keySchedule;

        internal CbcEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int rounds, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize) {
            keySchedule = new PipelineEncoder.WordTable();
            keySchedule.Words = new uint[4];
            TeaCipher.ReadKeyWords(key, keySchedule.Words);
            this.rounds = rounds;
            ReuseEnabled = true;
            MultiBlockEnabled = true;
        }

        protected override void EncryptBlock() {
            TeaCipher.EncryptBlock(InputBuffer, keySchedule.Words, rounds);
        }
    }

    internal sealed class CbcDecryptor : ModeTransformBase {
        private uint[] keyWords;
        private int rounds;

        internal CbcDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int rounds, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize) {
            keyWords = new uint[4];
            TeaCipher.ReadKeyWords(key, keyWords);
            this.rounds = rounds;
            ReuseEnabled = true;
            MultiBlockEnabled = true;
        }

        /// <summary>
        /// CFB and OFB produce their keystream with the forward cipher, so decryption in those
        /// modes still encrypts the feedback block.
        /// </summary>
        protected override void ProcessBlock() {
            if (Mode == CipherMode.CFB || Mode == CipherMode.OFB) {
                TeaCipher.EncryptBlock(InputBuffer, keyWords, rounds);
            } else {
                TeaCipher.DecryptBlock(InputBuffer, keyWords, rounds);
            }
        }
    }
}
