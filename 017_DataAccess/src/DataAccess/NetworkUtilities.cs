/*
 * Static helpers that wrap thread monitor calls, DNS lookups for a named host or the local
 * machine, socket endpoint reads, dictionary access and text-reader creation. Host lookups chain
 * together: GetHostAddress asks GetHostAddressText for a non-IPv6 address, and GetHostAddressText
 * resolves the machine name through ResolveAddressText and ResolveAddress. Lookup failures surface
 * as AppException, except in ResolveAddresses, which returns fallback text instead. Socket helpers
 * return 0 or fallback text rather than throwing when a socket or endpoint is missing. A static
 * constructor calls QueryNormalizer2.RegisterResourceResolver before any member runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DataAccess
{
    internal sealed partial class NetworkUtilities
    {
        /// <summary>
        /// copy byte arrays. 
        /// </summary>
        public static void CopyBytes(byte[] a, int b, byte[] c, int d, int e)
        {
            // Arguments follow Array.Copy order: e elements are copied from source a, starting at
            // index b, into destination c, starting at index d. Out-of-range indexes or lengths
            // throw rather than truncate.
            Array.Copy(a, b, c, d, e);
        }
        /// <summary>
        /// Get current thread.
        /// </summary>
        public static Thread GetCurrentThread()
        {
            return Thread.CurrentThread;
        }

        /// <summary>
        /// Wake all threads waiting on the specified object.
        /// </summary>
        public static void DisposeObject(object a)
        {
            // Despite its name, this wakes every thread waiting on a through Monitor.PulseAll. The
            // caller must hold a's lock, or a SynchronizationLockException is thrown.
            Monitor.PulseAll(a);
        }

        /// <summary>
        /// Wait on the specified object for the specified millisec.
        /// </summary>
        /// <param name="a">Object to wait on.</param>
        /// <param name="b">Number of millisec to wait.</param>
        public static void ApplySetting(object a, int b)
        {
            // Releases a's lock, waits up to b milliseconds for a pulse, then reacquires the lock.
            // The caller must already hold the lock, and the bool that says whether a pulse
            // arrived is discarded.
            Monitor.Wait(a, b);
        }

        /// <summary>
        /// Read Environment MachineName.
        /// </summary>
        public static string GetStringValue()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Check if specified IP address is IPv6 
        /// </summary>
        /// <param name="a">IP to be checked.</param>
        /// <returns>If specified IP is IPv6 it returns True. False if not.</returns>
        public static bool IsIPv6Address(IPAddress a)
        {
            return a.AddressFamily == AddressFamily.InterNetworkV6;
        }

        /// <summary>
        /// Given a hostname, returns its first IPv6 address if  true, otherwise its first address that is not IPv6. If no such address exists, an exception is thrown.
        /// </summary>
        /// <param name="a">The desired hostname.</param>
        /// <param name="b">If true, an IPv6 address is returned.</param>
        /// <returns>IP address.</returns>
        public static IPAddress ResolveAddress(string a, bool b)
        {
            IPAddress[] val = null;
            try
            {
                // DNS failures, such as an unknown host, are rethrown wrapped in AppException.
                val = Dns.GetHostAddresses(a);
            }
            catch (Exception ex)
            {
                throw new AppException(ex);
            }

            for (int i = 0; i < val.Length; i++)
            {
                if (b ? IsIPv6Address(val[i]) : !IsIPv6Address(val[i]))
                    return val[i];
            }

            // Reached only when no address matches. The message embeds hostname a and a middle
            // piece chosen by b.
            string m = string.Concat(new string[]
            {
                ReturnValueCommand.DecodeTableEntry(1079389916, 29, 1, 9L),
                b ? MelmeTro.core.MIMEPart.DecodeString(null, 0, '\u000B', 278925559) : DaemonDataSourceFactory.ResolveName('\u0006', 7, 1485112604, typeof(HmacCalculator)),
                ResponseParser.DecodeStringAlternate(0, 333540372, '"'),
                a,
                TDS.Core.TDS_Token.DecodeCachedString(typeof(AssemblyResolver.ResultHandler), 4, 1094186473)
            });

            throw new AppException(0, m);
        }

        public static string ResolveAddressText(string a, bool b)
        {
            return ResolveAddress(a, b).ToString();
        }

        public static string[] ResolveAddresses(string a)
        {
            // This is the result when the lookup returns no addresses, so the returned array
            // always has at least one element.
            string[] strarray = new string[] { ResponseParser.DecodeStringAlternate(4, 333513046, 'K') };
            try
            {
                IPAddress[] val = Dns.GetHostAddresses(a);
                if (val.Length > 0)
                {
                    strarray = new string[val.Length];
                    for (int num = 0; num < val.Length; num++)
                    {
                        strarray[num] = val[num].ToString();
                    }
                }
            }
            catch (Exception)
            {
                // Any lookup failure yields a one-element array holding different fallback text
                // instead of throwing.
                strarray = new string[] { ResponseParser.DecodeStringAlternate(8, 333513050, 'Ñ') };
            }
            return strarray;
        }

        public static string GetHostAddressText(bool a)
        {
            return ResolveAddressText(GetStringValue(), a);
        }

        public static string GetHostAddress()
        {
            // Prefers a non-IPv6 address of the local machine and throws AppException if there is
            // none.
            return GetHostAddressText(false);
        }



        public static object GetDictionaryValue(IDictionary a, object b)
        {
            return a[b];
        }

        public static void SetDictionaryValue(IDictionary a, object b, object c)
        {
            a[b] = c;
        }

        public static IEnumerator GetDictionaryKeys(IDictionary a)
        {
            if (a is Hashtable)
            {
                // A Hashtable is cloned so that key enumeration runs over a snapshot and is not
                // invalidated by later changes to the original. Other dictionaries are enumerated
                // live.
                a = (IDictionary)((Hashtable)a).Clone();
            }
            return GetCollectionEnumerator(a.Keys);
        }

        public static IEnumerator GetCollectionEnumerator(ICollection a)
        {
            return a.GetEnumerator();
        }

        public static int GetDictionaryCount(IDictionary a)
        {
            return a.Count;
        }

        public static int GetSocketPort(Socket a)
        {
            // Reports the local port, or 0 for a null socket or one with no local endpoint. The
            // cast assumes an IP endpoint.
            return (a == null || a.LocalEndPoint == null) ? 0 : ((IPEndPoint)a.LocalEndPoint).Port;
        }

        public static string GetSocketAddressText(Socket a)
        {
            // A null socket and an unbound socket each return their own fallback text.
            if (a == null)
                return ResponseParser.DecodeStringAlternate(1, 333513043, ')');
            if (a.LocalEndPoint == null)
                return ResponseParser.DecodeStringAlternate(6, 333513044, '&');
            return ((IPEndPoint)a.LocalEndPoint).Address.ToString();
        }

        public static string NormalizeText(string a, string b)
        {
            // When either side is empty, the other side is returned unchanged.
            if (a == null || a.Length == 0)
                return b;
            if (b == null || b.Length == 0)
                return a;
            // If b matches either pattern, b is returned by itself and a is ignored.
            if (StringMatcher2.Matches(b, TDS.Core.TDS_Token.DecodeCachedString(typeof(AggregateOperator.MinAccumulator), 4, 1094167587), 'ƙ', 'ǹ')
                || StringMatcher2.Matches(b, ResponseParser.DecodeStringAlternate(2, 333515554, '¼'), 'é', '\u0089'))
                return b;

            // Both parts get a substring replacement before they are joined.
            a = a.Replace(MelmeTro.core.MIMEPart.DecodeString(null, 2, 'È', 278968260), ResponseParser.DecodeStringAlternate(3, 333515555, 'D'));
            b = b.Replace(MelmeTro.core.MIMEPart.DecodeString(null, 4, '÷', 278968258), ResponseParser.DecodeStringAlternate(0, 333515552, '£'));

            string c = a;
            // The joining piece is appended only when a does not already match the pattern, so it
            // is not doubled.
            if (!StringMatcher2.Matches(c, ResponseParser.DecodeStringAlternate(4, 333515556, '\u0083'), 'Ϛ', 'λ'))
                c = c + ResponseParser.DecodeStringAlternate(2, 333515554, '`');
            c = c + b;
            // The final step swaps a token in the joined text for FileLocator.Separator(), which
            // is itself rewritten by one more replacement.
            return c.Replace(ResponseParser.DecodeStringAlternate(7, 333515559, '^'),
                FileLocator.Separator().Replace(MelmeTro.core.MIMEPart.DecodeString(null, 4, 'é', 278968258), ResponseParser.DecodeStringAlternate(6, 333560395, 'Í')));
        }

        public static string GetSocketEndpointAddress(Socket a)
        {
            // Reads the remote endpoint, unlike GetSocketAddressText, which reads the local one. A
            // missing socket or endpoint gives fallback text.
            if (a != null && a.RemoteEndPoint != null)
                return ((IPEndPoint)a.RemoteEndPoint).Address.ToString();
            return ResponseParser.DecodeStringAlternate(7, 333513045, 'ý');
        }

        public static int GetSocketPortValue(Socket a)
        {
            int port = 0;
            // Stays 0 for a null socket or one with no remote endpoint.
            if (a != null && a.RemoteEndPoint != null)
                port = ((IPEndPoint)a.RemoteEndPoint).Port;
            return port;
        }

        public static TextReader OpenTextReader(ByteStream a, string b)
        {
            TextReader reader;
            try
            {
                // Encoding.GetEncoding throws for an unknown or null name b, and the catch then
                // falls back to StreamReader's default encoding, UTF-8.
                reader = new StreamReader((Stream)a, Encoding.GetEncoding(b));
            }
            catch
            {
                reader = new StreamReader((Stream)a);
            }
            return reader;
        }

        public NetworkUtilities()
        {
        }

        static NetworkUtilities()
        {
            // Runs once, before the first use of any member.
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
