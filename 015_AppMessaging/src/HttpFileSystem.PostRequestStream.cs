/*
 * Turns an HttpWebRequest into a POST upload that callers write through as a Stream. The
 * constructor sets the method to POST before it calls GetRequestStream, because HttpWebRequest
 * does not allow the method to change once the request has started. All stream members then pass
 * through to that request stream. Dispose finishes the body and then calls GetResponse, which
 * sends the request and waits for the reply. The response is closed without being read.
 */
using System;
using System.Net;
using System.IO;

namespace App.Messaging
{
    internal sealed partial class HttpFileSystem : FileService
    {
        private sealed class PostRequestStream : Stream
        {
            private HttpWebRequest request;
            private Stream requestStream;

            public PostRequestStream(HttpWebRequest _req)
            {
                request = _req;
                request.Method = "POST";
                // The request body stream is opened here in the constructor, not at the first
                // Write.
                requestStream = _req.GetRequestStream();
            }

            protected override void Dispose(bool disposing)
            {
                // The null check keeps a second Dispose from sending again. A call with disposing
                // false does nothing.
                if (disposing && requestStream != null)
                {
                    requestStream.Dispose();
                    // GetResponse throws WebException for an error status, so a failed upload
                    // surfaces from Dispose. If it throws, the null assignment below does not run.
                    request.GetResponse().Close();
                    requestStream = null;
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
            /// Like the other passing members, this throws NullReferenceException after Dispose has
            /// cleared requestStream.
            /// </summary>
            public override void Flush()
            {
                requestStream.Flush();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return requestStream.Read(buffer, offset, count);
            }

            public override int ReadByte()
            {
                return requestStream.ReadByte();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return requestStream.Seek(offset, origin);
            }

            public override void SetLength(long value)
            {
                requestStream.SetLength(value);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                requestStream.Write(buffer, offset, count);
            }

            public override void WriteByte(byte value)
            {
                requestStream.WriteByte(value);
            }

            public override bool CanRead
            {
                get { return requestStream.CanRead; }
            }

            public override bool CanSeek
            {
                get { return requestStream.CanSeek; }
            }

            public override bool CanWrite
            {
                get { return requestStream.CanWrite; }
            }

            public override long Length
            {
                get { return requestStream.Length; }
            }

            public override long Position
            {
                get { return requestStream.Position; }
                set { requestStream.Position = value; }
            }
        }
    }
}
