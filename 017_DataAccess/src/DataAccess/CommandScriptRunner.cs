/*
 * Turns configuration items received as events into generated script text, written into the shared
 * OutputBuffer and handed on through FlushPayload. A header is emitted lazily by whichever of
 * OnEvent or WriteClosing runs first, and its form depends on how CurrentValue compares with
 * ThresholdThree and ThresholdFour. OnEvent sends each item, by a mode string read from it, either
 * to WriteUpdate or to WriteTable. Both write some text at once and defer other text into
 * state.Script, state.PreScript and indexScript. WriteClosing emits the deferred text in a fixed
 * order after the last item, so it must be the final call on an instance.
 */
using System.Linq;

namespace DataAccess
{
	/// <summary>
	/// Instance fields carry accumulated text from the first event until WriteClosing, so one
	/// instance holds the state of one whole output run.
	/// </summary>
	internal sealed class CommandScriptRunner : ProtocolHandlerBase
	{
		/// <summary>
		/// Set at the very start of WriteHeader, before any work that can fail, so a header attempt
		/// that throws and is caught is not repeated on later calls.
		/// </summary>
		private bool headerWritten;
		public MelmeTro.core.j2cs.CoreStream Stream;
		/// <summary>
		/// Collects the second text block that BuildIndexScript builds for every index setting it
		/// is given; WriteClosing writes it only when CurrentValue equals ThresholdThree.
		/// </summary>
		private string indexScript;
		/// <summary>
		/// Shared deferred output: Item is filled from the context's first entry, Script gathers
		/// text from every WriteTable and WriteUpdate call, and PreScript gathers index text that
		/// WriteClosing places before Script.
		/// </summary>
		private prirolor.RealDBConnectionPrps.ConnectionState2 state;

		/// <summary>
		/// Order of output at closing: header if still missing, PreScript, a fixed line built from
		/// FieldNameJ and DefaultLabel, a threshold-chosen fragment, Script, the
		/// ThresholdThree-only index block, and a trailer from FieldNameH; all of it is then
		/// flushed in one FlushPayload call.
		/// </summary>
		public override void WriteClosing(FeedContext context)
		{
			// Covers a run with no events, so even an empty feed yields a header and a matching
			// trailer.
			if (!headerWritten) WriteHeader(context);
			// PreScript is only filled by WriteTable when CurrentValue is below ThresholdFour and
			// some column has index settings; skipping it when empty avoids a stray FieldNameJ
			// separator.
			if (!MelmeTro.core.Utilities.IsNullOrEmpty(state.PreScript)) OutputBuffer.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameJ, state.PreScript, 556, 570));
			OutputBuffer.Append(EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(FieldNameJ, TDS.Core.TDS_Token.DecodeCachedString(typeof(GuidFactory), 6, 1094187406), DefaultLabel, StringResolver.DecodeString(3L, null, 994163250, 4), '\u0004', '\u0018'));
			// CurrentValue exactly equal to ThresholdFour takes the else branch, the same as any
			// larger value.
			if (CurrentValue < ThresholdFour)
			{
				OutputBuffer.Append(ResponseParser.DecodeStringFromTable(8, 851947590, 'z'));
			}
			else
			{
				OutputBuffer.Append(MelmeTro.core.ConnectionOption.DecodeString(12, 1116025326, 0));
			}
			// Script is written after the threshold fragment and after PreScript, so text deferred
			// by WriteTable and WriteUpdate always follows the index text in PreScript.
			OutputBuffer.Append(state.Script);
			// Exact equality only; any other CurrentValue, higher or lower, leaves indexScript and
			// the two following fragments out of the output.
			if (CurrentValue == ThresholdThree)
			{
				OutputBuffer.Append(indexScript);
				OutputBuffer.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameJ, StringResolver.DecodeString(14L, null, 994165996, 7), 480, 502));
				OutputBuffer.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameI, StringResolver.DecodeString(13L, null, 994166036, 6), 545, 567));
			}
			OutputBuffer.Append(FieldNameH + StringResolver.DecodeString(13L, null, 994166016, 0));
			// Everything appended above, plus anything left in OutputBuffer by WriteUpdate, goes
			// out in this one flush.
			this.FlushPayload(context);
		}

		/// <summary>
		/// Writes the header if needed, then routes the item: a first mode match goes to
		/// WriteUpdate; a second mode match goes to WriteTable with recreate true, but only when
		/// CurrentValue is above ThresholdThree. Every other case, including a null mode, calls
		/// WriteTable with recreate false.
		/// </summary>
		public override void OnEvent(FeedContext context, ConfigNode item)
		{
			if (!headerWritten) WriteHeader(context);
			// Held as object, so each test below checks for a string or for null before comparing.
			object mode = item.GetString(TDS.Core.TDS_Token.DecodeCachedString(typeof(CertificateStoreHandler), 7, 1094182670));
			if (mode is string && SmpSessionTable.KeysEqual<string, string>(mode as string, ReturnValueCommand.DecodeTableEntry(1079494625, 5, 4, 1L), 'Ű', 'Ğ'))
			{
				this.WriteUpdate(context, item);
				return;
			}
			// An item that matches the second key while CurrentValue is at or below ThresholdThree
			// falls through to the non-recreate call in the else branch.
			if ((string)mode != null && SmpSessionTable.KeysEqual<string, string>((string)mode, StringResolver.DecodeString(2L, null, 994165930, 7), 'Ξ', 'ϰ') && CurrentValue > ThresholdThree)
			{
				this.WriteTable(context, item, true);
			}
			else
			{
				this.WriteTable(context, item, false);
			}
		}

		/// <summary>
		/// Ignores both context and error. It builds a provider through NullFactory.CreateNullValue
		/// and resets the store that provider returns.
		/// </summary>
		protected internal override void ReportFailure(FeedContext context, MelmeTro.MIRORELException error)
		{
			object provider = NullFactory.CreateNullValue();
			(provider as IProviderContext).GetStore().Reset();
		}

		/// <summary>
		/// Runs once per instance. It fills state.Item when empty, sets a value on a context entry
		/// if one exists, gives DefaultLabel a fallback, then appends one of three header forms. A
		/// MIRORELException is passed to WriteError instead of escaping, so the calling OnEvent or
		/// WriteClosing still carries on.
		/// </summary>
		private void WriteHeader(FeedContext context)
		{
			headerWritten = true;
			try
			{
				if (state.Item == null)
				{
					// Filled only when still null, so an Item set earlier is kept.
					state.Item = (ConfigNode)context.GetFirstEntry();
				}
				// SetValue runs on the second lookup only when the first lookup finds an entry.
				if (context.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(12, 1116040070, 7)) != null)
				{
					context.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(15, 1116040073, 8)).SetValue(ResponseParser.DecodeStringFromTable(7, 851952684, '\u008E'), ResponseParser.DecodeStringAlternate(8, 333533942, 'Í'));
				}
				// Every later builder uses DefaultLabel as a prefix. Because WriteTable and
				// WriteUpdate run only after WriteHeader, they never see a null or empty label,
				// unless the header failed before reaching this point.
				if (DefaultLabel == null || execmodel.ExistsExecutor.GetLength<string>(DefaultLabel, '˼', 'ˈ') <= 0)
				{
					DefaultLabel = nsoftware.IPWorks.ECertMgr.DecodeString(13, 3, 675280620);
				}
				// Three forms: at or above ThresholdFour, exactly ThresholdThree, and all other
				// values. Each one wraps DefaultLabel between two fixed fragments.
				if (CurrentValue >= ThresholdFour)
				{
					OutputBuffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(15L, null, 994166110, 1), DefaultLabel, MelmeTro.core.ConnectionOption.DecodeString(15, 1116039611, 8), 'ɫ', 513));
				}
				else if (CurrentValue == ThresholdThree)
				{
					OutputBuffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(7, 851947618, 'n'), DefaultLabel, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.ECalDAV), 0, 1094187446), 'Ȅ', 622));
				}
				else
				{
					OutputBuffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 6, '\u000F', 278985081), DefaultLabel, ResponseParser.DecodeStringFromTable(6, 851949366, '\u0085'), 'ĩ', 323));
				}
			}
			catch (MelmeTro.MIRORELException ex)
			{
				WriteError(context, ex);
			}
		}

		/// <summary>
		/// Builds one column's definition text. It starts from the wrapped columnName. A chain of
		/// tests on the uppercased dataType then picks the fragments placed around sizeText, and
		/// for two branches also around scaleText. A fixed suffix always closes the text. The first
		/// test that matches wins, so a type matching an earlier prefix never reaches a later
		/// branch, and reordering the tests changes the output.
		/// </summary>
		private string BuildColumnDefinition(string columnName, string dataType, string scale, string sizeMode, string size)
		{
			// A missing scale is replaced by a fixed default, so the branches that use scaleText
			// always have a value to insert.
			string scaleText = ConfigParser.IsMissingValue(scale) ? TDS.Core.TDS_Token.DecodeCachedString(typeof(ParserToken), 3, 1094187770) : scale;
			string sizeText = StringConverter2.Normalize<string>(size, 'đ', 'ċ');
			// When sizeMode matches this key, the given size is discarded and a fixed text is used
			// in its place for every branch below.
			if (SmpSessionTable.KeysEqual<string, string>(StringConverter2.Normalize<string>(sizeMode, 'Ϡ', 'Ϻ'), ReturnValueCommand.DecodeTableEntry(1079452922, 25, 3, 1L), 'ͪ', '̄'))
			{
				sizeText = TDS.Core.TDS_Token.DecodeCachedString(typeof(KeyIvPair), 8, 1094166859);
			}
			string definition = ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(SequenceMatcher), 6, 1094187652), columnName, nsoftware.IPWorks.ECertMgr.DecodeString(2, 6, 675278929), 'ʿ', 725);
			// Every comparison below tests this normalized, uppercased form, not the raw dataType.
			string typeName = EvdeFen.Functions.UPPER.ToUpperText<string>(StringConverter2.Normalize<string>(dataType, '˒', 'ˈ'), 826, 890);
			// This exact-match branch applies only at or above ThresholdFour. Below that
			// threshold, the same type name is tested against the prefix branches that follow.
			if (CurrentValue >= ThresholdFour && SmpSessionTable.KeysEqual<string, string>(typeName, MelmeTro.core.ConnectionOption.DecodeString(15, 1116023049, 8), 'ϫ', '΅'))
			{
				definition = EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(definition, nsoftware.IPWorks.ECertMgr.DecodeString(8, 0, 675278938), sizeText, StringResolver.DecodeString(2L, null, 994163252, 2), 'Ǌ', 'ǖ');
			}
			else if (StringMatcher3.StartsWith<string, string>(typeName, MelmeTro.core.ConnectionOption.DecodeString(2, 1116023049, 8), 'Ď', 'Ů')
				|| StringMatcher3.StartsWith<string, string>(typeName, ReturnValueCommand.DecodeTableEntry(1079457937, 14, 8, 1L), 'ǜ', 'Ƽ'))
			{
				definition = QueryPreparationStatement.ConcatenateValues<string, string>(definition, ResponseParser.DecodeStringAlternate(5, 333533989, 'é'), 347, 333);
				// This branch and the next one add an extra fragment before the size only at or
				// above ThresholdFour.
				if (CurrentValue >= ThresholdFour)
				{
					definition = QueryPreparationStatement.ConcatenateValues<string, string>(definition, ReturnValueCommand.DecodeTableEntry(1079446994, 28, 1, 15L), 354, 372);
				}
				definition = EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(definition, ReturnValueCommand.DecodeTableEntry(1079498848, 13, 1, 3L), sizeText, StringResolver.DecodeString(13L, null, 994163253, 3), '\u0090', '\u008C');
			}
			else if (SmpSessionTable.KeysEqual<string, string>(typeName, DaemonDataSourceFactory.ResolveName('H', 3, 1485127727, typeof(Community.CsharpSqlite.Sqlite3.sqlite3_vtab)), '͡', '̏'))
			{
				definition = QueryPreparationStatement.ConcatenateValues<string, string>(definition, ResponseParser.DecodeStringAlternate(3, 333534556, '\u009D'), 950, 928);
				if (CurrentValue >= ThresholdFour)
				{
					definition = QueryPreparationStatement.ConcatenateValues<string, string>(definition, nsoftware.IPWorks.ECertMgr.DecodeString(6, 0, 675278965), 1, 23);
				}
				definition = EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(definition, ReturnValueCommand.DecodeTableEntry(1079498849, 3, 0, 11L), sizeText, StringResolver.DecodeString(6L, null, 994163248, 6), 'ʫ', 'ʷ');
			}
			else if (StringMatcher3.StartsWith<string, string>(typeName, ResponseParser.DecodeStringAlternate(7, 333518532, 'ì'), ']', '=')
				|| StringMatcher3.StartsWith<string, string>(typeName, ReturnValueCommand.DecodeTableEntry(1079457924, 24, 0, 14L), 'ȧ', 'ɇ'))
			{
				definition = EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(definition, DaemonDataSourceFactory.ResolveName('Ñ', 7, 1485123968, typeof(ServerSession)), sizeText, StringResolver.DecodeString(12L, null, 994163262, 8), 'ȁ', 'ȝ');
			}
			else if (StringMatcher3.StartsWith<string, string>(typeName, ResponseParser.DecodeStringFromTable(0, 851954511, 'I'), 'V', '6')
				|| StringMatcher3.StartsWith<string, string>(typeName, DaemonDataSourceFactory.ResolveName('l', 0, 1485141681, typeof(FormulaColumnTranslator)), 'Õ', 'µ'))
			{
				definition = EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(definition, MelmeTro.core.MIMEPart.DecodeString(null, 2, 'í', 278985509), sizeText, StringResolver.DecodeString(4L, null, 994163251, 5), 'ϝ', 'ρ');
			}
			else if (StringMatcher3.StartsWith<string, string>(typeName, ResponseParser.DecodeStringAlternate(8, 333518546, 'i'), 'ϟ', 'ο'))
			{
				definition = EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(definition, TDS.Core.TDS_Token.DecodeCachedString(typeof(RecordEntry), 3, 1094187701), sizeText, StringResolver.DecodeString(10L, null, 994163251, 5), 'ø', 'ä');
			}
			else if (StringMatcher3.StartsWith<string, string>(typeName, DaemonDataSourceFactory.ResolveName('\u00A0', 1, 1485141609, typeof(SqlQueryPreparer)), '\u0091', 'ñ')
				|| StringMatcher3.StartsWith<string, string>(typeName, StringResolver.DecodeString(1L, null, 994161666, 4), 'ô', '\u0094'))
			{
				definition = EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(definition, MelmeTro.Formatters.toitalic.DecodeString(991532767, '¹', 7), sizeText, StringResolver.DecodeString(1L, null, 994163253, 3), 'Ǵ', 'Ǩ');
			}
			else if (StringMatcher3.StartsWith<string, string>(typeName, nsoftware.IPWorks.ECertMgr.DecodeString(4, 1, 675252556), 'Ⱦ', 'ɞ'))
			{
				definition = EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(definition, DaemonDataSourceFactory.ResolveName('8', 7, 1485123613, typeof(ReplicationTable)), sizeText, StringResolver.DecodeString(6L, null, 994163251, 5), 'Ͻ', 'ϡ');
			}
			else if (StringMatcher3.StartsWith<string, string>(typeName, MelmeTro.core.MIMEPart.DecodeString(null, 4, 'ç', 278969582), 'ō', 'Ĭ'))
			{
				definition = nsoftware.IPWorksSSH.ESExec.ConcatAll(new string[] {
					definition,
					StringResolver.DecodeString(3L, null, 994166425, 6),
					sizeText,
					ReturnValueCommand.DecodeTableEntry(1079499008, 12, 1, 3L),
					scaleText,
					ResponseParser.DecodeStringFromTable(3, 851947732, '2')
				}, 844, 879);
				// Below ThresholdFour an extra trailing fragment is added after the size and scale
				// pair.
				if (CurrentValue < ThresholdFour)
				{
					definition = QueryPreparationStatement.ConcatenateValues<string, string>(definition, MelmeTro.core.MIMEPart.DecodeString(null, 0, '\u0089', 278985717), 753, 743);
				}
			}
			else if (StringMatcher3.StartsWith<string, string>(typeName, MelmeTro.core.ConnectionOption.DecodeString(13, 1116032518, 4), '̚', 'ͻ'))
			{
				definition = definition + MelmeTro.core.MIMEPart.DecodeString(null, 0, 'n', 278985768) + sizeText + StringResolver.DecodeString(5L, null, 994163253, 3);
			}
			else
			{
				// Fallback for any type name that matched none of the tests above; it also uses
				// both size and scale, and below ThresholdFour it gets the same kind of extra
				// fragment.
				definition = string.Concat(new string[] {
					definition,
					MelmeTro.Formatters.toitalic.DecodeString(991532629, 'Ã', 1),
					sizeText,
					ReturnValueCommand.DecodeTableEntry(1079499008, 21, 1, 5L),
					scaleText,
					ResponseParser.DecodeStringFromTable(7, 851947728, 'ë')
				});
				if (CurrentValue < ThresholdFour)
				{
					definition = definition + MelmeTro.core.MIMEPart.DecodeString(null, 3, 'ò', 278985718);
				}
			}
			// Added on every path, so each definition ends with the same suffix.
			definition = definition + DaemonDataSourceFactory.ResolveName('J', 7, 1485134845, typeof(IConfigReader));
			return definition;
		}

		/// <summary>
		/// Defers a table block naming tableName into state.Script. It then builds the table's text
		/// from per-column definitions, type overrides and constraints, appends it to OutputBuffer
		/// and flushes it at once. Index text for older thresholds goes to PreScript, and through
		/// BuildIndexScript also to indexScript.
		/// </summary>
		private void WriteTable(FeedContext context, ConfigNode item, bool recreate)
		{
			System.Collections.ArrayList columns = item.FindNodes(MelmeTro.core.MIMEPart.DecodeString(null, 3, 'µ', 278985776), false);
			string tableName = item.GetString(DaemonDataSourceFactory.ResolveName('\u009C', 2, 1485123764, typeof(Certificate)));
			// Three accumulators, each started from a fixed text, that the column loop extends and
			// that are joined into the final script in the order overrides, definitions,
			// constraints.
			string typeOverrides = ResponseParser.DecodeStringAlternate(7, 333513045, 's');
			string definitions = ResponseParser.DecodeStringAlternate(4, 333513046, '¹');
			string constraints = ResponseParser.DecodeStringAlternate(3, 333513041, '»');
			// Declared outside the loop, so after the loop it holds the list from the last column
			// whose indexes parsed.
			MelmeTro.core.j2cs.JavaVector<ConnectionSetting2> settings = null;
			MelmeTro.core.j2cs.JavaVector vector = columns as MelmeTro.core.j2cs.JavaVector;
			// Without a column vector the method returns before changing state.Script, writing
			// output or flushing.
			if (vector == null)
			{
				return;
			}
			// recreate picks two of the fragments; the rest, including tableName twice and
			// DefaultLabel, is the same in both forms.
			state.Script = nsoftware.IPWorksSSH.ESExec.ConcatAll(new string[] {
				state.Script,
				FieldNameK,
				nsoftware.IPWorks.ECertMgr.DecodeString(15, 2, 675264707),
				recreate ? MelmeTro.core.ConnectionOption.DecodeString(1, 1116038859, 4) : MelmeTro.core.ConnectionOption.DecodeString(4, 1116038873, 2),
				ReturnValueCommand.DecodeTableEntry(1079499082, 28, 6, 7L),
				tableName,
				ResponseParser.DecodeStringFromTable(0, 851947735, 'x'),
				recreate ? ReturnValueCommand.DecodeTableEntry(1079446876, 2, 1, 11L) : ResponseParser.DecodeStringFromTable(4, 851949032, '²'),
				ResponseParser.DecodeStringFromTable(7, 851954677, '-'),
				DefaultLabel,
				TDS.Core.TDS_Token.DecodeCachedString(typeof(ReaderSession), 4, 1094158634),
				tableName,
				MelmeTro.core.ConnectionOption.DecodeString(12, 1116032541, 0)
			}, 917, 950);
			// Column k is read from several lists at the same position k, so each of those lists
			// must have at least as many entries as the column list.
			for (int k = 0; k < vector.Size(); k++)
			{
				// Only the part of the stored name after the delimiter is used as the column name.
				string columnName = ConfigParser.ExtractAfterDelimiter((string)vector.Get(k));
				string sizeMode = (string)item.FindNodes(StringResolver.DecodeString(3L, null, 994166545, 3), false).ElementAt(k);
				string size = (string)item.FindNodes(ResponseParser.DecodeStringAlternate(7, 333534278, 'V'), false).ElementAt(k);
				string dataType = (string)item.FindNodes(MelmeTro.core.ConnectionOption.DecodeString(15, 1116038938, 1), false).ElementAt(k);
				string scale = (string)item.FindNodes(DaemonDataSourceFactory.ResolveName('ë', 4, 1485123813, typeof(MelmeTro.core.IPBlocker.BlockEntry)), false).ElementAt(k);
				string indexes = (string)item.FindNodes(MelmeTro.core.MIMEPart.DecodeString(null, 0, '·', 278985821), false).ElementAt(k);
				// A matching sizeMode adds this column to typeOverrides, as well as forcing the
				// fixed size text inside BuildColumnDefinition.
				if (SmpSessionTable.KeysEqual<string, string>(StringConverter2.Normalize<string>(sizeMode, 'ĸ', 'Ģ'), ReturnValueCommand.DecodeTableEntry(1079452913, 1, 8, 12L), 'ƪ', 'Ǆ'))
				{
					typeOverrides = nsoftware.IPWorksSSH.ESExec.ConcatAll(new string[] {
						typeOverrides,
						FieldNameL,
						DaemonDataSourceFactory.ResolveName('\u0018', 5, 1485123794, typeof(MelmeTro.Formatters.round)),
						columnName,
						MelmeTro.core.ConnectionOption.DecodeString(9, 1116032539, 6)
					}, 564, 535);
				}
				definitions = QueryPreparationStatement.ConcatenateValues<string, string>(definitions, BuildColumnDefinition(columnName, dataType, scale, sizeMode, size), 623, 633);
				// Columns without index text add no constraints and leave settings unchanged.
				if (MelmeTro.core.Utilities.IsNullOrEmpty(indexes))
				{
					continue;
				}
				settings = ConnectionSetting2.ParseList(indexes) as MelmeTro.core.j2cs.JavaVector<ConnectionSetting2>;
				if (settings == null)
				{
					continue;
				}
				// r restarts at zero for every column, so constraint numbers built from r + 1
				// begin at 1 again for each column.
				for (int r = 0; r < settings.Size(); r++)
				{
					constraints = QueryPreparationStatement.ConcatenateValues<string, string>(constraints, this.BuildConstraint(settings.Get(r), tableName, r), 359, 369);
				}
			}
			// Only below ThresholdFour, and only for the entries in settings, which after the loop
			// are those of the last column with parsable indexes.
			if (settings != null && CurrentValue < ThresholdFour)
			{
				for (int r = 0; r < settings.Size(); r++)
				{
					// Each call also appends a second block to indexScript as a side effect.
					state.PreScript = QueryPreparationStatement.ConcatenateValues<string, string>(state.PreScript, this.BuildIndexScript(settings.Get(r), tableName, r), 620, 634);
				}
			}
			// Assembled as: opening with tableName, FieldNameK line, overrides, FieldNameK line,
			// definitions, constraints, closing with FieldNameJ.
			string script = EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(FieldNameJ, nsoftware.IPWorks.ECertMgr.DecodeString(14, 4, 675279746), tableName, MelmeTro.core.ConnectionOption.DecodeString(13, 1116039183, 5), 'œ', 'ŏ');
			script = ConditionNormalizer2.ConcatOrReplace<string, string, string>(script, FieldNameK, ResponseParser.DecodeStringAlternate(1, 333534429, 'Ð'), 'ϝ', 951);
			script = QueryPreparationStatement.ConcatenateValues<string, string>(script, typeOverrides, 171, 189);
			script = string.Concat(script, FieldNameK, ResponseParser.DecodeStringAlternate(6, 333534412, 'Z'));
			script = string.Concat(script, definitions);
			script = string.Concat(script, constraints);
			script = string.Concat(script, FieldNameJ, MelmeTro.core.ConnectionOption.DecodeString(9, 1116038149, 1));
			// Written and flushed now, unlike state.Script, which waits for WriteClosing.
			OutputBuffer.Append(script);
			this.FlushPayload(context);
		}

		/// <summary>
		/// Returns the index creation text for one setting, and as a side effect appends a matching
		/// second block to indexScript. Both texts use generated names that end in position + 1;
		/// for position 0 the names end in 1.
		/// </summary>
		private string BuildIndexScript(ConnectionSetting2 setting, string tableName, int position)
		{
			string indexName = ArrayJoiner.JoinValues(new object[] {
				DefaultLabel,
				ResponseParser.DecodeStringAlternate(3, 333518610, '3'),
				tableName,
				ResponseParser.DecodeStringAlternate(4, 333518613, '\u00AD'),
				setting.Key,
				ResponseParser.DecodeStringAlternate(4, 333518613, '\u0099'),
				position + 1
			}, 'ņ', 'Ĭ');
			string uniqueText = MelmeTro.core.ConnectionOption.DecodeString(position, 1116038194, 0);
			// An Index of zero swaps in a different fragment for uniqueText; any other Index keeps
			// the default.
			if (setting != null && setting.Index == 0)
			{
				uniqueText = ResponseParser.DecodeStringFromTable(6, 851956686, '\\');
			}
			string clusterText = MelmeTro.core.ConnectionOption.DecodeString(6, 1116038199, 5);
			MelmeTro.core.j2cs.ByteBuffer createIndex = new MelmeTro.core.j2cs.ByteBuffer(ResponseParser.DecodeStringAlternate(7, 333534379, '¿'));
			createIndex.Append(indexName).Append(MelmeTro.core.MIMEPart.DecodeString(null, 1, 'H', 278965844));
			createIndex.Append(MelmeTro.core.ConnectionOption.DecodeString(11, 1116038387, 1)).Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(DefaultLabel, TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnPushOptimizer), 6, 1094158632), setting.Name, '¬', 198)).Append(ResponseParser.DecodeStringAlternate(5, 333535043, 'å')).Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(setting.Name, ResponseParser.DecodeStringAlternate(7, 333518614, 'Z'), tableName, '̙', 883)).Append(nsoftware.IPWorks.ECertMgr.DecodeString(7, 6, 675279551)).Append(uniqueText).Append(MelmeTro.core.ConnectionOption.DecodeString(position, 1116038369, 5));
			createIndex.Append(MelmeTro.core.ConnectionOption.DecodeString(position, 1116038385, 3)).Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(DefaultLabel, TDS.Core.TDS_Token.DecodeCachedString(typeof(NormalizingQueryVisitor), 7, 1094158633), tableName, 'ʍ', 743)).Append(ResponseParser.DecodeStringAlternate(2, 333535044, '\u008E')).Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(tableName, ResponseParser.DecodeStringAlternate(1, 333518608, '\u0080'), setting.Name, '˽', 663)).Append(nsoftware.IPWorks.ECertMgr.DecodeString(position, 6, 675279551)).Append(clusterText).Append(MelmeTro.core.ConnectionOption.DecodeString(1, 1116038371, 7));
			createIndex.Append(ReturnValueCommand.DecodeTableEntry(1079499583, 2, 3, 6L));
			// A second name, built from tableName, Key and Name, and numbered with the same
			// position + 1 as indexName.
			string keyName = ArrayJoiner.JoinValues(new object[] {
				tableName,
				ResponseParser.DecodeStringAlternate(3, 333518610, '\u0011'),
				setting.Key,
				ResponseParser.DecodeStringAlternate(4, 333518613, '\u0011'),
				setting.Name,
				ResponseParser.DecodeStringAlternate(8, 333518617, 'Ï'),
				position + 1
			}, 'Ŭ', 'Ć');
			MelmeTro.core.j2cs.ByteBuffer dropIndex = new MelmeTro.core.j2cs.ByteBuffer(FieldNameK);
			dropIndex.Append(ReturnValueCommand.DecodeTableEntry(1079499624, 14, 5, 3L)).Append(keyName).Append(MelmeTro.core.MIMEPart.DecodeString(null, 0, '\u0094', 278986140)).Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(DefaultLabel, TDS.Core.TDS_Token.DecodeCachedString(typeof(IndexSegment), 7, 1094158633), indexName, 'į', 325)).Append(MelmeTro.core.ConnectionOption.DecodeString(8, 1116039183, 5));
			dropIndex.Append(FieldNameL).Append(MelmeTro.core.ConnectionOption.DecodeString(3, 1116038429, 0)).Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(setting.Name, ResponseParser.DecodeStringAlternate(2, 333518611, '\u0097'), tableName, '˔', 702)).Append(ResponseParser.DecodeStringFromTable(5, 851948857, 'y')).Append(setting.Name).Append(MelmeTro.core.ConnectionOption.DecodeString(position, 1116032536, 5));
			dropIndex.Append(FieldNameL).Append(MelmeTro.core.ConnectionOption.DecodeString(position, 1116038424, 5)).Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(tableName, ResponseParser.DecodeStringAlternate(3, 333518610, 'ï'), setting.Name, 'ϐ', 954)).Append(ResponseParser.DecodeStringFromTable(3, 851948863, '~')).Append(tableName).Append(MelmeTro.core.ConnectionOption.DecodeString(14, 1116032537, 4));
			dropIndex.Append(FieldNameK).Append(MelmeTro.Formatters.toitalic.DecodeString(991537944, 't', 3));
			// Grows across every call on the instance; nothing here clears it.
			indexScript += dropIndex.ToString();
			return createIndex.ToString();
		}

		/// <summary>
		/// Builds one constraint from a setting. It starts with a fixed fragment and setting.Key,
		/// and then branches on setting.Index. A non-zero Index appends a reference built from
		/// DefaultLabel and Name. Index zero appends a named constraint that uses tableName and
		/// Name.
		/// </summary>
		private string BuildConstraint(ConnectionSetting2 setting, string tableName, int position)
		{
			MelmeTro.core.j2cs.ByteBuffer constraint = new MelmeTro.core.j2cs.ByteBuffer(TDS.Core.TDS_Token.DecodeCachedString(typeof(IKeyBlob), 8, 1094188402));
			constraint.Append(setting.Key).Append(ResponseParser.DecodeStringFromTable(3, 851947732, '\u0085'));
			string reference = null;
			// The reference is built only at or above ThresholdFour; below it, reference stays
			// null when the non-zero Index branch uses it.
			if (CurrentValue >= ThresholdFour)
			{
				reference = ConditionNormalizer2.ConcatOrReplace<string, string, string>(DefaultLabel, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxSetSystemCall), 5, 1094158635), setting.Name, '\u0007', 109);
				reference = ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnFilterModifier2.QualifiedColumnFilter), 8, 1094187068), reference, MelmeTro.core.ConnectionOption.DecodeString(position, 1116023026, 8), 'ŧ', 269);
			}
			if (setting.Index != 0)
			{
				constraint.Append(ReturnValueCommand.DecodeTableEntry(1079499864, 1, 6, 10L)).Append(reference).Append(MelmeTro.core.MIMEPart.DecodeString(null, 2, 'É', 278986437));
			}
			else
			{
				// Numbered with position + 1, so the first setting of a column gets suffix 1.
				string keyName = ArrayJoiner.JoinValues(new object[] {
					DefaultLabel,
					ResponseParser.DecodeStringAlternate(1, 333518608, '\u001F'),
					tableName,
					ResponseParser.DecodeStringAlternate(7, 333518614, 'Õ'),
					setting.Key,
					ResponseParser.DecodeStringAlternate(6, 333518615, '\u0097'),
					position + 1
				}, '1', '[');
				constraint.Append(ReturnValueCommand.DecodeTableEntry(1079499855, 31, 8, 5L)).Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(DefaultLabel, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.SYSDATETIME), 6, 1094158632), keyName, 'h', 2)).Append(ResponseParser.DecodeStringFromTable(4, 851947731, 'È'));
				constraint.Append(ResponseParser.DecodeStringFromTable(5, 851948710, '\u0008')).Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(setting.Name, ResponseParser.DecodeStringAlternate(0, 333518609, 'Ó'), tableName, '̮', 836)).Append(ResponseParser.DecodeStringFromTable(2, 851947733, ','));
				constraint.Append(nsoftware.IPWorks.ECertMgr.DecodeString(8, 5, 675269895)).Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(tableName, ResponseParser.DecodeStringAlternate(6, 333518615, '°'), setting.Name, 'ƶ', 476)).Append(MelmeTro.core.MIMEPart.DecodeString(null, 1, '¤', 278986438));
			}
			return constraint.ToString();
		}

		/// <summary>
		/// For each column, role decides its use. One role value adds an assignment entry and
		/// another adds the column to keyColumns; other roles are ignored. Key columns produce a
		/// clause written at once. Then, below CurrentValue 4, the update text is deferred into
		/// state.Script; otherwise a block goes to state.Script and a statement to OutputBuffer.
		/// This method never flushes, so its direct output stays buffered until the next WriteTable
		/// or WriteClosing flush.
		/// </summary>
		private void WriteUpdate(FeedContext context, ConfigNode item)
		{
			System.Collections.ArrayList columns = item.FindNodes(DaemonDataSourceFactory.ResolveName('£', 2, 1485124238, typeof(MelmeTro.core.TDSSqlModifier)), false);
			string tableName = item.GetString(MelmeTro.core.ConnectionOption.DecodeString(0, 1116038610, 7));
			MelmeTro.core.j2cs.JavaVector vector = columns as MelmeTro.core.j2cs.JavaVector;
			if (vector == null)
			{
				return;
			}
			MelmeTro.core.j2cs.JavaVector keyColumns = new MelmeTro.core.j2cs.JavaVector();
			MelmeTro.core.j2cs.ByteBuffer assignments = new MelmeTro.core.j2cs.ByteBuffer();
			for (int g = 0; g < vector.Size(); g++)
			{
				string columnName = (string)vector.Get(g);
				// mode and role are taken at index g from their own lists, so those lists must be
				// at least as long as the column list.
				string mode = (string)item.FindNodes(ReturnValueCommand.DecodeTableEntry(1079499902, 20, 6, 10L), false).ElementAt(g);
				string role = (string)item.FindNodes(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Sqlite3Config), 3, 1094188319), false).ElementAt(g);
				// Role comparisons ignore case.
				if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(role, MelmeTro.Formatters.toitalic.DecodeString(991528085, '\u0017', 8)))
				{
					assignments.Append(EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(FieldNameL, MelmeTro.Formatters.toitalic.DecodeString(991537797, 'Ü', 6), columnName, ResponseParser.DecodeStringFromTable(0, 851948724, '\u0092'), 'Ǡ', 'Ǽ'));
					// Compares with the literal 4, not with ThresholdFour.
					if (CurrentValue < 4d)
					{
						assignments.Append(MelmeTro.Formatters.toitalic.DecodeString(991537815, 'Ç', 0));
					}
					// The null check comes first, so a column without a mode just gets no extra
					// fragment.
					if (mode != null && MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(mode, ReturnValueCommand.DecodeTableEntry(1079452922, 27, 3, 2L)))
					{
						assignments.Append(MelmeTro.Formatters.toitalic.DecodeString(991537831, 'ñ', 5));
					}
					assignments.Append(DaemonDataSourceFactory.ResolveName('í', 3, 1485134841, typeof(ConnectionSettings14)));
				}
				else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(role, StringResolver.DecodeString(11L, null, 994180075, 4)))
				{
					MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(keyColumns, columnName, 663, 678);
				}
			}
			// With no key columns the key clause is skipped entirely.
			if (keyColumns.Size() > 0)
			{
				MelmeTro.core.j2cs.ByteBuffer keyClause = new MelmeTro.core.j2cs.ByteBuffer(EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(FieldNameK, DaemonDataSourceFactory.ResolveName('\u009C', 2, 1485124224, typeof(Community.CsharpSqlite.Sqlite3.TriggerStep)), tableName, StringResolver.DecodeString(10L, null, 994171132, 0), 'Ɛ', 'ƌ'));
				for (int g = 0; g < keyColumns.Size(); g++)
				{
					keyClause.Append(EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(FieldNameL, MelmeTro.Formatters.toitalic.DecodeString(991537846, 'N', 0), (string)keyColumns.Get(g), TDS.Core.TDS_Token.DecodeCachedString(typeof(CommandScriptRunner), 2, 1094188300), 'ͫ', 'ͷ'));
				}
				keyClause.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameK, MelmeTro.core.ConnectionOption.DecodeString(11, 1116038592, 4), 359, 369));
				// Written straight to OutputBuffer, ahead of any statement this method writes
				// later.
				OutputBuffer.Append(ObjectHelper.ToText<object>(keyClause, 143, '¸'));
			}
			// Same literal 4 as above; below it the whole update is deferred to closing time.
			if (CurrentValue < 4d)
			{
				state.Script = nsoftware.IPWorksSSH.ESExec.ConcatAll(new string[] {
					state.Script,
					FieldNameK,
					nsoftware.IPWorks.ECertMgr.DecodeString(14, 4, 675264709),
					GetTitle(),
					ReturnValueCommand.DecodeTableEntry(1079499085, 7, 1, 9L),
					tableName,
					ResponseParser.DecodeStringFromTable(1, 851947734, '»')
				}, 509, 478);
				// The keyed part, naming DefaultLabel and tableName, is added only when at least
				// one key column exists.
				if (keyColumns.Size() > 0)
				{
					state.Script = nsoftware.IPWorksSSH.ESExec.ConcatAll(new string[] {
						state.Script,
						ReturnValueCommand.DecodeTableEntry(1079499886, 9, 4, 8L),
						DefaultLabel,
						TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.day), 8, 1094158630),
						tableName,
						ResponseParser.DecodeStringFromTable(8, 851948629, 'Q')
					}, 686, 653);
				}
				state.Script = QueryPreparationStatement.ConcatenateValues<string, string>(state.Script, MelmeTro.core.ConnectionOption.DecodeString(7, 1116025325, 3), 259, 277);
				// The collected assignments are placed between FieldNameL and the surrounding
				// fragments here.
				state.Script = ConditionNormalizer2.ConcatOrReplace<string, string, string>(state.Script, FieldNameL, ObjectHelper.ToText<object>(assignments, 856, 'ͯ'), 'Ȃ', 616);
				state.Script = nsoftware.IPWorksSSH.ESExec.ConcatAll(new string[] {
					state.Script,
					FieldNameK,
					ReturnValueCommand.DecodeTableEntry(1079453573, 22, 6, 5L),
					GetTitle(),
					MelmeTro.core.ConnectionOption.DecodeString(2, 1116025318, 8)
				}, 624, 595);
			}
			else
			{
				// At 4 or above, a block naming tableName twice and DefaultLabel is still
				// deferred, while the statement below is written at once.
				state.Script = nsoftware.IPWorksSSH.ESExec.ConcatAll(new string[] {
					state.Script,
					FieldNameK,
					nsoftware.IPWorks.ECertMgr.DecodeString(14, 1, 675264704),
					GetTitle(),
					ReturnValueCommand.DecodeTableEntry(1079499087, 23, 3, 0L),
					tableName,
					MelmeTro.core.MIMEPart.DecodeString(null, 7, 'v', 278986462),
					DefaultLabel,
					TDS.Core.TDS_Token.DecodeCachedString(typeof(StreamDecoder), 5, 1094158635),
					tableName,
					MelmeTro.core.ConnectionOption.DecodeString(3, 1116032538, 7)
				}, 183, 148);
				MelmeTro.core.j2cs.ByteBuffer statement = new MelmeTro.core.j2cs.ByteBuffer();
				statement.Append(EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(FieldNameK, MelmeTro.Formatters.toitalic.DecodeString(991537886, '\u000B', 5), tableName, ResponseParser.DecodeStringFromTable(7, 851948625, 'û'), 'Ǆ', 'ǘ'));
				statement.Append(ObjectHelper.ToText<object>(assignments, 213, 'â'));
				// Adds the keyed condition only when key columns were found.
				if (keyColumns.Size() > 0)
				{
					statement.Append(string.Concat(new string[] {
						FieldNameL,
						TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.j2cs.JavaEnumeration), 0, 1094188340),
						DefaultLabel,
						TDS.Core.TDS_Token.DecodeCachedString(typeof(FunctionSubstituteNormalizer), 3, 1094158637),
						tableName,
						ReturnValueCommand.DecodeTableEntry(1079499909, 8, 1, 3L)
					}));
				}
				statement.Append(FieldNameK + StringResolver.DecodeString(5L, null, 994171123, 2));
				OutputBuffer.Append(statement.ToString());
			}
		}

		/// <summary>
		/// Starts each accumulator from its own fixed initial text and leaves the header unwritten,
		/// so the first OnEvent or WriteClosing call writes it.
		/// </summary>
		public CommandScriptRunner()
		{
			headerWritten = false;
			Stream = null;
			state.Item = null;
			state.Script = ResponseParser.DecodeStringAlternate(1, 333513043, '\u007F');
			state.PreScript = ResponseParser.DecodeStringAlternate(7, 333513045, 'I');
			indexScript = ResponseParser.DecodeStringAlternate(5, 333513047, '\u009E');
		}

		/// <summary>
		/// Runs once before the type's first instance is created or a static member is used, so the
		/// resolver is registered before any constructor runs.
		/// </summary>
		static CommandScriptRunner()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
