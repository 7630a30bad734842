/*
 * Builds the command and status strings this socket transfer sends, and routes outgoing commands
 * and incoming responses through state.Provider whenever IsLocked2 is set. It collects name/value
 * pairs in Rows, which FormatMessageList later joins into one string, and collects raw bytes in
 * Buffer7. The base class's transfer callbacks are forwarded to eventSink, and each raise method
 * does nothing while eventSink is null. OnDataIn either hands decoded text to the listener or
 * counts down a transport byte counter, depending on state.IdeaCipher.
 */
using System.Net.Sockets;
using System.IO;
using nsoftware.core;

namespace DataAccess
{
	internal sealed partial class ColumnReader2 : SocketTransfer
	{
		/// <summary>
		/// Ids 24 and 25 each append their own decoded suffix, then combine a value derived from
		/// commandId with the normalized Host4. Any other id appends SourceName, a separator and
		/// the normalized TargetName only when ParseOrLength on SourceName is nonzero. Otherwise
		/// the decoded base string is returned unchanged.
		/// </summary>
		private string FormatCommand(int commandId)
		{
			string command = ResponseParser.DecodeStringAlternate(4, 333513046, '7');
			if (commandId == 24 || commandId == 25)
			{
				if (commandId == 24)
				{
					command = QueryPreparationStatement.ConcatenateValues<string, string>(command, ResponseParser.DecodeStringFromTable(8, 851954612, 'S'), 76, 90);
				}
				else
				{
					command = QueryPreparationStatement.ConcatenateValues<string, string>(command, MelmeTro.core.ConnectionOption.DecodeString(14, 1116017351, 4), 531, 517);
				}
				command = ConditionNormalizer2.ConcatOrReplace<string, string, string>(command, nsoftware.IPWorks.ECertMgr.Ⴍ(commandId, 5, 675237238), Normalize(Host4), 'ŷ', 285);
			}
			else if (execmodel.ExistsExecutor.ParseOrLength<string>(SourceName, '͜', 'ͨ') != 0)
			{
				command = command + SourceName + ReturnValueCommand.DecodeTableEntry(1079453762, 6, 5, 0L) + Normalize(TargetName);
			}
			return command;
		}

		private string ReadResponse(string response)
		{
			// Quoting always happens, even when IsLocked2 is false and no provider step follows.
			response = SqlArgumentParser.QuoteValue(response, true);
			if (!IsLocked2)
			{
				return response;
			}
			try
			{
				response = state.Provider.ႥႨႰ(response);
			}
			catch (System.IO.IOException e)
			{
				// IOException from the provider is rewrapped as AppException, so callers handle
				// one exception type.
				throw new AppException(e);
			}
			return response;
		}

		private string SendCommand(string command)
		{
			// Same as ReadResponse but without quoting, so an unlocked command passes through
			// exactly as given.
			if (IsLocked2)
			{
				try
				{
					command = state.Provider.ႥႨႥ(command);
				}
				catch (System.IO.IOException e)
				{
					throw new AppException(e);
				}
			}
			return command;
		}

		private void BuildMailboxStatus()
		{
			// Validate2 runs only when ParseOrLength on state.Path is positive.
			if (execmodel.ExistsExecutor.ParseOrLength<string>(state.Path, 'ʧ', 'ʓ') > 0)
			{
				Validate2();
			}
			Alias2 = ResponseParser.DecodeStringAlternate(4, 333513046, '\u0010');

			// The prefix and the separator in the next statement are each chosen by matching
			// GetVersion() against a different decoded value.
			string prefix = StringMatcher3.Matches<string, string>(GetVersion(), ReturnValueCommand.DecodeTableEntry(1079457829, 15, 8, 4L), 'ϝ', 'ν')
				? ResponseParser.DecodeStringAlternate(1, 333513043, '-')
				: ReturnValueCommand.DecodeTableEntry(1079457836, 16, 1, 5L);
			string location = ConditionNormalizer2.ConcatOrReplace<string, string, string>(prefix, state.Path,
				StringMatcher3.Matches<string, string>(GetVersion(), MelmeTro.core.ConnectionOption.DecodeString(1, 1116023026, 8), 'Q', '0')
					? ResponseParser.DecodeStringAlternate(5, 333513047, 'Ð')
					: MelmeTro.core.ConnectionOption.DecodeString(2, 1116023032, 2),
				'̷', 861);

			// GetServerName() is called twice, and a resolved name is used when its ParseOrLength
			// is not positive.
			string server = execmodel.ExistsExecutor.ParseOrLength<string>(GetServerName(), 'Ǯ', 'ǚ') > 0
				? GetServerName()
				: DaemonDataSourceFactory.ResolveName('±', 6, 1485140385, typeof(execmodel.BaseValue.ObjectOperand));

			string target;
			// The target takes filePath first when GetPathValue() is positive, then
			// defaultCharset, then a decoded default.
			if (execmodel.ExistsExecutor.ParseOrLength<string>(GetPathValue(), 'ǭ', 'Ǚ') > 0)
			{
				target = filePath;
			}
			else if (execmodel.ExistsExecutor.ParseOrLength<string>(defaultCharset, 'R', 'f') > 0)
			{
				target = defaultCharset;
			}
			else
			{
				target = MelmeTro.Formatters.toitalic.Ⴃ(991559039, '\u007F', 3);
			}

			// attemptCount stays 30 only while Write runs. There is no finally, so an exception
			// from Write leaves it at 30.
			attemptCount = 30;
			string command = state.AllowNulls ? StringResolver.DecodeString(4L, null, 994087185, 6) : StringResolver.DecodeString(11L, null, 994087193, 1);
			// The payload is location, separator, server, separator and target, in that order.
			Write(command, string.Concat(new string[]
			{
				location,
				ReturnValueCommand.DecodeTableEntry(1079453760, 0, 7, 8L),
				server,
				ReturnValueCommand.DecodeTableEntry(1079453762, 16, 5, 10L),
				target
			}));
			attemptCount = 0;
		}

		internal string FormatMessageList(bool quoted)
		{
			string result = ResponseParser.DecodeStringAlternate(5, 333513047, '»');
			// An empty Rows returns the decoded starting string. Each item is cast to
			// KeyValueEntry, so any other item type throws InvalidCastException.
			for (int i = 0; i < Rows.CountItems(); i++)
			{
				KeyValueEntry item = (KeyValueEntry)Rows.GetItem(i);
				if (quoted)
				{
					// In quoted form, name plus separator and the value go through StringUtil.ႭႨ
					// before being folded into the result.
					result = ConditionNormalizer2.ConcatOrReplace<string, string, string>(result,
						StringUtil.ႭႨ(QueryPreparationStatement.ConcatenateValues<string, string>(item.GetName(), MelmeTro.core.MIMEPart.Ⴃ(null, 0, '¤', 278957394), 605, 587), item.GetValue(), 72),
						DaemonDataSourceFactory.ResolveName('£', 7, 1485138185, typeof(execmodel.VariableBoundary.LessOrEqualEqual)),
						'Ï', 165);
				}
				else
				{
					result = nsoftware.IPWorksSSH.ESExec.ConcatValues(new string[]
					{
						result,
						item.GetName(),
						MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u001D', 278957392),
						item.GetValue(),
						DaemonDataSourceFactory.ResolveName('ð', 2, 1485138188, typeof(MelmeTro.core.NextResultToken))
					}, 640, 675);
				}
			}
			return result;
		}

		private string ParseMailbox(string mailbox)
		{
			mailbox = NormalizeText(mailbox);
			// Input that ParseOrLength rates zero or below after NormalizeText yields a decoded
			// default instead of the mailbox.
			if (execmodel.ExistsExecutor.ParseOrLength<string>(mailbox, 'Ϸ', 'σ') <= 0)
			{
				return ResponseParser.DecodeStringAlternate(2, 333513040, '7');
			}
			if (IsSynchronous)
			{
				return QueryParser3.Extract(StringUtil.ႠႷ(mailbox));
			}
			return mailbox;
		}

		public void WriteBytes4(byte[] data)
		{
			WriteBuffer5(data, true);
		}

		public void WriteBuffer5(byte[] data, bool complete)
		{
			// Bytes are always appended. UserAgent is set only when complete is true.
			Buffer7.AppendAllBytes(data);
			if (complete)
			{
				UserAgent = ResponseParser.DecodeStringAlternate(7, 333513045, '\u0015');
			}
		}

		public byte[] ReadBuffer2()
		{
			return Buffer7.ToArray();
		}

		public override void OnDataIn(byte[] data, bool endOfLine)
		{
			// The base call runs first, so DecodedText is already filled before the checks below.
			base.OnDataIn(data, endOfLine);
			if (state.IdeaCipher == 53)
			{
				if (base.DecodedText != null)
				{
					// The single-element array lets the handler report cancellation back to this
					// method.
					bool[] cancel = new bool[1];
					try
					{
						RaiseIdleInfo(base.DecodedText, cancel);
					}
					finally
					{
						// Clearing in finally means each text is raised once, even if the handler
						// throws. Cancel then calls GetWorkerThread, otherwise the transport is
						// re-enabled.
						base.DecodedText = null;
						if (cancel[0])
						{
							GetWorkerThread();
						}
						else
						{
							SetTransportEnabled(true);
						}
					}
				}
			}
			else if (transport.ႷႷႨ() > 0)
			{
				// The counter drops by each chunk's length and the transport is disabled on
				// exactly zero. For example, 100 minus 60 leaves 40, and minus 40 leaves 0, which
				// disables it.
				transport.ႷႤႷ(transport.ႷႷႨ() - data.Length);
				if (transport.ႷႷႨ() == 0)
				{
					SetTransportEnabled(false);
				}
			}
		}

		public void RaiseIdleInfo(string message, bool[] cancel)
		{
			if (eventSink != null)
			{
				eventSink.FireIdleInfo(message, cancel);
			}
		}

		public override void OnConnectionStatus(string connectionEvent, int statusCode, string description, string detail)
		{
			if (eventSink != null)
			{
				// Only the first three arguments are forwarded, and detail is dropped.
				eventSink.FireConnectionStatus(connectionEvent, statusCode, description);
			}
		}

		public override void OnProgress(int direction)
		{
			if (eventSink != null)
			{
				eventSink.FireStartTransfer(direction);
			}
		}

		public override void OnEnd(int direction)
		{
			if (eventSink != null)
			{
				eventSink.FireEndTransfer(direction);
			}
		}

		public void RaiseHeader(string field, string value)
		{
			if (eventSink != null)
			{
				eventSink.FireHeader(field, value);
			}
		}

		private void AddMessageEntry(string name, string value, bool flag)
		{
			// A pair whose name ParseOrLength rates zero is a continuation. It extends the last
			// entry when Rows is non-empty and selectedIndex is -1 or not yet exceeded by the
			// count.
			bool appendToLast = execmodel.ExistsExecutor.ParseOrLength<string>(name, 'Μ', 'Ψ') == 0
				&& Rows.CountItems() > 0
				&& (selectedIndex == -1 || Rows.CountItems() <= selectedIndex);
			if (appendToLast)
			{
				((KeyValueEntry)Rows.PeekLast()).AppendValueWhen(value, flag);
			}
			else
			{
				// A new entry is added only for a positive name, and only while selectedIndex is
				// -1 or still above the count. For example, selectedIndex 2 with 2 rows skips the
				// entry.
				bool skip = execmodel.ExistsExecutor.ParseOrLength<string>(name, 'ǧ', 'Ǔ') <= 0
					|| (selectedIndex != -1 && Rows.CountItems() >= selectedIndex);
				if (!skip)
				{
					Rows.AppendItem(new KeyValueEntry(name, value));
				}
			}
			// The header event fires for every call, whether the pair was stored, merged or
			// skipped.
			RaiseHeader(name, value);
		}

		public override void OnStatus(int direction, string message)
		{
			// Tick(0) runs even when no sink is attached.
			Tick(0);
			if (eventSink != null)
			{
				eventSink.FirePITrail(direction, message);
			}
		}

		public void RaiseMailboxAcl(string mailbox, string user, string rights)
		{
			if (eventSink != null)
			{
				eventSink.FireMailboxACL(mailbox, user, rights);
			}
		}
	}
}
