/*
 * Runs one TFTP transfer at a time through the inherited datagram methods. Action 1 sends a read
 * request and writes the received data blocks to a local file or stream; action 2 sends a write
 * request and sends blocks read from one. RunAction builds each request and acknowledgement in
 * sendBuffer, and SendPacket sends it and waits with resends. OnDataReceived copies a matching
 * reply into receiveBuffer and sets responseReceived, and it shares the block number, reply opcode
 * and negotiated block size with RunAction. activeAction stops a second transfer from starting,
 * and progress and errors go to the owner when it implements ITransferListener.
 */
using System.IO;

namespace App.Messaging
{
  internal sealed class TftpTransfer : ConnectionBridge
  {
    private const string BlockSizeOption = "blksize";
    private const string RolloverOption = "rollover";
    public const int LargeBufferSize = 8000;
    private const int DefaultPort = 69;
    private const int ActionNone = 0;
    private const int ActionGet = 1;
    private const int ActionPut = 2;
    public const int PacketTooLargeCode = 122;
    public const int WrongResponseCode = 123;
    public const int ServerErrorCode = 124;
    public const int InvalidResponseCode = 125;
    public const int MissingFileCode = 126;
    public const int LocalOpenFailedCode = 127;
    public const int LocalWriteFailedCode = 128;
    public const int LocalReadFailedCode = 129;
    public const int BusyCode = 130;
    public const int UnknownOptionCode = 131;
    /// <summary>
    /// MaxBlockSize plus the four-byte header gives BufferSize, 65464 + 4 = 65468, so any accepted
    /// block fits in either buffer.
    /// </summary>
    private const int MaxBlockSize = 65464;
    private const int MinBlockSize = 8;
    public const int MaxTransferLimit = 8127;
    private const int DefaultBlockSize = 512;
    private const int HeaderSize = 4;
    private const int BufferSize = 65468;
    private const byte OpcodeReadRequest = 1;
    private const byte OpcodeWriteRequest = 2;
    private const byte OpcodeData = 3;
    private const byte OpcodeAck = 4;
    private const byte OpcodeError = 5;
    private const byte OpcodeOptionAck = 6;
    private const int ModeOctet = 0;
    private const int ModeNetascii = 1;
    /// <summary>
    /// 0 while idle, otherwise the running action; it is checked and set while holding the lock on
    /// a.
    /// </summary>
    private int activeAction = 0;
    private ByteStream inputStream = null;
    private ByteStream outputStream = null;
    private int sendLength = 0;
    private int receiveLength = 0;
    private int transferPort = 0;
    private ITransferListener listener;
    private int blockSize = 512;
    /// <summary>
    /// When false, streams supplied by the caller stay open after a transfer; files opened here are
    /// closed either way.
    /// </summary>
    private bool closeStreamAfterTransfer = true;
    private byte[] receiveBuffer = new byte[BufferSize];
    private byte[] sendBuffer = new byte[BufferSize];
    private string localFile = "";
    private string remoteFile = "";
    private int retryCount = 3;
    /// <summary>
    /// Set by OnDataReceived when a reply matches the awaited block or is an error or option
    /// acknowledgement. SendPacket clears it before each send and waits for it.
    /// </summary>
    private bool responseReceived = false;
    private int port = DefaultPort;
    private int responseOpcode = 0;
    private int timeout = 5;
    /// <summary>
    /// The block being received or sent, which OnDataReceived also compares against bytes 2 and 3
    /// of each reply.
    /// </summary>
    private int blockNumber = 0;
    private int rolloverNumber = 0;
    private bool sendRollover = false;
    private int transferMode = 0;
    public TftpTransfer(object owner, object context) : base(owner, context)
    {
      if (owner is ITransferListener)
      {
        listener = (ITransferListener) owner;
      }
      Initialize();
    }

    public override void ResetState4()
    {
      Initialize();
    }

    /// <summary>
    /// Restores every setting and clears the transfer state, allocating fresh send and receive
    /// buffers.
    /// </summary>
    private void Initialize()
    {
      activeAction = 0;
      inputStream = null;
      outputStream = null;
      closeStreamAfterTransfer = true;
      receiveBuffer = new byte[BufferSize];
      sendBuffer = new byte[BufferSize];
      sendLength = 0;
      receiveLength = 0;
      transferPort = 0;
      localFile = "";
      remoteFile = "";
      retryCount = 3;
      port = DefaultPort;
      timeout = 5;
      this.responseReceived = false;
      responseOpcode = 0;
      blockNumber = 0;
      rolloverNumber = 0;
      this.sendRollover = false;
      transferMode = 0;
      blockSize = DefaultBlockSize;
      OnLock(60);
    }

    public void GetParseFlags()
    {
      BeginTransfer(1);
    }

    public void GetContentKeyAlias()
    {
      BeginTransfer(2);
    }

    /// <summary>
    /// A caller stream and a local file name exclude each other: a non-null stream clears
    /// localFile, and SetLocalFile with a non-empty name clears both streams.
    /// </summary>
    public void SetOutputStream(ByteStream stream)
    {
      outputStream = stream;
      if (stream != null)
      {
        localFile = "";
      }
    }

    public void SetInputStream(ByteStream stream)
    {
      inputStream = stream;
      if (stream != null)
      {
        localFile = "";
      }
    }

    /// <summary>
    /// Reads or writes the properties named below through a ConfigRequest and hands any other name
    /// to the base class.
    /// </summary>
    protected internal override string GetContentText(ConfigRequest request)
    {
      // For each property, IsRead() selects a read that returns the value; otherwise it is a write.
      // Every write branch falls through and returns an empty string.
      if (request.IsNamed("CloseStreamAfterTransfer"))
      {
        if (!request.IsRead())
        {
          closeStreamAfterTransfer = request.GetBool();
          return "";
        }
        else
        {
          return "" + closeStreamAfterTransfer;
        }
      }
      else if (request.IsNamed("TransferMode"))
      {
        if (request.IsRead())
        {
          return "" + GetTransferMode();
        }
        else
        {
          SetTransferMode(request.GetInt());
        }
      }
      else if (request.IsNamed("BlockSize"))
      {
        if (request.IsRead())
        {
          return "" + GetBlockSize();
        }
        else
        {
          this.SetBlockSize(request.GetInt());
        }
      }
      else if (request.IsNamed("RollOverNumber"))
      {
        if (request.IsRead())
        {
          return "" + GetRolloverNumber();
        }
        else
        {
          SetRolloverNumber(request.GetInt());
        }
      }
      else if (request.IsNamed("SendRolloverOption"))
      {
        if (request.IsRead())
        {
          return "" + GetSendRolloverOption();
        }
        else
        {
          SetSendRolloverOption(request.GetBool());
        }
      }
      else
      {
        return base.GetContentText(request);
      }
      return "";
    }

    public string GetIgnoreExtraChars()
    {
      return localFile;
    }

    public void SetLocalFile(string value)
    {
      localFile = StringUtil2.Normalize(value);
      if (localFile.Length != 0)
      {
        outputStream = null;
        inputStream = null;
      }
    }

    public void SetRemoteFile(string value)
    {
      remoteFile = value != null ? value : "";
    }

    public string GetQosFlags()
    {
      return remoteFile;
    }

    public void SetHost(string value)
    {
      this.SetRemoteHost(value);
    }

    public string GetHost()
    {
      return GetRemoteHostName();
    }

    /// <summary>
    /// Negative counts are stored as 0, which makes SendPacket give up without resending.
    /// </summary>
    public void SetRetryCount(int value)
    {
      retryCount = value > 0 ? value : 0;
    }

    public int GetDecryptedKeyName()
    {
      return retryCount;
    }

    public void SetTimeout(int value)
    {
      timeout = value;
    }

    public int GetTimeout()
    {
      return timeout;
    }

    public void SetPort(int value)
    {
      port = value;
    }

    public int GetPort()
    {
      return port;
    }

    public int GetTransferMode()
    {
      return transferMode;
    }

    public void SetTransferMode(int value)
    {
      transferMode = value;
    }

    /// <summary>
    /// True only when no action is running.
    /// </summary>
    public bool GetSocketType()
    {
      return activeAction == 0;
    }

    public void BeginTransfer(int action)
    {
      this.RunAction(action);
    }

    /// <summary>
    /// Block numbers use two bytes, so past 65535 the count restarts at the rollover number and
    /// block 65536 becomes block 0 or 1.
    /// </summary>
    private void IncrementBlock()
    {
      blockNumber++;
      if (blockNumber > 65535)
      {
        blockNumber = GetRolloverNumber();
      }
    }

    /// <summary>
    /// Action 0 only calls CloseSocketOverride. Any other action is claimed under the lock and
    /// fails with code 130 when one is already running. The finally block closes what was opened
    /// here and returns activeAction to 0 so the next call can start.
    /// </summary>
    private void RunAction(int action)
    {
      if (action == 0)
      {
        CloseSocketOverride();
        return;
      }

      ByteStream output;
      ByteStream input;
      lock (this.a)
      {
        if (activeAction != 0)
        {
          throw new CodedException(130, "Busy performing current action.");
        }
        Ti();
        activeAction = action;
      }
      if (action != 0)
      {
        // The request goes to the configured port; OnDataReceived later switches to the port the
        // server answers from.
        this.SetLocalPort(0);
        SetRemotePort(port);
        this.SetControlActive(true);
      }
      output = null;
      input = null;
      try
      {
        switch (action)
        {
          case 1:

            if (outputStream == null)
            {
              if (localFile.Length == 0)
              {
                throw new CodedException(MissingFileCode, "A valid local file must be provided for put operations.");
              }
              try
              {
                output = new BufferedOutput(new FileOutputStream(localFile));
              }
              catch (IOException ex)
              {
                string message = "Cannot open local file: " + CodedException.GetMessage(ex);
                throw new CodedException(127, message);
              }
            }
            else
            {
              output = outputStream;
            }
            // Cleared so the first reply fixes the server's transfer port.
            transferPort = 0;
            // The read request expects data block 1 as its reply.
            blockNumber = 1;
            this.SendRequest(1);
            // An option acknowledgement is answered with an ack for block 0. SendAck then advances
            // blockNumber to 1, because the acknowledgement was recorded as received, and waits
            // for the first data block.
            if (responseOpcode == 6)
            {
              blockNumber = 0;
              this.SendAck(true);
            }
            if (responseOpcode != 3)
            {
              throw new CodedException(123, "Wrong response from server.");
            }
            lock (this.a)
            {
              NotifyStarted(1);
              NotifyProgress(1, 0, 0, AuthenticatorSettings.EmptyBytes);
            }
            byte[] data;
            int length;
            bool lastBlock = false;
            do
            {
              // Each data packet is the four-byte header followed by up to blockSize bytes.
              length = receiveLength - 4;
              if (output != null)
              {
                try
                {
                  output.Write(receiveBuffer, 4, length);
                  // When the data is written to a stream, listeners get the shared
                  // AuthenticatorSettings.EmptyBytes value instead of a copy. A copy is made only when
                  // there is no output.
                  data = AuthenticatorSettings.EmptyBytes;
                }
                catch (IOException ex)
                {
                  string message = "Cannot write to local file: " + CodedException.GetMessage(ex);
                  throw new CodedException(128, message);
                }
              }
              else
              {
                data = new byte[length];
                ArrayUtil.Copy(receiveBuffer, 4, data, 0, data.Length);
              }
              lock (this.a)
              {
                // Reports the bytes so far: with block size 512, block 3 carrying 200 bytes
                // reports 2 × 512 + 200 = 1224. The percent argument is fixed at 100.
                NotifyProgress(1, (blockNumber - 1) * GetBlockSize() + length, 100, data);
              }
              // A block shorter than blockSize ends the transfer, and its ack is sent without
              // waiting. A full block is acked with a wait, which advances blockNumber and expects
              // the next data block.
              if (length < GetBlockSize())
              {
                this.SendAck(false);
                lastBlock = true;
                break;
              }
              else
              {
                this.SendAck(true);
              }
            }
            while (responseOpcode == 3);
            // Leaving the loop without a short block means a reply other than data arrived.
            if (!lastBlock)
            {
              throw new CodedException(123, "Wrong response from server.");
            }
            lock (this.a)
            {
              this.NotifyComplete(1);
              return;
            }
          case 2:

            long fileSize = 0L;
            if (inputStream == null)
            {
              if (localFile.Length == 0)
              {
                throw new CodedException(MissingFileCode, "A valid local file must be provided for put operations.");
              }
              try
              {
                input = new BufferedInput(new FileInputStream(localFile));
              }
              catch (IOException ex)
              {
                string message = "Cannot open local file: " + CodedException.GetMessage(ex);
                throw new CodedException(127, message);
              }
            }
            else
            {
              input = inputStream;
            }
            try
            {
              // Used only for the percentage; a failure leaves 0, which reports 100 percent.
              fileSize = input.Available();
            }
            catch (System.Exception)
            {
            }
            transferPort = 0;
            // The write request is answered by an ack for block 0, which is what OnDataReceived
            // matches against.
            blockNumber = 0;
            this.SendRequest(2);
            // Accepts an option acknowledgement, or an ack whose block number, read big-endian
            // from bytes 2 and 3, is 0.
            if (responseOpcode != 6)
            {
              if (responseOpcode != 4 || (receiveBuffer[2] * 256 + receiveBuffer[3]) != 0)
              {
                throw new CodedException(125, "Invalid server response.");
              }
            }
            lock (this.a)
            {
              NotifyStarted(0);
              NotifyProgress(0, 0, 0, AuthenticatorSettings.EmptyBytes);
            }
            // Opcode 3 in the first two bytes stays in place for every block; only the block
            // number bytes change.
            sendBuffer[0] = 0;
            sendBuffer[1] = 3;
            int count = GetBlockSize();
            blockNumber = 1;
            // Runs while the previous block was full, so the last block sent is short and is empty
            // when the input ends on a block boundary. For example, 1024 bytes at block size 512
            // go out as blocks 1 and 2 and an empty block 3.
            while (count == GetBlockSize())
            {
              sendBuffer[2] = (byte) (blockNumber / 256);
              sendBuffer[3] = (byte) (blockNumber % 256);
              try
              {
                count = 0;
                // Fills the block across several reads, stopping early only at end of input.
                while (count != GetBlockSize())
                {
                  int read = input.ReadOrMinusOne(sendBuffer, 4 + count, GetBlockSize() - count);
                  if (read == -1)
                  {
                    break;
                  }
                  count += read;
                }
              }
              catch (IOException ex)
              {
                string message = "Cannot read from local file: " + CodedException.GetMessage(ex);
                throw new CodedException(LocalReadFailedCode, message);
              }
              sendLength = 4 + count;
              // Waits until the ack for this block number arrives or retries run out.
              SendPacket(true);
              if (responseOpcode != 4)
              {
                throw new CodedException(125, "Invalid server response.");
              }
              byte[] chunk;
              chunk = new byte[count];
              ArrayUtil.Copy(sendBuffer, 4, chunk, 0, chunk.Length);
              lock (this.a)
              {
                long sent = (blockNumber - 1) * GetBlockSize() + count;
                // Percent is bytes sent times 100 over the size from Available, so 512 of 2048
                // bytes gives 25.
                NotifyProgress(0, (int) sent, fileSize == 0 ? 100 : (int) (100L * sent / fileSize), chunk);
                UpdateConnections(1);
              }
              this.IncrementBlock();
            }
            lock (this.a)
            {
              this.NotifyComplete(0);
              return;
            }
        }

      }
      finally
      {
        CodedException closeError = null;
        // A stream opened here from localFile is always closed, while a caller stream is closed
        // only when closeStreamAfterTransfer is set. An error closing the output is thrown after
        // activeAction is cleared, while one closing the input is dropped.
        if (outputStream == null || closeStreamAfterTransfer)
        {
          if (output != null)
          {
            try
            {
              output.Close();
            }
            catch (IOException ex)
            {
              string message = "Cannot write to local file: " + CodedException.GetMessage(ex);
              closeError = new CodedException(LocalWriteFailedCode, message);
            }
          }
        }
        if (inputStream == null || closeStreamAfterTransfer)
        {
          if (input != null)
          {
            try
            {
              input.Close();
            }
            catch (IOException)
            {
            }
          }
        }
        this.SetControlActive(false);

        lock (this.a)
        {
          activeAction = 0;
          GetLevel();
        }
        if (closeError != null)
        {
          throw closeError;
        }
      }
    }

    public int GetActiveAction()
    {
      return activeAction;
    }

    /// <summary>
    /// Appends a name and then its decimal value, each as Latin-1 bytes followed by a zero byte, at
    /// sendLength.
    /// </summary>
    private void AppendOption(string name, int value)
    {
      byte[] bytes = StringUtil2.GetLatin1Bytes(name);
      ArrayUtil.Copy(bytes, 0, sendBuffer, sendLength, bytes.Length);
      sendLength += bytes.Length;
      sendBuffer[sendLength++] = 0;
      bytes = StringUtil2.GetLatin1Bytes("" + value);
      ArrayUtil.Copy(bytes, 0, sendBuffer, sendLength, bytes.Length);
      sendLength += bytes.Length;
      sendBuffer[sendLength++] = 0;
    }

    /// <summary>
    /// Builds a request from two bytes holding the opcode, the remote file name, a zero byte,
    /// netascii or octet, and a zero byte. It then adds blksize only when the size differs from
    /// 512, and rollover when that option is enabled. An error reply becomes code 124, carrying the
    /// server's code and the message text minus its trailing zero byte.
    /// </summary>
    internal void SendRequest(byte opcode)
    {
      sendLength = 0;
      sendBuffer[sendLength++] = 0;
      sendBuffer[sendLength++] = opcode;
      byte[] bytes = StringUtil2.GetLatin1Bytes(remoteFile);
      ArrayUtil.Copy(bytes, 0, sendBuffer, sendLength, bytes.Length);
      sendLength += bytes.Length;
      sendBuffer[sendLength++] = 0;
      bytes = StringUtil2.GetLatin1Bytes(GetTransferMode() == 1 ? "netascii" : "octet");
      ArrayUtil.Copy(bytes, 0, sendBuffer, sendLength, bytes.Length);
      sendLength += bytes.Length;
      sendBuffer[sendLength++] = 0;
      if (DefaultBlockSize != GetBlockSize())
      {
        AppendOption(BlockSizeOption, GetBlockSize());
      }
      if (this.GetSendRolloverOption())
      {
        AppendOption(RolloverOption, GetRolloverNumber());
      }
      SendPacket(true);
      if (responseOpcode == 5)
      {
        int errorCode = StringUtil2.GetInt(receiveBuffer, 2, 2);
        string message = "Server error. [" + errorCode + "] ";
        message += StringUtil2.ToLatin1String(receiveBuffer, 4, receiveLength - 4 - 1) + ".";
        throw new CodedException(124, message);
      }
    }

    /// <summary>
    /// Builds an ack for the current blockNumber, then advances blockNumber when the reply being
    /// acknowledged was recorded as received, so the next wait matches the following block.
    /// </summary>
    internal void SendAck(bool waitForResponse)
    {
      sendLength = 0;
      sendBuffer[sendLength++] = 0;
      sendBuffer[sendLength++] = 4;
      sendBuffer[sendLength++] = (byte) (blockNumber / 256);
      sendBuffer[sendLength++] = (byte) (blockNumber % 256);
      if (this.responseReceived)
      {
        this.IncrementBlock();
      }
      SendPacket(waitForResponse);
      if (!waitForResponse)
      {
        return;
      }
      if (responseOpcode == 5)
      {
        int errorCode = StringUtil2.GetInt(receiveBuffer, 2, 2);
        string message = "Server error. [" + errorCode + "] ";
        message += StringUtil2.ToLatin1String(receiveBuffer, 4, receiveLength - 4) + ".";
        throw new CodedException(124, message);
      }
    }

    /// <summary>
    /// Sends sendBuffer and, when waiting, loops until OnDataReceived sets responseReceived. Each
    /// time timeout seconds pass without a reply, the packet is sent again and one retry is spent.
    /// With 3 retries and 5 seconds the loop stops after three resends, about 15 seconds, and
    /// throws code 201; receiving is turned off again on every exit.
    /// </summary>
    internal void SendPacket(bool waitForResponse)
    {
      try
      {
        int retries = retryCount;
        this.responseReceived = false;
        SendDatagram(sendBuffer, 0, sendLength);
        SetReceiveEnabled(true);
        if (this.responseReceived)
        {
          UpdateConnections(1);
        }
        if (!waitForResponse)
        {
          return;
        }

        long deadline = ArrayUtil.y() + timeout * 1000;
        while (!this.responseReceived && retries > 0)
        {
          GetLevel();
          lock (this.a)
          {
            UpdateConnections(timeout * 1000 + 1);
          }
          if (ArrayUtil.y() >= deadline)
          {
            SendDatagram(sendBuffer, 0, sendLength);
            deadline = ArrayUtil.y() + timeout * 1000;
            retries--;
          }
        }

        if (!this.responseReceived)
        {
          throw new CodedException(201, "Timeout.");
        }

      }
      finally
      {
        SetReceiveEnabled(false);
      }
    }

    /// <summary>
    /// Drops datagrams from any other host. The first reply after a request fixes transferPort and
    /// redirects the connection there, and later packets from another port are ignored.
    /// </summary>
    public override void OnDataReceived(byte[] data, string host, int remotePort)
    {
      if (!host.Equals(GetRemoteHostName()))
      {
        return;
      }
      // A packet larger than the header plus the current block size is reported as code 122 and
      // dropped.
      if (data.Length > 4 + GetBlockSize())
      {
        RaiseError(122, "Packet too large.");
        return;
      }
      if (transferPort != remotePort)
      {
        if (transferPort != 0)
        {
          return;
        }
        transferPort = remotePort;
        try
        {
          SetRemotePort(transferPort);
        }
        catch (CodedException)
        {
        }
      }
      receiveLength = data.Length;
      ArrayUtil.Copy(data, 0, receiveBuffer, 0, receiveLength);
      responseOpcode = StringUtil2.GetInt(receiveBuffer, 0, 2);
      // Error replies and option acknowledgements always count. Data and ack replies count only
      // when bytes 2 and 3 equal blockNumber, so stale or duplicated blocks leave the waiter
      // waiting.
      this.responseReceived = responseOpcode == 5 || blockNumber == StringUtil2.GetInt(receiveBuffer, 2, 2) || responseOpcode == 6;
      // With a non-default block size, an option acknowledgement must carry blksize at bytes 2 to
      // 8, a zero byte, then up to five digits from byte 10. A reply naming 1024 sets the block
      // size to 1024. A bad name, no digits or a size outside 8 to 65464 raises code 131 and
      // returns before the pulse below.
      if (DefaultBlockSize != GetBlockSize() && responseOpcode == 6)
      {
        if (!StringUtil2.EqualsIgnoreCase(StringUtil2.ToLatin1String(receiveBuffer, 2, 7), BlockSizeOption))
        {
          RaiseError(131, "Unknown blocksize ack package.");
          return;
        }
        byte[] digits = new byte[5];
        int digitCount = 0;
        for (int index = 0; index < digits.Length; index++)
        {
          if (receiveBuffer[10 + index] == 0)
          {
            break;
          }
          digitCount++;
          digits[index] = receiveBuffer[10 + index];
        }
        try
        {
          int size = System.Int32.Parse(StringUtil2.ToLatin1String(digits, 0, digitCount));
          this.SetBlockSize(size);
        }
        catch (System.Exception)
        {
          RaiseError(131, "Unknown blocksize number.");
          return;
        }
      }
      // Stops further receiving and calls Platform.PulseAll on a, the object SendPacket and
      // RunAction lock.
      if (this.responseReceived)
      {
        SetReceiveEnabled(false);
        Platform.PulseAll(this.a);
      }
    }

    public void NotifyStarted(int direction)
    {
      if (listener != null)
      {
        listener.fU(direction);
      }
    }

    public void NotifyProgress(int direction, int bytesTransferred, int percentDone, byte[] data)
    {
      if (listener != null)
      {
        listener.DC(direction, bytesTransferred, percentDone, data);
      }
    }

    public void NotifyComplete(int direction)
    {
      if (listener != null)
      {
        listener.qz(direction);
      }
    }

    public override void RaiseError(int code, string description)
    {
      if (listener != null)
      {
        listener.aJ(code, description);
      }
    }

    public int GetBlockSize()
    {
      return blockSize;
    }

    /// <summary>
    /// Accepts 8 to 65464 inclusive and throws otherwise, keeping the old size.
    /// </summary>
    public void SetBlockSize(int size)
    {
      if (size > MaxBlockSize || size < MinBlockSize)
      {
        throw new CodedException("Block size must be between " + MinBlockSize + " and " + MaxBlockSize + " .");
      }
      blockSize = size;
    }

    public int GetRolloverNumber()
    {
      return rolloverNumber;
    }

    /// <summary>
    /// Only 0 and 1 are accepted; IncrementBlock restarts at this value after block 65535.
    /// </summary>
    public void SetRolloverNumber(int value)
    {
      if (value != 0 && value != 1)
      {
        throw new CodedException("RollOverNumber must be 1 or 0 ");
      }
      rolloverNumber = value;
    }

    public bool GetSendRolloverOption()
    {
      return this.sendRollover;
    }

    public void SetSendRolloverOption(bool value)
    {
      this.sendRollover = value;
    }
  }
}
