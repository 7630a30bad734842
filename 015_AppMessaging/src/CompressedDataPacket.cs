/*
 * Stores a compressed data packet whose body is one algorithm byte followed by the compressed
 * bytes, and moves data through it in two ways. Compress and Decompress work on a whole buffer at
 * once: they build a compressor or decoder over an in-memory stream and read or write rawData.
 * FlushBuffer and FillBuffer stream instead: on first use they build a deflater over a
 * PacketOutputBuffer or an inflater over a PacketInputBuffer, then keep and reuse it on every
 * later call. The algorithm code read by HasInput chooses the stream class everywhere. Algorithm
 * and level must be set before the first streaming call, and OnFinish needs FlushBuffer to have
 * run before it.
 */
namespace App.Messaging
{
    using System.IO;

    internal sealed class CompressedDataPacket : StreamPacket
    {
        private byte algorithm;
        private int compressionLevel;
        internal ByteStream inflater;
        internal ByteStream deflater;
        private ByteBuffer2 rawData = new ByteBuffer2();

        /// <summary>
        /// Both streams start null so the first FlushBuffer or FillBuffer builds them from whatever
        /// algorithm and level are set at that moment.
        /// </summary>
        public CompressedDataPacket()
        {
            base.SetTag(8);
            this.algorithm = 1;
            this.compressionLevel = 4;
            this.inflater = null;
            this.deflater = null;
        }

        /// <summary>
        /// Returns the stored compression level without parsing the body. The level is never
        /// written by WriteBody, so it exists only on this object.
        /// </summary>
        public int MarkDirty()
        {
            return this.compressionLevel;
        }

        /// <summary>
        /// EnsureParsed runs first so that a lazily read body fills rawData before its buffer is
        /// handed out. Callers pair the buffer with the count from IsNewFormat, as ToString does.
        /// </summary>
        public byte[] GetRawData()
        {
            this.EnsureParsed();
            return this.rawData.GetBuffer();
        }

        /// <summary>
        /// Returns the algorithm code after parsing. Every switch in this class selects on this
        /// value.
        /// </summary>
        public byte HasInput()
        {
            this.EnsureParsed();
            return this.algorithm;
        }

        /// <summary>
        /// A null array or a length of zero or less does nothing. Otherwise the whole input is
        /// compressed into memory and the result is stored with AppendRawData. Codes 1 and 2 apply
        /// compressionLevel, code 3 ignores it, and any other code, including 0, stores the input
        /// uncompressed.
        /// </summary>
        public void Compress(byte[] data, int length)
        {
            if ((data != null) && (length > 0))
            {
                MemoryOutputStream outbuf = new MemoryOutputStream();
                ByteStream stream = null;
                try
                {
                    switch (this.HasInput())
                    {
                        case 1:
                            stream = new CompressedWriter(outbuf);
                            ((CompressedWriter) stream).SetLevel(this.compressionLevel);
                            break;

                        case 2:
                            stream = new ZlibOutputStream(outbuf);
                            ((ZlibOutputStream) stream).SetLevel(this.compressionLevel);
                            break;

                        case 3:
                            stream = new BZip2OutputStream(outbuf, 0x1000, null);
                            break;

                        default:
                            this.AppendRawData(data, length);
                            return;
                    }
                    stream.Write(data, 0, length);
                    // Close comes before ToArray so that output still held by the compressor
                    // reaches outbuf.
                    stream.Close();
                    byte[] buf = outbuf.ToArray();
                    this.AppendRawData(buf, buf.Length);
                }
                catch (IOException ex)
                {
                    throw new CodedException(ex, 0x85, "Decompress data failed.");
                }
            }
        }

        /// <summary>
        /// The cast calls the PgpPacket MarkDirty rather than this class's MarkDirty, which only
        /// returns the level, so the packet is flagged as changed.
        /// </summary>
        public void AppendRawData(byte[] data, int length)
        {
            this.rawData.SetFromStart(data, length);
            ((PgpPacket) this).MarkDirty();
        }

        /// <summary>
        /// Number of raw body bytes after parsing.
        /// </summary>
        public int IsNewFormat()
        {
            this.EnsureParsed();
            return this.rawData.CountBytes();
        }

        /// <summary>
        /// The packet is marked dirty only when the code actually changes. A deflater or inflater
        /// that already exists keeps the algorithm it was built with.
        /// </summary>
        public void SetAlgorithm(byte value)
        {
            if (this.algorithm != value)
            {
                this.algorithm = value;
                ((PgpPacket) this).MarkDirty();
            }
        }

        /// <summary>
        /// Does not mark the packet dirty, because the level is not serialized. It takes effect at
        /// the next Compress call or when FlushBuffer first builds the deflater.
        /// </summary>
        public void SetCompressionLevel(int level)
        {
            this.compressionLevel = level;
        }

        /// <summary>
        /// Reads rawData through the decoder that matches the algorithm, in chunks of up to 65536
        /// bytes, until ReadOrMinusOne returns zero or less. Codes with no case, including 0, read
        /// the raw bytes unchanged because the memory stream is left unwrapped.
        /// </summary>
        public void Decompress(ByteBuffer2 output)
        {
            ByteStream stream = new MemoryByteInputStream(this.GetRawData());
            try
            {
                switch (this.HasInput())
                {
                    case 1:
                        stream = new DecoderStream(stream);
                        break;

                    case 2:
                        stream = new ZlibReader(stream);
                        break;

                    case 3:
                        stream = new BlockInflaterStream(stream, new DeflateDecoder(), 0x1000, 0, false);
                        break;
                }
                int num = 0;
                byte[] buf = new byte[0x10000];
                while ((num = stream.ReadOrMinusOne(buf, 0, buf.Length)) > 0)
                {
                    output.SetFromStart(buf, num);
                }
            }
            catch (IOException ex)
            {
                throw new CodedException(ex, 0x84, "Decompress data failed.");
            }
        }

        /// <summary>
        /// Closing the deflater lets it write its remaining output through the sink. The deflater
        /// is only set by FlushBuffer, so that call must come first.
        /// </summary>
        protected internal override void OnFinish()
        {
            try
            {
                this.deflater.Close();
            }
            catch (IOException ex)
            {
                throw new CodedException(ex, 0x85, "Decompress data failed.");
            }
        }

        /// <summary>
        /// The first call builds the deflater on a PacketOutputBuffer owned by this packet. Code 0
        /// writes straight to the sink, and unknown codes throw error 0x85. Later calls reuse the
        /// same deflater.
        /// </summary>
        protected internal override void FlushBuffer()
        {
            try
            {
                if (this.deflater == null)
                {
                    PacketOutputBuffer sink = new PacketOutputBuffer(this);
                    switch (this.HasInput())
                    {
                        case 1:
                            this.deflater = new CompressedWriter(sink);
                            ((CompressedWriter) this.deflater).SetLevel(this.compressionLevel);
                            break;

                        case 2:
                            this.deflater = new ZlibOutputStream(sink);
                            ((ZlibOutputStream) this.deflater).SetLevel(this.compressionLevel);
                            break;

                        case 3:
                            this.deflater = new BZip2OutputStream(sink, 0x1000, null);
                            break;

                        case 0:
                            this.deflater = sink;
                            break;

                        default:
                            throw new CodedException(0x85, "Unsupported compression algorithm.");
                    }
                }
                this.deflater.Write(this.buffer, 0, this.bufferedLength);
                // Resetting the count marks the shared buffer empty so the base class can fill it
                // again.
                this.bufferedLength = 0;
            }
            catch (IOException ex)
            {
                throw new CodedException(ex, 0x85, "Decompress data failed.");
            }
        }

        /// <summary>
        /// The first call builds the inflater on a PacketInputBuffer. Code 0 reads the body
        /// unchanged, and unknown codes throw error 0x84.
        /// </summary>
        protected internal override void FillBuffer()
        {
            try
            {
                int num;
                if (this.inflater == null)
                {
                    PacketInputBuffer source = new PacketInputBuffer(this);
                    switch (this.HasInput())
                    {
                        case 1:
                            this.inflater = new DecoderStream(source);
                            break;

                        case 2:
                            this.inflater = new ZlibReader(source);
                            break;

                        case 3:
                            this.inflater = new BlockInflaterStream(source, new DeflateDecoder(), 0x1000, 0, false);
                            break;

                        case 0:
                            this.inflater = source;
                            break;

                        default:
                            throw new CodedException(0x84, "Unsupported compression algorithm.");
                    }
                }
                // Both counters are cleared before reading, so at end of stream bufferedLength
                // stays 0 and no data is reported. The read asks for up to 131072 bytes, so buffer
                // must hold at least that many.
                this.readOffset = 0;
                this.bufferedLength = 0;
                if ((num = this.inflater.ReadOrMinusOne(this.buffer, 0, 0x20000)) > 0)
                {
                    this.bufferedLength = num;
                }
            }
            catch (IOException ex)
            {
                throw new CodedException(ex, 0x84, "Decompress data failed.");
            }
        }

        /// <summary>
        /// The first body byte is taken as the algorithm code, and CopyBytes then fills the cleared
        /// rawData from the body.
        /// </summary>
        protected internal override void ReadBody()
        {
            this.algorithm = (byte) this.ReadNumber(1);
            this.rawData.Reset();
            this.CopyBytes(this.rawData, -1);
        }

        /// <summary>
        /// The algorithm byte is always written. Raw bytes are written only when HasOutput is
        /// false; in that mode an empty rawData throws error 0x83 instead of producing a body with
        /// no data.
        /// </summary>
        protected internal override void WriteBody(ByteBuffer2 output)
        {
            PgpPacket.WriteNumber(output, this.algorithm, 1);
            if (!this.HasOutput())
            {
                if (this.rawData.CountBytes() <= 0)
                {
                    throw new CodedException(0x83, PgpHelper.GetPgpPacketError(0x83));
                }
                output.SetFromStart(this.rawData.GetBuffer(), this.rawData.CountBytes());
            }
        }

        public override int GetPacketTag()
        {
            return 1;
        }

        /// <summary>
        /// The base call's return value is ignored; the lines below append to summaryBuffer.
        /// Streaming packets show [Dynamic Data], with a length only when base.HasInput is true.
        /// Other packets render their stored raw bytes.
        /// </summary>
        public override string ToString()
        {
            base.ToString();
            this.summaryBuffer.AppendString("\r\n\tCompression Algorithm: ");
            this.summaryBuffer.AppendString(PgpHelper.GetCompressionName(this.HasInput()));
            this.summaryBuffer.AppendString("\r\n\tCompressed Data: ");
            if (base.HasInput() || this.HasOutput())
            {
                this.summaryBuffer.AppendString("[Dynamic Data]");
                if (base.HasInput())
                {
                    this.summaryBuffer.AppendString(", len = ");
                    this.summaryBuffer.AppendNumber(this.GetBodyLength());
                }
            }
            else
            {
                PgpHelper.AppendSaltString(this.GetRawData(), this.IsNewFormat(), this.summaryBuffer);
            }
            return this.summaryBuffer.GetText();
        }
    }
}
