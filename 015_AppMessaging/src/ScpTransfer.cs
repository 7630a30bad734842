/*
 * Copies one file to or from a remote host with the rcp protocol over the base socket session: a
 * download runs "rcp -f" and an upload runs "rcp -t". PerformAction drives a whole transfer in
 * order. ProcessBytes receives incoming download data and writes it to the local file, with
 * remainingBytes telling control lines from file data. Only one action runs at a time:
 * currentAction guards this under syncLock. PerformAction's finally block resets it, closes the
 * file and channel, and rethrows any error recorded through SetPendingError.
 */
using System;
namespace App.Messaging {
internal sealed class ScpTransfer : SocketSession
{
    /// <summary>
    /// Error codes used in thrown CodedExceptions; local file write failures use 304, which has no
    /// constant here.
    /// </summary>
    public const int BusyErrorCode = 305;
    public const int MissingLocalFileCode = 306;
    public const int MissingRemoteFileCode = 307;
    public const int ReceiveErrorCode = 309;
    public const int ProtocolErrorCode = 311;
    public const int SendErrorCode = 310;
    public const int ConnectionErrorCode = 344;
    public const int ReadErrorCode = 345;

    private const int ActionNone = 0;
    private const int ActionDownload = 1;
    private const int ActionUpload = 2;

    private const int ProtocolRead = 0;
    private const int ProtocolWrite = 1;

    /// <summary>
    /// -1 while control lines are still being read; otherwise the number of file bytes still
    /// expected in a download.
    /// </summary>
    private int remainingBytes;
    private FileOutputStream outputFile;
    private int protocol;
    private int currentAction;

    private ScpTransferHandler handler;
    /// <summary>
    /// Permission string sent verbatim in the upload's C line.
    /// </summary>
    private String fileMode = "0600";
    private String remotePath = "";
    /// <summary>
    /// Collects stderr output for use in a protocol error message.
    /// </summary>
    private ByteBuffer4 stderrBuffer = new ByteBuffer4();

    public ScpTransfer(Object events, Object settings) : base(settings)
    {
        if (events is ScpTransferHandler)
        {
            this.handler = (ScpTransferHandler) events;
        }
        this.ResetFields();
    }

    public override void Reinitialize()
    {
        this.ResetFields();
    }

    private void ResetFields()
    {
        this.fileMode = "0600";
        this.remainingBytes = 0;
        this.remotePath = "";
        this.stderrBuffer = new ByteBuffer4();
        this.outputFile = null;
        this.protocol = 0;
        this.currentAction = 0;
    }

    /// <summary>
    /// Starts a download (action 1); IsOaepEnabled below starts an upload (action 2).
    /// </summary>
    public void GetTimeout2()
    {
        this.StartAction(1);
    }

    public void IsOaepEnabled()
    {
        this.StartAction(2);
    }

    public int GetEncryptionAlgorithmName()
    {
        return this.currentAction;
    }

    public String GetPort()
    {
        return this.fileMode;
    }

    public void SetFileMode(String value)
    {
        this.fileMode = value != null ? value : "";
    }

    public String GetParseFlags()
    {
        return this.remotePath;
    }

    public void SetRemotePath(String value)
    {
        // null becomes "", so a transfer fails with code 307 until a path is set.
        this.remotePath = value != null ? value : "";
    }

    public String GetPagerId()
    {
        return base.GetTimeout2();
    }

    public void SetTargetFile(String value)
    {
        this.ExtractHeader(value);
    }

    public String GetResponse()
    {
        return this.GetPassword();
    }

    public void SendCommand2(String value)
    {
        this.SetPassword(value);
    }

    public int GetLevel()
    {
        return this.protocol;
    }

    public void SetProtocol(int value)
    {
        // An invalid value throws 202 before protocol is stored, leaving the previous protocol and
        // open mode in place.
        switch (value)
        {
            case ProtocolRead:
            {
                this.SetOpenMode(512);
                break;
            }
            case ProtocolWrite:
            {
                this.SetOpenMode(514);
                break;
            }
            default:
            {
                throw new CodedException(202, "Invalid protocol.");
            }
        }
        this.protocol = value;
    }

    public bool GetDestinationStream()
    {
        return this.currentAction == 0;
    }

    public void StartAction(int action)
    {
        this.PerformAction(action);
    }

    private void PerformAction(int action)
    {
        // Action 0 cancels: it closes the socket and skips the busy check.
        if (action == 0)
        {
            this.CloseSocketOverride();
            return;
        }
        lock (this.syncLock)
        {
            // Thrown before the try block, so the finally below does not run and the transfer in
            // progress is left untouched.
            if (this.currentAction != 0)
            {
                throw new CodedException(305, "Busy performing current action.");
            }
            this.BeginReceive();
            this.currentAction = action;
        }
        try
        {
            // From here on, errors are recorded with SetPendingError and rethrown from the finally
            // block after cleanup.
            if (this.GetTargetFilePath().Length == 0)
            {
                throw new CodedException(306, "A valid local file is required for this operation.");
            }
            if (this.remotePath.Length == 0)
            {
                throw new CodedException(307, "A valid remote file is required for this operation.");
            }
            this.stderrBuffer.Reset();
            this.SetTerminator(NewlineBytes);
            // Keeps ProcessBytes passing data to the base until the file size is known.
            this.remainingBytes = -1;
            switch (action)
            {
                case 1:
                {
                    this.RunCommand("rcp -f " + this.remotePath, false);
                    this.SendAndWait(NullSeparatorBytes);
                    // A "D" directory line is acknowledged and the next line read.
                    if (this.received.StartsWith("D"))
                    {
                        this.SendAndWait(NullSeparatorBytes);
                    }
                    if (!this.received.StartsWith("C"))
                    {
                        String message = "RCP protocol error. " + (this.received.StartsWith(NullSeparator) ? this.received : this.stderrBuffer.GetEncodedString());
                        throw new CodedException(ScpTransfer.ProtocolErrorCode, message);
                    }
                    // The C line has the form "C<mode> <size> <name>". For "C0644 1024 notes.txt",
                    // start is 6 and end is 10, giving 1024 remaining bytes. Any parse failure
                    // becomes protocol error 311.
                    int start = this.received.IndexOf(' ') + 1;
                    int end = this.received.IndexOf(' ', start);
                    try
                    {
                        this.remainingBytes = Int32.Parse(StringUtil2.Substring(this.received, start, end));
                    }
                    catch (System.Exception )
                    {
                        throw new CodedException(ScpTransfer.ProtocolErrorCode, "RCP protocol error. Invalid server response");
                    }
                    try
                    {
                        this.outputFile = new FileOutputStream(this.GetTargetFilePath());
                    }
                    catch (System.IO.IOException )
                    {
                        // A file that cannot be opened only records an error: the data is still
                        // read and acknowledged, ProcessBytes skips the writes, and the error is
                        // thrown at the end.
                        this.SetPendingError(new CodedException(304, "Cannot write to file \"" + this.GetTargetFilePath() + "\"."));
                    }
                    // An empty terminator switches from line reading to raw bytes before the
                    // separator acknowledges the C line; the file data that follows reaches
                    // ProcessBytes.
                    this.SetTerminator(EmptyBytes);
                    this.SendRawBytes(NullSeparatorBytes);
                    this.SetUsePlatformClient(true);
                    this.WaitForData();
                    break;
                }
                case 2:
                {
                    this.RunCommand("rcp -t " + this.remotePath, false);
                    FileHandle file = new FileHandle(this.targetFilePath);
                    if (file == null)
                    {
                        throw new CodedException(305, "Could not open file \"" + this.targetFilePath + "\".");
                    }
                    this.SetTerminator(NullSeparatorBytes);
                    // Announces the file with a "C<mode> <size> <name>" line. An empty reply up to
                    // the separator means acceptance; any other text is protocol error 311.
                    this.SendAndWait(StringUtil2.GetLatin1Bytes("C" + this.fileMode + " " + file.Length + " " + this.remotePath + "\n"));
                    if (this.received.Length > 0)
                    {
                        throw new CodedException(ScpTransfer.ProtocolErrorCode, "RCP protocol error. " + this.received + ".");
                    }
                    this.ReadFileData(this.targetFilePath, ActionUpload, 1, false);
                    this.EndTransfer(false);
                    break;
                }
            }
            return;
        }
        catch (CodedException error)
        {
            this.SetPendingError(error);
            return;
        }
        finally
        {
            // Leftover text in lastResponse is reported as protocol error 311.
            if (this.lastResponse.Length > 0)
            {
                this.SetPendingError(new CodedException(ScpTransfer.ProtocolErrorCode, "RCP protocol error. " + this.lastResponse + "."));
            }
            lock (this.syncLock)
            {
                if (this.outputFile != null)
                {
                    try
                    {
                        this.outputFile.Flush();
                    }
                    catch (System.IO.IOException )
                    {
                        this.SetPendingError(new CodedException(304, "Cannot write to local file."));
                    }
                    try
                    {
                        this.outputFile.Close();
                    }
                    catch (System.IO.IOException )
                    {
                    }
                    this.outputFile = null;
                }
                // The pending error is read before the channel is closed and the action completed.
                // currentAction is cleared so a new action can start even after a failure.
                CodedException pending = this.pendingError;
                this.CloseChannel(false, false);
                this.currentAction = 0;
                this.CompleteAction();
                if (pending != null)
                {
                    throw pending;
                }
            }
        }
    }

    public override void OnBound(int code, String text)
    {
        if (this.handler != null)
        {
            this.handler.OnBound(code, text);
        }
    }

    public override void OnDeliverSm(String source, int status, String message, String extra)
    {
        if (this.handler != null)
        {
            this.handler.OnDeliverSm(source, status, message);
        }
    }

    public override void OnDisconnected(int code, String text)
    {
        if (this.handler != null)
        {
            this.handler.OnDisconnected(code, text);
        }
    }

    public override void ProcessBytes(byte[] data, bool last)
    {
        if (this.remainingBytes == -1)
        {
            base.ProcessBytes(data, last);
            return;
        }
        // Only the bytes still owed go to the file: with 3 remaining and a 5-byte chunk, 3 are
        // written and the other 2 ignored.
        int count = Math.Min(data.Length, this.remainingBytes);
        try
        {
            if (this.outputFile != null)
            {
                byte[] chunk = data;
                if (count < data.Length)
                {
                    chunk = new byte[count];
                    Array.Copy(data, chunk, count);
                }
                this.outputFile.Write(chunk);
            }
        }
        catch (System.IO.IOException )
        {
            // A write failure records error 304 and closes the channel, and remainingBytes is not
            // reduced.
            this.SetPendingError(new CodedException(304, "Cannot write to file."));
            try
            {
                this.CloseChannel(false, false);
            }
            catch (CodedException)
            {
            }
            return;
        }
        this.remainingBytes -= count;
        // Once the whole file has arrived, it is acknowledged with the separator and the transfer
        // ended; errors in either step are ignored here.
        if (this.remainingBytes <= 0)
        {
            try
            {
                this.SendRawBytes(NullSeparatorBytes);
            }
            catch (CodedException)
            {
            }
            try
            {
                this.EndTransfer(false);
            }
            catch (CodedException)
            {
            }
        }
    }

    /// <summary>
    /// Stderr bytes are only collected; PerformAction reads them when building a protocol error
    /// message.
    /// </summary>
    public override void OnStdErrData(byte[] data, bool last)
    {
        this.stderrBuffer.Append(data);
    }
}
}
