namespace App.Messaging
{
    /// <summary>Wrapper class for algorithm parameters.</summary>
    sealed class EmptyMarker : NullElement
    {
        /// <summary>
        /// Behaves exactly as NullElement; it is used as the parameters slot of a digest algorithm.
        /// </summary>
        public EmptyMarker()
        {
        }
    }
}
