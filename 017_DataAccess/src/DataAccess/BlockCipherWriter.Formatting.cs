/*
 * Renders byte arrays as text for the writer. DecryptBlocks walks the data in rows of 16 bytes,
 * writing each row's starting offset, a formatted entry per byte and then a character column in
 * which bytes outside 32 to 126 show as '.'. ConvertToString gives the bytes to an ArchiveReader2
 * read from position 8 and decodes what it returns. AppendRecord and AppendPair join a name and a
 * value with decoded separator strings into a ByteBuffer6.
 */
using System.Security.Cryptography;


namespace DataAccess
{
    internal sealed partial class BlockCipherWriter : SocketTransfer
    {
        private string DecryptBlocks(byte[] data)
        {
            TextBuffer buffer  = new TextBuffer();
            TextBuffer mapping = new TextBuffer();

            int length = data.Length;
            int paddedLength = length;

            // Rounds up to a multiple of 16 so the last row is full: 20 bytes give 32, so the
            // second row holds 4 real bytes and 12 fillers. Empty input gives 0, so no rows are
            // written.
            if (length % 16 != 0)
                paddedLength = length + (16 - length % 16);


            int i = 0;
            
            char ch;
            int bytesPrinted = 0;


            while (i < paddedLength)
            {

                // The separator goes between rows, never before the first one.
                if (i > 0)
                    buffer.Append(DaemonDataSourceFactory.ResolveName('x', 8, 1485138182, typeof(Community.CsharpSqlite.Sqlite3.dxRealloc)));


                buffer
                    .Append(StringDecoder.Int64ToHexFlag(i, 4, true))
                    .Append(ResponseParser.DecodeStringAlternate(0, 333518268, '8'));

                // The same mapping buffer is reused for every row, so it is cleared before the
                // row's 16 characters are collected.
                mapping.Truncate(0);
                bytesPrinted = 0;


                while (bytesPrinted < 16)
                {

                    // Past the real data, a filler string keeps the byte columns aligned, and the
                    // character column gets a space.
                    if (i >= length)
                    {
                        buffer.Append(ResponseParser.DecodeStringAlternate(1, 333518269, 'l'));
                        ch = ' ';
                    }
                    else
                    {
                        buffer.Append(StringDecoder.Int64ToHexFlag(data[i], 1, true));

                        if (data[i] < 32 || data[i] > 126)
                            ch = '.';
                        else
                            ch = (char)data[i];
                    }

                    buffer.Append(' ');
                    mapping.Append(ch);

                    bytesPrinted++;
                    i++;
                    
                }

                // The character column follows the byte columns on the same row.
                buffer
                    .Append(ResponseParser.DecodeStringAlternate(4, 333518264, 'u'))
                    .Append(mapping.ToText());
			
            }

            return buffer.ToText();
               
        }

        private string ConvertToString(byte[] data)
        {
            ArchiveReader2 reader = new ArchiveReader2(null, new object());
            reader.StoreBytes(data);
            // The first 8 stored bytes lie before the read position that PumpWorker starts from.
            reader.SetPosition(8);
            reader.PumpWorker();

            return StringDecoder.DecodeAll(reader.GetStopRequested()) as string;
        }

        private void AppendRecord(string name, int value, ByteBuffer6 frm)
        {
            // The parts are the name, a decoded separator, the value and a string derived from the
            // value, joined in that order.
            object[] parts = new object[4];
            parts[0] = name;
            parts[1] = ReturnValueCommand.DecodeTableEntry(1079457838, 16, 3, 11L);
            parts[2] = value;
            parts[3] = MelmeTro.core.ConnectionOption.DecodeString(value, 1116023026, 8);

            frm.AppendText(ArrayJoiner.JoinValues(parts, 'ǝ', 'Ʒ'));
        }

        private void AppendPair(string name, string value, ByteBuffer6 frm)
        {
            bool hasName  = !StringDecoder.IsNullOrEmpty(name);
            bool hasValue = !StringDecoder.IsNullOrEmpty(value);

            // Each case wraps the parts that are present in its own decoded strings. When both
            // name and value are null or empty, nothing is appended.
            if (hasName && hasValue)
            {
                frm.AppendText(string.Concat(new string[]{
                    ReturnValueCommand.DecodeTableEntry(1079453762, 16, 5, 13L),
                    name,
                    ResponseParser.DecodeStringFromTable(3, 851954673, 'T'),
                    value,
                    StringResolver.DecodeString(7L, null, 994163248, 6)
                }));
            }
            else if (hasName)
            {
                frm.AppendText(QueryPreparationStatement.ConcatenateValues<string, string>(
                    ReturnValueCommand.DecodeTableEntry(1079453761, 21, 6, 8L), name, 677, 691));
            }
            else if (hasValue)
            {
                frm.AppendText(ConditionNormalizer2.ConcatOrReplace<string, string, string>(
                    MelmeTro.Formatters.toitalic.DecodeString(991511360, 'Î', 7),
                    value,
                    StringResolver.DecodeString(14L, null, 994163254, 0),
                    'ə', 563));
            }
        }
    }
}
