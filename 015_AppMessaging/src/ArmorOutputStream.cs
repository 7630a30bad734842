
namespace App.Messaging
{
    /// <summary>
    /// This is an internal class and should not be used directly.
    /// </summary>
    internal sealed class ArmorOutputStream : ByteStream
    {
        /// <summary>
        /// Encoding is done by the wrapped ArmorEncodeStream built from the settings.
        /// </summary>
        public ArmorOutputStream(IPgpSettings settings): base(new ArmorEncodeStream(settings))
        {
        }
    }
}
