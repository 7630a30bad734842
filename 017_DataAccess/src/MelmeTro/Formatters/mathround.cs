/*
 * Derives from round, runs the same RegisterResourceResolver call in its static constructor, and
 * adds two generic helpers that each wrap one library call in a loop driven by an integer state
 * and a switch. Each helper starts by resetting a pass counter and then compares the two check
 * arguments against a constant XORed with that counter. On a match the wrapped call runs once. On
 * a mismatch the next state is read from a shared static table. Both helpers read shared static
 * tables from other classes, and each one also writes to one of those tables.
 */
using System;

namespace MelmeTro.Formatters
{
    public class mathround : round
    {
        public mathround()
        {
        }

        static mathround()
        {
            global::DataAccess.QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Writes a specified number of bytes to a stream using data from a buffer.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        /// <param name="buffer">The buffer that holds the data.</param>
        /// <param name="offset">The offset of the first byte to write.</param>
        /// <param name="count">The number of bytes to write.</param>
        /// <param name="key">Check value.</param>
        /// <param name="marker">Check value.</param>
        internal static void WriteSegment<T0>(T0 stream, byte[] buffer, int offset, int count, char key, int marker) where T0 : System.IO.Stream
        {
            // start is 0 until a pass through cases 2 or 3 sets it to 547. The exit test in case
            // 78 uses it together with end.
            int passes = 0, start = 0;
            byte[] byteTable = Community.CsharpSqlite.SQLiteClient.SqliteDataReader.ByteTable;
            int[] codes = MelmeTro.core.ConnectionStringPrps.Codes;
            int state = 5;
            while (true)
            {
                switch (state)
                {
                    case 7:
                    case 9:
                        return;
                    case 8:
                        // This runs with passes still 0, so it matches only when (marker ^ key)
                        // equals 127. For example, marker 127 with key '\0' gives 127 - 127 = 0,
                        // which selects state 3. Any other pair selects state 6.
                        state = ((marker ^ key) - 127 ^ passes) == 0 ? 3 : 6;
                        break;
                    case 6:
                        // The next state comes from a shared table entry, so what happens next
                        // depends on that table's contents.
                        state = byteTable[238] - 185;
                        break;
                    case 4:
                        state = codes[45] - 36595;
                        break;
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        // Only state 3 writes the buffer. States 0 to 2 go through the same steps
                        // without writing.
                        if (state == 3)
                        {
                            stream.Write(buffer, offset, count);
                        }
                        if (state >= 2)
                        {
                            passes++;
                            start = 547;
                        }
                        int end = 579;
                        // Updates a shared static lookup table on every pass through this branch,
                        // whether or not anything was written.
                        global::DataAccess.RollingFileLogger.lookupTable[366] = global::DataAccess.RollingFileLogger.lookupTable[366] + global::DataAccess.RollingFileLogger.lookupTable[65] & 181;
                        // Whether start is 0 or 547, this test leaves the switch. With start 547:
                        // 579 - 3282 = -2703, and 3474 > -2703, which selects state 7. With start
                        // 0: 3474 > 579. So any pass through cases 0 to 3 returns, and the write
                        // happens at most once.
                        state = 3474 > end - start * 6 ? 7 : 4;
                        break;
                    default:
                        passes = 0;
                        state = 8;
                        break;
                }
            }
        }

        /// <summary>
        /// Peeks (doesn't take it out of the queue) and returns the object at
        /// the front of the queue.
        /// </summary>
        /// <param name="queue">Queue to peek.</param>
        /// <param name="key">Check value.</param>
        /// <param name="marker">Check value.</param>
        /// <returns>Object that is peeked.</returns>
        internal static object PeekQueueItem<T0>(T0 queue, short key, short marker) where T0 : System.Collections.Queue
        {
            // item stays null unless the check in case 8 matches. A mismatch sends the loop
            // through state 3, which leaves null as the result.
            object item = null;
            int square = 0;
            int passes = 0;
            char[] delimiters = global::DataAccess.QueryExecutor2.delimiters;
            int state = 10;
            while (true)
            {
                switch (state)
                {
                    case 0:
                    case 3:
                        item = null;
                        state = 5;
                        break;
                    case 2:
                        return item;
                    case 4:
                        state = 8;
                        break;
                    case 5:
                    case 7:
                        passes++;
                        // square becomes marker * (marker + 1), the product of two consecutive
                        // integers, so it is always even. For example, marker 3 gives 9 + 3 = 12.
                        square = marker * marker;
                        square = marker + square;
                        state = 9;
                        break;
                    case 6:
                        item = queue.Peek();
                        state = 5;
                        break;
                    case 8:
                        // Changes a shared byte table entry, keeping only its low two bits, once
                        // per call before the check.
                        Community.CsharpSqlite.SQLiteClient.SqliteDataReader.ByteTable[250] = (byte)((Community.CsharpSqlite.SQLiteClient.SqliteDataReader.ByteTable[250] ^ key) & 3);
                        // Requires (marker ^ key) to equal 104. A match reaches Queue.Peek, which
                        // leaves the queue unchanged and throws if the queue is empty.
                        state = ((marker ^ key) - 104 ^ passes) == 0 ? 6 : 3;
                        break;
                    case 9:
                        // square is always even, so this always selects state 2 and returns item.
                        // The table branch is never taken.
                        state = square % 2 != 0 ? delimiters[129] - 9813 : 2;
                        break;
                    default:
                        passes = 0;
                        state = 8;
                        break;
                }
            }
        }
    }
}
