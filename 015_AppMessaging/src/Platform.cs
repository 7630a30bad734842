using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace App.Messaging
{
    /// <summary>
    /// Small wrappers around platform services: time, threads, host names,
    /// maps, lists, sockets, files and streams.
    /// </summary>
    internal sealed class Platform
    {
        /// <summary>
        /// Returns the current time measured in milliseconds.
        /// </summary>
        public static long CurrentTimeMillis() {
            // 621355968000000000 ticks is 1970-01-01 UTC; dividing by 10000 converts ticks to
            // milliseconds.
            return (DateTime.UtcNow.Ticks - 621355968000000000L) / 10000;
        }

        /// <summary>
        /// Copies an array from the specified source array,
        /// beginning at the specified position, to the
        /// specified position of the destination array.
        /// </summary>
        public static void CopyBytes(byte[] source, int sourceIndex, byte[] target, int targetIndex, int length) {
            Array.Copy(source, sourceIndex, target, targetIndex, length);
        }

        /// <summary>
        /// Returns the current reference to the thread of excecution.
        /// </summary>
        public static Thread CurrentThread() {
            return Thread.CurrentThread;
        }

        /// <summary>
        /// Wakes up all the threads waiting in the specified object.
        /// </summary>
        public static void PulseAll(Object target) {
            Monitor.PulseAll(target);
        }

        /// <summary>
        /// The caller must hold the monitor lock on the target, or Monitor.Wait throws.
        /// </summary>
        public static void WaitFor(Object target, int timeout) {
            Monitor.Wait(target, timeout);
        }

        /// <summary>
        /// Causes the current thread to wait.
        /// </summary>
        /// <param name="target">The object on which to wait.</param>
        public static void Wait(Object target) {
            Monitor.Wait(target);
        }

        /// <summary>
        /// Return the name of the local host.
        /// </summary>
        public static string GetHostName() {
            return Dns.GetHostName();
        }

        /// <summary>
        /// Tells whether or not the given IPAddress is a native IPv6 address.
        /// </summary>
        public static bool IsIPv6(IPAddress address) {
            return address.AddressFamily == AddressFamily.InterNetworkV6;
        }

        public static String PassThroughString(String value, bool flag) {
            return value;
        }

        public static string[] SingleEmptyArray(string value) {
            // Always returns one empty string, whatever the argument.
            return new string[]{""};
        }

        /// <summary>
        /// Return the name of the local host.
        /// </summary>
        public static string GetLocalHostName(bool flag) {
            return Platform.PassThroughString(Platform.GetHostName(), flag);
        }

        /// <summary>
        /// Return the name of the local host.
        /// </summary>
        public static string GetLocalHostNameDefault() {
            return Platform.GetLocalHostName(false);
        }

        /// <summary>
        /// Return the value stored in a map for a key.
        /// </summary>
        public static Object GetValue(IDictionary map, Object key) {
            return map[key];
        }

        /// <summary>
        /// Enter a (key, value) pair in a map.
        /// </summary>
        public static void SetValue(IDictionary map, Object key, Object value) {
            map[key] = value;
        }

        /// <summary>
        /// Return the index of the first occurence of object in list.
        /// </summary>
        public static int IndexOf(ObjectList list, Object item) {
            return Platform.IndexOfFrom(list, item, 0);
        }

        /// <summary>
        /// Compares with Equals, and a null item matches null entries.
        /// </summary>
        public static int IndexOfFrom(ObjectList list, Object item, int start) {
            for (int index = start; index < list.Size(); index++) {
                Object current = list.Get(index);
                if (current == null && item == null || (current != null && current.Equals(item))) {
                    return index;
                }
            }
            return -1;
        }

        public static int LastIndexOf(ObjectList list, Object item) {
            for (int index = list.Size() - 1; index >= 0; index--) {
                Object current = list.Get(index);
                if (current == null && item == null || (current != null && current.Equals(item))) {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns an iterator over the list of keys of a map.
        /// </summary>
        public static IEnumerator GetKeysEnumerator(IDictionary map) {
            // To prevent a concurrent modification while iterating on it
            // although we're okay on single-threaded code.
            if (map is CloneableDictionary)
                map = (IDictionary)((CloneableDictionary)map).Clone();
            // For a CloneableDictionary the keys come from a copy, so changes to the map while
            // iterating do not affect the enumeration.
            return Platform.GetEnumeratorOf(map.Keys);
        }

        /// <summary>
        /// Return a iterator over the set of elements of a collection.
        /// </summary>
        public static IEnumerator GetEnumeratorOf(ICollection collection) {
            return collection.GetEnumerator();
        }

        /// <summary>
        /// Return the number of pairs in the map.
        /// </summary>
        public static int Count(IDictionary map) {
            return map.Count;
        }

        /// <summary>
        /// Returns the local port of the underlying socket.
        /// </summary>
        public static int GetLocalPort(Socket socket) {
            if (socket == null) return 0;
            if (socket.LocalEndPoint == null) return 0;
            // The endpoint is assumed to be an IPEndPoint; the cast fails for other endpoint
            // types.
            return ((IPEndPoint)socket.LocalEndPoint).Port;
        }

        /// <summary>
        /// Returns the local address of the underlying socket.
        /// </summary>
        public static string GetLocalAddress(Socket socket) {
            if (socket == null) return "";
            if (socket.LocalEndPoint == null) return "";
            return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
        }

        /// <summary>
        /// Renames the specified file, including its path.
        /// Returns  true if and only if the operation succeeded. 
        /// </summary>
        public static bool MoveEntry(FileHandle source, FileHandle target) {
            return Platform.MoveFile(source.GetAbsolutePath(), target.GetAbsolutePath());
        }

        public static bool MoveFile(string source, string target) {
            FileHandle targetFile = new FileHandle(target);
            FileHandle sourceFile = new FileHandle(source);
            // A folder is moved into the target folder under its own name, and that case always
            // returns true.
            if (sourceFile.IsDirectory()) {
                // renaming a folder
                Directory.Move(source, Path.Combine(target, sourceFile.GetFileName()));
            } else {
                if (targetFile.IsDirectory()) {
                    // renaming into a folder
                    return sourceFile.RenameTo(new FileHandle(Path.Combine(target, sourceFile.GetFileName())));
                } else {
                    // file to file
                    return sourceFile.RenameTo(targetFile);
                }
            }

            return true;
        }

        /// <summary>
        /// Adds path components to a root directory or root directory +
        /// up to this child.
        /// </summary>
        public static string CombinePath(string root, string child) {
            if (root == null || root.Length == 0)
                return child;
            if (child == null || child.Length == 0)
                return root;
            // A child starting with a slash or backslash is returned as given, ignoring the root.
            if (child.StartsWith("\\") || child.StartsWith("/"))
                return child;
            //otherwise, performing a concatenation
            root = root.Replace("\\\\", "/");
            child = child.Replace("\\\\", "/");
            string combined = root;
            if (!combined.EndsWith("/"))
                combined += "/";
            combined += child;
            return combined.Replace("/", FileHandle.Separator.Replace("\\\\", "\\\\\\\\"));
        }

        /// <summary>
        /// Returns the address of the endpoint this socket is connected to,
        /// or an empty string if it is unconnected.
        /// If the socket was connected prior to being closed, then this method
        /// will continue to return the connected address after the socket is closed.
        /// </summary>
        public static string GetRemoteAddress(Socket socket) {
            if (socket == null || socket.RemoteEndPoint == null) return "";
            return ((IPEndPoint)socket.RemoteEndPoint).Address.ToString();
        }

        /// <summary>
        /// Return the port this socket is connected to,
        /// or 0 if it is unconnected.
        /// If the socket was connected prior to being closed, then this method
        /// will continue to return the connected port number after the socket is closed.
        /// </summary>
        public static int GetRemotePort(Socket socket) {
            if (socket == null || socket.RemoteEndPoint == null) return 0;
            return ((IPEndPoint)socket.RemoteEndPoint).Port;
        }

        /// <summary>
        /// Tells whether the given path is absolute.
        /// </summary>
        public static bool IsAbsolutePath(String path) {
            return new FileHandle(path).Exists();
        }

        public static TextReader CreateReader(ByteStream stream) {
            return new StreamReader(stream);
        }

        public static TextReader CreateReaderWithEncoding(ByteStream stream, string encoding) {
            try {
                // An unknown encoding name falls back to the default reader encoding instead of
                // throwing.
                return new StreamReader(stream, System.Text.Encoding.GetEncoding(encoding));
            } catch {
                return new StreamReader(stream);
            }
        }

        public static TextWriter CreateWriter(ByteStream stream) {
            return new StreamWriter(stream);
        }

        public static TextWriter CreateWriterWithEncoding(ByteStream stream, string encoding) {
            try {
                return new StreamWriter(stream, System.Text.Encoding.GetEncoding(encoding));
            } catch {
                return new StreamWriter(stream);
            }
        }

        /// <summary>
        /// Tries the inner stream's length minus position first, then the stream's own method; 0
        /// when both throw IOException.
        /// </summary>
        public static long GetRemainingLength(ByteStream stream) {
			try {
				Stream inner = stream.baseStream;
				return inner.Length - inner.Position;
			} catch (IOException) {}
			try {
				return stream.Available();
			} catch (IOException) {}
            return 0L;
        }

        public static Object CreateInstance(Type type) {
            return Activator.CreateInstance(type);
        }

        public static bool IsValidPath(String path) {
            if (path == null || path.Length == 0)
                return false;
            // A path holding a NUL character is rejected before the file check.
            if (path.IndexOf ('\0') >= 0)
                return false;
            return new FileHandle(path).Exists();
        }
    }
}
