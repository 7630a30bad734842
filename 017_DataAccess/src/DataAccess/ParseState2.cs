/*
 * Holds the per-level parse data that EscapingWriter pushes, plus a helper that forwards one event
 * to a TraceListener and a nested record for a byte range with status flags.
 */
using System.Diagnostics;

namespace DataAccess
{
    internal sealed class ParseState2
    {
        public int Level = 0;
        public int Position = 0;
        public int Mode = 1;

        public ParseState2(int level)
        {
            Level = level;
            // Level 1 starts with Mode 3, and any other level keeps the default Mode 1.
            if (level == 1)
            {
                Mode = 3;
            }
        }

        internal static void WriteTraceEvent<T0, T1, T2, T3>(T0 listener, T2 eventCache, T1 source, TraceEventType eventType, int id, T3 message, int key1, int key2)
            where T0 : TraceListener
            where T1 : class
            where T2 : TraceEventCache
            where T3 : class
        {
            // source and message are cast to string, so at runtime each must be a string or null.
            listener.TraceEvent(eventCache, (string)(object)source, eventType, id, (string)(object)message);
        }

        internal sealed class Segment
        {
            internal byte[] Data;
            internal uint Offset;
            internal uint Length;
            internal bool IsPending;
            internal bool IsClosed;
        }
    }
}
