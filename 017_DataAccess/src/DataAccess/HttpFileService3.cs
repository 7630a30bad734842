namespace DataAccess
{
	using MelmeTro;
    using System.Net;
    using System.IO;
    using System;

    /// <summary>
    /// This class is responsible for performing file operations over HTTP/HTTPS.
    /// </summary>
    /// <remarks>This class does not support renaming or deleting files.</remarks>
    internal sealed class HttpFileService3 : MIRORELFileService
    {
        /// <summary>
        /// Opens the file at <i>location</i> with the given <i>mode</i>.
        /// </summary>
        /// <param name="location">The URL of the file.</param>
        /// <returns>The file as a stream.</returns>
        /// <remarks>
        /// <para><b>Note:</b> Modes that both read and write, or that contain '+', are not supported.</para>
        /// </remarks>
        public Stream Open(string location, string mode, bool option)
        {
            // Only one direction per call: a mode containing 'w' writes the request body, and any
            // other mode reads the response.
            Stream d = null;

            // A mode with both 'w' and 'r' is refused because one request cannot be both written
            // to and read from here.
            if (mode.IndexOf('w') >= 0 && mode.IndexOf('r') >= 0)
            {
                throw new NotSupportedException();
            }

            if (mode.IndexOf('+') >= 0)
            {
                throw new NotSupportedException();
            }

            HttpWebRequest f = null;
            f = (HttpWebRequest)WebRequest.Create(location);
            // The current process's Windows credentials are sent if the server asks for
            // authentication.
            f.UseDefaultCredentials = true;

            // Any 'w' in the mode selects writing, so "wb" writes too. A mode with neither 'r' nor
            // 'w' falls through to reading.
            if (mode.IndexOf('w') >= 0)
            {
                d = new HttpRequestStream(f);
            }
            else
            {
                WebResponse g = null;
                // The request is sent here. For an HTTP error status, GetResponse throws a
                // WebException instead of returning.
                g = f.GetResponse();
                // The caller owns this stream, and disposing it releases the response and its
                // connection.
                d = g.GetResponseStream();
            }

            return d;
        }

        /// <summary>
        /// The move operation is not supported.
        /// </summary>
        public void Move(string source, string destination)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The delete operation is not supported.
        /// </summary>
        public void Delete(string location)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The create directory operation is not supported.
        /// </summary>
        public void CreateDir(string location)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the filename of a specified path.
        /// </summary>
        /// <param name="location">The URL of the file.</param>
        /// <returns>A <see cref="String"/> of the filename.</returns>
        public string GetFileName(string location)
        {
            // Relative or malformed addresses throw a UriFormatException.
            var f = new Uri(location);
            return Path.GetFileName(f.AbsolutePath);
        }

        /// <summary>
        /// Retrieving the last modified time is not supported.
        /// </summary>
        public long GetLastModified(string location)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Opens the file at <i>location</i> for writing.
        /// </summary>
        public Stream OpenWrite(string location, string mode, bool option)
        {
            Stream d = null;
            d = Open(location, string.Concat(mode, "wc"), option) as Stream;
            return d;
        }

        /// <summary>
        /// Stream that writes the body of a web request and completes the request when disposed.
        /// </summary>
        private sealed class HttpRequestStream : Stream
        {
            /// <summary>
            /// A web request.
            /// </summary>
            private HttpWebRequest request;

            /// <summary>
            /// The stream.
            /// </summary>
            private Stream stream;

            /// <summary>
            /// Initializes a new instance of a HttpRequestStream.
            /// </summary>
            /// <param name="webRequest">The web request employed for this Stream.</param>
            public HttpRequestStream(HttpWebRequest webRequest)
            {
                request = webRequest;
                // Headers must be set before GetRequestStream. Once the body stream is open,
                // changing them throws.
                request.UserAgent = "IPWorksSSH HTTP Client";
                request.Method = "POST";
                stream = webRequest.GetRequestStream() as Stream;
            }

            /// <see cref="Stream.Dispose"/>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Clearing the stream afterwards makes a second Dispose do nothing. With
                    // disposing false, nothing is closed.
                    if (stream != null)
                    {
                        // The body must be closed before asking for the response, or the request
                        // is not complete.
                        stream.Close();
                        // This waits for the server's reply and closes it to free the connection.
                        // If the server returns an error status this throws, and the stream is not
                        // cleared.
                        request.GetResponse().Close();
                        stream = null;
                    }
                }
            }

            /// <see cref="Stream.EndRead"/>
            public override int EndRead(IAsyncResult asyncResult)
            {
                int b;
                b = base.EndRead(asyncResult);
                return b;
            }

            /// <see cref="Stream.EndWrite"/>
            public override void EndWrite(IAsyncResult asyncResult)
            {
                base.EndWrite(asyncResult);
            }

            /// <see cref="Stream.Flush"/>
            public override void Flush()
            {
                stream.Flush();
            }

            /// <see cref="Stream.Read"/>
            public override int Read(byte[] buffer, int offset, int count)
            {
                int d;
                d = stream.Read(buffer, offset, count);
                return d;
            }

            /// <see cref="Stream.ReadByte"/>
            public override int ReadByte()
            {
                int b;
                b = stream.ReadByte();
                return b;
            }

            /// <see cref="Stream.Seek"/>
            public override long Seek(long offset, SeekOrigin origin)
            {
                return stream.Seek(offset, origin);
            }

            /// <see cref="Stream.SetLength"/>
            public override void SetLength(long value)
            {
                stream.SetLength(value);
            }

            /// <see cref="Stream.Write"/>
            public override void Write(byte[] buffer, int offset, int count)
            {
                stream.Write(buffer, offset, count);
            }

            /// <see cref="Stream.WriteByte"/>
            public override void WriteByte(byte value)
            {
                stream.WriteByte(value);
            }

            /// <see cref="Stream.CanRead"/>
            public override bool CanRead
            {
                get
                {
                    bool a;
                    a = stream.CanRead;
                    return a;
                }
            }

            /// <see cref="Stream.CanSeek"/>
            public override bool CanSeek
            {
                get
                {
                    bool a;
                    a = stream.CanSeek;
                    return a;
                }
            }

            /// <see cref="Stream.CanWrite"/>
            public override bool CanWrite
            {
                get
                {
                    bool a;
                    a = stream.CanWrite;
                    return a;
                }
            }

            /// <see cref="Stream.Length"/>
            public override long Length
            {
                get { return stream.Length; }
            }

            /// <see cref="Stream.Position"/>
            public override long Position
            {
                get { return stream.Position; }
                set { stream.Position = value; }
            }
        }
    }
}
