using System;

namespace DataAccess
{
	internal sealed partial class ColumnReader2 : SocketTransfer
	{
		public string ResolveTarget()
		{
			try
			{
				if (UserAgent.Length <= 0)
					return Cursor.GetString(Buffer7.ToArray());
				return StringDecoder.DecodeWithCharset(Buffer7.ToArray(), LookupPairValue(UserAgent));
			}
			catch (Exception ex)
			{
				AppException error = new AppException(ex);
				FireError(error.GetCode(), error.GetDescription());
				return StringDecoder.DecodeWithCharset(Buffer7.ToArray(), null);
			}
		}

		public void SetCommand(string command)
		{
			Buffer7.AppendAllBytes(Cursor.GetBytes(command == null ? "" : command));
			UserAgent = "";
		}

		public void SetFlags2(bool v)
		{
			state.Secure = v;
			state.Visible = v;
		}

		public bool GetFlag()
		{
			return state.Secure;
		}

		public void SetActive6(bool v)
		{
			IsSynchronous = v;
		}

		public bool IsActive7()
		{
			return IsSynchronous;
		}

		public bool GetEnabled()
		{
			return state.Compress;
		}

		public void SetEnabled(bool v)
		{
			state.Compress = v;
		}

		public void SetName2(string rootpath)
		{
			Accept = rootpath == null ? "" : rootpath;
		}

		public string GetTitle()
		{
			return Origin;
		}

		public void SetTitle(string filename)
		{
			Origin = filename == null ? "" : filename;
		}

		public int GetRowCount2()
		{
			return Count;
		}

		public string GetVersion()
		{
			return state.Path;
		}

		public void SetValue(string rootpath)
		{
			if (rootpath == null)
			{
				rootpath = "";
			}
			else
			{
				while (StringMatcher3.Matches<string, string>(rootpath, ReturnValueCommand.DecodeTableEntry(1079457834, 30, 7, 6L), 'Ƽ', 'ǜ'))
				{
					int end = rootpath.Length;
					if (rootpath[end - 1] != ')')
						break;
					end--;
					rootpath = StringDecoder.Substring(rootpath, 1, end);
				}
			}
			state.Path = rootpath;
		}

		public bool IsReady3()
		{
			return state.AllowNulls;
		}

		public string GetOwner()
		{
			return state.Domain;
		}

		public void SetReady3(bool v)
		{
			state.AllowNulls = v;
		}

		public string GetAlias()
		{
			return state.Format;
		}

		public void SetAlias(string filename)
		{
			state.Format = filename == null ? "" : filename;
		}

		protected internal override string DecodeBytes(byte[] data, int offset, int count)
		{
			if (Cursor.GetCharset() != null && Cursor.GetCharset().Length > 0)
				return Cursor.GetString(data, offset, count);
			else
				return base.DecodeBytes(data, offset, count);
		}

		protected internal override int GetCodePage()
		{
			return 0;
		}

		protected internal string Normalize2(string id)
		{
			return id;
		}

		internal override void FinishSend()
		{
			try
			{
				transport.SetBusy(true);
				if (state.IdeaCipher == 21 || state.IdeaCipher == 22)
				{
					base.FinishSend();
					return;
				}
				TextBuffer response = new TextBuffer();
				while (true)
				{
					base.FinishSend();
					response.Append(base.DecodedText);
					if (!StringMatcher3.Matches<string, string>(base.DecodedText, ResponseParser.DecodeStringAlternate(0, 333518264, 'ª'), 'Ǘ', 'ƶ'))
						break;
					int start = BufferEncoder.FindLastIndex<string, string>(base.DecodedText, nsoftware.IPWorks.ECertMgr.DecodeString(11, 7, 675264714), 757, 726) + 1;
					int length = execmodel.ExistsExecutor.Evaluate<string>(StringDecoder.Substring(base.DecodedText, start, base.DecodedText.Length - 1), 'Ŭ', 'ř');
					response.Append(DaemonDataSourceFactory.ResolveName('á', 4, 1485138186, typeof(Subsystem.Strings)));
					Slots[1].ExpectedLength = length;
					if (length <= 0)
						continue;
					if (state.IdeaCipher != 19)
						OnProgress(1);
					SetPayload(DataChannelBase.EmptyBytes);
					lock (Payload)
					{
						int received = 0;
						while (received < length)
						{
							int remaining = TableBuilder.ComputeSlot(length - received, GetTimeout2(), 583, 'Ȧ');
							transport.SetReadLimit(remaining);
							SetTransportEnabled(true);
							ProcessIncoming();
							if (base.Buffer.GetPosition() > 0)
							{
								int chunkSize = TableBuilder.ComputeSlot(remaining, base.Buffer.GetPosition(), 84, '5');
								received += chunkSize;
								string chunk = base.Buffer.GetText(0, chunkSize);
								base.Buffer.RemoveRange(0, chunkSize);
								if (state.IdeaCipher != 19)
									RaiseTransfer(1, received, chunk);
								response.Append(chunk);
							}
						}
						SetTransportEnabled(false);
					}
					if (state.IdeaCipher != 19)
						OnEnd(1);
					transport.SetReadLimit(0);
					SetPayload(DataChannelBase.CrLfBytes);
				}
				base.DecodedText = response.ToText();
			}
			finally
			{
				transport.SetBusy(false);
			}
		}

		internal static long ParseLongOrZero(string text)
		{
			try
			{
				return LongParseTask.ParseLong<string>(text, 557, 515);
			}
			catch (Exception ex)
			{
				return 0;
			}
		}

		private string BuildPath(string path, string root)
		{
			SqlArgumentParser parser = new SqlArgumentParser(path, true);
			while (parser.HasMore())
			{
				string key = parser.ReadText();
				if (!parser.HasMore())
					return ResponseParser.DecodeStringAlternate(0, 333513042, '/');
				string value = parser.ReadText();
				if (StringDecoder.EqualsIgnoreCase(key, root))
					return ParseMailbox(value);
			}
			return ResponseParser.DecodeStringAlternate(6, 333513044, 'Å');
		}

		private string ReadValue(string path)
		{
			string clause = null;
			TextBuffer result = new TextBuffer();
			SqlArgumentParser parser = new SqlArgumentParser(path, true);
			while (parser.HasMore() && (clause == null || StringMatcher3.Matches<string, string>(clause, ReturnValueCommand.DecodeTableEntry(1079457833, 15, 4, 7L), 'Ĵ', 'Ŕ')))
				clause = parser.ParseClause(false);
			if (clause != null)
				SqlArgumentParser.ReadQuoted(clause, 0, result);
			return result.ToText();
		}
	}
}
