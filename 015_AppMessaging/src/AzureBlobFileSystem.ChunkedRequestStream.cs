/*
 * Wraps the write stream of an AzureBlobRequest in a plain Stream and sends the request only when
 * the wrapper is disposed. The constructor builds the request from the location and takes its
 * write stream at once. Every read, write, seek and capability member passes straight through to
 * that inner stream. Dispose closes the inner stream before it calls session.Send, so the body is
 * finished before the request goes out.
 */
using System;
using System.IO;

namespace App.Messaging
{
    internal sealed partial class AzureBlobFileSystem : FileService
    {
        private sealed class ChunkedRequestStream : Stream
        {
            /// <summary>
            /// Built once in the constructor, and Send is called on it only from Dispose.
            /// </summary>
            private AzureBlobRequest session;
            private Stream stream;

            public ChunkedRequestStream(AzureBlobLocation _context)
            {
                session = new AzureBlobRequest(_context);
                // The write stream is taken here in the constructor, so it exists before the first
                // Write and not lazily.
                stream = session.GetWriteStream();
            }

            protected override void Dispose(bool disposing)
            {
                // The null check lets a repeat Dispose do nothing, because stream is cleared after
                // the first run, so Send runs at most once. A call with disposing false closes and
                // sends nothing.
                if (disposing && stream != null)
                {
                    stream.Close();
                    session.Send();
                    stream = null;
                }
            }

            public override int EndRead(IAsyncResult asyncResult)
            {
                return base.EndRead(asyncResult);
            }

            public override void EndWrite(IAsyncResult asyncResult)
            {
                base.EndWrite(asyncResult);
            }

            /// <summary>
            /// After Dispose the stream field is null, so this and every other passing member
            /// throws NullReferenceException.
            /// </summary>
            public override void Flush()
            {
                stream.Flush();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return stream.Read(buffer, offset, count);
            }

            public override int ReadByte()
            {
                return stream.ReadByte();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return stream.Seek(offset, origin);
            }

            public override void SetLength(long value)
            {
                stream.SetLength(value);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                stream.Write(buffer, offset, count);
            }

            public override void WriteByte(byte value)
            {
                stream.WriteByte(value);
            }

            public override bool CanRead
            {
                get { return stream.CanRead; }
            }

            public override bool CanSeek
            {
                get { return stream.CanSeek; }
            }

            public override bool CanWrite
            {
                get { return stream.CanWrite; }
            }

            public override long Length
            {
                get { return stream.Length; }
            }
            
            public override long Position
            {
                get { return stream.Position; }
                set { stream.Position = value; }
            }
        }
    }
}
