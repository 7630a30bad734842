/*
 * Opens a file for writing, truncating or appending, and exposes it as a ByteStream. Every
 * constructor funnels into the path, append and share overload, which defaults to a new file with
 * no sharing. Any failure while opening surfaces as an IOException that carries the original
 * exception. A static helper parses text as a short.
 */
using System;
using System.Globalization;
using System.IO;

namespace DataAccess
{
    internal sealed class FileInputStream : ByteStream
    {
        internal FileInputStream(FileLocator locator)
          : this(locator.GetFullName(), false)
        {
        }


        internal FileInputStream(FileLocator locator, bool append)
          : this(locator.GetDirectory(), append)
        {
        }


        internal FileInputStream(string path)
          : this(path, false)
        {
        }


        internal FileInputStream(string path, bool append)
          : this(path, append, FileShare.None)
        {
        }


        internal FileInputStream(string path, bool append, FileShare share)
        {
            try
            {
                // When append is false, FileMode.Create truncates an existing file to zero length
                // instead of adding to it.
                this.stream = FileLocator.OpenStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, share);
            }
            catch (Exception ex)
            {
                throw new IOException(prirolor.FileMakerDataAccess.GetMessage<Exception>(ex, 'q', 120), ex);
            }
        }


        internal static bool TryParseShort<TValue, TProvider>(TValue value, NumberStyles styles, TProvider provider, ref short result, char reserved1, short reserved2) where TValue : class where TProvider : IFormatProvider
        {
            // The double cast throws InvalidCastException when value is not a string; on a failed
            // parse result is set to 0.
            return short.TryParse((string)(object)value, styles, provider, out result);
        }


        static FileInputStream()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }


        internal sealed class WriterState
        {
            internal int Offset;
            internal uint[] Buffer;


            internal WriterState()
            {
            }
        }
    }
}
