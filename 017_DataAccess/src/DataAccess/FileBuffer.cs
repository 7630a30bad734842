/*
 * Presents a file opened read-only as a ByteStream while other handles may still read and write
 * it.
 */
using System;
using System.IO;

namespace DataAccess;

internal sealed class FileBuffer : ByteStream
{
    internal FileBuffer(FileLocator strLocalPath)
        : this(strLocalPath.GetDirectory())
    {
    }

    internal FileBuffer(string localPath)
    {
        try
        {
            BaseStream = FileLocator.OpenStream(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
        catch (IOException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure while opening is rewrapped so that callers only need to catch
            // IOException.
            throw new IOException(ex.Message, ex);
        }
    }
}
