/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace App.Messaging
{
    internal sealed class NullArchive
    {
        public NullArchive()
        {
        }
    }
}
