/*
 * Callback fired to create a connection, with its details passed in event arguments.
 */
namespace prirolor
{
    public interface IRealDbDataAccessEvent
    {
        void FireCreateConnection(RealDbDataAccessEventArgs args);
    }
}
