/*
 * Wraps one Stream with a small byte-oriented file API for reading into buffers, reading single
 * bytes or text lines, writing, seeking and resizing. The path-taking constructors call Open,
 * which picks how to open the file by comparing the mode string with three table-derived values.
 * Every other member then works on the shared stream field.
 */
using System;
using System.IO;

namespace DataAccess
{
internal sealed class FileHandle
{
    /// <summary>
    /// Assigned only in Open; the parameterless constructor leaves it unset.
    /// </summary>
    private Stream stream;

    private void Open(string path, string mode)
    {
        try
        {
            // Modes are tested in order and the first match wins; an unmatched mode throws
            // IOException.
            if (SmpSessionTable.KeysEqual<string, string>(mode, MelmeTro.Formatters.toitalic.Ⴃ(991548643, '.', 2), '¶', 'Ø'))
            {
                stream = MelmeTro.Formatters.nchar.OpenRead<string>(path, 'Ͷ', 829);
            }
            else if (SmpSessionTable.KeysEqual<string, string>(mode, ReturnValueCommand.DecodeTableEntry(1079453603, 16, 5, 4L), 'Ϭ', '\u0382'))
            {
                stream = MelmeTro.Formatters.rfind.CreateFile<string>(path, 'ɛ', 'ɼ');
            }
            else if (SmpSessionTable.KeysEqual<string, string>(mode, ReturnValueCommand.DecodeTableEntry(1079389153, 22, 4, 9L), 'ǅ', 'ƫ'))
            {
                // This third mode opens the file or creates it, with read-write access that other
                // handles may share.
                stream = EvdeFen.Functions.EXPR.OpenFileStream<string>(path, FileMode.OpenOrCreate, FileAccess.ReadWrite,
                    FileShare.ReadWrite, 843, 817);
            }
            else
            {
                throw new IOException(nsoftware.IPWorks.ECertMgr.Ⴍ(6, 8, 675267260));
            }
        }
        catch (UnauthorizedAccessException ex)
        {
            // Access denial is rethrown as IOException with only its message, so callers catch one
            // exception type.
            throw new IOException(ex.Message);
        }
    }

    internal FileHandle()
    {
    }

    internal FileHandle(MelmeTro.core.j2cs.JavaFile file, string mode)
    {
        Open(file.GetPath(), mode);
    }

    internal FileHandle(string path, string mode)
    {
        Open(path, mode);
    }

    /// <summary>
    /// Runs once, before the type is first used.
    /// </summary>
    static FileHandle()
    {
        QueryNormalizer2.RegisterResourceResolver();
    }

    public void Close()
    {
        MelmeTro.core.PreEvalModifier.CloseStream<Stream>(stream, 833, '͐');
    }

    public long Length()
    {
        long result = Pkcs1Padder.GetStreamOffset<Stream>(stream, 1013, 966);

        return result;
    }

    internal long Position
    {
        get
        {
            long result = ExceptionHelper.GetStreamLength<Stream>(stream, '͡', '̀');

            return result;
        }
    }

    public int Read(byte[] buffer, int offset, int count)
    {
        // A zero-length request returns 0 without touching the stream, keeping 0 distinct from end
        // of stream, which is reported as -1.
        if (count == 0)
        {
            return 0;
        }

        int read = CommandDispatchHandler.ReadFully<Stream>(stream, buffer, offset, count, 'ž', 301);

        if (read == 0)
        {
            read = -1;
        }

        return read;
    }

    public string ReadLine()
    {
        ByteAccumulator line = new ByteAccumulator();
        int value = -1;

        while ((value = EvdeFen.Sql.SqlModifierStatus.ReadStreamByteCode<Stream>(stream, 557, 615)) != -1)
        {
            // Byte 13 (CR) ends the line; the next byte is read to check for a CR LF pair.
            if (value == 13)
            {
                value = EvdeFen.Sql.SqlModifierStatus.ReadStreamByteCode<Stream>(stream, 262, 332);
                // A byte after CR that is neither LF nor end of stream belongs to the next line,
                // so the stream is passed back with its offset value minus one.
                if (value != 10 && value != -1)
                {
                    Stream current = stream;
                    AesCipher3.CbcDecryptor.PrepareStream<Stream>(current,
                        Pkcs1Padder.GetStreamOffset<Stream>(current, 538, 553) - 1L, 361, 'Ĩ');
                }
                break;
            }

            if (value == 10)
            {
                break;
            }

            line.WriteByte((byte)value);
        }

        // Terminators are never stored, so an empty line and end of stream both give the
        // conversion of an empty array.
        return MelmeTro.core.j2cs.Converter.ToDefaultString(line.ToArray()) as string;
    }

    public byte ReadByte()
    {
        int value = EvdeFen.Sql.SqlModifierStatus.ReadStreamByteCode<Stream>(stream, 672, 746);

        // Unlike Read, end of stream here throws.
        if (value == -1)
        {
            throw new IOException(DaemonDataSourceFactory.ResolveName('\u0096', 4, 1485112074, typeof(ViewListQuery)));
        }

        return (byte)value;
    }

    public void Seek(long position)
    {
        AesManagedCipher.SeekPosition<Stream>(stream, position, SeekOrigin.Begin, 498, 482);
    }

    public void SetLength(long length)
    {
        SharedState.SetStreamLength<Stream>(stream, length, 915, 'Ͽ');
    }

    public void WriteByte(int value)
    {
        // The cast keeps only the low 8 bits, so 300 writes 44.
        StreamEncoderState.WriteByteSequence<Stream>(stream, (byte)value, 984, 896);
    }

    public void Write(byte[] buffer)
    {
        this.Write(buffer, 0, buffer.Length);
    }

    public void Write(byte[] buffer, int offset, int count)
    {
        MelmeTro.Formatters.mathround.WriteSegment<Stream>(stream, buffer, offset, count, 'ȇ', 632);
    }
}
}
