namespace DataAccess
{
	using System;

	internal sealed partial class OAuthConnection : ChunkedStreamWriter
	{
		/// <summary>
		/// Each setting name is tried in turn; when the parser has no separator the current value
		/// is returned, otherwise the new value is stored. Names matched by none of the branches
		/// fall through to the base handler at the end.
		/// </summary>
		protected internal override string ReadValue(QueryParser parser)
		{
			int index;
			if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 1, 'V', 278945983)))
			{
				if (parser.HasNoSeparator())
				{
					return settings.Text;
				}
				settings.Text = parser.GetSourceText();
				// The empty flag is updated with every assignment so it never lags behind the text
				// it describes.
				settings.IsTextEmpty = IsEmptyValue(settings.Text);
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(ResponseParser.DecodeStringAlternate(1, 333560674, '\u0001')))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(settings.Count, '̺', 889);
				}
				settings.Count = parser.GetCharCount();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991505849, '¯', 7)))
			{
				if (parser.HasNoSeparator())
				{
					return filterText;
				}
				filterText = parser.GetSourceText();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079324915, 12, 0, 13L)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(isInitialized, 'ε', 1014);
				}
				isInitialized = parser.ValidateTokens();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(12, 6, 675237478)))
			{
				if (parser.HasNoSeparator())
				{
					return ReadOAuthResult();
				}
				// Assigning here goes through ApplyAuthorizationCode instead of a plain field
				// store, while reading goes through ReadOAuthResult, so the value read back need
				// not equal the value written.
				ApplyAuthorizationCode(parser.GetSourceText());
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(5, 851908916, 'T')))
			{
				if (parser.HasNoSeparator())
				{
					return endpointUrl;
				}
				endpointUrl = parser.GetSourceText();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 2, 'å', 278945935)))
			{
				if (parser.HasNoSeparator())
				{
					return authorizationCode;
				}
				authorizationCode = parser.GetSourceText();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(12, 1116066033, 2)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(settings.Limit, 'Ϥ', 935);
				}
				settings.Limit = parser.GetCharCount();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(StringResolver.DecodeString(5L, null, 994087937, 1)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(reconnectAttempts, '͂', 769);
				}
				reconnectAttempts = parser.GetCharCount();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			// This name can only be read: with a separator it matches no branch here and falls
			// through to the base handler.
			if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(ChannelBase), 5, 1094147449)) && parser.HasNoSeparator())
			{
				return ResolveRealm(nsoftware.IPWorks.ECertMgr.DecodeString(8, 2, 675237531));
			}
			if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 6, '=', 278946029)))
			{
				if (parser.HasNoSeparator())
				{
					// When no endpoint has been set, a fixed default string is returned instead of
					// null.
					return endpoint ?? ResponseParser.DecodeStringAlternate(4, 333513046, 'L');
				}
				endpoint = parser.GetSourceValue();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			// This name takes no value and is not a query; matching it always runs the session
			// step, whether or not a separator is present.
			if (parser.ContainsValue(ResponseParser.DecodeStringAlternate(4, 333560599, '«')))
			{
				ExecuteSession();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			// The cache count is read-only; an assignment is accepted and answered as done but
			// changes nothing.
			if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 2, 'Ç', 278946040)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(cache.GetCount(), 'ǡ', 418);
				}
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			// Cache items are read by index and cannot be written; an assignment only returns the
			// reply string.
			if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(7, 851908826, 'õ')))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(cache.GetItem(parser.GetIndex()), 'Ƭ', 495);
				}
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			// Item entries are read by index only; assignments are ignored apart from the reply.
			if (parser.ContainsValue(StringResolver.DecodeString(1L, null, 994087983, 6)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(settings.Items.GetItem(parser.GetIndex()), 'ƛ', 472);
				}
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(8, 1116066017, 0)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(settings.Enabled, 'Ϥ', 935);
				}
				settings.Enabled = parser.ValidateTokens();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(StringResolver.DecodeString(5L, null, 994088019, 4)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(pageSize, '\u0083', 192);
				}
				pageSize = parser.GetCharCount();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(ChainedCodec), 0, 1094147427)))
			{
				if (parser.HasNoSeparator())
				{
					return customValue;
				}
				customValue = parser.GetSourceText();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(0, 851908840, 'q')))
			{
				if (parser.HasNoSeparator())
				{
					return base.BaseValue;
				}
				base.BaseValue = parser.GetSourceText();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 6, 'x', 278946109)))
			{
				if (parser.HasNoSeparator())
				{
					return authCode;
				}
				authCode = parser.GetSourceText();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(10, 1116066079, 0)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(maxRedirects, '˶', 693);
				}
				maxRedirects = parser.GetCharCount();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(StringResolver.DecodeString(0L, null, 994088062, 5)))
			{
				if (parser.HasNoSeparator())
				{
					return extraValue;
				}
				extraValue = parser.GetSourceText();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock268), 0, 1094147333)))
			{
				if (parser.HasNoSeparator())
				{
					return contextValue;
				}
				contextValue = parser.GetSourceText();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(7, 851908751, 'd')))
			{
				if (parser.HasNoSeparator())
				{
					return settings.Value1;
				}
				settings.Value1 = parser.GetSourceText();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 8, 'D', 278946154)))
			{
				if (parser.HasNoSeparator())
				{
					return settings.Value2;
				}
				settings.Value2 = parser.GetSourceText();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(12, 1116066050, 8)))
			{
				if (parser.HasNoSeparator())
				{
					return cacheKey;
				}
				cacheKey = parser.GetSourceText();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(StringResolver.DecodeString(12L, null, 994088041, 3)))
			{
				if (parser.HasNoSeparator())
				{
					return settings.Value3;
				}
				settings.Value3 = parser.GetSourceText();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxBusyHandler), 3, 1094147373)))
			{
				if (parser.HasNoSeparator())
				{
					return GetSettingsValue();
				}
				// Writing goes through SetPrimaryValue and reading through GetSettingsValue, so
				// the value read back may differ from the text written.
				SetPrimaryValue(parser.GetSourceText());
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991505866, '·', 4)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(tokenLifetime, 'ɍ', 526);
				}
				tokenLifetime = parser.GetCharCount();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079324937, 30, 5, 15L)))
			{
				if (parser.HasNoSeparator())
				{
					return GetAuthorizedUser();
				}
				// The written text is handed to StoreSession, while reading returns the authorized
				// user, so this name does not echo back what was assigned.
				StoreSession(parser.GetSourceText());
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(BTreeCore.CursorPosition), 5, 1094147795)))
			{
				if (parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(columnValues.GetCount(), 'ɵ', 566);
				}
				// One count sizes both column lists, so columnValues and columnNames always have
				// the same length after this branch; index checks in the two branches below rely
				// on that.
				int count = parser.GetCharCount();
				columnValues.SetCount(count);
				columnNames.SetCount(count);
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(2, 851908761, 'Î')))
			{
				index = parser.GetIndex();
				// Only the upper bound is checked here, so an index at or past the list length
				// gives the out-of-range reply instead of reading or writing the list.
				if (index < columnNames.GetCount())
				{
					if (parser.HasNoSeparator())
					{
						return columnNames.GetItem(index);
					}
					columnNames.SetItem(index, parser.GetSourceText());
					return ResponseParser.DecodeStringAlternate(7, 333513045, '8');
				}
				return ResponseParser.DecodeStringAlternate(6, 333513044, 'P');
			}
			if (parser.ContainsValue(ResponseParser.DecodeStringAlternate(0, 333560625, 'Ò')))
			{
				index = parser.GetIndex();
				// Same bound check as for column names; because both lists share one count, a
				// valid name index is also a valid value index.
				if (index < columnValues.GetCount())
				{
					if (parser.HasNoSeparator())
					{
						return columnValues.GetItem(index);
					}
					columnValues.SetItem(index, parser.GetSourceText());
					return ResponseParser.DecodeStringAlternate(2, 333513040, ';');
				}
				return ResponseParser.DecodeStringAlternate(7, 333513045, 'Ý');
			}
			// Each assignment adds an entry instead of replacing one; reading returns
			// ReadEntryValue, not the last text written.
			if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(7, 851908783, '²')))
			{
				if (parser.HasNoSeparator())
				{
					return ReadEntryValue();
				}
				AddEntry(parser.GetSourceText());
				return ResponseParser.DecodeStringAlternate(4, 333513046, '¨');
			}
			if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079324987, 29, 2, 6L)))
			{
				if (parser.HasNoSeparator())
				{
					return settings.Value4;
				}
				settings.Value4 = parser.GetSourceText();
				return ResponseParser.DecodeStringAlternate(0, 333513042, '\u0081');
			}
			if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(4, 1, 675237551)))
			{
				if (parser.HasNoSeparator())
				{
					return settings.Value5;
				}
				settings.Value5 = parser.GetSourceText();
				return ResponseParser.DecodeStringAlternate(1, 333513043, '·');
			}
			if (parser.ContainsValue(DaemonDataSourceFactory.ResolveName('¶', 8, 1485155599, typeof(CoalesceFunction))))
			{
				// The error message is read-only; an assignment leaves it unchanged and gets a
				// different reply from the usual success string.
				if (parser.HasNoSeparator())
				{
					return errorMessage;
				}
				return ResponseParser.DecodeStringAlternate(3, 333513041, 'à');
			}
			if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079325055, 15, 6, 6L)))
			{
				if (parser.HasNoSeparator())
				{
					return DataChannelBase.FormatNumber(authMode);
				}
				authMode = parser.GetCharCount();
				// An authentication mode outside 0 to 3 is not rejected; it is replaced with 0, so
				// a bad value silently selects mode 0 instead of failing the assignment.
				if (authMode < 0 || authMode > 3)
				{
					authMode = 0;
				}
				return ResponseParser.DecodeStringAlternate(1, 333513043, '`');
			}
			if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079325028, 8, 1, 10L)))
			{
				if (parser.HasNoSeparator())
				{
					// The flag is reported as one of two fixed strings, not through the general
					// value formatter used for the other flags.
					return isReadOnly ? MelmeTro.core.MIMEPart.DecodeString(null, 0, ',', 278968238) : nsoftware.IPWorks.ECertMgr.DecodeString(7, 8, 675263334);
				}
				isReadOnly = parser.ValidateTokens();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			}
			return base.ReadValue(parser);
		}
	}
}
