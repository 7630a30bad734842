using System;
using System.Collections;
using System.Globalization;
using nsoftware.core;

namespace DataAccess
{
	internal sealed partial class OAuthConnection : ChunkedStreamWriter
	{
		private IOauthEvents oauthEvents;

		private string accessToken;

		private int connectionState;

		private string clientId;

		private ItemList connectionInfo;

		private string redirectUri;

		private string databaseName;

		private string outputPath;

		private TlsSession authorizer;

		private UploadSession command;

		private bool isInitialized;

		private string filterText;

		private string endpointUrl;

		private string authorizationCode;

		private int retryCount;

		private int reconnectAttempts;

		private long deadlineTicks;

		private int authMode;

		private string endpoint;

		private ItemList cache;

		private int pageSize;

		private string authCode;

		private int maxRedirects;

		private string cacheKey;

		private int tokenLifetime;

		private ObjectFormatter columnValues;

		private ObjectFormatter columnNames;

		private string errorMessage;

		private bool isReadOnly;

		private SqlCatalogModifier.TableDefinition settings;

		public OAuthConnection(object owner, object context)
			: base(owner, context)
		{
			oauthEvents = null;
			settings.IsDistinct = true;
			connectionState = 0;
			connectionInfo = new ItemList();
			authorizer = null;
			command = null;
			isInitialized = true;
			settings.Width = 0;
			filterText = MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'C', 278955650);
			settings.Position = 0;
			settings.Length = 5;
			retryCount = 1000;
			reconnectAttempts = 0;
			deadlineTicks = 0L;
			settings.IsOptional = false;
			authMode = 0;
			endpoint = ResponseParser.DecodeStringAlternate(0, 333513042, 'ã');
			cache = new ItemList();
			settings.Join = new ItemList();
			settings.IsHidden = false;
			pageSize = 0;
			Code = ResponseParser.DecodeStringAlternate(3, 333513041, 'Ð');
			base.Note = ResponseParser.DecodeStringAlternate(6, 333513044, 'É');
			authCode = ResponseParser.DecodeStringFromTable(5, 851956685, '`');
			maxRedirects = 0;
			Detail = ResponseParser.DecodeStringAlternate(4, 333513046, '~');
			Comment = ResponseParser.DecodeStringAlternate(5, 333513047, ';');
			settings.Text = ResponseParser.DecodeStringFromTable(0, 851956680, '6');
			settings.Comment = ResponseParser.DecodeStringAlternate(5, 333513047, 'A');
			settings.Source = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0007');
			cacheKey = ResponseParser.DecodeStringAlternate(1, 333513043, '`');
			settings.Target = ResponseParser.DecodeStringAlternate(3, 333513041, 'A');
			tokenLifetime = 3600;
			Label5 = ResponseParser.DecodeStringAlternate(3, 333513041, 'í');
			columnValues = new ObjectFormatter();
			columnNames = new ObjectFormatter();
			settings.Pattern = ResponseParser.DecodeStringAlternate(3, 333513041, 'ë');
			settings.Hint = ResponseParser.DecodeStringAlternate(1, 333513043, '`');
			errorMessage = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0015');
			isReadOnly = true;
			if (owner is IOauthEvents)
			{
				oauthEvents = (IOauthEvents)owner;
			}
			authorizer = new TlsSession(this, context);
			command = new UploadSession(this, context);
			settings.Kind = new ColumnReader3(this, context);
			endpointUrl = MelmeTro.core.ConnectionOption.DecodeString(14, 1116066755, 8);
			authorizationCode = MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u0094', 278953902);
			ႭႰႤ(1);
			InitializeDefaults();
		}

		public string GetStopRequested()
		{
			return settings.Alias;
		}

		public void GetValueLength(string value)
		{
			settings.Alias = value;
		}

		public string PumpWorker()
		{
			return settings.Owner;
		}

		public void ParseNumber(string value)
		{
			settings.Owner = value;
		}

		public string GetStatusMessage()
		{
			return settings.Prefix;
		}

		public void SetRedirectUri(string value)
		{
			settings.Prefix = value;
		}

		public string StopThreads()
		{
			return accessToken;
		}

		public void ReadText(string value)
		{
			accessToken = value;
		}

		public int GetStatusDetail()
		{
			return connectionState;
		}

		public void SetRetryCount3(int value)
		{
			connectionState = value;
		}

		public string GetStatusText()
		{
			return clientId;
		}

		public void SetServerName(string value)
		{
			clientId = value;
		}

		public ItemList GetActive()
		{
			return connectionInfo;
		}

		public string GetKeepAlive()
		{
			return redirectUri;
		}

		public void SetCommandText(string value)
		{
			redirectUri = value;
		}

		public string GetWorkerThread()
		{
			return databaseName;
		}

		public void SetRefreshToken(string value)
		{
			databaseName = value;
		}

		public string GetCounter()
		{
			return settings.Label;
		}

		public void SetServerAddress(string value)
		{
			settings.Label = value;
		}

		public string GetAccessToken()
		{
			return outputPath;
		}

		public void SetLocalName(string value)
		{
			outputPath = value;
		}

		/// <summary>
		/// Maps a grant-type text to settings.Position: one match gives 0, the other gives 1. Text
		/// that matches neither leaves Position unchanged, so an unknown grant type keeps the
		/// previous mode rather than resetting it.
		/// </summary>
		public void ApplyAuthorizationCode(string value)
		{
			// The input is normalised before matching, so both comparisons below see the converted
			// text rather than the raw caller value.
			value = StringConverter2.ToLowerOrFullPath<string>(value, 'ϡ', 'ϻ');
			if (SmpSessionTable.KeysEqual<string, string>(value, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'e', 278953932), '`', '\u000E'))
			{
				settings.Position = 0;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(value, ResponseParser.DecodeStringAlternate(4, 333559878, '/'), 'Ð', '¾'))
			{
				settings.Position = 1;
			}
		}

		/// <summary>
		/// Reverse of ApplyAuthorizationCode for positions 0 and 1. Any other Position, which only
		/// direct assignment could produce, yields a separate fallback text instead of throwing.
		/// </summary>
		public string ReadOAuthResult()
		{
			switch (settings.Position)
			{
			case 0:
				return MelmeTro.Formatters.toitalic.Ⴃ(991506417, '\u0098', 8);
			case 1:
				return ResponseParser.DecodeStringAlternate(5, 333559873, 'Á');
			default:
				return TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.ODBC.Remoting.Internals.ODBCMethods), 1, 1094175645);
			}
		}

		/// <summary>
		/// Null or empty text leaves retryCount at its current value, which the constructor sets to
		/// 1000.
		/// </summary>
		private void ResolveEndpoint(string value)
		{
			if (!IsEmptyValue(value))
			{
				retryCount = ((DataChannelBase)this).ParseNumber(value);
			}
		}

		public string GetAuthorizedUser()
		{
			return Label5;
		}

		/// <summary>
		/// Label5 is stored first, so the raw argument is kept even when reading or parsing below
		/// fails.
		/// </summary>
		public void StoreSession(string value)
		{
			Label5 = value;
			// The argument is treated either as a path or as the option text itself. If no file
			// exists at that location, the string is parsed directly.
			string content = value;
			ByteStream stream = null;
			try
			{
				FileLocator locator = new FileLocator(content);
				if (locator.HasFile())
				{
					stream = new FileBuffer(locator);
					// One Read call with a buffer sized from Available; the bytes are then decoded
					// as UTF-8.
					byte[] data = new byte[stream.Available()];
					stream.Read(data, 0, data.Length);
					content = StringDecoder.BytesToUtf8(data);
				}
				ColumnReader3 reader = new ColumnReader3(null, new object());
				reader.SetEncrypted(true);
				reader.SetCommandMode(true);
				reader.AppendText(content);
				string detail = ReadConfigValue(reader, MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'E', 278953932));
				// Detail and its dependent values are replaced only when the option is present and
				// non-empty. maxRedirects becomes 7 only in that case.
				if (execmodel.ExistsExecutor.ParseOrLength<string>(detail, '̭', '̙') > 0)
				{
					Detail = detail;
					maxRedirects = 7;
					Comment = ResponseParser.DecodeStringAlternate(5, 333513047, '\u0005');
					settings.Text = ResponseParser.DecodeStringFromTable(5, 851956685, '«');
				}
				string source = ReadConfigValue(reader, MelmeTro.Formatters.toitalic.Ⴃ(991506423, '*', 7));
				// Source is overwritten only by a non-empty value, so a missing option keeps the
				// default set in InitializeDefaults.
				if (execmodel.ExistsExecutor.ParseOrLength<string>(source, 'ő', 'ť') > 0)
				{
					settings.Source = source;
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				// The stream exists only when a file was opened. A failure while flushing is
				// ignored so it cannot replace the outcome of the try block.
				if (stream != null)
				{
					try
					{
						stream.CloseStream();
					}
					catch (Exception)
					{
					}
					stream = null;
				}
			}
		}

		/// <summary>
		/// Runs last in the constructor and overwrites several values the constructor set just
		/// before, so defaults that are meant to hold belong here.
		/// </summary>
		private void InitializeDefaults()
		{
			settings.Alias = ResponseParser.DecodeStringAlternate(7, 333513045, '\u0081');
			settings.Owner = ResponseParser.DecodeStringAlternate(8, 333513050, 'À');
			settings.Prefix = ResponseParser.DecodeStringAlternate(4, 333513046, 'n');
			settings.Suffix = ResponseParser.DecodeStringAlternate(3, 333513041, 'Ù');
			settings.IsDistinct = true;
			// The collections are cleared in place rather than replaced, so any reference already
			// returned by GetActive stays valid.
			NextMonthRange2.ClearList<ArrayList>(connectionInfo, 'ʻ', 714);
			redirectUri = ResponseParser.DecodeStringAlternate(5, 333513047, 'H');
			databaseName = ResponseParser.DecodeStringAlternate(6, 333513044, 'q');
			settings.IsOptional = false;
			reconnectAttempts = 0;
			deadlineTicks = 0L;
			NextMonthRange2.ClearList<ArrayList>(cache, '̘', 873);
			NextMonthRange2.ClearList<ArrayList>(settings.Join, 'Ą', 373);
			endpoint = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.SQLBrokerAdvancedInfo), 4, 1094147112);
			Detail = ResponseParser.DecodeStringAlternate(4, 333513046, 'r');
			maxRedirects = 0;
			Comment = ResponseParser.DecodeStringAlternate(7, 333513045, '5');
			settings.Text = ResponseParser.DecodeStringFromTable(6, 851956686, '\u008A');
			settings.Comment = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0097');
			settings.Source = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0098');
			cacheKey = ResponseParser.DecodeStringAlternate(1, 333513043, 'É');
			tokenLifetime = 3600;
			settings.Target = MelmeTro.core.ConnectionOption.DecodeString(2, 1116065880, 8);
			Delimiter = ResponseParser.DecodeStringAlternate(3, 333513041, '&');
			columnValues.Reset();
			columnNames.Reset();
			settings.Pattern = ResponseParser.DecodeStringAlternate(7, 333513045, '\u0006');
			settings.Hint = ResponseParser.DecodeStringAlternate(2, 333513040, 'Ñ');
			errorMessage = ResponseParser.DecodeStringAlternate(0, 333513042, '.');
			authMode = 0;
		}

		/// <summary>
		/// True only when the mode matches the current authMode and connectionState is 0 or 3.
		/// </summary>
		private bool IsRedirectAllowed(int mode)
		{
			return mode == authMode && (connectionState == 0 || connectionState == 3);
		}

		/// <summary>
		/// A null value counts as empty; it is checked first so the length check never receives
		/// null.
		/// </summary>
		private static bool IsEmptyValue(string value)
		{
			return value == null || execmodel.ExistsExecutor.ParseOrLength<string>(value, 'ʵ', 'ʁ') <= 0;
		}

		/// <summary>
		/// Two empty or null values never compare equal; the method returns false rather than true.
		/// </summary>
		private static bool AreEqualIgnoringCase(string left, string right)
		{
			if (!IsEmptyValue(left) && !IsEmptyValue(right))
			{
				// Both sides are lower-cased with culture objects before Equals, so the comparison
				// depends on the casing rules of those cultures.
				return SharedState.ToLower<CultureInfo, string>(left, MelmeTro.core.SQLBrokerLogInfo.GetInvariantCulture(671, 651), 651, 684).Equals(right.ToLower(MelmeTro.core.SQLBrokerLogInfo.GetInvariantCulture(212, 192)));
			}
			return false;
		}

		/// <summary>
		/// When CountMatches finds no entry (a negative index), a fixed fallback label is returned
		/// instead of throwing.
		/// </summary>
		private string ResolveRealm(string name)
		{
			int index = CountMatches(name, false);
			if (index >= 0)
			{
				ConnectionInfo3 info = (ConnectionInfo3)connectionInfo.GetValueAt(index);
				return info.GetLabel();
			}
			return ResponseParser.DecodeStringAlternate(6, 333513044, '\u009E');
		}
	}
}
