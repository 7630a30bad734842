/*
 * Collects thin wrappers over .NET platform calls used by the messaging code. These cover time,
 * array copy, Monitor waits and pulses, the DNS host name, socket endpoint fields, dictionary and
 * ObjectList3 lookups, and text readers and writers over a ByteStream2. Most methods forward a
 * single call. The socket helpers and the encoding-based reader and writer factories add fallbacks
 * for missing or rejected input.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace App.Messaging
{
    #region
    sealed class PlatformUtils
    {
        public static long GetTimestampMillis()
        {
            // Counts milliseconds since the Unix epoch in UTC: 621355968000000000 is the epoch's
            // tick count, and one millisecond is 10000 ticks.
            return (DateTime.UtcNow.Ticks - 621355968000000000L) / 10000L;
        }

        public static void CopyBytes(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length)
        {
            // Array.Copy handles overlapping ranges within one array and throws for ranges past
            // either array's end.
            Array.Copy(source, sourceIndex, destination, destinationIndex, length);
        }

        public static Thread GetCurrentThread()
        {
            return Thread.CurrentThread;
        }

        public static void PulseAllWaiters(object monitor)
        {
            // Like the Wait helpers below, this needs the caller to hold the lock on monitor;
            // otherwise Monitor throws SynchronizationLockException.
            Monitor.PulseAll(monitor);
        }

        public static void WaitWithTimeout(object monitor, int timeout)
        {
            // timeout is in milliseconds. The bool from Monitor.Wait is dropped, so the caller
            // cannot tell a timeout from a pulse.
            Monitor.Wait(monitor, timeout);
        }

        public static void WaitForPulse(object monitor)
        {
            Monitor.Wait(monitor);
        }

        public static string GetHostName()
        {
            return Dns.GetHostName();
        }

        public static bool IsIPv6(IPAddress address)
        {
            return address.AddressFamily == AddressFamily.InterNetworkV6;
        }

        /// <summary>
        /// The flag is ignored, and the value comes back as given.
        /// </summary>
        public static string ReturnAsIs(string value, bool flag)
        {
            return value;
        }

        /// <summary>
        /// Ignores value and always returns a one-element array holding an empty string.
        /// </summary>
        public static string[] EmptyStringArray(string value)
        {
            return new[] { "" };
        }

        public static string GetLocalHostName(bool flag)
        {
            return ReturnAsIs(GetHostName(), flag);
        }

        /// <summary>
        /// Resolves to Dns.GetHostName(), since the flag passed along has no effect.
        /// </summary>
        public static string GetDefaultHostName()
        {
            return GetLocalHostName(false);
        }

        public static object GetEntry(IDictionary dictionary, object key)
        {
            return dictionary[key];
        }

        public static void SetEntry(IDictionary dictionary, object key, object value)
        {
            dictionary[key] = value;
        }

        public static int IndexOf(ObjectList3 list, object item)
        {
            return IndexOfFrom(list, item, 0);
        }

        /// <summary>
        /// Matches null to null and otherwise calls Equals on the stored element. Returns -1 when
        /// nothing matches from startIndex on.
        /// </summary>
        public static int IndexOfFrom(ObjectList3 list, object item, int startIndex)
        {
            for (int index = startIndex; index < list.Size(); index++)
            {
                object current = list.Get(index);
                if ((current == null && item == null) || (current != null && current.Equals(item)))
                {
                    return index;
                }
            }

            return -1;
        }

        public static int LastIndexOf(ObjectList3 list, object item)
        {
            for (int index = list.Size() - 1; index >= 0; index--)
            {
                object current = list.Get(index);
                if ((current == null && item == null) || (current != null && current.Equals(item)))
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// A PropertyMap is enumerated through the keys of its Clone() result rather than through
        /// the map itself; any other dictionary is enumerated directly.
        /// </summary>
        public static IEnumerator GetDictionaryEnumerator(IDictionary dictionary)
        {
            if (dictionary is PropertyMap)
            {
                dictionary = (IDictionary)((PropertyMap)dictionary).Clone();
            }

            return GetEnumerator(dictionary.Keys);
        }

        public static IEnumerator GetEnumerator(ICollection collection)
        {
            return collection.GetEnumerator();
        }

        public static int GetCount(IDictionary dictionary)
        {
            return dictionary.Count;
        }

        /// <summary>
        /// A null socket, or one without a local endpoint, gives 0, and the address helpers give ""
        /// in the same cases. The cast expects an IPEndPoint.
        /// </summary>
        public static int GetLocalPort(Socket socket)
        {
            if (socket == null)
            {
                return 0;
            }

            if (socket.LocalEndPoint == null)
            {
                return 0;
            }

            return ((IPEndPoint)socket.LocalEndPoint).Port;
        }

        public static string GetLocalAddress(Socket socket)
        {
            if (socket == null)
            {
                return "";
            }

            if (socket.LocalEndPoint == null)
            {
                return "";
            }

            return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
        }

        public static string GetRemoteAddress(Socket socket)
        {
            if (socket == null || socket.RemoteEndPoint == null)
            {
                return "";
            }

            return ((IPEndPoint)socket.RemoteEndPoint).Address.ToString();
        }

        public static int GetRemotePort(Socket socket)
        {
            if (socket == null || socket.RemoteEndPoint == null)
            {
                return 0;
            }

            return ((IPEndPoint)socket.RemoteEndPoint).Port;
        }

        public static bool IsAsciiString(string value)
        {
            return new CommandDetector(value).Exists();
        }

        public static TextReader CreateReader(ByteStream2 stream)
        {
            return new StreamReader(stream);
        }

        /// <summary>
        /// If Encoding.GetEncoding or the constructor throws, for example on an unknown name, the
        /// reader falls back to StreamReader's default UTF-8.
        /// </summary>
        public static TextReader CreateReaderWithEncoding(ByteStream2 stream, string encoding)
        {
            try
            {
                return new StreamReader(stream, Encoding.GetEncoding(encoding));
            }
            catch
            {
                return new StreamReader(stream);
            }
        }

        public static TextWriter CreateWriter(ByteStream2 stream)
        {
            return new StreamWriter(stream);
        }

        /// <summary>
        /// Same fallback as the reader: any failure gives a StreamWriter with its default UTF-8
        /// encoding.
        /// </summary>
        public static TextWriter CreateWriterWithEncoding(ByteStream2 stream, string encoding)
        {
            try
            {
                return new StreamWriter(stream, Encoding.GetEncoding(encoding));
            }
            catch
            {
                return new StreamWriter(stream);
            }
        }

        /// <summary>
        /// Tries Length - Position on the inner stream first, then stream.Available(); if both throw
        /// IOException it returns 0. Other exception types still propagate.
        /// </summary>
        public static long GetRemainingLength(ByteStream2 stream)
        {
            try
            {
                Stream inner = stream.BaseStream;
                return inner.Length - inner.Position;
            }
            catch (IOException)
            {
            }

            try
            {
                return stream.Available();
            }
            catch (IOException)
            {
            }

            return 0L;
        }

        public static object CreateInstance(Type type)
        {
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// A null or empty value, or one containing a NUL char, returns false before
        /// CommandDetector is consulted.
        /// </summary>
        public static bool IsValidText(string value)
        {
            if (value == null || value.Length == 0)
            {
                return false;
            }

            if (value.IndexOf('\0') >= 0)
            {
                return false;
            }

            return new CommandDetector(value).Exists();
        }
    }
    #endregion
}
