namespace DataAccess {
    /// <summary>
    /// One loaded certificate; Key holds its serial text once parsed.
    /// </summary>
    internal sealed class RecordEntry2 {
        internal string Key = ResponseParser.DecodeStringAlternate(3, 333513041, 'e');
        internal string Text = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0095');
        internal ChainedReader Data = null;
        internal bool IsDirty = false;

        public RecordEntry2() {
        }

        static RecordEntry2() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
