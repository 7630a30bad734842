/*
 * Connects an SFTP server base class to the ISftpserverEvents callback interface. Server and
 * per-session callbacks arrive through the overrides and On* methods, and each one passes its
 * arguments to the handler held in state.SftpEvents, doing nothing when no handler was given.
 * ResolveCredential serves named get/set settings, either on the server itself or on the
 * SftpSessionHandler whose id the request carries. CreateSession builds each new
 * SftpSessionHandler and passes the server's algorithms, limits and settings to it. ApplyDefaults
 * runs at construction and again on ResetState.
 */
using System.Net.Sockets;
using nsoftware.core;

namespace DataAccess
{
	internal sealed class SftpServerAdapter : SftpServerBase
	{
		/// <summary>
		/// Kept within 1..6 by SetLogLevel. ResolveCredential reads and writes it, and
		/// CreateSession hands it to each new session.
		/// </summary>
		private int logLevel;
		private string currentPath;
		/// <summary>
		/// Holds the events handler, the Alias that GetUserName returns and ValidateState checks,
		/// and the Active flag that SetEnabled writes.
		/// </summary>
		private ColumnMetadataOperation.ExecState state;

		public SftpServerAdapter(object a, object b) : base(a, b)
		{
			this.state = new ColumnMetadataOperation.ExecState();
			this.logLevel = 3;
			bool flag = false;
			this.state.Alias = ResponseParser.DecodeStringAlternate(3, 333513041, 'm');
			this.currentPath = DaemonDataSourceFactory.ResolveName('2', 7, 1485138185, typeof(MelmeTro.core.FixedLengthParser));
			this.state.Active = false;
			// The server starts with ServerEnabled false, so IsEnabled reports false until
			// ResolveCredential or other code changes it.
			base.ServerEnabled = flag;
			// The handler is taken from the first argument only when that argument implements
			// ISftpserverEvents. Otherwise SftpEvents stays null and every forwarding method skips
			// its call until SetEvents supplies a handler.
			bool flag2 = a is ISftpserverEvents;
			if (flag2)
			{
				this.state.SftpEvents = (ISftpserverEvents)a;
			}
			// ApplyDefaults assigns logLevel, Alias and currentPath again, replacing the values
			// set above, and then sets both size limits.
			this.ApplyDefaults();
		}

		/// <summary>
		/// Runs once, before the first use of the type, so the resolver registration is in place
		/// before any instance is built.
		/// </summary>
		static SftpServerAdapter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Touches only logLevel, Alias, currentPath and the two limits. Active, ServerEnabled and
		/// the events handler keep their values across ResetState.
		/// </summary>
		private void ApplyDefaults()
		{
			this.logLevel = 3;
			this.state.Alias = ResponseParser.DecodeStringAlternate(6, 333513044, 'g');
			this.currentPath = DaemonDataSourceFactory.ResolveName('û', 0, 1485138190, typeof(BytesItem));
			// Both limits get the same value, 262144.
			base.SetLimit2(262144);
			base.SetMaxSize(262144);
		}

		/// <summary>
		/// Calling this with the current active value returns at once, so the access check runs
		/// only on a real change from inactive to active.
		/// </summary>
		public override void ValidateState(bool a)
		{
			if (a == base.GetActive())
			{
				return;
			}
			if (a)
			{
				bool valid;
				// A null Alias, or one for which ParseOrLength returns zero or less, passes
				// without calling CheckAccess.
				if (this.state.Alias == null || execmodel.ExistsExecutor.ParseOrLength<string>(this.state.Alias, 'ƿ', 'Ƌ') <= 0)
				{
					valid = true;
				}
				else
				{
					valid = ConnectionHelpers2.CheckAccess(this.state.Alias);
				}
				if (!valid)
				{
					// The message of error 2001 includes the rejected Alias. The base state change
					// never runs in this case.
					throw new AppException(2001, ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(BundleExportTask), 1, 1094152290), this.state.Alias, MelmeTro.core.MIMEPart.Ⴃ(null, 7, ',', 278967177), '̽', 855));
				}
			}
			// Reached on deactivation, and on activation only after the Alias check has passed.
			base.ValidateState(a);
		}

		/// <summary>
		/// An argument that does not implement ISftpserverEvents is ignored, and the handler
		/// already set stays in place.
		/// </summary>
		public override void SetEvents(object a)
		{
			bool flag = a is ISftpserverEvents;
			if (flag)
			{
				this.state.SftpEvents = (ISftpserverEvents)a;
			}
		}

		public SftpSessionHandler FindSession(string a)
		{
			// The direct cast throws InvalidCastException if the connection found is not an
			// SftpSessionHandler. A null lookup result comes back as null.
			return (SftpSessionHandler)base.FindConnection(a);
		}

		public int GetLogLevel()
		{
			return this.logLevel;
		}

		/// <summary>
		/// Out-of-range values are clamped, not rejected. For example, 0 or -5 becomes 1, 9 becomes
		/// 6, and 4 is kept.
		/// </summary>
		public void SetLogLevel(int a)
		{
			if (a <= 0)
			{
				a = 1;
			}
			else if (a > 6)
			{
				a = 6;
			}
			this.logLevel = a;
		}

		public string GetCurrentPath()
		{
			return this.currentPath;
		}

		public void SetCurrentPath(string a)
		{
			this.currentPath = a;
		}

		public string GetUserName()
		{
			return this.state.Alias;
		}

		public void SetSessionKey(string a)
		{
			// A null argument is replaced by a fixed decoded string, so Alias is not set to null
			// through this method.
			if (a == null)
			{
				a = ResponseParser.DecodeStringAlternate(1, 333513043, 'Ì');
			}
			this.state.Alias = a;
		}

		/// <summary>
		/// Writes state.Active, which the last read-only branch of ResolveCredential reports.
		/// IsEnabled reads base.ServerEnabled instead.
		/// </summary>
		public void SetEnabled(bool a)
		{
			this.state.Active = a;
		}

		public bool IsEnabled()
		{
			return base.ServerEnabled;
		}

		/// <summary>
		/// An id with no matching session is silently ignored, and the commands are not run.
		/// </summary>
		public void DispatchToSession(string a, string[] b)
		{
			object obj = (SftpSessionHandler)this.FindConnection(a);
			if (obj as SftpSessionHandler != null)
			{
				(obj as SftpSessionHandler).ExecuteCommands(b);
			}
		}

		public override void ResetState()
		{
			// The base reset runs first and the local defaults are applied after it, so the values
			// from ApplyDefaults are the ones that remain.
			base.ResetState();
			this.ApplyDefaults();
		}

		/// <summary>
		/// Checks the setting names in a fixed order, and the first name that a contains decides
		/// the branch. HasNoSeparator picks a read, which returns the current value as text.
		/// Otherwise the call is a write, which returns one shared decoded reply string. A name
		/// matched by no branch goes to the base class.
		/// </summary>
		protected internal override string ResolveCredential(QueryParser a)
		{
			string result;
			if (a.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.LikeOp), 1, 1094155985)))
			{
				if (a.HasNoSeparator())
				{
					result = SubExpressionWrapper.ToText<object>(this.GetLogLevel(), 'ˌ', 655);
				}
				else
				{
					// The new level comes from GetCharCount and is then clamped to 1..6 by
					// SetLogLevel.
					this.SetLogLevel(a.GetCharCount());
					result = ResponseParser.DecodeStringAlternate(2, 333513040, 'Å');
				}
			}
			else if (a.ContainsValue(DaemonDataSourceFactory.ResolveName('¿', 0, 1485146301, typeof(QueryTokenizer))))
			{
				if (a.HasNoSeparator())
				{
					// If no path is set, a fixed decoded string is returned instead of null.
					result = this.GetCurrentPath() ?? ResponseParser.DecodeStringAlternate(3, 333513041, 'h');
				}
				else
				{
					this.SetCurrentPath(a.GetSourceText());
					result = ResponseParser.DecodeStringAlternate(2, 333513040, 'Å');
				}
			}
			else if (a.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(AesCipherBase.EncryptorTransform), 1, 1094152244)))
			{
				// For per-session settings, GetAlias gives the session id. When no session
				// matches, the call returns the same reply as a successful write, so the caller
				// cannot tell the two apart.
				SftpSessionHandler session = this.FindSession((string)a.GetAlias());
				if (session == null)
				{
					result = ResponseParser.DecodeStringAlternate(2, 333513040, 'Å');
				}
				else if (a.HasNoSeparator())
				{
					result = session.GetTextOption();
				}
				else
				{
					session.SetTextOption(a.GetSourceText());
					result = ResponseParser.DecodeStringAlternate(2, 333513040, 'Å');
				}
			}
			else if (a.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.MIRORELXmlWriter), 4, 1094152230)))
			{
				SftpSessionHandler session = this.FindSession((string)a.GetAlias());
				if (session == null)
				{
					result = ResponseParser.DecodeStringAlternate(2, 333513040, 'Å');
				}
				else if (a.HasNoSeparator())
				{
					result = SubExpressionWrapper.ToText<object>(session.GetNumberOption(), '̕', 854);
				}
				else
				{
					session.SetNumberOption(a.GetCharCount());
					result = ResponseParser.DecodeStringAlternate(2, 333513040, 'Å');
				}
			}
			else if (a.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(Pipeline), 4, 1094152658)) || a.ContainsValue(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 0, 675196499)))
			{
				SftpSessionHandler session = this.FindSession((string)a.GetAlias());
				if (session == null)
				{
					result = ResponseParser.DecodeStringAlternate(2, 333513040, 'Å');
				}
				else if (a.HasNoSeparator())
				{
					result = session.GetStringOption();
				}
				else
				{
					session.SetStringOption(a.GetSourceText());
					result = ResponseParser.DecodeStringAlternate(2, 333513040, 'Å');
				}
			}
			else if (a.ContainsValue(nsoftware.IPWorks.ECertMgr.Ⴍ(10, 4, 675196491)))
			{
				SftpSessionHandler session = this.FindSession((string)a.GetAlias());
				if (session == null)
				{
					result = ResponseParser.DecodeStringAlternate(2, 333513040, 'Å');
				}
				else if (a.HasNoSeparator())
				{
					result = SubExpressionWrapper.ToText<object>(session.GetKeepAlive(), '\u001B', 88);
				}
				else
				{
					// The boolean value comes from ValidateTokens, and the same approach is used
					// for StopRequested and ServerEnabled below.
					session.SetKeepAlive(a.ValidateTokens());
					result = ResponseParser.DecodeStringAlternate(2, 333513040, 'Å');
				}
			}
			else if (a.ContainsValue(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 6, 675196513)))
			{
				SftpSessionHandler session = this.FindSession((string)a.GetAlias());
				if (session == null)
				{
					result = ResponseParser.DecodeStringAlternate(2, 333513040, 'Å');
				}
				else if (a.HasNoSeparator())
				{
					result = session.GetStatusDetail();
				}
				else
				{
					session.SetStatusDetail(a.GetSourceText());
					result = ResponseParser.DecodeStringAlternate(2, 333513040, 'Å');
				}
			}
			else if (a.ContainsValue(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 0, 675196567)))
			{
				SftpSessionHandler session = this.FindSession((string)a.GetAlias());
				if (session == null)
				{
					result = ResponseParser.DecodeStringAlternate(2, 333513040, 'Å');
				}
				else if (a.HasNoSeparator())
				{
					result = SubExpressionWrapper.ToText<object>(session.GetStopRequested(), '¢', 225);
				}
				else
				{
					session.SetStopRequested(a.ValidateTokens());
					result = ResponseParser.DecodeStringAlternate(2, 333513040, 'Å');
				}
			}
			else if (a.ContainsValue(nsoftware.IPWorks.ECertMgr.Ⴍ(5, 1, 675196559)))
			{
				if (a.HasNoSeparator())
				{
					// A read returns one of two decoded strings, depending on ServerEnabled.
					result = base.ServerEnabled ? nsoftware.IPWorks.ECertMgr.Ⴍ(5, 7, 675263337) : MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'Ð', 278968239);
				}
				else
				{
					// Writing this setting changes base.ServerEnabled directly, which is what
					// IsEnabled reports.
					base.ServerEnabled = a.ValidateTokens();
					result = ResponseParser.DecodeStringAlternate(2, 333513040, 'Å');
				}
			}
			else if (a.ContainsValue(ResponseParser.DecodeStringFromTable(1, 851917998, '×')) && a.HasNoSeparator())
			{
				// This branch handles reads only. A write that uses this name fails the
				// HasNoSeparator test and falls through to the base class.
				result = this.state.Active ? nsoftware.IPWorks.ECertMgr.Ⴍ(13, 8, 675263334) : MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'l', 278968234);
			}
			else
			{
				result = base.ResolveCredential(a);
			}
			return result;
		}

		protected internal override ProtocolSession2 CreateSession(Socket a, string b)
		{
			// Passes the server's host key, algorithm lists, identity, log level and Alias to the
			// new session. Three ApplyConfig calls each pass a name joined with one server
			// setting. Sessions created earlier are not updated here.
			object @object = new SftpSessionHandler(this, a, b);
			(@object as SftpSessionHandler).SetActiveSession(this.GetHostKey());
			(@object as SftpSessionHandler).SetKeyExchangeAlgorithms(this.GetKeyExchangeAlgorithms());
			(@object as SftpSessionHandler).SetEncryptionAlgorithms(this.GetEncryptionAlgorithms());
			(@object as SftpSessionHandler).SetMacAlgorithms(this.GetMacAlgorithms());
			(@object as SftpSessionHandler).SetCompressionAlgorithms(this.GetCompressionAlgorithms());
			(@object as SftpSessionHandler).SetPublicKeyAlgorithms(this.GetPublicKeyAlgorithms());
			(@object as SftpSessionHandler).SetEndpoint(this.GetServerIdentity());
			(@object as SftpSessionHandler).SetLogLevel(this.GetLogLevel());
			(@object as SftpSessionHandler).SetStatusDetail(this.GetUserName());
			(@object as SftpSessionHandler).ApplyConfig(MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(ResponseParser.DecodeStringAlternate(5, 333567163, '\u000F'), (object)this.GetWindowSetting(), 'ˆ', 660));
			(@object as SftpSessionHandler).ApplyConfig(MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(MelmeTro.core.ConnectionOption.DecodeString(15, 1116062523, 7), (object)this.GetPacketSetting(), 'ͨ', 826));
			(@object as SftpSessionHandler).ApplyConfig(MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 0, 675196473), (object)this.GetChannelSetting(), 'Ƀ', 529));
			(@object as SftpSessionHandler).SetDatabase(this.GetDatabaseName());
			(@object as SftpSessionHandler).SetSequence(this.GetSequenceStart());
			(@object as SftpSessionHandler).SetTimeout(this.GetTimeout());
			(@object as SftpSessionHandler).SetKeepAliveInterval(this.GetKeepAliveInterval());
			return @object as SftpSessionHandler;
		}

		/// <summary>
		/// When no handler is set, the flags in c are left as the caller passed them.
		/// </summary>
		protected internal override void OnConnectionRequest(string a, int b, bool[] c)
		{
			if (this.state.SftpEvents != null)
			{
				this.state.SftpEvents.FireConnectionRequest(a, b, c);
			}
		}

		protected internal override void OnError(string a, int b, string c)
		{
			if (this.state.SftpEvents != null)
			{
				this.state.SftpEvents.FireError(a, b, c);
			}
		}

		/// <summary>
		/// The base handler runs first, and then the banner text is stored from b.
		/// </summary>
		public override void OnBanner(string a, string b)
		{
			base.OnBanner(a, b);
			this.SetBannerText(b);
		}

		public override void OnAuthenticate(string a, string b, string c, string d, string e, bool[] f, bool[] g, string[] h, string i)
		{
			// The session is looked up by id a. A missing entry gives null, and session is used
			// below only if f[0] is true.
			SftpSessionHandler session = (SftpSessionHandler)this.GetConnections()[a];
			// The one-element array carries a default home directory that the handler may replace.
			string[] array = new string[]
			{
				ResponseParser.DecodeStringAlternate(6, 333513044, 'x')
			};
			this.RaiseUserAuthRequest(a, b, c, d, e, f, g, h, array, i);
			// Only when the handler leaves f[0] true does the session take the home directory and
			// the user name b.
			if (f[0])
			{
				session.SetHomeDirectory(array[0]);
				session.SetUserName(b);
			}
		}

		public void RaiseUserAuthRequest(string a, string b, string c, string d, string e, bool[] f, bool[] g, string[] h, string[] i, string j)
		{
			if (this.state.SftpEvents != null)
			{
				this.state.SftpEvents.FireSSHUserAuthRequest(a, b, c, d, e, f, g, h, i, j);
			}
		}

		public override void OnKeyAuthorize(string a, string b, string c, byte[] d, bool[] e)
		{
			// Reports a status line that names the key type c before the decision.
			this.OnStatus(a, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079316724, 22, 4, 14L), c, MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'ê', 279021080), 'ȇ', 621));
			// The key is accepted only when c matches one fixed decoded string, ignoring case.
			// Every other value sets e[0] to false.
			if (StringDecoder.EqualsIgnoreCase(c, MelmeTro.core.ConnectionOption.DecodeString(10, 1116072218, 8)))
			{
				e[0] = true;
				return;
			}
			e[0] = false;
		}

		public override void OnChannelData(string a, string b, byte[] c)
		{
			base.OnChannelData(a, b, c);
		}

		/// <summary>
		/// Only requests of one fixed type are examined further. Every other request is rejected
		/// after a status report.
		/// </summary>
		public override void OnSessionRequest(string a, string b, string c, byte[] d, bool[] e)
		{
			if (StringDecoder.EqualsIgnoreCase(c, MelmeTro.core.ConnectionOption.DecodeString(2, 1116075003, 8)))
			{
				// Reads past a byte, an Int32, a text field and a boolean, then reads the next
				// text field as the subsystem name. This order must match the layout of d.
				object reader = new ByteBuffer3(d);
				(reader as ByteBuffer3).ReadByte();
				(reader as ByteBuffer3).ReadInt32();
				(reader as ByteBuffer3).ReadText();
				(reader as ByteBuffer3).ReadBool();
				string subsystem = (reader as ByteBuffer3).ReadText();
				SftpSessionHandler session = this.FindSession(a);
				this.OnStatus(a, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079316758, 2, 3, 15L), subsystem, TDS.Core.TDS_Token.DecodeCachedString(typeof(ScalarFunctionBase), 0, 1094158638), 'ǵ', 415));
				// The request is accepted only when the subsystem matches a fixed name and
				// ParseOrLength returns 0 for the session's worker-thread value. The channel id b
				// is then stored on the session.
				if (StringDecoder.EqualsIgnoreCase(subsystem, MelmeTro.core.ConnectionOption.DecodeString(14, 1116074344, 7)) && execmodel.ExistsExecutor.ParseOrLength<string>(session.GetWorkerThread(), '¶', '\u0082') == 0)
				{
					session.SetChannelId(b);
					e[0] = true;
					return;
				}
			}
			// Reached by any request that was not accepted above. It reports status and sets e[0]
			// to false.
			this.OnStatus(a, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u000E', 279021075), c, ReturnValueCommand.DecodeTableEntry(1079441315, 10, 2, 3L), 'Â', 168));
			e[0] = false;
		}

		public override void OnSessionClosed(string a, string b, string c, byte[] d)
		{
			base.OnSessionClosed(a, b, c, d);
		}

		public override void OnSessionReady(string a, string b, bool[] c)
		{
			this.OnStatus(a, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991479863, '\u0006', 0), b, TDS.Core.TDS_Token.DecodeCachedString(typeof(HavingClauseRewriter), 5, 1094158635), 'ɐ', 570));
			// The session is ready only when b matches a fixed decoded string, ignoring case.
			if (StringDecoder.EqualsIgnoreCase(b, ResponseParser.DecodeStringFromTable(2, 851918614, 'í')))
			{
				c[0] = true;
				return;
			}
			c[0] = false;
		}

		public override void OnStatus(string a, string b)
		{
			if (this.state.SftpEvents != null)
			{
				this.state.SftpEvents.FireSSHStatus(a, b);
			}
		}

		public override void OnInitialize(string a, StreamBuffer b)
		{
			base.OnInitialize(a, b);
			// Results are flushed with both flags false after the base initialization has
			// finished.
			this.FlushResults(false, false);
		}

		protected internal override void OnConnected(string a, int b, string c)
		{
			// The base bookkeeping runs before the handler hears of the connection, and
			// OnDisconnected follows the same order.
			base.OnConnected(a, b, c);
			if (this.state.SftpEvents != null)
			{
				this.state.SftpEvents.FireConnected(a, b, c);
			}
		}

		protected internal override void OnDisconnected(string a, int b, string c)
		{
			base.OnDisconnected(a, b, c);
			if (this.state.SftpEvents != null)
			{
				this.state.SftpEvents.FireDisconnected(a, b, c);
			}
		}

		public void OnResolvePath(string a, string b, string c, int d, string[] e, int[] f)
		{
			if (this.state.SftpEvents != null)
			{
				this.state.SftpEvents.FireResolvePath(a, b, c, d, e, f);
			}
		}

		public void OnDirList(string a, string b, string c, int[] d)
		{
			if (this.state.SftpEvents != null)
			{
				this.state.SftpEvents.FireDirList(a, b, c, d);
			}
		}

		public void OnFileClose(string a, string b, string c, string d, int[] e)
		{
			if (this.state.SftpEvents != null)
			{
				this.state.SftpEvents.FireFileClose(a, b, c, d, e);
			}
		}

		/// <summary>
		/// Each attribute is wrapped in a one-element array so that the handler can change it.
		/// </summary>
		public void OnGetAttributes(string a, string b, string c, int d, ProfileSettings e, int[] f)
		{
			if (this.state.SftpEvents != null)
			{
				int[] modeValue = new int[] { e.GetModeValue() };
				long[] slotOffset = new long[] { e.GetSlotOffset() };
				string[] name = new string[] { e.GetName() };
				string[] alias = new string[] { e.GetAlias() };
				int[] size = new int[] { e.GetSize() };
				long[] offset = new long[] { e.GetOffset() };
				long[] interval = new long[] { e.GetInterval() };
				long[] delay = new long[] { e.GetDelay() };
				int[] width = new int[] { e.GetWidth() };
				int[] height = new int[] { e.GetHeight() };
				string[] entries = new string[] { ConnectionHelpers2.BuildRecord(e) };
				this.state.SftpEvents.FireGetAttributes(a, b, c, d, modeValue, slotOffset, name, alias, size, offset, interval, delay, width, height, entries, f);
				// The changed values are copied back into e only when the handler leaves f[0] at
				// 0. If f[0] is non-zero, e keeps its original values, and with no handler e is
				// never touched.
				if (f[0] == 0)
				{
					e.SetModeValue(modeValue[0]);
					e.SetSlotOffset(slotOffset[0]);
					e.SetName(name[0]);
					e.SetAlias(alias[0]);
					e.SetSize(size[0]);
					e.SetOffset(offset[0]);
					e.SetInterval(interval[0]);
					e.SetDelay(delay[0]);
					e.SetWidth(width[0]);
					e.SetHeight(height[0]);
					ConnectionHelpers2.WriteEntries(e, entries[0]);
				}
			}
		}

		public void OnDirCreate(string a, string b, string c, ProfileSettings d, int[] e)
		{
			if (this.state.SftpEvents != null)
			{
				// Unlike OnGetAttributes, the attributes are passed by value, so handler changes
				// do not come back into d.
				this.state.SftpEvents.FireDirCreate(a, b, c, d.GetModeValue(), d.GetSlotOffset(), d.GetName(), d.GetAlias(), d.GetSize(), d.GetOffset(), d.GetInterval(), d.GetDelay(), d.GetWidth(), d.GetHeight(), ConnectionHelpers2.BuildRecord(d), e);
			}
		}

		public void OnDirRemove(string a, string b, string c, int[] d)
		{
			if (this.state.SftpEvents != null)
			{
				this.state.SftpEvents.FireDirRemove(a, b, c, d);
			}
		}

		public void OnSetAttributes(string a, string b, string c, ProfileSettings d, int[] e)
		{
			if (this.state.SftpEvents != null)
			{
				this.state.SftpEvents.FireSetAttributes(a, b, c, d.GetModeValue(), d.GetSlotOffset(), d.GetName(), d.GetAlias(), d.GetSize(), d.GetOffset(), d.GetInterval(), d.GetDelay(), d.GetWidth(), d.GetHeight(), ConnectionHelpers2.BuildRecord(d), e);
			}
		}

		public void OnFileOpen(string a, string b, string c, int d, int e, ProfileSettings f, string[] g, int[] h)
		{
			if (this.state.SftpEvents != null)
			{
				// Attributes are passed by value. Results come back only through g and h, which
				// are left as given when no handler is set.
				this.state.SftpEvents.FireFileOpen(a, b, c, d, e, f.GetModeValue(), f.GetSlotOffset(), f.GetName(), f.GetAlias(), f.GetSize(), f.GetOffset(), f.GetInterval(), f.GetDelay(), f.GetWidth(), f.GetHeight(), ConnectionHelpers2.BuildRecord(f), g, h);
			}
		}

		public void OnFileRead(string a, string b, string c, long d, int e, int[] f)
		{
			if (this.state.SftpEvents != null)
			{
				// The remaining file events pass their arguments on unchanged. With no handler,
				// their result arrays keep the caller's values.
				this.state.SftpEvents.FireFileRead(a, b, c, d, e, f);
			}
		}

		public void OnFileWrite(string a, string b, string c, long d, int[] e)
		{
			if (this.state.SftpEvents != null)
			{
				this.state.SftpEvents.FireFileWrite(a, b, c, d, e);
			}
		}

		public void OnFileRename(string a, string b, string c, string d, int e, int[] f)
		{
			if (this.state.SftpEvents != null)
			{
				this.state.SftpEvents.FireFileRename(a, b, c, d, e, f);
			}
		}

		public void OnFileRemove(string a, string b, string c, int[] d)
		{
			if (this.state.SftpEvents != null)
			{
				this.state.SftpEvents.FireFileRemove(a, b, c, d);
			}
		}
	}
}
