using System;
using Microsoft.VisualBasic.CompilerServices;
using System.Collections;

namespace DataAccess
{
	internal sealed partial class SessionHandler4 : SocketTransfer, nsoftware.core.IXmlpEvents
	{
		private static string LastOutput;

		private static byte[] keyBytes;

		private ResultWriter session;

		private ResultWriter ParamBuffer;

		private FileTransfer streamSocket;

		private bool isBuffered;

		private int pendingCount;

		private bool isDirty;

		private bool isClosed;

		private string userName;

		private bool hasResource;

		private string password;

		private string pendingText;

		private int ErrorCode;

		private string ErrorMessage;

		private ItemList messageQueue;

		private string lastStanza;

		private bool isNullable;

		private int depth;

		private DeflateCodec activeSession;

		private bool escapeValues;
		private string TargetPath2;
		private ByteStream Owner3;

		private QueryStatementBase.ConnectionOptions state;

		private static string[] columnNames;

		private static string[] headerNames;

		private static string[] attributeNames;

		private static string[] bodyNames;

		private static string[] footerNames;

		private static string[] altNames;

		private static string[] bodyValues;

		private static string[] ColumnTypes;

		private static string[] rosterNames;

		private static string[] enumNames;

		private static string[] defaultValues;

		private static string[] KeywordList;

		private static string[] SpecialKeywords;

		private static string[] bufferTemplates;
		internal static string[] ConnectionOptions;
		private string lastError;
		private bool isClosing;
		private static string[] elementStack;
		private string[] commandArgs;

		public static string[] ParseNumber(string a)
		{
			if (SmpSessionTable.KeysEqual(a, ResponseParser.DecodeStringFromTable(6, 851956686, 'm'), 'ɛ', 'ȵ'))
			{
				return bufferTemplates;
			}
			string[] parts = (string[])StringDecoder.SplitStringNoEmpty(a, nsoftware.IPWorks.ECertMgr.DecodeText(10, 0, 675265674), true);
			ItemList matches = new ItemList();
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i];
				for (int j = 0; j < bufferTemplates.Length; j++)
				{
					if (StringDecoder.EqualsIgnoreCase(part, bufferTemplates[j]))
					{
						MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(matches, bufferTemplates[j], 352, 337);
					}
				}
			}
			return (string[])matches.ToArray(typeof(string));
		}

		public SessionHandler4(object parent, object control) : base(parent, control)
		{
			this.state = new QueryStatementBase.ConnectionOptions();
			this.session = null;
			this.ParamBuffer = null;
			this.state.Profile = null;
			this.streamSocket = null;
			this.isBuffered = false;
			this.state.UseCache = false;
			this.pendingCount = 0;
			this.isDirty = false;
			this.state.UseQueue = false;
			this.isClosed = false;
			this.state.EnableLog = false;
			this.state.EnableTrace = true;
			this.state.ReadOnly = false;
			this.state.Verbose = false;
			UriParts value = new UriParts(ResponseParser.DecodeStringAlternate(6, 333513044, '\u0090'), ResponseParser.DecodeStringAlternate(1, 333513043, '\u00C8'), ResponseParser.DecodeStringAlternate(1, 333513043, '\u00FA'));
			this.state.Section = value;
			this.state.Name = ResponseParser.DecodeStringAlternate(5, 333513047, '\r');
			this.userName = ResponseParser.DecodeStringAlternate(3, 333513041, '>');
			this.state.Title = ResponseParser.DecodeStringAlternate(3, 333513041, 'c');
			this.hasResource = false;
			this.password = ResponseParser.DecodeStringAlternate(0, 333513042, 'I');
			this.state.Host = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0001');
			this.pendingText = ResponseParser.DecodeStringAlternate(7, 333513045, 'Z');
			this.state.Database = ResponseParser.DecodeStringAlternate(6, 333513044, 'M');
			this.ErrorCode = 1;
			this.ErrorMessage = SpecialKeywords[1];
			this.ShowProgress2 = false;
			this.Files = bufferTemplates;
			string[] array = new string[2];
			array[0] = ResponseParser.DecodeStringAlternate(5, 333561589, '\u00A1');
			array[1] = ResponseParser.DecodeStringFromTable(7, 851903237, '\u001E');
			this.state.Tags = array;
			this.state.Columns = new ItemList();
			this.state.Filters = new ItemList();
			this.state.Properties = new Hashtable();
			this.messageQueue = new ItemList();
			this.state.PrimaryCache = new TextBuffer();
			this.lastStanza = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0095');
			this.state.Schema = ResponseParser.DecodeStringAlternate(4, 333513046, '/');
			this.lastError = ResponseParser.DecodeStringAlternate(6, 333513044, '\u00A3');
			this.Prefix = ResponseParser.DecodeStringAlternate(4, 333513046, '\u00C4');
			this.Suffix = ResponseParser.DecodeStringAlternate(7, 333513045, '=');
			this.state.Catalog = ResponseParser.DecodeStringAlternate(4, 333513046, '\u001C');
			this.state.SecondaryCache = null;
			this.state.BackupCache = null;
			this.isNullable = false;
			this.Hidden = false;
			this.state.Password = ResponseParser.DecodeStringAlternate(8, 333513050, 'r');
			this.depth = 0;
			this.state.Timeout = 0;
			this.state.RetryCount = 0;
			this.Group = ResponseParser.DecodeStringAlternate(5, 333513047, '&');
			this.state.IsSecure = false;
			this.isClosing = false;
			this.commandArgs = null;
			this.Tags = null;
			this.state.IsCompressed = true;
			this.activeSession = null;
			this.state.Events = null;
			base.Owner = ResponseParser.DecodeStringAlternate(4, 333513046, '\u0014');
			this.state.User = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0082');
			this.escapeValues = true;
			this.state.Domain = ResponseParser.DecodeStringAlternate(7, 333513045, '\u00CA');
			this.state.Token = ResponseParser.DecodeStringAlternate(3, 333513041, '\u0016');
			this.state.Options = null;
			this.TargetPath2 = ResponseParser.DecodeStringAlternate(4, 333513046, '\u001F');
			this.Owner3 = null;
			this.state.IsDirty = false;
			this.state.Sequence = new ItemList();
			this.state.Version = 4096;
			this.IsEnabled = false;
			this.state.Comment = ResponseParser.DecodeStringAlternate(8, 333513050, 'X');
			this.state.Priority = 0;
			if (parent is nsoftware.core.IXmppEvents)
			{
				this.state.Events = (nsoftware.core.IXmppEvents)parent;
			}
			this.Cursor.SetPrimaryText(ResponseParser.DecodeStringFromTable(6, 851957646, '\u00C8'));
			this.Cursor.SetSecondaryText(ResponseParser.DecodeStringFromTable(0, 851957640, '!'));
			this.session = new ResultWriter(null, control);
			this.session.SetSuppressEvents(false);
			this.ParamBuffer = new ResultWriter(this, control);
			this.ParamBuffer.SetSuppressEvents(false);
			this.state.Profile = new FileTransfer(null, control);
			this.state.Profile.SetSuppressEvents(false);
			this.streamSocket = new FileTransfer(this, control);
			this.streamSocket.SetSuppressEvents(false);
			try
			{
				this.ResetFlags();
			}
			catch (AppException ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
			}
		}

		public override void InitializeState()
		{
			this.InitializeBuffers();
		}

		public override void SetEventSinks(object parent)
		{
			if (parent is nsoftware.core.IXmppEvents)
			{
				this.state.Events = (nsoftware.core.IXmppEvents)parent;
			}
			base.SetEventSinks(parent);
		}

		public override void OnDisposing(bool disposing)
		{
			if (this.session != null)
			{
				this.session.Dispose();
			}
			if (this.ParamBuffer != null)
			{
				this.ParamBuffer.Dispose();
			}
			if (this.state.Profile != null)
			{
				this.state.Profile.Dispose();
			}
			if (this.streamSocket != null)
			{
				this.streamSocket.Dispose();
			}
			base.OnDisposing(disposing);
		}

		public CacheSlot GetConnection(string collectionName, bool create)
		{
			CacheSlot slot = (CacheSlot)NetworkUtilities.GetDictionaryValue(this.state.Properties, collectionName);
			if (slot == null && create)
			{
				slot = new CacheSlot(collectionName, ResponseParser.DecodeStringAlternate(6, 333513044, '\u0008'));
				NetworkUtilities.SetDictionaryValue(this.state.Properties, collectionName, slot);
			}
			return slot;
		}

		public Hashtable StopThreads()
		{
			return this.state.Properties;
		}

		public string GetStatusText()
		{
			return this.state.Name;
		}

		public void SetStateText(string value)
		{
			this.state.Name = value;
		}

		public string GetWorkerThread()
		{
			string result = this.state.Section.Port;
			string suffix = ResponseParser.DecodeStringAlternate(6, 333513044, '\u008E');
			if (StringType.StrCmp(this.password, "", false) != 0)
			{
				suffix = this.password;
			}
			else if (!StringDecoder.EqualsIgnoreCase(this.userName, this.GetStatusMessage()))
			{
				suffix = this.userName;
			}
			else if (!StringDecoder.EqualsIgnoreCase(this.state.Title, this.GetDefaultTitle()))
			{
				suffix = this.state.Title;
			}
			if (StringType.StrCmp(suffix, "", false) != 0)
			{
				result = ConditionNormalizer2.ConcatOrReplace<string, string, string>(result, nsoftware.IPWorks.ECertMgr.DecodeText(6, 4, 675265714), suffix, '̀', 810);
			}
			return result;
		}

		public string GetStatusDetail()
		{
			return this.state.Section.Port;
		}

		public void SetCommandText(string value)
		{
			if (!this.IsConnected())
			{
				this.SendStanza(value, this.PumpWorker(), this.GetActive());
				return;
			}
			throw new AppException(602, nsoftware.IPWorks.ECertMgr.DecodeText(12, 3, 675235474));
		}

		public string GetKeepAlive()
		{
			if (StringType.StrCmp(this.userName, "", false) == 0)
			{
				return this.state.Section.Path;
			}
			return this.userName;
		}

		public void ReadText(string value)
		{
			this.userName = value != null ? value : ResponseParser.DecodeStringAlternate(7, 333513045, '\u0097');
		}

		public string GetStatusMessage()
		{
			if (StringType.StrCmp(this.state.Title, "", false) == 0)
			{
				return this.GetDefaultTitle();
			}
			return this.state.Title;
		}

		public void SetFromAddress(string value)
		{
			this.state.Title = value != null ? value : ResponseParser.DecodeStringAlternate(4, 333513046, '\u00C7');
			this.hasResource = false;
		}

		public string PumpWorker()
		{
			return this.password;
		}

		public void SetServerName(string value)
		{
			this.password = value != null ? value : ResponseParser.DecodeStringAlternate(6, 333513044, '\u00A6');
		}

		public string GetStopRequested()
		{
			return this.state.Host;
		}

		public void SetServerAddress(string value)
		{
			this.state.Host = value;
		}

		public string GetActive()
		{
			return this.state.Section.Query;
		}

		public void SendMessage(string value)
		{
			if (!this.IsConnected())
			{
				this.SendStanza(this.GetStatusDetail(), this.GetKeepAlive(), value);
				return;
			}
			throw new AppException(602, nsoftware.IPWorks.ECertMgr.DecodeText(5, 1, 675235514));
		}

		public UriParts GetValueLength(string schema)
		{
			return new UriParts(schema, this.GetKeepAlive());
		}

		public string GetCounter()
		{
			return this.state.Section.Host;
		}

		public void SendStanza(string host, string senderAddr, string recipients)
		{
			this.state.Section.AssignAll();
			this.state.Section.ParseInto(host, senderAddr, recipients);
		}

		public int GetSelectedIndex()
		{
			return this.ErrorCode;
		}

		public void FormatNumber(int value)
		{
			this.SetError(value, SpecialKeywords[value]);
		}

		public void DispatchPending(bool value)
		{
			if (this.IsConnected() && !this.state.EnableLog)
			{
				if (value)
				{
					this.WriteOutput(MelmeTro.core.MIMEPart.DecodeText(null, 6, '\u008C', 278949155));
					this.SetError(this.ErrorCode, this.ErrorMessage);
				}
				else if (this.ShowProgress2)
				{
					this.WriteOutput(ResponseParser.DecodeStringAlternate(6, 333561482, '\u0089'));
				}
			}
			this.ShowProgress2 = value;
		}

		public string GetCurrentStanza()
		{
			return this.ErrorMessage;
		}

		public void SetStanzaValue(string value)
		{
			this.SetError(this.ErrorCode, value);
		}
	}
}
