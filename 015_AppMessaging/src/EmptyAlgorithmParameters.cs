using System.Security.Cryptography;

namespace App.Messaging
{
    /// <summary>Wrapper class for algorithm identifier that contain NULL.</summary>
    sealed class EmptyAlgorithmParameters : SignatureAlgorithmIdentifier
    {
        /// <summary>
        /// Adds nothing to its base; the type names the algorithm slot of
        /// AlgorithmIdentifierWithParameters.
        /// </summary>
        public EmptyAlgorithmParameters()
        {
        }
    }
}
