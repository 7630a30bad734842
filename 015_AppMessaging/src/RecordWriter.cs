namespace App.Messaging {
    /// <summary>
    /// Every method is a virtual no-op, so a subclass overrides only the writes it handles, and any
    /// call it leaves alone is silently ignored.
    /// </summary>
    internal abstract class RecordWriter : RecordSink {
        /// <summary>
        /// The base version checks nothing, so null strings or any opcode pass without error unless
        /// an override rejects them.
        /// </summary>
        public virtual void WriteEntry(string experience_hash, int opcode, string data) {
        }
        public virtual void SetLevel(int code) {
        }
        public virtual void WriteCode(int code, string reason) {
        }
        public virtual void WriteField(string code, string message) {
        }
        public virtual void WriteFlags(string data, bool[] experimental) {
        }
        public virtual void WriteRecord(string code, string message, string priority) {
        }
        public virtual void WriteBlock(string code, string message, string priority) {
        }
        public virtual void WriteTimed(string code, string err_description, string time, string file, string line, long progress) {
        }
        /// <summary>
        /// Line, column and location arrive as strings, not numbers, so overrides must parse them
        /// if needed.
        /// </summary>
        public virtual void WriteFullRecord(string errId, long now, string file, string line, string column, string location, string structuredStackTrace, string exceptionType, string lastMessage) {
        }
        public virtual void WriteNote(int fps, string message) {
        }
        /// <summary>
        /// The base neither reads nor keeps the byte array or flags.
        /// </summary>
        public virtual void WriteBinary(byte[] bin, string script, string comment, string v, bool[] context) {
        }
        public virtual void WriteMarker(string d) {
        }
        public virtual void WriteCount(int p) {
        }
        /// <summary>
        /// Calling this on a subclass that doesn't override it has no effect.
        /// </summary>
        public virtual void WriteRange(int bitrate, long size, int rayleigh, string size_cksump) {
        }
    }
}
