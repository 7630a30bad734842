/*
 * Collects trace output in memory so another thread can drain it later. Every TraceEvent, Write
 * and WriteLine call stamps its message with the current time, wraps it in a TextBoxStyler and
 * enqueues it under syncRoot. DequeueAll takes the same lock, empties the queue in arrival order
 * and returns it as an array.
 */
namespace DataAccess
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceProcess;
    using System.Windows.Forms;

    #endregion

    internal sealed class QueuedTraceListener : TraceListener
    {
        private Queue<TextBoxStyler> entries;

        #region Constructors

        public QueuedTraceListener()
        {
            // syncRoot must exist before any trace call arrives, because both enqueueing and
            // draining lock on it.
            syncRoot = new object();
            entries = new Queue<TextBoxStyler>();
            TraceOutputOptions = TraceOptions.None;
        }

        #endregion

        public TextBoxStyler[] DequeueAll()
        {
            List<TextBoxStyler> list = new List<TextBoxStyler>();

            lock (syncRoot)
            {
                // Draining inside one lock puts each concurrently traced entry in this batch or
                // the next; an empty queue yields an empty array.
                while (entries.Count > 0)
                    list.Add(entries.Dequeue());
            }

            return list.ToArray();
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            lock (syncRoot)
            {
                entries.Enqueue(new TextBoxStyler() { EventType = eventType, Label = string.Format(EntryFormat, DateTime.Now.ToString(TimestampFormat), message) });
            }
        }

        /// <summary>
        /// Plain Write calls carry no event type, so they are recorded as Information.
        /// </summary>
        public override void Write(string message)
        {
            lock (syncRoot)
                entries.Enqueue(new TextBoxStyler() { EventType = TraceEventType.Information, Label = string.Format(EntryFormat, DateTime.Now.ToString(TimestampFormat), message) });
        }

        public override void WriteLine(string message)
        {
            lock (syncRoot)
                entries.Enqueue(new TextBoxStyler() { EventType = TraceEventType.Information, Label = string.Format(EntryFormat, DateTime.Now.ToString(TimestampFormat), message) });
        }

        private static readonly string TimestampFormat;
        private static readonly string EntryFormat;
        private readonly object syncRoot;
    }
}
