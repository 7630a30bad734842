/*
 * Takes in received chunks and routes each one by connection state. At position 2, the leading
 * bytes are gathered into a token, and later chunks go to the stream given to BeginRead; every
 * chunk is also forwarded onward. At other positions, the reader's node level picks a handler, or
 * the code waits for the state to change. Failures are stored in PendingException instead of being
 * thrown, and the other methods reset, report or restart the session after errors.
 */
using System;
using DataAccess;
using System.Net.Sockets;

namespace DataAccess
{
    internal partial class BufferedDataStream : ConnectionBuffer, ICertificateHolder, IMessageSender
    {
        #region Methods

        /// <summary>
        /// Sets the stream the data after the token goes to (015's ChannelHost.SetOutputStream).
        /// </summary>
        public void BeginRead(MelmeTro.core.j2cs.CoreStream stream)
        {
            coreStream = stream;
        }

        internal void WriteChunk(byte[] buffer, bool last)
        {
            // Once an exception is held, all later chunks are dropped.
            if (PendingException != null)
                return;

            if (this.state.Position == 2)
            {
                // Until the token is complete, chunks build up in TokenReader; after that they go
                // straight to coreStream.
                if (LastToken != null)
                {
                    try
                    {
                        if (coreStream != null)
                            coreStream.Write(buffer);
                    }
                    catch (Exception ex)
                    {
                        // A stream write failure is only recorded, so the chunk is still forwarded
                        // below.
                        CaptureException(ex);
                    }
                }
                else
                {
                    TokenReader.LoadContent(buffer);
                    // The token stays pending unless this is the last chunk or the reader has
                    // reached Port. For example, with Port 16 and position 10 it waits, and at 16
                    // it completes. If Port is zero or less, the token completes only on the last
                    // chunk.
                    bool pending = !last && (this.Port <= 0 || TokenReader.GetPosition() < this.Port);
                    if (!pending)
                    {
                        LastToken = (UserName != null)
                            ? ByteConverter.DecodeWithName(TokenReader.ToArray(), UserName)
                            : TokenReader.ToText();
                        // The buffer is cleared so that later token bytes do not append to this
                        // one.
                        TokenReader.ResetBuffer();
                        this.ApplyDirtyState(false);
                    }
                }

                // Both token branches forward the chunk, in blocks when ChunkSize is positive and
                // whole otherwise.
                if (ChunkSize > 0)
                    WriteBlock(buffer, last);
                else
                    this.SendBuffer(buffer, last);
                return;
            }

            try
            {
                if (reader != null && reader.GetNodeLevel() != 0 && reader.IsEnabled())
                {
                    // OnPayload receives every chunk except those at level 1; levels not listed,
                    // such as 7, are otherwise ignored.
                    if (reader.GetNodeLevel() != 1)
                        OnPayload(buffer);

                    switch (reader.GetNodeLevel())
                    {
                        case 1:
                            AppendBytes(buffer, last);
                            break;
                        case 2:
                            ValidateResponse(buffer, last);
                            break;
                        case 3:
                            this.ProcessPacket(buffer, last);
                            break;
                        case 4:
                        case 5:
                            SendLogin(buffer, last);
                            break;
                        case 6:
                        case 8:
                            ParseSegment(buffer, last);
                            break;
                    }
                }
                else
                {
                    object tag = transport.GetTag();
                    // The loop waits while the transport tag stays unchanged and position is not
                    // 3. If position becomes 2, the chunk is handled again through the token path;
                    // otherwise it is dropped.
                    while (tag == transport.GetTag() && this.state.Position != 3)
                    {
                        NetworkHelper.Wait(CurrentValue, 100);
                        if (this.state.Position == 2)
                        {
                            this.WriteChunk(buffer, last);
                            break;
                        }
                    }
                }
            }
            catch (ProtocolException ex)
            {
                CaptureException(ex);

                if (this.state.Length == 1)
                {
                    this.state.Position = 0;
                }

                // A failure here is swallowed so the exception captured first stays the reported
                // one.
                try
                {
                    this.transport.SetPair(false, false);
                }
                catch (ProtocolException)
                {
                }
            }
        }

        /// <summary>
        /// Subclasses can observe payload chunks; the default does nothing.
        /// </summary>
        protected virtual void OnPayload(byte[] request)
        {
            // empty
        }

        internal void ResetAfterError(ProtocolException exception)
        {
            if (exception != null)
                CaptureException(exception);

            base.CloseFile();

            this.State = 0;
            if (this.state.Position == 1)
            {
                // At position 1, the held exception is passed on, or a new one with code 32000 if
                // none is held; at position 0 nothing is reported.
                this.ProcessResult((PendingException == null ? new ProtocolException(32000, StringResolver.DecodeString(10L, null, 994161067, 8)) : PendingException));
            }
            else if (this.state.Position != 0)
            {
                this.CloseSession(PendingException);
            }

            if (reader != null)
            {
                // The reader flag is cleared in every case, after the session handling above.
                reader.SetNodeFlag(false);
            }
        }

        internal void ForwardError(ProtocolException packet)
        {
            // Errors are reported only at position 2 and are otherwise discarded.
            if (this.state.Position == 2)
                ((DeferredResult)this).ReportError(packet);
        }

        internal void PrepareNext()
        {
            bool restart = (this.state.Position == 2);
            // When Retries is 1, State alone decides. For example, position 2 with State 0 does
            // not restart.
            if (this.Retries == 1)
                restart = (this.State == 3);

            if (restart)
                this.StartSession2();
        }


        internal void ResetReady()
        {
            this.ready = false;
        }
        #endregion
    }
}
