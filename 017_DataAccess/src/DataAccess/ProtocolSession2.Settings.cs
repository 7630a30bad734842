/*
 * Routes one named setting, carried by a QueryParser, to the matching member of this session, and
 * either reports that member's current value as text or assigns it a new one. ReadValue tests the
 * parser against a long chain of keys, and the first key that matches wins. Inside a branch,
 * HasNoSeparator picks a read over a write: reads return at once, and writes fall through to one
 * shared return at the end. The values live in this object's own fields and in its transport,
 * state, session and a lazily built Context. Keys not handled here go to the ConnectionHandler2
 * base.
 */
namespace DataAccess
{
	internal partial class ProtocolSession2 : ConnectionHandler2, IParameterSet, nsoftware.core.ISSLEvents
	{
		/// <summary>
		/// The same method handles both reading and writing, so each key needs one branch that
		/// covers both directions. A new key must go before the final else so that it is tested
		/// before the call is handed to the base class.
		/// </summary>
		protected internal override string ReadValue(QueryParser parser)
		{
			// Each key test calls parser.ContainsValue with a string built at run time by a
			// decoder helper. Because the chain is ordered, a key placed earlier shadows any later
			// key that the same parser would also match.
			if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991511923, 'm', 2)))
			{
				// With no separator the request is a query, so the current value is returned and
				// nothing changes. With a separator, the branch writes the value and control drops
				// to the shared return at the end of the method.
				if (parser.HasNoSeparator())
				{
					return HostName;
				}
				// A write returns nothing from inside its branch. Once the value is stored,
				// execution leaves the if/else chain and returns the fixed string built on the
				// last line.
				HostName = parser.GetSourceValue();
			}
			else if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(3, 851919568, '\u0011')))
			{
				if (parser.HasNoSeparator())
				{
					// Non-string values are turned into text with SubExpressionWrapper.ToText. The
					// char and int arguments differ in every branch, so copy them from the branch
					// you are changing, not from another one.
					return SubExpressionWrapper.ToText<object>(transport.GetIsClosed(), 'Ʋ', 497);
				}
				// Boolean-style writes take their value from parser.ValidateTokens. Numeric writes
				// elsewhere use GetCharCount or GetLongLength, and text writes use GetSourceValue
				// or GetSourceText.
				transport.SetClosed(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 7, 'Ê', 278922641)))
			{
				if (parser.HasNoSeparator())
				{
					return GetHostName2();
				}
				SetHostName(parser.GetSourceText());
			}
			else if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.equals), 8, 1094133779)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(GetDataLength(), '/', 108);
				}
				SetChannelMode(parser.GetCharCount());
			}
			else if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(8, 1116051486, 3)))
			{
				if (parser.HasNoSeparator())
				{
					// A read decodes the whole buffer back into text with
					// StringDecoder.DecodeDefault. A write encodes the incoming text with
					// StringDecoder.GetBytes and passes those bytes to Append.
					return StringDecoder.DecodeDefault(GetBuffer());
				}
				Append(StringDecoder.GetBytes(parser.GetSourceValue()));
			}
			else if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(2, 851919465, '^')))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(IsReady(), 'ɐ', 531);
				}
				SetPendingFlag(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(StringResolver.DecodeString(10L, null, 994137482, 8)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(IsHandshakeDone(), 'ɀ', 515);
				}
				SetHandshakeState(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 5, '®', 278922727)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(IsReadyToSend(), 'ǧ', 420);
				}
				SetCompression(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(CertificateHolder2.CertificateEntry), 5, 1094133778)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(GetLimit2(), 'ȵ', 630);
				}
				SetLimit2(parser.GetCharCount());
			}
			else if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(12, 1116051465, 5)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(GetMaxSize(), 'Ğ', 349);
				}
				SetMaxSize(parser.GetCharCount());
			}
			else if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079442768, 4, 6, 13L)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(GetTimeout2(), 'º', 249);
				}
				SetTimeout2(parser.GetCharCount());
			}
			else if (parser.ContainsValue(StringResolver.DecodeString(4L, null, 994137560, 8)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(IsReadable(), 'Ǫ', 425);
				}
				SetBlocking(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u009B', 278922711)))
			{
				if (parser.HasNoSeparator())
				{
					// This key, and the others that read and assign a field directly, skip any
					// setter method, so no side effect runs when they are written.
					return SubExpressionWrapper.ToText<object>(isSecure, 'ǰ', 435);
				}
				isSecure = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(7, 0, 675232802)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(base.GetKeepAlive(), 'ǫ', 424);
				}
				SetKeepAlive(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991511590, '\u000E', 4)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(IsSecureChannel(), 'v', 53);
				}
				// This key accepts two kinds of value. The incoming text is upper-cased with the
				// UPPER function and compared with the text that ToText produces for the integer
				// 2. If they match, the number is written through SetStreamCount; otherwise the
				// value is read as a flag and written through SetSecureChannel.
				if (SmpSessionTable.KeysEqual<string, string>(EvdeFen.Functions.UPPER.Invoke<string>(parser.GetSourceText(), 533, 597), SubExpressionWrapper.ToText<object>(2, 'ʴ', 759), 'ˌ', 'ʢ'))
				{
					SetStreamCount(parser.GetCharCount());
				}
				else
				{
					SetSecureChannel(parser.ValidateTokens());
				}
			}
			else if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991511615, 'Ù', 3)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(GetPosition5(), 'ǐ', 403);
				}
				// Position is parsed with GetLongLength rather than GetCharCount, which is the
				// only such use in this method.
				SetPosition(parser.GetLongLength());
			}
			else if (parser.ContainsValue(DaemonDataSourceFactory.ResolveName('å', 0, 1485172685, typeof(ByteBuffer4))))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(IsClosed, 'μ', 1023);
				}
				IsClosed = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 2, '«', 278922761)))
			{
				if (parser.HasNoSeparator())
				{
					// Reading and writing both go through the transport. A write passes the parsed
					// count to transport.AllocateBuffers, and a read reports
					// transport.GetDataLength.
					return SubExpressionWrapper.ToText<object>(transport.GetDataLength(), 'ƃ', 448);
				}
				transport.AllocateBuffers(parser.GetCharCount());
			}
			else if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991511624, 'é', 6)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(transport.GetIsActive(), 'ĸ', 379);
				}
				transport.SetActive(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(DaemonDataSourceFactory.ResolveName('+', 1, 1485172277, typeof(MelmeTro.core.UserForm.FormField))))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(transport.IsPendingClose(), '\n', 73);
				}
				transport.SetPendingClose(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079443301, 21, 1, 4L)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(transport.IsSocketReady(), 'ǭ', 430);
				}
				transport.SetSocketFlag(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(ResponseParser.DecodeStringAlternate(5, 333547894, 'ë')))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(GetStatusDetail(), '\u03A2', 993);
				}
				SetConnected4(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(6, 0, 675232857)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(MaxPacketSize, '͐', 787);
				}
				// MaxPacketSize is a property, so any checks on an assignment happen inside it and
				// not here.
				MaxPacketSize = parser.GetCharCount();
			}
			else if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(0, 851919286, 'l')))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(transport.IsPendingFlush(), 'ȱ', 626);
				}
				transport.SetPendingFlush(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(StringResolver.DecodeString(0L, null, 994137580, 8)))
			{
				if (parser.HasNoSeparator())
				{
					return GetUserName();
				}
				// This key and the one tested later that also calls GetUserName and SetUserName2
				// share the same storage. Writing through either key changes what both of them
				// report.
				SetUserName2(parser.GetSourceValue());
			}
			else if (parser.ContainsValue(ResponseParser.DecodeStringAlternate(6, 333547324, '(')))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(GetLimit(), 'Ǆ', 391);
				}
				SetLimit(parser.GetCharCount());
			}
			else if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.j2cs.Constant), 5, 1094134102)) && parser.HasNoSeparator())
			{
				// When there is no session, a fixed fallback string is returned in place of the
				// port text.
				return session != null ? session.GetPortText() : ResponseParser.DecodeStringAlternate(7, 333513045, '/');
			}
			else if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(1, 851919199, 'ñ')))
			{
				if (parser.HasNoSeparator())
				{
					// A read returns state.ItemList as stored. A write replaces it with the list
					// that HandshakeSession.ParseList builds from the raw text.
					return state.ItemList;
				}
				state.ItemList = HandshakeSession.ParseList(parser.GetSourceText());
			}
			else if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 8, 'Ý', 278922821)))
			{
				if (parser.HasNoSeparator())
				{
					// This reads and writes the Host property inherited from the base class, not
					// the HostName used by the first branch.
					return base.Host;
				}
				base.Host = parser.GetSourceText();
			}
			else if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(14, 3, 675232916)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(isLocked, 'ɂ', 513);
				}
				isLocked = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(4, 851919207, 'ã')))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(CanCommit(), 'Ʌ', 518);
				}
				SetFlags(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079442753, 3, 7, 6L)))
			{
				if (parser.HasNoSeparator())
				{
					return GetUserName();
				}
				// This is the second key mapped to the user-name accessors. Both branches share
				// one pair of members, so the two keys act as aliases.
				SetUserName2(parser.GetSourceValue());
			}
			else if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 8, 'o', 278922902)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(CloseLog(), '˨', 683);
				}
				SetPooled(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991511854, '\u0091', 6)))
			{
				if (parser.HasNoSeparator())
				{
					// A null name is never returned. A read falls back to a fixed string instead.
					return GetName() ?? ResponseParser.DecodeStringAlternate(4, 333513046, 'r');
				}
				SetName(parser.GetSourceText());
			}
			else if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991511843, 'P', 5)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(GetSize(), '̩', 874);
				}
				SetSize(parser.GetCharCount());
			}
			else if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(15, 1116023326, 8)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(GetOffset(), 'Č', 335);
				}
				SetOffset(parser.GetCharCount());
			}
			else if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(14, 6, 675233165)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(IsLocked(), '¼', 255);
				}
				SetBusy(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(StringResolver.DecodeString(6L, null, 994137886, 0)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(IsVisible(), 'ǀ', 387);
				}
				SetClosing(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 5, 'n', 278923228)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(IsNonNtPlatform(), 'ȍ', 590);
				}
				SetVisible(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(ISessionHost), 7, 1094134780)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(IsFlagSet(), '\'', 100);
				}
				SetLocked(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(14, 1116051451, 6)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(AcceptAnyCertificate, 'Ψ', 1003);
				}
				AcceptAnyCertificate = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(DaemonDataSourceFactory.ResolveName('Ü', 8, 1485169110, typeof(EncryptingStream))))
			{
				// The Context-backed keys all create Context on demand before they read or write.
				// Because of this, even a read creates a default ConnectionConfig3, and none of
				// these branches can hit a null Context.
				if (Context == null)
				{
					// The object is built here, before the read check, so a later write through
					// another Context key reuses this instance and does not replace it.
					Context = new ConnectionConfig3();
				}
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(Context.IsEnabled6(), 'ɢ', 545);
				}
				Context.SetEnabled(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(6, 851955578, 'C')))
			{
				if (Context == null)
				{
					Context = new ConnectionConfig3();
				}
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(Context.GetPort(), 'ͥ', 806);
				}
				// The port value is parsed with GetCharCount, like the other numeric settings, and
				// stored through Context.SetPort.
				Context.SetPort(parser.GetCharCount());
			}
			else if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991516948, 'Ó', 1)))
			{
				if (Context == null)
				{
					Context = new ConnectionConfig3();
				}
				if (parser.HasNoSeparator())
				{
					return Context.GetDatabase();
				}
				Context.SetDatabase(parser.GetSourceText());
			}
			else if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(12, 6, 675253526)))
			{
				if (Context == null)
				{
					Context = new ConnectionConfig3();
				}
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(Context.GetTimeout(), 'ʓ', 720);
				}
				Context.SetTimeout(parser.GetCharCount());
			}
			else if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(12, 6, 675263207)))
			{
				if (Context == null)
				{
					Context = new ConnectionConfig3();
				}
				if (parser.HasNoSeparator())
				{
					return Context.GetHost();
				}
				Context.SetHost(parser.GetSourceText());
			}
			else if (parser.ContainsValue(StringResolver.DecodeString(15L, null, 994162632, 1)))
			{
				if (Context == null)
				{
					Context = new ConnectionConfig3();
				}
				if (parser.HasNoSeparator())
				{
					return Context.GetTitle();
				}
				Context.SetTitle(parser.GetSourceText());
			}
			else if (parser.ContainsValue(ResponseParser.DecodeStringAlternate(8, 333548368, '(')))
			{
				if (Context == null)
				{
					Context = new ConnectionConfig3();
				}
				if (parser.HasNoSeparator())
				{
					return Context.GetUserName();
				}
				Context.SetUserName(parser.GetSourceText());
			}
			else if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991516970, '*', 8)))
			{
				if (parser.HasNoSeparator())
				{
					// This flag and the other direct fields below, such as UseTls and isBlocking,
					// are simple assignments with no validation beyond what ValidateTokens does.
					return SubExpressionWrapper.ToText<object>(isConnected, 'ļ', 383);
				}
				isConnected = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(StringResolver.DecodeString(2L, null, 994137946, 4)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(UseTls, '˙', 666);
				}
				UseTls = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(ResponseParser.DecodeStringAlternate(6, 333548406, 'ö')))
			{
				if (parser.HasNoSeparator())
				{
					// This text lives on the shared state object, so any other code holding that
					// state sees the change at once.
					return state.Text;
				}
				state.Text = parser.GetSourceText();
			}
			else if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(12, 1116050454, 0)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(IsAuthenticated(), 'ʑ', 722);
				}
				SetKeepAlive2(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(2, 851920143, '~')))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(GetRetryCount(), 'Ù', 154);
				}
				SetRetryCount(parser.GetCharCount());
			}
			else if (parser.ContainsValue(StringResolver.DecodeString(15L, null, 994137934, 0)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(GetWindowSize(), 'ͼ', 831);
				}
				SetWindowSize(parser.GetCharCount());
			}
			else if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 4, 'Ï', 278923286)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(GetPendingBytes2(), 'ɴ', 567);
				}
				SetPriority(parser.GetCharCount());
			}
			else if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991511886, '´', 4)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(IsTransferring(), 'I', 10);
				}
				SetNoDelay(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(0, 1116050461, 4)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(isBlocking, 'ʖ', 725);
				}
				isBlocking = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(DaemonDataSourceFactory.ResolveName('~', 1, 1485169098, typeof(MelmeTro.core.ClusterDataConnection))))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(IsAuthenticated2(), 'ì', 175);
				}
				SetAuthenticated(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(8, 851967268, '\u0004')))
			{
				if (parser.HasNoSeparator())
				{
					// The proxy address is kept as the raw text from GetSourceText, with no
					// parsing.
					return proxyAddress;
				}
				proxyAddress = parser.GetSourceText();
			}
			else if ((parser.ContainsValue(DaemonDataSourceFactory.ResolveName('Y', 2, 1485143477, typeof(TlsChunkProcessor))) || parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 7, '\u008C', 278923384))) && parser.HasNoSeparator())
			{
				// With no session the inner block is skipped. A read of these keys then falls out
				// of the chain and returns the same fixed string that writes return.
				if (session != null)
				{
					return session.GetTitle();
				}
			}
			else if (parser.ContainsValue(DaemonDataSourceFactory.ResolveName('.', 2, 1485168685, typeof(TableCodec))))
			{
				if (parser.HasNoSeparator())
				{
					return base.SourcePath;
				}
				base.SourcePath = parser.GetSourceText();
			}
			else if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 8, '\u000F', 278923399)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(bufferOffset2, 'ȏ', 588);
				}
				bufferOffset2 = parser.GetCharCount();
			}
			else if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(10, 2, 675233396)))
			{
				if (parser.HasNoSeparator())
				{
					// A null TargetPath is reported as a fixed fallback string and not as null.
					// The write side takes GetSourceValue, where SourcePath above uses
					// GetSourceText.
					return base.TargetPath ?? ResponseParser.DecodeStringAlternate(2, 333513040, 'Y');
				}
				base.TargetPath = parser.GetSourceValue();
			}
			else if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(0, 1116050496, 1)))
			{
				if (parser.HasNoSeparator())
				{
					return editorType;
				}
				// This single value is parsed with HandshakeSession.ParseSingle, while the list
				// setting above uses ParseList.
				editorType = HandshakeSession.ParseSingle(parser.GetSourceText());
			}
			else if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991499260, 'Ý', 8)))
			{
				if (parser.HasNoSeparator())
				{
					return command;
				}
				// command and certificateSource pass true as the second argument to
				// HandshakeSession.ParseOptional, while lastError below passes false. Keep that
				// argument as it is when you copy these branches.
				command = HandshakeSession.ParseOptional(parser.GetSourceText(), true);
			}
			else if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079322057, 9, 0, 3L)))
			{
				if (parser.HasNoSeparator())
				{
					return certificateSource;
				}
				certificateSource = HandshakeSession.ParseOptional(parser.GetSourceText(), true);
			}
			else if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(3, 2, 675248772)))
			{
				if (parser.HasNoSeparator())
				{
					return lastError;
				}
				// A read returns lastError as stored, so callers get the text exactly as it was
				// last written or parsed.
				lastError = HandshakeSession.ParseOptional(parser.GetSourceText(), false);
			}
			else if (parser.ContainsValue(DaemonDataSourceFactory.ResolveName('ô', 3, 1485164929, typeof(execmodel.DistinctOperator))))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(isTracing, 'ȳ', 624);
				}
				isTracing = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.QUARTER), 0, 1094134600)))
			{
				if (parser.HasNoSeparator())
				{
					// The server name is read with GetServerName2 and written with SetServerName2,
					// using GetSourceValue for the incoming text.
					return GetServerName2();
				}
				SetServerName2(parser.GetSourceValue());
			}
			else if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(12, 0, 675248817)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(IsProtocolFlagSet(), 'ʿ', 764);
				}
				SetProtocolFlag(parser.ValidateTokens());
			}
			else if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991499038, '\u0015', 4)))
			{
				if (parser.HasNoSeparator())
				{
					// These two flags are turned into text with plain ToString, not
					// SubExpressionWrapper.ToText, so their text may differ from the other flags
					// in this method.
					return base.ShowProgress.ToString();
				}
				base.ShowProgress = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(StringResolver.DecodeString(2L, null, 994089030, 0)))
			{
				if (parser.HasNoSeparator())
				{
					return IsEncrypted2.ToString();
				}
				IsEncrypted2 = parser.ValidateTokens();
			}
			else if (parser.ContainsValue(ResponseParser.DecodeStringAlternate(1, 333556967, 'Ö')) || parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.InMemoryMetaCacheContext), 0, 1094139959)))
			{
				if (parser.HasNoSeparator())
				{
					return optionValue;
				}
				optionValue = parser.GetSourceValue();
			}
			else if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991498990, '\u008D', 4)))
			{
				if (parser.HasNoSeparator())
				{
					// A read returns the Password property as it is currently stored.
					return Password;
				}
				Password = parser.GetSourceValue();
			}
			else
			{
				// Any key not matched above is handed to the base implementation, and its result
				// is returned directly instead of the fixed string below.
				return base.ReadValue(parser);
			}
			// Every write reaches this line, as do reads of the session-title keys when there is
			// no session. All of them return the same fixed string, so the caller cannot tell from
			// the result which key was handled.
			return ResponseParser.DecodeStringAlternate(0, 333513042, 'ñ');
		}
	}
}
