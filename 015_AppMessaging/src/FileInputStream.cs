namespace App.Messaging {


using System;
using System.IO;

/// <summary>
/// Read-only file stream, the reading twin of FileOutputStream; other readers may open the file
/// at the same time.
/// </summary>
internal sealed class FileInputStream : ByteStream {

    internal FileInputStream(FileHandle f) : this(f.GetPath()) { }

    internal FileInputStream(string path) {
        try {
            fty = FileHandle.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
        catch (System.Exception e) {
            throw new IOException(e.Message, e);
        }
    }

}
}
