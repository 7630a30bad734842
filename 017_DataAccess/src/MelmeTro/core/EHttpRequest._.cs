/*
 * Traces each phase of an HTTP transfer to the configured log file and, once the transfer ends,
 * decides what retry error the request context should carry. TraceTransfer writes a short level-2
 * line at phase 0 and, at verbosity 3 or higher, a fuller request or response dump. It then either
 * marks the request finished or hands off to HandleTransferEnd. HandleTransferEnd shares
 * isRetrying with TraceTransfer so the end-of-transfer handling runs at most once until that flag
 * is cleared again.
 */
namespace MelmeTro.core
{
	public partial class EHttpRequest
	{
		private void TraceTransfer(int phase)
		{
			string _sqlCmd;
			MelmeTro.core.j2cs.ByteBuffer _reqBuffer;
			
			// All logging depends on a log file being set, but the phase bookkeeping at the end of
			// the method runs either way.
			if (!Utilities.IsNullOrEmpty(this.context.Settings.GetLogfile()))
			{
				if (phase == 0)
				{
					// The short level-2 line is written only while firstBuffer is null; once a
					// first buffer exists, phase 0 instead sets Ⴍ to zero on it and on
					// secondBuffer if present.
					if (this.firstBuffer == null)
					{
						// The URL passes through GetMaskedValue before logging, and that result is
						// shared by both log variants below.
						_sqlCmd = this.GetMaskedValue(this.context.SecureHttpClient.GetURL());
						
						// The two branches differ in argument count: with a password the message
						// gets four values, otherwise three without the password.
						if (!Utilities.IsNullOrEmpty(this.context.Password))
						{
							AsyncLogger.Instance(this.context.Settings.GetLogfile()).Log(2, global::DataAccess.ResponseParser.DecodeStringAlternate(8, 333517527, 'A'), new string[] {this.context.Password, this.context.Username, InfoConsts.ToUpperText<string>(this.context.SecureHttpClient.GetHTTPMethod(), 625, 'Ɉ'), _sqlCmd});
						}
						else
						{
							AsyncLogger.Instance(this.context.Settings.GetLogfile()).Log(2, global::DataAccess.ResponseParser.DecodeStringFromTable(1, 851953308, '«'), new string[] {this.context.Username, InfoConsts.ToUpperText<string>(this.context.SecureHttpClient.GetHTTPMethod(), 767, 'ˆ'), _sqlCmd});
						}
					}
					else
					{
						this.firstBuffer.Ⴍ = 0;
						
						if (this.secondBuffer != null)
						{
							this.secondBuffer.Ⴍ = 0;
						}
					}
				}
				
				if (this.context.Settings.GetVerbosity() >= 3)
				{
					// A new buffer is built for each call, so nothing from an earlier phase's dump
					// carries over.
					_reqBuffer = new MelmeTro.core.j2cs.ByteBuffer();
					
					// Phase 0 dumps request-side details such as auth scheme, user, connection
					// reuse and a config value; any other phase dumps the status line and the
					// transferred headers.
					if (phase == 0)
					{
						if (!Utilities.IsNullOrEmpty(this.context.Password))
						{
							_reqBuffer.Append(MelmeTro.Formatters.toitalic.Ⴃ(991548357, 'q', 7)).Append(this.context.Password).Append(MelmeTro.Formatters.toitalic.Ⴃ(991548372, 'Z', 6));
						}
						
						_reqBuffer.Append(global::DataAccess.StringResolver.DecodeString(0L, null, 994164458, 0)).Append(this.context.Username).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.VariableBoundary.LessOrEqualEqual), 8, 1094167183));
						
						if (this.connection.GetIsReused())
						{
							_reqBuffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(global::DataAccess.SchemaResultBuilder), 7, 1094167229));
						}
						else
						{
							_reqBuffer.Append(MIMEPart.Ⴃ(null, 2, 'v', 278966715));
						}
						
						_reqBuffer.Append(ConnectionOption.DecodeString(6, 1116024009, 5));
						_reqBuffer.Append(global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079453049, 26, 6, 10L)).Append((object)this.context.SecureHttpClient.GetAuthScheme());
						
						_reqBuffer.Append(ConnectionOption.DecodeString(phase, 1116024033, 7)).Append(this.context.SecureHttpClient.GetUser());
						// The client password is not appended as is; it first goes through
						// Utilities.ReplaceWithPattern with two decoded strings.
						_reqBuffer.Append(ConnectionOption.DecodeString(10, 1116024042, 7)).Append(Utilities.ReplaceWithPattern(this.context.SecureHttpClient.GetPassword(), TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.ICertmgrEvents), 4, 1094158634), global::DataAccess.ResponseParser.DecodeStringFromTable(2, 851956682, 'Á'))).Append(global::DataAccess.DaemonDataSourceFactory.ResolveName('ä', 5, 1485138187, typeof(ThreadPoolJobExecutor.JobWorker)));
						
						// An extra note is added only for auth scheme 4 when both user and
						// password are empty.
						if (this.context.SecureHttpClient.GetAuthScheme() == 4 && Utilities.IsNullOrEmpty(this.context.SecureHttpClient.GetUser()) && Utilities.IsNullOrEmpty(this.context.SecureHttpClient.GetPassword()))
						{
							_reqBuffer.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(phase, 1, 675265445));
						}
						
						if (this.context.StatusCode == 401)
						{
							_reqBuffer.Append(global::DataAccess.ResponseParser.DecodeStringFromTable(3, 851953319, ';'));
						}
						
						if (this.context.SecureHttpClient.GetAuthScheme() == 5)
						{
							// Only auth scheme 5 adds an extra client configuration value to the
							// dump.
							_reqBuffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(global::DataAccess.ChannelSession2), 5, 1094167220)).Append(this.context.SecureHttpClient.Config(global::DataAccess.DaemonDataSourceFactory.ResolveName('<', 5, 1485143474, typeof(global::DataAccess.MessageBuilder2)))).Append(global::DataAccess.DaemonDataSourceFactory.ResolveName('7', 0, 1485138190, typeof(Community.CsharpSqlite.Sqlite3.dxPC_Cachesize)));
						}
						
						_reqBuffer.Append(this.GetMaskedValue(Utilities.TrimEnd(this.context.SecureHttpClient.Config(MIMEPart.Ⴃ(null, 0, '/', 278966376)))));
						_reqBuffer.Append(global::DataAccess.DaemonDataSourceFactory.ResolveName('\u0081', 5, 1485138187, typeof(EvdeFen.Sql.ISqlExprEvaluator)));
						
						AsyncLogger.Instance(this.context.Settings.GetLogfile()).Log(this.context.Settings.GetVerbosity(), global::DataAccess.ObjectHelper.ToText<object>(_reqBuffer, 346, 'ŭ'));
					}
					else
					{
						if (!Utilities.IsNullOrEmpty(this.context.Password))
						{
							_reqBuffer.Append(MelmeTro.Formatters.toitalic.Ⴃ(991548355, '\u0082', 1)).Append(this.context.Password).Append(MelmeTro.Formatters.toitalic.Ⴃ(991548373, '³', 7));
						}
						
						_reqBuffer.Append(global::DataAccess.DaemonDataSourceFactory.ResolveName('l', 2, 1485142752, typeof(prirolor.SafeResultSet))).Append(this.context.Username).Append(ConnectionOption.DecodeString(12, 1116024011, 7));
						_reqBuffer.Append(this.context.SecureHttpClient.GetStatusLine()).Append(global::DataAccess.DaemonDataSourceFactory.ResolveName('Z', 2, 1485138188, typeof(nsoftware.core.MultilineEditorForm))).Append(this.context.SecureHttpClient.GetTransferredHeaders());
						
						AsyncLogger.Instance(this.context.Settings.GetLogfile()).Log(this.context.Settings.GetVerbosity(), global::DataAccess.ObjectHelper.ToText<object>(_reqBuffer, 388, 'Ƴ'));
					}
				}
			}
			
			// Example: the first phase-1 call with isRetrying false runs HandleTransferEnd(null),
			// which sets isRetrying to true, so a second phase-1 call skips it.
			if (phase == 1 && !this.isRetrying)
			{
				this.HandleTransferEnd(null);
			}
			else if (phase == 0)
			{
				this.finished = true;
			}
		}

		private void HandleTransferEnd(System.Exception ႰႥ)
		{
			object _msg;
			
			// The flag is set before any other step, so it stays set even if the error handling
			// below fails.
			this.isRetrying = true;
			
			// A status code of 0 with no content type means no response was received; the retry
			// error then includes the exception message when one is given.
			if (this.context.StatusCode == 0 && Utilities.IsNullOrEmpty(this.context.ContentType))
			{
				_msg = null;
				
				if (ႰႥ != null)
				{
					_msg = prirolor.FileMakerDataAccess.GetExceptionMessage<System.Exception>(ႰႥ, 'ϔ', 989);
				}
				
				this.context.RetryError = new MIRORELRetryException(TDS.Core.TDS_Token.DecodeCachedString(typeof(global::DataAccess.IChannelBinder), 2, 1094158624), global::DataAccess.QueryPreparationStatement.ConcatenateValues<string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(global::DataAccess.ႭႠႰႤ), 3, 1094167201), _msg is string ? global::DataAccess.QueryPreparationStatement.ConcatenateValues<string, string>(global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079453767, 12, 0, 0L), _msg as string, 256, 278) : global::DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, '<'), 288, 310));
				
				// The wait time is set to zero for this no-response case only; the errors created
				// further down are left as constructed.
				this.context.RetryError.SetRetryWaitTime(0);
			}
			
			if (this.context.Settings.GetRetryStatusCodes() != null && this.context.Settings.GetRetryStatusCodes().Length > 0)
			{
				// Example: with retry codes [503, 504] and status 503, the first pass matches,
				// replaces any earlier RetryError and stops the loop.
				for (int ႰႰႼ = 0; ႰႰႼ < this.context.Settings.GetRetryStatusCodes().Length; ႰႰႼ++)
				{
					if (this.context.StatusCode == this.context.Settings.GetRetryStatusCodes()[ႰႰႼ])
					{
						this.context.RetryError = new MIRORELRetryException(global::DataAccess.SubExpressionWrapper.ToText<object>(this.context.StatusCode, 'Ɲ', 478), this.context.ContentType);
						
						break;
					}
				}
			}
			
			// Any status of 400 or higher gets an error handler, even when RetryError was already
			// set above.
			if (this.context.StatusCode >= 400)
			{
				try
				{
					string _enc = null;
					
					// A configured error-message encoding takes priority; the response content
					// type is used only when that setting is empty.
					if (!Utilities.IsNullOrEmpty(this.context.Settings.GetErrorMessageEncoding()))
					{
						_enc = this.context.Settings.GetErrorMessageEncoding();
					}
					else
					{
						_enc = this.GetResponseContentType();
					}
					
					this.errorHandler = new HTTPErrorHandler(_enc, this.context.Settings);
					
					// IsRetryable is set before CheckStatus runs, so it remains true even if that
					// call throws.
					this.context.IsRetryable = true;
					
					// Errors set earlier by the no-response or retry-code steps take priority, so
					// CheckStatus is consulted only when none was set.
					if (this.context.RetryError == null)
					{
						// The cast assumes CheckStatus returns an MIRORELRetryException or null. Any
						// other type throws InvalidCastException, which the MIRORELException catch
						// below does not handle.
						this.context.RetryError = (MIRORELRetryException)this.errorHandler.CheckStatus(this.context.StatusCode);
					}
				}
				catch (MIRORELException _e)
				{
					// A MIRORELException is written into secondBuffer as error bytes only when a
					// log file is set; otherwise it is dropped without further action.
					if (!Utilities.IsNullOrEmpty(this.context.Settings.GetLogfile()))
					{
						this.WriteAll(this.secondBuffer, this.BuildErrorBytes(_e));
					}
				}
			}
		}
	}
}
