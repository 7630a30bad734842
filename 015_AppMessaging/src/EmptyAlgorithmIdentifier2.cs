using System.Security.Cryptography;

namespace App.Messaging
{
    /// <summary>Wrapper class for algorithm identifier that contains NULL.</summary>
    sealed class EmptyAlgorithmIdentifier2 : SignatureAlgorithmIdentifier
    {
        /// <summary>
        /// Adds nothing to its base; it names the privateKeyAlgorithm slot.
        /// </summary>
        public EmptyAlgorithmIdentifier2()
        {
        }
    }
}
