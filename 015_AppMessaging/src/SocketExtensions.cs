using System;
using System.IO;
using System.Globalization;
using System.Net.Sockets;

namespace App.Messaging
{
	internal static class SocketExtensions
	{
        /// <summary>Releases the unmanaged resources used by the System.Net.Sockets.Socket class and optionally releases the managed resources.</summary>
        public static void DisposeSocket(this Socket socket)
        {
            socket.Dispose();
        }
        /// <summary>Releases the unmanaged resources used by the System.IO.TextReader and its derived classes.</summary>
        public static void DisposeReader(this TextReader reader)
        {
            reader.Dispose();
        }
        /// <summary>Gets the lowercase equivalent of this text, using the casing rules of the specified culture.</summary>
        public static string ToLowerFor(this string text, CultureInfo culture)
        {
            // A null culture is rejected here, so the library is never left to decide which
            // culture applies.
            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }
            // The casing rules come only from the given culture, so results such as the Turkish
            // dotted i depend on which culture the caller passes.
            return culture.TextInfo.ToLower(text);
        }
    }
}
