/*
 * Builds a node tree from parser callbacks and writes it out through one of three writer kinds.
 * OpenSource checks the file and hands it to LoadScript, which calls Initialize. Initialize
 * creates the encoder in parts.Mode, with this object as both its arguments, and passes an
 * optional prelude, header, script, footer and epilogue to SplitFields. LoadDocument then takes
 * the encoder's active cursor and that cursor's PageNode tag as Session. The callbacks that do
 * work share textBuffer, collectText and parts, and they record caught errors in errorText instead
 * of throwing, so Initialize checks errorText once all input is fed.
 */
namespace DataAccess
{
	using System;
	using System.IO;
	using execmodel;
	using nsoftware.IPWorks;
	using nsoftware.IPWorksSSH;
	using ECertMgr = nsoftware.IPWorks.ECertMgr;
	using MelmeTro;
	using MelmeTro.core;
	using MelmeTro.core.j2cs;
	using MelmeTro.Formatters;
	using TDS.Core;
	/// <summary>
	/// Initialize replaces parts.Mode on each call, so reusing an instance discards the encoder
	/// from any earlier load.
	/// </summary>
	internal sealed class XmlEventHandler : CommandBase2, ISessionHost, nsoftware.core.IXmlpEvents
	{
		/// <summary>
		/// Collects messages from MIRORELExceptions caught in the callbacks; Initialize resets it
		/// before feeding input and throws if it no longer matches its compare value afterwards.
		/// </summary>
		private string errorText;
		/// <summary>
		/// Set by LoadDocument to the encoder's active cursor once all input has been fed.
		/// </summary>
		public TreeNode CurrentNode;
		/// <summary>
		/// Null until a successful Initialize; Attach checks it, but the Write methods use it
		/// without a null check.
		/// </summary>
		public PageNode Session;
		private string filePath;
		private string sourceName;
		/// <summary>
		/// When true, Initialize passes one fixed decoded block to SplitFields before the header
		/// and another after the footer.
		/// </summary>
		public bool isFlushEnabled;
		/// <summary>
		/// Holds pending character and whitespace text; it is cleared at every element start and
		/// end, and after FireCharacters hands it on.
		/// </summary>
		private ByteBuffer textBuffer;
		private string scriptText;
		/// <summary>
		/// Passed to EnableBuffering by Initialize, so SetEnabled only has an effect if it is
		/// called before Initialize.
		/// </summary>
		private bool bodyEnabled;
		/// <summary>
		/// False from the start of an element whose local name the settings exclude until the next
		/// element end; while false, FireCharacters ignores text and pending text is not flushed.
		/// </summary>
		private bool collectText;
		/// <summary>
		/// Shared callback state: Mode is the encoder, and IsEnabled marks pending text to flush at
		/// the next tag. Target and Source remember the last text node, so consecutive text under
		/// one cursor is merged. Prefix selects how LoadScript reads the file.
		/// </summary>
		private RemoveQualifier.ConnectionParts parts;
		/// <summary>
		/// With a non-null fileName, the path is resolved and sourceName becomes whatever
		/// ConfigParser.ReadFile returns for it; with null, filePath stays null and OpenSource will
		/// throw.
		/// </summary>
		public XmlEventHandler(string fileName)
		{
			CurrentNode = null;
			Session = null;
			sourceName = null;
			isFlushEnabled = true;
			textBuffer = new ByteBuffer();
			this.parts.IsEnabled = false;
			scriptText = ResponseParser.DecodeStringAlternate(5, 333513047, 'û');
			this.bodyEnabled = false;
			this.parts.Prefix = null;
			this.parts.Suffix = null;
			this.parts.Alias = null;
			collectText = true;
			if (fileName != null)
			{
				filePath = ConfigParser.ResolveFilePath((FeedContext)null, fileName);
				sourceName = ConfigParser.ReadFile(filePath);
			}
			this.parts.Target = null;
			this.parts.Source = null;
		}
		/// <summary>
		/// Takes the path and source name as given, without touching the file system; otherwise
		/// sets the same defaults as the other constructor.
		/// </summary>
		public XmlEventHandler(string path, string name)
		{
			CurrentNode = null;
			Session = null;
			sourceName = null;
			isFlushEnabled = true;
			textBuffer = new ByteBuffer();
			this.parts.IsEnabled = false;
			scriptText = ResponseParser.DecodeStringAlternate(5, 333513047, '\u0086');
			this.bodyEnabled = false;
			this.parts.Prefix = null;
			this.parts.Suffix = null;
			this.parts.Alias = null;
			collectText = true;
			filePath = path;
			sourceName = name;
			this.parts.Target = null;
			this.parts.Source = null;
		}
		/// <summary>
		/// Returns null until Initialize has set Session.
		/// </summary>
		public PageNode GetSessionInfo()
		{
			return Session;
		}
		/// <summary>
		/// sourceName is pushed onto context.Options only around SetSession and popped in the
		/// finally block, so the stack is restored even when SetSession throws; with a null
		/// sourceName nothing is pushed or popped.
		/// </summary>
		public void Attach(FeedContext context)
		{
			try
			{
				if (sourceName != null)
				{
					context.Options.Push(sourceName);
				}
				if (Session != null)
				{
					Session.SetSession(context);
				}
			}
			finally
			{
				if (sourceName != null)
				{
					context.Options.Pop();
				}
			}
		}
		/// <summary>
		/// Chooses the output by the writer's runtime type, testing QueryFormatter, then
		/// RadioButtonConfigurator, then SequenceLabelProvider; the first match wins, and any other
		/// writer gets Fail with a fixed message.
		/// </summary>
		public void WriteValue(BufferedWriter writer, string fileName)
		{
			if (writer is QueryFormatter)
			{
				WriteQueryFormatter((QueryFormatter)writer, fileName);
				return;
			}
			if (writer is RadioButtonConfigurator)
			{
				WriteRadioButtonConfigurator((RadioButtonConfigurator)writer, fileName);
				return;
			}
			if (writer is SequenceLabelProvider)
			{
				WriteSequenceLabelProvider((SequenceLabelProvider)writer, fileName);
				return;
			}
			writer.Fail(ConnectionOption.DecodeString(2, 1116044903, 0));
		}
		private void WriteQueryFormatter(QueryFormatter writer, string fileName)
		{
			string listText;
			writer.Append2(MIMEPart.DecodeString(null, 0, 'Ý', 278979329));
			writer.Append2(toitalic.DecodeString(991538306, 'K', 7)).BeginLine();
			writer.Append2(toitalic.DecodeString(991538347, 'Ø', 2)).BeginLine();
			writer.Append2(toitalic.DecodeString(991538357, 'í', 6)).AppendNewLine();
			writer.AppendFormat(toitalic.DecodeString(991538376, '\u0089', 1), new string[] { BufferedWriter.SplitAndJoin(fileName, true) }).BeginLine().AppendNewLine();
			writer.Append2(StringResolver.DecodeString(15L, null, 994171869, 7)).BeginLine();
			writer.Append2(StringResolver.DecodeString(4L, null, 994171852, 6)).BeginLine();
			writer.Append2(StringResolver.DecodeString(3L, null, 994171893, 1)).BeginLine();
			writer.Append2(StringResolver.DecodeString(8L, null, 994171925, 0)).BeginLine();
			writer.AppendNewLine();
			// listText is computed once and used in the declaration line, the formatted line after
			// it and WriteTree, so all three refer to the same list text.
			listText = BufferedWriter.FormatList(fileName);
			writer.Append2(ESExec.ConcatAll(new string[]
			{
				TDS_Token.DecodeCachedString(typeof(NativeStringRef), 4, 1094185521),
				BufferedWriter.SplitAndJoin(fileName, false),
				TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.InLoop), 8, 1094158630),
				listText,
				ConnectionOption.DecodeString(1, 1116044896, 8)
			}, 520, 555)).AppendNewLine();
			writer.AppendFormat(ConnectionOption.DecodeString(15, 1116044934, 7), new string[] { listText }).Append2(ECertMgr.DecodeString(8, 1, 675264716)).AppendNewLine().AppendNewLine().EndBlock();
			// The four Session calls run in this fixed order after the preamble, and they throw
			// NullReferenceException if Initialize has not set Session.
			this.Session.WriteTree(writer, listText);
			this.Session.WriteRecord(writer, false);
			this.Session.WriteColumns(writer, false);
			this.Session.WriteSection(writer, false);
			writer.Append2(DaemonDataSourceFactory.ResolveName('^', 7, 1485113771, typeof(TDS.Core.TDS_Header))).AppendNewLine().AppendNewLine();
			writer.Append2(TDS_Token.DecodeCachedString(typeof(Ed25519Signer), 6, 1094185924));
			writer.AppendCurrent().Append2(TDS_Token.DecodeCachedString(typeof(RecordWriter4), 0, 1094185957));
			writer.AppendCurrent().Append2(TDS_Token.DecodeCachedString(typeof(MelmeTro.core.DbMetaCacheContext), 2, 1094185917)).AppendNewLine();
			writer.TrimTrailing().Append2(ResponseParser.DecodeStringAlternate(4, 333518268, 'ú')).AppendNewLine();
		}
		private void WriteRadioButtonConfigurator(RadioButtonConfigurator writer, string fileName)
		{
			object name;
			name = new JavaFile(fileName).GetName();
			// Nothing at all is written when IsMissingValue reports the name derived from fileName
			// as missing.
			if (ConfigParser.IsMissingValue((string)name))
			{
				return;
			}
			// Each of the four sections is gated by its own writer flag, with true passed as the
			// second GetFlag argument; the closing lines after them are written whatever the flags
			// say.
			if (writer.GetFlag(ConnectionOption.DecodeString(5, 1116038015, 0), true))
			{
				writer.Append2(StringResolver.DecodeString(10L, null, 994171912, 8)).AppendNewLine();
				writer.Append2(StringResolver.DecodeString(5L, null, 994171937, 5)).AppendNewLine();
				writer.AppendNewLine();
				writer.Append2(StringResolver.DecodeString(14L, null, 994171973, 3)).AppendNewLine().EndBlock();
				writer.Append2(ECertMgr.DecodeString(14, 2, 675268619)).Append2(writer.Current()).Append2(ReturnValueCommand.DecodeTableEntry(1079497078, 31, 3, 1L)).BeginLine();
				writer.Append2(ECertMgr.DecodeString(5, 8, 675279392)).AppendNewLine().EndBlock();
				writer.Append2(writer.Current()).Append2(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MIMEPart.DecodeString(null, 2, '¢', 278979408), writer.GetAttrOr(DaemonDataSourceFactory.ResolveName('®', 7, 1485131017, typeof(XteaSymmetricAlgorithm)), ResponseParser.DecodeStringAlternate(2, 333513040, '¦')), ResponseParser.DecodeStringFromTable(1, 851951371, '\u000F'), '\u03EA', 896)).BeginLine();
			}
			if (writer.GetFlag(TDS_Token.DecodeCachedString(typeof(Envelope2), 6, 1094182809), true))
			{
				Session.WriteHeader(writer, (string)name);
			}
			if (writer.GetFlag(StringResolver.DecodeString(4L, null, 994171255, 0), true))
			{
				Session.WriteFooter(writer, false);
			}
			if (writer.GetFlag(ResponseParser.DecodeStringAlternate(6, 333537056, 'n'), true))
			{
				writer.TrimTrailing().Append2(ResponseParser.DecodeStringFromTable(8, 851951369, '"')).AppendNewLine().EndBlock();
			}
			writer.Append2(ECertMgr.DecodeString(9, 4, 675279726)).Append2(writer.Current()).Append2(DaemonDataSourceFactory.ResolveName('d', 4, 1485113834, typeof(nsoftware.core.ITarEvents))).Append2(writer.Current()).Append2(ECertMgr.DecodeString(6, 7, 675268668)).BeginLine();
			writer.Append2(ECertMgr.DecodeString(6, 6, 675268651)).BeginLine();
			writer.TrimTrailing().Append2(ResponseParser.DecodeStringAlternate(0, 333518264, 'ï')).AppendNewLine();
			writer.TrimTrailing().Append2(ECertMgr.DecodeString(7, 5, 675268699)).AppendNewLine();
		}
		private void WriteSequenceLabelProvider(SequenceLabelProvider writer, string fileName)
		{
			object name;
			// Follows the same steps as the radio-button output, but the Session calls are
			// WriteItem and WriteSummary.
			name = new JavaFile(fileName).GetName();
			if (ConfigParser.IsMissingValue((string)name))
			{
				return;
			}
			if (writer.GetFlag(ConnectionOption.DecodeString(8, 1116038012, 3), true))
			{
				writer.Append2(DaemonDataSourceFactory.ResolveName('c', 6, 1485113829, typeof(nsoftware.Sys.Internal.Public.RasBase)));
				writer.Append2(TDS_Token.DecodeCachedString(typeof(MelmeTro.core.j2cs.Converter), 2, 1094185906));
				writer.Append2(StringResolver.DecodeString(0L, null, 994171973, 3)).AppendNewLine().EndBlock();
				writer.Append2(ECertMgr.DecodeString(5, 6, 675268623)).Append2(writer.Current()).Append2(ReturnValueCommand.DecodeTableEntry(1079497076, 29, 1, 13L)).BeginLine();
				writer.Append2(ECertMgr.DecodeString(3, 6, 675279406)).AppendNewLine().EndBlock();
				writer.Append2(writer.Current()).Append2(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079497087, 6, 0, 13L), writer.GetAttrOr(DaemonDataSourceFactory.ResolveName('A', 8, 1485131014, typeof(MelmeTro.Formatters.urlencode)), ResponseParser.DecodeStringAlternate(4, 333513046, 'y')), ResponseParser.DecodeStringFromTable(8, 851951362, 'R'), '\u032D', 839)).BeginLine();
			}
			if (writer.GetFlag(TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.tomailto), 7, 1094182808), true))
			{
				Session.WriteItem(writer, (string)name);
			}
			if (writer.GetFlag(StringResolver.DecodeString(1L, null, 994171263, 8), true))
			{
				Session.WriteSummary(writer, false);
			}
			if (writer.GetFlag(ResponseParser.DecodeStringAlternate(2, 333537060, '·'), true))
			{
				writer.TrimTrailing().Append2(toitalic.DecodeString(991538407, '\u0094', 4)).AppendNewLine().EndBlock();
			}
			writer.Append2(ECertMgr.DecodeString(5, 3, 675279721)).Append2(writer.Current()).Append2(DaemonDataSourceFactory.ResolveName('ç', 3, 1485113837, typeof(nsoftware.IPWorks.DefaultESysLogEvents))).Append2(writer.Current()).Append2(TDS_Token.DecodeCachedString(typeof(SqlInsertStatement2), 1, 1094185801)).BeginLine();
			writer.Append2(TDS_Token.DecodeCachedString(typeof(KeyedHashVariantF), 6, 1094185852)).BeginLine();
			writer.TrimTrailing().Append2(ResponseParser.DecodeStringAlternate(7, 333518271, '%')).AppendNewLine();
			writer.TrimTrailing().Append2(ECertMgr.DecodeString(0, 1, 675268703));
		}
		/// <summary>
		/// A Prefix set through SetErrorMessage makes ReadAllText read the file with it; otherwise
		/// ResolveFlagValue reads it with CRSBEngine.usePlatformEncodedScripts. The text becomes
		/// the script for Initialize, with no header or footer.
		/// </summary>
		private void LoadScript(string path)
		{
			object text = null;
			if (!ConfigParser.IsMissingValue(this.parts.Prefix))
			{
				text = ConfigParser.ReadAllText((MIRORELContext)null, path, this.parts.Prefix);
			}
			else
			{
				text = ConfigParser.ResolveFlagValue((MIRORELContext)null, path, CRSBEngine.usePlatformEncodedScripts);
			}
			Initialize(sourceName, path, (string)text, null, null);
		}
		/// <summary>
		/// Keeps only the text before the last occurrence of the decoded marker, and also drops a
		/// carriage return right before it. For example, with the marker at index 5 and '\r' at
		/// index 4, characters 0 to 3 are kept. With no marker, the whole buffer value is used.
		/// </summary>
		private void FlushText()
		{
			int index = textBuffer.LastIndexOf(DaemonDataSourceFactory.ResolveName('¼', 8, 1485138560, typeof(ListWriter)));
			object text = null;
			if (index != -1)
			{
				if (index > 0 && textBuffer[index - 1] == '\r')
				{
					index--;
				}
				text = MelmeTro.core.j2cs.Converter.GetSubstring(textBuffer, 0, index);
			}
			else
			{
				text = ObjectHelper.GetValueOr<object>(textBuffer, 491, 'ǜ');
			}
			AppendText((string)text);
		}
		/// <summary>
		/// Does nothing when there is no active cursor. If the last text node was created under
		/// this same cursor and its writer is still held, the text is appended there; otherwise a
		/// new TreeNode is built under the cursor, parsed, attached and remembered in Target and
		/// Source.
		/// </summary>
		private void AppendText(string text)
		{
			try
			{
				TreeNode cursor = parts.Mode.ActiveCursor;
				if (cursor == null)
				{
					return;
				}
				if (parts.Target == cursor && parts.Source != null)
				{
					parts.Source.AppendText(text);
					return;
				}
				TreeNode node = new TreeNode(cursor, ReturnValueCommand.DecodeTableEntry(1079494285, 26, 2, 1L), DaemonDataSourceFactory.ResolveName('8', 6, 1485113369, typeof(nsoftware.core.ISftpEvents)), ReturnValueCommand.DecodeTableEntry(1079471459, 8, 0, 7L), DaemonDataSourceFactory.ResolveName('_', 3, 1485113493, typeof(nsoftware.core.ITripledesEvents)), new JavaVector(), new JavaVector(), -1, -1, parts.Mode, parts.Mode.fetchSize);
				node.buffer.Append(text);
				ExpressionParser.Parse(node);
				cursor.AttachChild(node);
				parts.Target = cursor;
				// Source is the node's tag cast to FeedWriter; FireEndElement clears it, so text
				// after an element end starts a new node.
				parts.Source = (FeedWriter)node.tag;
			}
			catch (MIRORELException ex)
			{
				// Parse or attach failures are appended to errorText instead of thrown, so the
				// callbacks keep running and Initialize reports the failures after all input.
				errorText = ESExec.ConcatAll(new string[]
				{
					errorText,
					ReturnValueCommand.DecodeTableEntry(1079497212, 29, 4, 6L),
					ex.GetCode(),
					toitalic.DecodeString(991538212, 'ª', 5),
					ProtocolException.FormatException(ex),
					DaemonDataSourceFactory.ResolveName('\u0081', 2, 1485138570, typeof(ConfigNode))
				}, 497, 466);
			}
		}
		/// <summary>
		/// Any whitespace buffered earlier is sent along with this text, and the buffer is then
		/// emptied. IsEnabled is set so that whitespace arriving next is flushed at the following
		/// tag.
		/// </summary>
		public void FireCharacters(string text)
		{
			if (collectText && text != null)
			{
				// Empty text leaves the buffer and IsEnabled unchanged.
				if (ExistsExecutor.GetLength<string>(text, '\u008C', '¸') != 0)
				{
					textBuffer.Append(text);
					AppendText((string)ObjectHelper.GetValueOr<object>(textBuffer, 937, 'Ξ'));
					textBuffer.SetLength(0);
					this.parts.IsEnabled = true;
				}
			}
		}
		public void FireComment(string text)
		{
		}
		/// <summary>
		/// Pending text is flushed before the cursor is touched; then collection is switched back
		/// on and the buffer is reset for what follows.
		/// </summary>
		public void FireEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
		{
			if (this.parts.IsEnabled && collectText)
			{
				FlushText();
			}
			collectText = true;
			textBuffer.SetLength(0);
			this.parts.IsEnabled = false;
			object cursor = parts.Mode.ActiveCursor;
			try
			{
				// The active cursor is parsed again at each element end; a cursor that is not a
				// TreeNode is passed as null.
				ExpressionParser.Parse(cursor as TreeNode);
				if (parts.Source != null)
				{
					parts.Source = null;
				}
			}
			catch (MIRORELException ex)
			{
				errorText = ESExec.ConcatAll(new string[]
				{
					errorText,
					ex.GetCode(),
					ResponseParser.DecodeStringAlternate(7, 333518371, '1'),
					ex.GetDetails(),
					ResponseParser.DecodeStringAlternate(2, 333518374, '\u009F'),
					ProtocolException.FormatException(ex),
					DaemonDataSourceFactory.ResolveName('\u0086', 2, 1485138570, typeof(nsoftware.IPWorks.DefaultETFTPEvents))
				}, 468, 503);
			}
		}
		public void FireEndPrefixMapping(string prefix)
		{
		}
		public void FireError(int code, string description)
		{
		}
		public void FireEvalEntity(string entity, string[] value)
		{
		}
		/// <summary>
		/// Whitespace is buffered without any check, even while collectText is false; it only
		/// reaches a node through a later flush or FireCharacters call.
		/// </summary>
		public void FireIgnorableWhitespace(string text)
		{
			textBuffer.Append(text);
		}
		/// <summary>
		/// Adds a separate child node that wraps the text between two decoded strings; unlike
		/// AppendText, it never merges with an earlier node and leaves Target and Source unchanged.
		/// </summary>
		public void FireMeta(string text)
		{
			if (text == null || ExistsExecutor.GetLength<string>(text, 'ĸ', 'Č') == 0)
			{
				return;
			}
			object cursor = parts.Mode.ActiveCursor;
			if ((TreeNode)cursor == null)
			{
				return;
			}
			try
			{
				TreeNode node = new TreeNode(cursor as TreeNode, ReturnValueCommand.DecodeTableEntry(1079494282, 10, 5, 11L), DaemonDataSourceFactory.ResolveName('ò', 2, 1485113373, typeof(ICountable)), ReturnValueCommand.DecodeTableEntry(1079471456, 25, 3, 7L), DaemonDataSourceFactory.ResolveName('Ë', 5, 1485113491, typeof(TimeHelper)), new JavaVector(), new JavaVector(), -1, -1, parts.Mode, parts.Mode.fetchSize);
				node.buffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('G', 3, 1485113485, typeof(MelmeTro.core.KeyCheckBase)), text, TDS_Token.DecodeCachedString(typeof(ForwardingWriter), 3, 1094168024), '\u022B', 577));
				ExpressionParser.Parse(node);
				(cursor as TreeNode).AttachChild(node);
			}
			catch (MIRORELException ex)
			{
				errorText = ESExec.ConcatAll(new string[]
				{
					errorText,
					ReturnValueCommand.DecodeTableEntry(1079497215, 22, 7, 3L),
					ex.GetCode(),
					toitalic.DecodeString(991538212, 'q', 5),
					ProtocolException.FormatException(ex),
					DaemonDataSourceFactory.ResolveName('\u0089', 4, 1485138572, typeof(EncryptionTransform))
				}, 242, 209);
			}
			// Set even when parsing failed, so text buffered after this item is flushed at the
			// next tag while collection is on.
			this.parts.IsEnabled = true;
		}
		/// <summary>
		/// Works like FireMeta, with its own node arguments and wrapping strings.
		/// </summary>
		public void FirePI(string text)
		{
			if (text == null || ExistsExecutor.GetLength<string>(text, 'ɇ', 'ɳ') == 0)
			{
				return;
			}
			object cursor = parts.Mode.ActiveCursor;
			if ((TreeNode)cursor == null)
			{
				return;
			}
			try
			{
				TreeNode node = new TreeNode(cursor as TreeNode, ReturnValueCommand.DecodeTableEntry(1079494284, 12, 3, 11L), DaemonDataSourceFactory.ResolveName('\u0097', 1, 1485113374, typeof(MelmeTro.FileOps.Move)), ReturnValueCommand.DecodeTableEntry(1079471456, 22, 3, 15L), DaemonDataSourceFactory.ResolveName('ï', 3, 1485113493, typeof(NntpHelper)), new JavaVector(), new JavaVector(), -1, -1, parts.Mode, parts.Mode.fetchSize);
				node.buffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(1, 851951245, 'l'), text, DaemonDataSourceFactory.ResolveName('#', 1, 1485113482, typeof(NextMonthRange2)), '\\', 54));
				ExpressionParser.Parse(node);
				(cursor as TreeNode).AttachChild(node);
			}
			catch (MIRORELException ex)
			{
				errorText = ESExec.ConcatAll(new string[]
				{
					errorText,
					ReturnValueCommand.DecodeTableEntry(1079497200, 1, 8, 13L),
					ex.GetCode(),
					toitalic.DecodeString(991538217, '\u000F', 8),
					ProtocolException.FormatException(ex),
					DaemonDataSourceFactory.ResolveName('¾', 0, 1485138568, typeof(ResourceMarker))
				}, 309, 278);
			}
			this.parts.IsEnabled = true;
		}
		public void FireSpecialSection(string name, string text)
		{
		}
		/// <summary>
		/// Pending text from before this tag is flushed first; an excluded local name then turns
		/// collection off until the next element end.
		/// </summary>
		public void FireStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
		{
			if (this.parts.IsEnabled && collectText)
			{
				FlushText();
			}
			if (ResponseBuilder.Settings.IsExcludedName(localName))
			{
				collectText = false;
			}
			textBuffer.SetLength(0);
			this.parts.IsEnabled = false;
		}
		public void FireStartPrefixMapping(string prefix, string uri)
		{
		}
		/// <summary>
		/// Rejects a null or matching path before touching the file service. An IOException from
		/// FileExists is rethrown as the same coded MIRORELException as a missing file, naming the
		/// path.
		/// </summary>
		public void OpenSource()
		{
			if (filePath == null || SmpSessionTable.KeysEqual<string, string>(filePath, ResponseParser.DecodeStringAlternate(6, 333513044, 'Ê'), 'Ǥ', 'Ɗ'))
			{
				throw new MIRORELException(ResponseParser.DecodeStringFromTable(5, 851948283, 'K'), StringResolver.DecodeString(2L, null, 994172217, 3));
			}
			object path = filePath;
			// The file service is created only for this existence check.
			MIRORELFileService fileService = new RoutingFileService(null);
			try
			{
				if (!((IFileServiceExtended)fileService).FileExists(path as string, ResponseParser.DecodeStringAlternate(7, 333513045, '/')))
				{
					throw new IOException();
				}
			}
			catch (IOException)
			{
				throw new MIRORELException(ResponseParser.DecodeStringFromTable(5, 851948283, '\u008C'), ConditionNormalizer2.ConcatOrReplace<string, string, string>(MIMEPart.DecodeString(null, 3, '¨', 278979527), filePath, toitalic.DecodeString(991537700, 'Ú', 6), 'I', 35));
			}
			// LoadScript reads the file and runs Initialize, which builds Session, only after the
			// existence check has passed.
			LoadScript(filePath);
		}
		/// <summary>
		/// Passes one more decoded token to the encoder after all input, then reads its active
		/// cursor. A null cursor throws NullReferenceException, and a tag that is not a PageNode
		/// throws InvalidCastException; Initialize wraps both.
		/// </summary>
		private void LoadDocument()
		{
			parts.Mode.ProcessToken(ResponseParser.DecodeStringAlternate(0, 333515552, '\u008F'));
			CurrentNode = parts.Mode.ActiveCursor;
			Session = (PageNode)CurrentNode.tag;
		}
		public void SetEnabled(bool enabled)
		{
			this.bodyEnabled = enabled;
		}
		/// <summary>
		/// Stores the value in parts.Prefix, which only LoadScript reads, so it must be set before
		/// OpenSource to matter.
		/// </summary>
		public void SetErrorMessage(string value)
		{
			this.parts.Prefix = value;
		}
		public void Initialize(string name, string host, string script, string header, string footer)
		{
			try
			{
				sourceName = name;
				parts.Mode = new EntityEncoder(this, this);
				parts.Mode.EnableBuffering(bodyEnabled);
				parts.Mode.SetEnabled(true);
				if (host == null)
				{
					// A null host is replaced by a decoded default before it is stored on the
					// encoder.
					host = ResponseParser.DecodeStringAlternate(1, 333513043, 'a');
				}
				parts.Mode.hostName = host;
				parts.Mode.tableName = name;
				ConnectionOptions.WriteHeader(parts.Mode);
				// Reset only after the header write, so only errors the callbacks record from here
				// on count toward the check below.
				errorText = ResponseParser.DecodeStringAlternate(5, 333513047, '\u007F');
				scriptText = script;
				if (isFlushEnabled)
				{
					parts.Mode.SplitFields(ECertMgr.DecodeString(2, 7, 675268714));
				}
				if (header != null)
				{
					parts.Mode.SplitFields(header);
				}
				// Captured after the prelude and header but before the script: with fetchSize 10,
				// maxRows becomes 9, and columnCount records the encoder's Position at this point.
				parts.Mode.maxRows = parts.Mode.fetchSize - 1;
				parts.Mode.columnCount = parts.Mode.Position;
				// Collection is switched on again before the script, so any exclusion left over
				// from the header does not suppress the script's text.
				collectText = true;
				parts.Mode.SplitFields(script);
				if (footer != null)
				{
					parts.Mode.SplitFields(footer);
				}
				if (isFlushEnabled)
				{
					parts.Mode.SplitFields(ECertMgr.DecodeString(6, 6, 675268858));
				}
				// If errorText does not equal the decoded value after all input is fed, the
				// accumulated text is thrown in a MIRORELException.
				if (!SmpSessionTable.KeysEqual<string, string>(errorText, ResponseParser.DecodeStringAlternate(3, 333513041, '\u008E'), '¢', 'Ì'))
				{
					throw new MIRORELException(ResponseParser.DecodeStringFromTable(0, 851948286, 'u'), QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('q', 4, 1485138572, typeof(EmptyResultSet4)), errorText, 982, 960));
				}
				this.LoadDocument();
				if (Session == null)
				{
					throw new MIRORELException(ResponseParser.DecodeStringFromTable(6, 851948280, 'V'), TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.IEXMLEncryptEvents), 3, 1094185741));
				}
			}
			catch (Exception ex)
			{
				throw new MIRORELException(ResponseParser.DecodeStringFromTable(3, 851948285, 'é'), DaemonDataSourceFactory.ResolveName('Ò', 6, 1485138574, typeof(Community.CsharpSqlite.Sqlite3.sAggs)) + errorText + ResponseParser.DecodeStringAlternate(4, 333536862, '=') + ProtocolException.FormatException(ex));
			}
		}
		/// <summary>
		/// Runs RegisterResourceResolver once, before the first instance is created or any static
		/// member is used.
		/// </summary>
		static XmlEventHandler()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
