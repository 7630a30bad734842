/*
 * A read-only stream base whose bytes come from two virtual hooks. ReadNextByte gives the next
 * byte or -1 at the end, and RemainingCount gives how many bytes are left. Read and ReadByte are
 * built on ReadNextByte, and Length is built on RemainingCount. Writing, seeking, SetLength and
 * Position throw NotSupportedException. The base versions of both hooks return 0.
 */
using System;
using System.IO;

namespace App.Messaging
{
    internal class ByteSourceStream : Stream
    {

        /// <summary>
        /// 読込可能な場合にtrueを返します。
        /// </summary>
        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }

        /// <summary>
        /// 現在は、何もしていません。
        /// </summary>
        public override void Flush()
        {
        }
        /// <summary>
        /// 長さを返します。
        /// </summary>
        public override long Length
        {
            get
            {
                return RemainingCount();
            }
        }
        /// <summary>
        /// [未実装]
        /// </summary>
        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        /// <summary>
        /// データを読み込みます。
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Arguments are checked before any byte is taken, so a rejected call uses up nothing.
            // For example, buffer length 8, offset 5 and count 4 fails because 4 > 8 - 5.
            if (buffer == null) throw new NullReferenceException();
            if (offset < 0 || count < 0 || count > buffer.Length - offset) throw new IndexOutOfRangeException();
            // A zero count returns before ReadNextByte is called, so no byte is taken.
            if (count == 0) return 0;
            int i = ReadNextByte();
            // End of data at the first byte returns 0.
            if (i == -1) return 0;
            buffer[offset] = (byte)i; int num = 1;
            // An IOException after the first byte is caught and the bytes already stored are
            // returned, so a failure partway through shows up as a short count.
            try
            {
                // The loop stops at count or at -1. With count 5 and three bytes left, the first
                // byte and two more are stored, the next call gives -1, and 3 is returned.
                for (; num < count; num++)
                {
                    i = ReadNextByte();
                    if (i == -1) break;
                    buffer[offset + num] = (byte)i;
                }
            }
            catch (IOException) { }
            return num;
        }
        /// <summary>
        /// [未実装]
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// [未実装]
        /// </summary>
        /// <param name="value"></param>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// [未実装]
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public virtual int RemainingCount() { return 0; }

        public virtual int ReadNextByte()
        {
            return 0;
        }
        /// <summary>
        /// Returns ReadNextByte unchanged, so a subclass's -1 at the end matches the end value of
        /// Stream.ReadByte.
        /// </summary>
        public override int ReadByte()
        {
            return ReadNextByte();
        }
    }
}
