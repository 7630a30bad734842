namespace App.Messaging
{
    /// <summary>Wrapper class for EncryptedDigest.</summary>
    sealed class NullMarker : NullElement
    {
        /// <summary>
        /// Behaves exactly as NullElement; the separate type only names the signature field.
        /// </summary>
        public NullMarker()
        {
        }
    }
}
