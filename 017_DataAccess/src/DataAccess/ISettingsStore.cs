/*
 * Wide settings contract, mostly get and set pairs for connection fields such as tag, label, port,
 * host and timeout. It also covers sizes and counts such as max bytes, buffer, chunk, window,
 * depth, retries and iterations, and many boolean switches. Beyond these it has byte-level writes,
 * state access, a ChannelBase2 handler and attach, detach and replace for a ProtocolException
 * sink. Getter and setter names do not always match: SetLabel2 pairs with GetLabel, and the
 * enabled state has both GetEnabled and IsActive.
 */
namespace DataAccess {
  internal interface ISettingsStore {
     object GetTag();
     void SetTag(object tag);
     string GetLabel();
     void SetLabel2(string label);
     int GetPort();
     void SetPort(int port);
     string GetHostName();
     void SetHostName(string hostName);
     int GetTimeoutSeconds();
     void SetTimeoutSeconds(int seconds);
     bool GetEnabled();
     bool IsActive();
     void SetEnabled(bool enabled);
     bool GetVerbose();
     void SetVerbose(bool verbose);
     /// <summary>
     /// Max bytes is a long, while the other sizes in this contract are ints.
     /// </summary>
     long GetMaxBytes();
     void SetMaxBytes(long maxBytes);
     bool GetCompressed();
     void SetCompressed(bool compressed);
     bool GetSecure();
     void SetSecure(bool secure);
     bool GetStrict();
     void SetStrict(bool strict);
     int GetRetryCount();
     void SetRetryCount(int count);
     bool IsRecording();
     void SetRecording(bool recording);
     int GetBufferSize();
     void SetBufferSize(int size);
     bool IsCached();
     void SetCached(bool cached);
     bool GetPriority();
     void SetPriority(bool priority);
     int GetLevel();
     void SetLevel(int level);
     bool IsQuiet();
     void SetQuiet(bool quiet);
     bool IsBlocking();
     void SetBlocking(bool blocking);
     bool IsAsync();
     void SetAsync(bool async);
     int GetWindow();
     void SetWindow(int window);
     int GetDepth();
     void SetDepth(int depth);
     int GetOffsetValue();
     void SetOffsetValue(int offset);
     int GetChunkSize();
     void SetChunkSize(int size);
     byte[] GetKeyBytes();
     void SetKeyBytes(byte[] key);
     int GetIterations();
     void SetIterations(int iterations);
     bool IsPadded();
     void SetPadded(bool padded);
     bool IsChained();
     void SetChained(bool chained);
     bool IsSigned();
     void SetSigned(bool signed);
     bool IsVerified();
     void SetVerified(bool verified);
     bool IsTrusted();
     void SetTrusted(bool trusted);
     /// <summary>
     /// Reload is an action here, and SetReload separately sets a flag of the same name.
     /// </summary>
     void Reload();
     void SetReload(bool reload);
     /// <summary>
     /// Sets two booleans in one call, and no getter returns them.
     /// </summary>
     void SetPair(bool first, bool second);
     void SetData(byte[] data);
     void WriteData(byte[] buffer, int offset, int count);
     void WriteBlock(byte[] buffer, int offset, int count, int flags);
     /// <summary>
     /// GetState returns an int while SetState takes a byte array, so the pair is not a round trip.
     /// </summary>
     int GetState();
     void SetState(byte[] state);
     void Validate();
     void SetHandler(ChannelBase2 handler);
     ChannelBase2 GetHandler();
     void Release();
     /// <summary>
     /// AttachSink, DetachSink and ReplaceSink all use ProtocolException as the sink type.
     /// </summary>
     void AttachSink(ProtocolException sink);
     void DetachSink(ProtocolException sink);
     void SetBytesFlag(byte[] data, bool flag);
     void ReplaceSink(ProtocolException sink);
     void Clear();
     void SetIndexedBytes(int index, byte[] data);
  }
}
