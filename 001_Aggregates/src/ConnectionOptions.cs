/*
 * Connection flags, with encryption and pooling on and retry off by default.
 */
namespace Aggregates
{
    internal sealed class ConnectionOptions
    {
        public bool Encrypted = true;

        public bool Pooled = true;

        public bool Retry = false;
    }
}
