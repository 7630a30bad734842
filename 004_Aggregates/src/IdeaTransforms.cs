/*
 * Provides the IDEA block-cipher transforms and a set of plain state-holder classes. Each
 * transform builds a 52-entry table of 16-bit subkeys once, in its constructor, and marks itself
 * ready. On each call to TransformCore it hands the base class's current Block and that table to
 * IdeaKeyMath.Crypt. The decrypting transform chooses its key schedule from the cipher mode,
 * because feedback modes only ever run the cipher forward. The holder classes carry no logic and
 * only group freshly constructed buffers or nulled arrays.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Aggregates
{
    /// <summary>
    /// Groups three KeyBuffer instances, each created when the object is constructed, so none of
    /// them starts null.
    /// </summary>
    internal sealed class WorkingSets
    {
        public KeyBuffer Primary = new KeyBuffer();
        public KeyBuffer Secondary = new KeyBuffer();
        public KeyBuffer Tertiary = new KeyBuffer();

        public WorkingSets()
        {

        }
    }

    /// <summary>
    /// Holds four KeyBuffer fields, each given its own new instance when the object is created.
    /// </summary>
    internal sealed class StateSet
    {
        public KeyBuffer Head = new KeyBuffer();
        public KeyBuffer Body = new KeyBuffer();
        public KeyBuffer Tail = new KeyBuffer();
        public KeyBuffer Pending = new KeyBuffer();

        public StateSet()
        {

        }
    }


    /// <summary>
    /// Holds four independent KeyBuffer instances; no two fields share the same object.
    /// </summary>
    internal sealed class QuadBuffers
    {
        public KeyBuffer First = new KeyBuffer();
        public KeyBuffer Second = new KeyBuffer();
        public KeyBuffer Third = new KeyBuffer();
        public KeyBuffer Fourth = new KeyBuffer();

        public QuadBuffers()
        {

        }
    }

    /// <summary>
    /// Groups four KeyBuffer fields, each created eagerly with the object.
    /// </summary>
    internal sealed class Accumulators
    {
        public KeyBuffer Alpha = new KeyBuffer();
        public KeyBuffer Beta = new KeyBuffer();
        public KeyBuffer Gamma = new KeyBuffer();
        public KeyBuffer Delta = new KeyBuffer();
        public Accumulators()
        {

        }
    }

    /// <summary>
    /// Pairs two separately created WordSet instances.
    /// </summary>
    internal sealed class PairTable
    {
        public WordSet Input = new WordSet();
        public WordSet Output = new WordSet();

        public PairTable()
        {

        }
    }

    /// <summary>
    /// Holds five WordSet fields, each given its own new instance on construction.
    /// </summary>
    internal sealed class FiveRoundTable
    {
        public WordSet Round1 = new WordSet();
        public WordSet Round2 = new WordSet();
        public WordSet Round3 = new WordSet();
        public WordSet Round4 = new WordSet();
        public WordSet Round5 = new WordSet();
        public FiveRoundTable()
        {

        }
    }

    /// <summary>
    /// Holds five WordSet fields, each given its own new instance on construction.
    /// </summary>
    internal sealed class FiveKeyTable
    {
        public WordSet KeyOne = new WordSet();
        public WordSet KeyTwo = new WordSet();
        public WordSet KeyThree = new WordSet();
        public WordSet KeyFour = new WordSet();
        public WordSet KeyFive = new WordSet();
        public FiveKeyTable()
        {

        }
    }

    /// <summary>
    /// Groups three WordSet instances, all created eagerly.
    /// </summary>
    internal sealed class TripleIndex
    {
        public WordSet Left = new WordSet();
        public WordSet Right = new WordSet();
        public WordSet Middle = new WordSet();

        public TripleIndex()
        {

        }
    }

    /// <summary>
    /// Nests a freshly built TripleIndex next to its own WordSet, so building one object creates
    /// four WordSet instances in total.
    /// </summary>
    internal sealed class IndexedCache
    {
        public TripleIndex Cache = new TripleIndex();
        public WordSet Index = new WordSet();

        public IndexedCache()
        {

        }
    }


    /// <summary>
    /// Starts all four byte-array fields as null, so callers must assign them before reading.
    /// </summary>
    internal sealed class ByteBuffers
    {
        public byte[] Iv = null;
        public byte[] Key = null;
        public byte[] Salt = null;
        public byte[] Tag = null;

        public ByteBuffers()
        {

        }
    }

    /// <summary>
    /// Starts every array field as null and every number at zero, except that Mark begins at -1 and
    /// IsReady at true.
    /// </summary>
    internal sealed class KeyState
    {
        public byte[] Data = null;
        public byte[] Buffer = null;
        public byte[] Header = null;
        public byte[] Footer = null;

        public uint Flags = 0;
        public int Counter = 0;
        public bool IsReady = true;
        public ulong Position = 0;
        public ulong Length = 0;
        public ulong[] Words = null;
        public ulong[] PaddingWords = null;
        public byte[] PaddingBytes = null;
        public uint[] Blocks = null;
        public int Offset = 0;
        public int Mark = -1;

        public KeyState()
        {

        }
    }

    internal sealed class IdeaEncryptTransform : CipherTransformBase
    {
        /// <summary>
        /// IDEA uses 52 sixteen-bit subkeys, so this array is filled once per instance and reused
        /// for every block.
        /// </summary>
        private ushort[] subkeys = new ushort[52];

        internal IdeaEncryptTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize)
          : base(iv, 8, 8, mode, padding, feedbackSize)
        {
            IdeaKeyMath.ExpandKey(key, subkeys);
            // Both flags are set only after the subkeys are filled, so the transform never reports
            // itself ready with an empty schedule.
            KeyInitialized = true; Initialized = true;
        }

        protected override void TransformCore()
        {
            // Uses the forward (encryption) subkeys on the base class's current Block.
            IdeaKeyMath.Crypt(Block, subkeys);
        }
    }

    internal sealed class IdeaFeedbackTransform : CipherDecryptBase
    {
        private ushort[] subkeys = new ushort[52];

        internal IdeaFeedbackTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize)
          : base(iv, 8, 8, mode, padding, feedbackSize)
        {
            // In CFB and OFB, decryption runs the cipher forward to rebuild the same keystream, so
            // it needs the encryption schedule. Every other mode takes the inverted schedule.
            if ((Mode != CipherMode.CFB) &&
                (Mode != CipherMode.OFB))
            {
                // Fills the table with the decryption subkeys derived from the key.
                IdeaKeyMath.InvertKey(key, subkeys);
            }
            else
            {
                // Fills the table with the forward schedule, the same one the encrypting transform
                // builds.
                IdeaKeyMath.ExpandKey(key, subkeys);
            }
            KeyInitialized = true; Initialized = true;
        }

        protected override void TransformCore()
        {
            // Runs Crypt with whichever schedule the constructor chose.
            IdeaKeyMath.Crypt(Block, subkeys);
        }
    }
}
