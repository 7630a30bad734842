using DataAccess;
using System;
using System.Net.Sockets;
using nsoftware.core;
namespace DataAccess
{
	internal partial class ProtocolSession2 : ConnectionHandler2, IParameterSet, ISSLEvents
	{
		static string[] ProtocolNames;
		static string[] fallbackNames;
		int ProtocolState;
		int RecordCount;
		bool isClosing;
		byte[] buffer;
		string hostName;
		protected internal int Offset;
		protected internal string serverAddress;
		protected internal bool isOpen;
		string CurrentText;
		protected DataChannel transport;
		protected internal string HostName;
		SslSettings session;
		bool isBlocking;
		protected internal bool UseTls;
		protected internal bool AcceptAnyCertificate;
		protected internal int dataMode;
		protected internal ConnectionConfig3 Context;
		byte[] sendData;
		string encodingName;
		int expectedLength;
		byte[] RawData;
		QueryExecutor2 cursor;
		bool isSecure;
		protected internal bool isConnected;
		bool isEof;
		int bytesWritten;
		int bufferOffset2;
		internal int Status;
		internal int Port3;
		internal int MaxPacketSize;
		public string UserName2;
		public int LastError;
		public int DefaultBufferSize;
		string lastError;
		string localName;
		bool isTracing;
		string command;
		public string Identifier;
		protected internal ConnectionDescriptor localDescriptor;
		protected internal ConnectionDescriptor AuthenticationMethod;
		protected internal int SessionState;
		protected internal int ProtocolVersion;
		bool isEnabled;
		protected internal string Result;
		string Command;
		IIpportEvents eventSink;
		protected internal bool IsClosed;
		public bool IsEncrypted2;
		public int PendingBytes;
		protected internal string proxyAddress;
		StreamDecoder2.DecoderState state;
		internal int connectionMode;
		internal int bufferOffset;
		internal int bufferLength;
		internal string Label3;
		internal int sendOffset;
		internal string ServerBanner;
		internal int receiveOffset;
		internal string ClientId;
		internal int receiveLength;
		internal int ChannelId;
		internal byte[] protocolBytes;
		internal byte[] protocolFlags;
		internal bool isHalted;
		internal bool isDraining;
		internal bool isBusy;
		public ProtocolSession2(object events, object owner) : this(events, (Socket)null, owner)
		{
		}
		public ProtocolSession2(object events, Socket socket, object owner) : base(owner)
		{
			{
				this.state.charCount = 0;
				ProtocolState = 0;
				RecordCount = 0;
				isClosing = true;
				this.buffer = DataChannelBase.EmptyBytes;
				this.state.byteCount = 2048;
				this.state.position = 0;
				hostName = ResponseParser.DecodeStringAlternate(0, 333513042, 'Ë');
				Offset = 0;
				serverAddress = ResponseParser.DecodeStringAlternate(8, 333513050, '¿');
				isOpen = false;
				CurrentText = ResponseParser.DecodeStringAlternate(3, 333513041, '÷');
				transport = null;
				HostName = ResponseParser.DecodeStringAlternate(4, 333513046, '0');
				session = null;
				isBlocking = true;
				UseTls = false;
				AcceptAnyCertificate = false;
				dataMode = 0;
				this.state.pendingText = (string)ResponseParser.DecodeStringAlternate(6, 333513044, '\u0001');
				Context = new ConnectionConfig3();
				this.state.byteBuffer = DataChannelBase.EmptyBytes as byte[];
				this.state.charBuffer = false;
				sendData = DataChannelBase.EmptyBytes;
				this.state.byteSink = new ConnectionConfig4() as ConnectionConfig4;
				encodingName = ResponseParser.DecodeStringAlternate(8, 333513050, '8');
				this.state.decodedBytes = new ByteBuffer7();
				this.state.decodedChars = new ByteBuffer7() as ByteBuffer7;
				expectedLength = 0;
				this.state.maxChars = 0;
				this.state.hasError = false;
				RawData = DataChannelBase.EmptyBytes;
				this.state.isComplete = false;
				cursor = null;
				isSecure = false;
				this.state.fallbackInfo = null as ByteStream;
				isConnected = true;
				this.state.isDisposed = true;
				isEof = false;
				IsSecure3 = false;
				bytesWritten = 0;
				this.bufferOffset2 = 0;
				this.Status = 40;
				this.Port3 = 0;
				this.MaxPacketSize = 0;
				base.IsCompressed = false;
				this.state.lockObject = null;
				UserName2 = ResponseParser.DecodeStringFromTable(8, 851956672, 'Ó');
				this.LastError = 4032;
				this.DefaultBufferSize = 1024;
				this.state.encoderInfo = null as ConnectionDescriptor;
				this.state.decoderInfo = null as NodeWalker;
				this.state.userState = null;
				this.state.charsetName = (string)nsoftware.IPWorks.ECertMgr.DecodeValue(2, 3, 675248340);
				lastError = MelmeTro.Formatters.toitalic.DecodeString(991501422, 'ê', 6);
				base.Host = ResponseParser.DecodeStringAlternate(7, 333513045, '¯');
				base.UserName = ResponseParser.DecodeStringAlternate(4, 333513046, '´');
				localName = ResponseParser.DecodeStringAlternate(7, 333513045, '\u0098');
				Password = ResponseParser.DecodeStringAlternate(5, 333513047, 'Ù');
				isLocked = false;
				isTracing = false;
				this.editorType = DaemonDataSourceFactory.ResolveName('§', 0, 1485168199, typeof(LookupTables.FixedBlock7));
				certificateSource = nsoftware.IPWorks.ECertMgr.DecodeValue(4, 4, 675249022);
				command = ReturnValueCommand.DecodeTableEntry(1079322003, 1, 3, 4L);
				Identifier = ResponseParser.DecodeStringFromTable(8, 851956672, 'Á');
				this.state.encoderInfoCache = null as ConnectionDescriptor;
				localDescriptor = null;
				AuthenticationMethod = null;
				SessionState = 0;
				base.Port = 3;
				ProtocolVersion = 3;
				isServer = true;
				isProxied = false;
				base.IgnoreErrors = false;
				isSynchronous = false;
				isEnabled = true;
				base.UseBinaryMode = false;
				base.KeepOpen = true;
				this.state.eventSink = null;
				base.ShowProgress = true;
				Result = ResponseParser.DecodeStringAlternate(6, 333513044, 'y');
				Command = null;
				eventSink = null;
				IsClosed = true;
				base.AllowOverwrite = false;
				base.IsRecursive = false;
				IsEncrypted2 = false;
				PendingBytes = 0;
				proxyAddress = ResponseParser.DecodeStringAlternate(8, 333513050, '?');
				this.state.bufferSize = 0;
				sequence = 0;
				this.state.decoderSource = new ByteBuffer7() as ByteBuffer7;
				isReadable = false;
				base.SourcePath = DaemonDataSourceFactory.ResolveName('þ', 8, 1485140399, typeof(nsoftware.IPWorks.EHTTP));
				base.TargetPath = DaemonDataSourceFactory.ResolveName('ú', 6, 1485171886, typeof(CipherTransform4.StandardTransform));
				base.IsReadOnly = false;
				SetEventSinks(events);
				base.Port = 3;
				cursor = new QueryExecutor2(this);
				transport = new SocketConnection2(this, socket, owner);
				if (socket != null)
				{
					hostName = NetworkUtilities.GetSocketEndpointAddress(socket);
					this.state.position = NetworkUtilities.GetSocketPortValue(socket);
				}
				if (!(ChunkedPacketWriter.GetPlatform<OperatingSystem>(DhKeyDecoder.GetOperatingSystemVersion(196, 251), 213, 246) != PlatformID.Win32NT || EvdeFen.Sql.TransformEventArgs.GetMajorVersion<Version>(ChecksumWriterBase.GetVersion<OperatingSystem>(DhKeyDecoder.GetOperatingSystemVersion(143, 176), 184, 201), 'ø', '\u008E') <= 6 && (EvdeFen.Sql.TransformEventArgs.GetMajorVersion<Version>(ChecksumWriterBase.GetVersion<OperatingSystem>(DhKeyDecoder.GetOperatingSystemVersion(128, 191), 543, 622), '̝', 'ͫ') != 6 || !(System.Environment.OSVersion.Version.Minor > 0))))
				{
					this.AcceptAnyCertificate = true;
				}
			}
		}
		public virtual void InitializeState()
		{
			ProtocolSession2 self;
			self = this;
			self.state.charCount = 0;
			ProtocolState = 0;
			RecordCount = 0;
			isClosing = true;
			this.buffer = DataChannelBase.EmptyBytes;
			self.state.byteCount = 2048;
			self.state.isFlushed = false;
			self.state.position = 0;
			hostName = ResponseParser.DecodeStringAlternate(1, 333513043, '%');
			Offset = 0;
			serverAddress = ResponseParser.DecodeStringAlternate(0, 333513042, 'd');
			isOpen = false;
			CurrentText = ResponseParser.DecodeStringAlternate(7, 333513045, '\u0090');
			HostName = ResponseParser.DecodeStringAlternate(2, 333513040, 'W');
			session = null;
			isBlocking = true;
			UseTls = false;
			AcceptAnyCertificate = false;
			dataMode = 0;
			self.state.pendingText = (string)ResponseParser.DecodeStringAlternate(6, 333513044, '[');
			Context = new ConnectionConfig3();
			self.state.byteBuffer = DataChannelBase.EmptyBytes as byte[];
			self.state.charBuffer = false;
			sendData = DataChannelBase.EmptyBytes;
			self.state.byteSink = new ConnectionConfig4() as ConnectionConfig4;
			encodingName = ResponseParser.DecodeStringAlternate(8, 333513050, 'N');
			self.state.decodedBytes = new ByteBuffer7() as ByteBuffer7;
			self.state.decodedChars = new ByteBuffer7() as ByteBuffer7;
			expectedLength = 0;
			self.state.maxChars = 0;
			self.state.hasError = false;
			RawData = DataChannelBase.EmptyBytes;
			self.state.isComplete = false;
			isSecure = false;
			self.state.fallbackInfo = null as ByteStream;
			isConnected = true;
			self.state.isDisposed = true;
			isEof = false;
			IsSecure3 = false;
			bytesWritten = 0;
			bufferOffset2 = 0;
			Threshold = 0;
			LastCheckTicks = 0L;
			Status = 40;
			Port3 = 0;
			MaxPacketSize = 0;
			base.IsCompressed = false;
			self.state.lockObject = null;
			UserName2 = ResponseParser.DecodeStringFromTable(1, 851956681, '\u008C');
			LastError = 4032;
			DefaultBufferSize = 1024;
			self.state.encoderInfo = null as ConnectionDescriptor;
			self.state.decoderInfo = null as NodeWalker;
			self.state.userState = null;
			self.state.charsetName = (string)nsoftware.IPWorks.ECertMgr.DecodeValue(14, 8, 675248351);
			lastError = MelmeTro.Formatters.toitalic.DecodeString(991501417, '5', 1);
			base.Host = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0088');
			base.UserName = ResponseParser.DecodeStringAlternate(1, 333513043, '£');
			localName = ResponseParser.DecodeStringAlternate(8, 333513050, '©');
			Password = ResponseParser.DecodeStringAlternate(4, 333513046, '1');
			isLocked = false;
			isTracing = false;
			this.editorType = DaemonDataSourceFactory.ResolveName('\u009F', 8, 1485168207, typeof(nsoftware.core.MultilineEditorForm));
			certificateSource = nsoftware.IPWorks.ECertMgr.DecodeValue(11, 4, 675249022);
			command = ReturnValueCommand.DecodeTableEntry(1079322001, 19, 1, 0L);
			Identifier = ResponseParser.DecodeStringFromTable(6, 851956686, 'ê');
			self.state.encoderInfoCache = null as ConnectionDescriptor;
			localDescriptor = null;
			AuthenticationMethod = null;
			SessionState = 0;
			base.Port = 3;
			ProtocolVersion = 3;
			isServer = true;
			isProxied = false;
			base.IgnoreErrors = false;
			isSynchronous = false;
			isEnabled = true;
			base.UseBinaryMode = false;
			base.KeepOpen = true;
			base.ShowProgress = true;
			Result = ResponseParser.DecodeStringAlternate(5, 333513047, '\u0098');
			Command = null;
			IsClosed = true;
			base.AllowOverwrite = false;
			proxyAddress = ResponseParser.DecodeStringAlternate(5, 333513047, '·');
			self.state.bufferSize = 0;
			sequence = 0;
			self.state.decoderSource = new ByteBuffer7() as ByteBuffer7;
			base.SourcePath = DaemonDataSourceFactory.ResolveName('²', 0, 1485140391, typeof(MelmeTro.core.DaemonDSManager));
			base.TargetPath = DaemonDataSourceFactory.ResolveName('Ï', 5, 1485171885, typeof(Community.CsharpSqlite.Sqlite3.sAggs));
			base.IsReadOnly = false;
		}
		public virtual void SetEventSinks(object sinks)
		{
			{
				if (sinks is IIpportEvents)
				{
					eventSink = (IIpportEvents)sinks;
				}
				if (sinks is ISSLEvents)
				{
					this.state.eventSink = (sinks as ISSLEvents);
				}
			}
		}
		public virtual void ClearEventSinks()
		{
			{
				eventSink = null;
				this.state.eventSink = null;
			}
		}
		public override void OnDisposing(bool disposing)
		{
			try
			{
				if (disposing && !IsDisposed)
				{
					this.FlushResults(false, false);
				}
			}
			catch (Exception)
			{
			}
			if (transport != null && transport is IDisposable)
			{
				((IDisposable)transport).Dispose();
			}
			if (this.state.lockObject is IDisposable)
			{
				((IDisposable)this.state.lockObject).Dispose();
			}
			base.OnDisposing(disposing);
		}
		public void SetKeepAlive4(bool value)
		{
			this.state.isDisposed = value;
		}
		public void SetCommandText(string value)
		{
			base.UserName = value;
		}
		public string GetStatusText()
		{
			var result = base.UserName;
			return result;
		}
		public bool GetStopRequested()
		{
			var result = isTracing;
			return result;
		}
		public void SetReady(bool value)
		{
			isTracing = value;
		}
		public string GetWorkerThread()
		{
			var result = session.GetText();
			return result;
		}
		public int GetActive()
		{
			var result = this.PendingBytes;
			return result;
		}
	}
}
