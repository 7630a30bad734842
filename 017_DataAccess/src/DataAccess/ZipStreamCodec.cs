/*
 * Compresses or decompresses byte blocks in a format picked by the State field, and reports each
 * result block to an optional event sink and, during a collecting run, into an in-memory buffer.
 * Callers set State, pass data with SetInputBuffer, then call FinishCompression or
 * ThrowPendingError to compress, or IsInitialized or IsFlagSet to decompress. The writer, output
 * buffer, reader and input channel are created lazily and kept between calls, so State only takes
 * effect when one of them is next created. ThrowPendingError and IsFlagSet switch collecting on
 * for one run, after which IsActive returns the gathered bytes.
 */
namespace DataAccess
{
    using System;
    using System.IO;

    internal sealed class ZipStreamCodec : ConnectionHandler2
    {
        /// <summary>
        /// The three State values that CreateReader, CreateWriter and IsInitialized branch on;
        /// State starts at 0, which is StateIdle.
        /// </summary>
        public static int StateIdle = 0;
        public static int StateRunning = 1;
        public static int StateDone = 2;
        public int State = 0;
        /// <summary>
        /// Pending input from SetInputBuffer; once a non-empty block has been consumed it is set
        /// back to null so a later call does not process it again.
        /// </summary>
        private byte[] inputData = null;
        private MemoryBuffer outputBuffer = null;
        private ByteStream writer = null;
        private BufferedReadStream4 reader = null;
        /// <summary>
        /// Gathers every block raised while streamState.IsActive is true; IsActive() returns its
        /// contents.
        /// </summary>
        private ByteBuffer7 collected = new ByteBuffer7();
        /// <summary>
        /// Written with WriteInt only into ChecksumWriterBase writers, right after Finish(rawMode).
        /// </summary>
        private int compressionLevel = 4;
        private bool rawMode = false;
        private TDS.Core.TDS_Header.StreamState streamState;

        /// <summary>
        /// Argument b goes to the base class; a becomes the event sink only if it implements
        /// IZipstreamEvents, otherwise no events are fired and results reach only the collected
        /// buffer.
        /// </summary>
        public ZipStreamCodec(object a, object b) : base(b)
        {
            this.streamState.EventSink = null;
            this.streamState.Context = new BufferedByteStream();
            this.streamState.IsActive = false;
            if (a is nsoftware.core.IZipstreamEvents)
            {
                this.streamState.EventSink = (nsoftware.core.IZipstreamEvents) a;
            }
        }

        public void SetState(int a)
        {
            this.State = a;
        }

        /// <summary>
        /// Builds the decompressing reader over stream a, choosing its class from State; any
        /// IOException thrown while building it is rethrown wrapped in AppException.
        /// </summary>
        private BufferedReadStream4 CreateReader(Stream a)
        {
            ILengthProvider o = null;
            try
            {
                if (this.State == StateDone)
                {
                    o = new GzipEntryReader((ByteStream) a);
                }
                else if (this.State == StateRunning)
                {
                    o = new ZlibDecompressStream((ByteStream) a, false);
                    ((ZlibDecompressStream) o).Abandon(true);
                }
                else if (this.State == StateIdle)
                {
                    o = new BufferedReadStream4((ByteStream) a);
                }
                // Only BufferedReadStream4 instances receive rawMode through SetAtEnd, and the
                // method returns the object as a BufferedReadStream4.
                if (o is BufferedReadStream4)
                {
                    ((BufferedReadStream4) o).SetAtEnd(this.rawMode);
                }
            }
            catch (IOException exception)
            {
                throw new AppException(exception);
            }
            return o as BufferedReadStream4;
        }

        /// <summary>
        /// Builds the compressing writer over stream a from State and returns it wrapped in a
        /// ZipStreamAdapter so callers handle it as a ByteStream.
        /// </summary>
        private ByteStream CreateWriter(Stream a)
        {
            object obj2;
            object obj = null;
            if (this.State == StateDone)
            {
                obj = new GzipEntryWriter((ByteStream) a);
            }
            else if (this.State == StateRunning)
            {
                obj = new Compressor((ByteStream) a);
            }
            else if (this.State == StateIdle)
            {
                obj = new ChecksumWriterBase((ByteStream) a);
            }
            if (obj is ChecksumWriterBase)
            {
                ((ChecksumWriterBase) obj).Finish(this.rawMode);
                ((ChecksumWriterBase) obj).WriteInt(this.compressionLevel);
            }
            obj2 = new ZipStreamAdapter(obj as ChecksumWriterBase);
            return (ByteStream) obj2;
        }

        /// <summary>
        /// Compresses pending input into outputBuffer and raises whatever bytes have been produced.
        /// With a false the writer stays open, so several calls form one continuous compressed
        /// stream; with a true the writer is flushed and closed, and the next call starts a new
        /// writer and buffer.
        /// </summary>
        public void FinishCompression(bool a)
        {
            try
            {
                if (this.writer == null)
                {
                    if (this.outputBuffer == null)
                    {
                        this.outputBuffer = new MemoryBuffer();
                    }
                    this.writer = this.CreateWriter(this.outputBuffer);
                }
                if (this.inputData != null)
                {
                    if (this.inputData.Length > 0)
                    {
                        this.writer.Write(this.inputData, 0, this.inputData.Length);
                        this.inputData = null;
                    }
                }
                // Flushing and closing here, before the buffer is read, makes the final compressed
                // bytes part of this call's event.
                if (a)
                {
                    this.writer.Flush();
                    this.writer.CloseStream();
                    this.writer = null;
                }
                this.RaiseCompressedData(this.outputBuffer.ToArray());
                // Clearing after each event means a series of calls like (false, false, true)
                // delivers only the new bytes each time, never a repeat.
                if (a)
                {
                    this.outputBuffer = null;
                }
                else
                {
                    this.outputBuffer.Clear();
                }
            }
            catch (IOException exception)
            {
                throw new AppException(exception);
            }
        }

        /// <summary>
        /// Decompresses pending input: the data first passes through a State-chosen channel, is
        /// appended to streamState.Context, and then the reader drains everything it can and raises
        /// it as decompressed data.
        /// </summary>
        public void IsInitialized()
        {
            try
            {
                int num;
                if (this.streamState.Context == null)
                {
                    this.streamState.Context = new BufferedByteStream();
                }
                if (this.streamState.Buffer == null)
                {
                    if (this.State == StateDone)
                    {
                        this.streamState.Buffer = new PacketChannel();
                    }
                    else if (this.State == StateRunning)
                    {
                        this.streamState.Buffer = new IdleChannel();
                    }
                    else
                    {
                        this.streamState.Buffer = new ChannelBase();
                    }
                }
                // While the channel still holds unfinished data, input is fed to it with
                // ReadChunk; if it is still not clear afterwards, the input is dropped and the
                // call returns without decompressing anything.
                if (!this.streamState.Buffer.IsClear())
                {
                    num = this.streamState.Buffer.ReadChunk(this.inputData, 0, this.inputData.Length);
                    if (!this.streamState.Buffer.IsClear())
                    {
                        this.inputData = null;
                        return;
                    }
                    this.streamState.Context.Write(this.inputData, num, this.inputData.Length);
                    this.inputData = null;
                }
                if ((this.inputData != null) && (this.inputData.Length > 0))
                {
                    this.streamState.Context.WriteBuffer(this.inputData);
                    this.inputData = null;
                }
                // The reader is created only once over Context and then reused, so later input
                // appended to Context continues the same stream.
                if (this.reader == null)
                {
                    this.reader = this.CreateReader(this.streamState.Context);
                    this.reader.SetEnded(true);
                    this.reader.Abandon(true);
                }
                // A 0x100000 byte (1 MiB) buffer reused for every read; the loop also stops when
                // Read returns zero or less even if Available reported more.
                byte[] buffer = new byte[0x100000];
                while (this.reader.Available() > 0)
                {
                    int count = this.reader.Read(buffer, 0, buffer.Length);
                    if (count <= 0)
                    {
                        break;
                    }
                    this.RaiseDecompressedData(buffer, 0, count);
                }
                this.streamState.Context.Finish();
            }
            catch (IOException exception)
            {
                throw new AppException(exception);
            }
        }

        public void SetInputBuffer(byte[] a)
        {
            this.inputData = a;
        }

        private void RaiseCompressedData(byte[] a)
        {
            if ((a != null) && (a.Length > 0))
            {
                if (this.streamState.IsActive)
                {
                    this.collected.WriteBuffer(a);
                }
                if (this.streamState.EventSink != null)
                {
                    this.streamState.EventSink.FireCompressedData(a);
                }
            }
        }

        /// <summary>
        /// Raises bytes b to b+c of a; empty arrays and non-positive counts are ignored.
        /// </summary>
        private void RaiseDecompressedData(byte[] a, int b, int c)
        {
            if (((a != null) && (a.Length > 0)) && (c > 0))
            {
                // Copying is needed because the caller's read buffer is overwritten on the next
                // loop pass, and the sink and collected must keep this block's bytes.
                byte[] dst = new byte[c];
                Array.Copy(a, b, dst, 0, c);
                if (this.streamState.IsActive)
                {
                    this.collected.WriteBuffer(dst);
                }
                if (this.streamState.EventSink != null)
                {
                    this.streamState.EventSink.FireDecompressedData(dst);
                }
            }
        }

        public byte[] IsActive()
        {
            return (byte[]) this.collected.ToArray();
        }

        /// <summary>
        /// Runs a final compression with collecting switched on; the finally block turns collecting
        /// off even if compression throws.
        /// </summary>
        public void ThrowPendingError()
        {
            try
            {
                this.streamState.IsActive = true;
                this.collected.Trim();
                this.FinishCompression(true);
            }
            finally
            {
                this.streamState.IsActive = false;
            }
        }

        /// <summary>
        /// Runs IsInitialized with collecting switched on, turning it off afterwards even on
        /// failure, so IsActive() then returns the decompressed output.
        /// </summary>
        public void IsFlagSet()
        {
            try
            {
                this.streamState.IsActive = true;
                this.collected.Trim();
                this.IsInitialized();
            }
            finally
            {
                this.streamState.IsActive = false;
            }
        }

        /// <summary>
        /// Runs once before the type is first used, registering the resolver ahead of any codec
        /// work.
        /// </summary>
        static ZipStreamCodec()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
