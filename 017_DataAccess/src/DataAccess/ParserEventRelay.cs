using System.Collections;
using nsoftware.core;
using nsoftware.IPWorks;
using MelmeTro.core;
using MelmeTro.Formatters;
using TDS.Core;

namespace DataAccess
{
	internal sealed class ParserEventRelay : ChunkedStreamWriter, IXmlpEvents, IJsonpEvents
	{
		#region Variables / Properties.

		internal protected FileTransfer control;

		private ColumnReader3 reader;

		internal protected bool EventsEnabled = true;

		private int mode = 0;

		private SharedState.EventTarget eventTarget = new SharedState.EventTarget();

		#endregion

		static ParserEventRelay()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// The listener is set only when the owner implements IRestEvents. If it does not, every
		/// forwarding method below does nothing.
		/// </summary>
		public ParserEventRelay(object owner, object context) : base(owner, context)
		{
			if (owner is IRestEvents)
			{
				this.eventTarget.Listener = (IRestEvents)owner;
			}
			this.control = new FileTransfer(this, this.Payload);
			this.reader = new ColumnReader3(this, this.Payload);
			// An AppException during initial setup is ignored, so construction never fails for
			// that reason. State may then be partly reset.
			try
			{
				this.InitializeState();
			}
			catch (AppException)
			{
			}
		}

		#region Methods.

		/// <summary>
		/// The control and reader are disposed before the base, because both were created with this
		/// instance and its Payload.
		/// </summary>
		public override void OnDisposing(bool bln)
		{
			if (this.control != null)
			{
				this.control.Dispose();
			}
			if (this.reader != null)
			{
				this.reader.Dispose();
			}
			base.OnDisposing(bln);
		}

		/// <summary>
		/// Each recognised setting is read when the query has no separator and written otherwise. A
		/// setting that does not match any branch falls through to the base class.
		/// </summary>
		protected internal override string ReadValue(QueryParser enm)
		{
			if (enm.ContainsValue(StringResolver.DecodeString(15L, null, 994087700, 8)))
			{
				if (enm.HasNoSeparator())
				{
					string payload = this.GetPayload();
					if (payload == null)
					{
						payload = ResponseParser.DecodeStringAlternate(6, 333513044, 'Ñ');
					}
					return payload;
				}
				this.SetBlocking(enm.GetSourceValue());
				return ResponseParser.DecodeStringAlternate(8, 333513050, '\u0004');
			}
			if (enm.ContainsValue(ECertMgr.DecodeString(12, 4, 675273982)))
			{
				if (enm.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>((object)this.control.IsReady(), 'Ž', 318);
				}
				this.control.SetReady(enm.ValidateTokens());
				return ResponseParser.DecodeStringAlternate(8, 333513050, '\u0004');
			}
			// This setting only acts on write: it re-prepares the reader, and on read it just
			// returns the fixed reply.
			if (enm.ContainsValue(DaemonDataSourceFactory.ResolveName('Ô', 8, 1485155785, typeof(current_date))))
			{
				if (!enm.HasNoSeparator())
				{
					this.PrepareReader();
				}
				return ResponseParser.DecodeStringAlternate(8, 333513050, '\u0004');
			}
			if (enm.ContainsValue(MIMEPart.DecodeString(null, 4, 'ø', 278933762)))
			{
				if (enm.HasNoSeparator())
				{
					return ((SocketTransfer)this).GetStatusText();
				}
				((SocketTransfer)this).SetServerAddress(enm.GetSourceText());
				return ResponseParser.DecodeStringAlternate(8, 333513050, '\u0004');
			}
			if (enm.ContainsValue(ConnectionOption.DecodeString(10, 1116066366, 2)))
			{
				if (enm.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>((object)this.GetStatusText(), '̙', 858);
				}
				this.SetStatusCode(enm.GetCharCount());
				return ResponseParser.DecodeStringAlternate(8, 333513050, '\u0004');
			}
			return base.ReadValue(enm);
		}

		/// <summary>
		/// The mode is reset to 0 here, and both the control and reader sessions are reset after
		/// the base state is set up.
		/// </summary>
		public override void InitializeState()
		{
			this.SetContentLength(-1L);
			this.eventTarget.Text = ResponseParser.DecodeStringAlternate(3, 333513041, '\\');
			this.mode = 0;
			this.CloseWithRetry(DataChannelBase.Buffered);
			this.Run(4);
			this.SetFormattedName(ECertMgr.DecodeString(1, 0, 675280395));
			this.control.ResetState();
			this.reader.InitializeSession();
		}

		public override void OnOpen(string text)
		{
			this.ProcessInput(text, 1);
		}

		public override void OnClose(string text)
		{
			this.ProcessInput(text, 2);
		}

		public override void OnData(string text)
		{
			this.ProcessInput(text, 5);
		}

		/// <summary>
		/// runMode is 1 for open, 2 for close and 5 for data. InitializeState uses 4.
		/// </summary>
		private void ProcessInput(string text, int runMode)
		{
			// Any failure from Run is held here, so the dispatch below still runs for the same
			// input. If both steps fail, the Run failure is the one rethrown.
			AppException pending = null;
			this.SetFilter(text);
			try
			{
				this.Run(runMode);
			}
			catch (AppException ex)
			{
				pending = ex;
			}
			try
			{
				// The server name picks the path: the first match routes to the control parser,
				// the second to the reader, and anything else is forwarded to the listener as
				// plain character data.
				if (IndexEncoder.IndexOfSequence<string, string>(this.GetServerName2(), MIMEPart.DecodeString(null, 7, '«', 278958194), 358, 377) >= 0)
				{
					this.PumpWorker();
				}
				else if (IndexEncoder.IndexOfSequence<string, string>(this.GetServerName2(), TDS_Token.DecodeCachedString(typeof(SymmetricStream), 3, 1094158596), 863, 832) >= 0)
				{
					this.PrepareReader();
				}
				else
				{
					FireCharacters(StringDecoder.BuildText(this.GetRetryCount(), this.GetServerName()));
				}
			}
			catch (AppException)
			{
				if (pending == null)
				{
					throw;
				}
			}

			// The held Run failure is rethrown only after dispatch has been attempted. Moving this
			// check above the dispatch block would skip parser delivery whenever Run fails.
			if (pending != null)
			{
				throw pending;
			}
		}

		protected internal void PumpWorker()
		{
			// EventsEnabled records which parser is active. True means the control path;
			// PrepareReader sets it false. Every getter below branches on this flag, so it must be
			// set before any results are read.
			this.EventsEnabled = true;
			this.control.ResetState();
			// Modes 0 and 1 map to cursor 0, and modes 2 and 3 map to cursor 1.
			this.control.SetCursor((this.mode <= 1) ? 0 : 1);
			this.control.WriteText(StringDecoder.DecodeDefault(this.GetRetryCount()));
			// The stored text is checked only when it is non-empty. If the control accepts it, the
			// input is validated and the run is aborted with the control's tag as the message.
			if (execmodel.ExistsExecutor.GetLength<string>(this.eventTarget.Text, 'ǁ', 'ǵ') > 0)
			{
				if (this.control.TryResolve(this.eventTarget.Text))
				{
					this.control.ValidateInput(this.eventTarget.Text);
					throw new AppException(0, this.control.ReadTag());
				}
			}
		}

		private void PrepareReader()
		{
			// Clearing the flag makes later getters answer from the reader, or return empty or
			// fixed values, instead of the control.
			this.EventsEnabled = false;
			this.reader.InitializeSession();
			this.reader.SetMode(this.mode);
			this.reader.AppendText(StringDecoder.DecodeDefault(this.GetRetryCount()));
			// This mirrors the check in PumpWorker, but uses the reader. A matching query ends the
			// run with the reader's current text as the message.
			if (execmodel.ExistsExecutor.GetLength<string>(this.eventTarget.Text, 'b', 'V') > 0)
			{
				if (this.reader.IsValidQuery(this.eventTarget.Text))
				{
					this.reader.ValidateQuery(this.eventTarget.Text);
					throw new AppException(0, this.reader.ReadCurrentText());
				}
			}
		}

		public string ResolveValue(string string_0)
		{
			if (!this.EventsEnabled)
			{
				return ResponseParser.DecodeStringAlternate(3, 333513041, '\u0003');
			}
			return this.control.ReadValue(string_0);
		}

		public bool SetServerName(string string_0)
		{
			if (!this.EventsEnabled)
			{
				return this.reader.IsValidQuery(string_0);
			}
			return this.control.CanHandle(string_0);
		}

		public bool GetStatusMessage()
		{
			return this.control.IsAborted();
		}

		public void SetControlMode(bool bln)
		{
			this.control.SetAborted(bln);
		}

		public bool GetWorkerThread()
		{
			if (!this.EventsEnabled)
			{
				return this.reader.IsEncrypted4();
			}
			return this.control.IsOpen();
		}

		/// <summary>
		/// The ready state is applied to both parsers, so it still holds after a switch between
		/// them.
		/// </summary>
		public void ApplyReadyState(bool bln)
		{
			this.control.SetFlags(bln);
			this.reader.SetEncrypted(bln);
		}

		public int GetStatusText()
		{
			return this.mode;
		}

		/// <summary>
		/// Only values 0 through 3 are accepted. Anything else raises error 202 and leaves the
		/// current mode unchanged.
		/// </summary>
		public void SetStatusCode(int int_0)
		{
			if (int_0 < 0 || int_0 > 3)
			{
				throw new AppException(202, TDS_Token.DecodeCachedString(typeof(BufferedWriter), 3, 1094148057));
			}
			this.mode = int_0;
		}

		/// <summary>
		/// The reader path has no active items, so an empty list is returned rather than null.
		/// </summary>
		public ItemList GetActive()
		{
			if (!this.EventsEnabled)
			{
				return new ItemList();
			}
			return this.control.GetItems();
		}

		/// <summary>
		/// On the control path, items come straight from the control. On the reader path, each
		/// reader node is wrapped in a new CacheNode that carries its separator and buffer text.
		/// </summary>
		public ItemList StopThreads()
		{
			if (this.EventsEnabled)
			{
				return this.control.CreateItem();
			}
			ItemList items = this.reader.GetCurrentCursor();
			ItemList result = new ItemList();
			for (int i = 0; i < items.CountItems(); i++)
			{
				TreeNode4 treeNode = (TreeNode4)items.GetValueAt(i);
				CacheNode cacheNode = new CacheNode(null, ResponseParser.DecodeStringAlternate(0, 333513042, '¨'), treeNode.GetHeaderSeparator(), ResponseParser.DecodeStringAlternate(7, 333513045, '\0'), ResponseParser.DecodeStringAlternate(0, 333513042, 'Á'), new ItemList(), new ItemList(), 0, 0);
				cacheNode.SetText(treeNode.GetBufferText());
				ValueResultSet.AppendTo<object, ArrayList>(result, cacheNode, 293, 276);
			}
			return result;
		}

		public string GetKeepAlive()
		{
			object obj;
			if (this.EventsEnabled)
			{
				obj = this.control.ReadLabel();
			}
			else
			{
				obj = this.reader.ReadQueryText();
			}
			string text = obj as string;
			return text;
		}

		public string GetStatusDetail()
		{
			string text;
			if (this.EventsEnabled)
			{
				text = this.control.ReadDescription();
			}
			else
			{
				text = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0019');
			}
			return text;
		}

		public string GetCounter()
		{
			object obj;
			if (this.EventsEnabled)
			{
				obj = this.control.ReadValue();
			}
			else
			{
				obj = this.reader.ReadServerText();
			}
			string text = obj as string;
			return text;
		}

		public string ResetReady()
		{
			object obj;
			if (this.EventsEnabled)
			{
				obj = this.control.GetPendingText2();
			}
			else
			{
				obj = this.reader.GetHeaderText();
			}
			string text = obj as string;
			return text;
		}

		public void SetStateText(string cert)
		{
			if (this.EventsEnabled)
			{
				this.control.ValidateInput(cert);
				return;
			}
			this.reader.ValidateQuery(cert);
		}

		public string GetName2()
		{
			object obj;
			if (this.EventsEnabled)
			{
				obj = this.control.ReadKey();
			}
			else
			{
				obj = ResponseParser.DecodeStringAlternate(8, 333513050, 'A');
			}
			string text = obj as string;
			return text;
		}

		public string ValidateState()
		{
			object obj;
			if (this.EventsEnabled)
			{
				obj = this.control.ReadName();
			}
			else
			{
				obj = this.reader.ExtractText();
			}
			string text = obj as string;
			return text;
		}

		public string GetPath()
		{
			object obj;
			if (this.EventsEnabled)
			{
				obj = this.control.ReadTag();
			}
			else
			{
				obj = this.reader.ReadCurrentText();
			}
			string text = obj as string;
			return text;
		}

		/// <summary>
		/// As with GetActive, the reader path yields an empty list instead of null.
		/// </summary>
		public ItemList GetCurrentRow()
		{
			object obj;
			if (!this.EventsEnabled)
			{
				obj = new ItemList();
			}
			else
			{
				obj = this.control.GetActiveItem();
			}
			return obj as ItemList;
		}

		public string GetStoredValue()
		{
			object string_ = this.eventTarget.Text;
			return string_ as string;
		}

		public void ReadText(string string_0)
		{
			this.eventTarget.Text = (string_0 as string);
		}

		public override void OnConnected(int int_0, string string_0)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireConnected(int_0, string_0);
			}
		}

		public override void OnProgress(int int_0)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireStartTransfer(int_0);
			}
		}

		public override void ForwardTransfer(int int_0, long long_0, int int_1, byte[] byte_0)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireTransfer(int_0, long_0, int_1, byte_0);
			}
		}

		public override void OnEnd(int int_0)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireEndTransfer(int_0);
			}
		}

		/// <summary>
		/// The fourth argument is not forwarded, because the listener's status event takes only
		/// three values.
		/// </summary>
		public override void OnConnectionStatus(string string_0, int int_0, string string_1, string string_2)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireConnectionStatus(string_0, int_0, string_1);
			}
		}

		public override void ForwardRedirect(string string_0, bool[] bool_0)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireRedirect(string_0, bool_0);
			}
		}

		public override void OnDisconnected(int int_0, string string_0)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireDisconnected(int_0, string_0);
			}
		}

		/// <summary>
		/// Headers are dropped while PendingError is set, so the listener does not receive headers
		/// from a failed response.
		/// </summary>
		public override void ForwardHeader(string string_0, string string_1)
		{
			if (this.eventTarget.Listener != null && this.PendingError == null)
			{
				this.eventTarget.Listener.FireHeader(string_0, string_1);
			}
		}

		/// <summary>
		/// Cookies are suppressed under the same PendingError condition as headers.
		/// </summary>
		public override void ForwardCookie(string string_0, string string_1, string string_2, string string_3, string string_4, bool bool_0)
		{
			if (this.eventTarget.Listener != null && this.PendingError == null)
			{
				this.eventTarget.Listener.FireSetCookie(string_0, string_1, string_2, string_3, string_4, bool_0);
			}
		}

		public override void FireError(int errorCode, string errorMessage)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireError(errorCode, errorMessage);
			}
		}

		public override void ForwardStatus(string string_0, int int_0, string string_1)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireStatus(string_0, int_0, string_1);
			}
		}

		public override void OnSslStatus(int int_0, string string_0, string string_1)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireLog(int_0, string_0, string_1);
			}
		}

		public void FireCharacters(string s)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireCharacters(s);
			}
		}

		public void FireComment(string s)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireComment(s);
			}
		}

		public void FireEndElement(string localName, string qName, string nsURI, bool isEvdeFen)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireEndElement(localName, qName, nsURI, isEvdeFen);
			}
		}

		/// <summary>
		/// This overload fills in fixed local name and namespace values and passes the given name
		/// as the qualified name.
		/// </summary>
		public void FireEndElement(string a)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireEndElement(ResponseParser.DecodeStringAlternate(1, 333513043, '\u008A'), a, ResponseParser.DecodeStringAlternate(6, 333513044, '\u0010'), false);
			}
		}

		public void FireEndPrefixMapping(string namespacePrefix)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireEndPrefixMapping(namespacePrefix);
			}
		}

		public void FireEvalEntity(string name, string[] args)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireEvalEntity(name, args);
			}
		}

		public void FireIgnorableWhitespace(string s)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireIgnorableWhitespace(s);
			}
		}

		public void FireMeta(string a)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireMeta(a);
			}
		}

		public void FirePI(string a)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FirePI(a);
			}
		}

		public void FireSpecialSection(string type, string text)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireSpecialSection(type, text);
			}
		}

		public void FireStartElement(string localName, string qName, string nsURI, bool isEvdeFen)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireStartElement(localName, qName, nsURI, isEvdeFen);
			}
		}

		/// <summary>
		/// This is the start counterpart of the single-argument FireEndElement, using fixed name
		/// and namespace values.
		/// </summary>
		public void FireStartElement(string a)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireStartElement(ResponseParser.DecodeStringAlternate(0, 333513042, 'p'), a, ResponseParser.DecodeStringAlternate(2, 333513040, 'v'), false);
			}
		}

		public void FireStartPrefixMapping(string namespacePrefix, string namespaceURI)
		{
			if (this.eventTarget.Listener != null)
			{
				this.eventTarget.Listener.FireStartPrefixMapping(namespacePrefix, namespaceURI);
			}
		}

		#endregion
	}
}
