/*
 * Turns record callbacks into level-gated status text and forwards each record to the matching
 * event, and tracks byte progress as a percentage of totalBytes. `state.LogLevel` gates every log
 * write: 1 enables error lines, 2 enables record lines and lists, and 3 makes list and value
 * output verbose. `state.BytesProcessed` is shared by `AddProgress` and both chunk methods.
 * `SendChunks` drains the Comment buffer, while `ReadChunks` fills the Recipient buffer.
 */
using System.IO;

namespace DataAccess
{
	internal sealed partial class CacheWriter : OpenpgpComponentBase, IChunkReporter, IChunkSource
	{
		/// <summary>
		/// The first pass returns the first entry that both has the name and has a dispatch. Only
		/// when none matches and searchContexts is true does a second pass ask `FindContext` on
		/// those entries whose OS major version text contains the decoded marker. The result is
		/// null if neither pass succeeds.
		/// </summary>
		private Session FindEntry(string name, bool searchContexts)
		{
			ItemList entries = (ItemList)state.Entries;
			for (int i = 0; i < entries.CountItems(); i++)
			{
				Session session = (Session)entries.GetValueAt(i);
				if (session.HasEntry(name) && session.HasDispatch())
				{
					return session;
				}
			}
			if (!searchContexts)
			{
				return null;
			}
			ByteBuffer6 text = new ByteBuffer6();
			for (int i = 0; i < entries.CountItems(); i++)
			{
				Session session = (Session)entries.GetValueAt(i);
				text.SetText(session.GetOsMajorVersion());
				if (text.Contains(ResponseParser.DecodeStringFromTable(1, 851956681, 'j')))
				{
					Session context = session.FindContext(name) as Session;
					if (context != null && context.HasDispatch())
					{
						return context;
					}
				}
			}
			return null;
		}

		private void WriteStageOne(string message)
		{
			if (state.LogLevel >= 1)
			{
				ForwardStatus(message);
			}
		}

		private void WriteStageTwo(string message)
		{
			if (state.LogLevel >= 2)
			{
				ForwardStatus(message);
			}
		}

		private void WriteStageThree(string message)
		{
			if (state.LogLevel >= 3)
			{
				ForwardStatus(message);
			}
		}

		/// <summary>
		/// Nothing is written below level 2. At level 3, `WriteList` receives true, which selects
		/// its fuller listing.
		/// </summary>
		private void WriteEntries(ItemList entries)
		{
			if (state.LogLevel < 2)
			{
				return;
			}
			ByteBuffer6 text = new ByteBuffer6();
			Envelope2.WriteList(text, entries, state.LogLevel >= 3);
			ForwardStatus(text.GetText());
		}

		/// <summary>
		/// Level 3 uses `FormatValue`, and level 2 uses the value's own `BuildText`.
		/// </summary>
		private void WriteValue(Envelope2 value)
		{
			if (state.LogLevel >= 2)
			{
				ForwardStatus(state.LogLevel >= 3 ? ObjectHelper.FormatValue<object>(value, 643, '\u02B4') : value.BuildText());
			}
		}

		/// <summary>
		/// Passing 0 just reads the current percentage. The result is -1 when the total is unknown
		/// (0 or less). For example, with a total of 200, 150 processed bytes gives 75, and 250
		/// gives 125, which is capped at 100.
		/// </summary>
		private int AddProgress(long count)
		{
			state.BytesProcessed += count;
			if (totalBytes <= 0L)
			{
				return -1;
			}
			int percent = (int)(state.BytesProcessed * 100L / totalBytes);
			if (percent > 100)
			{
				percent = 100;
			}
			return percent;
		}

		/// <summary>
		/// Bit 0 sets revoked, bit 1 sets expired and bit 2 sets default. For example, flags 5
		/// (binary 101) marks the entry revoked and default but not expired.
		/// </summary>
		private void SetFlags(int flags)
		{
			IsRevoked = (flags & 1) == 1;
			IsExpired = (flags & 2) == 2;
			IsDefault = (flags & 4) == 4;
		}

		/// <summary>
		/// Mode 5 runs only the binary check, mode 6 runs only the trust check, and mode 7 runs
		/// both, binary first. `IsTrusted` is set by `AppendIntValue` when status is 0.
		/// </summary>
		private void CheckMode(int mode)
		{
			if (mode == 5 || mode == 7)
			{
				if (IsBinary && !state.AllowBinary)
				{
					throw new AppException(143, MelmeTro.core.ConnectionOption.DecodeString(4, 1116075578, 5));
				}
			}
			if (mode == 6 || mode == 7)
			{
				if (isReady && !IsTrusted)
				{
					throw new AppException(142, MelmeTro.core.ConnectionOption.DecodeString(mode, 1116075610, 5));
				}
			}
		}

		public override void Process(string name, string value, string[] values)
		{
			AppendNameValues(name, value, values);
		}

		/// <summary>
		/// A dirty writer must be locked, otherwise error 508 is thrown before any output. Progress
		/// is reported as chunk kind 1 with flags[0] carrying the dirty state. Comment is cleared
		/// after copying so the same bytes are not sent twice.
		/// </summary>
		public void SendChunks(ByteBuffer6 output)
		{
			if (isDirty)
			{
				if (!IsLocked)
				{
					throw new AppException(508, MelmeTro.Formatters.toitalic.DecodeString(991508326, '%', 1));
				}
				bool[] flags = new bool[1];
				flags[0] = isDirty;
				int percent = AddProgress(0L);
				ForwardProgress(state.BytesProcessed, percent, 1, flags);
			}
			output.AppendBuffer(Comment);
			Comment.Clear();
		}

		/// <summary>
		/// flags[0] is true when the input is empty. Recipient is cleared only when
		/// `TryAdvanceProgress` returns true, so otherwise the data keeps accumulating across
		/// calls.
		/// </summary>
		public void ReadChunks(ByteBuffer6 input)
		{
			if (!IsLoaded)
			{
				throw new AppException(508, StringResolver.DecodeString(3L, null, 994115279, 2));
			}
			Recipient.Append(input.GetBytes(), input.GetLength());
			bool[] flags = new bool[1];
			flags[0] = input.GetLength() <= 0;
			int percent = AddProgress(0L);
			if (TryAdvanceProgress(Recipient.GetLength(), state.BytesProcessed, percent, 2, flags))
			{
				Recipient.Clear();
			}
		}

		/// <summary>
		/// The loop reads 128 KiB blocks until `Read` returns 0 or less. An `IOException` becomes
		/// error 115, with the exception message appended.
		/// </summary>
		private static void CopyStream(ByteStream source, ByteBuffer6 target)
		{
			byte[] chunk = new byte[131072];
			try
			{
				int count;
				while ((count = source.Read(chunk)) > 0)
				{
					target.Append(chunk, count);
				}
			}
			catch (IOException ex)
			{
				throw new AppException(115, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 0, '#', 279023686), AppException.GetMessage(ex), 892, 874));
			}
		}

		/// <summary>
		/// The log line shows the raw value, but only a padded copy of value is forwarded; name is
		/// passed unchanged.
		/// </summary>
		public void AppendNameValues(string name, string value, string[] values)
		{
			ByteBuffer6 escaped = new ByteBuffer6();
			ByteBuffer6 message = new ByteBuffer6();
			message.SetText(MelmeTro.core.ConnectionOption.DecodeString(8, 1116077456, 6));
			message.AppendText(name);
			message.AppendText(MelmeTro.Formatters.toitalic.DecodeString(991506439, ':', 6));
			message.AppendText(value);
			message.AppendText(MelmeTro.core.ConnectionOption.DecodeString(3, 1116023026, 8));
			WriteStageTwo(message.GetText());
			escaped.SetText(value);
			CryptoHelpers2.PadBuffer(escaped);
			ForwardKeyPassphrase(name, escaped.GetText(), values);
		}

		/// <summary>
		/// Unlike `AppendNameValues`, here the name is padded and the value is forwarded as given.
		/// </summary>
		public void AppendPair(string name, string value)
		{
			ByteBuffer6 escaped = new ByteBuffer6();
			ByteBuffer6 message = new ByteBuffer6();
			message.SetText(MelmeTro.core.MIMEPart.DecodeString(null, 6, '\u00BA', 279027315));
			message.AppendText(name);
			message.AppendText(MelmeTro.core.MIMEPart.DecodeString(null, 6, '\u0099', 279025769));
			message.AppendText(value);
			message.AppendText(StringResolver.DecodeString(13L, null, 994163249, 7));
			WriteStageTwo(message.GetText());
			escaped.SetText(name);
			CryptoHelpers2.PadBuffer(escaped);
			ForwardRecipientInfo(escaped.GetText(), value);
		}

		public void AppendTriple(string name, string first, string second)
		{
			ByteBuffer6 escaped = new ByteBuffer6();
			ByteBuffer6 message = new ByteBuffer6();
			message.SetText(ReturnValueCommand.DecodeTableEntry(1079318617, 12, 2, 1L));
			message.AppendText(name);
			message.AppendText(MelmeTro.core.MIMEPart.DecodeString(null, 8, '\u0094', 279027361));
			message.AppendText(first);
			message.AppendText(MelmeTro.core.MIMEPart.DecodeString(null, 8, '\u00D3', 279025767));
			message.AppendText(second);
			message.AppendText(StringResolver.DecodeString(6L, null, 994163250, 4));
			WriteStageTwo(message.GetText());
			escaped.SetText(name);
			CryptoHelpers2.PadBuffer(escaped);
			ForwardSignatureInfo(escaped.GetText(), first, second);
		}

		/// <summary>
		/// Statuses 0 to 2 add a status word to the log line, and other values add none. Status 0
		/// also sets `IsTrusted`, which later lets modes 6 and 7 pass `CheckMode`.
		/// </summary>
		public void AppendIntValue(string name, int status)
		{
			ByteBuffer6 escaped = new ByteBuffer6();
			ByteBuffer6 message = new ByteBuffer6();
			message.SetText(StringResolver.DecodeString(1L, null, 994115352, 0));
			message.AppendText(name);
			message.AppendText(MelmeTro.core.ConnectionOption.DecodeString(status, 1116027229, 2));
			switch (status)
			{
				case 0:
					message.AppendText(MelmeTro.core.MIMEPart.DecodeString(null, 4, '!', 279027377));
					IsTrusted = true;
					break;
				case 1:
					message.AppendText(ResponseParser.DecodeStringFromTable(4, 851915309, '\u00F8'));
					break;
				case 2:
					message.AppendText(ResponseParser.DecodeStringFromTable(1, 851915318, 'e'));
					break;
			}
			WriteStageTwo(message.GetText());
			escaped.SetText(name);
			CryptoHelpers2.PadBuffer(escaped);
			ForwardVerificationStatus(escaped.GetText(), status);
		}

		/// <summary>
		/// The error is logged from level 1 upward and is always fired, whatever the log level.
		/// </summary>
		public void RaiseError(int code, string description)
		{
			ByteBuffer6 message = new ByteBuffer6();
			message.SetText(ResponseParser.DecodeStringAlternate(0, 333564674, '\u0005'));
			message.AppendInt(code);
			message.AppendText(ResponseParser.DecodeStringFromTable(7, 851960287, '!'));
			message.AppendText(description);
			WriteStageOne(message.GetText());
			FireError(code, description);
		}
	}
}
