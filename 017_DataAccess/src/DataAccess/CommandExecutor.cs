/*
 * Builds a command executor on top of SocketTransfer, fills its fields and a shared
 * NormalizeContext with defaults, then resets the session and parses a connection string into
 * user, password, host, port, directory, file and mode. Control runs from the constructor through
 * SetEventSinks and InitializeSession2 into SetServerName, which calls OpenTarget and then
 * ParseResponseLine. ParseResponseLine only reads local variables while it parses, and it calls
 * the setters only after the whole string has parsed without error. Any failure returns false and
 * leaves the earlier settings in place.
 */
using System;

namespace DataAccess
{
	internal sealed partial class CommandExecutor : SocketTransfer
	{
		#region Default Values
		private bool hasPendingInput;
		private bool isBusy3;
		private int retryCount;
		internal int RowCount;
		private string remoteHost;
		private string commandText;
		private string commandText2;
		private int resultType;
		private string password;
		private string currentDirectory;
		private string applicationName;
		private bool passiveMode;
		private bool hasResults;
		private bool isAscii;
		private string lastMessage;
		private int bytesSent;
		private string columnName;
		private string pendingValue;
		private int errorIndex;
		private int resumeOffset;
		private string currentPath;
		private PatternMatcher3 dataSocket;
		private nsoftware.core.IFtpEvents eventSink;
		private bool ownsConnection;
		private bool ignoreErrors;
		private bool isCanceled;
		/// <summary>
		/// Holds most of the per-session flags and values. The constructor creates it before
		/// anything else reads it, and InitializeSession2 resets part of it.
		/// </summary>
		private ColumnNormalizer2.NormalizeContext session;
		#endregion

		#region Constructors and Destructors
		public CommandExecutor(object callback, object coreobj) : base(callback, coreobj)
		{
			session = new ColumnNormalizer2.NormalizeContext();
			hasPendingInput = false;
			session.HasJoin = false;
			session.HasWhere = false;
			session.HasGroupBy = true;
			session.HasOrderBy = false;
			isBusy3 = false;
			session.HasLimit = true;
			session.IsAggregate = true;
			session.TableName = ResponseParser.DecodeStringAlternate(5, 333513047, 'à');
			session.Projection = null as BufferedTransport;
			retryCount = 0;
			RowCount = 0;
			remoteHost = MelmeTro.core.ConnectionOption.DecodeString(8, 1116023736, 8);
			session.Aliases = new string[0] as string[];
			session.Keys = new string[] {} as string[];
			session.IsOuter = false;
			session.IsCached = false;
			commandText = ResponseParser.DecodeStringAlternate(7, 333513045, 'A');
			commandText2 = ResponseParser.DecodeStringAlternate(4, 333513046, '´');
			session.SchemaName = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0002') as string;
			resultType = 0;
			password = ResponseParser.DecodeStringAlternate(6, 333513044, 'ª');
			currentDirectory = ResponseParser.DecodeStringAlternate(7, 333513045, ' ');
			IsDirectory = false;
			session.Prefix = ResponseParser.DecodeStringAlternate(5, 333513047, '`') as string;
			this.applicationName = ResponseParser.DecodeStringAlternate(8, 333513050, '7');
			session.Suffix = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0097') as string;
			Recursive = false;
			Overwrite = false;
			Append4 = true;
			passiveMode = false;
			session.IsNullable = false;
			session.IsUnique = false;
			hasResults = false;
			Flush = false;
			isAscii = true;
			this.lastMessage = ResponseParser.DecodeStringAlternate(2, 333513040, 'º');
			// bytesSent, errorIndex, resumeOffset and the context's Offset and Limit all start at
			// -1, not 0.
			bytesSent = -1;
			session.DefaultValue = MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'N', 278952008) as string;
			this.columnName = ResponseParser.DecodeStringAlternate(3, 333513041, 'Z');
			session.Ordering = null as SettingsLoader;
			session.Grouping = null as PatternMatcher3;
			this.pendingValue = ResponseParser.DecodeStringAlternate(1, 333513043, 'n');
			session.Offset = -1;
			errorIndex = -1;
			session.Limit = -1;
			resumeOffset = -1;
			this.currentPath = ResponseParser.DecodeStringAlternate(6, 333513044, 'ù');
			dataSocket = new PatternMatcher3(StringResolver.DecodeString(6L, null, 994089934, 8), 5);
			session.Having = new PatternMatcher3(MelmeTro.core.ConnectionOption.DecodeString(14, 1116067980, 8), 5) as PatternMatcher3;
			session.Filter = new PatternMatcher3(ResponseParser.DecodeStringFromTable(6, 851908569, '\u001E'), 5);
			eventSink = null;
			session.Source = null as DirListingRequest;
			IsTemporary = true;
			session.Target = new ItemList() as ItemList;
			ownsConnection = true;
			session.IsReversed = false;
			ignoreErrors = false;
			session.Depth = 7;
			session.IsLocked = false;
			session.IsSorted = false;
			isCanceled = true;
			session.Alias = ResponseParser.DecodeStringAlternate(5, 333513047, 'L') as string;
			session.Comment = ResponseParser.DecodeStringAlternate(2, 333513040, 'Û') as string;
			session.Position = 0;
			// This order matters: the sink is stored before InitializeSession2 runs, and session
			// must already exist because InitializeSession2 reads session.Projection.
			SetEventSinks(callback);
			InitializeSession2();
		}
		#endregion

		#region Assembly Internal Methods
		/// <summary>
		/// Keeps a typed reference only when the sink implements the events interface, so any other
		/// object leaves eventSink unchanged. The sink is always passed on to the base class.
		/// </summary>
		public override void SetEventSinks(object sink)
		{
			if (sink is nsoftware.core.IFtpEvents)
			{
				eventSink = (nsoftware.core.IFtpEvents)sink;
			}
			base.SetEventSinks(sink);
		}
		#endregion

		#region Public Instance Members

		#region Public Instance Methods
		/// <summary>
		/// Resets the connection state: it creates a new Source, replaces Projection, sets session
		/// value 21 and the CrLf payload, clears counters and flags, then hands a default server
		/// name to SetServerName for parsing.
		/// </summary>
		private void InitializeSession2()
		{
			session.Source = new DirListingRequest(this, Payload) as DirListingRequest;
			// During construction Projection is still null, so this disposal step only runs on a
			// later reset. It calls OnDisposing(true), not Dispose.
			if (session.Projection != null)
			{
				session.Projection.OnDisposing(true);
			}
			session.Projection = null as BufferedTransport;
			session.Projection = new BufferedTransport(this, Payload) as BufferedTransport;
			SetSessionValue(21);
			SetPayload(DataChannelBase.CrLfBytes);
			SetHandshakeState(true);
			retryCount = 0;
			RowCount = 0;
			session.IsCached = false;
			Append4 = true;
			session.HasWhere = false;
			session.HasGroupBy = true;
			session.IsUnique = false;
			session.IsNullable = false;
			hasResults = false;
			isAscii = true;
			Flush = false;
			IsDirectory = false;
			Recursive = false;
			ႨႳႼ();
			SetServerName(ResponseParser.DecodeStringAlternate(1, 333513043, '\u0095'));
		}

		/// <summary>
		/// Disposes the current Projection, if there is one, before the base class tears down.
		/// </summary>
		public override void OnDisposing(bool disposing)
		{
			if (session.Projection != null)
			{
				session.Projection.Dispose();
			}
			base.OnDisposing(disposing);
		}

		/// <summary>
		/// Returns a fixed default for null or empty input. Any other value goes through
		/// ByteBuffer6's AppendText, UrlDecode and GetText, and the resulting text is returned.
		/// </summary>
		private string NormalizeValue(string value)
		{
			object buffer;
			IConvertible result;
			if (StringDecoder.IsNullOrEmpty(value))
			{
				result = ResponseParser.DecodeStringAlternate(3, 333513041, 'º');
			}
			else
			{
				buffer = new ByteBuffer6();
				(buffer as ByteBuffer6).AppendText(value);
				(buffer as ByteBuffer6).UrlDecode();
				result = ((ByteBuffer6)buffer).GetText();
			}

			return (result as string);
		}

		/// <summary>
		/// Returns false when the text fails to parse or throws. On success it pushes the
		/// normalized parts into the executor and returns true.
		/// </summary>
		private bool ParseResponseLine(string text)
		{
			bool implicitMode = false;
			bool bracketedHost = false;
			string user = ResponseParser.DecodeStringAlternate(4, 333513046, 'ä');
			string pass = ResponseParser.DecodeStringAlternate(3, 333513041, '>');
			string host = ResponseParser.DecodeStringAlternate(4, 333513046, '\u0094');
			// Port starts at 21. It becomes 990 when the second prefix matches, and an explicit
			// port in the host part overrides both.
			int port = 21;
			string directory = ResponseParser.DecodeStringAlternate(1, 333513043, '×');
			string file = ResponseParser.DecodeStringAlternate(4, 333513046, '\u0096');
			string mode = ResponseParser.DecodeStringAlternate(5, 333513047, 'Ø');
			int index = 0;
			int bracketIndex = 0;
			try
			{
				text = EvdeFen.Functions.UPPER.TrimText<string>(text, 719, 655);
				// Only two leading forms are accepted. After the match, the text is cut from an
				// offset that ParseOrLength gives for a second decoded string. Any other start
				// returns false at once.
				if (StringMatcher3.Matches<string, string>(text, DaemonDataSourceFactory.ResolveName('\u009C', 1, 1485165700, typeof(PipelineBase)), '\u0010', 'p'))
				{
					text = StringDecoder.SubstringFrom(text, execmodel.ExistsExecutor.ParseOrLength<string>(DaemonDataSourceFactory.ResolveName('\u0012', 4, 1485165697, typeof(MelmeTro.core.CCmdBehavior)), 'ϩ', 'ϝ'));
					port = 21;
				}
				else if (StringMatcher3.Matches<string, string>(text, MelmeTro.core.ConnectionOption.DecodeString(0, 1116068039, 8), 'œ', 'ĳ'))
				{
					text = StringDecoder.SubstringFrom(text, execmodel.ExistsExecutor.ParseOrLength<string>(MelmeTro.core.ConnectionOption.DecodeString(4, 1116068047, 0), 'ď', 'Ļ'));
					implicitMode = true;
					port = 990;
				}
				else
				{
					return false;
				}

				// When the credential separator is present, the text before its first occurrence
				// is split again. One part gives a user with the default password, two parts give
				// user and password, and any other count fails.
				if (EvdeFen.Functions.ACOS.Contains<string, string>(text, nsoftware.IPWorks.ECertMgr.Ⴍ(15, 6, 675265712), 'ő', 293))
				{
					index = IndexEncoder.IndexOfSequence<string, string>(text, nsoftware.IPWorks.ECertMgr.Ⴍ(7, 3, 675265717), 449, 478);
					string credentials = StringDecoder.Substring(text, 0, index);
					text = EvdeFen.Functions.UPPER.TrimText<string>(StringDecoder.SubstringFrom(text, index + 1), 729, 665);
					string[] parts = StringDecoder.SplitStringSimple(credentials, ResponseParser.DecodeStringFromTable(6, 851956688, '°')) as string[];
					if (parts.Length != 2 && parts.Length != 1)
					{
						return false;
					}

					user = parts[0];
					if (parts.Length > 1)
					{
						pass = parts[1];
					}
					else
					{
						pass = ResponseParser.DecodeStringAlternate(8, 333513050, 'ê');
					}
				}

				// A host terminator is required. The host part ends at its first occurrence, and
				// the remainder keeps that terminator.
				if (!EvdeFen.Functions.ACOS.Contains<string, string>(text, ResponseParser.DecodeStringAlternate(4, 333515556, '°'), '*', 94))
				{
					return false;
				}

				index = IndexEncoder.IndexOfSequence<string, string>(text, ResponseParser.DecodeStringAlternate(3, 333515555, '\u0001'), 787, 780);
				string hostPart = StringDecoder.Substring(text, 0, index);
				text = StringDecoder.SubstringFrom(text, index);
				index = BufferEncoder.FindLastIndex<string, string>(hostPart, ResponseParser.DecodeStringFromTable(6, 851956688, 'w'), 934, 901);
				bracketIndex = BufferEncoder.FindLastIndex<string, string>(hostPart, StringResolver.DecodeString(15L, null, 994157573, 8), 738, 705);
				// A port is split off only when the last port separator comes after position 0 and
				// after the last bracket mark, so separators inside a bracketed host are not read
				// as a port.
				if (index > 0 && index > bracketIndex)
				{
					string portText = StringDecoder.SubstringFrom(hostPart, index + 1);
					hostPart = StringDecoder.Substring(hostPart, 0, index);
					port = execmodel.ExistsExecutor.ParseOrLength<string>(portText, 'ȳ', 'Ȇ');
				}

				hostPart = EvdeFen.Functions.UPPER.TrimText<string>(hostPart, 280, 344);
				// When the host part matches both patterns, the inner text between its first and
				// last characters becomes the host. bracketedHost is then set and later passed to
				// SetSecureChannel.
				if (StringMatcher3.Matches<string, string>(hostPart, MelmeTro.Formatters.toitalic.Ⴃ(991545746, '#', 8), '\u0098', 'ø')
					&& StringMatcher3.Matches<string, string>(hostPart, StringResolver.DecodeString(2L, null, 994157578, 7), 'ͺ', '̛'))
				{
					host = StringDecoder.Substring(hostPart, 1, execmodel.ExistsExecutor.ParseOrLength<string>(hostPart, 'Ȟ', 'Ȫ') - 1);
					bracketedHost = true;
				}
				else
				{
					host = hostPart;
				}

				// Optional mode suffix: the text after the last marker must match one token, drop
				// 4 characters, match a second token and drop 1 more. It is then cut at a
				// terminator and lowercased, and a mismatch at either check fails the parse.
				if (EvdeFen.Functions.ACOS.Contains<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079453878, 13, 7, 5L), 'Ǯ', 410))
				{
					index = BufferEncoder.FindLastIndex<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079453878, 31, 7, 0L), 120, 91);
					mode = EvdeFen.Functions.UPPER.TrimText<string>(StringDecoder.SubstringFrom(text, index + 1), 432, 496);
					text = EvdeFen.Functions.UPPER.TrimText<string>(StringDecoder.Substring(text, 0, index), 1020, 956);
					if (!StringMatcher3.Matches<string, string>(mode, TDS.Core.TDS_Token.DecodeCachedString(typeof(ProtocolHandler), 1, 1094170406), '͛', '̻'))
					{
						return false;
					}

					mode = EvdeFen.Functions.UPPER.TrimText<string>(StringDecoder.SubstringFrom(mode, 4), 768, 832);
					if (!StringMatcher3.Matches<string, string>(mode, ResponseParser.DecodeStringAlternate(7, 333513748, '\n'), '͋', '̫'))
					{
						return false;
					}

					mode = EvdeFen.Functions.UPPER.TrimText<string>(StringDecoder.SubstringFrom(mode, 1), 920, 984);
					index = IndexEncoder.IndexOfSequence<string, string>(mode, ResponseParser.DecodeStringFromTable(5, 851954617, 'V'), 207, 208);
					if (index >= 0)
					{
						mode = StringDecoder.Substring(mode, 0, index);
					}

					mode = StringConverter2.ToLowerOrFullPath<string>(mode, 'ȷ', 'ȭ');
				}

				index = BufferEncoder.FindLastIndex<string, string>(text, ResponseParser.DecodeStringAlternate(6, 333515558, 'C'), 458, 489);
				// A separator at index 0 means there is no directory part: the default directory
				// is used and the file is everything after the first character.
				if (index == 0)
				{
					directory = ResponseParser.DecodeStringAlternate(2, 333515554, 'v');
					file = StringDecoder.SubstringFrom(text, 1);
				}
				else
				{
					directory = StringDecoder.Substring(text, 0, index);
					file = StringDecoder.SubstringFrom(text, index + 1);
				}
			}
			catch (Exception)
			{
				return false;
			}

			SetSecureChannel(bracketedHost);
			ApplyModeFlag(implicitMode);
			SetUserName22(NormalizeValue(user));
			SetPassword(NormalizeValue(pass));
			OpenTarget(NormalizeValue(host));
			SetSessionValue(port);
			SetPendingValue(NormalizeValue(directory));
			SetApplicationName(NormalizeValue(file));
			// Pending mode is changed to 2 only when the parsed mode equals one particular value.
			// Otherwise it is left as it was.
			if (mode.Equals(ResponseParser.DecodeStringAlternate(7, 333518313, 'û')))
			{
				SetPendingMode(2);
			}

			return true;
		}

		/// <summary>
		/// Calls OpenTarget with the raw value first and then ignores the parse result. When
		/// parsing succeeds, OpenTarget runs again with the normalized host. When it fails, the raw
		/// value stays as the target.
		/// </summary>
		public void SetServerName(string value)
		{
			OpenTarget(value);
			ParseResponseLine(value);
		}
		#endregion
		#endregion
	}
}
