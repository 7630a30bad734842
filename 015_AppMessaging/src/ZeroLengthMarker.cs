namespace App.Messaging
{
    /// <summary>Wrapper class for PrivateKey.</summary>
    sealed class ZeroLengthMarker : NullElement
    {
        /// <summary>
        /// Behaves exactly as NullElement; it names the privateKey slot.
        /// </summary>
        public ZeroLengthMarker()
        {
        }
    }
}
