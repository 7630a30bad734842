using DataAccess;
using MelmeTro.core;
using System;

namespace DataAccess
{
	internal sealed partial class CaldavEventRelay : WebdavClient
	{
		private string BuildCommandText()
		{
			object obj = new ByteBuffer6();
			IConvertible convertible = ReadColumnText();
			((ByteBuffer6)obj).AppendText(ConnectionOption.DecodeString(7, 1116023790, 2));
			((ByteBuffer6)obj).AppendText(nsoftware.IPWorksSSH.ESExec.ConcatValues(new string[5]
			{
				ReturnValueCommand.DecodeTableEntry(1079322052, 20, 7, 9L),
				(string)convertible,
				StringResolver.DecodeString(11L, null, 994089230, 1),
				BuildHeaderString(),
				ConnectionOption.DecodeString(8, 1116025326, 0)
			}, 342, 373));
			// The same text read once by ReadColumnText is passed both to the wrapper line and to
			// the named-value writes, so all three refer to one value.
			WriteNamedValue((ByteBuffer6)obj, (string)convertible, nsoftware.IPWorks.ECertMgr.Ⴍ(12, 8, 675247592), sessionState.Output.ႠႣ(), sessionState.Output.ႠႭ());
			ႭႰ((ByteBuffer6)obj, (string)convertible, StringResolver.DecodeString(12L, null, 994089224, 7));
			return ((ByteBuffer6)obj).GetText() as string;
		}

		protected internal override void PopulateHeaders()
		{
			bool flag = false;
			bool flag2 = false;
			// Scans every header, so duplicates count only once. The two defaults below are added
			// only when no matching name is found.
			for (int i = 0; i < headers.CountItems(); i++)
			{
				object obj = (CellReader)headers.GetValueAt(i);
				if (SmpSessionTable.KeysEqual<string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '©', 278950598), ((CellReader)obj).ႥႠႠ(), 'Ɍ', 'Ȣ'))
				{
					flag = true;
				}
				if (SmpSessionTable.KeysEqual<string, string>(DaemonDataSourceFactory.ResolveName('j', 5, 1485164967, typeof(ExtendedEncoderHolder)), ((CellReader)obj).ႥႠႠ(), 'ĩ', 'Ň'))
				{
					flag2 = true;
				}
			}
			if (!flag)
			{
				MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(headers, new CellReader(MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'ô', 278950603), ResponseParser.DecodeStringAlternate(7, 333518491, 'R')), 865, 848);
			}
			if (!flag2)
			{
				headers.Add(new CellReader(DaemonDataSourceFactory.ResolveName('N', 1, 1485164963, typeof(TaggedEntry)), MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'W', 278979834)));
			}
		}

		private string GetCommandText()
		{
			return (string)BuildStatement(false);
		}

		/// <summary>
		/// Section order is fixed: select clauses, then header, then terminator.
		/// </summary>
		private string BuildStatement(bool A_0)
		{
			object obj = new ByteBuffer6();
			AppendSelectClauses((ByteBuffer6)obj, A_0);
			AppendHeader((ByteBuffer6)obj);
			AppendTerminator((ByteBuffer6)obj);
			return (string)((ByteBuffer6)obj).GetText();
		}

		private void AppendSelectClauses(ByteBuffer6 A_0, bool A_1)
		{
			// Tokens is created on demand because the header section reads contact fields from it
			// unconditionally.
			if (Tokens == null)
			{
				Tokens = new CustomerRecord();
			}
			SetFormattedName(StringResolver.DecodeString(5L, null, 994088987, 8));
			WriteProperty(A_0, DaemonDataSourceFactory.ResolveName('¦', 4, 1485120495, typeof(SpInfoRowMapper)), nsoftware.IPWorks.ECertMgr.Ⴍ(10, 7, 675247422));
			WriteProperty(A_0, StringResolver.DecodeString(1L, null, 994089091, 1), GetCounter());
			WriteProperty(A_0, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.GETUTCDATE), 4, 1094127480), Payload4);
			// The extra clause is emitted only when requested. GetCommandText always passes false,
			// so it never includes this clause.
			if (A_1)
			{
				WriteProperty(A_0, ReturnValueCommand.DecodeTableEntry(1079322302, 18, 8, 2L), ConnectionOption.DecodeString(4, 1116069083, 5));
			}
			if (Store != null)
			{
				A_0.AppendText(Store.BuildConnectionString());
			}
		}

		private void AppendHeader(ByteBuffer6 A_0)
		{
			object obj = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.rootpath), 4, 1094140189);
			// Cases 0 to 2 choose the header value, and any other count keeps the initial default.
			// A count of 3 aborts the build with error 222 before anything is appended.
			switch (GetCount3())
			{
			case 0:
				obj = TDS.Core.TDS_Token.DecodeCachedString(typeof(FormulaAliasNormalizer), 3, 1094140186);
				break;
			case 1:
				obj = TDS.Core.TDS_Token.DecodeCachedString(typeof(StatementBase), 6, 1094140182);
				break;
			case 2:
				obj = TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Vdbe), 6, 1094140162);
				break;
			case 3:
				throw new AppException(222, DaemonDataSourceFactory.ResolveName('§', 7, 1485164716, typeof(ResultExporter)));
			}
			WriteProperty(A_0, DaemonDataSourceFactory.ResolveName('ü', 0, 1485120491, typeof(SequenceLabelProvider)), obj as string);
			WriteProperty(A_0, StringResolver.DecodeString(12L, null, 994084177, 4), GetRawDataSource());
			WriteProperty(A_0, ReturnValueCommand.DecodeTableEntry(1079322299, 24, 4, 11L), GetAlarm());
			WriteProperty(A_0, ResponseParser.DecodeStringAlternate(6, 333556970, '\u0002'), GetStart());
			WriteProperty(A_0, ResponseParser.DecodeStringFromTable(5, 851934465, '\u0087'), GetEnd());
			WriteProperty(A_0, ReturnValueCommand.DecodeTableEntry(1079322349, 28, 4, 10L), GetAccept());
			WriteProperty(A_0, MelmeTro.Formatters.toitalic.Ⴃ(991498695, '\u009E', 5), GetEtag());
			WriteProperty(A_0, nsoftware.IPWorks.ECertMgr.Ⴍ(13, 8, 675248809), GetUid());
			WriteProperty(A_0, DaemonDataSourceFactory.ResolveName('r', 3, 1485164677, typeof(DaemonCommand)), GetSummary());
			WriteProperty(A_0, nsoftware.IPWorks.ECertMgr.Ⴍ(12, 1, 675247106), GetDescription());
			ႭႭ(A_0, ReturnValueCommand.DecodeTableEntry(1079322343, 13, 8, 6L), GetOffset2());
			WriteProperty(A_0, MelmeTro.Formatters.toitalic.Ⴃ(991498717, 'i', 7), Tokens.GetDetailsValue());
			AppendSplitClause(A_0, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.timefromparts), 7, 1094140638), Tokens.GetFirstName(), Tokens.GetTagList());
			WriteProperty(A_0, ReturnValueCommand.DecodeTableEntry(1079322395, 24, 1, 5L), Tokens.GetLastName());
			WriteProperty(A_0, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'å', 278951042), Tokens.GetEmail());
			WriteProperty(A_0, ResponseParser.DecodeStringAlternate(7, 333556893, '\u0094'), Tokens.GetPhone());
			ႭႭ(A_0, TDS.Core.TDS_Token.DecodeCachedString(typeof(SettingsStore), 3, 1094140627), GetLimit3());
			AppendNamedClause(A_0, ResponseParser.DecodeStringAlternate(2, 333556948, '¶'), GetPassword());
			WriteProperty(A_0, nsoftware.IPWorks.ECertMgr.Ⴍ(1, 0, 675247134), GetHost());
			WriteProperty(A_0, ReturnValueCommand.DecodeTableEntry(1079322286, 18, 7, 1L), GetPort());
			WriteProperty(A_0, MelmeTro.Formatters.toitalic.Ⴃ(991498642, 'â', 1), GetTimeZone());
			WriteProperty(A_0, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'Ñ', 278938288), GetLocation());
			WriteProperty(A_0, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u000E', 278970259), GetCalendarName());
			WriteProperty(A_0, ConnectionOption.DecodeString(13, 1116069881, 5), GetContentType());
			WriteProperty(A_0, DaemonDataSourceFactory.ResolveName('î', 6, 1485135312, typeof(EvdeFen.SQLBroker.ServiceOperations)), GetRecurrence());
			WriteProperty(A_0, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'M', 278951060), GetTimeZoneName());
			WriteProperty(A_0, DaemonDataSourceFactory.ResolveName('\u001F', 5, 1485143398, typeof(EvdeFen.Sql.SqlExecStatement)), sessionState.Recipient);
			// Both lists are created on demand so the loops below can count items without null
			// checks. Cache entries are written before inputStore triples, and that order is kept
			// in the output.
			if (Cache == null)
			{
				Cache = new ItemList();
			}
			if (inputStore == null)
			{
				inputStore = new ItemList();
			}
			for (int i = 0; i < Cache.CountItems(); i++)
			{
				object obj2 = (ResultHandler)Cache.GetItem(i);
				A_0.AppendText(((ResultHandler)obj2).ႷႰႰ());
			}
			for (int j = 0; j < inputStore.CountItems(); j++)
			{
				object obj3 = (StringRecord)inputStore.GetItem(j);
				ႥႠ(A_0, ((StringRecord)obj3).GetFirstValue(), ((StringRecord)obj3).GetSecondValue(), ((StringRecord)obj3).GetThirdValue());
			}
			// The value chosen by the count switch is written again after all queued parameters,
			// so it appears both first and last in the header section.
			WriteProperty(A_0, ResponseParser.DecodeStringAlternate(1, 333530284, '\u0017'), obj as string);
		}

		private void AppendTerminator(ByteBuffer6 A_0)
		{
			WriteProperty(A_0, ResponseParser.DecodeStringAlternate(4, 333530281, 'G'), nsoftware.IPWorks.ECertMgr.Ⴍ(7, 5, 675247420));
		}

		/// <summary>
		/// Pairs A_2 with a fixed companion value, so only the first segment of A_2 gets that
		/// value. Later segments get whatever A_3 becomes after it is consumed.
		/// </summary>
		private void AppendNamedClause(ByteBuffer6 A_0, string A_1, string A_2)
		{
			AppendSplitClause(A_0, A_1, A_2, ResponseParser.DecodeStringAlternate(5, 333513047, 'Ë'));
		}

		/// <summary>
		/// Emits one clause per segment of A_2, pairing the i-th segment of A_2 with the i-th
		/// segment of A_3. If A_3 runs out of separators first, its remainder is paired with the
		/// current A_2 segment and later segments get the value that replaces it.
		/// </summary>
		private void AppendSplitClause(ByteBuffer6 A_0, string A_1, string A_2, string A_3)
		{
			object obj;
			object obj2;
			// A null or empty A_2 still emits exactly one clause, built from fixed values, so the
			// clause name always appears in the output.
			if (A_2 == null || execmodel.ExistsExecutor.ParseOrLength<string>(A_2, '£', '\u0097') <= 0)
			{
				obj = ResponseParser.DecodeStringAlternate(1, 333513043, 'Ã');
				obj2 = ResponseParser.DecodeStringAlternate(4, 333513046, 'D');
				ႥႠ(A_0, A_1, (string)obj, (string)obj2);
				return;
			}
			int num;
			do
			{
				num = IndexEncoder.IndexOfSequence<string, string>(A_2, nsoftware.IPWorks.ECertMgr.Ⴍ(6, 3, 675265673), 353, 382);
				// num <= 0 covers both "no separator" and "separator at index 0". A leading
				// separator therefore ends the split, and the whole remaining A_2 becomes the
				// final segment.
				if (num <= 0)
				{
					obj = A_2;
					A_2 = ResponseParser.DecodeStringAlternate(7, 333513045, 'Á');
					// The last A_2 segment takes whatever is left of A_3, including any separators
					// still in it, so surplus A_3 values are emitted together in that final
					// clause.
					obj2 = A_3;
				}
				else
				{
					obj = StringDecoder.Substring(A_2, 0, num);
					// Skips the one-character separator. Two adjacent separators leave a remainder
					// that starts with a separator, which stops the loop on the next pass.
					A_2 = StringDecoder.SubstringFrom(A_2, num + 1);
					int num2 = IndexEncoder.IndexOfSequence<string, string>(A_3, nsoftware.IPWorks.ECertMgr.Ⴍ(6, 7, 675265677), 1017, 998);
					// When A_3 has no separator, it is paired whole with this segment and then
					// replaced, so later A_2 segments do not reuse it.
					if (num2 < 0)
					{
						obj2 = A_3;
						A_3 = ResponseParser.DecodeStringAlternate(0, 333513042, '\u001D');
					}
					else
					{
						obj2 = StringDecoder.Substring(A_3, 0, num2);
						A_3 = StringDecoder.SubstringFrom(A_3, num2 + 1);
					}
				}
				// Every iteration writes exactly one clause, including the final one where num <=
				// 0, so n segments produce n clauses.
				ႥႠ(A_0, A_1, (string)obj, (string)obj2);
			}
			while (num > 0);
		}
	}
}
