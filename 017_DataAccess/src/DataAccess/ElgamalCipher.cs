/*
 * Reads a payload from a caller-supplied stream, a named file or an in-memory byte buffer,
 * transforms it with the key object held in the shared parser state, and writes the result to a
 * stream, a named file or an in-memory buffer whose bytes can then be read through GetAuxBuffer.
 * EncryptPayload needs an even-length input, which it splits into two equal halves for JoinBlocks.
 * DecryptPayload splits its input with SplitBlocks and pads or trims each of the two pieces to the
 * key size in bytes. Both operations open the streams first, load a key from the public or private
 * BufferHolder into the key object, and close the streams they own in a finally block. ReadValue
 * reads and changes named settings, and ProcessBlocks fills the public key holder from the key
 * object.
 */
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using nsoftware.core;

namespace DataAccess
{
  internal sealed class ElgamalCipher : DataChannelBase
  {
    /// <summary>
    /// Input bytes, used only when no input stream has been set and the input file name is empty.
    /// </summary>
    private ByteBuffer6 inputData;
    /// <summary>
    /// Output file name; when it is empty, output goes to an in-memory buffer.
    /// </summary>
    private ByteBuffer6 outputFileName;
    private ByteStream inputStream;
    private ByteStream outputStream;
    private IElgamalEvents events;
    /// <summary>
    /// Requested key size, applied by ProcessBlocks; loading a key overwrites it with the size the
    /// key object reports.
    /// </summary>
    private int keySize;
    /// <summary>
    /// Whether a caller-supplied input stream is closed after an operation; streams opened here are
    /// closed regardless.
    /// </summary>
    private bool closeInputStream;
    /// <summary>
    /// Shared state: Header is the key object, Input and Output hold the public and private keys,
    /// and HasAttributes and IsEmpty record whether CloseStreams must close the input and output
    /// streams.
    /// </summary>
    private nsoftware.IPWorks.DefaultEXMLpEvents.ParserState state;

    static ElgamalCipher()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }

    /// <summary>
    /// The buffers and key object must exist before ResetState runs, because it clears all of them;
    /// keySize is set last so the default of 1024 applies after the reset.
    /// </summary>
    public ElgamalCipher(object eventSink, object owner) : base(owner)
    {
      state.Input = new BufferHolder();
      state.Output = new BufferHolder();
      inputData = new ByteBuffer6();
      state.CurrentKey = new ByteBuffer6();
      state.NextKey = new ByteBuffer6();
      outputFileName = new ByteBuffer6();
      inputStream = null;
      outputStream = null;
      events = null;
      state.HasAttributes = false;
      state.IsEmpty = false;
      closeInputStream = true;
      state.IsDone = true;
      if (eventSink is IElgamalEvents)
        events = (IElgamalEvents)eventSink;
      state.Header = (DiffieHellmanManaged)RecordWriter6.LoadAsymmetricKey(ResponseParser.DecodeStringFromTable(3, 851926926, '£'));
      this.ResetState();
      keySize = 1024;
    }

    public byte[] GetDataBuffer()
    {
      return inputData.GetBytes();
    }

    public void SetDataBuffer(byte[] value)
    {
      inputData.SetBytes(value);
    }

    /// <summary>
    /// Holds the output of the last operation only when that output went to memory; CloseStreams
    /// copies it here.
    /// </summary>
    public byte[] GetAuxBuffer()
    {
      return state.CurrentKey.GetBytes();
    }

    /// <summary>
    /// Input file name; OpenStreams opens it only when no input stream was set through SetHandler.
    /// </summary>
    public string GetLabel()
    {
      return state.NextKey.GetText();
    }

    public void SetLabel(string value)
    {
      state.NextKey.SetText(value);
    }

    public string GetName()
    {
      return outputFileName.GetText();
    }

    /// <summary>
    /// Despite its name, this sets the output file name.
    /// </summary>
    public void GetValueLength(string value)
    {
      outputFileName.SetText(value);
    }

    /// <summary>
    /// When true, OpenStreams skips the check that raises error 111 for a named output file.
    /// </summary>
    public bool GetEnabled()
    {
      bool isEnd = this.state.IsEnd;
      return isEnd;
    }

    public void SetStatusBit(bool value)
    {
      this.state.IsEnd = value;
    }

    /// <summary>
    /// When true, EncryptPayload passes the input through WriteEncodedString first, and
    /// DecryptPayload passes each output block through WriteEncodedBytes.
    /// </summary>
    public bool GetActive()
    {
      bool isNested = this.state.IsNested;
      return isNested;
    }

    public void SetActive(bool value)
    {
      this.state.IsNested = value;
    }

    /// <summary>
    /// Public key holder, read by PreparePublicKey and filled by ProcessBlocks.
    /// </summary>
    public BufferHolder GetPublicKey()
    {
      return state.Input;
    }

    public void SetPublicKey(BufferHolder value)
    {
      state.Input = value;
    }

    /// <summary>
    /// Private key holder, read by PreparePrivateKey before decryption.
    /// </summary>
    public BufferHolder GetPrivateKey()
    {
      return state.Output;
    }

    public void SetPrivateKey(BufferHolder value)
    {
      state.Output = value;
    }

    /// <summary>
    /// Each branch matches one setting name; if the parser has no separator the current value is
    /// returned as text, otherwise the new value is stored and a shared result string is returned.
    /// Names that match no branch go to the base class.
    /// </summary>
    protected internal override string ReadValue(QueryParser parser)
    {
      if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(4, 851902775, 'p')))
      {
        if (parser.HasNoSeparator())
          return SubExpressionWrapper.ToText<object>(closeInputStream, 'χ', 900) as string;
        closeInputStream = parser.ValidateTokens();
        return ResponseParser.DecodeStringAlternate(1, 333513043, '\u0010');
      }
      if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 2, 'Ò', 279023646)))
      {
        if (parser.HasNoSeparator())
          return SubExpressionWrapper.ToText<object>(keySize, 'Ώ', 972) as string;
        keySize = parser.GetCharCount();
        return ResponseParser.DecodeStringAlternate(1, 333513043, '\u0010');
      }
      if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 0, '¢', 279023673)))
      {
        if (parser.HasNoSeparator())
          return SubExpressionWrapper.ToText<object>(state.IsDone, 'F', 5) as string;
        state.IsDone = parser.ValidateTokens();
        return ResponseParser.DecodeStringAlternate(1, 333513043, '\u0010');
      }
      // These two settings can only be read; assigning them changes nothing.
      if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(1, 1116071684, 8)))
      {
        if (parser.HasNoSeparator())
          return ResponseParser.DecodeStringAlternate(4, 333513046, '²');
        return ResponseParser.DecodeStringAlternate(1, 333513043, '\u0010');
      }
      if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(12, 1116071737, 1)))
      {
        if (parser.HasNoSeparator())
          return TDS.Core.TDS_Token.DecodeCachedString(typeof(IExtendedDispatcher), 7, 1094128875);
        return ResponseParser.DecodeStringAlternate(1, 333513043, '\u0010');
      }
      if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 1, 'X', 278982620)))
      {
        if (parser.HasNoSeparator())
          return base.ReadValue(parser);
        // An assigned value equal to CachedValue is handled only by the base class; a different
        // value is passed to the base and then the key object is reloaded, which discards any key
        // it held.
        if (CachedValue == parser.ValidateTokens())
          return base.ReadValue(parser);
        base.ReadValue(parser);
        state.Header = (DiffieHellmanManaged)RecordWriter6.LoadAsymmetricKey(ResponseParser.DecodeStringFromTable(0, 851926925, '\u0003'));
        return ResponseParser.DecodeStringAlternate(1, 333513043, '\u0010');
      }
      return base.ReadValue(parser);
    }

    /// <summary>
    /// The order matters: the size is set first, then the key object is cleared, and the key
    /// material it returns is stored in the public key holder. Cryptographic errors are rethrown as
    /// AppException.
    /// </summary>
    public void ProcessBlocks()
    {
      try
      {
        this.SetKeySize(keySize);
        state.Header.Clear();
        KeyMaterial parameters = state.Header.GetKeyMaterial(true, false);
        state.Input.ApplyState(parameters);
      }
      catch (CryptographicException ex)
      {
        throw new AppException(ex);
      }
    }

    public void EncryptPayload()
    {
      ByteBuffer6 input = new ByteBuffer6();
      ByteBuffer6 output = new ByteBuffer6();
      int half = 0;
      this.OpenStreams();
      try
      {
        try
        {
          ReadInput(input);
          if (state.IsNested)
          {
            RecordWriter6.WriteEncodedString(input.GetText(), output);
            input.SetBytes(output.GetBytes(), output.GetLength());
          }
          output.Clear();
          // The input must split into two equal halves; for example, 10 bytes give two 5-byte
          // blocks, while 11 bytes raise error 112.
          if (input.GetLength() % 2 == 1)
            throw new AppException(112, DaemonDataSourceFactory.ResolveName('Ó', 3, 1485154045, typeof(EvdeFen.Functions.DEGREES)));
          half = input.GetLength() / 2;
          byte[][] blocks = new byte[2][];
          blocks[0] = new byte[half];
          blocks[1] = new byte[half];
          TimeHelper.CopyBlock(input.GetBytes(), 0, blocks[0], 0, half);
          TimeHelper.CopyBlock(input.GetBytes(), half, blocks[1], 0, half);
          // The public key is loaded only after the input has been read; with an empty public key
          // holder, PreparePublicKey raises error 102.
          this.PreparePublicKey();
          output.Append(state.Header.JoinBlocks(blocks));
          outputStream.Write(output.GetBytes());
        }
        catch (IOException ex)
        {
          // Read and write failures become error 104, with the I/O message appended.
          throw new AppException(104, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 8, 'a', 279023694), AppException.GetMessage(ex), 644, 658));
        }
        catch (CryptographicException ex)
        {
          throw new AppException(ex);
        }
      }
      finally
      {
        this.CloseStreams();
      }
    }

    public void DecryptPayload()
    {
      ByteBuffer6 buffer = new ByteBuffer6();
      int blockSize = 0;
      int padding = 0;
      this.OpenStreams();
      try
      {
        try
        {
          this.PreparePrivateKey();
          ReadInput(buffer);
          byte[][] blocks = state.Header.SplitBlocks(buffer.GetBytes());
          // Key size in bits converted to bytes; for example, 1024 gives 128-byte blocks.
          blockSize = this.GetKeySize() / 8;
          for (int index = 0; index < 2; index++)
          {
            buffer.Clear();
            // A 126-byte block gets 2 zero bytes before it, making 128; a 130-byte block gives
            // padding -2, so Remove(2) drops two bytes. Only the first two entries of the split
            // result are written.
            padding = blockSize - blocks[index].Length;
            if (padding > 0)
              buffer.AppendRepeated(padding, '\0');
            buffer.Append(blocks[index], blocks[index].Length);
            if (padding < 0)
              buffer.Remove(-padding);
            if (state.IsNested)
            {
              ByteBuffer6 encoded = new ByteBuffer6();
              encoded.SetBytes(buffer.GetBytes(), buffer.GetLength());
              buffer.Clear();
              RecordWriter6.WriteEncodedBytes(encoded.GetBytes(), encoded.GetLength(), buffer);
            }
            outputStream.Write(buffer.GetBytes());
          }
        }
        catch (IOException ex)
        {
          throw new AppException(104, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 2, 'r', 279023684), AppException.GetMessage(ex), 876, 890));
        }
        catch (CryptographicException ex)
        {
          throw new AppException(ex);
        }
      }
      finally
      {
        this.CloseStreams();
      }
    }

    /// <summary>
    /// Clears the keys, buffers, file names and the IsEnd and IsNested flags, but keeps keySize,
    /// closeInputStream, IsDone and any stream still set.
    /// </summary>
    public void Reset()
    {
      this.ResetState();
    }

    /// <summary>
    /// A stream set here takes precedence over the input file name and the input buffer.
    /// </summary>
    public void SetHandler(ByteStream stream)
    {
      inputStream = stream;
    }

    protected internal void ResetState()
    {
      state.Header.Clear();
      state.Input.GetQuoteString();
      state.Output.GetQuoteString();
      inputData.Clear();
      state.CurrentKey.Clear();
      state.NextKey.Clear();
      outputFileName.Clear();
      state.IsEnd = false;
      state.IsNested = false;
    }

    /// <summary>
    /// Copies the holder into a KeyMaterial, loads it into the key object, and then reads back the
    /// key size so that later block sizes match the loaded key.
    /// </summary>
    private void PreparePublicKey()
    {
      if (!state.Input.HasAnyData())
        throw new AppException(102, ResponseParser.DecodeStringFromTable(7, 851902698, 'Ã'));
      KeyMaterial key = new KeyMaterial();
      state.Input.SaveState(key);
      try
      {
        state.Header.WriteKeyBlock(key);
      }
      catch (CryptographicException ex)
      {
        throw new AppException(ex);
      }
      keySize = this.GetKeySize();
    }

    /// <summary>
    /// Same steps as PreparePublicKey, applied to the private key holder.
    /// </summary>
    private void PreparePrivateKey()
    {
      if (!state.Output.HasAnyData())
        throw new AppException(102, DaemonDataSourceFactory.ResolveName('\u001C', 3, 1485154003, typeof(BufferedSocketBase)));
      KeyMaterial key = new KeyMaterial();
      state.Output.SaveState(key);
      try
      {
        state.Header.WriteKeyBlock(key);
      }
      catch (CryptographicException ex)
      {
        throw new AppException(ex);
      }
      keySize = this.GetKeySize();
    }

    /// <summary>
    /// Input source, in order of precedence: a set stream, then the input file name, then the input
    /// buffer. Output target: a set stream, then the output file name, then memory. Streams created
    /// here are always marked for closing; for set streams, closeInputStream and IsDone decide.
    /// </summary>
    private void OpenStreams()
    {
      if (outputStream == null && outputFileName.GetLength() > 0 && !state.IsEnd && RecordWriter6.IsNumeric(outputFileName.GetText()))
        throw new AppException(111, StringResolver.DecodeString(3L, null, 994110501, 5));
      state.IsEmpty = false;
      state.HasAttributes = false;
      if (inputStream == null)
      {
        state.HasAttributes = true;
        if (state.NextKey.GetLength() <= 0)
        {
          inputStream = new MemoryWrapper(inputData.GetBytes());
        }
        else
        {
          try
          {
            inputStream = new FileBuffer(state.NextKey.GetText());
          }
          catch (FileNotFoundException ex)
          {
            throw new AppException(305, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 8, '\u0096', 279023694), AppException.GetMessage(ex), 857, 847));
          }
        }
      }
      else
      {
        state.HasAttributes = closeInputStream;
      }
      if (outputStream == null)
      {
        state.IsEmpty = true;
        if (outputFileName.GetLength() <= 0)
        {
          outputStream = new MemoryBuffer();
        }
        else
        {
          try
          {
            outputStream = new FileInputStream(outputFileName.GetText());
          }
          catch (FileNotFoundException ex)
          {
            throw new AppException(306, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 0, 'Ð', 279023686), AppException.GetMessage(ex), 994, 1012));
          }
        }
      }
      else
      {
        state.IsEmpty = state.IsDone;
      }
    }

    /// <summary>
    /// Memory output is copied into CurrentKey before the stream is closed. Closed streams are set
    /// to null so the next operation opens new ones, while a set stream that was not closed is
    /// reused. An I/O error while closing becomes error 304.
    /// </summary>
    private void CloseStreams()
    {
      try
      {
        if (state.HasAttributes && inputStream != null)
        {
          inputStream.CloseStream();
          inputStream = null;
        }
        if (state.IsEmpty && outputStream != null)
        {
          if (outputStream is MemoryBuffer)
            state.CurrentKey.SetBytes(((MemoryBuffer)outputStream).ToArray());
          outputStream.CloseStream();
          outputStream = null;
        }
      }
      catch (IOException)
      {
        throw new AppException(304, ResponseParser.DecodeStringAlternate(2, 333562476, '\u008E'));
      }
    }

    /// <summary>
    /// Reads 262144-byte chunks until Read returns zero or less, so the whole input is held in
    /// memory.
    /// </summary>
    private void ReadInput(ByteBuffer6 target)
    {
      byte[] chunk = new byte[262144];
      int count = inputStream.Read(chunk);
      while (count > 0)
      {
        target.Append(chunk, count);
        count = inputStream.Read(chunk);
      }
    }

    /// <summary>
    /// Returns the key object's size in bits, wrapping cryptographic errors in AppException.
    /// </summary>
    private int GetKeySize()
    {
      try
      {
        return CryptoHelpers.GetAsymmetricSize(state.Header);
      }
      catch (CryptographicException ex)
      {
        throw new AppException(ex);
      }
    }

    private void SetKeySize(int size)
    {
      try
      {
        CryptoHelpers.ApplyAsymmetricSize(state.Header, size);
      }
      catch (CryptographicException ex)
      {
        throw new AppException(ex);
      }
    }

    /// <summary>
    /// Errors are forwarded only when the constructor's event sink implements IElgamalEvents;
    /// otherwise they are dropped.
    /// </summary>
    public override void FireError(int code, string description)
    {
      if (events != null)
        events.FireError(code, description);
    }

    /// <summary>
    /// Returns whether the handle is signalled within timeout milliseconds.
    /// </summary>
    internal static bool WaitForHandle<T0>(T0 handle, int timeout, int key, char salt) where T0 : WaitHandle
    {
      return handle.WaitOne(timeout);
    }
  }
}
