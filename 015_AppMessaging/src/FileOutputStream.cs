/*
 * Opens a file for writing through FileHandle.Open and keeps the result in the inherited
 * baseStream, appending when asked and otherwise using FileMode.Create. Sharing defaults to
 * FileShare.None, and any opening failure is rethrown as IOException wrapping the original.
 */
namespace App.Messaging {


using System;
using System.IO;

internal sealed class FileOutputStream : ByteStream {

    internal FileOutputStream(FileHandle f) : this(f.GetPath(), false) { }


    internal FileOutputStream(FileHandle f, bool append) : this(f.GetAbsolutePath(), append) { }

    internal FileOutputStream(string path) : this(path, false) { }

    internal FileOutputStream(string path, bool append) :
        this(path,
             append,
             System.IO.FileShare.None) { }

    internal FileOutputStream(string path, bool append, System.IO.FileShare inshare) {
        try {
            baseStream = FileHandle.Open(path, (append ? FileMode.Append : FileMode.Create), 
                FileAccess.Write, inshare);
        }
        catch (System.Exception e) {
            throw new IOException(e.Message, e);
        }
    }

}
}
