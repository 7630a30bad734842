/*
 * Sends a command either over HTTP or over the channel's own connection, with an optional request
 * body taken from an in-memory buffer, an input stream or a local file. SendCommand logs the
 * request and picks Connect or ExecuteRequest based on RemoteDirectory. ExecuteRequest clears
 * per-request state and then either hands off to SendHttpRequest or writes the header bytes
 * followed by the body chunks, with progress notifications around them. For HTTP requests, the
 * certificate callback is attached through a property found by reflection and cached in options.
 * Any failure while sending goes to HandleFailure and is then rethrown wrapped in a
 * ProtocolException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace DataAccess
{
	internal sealed partial class CommandExecutor2 : TransferChannel
	{
		private void ConfigureCertificateValidation(HttpWebRequest request)
		{
			// The reflection lookup runs only on the first call, guarded by IsClosed, and later
			// calls reuse the cached result, which stays null if the property is not found.
			if (!IsClosed)
			{
				IsClosed = true;
				options.ValidationCallbackProperty = typeof(HttpWebRequest).GetProperty(ResponseParser.Encode(7, 333550195, '\u009E'));
			}
			// With the property, the callback is attached to this request alone; without it, no
			// custom validation is installed and only a different name is sent.
			if (options.ValidationCallbackProperty != null)
			{
				options.ValidationCallbackProperty.SetValue(request, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
				SendName(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ReplicateLock), 5, 1094132781));
			}
			else
			{
				SendName(MelmeTro.core.ConnectionOption.DecodeString(15, 1116061220, 6));
			}
		}

		private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// A one-element array lets SendMessage overwrite the decision. It starts true only
			// when the platform reported no policy errors, and whatever it holds after SendMessage
			// returns is the answer.
			bool[] accept = new bool[1];
			accept[0] = sslPolicyErrors == SslPolicyErrors.None;
			lock (CurrentValue)
			{
				SendMessage(certificate.GetRawCertData(), certificate.Subject, certificate.Issuer, ResponseParser.GetString2(7, 851922212, 'I') + sslPolicyErrors.ToString(), accept);
			}
			return accept[0];
		}

		private void FinishRequest(HttpWebRequest request)
		{
			// Runs only while IsOpen4 is set; ExecuteRequest clears that flag on its HTTP path
			// before calling SendHttpRequest.
			if (IsOpen4)
			{
				MelmeTro.core.ComboResultSet.HandleRequest<WebRequest>(request, 319, 381);
				((DeferredResult)this).ThrowPending();
			}
		}

		private void OnRequestCompleted(IAsyncResult result)
		{
			// The RequestState is obtained as the async state and flagged as completed; nothing
			// else is read from the result.
			object state = result.AsyncState as RequestState;
			(state as RequestState).IsCompleted = true;
		}

		protected internal void SendCommand(string query, bool includeBuffer)
		{
			ValidateServer(RemoteDirectory);
			LogWarning(MelmeTro.Formatters.toitalic.DecodeText(991516161, 'ò', 1) + query, MelmeTro.core.ConnectionOption.DecodeString(11, 1116035861, 3));
			LogWarning(ResponseParser.GetString2(5, 851922129, 'è') + RemoteDirectory, MelmeTro.core.ConnectionOption.DecodeString(3, 1116035860, 2));
			// RemoteFileName takes the directory value before the branch, so both paths see it.
			RemoteFileName = RemoteDirectory;
			SetHost(ResponseParser.Encode(2, 333513040, '|'));
			LogInfo(ReturnValueCommand.DecodeTableEntry(1079428785, 6, 6, 13L) + options.UseHttp, MelmeTro.core.ConnectionOption.DecodeString(6, 1116035870, 8));
			LogInfo(MelmeTro.core.ConnectionOption.DecodeString(4, 1116061604, 6) + CanUseFastPath(), MelmeTro.core.ConnectionOption.DecodeString(10, 1116035856, 6));
			if (RemoteDirectory == ResponseParser.GetString2(1, 851953132, '\u0001'))
			{
				Connect(query, includeBuffer);
			}
			else
			{
				ExecuteRequest(query, includeBuffer);
			}
		}

		protected internal void ExecuteRequest(string query, bool includeBuffer)
		{
			// Counters and buffers left from a previous request are reset here, before the
			// statement is built or the target replaced.
			Chunks[1].Size = 0L;
			AccountId = ResponseParser.Encode(3, 333513041, 'Ü');
			SourceText = ResponseParser.Encode(4, 333513046, 'o');
			ResponseCode = ResponseParser.Encode(6, 333513044, 'y');
			BufferList.Clear();
			options.Timer.Reset();
			if (!IsOpen())
			{
				BuildStatement(query);
			}
			// A non-empty options.Url overrides the query passed in.
			if (options.Url.Length > 0)
			{
				query = options.Url;
			}
			// The HTTP path returns early, so everything below applies only to the channel path.
			if (options.UseHttp)
			{
				IsOpen4 = false;
				SendHttpRequest(query, includeBuffer);
				return;
			}
			if (!IsOpen())
			{
				base.GetException();
			}
			bufferData = GetPageBytes(query);
			LogInfo(MelmeTro.core.ConnectionOption.DecodeString(4, 1116061658, 3), MelmeTro.core.ConnectionOption.DecodeString(3, 1116035859, 5));
			// The full header bytes are logged only from the third attempt onward.
			if (attemptCount >= 3)
			{
				LogInfo(ByteConverter.BytesToString(bufferData), TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxMutexLeave), 6, 1094167485));
			}
			Exception failure = null;
			try
			{
				WriteBlocks(bufferData, 1);
				if (IsReadOnly)
				{
					SetFlag2(true);
				}
				long length = 0L;
				// The length is non-zero only when the buffer is requested and the cache is valid.
				// For example, GetCount 100 plus a 20-byte Buffer gives 120, which is stored in
				// Chunks[0].Size.
				if (includeBuffer && IsCacheValid())
				{
					length = base.GetCount() + Buffer.Length;
				}
				// A read-only request with an input stream enters the body section even when the
				// length is zero.
				if (length > 0L || (IsReadOnly && InputStream != null))
				{
					LogWarning(ReturnValueCommand.DecodeTableEntry(1079428820, 2, 5, 4L) + length, MelmeTro.core.ConnectionOption.DecodeString(6, 1116035859, 5));
					Chunks[0].Size = length;
					Offset5 = 0L;
					if (options.ProgressKey.Length == 0)
					{
						OnProgress(0);
					}
					if (Buffer.Length != 0)
					{
						LogWarning(MelmeTro.core.MIMEPart.DecodeText(null, 8, 'd', 278934582), MelmeTro.core.ConnectionOption.DecodeString(6, 1116035861, 3));
						ReadStreamChunks(new MemoryBufferStream(Buffer), ResponseParser.GetString2(7, 851922144, 'é'), true);
					}
					// InputStream takes precedence over LocalPath. When IsConnected3 is set, the
					// stream is cleared after being read.
					if (InputStream != null)
					{
						ReadStreamChunks(InputStream, nsoftware.IPWorks.ECertMgr.DecodeText(3, 8, 675231704), IsConnected3);
						if (IsConnected3)
						{
							InputStream = null;
						}
					}
					else if (LocalPath != null && LocalPath.Length > 0)
					{
						try
						{
							ReadStreamChunks(new FileReadStream(LocalPath), MelmeTro.core.MIMEPart.DecodeText(null, 8, 'Ý', 278933774), true);
						}
						catch (IOException ex)
						{
							// File read errors are rethrown with code 151 and the formatted inner
							// message.
							throw new ProtocolException(ex, 151, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.PropertyIterator), 2, 1094132967) + ProtocolException.FormatException(ex));
						}
					}
					if (IsReadOnly)
					{
						SendText(ResponseParser.Encode(6, 333550224, 'Ý'), 1);
						LogWarning(ResponseParser.Encode(5, 333550235, '·'), MelmeTro.core.ConnectionOption.DecodeString(13, 1116035860, 2));
					}
					if (options.ProgressKey.Length == 0)
					{
						OnCompleted(0);
					}
				}
				LogWarning(MelmeTro.Formatters.toitalic.DecodeText(991516176, 'í', 0), MelmeTro.core.ConnectionOption.DecodeString(14, 1116035860, 2));
			}
			catch (Exception ex)
			{
				// The exception is captured rather than thrown here, so the finally block can
				// report it before it is rethrown.
				failure = ex;
			}
			finally
			{
				// HandleFailure also runs on success, with null, and SetFlag2(false) always undoes
				// the read-only flag set earlier.
				HandleFailure(failure);
				SetFlag2(false);
			}
			if (failure != null)
			{
				throw new ProtocolException(failure);
			}
		}
	}
}
