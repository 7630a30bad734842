using System;

namespace DataAccess
{
    /// <summary>
    /// One channel of a channel session: the local and remote ids, window sizes and packet limits,
    /// the data waiting for window, and the flags and counters the session keeps for it.
    /// </summary>
    internal partial class StreamBuffer : ICloneable
    {
        protected internal int mode;
        protected internal string label2;
        public object Tag;

        private readonly object owner;
        private readonly string type;
        private readonly string name;
        private int localId;
        private int localWindow;
        private int localMaxPacket;
        private int remoteId;
        private long remoteWindow;
        private int remoteMaxPacket;
        private byte[] pending = new byte[0];
        private int pageIndex;
        private int pageSize;
        private long deadline;
        private bool locked;
        private bool ready;

        public StreamBuffer(object owner, string type, string name)
        {
            this.owner = owner;
            this.type = type;
            this.name = name;
        }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        public string GetText()
        {
            return name;
        }

        /// <summary>
        /// Sets this side's channel id, receive window and largest packet.
        /// </summary>
        public void SetWindow(int id, int windowSize, int maxPacket)
        {
            localId = id;
            localWindow = windowSize;
            localMaxPacket = maxPacket;
        }

        /// <summary>
        /// Sets the peer's channel id, send window and largest packet.
        /// </summary>
        public void SetCursor(int id, long windowSize, int maxPacket)
        {
            remoteId = id;
            remoteWindow = windowSize;
            remoteMaxPacket = maxPacket;
        }

        public int GetMode()
        {
            return remoteId;
        }

        public int GetLength()
        {
            return localId;
        }

        public int GetRowCount()
        {
            return localWindow;
        }

        public int GetIndex()
        {
            return localMaxPacket;
        }

        /// <summary>
        /// The bytes the peer will still accept.
        /// </summary>
        public long GetTotal()
        {
            return remoteWindow;
        }

        public void IncrementOffset(int count)
        {
            remoteWindow += count;
        }

        public void DecrementOffset(int count)
        {
            remoteWindow -= count;
        }

        /// <summary>
        /// How much of wanted may go in the next packet: no more than limit, the send window, or
        /// the peer's largest packet.
        /// </summary>
        public int ReadNumber(int wanted, int limit)
        {
            long size = Math.Min(Math.Min(wanted, limit), remoteWindow);
            if (remoteMaxPacket > 0)
            {
                size = Math.Min(size, remoteMaxPacket);
            }
            return (int)size;
        }

        public byte[] GetData()
        {
            return pending;
        }

        public bool IsEmpty()
        {
            return pending.Length == 0;
        }

        /// <summary>
        /// True while data waits for window, so new data has to queue behind it.
        /// </summary>
        public bool GetHeaderSeparator()
        {
            return pending.Length > 0;
        }

        /// <summary>
        /// Replaces the waiting data with count bytes of source from offset.
        /// </summary>
        public void LoadSegment(byte[] source, int offset, int count)
        {
            byte[] copy = new byte[count];
            Buffer.BlockCopy(source, offset, copy, 0, count);
            pending = copy;
        }

        public void AppendData(byte[] source, int offset, int count)
        {
            byte[] joined = new byte[pending.Length + count];
            Buffer.BlockCopy(pending, 0, joined, 0, pending.Length);
            Buffer.BlockCopy(source, offset, joined, pending.Length, count);
            pending = joined;
        }

        public void Append(byte[] source)
        {
            AppendData(source, 0, source.Length);
        }

        /// <summary>
        /// Takes the waiting data, leaving none behind.
        /// </summary>
        public byte[] EnsureData()
        {
            byte[] data = pending;
            pending = new byte[0];
            return data;
        }

        public int GetPageIndex()
        {
            return pageIndex;
        }

        public void SetPageIndex(int value)
        {
            pageIndex = value;
        }

        public int GetPageSize()
        {
            return pageSize;
        }

        public void SetPageSize(int value)
        {
            pageSize = value;
        }

        public int GetBlockSize()
        {
            return mode;
        }

        public void SetOffset(long value)
        {
            deadline = value;
        }

        public long GetOsMajorVersion()
        {
            return deadline;
        }

        public bool IsLocked()
        {
            return locked;
        }

        public bool IsReady()
        {
            return ready;
        }

        public void Update(bool value)
        {
            ready = value;
        }
    }
}
