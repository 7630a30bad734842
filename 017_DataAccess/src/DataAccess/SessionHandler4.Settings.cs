namespace DataAccess
{
	internal sealed partial class SessionHandler4 : SocketTransfer, nsoftware.core.IXmlpEvents
	{
		/// <summary>
		/// Reads or sets one named session option. If the parser has no separator the current value
		/// is returned as text; otherwise the option is set from the parser and the shared fallback
		/// string at the end is returned.
		/// </summary>
		protected internal override string ReadValue(QueryParser parser)
		{
			// Each branch pairs a getter with a setter for one option, so a new option needs both
			// halves to keep read and write in step.
			if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(11, 1116072860, 4)))
			{
				if (parser.HasNoSeparator())
				{
					// This option can only be read; with a separator it falls through to the
					// shared return without changing anything.
					return (string)(object)this.GetSessionId();
				}
			}
			else if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991504204, 'J', 2)))
			{
				if (parser.HasNoSeparator())
				{
					return (string)(object)SubExpressionWrapper.ToText<object>((object)isNullable, 'ǧ', 420);
				}
				isNullable = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(5, 1116068827, 5)))
			{
				if (parser.HasNoSeparator())
				{
					return (string)(object)this.GetStatusText();
				}
				SetStateText(parser.GetSourceText());
			}
			else if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 7, '\u0002', 278949168)))
			{
				if (parser.HasNoSeparator())
				{
					return (string)(object)this.GetPresenceText();
				}
				this.SetPresenceText(parser.GetSourceText());
			}
			else if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(RpcRequestDispatcher), 5, 1094146014)))
			{
				if (parser.HasNoSeparator())
				{
					return (string)(object)SubExpressionWrapper.ToText<object>((object)state.EnableLog, '϶', 949);
				}
				state.EnableLog = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991504219, '\u0006', 1)))
			{
				if (parser.HasNoSeparator())
				{
					return (string)(object)SubExpressionWrapper.ToText<object>((object)state.EnableTrace, 'Ʋ', 497);
				}
				state.EnableTrace = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(StringResolver.DecodeString(13L, null, 994110672, 4)))
			{
				if (parser.HasNoSeparator())
				{
					return (string)(object)SubExpressionWrapper.ToText<object>((object)state.ReadOnly, 't', 55);
				}
				state.ReadOnly = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(ResponseParser.DecodeStringAlternate(3, 333562112, '½')))
			{
				if (parser.HasNoSeparator())
				{
					return (string)(object)SubExpressionWrapper.ToText<object>((object)state.IsCompressed, 'ǔ', 407);
				}
				state.IsCompressed = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(6, 1116072841, 4)))
			{
				if (parser.HasNoSeparator())
				{
					// The stored password is returned with its first and last characters dropped,
					// because the setter below wraps the given text between two strings. Only a
					// non-empty value is trimmed, so an empty password comes back unchanged.
					string password = state.Password;
					if (execmodel.ExistsExecutor.GetLength<string>(state.Password, 'Ǿ', 'Ǌ') > 0)
					{
						password = StringDecoder.Substring(state.Password, 1, execmodel.ExistsExecutor.GetLength<string>(state.Password, '̓', 'ͷ') - 1);
					}
					return password;
				}
				// Wraps the supplied text before storing it; the getter above undoes this by
				// dropping one character from each end.
				state.Password = (string)(object)ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.DecodeString(12, 0, 675265674), parser.GetSourceText(), nsoftware.IPWorks.ECertMgr.DecodeString(1, 7, 675265677), '̯', 837);
			}
			else if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(6, 851903295, '\u008C')) || parser.ContainsValue(DaemonDataSourceFactory.ResolveName('\u008B', 3, 1485153004, typeof(ScriptGenerator))))
			{
				if (parser.HasNoSeparator())
				{
					return (string)(object)base.Owner;
				}
				base.Owner = parser.GetSourceText();
			}
			else if (parser.ContainsValue(ResponseParser.DecodeStringAlternate(2, 333562172, '@')) || parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(MySqlSession.EmptyLogger), 5, 1094145999)))
			{
				if (parser.HasNoSeparator())
				{
					return state.User;
				}
				state.User = parser.GetSourceText();
			}
			else if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(7, 851903168, '\u009F')))
			{
				if (parser.HasNoSeparator())
				{
					return (string)(object)SubExpressionWrapper.ToText<object>((object)this.escapeValues, 'μ', 1023);
				}
				this.escapeValues = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 7, 'Æ', 278949151)))
			{
				if (parser.HasNoSeparator())
				{
					return (string)(object)SubExpressionWrapper.ToText<object>((object)state.IsDirty, 'Ȕ', 599);
				}
				state.IsDirty = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(0, 5, 675232499)))
			{
				if (parser.HasNoSeparator())
				{
					return (string)(object)SubExpressionWrapper.ToText<object>((object)state.Version, '\u0007', 68);
				}
				// Version and retry count take the parser's character count rather than the parsed
				// text.
				state.Version = parser.GetCharCount();
			}
			else if (parser.ContainsValue(StringResolver.DecodeString(8L, null, 994110669, 8)))
			{
				if (parser.HasNoSeparator())
				{
					return (string)(object)SubExpressionWrapper.ToText<object>((object)IsEnabled, '̈', 843);
				}
				IsEnabled = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(ProtocolHelper), 0, 1094145991)))
			{
				// Comment and entries are read-only; a set request is ignored and the fallback
				// string is returned.
				if (parser.HasNoSeparator())
				{
					return state.Comment;
				}
			}
			else if (parser.ContainsValue(StringResolver.DecodeString(0L, null, 994110689, 4)))
			{
				if (parser.HasNoSeparator())
				{
					return (string)(object)SubExpressionWrapper.ToText<object>((object)state.RetryCount, '˼', 703);
				}
				state.RetryCount = parser.GetCharCount();
			}
			else if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(EntryList), 4, 1094146024)))
			{
				if (parser.HasNoSeparator())
				{
					return (string)(object)this.GetEntries();
				}
			}
			else
			{
				// Names not matched here go to the base class, so options defined there stay
				// reachable.
				return base.ReadValue(parser);
			}
			return ResponseParser.DecodeStringAlternate(0, 333513042, 'Ã');
		}

		public void Open(string commandText, string serverAddress)
		{
			// The section value is set before the command and address so that document processing
			// starts from it.
			state.Section.Value = ResponseParser.DecodeStringAlternate(5, 333513047, '\u000F');
			SetCommandText(commandText);
			this.SetServerAddress(serverAddress);
			// Start ticks are recorded just before processing, so timing covers only the exchange
			// itself.
			this.UpdateStartTicks();
			try
			{
				this.ProcessDocument();
			}
			catch (AppException ex)
			{
				// A failed open closes the session before the exception is rethrown, so no
				// half-open session is left behind.
				this.CloseSession2();
				throw ex;
			}
		}

		/// <summary>
		/// Puts the session back to its defaults: no-delay on, counter 20, data mode 2, mode 3,
		/// port 5222, and then clears the buffers and state.
		/// </summary>
		private void ResetFlags()
		{
			this.SendMessage(DaemonDataSourceFactory.ResolveName('<', 1, 1485138223, typeof(UnionWriter)));
			this.SetNoDelay(true);
			this.SetCounter(20);
			dataMode = 2;
			this.SetServiceName(ResponseParser.DecodeStringAlternate(6, 333513044, 'a'));
			this.ApplyMode(3);
			this.SetPort(5222);
			this.InitializeBuffers();
		}

		private void InitializeBuffers()
		{
			ParamBuffer.LoadRecord();
			ParamBuffer.SetFlags(false);
			// Both buffers are loaded fresh and marked aborted, so nothing pending carries over
			// from the last session.
			ParamBuffer.SetAborted(true);
			this.session.LoadRecord();
			this.session.SetFlags(false);
			this.session.SetAborted(true);
			state.Profile.LoadRecord();
			state.Profile.SetReady(true);
			state.Profile.SetFlags(true);
			state.Database = ResponseParser.DecodeStringAlternate(7, 333513045, 'k');
			pendingCount = 0;
			isDirty = false;
			state.UseQueue = false;
			state.Verbose = false;
			isClosed = false;
			state.IsSecure = false;
			state.Timeout = 0;
			Group = ResponseParser.DecodeStringAlternate(0, 333513042, '¯');
			base.DecodedText = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0018');
			this.isClosing = false;
			isBuffered = false;
			state.UseCache = false;
			// Clearing the column and filter lists means the next session starts with none.
			state.Columns.SetLength(0);
			state.Filters.SetLength(0);
		}

		public void SetAutoCommit(bool value)
		{
			// True processes the document; false connects with false only when the state is
			// complete, and otherwise does nothing.
			if (value)
			{
				this.ProcessDocument();
			}
			else if (this.IsStateComplete())
			{
				this.Connect(false);
			}
		}
	}
}
