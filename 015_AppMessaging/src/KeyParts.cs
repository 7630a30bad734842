namespace App.Messaging {
    /// <summary>
    /// Holds the two parts of a key.
    /// </summary>
    internal sealed class KeyParts {

        /// <summary>The primary part of the key.</summary>
        public byte[] Primary;

        /// <summary>The secondary part of the key.</summary>
        public byte[] Secondary;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:App.Messaging.KeyParts"/> class.
        /// </summary>
        public KeyParts() {
        }
    }
}
