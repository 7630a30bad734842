namespace DataAccess
{
    /// <summary>
    /// The PKCS #12 container ChunkedPacketWriter stands in the left-out ChunkedPacketWriter.cs (a repeat
    /// of KeyEnvelope); its platform proxies, which StringDecoder, ByteConverter, Servicehost.Core and
    /// PlatformDisposable call, stay here.
    /// </summary>
    internal sealed class ChunkedPacketWriter
    {
        internal static System.PlatformID GetPlatform<T0>(T0 os, int key1, int key2) where T0 : class
        {
            return ((System.OperatingSystem)(object)os).Platform;
        }

        internal static System.PlatformID GetPlatformId<T0>(T0 os, int key1, int key2) where T0 : class
        {
            return ((System.OperatingSystem)(object)os).Platform;
        }

        internal static System.PlatformID ResolvePlatform<T0>(T0 os, int key1, int key2) where T0 : class
        {
            return ((System.OperatingSystem)(object)os).Platform;
        }
    }
}
