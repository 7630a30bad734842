/*
 * Copies a byte stream to two places. StreamPipeline sends every write to an inner stream and to a
 * RemoteFileStream. RemoteFileStream keeps the bytes in memory and writes them to a file through a
 * service resolved from its FeedContext only when it is closed. Closing the pipeline closes the
 * inner stream first and the remote one second, so the remote file write comes last.
 */
namespace DataAccess;

using System;
using System.IO;
using System.Runtime.InteropServices;
using MelmeTro;
using MelmeTro.core.j2cs;

internal sealed partial class RemoteFileStream : CoreStream
{
    private string label;
    private bool deferred;
    private string path;
    private FeedContext context;
    private ByteBuffer2 buffer;

    /// <summary>
    /// Only path, context and a new empty buffer are kept; deferred ends up false, so Close skips
    /// the label check.
    /// </summary>
    public RemoteFileStream(string path, FeedContext context)
    {
        buffer = null;
        label = default;
        deferred = true;
        this.context = null;
        this.path = null;
        deferred = false;
        buffer = new ByteBuffer2();
        this.context = context;
        this.path = path;
    }
    public string GetPath()
    {
        return path;
    }
    public string GetLabel()
    {
        return label;
    }
    public void SetPath(string value)
    {
        path = value;
        return;
    }
    public void SetLabel(string value)
    {
        label = value;
        return;
    }
    /// <summary>
    /// Bytes reach the file only here: the whole buffer is copied out and written in one call to a
    /// stream opened on path. With a null path nothing is written.
    /// </summary>
    public override void Close()
    {
        byte[] data = buffer.ToArray();
        // When deferred is set, a null label also stops the write.
        if (deferred)
            if (label == null)
                return;
        if (path == null)
            return;
        MIRORELFileService fileService = (MIRORELFileService)context.ResolveTypeFor(ResponseParser.DecodeStringAlternate(7, 333518449, '{'));
        try
        {
            CoreStream output = new CoreStream(fileService.OpenWrite(path, StringResolver.DecodeString(2L, null, 994165973, 6), true));
            output.Write(data, 0, data.Length);
            output.Close();
        }
        catch (MIRORELException e)
        {
            // Service failures are rethrown as IOException carrying only their message.
            throw new IOException(e.GetMessage());
        }
    }
    /// <summary>
    /// Both Write overloads only append to the in-memory buffer; nothing is sent until Close.
    /// </summary>
    public override void Write(byte[] data)
    {
        buffer.SetBytes(data);
    }
    public override void Write(int value)
    {
        buffer.SetInt(value);
        return;
    }
    /// <summary>
    /// Runs once before the type is first used, so the resolver is registered ahead of any stream.
    /// </summary>
    static RemoteFileStream()
    {
        QueryNormalizer2.RegisterResourceResolver();
    }
}
internal sealed class StreamPipeline : CoreStream
{
    /// <summary>
    /// When true, exceptions from the remote stream's writes are logged and swallowed so the inner
    /// copy keeps going; when false they reach the caller.
    /// </summary>
    public bool IsEnabled;
    private CoreStream innerStream;
    private RemoteFileStream remoteStream;
    private FeedContext context;

    public StreamPipeline(CoreStream inner, RemoteFileStream remote, FeedContext context)
    {
        this.context = default;
        IsEnabled = true;
        innerStream = default;
        remoteStream = default;
        innerStream = inner;
        remoteStream = remote;
        this.context = context;
    }
    /// <summary>
    /// Both references are cleared after closing, so a second Close or a later write skips them.
    /// </summary>
    public override void Close()
    {
        if (innerStream != null)
            innerStream.Close();
        innerStream = default;
        if (remoteStream != null)
            remoteStream.Close();
        remoteStream = default;
    }
    /// <summary>
    /// Ends only the remote copy; later writes still reach the inner stream.
    /// </summary>
    public void CloseRemote()
    {
        if (remoteStream != null)
            remoteStream.Close();
        remoteStream = default;
        return;
    }
    public RemoteFileStream GetRemoteStream()
    {
        return remoteStream;
    }
    public override void Flush()
    {
        if (innerStream != null)
            innerStream.Flush();
        if (remoteStream != null)
            remoteStream.Flush();
        return;
    }
    public override void Write(byte[] data)
    {
        // The inner stream is written first, so a remote failure cannot stop the inner write.
        if (innerStream != null)
            innerStream.Write(data);
        if (remoteStream != null)
        {
            if (IsEnabled)
            {
                try
                {
                    remoteStream.Write(data);
                }
                catch (Exception ex)
                {
                    context.Formatter.LogException("SQLFileReplicationStream.write closed", ex);
                }
            }
            else
                remoteStream.Write(data);
        }
    }
    public override void Write(int value)
    {
        if (innerStream != null)
            innerStream.Write(value);
        if (remoteStream != null)
        {
            if (IsEnabled)
            {
                try
                {
                    remoteStream.Write(value);
                }
                catch (Exception ex)
                {
                    context.Formatter.LogException("SQLFileReplicationStream.WRITE(int) closed", ex);
                }
            }
            else
                remoteStream.Write(value);
        }
    }
    static StreamPipeline()
    {
        QueryNormalizer2.RegisterResourceResolver();
    }
    /// <summary>
    /// Marshals only when key XOR check equals 31; any other pair returns null.
    /// </summary>
    internal static object ReadStructure<T0>(IntPtr pointer, T0 structureType, char key, char check) where T0 : Type
    {
        if ((check ^ key) - 31 == 0)
            return Marshal.PtrToStructure(pointer, (Type)structureType);
        return null;
    }
}
