namespace App.Messaging
{
    /// <summary>
    /// Writes zip output to a file source and supports named restore markers.
    /// </summary>
    internal sealed class ZipFileOutput : ZipWriteSink
    {
        private bool closeOnDispose;
        /// <summary>
        /// The position just before the last RestoreToPoint. Rewind returns here.
        /// </summary>
        internal long savedPosition;
        private FileSourceBase source;
        public void SetCloseUnderlying(bool value)
        {
            this.closeOnDispose = value;
        }
        /// <summary>
        /// Names and positions are parallel lists. A name may repeat, and the newest entry with
        /// that name wins.
        /// </summary>
        internal ObjectList3 markNames = new ObjectList3();
        internal ObjectList3 markPositions = new ObjectList3();
        public ZipFileOutput(FileSourceBase output)
        {
            source = output;
        }
        public void Write(byte[] data, int offset, int count)
        {
            source.w(data, offset, count);
        }
        public void WriteByte(int value)
        {
            source.O(value);
        }
        public void FinishStream()
        {
            // This does nothing with the data.
        }
        public void Close()
        {
            try
            {
                // Sets the length to the current position, which cuts off any data past the last
                // write after a rollback.
                source.A(source.y());
            }
            finally
            {
                if (closeOnDispose)
                {
                    source.A();
                }
            }
        }
        public void MarkRestorePoint(string name)
        { // Records a named position in the output
            markNames.Add(name);
            markPositions.Add(source.y());
        }
        public bool RestoreToPoint(string name)
        { // Seeks back to the most recent marker with the given name
            savedPosition = source.y();
            for (int index = markNames.Size() - 1; index >= 0; index--)
            {
                if (((string)markNames.Get(index)).Equals(name))
                {
                    source.v((long)markPositions.Get(index));
                    return true;
                }
            }
            return false;
        }
        public void RestoreLastPosition()
        {
            source.A(source.y());
        }
        public void Rewind()
        { // Moves back to the position saved before the last restore
            source.v(savedPosition);
        }
        public bool IsSeekable()
        {
            // False means header patching is possible, so data descriptors are not used.
            return false;
        }
    }
}
