/*
 * Sends an occasional encrypted usage check over HTTP, and turns sync XML into parameterised SQL.
 * VersionChecker counts connections in CheckVersion and, at most once per period, builds a Base64
 * payload (SerializeFields, then TeaEncryptor, then a version byte). It then copies proxy and
 * firewall settings from the connection and sends the GET request on a low-priority thread that
 * reads the sessionData and settings fields set just before. SyncXmlHandler gets parser callbacks
 * and builds ChangeBlocks of SqlStatementBuilders, which render INSERT, UPDATE, DELETE or
 * temp-table inserts. BatchStatement groups consecutive builders of the same kind and table into
 * one set-based statement. ComparisonEvaluator compares two values after choosing a common type,
 * and AffectedRowsResultSet is a result with a row count but no readable rows.
 */
#define NET3_5
#define TRACE
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Data.Common;
using System.Dynamic;
using System.Linq.Expressions;
using System.Collections.Concurrent;
namespace App.Messaging
{
    /// <summary>
    /// CheckVersion is the only entry point that does work. The fields connectionCount,
    /// lastCheckTime, sessionData and settings are shared between calling threads and the sender
    /// thread, and the lock on this instance guards the step that schedules a check.
    /// </summary>
    internal sealed class VersionChecker : Object
    {
        /// <summary>
        /// Written as the first byte of the decoded payload, ahead of the ciphertext.
        /// </summary>
        private static readonly byte PayloadVersion = (byte) 1;
        /// <summary>
        /// ReadSettings copies this into ConnectionSettings.CheckBaseUrl, and SendCheck appends
        /// "/check?sid=" and the payload to it.
        /// </summary>
        private static readonly string CheckUrl = "https://versions.example";
        /// <summary>
        /// Passed as the password to TeaEncryptor, which uses only its first 16 UTF-8 bytes.
        /// </summary>
        private static readonly string CheckKey = "CHECK_KEY_PLACEHOLDER";
        /// <summary>
        /// Counts eligible connections since the last scheduled check. It changes only through
        /// Interlocked and is set back to zero each time a check is scheduled.
        /// </summary>
        private long connectionCount;
        /// <summary>
        /// Holds -1 until the first check is scheduled, then the Clock.CurrentTimeMillis value
        /// taken under the lock.
        /// </summary>
        private long lastCheckTime;
        /// <summary>
        /// A check is considered only once this many eligible connections have been counted.
        /// </summary>
        private static readonly int CheckInterval = 10;
        /// <summary>
        /// Even after the count threshold is reached, a new check waits until this much time has
        /// passed since lastCheckTime.
        /// </summary>
        private static readonly int MinCheckPeriod = 300000;
        /// <summary>
        /// While false, CheckVersion returns at once and does not count the connection.
        /// </summary>
        private bool enabled;
        /// <summary>
        /// nodeId, serverKey and sku go into the payload at field indexes 1, 2 and 7.
        /// </summary>
        private string nodeId;
        private string serverKey;
        private string sku;
        /// <summary>
        /// Set to -1 if Environment.ProcessorCount throws. Sent as field index 6.
        /// </summary>
        private int processorCount;
        /// <summary>
        /// The Base64 payload that CheckVersion builds under the lock. SendCheck reads it for the
        /// sid query value.
        /// </summary>
        private string sessionData;
        /// <summary>
        /// The settings read at scheduling time. SendCheck reads them once into a local variable.
        /// </summary>
        private ConnectionSettings settings;

        /// <summary>
        /// Encrypts a byte array with a 128-bit key taken from a password. The output is the
        /// plaintext length as a big-endian 32-bit word, followed by the data padded with zero
        /// bytes to a multiple of 8, with each 8-byte block put through 32 mixing rounds.
        /// </summary>
        internal sealed class TeaEncryptor : Object
        {
            /// <summary>
            /// Four 32-bit key words, used in pairs: key[0] and key[1] for the left half, key[2]
            /// and key[3] for the right half.
            /// </summary>
            private uint[] key;
            public TeaEncryptor(string password)
            {
                // Zero-filled, so a shorter password is padded with zeros and a longer one is cut
                // to 16 bytes. For example, a 5-byte password leaves bytes 5 to 15 at zero.
                byte[] keyBytes = new byte[16];
                byte[] raw;
                // If encoding or copying throws, the exception is dropped and the key is built
                // from whatever bytes are in keyBytes at that point.
                try
                {
                    raw = StringUtil.GetBytes(password, "utf-8");
                    ArrayUtil.Copy(raw, 0, keyBytes, 0, raw.Length < 16 ? raw.Length : 16);
                }
                catch (Exception)
                {
                }

                this.key = new uint[4];
                int position = 0;
                for (int index = 0; index < 4; index++)
                {
                    // Packs each group of four bytes little-endian: C# evaluates operands left to
                    // right, so the first position++ gives the lowest byte. For example, bytes 01
                    // 02 03 04 become 0x04030201.
                    this.key[index] = (uint) (keyBytes[position++] & 255 | (keyBytes[position++] & 255) << 8 | (keyBytes[position++] & 255) << 16) | (keyBytes[position++] & 255u) << 24;
                }

            }

            /// <summary>
            /// The result length is 4 + 8 × ceil(n / 8) bytes for n input bytes, and only the words
            /// after the length word are encrypted.
            /// </summary>
            public byte[] Encrypt(byte[] data)
            {
                // Null or empty input returns an empty array, with no length word at all.
                if (data == null || data.Length < 1)
                {
                    return new byte[0];
                }

                // Counts whole 8-byte blocks, rounding up, and takes two words per block. For
                // example, 10 bytes gives 1 + 1 = 2 blocks, so wordCount is 4, the array has 5
                // words and the result has 20 bytes.
                int wordCount = (data.Length / 8 + (data.Length % 8 == 0 ? 0 : 1)) * 2;
                uint[] words = new uint[wordCount + 1];
                // The true length stays in plain form in word 0, so a reader can drop the zero
                // padding after decrypting.
                words[0] = (uint) data.Length;
                byte[] result = new byte[(wordCount + 1) * 4];
                // Data words start at index 1. Words past the end of the data keep the array
                // default of zero, which gives the padding.
                ToWords(data, 0, words, 1);
                // Starting at 1 leaves the length word untouched and makes the remaining even
                // number of words form complete pairs.
                EncryptBlocks(words, 1, this.key);
                ToBytes(words, 0, result, 0);
                return result;
            }

            /// <summary>
            /// Changes words in place, two at a time, from start to the end. The count of words
            /// after start must be even, or words[index + 1] runs past the end; Encrypt always
            /// passes 2n + 1 words with start 1.
            /// </summary>
            private void EncryptBlocks(uint[] words, int start, uint[] key)
            {
                uint left, right, sum;
                // Added to sum once per round, so after 32 rounds sum holds 32 times delta, modulo
                // 2^32.
                uint delta = (uint) 2654435769;
                for (int index = start, count = words.Length; index < count; index += 2)
                {
                    left = words[index];
                    right = words[index + 1];
                    sum = (uint) 0;
                    int rounds = 32;
                    while (rounds-- > 0)
                    {
                        sum += delta;
                        // In C#, + binds tighter than ^ and >> binds tighter than ^, so this is
                        // (((right << 4) + key[0]) ^ right) + (sum ^ (right >> 5)) + key[1]. It
                        // relies on uint arithmetic wrapping around.
                        left += ((right << 4) + key[0] ^ right) + (sum ^ right >> 5) + key[1];
                        // Uses the left value just updated in this round, so the two lines must
                        // stay in this order.
                        right += ((left << 4) + key[2] ^ left) + (sum ^ left >> 5) + key[3];
                    }

                    words[index] = left;
                    words[index + 1] = right;
                }

            }

            /// <summary>
            /// Packs bytes big-endian: the first byte goes into the top 8 bits. For example, 0A 0B
            /// 0C 0D becomes 0x0A0B0C0D, and a short last word keeps zeros in its low bytes.
            /// </summary>
            private void ToWords(byte[] data, int offset, uint[] words, int wordOffset)
            {
                int shift = 24;
                // Each target word is cleared before bytes are OR-ed into it, so earlier contents
                // can't leak into the result.
                words[wordOffset] = 0;
                int source = offset;
                int target = wordOffset;
                while (source < data.Length)
                {
                    words[target] |= (((uint) data[source]) & 255) << shift;
                    if (shift == 0)
                    {
                        target++;
                        shift = 24;
                        // When the data exactly fills the last word, target moves one past the
                        // end. This guard stops the write there.
                        if (target < words.Length)
                        {
                            words[target] = 0;
                        }

                    }
                    else
                    {
                        shift -= 8;
                    }

                    source++;
                }

            }

            /// <summary>
            /// Writes every word from wordOffset onward as four big-endian bytes, until output is
            /// full. The length word therefore comes out big-endian, although the key was read
            /// little-endian. Example: 0x0000000A becomes 00 00 00 0A.
            /// </summary>
            private void ToBytes(uint[] words, int wordOffset, byte[] output, int offset)
            {
                int byteIndex = 0;
                int length = output.Length;
                int source = wordOffset;
                for (int target = offset; target < length; target++)
                {
                    // Operator precedence makes this (words[source] >> (24 - 8 * byteIndex)) &
                    // 255, which gives the top byte first.
                    output[target] = (byte) (words[source] >> 24 - 8 * byteIndex & 255);
                    byteIndex++;
                    if (byteIndex == 4)
                    {
                        byteIndex = 0;
                        source++;
                    }

                }

            }

        }

        /// <summary>
        /// Raw strings and ports read by ReadSettings. SendCheck turns the strings into request
        /// settings by case-insensitive name matching.
        /// </summary>
        internal sealed class ConnectionSettings : Object
        {
            public string CheckBaseUrl;
            public int ConnectionMode;
            public int TimeoutSeconds;
            public string ProxyAutoDetect;
            public string ProxyServer;
            public int ProxyPort;
            public string ProxyAuthScheme;
            public string ProxyUser;
            public string ProxyPassword;
            public string ProxySslType;
            public string ProxyExceptions;
            public string FirewallServer;
            public int FirewallPort;
            public string FirewallUser;
            public string FirewallPassword;
            public string FirewallType;
            public ConnectionSettings() : base()
            {
            }

        }

        /// <summary>
        /// Starts with a count of zero, no previous check (-1) and checking turned on. Only the
        /// processor count is looked up here.
        /// </summary>
        public VersionChecker(string nodeId, string serverKey, string sku) : base()
        {
            this.connectionCount = 0L;
            this.lastCheckTime = -1L;
            this.nodeId = nodeId;
            this.serverKey = serverKey;
            this.sku = sku;
            this.enabled = true;
            try
            {
                this.processorCount = Environment.ProcessorCount;
            }
            catch (Exception)
            {
                this.processorCount = -1;
            }

        }

        /// <summary>
        /// Affects only later CheckVersion calls. A send thread that has already started runs to
        /// the end.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            this.enabled = enabled;
        }

        /// <summary>
        /// Called once per connection. Every tenth eligible call may schedule a check, but only if
        /// MinCheckPeriod has passed. The request is sent on a separate thread, so this call never
        /// waits for the network.
        /// </summary>
        public void CheckVersion(EvdeFen.Sql.IDataConnection connection)
        {
            if (!this.IsEnabledFor(connection))
            {
                return;
            }

            // The increment and the read are two steps, so count may include increments made by
            // other threads in between. That only affects the threshold test and the reported
            // number.
            Interlocked.Increment(ref this.connectionCount);
            long count = Interlocked.Read(ref this.connectionCount);
            // count < 0 catches the counter wrapping past long.MaxValue, so a wrapped counter
            // still triggers a check.
            if (count >= VersionChecker.CheckInterval || count < 0L)
            {
                // A quick test without the lock. It is repeated under the lock, so when several
                // threads pass the threshold together, only one of them schedules the check.
                if (this.CheckedRecently())
                {
                    return;
                }

                lock (this)
                {
                    if (this.CheckedRecently())
                    {
                        return;
                    }

                    // The time is recorded before the payload is built and the thread started. If
                    // either of those fails, the next attempt still waits the full period.
                    this.lastCheckTime = Clock.CurrentTimeMillis();
                    // Reports the count that triggered the check. For example, 12 is sent as "12",
                    // and a wrapped non-positive count is sent as long.MaxValue.
                    this.sessionData = this.BuildPayload(connection, count > 0L ? count : long.MaxValue);
                    // The settings are read now, on the calling thread, because SendCheck runs
                    // later and has no connection of its own.
                    this.settings = this.ReadSettings(connection);
                    // Counting starts again from zero, so the next check needs another ten
                    // eligible connections.
                    Interlocked.Exchange(ref this.connectionCount, 0L);
                    try
                    {
                        // The thread is started and not joined, so the caller goes on at once. If
                        // starting it throws, the check is skipped quietly.
                        new Thread(this.SendCheck) { Priority = ThreadPriority.Lowest }.Start();
                        return;
                    }
                    catch (Exception)
                    {
                        return;
                    }

                }

            }

        }

        /// <summary>
        /// Returns false only when checking is turned off or the connection's DisableTelemetry
        /// property parses as true. A null connection, or a property read that throws, counts as
        /// enabled.
        /// </summary>
        private bool IsEnabledFor(EvdeFen.Sql.IDataConnection connection)
        {
            if (!this.enabled)
            {
                return false;
            }

            if (connection != null)
            {
                try
                {
                    // StringUtil.ParseBool gets false as its fallback, so a missing or unparseable
                    // value leaves checking on.
                    return !StringUtil.ParseBool(connection.GetConnectionProperty("DisableTelemetry"), false);
                }
                catch (Exception)
                {
                }

            }

            return true;
        }

        /// <summary>
        /// Returns true while less than MinCheckPeriod has passed since lastCheckTime. It reads
        /// lastCheckTime without taking the lock itself.
        /// </summary>
        private bool CheckedRecently()
        {
            // lastCheckTime is -1 until the first check, so the first eligible connection is never
            // blocked by the period. The difference is in whatever units Clock.CurrentTimeMillis returns.
            if (this.lastCheckTime > -1L && Clock.CurrentTimeMillis() - this.lastCheckTime < VersionChecker.MinCheckPeriod)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs on the background thread. It copies the settings into an HttpCheckRequest and
        /// issues one GET. Every exception is swallowed and no result is kept.
        /// </summary>
        private void SendCheck()
        {
            try
            {
                HttpCheckRequest request = new HttpCheckRequest();
                // Reads the shared field once, so all settings in this request come from the same
                // ConnectionSettings object.
                ConnectionSettings current = this.settings;
                request.SetTimeout(current.TimeoutSeconds);
                // ConnectionMode is passed to SetFollowRedirects. ReadSettings always sets it to
                // 1.
                request.SetFollowRedirects(current.ConnectionMode);
                // The proxy is set only when ProxyAutoDetect is not "true" (ignoring case) and
                // ProxyServer is not empty. Otherwise all proxy auth, user, password, SSL and
                // exception settings are ignored.
                if (!StringUtil.EqualsIgnoreCase(current.ProxyAutoDetect, "true") && !StringUtil.IsNullOrEmpty(current.ProxyServer))
                {
                    request.SetProxy(current.ProxyServer, current.ProxyPort);
                    // Maps basic, digest, proprietary, none, ntlm and negotiate, ignoring case, to
                    // codes 0 to 5. Any other name makes no call and leaves the request default.
                    if (!StringUtil.IsNullOrEmpty(current.ProxyAuthScheme))
                    {
                        if (StringUtil.EqualsIgnoreCase(current.ProxyAuthScheme, "basic"))
                        {
                            request.SetProxyAuthScheme(0);
                        }
                        else if (StringUtil.EqualsIgnoreCase(current.ProxyAuthScheme, "digest"))
                        {
                            request.SetProxyAuthScheme(1);
                        }
                        else if (StringUtil.EqualsIgnoreCase(current.ProxyAuthScheme, "proprietary"))
                        {
                            request.SetProxyAuthScheme(2);
                        }
                        else if (StringUtil.EqualsIgnoreCase(current.ProxyAuthScheme, "none"))
                        {
                            request.SetProxyAuthScheme(3);
                        }
                        else if (StringUtil.EqualsIgnoreCase(current.ProxyAuthScheme, "ntlm"))
                        {
                            request.SetProxyAuthScheme(4);
                        }
                        else if (StringUtil.EqualsIgnoreCase(current.ProxyAuthScheme, "negotiate"))
                        {
                            request.SetProxyAuthScheme(5);
                        }

                    }

                    if (!StringUtil.IsNullOrEmpty(current.ProxyUser))
                    {
                        request.Sy(current.ProxyUser);
                    }

                    if (!StringUtil.IsNullOrEmpty(current.ProxyPassword))
                    {
                        request.SetProxyPassword(current.ProxyPassword);
                    }

                    // Maps auto, always, never and tunnel, ignoring case, to codes 0 to 3. Any
                    // other value makes no call.
                    if (!StringUtil.IsNullOrEmpty(current.ProxySslType))
                    {
                        if (StringUtil.EqualsIgnoreCase(current.ProxySslType, "auto"))
                        {
                            request.SetProxySslType(0);
                        }
                        else if (StringUtil.EqualsIgnoreCase(current.ProxySslType, "always"))
                        {
                            request.SetProxySslType(1);
                        }
                        else if (StringUtil.EqualsIgnoreCase(current.ProxySslType, "never"))
                        {
                            request.SetProxySslType(2);
                        }
                        else if (StringUtil.EqualsIgnoreCase(current.ProxySslType, "tunnel"))
                        {
                            request.SetProxySslType(3);
                        }

                    }

                    if (!StringUtil.IsNullOrEmpty(current.ProxyExceptions))
                    {
                        // The exception list is passed as a configuration string of the form
                        // "ProxyExceptionsList=<value>".
                        request.Config("ProxyExceptionsList=" + current.ProxyExceptions);
                    }

                }

                // Firewall settings are used whenever FirewallServer is not empty, whatever the
                // proxy settings are. ResetFirewall runs before the server, port and credentials
                // are applied.
                if (!StringUtil.IsNullOrEmpty(current.FirewallServer))
                {
                    request.ResetFirewall();
                    request.SetFirewallServer(current.FirewallServer);
                    request.SetFirewallPort(current.FirewallPort);
                    if (!StringUtil.IsNullOrEmpty(current.FirewallUser))
                    {
                        request.SetFirewallUser(current.FirewallUser);
                    }

                    if (!StringUtil.IsNullOrEmpty(current.FirewallPassword))
                    {
                        request.SetFirewallPassword(current.FirewallPassword);
                    }

                    // Maps none, tunnel, socks4 and socks5, ignoring case, to codes 0 to 3. A
                    // missing or unknown type makes no SetFirewallType call.
                    if (StringUtil.EqualsIgnoreCase(current.FirewallType, "none"))
                    {
                        request.SetFirewallType(0);
                    }
                    else if (StringUtil.EqualsIgnoreCase(current.FirewallType, "tunnel"))
                    {
                        request.SetFirewallType(1);
                    }
                    else if (StringUtil.EqualsIgnoreCase(current.FirewallType, "socks4"))
                    {
                        request.SetFirewallType(2);
                    }
                    else if (StringUtil.EqualsIgnoreCase(current.FirewallType, "socks5"))
                    {
                        request.SetFirewallType(3);
                    }

                }

                // The URL is the base URL, then "/check?sid=", then the Base64 text. sessionData
                // is appended as it is.
                request.Get(current.CheckBaseUrl + "/check?sid=" + this.sessionData);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Builds eight fields in a fixed order (time, node, server key, rtk, OEM key, count,
        /// processors, sku). Serialising, encrypting, adding the version byte and Base64 encoding
        /// each run only if the step before produced output, so any failure makes the result an
        /// empty string.
        /// </summary>
        private string BuildPayload(EvdeFen.Sql.IDataConnection connection, long count)
        {
            string runtimeKey = "";
            string oemKey = null;
            if (connection != null)
            {
                try
                {
                    // If the read throws, runtimeKey stays an empty string and is still written as
                    // field 3 with length zero. If the read returns null, the field is left out.
                    runtimeKey = connection.GetConnectionProperty("rtk");
                }
                catch (Exception)
                {
                }

                try
                {
                    oemKey = connection.GetConnectionProperty("OEMKey");
                    // An empty OEMKey is changed to null, so SerializeFields leaves field 4 out
                    // instead of writing it with length zero.
                    if (StringUtil.IsNullOrEmpty(oemKey))
                    {
                        oemKey = null;
                    }

                }
                catch (Exception)
                {
                }

            }

            ItemList<string> fields = new ItemList<string>();
            // Field 0 is the DateValue.UtcNow tick count divided by 10,000,000, written as decimal
            // text.
            fields.Add(Convert.ToString(DateValue.UtcNow().GetTicks() / 10000000));
            fields.Add(this.nodeId);
            fields.Add(this.serverKey);
            fields.Add(runtimeKey);
            fields.Add(oemKey);
            fields.Add(Convert.ToString(count));
            fields.Add(Convert.ToString(this.processorCount));
            fields.Add(this.sku);
            byte[] serialized = null;
            try
            {
                serialized = VersionChecker.SerializeFields(fields);
            }
            catch (Exception)
            {
            }

            byte[] encrypted = null;
            if (serialized != null)
            {
                try
                {
                    // A new encryptor is built for each payload, which derives the key from
                    // CheckKey again every time.
                    encrypted = new TeaEncryptor(VersionChecker.CheckKey).Encrypt(serialized);
                }
                catch (Exception)
                {
                }

            }

            byte[] payload = null;
            if (encrypted != null)
            {
                try
                {
                    // The payload is one version byte followed by the encrypted output. For 20
                    // encrypted bytes it is 21 bytes long.
                    payload = new byte[1 + encrypted.Length];
                    payload[0] = PayloadVersion;
                    ArrayUtil.Copy(encrypted, 0, payload, 1, encrypted.Length);
                }
                catch (Exception)
                {
                }

            }

            string result = "";
            if (payload != null)
            {
                try
                {
                    // The Base64 text becomes sessionData and goes into the URL unchanged.
                    result = StringUtil.ToBase64(payload);
                }
                catch (Exception)
                {
                }

            }

            return result;
        }

        /// <summary>
        /// The base URL, a 30-second timeout and mode 1 are fixed. Each connection property is read
        /// in its own try, so one failing read doesn't stop the others. With a null connection
        /// every read throws and is swallowed, leaving the strings null and both ports 0.
        /// </summary>
        private ConnectionSettings ReadSettings(EvdeFen.Sql.IDataConnection connection)
        {
            ConnectionSettings result = new ConnectionSettings();
            result.CheckBaseUrl = CheckUrl;
            result.TimeoutSeconds = 30;
            result.ConnectionMode = 1;
            try
            {
                result.ProxyAutoDetect = connection.GetConnectionProperty("ProxyAutoDetect");
            }
            catch (Exception)
            {
            }

            try
            {
                result.ProxyServer = connection.GetConnectionProperty("ProxyServer");
            }
            catch (Exception)
            {
            }

            try
            {
                // -1 is passed as ParseInt's fallback for the port. If the read itself throws, the
                // port stays 0.
                result.ProxyPort = StringUtil.ParseInt(connection.GetConnectionProperty("ProxyPort"), -1);
            }
            catch (Exception)
            {
            }

            try
            {
                result.ProxyAuthScheme = connection.GetConnectionProperty("ProxyAuthScheme");
            }
            catch (Exception)
            {
            }

            try
            {
                result.ProxyUser = connection.GetConnectionProperty("ProxyUser");
            }
            catch (Exception)
            {
            }

            try
            {
                result.ProxyPassword = connection.GetConnectionProperty("ProxyPassword");
            }
            catch (Exception)
            {
            }

            try
            {
                result.ProxySslType = connection.GetConnectionProperty("ProxySSLType");
            }
            catch (Exception)
            {
            }

            try
            {
                result.ProxyExceptions = connection.GetConnectionProperty("ProxyExceptions");
            }
            catch (Exception)
            {
            }

            try
            {
                result.FirewallServer = connection.GetConnectionProperty("FirewallServer");
            }
            catch (Exception)
            {
            }

            try
            {
                // Same port handling as ProxyPort: -1 as the ParseInt fallback, and 0 if the read
                // throws.
                result.FirewallPort = StringUtil.ParseInt(connection.GetConnectionProperty("FirewallPort"), -1);
            }
            catch (Exception)
            {
            }

            try
            {
                result.FirewallUser = connection.GetConnectionProperty("FirewallUser");
            }
            catch (Exception)
            {
            }

            try
            {
                result.FirewallPassword = connection.GetConnectionProperty("FirewallPassword");
            }
            catch (Exception)
            {
            }

            try
            {
                result.FirewallType = connection.GetConnectionProperty("FirewallType");
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Writes each non-null field as one byte holding its list index, then EncodeLength of the
        /// UTF-8 byte count, then the bytes. For example, index 2 with "abc" gives 02 03 61 62 63.
        /// Null fields write nothing, but their index is still used up, so the indexes show which
        /// fields are missing.
        /// </summary>
        public static byte[] SerializeFields(ItemList<string> fields)
        {
            ByteBuffer buffer = new ByteBuffer();
            int index = 0;
            int count = fields.Size();
            while (index < count)
            {
                string field = fields.Get(index);
                if (field != null)
                {
                    byte[] bytes = StringUtil.GetBytes(field, "utf-8");
                    // The index is cast to a byte, so indexes above 255 would wrap around.
                    // BuildPayload uses only 0 to 7.
                    buffer.AppendByte((byte) index);
                    buffer.Append(VersionChecker.EncodeLength(bytes.Length));
                    buffer.Append(bytes);
                }

                index++;
            }

            return buffer.ToArray();
        }

        /// <summary>
        /// Lengths below 251 take one byte. Below 65535 they take 252 plus two little-endian bytes,
        /// below 16777215 they take 253 plus three, and anything larger takes 254 plus eight. For
        /// example, 300 gives FC 2C 01 and 70000 gives FD 70 11 01. The boundary values themselves
        /// (251, 65535, 16777215) use the next larger form, and a negative value takes the one-byte
        /// form with its low 8 bits.
        /// </summary>
        public static byte[] EncodeLength(long length)
        {
            byte[] result;
            if (length < 251L)
            {
                result = new byte[1];
                result[0] = (byte) (255L & length);
            }
            else if (length < 65535L)
            {
                result = new byte[3];
                result[0] = (byte) 252;
                result[1] = (byte) (255L & length);
                result[2] = (byte) (255L & length >> 8);
            }
            else if (length < 16777215L)
            {
                result = new byte[4];
                result[0] = (byte) 253;
                result[1] = (byte) (255L & length);
                result[2] = (byte) (255L & length >> 8);
                result[3] = (byte) (255L & length >> 16);
            }
            else
            {
                result = new byte[9];
                result[0] = (byte) 254;
                result[1] = (byte) (255L & length);
                result[2] = (byte) (255L & length >> 8);
                result[3] = (byte) (255L & length >> 16);
                result[4] = (byte) (255L & length >> 24);
                result[5] = (byte) (255L & length >> 32);
                result[6] = (byte) (255L & length >> 40);
                result[7] = (byte) (255L & length >> 48);
                result[8] = (byte) (255L & length >> 56);
            }

            return result;
        }

    }

    internal partial class UniqueList<T> : Object
    {
        /// <summary>
        /// Used only to test membership. Key case is ignored with ordinal comparison, so "Id" and
        /// "ID" count as the same key.
        /// </summary>
        private Dictionary<string, object> keys = new Dictionary<string, object>((IEqualityComparer<string>) StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// One shared placeholder stored as the value of every key. Only the presence of a key
        /// matters.
        /// </summary>
        private static object Marker = new object();
        private ItemList<T> items;

        /// <summary>
        /// The first item added for a key is kept, and later items with an equal key are dropped. A
        /// null key makes Dictionary.ContainsKey throw ArgumentNullException.
        /// </summary>
        public void AddUnique(string key, T item)
        {
            if (!this.keys.ContainsKey(key))
            {
                this.keys.Add(key, UniqueList<T>.Marker);
                this.items.Add(item);
            }

        }

        /// <summary>
        /// Returns the same list that AddUnique appends to, in insertion order, so later additions
        /// show through.
        /// </summary>
        public ItemList<T> GetItems()
        {
            return this.items;
        }

        public UniqueList() : base()
        {
            this.items = new ItemList<T>();
        }

    }

    internal partial class SyncXmlHandler : IStorageWriter
    {
        /// <summary>
        /// The state moves from None to Sync on sync, to Before or After on before and after, and
        /// to Value on a row element inside them. Closing after or before returns the state to
        /// After or Before, and closing sync returns it to None.
        /// </summary>
        private const int StateNone = 0;
        private const int StateBefore = 1;
        private const int StateAfter = 2;
        private const int StateValue = 3;
        private const int StateSync = 4;
        private int state;
        /// <summary>
        /// One ChangeBlock for each sync element, in document order. GetSyncBlocks returns them.
        /// </summary>
        private ItemList<ChangeBlock> blocks;
        /// <summary>
        /// The before or after value list of the builder being filled. Column values finished in
        /// Value state are appended to it.
        /// </summary>
        private ItemList<NameValuePair2> currentPairs;
        private MarkupParser parser;
        /// <summary>
        /// The first problem found. Once it is set, both element handlers return at once, and
        /// GetSyncBlocks throws it after parsing.
        /// </summary>
        private Exception error;
        private string xml;
        /// <summary>
        /// The column element currently open inside a row, and the decoded text last given for it.
        /// </summary>
        private string currentColumn;
        private string currentValue;
        private const string IsUpsertAttribute = "isupsert";
        /// <summary>
        /// The ChangeBlock of the sync element being read, or null outside one.
        /// </summary>
        private ChangeBlock currentChange;

        /// <summary>
        /// Creates the parser with this handler as its callback target and turns content caching
        /// off. Nothing is parsed until GetSyncBlocks feeds the text.
        /// </summary>
        public SyncXmlHandler(string xml) : base()
        {
            this.currentColumn = "";
            this.currentValue = "";
            blocks = new ItemList<ChangeBlock>();
            this.parser = new MarkupParser(this, new Object());
            this.parser.ResetParser();
            ((IParserOptions) this.parser).Config("CacheContent=false");
            this.state = SyncXmlHandler.StateNone;
            this.xml = xml;
        }

        /// <summary>
        /// Feeds the whole XML string in one call, and the callbacks fill blocks as it goes. If an
        /// error was recorded, it is thrown and the partly built blocks are not returned.
        /// </summary>
        public ChangeBlock[] GetSyncBlocks()
        {
            this.parser.FeedText(this.xml);
            if (this.error != null)
            {
                throw this.error;
            }

            return this.blocks.ToArray(typeof(ChangeBlock));
        }

        /// <summary>
        /// Text is kept only in Value state. Each call replaces currentValue instead of adding to
        /// it.
        /// </summary>
        public void WriteTitle(string text)
        {
            if (this.state == SyncXmlHandler.StateValue)
            {
                this.currentValue = StringUtil.XmlDecode(text);
            }

        }

        public void WriteHeader(string text)
        {
        }

        /// <summary>
        /// Ends what WriteRowMarked started. A finished column adds its value to the current row,
        /// closing after or before moves back to that state, and closing sync clears the current
        /// change.
        /// </summary>
        public void WriteRowFlagged(string ns, string tag, string qualifiedTag, bool flag)
        {
            if (this.error != null)
            {
                return;
            }

            string localName = SyncXmlHandler.StripPrefix(tag);
            // The column name is matched ignoring case. If no row list is active, the value is
            // dropped.
            if (this.state == SyncXmlHandler.StateValue && StringHelper.EqualsIgnoreCase(localName, this.currentColumn))
            {
                if (currentPairs != null)
                {
                    currentPairs.Add(new NameValuePair2(this.currentColumn, this.currentValue));
                    return;
                }

            }
            else if (StringHelper.EqualsIgnoreCase(localName, "after"))
            {
                // Clearing currentBlock makes the next before or after start a new builder.
                // Closing before does not clear it, so a following after fills the same builder.
                // For example, before, after, after gives two builders: the first has both sides
                // and the second has only after values.
                if (this.currentChange != null)
                {
                    this.currentChange.currentBlock = null;
                }

                this.state = SyncXmlHandler.StateAfter;
                return;
            }
            else if (StringHelper.EqualsIgnoreCase(localName, "before"))
            {
                this.state = SyncXmlHandler.StateBefore;
                return;
            }
            else if (StringHelper.EqualsIgnoreCase(localName, "sync"))
            {
                // Resets the state to None, so elements between sync blocks are ignored.
                this.currentChange = null;
                this.currentPairs = null;
                this.state = SyncXmlHandler.StateNone;
            }

        }

        public void WriteFooter(string text)
        {
        }

        public void WriteNumbered(int number, string text)
        {
        }

        public void WriteList(string text, string[] items)
        {
        }

        public void WriteNote(string text)
        {
        }

        public void WriteCaption(string text)
        {
        }

        public void WriteSummary(string text)
        {
        }

        public void WriteKeyValue(string key, string value)
        {
        }

        /// <summary>
        /// Moves the state machine forward for each element it is given: sync starts a ChangeBlock,
        /// before and after choose or create a builder, a row element sets the table and reads its
        /// attributes as columns, and a nested element names a column.
        /// </summary>
        public void WriteRowMarked(string ns, string tag, string qualifiedTag, bool flag)
        {
            if (this.error != null)
            {
                return;
            }

            string localName = SyncXmlHandler.StripPrefix(tag);
            if (StringHelper.EqualsIgnoreCase(localName, "after"))
            {
                // An after with no open builder from a before starts a builder of its own.
                if (this.currentChange.currentBlock == null)
                {
                    this.currentChange.currentBlock = this.currentChange.AddBlock();
                }

                this.state = SyncXmlHandler.StateAfter;
                // Scans for an isupsert attribute that parses as true. Once a builder is marked
                // upsert it stays upsert, and exceptions from single attributes are ignored.
                if (!this.currentChange.currentBlock.isUpsert)
                {
                    int index = 0;
                    int count = this.parser.GetAttributeCount();
                    while (index < count)
                    {
                        try
                        {
                            if (StringUtil.EqualsIgnoreCase(this.parser.GetAttributeName(index), SyncXmlHandler.IsUpsertAttribute) && StringUtil.ParseBool(StringUtil.XmlDecode(this.parser.GetAttributeValue(index)), false))
                            {
                                this.currentChange.currentBlock.isUpsert = true;
                                break;
                            }

                        }
                        catch (Exception)
                        {
                        }

                        index++;
                    }

                }

            }
            else if (StringHelper.EqualsIgnoreCase(localName, "before"))
            {
                // Every before starts a new builder, so each before and after pair maps to one
                // SqlStatementBuilder.
                this.currentChange.currentBlock = this.currentChange.AddBlock();
                this.state = SyncXmlHandler.StateBefore;
            }
            else if (StringHelper.EqualsIgnoreCase(localName, "sync"))
            {
                // The ChangeBlock is added to blocks at once, so an empty sync element still gives
                // a block with no builders.
                this.currentChange = new ChangeBlock();
                this.blocks.Add(this.currentChange);
                this.state = SyncXmlHandler.StateSync;
            }
            else if (this.state == SyncXmlHandler.StateAfter || this.state == SyncXmlHandler.StateBefore)
            {
                // State is still Before or After, but no builder is open. This happens, for
                // example, when a row element comes after a closed after element and before any
                // new before or after.
                if (this.currentChange.currentBlock == null)
                {
                    this.error = new Exception("The <before> and <after> blocks must be contained in <sync> blocks. More than one set of <before> and <after> blocks must appear in pairs. Error Position: (" + this.parser.LineNumber + "," + this.parser.GetCharPosition() + ").");
                    return;
                }

                SqlStatementBuilder builder = this.currentChange.currentBlock;
                string expected = builder.tableName;
                // The first row element fixes the statement's table; later rows must use the same
                // name, compared by StringHelper.EqualsIgnoreCase. A mismatch records an error but still reads
                // the attributes.
                if (expected.Length == 0)
                {
                    builder.tableName = localName;
                }
                else if (!StringHelper.EqualsIgnoreCase(expected, localName))
                {
                    this.error = new Exception("The table name does not match. Expected: [" + expected + "]. Error Position: (" + this.parser.LineNumber + "," + this.parser.GetCharPosition() + ").");
                }

                // Each attribute of the row element becomes a column value, XML-decoded. The state
                // then changes to Value, so child elements are read as columns of this row.
                this.currentPairs = this.state == SyncXmlHandler.StateAfter ? builder.afterValues : builder.beforeValues;
                int index = 0;
                int count = this.parser.GetAttributeCount();
                while (index < count)
                {
                    this.currentPairs.Add(new NameValuePair2(this.parser.GetAttributeName(index), StringUtil.XmlDecode(this.parser.GetAttributeValue(index))));
                    index++;
                }

                this.state = SyncXmlHandler.StateValue;
            }
            else if (this.state == SyncXmlHandler.StateValue)
            {
                // In Value state, any nested element name becomes the column for the text and
                // closing that follow.
                this.currentColumn = localName;
            }
            else if (this.state != SyncXmlHandler.StateNone)
            {
                // Inside sync but outside before and after, any other element is an error. In None
                // state, unknown elements are ignored.
                this.error = new Exception("Unexpected element encountered: [" + tag + "]");
            }

        }

        public void WriteDivider(string text, string value)
        {
        }

        /// <summary>
        /// Removes everything up to and including the first colon. For example, "x:orders" becomes
        /// "orders", and a name without a colon is returned unchanged.
        /// </summary>
        private static string StripPrefix(string name)
        {
            string result = name;
            int index;
            if ((index = result.IndexOf(':')) > -1)
            {
                result = StringHelper.Substring(name, index + 1);
            }

            return result;
        }

    }

    internal partial class ChangeBlock : Object
    {
        /// <summary>
        /// The builder that SyncXmlHandler is filling now. It is null between pairs, so the next
        /// before or after knows to start a new one.
        /// </summary>
        public SqlStatementBuilder currentBlock;
        /// <summary>
        /// Builders kept in the order they were added. BatchStatement.GroupBlocks reads them in
        /// that order.
        /// </summary>
        private ItemList<SqlStatementBuilder> statements;
        public int GetBlockCount()
        {
            return this.statements.Size();
        }

        public SqlStatementBuilder GetBlock(int index)
        {
            return this.statements.Get(index);
        }

        /// <summary>
        /// Appends the new builder before returning it, so the caller fills an object that is
        /// already in the list.
        /// </summary>
        public SqlStatementBuilder AddBlock()
        {
            SqlStatementBuilder builder = new SqlStatementBuilder();
            this.statements.Add(builder);
            return builder;
        }

        public ChangeBlock() : base()
        {
            this.statements = new ItemList<SqlStatementBuilder>();
        }

    }

    /// <summary>
    /// A column name and its raw text value. It also holds SQL parameters, with names "_0", "_1"
    /// and so on.
    /// </summary>
    internal class NameValuePair2 : Object
    {
        public string ColumnName;
        public string Value;
        public NameValuePair2(string columnName, string value) : base()
        {
            this.ColumnName = columnName;
            this.Value = value;
        }

    }

    internal partial class SqlStatementBuilder : Object
    {
        /// <summary>
        /// An empty string until the first row element in before or after sets it.
        /// </summary>
        public string tableName;
        public bool isUpsert;
        public ItemList<NameValuePair2> beforeValues;
        public ItemList<NameValuePair2> afterValues;
        public ItemList<NameValuePair2> parameters;
        /// <summary>
        /// Neither side throws. Only before values give a DELETE, or with toTemp an insert of the
        /// before values into the temp table. With after values, toTemp gives a temp insert of the
        /// after values, upsert or no before values gives an INSERT or UPSERT, and otherwise an
        /// UPDATE is built.
        /// </summary>
        public string BuildStatement(bool toTemp)
        {
            if (this.afterValues.Size() == 0 && this.beforeValues.Size() == 0)
            {
                throw new Exception("Unable to execute command: either 'after' or 'before' must be present.");
            }

            if (this.afterValues.Size() == 0)
            {
                if (toTemp)
                {
                    return BuildTempInsert(false);
                }

                return this.BuildDelete();
            }

            if (toTemp)
            {
                return this.BuildTempInsert(true);
            }

            if (this.isUpsert || this.beforeValues.Size() == 0)
            {
                return this.BuildInsert();
            }

            return this.BuildUpdate();
        }

        private string BuildUpdate()
        {
            // The WHERE clause is built first, so its parameters get the lowest numbers.
            string whereClause = this.BuildWhereClause();
            TextBuilder assignments = new TextBuilder();
            using (ItemEnumerator2<NameValuePair2> afterItems = this.afterValues.Iterate())
            {
                while (afterItems.MoveNext())
                {
                    NameValuePair2 after = afterItems.s;
                    string newValue = after.Value;
                    bool unchanged = false;
                    using (ItemEnumerator2<NameValuePair2> beforeItems = this.beforeValues.Iterate())
                    {
                        while (beforeItems.MoveNext())
                        {
                            NameValuePair2 before = beforeItems.s;
                            // Column names are compared case-sensitively, and only the first
                            // matching before entry is checked. Values are compared with
                            // string.Equals.
                            if (before.ColumnName.Equals(after.ColumnName))
                            {
                                if (!before.Value.Equals(newValue))
                                {
                                    break;
                                }

                                unchanged = true;
                                break;
                            }

                        }

                    }

                    if (!unchanged)
                    {
                        if (assignments.Length > 0)
                        {
                            assignments.Append(",");
                        }

                        int parameterIndex = this.parameters.Size();
                        assignments.Append(SqlStatementBuilder.QuoteIdentifier(SqlStatementBuilder.UnquoteName(after.ColumnName))).Append("=").Append("@_").Append(parameterIndex);
                        // The value also goes through UnquoteName, so a value wrapped in double
                        // quotes loses them, just as a column name does.
                        this.parameters.Add(new NameValuePair2("_" + parameterIndex, SqlStatementBuilder.UnquoteName(after.Value)));
                    }

                }

            }

            TextBuilder statement = new TextBuilder();
            statement.Append("UPDATE ").Append(SqlStatementBuilder.QuoteIdentifier(this.tableName)).Append(" SET ").Append(assignments).Append(" WHERE ").Append(whereClause);
            return statement.ToString();
        }

        private string BuildInsert()
        {
            TextBuilder columns = new TextBuilder();
            TextBuilder values = new TextBuilder();
            using (ItemEnumerator2<NameValuePair2> items = this.afterValues.Iterate())
            {
                while (items.MoveNext())
                {
                    NameValuePair2 pair = items.s;
                    if (columns.Length > 0)
                    {
                        columns.Append(",");
                        values.Append(",");
                    }

                    int parameterIndex = this.parameters.Size();
                    columns.Append(SqlStatementBuilder.QuoteIdentifier(SqlStatementBuilder.UnquoteName(pair.ColumnName)));
                    values.Append("@_").Append(parameterIndex);
                    this.parameters.Add(new NameValuePair2("_" + parameterIndex, SqlStatementBuilder.UnquoteName(pair.Value)));
                }

            }

            TextBuilder statement = new TextBuilder();
            statement.Append(this.isUpsert ? "UPSERT" : "INSERT").Append(" INTO ").Append(SqlStatementBuilder.QuoteIdentifier(this.tableName)).Append(" ").Append("(").Append(columns.ToString()).Append(") ").Append("VALUES(").Append(values.ToString()).Append(")");
            return statement.ToString();
        }

        /// <summary>
        /// Only names longer than two characters that both start and end with a double quote are
        /// changed, so a value of two double quotes is returned unchanged.
        /// </summary>
        protected internal static string UnquoteName(string name)
        {
            if (name.Length > 2 && name.StartsWith("\"") && name.EndsWith("\""))
            {
                return StringHelper.Substring(name, 1, name.Length - 1);
            }

            return name;
        }

        /// <summary>
        /// Wraps the name in brackets and doubles any closing bracket, so "a]b" becomes "[a]]b]". A
        /// null name becomes "[]".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Like BuildInsert, but always writes INSERT INTO the table name with "#Temp" appended,
        /// quoted as one identifier. For example, "orders" becomes [orders#Temp]. useAfter chooses
        /// the after or before values.
        /// </summary>
        private string BuildTempInsert(bool useAfter)
        {
            TextBuilder statement = new TextBuilder();
            TextBuilder columns = new TextBuilder();
            TextBuilder values = new TextBuilder();
            using (ItemEnumerator2<NameValuePair2> items = (useAfter ? this.afterValues : this.beforeValues).Iterate())
            {
                while (items.MoveNext())
                {
                    NameValuePair2 pair = items.s;
                    if (columns.Length > 0)
                    {
                        columns.Append(",");
                        values.Append(",");
                    }

                    columns.Append(SqlStatementBuilder.QuoteIdentifier(SqlStatementBuilder.UnquoteName(pair.ColumnName)));
                    int parameterIndex = this.parameters.Size();
                    values.Append("@_").Append(parameterIndex);
                    this.parameters.Add(new NameValuePair2("_" + parameterIndex, SqlStatementBuilder.UnquoteName(pair.Value)));
                }

            }

            statement.Append("INSERT INTO ").Append(SqlStatementBuilder.QuoteIdentifier(this.tableName + "#Temp")).Append(" ").Append("(").Append(columns.ToString()).Append(") ").Append("VALUES(").Append(values.ToString()).Append(")");
            return statement.ToString();
        }

        private string BuildDelete()
        {
            string whereClause = this.BuildWhereClause();
            TextBuilder statement = new TextBuilder();
            statement.Append("DELETE FROM ").Append(SqlStatementBuilder.QuoteIdentifier(this.tableName)).Append(" ").Append("WHERE ").Append(whereClause);
            return statement.ToString();
        }

        private string BuildWhereClause()
        {
            TextBuilder clause = new TextBuilder();
            using (ItemEnumerator2<NameValuePair2> items = this.beforeValues.Iterate())
            {
                while (items.MoveNext())
                {
                    NameValuePair2 pair = items.s;
                    if (clause.Length > 0)
                    {
                        clause.Append(" AND ");
                    }

                    int parameterIndex = this.parameters.Size();
                    clause.Append(SqlStatementBuilder.QuoteIdentifier(SqlStatementBuilder.UnquoteName(pair.ColumnName))).Append("=").Append("@_").Append(parameterIndex);
                    this.parameters.Add(new NameValuePair2("_" + parameterIndex, SqlStatementBuilder.UnquoteName(pair.Value)));
                }

            }

            return clause.ToString();
        }

        public SqlStatementBuilder() : base()
        {
            this.tableName = "";
            this.beforeValues = new ItemList<NameValuePair2>();
            this.afterValues = new ItemList<NameValuePair2>();
            this.parameters = new ItemList<NameValuePair2>();
        }

    }

    internal partial class BatchStatement : Object
    {
        /// <summary>
        /// Zero until the first Append, which a new batch's CanAppend always allows.
        /// </summary>
        private int kind;
        public string targetTable;
        private ItemList<string> beforeColumns;
        private ItemList<string> afterColumns;
        /// <summary>
        /// One temp-table insert for each grouped builder, matched by index to that builder's
        /// parameter list in parameterSets.
        /// </summary>
        internal ItemList<string> statements;
        internal ItemList<ItemList<NameValuePair2>> parameterSets;
        /// <summary>
        /// The kind codes that GetKind returns. A batch holds builders of only one kind.
        /// </summary>
        private static int KindInsert = 1;
        private static int KindUpdate = 2;
        private static int KindUpsert = 3;
        private static int KindDelete = 4;

        private static string QuoteIdentifier(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Builds one statement that applies the whole batch from the temp table. The column list
        /// is the union of after columns, or of before columns when there are none, as happens for
        /// deletes.
        /// </summary>
        public string Build()
        {
            TextBuilder statement = new TextBuilder();
            ItemList<string> columns = this.afterColumns.Size() == 0 ? this.beforeColumns : this.afterColumns;
            TextBuilder columnList = new TextBuilder();
            using (ItemEnumerator2<string> items = columns.Iterate())
            {
                while (items.MoveNext())
                {
                    string column = items.s;
                    if (columnList.Length > 0)
                    {
                        columnList.Append(",");
                    }

                    columnList.Append(BatchStatement.QuoteIdentifier(SqlStatementBuilder.UnquoteName(column)));
                }

            }

            string table = BatchStatement.QuoteIdentifier(this.targetTable);
            string tempTable = BatchStatement.QuoteIdentifier(this.targetTable + "#Temp");
            if (this.kind == BatchStatement.KindDelete)
            {
                // Deletes give DELETE FROM [t] WHERE EXISTS SELECT <columns> FROM [t#Temp].
                statement.Append("DELETE FROM ").Append(table).Append(" WHERE EXISTS SELECT ");
                statement.Append(columnList.ToString()).Append(" FROM ").Append(tempTable);
                return statement.ToString();
            }

            if (this.kind == BatchStatement.KindInsert || this.kind == BatchStatement.KindUpsert)
            {
                // Example with columns a and b: INSERT INTO [t] ([a],[b] ) SELECT [a],[b] FROM
                // [t#Temp], or UPSERT when the kind is upsert.
                statement.Append(this.kind == BatchStatement.KindUpsert ? "UPSERT" : "INSERT").Append(" INTO ").Append(table).Append(" (").Append(columnList.ToString()).Append(" ) SELECT ");
                statement.Append(columnList.ToString()).Append(" FROM ").Append(tempTable);
                return statement.ToString();
            }

            // Reached for the update kind, and for kind 0 when nothing was appended.
            statement.Append("UPDATE ");
            statement.Append(table).Append(" (").Append(columnList.ToString()).Append(" ) SELECT ");
            statement.Append(columnList.ToString()).Append(" FROM ").Append(tempTable);
            return statement.ToString();
        }

        /// <summary>
        /// Puts consecutive builders of the same kind and table into one batch. For example, insert
        /// t, insert t, delete t, insert T gives three batches: two inserts, then one delete, then
        /// one insert.
        /// </summary>
        public static ItemList<BatchStatement> GroupBlocks(ChangeBlock change)
        {
            ItemList<BatchStatement> batches = new ItemList<BatchStatement>();
            BatchStatement current = null;
            int index = 0;
            int count = change.GetBlockCount();
            while (index < count)
            {
                SqlStatementBuilder builder = change.GetBlock(index);
                if (current == null || !current.CanAppend(builder))
                {
                    current = new BatchStatement();
                    batches.Add(current);
                }

                current.Append(builder);
                index++;
            }

            return batches;
        }

        /// <summary>
        /// Throws for a builder with neither side. A batch that is still empty (kind 0) accepts any
        /// builder.
        /// </summary>
        private bool CanAppend(SqlStatementBuilder builder)
        {
            if (builder.afterValues.Size() == 0 && builder.beforeValues.Size() == 0)
            {
                throw new Exception("Unable to execute the command. Either 'after' or 'before' element must be presented.");
            }

            int builderKind = this.GetKind(builder);
            if (this.kind != 0 && this.kind != builderKind)
            {
                return false;
            }

            // Table names are compared with StringUtil.EqualsIgnoreCase, the same helper used elsewhere for
            // case-insensitive option names.
            if (this.kind == builderKind && !StringUtil.EqualsIgnoreCase(this.targetTable, builder.tableName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overwrites kind and table with the builder's. CanAppend has already made sure they
        /// match, apart from the case of the table name.
        /// </summary>
        private void Append(SqlStatementBuilder builder)
        {
            this.kind = this.GetKind(builder);
            this.targetTable = builder.tableName;
            int beforeIndex = 0;
            int beforeCount = builder.beforeValues.Size();
            while (beforeIndex < beforeCount)
            {
                // Column lists are unions across the batch in first-seen order, after
                // StringUtil.ToLower. A column missing from some rows still appears once.
                string column = StringUtil.ToLower(builder.beforeValues.Get(beforeIndex).ColumnName);
                if (!this.beforeColumns.Contains(column))
                {
                    this.beforeColumns.Add(column);
                }

                beforeIndex++;
            }

            int afterIndex = 0;
            int afterCount = builder.afterValues.Size();
            while (afterIndex < afterCount)
            {
                string column = StringUtil.ToLower(builder.afterValues.Get(afterIndex).ColumnName);
                if (!this.afterColumns.Contains(column))
                {
                    this.afterColumns.Add(column);
                }

                afterIndex++;
            }

            // Stores the builder's temp insert and its parameter list itself, not a copy, so the
            // two stay matched by index.
            this.statements.Add(builder.BuildStatement(true));
            this.parameterSets.Add(builder.parameters);
        }

        /// <summary>
        /// The order matters. With no after values it is a delete, even if marked upsert. Then
        /// upsert, then insert when there are no before values, otherwise update.
        /// </summary>
        private int GetKind(SqlStatementBuilder builder)
        {
            if (builder.afterValues.Size() == 0)
            {
                return BatchStatement.KindDelete;
            }

            if (builder.isUpsert)
            {
                return BatchStatement.KindUpsert;
            }

            if (builder.beforeValues.Size() == 0)
            {
                return BatchStatement.KindInsert;
            }

            return BatchStatement.KindUpdate;
        }

        public BatchStatement() : base()
        {
            this.targetTable = "";
            this.statements = new ItemList<string>();
            this.parameterSets = new ItemList<ItemList<NameValuePair2>>();
            this.beforeColumns = new ItemList<string>();
            this.afterColumns = new ItemList<string>();
        }

    }

    /// <summary>
    /// A result that reports only a row count. Every cursor move fails and no rows remain to read.
    /// </summary>
    internal class AffectedRowsResultSet : ResultSetBase
    {
        /// <summary>
        /// Set to -1 by Close, so GetRowsAffected returns -1 after closing.
        /// </summary>
        private int rowsAffected;
        /// <summary>
        /// Holds the list passed to the constructor. GetRows returns it.
        /// </summary>
        private ItemList<DataRow2> f;
        public AffectedRowsResultSet(int rowsAffected) : this(null, rowsAffected)
        {
        }

        public AffectedRowsResultSet(ItemList<DataRow2> rows, int rowsAffected) : base()
        {
            this.f = rows;
            this.rowsAffected = rowsAffected;
        }

        /// <summary>
        /// Copies both the row list and the count of the other instance.
        /// </summary>
        internal AffectedRowsResultSet(AffectedRowsResultSet other) : this(other.f, other.rowsAffected)
        {
        }

        /// <summary>
        /// Has no pages, so the watcher is ignored.
        /// </summary>
        public override void AddNextPageWatcher(EvdeFen.Sql.INextPageWatcher watcher)
        {
        }

        /// <summary>
        /// Every navigation method returns false, because there is no cursor position to move to.
        /// </summary>
        public override bool Previous()
        {
            return false;
        }

        public override bool Next()
        {
            return false;
        }

        public override bool Absolute(int row)
        {
            return false;
        }

        public override void Close()
        {
            this.rowsAffected = -1;
            base.Close();
        }

        public override int CountRemaining()
        {
            return 0;
        }

        public override int GetRowsAffected()
        {
            return this.rowsAffected;
        }

        /// <summary>
        /// The clone gets only the count: its row list is null. The base class's CopyTo copies the
        /// rest.
        /// </summary>
        public override ResultSetBase CloneResult()
        {
            AffectedRowsResultSet result = new AffectedRowsResultSet(this.rowsAffected);
            this.CopyTo(result);
            return result;
        }

        internal ItemList<DataRow2> GetRows()
        {
            return this.f;
        }

    }

    internal class ComparisonEvaluator : Object
    {
        /// <summary>
        /// One converter shared by all calls. It turns values into strings, numbers, dates and
        /// booleans, with the given fallbacks.
        /// </summary>
        private static ArgumentConverter converter = new ArgumentConverter();
        private const int TypeNone = 0;
        private const int TypeString = 1;
        private const int TypeLong = 2;
        private const int TypeDouble = 3;
        private const int TypeDate = 4;
        /// <summary>
        /// Dispatches to a helper for each comparison. NOT_EQUAL, NOT_IN and IS_NOT negate their
        /// positive form, and any other comparison returns false.
        /// </summary>
        public bool Compare(object left, object right, EvdeFen.Sql.ComparisonType comparison)
        {
            switch (comparison)
            {
                case EvdeFen.Sql.ComparisonType.EQUAL:
                    return ComparisonEvaluator.AreEqual(left, right);
                case EvdeFen.Sql.ComparisonType.NOT_EQUAL:
                    return !ComparisonEvaluator.AreEqual(left, right);
                case EvdeFen.Sql.ComparisonType.BIGGER:
                    return ComparisonEvaluator.IsGreater(left, right, false);
                case EvdeFen.Sql.ComparisonType.BIGGER_EQUAL:
                    return ComparisonEvaluator.IsGreater(left, right, true);
                case EvdeFen.Sql.ComparisonType.SMALLER:
                    return ComparisonEvaluator.IsLess(left, right, false);
                case EvdeFen.Sql.ComparisonType.SMALLER_EQUAL:
                    return ComparisonEvaluator.IsLess(left, right, true);
                case EvdeFen.Sql.ComparisonType.IN:
                    return ComparisonEvaluator.IsIn(left, right);
                case EvdeFen.Sql.ComparisonType.NOT_IN:
                    return !ComparisonEvaluator.IsIn(left, right);
                case EvdeFen.Sql.ComparisonType.CONTAINS:
                    return ComparisonEvaluator.ContainsValue(left, right);
                case EvdeFen.Sql.ComparisonType.LIKE:
                    return ComparisonEvaluator.IsLike(left, right);
                case EvdeFen.Sql.ComparisonType.IS:
                    return ComparisonEvaluator.IsSame(left, right);
                case EvdeFen.Sql.ComparisonType.IS_NOT:
                    return !ComparisonEvaluator.IsSame(left, right);
                default:
                    return false;
            }

        }

        /// <summary>
        /// Either side can decide the type. Checks go in order: bool gives long, then date, then
        /// floating point, then integer, otherwise string. For example, int 5 against "5" is
        /// compared as long.
        /// </summary>
        private static int GetValueType(object left, object right)
        {
            if (ComparisonEvaluator.IsBoolean(left) || ComparisonEvaluator.IsBoolean(right))
            {
                return ComparisonEvaluator.TypeLong;
            }

            if (ComparisonEvaluator.IsDate(left) || ComparisonEvaluator.IsDate(right))
            {
                return ComparisonEvaluator.TypeDate;
            }

            if (ComparisonEvaluator.IsFloating(left) || ComparisonEvaluator.IsFloating(right))
            {
                return ComparisonEvaluator.TypeDouble;
            }

            if (ComparisonEvaluator.IsInteger(left) || ComparisonEvaluator.IsInteger(right))
            {
                return ComparisonEvaluator.TypeLong;
            }

            return ComparisonEvaluator.TypeString;
        }

        private static bool IsInteger(object value)
        {
            return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong;
        }

        private static bool IsFloating(object value)
        {
            return value is float || value is double || value is decimal;
        }

        private static bool IsDate(object value)
        {
            return value is DateValue;
        }

        private static bool IsBoolean(object value)
        {
            return value is bool;
        }

        /// <summary>
        /// Example: 5 against "5" becomes TypeLong, and both convert to 5, so the result is true.
        /// "abc" against "ABC" is true because string equality ignores case.
        /// </summary>
        private static bool AreEqual(object left, object right)
        {
            int type = ComparisonEvaluator.GetValueType(left, right);
            if (type == ComparisonEvaluator.TypeString)
            {
                // A null right side is never equal, even to a null left side. Null checks belong
                // to IS.
                if (right == null)
                {
                    return false;
                }

                string leftText = ComparisonEvaluator.converter.ToStringValue(left, "");
                string rightText = ComparisonEvaluator.converter.ToStringValue(right, "");
                // Strings are compared with StringUtil.EqualsIgnoreCase, not with CompareTo as the ordering
                // operators are.
                return StringUtil.EqualsIgnoreCase(leftText, rightText);
            }
            else if (type == ComparisonEvaluator.TypeLong)
            {
                if (right == null)
                {
                    return false;
                }

                // Booleans also reach here, because GetValueType maps them to TypeLong, so they
                // are compared as numbers after ToInt64.
                long leftNumber = ComparisonEvaluator.converter.ToInt64(left, 0L);
                long rightNumber = ComparisonEvaluator.converter.ToInt64(right, 0L);
                return leftNumber == rightNumber;
            }
            else if (type == ComparisonEvaluator.TypeDouble)
            {
                if (right == null)
                {
                    return false;
                }

                double leftNumber = ComparisonEvaluator.converter.ToDouble(left, 0.0);
                double rightNumber = ComparisonEvaluator.converter.ToDouble(right, 0.0);
                return leftNumber == rightNumber;
            }
            else if (type == ComparisonEvaluator.TypeDate)
            {
                if (right == null)
                {
                    return false;
                }

                // Dates are compared by tick count. If either side fails to convert, the result is
                // false.
                DateValue leftDate = ComparisonEvaluator.converter.ToDateValue(left, null);
                DateValue rightDate = ComparisonEvaluator.converter.ToDateValue(right, null);
                if (leftDate == null || rightDate == null)
                {
                    return false;
                }

                long leftTicks = leftDate.GetTicks();
                long rightTicks = rightDate.GetTicks();
                return leftTicks == rightTicks;
            }

            return left == right;
        }

        /// <summary>
        /// Strings are ordered with string.CompareTo, which takes case and culture into account.
        /// Numbers and dates are compared after conversion, and orEqual turns &gt; into &gt;=.
        /// </summary>
        private static bool IsGreater(object left, object right, bool orEqual)
        {
            int type = ComparisonEvaluator.GetValueType(left, right);
            if (type == ComparisonEvaluator.TypeString)
            {
                if (right == null)
                {
                    return false;
                }

                string leftText = ComparisonEvaluator.converter.ToStringValue(left, "");
                string rightText = ComparisonEvaluator.converter.ToStringValue(right, "");
                if (!orEqual)
                {
                    return leftText.CompareTo(rightText) > 0;
                }

                return leftText.CompareTo(rightText) >= 0;
            }
            else if (type == ComparisonEvaluator.TypeLong)
            {
                if (right == null)
                {
                    return false;
                }

                long leftNumber = ComparisonEvaluator.converter.ToInt64(left, 0L);
                long rightNumber = ComparisonEvaluator.converter.ToInt64(right, 0L);
                if (!orEqual)
                {
                    return leftNumber > rightNumber;
                }

                return leftNumber >= rightNumber;
            }
            else if (type == ComparisonEvaluator.TypeDouble)
            {
                if (right == null)
                {
                    return false;
                }

                double leftNumber = ComparisonEvaluator.converter.ToDouble(left, 0.0);
                double rightNumber = ComparisonEvaluator.converter.ToDouble(right, 0.0);
                if (!orEqual)
                {
                    return leftNumber > rightNumber;
                }

                return leftNumber >= rightNumber;
            }
            else if (type == ComparisonEvaluator.TypeDate)
            {
                // The date branch has no right-null test. A value that fails to convert gives
                // false.
                DateValue leftDate = ComparisonEvaluator.converter.ToDateValue(left, null);
                DateValue rightDate = ComparisonEvaluator.converter.ToDateValue(right, null);
                if (leftDate == null || rightDate == null)
                {
                    return false;
                }

                long leftTicks = leftDate.GetTicks();
                long rightTicks = rightDate.GetTicks();
                if (!orEqual)
                {
                    return leftTicks > rightTicks;
                }

                return leftTicks >= rightTicks;
            }

            return false;
        }

        /// <summary>
        /// Mirrors IsGreater with the inequalities reversed, including the culture-aware string
        /// ordering and the false result for failed date conversions.
        /// </summary>
        private static bool IsLess(object left, object right, bool orEqual)
        {
            int type = ComparisonEvaluator.GetValueType(left, right);
            if (type == ComparisonEvaluator.TypeString)
            {
                if (right == null)
                {
                    return false;
                }

                string leftText = ComparisonEvaluator.converter.ToStringValue(left, "");
                string rightText = ComparisonEvaluator.converter.ToStringValue(right, "");
                if (!orEqual)
                {
                    return leftText.CompareTo(rightText) < 0;
                }

                return leftText.CompareTo(rightText) <= 0;
            }
            else if (type == ComparisonEvaluator.TypeLong)
            {
                if (right == null)
                {
                    return false;
                }

                long leftNumber = ComparisonEvaluator.converter.ToInt64(left, 0L);
                long rightNumber = ComparisonEvaluator.converter.ToInt64(right, 0L);
                if (!orEqual)
                {
                    return leftNumber < rightNumber;
                }

                return leftNumber <= rightNumber;
            }
            else if (type == ComparisonEvaluator.TypeDouble)
            {
                if (right == null)
                {
                    return false;
                }

                double leftNumber = ComparisonEvaluator.converter.ToDouble(left, 0.0);
                double rightNumber = ComparisonEvaluator.converter.ToDouble(right, 0.0);
                if (!orEqual)
                {
                    return leftNumber < rightNumber;
                }

                return leftNumber <= rightNumber;
            }
            else if (type == ComparisonEvaluator.TypeDate)
            {
                DateValue leftDate = ComparisonEvaluator.converter.ToDateValue(left, null);
                DateValue rightDate = ComparisonEvaluator.converter.ToDateValue(right, null);
                if (leftDate == null || rightDate == null)
                {
                    return false;
                }

                long leftTicks = leftDate.GetTicks();
                long rightTicks = rightDate.GetTicks();
                if (!orEqual)
                {
                    return leftTicks < rightTicks;
                }

                return leftTicks <= rightTicks;
            }

            return false;
        }

        /// <summary>
        /// A substring test that respects case, used only when both sides resolve to string. For
        /// example, 123 against "2" resolves to long and returns false.
        /// </summary>
        private static bool ContainsValue(object left, object right)
        {
            if (ComparisonEvaluator.GetValueType(left, right) == ComparisonEvaluator.TypeString)
            {
                string text = ComparisonEvaluator.converter.ToStringValue(left, "");
                string part = ComparisonEvaluator.converter.ToStringValue(right, "");
                return text.Contains(part);
            }

            return false;
        }

        private static bool IsLike(object left, object right)
        {
            if (ComparisonEvaluator.GetValueType(left, right) == ComparisonEvaluator.TypeString)
            {
                string text = ComparisonEvaluator.converter.ToStringValue(left, "");
                string pattern = ComparisonEvaluator.converter.ToStringValue(right, "");
                // The right side is passed through StringUtil.LikeToWildcard before wildcard matching, which
                // ignores case.
                return WildcardMatcher.MatchIgnoreCase(text, StringUtil.LikeToWildcard(pattern));
            }

            return false;
        }

        /// <summary>
        /// The right side must be an object[]. Any other value gives false, and so NOT_IN gives
        /// true. Each element picks its own common type through AreEqual, so 5 against {"5", 6}
        /// matches on the first element.
        /// </summary>
        private static bool IsIn(object left, object right)
        {
            if (right is object[])
            {
                object[] candidates = (object[]) right;
                int index = 0;
                int count = candidates.Length;
                while (index < count)
                {
                    object candidate = candidates[index];
                    if (ComparisonEvaluator.AreEqual(left, candidate))
                    {
                        return true;
                    }

                    index++;
                }

            }

            return false;
        }

        /// <summary>
        /// IS against null checks whether the left side is a null reference. IS against a bool
        /// converts both sides to booleans. Any other right side gives false.
        /// </summary>
        private static bool IsSame(object left, object right)
        {
            if (right == null)
            {
                return left == null;
            }

            if (right is bool)
            {
                bool leftFlag = ComparisonEvaluator.converter.ToBoolean(left, false);
                bool rightFlag = ComparisonEvaluator.converter.ToBoolean(right, false);
                return leftFlag == rightFlag;
            }

            return false;
        }

    }

}
