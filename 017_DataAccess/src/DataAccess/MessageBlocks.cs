using System;
using System.Text;
using System.Diagnostics;

namespace DataAccess
{
    class TextBlock : MessageBase
    {
        internal string Title;

        public TextBlock()
        {
            base.Length = 6;
        }

        public override void WriteTo(ByteBuffer4 buffer)
        {
            buffer.WriteIdentifier(this.Title, base.Length);
        }

        protected internal override void OnBeforeWrite()
        {
            this.Title = FormatComponents(ReadComponents());
        }

        private int[] ReadComponents()
        {
            int count = 1;
            int[] components = new int[255];
            // An empty identifier has no first component to split, so it is rejected before
            // parsing.
            if (this.Count == 0)
            {
                throw new AppException(446, MelmeTro.Formatters.toitalic.DecodeString(991511689, '¿', 1));
            }
            int position = 0;
            int remaining = this.Count;
            while (remaining > 0)
            {
                int value = 0;
                int current;
                do
                {
                    // Each component is base-128, high bit set on every byte but the last; a
                    // component's bytes are read until a byte with the high bit clear.
                    current = this.Buffer[position++] & 255;
                    // Rejects a component once its top seven bits are occupied, since another
                    // 7-bit shift would overflow the 32-bit value.
                    if ((value & 0xFE000000L) != 0L)
                    {
                        throw new AppException(446, MelmeTro.core.ConnectionOption.DecodeString(13, 1116051517, 1));
                    }
                    value = (value << 7) + (current & ~128);
                    remaining--;
                }
                while ((current & 128) != 0);
                // Slot 0 is kept free for the split of the first component, so at most 254 encoded
                // components fit in the 255-slot array.
                if (count == 255)
                {
                    throw new AppException(446, SqlExpression2.JoinStrings<object, object, object>(MelmeTro.core.MIMEPart.DecodeString(null, 2, '\u0085', 278922749), 255, MelmeTro.Formatters.toitalic.DecodeString(991511710, '\u009F', 4), 987, 972));
                }
                components[count++] = value;
            }
            int[] result = new int[count];
            TimeHelper.CopyBlock(components, 0, result, 0, count);
            // The first encoded component packs the first two arcs as first*40 + second; for
            // example 84 becomes 2 and 4. Values of 80 or more all go to leading arc 2.
            int first = result[1];
            result[0] = first < 80 ? first / 40 : 2;
            result[1] = first < 80 ? first % 40 : first - 80;
            return result;
        }

        private static string FormatComponents(int[] components)
        {
            StringBuilder builder = new StringBuilder();
            int length = components.Length;
            for (int index = 0; index < length; index++)
            {
                // Masking to an unsigned 64-bit value keeps a component with the sign bit set from
                // printing as negative.
                ConnectionSettings10.AppendNumber<StringBuilder>(builder, 0xFFFFFFFFL & components[index], '\u008F', 229);
                if (index < length - 1)
                {
                    SimpleWriter.AppendSeparator<StringBuilder>(builder, '.', 313, 375);
                }
            }
            return builder.ToString();
        }

        static TextBlock()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

    sealed class TokenBlock : MessageBase
    {
        internal string Cookie = ResponseParser.DecodeStringAlternate(5, 333513047, '*');

        public TokenBlock()
        {
            this.Length = 23;
            SetReady(false);
        }

        public void Refresh()
        {
            this.Cookie = GetTimeText();
            // A 13-character text is the short time form and keeps length code 23; anything else
            // switches to 24.
            if (execmodel.ExistsExecutor.GetTextLength<string>(this.Cookie, 'H', '|') == 13)
            {
                this.Length = 23;
            }
            else
            {
                this.Length = 24;
            }
        }

        private static string GetTimeText()
        {
            DateTime stamp = ChannelRouter.GetUtcStamp(397, 'ǁ');
            string longForm = QueryPreparationStatement.ConcatenateValues<string, string>(stamp.ToString(StringResolver.DecodeString(3L, null, 994137696, 1), (IFormatProvider)MelmeTro.core.BulkTransferResult.GetInvariantCulture('Ϲ', 'ψ')), ResponseParser.DecodeStringAlternate(5, 333518493, '\u009C'), 918, 896);
            stamp = ChannelRouter.GetUtcStamp(1019, 'η');
            string shortForm = QueryPreparationStatement.ConcatenateValues<string, string>(stamp.ToString(MelmeTro.Formatters.toitalic.DecodeString(991517538, 'æ', 6), (IFormatProvider)MelmeTro.core.BulkTransferResult.GetInvariantCulture('\u000E', '?')), ResponseParser.DecodeStringAlternate(4, 333518492, '1'), 945, 935);
            stamp = ChannelRouter.GetUtcStamp(130, 'Î');
            // Years from 2050 on use the long time form and earlier years the short form; both
            // strings are built first and only the year decides which is returned.
            if (stamp.Year >= 2050)
            {
                return longForm;
            }
            return shortForm;
        }

        public override void WriteTo(ByteBuffer4 buffer)
        {
            buffer.WriteTagged(StringDecoder.EncodeDefault(this.Cookie), this.Length);
        }

        protected internal override void OnBeforeWrite()
        {
            // After parsing, the text is rebuilt from the raw bytes and the length code is taken
            // from the parsed flags.
            this.Cookie = StringDecoder.DecodeDefault(this.Buffer);
            this.Length = this.Flags;
        }

        static TokenBlock()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal static int GetProcessCode<T0>(T0 process, int key, int salt) where T0 : Process
        {
            if ((key ^ salt) - 74 == 0)
            {
                return process.Id;
            }
            return 7;
        }
    }

    class EncoderHolder : MessageBase
    {
        public EncoderHolder()
        {
            this.Length = 4;
        }

        public EncoderHolder(byte[] data)
        {
            this.Length = 4;
            this.Buffer = data;
        }

        public override void WriteTo(ByteBuffer4 buffer)
        {
            buffer.WriteTagged(this.Buffer, this.Length);
        }

        static EncoderHolder()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal static System.Text.Encoder CreateEncoder<T0>(T0 encoding, char key, short salt) where T0 : System.Text.Encoding
        {
            if ((salt ^ key) - 105 == 0)
            {
                return encoding.GetEncoder();
            }
            return null;
        }
    }

    sealed class ExtendedEncoderHolder : EncoderHolder
    {
        public ExtendedEncoderHolder()
        {
            this.Length = 22;
        }

        static ExtendedEncoderHolder()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

    sealed partial class SimpleWriter : MessageBase
    {
        public SimpleWriter()
        {
            this.Length = 12;
        }

        public override void WriteTo(ByteBuffer4 buffer)
        {
            buffer.WriteTagged(this.Buffer, this.Length);
        }

        static SimpleWriter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal static System.Text.StringBuilder AppendSeparator<T0>(T0 builder, char value, int key1, int key2) where T0 : class
        {
            return ((System.Text.StringBuilder)(object)builder).Append(value);
        }
    }

    sealed class ByteBlock : MessageBase
    {
        public ByteBlock()
        {
            this.Length = 3;
        }

        public ByteBlock(byte[] data)
        {
            this.Length = 3;
            this.Buffer = data;
        }

        public override void WriteTo(ByteBuffer4 buffer)
        {
            buffer.WriteBitString(this.Buffer, this.Length);
        }

        static ByteBlock()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

    abstract class ContainerBase : MessageBase
    {
        internal ItemList Items;
        private NetworkUtilities.ParseState parseState;

        public abstract override void WriteTo(ByteBuffer4 buffer);

        protected internal abstract MessageBase CreateChild();

        public ContainerBase()
        {
            // The running total of bytes consumed by children starts at zero for each new
            // container.
            this.parseState.Value = 0;
            this.Items = new ItemList();
            this.Length = 49;
        }

        public void AddChild(MessageBase child)
        {
            MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(this.Items, child, 437, 388);
        }

        public int GetCount()
        {
            int count = this.Items.CountItems();
            return count;
        }

        public MessageBase GetChild(int index)
        {
            return (MessageBase)(this.Items.GetValueAt(index));
        }

        protected internal override int ParseBody(byte[] data, int offset)
        {
            // Parsing may stop partway when the input runs out; the last unfinished child is
            // resumed on the next call instead of a new child being created.
            while (!IsDone)
            {
                int count = this.Items.CountItems();
                // A new child is needed when there are none yet or the last one finished parsing.
                bool lastDone = count <= 0 || GetChild(count - 1).IsDone;
                MessageBase child;
                if (lastDone)
                {
                    child = this.CreateChild();
                    this.AddChild(child);
                }
                else
                {
                    child = GetChild(count - 1);
                }
                child.SetReady(false);
                offset = child.ParseFrame(data, offset);
                // The child needs more data, so the current offset is returned and parsing resumes
                // here later.
                if (!child.IsDone)
                {
                    return offset;
                }
                child.SyncLength();
                // The child's header position plus its content count is added to the running total
                // used to detect the end of this container.
                offset = this.Advance(child.Position + child.Count, data, offset);
            }
            return offset;
        }

        protected internal int Advance(int amount, byte[] data, int offset)
        {
            this.parseState.Value += amount;
            // In the final-form case the end is marked by two zero bytes rather than a declared
            // length; both bytes must be present in the data, otherwise parsing waits for more
            // input.
            if (base.IsFinal)
            {
                if (data.Length > offset + 1 && ReadByte(data, offset) == 0 && ReadByte(data, offset + 1) == 0)
                {
                    IsDone = true;
                    // The two terminating zero bytes are consumed so the caller continues after
                    // them.
                    offset += 2;
                }
            }
            else if (this.parseState.Value >= this.Count)
            {
                IsDone = true;
            }
            return offset;
        }

        internal static void SelectTab<T0, T1>(T0 tabControl, T1 page, char key, short salt) where T0 : System.Windows.Forms.TabControl where T1 : System.Windows.Forms.TabPage
        {
            if ((salt ^ key) - 89 == 0)
            {
                tabControl.SelectedTab = page;
            }
        }
    }
}
