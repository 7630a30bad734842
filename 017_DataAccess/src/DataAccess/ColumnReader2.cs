using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace DataAccess
{
	internal sealed partial class ColumnReader2 : SocketTransfer
	{
		public void GetWorkerThread()
		{
			if (this.state.IdeaCipher == 0)
			{
				return;
			}
			if (this.state.IdeaCipher != 53)
			{
				throw new AppException(311, MelmeTro.core.ConnectionOption.DecodeString(4, 1116067226, 0));
			}
			this.WriteFields(MelmeTro.core.ConnectionOption.DecodeString(8, 1116065007, 7), null, null, null, false);
			this.SetTransportEnabled(false);
			this.state.IdeaCipher = 0;
			if (this.state.IsReadOnly)
			{
				try
				{
					((ProtocolSession2)this).FlushResults(false, false);
				}
				catch (AppException)
				{
				}
			}
		}

		public void GetStatusText()
		{
			this.SetCount(10);
		}

		public void GetKeepAlive()
		{
			this.SetCount(12);
		}

		public void PumpWorker()
		{
			this.SetCount(14);
		}

		public void GetActive()
		{
			this.SetCount(2);
		}

		public void GetStopRequested()
		{
			this.SetCount(11);
		}

		public void GetStatusMessage()
		{
			this.SetCount(6);
		}

		public void GetCounter()
		{
			this.SetCount(7);
		}

		public void Reset()
		{
			this.SetCount(27);
		}

		public void SetCommandText(string a)
		{
			this.userName = a;
			this.SetCount(32);
		}

		public void Validate()
		{
			this.SetCount(31);
		}

		public void CompareIgnoreCase(string a, string b)
		{
			this.userName = a;
			this.password = b;
			this.SetCount(33);
		}

		private string ReadText2()
		{
			this.state.Enabled = true;
			string result;
			try
			{
				this.SetErrorMessage(this.defaultCharset);
				int num = IndexEncoder.IndexOfSequence<string, string>(this.Alias2, ReturnValueCommand.DecodeTableEntry(1079453766, 7, 1, 15L), 239, 240);
				if (num != -1)
				{
					num = FormulaAliasRewriter.IndexOfFrom<string, string>(this.Alias2, ReturnValueCommand.DecodeTableEntry(1079453760, 15, 7, 8L), num + 1, 395, 502);
					if (num != -1)
					{
						result = StringDecoder.SubstringFrom(this.Alias2, num + 1);
					}
					else
					{
						result = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0086');
					}
				}
				else
				{
					result = ResponseParser.DecodeStringAlternate(6, 333513044, 'r');
				}
			}
			finally
			{
				this.state.Enabled = false;
			}
			return result;
		}

		public void Rewind()
		{
			this.SetCount(3);
		}

		public void Seek()
		{
			this.SetCount(5);
		}

		public void Skip()
		{
			this.SetCount(13);
		}

		public void Flush7()
		{
			this.SetCount(20);
		}

		public void Bind()
		{
			this.state.Password = ResponseParser.DecodeStringAlternate(1, 333513043, 'Þ');
			this.Description = ResponseParser.DecodeStringAlternate(5, 333513047, 'y');
			this.SetCount(19);
		}

		public void SetServerAddress(string a)
		{
			if (!this.state.Compress && execmodel.ExistsExecutor.ParseOrLength<string>(this.HostName2, '\u0339', '\u030D') > 0)
			{
				object obj = new FileLocator(this.HostName2);
				if (((FileLocator)obj).HasFile())
				{
					throw new AppException(318, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'b', 278952278));
				}
			}
			this.SetName2(a);
			if (this.state.Secure)
			{
				this.Label6 = ResponseParser.DecodeStringAlternate(8, 333513050, '-');
				this.Description = ResponseParser.DecodeStringAlternate(8, 333513050, '´');
				this.SetCount(50);
			}
			try
			{
				if (base.GetStopRequested() && this.isConnected2)
				{
					try
					{
						if (execmodel.ExistsExecutor.ParseOrLength<string>(this.HostName2, '±', '\u0085') != 0)
						{
							this.SetStreamLength(0L);
						}
					}
					catch (AppException ex)
					{
						this.ReportException(ex);
						this.AssignError(ex);
					}
					this.RunPipeline(51, a);
				}
				this.SetCount(22);
			}
			finally
			{
				base.GetStatusMessage();
			}
		}

		public void Fetch()
		{
			if (!this.state.Compress && execmodel.ExistsExecutor.ParseOrLength<string>(this.HostName2, 'Ƥ', 'Ɛ') > 0)
			{
				object obj = new FileLocator(this.HostName2);
				if (((FileLocator)obj).HasFile())
				{
					throw new AppException(318, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'b', 278952274));
				}
			}
			try
			{
				if (base.GetStopRequested() && this.isConnected2)
				{
					try
					{
						if (execmodel.ExistsExecutor.ParseOrLength<string>(this.HostName2, 'Ǐ', 'ǻ') != 0)
						{
							this.SetStreamLength(0L);
						}
					}
					catch (AppException ex)
					{
						this.ReportException(ex);
						this.AssignError(ex);
					}
					this.SetCount(20);
				}
				this.SetCount(21);
			}
			finally
			{
				base.GetStatusMessage();
			}
		}

		public void Lock()
		{
			this.SetCount(15);
		}

		public void Unlock()
		{
			this.SetCount(16);
		}

		public string SetServerName(string a)
		{
			return DateValue.ExtractParenthesizedDate(a);
		}

		public void Prepare()
		{
			this.SetCount(26);
		}

		public void Begin()
		{
			this.SetCount(1);
		}

		public void ReadText(string a)
		{
			this.Referrer = a;
			this.SetCount(8);
		}

		public void Complete()
		{
			this.SetCount(23);
		}

		public void SetErrorMessage(string a)
		{
			this.defaultCharset = ((a == null) ? ResponseParser.DecodeStringAlternate(4, 333513046, '\u0083') : a);
			this.SetCount(9);
		}

		public void Pause()
		{
			this.SetCount(4);
		}

		public void GetValueLength(string a)
		{
			this.Host4 = a;
			this.SetCount(24);
		}

		public void Resume()
		{
			this.SetCount(17);
		}

		public void Abort()
		{
			this.SetCount(25);
		}

		public void Retry()
		{
			this.SetCount(18);
		}

		public void Configure(ByteStream a)
		{
			this.SetStream(a);
			if (this.Stream != null)
			{
				this.HostName2 = ResponseParser.DecodeStringAlternate(7, 333513045, '®');
			}
		}

		public void SetStateText(string a)
		{
			this.RunPipeline(51, a);
		}

		public bool IsClosed4()
		{
			return this.state.Pooling;
		}

		public void SetConnected4(bool a)
		{
			this.state.Pooling = a;
		}

		public void SetTimeoutTicks(long a)
		{
			this.lastUid = a;
		}

		public long GetTimeoutTicks()
		{
			return this.lastUid;
		}

		public void SetRowCount(long a)
		{
			this.state.Offset = a;
		}

		public long GetRowCount()
		{
			return this.state.Offset;
		}

		public void SetDataSource(string a)
		{
			this.DatabaseName2 = ((a == null) ? ResponseParser.DecodeStringAlternate(6, 333513044, 'L') : a);
			if (!this.state.UseSsl || !StringDecoder.EqualsIgnoreCase(a, ResponseParser.DecodeStringFromTable(7, 851939169, '\u008A')))
			{
				this.SetCount(28);
				return;
			}
			this.SetCount(52);
		}

		public string GetUserName7()
		{
			return this.state.Host as string;
		}

		public void SetUserName4(string a)
		{
			this.state.Host = ((a == null) ? ResponseParser.DecodeStringAlternate(8, 333513050, '¤') : a);
		}

		public string GetResultText()
		{
			return this.state.UserName as string;
		}

		public ItemList GetParentNode()
		{
			return this.Columns as ItemList;
		}

		public ItemList GetChildNode()
		{
			return this.childNode as ItemList;
		}

		public int GetChildCount()
		{
			return this.childNode.CountItems();
		}

		public ItemList GetNodeAt()
		{
			return (ItemList)this.state.Handler;
		}

		public int GetColumnIndex()
		{
			return this.state.Handler.CountItems();
		}

		public ItemList GetNodeList()
		{
			return this.childNodes as ItemList;
		}

		public int GetNodeCount()
		{
			return this.childNodes.CountItems();
		}

		public int GetDepth()
		{
			return this.GetCount();
		}

		public void SetDepth(int a)
		{
			this.SetSessionValue(a);
		}

		public string GetCloneText()
		{
			return this.GetStoredPath();
		}

		public void SetFilePath(string a)
		{
			this.OpenTarget(a);
		}

		public string GetDataSource()
		{
			return this.UserName4 as string;
		}

		public string GetSource()
		{
			return this.folderName as string;
		}

		public int GetRecordCount()
		{
			return this.state.Timeout;
		}

		public string GetKeyName()
		{
			return this.state.Database as string;
		}

		public string GetTextValue()
		{
			return this.state.Charset as string;
		}

		public string GetServerName4()
		{
			return this.Host4 as string;
		}

		public void SetServerNameValue(string a)
		{
			this.Host4 = ((a == null) ? ResponseParser.DecodeStringAlternate(3, 333513041, '¥') : a);
		}

		public string GetSessionIdValue()
		{
			return this.Instance as string;
		}

		public ItemList GetPendingNode()
		{
			return (ItemList)this.Rows;
		}

		public string GetPayload3()
		{
			return this.FormatMessageList(this.state.Trace) as string;
		}

		public void SetStatusDetail(string a)
		{
			QueryParser3.Parse(this.Rows, a);
		}

		public string GetRawText()
		{
			return this.Query as string;
		}

		public string GetTableName()
		{
			return this.Schema as string;
		}

		public string GetKeyColumn()
		{
			return this.Catalog as string;
		}

		public string GetFallbackText()
		{
			return this.Alias as string;
		}

		public string GetFilePath()
		{
			return this.Scheme as string;
		}

		public string GetPathValue()
		{
			return this.filePath as string;
		}

		public void SetPathValue(string a)
		{
			if (a != null)
			{
				if (SmpSessionTable.KeysEqual<string, string>(a, this.filePath, 'Î', '\u00a0'))
				{
					string text;
					this.UserName4 = (text = ResponseParser.DecodeStringAlternate(2, 333513040, 'k'));
					this.Label6 = text;
				}
			}
			this.filePath = ((a == null) ? ResponseParser.DecodeStringAlternate(0, 333513042, '\u009B') : a);
		}

		public long GetOffset3()
		{
			return this.state.MaxSize;
		}

		public string GetCachedText()
		{
			return this.Cookie as string;
		}
	}
}
