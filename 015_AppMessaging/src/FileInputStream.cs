namespace App.Messaging {


using System;
using System.IO;

/// <summary>
/// Read-only file stream, the reading twin of FileOutputStream. Other readers may open the file
/// while this stream is open.
/// </summary>
internal sealed class FileInputStream : ByteStream {

    internal FileInputStream(string path) {
        try {
            baseStream = FileHandle.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
        catch (System.Exception e) {
            throw new IOException(e.Message, e);
        }
    }

}
}
