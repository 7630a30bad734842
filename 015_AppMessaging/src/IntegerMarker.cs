namespace App.Messaging
{
    /// <summary>Wrapper class for INTEGER.</summary>
    sealed class IntegerMarker : IntegerValue
    {
        /// <summary>
        /// Adds nothing to IntegerValue.
        /// </summary>
        public IntegerMarker()
        {

        }

    }
}
