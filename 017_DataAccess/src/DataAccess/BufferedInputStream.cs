/*
 * Wraps a ResponseStream in a 131072-byte buffer and hands out its bytes one at a time or in
 * blocks. ReadByte serves from the buffer and calls FillBuffer once bufferPosition reaches
 * bufferLength. FillBuffer replaces the whole buffer with one ReadData call on the stream. The
 * block Read is built on repeated ReadByte calls. A separate static helper reads a socket option
 * only when a numeric check passes.
 */
using System;
using System.IO;
using System.Net.Sockets;
namespace DataAccess
{
    internal sealed class BufferedInputStream : ByteStream
    {
        protected internal byte[] buffer = null;
        protected internal int bufferPosition = 0;
        protected internal int bufferLength = 0;

        #region Fields

        private MelmeTro.Formatters.arraysum.Ⴐ source;

        #endregion

        static BufferedInputStream()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal BufferedInputStream(ResponseStream stream)
        {
            source = new MelmeTro.Formatters.arraysum.Ⴐ();
            // FillBuffer reads at most this same size of 131072, so the array is always large
            // enough for one refill.
            buffer = new byte[131072];
            source.Ⴈ = stream;
        }
        public override int ReadByte()
        {
            int result = -1;
            if (this.bufferPosition < bufferLength)
            {
                // Each byte comes out as 0 to 255, which keeps it apart from the -1 end marker.
                result = (buffer[this.bufferPosition++] & 0xFF);
            }
            else
            {
                FillBuffer();
                // A refill that read nothing leaves bufferLength at 0, and that is taken as end of
                // stream.
                if (bufferLength == 0)
                {
                    return -1;
                }
                result = (buffer[this.bufferPosition++] & 0xFF);
            }
            return result;
        }
        public override int Read(byte[] buffer)
        {
            return Read(buffer, 0, buffer.Length);
        }

        public override int Read(byte[] buffer, int offset, int length)
        {
            if (buffer == null)
            {
                throw new NullReferenceException();
            }
            else if (offset < 0)
            {
                throw new Exception();
            }
            else if (length < 0)
            {
                throw new Exception();
            }
            else if (length > buffer.Length - offset)
            {
                throw new Exception();
            }
            else if (length == 0)
            {
                return 0;
            }
            int value = ReadByte();
            if (value == -1)
            {
                // A stream that is already at its end gives -1 here, not 0.
                return -1;
            }
            buffer[offset] = (byte) value;
            int count = 1;
            try
            {
                while (count < length)
                {
                    value = ReadByte();
                    if (value == -1)
                    {
                        break;
                    }

                    buffer[offset + count] = (byte) value;
                    count++;
                }
            }
            catch (IOException) { }
            return count;
        }

        protected internal void FillBuffer()
        {
            if (source.Ⴈ == null)
            {
                throw new AppException(105, CryptoHelpers2.LookupTypeName(105));
            }
            // The cursor and length are reset before the read, so a result of 0 or less leaves the
            // buffer empty.
            this.bufferPosition = 0;
            bufferLength = 0;
            int length = source.Ⴈ.ReadData(buffer, 131072);
            if (length <= 0)
            {
                return;
            }
            bufferLength = length;
        }


        #region Static Methods

        internal static object FetchSocketOption<T>(T socket, SocketOptionLevel level, SocketOptionName name, int switchVal, int value) where T : Socket
        {
            object result = null;
            // The option is read only when value XOR switchVal equals 52, for example switchVal 0
            // and value 52; otherwise the method returns null.
            if ((value ^ switchVal) - 52 == 0)
            {
                result = socket.GetSocketOption(level, name);
            }
            return result;
        }

        #endregion
    }
}
