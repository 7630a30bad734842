using System;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	public partial class EHttpRequest
	{

		private void ProcessTransfer(int p_nResult)
		{
			if (context.OfflineWriter != null)
			{
				context.OfflineWriter.HandleEndTransfer(context.SecureHttpClient, context.ProxyServer, p_nResult);
			}
			else if (Utilities.IsNullOrEmpty(context.Settings.GetLogfile()) == false)
			{
				if (p_nResult == 0)
				{
					if (context.Settings.GetVerbosity() >= 3 && firstBuffer.Count > 0)
					{
						if (context.UseCache)
						{
							WriteResponseBuffers(p_nResult, Utilities.GetString(firstBuffer.Data, 0, firstBuffer.Count));
						}
						firstBuffer.Flush(context.Settings.GetVerbosity(), context.Settings.GetLogfile());
					}
				}
				else if (p_nResult == 1)
				{
					if (context.Settings.GetVerbosity() >= 3)
					{
						if (secondBuffer.Count == 0)
						{
							ByteBuffer buf = new ByteBuffer();
							buf.Append("Sent ").Append(context.Username).Append(" request");
							buf.Append(context.SecureHttpClient.GetStatusLine()).Append(" headers: ").Append(context.SecureHttpClient.GetTransferredHeaders());
							AsyncLogger.Instance(context.Settings.GetLogfile()).Log(context.Settings.GetVerbosity(), buf.ToString());
						}
						else if (secondBuffer.Count > 0)
						{
							if (headersSent)
							{
								WriteResponseBuffers(p_nResult, Utilities.GetString(secondBuffer.Data, 0, secondBuffer.Count));
							}
							secondBuffer.Flush(context.Settings.GetVerbosity(), context.Settings.GetLogfile());
						}
					}
					if (Utilities.IsNullOrEmpty(context.Password) == false)
					{
						AsyncLogger.Instance(context.Settings.GetLogfile()).Log(2, "%s %s %s %s", new string[] { context.Password, context.Username, context.SecureHttpClient.GetStatusLine(), context.SecureHttpClient.Config("cookie: ") });
					}
					else
					{
						AsyncLogger.Instance(context.Settings.GetLogfile()).Log(2, "%s %s %s", new string[] { context.Username, context.SecureHttpClient.GetStatusLine(), context.SecureHttpClient.Config("cookie: ") });
					}
				}
			}
			if (context.IsRetryable)
			{
				context.RequestMethod = errorHandler.GetErrorMessages();
			}
		}

		private void WriteResponseBuffers(int p_nType, string p_sData)
		{
			string masked = BuildMaskedRequest(p_nType, p_sData, true);
			if (p_nType == 0)
			{
				firstBuffer.Count = 0;
				firstBuffer.Data = new byte[firstBuffer.Data.Length];
				try
				{
					WriteAll(firstBuffer, Utilities.GetBytes(masked));
				}
				catch (MIRORELException e)
				{
					WriteAll(firstBuffer, BuildErrorBytes(e));
				}
			}
			else
			{
				secondBuffer.Count = 0;
				secondBuffer.Data = new byte[secondBuffer.Data.Length];
				try
				{
					WriteAll(secondBuffer, Utilities.GetBytes(masked));
				}
				catch (MIRORELException e)
				{
					WriteAll(secondBuffer, BuildErrorBytes(e));
				}
			}
		}

		private void HandleDataTransfer(int p_nType, byte[] p_rData, int p_nOffset, int p_nLen)
		{
			if (p_nLen == 0)
			{
				return;
			}
			if (context.OfflineWriter != null)
			{
				context.OfflineWriter.HandleTransfer(p_nType, p_rData, p_nOffset, p_nLen);
			}
			if (Utilities.IsNullOrEmpty(context.Settings.GetLogfile()) == false && context.Settings.GetVerbosity() >= 3)
			{
				if (p_nType == 0 && (!context.KeepAlive.HasValue || context.KeepAlive.Value == false))
				{
					if (context.UseCache)
					{
						byte[] masked = null;
						try
						{
							masked = Utilities.GetBytes(BuildMaskedRequest(p_nType, Utilities.GetString(p_rData, p_nOffset, p_nLen), true));
						}
						catch (MIRORELException e)
						{
							WriteAll(firstBuffer, BuildErrorBytes(e));
						}
						if (masked != null)
						{
							WriteChunk(firstBuffer, masked, 0, masked.Length);
						}
					}
					else
					{
						WriteChunk(firstBuffer, p_rData, p_nOffset, p_nLen);
					}
				}
				else if (p_nType == 1 && (!useSsl.HasValue || useSsl.Value == false))
				{
					if (headersSent)
					{
						byte[] masked = null;
						try
						{
							masked = Utilities.GetBytes(BuildMaskedRequest(p_nType, Utilities.GetString(p_rData, p_nOffset, p_nLen), true));
						}
						catch (MIRORELException e)
						{
							WriteAll(secondBuffer, BuildErrorBytes(e));
						}
						if (masked != null)
						{
							WriteChunk(secondBuffer, masked, 0, masked.Length);
						}
					}
					else
					{
						WriteChunk(secondBuffer, p_rData, p_nOffset, p_nLen);
					}
				}
			}
			if (p_nType == 1 && context.IsRetryable && context.RetryError == null)
			{
				context.RetryError = errorHandler.CheckErrors(p_rData, p_nOffset, p_nLen);
			}
		}

		private void LogRequestDetails(string message, bool[] flags)
		{
			if (Utilities.IsNullOrEmpty(context.Settings.GetLogfile()) == false && context.Settings.GetVerbosity() >= 2)
			{
				AsyncLogger.Instance(context.Settings.GetLogfile()).Log(2, "<Request: %s-%s> -  %s", new string[] { context.Password, context.Username, message });
			}
			if (firstBuffer != null)
			{
				firstBuffer.Count = 0;
			}
		}

		private byte[] BuildErrorBytes(MIRORELException e)
		{
			string s;
			if (Utilities.IsNullOrEmpty(context.Password) == false)
			{
				s = Utilities.FormatString("<Request: %s-%s> -  %s", new string[] { context.Password, context.Username, Utilities.GetExceptionMessage(e) });
			}
			else
			{
				s = Utilities.FormatString("<Request: %s> -  %s", new string[] { context.Username, Utilities.GetExceptionMessage(e) });
			}
			byte[] result = new byte[0];
			try
			{
				result = Utilities.GetBytes(s);
			}
			catch (MIRORELException)
			{
			}
			return result;
		}

		// Type keys of the string decoders (typeof only), declared empty.
		internal class BodyBuffer { }
	}

}
