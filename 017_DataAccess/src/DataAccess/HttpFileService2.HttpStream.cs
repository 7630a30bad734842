#if(WEB)
using System;
using System.IO;
namespace DataAccess{
    /// <summary>
	/// This class provides a way to call a MIRORELFile service.
	/// </summary>
    sealed partial class HttpFileService2 : MelmeTro.MIRORELFileService
    {
        private sealed class HttpStream : Stream
        {
            HttpRequestHandler H_;
            Stream R_;
            public HttpStream(ResourceLocator b)
            {
                this.H_ = new HttpRequestHandler(b);
                this.R_ = H_.GetRequestStream();
            }
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (R_ != null)
                    {
                        R_.Dispose();
                        H_.FetchResponse();
                        R_ = null;
                    }
                }
            }
            public override void Flush() { this.R_.Flush(); }
            public override long Seek(long offset, System.IO.SeekOrigin origin) { return this.R_.Seek(offset, origin); }
            public override void SetLength(long value) { this.R_.SetLength(value); }
            public override long Position
            {
                get { return this.R_.Position; }
                set { this.R_.Position = value; }
            }
            public override long Length { get { return this.R_.Length; } }
            public override bool CanRead { get { return this.R_.CanRead; } }
            public override bool CanWrite { get { return this.R_.CanWrite; } }
            public override bool CanSeek { get { return this.R_.CanSeek; } }
            public override int Read(byte[] buffer, int offset, int count) { return this.R_.Read(buffer, offset, count); }
            public override void Write(byte[] buffer, int offset, int count) { this.R_.Write(buffer, offset, count); }
            public override void WriteByte(byte value) { this.R_.WriteByte(value); }
            public override int ReadByte() { return this.R_.ReadByte(); }
            public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state) { return this.R_.BeginWrite(buffer, offset, count, callback, state); }
            public override void EndWrite(IAsyncResult result) { this.R_.EndWrite(result); }
            public override int EndRead(IAsyncResult result) { return this.R_.EndRead(result); }
        }
    }
}
#endif //WEB
