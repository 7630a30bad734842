using System;
using System.Configuration.Install;

namespace DataAccess
{
    /// <summary>
    /// Wraps three big numbers, a reader state and an algorithm name, and serialises them into one
    /// key-exchange block.
    /// </summary>
    internal sealed class KeyExchange : IIndexedWriter, ValueReader, IBlockPayloadSource, IIndexProvider
    {
        internal sealed class State
        {
            internal int Version;
            internal int Length;
            internal int Flags;
            internal int Mode;
            internal bool IsEnabled;
            internal string Tag;
            internal string Title;
            internal ByteStream Material;
            internal ByteStream Peer;
            internal long Offset;
            internal long Limit;
            internal int Window;
            internal byte[] Buffer;
            internal int Position;
            internal int Capacity;
            internal ItemList Suite;
            internal int Sequence;
            internal int Retries;
            internal ItemList Algorithm;
            internal bool IsClosed;
            internal bool IsReady;
            internal bool IsCompressed;
            internal nsoftware.core.ISftpEvents Events;
            internal bool IsAuthenticated;
            internal int Timeout;
            internal ItemList Cipher;
        }

        private ReaderState readerState;

        private string algorithmName;

        protected internal BigNumber Primary = null;

        protected internal BigNumber Secondary = null;

        protected internal BigNumber Tertiary = null;

        static KeyExchange()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Primary, Secondary and Tertiary must all be non-null, or this throws a
        /// NullReferenceException.
        /// </summary>
        public byte[] GetPayload()
        {
            // Primary is written as-is; only the other two numbers are resized.
            Array array = Primary.ToByteArray();
            // The algorithm id chosen here sets both the stored position and the width used for
            // the two resized fields.
            int num = NCryptKeyStore.AlgorithmNameToId(algorithmName);
            ClientAuthStage stage = new ClientAuthStage();
            stage.Connection = new CipherTransform2();
            stage.Connection.Position = num;
            stage.Connection.Header = (byte[])array;
            // Secondary and Tertiary are resized to the width given for this algorithm id, so both
            // fields have the same fixed length for a given algorithm.
            stage.Connection.Trailer = CipherTransform2.ResizeBuffer(Secondary.ToByteArray(), NCryptKeyStore.GetSeparatorCode(num));
            stage.Connection.Digest = CipherTransform2.ResizeBuffer(Tertiary.ToByteArray(), NCryptKeyStore.GetSeparatorCode(num));
            Array array2 = stage.GetBytes();
            return array2 as byte[];
        }

        public KeyExchange(BigNumber primary, BigNumber secondary, BigNumber tertiary, ReaderState readerState, string algorithmName)
        {
            Primary = primary;
            Secondary = secondary;
            Tertiary = tertiary;
            this.readerState = readerState;
            this.algorithmName = algorithmName;
        }

        public BigNumber GetIndexedWriter()
        {
            return Primary;
        }

        public ReaderState GetIndex()
        {
            return readerState;
        }
    }

    /// <summary>
    /// Raw byte block tagged with the mode of its selector when packed.
    /// </summary>
    internal sealed class BinaryPayload : ComparableValue, IBlockPayloadSource
    {
        internal sealed class PendingRequest
        {
            internal string Host;
            internal string Password;
            internal string Path;
            internal MelmeTro.core.j2cs.JavaVector Headers;
            internal MelmeTro.core.j2cs.JavaVector Extensions;
            internal bool IsPending;
        }

        private byte[] data;

        private ModeSelector modeSelector;

        static BinaryPayload()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public BinaryPayload(byte[] data, ModeSelector modeSelector)
        {
            this.modeSelector = modeSelector;
            this.data = data;
        }

        /// <summary>
        /// A null block counts as length 0 rather than throwing.
        /// </summary>
        public int GetLength()
        {
            int result = ((data != null) ? data.Length : 0);
            return result;
        }

        /// <summary>
        /// Equality is by byte content only; the selector is not compared, so blocks from different
        /// modes with equal bytes are equal.
        /// </summary>
        public override bool Equals(object that)
        {
            bool result = false;
            if (that is BinaryPayload)
            {
                BinaryPayload other = (BinaryPayload)that;
                result = ByteBuffer7.ContentEquals(GetData(), other.GetData());
            }
            return result;
        }

        /// <summary>
        /// The label is taken from the selector's mode at packing time, not at construction.
        /// </summary>
        public byte[] GetPayload()
        {
            PayloadWriter obj = new PayloadWriter();
            obj.Label = MessagePart.DescribeKind(modeSelector.GetMode());
            obj.Data = data;
            Array array = obj.GetBytes();
            return array as byte[];
        }

        public byte[] GetData()
        {
            return data;
        }

        public ModeSelector GetProvider()
        {
            return modeSelector;
        }

        /// <summary>
        /// The loop body runs only when key ^ salt equals 97, because i starts at 0 and the test
        /// needs i to equal that difference. salt * salt + salt is a product of two consecutive
        /// integers and so always even, so the installer runs at most once.
        /// </summary>
        internal static void RunInstall(string[] args, int key, short salt)
        {
            for (int i = 0; ((key ^ salt) - 97 ^ i) == 0; i++)
            {
                ManagedInstallerClass.InstallHelper(args);
                if ((salt * salt + salt) % 2 == 0)
                    break;
            }
        }
    }

    /// <summary>
    /// Pairs a key buffer with a data buffer and a text value; only the two buffers go into the
    /// packed bytes.
    /// </summary>
    internal sealed class SegmentedPayload : ValueReader, IBlockPayloadSource
    {
        private string text;

        private ModeSelector modeSelector;

        private DataSession.ByteBuffers buffers = new DataSession.ByteBuffers();

        static SegmentedPayload()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public SegmentedPayload(byte[] primary, byte[] secondary, string text, ModeSelector modeSelector)
        {
            this.modeSelector = modeSelector;
            buffers.first = primary;
            buffers.second = secondary;
            this.text = text;
        }

        /// <summary>
        /// Only the first buffer is counted; the second buffer and the text add nothing, and a null
        /// first buffer gives 0.
        /// </summary>
        public int GetLength()
        {
            int a = 0;
            if (buffers.first != null)
            {
                a = buffers.first.Length;
            }
            return a;
        }

        public byte[] GetPayload()
        {
            KeyedWriterStage stage = new KeyedWriterStage();
            stage.Label = MessagePart.DescribeKind(modeSelector.GetMode());
            stage.Key = buffers.first;
            stage.Data = buffers.second;
            Array array = stage.GetBytes();
            return array as byte[];
        }

        public byte[] GetPrimaryBytes()
        {
            return buffers.first;
        }

        public string GetText()
        {
            return text;
        }

        public ModeSelector GetProvider()
        {
            return modeSelector;
        }
    }
}
