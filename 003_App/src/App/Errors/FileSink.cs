/*
 * Opens a file for writing as a LobStream, where the shorter constructors default to overwriting
 * with no sharing.
 */
namespace App.Errors
{
    using System;
    using System.IO;

    internal sealed class FileSink : LobStream
    {
        internal FileSink(FileTarget target) : this(target.e(), false)
        {
        }

        internal FileSink(string path) : this(path, false)
        {
        }

        internal FileSink(string path, bool append) : this(path, append, FileShare.None)
        {
        }

        internal FileSink(string path, bool append, FileShare share)
        {
            try
            {
                this.D = FileTarget.b(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, share);
            }
            catch (Exception exception)
            {
                // Any failure, whatever its type, reaches callers as an IOException that keeps the
                // original as its inner exception.
                throw new IOException(exception.Message, exception);
            }
        }
    }
}
