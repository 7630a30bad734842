/*
 * Copies values from one config node to another according to a mapping read at run time. The
 * constructor turns the node's settings into three path tokenizers: one locates the source entry,
 * one the target entry and one yields a mapping string. Unknown or missing settings are rejected.
 * SetSession wraps Traverse in start, error and end notifications on the FeedContext. Traverse
 * resolves source and target, parses the mapping string into target-to-source name pairs cached in
 * Attributes and Path, then copies each source value list, expanding one '*' pattern against the
 * source's value names.
 */
namespace DataAccess
{
	internal sealed class FeedRenderer : IResultTarget
	{
		public FeedRenderer(TreeNode node)
		{
			// Context is set first because the tokenizers built below and every QueryException
			// take it, and resultText comes from the static Config built in the static
			// constructor.
			this.settings.Context = node;
			this.resultText = Config.BuildQueryText(node);
			MelmeTro.core.j2cs.JavaEnumeration javaEnumeration = this.settings.Context.values.Elements();
			while (javaEnumeration.HasMoreElements())
			{
				// Each entry's name selects which tokenizer its description feeds; a repeated name
				// replaces the tokenizer built earlier.
				ConnectionSetting setting = (ConnectionSetting)javaEnumeration.NextElement();
				object obj = setting.GetName();
				object value = setting.GetDescription();
				// The reader and writer names each accept two forms (KeysEqual or StringMatcher3),
				// while the map name is checked only with KeysEqual.
				if (SmpSessionTable.KeysEqual(obj as string, DaemonDataSourceFactory.ResolveName('¼', 2, 1485114090, typeof(MelmeTro.Formatters.power)), 'ƹ', 'Ǘ') || StringMatcher3.Matches(obj as string, MelmeTro.Formatters.toitalic.DecodeString(991533869, 'o', 7), 'μ', 'Ϝ'))
				{
					this.settings.Reader = new PathTokenizer(value as string, this.settings.Context);
				}
				else if (SmpSessionTable.KeysEqual(obj as string, TDS.Core.TDS_Token.DecodeCachedString(typeof(HeaderFilter), 2, 1094186554), 'ι', 'ϗ') || StringMatcher3.Matches(obj as string, ResponseParser.DecodeStringFromTable(8, 851949035, '\u0012'), '˕', 'ʵ'))
				{
					this.settings.Writer = new PathTokenizer(value as string, this.settings.Context);
				}
				else if (SmpSessionTable.KeysEqual(obj as string, DaemonDataSourceFactory.ResolveName('\u008A', 5, 1485114082, typeof(ItemStreamReader)), '̪', '\u0344'))
				{
					this.mapTokenizer = new PathTokenizer(value as string, this.settings.Context);
				}
				else
				{
					// Any unrecognised setting name aborts construction, and the name is embedded
					// in the message.
					throw new QueryException(this.GetResultText(), ConditionNormalizer2.ConcatOrReplace(MelmeTro.core.MIMEPart.DecodeString(null, 2, '`', 278980260), obj as string, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.SQLiteClient.SqliteParameterCollection), 7, 1094186474), 'ơ', 459), this.settings.Context);
				}
			}
			// All three paths are required, so a constructed renderer always has non-null Reader,
			// Writer and mapTokenizer.
			if (this.settings.Reader == null || this.settings.Writer == null || this.mapTokenizer == null)
			{
				throw new QueryException(this.GetResultText(), ResponseParser.DecodeStringAlternate(4, 333538076, 'é'), this.settings.Context);
			}
		}

		/// <summary>
		/// Finds nodes named sourceName under source (FindNodes with true) and writes each under
		/// targetName plus a separator and a 1-based index, so three matches give entries numbered
		/// 1, 2 and 3. A null result copies nothing.
		/// </summary>
		private static void CopyValues(string sourceName, string targetName, ConfigNode source, ConfigNode target)
		{
			MelmeTro.core.j2cs.JavaVector values = source.FindNodes(sourceName, true);
			if (values != null)
			{
				for (int i = 0; i < values.Size(); i++)
				{
					target.SetValue(SqlExpression2.JoinStrings<object, object, object>(targetName, ReturnValueCommand.DecodeTableEntry(1079453604, 25, 6, 13L), i + 1, 963, 980), (string)values.ElementAt(i));
				}
			}
		}

		public void SetSession(FeedContext context)
		{
			context.SetLevel(this.settings.Context.kind);
			context.NotifyStart(this);
			try
			{
				Traverse(this, context);
			}
			catch (MelmeTro.MIRORELException ex)
			{
				context.NotifyError(this, ex);
				throw;
			}
			finally
			{
				context.NotifyEnd(this);
			}
		}

		public static void Traverse(FeedRenderer renderer, FeedContext context)
		{
			ConfigNode source = (ConfigNode)context.GetEntry(renderer.settings.Reader.ReadSegment(context));
			// A missing source entry is an error, while the target is fetched with RequireEntry.
			if (source == null)
			{
				throw new QueryException(renderer.GetResultText(), ConditionNormalizer2.ConcatOrReplace(nsoftware.IPWorks.ECertMgr.DecodeString(14, 8, 675268055), renderer.settings.Reader.ReadSegment(context), MelmeTro.core.ConnectionOption.DecodeString(5, 1116043514, 3), '̹', 851), renderer.settings.Context);
			}
			ConfigNode target = (ConfigNode)context.RequireEntry(renderer.settings.Writer.ReadSegment(context));
			// The mapping string is parsed only when none is cached or the map tokenizer reports
			// complete; otherwise Path and Attributes from the previous call are reused.
			if (renderer.Path == null || renderer.mapTokenizer.IsComplete())
			{
				renderer.Path = renderer.mapTokenizer.ReadSegment(context);
				renderer.Attributes = new MelmeTro.core.j2cs.JavaHashtable();
				string name = null;
				string text = ResponseParser.DecodeStringAlternate(0, 333513042, '\u009A');
				bool readingValue = false;
				// Letters, digits, ':', '@', '#', '_' and '*' build a token, and any other
				// character ends it. Tokens alternate: the first of each pair is the name, the
				// second its value, stored as name to value. A separator met while the token still
				// equals its reset value is skipped, so a run of separators acts as one.
				for (int i = 0; i < execmodel.ExistsExecutor.GetLength(renderer.Path, 'ʽ', 'ʉ'); i++)
				{
					char c = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt(renderer.Path, i, '÷', 153);
					bool isNameChar = (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == ':' || c == '@' || c == '#' || c == '_' || c == '*';
					if (isNameChar)
					{
						text = MelmeTro.core.SQLBrokerSettingsBuilder.Concat<object, object>(text, c, 'ɦ', 564) as string;
					}
					else if (!SmpSessionTable.KeysEqual(text, ResponseParser.DecodeStringAlternate(7, 333513045, '\u0081'), 'Ώ', 'ϡ'))
					{
						if (!readingValue)
						{
							readingValue = true;
							name = ObjectHelper.GetValueOr<object>(text, 316, 'ċ') as string;
							text = ResponseParser.DecodeStringAlternate(0, 333513042, '\u00AD');
						}
						else
						{
							readingValue = false;
							renderer.Attributes.Put(name, text);
							text = ResponseParser.DecodeStringAlternate(7, 333513045, '±');
						}
					}
				}
				// An odd number of tokens always raises, whether the last name is still pending in
				// text or was taken with no value after it.
				if (!SmpSessionTable.KeysEqual(text, ResponseParser.DecodeStringAlternate(7, 333513045, '\u009E'), 'Ϙ', 'ζ'))
				{
					if (!readingValue)
					{
						throw new QueryException(renderer.GetResultText(), MelmeTro.core.MIMEPart.DecodeString(null, 7, '\u0089', 278980239), renderer.settings.Context);
					}
					renderer.Attributes.Put(name, text);
				}
				else if (readingValue)
				{
					throw new QueryException(renderer.GetResultText(), MelmeTro.core.MIMEPart.DecodeString(null, 2, '\\', 278980234), renderer.settings.Context);
				}
			}
			// Keys are target names and values are source names. Once a pair with a wildcard
			// source is handled, any further key raises, so at most one wildcard pair is processed
			// per call, and only as the last one enumerated.
			bool wildcardMapped = false;
			MelmeTro.core.j2cs.JavaEnumeration keys = renderer.Attributes.Keys();
			while (keys.HasMoreElements())
			{
				if (wildcardMapped)
				{
					throw new QueryException(renderer.GetResultText(), ResponseParser.DecodeStringAlternate(6, 333538257, '~'), renderer.settings.Context);
				}
				string targetName = (string)keys.NextElement();
				string sourceName = (string)renderer.Attributes.Get(targetName);
				int targetWildcard = Sha256Variant.IndexOfChar(targetName, '*', 102, 16);
				int sourceWildcard = Sha256Variant.IndexOfChar(sourceName, '*', 439, 449);
				// Plain source names are copied straight across.
				if (sourceWildcard == -1)
				{
					CopyValues(sourceName, targetName, source, target);
					continue;
				}
				wildcardMapped = true;
				// A wildcard source needs a wildcard target.
				if (targetWildcard == -1)
				{
					throw new QueryException(renderer.GetResultText(), MelmeTro.core.MIMEPart.DecodeString(null, 1, '\u0010', 278980243), renderer.settings.Context);
				}
				// Each listed name is rebuilt from the target text before '*' plus the matched
				// name from the source's '*' position onward. For target 'out*', source 'in*' and
				// match 'inX', 'out' and then 'X' are appended to the starting string.
				MelmeTro.core.j2cs.JavaVector names = source.GetValueList(sourceName);
				for (int j = 0; j < names.Size(); j++)
				{
					string mappedName = ResponseParser.DecodeStringAlternate(8, 333513050, 'î');
					mappedName = QueryPreparationStatement.ConcatenateValues(mappedName, MelmeTro.core.j2cs.Converter.GetSubstring(targetName, 0, targetWildcard), 357, 371) as string;
					string matchedName = (string)names.ElementAt(j);
					mappedName = QueryPreparationStatement.ConcatenateValues(mappedName, MelmeTro.core.j2cs.Converter.GetSubstring(matchedName, sourceWildcard), 76, 90) as string;
					CopyValues(matchedName, mappedName, source, target);
				}
			}
		}

		public string GetResultText()
		{
			return this.resultText;
		}

		/// <summary>
		/// A QueryFormatter receives a full description; any other writer gets Fail with the query
		/// text.
		/// </summary>
		public void SetContext(BufferedWriter writer)
		{
			if (writer is QueryFormatter)
			{
				this.WriteDescription((QueryFormatter)writer);
				return;
			}
			writer.Fail(this.GetResultText());
		}

		private void WriteDescription(QueryFormatter formatter)
		{
			// The context node line is written only when a context is set.
			if (this.settings.Context != null)
			{
				formatter.AppendNode(this.settings.Context).AppendNewLine();
			}
			formatter.Append2(StringResolver.DecodeString(15L, null, 994172898, 8));
			formatter.AppendValues(nsoftware.IPWorks.ECertMgr.DecodeString(0, 4, 675268041), new object[]
			{
				this.GetResultText(),
				this.settings.Reader,
				this.settings.Writer,
				this.mapTokenizer
			}).Append2(ResponseParser.DecodeStringAlternate(7, 333517657, '®'));
			formatter.AppendCurrent().Append2(MelmeTro.core.ConnectionOption.DecodeString(6, 1116023037, 7)).BeginLine();
		}

		static FeedRenderer()
		{
			// The resolver is registered before Config is built, and Config must exist before any
			// instance is constructed, since each constructor builds its result text with it.
			QueryNormalizer2.RegisterResourceResolver();
			Config = new ConnectionOptions(DaemonDataSourceFactory.ResolveName('u', 6, 1485114081, typeof(execmodel.ISortedRows<,>)), nsoftware.IPWorks.ECertMgr.DecodeString(14, 7, 675268090), StringResolver.DecodeString(5L, null, 994168852, 4), nsoftware.IPWorks.ECertMgr.DecodeString(11, 5, 675268070), new string[0]);
		}

		internal static ConnectionOptions Config;

		private PathTokenizer mapTokenizer;

		/// <summary>
		/// Set once by the constructor and used in every error and description.
		/// </summary>
		private string resultText = null;

		/// <summary>
		/// The parsed mapping and the string it came from are kept between Traverse calls; both
		/// stay null until the first traversal.
		/// </summary>
		internal MelmeTro.core.j2cs.JavaHashtable Attributes = null;

		internal string Path = null;

		/// <summary>
		/// Holds Context, Reader and Writer.
		/// </summary>
		private BinaryBuffer.BufferCache settings = new BinaryBuffer.BufferCache();
	}
}
