/*
 * Groups plain holder types and two block transforms that share one key-schedule helper. The
 * holder classes bundle RegisterCell, Accumulator or byte-array fields that are created per
 * instance, and HashState gathers buffers, counters and flags under one object.
 * BlockCipherEncryptor and BlockCipherDecryptor each fill their own 52-entry ushort subkey array
 * once in the constructor and pass the IV, mode, padding and feedback size to their base class.
 * After that, each call to Transform runs KeySchedule.M on the inherited dmt with those subkeys.
 */
using Aggregates;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Aggregates
{
    /// <summary>
    /// Each holder instance creates its own cells in field initializers, so two instances never
    /// share a RegisterCell or Accumulator.
    /// </summary>
    internal sealed class TripleRegisterSet
    {
        public RegisterCell FirstRegister = new RegisterCell();

        public RegisterCell SecondRegister = new RegisterCell();

        public RegisterCell ThirdRegister = new RegisterCell();
    }

    internal sealed class QuadRegisterSet
    {
        public RegisterCell PrimaryRegister = new RegisterCell();

        public RegisterCell SecondaryRegister = new RegisterCell();

        public RegisterCell TertiaryRegister = new RegisterCell();

        public RegisterCell QuaternaryRegister = new RegisterCell();
    }

    internal sealed class QuadSlotSet
    {
        public RegisterCell FirstSlot = new RegisterCell();

        public RegisterCell SecondSlot = new RegisterCell();

        public RegisterCell ThirdSlot = new RegisterCell();

        public RegisterCell FourthSlot = new RegisterCell();
    }

    internal sealed class QuadWordSet
    {
        public RegisterCell LeadingWord = new RegisterCell();

        public RegisterCell FollowingWord = new RegisterCell();

        public RegisterCell ThirdWord = new RegisterCell();

        public RegisterCell TrailingWord = new RegisterCell();
    }

    internal sealed class DualAccumulatorPair
    {
        public Accumulator LowAccumulator = new Accumulator();

        public Accumulator HighAccumulator = new Accumulator();
    }

    internal sealed class FiveAccumulatorSet
    {
        public Accumulator FirstAccumulator = new Accumulator();

        public Accumulator SecondAccumulator = new Accumulator();

        public Accumulator ThirdAccumulator = new Accumulator();

        public Accumulator FourthAccumulator = new Accumulator();

        public Accumulator FifthAccumulator = new Accumulator();
    }

    internal sealed class FiveCounterSet
    {
        public Accumulator PrimaryCounter = new Accumulator();

        public Accumulator SecondaryCounter = new Accumulator();

        public Accumulator TertiaryCounter = new Accumulator();

        public Accumulator QuaternaryCounter = new Accumulator();

        public Accumulator QuinaryCounter = new Accumulator();
    }

    internal sealed class TripleAccumulator
    {
        public Accumulator FirstTripleAccumulator = new Accumulator();

        public Accumulator SecondTripleAccumulator = new Accumulator();

        public Accumulator ThirdTripleAccumulator = new Accumulator();
    }

    /// <summary>
    /// InnerSet nests a TripleAccumulator, so one bundle holds four newly created Accumulator
    /// objects in all.
    /// </summary>
    internal sealed class AccumulatorBundle
    {
        public TripleAccumulator InnerSet = new TripleAccumulator();

        public Accumulator BundleAccumulator = new Accumulator();
    }

    /// <summary>
    /// All four arrays start null and nothing in this class allocates them, so each has to be
    /// assigned before it is read.
    /// </summary>
    internal sealed class FourBufferSet
    {
        public byte[] InitialVector = null;

        public byte[] KeyBuffer = null;

        public byte[] DataBuffer = null;

        public byte[] OutputBuffer = null;
    }

    /// <summary>
    /// The array fields start null, while IsFinalized starts true and ActiveRound starts at -1, so
    /// a new HashState differs from all-default values in those two fields.
    /// </summary>
    internal sealed class HashState
    {
        public byte[] MessageBuffer = null;

        public byte[] PendingBuffer = null;

        public byte[] DigestBuffer = null;

        public byte[] ChainingBuffer = null;

        public uint WordLength = 0U;

        public int ByteCount = 0;

        public bool IsFinalized = true;

        public ulong BitCount = 0UL;

        public ulong TotalLength = 0UL;

        public ulong[] LengthWords = null;

        public ulong[] StateWords = null;

        public byte[] PaddingBytes = null;

        public uint[] RoundKeys = null;

        public int RoundIndex = 0;

        public int ActiveRound = -1;
    }

    internal sealed class BlockCipherEncryptor : CipherTransformBase
    {
        /// <summary>
        /// The constructor body runs after the base call, so the subkeys are filled only once the
        /// base constructor returns. The subkeys array already exists at that point because field
        /// initializers run first.
        /// </summary>
        internal BlockCipherEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
        {
            KeySchedule.Q(key, subkeys);
            dmo = true;
            dmp = true;
        }

        /// <summary>
        /// Each call reuses the subkeys built once in the constructor, so the key cannot change
        /// after construction.
        /// </summary>
        protected override void Transform()
        {
            KeySchedule.M(dmt, subkeys);
        }

        /// <summary>
        /// Holds 52 16-bit values per instance, and the encryptor and decryptor each keep their own
        /// array.
        /// </summary>
        private ushort[] subkeys = new ushort[52];
    }

    internal sealed class BlockCipherDecryptor : CipherModeTransformBase
    {
        internal BlockCipherDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
        {
            // In CFB and OFB the decryptor builds its subkeys with KeySchedule.Q, the same routine
            // the encryptor uses. Every other mode uses KeySchedule.E instead, and the choice
            // depends only on the inherited dmv compared against CipherMode values.
            bool isBlockMode = dmv != CipherMode.CFB && dmv != CipherMode.OFB;
            if (!isBlockMode)
            {
                KeySchedule.Q(key, subkeys);
            }
            else
            {
                KeySchedule.E(key, subkeys);
            }
            dmo = true;
            dmp = true;
        }

        protected override void Transform()
        {
            KeySchedule.M(dmt, subkeys);
        }

        private ushort[] subkeys = new ushort[52];
    }
}
