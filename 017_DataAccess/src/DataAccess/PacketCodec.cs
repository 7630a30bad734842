/*
 * Encodes and parses nested framed messages built on MessageBase. On write, each type writes its
 * child parts in a fixed order into a fresh ByteBuffer4, wraps that buffer using its own Length
 * value (PairBuilder uses WrapSequence instead), then appends the resulting bytes to the caller's
 * output. On parse, the children's ParseFrame calls run in the same order, and the method returns
 * early with the offset reached so far whenever a child is not IsDone. Optional trailing parts
 * (Listing in PacketCodec, Sink in Pipeline) are parsed only after a one-time check of the next
 * byte turns them on.
 */
using System;

namespace DataAccess {
    /// <summary>
    /// Holds a ChunkPool header, a Buffer8 body whose decoder is chosen from the header's Title,
    /// and an optional Listing that is written only when enabled.
    /// </summary>
    internal sealed class PacketCodec : MessageBase {
        internal ChunkPool Pool = new ChunkPool();
        internal DelegatingReader Buffer8 = new DelegatingReader(160);
        internal ListWriter2 Listing = new ListWriter2();
        /// <summary>
        /// Ensures the byte that switches Listing on or off is examined at most once per instance,
        /// even if ParseBody is entered more than once.
        /// </summary>
        private bool listingTagRead = false;
        public PacketCodec() {
            // Inherited Length passed to WrapAs when the collected content is wrapped.
            base.Length = 48;
        }

        public override void WriteTo(ByteBuffer4 output) {
            object content = null;
            if (true) {
                content = new ByteBuffer4();
                ((ChunkPool)Pool).WriteTo((ByteBuffer4)content);
            }

            // Buffer8 is written after Pool, matching the read order in ParseBody. Listing follows
            // only when IsEnabled is true.
            Buffer8.WriteTo(content as ByteBuffer4);
            if (Listing.IsEnabled())
            {
                // Sets Listing's length to 49, the same byte value that ReadListingTag checks for
                // to enable Listing when parsing.
                Listing.SetLength(49);
                Listing.WriteTo(content as ByteBuffer4);
            }

            ((ByteBuffer4)content).WrapAs(base.Length);
            output.Append((content as ByteBuffer4).ToArray());
        }

        protected internal override int ParseBody(byte[] data, int offset)
        {
            // The Pool header must be complete before Title can be read. If the frame is still
            // incomplete, the partial offset is returned and nothing later is touched.
            offset = Pool.ParseFrame(data, offset);
            if (!Pool.IsDone)
            {
                return offset;
            }

            // Title is compared with two table-derived strings, and the first match picks the
            // decoder that Buffer8 uses for the body.
            if (SmpSessionTable.KeysEqual<string, string>(Pool.Title, ResponseParser.DecodeStringFromTable(6, 851920440, 'd'), 'ư', 'Ǟ'))
            {
                offset = Buffer8.DecodeWith(data, offset, new GuidFactory());
            }
            else if (SmpSessionTable.KeysEqual<string, string>(Pool.Title, ResponseParser.DecodeStringAlternate(1, 333547751, '½'), 'S', '='))
            {
                offset = Buffer8.DecodeWith(data, offset, new RecordDeserializer());
            }
            else
            {
                // A Title that matches neither string ends the parse with error 224. The message
                // is built from a resolved string plus the offending Title.
                throw new AppException(224, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(9, 1116059237, 5), Pool.Title, 781, 795));
            }

            if (!Buffer8.IsDone)
            {
                return offset;
            }

            // Listing is considered only while bytes remain after the body. At the end of the data
            // it stays in whatever state it already had.
            if (offset < data.Length)
            {
                if (!listingTagRead)
                {
                    ReadListingTag(data, offset);
                }

                if (Listing.IsEnabled())
                {
                    offset = Listing.ParseFrame(data, offset);
                }
            }

            // Runs for every completed parse, whether or not Listing was present.
            offset = ReadEscapedValue(data, offset);
            return offset;
        }

        private void ReadListingTag(byte[] data, int offset)
        {
            // Only a byte equal to 49 at the current offset enables Listing. Any other value
            // disables it, and the offset is not advanced here.
            if (ReadByte(data, offset) == 49)
            {
                Listing.SetActive(true);
            }
            else
            {
                Listing.SetActive(false);
            }

            listingTagRead = true;
        }

        static PacketCodec() {
            QueryNormalizer2.RegisterResourceResolver();
        }

    }

    internal sealed class ChunkPool : TextBlock {
        public ChunkPool() {
        }

        static ChunkPool() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal sealed class Slot {
            internal object Value;
            internal long Offset;
            internal Slot() {
            }
        }
    }

    /// <summary>
    /// Writes Keys followed by Values, wraps them with WrapSequence, and parses them back in the
    /// same order.
    /// </summary>
    internal class PairBuilder : MessageBase {
        internal ConverterBranch Keys = new ConverterBranch();
        internal ConverterWalker Values = new ConverterWalker();
        public PairBuilder() {
            base.Length = 48;
        }

        public override void WriteTo(ByteBuffer4 output) {
            object content = null;
            if (true) {
                content = new ByteBuffer4();
                Keys.WriteTo(content as ByteBuffer4);
                ((ConverterWalker)Values).WriteTo((ByteBuffer4)content);
            }

            (content as ByteBuffer4).WrapSequence();
            // Only the wrapped bytes reach the output, never the unwrapped content buffer.
            output.Append(((ByteBuffer4)content).ToArray());
        }

        protected internal override int ParseBody(byte[] data, int offset)
        {
            int result;
            offset = Keys.ParseFrame(data, offset);
            if (!Keys.IsDone)
            {
                return offset;
            }

            offset = Values.ParseFrame(data, offset);
            if (!Values.IsDone)
            {
                return offset;
            }

            offset = ReadEscapedValue(data, offset);
            result = offset;
            return result;
        }

        static PairBuilder() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal sealed class PairRecord {
            internal ByteBuffer6 Head;
            internal ByteBuffer6 Tail;
            internal int Width;
            internal int Height;
            internal ByteBuffer6 Origin;
            internal ByteBuffer6 Target;
            internal bool Enabled;
            internal int Index;
            internal nsoftware.core.IKeymgrEvents Events;
            internal PairRecord() {
            }
        }

        /// <summary>
        /// Adds key and value to the table only when seed XOR salt equals 46. For example, seed 'A'
        /// (65) and salt 111 give 65 ^ 111 = 46, so the pair is added.
        /// </summary>
        internal static void AddEntry<T0, T1, T2>(T2 table, T0 key, T1 value, char seed, int salt) where T2 : System.Collections.Hashtable
        {
            int index = 0;
            int product = 0;
            do
            {
                // index is 0 on the single pass, so the test reduces to (seed ^ salt) == 46.
                if ((((seed ^ salt) - 46) ^ index) == 0)
                {
                    table.Add(key, value);
                }

                index++;
                // seed * seed + seed equals seed * (seed + 1), which is always even, so the loop
                // body runs exactly once. Int overflow wraps modulo 2^32 and keeps the number
                // even.
                product = seed * seed;
                product = seed + product;
            }
            while (product % 2 != 0);
        }

    }

    /// <summary>
    /// Element type that ListWriter2 requires for its items and creates through CreateChild.
    /// </summary>
    internal sealed class ExtendedPairBuilder : PairBuilder {
        public ExtendedPairBuilder() {
        }

        static ExtendedPairBuilder() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

    /// <summary>
    /// Writes each item as an ExtendedPairBuilder into one buffer, then wraps the whole run with
    /// Length 49.
    /// </summary>
    internal sealed class ListWriter2 : ContainerBase {
        public ListWriter2() {
            base.Length = 49;
        }

        public override void WriteTo(ByteBuffer4 output) {
            object content = null;
            int index;
            if (true) {
                content = new ByteBuffer4();
                for (index = 0; index < this.Items.CountItems(); index++)
                {
                    // Any item of another type aborts the write with error 222, and nothing is
                    // appended to the output.
                    if (!(this.Items.GetItem(index) is ExtendedPairBuilder))
                    {
                        throw new AppException(222, StringResolver.DecodeString(5L, null, 994097596, 5));
                    }

                    ((ExtendedPairBuilder)this.Items.GetItem(index)).WriteTo(content as ByteBuffer4);
                }

                (content as ByteBuffer4).WrapAs(base.Length);
            }

            output.Append((content as ByteBuffer4).ToArray());
        }

        /// <summary>
        /// Each element parsed into this container becomes a new ExtendedPairBuilder, the same type
        /// WriteTo requires.
        /// </summary>
        protected internal override MessageBase CreateChild()
        {
            object child;
            child = new ExtendedPairBuilder();
            return (MessageBase)child;
        }

        static ListWriter2() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Inserts item at index only when first XOR second equals 3. As in AddEntry, the loop
        /// condition is always false, so there is exactly one pass with counter 0.
        /// </summary>
        internal static void InsertAt<T0, T1>(T0 list, int index, T1 item, char first, char second) where T0 : System.Collections.ArrayList
        {
            int counter = 0;
            do
            {
                if ((((first ^ second) - 3) ^ counter) == 0)
                {
                    list.Insert(index, item);
                }

                counter++;
            }
            while ((first * first + first) % 2 != 0);
        }

    }

    /// <summary>
    /// Writes and parses Source, Primary and Secondary in that order, followed by an optional Sink
    /// that is written only when enabled.
    /// </summary>
    internal sealed class Pipeline : MessageBase {
        internal DataRowWriter Source;
        internal TextWriterHelper Primary;
        internal NullWriter Secondary;
        internal SectionWriter Sink;
        private FormatterStateHolder.ConnectionStateFlags state;
        public Pipeline() {
            state = new FormatterStateHolder.ConnectionStateFlags();
            this.Source = new DataRowWriter();
            Primary = new TextWriterHelper();
            Secondary = new NullWriter();
            Sink = new SectionWriter();
            // state.Active starts false, so the first parse that reaches the Sink position peeks
            // at one tag byte.
            bool active = false;
            state.Active = active;
            Length = 48;
            // Sink starts disabled and is enabled only by ReadSinkTag. WriteTo skips it unless it
            // has been enabled.
            Sink.SetActive(false);
            Sink.Length = 160;
        }

        public override void WriteTo(ByteBuffer4 output) {
            object content = null;
            if (true) {
                content = new ByteBuffer4();
                ((DataRowWriter)this.Source).WriteTo((ByteBuffer4)content);
                ((TextWriterHelper)Primary).WriteTo(content as ByteBuffer4);
                Secondary.WriteTo((ByteBuffer4)content);
            }

            if (Sink.IsEnabled())
            {
                Sink.SetLength(160);
                Sink.WriteTo(content as ByteBuffer4);
            }

            (content as ByteBuffer4).WrapAs(Length);
            output.Append((content as ByteBuffer4).ToArray());
        }

        protected internal override int ParseBody(byte[] data, int offset)
        {
            int end;
            // end marks where this message's Count bytes finish. Reaching it exactly after
            // Secondary means no Sink follows.
            end = offset + Count;
            offset = this.Source.ParseFrame(data, offset);
            if (!this.Source.IsDone)
            {
                return offset;
            }

            offset = Primary.ParseFrame(data, offset);
            if (!((MessageBase)Primary).IsDone)
            {
                return offset;
            }

            offset = Secondary.ParseFrame(data, offset);
            if (!Secondary.IsDone)
            {
                return offset;
            }

            if (offset != end)
            {
                // The tag byte is peeked only while it has not been checked yet and a byte is
                // actually available.
                if (!state.Active && offset < data.Length)
                {
                    this.ReadSinkTag(data, offset);
                }

                if (Sink.IsEnabled())
                {
                    offset = Sink.ParseFrame(data, offset);
                }
            }

            offset = ReadEscapedValue(data, offset);
            return offset;
        }

        private void ReadSinkTag(byte[] data, int offset)
        {
            if (ReadByte(data, offset) == 160)
            {
                Sink.SetActive(true);
            }

            Pipeline current = this;
            // Active is set even when the byte is not 160, so a non-matching tag is not rechecked
            // on a later pass and Sink stays disabled.
            current.state.Active = true;
        }

        static Pipeline() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Returns double.IsInfinity(value) only when first XOR second equals 37, and false for
        /// every other pair, whatever the value.
        /// </summary>
        internal static bool IsInfiniteValue(double value, char first, short second)
        {
            if (((second ^ first) - 37) == 0)
            {
                return double.IsInfinity(value);
            }

            return false;
        }
    }

    /// <summary>
    /// Two-part message that writes and parses Primary and then Secondary, wrapped with Length 48.
    /// </summary>
    internal class DualWriter : MessageBase {
        internal KeyDecryptor Primary = new KeyDecryptor();
        internal EncoderHolder Secondary = new EncoderHolder();
        public DualWriter() {
            Length = 48;
        }

        public override void WriteTo(ByteBuffer4 output) {
            object content = null;
            if (true)
            {
                content = new ByteBuffer4();
                ((KeyDecryptor)Primary).WriteTo((ByteBuffer4)content);
                Secondary.WriteTo((ByteBuffer4)content);
            }

            ((ByteBuffer4)content).WrapAs(Length);
            output.Append(((ByteBuffer4)content).ToArray());
        }

        /// <summary>
        /// Secondary is read only after Primary reports IsDone. Either part being incomplete
        /// returns the partial offset before the trailing ReadEscapedValue step.
        /// </summary>
        protected internal override int ParseBody(byte[] data, int offset)
        {
            int result;
            offset = Primary.ParseFrame(data, offset);
            if (!((MessageBase)Primary).IsDone)
            {
                return offset;
            }

            offset = Secondary.ParseFrame(data, offset);
            if (!Secondary.IsDone)
            {
                return offset;
            }

            offset = ReadEscapedValue(data, offset);
            result = offset;
            return result;
        }

        static DualWriter() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal sealed class TableRef {
            internal MelmeTro.core.j2cs.JavaHashtable<string, string> Lookup;
            internal TableRef() {
            }
        }
    }
}
