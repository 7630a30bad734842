using System;
using System.Collections;
using MelmeTro.core.j2cs;
namespace DataAccess {
	internal partial class TemplateWriter : ProtocolHandlerBase
	{
		protected internal ConfigNode Record;
		private string deferredContent;
		protected internal string Sender;
		protected internal string Recipient;
		protected internal bool IsFinished;
		private string contentMode;
		protected internal JavaHashtable Headers;
		protected internal JavaHashtable MultiValues;
		private ByteBuffer content;
		protected internal ByteBuffer Body;
		internal string Separator;
		protected internal JavaHashtable Bindings;
		private JavaVector<string> fieldNames;
		protected internal int LineCount;
		protected internal int RecordIndex;
		protected internal int ChunkSize;
		protected internal bool IsFlushed;
		protected internal bool IsEmpty;
		private nsoftware.IPWorks.EFileMailer.Ⴅ mailer;

		static TemplateWriter() {
			QueryNormalizer2.RegisterResourceResolver();
		}

		public TemplateWriter() {
			this.mailer = new nsoftware.IPWorks.EFileMailer.Ⴅ();
			this.mailer.Ⴄ = false;
			Record = null;
			deferredContent = ResponseParser.DecodeStringAlternate(7, 333513045, 'f');
			Sender = ResponseParser.DecodeStringAlternate(4, 333513046, 'Â');
			Recipient = ResponseParser.DecodeStringAlternate(2, 333513040, '\u000F');
			IsFinished = false;
			contentMode = null;
			Headers = new JavaHashtable();
			MultiValues = new JavaHashtable();
			content = new ByteBuffer();
			this.mailer.Ⴗ = new ByteBuffer();
			Body = new ByteBuffer();
			Separator = ResponseParser.DecodeStringAlternate(8, 333513050, '7');
			Bindings = new JavaHashtable();
			fieldNames = new JavaVector<string>();
			LineCount = 0;
			RecordIndex = 0;
			ChunkSize = -1;
			IsFlushed = false;
			IsEmpty = false;
		}

		public override void WriteClosing(FeedContext context) {
			// If no record event ever started output (an empty result), the preamble is written
			// here so the footer always has a document to close.
			if (!IsCompleted && !IsFinished) {
				this.StartOutput(context, null);
			}
			this.WriteFooter(context);
		}

		public override void Prepare(FeedContext context) {
			base.Prepare(context);
			// When this value is present in the result state, the writer runs in held-back mode
			// from the start, and Prepare below fills the mailer buffer instead of the normal
			// preamble.
			if (ConfigParser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(9, 1116039278, 2), context.ResultState)) {
				IsFinished = true;
			}
			// The record is taken from the context only if a subclass or caller has not already
			// assigned one. Everything below dereferences it without further null checks, so
			// Record must be non-null by this point.
			if (Record == null) {
				Record = context.GetFirstEntry();
			}
			contentMode = Record.GetString(StringResolver.DecodeString(2L, null, 994165844, 5));
			if (context.ResultState.Options.Count() > 0) {
				PageNode page = (PageNode)context.ResultState.Options.Peek();
				if (page != null) {
					CurrentEntry = page.GetPage();
				}
			}
			// A page key stored on the record overrides any page set from the options just above,
			// because it is applied second.
			string pageKey = (string)Record.TryGetValue(DaemonDataSourceFactory.ResolveName('L', 3, 1485127332, typeof(SessionHandler)), false);
			if (pageKey != null) {
				CurrentEntry = (QueryBuilder)context.ResultState.Properties.Get(pageKey);
			}
			if (Record != null && Record.GetString(DaemonDataSourceFactory.ResolveName('Ï', 4, 1485127349, typeof(MelmeTro.Formatters.day2))) != null) {
				Recipient = Record.GetString(DaemonDataSourceFactory.ResolveName('L', 6, 1485127351, typeof(ConditionalFormula)));
			}
			Sender = Record.GetString(ResponseParser.DecodeStringFromTable(0, 851947804, '©'));
			if (Sender == null) {
				Sender = ResponseParser.DecodeStringAlternate(6, 333513044, 'k');
			}
			// When the search sequence is found, the sender is cut to end 4 characters past the
			// match start, and a fixed suffix is appended. For a match at index 10, characters 0
			// through 13 are kept.
			int index = IndexEncoder.IndexOfSequence<string, string>(Sender, MelmeTro.Formatters.toitalic.Ⴃ(991531219, 'å', 8), 495, 496);
			if (index > -1) {
				Sender = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.j2cs.Converter.GetSubstring(Sender, 0, index + 4), ResponseParser.DecodeStringAlternate(4, 333515556, '¾'), 778, 796);
			}
			string query = FeedBuilder.ParseKeyValue(NullFactory.CreateNullValue());
			if (!MelmeTro.core.Utilities.IsNullOrEmpty(query)) {
				Sender = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(Sender, nsoftware.IPWorks.ECertMgr.Ⴍ(14, 1, 675265719), query, ResponseParser.DecodeStringAlternate(3, 333515555, '\u0017'), 'º', '¦');
			}
			if (IsFinished && this.mailer.Ⴗ != null) {
				this.mailer.Ⴗ.Append(ResponseParser.DecodeStringFromTable(7, 851947796, 'j')).Append(GetLabel()).Append(StringResolver.DecodeString(8L, null, 994163248, 6));
				this.mailer.Ⴗ.Append(ResponseParser.DecodeStringFromTable(8, 851947822, 'Ò')).Append(ResponseParser.DecodeStringFromTable(6, 851947837, '\u001B')).Append(StringResolver.DecodeString(6L, null, 994163251, 5));
				this.mailer.Ⴗ.Append(MelmeTro.core.MIMEPart.Ⴃ(null, 0, '÷', 278984894)).Append(ReadValueText()).Append(StringResolver.DecodeString(7L, null, 994163252, 2));
				this.mailer.Ⴗ.Append(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '¸', 278984846)).Append(ReturnValueCommand.DecodeTableEntry(1079494282, 6, 5, 14L)).Append(StringResolver.DecodeString(12L, null, 994163254, 0));
				this.mailer.Ⴗ.Append(MelmeTro.core.ConnectionOption.DecodeString(10, 1116039316, 8)).Append(Sender).Append(StringResolver.DecodeString(6L, null, 994163251, 5));
			}
			// The header list is split into names, and each one is keyed by its converted binding
			// name, falling back to the raw name. Because bindings are filled later in this
			// method, this lookup sees only bindings that existed before Prepare ran.
			object headerList = Record.TryGetValue(ReturnValueCommand.DecodeTableEntry(1079494511, 31, 2, 15L), true);
			if (!ConfigParser.IsMissingValue(headerList as string)) {
				string[] names = MelmeTro.core.Utilities.SplitString((string)headerList, true);
				for (int i = 0; i < names.Length; i++) {
					string name = FindBindingName(StringConverter2.ToLowerOrFullPath<string>(names[i], '͊', '͐'));
					if (ConfigParser.IsMissingValue(name)) {
						name = names[i];
					}
					Headers.Put(StringConverter2.ToLowerOrFullPath<string>(name, '˃', '˙'), names[i]);
				}
			}
			object multiList = Record.TryGetValue(MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'Ñ', 278984861), true);
			if (!ConfigParser.IsMissingValue((string)multiList)) {
				string[] entries = MelmeTro.core.Utilities.SplitString((string)multiList, true);
				for (int i = 0; i < entries.Length; i++) {
					// Each multi-value entry is grouped under the text before its first ':'. The
					// whole entry, colon included, is appended to that key's list. Repeated keys
					// share one list.
					string key = QueryFormatter.ExtractSegment<string>(entries[i], 0, Sha256Variant.IndexOfChar<string>(entries[i], ':', 764, 650), 134, 191);
					if (!ShellChannel.ContainsKeyOf<Hashtable, object>(MultiValues, key, 0, 18)) {
						MultiValues.Put(key, new JavaVector<string>());
					}
					JavaVector<string> values = (JavaVector<string>)MultiValues.Get(key);
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(values, entries[i], 290, 275);
				}
			}
			// IsEmpty is true only when no headers are configured and the current entry has any
			// entries. In that case the binding table is not built, and BuildRecord enumerates the
			// node's own values instead.
			IsEmpty = Headers.Size() <= 0 && ProtocolHandlerBase.HasWildcardSelect(CurrentEntry);
			if (CurrentEntry != null && !IsEmpty) {
				for (int i = 0; i < CurrentEntry.Entries.Size(); i++) {
					SessionOptions option = (SessionOptions)CurrentEntry.Entries.Get(i);
					string name = option.Password;
					object label = option.TraceLevel;
					if (MelmeTro.core.Utilities.IsNullOrEmpty(label as string)) {
						label = name;
					}
					// Bindings are keyed by the converted field name. A blank label falls back to
					// the field name itself. Only options with IgnoreErrors set become output
					// field names.
					Bindings.Put(StringConverter2.ToLowerOrFullPath<string>(name, 'ș', 'ȃ'), new TemplateWriter.FieldBinding(label as string, option.DatabaseName));
					if (option.IgnoreErrors) {
						MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(fieldNames, name, 839, 886);
					}
				}
			}
			else if (Record.CountChildren(DaemonDataSourceFactory.ResolveName('¯', 0, 1485127385, typeof(MelmeTro.Formatters.char2))) > 0) {
				int count = Record.CountChildren(DaemonDataSourceFactory.ResolveName('|', 0, 1485127385, typeof(TextLineFormatter)));
				// Record children are indexed from 1, so the loop runs from 1 through count
				// inclusive.
				for (int i = 1; i <= count; i++) {
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(fieldNames, Record.GetValueAt(DaemonDataSourceFactory.ResolveName('î', 5, 1485127388, typeof(CodecHelpers)), i), 978, 995);
				}
			}
			// Any field name containing ':' is reduced to the text after its first colon. For
			// example, "t:name" becomes "name".
			for (int i = 0; i < fieldNames.Size(); i++) {
				string item = fieldNames.Get(i);
				if (item != null && Sha256Variant.IndexOfChar<string>(item, ':', 352, 278) > -1) {
					fieldNames.SetElementAt(MelmeTro.core.j2cs.Converter.GetSubstring(item, item.IndexOf(':') + 1), i);
				}
			}
			// A missing or non-numeric chunk size yields -1, meaning records are not suppressed.
			ChunkSize = MelmeTro.core.Utilities.GetValueAsInt(Record.GetString(ReturnValueCommand.DecodeTableEntry(1079494559, 1, 3, 3L)), -1);
		}

		public override void OnEvent(FeedContext context, ConfigNode node) {
			if (!IsCompleted && !IsFinished) {
				this.StartOutput(context, node);
			}
			// A chunk size of 0 suppresses record output entirely; the preamble and footer are
			// still written. The default of -1, or any other value, lets records through.
			if (ChunkSize != 0) {
				WriteChunks(context, node);
			}
		}

		/// <summary>
		/// Builds the per-record key text in Body and Separator. With no named fields, the record
		/// index alone is used. Otherwise the values of all non-null fields are joined, and a
		/// field's name is written only when there is more than one field.
		/// </summary>
		protected internal void WriteLines(ConfigNode node) {
			Body.SetLength(0);
			Body.Append(ReturnValueCommand.DecodeTableEntry(1079457833, 19, 4, 8L));
			Separator = ResponseParser.DecodeStringAlternate(6, 333513044, '/');
			int count = 0;
			for (int i = 0; i < fieldNames.Size(); i++) {
				if (fieldNames.Get(i) != null) {
					count++;
				}
			}
			if (count <= 0) {
				Separator = string.Concat((object)RecordIndex);
				Body.Append(Separator);
			}
			else {
				for (int i = 0; i < fieldNames.Size(); i++) {
					string field = fieldNames.Get(i);
					if (field == null) {
						continue;
					}
					string value = node.GetString(field);
					// A field that is missing on the node falls back to the running record index,
					// so every key part is non-null.
					if (value == null) {
						value = SubExpressionWrapper.ToText<object>((object)RecordIndex, 'ǝ', 414);
					}
					if (!ConfigParser.IsMissingValue(Separator)) {
						Separator = QueryPreparationStatement.ConcatenateValues<string, string>(Separator, nsoftware.IPWorks.ECertMgr.Ⴍ(4, 4, 675265678), 61, 43);
						Body.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 7, 675265677));
					}
					Separator = QueryPreparationStatement.ConcatenateValues<string, string>(Separator, value, 294, 304);
					string binding = FindBindingValue(StringConverter2.ToLowerOrFullPath<string>(field, '1', '+'));
					if (count > 1) {
						Body.Append(field).Append(ResponseParser.DecodeStringAlternate(8, 333513755, 'ù'));
					}
					// A value is written raw only when its binding exists and does not equal the
					// compared type. In every other case it is escaped and wrapped.
					if (!ConfigParser.IsMissingValue(binding) && !SmpSessionTable.KeysEqual<string, string>(StringConverter2.ToLowerOrFullPath<string>(binding, 'Ř', 'ł'), MelmeTro.Formatters.toitalic.Ⴃ(991554489, 'H', 2), 'f', '\u0008')) {
						Body.Append(value);
					}
					else {
						Body.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(12L, null, 994161520, 8), ConfigParser.EscapeText(value), StringResolver.DecodeString(1L, null, 994161528, 0), 'ǩ', 387));
					}
				}
			}
			Body.Append(MelmeTro.core.ConnectionOption.DecodeString(13, 1116023036, 6));
		}

		protected internal string GetHeaderValue(string name) {
			return this.ResolveValue(name, null);
		}

		/// <summary>
		/// Maps a column type name to an output type label. When no type is given it is looked up
		/// by binding. The label set chosen depends on whether CurrentValue is below ThresholdFour,
		/// and a missing or matching type falls to the default label pair.
		/// </summary>
		protected internal string ResolveValue(string name, string value) {
			string result = null;
			if (value == null) {
				value = FindBindingValue(name);
			}
			if (value != null && !SmpSessionTable.KeysEqual<string, string>(StringConverter2.ToLowerOrFullPath<string>(value, 'ŉ', 'œ'), MelmeTro.Formatters.toitalic.Ⴃ(991554493, 'Z', 6), 'æ', '\u0088')) {
				value = StringConverter2.ToLowerOrFullPath<string>(value, 'ś', 'Ł');
				// This type gets its own label only at or above the threshold. Below it, the type
				// falls through to the later comparisons.
				if (CurrentValue >= ThresholdFour && SmpSessionTable.KeysEqual<string, string>(value, MelmeTro.core.ConnectionOption.DecodeString(5, 1116023046, 7), 'ɹ', 'ȗ')) {
					result = FieldNameA;
				}
				else if (SmpSessionTable.KeysEqual<string, string>(value, ReturnValueCommand.DecodeTableEntry(1079457946, 23, 3, 2L), 'ʔ', '˺') || SmpSessionTable.KeysEqual<string, string>(value, MelmeTro.core.ConnectionOption.DecodeString(11, 1116023049, 8), '̞', 'Ͱ')) {
					result = CurrentValue < ThresholdFour ? ReplyPrefixB : CommandVerbD;
				}
				else if (SmpSessionTable.KeysEqual<string, string>(value, ResponseParser.DecodeStringFromTable(1, 851954510, '²'), '\u008E', 'à') || SmpSessionTable.KeysEqual<string, string>(value, DaemonDataSourceFactory.ResolveName('\u0080', 3, 1485141682, typeof(nsoftware.IPWorksEncrypt.EXMLSig)), 'ͷ', '̙')) {
					result = CurrentValue < ThresholdFour ? ReplyPrefixC : FieldNameB;
				}
				else if (SmpSessionTable.KeysEqual<string, string>(value, DaemonDataSourceFactory.ResolveName('r', 5, 1485141613, typeof(MelmeTro.core.IRSBXmlBase)), '\u0087', 'é') || SmpSessionTable.KeysEqual<string, string>(value, StringResolver.DecodeString(10L, null, 994161670, 0), 'ʨ', 'ˆ')) {
					result = CurrentValue < ThresholdFour ? ReplyPrefixD : FieldNameC;
				}
				else if (SmpSessionTable.KeysEqual<string, string>(value, ResponseParser.DecodeStringAlternate(0, 333518554, '|'), 'ɛ', 'ȵ')) {
					result = CurrentValue < ThresholdFour ? ReplySuffixA : FieldNameD;
				}
				else if (SmpSessionTable.KeysEqual<string, string>(value, nsoftware.IPWorks.ECertMgr.Ⴍ(14, 6, 675252555), 'ǃ', 'ƭ')) {
					result = CurrentValue < ThresholdFour ? ReplySuffixB : FieldNameE;
				}
				else if (SmpSessionTable.KeysEqual<string, string>(value, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u0019', 278969580), 'Ȟ', 'ɰ') || SmpSessionTable.KeysEqual<string, string>(value, TDS.Core.TDS_Token.DecodeCachedString(typeof(FileChecker), 6, 1094187201), 'ɢ', 'Ȍ') || SmpSessionTable.KeysEqual<string, string>(value, ReturnValueCommand.DecodeTableEntry(1079494502, 17, 7, 1L), 'Ν', 'ϳ')) {
					result = CurrentValue < ThresholdFour ? CommandVerbA : FieldNameF;
				}
				else if (value.Equals(MelmeTro.core.ConnectionOption.DecodeString(13, 1116032518, 4))) {
					result = CurrentValue < ThresholdFour ? ReplyPrefixA : CommandVerbC;
				}
				else {
					result = CurrentValue < ThresholdFour ? CommandVerbB : FieldNameG;
				}
			}
			else {
				result = CurrentValue < ThresholdFour ? ReplyPrefixA : CommandVerbC;
			}
			return result;
		}

		protected internal override void FlushPayload(FeedContext context) {
			// The envelope is written at most once per writer. Both this path and ReportFailure
			// set IsFlushed, so whichever runs first wins, and later flushes only pass through to
			// the base class.
			if (!IsFlushed) {
				FlushBuffer(context);
				IsFlushed = true;
			}
			base.FlushPayload(context);
		}

		protected internal void FlushBuffer(FeedContext context) {
			WriteEnvelope(context, false);
		}

		protected internal virtual void WriteEnvelope(FeedContext context, bool failed) {
			// Nothing is written to the context when this flag is clear. That holds even for
			// failures, so the entries below are never set in that case.
			if (!SessionHelper.IsKnownCode(0)) {
				return;
			}
			if (failed) {
				IProviderContext provider = NullFactory.CreateNullValue();
				// A failure marks the context entry only when there is no provider, or when its
				// stored status is below 400. An existing status of 400 or above is left as it is.
				if (!(provider != null && provider.GetStore().GetCode() >= 400)) {
					context.GetEntry(ResponseParser.DecodeStringAlternate(0, 333533820, '\u0096')).SetValue(MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'Ö', 278966782), ResponseParser.DecodeStringFromTable(5, 851947740, 'J'));
				}
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCaseInvariant(contentMode, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\t', 278957424)) || MelmeTro.core.Utilities.EqualIgnoreCaseInvariant(contentMode, ReturnValueCommand.DecodeTableEntry(1079454778, 17, 0, 8L)) || MelmeTro.core.Utilities.EqualIgnoreCaseInvariant(contentMode, nsoftware.IPWorks.ECertMgr.Ⴍ(6, 6, 675275606))) {
				// For the first group of content modes, the entry is only set when none exists yet
				// and CurrentValue equals the threshold exactly. Which value gets written depends
				// on whether the output buffer already holds any text.
				if (context.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(7, 1116040068, 5)) == null && CurrentValue == ThresholdFour) {
					if (OutputBuffer == null || OutputBuffer.Length <= 0) {
						context.GetEntry(ResponseParser.DecodeStringAlternate(3, 333533823, '\r')).SetValue(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u001D', 278966782), MelmeTro.core.MIMEPart.Ⴃ(null, 2, '´', 278984943));
					}
					else {
						context.GetEntry(ResponseParser.DecodeStringAlternate(3, 333533823, 'ª')).SetValue(MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'Ã', 278966777), DaemonDataSourceFactory.ResolveName('s', 0, 1485127373, typeof(TDS.Core.SMPErrors)));
					}
				}
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCaseInvariant(contentMode, StringResolver.DecodeString(6L, null, 994164084, 7))) {
				if (context.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(10, 1116040066, 3)) == null) {
					context.GetEntry(ResponseParser.DecodeStringAlternate(5, 333533817, 'â')).SetValue(MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'é', 278966783), MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'Ç', 278984936));
				}
			}
		}

		protected internal override void ReportFailure(FeedContext context, MelmeTro.MIRORELException error) {
			// Errors while writing the failure envelope are swallowed, so that the base failure
			// report and the IsFinished flag always get set. Moving the base call inside the try
			// block would skip it when the envelope write throws.
			try {
				if (!IsFlushed) {
					WriteEnvelope(context, true);
					IsFlushed = true;
				}
			}
			catch (Exception) {
			}
			base.ReportFailure(context, error);
			// IsFinished is set after the failure is reported. From then on OnEvent and
			// WriteClosing no longer start output, and WriteChunks switches to the held-back
			// branch.
			IsFinished = true;
		}

		protected internal virtual void WriteContent(FeedContext context, ConfigNode node) {
			OutputBuffer.Append(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '¹', 278984928));
			OutputBuffer.Append(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '¡', 278984917));
			OutputBuffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'ó', 278984974), Sender, ResponseParser.DecodeStringFromTable(1, 851947734, ':'), '\u0016', 124));
			OutputBuffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(2, 333533789, '\u0082'), ReadValueText(), ResponseParser.DecodeStringFromTable(2, 851947733, '\u0088'), '˸', 658));
			OutputBuffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(ShellChannel), 1, 1094187152));
			OutputBuffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(HttpFileService3), 3, 1094187174)).Append(GetLabel()).Append(StringResolver.DecodeString(7L, null, 994163253, 3));
			OutputBuffer.Append(StringResolver.DecodeString(4L, null, 994165825, 2));
			OutputBuffer.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameH, nsoftware.IPWorks.ECertMgr.Ⴍ(8, 3, 675279161), 339, 325));
			OutputBuffer.Append(Recipient);
			OutputBuffer.Append(MelmeTro.core.ConnectionOption.DecodeString(7, 1116039310, 0));
			string[] parts = new string[5];
			parts[0] = FieldNameH;
			parts[1] = ResponseParser.DecodeStringFromTable(1, 851947731, '¡');
			parts[2] = Sender;
			parts[3] = Recipient;
			parts[4] = nsoftware.IPWorks.ECertMgr.Ⴍ(14, 0, 675279188);
			OutputBuffer.Append(nsoftware.IPWorksSSH.ESExec.ConcatValues(parts, 824, 795));
			OutputBuffer.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameH, StringResolver.DecodeString(8L, null, 994165880, 0), 573, 555));
			if (Record.TryGetValue(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 2, 675279192), true) != null) {
				OutputBuffer.Append(Record.TryGetValue(nsoftware.IPWorks.ECertMgr.Ⴍ(14, 6, 675279196), true));
			}
			else {
				OutputBuffer.Append(StringHelpers.CurrentTimestamp());
			}
			OutputBuffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(TempTableBulkWriter), 6, 1094187095));
			bool hideCommand = MelmeTro.core.Utilities.GetValueAsBoolSilent(Record.TryGetValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnReader), 0, 1094187075), true), false);
			if (!hideCommand && CurrentEntry != null) {
				OutputBuffer.Append(FieldNameH).Append(CurrentEntry.BuildCommand()).Append(DaemonDataSourceFactory.ResolveName('e', 5, 1485138573, typeof(nsoftware.IPWorksEncrypt.ECAST)));
			}
			parts = new string[6];
			parts[0] = FieldNameH;
			parts[1] = nsoftware.IPWorks.ECertMgr.Ⴍ(13, 1, 675279180);
			parts[2] = Recipient;
			parts[3] = ReturnValueCommand.DecodeTableEntry(1079494542, 15, 6, 4L);
			parts[4] = Recipient;
			parts[5] = MelmeTro.Formatters.toitalic.Ⴃ(991533055, 'h', 2);
			OutputBuffer.Append(nsoftware.IPWorksSSH.ESExec.ConcatValues(parts, 510, 477));
			string extra = ResponseParser.DecodeStringAlternate(2, 333513040, ',');
			object location = Record.TryGetValue(ResponseParser.DecodeStringFromTable(4, 851947759, 'Ò'), true);
			if (CurrentValue >= ThresholdFour) {
				object mode = Record.TryGetValue(ResponseParser.DecodeStringAlternate(6, 333533806, 'V'), true);
				if (!MelmeTro.core.Utilities.EqualIgnoreCaseInvariant((string)mode, StringResolver.DecodeString(4L, null, 994165871, 3))) {
					extra = ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('\u0084', 5, 1485127374, typeof(Community.CsharpSqlite.Sqlite3.Savepoint)), location == null ? MelmeTro.core.ConnectionOption.DecodeString(13, 1116023731, 3) : (string)location, ReturnValueCommand.DecodeTableEntry(1079494578, 5, 1, 12L), 'ȿ', 597);
				}
			}
			else if (MelmeTro.core.Utilities.GetValueAsBool(Record.TryGetValue(ReturnValueCommand.DecodeTableEntry(1079494561, 21, 1, 12L), true), false) || !MelmeTro.core.Utilities.IsNullOrEmpty(Record.TryGetValue(ResponseParser.DecodeStringFromTable(2, 851947753, 'S'), false))) {
				extra = DaemonDataSourceFactory.ResolveName('m', 2, 1485127369, typeof(ChunkWriter)) + (!(location is string) ? MelmeTro.core.ConnectionOption.DecodeString(13, 1116023736, 8) : (string)location) + ReturnValueCommand.DecodeTableEntry(1079494576, 6, 3, 11L);
			}
			if (!MelmeTro.core.Utilities.IsNullOrEmpty(extra)) {
				OutputBuffer.Append(FieldNameH + extra);
			}
		}

		protected internal virtual void WriteChunks(FeedContext context, ConfigNode node) {
			RecordIndex++;
			if (!IsFinished) {
				OutputBuffer.Append(this.BuildRecord(context, node));
				LineCount++;
				// Every 150 records appended to the output buffer trigger a flush, and the counter
				// is reset to 0. So a 400-record result goes out as three flushes here, after
				// records 151 and 302, and the footer flushes the rest. Raising the limit holds
				// more text in memory between writes.
				if (LineCount > 150) {
					this.FlushPayload(context);
					LineCount = 0;
				}
			}
			else if (this.mailer.Ⴄ) {
				ShouldRetry = true;
				throw new MelmeTro.MIRORELException(StringResolver.DecodeString(5L, null, 994165871, 8), nsoftware.IPWorks.ECertMgr.Ⴍ(10, 6, 675279206));
			}
			else {
				// The held-back text is rebuilt from scratch on each call rather than appended.
				// Combined with the flag check above, this means it only ever holds a single
				// record, and the footer writes it out once.
				deferredContent = MelmeTro.core.ConnectionOption.DecodeString(15, 1116039345, 3);
				deferredContent = QueryPreparationStatement.ConcatenateValues<string, string>(deferredContent, this.BuildRecord(context, node), 892, 874);
				this.mailer.Ⴄ = true;
			}
		}

		protected internal virtual void WriteFooter(FeedContext context) {
			if (!IsFinished) {
				string header = this.ComposeHeader(context);
				if (header != null) {
					OutputBuffer.Append(DaemonDataSourceFactory.ResolveName('\u0002', 7, 1485123896, typeof(CipherModeTransform))).Append(execmodel.CompilationResult.TargetRankComparator.ReplaceText<string, string, string>(header, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.LookasideSlot), 8, 1094166783), ReturnValueCommand.DecodeTableEntry(1079458708, 13, 4, 6L), 321, 324)).Append(MelmeTro.Formatters.toitalic.Ⴃ(991533049, 'h', 4));
				}
				OutputBuffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(ListItemWriter), 1, 1094187113));
				this.FlushPayload(context);
			}
			else if (this.mailer.Ⴄ) {
				OutputBuffer.Append(deferredContent);
				this.FlushPayload(context);
			}
		}

		/// <summary>
		/// Returns the link for the next page, or null when there is none. In cursor mode a
		/// non-empty next value is used. Otherwise the link is offset plus count, and only when
		/// count is below total; for example, offset 20 with count 10 and total 50 gives 30.
		/// </summary>
		protected internal string ComposeHeader(FeedContext context) {
			string result;
			if (MelmeTro.core.Utilities.GetValueAsBool(context.GetFirstEntry().TryGetValue(DaemonDataSourceFactory.ResolveName('\u0005', 6, 1485123918, typeof(MemoryQueryStatement)), true), false)) {
				object next = context.GetFirstEntry().TryGetValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(HmacSigner), 4, 1094187473), true);
				if (!MelmeTro.core.Utilities.IsNullOrEmpty(next as string)) {
					result = this.ReplaceParameter(ReturnValueCommand.DecodeTableEntry(1079494607, 1, 4, 1L), (string)next);
				}
				else {
					result = null;
				}
			}
			else {
				int total = MelmeTro.core.Utilities.GetValueAsInt(context.GetFirstEntry().TryGetValue(DaemonDataSourceFactory.ResolveName('¾', 8, 1485124030, typeof(nsoftware.IPWorks.IEWebFormEvents)), true), 0);
				if (total > 0) {
					int offset = MelmeTro.core.Utilities.GetValueAsInt(context.GetFirstEntry().TryGetValue(DaemonDataSourceFactory.ResolveName('Ó', 8, 1485123991, typeof(nsoftware.core.ICertmgrEvents)), true), 0);
					int count = MelmeTro.core.Utilities.GetValueAsInt(context.GetFirstEntry().TryGetValue(ReturnValueCommand.DecodeTableEntry(1079494649, 18, 1, 5L), true), 0);
					if (count < total) {
						result = this.ReplaceParameter(TDS.Core.TDS_Token.DecodeCachedString(typeof(AesCipher.AesEncryptor), 4, 1094187412), SubExpressionWrapper.ToText<object>((object)(offset + count), 'Ű', 307));
					}
					else {
						result = null;
					}
				}
				else {
					result = null;
				}
			}
			return result;
		}

		protected internal TemplateWriter.FieldBinding FindBinding(string name) {
			if (!ConfigParser.IsMissingValue(name) && ShellChannel.ContainsKeyOf<Hashtable, object>(Bindings, name, 732, 718)) {
				return (TemplateWriter.FieldBinding)Bindings.Get(name);
			}
			return new TemplateWriter.FieldBinding(ResponseParser.DecodeStringAlternate(0, 333513042, '\''), ResponseParser.DecodeStringAlternate(4, 333513046, 'M'));
		}

		protected internal string FindBindingName(string name) {
			if (ConfigParser.IsMissingValue(name) || !ShellChannel.ContainsKeyOf<Hashtable, object>(Bindings, name, 629, 615)) {
				return ResponseParser.DecodeStringAlternate(6, 333513044, '¸');
			}
			return ((TemplateWriter.FieldBinding)Bindings.Get(name)).Name;
		}

		protected internal string FindBindingValue(string name) {
			if (ConfigParser.IsMissingValue(name) || !ShellChannel.ContainsKeyOf<Hashtable, object>(Bindings, name, 331, 345)) {
				return ResponseParser.DecodeStringAlternate(7, 333513045, '^');
			}
			return ((TemplateWriter.FieldBinding)Bindings.Get(name)).Value;
		}

		private void StartOutput(FeedContext context, ConfigNode node) {
			// IsCompleted is set before WriteContent runs, so a failing preamble is not retried on
			// the next event. An MIRORELException is routed to WriteError rather than propagated, but
			// any other exception still escapes.
			IsCompleted = true;
			try {
				WriteContent(context, node);
			} catch (MelmeTro.MIRORELException error) {
				WriteError(context, error);
			}
		}

		/// <summary>
		/// Rebuilds the sender+recipient address without the existing parameter, then appends the
		/// new name and value. The separator chosen depends on whether a '?' is already present.
		/// </summary>
		private string ReplaceParameter(string name, string value) {
			ByteBuffer buffer = new ByteBuffer();
			string address = QueryPreparationStatement.ConcatenateValues<string, string>(ConfigParser.EscapeText(Sender), ConfigParser.EscapeText(Recipient), 377, 367);
			int start = IndexEncoder.IndexOfSequence<string, string>(address, name, 177, 174);
			// A match at index 0 is treated as not found, and the address is kept whole. A match
			// is cut one character before it, to drop the leading delimiter.
			if (start > 0) {
				int end = FormulaAliasRewriter.IndexOfFrom<string, string>(address, TDS.Core.TDS_Token.DecodeCachedString(typeof(EncryptedStream), 6, 1094187312), start + 1, 682, 727);
				buffer.Append(MelmeTro.core.j2cs.Converter.GetSubstring(address, 0, start - 1));
				if (end > start) {
					buffer.Append(MelmeTro.core.j2cs.Converter.GetSubstring(address, end));
				}
			}
			else {
				buffer.Append(address);
			}
			if (Sha256Variant.IndexOfChar<string>(ObjectHelper.ToText<object>(buffer, 913, 'Φ'), '?', 67, 53) <= -1) {
				buffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IKeymgrEvents), 8, 1094187326));
			}
			else {
				buffer.Append(ReturnValueCommand.DecodeTableEntry(1079453050, 24, 1, 4L));
			}
			buffer.Append(name).Append(ResponseParser.DecodeStringAlternate(5, 333513750, '/')).Append(value);
			return buffer.ToString();
		}

		/// <summary>
		/// Produces the complete text for one record. The content buffer is reused and cleared
		/// first, so the returned string must be taken before the next call.
		/// </summary>
		private string BuildRecord(FeedContext context, ConfigNode node) {
			content.SetLength(0);
			this.WriteLines(node);
			if (IsFinished) {
				content.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameH, TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedReadStream), 5, 1094187608), 609, 631));
				content.Append(ObjectHelper.ToText<object>(this.mailer.Ⴗ, 917, '\u03A2'));
				content.Append(StringResolver.DecodeString(6L, null, 994165826, 1));
			}
			else {
				content.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameH, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u009D', 278985485), 369, 359));
				content.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameI, ReturnValueCommand.DecodeTableEntry(1079498880, 4, 5, 0L), 471, 449)).Append(MelmeTro.core.Utilities.XmlEncode(Separator)).Append(MelmeTro.core.ConnectionOption.DecodeString(1, 1116039307, 5));
				content.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameI, ResponseParser.DecodeStringFromTable(3, 851947729, 'Y'), 693, 675)).Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ConfigParser.EscapeText(Sender), ConfigParser.EscapeText(Recipient), ObjectHelper.ToText<object>(Body, 79, 'x'), '̸', 850)).Append(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 7, 675278995));
			}
			if (DefaultLabel != null && execmodel.ExistsExecutor.ParseOrLength<string>(DefaultLabel, 'ƪ', 'ƞ') > 0) {
				string[] parts = new string[6];
				parts[0] = FieldNameI;
				parts[1] = ReturnValueCommand.DecodeTableEntry(1079498940, 29, 8, 0L);
				parts[2] = DefaultLabel;
				parts[3] = TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.TAN), 3, 1094158637);
				parts[4] = Recipient;
				parts[5] = ResponseParser.DecodeStringAlternate(6, 333534471, 'R');
				content.Append(nsoftware.IPWorksSSH.ESExec.ConcatValues(parts, 390, 421)).Append(GetStatusText()).Append(DaemonDataSourceFactory.ResolveName('\u0003', 7, 1485123660, typeof(CacheLoader)));
			}
			bool hasValue = false;
			// Stops at the first field that has a non-missing value. Related-record links are
			// written only when at least one key field has a value.
			for (int i = 0; i < fieldNames.Size() && !hasValue; i++) {
				hasValue = !ConfigParser.IsMissingValue(fieldNames.Get(i)) && !ConfigParser.IsMissingValue(node.GetString(fieldNames.Get(i)));
			}
			if (hasValue) {
				content.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameI, ReturnValueCommand.DecodeTableEntry(1079499059, 5, 2, 1L), 831, 809)).Append(Recipient).Append(ReturnValueCommand.DecodeTableEntry(1079494543, 27, 7, 2L)).Append(Recipient).Append(ObjectHelper.ToText<object>(Body, 588, 'ɻ')).Append(DaemonDataSourceFactory.ResolveName('l', 4, 1485123663, typeof(nsoftware.IPWorks.IESMPPEvents)));
				ConfigNode root = context.GetFirstEntry();
				// Related records on the node are indexed from 1. Each one's name is lowercased to
				// serve as the key into MultiValues and the root column lists.
				for (int record = 1; record <= node.CountChildren(nsoftware.IPWorks.ECertMgr.Ⴍ(14, 8, 675279667)); record++) {
					string name = node.GetValueAt(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 8, 675279667), record);
					string key = MelmeTro.core.Utilities.ToLowerCaseInvariant(name);
					string link = node.GetValueAt(StringResolver.DecodeString(0L, null, 994166403, 3), record);
					string kind = node.GetValueAt(ResponseParser.DecodeStringFromTable(6, 851949060, '\u008A'), record);
					content.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameI, MelmeTro.core.ConnectionOption.DecodeString(2, 1116038761, 7), 1013, 995)).Append(name).Append(MelmeTro.core.MIMEPart.Ⴃ(null, 6, '(', 278985586));
					content.Append(MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'ô', 278985637)).Append(name).Append(ReturnValueCommand.DecodeTableEntry(1079494539, 2, 3, 13L)).Append(Recipient).Append(ObjectHelper.ToText<object>(Body, 456, 'ǿ')).Append(ResponseParser.DecodeStringAlternate(8, 333515560, '6')).Append(name).Append(ReturnValueCommand.DecodeTableEntry(1079449750, 29, 6, 5L));
					JavaVector<string> allowed = (JavaVector<string>)MultiValues.Get(key);
					ByteBuffer header = new ByteBuffer();
					ByteBuffer items = new ByteBuffer();
					bool first = true;
					header.Append(FieldNameJ).Append(MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'M', 278985688));
					header.Append(FieldNameK).Append(MelmeTro.Formatters.toitalic.Ⴃ(991532634, '(', 0));
					header.Append(FieldNameL).Append(ResponseParser.DecodeStringFromTable(2, 851947728, '\u0003')).Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ConfigParser.EscapeText(Sender), ConfigParser.EscapeText(Recipient), ObjectHelper.ToText<object>(Body, 371, 'ń'), '͠', 778)).Append(QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(3, 333515555, '\u0095'), name, 508, 490)).Append(nsoftware.IPWorks.ECertMgr.Ⴍ(2, 2, 675278998));
					header.Append(FieldNameL).Append(ReturnValueCommand.DecodeTableEntry(1079498886, 17, 3, 15L)).Append(name).Append(MelmeTro.core.ConnectionOption.DecodeString(13, 1116039309, 3));
					header.Append(FieldNameL).Append(StringResolver.DecodeString(9L, null, 994165884, 4));
					if (Record.TryGetValue(nsoftware.IPWorks.ECertMgr.Ⴍ(4, 7, 675279197), true) != null) {
						header.Append(Record.TryGetValue(nsoftware.IPWorks.ECertMgr.Ⴍ(5, 7, 675279197), true));
					}
					else {
						header.Append(StringHelpers.CurrentTimestamp());
					}
					header.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(DatabaseInfoHolder), 4, 1094187093));
					header.Append(FieldNameL).Append(ReturnValueCommand.DecodeTableEntry(1079499161, 9, 5, 2L));
					header.Append(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u0017', 278985643)).Append(name).Append(ReturnValueCommand.DecodeTableEntry(1079494537, 29, 1, 10L)).Append(Recipient).Append(ObjectHelper.ToText<object>(Body, 943, 'Θ')).Append(ResponseParser.DecodeStringAlternate(3, 333515555, '\u009C')).Append(link).Append(DaemonDataSourceFactory.ResolveName('\u0081', 0, 1485123659, typeof(MelmeTro.core.TDSVariable)));
					JavaVector columns = (JavaVector)root.GetValueList(QueryPreparationStatement.ConcatenateValues<string, string>(key, nsoftware.IPWorks.ECertMgr.Ⴍ(3, 4, 675279699), 648, 670));
					if (columns.Size() > 0) {
						int count = MelmeTro.core.Utilities.GetValueAsInt(node.GetString(QueryPreparationStatement.ConcatenateValues<string, string>(key, MelmeTro.core.ConnectionOption.DecodeString(11, 1116038868, 6), 762, 748)), 0);
						// Kind 1 is treated as single-valued, so only its first row is written,
						// whatever the stored count is.
						if (MelmeTro.core.Utilities.GetInt(kind) == 1) {
							count = 1;
						}
						for (int row = 0; row < count; row++) {
							string rowValue = node.GetValueAt(QueryPreparationStatement.ConcatenateValues<string, string>(key, ResponseParser.DecodeStringAlternate(0, 333534290, 'M'), 555, 573), row + 1);
							string rowText = ResponseParser.DecodeStringAlternate(8, 333513050, '\u008A');
							if (!MelmeTro.core.Utilities.IsNullOrEmpty(rowValue)) {
								rowText = rowValue;
								if (MelmeTro.core.Utilities.EqualIgnoreCase(node.GetValueAt(QueryPreparationStatement.ConcatenateValues<string, string>(key, ResponseParser.DecodeStringAlternate(6, 333534291, '-'), 459, 477), row + 1), MelmeTro.Formatters.toitalic.Ⴃ(991554483, '\0', 8))) {
									rowText = ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(5L, null, 994161529, 1), rowText, StringResolver.DecodeString(5L, null, 994161530, 2), 'Ϗ', 933);
								}
								else {
									rowText = ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079457833, 1, 4, 0L), rowText, MelmeTro.core.ConnectionOption.DecodeString(11, 1116023026, 8), 'ʞ', 756);
								}
							}
							items.Append(FieldNameL).Append(MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'Ý', 278985484));
							items.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameL, FieldNameH, 264, 286)).Append(ResponseParser.DecodeStringFromTable(0, 851947730, '\u0013')).Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ConfigParser.EscapeText(Sender), ConfigParser.EscapeText(name), rowText, 's', 25)).Append(nsoftware.IPWorks.ECertMgr.Ⴍ(6, 3, 675278999));
							items.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameL, FieldNameH, 176, 166)).Append(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 3, 675279161)).Append(rowValue).Append(MelmeTro.core.ConnectionOption.DecodeString(14, 1116039310, 0));
							items.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameL, FieldNameH, 58, 44)).Append(StringResolver.DecodeString(13L, null, 994165872, 8));
							if (Record.TryGetValue(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 1, 675279195), true) != null) {
								items.Append(Record.TryGetValue(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 3, 675279193), true));
							}
							else {
								items.Append(StringHelpers.CurrentTimestamp());
							}
							items.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(UnionValueType), 4, 1094187093));
							items.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameL, FieldNameH, 286, 264)).Append(ReturnValueCommand.DecodeTableEntry(1079499057, 21, 0, 0L)).Append(name).Append(ReturnValueCommand.DecodeTableEntry(1079494528, 3, 8, 3L)).Append(QueryPreparationStatement.ConcatenateValues<string, string>(link, rowText, 912, 902)).Append(DaemonDataSourceFactory.ResolveName('á', 8, 1485123651, typeof(ClientAuthStage)));
							items.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(FieldNameL, FieldNameH, MelmeTro.core.ConnectionOption.DecodeString(4, 1116038763, 5), 'ǀ', 426)).Append(Recipient).Append(MelmeTro.Formatters.toitalic.Ⴃ(991537890, '\u008C', 8));
							items.Append(MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u0096', 278985635)).Append(Recipient).Append(ReturnValueCommand.DecodeTableEntry(1079494528, 4, 8, 5L)).Append(QueryPreparationStatement.ConcatenateValues<string, string>(link, rowText, 44, 58)).Append(ResponseParser.DecodeStringAlternate(5, 333515557, '©')).Append(Recipient).Append(DaemonDataSourceFactory.ResolveName('ë', 6, 1485123661, typeof(MinHeap2)));
							for (int other = 1; other <= node.CountChildren(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 4, 675279679)); other++) {
								string otherName = node.GetValueAt(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 8, 675279667), other);
								string otherLink = node.GetValueAt(StringResolver.DecodeString(0L, null, 994166402, 2), other);
								// A record never links to itself; the name comparison ignores
								// case.
								if (MelmeTro.core.Utilities.EqualIgnoreCase(otherName, key)) {
									continue;
								}
								items.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(FieldNameL, FieldNameH, MelmeTro.core.ConnectionOption.DecodeString(0, 1116038767, 1), '΅', 1007)).Append(otherLink).Append(MelmeTro.Formatters.toitalic.Ⴃ(991537896, 'ì', 2));
								items.Append(MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'æ', 278985633)).Append(Recipient).Append(ReturnValueCommand.DecodeTableEntry(1079494538, 30, 2, 4L)).Append(QueryPreparationStatement.ConcatenateValues<string, string>(link, rowText, 690, 676)).Append(ResponseParser.DecodeStringAlternate(5, 333515557, 'u')).Append(otherLink).Append(DaemonDataSourceFactory.ResolveName('å', 6, 1485123661, typeof(MelmeTro.core.SpParameterCollection)));
							}
							if (DefaultLabel != null && execmodel.ExistsExecutor.ParseOrLength<string>(DefaultLabel, 'ŷ', 'Ń') > 0) {
								ByteBuffer target = items.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameL, FieldNameH, 1006, 1016));
								string[] parts = new string[5];
								parts[0] = ReturnValueCommand.DecodeTableEntry(1079498930, 8, 6, 1L);
								parts[1] = DefaultLabel;
								parts[2] = TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.INntpEvents), 3, 1094158637);
								parts[3] = name;
								parts[4] = ResponseParser.DecodeStringAlternate(2, 333534467, '?');
								target.Append(nsoftware.IPWorksSSH.ESExec.ConcatValues(parts, 597, 630)).Append(GetStatusText()).Append(DaemonDataSourceFactory.ResolveName('\u0008', 8, 1485123651, typeof(Community.CsharpSqlite.Sqlite3.AuxData)));
							}
							items.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameL, FieldNameH, 669, 651)).Append(MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'ÿ', 278986566));
							items.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameL, FieldNameI, 684, 698)).Append(MelmeTro.Formatters.toitalic.Ⴃ(991537205, '\u001E', 1));
							for (int column = 0; column < columns.Size(); column++) {
								string columnName = ObjectHelper.ToText<object>(columns.Get(column), 1006, 'ϙ');
								// When a multi-value list exists for this record, only the columns
								// it contains are written. Columns must also match the
								// key-prefixed form to be included.
								if (allowed != null && !JavaVectorQuery.ContainsItem<object, ArrayList>(allowed, columnName, 245, 177)) {
									continue;
								}
								if (!StringMatcher3.Matches<string, string>(columnName, QueryPreparationStatement.ConcatenateValues<string, string>(key, ResponseParser.DecodeStringFromTable(0, 851956694, '5'), 990, 968), 'à', '\u0080')) {
									continue;
								}
								string title = root.GetString(columnName);
								string columnValue = node.GetString(SqlExpression2.JoinStrings<object, object, object>(columnName, ResponseParser.DecodeStringAlternate(7, 333518614, '\''), (object)row, 32, 55));
								string shortName = MelmeTro.core.j2cs.Converter.GetSubstring(columnName, execmodel.ExistsExecutor.ParseOrLength<string>(key, '̬', '̘') + 1);
								string type = root.GetString(EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(key, ResponseParser.DecodeStringAlternate(7, 333518614, 'à'), shortName, ResponseParser.DecodeStringFromTable(5, 851949043, '²'), 'ĝ', 'ā'));
								type = this.ResolveValue(shortName, type);
								items.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameL, FieldNameJ, 331, 349)).Append(MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u000C', 278986661)).Append(title);
								if (!ConfigParser.IsMissingValue(type)) {
									// When the value equals the compared text and the type is not
									// the default label, the value is treated as null and output
									// as an empty value.
									if (SmpSessionTable.KeysEqual<string, string>(ResponseParser.DecodeStringAlternate(2, 333513040, '\u001A'), columnValue, 'ω', 'Χ') && !SmpSessionTable.KeysEqual<string, string>(type, CurrentValue < ThresholdFour ? ReplyPrefixA : CommandVerbC, 'Ĵ', 'Ś')) {
										columnValue = null;
									}
									items.Append(ResponseParser.DecodeStringAlternate(2, 333535433, 'Q')).Append(type).Append(StringResolver.DecodeString(9L, null, 994163248, 6));
									if (columnValue != null) {
										columnValue = FormatDate(columnValue, type, CurrentValue, GetIdentity());
									}
									else {
										items.Append(ReturnValueCommand.DecodeTableEntry(1079500389, 16, 6, 4L));
									}
								}
								if (columnValue != null) {
									if (first) {
										first = false;
									}
									items.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(PrivilegeValue), 6, 1094168029)).Append(ConfigParser.EscapeText(columnValue)).Append(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 7, 675270497)).Append(title).Append(StringResolver.DecodeString(12L, null, 994165828, 7));
								}
								else {
									items.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(NetworkEventSink), 3, 1094188951));
								}
							}
							items.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameL, FieldNameI, 843, 861)).Append(MelmeTro.core.ConnectionOption.DecodeString(14, 1116037862, 3));
							items.Append(QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameL, FieldNameH, 889, 879)).Append(ReturnValueCommand.DecodeTableEntry(1079500435, 0, 7, 5L));
							items.Append(FieldNameL).Append(MelmeTro.core.ConnectionOption.DecodeString(2, 1116037911, 7));
						}
					}
					items.Append(FieldNameK).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.replace2), 5, 1094187117));
					items.Append(FieldNameJ).Append(MelmeTro.Formatters.toitalic.Ⴃ(991537217, '¾', 7));
					/// <summary>
					/// When no row produced a value, the header alone is written, or nothing for
					/// single-valued kinds, so empty relations stay compact.
					/// </summary>
					if (!first) {
						content.Append(header).Append(items);
					}
					else if (MelmeTro.core.Utilities.GetInt(kind) == 1) {
						content.Append(FieldNameJ).Append(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 3, 675270498));
					}
					else {
						content.Append(header).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.MIRORELRegex), 8, 1094187104));
						content.Append(FieldNameJ).Append(MelmeTro.Formatters.toitalic.Ⴃ(991537220, '\u0006', 2));
					}
					content.Append(FieldNameI).Append(MelmeTro.core.MIMEPart.Ⴃ(null, 1, '½', 278986686));
				}
			}
			content.Append(FieldNameI).Append(MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'l', 278986563));
			content.Append(FieldNameJ).Append(MelmeTro.Formatters.toitalic.Ⴃ(991537201, ']', 5));
			JavaEnumeration keys;
			if (!IsEmpty) {
				keys = (JavaEnumeration)Bindings.Keys();
			}
			else {
				keys = (JavaEnumeration)node.GetValueList((string)null).Elements();
			}
			while (keys.HasMoreElements()) {
				string field = (string)keys.NextElement();
				// With no headers configured every field is written. Otherwise a field is written
				// only when a wildcard header is present or its lowered binding name is listed.
				// The separator is appended either way.
				if (Headers.Size() <= 0) {
					this.AppendField(node, field);
				}
				else {
					string lowered = FindBindingName(field).ToLower();
					if (Headers.ContainsKey((object)ResponseParser.DecodeStringFromTable(6, 851956686, '¸'))) {
						this.AppendField(node, field);
					}
					else if (Headers.ContainsKey((object)lowered)) {
						this.AppendField(node, field);
					}
				}
				content.Append(DaemonDataSourceFactory.ResolveName('X', 2, 1485138570, typeof(TypeCheckFormula)));
			}
			content.Append(FieldNameJ).Append(MelmeTro.core.ConnectionOption.DecodeString(15, 1116037861, 0));
			content.Append(FieldNameI).Append(ReturnValueCommand.DecodeTableEntry(1079500444, 3, 8, 3L));
			content.Append(FieldNameH).Append(MelmeTro.core.ConnectionOption.DecodeString(2, 1116037911, 7));
			return content.ToString();
		}

		private void AppendField(ConfigNode node, string name) {
			string value = node.GetString(name);
			// Falls back to the value stored under the field's binding name when the raw name has
			// none.
			if (value == null) {
				value = node.GetString(FindBindingName(name));
			}
			string type = this.GetHeaderValue(name);
			// Outside the empty case the output name is the binding label rather than the raw key.
			if (!IsEmpty) {
				name = FindBindingName(name);
			}
			content.Append(FieldNameK).Append(MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'ì', 278986661)).Append(name);
			if (!ConfigParser.IsMissingValue(type)) {
				if (SmpSessionTable.KeysEqual<string, string>(ResponseParser.DecodeStringAlternate(2, 333513040, '-'), value, 'Ǒ', 'ƿ') && !SmpSessionTable.KeysEqual<string, string>(type, CurrentValue < ThresholdFour ? ReplyPrefixA : CommandVerbC, 'ɾ', 'Ȑ')) {
					value = null;
				}
				content.Append(ResponseParser.DecodeStringAlternate(6, 333535437, 'k')).Append(type).Append(StringResolver.DecodeString(0L, null, 994163248, 6));
				if (value != null) {
					value = FormatDate(value, type, CurrentValue, GetIdentity());
				}
				else {
					content.Append(ReturnValueCommand.DecodeTableEntry(1079500386, 22, 1, 7L));
				}
			}
			if (value != null) {
				content.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.weekday), 6, 1094168029)).Append(ConfigParser.EscapeText(value)).Append(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 8, 675270510)).Append(name).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.substring), 1, 1094168026));
			}
			else {
				content.Append(ReturnValueCommand.DecodeTableEntry(1079500421, 15, 7, 9L));
			}
		}

		/// <summary>
		/// Date types are parsed and reformatted, one of them with a fixed pattern and the other
		/// with the given format. Boolean types become one of two fixed texts. Any other type
		/// returns the value unchanged.
		/// </summary>
		public static string FormatDate(string value, string type, double level, string format) {
			if (SmpSessionTable.KeysEqual<string, string>(type, level < ThresholdFour ? ReplyPrefixB : CommandVerbD, '΄', 'Ϫ') || SmpSessionTable.KeysEqual<string, string>(type, FieldNameA, 'ĺ', 'Ŕ')) {
				MelmeTro.core.MIRORELDateTime date = MelmeTro.core.MIRORELDateTime.Parse(value, false, MelmeTro.core.SQLBrokerLogInfo.GetInvariantCulture(600, 588));
				value = date.ToString(SmpSessionTable.KeysEqual<string, string>(type, FieldNameA, 'ʿ', 'ˑ') ? DaemonDataSourceFactory.ResolveName('§', 1, 1485140736, typeof(ConnectionPhase)) : format);
			}
			else if (SmpSessionTable.KeysEqual<string, string>(type, level < ThresholdFour ? ReplyPrefixD : FieldNameC, 'Ï', '¡')) {
				if (MelmeTro.core.Utilities.GetValueAsBool(value, false)) {
					value = ReturnValueCommand.DecodeTableEntry(1079452923, 21, 2, 13L);
				}
				else {
					value = TDS.Core.TDS_Token.DecodeCachedString(typeof(CacheSlot), 1, 1094166850);
				}
			}
			return value;
		}

	}
}
