
namespace App.Messaging
{
    /// <summary>
    /// This is an internal class and should not be used directly.
    /// </summary>
    internal sealed class ArmorInputStream : ByteStream
    {
        /// <summary>
        /// Decoding is done by the wrapped ArmorDecodeStream built from the settings.
        /// </summary>
        public ArmorInputStream(IPgpSettings settings) : base(new ArmorDecodeStream(settings))
        {
        }
    }
}
