/*
 * Serializes and parses composite messages whose child fields are encoded one after another. Each
 * WriteTo writes its children in a fixed order into a scratch buffer, wraps that buffer using the
 * message's Length, and appends the result to the caller's buffer. Each ParseBody reads the same
 * children in the same order from a byte array and offset, and returns early with the current
 * offset whenever a child is not yet complete. ChannelRouter has two optional children, and it
 * decides whether each is present by peeking at a tag byte once, then remembering that decision in
 * a flag. Every class's static constructor calls QueryNormalizer2.RegisterResourceResolver before
 * the type is first used.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
namespace DataAccess
{
    internal sealed partial class ChannelRouter : MessageBase
    {
        /// <summary>
        /// Children are written and parsed in the order Sink, Relay, Logger, Reader, Dispatcher,
        /// Sender, and WriteTo and ParseBody must keep that same order.
        /// </summary>
        internal DataRowWriter Sink;
        internal EncryptorListWriter Relay;
        internal PipelineStage Logger;
        internal ComboItemWriter Reader;
        internal StreamMessage Dispatcher;
        internal StreamNodeListWriter Sender;
        /// <summary>
        /// This flag and readerState record whether the optional tag has already been examined, so
        /// that a resumed parse does not examine it again.
        /// </summary>
        private bool dispatcherChecked;
        private FormatterStateHolder.ConnectionStateFlags readerState;
        public ChannelRouter()
        {
            readerState = new FormatterStateHolder.ConnectionStateFlags();
            Sink = new DataRowWriter();
            Relay = new EncryptorListWriter();
            Logger = new PipelineStage();
            Reader = new ComboItemWriter();
            Dispatcher = new StreamMessage();
            Sender = new StreamNodeListWriter();
            bool a = false;
            readerState.IsSet = a;
            dispatcherChecked = false;
            // Length is the value passed to WrapAs when this message is written.
            Length = 48;
            Reader.Length = 160;
            // Only Dispatcher is explicitly set inactive here, and Reader keeps whatever default
            // ComboItemWriter gives it.
            Dispatcher.SetActive(false);
        }
        public ChannelRouter(nsoftware.core.IDataEvents a)
        {
            readerState = new FormatterStateHolder.ConnectionStateFlags();
            Sink = new DataRowWriter();
            Relay = new EncryptorListWriter();
            Logger = new PipelineStage();
            Reader = new ComboItemWriter();
            Dispatcher = new StreamMessage();
            Sender = new StreamNodeListWriter();
            bool b = false;
            readerState.IsSet = b;
            dispatcherChecked = false;
            // This replaces the PipelineStage created a few lines earlier with one built from the
            // supplied event interface.
            Logger = new PipelineStage(a);
            Length = 48;
            Reader.Length = 160;
            Dispatcher.SetActive(false);
        }
        public override void WriteTo(ByteBuffer4 a)
        {
            ByteBuffer4 b = new ByteBuffer4();
            // Sink.Value is forced to 1 on every write, whatever value was set or parsed earlier.
            Sink.Value = 1;
            Sink.WriteTo(b);
            Relay.WriteTo(b);
            Logger.WriteTo(b);
            // An optional child is written only when it is enabled, and its length is set to the
            // same tag byte, 160 or 161, that the parse-side checks look for.
            if (Reader.IsEnabled())
            {
                Reader.SetLength(160);
                Reader.WriteTo(b);
            }
            if (Dispatcher.IsEnabled())
            {
                Dispatcher.SetLength(161);
                Dispatcher.WriteTo(b);
            }
            Sender.WriteTo(b);
            b.WrapAs(Length);
            a.Append(b.ToArray());
        }
        /// <summary>
        /// b is the read offset, and the method returns the offset after the bytes it consumed.
        /// When a child reports it is not done, the method returns at once, so a later call can
        /// continue from that point.
        /// </summary>
        protected internal override int ParseBody(byte[] a, int b)
        {
            b = Sink.ParseFrame(a, b);
            if (!Sink.IsDone)
                return b;
            b = Relay.ParseFrame(a, b);
            if (!Relay.IsDone)
                return b;
            b = Logger.ParseFrame(a, b);
            if (!Logger.IsDone)
                return b;
            // If the data ends exactly here, the method returns without deciding, and the check
            // runs on a later call. For example, with a 10-byte array and Logger ending at offset
            // 10, it returns 10 and readerState stays unset.
            if (!readerState.IsSet)
            {
                if (b >= a.Length)
                    return b;
                CheckReaderTag(a, b);
            }
            if (Reader.IsEnabled())
                b = Reader.ParseFrame(a, b);
            if (!dispatcherChecked)
            {
                if (b >= a.Length)
                    return b;
                CheckDispatcherTag(a, b);
            }
            if (Dispatcher.IsEnabled())
                b = Dispatcher.ParseFrame(a, b);
            b = Sender.ParseFrame(a, b);
            if (!Sender.IsDone)
                return b;
            // ReadEscapedValue runs only after Sender has completed.
            b = ReadEscapedValue(a, b);
            return b;
        }
        /// <summary>
        /// The offset is passed by value, so peeking does not advance the caller's position, and
        /// the tag byte stays in place for Reader.ParseFrame to read.
        /// </summary>
        private void CheckReaderTag(byte[] a, int b)
        {
            if (ReadByte(a, b) == 160)
                Reader.SetActive(true);
            else
                Reader.SetActive(false);
            readerState.IsSet = true;
        }
        private void CheckDispatcherTag(byte[] a, int b)
        {
            if (ReadByte(a, b) == 161)
                Dispatcher.SetActive(true);
            else
                Dispatcher.SetActive(false);
            dispatcherChecked = true;
        }
        static ChannelRouter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

    /// <summary>
    /// This class adds only the static registration to EncoderHolder.
    /// </summary>
    internal sealed class NullFilter : EncoderHolder
    {
        public NullFilter()
        {
        }
        static NullFilter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

    /// <summary>
    /// This message has two children, Primary followed by Secondary, and both must be done before
    /// ReadEscapedValue runs.
    /// </summary>
    internal sealed class PrimaryRouter : MessageBase
    {
        internal EncryptorFactory Primary = new EncryptorFactory();
        internal NullFilter Secondary = new NullFilter();
        public PrimaryRouter()
        {
            Length = 48;
        }
        public override void WriteTo(ByteBuffer4 a)
        {
            ByteBuffer4 b = new ByteBuffer4();
            Primary.WriteTo(b);
            Secondary.WriteTo(b);
            b.WrapAs(Length);
            a.Append(b.ToArray());
        }
        protected internal override int ParseBody(byte[] a, int b)
        {
            b = Primary.ParseFrame(a, b);
            if (!Primary.IsDone)
                return b;
            b = Secondary.ParseFrame(a, b);
            if (!Secondary.IsDone)
                return b;
            b = ReadEscapedValue(a, b);
            return b;
        }
        static PrimaryRouter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

    internal sealed class PassThroughFilter : ListViewAdapter
    {
        public PassThroughFilter()
        {
        }
        static PassThroughFilter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

    internal sealed class SecondaryRouter : MessageBase
    {
        internal DataRowWriter Primary = new DataRowWriter();
        internal PassThroughFilter Filter = new PassThroughFilter();
        internal PipelineStage Secondary = new PipelineStage();
        public SecondaryRouter()
        {
            Length = 48;
        }
        /// <summary>
        /// Primary and Filter keep their field initializers, and only Secondary is rebuilt from the
        /// supplied event interface.
        /// </summary>
        public SecondaryRouter(nsoftware.core.IDataEvents a)
        {
            Length = 48;
            Secondary = new PipelineStage(a);
        }
        public override void WriteTo(ByteBuffer4 a)
        {
            ByteBuffer4 b = new ByteBuffer4();
            Primary.WriteTo(b);
            Filter.WriteTo(b);
            Secondary.WriteTo(b);
            b.WrapAs(Length);
            a.Append(b.ToArray());
        }
        protected internal override int ParseBody(byte[] a, int b)
        {
            b = Primary.ParseFrame(a, b);
            if (!Primary.IsDone)
                return b;
            b = Filter.ParseFrame(a, b);
            if (!Filter.IsDone)
                return b;
            b = Secondary.ParseFrame(a, b);
            if (!Secondary.IsDone)
                return b;
            b = ReadEscapedValue(a, b);
            return b;
        }
        static SecondaryRouter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

    internal sealed partial class CounterFilter : MessageBase
    {
        public CounterFilter()
        {
            Length = 4;
        }
        /// <summary>
        /// The body is skipped rather than read: the method marks the message done and advances by
        /// Count. For example, b = 10 with Count = 3 returns 13.
        /// </summary>
        protected internal override int ParseBody(byte[] a, int b)
        {
            IsDone = true;
            int c = b + Count;
            return c;
        }
        static CounterFilter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

    internal sealed partial class TypeRouter : MessageBase
    {
        internal DataRowWriter Primary = new DataRowWriter();
        internal SectionReader Secondary = new SectionReader();
        public TypeRouter()
        {
            Length = 48;
        }
        public override void WriteTo(ByteBuffer4 a)
        {
            ByteBuffer4 b = new ByteBuffer4();
            Primary.WriteTo(b);
            Secondary.WriteTo(b);
            b.WrapAs(Length);
            a.Append(b.ToArray());
        }
        /// <summary>
        /// The same sequential, resumable pattern applies here, with Primary parsed before
        /// Secondary.
        /// </summary>
        protected internal override int ParseBody(byte[] a, int b)
        {
            b = Primary.ParseFrame(a, b);
            if (!Primary.IsDone)
                return b;
            b = Secondary.ParseFrame(a, b);
            if (!Secondary.IsDone)
                return b;
            b = ReadEscapedValue(a, b);
            return b;
        }
        static TypeRouter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        /// <summary>
        /// The runtime type of a is returned only when c XOR b equals 60, for example b = 0 and c =
        /// 60. Any other pair returns the fixed type shown below.
        /// </summary>
        internal static Type ResolveType<T0>(T0 a, int b, short c)
        {
            if ((c ^ b) == 60)
                return a.GetType();
            return typeof(nsoftware.IPWorks.EOAuth);
        }
        internal sealed class KerberosHolder
        {
            internal nsoftware.Sys.Internal.Public.Kerberos Kerberos;
            internal KerberosHolder()
            {
            }
        }
    }

    internal sealed class KeyDecryptor : ListViewAdapter
    {
        public KeyDecryptor()
        {
        }
        static KeyDecryptor()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        /// <summary>
        /// DecryptValue is called only when d XOR c equals 63, for example c = 0 and d = 63. Any
        /// other pair returns null without touching the data.
        /// </summary>
        internal static byte[] DecryptKey<T0>(T0 a, byte[] b, int c, int d) where T0 : RSA
        {
            if ((d ^ c) == 63)
                return a.DecryptValue(b);
            return null;
        }
    }
}
