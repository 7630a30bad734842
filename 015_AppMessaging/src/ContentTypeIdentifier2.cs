using System.Security.Cryptography;

namespace App.Messaging
{
    /// <summary>Wrapper class for algorithm identifier that contain NULL.</summary>
    sealed class ContentTypeIdentifier2 : SignatureAlgorithmIdentifier
    {
        /// <summary>
        /// Adds nothing to SignatureAlgorithmIdentifier; it names the content type slot in
        /// ContentInfo3.
        /// </summary>
        public ContentTypeIdentifier2()
        {
        }
    }
}
