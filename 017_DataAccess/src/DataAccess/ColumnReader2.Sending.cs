using EvdeFen.Functions;
using EvdeFen.Sql;
using execmodel;
using MelmeTro.core;
using TDS.Core;

namespace DataAccess
{
	internal sealed partial class ColumnReader2 : SocketTransfer
	{
		/// <summary>
		/// Sends the text line by line and records each line as a name/value entry; writing only
		/// happens while connected and the stop check passes.
		/// </summary>
		private void ProcessQuery(string CmdText)
		{
			if (CmdText == null)
			{
				return;
			}
			if (ExistsExecutor.GetLength<string>(UPPER.TrimText<string>(CmdText, 842, 778), '8', '\f') == 0)
			{
				return;
			}
			if (SmpSessionTable.KeysEqual<string, string>(UPPER.TrimText<string>(CmdText, 121, 57), StringResolver.DecodeString(3L, null, 994087101, 8), 'ʐ', '˾'))
			{
				return;
			}
			// Running byte count for progress; each line adds its length plus two for the CRLF
			// written after it.
			int transferred = 0;
			if (this.isConnected2 && base.GetStopRequested())
			{
				// Announces the expected total as the text length plus four, which leaves room for
				// line endings beyond the text itself.
				Slots[1].Size = ExistsExecutor.GetLength<string>(CmdText, 'x', 'L') + 4;
				this.OnProgress(1);
			}
			string[] lines = (string[])StringDecoder.SplitStringSimple(StringDecoder.EncodeLabel(CmdText) as string, DaemonDataSourceFactory.ResolveName('\u0094', 7, 1485138185, typeof(ICounterSource)));
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i];
				if (this.isConnected2 && base.GetStopRequested())
				{
					try
					{
						this.WriteAll(StringDecoder.GetBytes(line, StringUtil.GetEncoding()), DataChannelBase.CrLfBytes);
					}
					catch (AppException ex)
					{
						this.ReportException(ex);
						this.AssignError(ex);
					}
					// Adds two for the CRLF appended by WriteAll, so the count matches what went
					// on the wire.
					transferred += ExistsExecutor.GetLength<string>(line, 'Ö', 'â') + 2;
					RaiseTransfer(1, transferred, QueryPreparationStatement.ConcatenateValues<string, string>(line, DaemonDataSourceFactory.ResolveName('±', 5, 1485138187, typeof(ENDSWITH)), 231, 241));
				}
				// Default name, used when the line has no separator or starts with a classified
				// character.
				string name = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0013');
				string value = line;
				if (!TDS_ENVCHANGE.ClassifyCharacter(SqlMergeUpdateSpec.CharAt<string>(line, 0, 'Ƣ', 460), 926, 'Ώ'))
				{
					int index = IndexEncoder.IndexOfSequence<string, string>(line, ResponseParser.DecodeStringFromTable(8, 851956702, 'õ'), 880, 879);
					// A separator at position zero gives an empty name, so it is split only when
					// index is positive.
					if (index > 0)
					{
						// The name is everything before the separator, and the value is everything
						// after it with the separator dropped.
						name = StringDecoder.Substring(value, 0, index);
						value = StringDecoder.SubstringFrom(value, index + 1);
					}
					else if (index == 0 && this.isDone)
					{
						// With a leading separator and isDone set, the rest of the line becomes
						// the name and the value takes a fixed default.
						name = UPPER.TrimText<string>(StringDecoder.SubstringFrom(value, index + 1), 573, 637);
						value = ResponseParser.DecodeStringAlternate(3, 333513041, 'Ò');
					}
				}
				string mailbox = this.ParseMailbox(value);
				this.AddMessageEntry(name, mailbox, SmpSessionTable.KeysEqual<string, string>(mailbox, UPPER.TrimText<string>(value, 668, 732), 'æ', '\u0088'));
			}
			if (this.isConnected2 && base.GetStopRequested())
			{
				try
				{
					// An empty line followed by CRLF ends the message, which is why two more bytes
					// are counted.
					this.WriteAll(DataChannelBase.EmptyBytes, DataChannelBase.CrLfBytes);
				}
				catch (AppException ex)
				{
					this.ReportException(ex);
					this.AssignError(ex);
				}
				transferred += 2;
				RaiseTransfer(1, transferred, DaemonDataSourceFactory.ResolveName('²', 7, 1485138185, typeof(Community.CsharpSqlite.Sqlite3.smdxCommit)));
				this.OnEnd(1);
			}
		}

		/// <summary>
		/// SerializeType 1 converts the text directly; any other mode runs it through the provider.
		/// A provider failure yields an empty array rather than an exception.
		/// </summary>
		private byte[] ReadPayload(int SerializeType, string cmdText)
		{
			if (SerializeType == 1)
			{
				return StringDecoder.ToBytesFromText(cmdText);
			}
			this.state.Provider.SetActive5(false);
			this.state.Provider.SetOutputBytes(StringUtil.ToBytes(cmdText));
			this.state.Provider.SetPosition(SerializeType);
			try
			{
				this.state.Provider.GetKeepAlive();
			}
			catch (AppException)
			{
				return DataChannelBase.EmptyBytes;
			}
			return this.state.Provider.GetActive() as byte[];
		}

		private void SendCommand(string cmdText, int rbstatmentType)
		{
			byte[] ojb = null;
			bool appendLineBreak = true;
			try
			{
				string encoding = ResponseParser.DecodeStringAlternate(1, 333513043, 'I');
				// With a secure state and cipher 21, the encoding name comes from instance fields
				// instead of the default.
				if (this.state.Secure && this.state.IdeaCipher == 21)
				{
					encoding = this.state.Visible ? this.UserName4 : this.Label6;
				}
				if (encoding != null && ExistsExecutor.GetLength<string>(encoding, '/', '\u001B') > 0)
				{
					if (StringDecoder.EqualsIgnoreCase(encoding, DaemonDataSourceFactory.ResolveName('a', 7, 1485166026, typeof(MIRORELLocalizedException))))
					{
						ojb = this.ReadPayload(2, cmdText);
						// No line break is added when the encoded text already ends with the
						// terminator.
						appendLineBreak = !StringMatcher2.EndsWithText<string, string>(cmdText, ResponseParser.DecodeStringAlternate(0, 333513747, '('), '̑', 'Ͱ');
					}
					else if (StringDecoder.EqualsIgnoreCase(encoding, TDS_Token.DecodeCachedString(typeof(PsClientEventAdapter), 5, 1094141030)))
					{
						ojb = this.ReadPayload(1, cmdText);
						// Mode-1 payloads are sent as they are, with no trailing CRLF.
						appendLineBreak = false;
					}
					else if (!StringDecoder.EqualsIgnoreCase(encoding, TDS_Token.DecodeCachedString(typeof(JsonParser), 6, 1094141036))
						&& !StringDecoder.EqualsIgnoreCase(encoding, ResponseParser.DecodeStringAlternate(8, 333540453, '\u0088'))
						&& !StringDecoder.EqualsIgnoreCase(encoding, MIMEPart.ResolveText(null, 6, '\u008B', 278969580)))
					{
						FireError(317, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079328207, 30, 4, 4L), encoding, TDS_Token.DecodeCachedString(typeof(EncodingKeySource), 0, 1094186477), '̃', 873));
					}
				}
			}
			catch (AppException ex)
			{
				this.AssignError(ex);
				this.ReportException(ex);
				return;
			}
			// With no recognised encoding, the raw text bytes are sent.
			if (ojb == null)
			{
				ojb = StringUtil.ToBytes(cmdText);
			}
			if (appendLineBreak)
			{
				byte[] array = new byte[ojb.Length + 2];
				TimeHelper.CopyBlock(ojb, 0, array, 0, ojb.Length);
				TimeHelper.CopyBlock(DataChannelBase.CrLfBytes, 0, array, ojb.Length, 2);
				ojb = array;
				// Keeps the reported text in step with the bytes by appending the same line
				// ending.
				cmdText = QueryPreparationStatement.ConcatenateValues<string, string>(cmdText, DaemonDataSourceFactory.ResolveName('Æ', 5, 1485138187, typeof(ConstantColumnNormalizer)), 878, 888);
			}
			if (base.GetStopRequested())
			{
				try
				{
					this.WriteAll(ojb, DataChannelBase.EmptyBytes);
				}
				catch (AppException ex)
				{
					this.ReportException(ex);
					this.AssignError(ex);
				}
			}
			else
			{
				// When the stop check fails, the bytes are buffered instead of written.
				this.Buffer7.WriteAll(ojb);
			}
			RaiseTransfer(1, rbstatmentType, cmdText);
		}
	}
}
