/*
 * Turns a host string into one IPAddress. A literal address is parsed directly, and any other name
 * goes through a DNS lookup that prefers an IPv4 entry and otherwise falls back to the first
 * address returned. A null or empty host is first replaced by a name from
 * QueryExecutor4.GetHostNameSafe. The static constructor calls
 * QueryNormalizer2.RegisterResourceResolver before any static member runs.
 */
using System.Net.Sockets;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace DataAccess
{
    internal sealed class AddressResolver
    {
        public AddressResolver()
        {
        }

        static AddressResolver()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal static IPAddress ResolveAddress(string host)
        {
            if (host == null || host.Length == 0)
            {
                host = QueryExecutor4.GetHostNameSafe(535, 608);
            }
            return ResolveCore(host, false);
        }

        private static IPAddress ResolveCore(string host, bool ipv6Addresses)
        {
            IPAddress parsed;
            // A literal address returns here without a DNS lookup.
            if (IPAddress.TryParse(host, out parsed))
            {
                if (parsed == null)
                    throw new ConversionException();
                return parsed;
            }
            var a = System.Net.Dns.GetHostEntry(host);
            var addrs = a.AddressList;
            if (addrs.Length <= 0)
                throw new ConversionException();
            foreach (var addr in addrs)
            {
                if (addr.AddressFamily == (ipv6Addresses ? System.Net.Sockets.AddressFamily.InterNetworkV6 : System.Net.Sockets.AddressFamily.InterNetwork))
                    return addr;
            }
            // No entry matched the wanted family, so the first entry is returned whatever its
            // family.
            return addrs[0];
        }

        internal static IPAddress GetLocalAddress()
        {
            return ResolveAddress(ResponseParser.DecodeStringAlternate(7, 333513045, '\u00AC'));
        }

        internal static bool WaitForHandle<T0>(T0 handle, int key1, int key2) where T0 : System.Threading.EventWaitHandle
        {
            // Blocks with no timeout until the handle is signalled.
            return handle.WaitOne();
        }
    }
}
