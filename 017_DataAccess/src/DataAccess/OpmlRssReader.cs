/*
 * Keeps an outline document in two forms: a serialized byte buffer (content) and a parsed model
 * made of a header part, a list of namespace entries and a list of outline nodes. The methods
 * convert between the two forms. SetStateText, OpenDocument and LoadFile put bytes into content
 * and call ParseContent, which resets the model, feeds the text to the parser and walks the parsed
 * tree with LoadOutlines. Setters, AddEntry, SendText and CompareIgnoreCase mark the model dirty,
 * and PumpWorker rebuilds the text with BuildDocument only when something is dirty. Transfer and
 * connection callbacks are relayed to the IRssEvents owner when one exists, and XML processing
 * instructions extend the prolog.
 */
using System;

namespace DataAccess
{
	/// <summary>
	/// Implements both parser event interfaces because the constructor passes this instance to the
	/// FileTransfer parser and to the OpmlEventForwarder as their callback target.
	/// </summary>
	sealed class OpmlRssReader : ChunkedStreamWriter, nsoftware.core.IOpmlEvents, nsoftware.core.IXmlpEvents
	{
		/// <summary>
		/// Holds four format names indexed by formatIndex. BuildDocument writes
		/// FormatNames[formatIndex] into the header, and ParseContent maps a parsed format value
		/// back to its index by comparing it with each entry.
		/// </summary>
		private static string[] FormatNames ;

		/// <summary>
		/// Holds one flag value for each position of FormatNames: 0, 1, 2 and 4.
		/// </summary>
		private static int[] FormatFlags ;

		/// <summary>
		/// Maps each header field name to a RangeState pair; the static constructor fills this
		/// table once for all instances.
		/// </summary>
		private static System.Collections.Hashtable HeaderFields ;

		private static System.Collections.Hashtable HeaderExtensions ;

		private static System.Collections.Hashtable OutlineExtensions ;

		/// <summary>
		/// Maps each outline field name to a RangeState pair; the static constructor fills this
		/// table once, after the header fields.
		/// </summary>
		private static System.Collections.Hashtable OutlineFields ;

		/// <summary>
		/// Holds CellReader entries. A slot may stay null until EnsureNamespace fills it, and
		/// ParseContent replaces the list with the one the parser returns.
		/// </summary>
		private ItemList namespaces ;

		/// <summary>
		/// Holds the outline nodes (QueryCommand3) in the order they are loaded or inserted;
		/// BuildDocument writes them after the header sections.
		/// </summary>
		private ItemList outlines ;

		/// <summary>
		/// A value of -1 means no limit. Otherwise LoadOutlines stops adding outlines to the list
		/// once it holds this many, although it still walks their children.
		/// </summary>
		private int outlineLimit ;

		/// <summary>
		/// Indexes FormatNames and stays in the range 0 to 3; at 0, BuildDocument writes a fixed
		/// header instead of a named format.
		/// </summary>
		private int formatIndex ;

		/// <summary>
		/// Holds the text written before the document body. It is set through ReadValue, reset by
		/// InitializeState and extended by FirePI while parsing.
		/// </summary>
		private System.String prolog ;

		/// <summary>
		/// Holds the serialized document; ParseContent reads from it and BuildDocument writes to
		/// it.
		/// </summary>
		private byte[] content ;

		/// <summary>
		/// Set by any edit to the model and cleared after a build or a parse; outlines also carry
		/// their own IsDirty flags, which HasPendingChanges checks.
		/// </summary>
		private bool isDirty ;

		private FileTransfer parser ;

		/// <summary>
		/// When true, OpenDocument throws if the value from GetServerName2 equals a fixed string;
		/// the default is true.
		/// </summary>
		private bool rejectContentType ;

		/// <summary>
		/// Stays null unless the constructor's first argument implements IRssEvents; in that case
		/// every relay method below does nothing.
		/// </summary>
		private nsoftware.core.IRssEvents events ;

		/// <summary>
		/// Only 0 or 1 can be stored through SetFlags; BuildDocument passes this value to
		/// SetPosition on each dirty outline.
		/// </summary>
		public int Level ;

		/// <summary>
		/// First holds the header part (a ResultSetExporter, replaceable through SetCurrentItem)
		/// and Second holds the OpmlEventForwarder; the constructor creates both.
		/// </summary>
		private ParameterSet.ColumnPair documentParts ;


		/// <summary>
		/// Builds the shared lookup tables once, before any instance runs; the resource resolver is
		/// registered before any of the string lookups that follow.
		/// </summary>
		static OpmlRssReader()
		{
			QueryNormalizer2.RegisterResourceResolver();

			string[] names = new string[4];
			names[0] = ResponseParser.DecodeStringAlternate(1, 333513043, 'Å');
			names[1] = DaemonDataSourceFactory.ResolveName('\u0095', 8, 1485155389, typeof(Community.CsharpSqlite.Sqlite3._aTable));
			names[2] = TDS.Core.TDS_Token.DecodeCachedString(typeof(HttpFileService.HttpFileStream), 7, 1094148068);
			names[3] = ResponseParser.DecodeStringFromTable(6, 851953131, '?');
			FormatNames = names;

			FormatFlags  = new int[]
				{
					0,
					1,
					2,
					4
				};

			HeaderFields  = new System.Collections.Hashtable();

			HeaderExtensions  = new System.Collections.Hashtable ();

			OutlineExtensions  = new System.Collections.Hashtable ();

			OutlineFields  = new System.Collections.Hashtable ();

			// Registers each header field name with a RangeState; the pairs used here are (1,1),
			// (1,0), (4,0) and (2,0).
			NetworkUtilities.SetDictionaryValue(HeaderFields, DaemonDataSourceFactory.ResolveName('\u000C', 8, 1485114245, typeof(MelmeTro.core.ClusterDataContext)), new RangeState(1, 1));
			NetworkUtilities.SetDictionaryValue(HeaderFields, MelmeTro.core.ConnectionOption.DecodeString(8, 1116043478, 5), new RangeState(1, 1));
			NetworkUtilities.SetDictionaryValue(HeaderFields, ResponseParser.DecodeStringFromTable(1, 851960555, 'é'), new RangeState(1, 1));
			NetworkUtilities.SetDictionaryValue(HeaderFields, MelmeTro.Formatters.toitalic.Ⴃ(991538228, '\u0083', 6), new RangeState(1, 1));
			NetworkUtilities.SetDictionaryValue(HeaderFields, MelmeTro.Formatters.toitalic.Ⴃ(991536533, '»', 3), new RangeState(1, 0));
			NetworkUtilities.SetDictionaryValue(HeaderFields, MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'Ä', 278981275), new RangeState(1, 0));
			NetworkUtilities.SetDictionaryValue(HeaderFields, StringResolver.DecodeString(3L, null, 994170548, 8), new RangeState(1, 0));
			NetworkUtilities.SetDictionaryValue(HeaderFields, ResponseParser.DecodeStringFromTable(4, 851945137, 'Î'), new RangeState(1, 0));
			NetworkUtilities.SetDictionaryValue(HeaderFields, MelmeTro.core.ConnectionOption.DecodeString(1, 1116041838, 3), new RangeState(1, 0));
			NetworkUtilities.SetDictionaryValue(HeaderFields, ResponseParser.DecodeStringAlternate(0, 333539434, 'Ü'), new RangeState(1, 0));
			NetworkUtilities.SetDictionaryValue(HeaderFields, ResponseParser.DecodeStringFromTable(0, 851945088, '¾'), new RangeState(4, 0));
			NetworkUtilities.SetDictionaryValue(HeaderFields, nsoftware.IPWorks.ECertMgr.Ⴍ(11, 6, 675267457), new RangeState(4, 0));
			NetworkUtilities.SetDictionaryValue(HeaderFields, StringResolver.DecodeString(4L, null, 994088324, 2), new RangeState(1, 0));
			NetworkUtilities.SetDictionaryValue(HeaderFields, MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u008F', 278981624), new RangeState(1, 0));
			NetworkUtilities.SetDictionaryValue(HeaderFields, StringResolver.DecodeString(7L, null, 994125982, 7), new RangeState(1, 0));
			NetworkUtilities.SetDictionaryValue(HeaderFields, StringResolver.DecodeString(8L, null, 994170423, 7), new RangeState(4, 0));
			NetworkUtilities.SetDictionaryValue(HeaderFields, TDS.Core.TDS_Token.DecodeCachedString(typeof(ResultHandler), 6, 1094126655), new RangeState(2, 0));
			NetworkUtilities.SetDictionaryValue(HeaderFields, ReturnValueCommand.DecodeTableEntry(1079325241, 26, 5, 1L), new RangeState(1, 1));
			NetworkUtilities.SetDictionaryValue(HeaderFields, MelmeTro.Formatters.toitalic.Ⴃ(991505537, '¿', 1), new RangeState(1, 1));
			NetworkUtilities.SetDictionaryValue(HeaderFields, ResponseParser.DecodeStringFromTable(8, 851910562, '\u009D'), new RangeState(1, 1));
			NetworkUtilities.SetDictionaryValue(HeaderFields, DaemonDataSourceFactory.ResolveName('<', 3, 1485155375, typeof(ParentTelnetHandler)), new RangeState(1, 1));
			NetworkUtilities.SetDictionaryValue(HeaderFields, MelmeTro.core.ConnectionOption.DecodeString(6, 1116073499, 8), new RangeState(1, 0));
			NetworkUtilities.SetDictionaryValue(HeaderFields, StringResolver.DecodeString(10L, null, 994088347, 7), new RangeState(1, 0));
			NetworkUtilities.SetDictionaryValue(HeaderFields, nsoftware.IPWorks.ECertMgr.Ⴍ(9, 0, 675236269), new RangeState(1, 1));
			NetworkUtilities.SetDictionaryValue(HeaderFields, ResponseParser.DecodeStringFromTable(4, 851910588, 'a'), new RangeState(1, 1));
			NetworkUtilities.SetDictionaryValue(HeaderFields, MelmeTro.core.ConnectionOption.DecodeString(6, 1116073472, 5), new RangeState(1, 1));
			NetworkUtilities.SetDictionaryValue(HeaderFields, MelmeTro.Formatters.toitalic.Ⴃ(991505556, 'N', 8), new RangeState(1, 1));
			// Registers the outline field names with the same set of RangeState pairs as the
			// header fields.
			NetworkUtilities.SetDictionaryValue(OutlineFields, DaemonDataSourceFactory.ResolveName('ï', 3, 1485114254, typeof(execmodel.BaseValue.ComparableOperandBase)), new RangeState(1, 1));
			NetworkUtilities.SetDictionaryValue(OutlineFields, ResponseParser.DecodeStringFromTable(8, 851960546, '\u0080'), new RangeState(1, 1));
			NetworkUtilities.SetDictionaryValue(OutlineFields, MelmeTro.core.ConnectionOption.DecodeString(10, 1116043474, 1), new RangeState(1, 0));
			NetworkUtilities.SetDictionaryValue(OutlineFields, ReturnValueCommand.DecodeTableEntry(1079388658, 27, 8, 5L), new RangeState(4, 0));
			NetworkUtilities.SetDictionaryValue(OutlineFields, ResponseParser.DecodeStringAlternate(0, 333539381, ' '), new RangeState(4, 0));
			NetworkUtilities.SetDictionaryValue(OutlineFields, ResponseParser.DecodeStringFromTable(6, 851945139, '«'), new RangeState(4, 0));
			NetworkUtilities.SetDictionaryValue(OutlineFields, ResponseParser.DecodeStringAlternate(6, 333538069, 'H'), new RangeState(2, 0));
			NetworkUtilities.SetDictionaryValue(OutlineFields, StringResolver.DecodeString(1L, null, 994170419, 3), new RangeState(2, 0));
			NetworkUtilities.SetDictionaryValue(OutlineFields, MelmeTro.core.ConnectionOption.DecodeString(10, 1116032512, 2), new RangeState(4, 0));
			NetworkUtilities.SetDictionaryValue(OutlineFields, TDS.Core.TDS_Token.DecodeCachedString(typeof(AbstractDaemon), 4, 1094126539), new RangeState(2, 0));
		}


		/// <summary>
		/// Gives every field its default value first, then builds the parser and the forwarder with
		/// this instance as their callback target, and finally resets the model.
		/// </summary>
		public OpmlRssReader (object a, object b) : base (a, b)
		{
			documentParts  = new ParameterSet.ColumnPair();
			documentParts .First  = new ResultSetExporter();
			
			namespaces  = new ItemList();
			
			outlines  = new ItemList();
			
			outlineLimit  = -1;
			
			formatIndex  = 0;
			
			prolog  = ResponseParser.DecodeStringAlternate(7, 333513045, 'ç');
			
			content  = DataChannelBase.EmptyBytes;
			
			isDirty  = false;
			
			parser  = null;
			
			documentParts .Second  = null;
			
			rejectContentType  = true;
			
			events  = null;
			
			Level  = 0;
			
            // Uses the first argument as the event sink only when it implements IRssEvents.
            if(a is nsoftware.core.IRssEvents)
            {
                events  = (nsoftware.core.IRssEvents) a;
            }
            
            ႭႰႰ(0L);
			
			parser  = new FileTransfer(this, b);
			
			dnd.ႠႨ(DaemonDataSourceFactory.ResolveName('¼', 3, 1485140388, typeof(MelmeTro.Formatters.sqrt)));
			
			documentParts .Second  = new OpmlEventForwarder (this, b);

			// InitializeState uses parser, documentParts.First and documentParts.Second, so it
			// must run after all three are assigned. An AppException from it is swallowed so that
			// construction still completes.
			try
			{
				InitializeState();
			}
			catch (AppException)
			{
			}
		}


		/// <summary>
		/// Disposes the parser and the forwarder that this instance created, then lets the base
		/// class release its own resources; each one is checked for null in case it was never
		/// assigned.
		/// </summary>
		public override void OnDisposing(bool a)
		{
			if(parser  != null)
			{
				parser .Dispose();
			}
			
			if(documentParts .Second  != null)
			{
				documentParts .Second .Dispose();
			}
			
			base.OnDisposing (a);
		}


		/// <summary>
		/// Replaces content with the encoded text and parses it at once, which discards the current
		/// model.
		/// </summary>
		public void SetStateText(System.String a)
		{
			content  = StringDecoder.GetBytes(a);
			
			ParseContent();
		}


		/// <summary>
		/// Returns the document as text and rebuilds content from the model first when anything is
		/// dirty. If BuildDocument throws an AppException, the error description becomes content,
		/// so the caller gets the message text instead of an exception.
		/// </summary>
		public System.String PumpWorker()
		{
			if(HasPendingChanges())
			{
				try
				{
					BuildDocument();
				}
				catch (AppException error)
				{
					content  = StringDecoder.GetBytes(error.GetDescription());
				}
			}
			
			return dnd.ႠႣ(content);
		}


		/// <summary>
		/// Returns true if the instance flag is set or any outline reports IsDirty; with a clean
		/// flag and no outlines it returns false.
		/// </summary>
		private bool HasPendingChanges()
		{
			if(isDirty)
			{
				return true;
			}
			
			for(int index  = 0 ; index  < outlines.CountItems(); index ++)
			{
				if(GetOutline(index).IsDirty)
				{
					return true;
				}
			}
			
			return false;
		}


		/// <summary>
		/// Accepts only 0 to 3, the valid indexes of the four-entry FormatNames, and marks the
		/// document for a rebuild. For example, 4 or -1 throws AppException 230.
		/// </summary>
		public void SetDepth(int a)
		{
			if(a < 0 || a > 3)
			{
				throw new AppException (230, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSL.EJSONS), 2, 1094147979));
			}
			
			formatIndex  = a;
			
			isDirty  = true;
		}


		/// <summary>
		/// Returns the format index set by SetDepth, by InitializeState (3) or by ParseContent.
		/// </summary>
		public int GetStopRequested()
		{
			return formatIndex ;
		}


		/// <summary>
		/// Checks the index and fills a null slot with an empty CellReader, so an in-range index
		/// never returns null.
		/// </summary>
		public CellReader GetNodeAt(int a)
		{
			EnsureNamespace(a);
			
			return (CellReader) namespaces.GetItem(a);
		}


		internal void EnsureNamespace(int a)
		{
			// Any index on an empty list is out of range and throws AppException 232.
			if(a < 0 || a >= namespaces.CountItems())
			{
				throw new AppException (232, DaemonDataSourceFactory.ResolveName('è', 4, 1485155427, typeof(CountedValue)));
			}
			
			if(namespaces.GetItem(a) == null)
			{
				namespaces.SetItem(new CellReader(), a);
			}
		}


		/// <summary>
		/// Returns the list object that BuildDocument serializes, so the caller sees and changes
		/// the same entries.
		/// </summary>
		public ItemList GetStatusMessage()
		{
			return namespaces ;
		}


		public ResultSetExporter GetStatusDetail()
		{
			return (ResultSetExporter) documentParts .First ;
		}


		/// <summary>
		/// Replaces the header part that BuildDocument writes and that ResolveNode returns for the
		/// header path.
		/// </summary>
		public void SetCurrentItem(ResultSetExporter a)
		{
			documentParts .First  = a;
		}


		public ItemList GetActive()
		{
			return outlines;
		}


		/// <summary>
		/// Returns the outline count; AddEntry uses it to check the insert position.
		/// </summary>
		public int GetWorkerThread()
		{
			return outlines.CountItems();
		}


		private void CheckOutlineIndex(int a)
		{
			if(a < 0 || a >= outlines.CountItems())
			{
				throw new AppException (232, DaemonDataSourceFactory.ResolveName('@', 7, 1485155424, typeof(MelmeTro.Formatters.arraymedian)));
			}
		}


		/// <summary>
		/// Converts an out-of-range index into AppException 232 before the list is read.
		/// </summary>
		private QueryCommand3 GetOutline(int a)
		{
            CheckOutlineIndex(a);
			
			return (QueryCommand3) outlines.GetValueAt(a);
		}


		/// <summary>
		/// Only 0 and 1 are accepted; any other value throws AppException 202 and leaves Level
		/// unchanged.
		/// </summary>
		public void SetFlags(int a)
		{
			if(a != 0 && a != 1)
			{
				throw new AppException (202, ResponseParser.DecodeStringFromTable(1, 851910425, 'Þ'));
			}
			
			Level  = a;
		}


		public int StopThreads()
		{
			return Level;
		}


		/// <summary>
		/// Handles the settings this class owns and passes every other name to the base class. For
		/// each setting, HasNoSeparator selects a read, which returns the current value as text.
		/// Otherwise the new value is taken from the query and a fixed acknowledgement string is
		/// returned.
		/// </summary>
		protected internal override string ReadValue(QueryParser a)
		{
			object result ;

			if(a.ContainsValue(ResponseParser.DecodeStringFromTable(7, 851910460, '}')))
			{
				if(a.HasNoSeparator())
				{
					result  = SubExpressionWrapper.ToText<object>(StopThreads(), '\u00A0', 227);
				}
				else
				{
					// Sends the integer through SetFlags, so a value other than 0 or 1 throws
					// instead of being stored.
					SetFlags(a.GetCharCount());
					
					result  = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0092');
				}
			}
			else if(a.ContainsValue(StringResolver.DecodeString(11L, null, 994088360, 4)))
			{
				// This setting has only a read form and resolves its argument as a path through
				// GetNodeValue.
				result  = GetNodeValue(a.GetSourceValue());
			}
			else if(a.ContainsValue(ResponseParser.DecodeStringFromTable(2, 851910347, '?')))
			{
				if(a.HasNoSeparator())
				{
					result  = SubExpressionWrapper.ToText<object>(outlineLimit, '\u0381', 962);
				}
				else
				{
					// Stores the value with no range check, so -1 restores the unlimited case; the
					// limit applies at the next ParseContent.
					outlineLimit  = a.GetCharCount();
					
					result  = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0092');
				}
			}
			else if(a.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079325250, 10, 5, 11L)))
			{
				if(a.HasNoSeparator())
				{
					result  = prolog;
				}
				else
				{
					// Marks the document dirty so that the next PumpWorker writes the new prolog.
					prolog  = a.GetSourceText();
					
					isDirty  = true;
					
					result  = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0092');
				}
			}
			else if(a.ContainsValue(StringResolver.DecodeString(6L, null, 994088407, 8)) && !a.HasNoSeparator())
			{
				// Handles only the write form. An index outside the outline list is ignored, but
				// the call is still acknowledged.
				int index  = a.GetIndex();
				
				if(index  >= 0 && index  < outlines.CountItems())
				{
					((QueryCommand3) outlines.GetItem(index)).SetLabel(a.GetSourceText());
				}
				
				result  = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0092');
			}
			else if(a.ContainsValue(nsoftware.IPWorks.ECertMgr.Ⴍ(2, 7, 675236346)))
			{
				if(a.HasNoSeparator())
				{
					result  = SubExpressionWrapper.ToText<object>(rejectContentType, 'Ľ', 382);
				}
				else
				{
					// ValidateTokens turns the query text into the boolean that is stored.
					rejectContentType  = a.ValidateTokens();
					
					result  = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0092');
				}
			}
			else
			{
				result  = base.ReadValue(a);
			}
			
			return (string)result ;
		}


		/// <summary>
		/// Resolves the first path part to a node and looks up the second part on it; the third
		/// part from SplitPath is not used here.
		/// </summary>
		private string GetNodeValue(string a)
		{
			string[] parts  = SplitPath(a);
			
			QueryNode4 node  = ResolveNode(parts[0]);
			
			return (string)(object) node.FindValue(parts[1]);
		}


		/// <summary>
		/// Splits a path into three parts: the node part before the first separator, the element
		/// name, and the attribute after a second separator. Each missing part is replaced by a
		/// fixed default. For example, N, sep1, E, sep2, A gives [N, E, A], and E alone gives
		/// [default, E, default].
		/// </summary>
		private string[] SplitPath(System.String a)
		{
			string[] parts  = new string[3];

			int index  = IndexEncoder.IndexOfSequence<string, string>(a, ResponseParser.DecodeStringAlternate(1, 333515553, ';'), 519, 536);
			
			// A separator at position 0 counts as not found, so the default node part is used.
			if(index  > 0)
			{
				parts[0] = StringDecoder.Substring(a, 0, index );
				
				a = StringDecoder.SubstringFrom(a, index  + 1);
			}
			else
			{
				parts[0] = MelmeTro.core.ConnectionOption.DecodeString(12, 1116040179, 7);
			}
			
			index  = IndexEncoder.IndexOfSequence<string, string>(a, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 1, 675265719), 497, 494);
			
			if(index  < 0)
			{
				parts[1] = a;
				
				parts[2] = ResponseParser.DecodeStringAlternate(4, 333513046, 'Ä');
			}
			else
			{
				parts[1] = StringDecoder.Substring(a, 0, index );
				
				parts[2] = StringDecoder.SubstringFrom(a, index  + 1);
			}
			
			return parts ;
		}


		/// <summary>
		/// Returns an element's stored value or, when the path has an attribute part, that
		/// attribute's text. A path that matches neither of two prefixes after ToLowerOrFullPath
		/// gets a fixed prefix added before it is split.
		/// </summary>
		public string GetElementValue(string a)
		{
			if(!StringMatcher3.Matches<string, string>(StringConverter2.ToLowerOrFullPath<string>(a, '¨', '²'), ResponseParser.DecodeStringAlternate(6, 333521713, 'a'), 'έ', 'ύ')
				&& !StringMatcher3.Matches<string, string>(StringConverter2.ToLowerOrFullPath<string>(a, 'ł', 'Ř'), DaemonDataSourceFactory.ResolveName('^', 8, 1485111511, typeof(MelmeTro.Formatters.rfind)), 'Ȍ', 'ɬ'))
			{
				a = QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 6, 675236334), a, 236, 250);
			}
			
			string[] parts  = SplitPath(a);
			
			QueryNode4 node  = ResolveNode(parts[0]);
			
			QueryNode4 child  = node.FindChild(parts[1]) as QueryNode4;
			
			// An element name that the resolved node does not contain throws AppException 233, and
			// the message includes the full path.
			if(child  == null)
			{
				throw new AppException (233, ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(3L, null, 994088391, 3), a, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'i', 278967179), 'ȡ', 587));
			}
			
			// When ParseOrLength of the attribute part is not positive, the element's own stored
			// value is returned.
			if(execmodel.ExistsExecutor.ParseOrLength<string>(parts[2], 'º', '\u008E') <= 0)
			{
				return (string)(object) child.GetStoredValue();
			}
			
			object value  = child.GetNodeText(parts[2]);
			
			// An attribute lookup that yields no string throws AppException 233 instead of
			// returning null.
			if(value  as string == null)
			{
				throw new AppException (233, MelmeTro.core.ConnectionOption.DecodeString(9, 1116073514, 4) + a + MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'ü', 278967177));
			}
			
			return (string)value ;
		}


		/// <summary>
		/// Writes b to the element named by the path, or to its attribute when the path has an
		/// attribute part. It uses the same prefixing and node resolution as GetElementValue, then
		/// marks the document dirty.
		/// </summary>
		public void CompareIgnoreCase(string a, string b)
		{
			if(!StringMatcher3.Matches<string, string>(StringConverter2.ToLowerOrFullPath<string>(a, '˞', '˄'), ResponseParser.DecodeStringAlternate(1, 333521718, 'V'), 'º', 'Ú')
				&& !StringMatcher3.Matches<string, string>(StringConverter2.ToLowerOrFullPath<string>(a, 'ǣ', 'ǹ'), DaemonDataSourceFactory.ResolveName('\u0092', 2, 1485111517, typeof(EvdeFen.SQLBroker.RestoreAppCommand)), '\u033B', '\u035B'))
			{
				a = QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 6, 675236334), a, 32, 54);
			}
			
			string[] parts  = SplitPath(a);
			
			QueryNode4 node  = ResolveNode(parts[0]);
			
			QueryNode4 child  = node.FindChild(parts[1]) as QueryNode4;
			
			if(child  == null)
			{
				throw new AppException (233, ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(13L, null, 994088384, 4), a, MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'V', 278967178), 'Þ', 180));
			}
			
			if(execmodel.ExistsExecutor.ParseOrLength<string>(parts[2], 'ÿ', 'Ë') > 0)
			{
				child.SetNode(parts[2], b);
			}
			else
			{
				child.SetStoredValue (b);
			}
			
			isDirty  = true;
		}


		/// <summary>
		/// Passes the address to the base operation, then takes the bytes from GetRetryCount as
		/// content without parsing them; OpenDocument adds the parse step.
		/// </summary>
		public void SetSourceText(string a)
		{
			ႳႣႭ(a);
			
			content  = StringDecoder.CloneBytes(GetRetryCount());
		}


		/// <summary>
		/// Serializes the current model through PumpWorker and passes those bytes to the base
		/// class, then runs the base operation with a. The resulting bytes become content and are
		/// not parsed.
		/// </summary>
		public void AppendText(string a)
		{
			ႭႨႨ (dnd.ႠႠ(PumpWorker()));
			
			base.ႳႣႨ (a);
			
			content  = StringDecoder.CloneBytes(GetRetryCount());
		}


		/// <summary>
		/// Runs the check on GetServerName2 after the bytes are loaded but before ParseContent, so
		/// a rejected result replaces content while the previous model stays intact.
		/// </summary>
		public void OpenDocument(string a)
		{
			SetSourceText (a);
			
			if(rejectContentType && StringDecoder.EqualsIgnoreCase (GetServerName2(), MelmeTro.core.MIMEPart.Ⴃ (null, 1, '¦', 278984564)))
			{
				throw new AppException (230, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '¤', 278946337));
			}
			
			ParseContent();
		}


		/// <summary>
		/// Always inserts the new outline at position 0, in front of any existing ones.
		/// </summary>
		public void AddItem(System.String a, System.String b, System.String c)
		{
			AddEntry (0, a, b, c);
		}


		/// <summary>
		/// Position 0 is allowed on an empty list; otherwise the position must be below the current
		/// count. For example, with 3 outlines, positions 0 to 2 are accepted and 3 throws
		/// AppException 202.
		/// </summary>
		public void AddEntry(int a, System.String b, System.String c, System.String d)
		{
			if(a < 0 || (GetWorkerThread() > 0 && a >= GetWorkerThread()))
			{
				throw new AppException (202, MelmeTro.core.ConnectionOption.DecodeString(4, 1116073549, 8));
			}
			
            outlines.InsertItem(new QueryCommand3(b, c, d), a);
			
			isDirty  = true;
		}


		/// <summary>
		/// Appends a new namespace entry built from (b, a) in that order and marks the document
		/// dirty.
		/// </summary>
		public void SendText(System.String a, System.String b)
		{
			MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(namespaces, new CellReader (b, a), 903, 950);
			
			isDirty  = true;
		}


		/// <summary>
		/// Resets the model to an empty document: header part reset, outlines and namespaces
		/// cleared, content emptied, format index 3, parser reset, default prolog and Level 0.
		/// Because this also empties content, ParseContent saves content around the call.
		/// </summary>
		public override void InitializeState()
		{
			documentParts. First.Reset();
			
			NextMonthRange2.ClearList<System.Collections.ArrayList>(outlines, '\u0339', 840);
			
			content  = DataChannelBase.EmptyBytes;
			
			formatIndex  = 3;
			
			NextMonthRange2.ClearList<System.Collections.ArrayList>(namespaces, '\u0305', 884);
			
			parser .ResetState();
			
			parser .SetFlags(true);
			
			prolog  = ResponseParser.DecodeStringAlternate(6, 333513044, 'Æ');
			
			isDirty  = false;
			
			// Goes through SetFlags, which accepts 0, so this step cannot throw.
			SetFlags(0);
			
			documentParts .Second .GetKeepAlive();
		}


		/// <summary>
		/// Returns the forwarder's result for a, or null when that result is not a string.
		/// </summary>
		public System.String ConvertToString(System.String a)
		{
			 return documentParts .Second .ReadText(a) as string;
		}


		/// <summary>
		/// Passes a straight to the forwarder; the model here is not updated.
		/// </summary>
		public void WriteString(System.String a)
		{
			documentParts .Second .OpenDocument(a);
		}


		/// <summary>
		/// Reads the whole file in 16 KB chunks before it touches content. An IOException while
		/// opening or reading becomes AppException 305 and includes the file name.
		/// </summary>
		public void LoadFile(System.String a)
		{
			ByteBuffer7 buffer  = new ByteBuffer7();

			ByteStream stream  = null;

			try
			{
				try
				{
					stream  = new BufferedStreamWrapper(new FileBuffer(a));
					
					byte[] chunk  = new byte[16384];
					
					int count ;
					
					// The loop ends when Read returns 0 or less, and each partial read is appended
					// with its actual byte count.
					while((count  = stream.Read(chunk , 0, chunk.Length)) > 0)
					{
						buffer.InsertBytes(chunk , 0, count );
					}
				}
				catch (System.IO.IOException)
				{
					throw new AppException (305, ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(6, 2, 675237265), a, TDS.Core.TDS_Token.DecodeCachedString(typeof(SqlQueryOperation), 7, 1094186474), 'İ', 346));
				}
			}
			finally
			{
				if(stream  != null)
				{
					// Errors while closing are ignored, so they cannot replace a read error or a
					// completed read.
					try
					{
						stream.CloseStream();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
			
			// Content changes only after the whole file has been read, so a failed load keeps the
			// previous document and model.
			content  = buffer.ToArray();
			
			ParseContent();
		}


		/// <summary>
		/// Writes the serialized document, rebuilt first if dirty, to the file. An IOException
		/// becomes AppException 304 and includes the file name, and errors while closing are
		/// ignored.
		/// </summary>
		public void SaveFile(string a)
		{
			ByteStream stream  = null;

			try
			{
				try
				{
					stream  = new DelegatingStream(new FileInputStream(a));
					
					stream.Write(dnd.ႠႠ(PumpWorker()));
				}
				catch (System.IO.IOException)
				{
					throw new AppException (304, ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 5, 675249094), a, TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnFormulaRewriterV2), 5, 1094186472), '˿', 661));
				}
			}
			finally
			{
				if(stream  != null)
				{
					try
					{
						stream.CloseStream();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}


		/// <summary>
		/// Maps the node part of a path to a model node. A fixed name, matched without regard to
		/// case, returns the header part. Any other name must match the outline prefix and have '['
		/// at position 4 followed by a 1-based index. For example, an index of 2 returns outlines
		/// item 1.
		/// </summary>
		private QueryNode4 ResolveNode(System.String a)
		{
			if(StringDecoder.EqualsIgnoreCase(a, MelmeTro.core.ConnectionOption.DecodeString (12, 1116040182, 2)))
			{
				return (QueryNode4) documentParts .First;
			}
			
			if(!StringMatcher3.Matches<string, string>(StringConverter2.ToLowerOrFullPath<string>(a, 'ò', 'è'), nsoftware.IPWorks.ECertMgr.Ⴍ(15, 4, 675264285), '|', '\u001C'))
			{
				throw new AppException (233, ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(3L, null, 994088391, 3), a, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'u', 278967179), 'ª', 192));
			}
			
			int index  = -1;
			
			if(execmodel.ExistsExecutor.ParseOrLength<string>(a, 'ĩ', 'ĝ') > 4)
			{
				if(EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(a, 4, '˄', 682) != '[')
				{
					throw new AppException (233, ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(12L, null, 994088396, 8), a, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u0005', 278967177), 'Ʀ', 460));
				}
				
				index  = FormulaAliasRewriter.IndexOfFrom<string, string>(a, StringResolver.DecodeString(14L, null, 994157576, 5), 4, 182, 203);
			}
			
			// Throws AppException 232 when the name has four characters or fewer, or when no
			// closing marker follows the '['; in both cases index stays -1.
			if(index  <= -1)
			{
				throw new AppException (232, DaemonDataSourceFactory.ResolveName('è', 0, 1485155431, typeof(DaysOffsetRange)));
			}
			
			index  = execmodel.ExistsExecutor.ParseOrLength<string>(StringDecoder.Substring(a, 5, index), 'O', 'z') - 1;
			
			return (QueryNode4) outlines.GetItem(index);
		}


		/// <summary>
		/// Serializes the model in a fixed order. It writes the prolog, a fixed opening, the root
		/// element with a header that names the format, one declaration per namespace entry, the
		/// header part's sections, every outline, the header attributes, then a closing string. It
		/// then stores the result as content and clears isDirty.
		/// </summary>
		private void BuildDocument()
		{
			string header ;

			// Format index 0 uses a fixed header string; indexes 1 to 3 insert
			// FormatNames[formatIndex] between two fixed pieces.
			if(formatIndex != 0)
			{
				header  = ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991498966, '\u0096', 8), FormatNames[formatIndex], StringResolver.DecodeString(14L, null, 994163251, 5), 'ʺ', 720);
			}
			else
			{
				header  = ResponseParser.DecodeStringAlternate(5, 333513047, '\u0098');
			}
			
			// When the header part's HasItems result equals a fixed value, a default subtitle is
			// written into the header part before anything is serialized.
			if(SmpSessionTable.KeysEqual<string, string>(documentParts .First.HasItems(), ResponseParser.DecodeStringAlternate(2, 333513040, 'Û'), 'ƽ', 'Ǔ'))
			{
				documentParts .First.WriteSubtitle(ReturnValueCommand.DecodeTableEntry(1079325299, 21, 0, 12L));
			}
			
			TextBuffer buffer  = new TextBuffer();
			
			if(prolog  != null && execmodel.ExistsExecutor.ParseOrLength<string>(prolog, 'Ϩ', 'Ϝ') > 0)
			{
				buffer.Append(prolog );
				
				// Adds a fixed terminator after the prolog unless the prolog matches a fixed
				// string.
				if(!StringMatcher3.Matches<string, string>(prolog, DaemonDataSourceFactory.ResolveName('!', 4, 1485138186, typeof(nsoftware.IPWorks.IEWebFormEvents)), 'ƅ', 'Ǥ'))
				{
					buffer.Append(DaemonDataSourceFactory.ResolveName('/', 1, 1485138191, typeof(ExtendedPairBuilder)));
				}
			}
			
			buffer.Append(StringResolver.DecodeString(0L, null, 994166616, 1));
			
			buffer.Append(QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('Y', 8, 1485155398, typeof(OpmlEventForwarder)), header, 274, 260));
			
			for(int index  = 0; index  < namespaces.CountItems(); index ++)
			{
				CellReader entry  = GetNodeAt(index );
				
				buffer.Append(MelmeTro.Formatters.toitalic.Ⴃ(991499158, 'Ù', 3));
				
				// Only entries with a non-empty second value get the extra segment that carries
				// that value.
				if(execmodel.ExistsExecutor.ParseOrLength<string>(entry.GetSecondValue(), 'ĕ', 'ġ') > 0)
				{
					buffer.Append(ResponseParser.DecodeStringFromTable(1, 851956695, '\r'));
					
					buffer.Append(entry.GetSecondValue());
				}
				
				buffer.Append(ResponseParser.DecodeStringFromTable(6, 851954676, 't'));
				
				buffer.Append(entry.GetFirstValue());
				
				buffer.Append(StringResolver.DecodeString(2L, null, 994163248, 6));
			}
			
			buffer.Append(MelmeTro.core.ConnectionOption.DecodeString(4, 1116025325, 3));

			documentParts.First.WriteContent(buffer);
			
			documentParts .First.WriteValues(buffer);
			
			documentParts .First.RenderDetails(buffer);
			
			documentParts. First.RenderSummary(buffer);
			
			// Dirty outlines are serialized again at the current Level; clean outlines write the
			// text returned by ReadCommandText.
			for(int index  = 0; index  < outlines.CountItems(); index ++)
			{
				if(GetOutline(index ).IsDirty)
				{
					((QueryNode4) (outlines.GetItem(index ))).SetPosition(StopThreads());
					
					((QueryNode4) (outlines.GetItem(index ))).WriteAll(buffer);
				}
				else
				{
					buffer.Append(GetOutline(index ).ReadCommandText());
				}
			}
			
			documentParts .First.WriteAttributes(buffer);
			
			buffer.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 8, 675235863));

			content  = StringDecoder.GetBytes(buffer.ToText());
			
			isDirty  = false;
		}


		/// <summary>
		/// Decodes content, switches the decoding to any encoding that the text declares and
		/// decodes again. It then resets the model while keeping content. When the text is
		/// non-empty, it parses the text and rebuilds namespaces, the format index and the outlines
		/// from the parser.
		/// </summary>
		private void ParseContent()
		{
			string text  = dnd.ႠႣ(content);

			int declarationStart  = IndexEncoder.IndexOfSequence<string, string>(text, ResponseParser.DecodeStringAlternate(0, 333560545, 'â'), 520, 535);
			
			int encodingStart  = IndexEncoder.IndexOfSequence<string, string>(text, nsoftware.IPWorks.ECertMgr.Ⴍ(9, 5, 675235847), 658, 653);
			
			// Moves 10 characters past the start of the encoding marker, so that encodingStart
			// lands on the first character of the declared value.
			if(encodingStart  > 0)
			{
				encodingStart  += 10;
			}
			
			// The encoding is used only when a declaration is present and the encoding marker
			// appears before the declaration's end marker.
			if(declarationStart  >= 0 && encodingStart  > 0
				&& encodingStart  < FormulaAliasRewriter.IndexOfFrom<string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(CacheSession), 5, 1094168030), declarationStart, 789, 872))
			{
				string encoding  = StringDecoder.Substring(text, encodingStart, FormulaAliasRewriter.IndexOfFrom<string, string>(text, StringResolver.DecodeString(2L, null, 994163252, 2), encodingStart, 314, 327));
				
				dnd.ႠႨ(encoding);
				
				text  = dnd.ႠႣ(content);
			}
			
			// InitializeState empties content, so a copy is kept and put back afterwards.
			byte[] saved  = StringDecoder.CloneBytes(content);
			
			InitializeState();
			
			content  = saved;
			
			if(text  != null && execmodel.ExistsExecutor.ParseOrLength<string>(text, 'ì', 'Ø') > 0)
			{
				// When the text matches a fixed leading string, it is cut off by that string's
				// length before parsing.
				if(StringMatcher3.Matches<string, string>(text, ResponseParser.DecodeStringFromTable(3, 851910337, '\u0090'), 'ɑ', 'ȱ'))
				{
					text  = StringDecoder.SubstringFrom(text, execmodel.ExistsExecutor.ParseOrLength<string>(ResponseParser.DecodeStringFromTable(7, 851910341, '\u0001'), '\u009B', '¯'));
				}
				
				parser .WriteText(text);
				
				// Starts from format 3, which is kept when no entry of FormatNames matches the
				// parsed value; when several entries match, the last one wins.
				formatIndex  = 3;
				
				parser .ValidateInput(ResponseParser.DecodeStringAlternate(7, 333515559, 'Í'));
				
				namespaces  = parser .GetItems();
				
				string format  = parser .ReadValue(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 5, 675267762)) as string;
				
				for(int index  = 0; index  < FormatNames.Length; index ++)
				{
					if(SmpSessionTable.KeysEqual<string, string>(FormatNames[index ], format, '\u0319', 'ͷ'))
					{
						formatIndex  = index ;
					}
				}
				
				// Starts the tree walk with no parent node, so elements at the top level that are
				// not outlines are not attached to any node.
				LoadOutlines (null, parser .PrimarySession);
			}
			
			isDirty  = false;
		}


		/// <summary>
		/// Walks b's children, starting at GetQuoteString and advancing with GetParent. One fixed
		/// name loads the header part and recurses into it, and two other names recurse with the
		/// header part as parent. Every other element becomes a QueryNode4 under a, except the
		/// outline name. Outlines are recursed into with themselves as parent, and outlines at
		/// every depth go into the same flat outlines list while the limit allows.
		/// </summary>
		private void LoadOutlines(QueryNode4 a, CacheNode b)
		{
			for(CacheNode child  = b.GetQuoteString(); child  != null; child  = child.GetParent())
			{
				string name  = child.ReadContent() as string;
				
				if(StringDecoder.EqualsIgnoreCase(name, MelmeTro.core.ConnectionOption.DecodeString(11, 1116040179, 7)))
				{
					documentParts. First.LoadFrom(parser, child, false);

					LoadOutlines((QueryNode4) documentParts. First, child);
				}
				else if(StringDecoder.EqualsIgnoreCase(name, ResponseParser.DecodeStringAlternate(0, 333521719, 'ñ')))
				{
					LoadOutlines((QueryNode4) documentParts. First, child);
				}
				else if(StringDecoder.EqualsIgnoreCase(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(NodeLayout), 7, 1094126776)))
				{
					LoadOutlines((QueryNode4) documentParts. First, child);
				}
				else if(!StringDecoder.EqualsIgnoreCase(name, nsoftware.IPWorks.ECertMgr.Ⴍ(2, 1, 675264280)))
				{
					QueryNode4 node  = new QueryNode4(parser, child, true);
					
					// When the parent is null, the node is built but not attached, so it is
					// dropped.
					if(a != null)
					{
						MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(a, node, 624, 577);
					}
				}
				else
				{
					QueryCommand3 outline  = new QueryCommand3 (parser, child, false);
					
					// Counts every outline already in the list against the limit, including those
					// loaded at other depths.
					if(outlineLimit == -1 || outlines.CountItems() < outlineLimit)
					{
						MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(outlines, outline, 214, 231);
					}
					
					LoadOutlines(outline, child);
				}
			}
		}


		/// <summary>
		/// Each relay method below forwards to the IRssEvents owner only when one was given at
		/// construction; otherwise the callback is dropped.
		/// </summary>
		public override void OnConnected(System.Int32 a, System.String b)
		{
			if(events != null)
			{
				events.FireConnected(a, b);
			}
		}


		/// <summary>
		/// The fourth argument is not passed to the owner.
		/// </summary>
		public override void OnConnectionStatus(System.String a, System.Int32 b, System.String c, System.String d)
		{
			if(events != null)
			{
				events.FireConnectionStatus(a, b, c);
			}
		}


		public override void OnDisconnected(System.Int32 a, System.String b)
		{
			if(events != null)
			{
				events.FireDisconnected(a, b);
			}
		}


		public override void OnProgress(System.Int32 a)
		{
			if(events != null)
			{
				events.FireStartTransfer(a);
			}
		}


		/// <summary>
		/// Adds Slots[a].ႠႥ(b) as an extra argument between the position and the data.
		/// </summary>
		public override void OnData(System.Int32 a, System.Int64 b, System.Byte[] c)
		{
			if(events != null)
			{
				events.FireTransfer(a, b, Slots[a].ႠႥ(b), c);
			}
		}


		public override void OnEnd(System.Int32 a)
		{
			if(events != null)
			{
				events.FireEndTransfer(a);
			}
		}


		public override void FireError(System.Int32 a, System.String b)
		{
			if(events != null)
			{
				events.FireError(a, b);
			}
		}


		public override void ForwardHeader(System.String a, System.String b)
		{
			if(events != null)
			{
				events.FireHeader(a, b);
			}
		}


		public override void ForwardRedirect(System.String a, System.Boolean[] b)
		{
			if(events != null)
			{
				events.FireRedirect(a, b);
			}
		}


		public override void ForwardCookie(System.String a, System.String b, System.String c, System.String d, System.String e, bool f)
		{
			if(events != null)
			{
				events.FireSetCookie(a, b, c, d, e, f);
			}
		}


		public override void ForwardStatus(System.String a, System.Int32 b, System.String c)
		{
			if(events != null)
			{
				events.FireStatus(a, b, c);
			}
		}


		public override void OnSslStatus(System.Int32 a, System.String b, System.String c)
		{
			if(events != null)
			{
				events.FireLog(a, b, c);
			}
		}


		public void FireOPMLHeader(System.String a, System.String b)
		{
			if(events != null)
			{
				events.FireOPMLHeader(a, b);
			}
		}


		public void FireOPMLOutline(System.Int32 a, System.String b, System.String c, System.String d, System.String e, System.String f, System.String g, System.String h, System.String i, System.String j)
		{
			if(events != null)
			{
				events.FireOPMLOutline(a, b, c, d, e, f, g, h, i, j);
			}
		}


		/// <summary>
		/// Character data, comments and element boundaries are ignored here, because ParseContent
		/// reads the results from the parser's tree afterwards.
		/// </summary>
		public void FireCharacters(System.String a)
		{
		}


		public void FireComment(System.String a)
		{
		}


		public void FireEndElement(System.String a, System.String b, System.String c, bool d)
		{
		}


		public void FireEndPrefixMapping(System.String a)
		{
		}


		public void FireEvalEntity(System.String a, System.String[] b)
		{
		}


		public void FireIgnorableWhitespace(System.String a)
		{
		}


		public void FireMeta(System.String a)
		{
		}


		/// <summary>
		/// Appends each processing instruction, wrapped in fixed delimiters, to the prolog.
		/// ParseContent resets the prolog before parsing, so after a load the prolog holds the
		/// default followed by the document's processing instructions, and BuildDocument writes
		/// them out again.
		/// </summary>
		public void FirePI(System.String a)
		{
			prolog  = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(prolog, ResponseParser.DecodeStringFromTable(3, 851951247, '\u008E'), a, MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'Ê', 278946306), 'đ', 'č');
		}


		public void FireSpecialSection(System.String a, System.String b)
		{
		}


		public void FireStartElement(System.String a, System.String b, System.String c, bool d)
		{
		}


		public void FireStartPrefixMapping(System.String a, System.String b)
		{
		}

	}
}
