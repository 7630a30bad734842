/*
 * Stream contract with reads, plain and flagged block writes, a readiness check, and a start with
 * or without a flag. It has setters for name, path, mode, type, tag, size, handler, open, read and
 * SSL events, and an IBlockCodec can be attached. State and handle are returned as object, so
 * callers must cast them.
 */
namespace DataAccess {
  internal interface IStreamCodec {
     bool IsCodecReady();
     int ReadStream(byte[] buffer, int offset, int count);
     void WriteStream(byte[] buffer, int offset, int count);
     void WriteStreamBlock(byte[] buffer, int offset, int count, int flags);
     object GetStreamState();
     object GetStreamHandle();
     void AttachStreamCodec(IBlockCodec codec);
     void SetStreamName(string name);
     void SetStreamPath(string path);
     void SetStreamMode(bool mode);
     void SetStreamType(ConnectionDescriptor descriptor);
     void SetStreamTag(object tag);
     void SetStreamSize(int size);
     void SetStreamHandler(NodeWalker handler);
     void SetStreamOpen(bool open);
     void SetStreamRead(bool read);
     void SetStreamEvents(nsoftware.core.ISSLEvents events);
     void StartStream();
     void StartStreamFlag(bool flag);
  }
}
