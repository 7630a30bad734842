/*
 * Hashes input taken from one of three sources (a caller-supplied stream, a file whose path is
 * held as text, or bytes kept in memory), then signs that hash with a DSA key or checks a stored
 * signature against it. BeginSession and TryFinishSession both run PrepareHash first, which opens
 * the source, streams it through the selected hash while reporting progress, and closes it; Sign
 * or Verify then load a key into the adapter held in state.Source and call it. The shared state
 * object carries the hash (Target), the expected input length used for percentages (Position) and
 * a flag (IsDone) that switches hash and signature bytes to the encoded form written by
 * RecordWriter6. Setting an input source clears the stored hash, while ApplySignature does the
 * reverse and stores a hash directly after dropping the sources.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace DataAccess {
internal sealed class DsaDataStream : DataChannelBase {
  /// <summary>
  /// Key material used by Sign; GenerateKeys writes into it.
  /// </summary>
  private DsaKeyStore keyStore;
  /// <summary>
  /// Key material used by Verify; the mode option in ReadValue updates it together with keyStore.
  /// </summary>
  private DsaKeyStore peerKeyStore;
  /// <summary>
  /// Holds the signature that Sign produces and Verify checks, exposed through GetDataBytes and
  /// SetDataBytes.
  /// </summary>
  private ByteBuffer6 signature;
  /// <summary>
  /// Index passed to RecordWriter6.GetLabel to pick the hash by name; ResetState sets it back to 2.
  /// </summary>
  private int hashAlgorithm;
  private ConnectionDescriptor localKey;
  private ConnectionDescriptor remoteKey;
  private nsoftware.core.IDsaEvents events;
  protected internal ByteStream channel;
  /// <summary>
  /// Text here is used as a file path by OpenChannel, and a non-empty value takes precedence over
  /// receiveBuffer.
  /// </summary>
  protected internal ByteBuffer6 sendBuffer;
  protected internal ByteWriter receiveBuffer;
  /// <summary>
  /// Running total for progress, zeroed each time OpenChannel starts a pass.
  /// </summary>
  private long bytesProcessed;
  private int keySize;
  private int signatureFormat;
  /// <summary>
  /// CloseChannel closes the stream only when this is set, so a caller's stream stays open unless
  /// closeOnFinish allowed taking it over.
  /// </summary>
  private bool ownsChannel;
  private bool closeOnFinish;
  private CompositeItem.ParseState state;

  static DsaDataStream() {
    QueryNormalizer2.RegisterResourceResolver();
  }

  /// <summary>
  /// The sender is kept only if it implements the events interface; otherwise progress and error
  /// notifications are dropped.
  /// </summary>
  public DsaDataStream(object sender, object emitter) : base(emitter) {
    state = new CompositeItem.ParseState();
    keyStore = new DsaKeyStore();
    peerKeyStore = new DsaKeyStore();
    signature = new ByteBuffer6();
    state.Target = new ByteBuffer6();
    localKey = null;
    remoteKey = null;
    events = null;
    channel = null;
    sendBuffer = new ByteBuffer6();
    receiveBuffer = new ByteWriter();
    ownsChannel = false;
    closeOnFinish = true;
    if (sender is nsoftware.core.IDsaEvents) {
      events = (nsoftware.core.IDsaEvents) sender;
    }
    keySize = 1024;
    signatureFormat = 0;
    // The adapter must exist before ResetState, because ResetState calls GenerateKey on it.
    state.Source = new DsaKeyAdapter(RecordWriter6.LoadAsymmetricKey(ResponseParser.DecodeStringFromTable(4, 851927027, '\u0004')), keySize);
    ResetState();
  }

  public byte[] GetSignatureBytes() {
    return state.Target.GetBytes() as byte[];
  }

  /// <summary>
  /// Clearing all three inputs makes PrepareHash treat these bytes as an already computed hash
  /// instead of reading and hashing a source; the old channel reference is dropped without being
  /// closed.
  /// </summary>
  public void ApplySignature(byte[] value) {
    channel = null;
    receiveBuffer.Flush();
    sendBuffer.Clear();
    state.Target.SetBytes(value);
  }

  public byte[] GetDataBytes() {
    return signature.GetBytes();
  }

  public void SetDataBytes(byte[] value) {
    signature.SetBytes(value);
  }

  public int GetHashSeed() {
    return hashAlgorithm;
  }

  public void SetHashSeed(int value) {
    hashAlgorithm = value;
  }

  public byte[] GetReceiveBytes() {
    return receiveBuffer.ReadBytes() as byte[];
  }

  public void StoreReceivedBytes(byte[] value) {
    state.Target.Clear();
    receiveBuffer.WriteFrame(value);
  }

  public string GetTextValue() {
    return sendBuffer.GetText();
  }

  public void SetTextValue(string value) {
    state.Target.Clear();
    sendBuffer.SetText(value);
  }

  public bool IsComplete() {
    return state.IsDone;
  }

  public void SetComplete(bool value) {
    state.IsDone = value;
  }

  public DsaKeyStore GetKeyStore() {
    return keyStore;
  }

  public void SetKeyStore(DsaKeyStore value) {
    keyStore = value;
  }

  public DsaKeyStore GetPeerKeyStore() {
    return peerKeyStore;
  }

  public void SetPeerKeyStore(DsaKeyStore value) {
    peerKeyStore = value;
  }

  public void SetLocalKey(ConnectionDescriptor value) {
    localKey = value;
  }

  public ConnectionDescriptor GetLocalKey() {
    return localKey;
  }

  public void SetRemoteKey(ConnectionDescriptor value) {
    remoteKey = value;
  }

  public ConnectionDescriptor GetRemoteKey() {
    return remoteKey;
  }

  /// <summary>
  /// Each branch handles one named option: with no separator the current value is returned as text,
  /// otherwise the value is parsed, stored and a fixed reply string is returned; unmatched names
  /// fall through to the base class.
  /// </summary>
  protected internal override string ReadValue(QueryParser parser) {
    string result;
    if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(8, 1116071691, 7))) {
      if (parser.HasNoSeparator()) {
        result = ResponseParser.DecodeStringAlternate(7, 333513045, '\0');
      } else {
        result = ResponseParser.DecodeStringAlternate(5, 333513047, '8');
      }
    } else if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 2, 'P', 279023646))) {
      if (parser.HasNoSeparator()) {
        result = SubExpressionWrapper.ToText<object>(keySize, 'ȸ', 635);
      } else {
        keySize = parser.GetCharCount();
        result = ResponseParser.DecodeStringAlternate(5, 333513047, '8');
      }
    } else if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(14, 1116071736, 0))) {
      if (parser.HasNoSeparator()) {
        result = ResponseParser.DecodeStringFromTable(8, 851926414, '5');
      } else {
        result = ResponseParser.DecodeStringAlternate(5, 333513047, '8');
      }
    } else if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(6, 851902773, '!'))) {
      if (parser.HasNoSeparator()) {
        result = SubExpressionWrapper.ToText<object>(closeOnFinish, 'ǈ', 395);
      } else {
        closeOnFinish = parser.ValidateTokens();
        result = ResponseParser.DecodeStringAlternate(5, 333513047, '8');
      }
    } else if (parser.ContainsValue(ResponseParser.DecodeStringAlternate(8, 333552340, 'R'))) {
      if (parser.HasNoSeparator()) {
        result = SubExpressionWrapper.ToText<object>(keyStore.GetMode(), 'Ί', 969);
      } else {
        // Both key stores receive the same parsed mode so signing and verification stay
        // consistent.
        keyStore.SetMode(parser.GetCharCount());
        peerKeyStore.SetMode(parser.GetCharCount());
        result = ResponseParser.DecodeStringAlternate(5, 333513047, '8');
      }
    } else if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 7, '%', 278982618))) {
      if (parser.HasNoSeparator()) {
        result = base.ReadValue(parser);
      } else {
        // The key adapter is rebuilt only when the parsed flag differs from the base class's
        // cached value, and the new adapter uses the current keySize.
        if (DataChannelBase.CachedValue != parser.ValidateTokens()) {
          base.ReadValue(parser);
          state.Source = new DsaKeyAdapter(RecordWriter6.LoadAsymmetricKey(ResponseParser.DecodeStringFromTable(7, 851927024, '\u0016')), keySize);
        }
        result = ResponseParser.DecodeStringAlternate(5, 333513047, '8');
      }
    } else if (parser.ContainsValue(StringResolver.DecodeString(5L, null, 994107463, 7))) {
      if (parser.HasNoSeparator()) {
        result = SubExpressionWrapper.ToText<object>(signatureFormat, 'Π', 995);
      } else {
        signatureFormat = parser.GetCharCount();
        result = ResponseParser.DecodeStringAlternate(5, 333513047, '8');
      }
    } else {
      result = base.ReadValue(parser);
    }
    return result;
  }

  /// <summary>
  /// Applies keySize to the adapter, generates a new key pair and copies the exported parameters
  /// into keyStore; crypto failures are rethrown as AppException.
  /// </summary>
  public void GenerateKeys() {
    try {
      SetKeySize(keySize);
      state.Source.GenerateKey();
      DSAParameters parameters = state.Source.ExportParametersInternal(true, false);
      keyStore.ImportParameters(parameters);
    } catch (CryptographicException ex) {
      throw new AppException(ex);
    }
  }

  public void Reinitialize() {
    ResetState();
  }

  /// <summary>
  /// The resulting signature ends up in the signature field, readable through GetDataBytes.
  /// </summary>
  public void BeginSession() {
    PrepareHash();
    Sign();
  }

  /// <summary>
  /// Returns false when the signature does not match; a missing key or signature raises
  /// AppException instead.
  /// </summary>
  public bool TryFinishSession() {
    PrepareHash();
    return Verify();
  }

  public void SetChannel(ByteStream value) {
    state.Target.Clear();
    channel = value;
  }

  /// <summary>
  /// Clears every buffer and both key stores, closes only a channel this object owns, and restores
  /// the default hash index and counters, leaving IsDone false.
  /// </summary>
  protected internal void ResetState() {
    state.Source.GenerateKey();
    keyStore.Reset();
    peerKeyStore.Reset();
    state.Target.Clear();
    signature.Clear();
    receiveBuffer.Flush();
    sendBuffer.Clear();
    CloseChannel();
    hashAlgorithm = 2;
    state.Position = 0L;
    bytesProcessed = 0L;
    state.IsDone = false;
  }

  /// <summary>
  /// Throws code 102 when keyStore reports a complete public part and no localKey is set; localKey
  /// is used only when both are present, and in every other case the parameters come from keyStore.
  /// keySize is then refreshed from the imported key.
  /// </summary>
  private void LoadSigningKey() {
    bool hasLocalKey = localKey != null;
    if (keyStore.IsPublicComplete() && !hasLocalKey) {
      throw new AppException(102, ResponseParser.DecodeStringFromTable(6, 851902699, '\u0011'));
    }
    DSAParameters parameters = default(DSAParameters);
    if (hasLocalKey && keyStore.IsPublicComplete()) {
      parameters = ToDsaParameters(localKey);
    } else {
      keyStore.ExportParameters(ref parameters);
    }
    try {
      state.Source.ImportParameters(parameters);
    } catch (CryptographicException ex) {
      throw new AppException(ex);
    }
    keySize = state.Source.GetKeySize();
  }

  /// <summary>
  /// Mirrors LoadSigningKey with peerKeyStore and remoteKey, throwing code 102 under the matching
  /// condition.
  /// </summary>
  private void LoadVerificationKey() {
    bool hasRemoteKey = remoteKey != null;
    if (peerKeyStore.IsPublicComplete() && !hasRemoteKey) {
      throw new AppException(102, MelmeTro.Formatters.toitalic.DecodeString(991509435, 'Å', 3));
    }
    DSAParameters parameters = default(DSAParameters);
    if (hasRemoteKey && peerKeyStore.IsPublicComplete()) {
      parameters = ToDsaParameters(remoteKey);
    } else {
      peerKeyStore.ExportParameters(ref parameters);
    }
    try {
      state.Source.ImportParameters(parameters);
    } catch (CryptographicException ex) {
      throw new AppException(ex);
    }
    keySize = state.Source.GetKeySize();
  }

  /// <summary>
  /// With no path, no memory bytes and no channel, an existing hash in Target is reused, and code
  /// 113 is raised if there is none; otherwise Target is recomputed from the source and, when
  /// IsDone is set, replaced by its encoded form.
  /// </summary>
  private void PrepareHash() {
    bool noInput = sendBuffer.GetLength() <= 0 && receiveBuffer.ReadCount() <= 0 && channel == null;
    if (noInput) {
      if (state.Target.GetLength() <= 0) {
        throw new AppException(113, nsoftware.IPWorks.ECertMgr.DecodeString(3, 0, 675234700));
      }
      return;
    }
    ComputeHash(state.Target);
    if (state.IsDone) {
      ByteBuffer6 encoded = new ByteBuffer6();
      RecordWriter6.WriteEncodedBytes(state.Target.GetBytes(), state.Target.GetLength(), encoded);
      state.Target.SetBytes(encoded.GetBytes(), encoded.GetLength());
    }
  }

  /// <summary>
  /// Sizes the hash to the byte length of the key's Q parameter after skipping leading zero bytes.
  /// For example, a 21-byte Q with one leading zero counts as 20 bytes, so a 32-byte hash is sliced
  /// to 20, while a 20-byte hash against a 32-byte Q raises code 106 with 256 in the message.
  /// </summary>
  private void MatchHashToKeySize(ByteBuffer6 hash, int hashLength) {
    DsaKeyStore publicKey = new DsaKeyStore();
    try {
      DSAParameters parameters = state.Source.ExportParameters(false);
      publicKey.ImportParameters(parameters);
    } catch (CryptographicException ex) {
      throw new AppException(ex);
    }
    byte[] q = publicKey.GetQ();
    int length = q.Length;
    int offset = 0;
    // The length guard stops the scan from running past the end of an all-zero Q.
    while (length > 0 && q[offset] == 0) {
      length--;
      offset++;
    }
    if (length > hashLength) {
      ByteBuffer6 message = new ByteBuffer6();
      message.SetText(MelmeTro.core.MIMEPart.DecodeString(null, 3, '\0', 279023721));
      message.AppendNumber(length * 8);
      message.AppendText(MelmeTro.Formatters.toitalic.DecodeString(991509447, '\u0018', 5));
      throw new AppException(106, message.GetText());
    }
    if (length < hashLength) {
      hash.Slice(0, length);
    }
  }

  private void SetKeySize(int value) {
    state.Source.SetKeySize(value);
  }

  /// <summary>
  /// Any failure while building or padding the parameters is reported as code 121, whatever its
  /// original type.
  /// </summary>
  private DSAParameters ToDsaParameters(ConnectionDescriptor key) {
    try {
      DSAParameters parameters = (DSAParameters) KeyExporter.BuildDsaWrapper(key);
      KeyExporter.PadDsaParameters(ref parameters);
      return parameters;
    } catch (Exception) {
      throw new AppException(121, MelmeTro.core.ConnectionOption.DecodeString(1, 1116071760, 5));
    }
  }

  /// <summary>
  /// A caller's stream is owned only if closeOnFinish is set; without one, a file is opened from
  /// the path text, or a memory stream from receiveBuffer when the path is empty. A missing file
  /// raises code 305.
  /// </summary>
  private void OpenChannel() {
    bytesProcessed = 0L;
    state.Position = 0L;
    ownsChannel = false;
    if (channel != null) {
      ownsChannel = closeOnFinish;
    } else {
      ownsChannel = true;
      if (sendBuffer.GetLength() <= 0) {
        channel = new MemoryWrapper(receiveBuffer.ReadBytes());
      } else {
        try {
          channel = new FileBuffer(sendBuffer.GetText());
        } catch (FileNotFoundException ex) {
          throw new AppException(305, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 6, '¶', 279023680), AppException.GetMessage(ex), 584, 606));
        }
      }
    }

    try {
      // When the length cannot be read, Position is set to -1 so UpdateProgress reports -1 as the
      // percentage.
      state.Position = channel.Available();
    } catch (IOException) {
      state.Position = -1L;
    }
  }

  /// <summary>
  /// Only an owned channel is closed and released; a close failure raises code 304.
  /// </summary>
  private void CloseChannel() {
    try {
      if (ownsChannel && channel != null) {
        channel.CloseStream();
        channel = null;
      }
    } catch (IOException) {
      throw new AppException(304, ResponseParser.DecodeStringAlternate(0, 333562478, '\u0099'));
    }
  }

  /// <summary>
  /// Reads 262144-byte chunks until Read returns zero or less, feeding each into the hash, then
  /// makes one final call with the finish flag that writes the digest into target. The finally
  /// block closes an owned channel even when hashing fails.
  /// </summary>
  private void ComputeHash(ByteBuffer6 target) {
    string hashName = RecordWriter6.GetLabel(hashAlgorithm);
    byte[] buffer = new byte[262144];
    int read = 0;
    OpenChannel();
    try {
      try {
        HashAlgorithm hash = CryptoHelpers.CreateHash(hashName) as HashAlgorithm;
        do {
          read = channel.Read(buffer);
          if (read > 0) {
            RecordWriter6.ComputeHashInto(hash, buffer, read, false, target);
          }
          // Also called with the last non-positive read count, which UpdateProgress ignores.
          UpdateProgress(read);
        } while (read > 0);
        RecordWriter6.ComputeHashInto(hash, DataChannelBase.EmptyBytes, 0, true, target);
      } catch (IOException ex) {
        throw new AppException(104, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 2, '\u000F', 279023684), AppException.GetMessage(ex), 647, 657));
      } catch (CryptographicException ex) {
        throw new AppException(106, AppException.GetMessage(ex));
      }
    } finally {
      CloseChannel();
    }
  }

  /// <summary>
  /// When IsDone is set, the stored hash text is decoded before use and the raw signature is
  /// encoded afterwards; the old signature is cleared before the size check, so a size error leaves
  /// it empty.
  /// </summary>
  private void Sign() {
    string hashName = RecordWriter6.GetLabel(hashAlgorithm);
    ByteBuffer6 hash = new ByteBuffer6();
    LoadSigningKey();
    if (state.IsDone) {
      RecordWriter6.WriteEncodedString(state.Target.GetText(), hash);
    } else {
      hash.SetBytes(state.Target.GetBytes(), state.Target.GetLength());
    }
    signature.Clear();
    MatchHashToKeySize(hash, hash.GetLength());
    try {
      if (state.IsDone) {
        ByteBuffer6 raw = new ByteBuffer6();
        raw.SetBytes(state.Source.CreateSignature(hash.GetBytes(), hashName, signatureFormat));
        RecordWriter6.WriteEncodedBytes(raw.GetBytes(), raw.GetLength(), signature);
      } else {
        signature.SetBytes(state.Source.CreateSignature(hash.GetBytes(), hashName, signatureFormat));
      }
    } catch (CryptographicException ex) {
      throw new AppException(ex);
    }
  }

  /// <summary>
  /// Raises code 124 before any size check when there is no signature to test.
  /// </summary>
  private bool Verify() {
    string hashName = RecordWriter6.GetLabel(hashAlgorithm);
    ByteBuffer6 hash = new ByteBuffer6();
    ByteBuffer6 signed = new ByteBuffer6();
    LoadVerificationKey();
    if (signature.GetLength() <= 0) {
      throw new AppException(124, MelmeTro.Formatters.toitalic.DecodeString(991509475, 'P', 8));
    }
    if (state.IsDone) {
      RecordWriter6.WriteEncodedString(state.Target.GetText(), hash);
      RecordWriter6.WriteEncodedString(signature.GetText(), signed);
    } else {
      hash.SetBytes(state.Target.GetBytes(), state.Target.GetLength());
      signed.SetBytes(signature.GetBytes(), signature.GetLength());
    }
    MatchHashToKeySize(hash, hash.GetLength());
    bool valid;
    try {
      valid = state.Source.VerifySignature(hash.GetBytes(), hashName, signed.GetBytes());
    } catch (CryptographicException ex) {
      throw new AppException(ex);
    }
    return valid;
  }

  /// <summary>
  /// Percent is bytesProcessed times 100 divided by Position, capped at 100, or -1 when Position is
  /// zero or negative. For example, with Position 500000, the first 262144-byte chunk gives 52 and
  /// the second gives 100, because 104 is capped.
  /// </summary>
  public void UpdateProgress(long count) {
    if (count <= 0L) {
      return;
    }
    bytesProcessed += count;
    int percentDone = -1;
    if (state.Position > 0L) {
      percentDone = (int)(bytesProcessed * 100L / state.Position);
      if (percentDone > 100) {
        percentDone = 100;
      }
    }
    FireProgress(bytesProcessed, percentDone);
  }

  /// <summary>
  /// Errors are forwarded only when an events sink was supplied to the constructor.
  /// </summary>
  public override void FireError(int errorCode, string description) {
    if (events != null) {
      events.FireError(errorCode, description);
    }
  }

  public void FireProgress(long bytesTransferred, int percentDone) {
    if (events != null) {
      events.FireProgress(bytesTransferred, percentDone);
    }
  }
  }
}
