namespace DataAccess {
	using System.Linq;
	using MelmeTro.core.j2cs;

	internal sealed partial class QueryBuilder : CommandBase2 {
		/// <summary>
		/// Gathers input values for each declared entry, checks them against allowed values and
		/// name rules, runs ProcessRecord, then fills in the reply settings on the pooled output
		/// node. Returns the collected parameters.
		/// </summary>
		public ConfigNode Evaluate(ConfigNode a, FeedContext b) {
			ConfigNode output = (ConfigNode)b.PopPoolEntry();
			ConfigNode input = (ConfigNode)b.GetOrAddEntry(MelmeTro.Formatters.toitalic.Ⴃ(991535727, 'u', 2));
			input.ApplyFlag(true);
			ConfigNode parsed = new ConfigNode(ResponseParser.DecodeStringFromTable(0, 851944328, 'd'));

			bool hasParsed = ConfigParser.ParseKeyValuePairs(output.TryGetValue(StringResolver.DecodeString(2L, null, 994172917, 0), false), parsed);
			if (hasParsed) {
				ConfigParser.AppendToValue(MelmeTro.core.ConnectionOption.DecodeString(4, 1116039279, 3), b.ResultState);
			}

			bool fromFile = false;
			string source = output.TryGetValue(nsoftware.IPWorks.ECertMgr.Ⴍ(10, 7, 675267960), false);
			if (source == null) {
				source = output.TryGetValue(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 3, 675267951), false);
			}
			if (source == null) {
				source = output.TryGetValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(BlockCipherAlgorithm), 6, 1094186584), false);
				fromFile = source != null;
			}
			if (source != null) {
				ConfigParser.LoadFeedItems(b, input, source, fromFile);
				ConfigParser.ResetContext(input);
			}
			ConfigParser.AppendToValue(MelmeTro.core.ConnectionOption.DecodeString(10, 1116039275, 7), b.ResultState);

			// Each entry writes to this node under its handler's Prefix, or under Target for
			// multi-valued entries, and ProcessRecord later reads from it.
			ConfigNode parameters = new ConfigNode(MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'ò', 278980171));
			JavaVector requiredNames = new JavaVector();

			for (int k = 0; k < Entries.Size(); k++) {
				SessionOptions options = (SessionOptions)Entries.ElementAt(k);
				ConnectionState2 handler = (ConnectionState2)ConfigParser.FindHandler(execmodel.CompilationResult.TargetRankComparator.ReplaceText<string, string, string>(options.Password, ReturnValueCommand.DecodeTableEntry(1079453765, 26, 2, 3L), ResponseParser.DecodeStringAlternate(5, 333513047, '{'), 129, 132));
				if (handler == null) {
					throw new MelmeTro.MIRORELException(ItemName, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(3, 851944347, 'Ã'), options.Password, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.Events.ႭႠ), 0, 1094186574), 'Ɍ', 550));
				}
				// Entries with IgnoreErrors set are gathered here by Prefix. The fallback after
				// the loop applies only when exactly one such name exists.
				if (options.IgnoreErrors) {
					MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(requiredNames, handler.Prefix, 306, 259);
				}

				// Multi-valued entries must be escaped. An optional entry that is not escaped is
				// rejected before any value is read.
				if (handler.IsEscaped || handler.IsOptional) {
					if (!handler.IsEscaped) {
						throw new MelmeTro.MIRORELException(ItemName, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(4, 851944348, 'ó'), options.Password, TDS.Core.TDS_Token.DecodeCachedString(typeof(CellReader), 6, 1094186568), 'Ο', 1013));
					}
					// Values come only from a. If nothing is found, null is still appended under
					// Target, so the name is present either way.
					JavaVector values = a.FindNodes(handler.Target, true) as JavaVector;
					if (values != null) {
						for (int p = 0; p < values.Size(); p++) {
							string item = (string)values.Get(p);
							// The loop runs to the end of ExtraParameters only when nothing
							// matches, so s equalling Size() means no match. allowedItems builds
							// the list of choices shown in the error.
							if (options.ExtraParameters != null && options.ExtraParameters.Size() > 0) {
								string allowedItems = ResponseParser.DecodeStringAlternate(7, 333513045, '\u0088');
								int s;
								for (s = 0; s < options.ExtraParameters.Size(); s++) {
									if (s != 0) {
										allowedItems = QueryPreparationStatement.ConcatenateValues<string, string>(allowedItems, ResponseParser.DecodeStringAlternate(1, 333517663, 'ø'), 668, 650);
									}
									allowedItems = QueryPreparationStatement.ConcatenateValues<string, string>(allowedItems, (string)options.ExtraParameters.ElementAt(s), 339, 325);
									if (SmpSessionTable.KeysEqual<string, string>(item, (string)options.ExtraParameters.ElementAt(s), 'ǻ', 'ƕ')) {
										break;
									}
								}
								if (s == options.ExtraParameters.Size()) {
									throw new MelmeTro.MIRORELException(ItemName, nsoftware.IPWorksSSH.ESExec.ConcatValues(new string[] {
										TDS.Core.TDS_Token.DecodeCachedString(typeof(IResultTarget), 0, 1094186505),
										BuildHeader(),
										nsoftware.IPWorks.ECertMgr.Ⴍ(15, 5, 675267993),
										options.Password,
										ReturnValueCommand.DecodeTableEntry(1079498226, 20, 5, 15L),
										allowedItems
									}, 315, 280));
								}
							}
							// The name rule is checked only when columnMask or MaxRetries is
							// enabled, and it runs after the allowed-value check.
							if ((IsEnabled(columnMask) || IsEnabled(options.MaxRetries)) && !IsValidName(item)) {
								throw LangRegistry.CreateException(ItemName, ReturnValueCommand.DecodeTableEntry(1079498263, 6, 1, 11L), new object[] { options.Password, BuildHeader() });
							}
						}
					}
					parameters.AppendValues(handler.Target, values);
					continue;
				}

				// Lookup order is the input node by TraceLevel (or by Password when TraceLevel
				// counts as missing), then Prefix, then Target. After that comes a by Prefix, then
				// a by Target. The first non-null value wins.
				string value = input.TryGetValue(ConfigParser.IsMissingValue(options.TraceLevel) ? options.Password : options.TraceLevel, false);
				if (value == null) {
					value = input.TryGetValue(handler.Prefix, false);
				}
				if (value == null) {
					value = input.TryGetValue(handler.Target, false);
				}
				if (parsed.GetString(handler.Prefix) != null) {
					output.AppendValue(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(9, 1116043509, 1), handler.Prefix, 151, 129), parsed.GetString(handler.Prefix));
				}
				// This check happens before the fallback to a, so a duplicated Prefix is rejected
				// even if input already supplied the value.
				if (a.CountMatches(handler.Prefix, true) > 1) {
					throw new MelmeTro.MIRORELException(ItemName, nsoftware.IPWorksSSH.ESExec.ConcatValues(new string[] {
						MelmeTro.core.MIMEPart.Ⴃ(null, 2, '¬', 278980178),
						BuildHeader(),
						ResponseParser.DecodeStringFromTable(6, 851944283, 'ó'),
						options.Password,
						TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.Constant), 6, 1094186614)
					}, 577, 610));
				}
				if (value == null) {
					value = a.GetString(handler.Prefix);
				}
				if (value == null) {
					value = a.GetString(handler.Target);
				}
				if (value != null) {
					// The allowed-value check works the same way as for multi-valued items. The
					// match loop leaves p equal to Size() only when nothing matched.
					if (options.ExtraParameters != null && options.ExtraParameters.Size() > 0) {
						string allowedValues = ResponseParser.DecodeStringAlternate(7, 333513045, '[');
						int p;
						for (p = 0; p < options.ExtraParameters.Size(); p++) {
							if (p != 0) {
								allowedValues = QueryPreparationStatement.ConcatenateValues<string, string>(allowedValues, ResponseParser.DecodeStringAlternate(7, 333517657, '\u0001'), 695, 673);
							}
							allowedValues = QueryPreparationStatement.ConcatenateValues<string, string>(allowedValues, (string)options.ExtraParameters.ElementAt(p), 488, 510);
							if (SmpSessionTable.KeysEqual<string, string>(value, (string)options.ExtraParameters.ElementAt(p), 'š', 'ď')) {
								break;
							}
						}
						if (p == options.ExtraParameters.Size()) {
							throw new MelmeTro.MIRORELException(ItemName, nsoftware.IPWorksSSH.ESExec.ConcatValues(new string[] {
								MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'ç', 278980183),
								BuildHeader(),
								nsoftware.IPWorks.ECertMgr.Ⴍ(5, 4, 675267992),
								options.Password,
								ReturnValueCommand.DecodeTableEntry(1079498226, 1, 5, 11L),
								allowedValues
							}, 206, 237));
						}
					}
					if ((IsEnabled(columnMask) || IsEnabled(options.MaxRetries)) && !IsValidName(value)) {
						throw LangRegistry.CreateException(ItemName, ReturnValueCommand.DecodeTableEntry(1079498263, 1, 1, 11L), new object[] { options.Password, BuildHeader() });
					}
				}
				// A null value is still appended, so every entry has a slot under its Prefix.
				parameters.AppendValue(handler.Prefix, value);
			}

			// With exactly one IgnoreErrors name that got no value, the value from the parsed
			// key/value pairs goes into output under a derived name.
			if (requiredNames.Size() == 1 && parameters.GetString((string)requiredNames.ElementAt(0)) == null && parsed.TryGetValue(ResponseParser.DecodeStringAlternate(8, 333533299, 'q'), false) != null) {
				output.AppendValue(MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(MelmeTro.core.ConnectionOption.DecodeString(4, 1116043508, 0), requiredNames.ElementAt(0), 'Ĺ', 363), parsed.TryGetValue(ResponseParser.DecodeStringAlternate(0, 333533307, 'ñ'), false));
			}

			ProcessRecord(b, parameters, a, null);

			// The limit and format come from a only in mode 8, and they never override a value
			// already in parameters. This step runs after ProcessRecord, so ProcessRecord does not
			// see these two.
			if (b.IsMode(8)) {
				string limitName = TDS.Core.TDS_Token.DecodeCachedString(typeof(LineDecodingStream), 3, 1094170653);
				string limit = a.TryGetValue(limitName, true);
				if (limit != null && parameters.TryGetValue(limitName, false) == null) {
					parameters.AppendValue(limitName, limit);
				}
				string formatName = DaemonDataSourceFactory.ResolveName('L', 6, 1485143499, typeof(ReportFormatter));
				string format = a.TryGetValue(formatName, true);
				if (format != null && parameters.TryGetValue(formatName, false) == null) {
					parameters.AppendValue(formatName, format);
				}
			}

			output.AppendValue(DaemonDataSourceFactory.ResolveName('\u000B', 2, 1485127333, typeof(OutputStream)), BuildHeader());
			// A non-empty Prefix is used when present. Otherwise the built header text is set
			// instead.
			if (execmodel.ExistsExecutor.ParseOrLength<string>(Prefix, 'n', 'Z') > 0) {
				output.SetValue(ResponseParser.DecodeStringAlternate(8, 333518772, 'd'), Prefix);
			} else {
				output.SetValue(ResponseParser.DecodeStringAlternate(6, 333518778, 'Ä'), BuildHeader());
			}
			output.SetValue(MelmeTro.Formatters.toitalic.Ⴃ(991548581, 'Å', 4), Category);

			// The link setting is filled in only when output has no child of that name yet.
			// Prefix2 is preferred over the built URL.
			if (output.CountChildren(DaemonDataSourceFactory.ResolveName('o', 8, 1485123972, typeof(IndexBlock))) == 0) {
				if (execmodel.ExistsExecutor.ParseOrLength<string>(Prefix2, 'Ǣ', 'ǖ') > 0) {
					output.SetValue(DaemonDataSourceFactory.ResolveName('²', 7, 1485123979, typeof(execmodel.BaseValue)), Prefix2);
				} else {
					string url = string.Concat(ConfigParser.FormatUrl(), MelmeTro.Formatters.toitalic.Ⴃ(991535873, '²', 0));
					// An empty URL is not written.
					if (url.Length > 0) {
						output.SetValue(DaemonDataSourceFactory.ResolveName('Ç', 6, 1485123978, typeof(KeyScheduleEntry)), url);
					}
				}
			}

			return parameters;
		}
	}
}
