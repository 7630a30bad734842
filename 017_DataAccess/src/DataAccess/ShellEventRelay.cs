/*
 * Relays shell output and status to an optional events sink and, when a prompt byte sequence or
 * prompt pattern is set, blocks until the collected output shows that prompt. ReadValue reads or
 * writes named settings. Initialize and WriteHeader send through Sink while holding a lock on
 * Payload, then spin until IsFinished becomes true. WriteFinal sets IsFinished as stdout arrives,
 * and on the way it answers two intermediate prompts with their configured replies. Both senders
 * call ResetSession in a finally block, so it runs even when sending throws.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace DataAccess
{
	internal sealed partial class ShellEventRelay : StreamWriterBase
	{
		/// <summary>
		/// shellEvents is kept only when a implements the events interface; otherwise every
		/// On/Fire/Write forwarder below checks for null and drops the event. ResetDefaults then
		/// sets the same fields a second time.
		/// </summary>
		public ShellEventRelay(object a, object b) : base(a, b)
		{
			this.shellPrompt = DataChannelBase.EmptyBytes;
			this.promptSettings.Ⴄ = true;
			this.Title = MelmeTro.core.ConnectionOption.DecodeString(6, 1115950092, 1);
			this.promptSettings.Ⴓ = (DataChannelBase.EmptyBytes);
			this.firstReply = DataChannelBase.EmptyBytes;
			this.secondPrompt = DataChannelBase.EmptyBytes;
			this.promptSettings.Ⴍ = ((byte[])(DataChannelBase.EmptyBytes));
			this.promptPattern = ResponseParser.DecodeStringAlternate(5, 333513047, 'v');
			this.outputBuffer = new ByteBuffer7();
			this.shellEvents = null;
			if (a is nsoftware.core.ISshellEvents)
			{
				this.shellEvents = (nsoftware.core.ISshellEvents)a;
			}
			this.ResetDefaults();
		}

		/// <summary>
		/// Runs RegisterResourceResolver once, before the first use of this type.
		/// </summary>
		static ShellEventRelay()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// A fresh outputBuffer is created so that bytes from an earlier session cannot match a
		/// prompt in the next one.
		/// </summary>
		private void ResetDefaults()
		{
			this.shellPrompt = DataChannelBase.EmptyBytes;
			this.promptSettings.Ⴄ = true;
			this.Title = MelmeTro.core.ConnectionOption.DecodeString(14, 1115950088, '\u0005');
			this.promptSettings.Ⴓ = (DataChannelBase.EmptyBytes);
			this.firstReply = DataChannelBase.EmptyBytes;
			this.secondPrompt = DataChannelBase.EmptyBytes;
			this.promptSettings.Ⴍ = ((byte[])DataChannelBase.EmptyBytes);
			this.promptPattern = ResponseParser.DecodeStringAlternate(0, 333513042, 'Ö');
			this.outputBuffer = new ByteBuffer7();
		}

		/// <summary>
		/// A sink that lacks the events interface leaves the previous shellEvents in place, yet
		/// base still receives it.
		/// </summary>
		public override void SetEventSinks(object a)
		{
			if (a is nsoftware.core.ISshellEvents)
			{
				this.shellEvents = (nsoftware.core.ISshellEvents)a;
			}
			base.SetEventSinks(a);
		}

		public override void ClearEventSinks()
		{
			this.shellEvents = null;
			base.ClearEventSinks();
		}

		/// <summary>
		/// The base state is reset first, then this class's prompt fields and buffer.
		/// </summary>
		public override void InitializeState()
		{
			base.InitializeState();
			ResetDefaults();
		}

		/// <summary>
		/// Each branch matches one setting name: with no separator it returns the current value,
		/// otherwise it stores the query text (as bytes for the byte fields) and falls to the
		/// shared return at the end. For example, the first name with no separator returns
		/// shellPrompt decoded. Names matched by no branch go to base.ReadValue.
		/// </summary>
		protected internal override string ReadValue(QueryParser query)
		{
			if (query.ContainsValue(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '&', 279021239)))
			{
				if (query.HasNoSeparator())
				{
					return StringDecoder.DecodeDefault(this.shellPrompt);
				}
				this.shellPrompt = StringDecoder.GetBytes(query.GetSourceText());
			}
			else if (query.ContainsValue(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 1, 675195358)))
			{
				if (query.HasNoSeparator())
				{
					return promptPattern;
				}
				promptPattern = query.GetSourceText();
			}
			else if (query.ContainsValue(ResponseParser.DecodeStringFromTable(8, 851911610, '¹')))
			{
				if (query.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(promptSettings.Ⴄ, 'Ć', 325);
				}
				promptSettings.Ⴄ = query.ValidateTokens();
			}
			else if (query.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079316901, 28, 0, 3L)))
			{
				if (query.HasNoSeparator())
				{
					return this.GetStatusText();
				}
				this.SetHost(query.GetSourceValue());
			}
			else if (query.ContainsValue(ResponseParser.DecodeStringAlternate(1, 333567948, '\u0015')))
			{
				if (query.HasNoSeparator())
				{
					return StringDecoder.DecodeDefault(promptSettings.Ⴓ);
				}
				promptSettings.Ⴓ = StringDecoder.GetBytes(query.GetSourceText());
			}
			else if (query.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(0, 1115950133, 0)))
			{
				if (query.HasNoSeparator())
				{
					return StringDecoder.DecodeDefault(firstReply);
				}
				this.firstReply = StringDecoder.GetBytes(query.GetSourceText());
			}
			else if (query.ContainsValue(DaemonDataSourceFactory.ResolveName('¨', 7, 1485146640, typeof(AsDoubleFunction))))
			{
				if (query.HasNoSeparator())
				{
					return StringDecoder.DecodeDefault(secondPrompt);
				}
				this.secondPrompt = StringDecoder.GetBytes(query.GetSourceText());
			}
			else if (query.ContainsValue(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u009B', 279021187)))
			{
				if (query.HasNoSeparator())
				{
					return StringDecoder.DecodeDefault(promptSettings.Ⴍ);
				}
				this.promptSettings.Ⴍ = ((byte[])StringDecoder.GetBytes(query.GetSourceText()));
			}
			else if (query.ContainsValue(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 3, 675238538)) && query.HasNoSeparator())
			{
				// ConfigTable runs only when the same promptSettings flag that makes Initialize
				// call SendMessage is set.
				if (this.promptSettings.Ⴄ)
				{
					this.ConfigTable(this.Sink, this.Width, base.Height, this.IsFlagged);
				}
			}
			else if (query.ContainsValue(MelmeTro.Formatters.toitalic.Ⴃ(991481838, '^', 2)))
			{
				if (query.HasNoSeparator())
				{
					return this.GetActive() ? nsoftware.IPWorks.ECertMgr.Ⴍ(12, 7, 675263337) : MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'ã', 278968234);
				}
				this.ConfigureFilter(query.ValidateTokens());
			}
			else
			{
				return base.ReadValue(query);
			}
			// Every setter branch and the ConfigTable branch return this same decoded string.
			return ResponseParser.DecodeStringAlternate(4, 333513046, 'ú');
		}

		public string GetStatusText()
		{
			return Title;
		}

		public void SetHost(string value)
		{
			Title = value;
		}

		/// <summary>
		/// The lock on Payload keeps this method and WriteHeader from sending at the same time.
		/// ResetSession runs inside the lock, even on failure.
		/// </summary>
		protected internal override void Initialize()
		{
			object obj = this.Payload;
			Monitor.Enter(obj);
			try{
				try{
					base.Initialize();
					this.Sink = this.OpenSession3(MelmeTro.core.ConnectionOption.DecodeString(0, 1116072213, '\a'));
					// The flag picks between SendMessage, which passes Title, Width, Height,
					// IsFlagged and the decoded Buffer, and SendAttachment with no third argument.
					if (this.promptSettings.Ⴄ)
					{
						this.SendMessage(this.Sink, this.GetStatusText(), this.Width, base.Height, this.IsFlagged, StringDecoder.DecodeDefault(this.Buffer));
					}
					else
					{
						this.SendAttachment(this.Sink, ReturnValueCommand.DecodeTableEntry(1079319952, 18, 4, 0L), null);
					}
					// With neither a prompt nor a pattern set, the method returns right after
					// sending, and WriteFinal never changes IsFinished.
					if (this.shellPrompt.Length > 0 || (promptPattern != null && execmodel.ExistsExecutor.ParseOrLength<string>(promptPattern, 'ʩ', 'ʝ') > 0))
					{
						while (!this.IsFinished)
						{
							this.ႭႣႳ();
						}
					}
				}
				finally{
					this.ResetSession();
				}
			}finally{
				Monitor.Exit(obj);
			}
		}

		public override void WriteHeader(string command)
		{
			object obj = this.Payload;
			Monitor.Enter(obj);
			try
			{
				try
				{
					// A null or empty command skips all sending, but ResetSession still runs.
					bool flag = command != null && execmodel.ExistsExecutor.ParseOrLength<string>(command, 'ϯ', 'ϛ') > 0;
					if (flag)
					{
						bool flag2 = !this.IsStateComplete();
						if (flag2)
						{
							this.ႠႰ(((ChannelStream)this).GetActive(), ((ChannelStream)this).GetStatusMessage());
						}
						outputBuffer.Trim();
						this.GetWorkerThread();
						// The value from GetStopRequested is appended unless the command already
						// matches it, the same rule AppendLineEnding applies to replies.
						bool flag3 = StringMatcher3.Matches<string, string>(command, this.GetStopRequested(), 'ɔ', 'ȵ');
						if (!flag3)
						{
							command = QueryPreparationStatement.ConcatenateValues<string, string>(command, this.GetStopRequested(), 958, 936);
						}
						// The final command text is kept in Target before its bytes are written to
						// Sink.
						base.Target = command;
						this.Sink.ႭႠႼ(StringDecoder.GetBytes(base.Target));
						if (this.shellPrompt.Length > 0 || (promptPattern != null && execmodel.ExistsExecutor.ParseOrLength<string>(promptPattern, '˷', '˃') > 0))
						{
							while (!this.IsFinished)
							{
								this.ႭႣႳ();
							}
						}
					}
				}
				finally
				{
					this.ResetSession();
				}
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}

		public override void OnConnected(int code, string description)
		{
			bool flag = this.shellEvents != null;
			if (flag)
			{
				this.shellEvents.FireConnected(code, description);
			}
		}

		public override void OnDisconnected(int code, string description)
		{
			bool flag = this.shellEvents != null;
			if (flag)
			{
				this.shellEvents.FireDisconnected(code, description);
			}
		}

		public override void FireError(int code, string description)
		{
			bool flag = this.shellEvents != null;
			if (flag)
			{
				this.shellEvents.FireError(code, description);
			}
		}

		/// <summary>
		/// Data given to WriteBlock is forwarded as stderr, while WriteFinal forwards its data as
		/// stdout.
		/// </summary>
		public override void WriteBlock(byte[] data)
		{
			bool flag = this.shellEvents != null;
			if (flag)
			{
				this.shellEvents.FireStderr(data);
			}
		}

		public override void WriteFinal(byte[] data)
		{
			bool flag = this.shellEvents != null;
			if (flag)
			{
				this.shellEvents.FireStdout(data);
			}
			// Prompt checks run in a fixed order: the first intermediate prompt (promptSettings.Ⴓ)
			// sends firstReply, then secondPrompt sends promptSettings.Ⴍ. Only if neither matches
			// is IsFinished updated, from shellPrompt or promptPattern.
			if (this.shellPrompt.Length > 0 || (promptPattern != null && execmodel.ExistsExecutor.ParseOrLength<string>(promptPattern, 'ǃ', 'Ƿ') > 0))
			{
				outputBuffer.WriteBuffer(data);
				if (EndsWithPrompt(outputBuffer.ToArray(), promptSettings.Ⴓ))
				{
					base.Write(this.AppendLineEnding(firstReply));
				}
				else if (EndsWithPrompt(outputBuffer.ToArray(), secondPrompt))
				{
					base.Write(this.AppendLineEnding(promptSettings.Ⴍ));
				}
				else
				{
					// IsFinished is assigned rather than only set to true, so a later chunk that
					// no longer ends with the prompt sets it back to false.
					this.IsFinished = EndsWithPrompt(outputBuffer.ToArray(), this.shellPrompt) || MatchesPattern(outputBuffer.ToArray(), promptPattern);
				}
				outputBuffer.AppendAllBytes(data);
			}
		}

		/// <summary>
		/// Decodes the reply, appends the GetStopRequested value when the text doesn't already
		/// match it, and encodes the result again.
		/// </summary>
		private byte[] AppendLineEnding(byte[] data)
		{
			string text = StringDecoder.DecodeDefault(data);
			bool flag = StringMatcher3.Matches<string, string>(text, this.GetStopRequested(), 'Ɂ', 'Ƞ');
			if (!flag)
			{
				text = QueryPreparationStatement.ConcatenateValues<string, string>(text, this.GetStopRequested(), 653, 667);
			}
			return StringDecoder.GetBytes(text);
		}

		/// <summary>
		/// An empty prompt never matches, so an unset intermediate prompt is skipped. When the
		/// plain check fails, trailing 0x20 bytes are cut and the check is run again. For example,
		/// data "login: " (7 bytes) with prompt "login:" trims to 6 bytes and matches. Data made
		/// only of spaces cuts down to 0 bytes and gets no retry.
		/// </summary>
		private bool EndsWithPrompt(byte[] data, byte[] prompt)
		{
			if (prompt.Length <= 0)
			{
				return false;
			}
			bool result = ByteBuffer7.EndsWith(data, prompt);
			if (!result)
			{
				int num = data.Length;
				while (num > 0 && data[num - 1] == ' ')
				{
					num--;
				}
				if (num > 0 && num < data.Length)
				{
					byte[] array = new byte[num];
					Array.Copy(data, 0, array, 0, num);
					result = ByteBuffer7.EndsWith(array, prompt);
				}
			}
			return result;
		}

		/// <summary>
		/// A null or empty pattern gives false; otherwise a new PatternMatcher3 with option 2 is
		/// built on each call and run against the whole decoded buffer.
		/// </summary>
		private bool MatchesPattern(byte[] data, string pattern)
		{
			bool result = false;
			bool flag = pattern != null && execmodel.ExistsExecutor.ParseOrLength<string>(pattern, 'ǒ', 'Ǧ') > 0;
			if (flag)
			{
				PatternMatcher3 matcher = new PatternMatcher3(pattern, 2);
				result = matcher.IsMatch(StringDecoder.DecodeDefault(data));
			}
			return result;
		}

		/// <summary>
		/// A non-empty pattern turns on the wait loops just as a non-empty shellPrompt does.
		/// </summary>
		private string promptPattern;

		/// <summary>
		/// Holds the stdout bytes that are tested against each prompt.
		/// </summary>
		private ByteBuffer7 outputBuffer;

		/// <summary>
		/// Null when no sink implementing the events interface was given; every forwarder checks
		/// this before firing.
		/// </summary>
		private nsoftware.core.ISshellEvents shellEvents;

		private MelmeTro.core.PublicKeyForm.ႥႥ promptSettings;

		/// <summary>
		/// shellPrompt ends the wait, secondPrompt triggers the reply in promptSettings.Ⴍ, and
		/// firstReply answers promptSettings.Ⴓ.
		/// </summary>
		private byte[] shellPrompt, firstReply, secondPrompt;
	}
}
