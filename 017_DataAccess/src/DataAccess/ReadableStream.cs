/*
 * Provides a read-only, forward-only Stream whose bytes come from the overridable ReadNext method,
 * one value per call, with -1 marking the end. Length comes from the overridable GetLength, while
 * seeking, Position, SetLength and Write all throw NotSupportedException. Read fills the caller's
 * buffer by calling ReadNext repeatedly. The class also holds a static helper that shows a message
 * box.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DataAccess
{
    internal class ReadableStream : Stream
    {
        internal int Counter;


        public override bool CanRead
        {
            get
            {
                bool flag = true;
                return flag;
            }
        }


        public override bool CanSeek
        {
            get
            {
                bool flag = false;
                return flag;
            }
        }


        public override bool CanWrite
        {
            get
            {
                bool flag = false;
                return flag;
            }
        }


        public override void Flush()
        {
        }


        public override long Length
        {
            get
            {
                long length = (long)this.GetLength();
                return length;
            }
        }


        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }


        /// <summary>
        /// Reads one value at a time until count values are stored or ReadNext returns -1. With the
        /// default ReadNext, which always returns 0, a call with count 4 stores four zero bytes and
        /// returns 4.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
                throw new NullReferenceException();
            if (offset < 0 || count < 0 || count > buffer.Length - offset)
                throw new IndexOutOfRangeException();
            if (count == 0)
                return 0;

            // The first value is read outside the try block, so an IOException here reaches the
            // caller instead of producing a zero-length read, which would wrongly signal end of
            // stream.
            int value = this.ReadNext();
            if (value == -1)
                return 0;

            // The cast keeps only the low eight bits, so a ReadNext value of 300 is stored as 44.
            buffer[offset] = (byte)value;
            int read = 1;
            try
            {
                while (read < count)
                {
                    value = this.ReadNext();
                    if (value == -1)
                        break;
                    buffer[offset + read] = (byte)value;
                    ++read;
                }
            }
            catch (IOException)
            {
            }
            return read;
        }


        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();


        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }


        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Subclasses override this to report the stream's size; the default 0 is what Length
        /// returns.
        /// </summary>
        public virtual int GetLength()
        {
            int num = 0;
            return num;
        }


        public virtual int ReadNext()
        {
            int num = 0;
            return num;
        }


        /// <summary>
        /// Passes through the raw ReadNext result, so -1 means end of stream and values above 255
        /// are not masked here, unlike in Read.
        /// </summary>
        public override int ReadByte()
        {
            int num = this.ReadNext();
            return num;
        }


        public ReadableStream()
        {
        }


        static ReadableStream()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }


        /// <summary>
        /// Text and caption are cast to string, so other reference types throw InvalidCastException
        /// before the box is shown.
        /// </summary>
        internal static DialogResult ShowMessage<TText, TCaption, TOwner>(TOwner owner, TText text, TCaption caption, MessageBoxButtons buttons, MessageBoxIcon icon, short reserved1, short reserved2) where TText : class where TCaption : class where TOwner : IWin32Window
        {
            return MessageBox.Show(owner, (string)(object)text, (string)(object)caption, buttons, icon);
        }
    }
}
