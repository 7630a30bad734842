/*
 * Holds a name, a byte array and a flag, all set at construction; only the content can be replaced
 * later.
 */
namespace App.Messaging {
    internal
    sealed
    class NamedBinaryValue : AuthBase {

        private bool isFlagged = false;
        private string name = "";
        private byte[] content = new byte[] { };

        public NamedBinaryValue(string name, byte[] content, bool flagged) {
            this.name = name;
            this.content = content;
            isFlagged = flagged;
        }

        public string GetName() {
            return name;
        }

        public byte[] GetContent() {
            return content;
        }

        public bool GetIsFlagged() {
            return isFlagged;
        }

        /// <summary>
        /// Unlike the constructor, which keeps the array it is given, this stores the result of
        /// CloneBytes.
        /// </summary>
        public void SetContent(byte[] data) {
            content = StringUtilities.CloneBytes(data);
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the content array reference.
        /// </summary>
        public override object Clone() {
            return MemberwiseClone();
        }
    }
}
