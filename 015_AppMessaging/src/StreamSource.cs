/*
 * Gives random-access-file style access over one System.IO stream: a mode string picks how the
 * file is opened, and the other members read, write, seek and resize that stream. ReadInto reports
 * end of data as -1 instead of 0, and ReadLine builds Latin-1 lines byte by byte.
 */
namespace App.Messaging {


using System;
using System.IO;

internal class StreamSource {
    private System.IO.Stream stream;


    /// <summary>
    /// "r" opens an existing file read-only while others may read and write it. "w" opens or
    /// creates for writing without truncating, and "rw" opens or creates for both. Any other mode,
    /// "wr" included, throws IOException, as does missing permission.
    /// </summary>
    private void Open(string name, string mode) {
        try {
            if (mode.Equals("r")) {
                stream = System.IO.File.Open(name, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            }
            else if(mode.Equals("w")) {
                stream = System.IO.File.OpenWrite(name);
            }
            else if(mode.Equals("rw")) {
                stream = System.IO.File.Open(name, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
            }
            else {
                throw new System.IO.IOException("Invalid argument to RandomAccessFile constructor.");
            }
        }
        catch (UnauthorizedAccessException e) {
            throw new System.IO.IOException(e.Message);
        }
    }

    internal StreamSource() { }

    internal StreamSource(FileHandle file, string mode) {
        Open(file.GetPath(), mode);
    }


    internal StreamSource(string name, string mode) {
        Open(name, mode);
    }

    public void Close() { stream.Close(); }


    public long GetPosition() { return stream.Position; }


    internal long Length { get { return stream.Length; } }


    public int ReadByte() { return stream.ReadByte(); }


    public int Read(byte[] bytes) {
        return ReadInto(bytes, 0, bytes.Length);
    }

    public virtual int ReadInto(byte[] bytes, int o, int l) {
        if (l == 0) {
            return 0;
        }
        int bytesRead = stream.Read(bytes, o, l);
        if (bytesRead != 0) {
            return (bytesRead);
        }
        return - 1;

    }


    /// <summary>
    /// Ends a line at '\n', '\r' or "\r\n" and drops the terminator. After a lone '\r' the extra
    /// byte is given back by stepping Position, so the stream must be seekable. Null is returned
    /// only when no byte was read, so an empty line yields "".
    /// </summary>
    public virtual string ReadLine() {
        ByteBuffer4 b = new ByteBuffer4();
        int ch = -1;
        bool anyRead = false;

        while ((ch = stream.ReadByte()) != -1) {
            anyRead = true;
            if (ch == '\r') { 
                int next = stream.ReadByte();
                ch = next;
                if (next == '\n' || ch == -1) {
                    break;
                }
                stream.Position--;
                break;
            }
            else if (ch == '\n') {
                break;
            }
            b.AppendByte((byte)ch);
        }
        if (!anyRead) {
            return null;
        }
        return StringUtil2.ToLatin1String(b.ToArray());
    }

    public byte ReadRequiredByte() {
        int c = stream.ReadByte();
        if (c == -1) {
            throw new System.IO.IOException("EOF");
        }
        return (byte)c;
    }


    public void Seek(long pos) { stream.Seek(pos, System.IO.SeekOrigin.Begin); }


    public void SetLength(long len) {
        try {
            stream.SetLength(len);
        }
        catch (Exception e) {
            // A failed resize is ignored when the stream already has the requested length.
            if (stream.Length == len) {
                return;
            }
            throw e;
        }
    }


    /// <summary>
    /// Only the low 8 bits are written: 511 writes 255.
    /// </summary>
    public void WriteByte(int b) { stream.WriteByte((byte)b); }


    public void Write(byte[] b) { WriteRange(b, 0, b.Length); }


    public void WriteRange(byte[] b, int o, int l) { stream.Write(b, o, l); }


    /// <summary>
    /// The bytes go into a scratch buffer that is dropped, so the call skips up to l bytes. It
    /// returns how many were consumed, or 0 at end of data or for l below 1.
    /// </summary>
    public int ReadAvailable(int l) {

        if (l < 1) {
            return 0;
        }
        var bytes = new byte[l];
        int bytesRead = ReadInto(bytes, 0, l);

        if (bytesRead <= 0) {
            return 0;
        }
        return bytesRead;
    }

}
}
