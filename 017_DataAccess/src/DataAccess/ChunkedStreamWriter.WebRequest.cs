/*
 * Sends an HTTP-style request over the socket and hooks server certificate checks into the
 * component's events. ConfigureRequest attaches ValidateServerCertificate to an HttpWebRequest
 * through a property found by reflection, and that callback lets an event handler overrule the
 * default accept decision. SendRequest logs the request, then compares reader.Caption with a
 * decoded string to choose between WriteRequestBody and ReceiveContent. WriteRequestBody resets
 * per-request state, writes the request bytes and then streams a body from the in-memory buffer,
 * the Next stream or a file. Any error is handed to HandleFailure in a finally block and then
 * rethrown wrapped in an AppException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace DataAccess
{
	internal partial class ChunkedStreamWriter : SocketTransfer
	{
		private void ConfigureRequest(HttpWebRequest request)
		{
			// Visible marks that the reflection lookup has already run, so GetProperty is called
			// only once and its result, which may be null when no matching public property exists,
			// stays cached in ValueProperty.
			if (!this.reader.Visible)
			{
				this.reader.Visible = true;
				this.reader.ValueProperty = typeof(HttpWebRequest).GetProperty(ResponseParser.DecodeStringAlternate(5, 333550193, '4'));
			}
			if (this.reader.ValueProperty != null)
			{
				(this.reader.ValueProperty).SetValue(request, new RemoteCertificateValidationCallback(this.ValidateServerCertificate), null);
				this.FireSSLStatus(MelmeTro.core.ConnectionOption.DecodeString(10, 1116061217, 3));
			}
			else
			{
				// When no property was found, no callback is attached and only a different status
				// event fires.
				this.FireSSLStatus(TDS.Core.TDS_Token.DecodeCachedString(typeof(MessageFormatter), 2, 1094132778));
			}
		}

		private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			// The decision is passed in a one-element array so an SSLServerAuthentication handler
			// can overwrite accept[0]. It starts true only when SslPolicyErrors is None, and
			// whatever the handler leaves there is returned.
			bool[] accept = new bool[]
			{
				errors == SslPolicyErrors.None
			};
			// Locking Payload means concurrent validation callbacks fire the event one at a time.
			lock (this.Payload)
			{
				this.FireSSLServerAuthentication(certificate.GetRawCertData(), certificate.Subject, certificate.Issuer, ResponseParser.DecodeStringFromTable(1, 851922210, '\\') + errors.ToString(), accept);
			}
			return accept[0];
		}

		private void FinishRequest(HttpWebRequest request)
		{
			// Nothing happens unless KeepAlive is set. In that case the request is aborted and any
			// pending error is raised.
			if (this.KeepAlive)
			{
				MelmeTro.core.ComboResultSet.AbortRequest<WebRequest>(request, 639, 573);
				((DataChannelBase)this).ThrowPendingError();
			}
		}

		private void MarkAsyncComplete(IAsyncResult result)
		{
			((ValueConverter2)result.AsyncState).Enabled = true;
		}

        protected internal void SendRequest(string url, bool flag)
        {
            this.ႭႰႭ(this.reader.Caption);
            this.ႭႣႰ(MelmeTro.Formatters.toitalic.Ⴃ(991516168, ',', 8) + url, MelmeTro.core.ConnectionOption.DecodeString(6, 1116035858, 4));
            this.ႭႣႰ(ResponseParser.DecodeStringFromTable(4, 851922128, 'æ') + this.reader.Caption, MelmeTro.core.ConnectionOption.DecodeString(13, 1116035870, 8));
            // AuthToken takes the same Caption value that chooses the branch below.
            this.AuthToken = this.reader.Caption;
            if (!this.IsStateComplete())
            {
                base.SetCommandText(ResponseParser.DecodeStringAlternate(3, 333513041, '#'));
            }
            this.ႭႣႠ(ReturnValueCommand.DecodeTableEntry(1079428786, 4, 5, 13L) + this.UseSsl2, MelmeTro.core.ConnectionOption.DecodeString(3, 1116035856, 6));
            this.ႭႣႠ(MelmeTro.core.ConnectionOption.DecodeString(2, 1116061605, 7) + ((DataChannelBase)this).IsActive(), MelmeTro.core.ConnectionOption.DecodeString(9, 1116035863, 1));
            if (this.reader.Caption != ResponseParser.DecodeStringFromTable(6, 851953131, '\u0014'))
            {
                this.WriteRequestBody(url, flag);
            }
            else
            {
                this.ReceiveContent(url, flag);
            }
        }

        protected internal void WriteRequestBody(string url, bool flag)
        {
            // These lines reset per-request state so values from an earlier request cannot leak
            // into this one.
            this.Slots[1].Ⴓ = 0L;
            this.reader.Footer = ResponseParser.DecodeStringAlternate(1, 333513043, '|');
            this.Domain = ResponseParser.DecodeStringAlternate(1, 333513043, '«');
            this.ProxyHost = ResponseParser.DecodeStringAlternate(6, 333513044, 'l');
            this.Connection.Clear();
            this.Buffer6.Reset();
            if (!this.IsStateComplete())
            {
                this.EmitStatement(url);
            }
            if (this.Signature.Length > 0)
            {
                // A non-empty Signature replaces the caller's url for everything that follows.
                url = this.Signature;
            }
            if (this.UseSsl2)
            {
                // On this path KeepAlive is cleared and Download does the work, so none of the
                // body-writing code below runs.
                this.KeepAlive = false;
                this.Download(url, flag);
                return;
            }
            if (!this.IsStateComplete())
            {
                base.PumpWorker();
            }
            this.Data = this.ToByteArray(url);
            this.ႭႣႠ(MelmeTro.core.ConnectionOption.DecodeString(11, 1116061663, 6), MelmeTro.core.ConnectionOption.DecodeString(12, 1116035870, 8));
            // The full request bytes are logged only when Port4 is at least 3.
            if (this.Port4 >= 3)
            {
                this.ႭႣႠ(StringDecoder.DecodeDefault(this.Data), TDS.Core.TDS_Token.DecodeCachedString(typeof(ExpressionNode), 2, 1094167481));
            }
            Exception failure = null;
            try
            {
                try
                {
                    this.WriteAll(this.Data, 1);
                    if (this.IsOpen3)
                    {
                        this.SetBufferingEnabled(true);
                    }
                    long length = 0L;
                    // length stays 0 unless flag is set and HasExecutor returns true. For example,
                    // GetActive returning 100 with a 20-byte buffer gives 120.
                    if (flag && this.HasExecutor())
                    {
                        length = base.GetActive() + this.buffer.Length;
                    }
                    if (length > 0L || this.IsOpen3)
                    {
                        this.ႭႣႰ(ReturnValueCommand.DecodeTableEntry(1079428816, 15, 1, 1L) + length, MelmeTro.core.ConnectionOption.DecodeString(10, 1116035857, 7));
                        this.Slots[0].Ⴓ = length;
                        this.Position = 0L;
                        // The progress start event here and the end event further down fire under
                        // the same condition, so they come as a pair.
                        if (this.Command.Length == 0 || this.isDisabled)
                        {
                            this.OnProgress(0);
                        }
                        if (this.buffer.Length != 0)
                        {
                            this.ႭႣႰ(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '3', 278934587), MelmeTro.core.ConnectionOption.DecodeString(0, 1116035861, 3));
                            this.CopyStream(new MemoryWrapper(this.buffer), ResponseParser.DecodeStringFromTable(2, 851922149, '¬'), true);
                        }
                        // The Next stream takes precedence over FilePath. It is copied only when
                        // isConnected is true, but it is always cleared so it is not sent again.
                        if (base.Next != null)
                        {
                            if (this.isConnected)
                            {
                                this.CopyStream(base.Next, nsoftware.IPWorks.ECertMgr.Ⴍ(8, 6, 675231702), this.isConnected);
                            }
                            base.Next = null;
                        }
                        else if (this.FilePath != null && this.FilePath.Length > 0)
                        {
                            try
                            {
                                this.CopyStream(new BufferedStreamWrapper(new FileBuffer(this.FilePath)), MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'Þ', 278933763), true);
                            }
                            catch (IOException ex)
                            {
                                // The wrapped IOException, with code 151, is caught by the outer
                                // catch and wrapped again before it reaches the caller.
                                throw new AppException(ex, 151, TDS.Core.TDS_Token.DecodeCachedString(typeof(IntParameterFormula), 0, 1094132965) + AppException.GetMessage(ex));
                            }
                        }
                        if (this.IsOpen3)
                        {
                            base.SendEncodedText(ResponseParser.DecodeStringAlternate(4, 333550226, '\t'), 1);
                            this.ႭႣႰ(ResponseParser.DecodeStringAlternate(2, 333550236, 'w'), MelmeTro.core.ConnectionOption.DecodeString(12, 1116035860, 2));
                        }
                        if (this.Command.Length == 0 || this.isDisabled)
                        {
                            this.OnEnd(0);
                        }
                    }
                    else if (this.isDisabled)
                    {
                        // With nothing to send, a disabled instance still gets a matching pair of
                        // progress events.
                        this.OnProgress(0);
                        this.OnEnd(0);
                    }
                    this.ႭႣႰ(MelmeTro.Formatters.toitalic.Ⴃ(991516182, 'W', 6), MelmeTro.core.ConnectionOption.DecodeString(11, 1116035856, 6));
                }
                catch (Exception ex)
                {
                    // The exception is stored rather than thrown, so the finally block can pass it
                    // to HandleFailure (null on success) and turn buffering off before it is
                    // rethrown.
                    failure = ex;
                }
            }
            finally
            {
                this.HandleFailure(failure);
                this.SetBufferingEnabled(false);
            }
            if (failure != null)
            {
                throw new AppException(failure);
            }
        }
    }
}
