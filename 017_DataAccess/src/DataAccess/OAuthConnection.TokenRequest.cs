namespace DataAccess
{
	internal sealed partial class OAuthConnection : ChunkedStreamWriter
	{
		/// <summary>
		/// Builds the token request in one of three forms: state 5 uses a fixed value, cofIopq true
		/// sends the refresh token, otherwise the redirect URI and access token. Fields are
		/// appended in a fixed order and values go through AppendEncoded.
		/// </summary>
		private void BuildRequest(bool cofIopq)
		{
			// In state 5 the access token and owner checks are skipped because that request form
			// sends neither.
			if (this.connectionState != 5)
			{
				if (IsEmptyValue(this.accessToken))
				{
					throw new AppException(803, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxUnlock), 4, 1094147568));
				}
				// A refresh request may go out with an empty owner; the first request may not.
				if (!cofIopq && IsEmptyValue(this.settings.Owner))
				{
					throw new AppException(809, MelmeTro.Formatters.toitalic.DecodeString(991506062, '\\', 5));
				}
			}
			if (IsEmptyValue(this.outputPath))
			{
				throw new AppException(810, ResponseParser.DecodeStringAlternate(3, 333559934, 'ö'));
			}
			ByteBuffer6 request = new ByteBuffer6();
			if (this.connectionState == 5)
			{
				request.AppendText(nsoftware.IPWorks.ECertMgr.DecodeString(3, 0, 675237833));
				request.AppendEncoded(StringResolver.DecodeString(2L, null, 994087690, 4));
			}
			else if (cofIopq)
			{
				request.AppendText(nsoftware.IPWorks.ECertMgr.DecodeString(5, 5, 675237886));
				request.AppendEncoded(this.refreshToken);
			}
			else
			{
				request.AppendText(DaemonDataSourceFactory.ResolveName('6', 7, 1485154948, typeof(MelmeTro.core.JsonStreamIndexed)));
				request.AppendEncoded(this.redirectUri);
				request.AppendText(ResponseParser.DecodeStringAlternate(0, 333559855, '\u008B'));
				request.AppendEncoded(this.accessToken);
			}
			request.AppendText(ResponseParser.DecodeStringAlternate(7, 333559840, 'Ö'));
			request.AppendEncoded(this.settings.Owner);
			// The database field is sent when read-only is set, even if the name is empty.
			if (this.databaseName.Length > 0 || this.isReadOnly)
			{
				request.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(CipherEncryptor3), 2, 1094147493));
				request.AppendEncoded(this.databaseName);
			}
			if (!IsEmptyValue(this.clientId))
			{
				request.AppendText(ReturnValueCommand.DecodeTableEntry(1079324767, 31, 2, 13L));
				request.AppendEncoded(this.clientId);
			}
			request.AppendText(QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079324743, 13, 8, 3L), cofIopq ? MelmeTro.Formatters.toitalic.DecodeString(991506097, 'W', 1) : MelmeTro.Formatters.toitalic.DecodeString(991506092, '\u0015', 1), 849, 839));
			// An entry is added only when pattern and hint are both set and no entry value exists
			// yet, so a repeated call does not add a second one.
			if (!IsEmptyValue(this.settings.Pattern) && !IsEmptyValue(this.settings.Hint) && IsEmptyValue(this.ReadEntryValue()))
			{
				this.AddEntry(ReturnValueCommand.DecodeTableEntry(1079324798, 18, 0, 1L));
			}
			// Assumes columnValues and columnNames have at least ReadSize() items each, index by
			// index.
			for (int index = 0; index < this.columnValues.ReadSize(); index++)
			{
				request.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(TemplateWriter.FieldBinding), 8, 1094166783));
				request.AppendText(this.columnValues.FormatValue(index));
				request.AppendText(ResponseParser.DecodeStringAlternate(0, 333513747, '\r'));
				request.AppendEncoded(this.columnNames.FormatValue(index));
			}
			this.SendRequest(this.outputPath, request.GetBytes(), true);
			// The entry lookup happens only after the first request. The repeat call passes true,
			// so this never recurses more than once.
			if (!cofIopq && !IsEmptyValue(this.settings.Alias) && !IsEmptyValue(this.settings.Pattern) && !IsEmptyValue(this.settings.Hint))
			{
				this.ProcessRecords();
			}
		}

		/// <summary>
		/// Runs a second exchange with alias headers, finds the entry whose pattern and hint match
		/// the settings, then resends as a refresh request.
		/// </summary>
		private void ProcessRecords()
		{
			AppException ex = null;
			string savedHeaders = this.GetExtraHeaders();
			string text = null;
			try
			{
				try
				{
					base.StopThreads();
					this.SetExtraHeaders(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 7, '\u0001', 278945848), StringDecoder.DecryptLabel(3, this.settings.Alias), 49, 39));
					this.SetFilter(MelmeTro.Formatters.toitalic.DecodeString(991506114, 'á', 2));
					this.Run(1);
				}
				catch (AppException caught)
				{
					ex = caught;
				}
			}
			finally
			{
				// The saved headers are restored even on failure, so the alias header does not
				// leak into later requests.
				this.SetExtraHeaders(savedHeaders);
			}
			string response = StringUtil.ToText(this.GetResponseData());
			// An error is thrown right away only when no reply came; otherwise it is thrown after
			// parsing, which first records errorMessage.
			if (ex != null && IsEmptyValue(response))
			{
				throw ex;
			}
			response = EvdeFen.Functions.UPPER.Apply<string>(response, 661, 725);
			if (!StringMatcher3.Matches<string, string>(response, nsoftware.IPWorks.ECertMgr.DecodeString(8, 3, 675264718), 'ΐ', 'ϰ'))
			{
				throw new AppException(811, QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('â', 6, 1485155047, typeof(MelmeTro.core.ThreadPoolJobExecutor)), response, 765, 747));
			}
			this.settings.Kind.Reset();
			this.settings.Kind.SetBuildDom(true);
			this.settings.Kind.SetValidate(true);
			this.settings.Kind.Input(response);
			string path = (string)MelmeTro.core.ConnectionOption.DecodeString(1, 1116065947, 0);
			if (this.settings.Kind.HasPath(path))
			{
				this.settings.Kind.SetPath(path);
				int count = this.settings.Kind.GetCount();
				// Indexes run from 1 to count inclusive; the first match wins.
				for (int index = 1; index <= count; index++)
				{
					object[] parts = new object[4];
					parts[0] = path;
					parts[1] = StringResolver.DecodeString(12L, null, 994157589, 5);
					parts[2] = index;
					parts[3] = StringResolver.DecodeString(13L, null, 994157580, 1);
					this.settings.Kind.SetPath((string)ArrayJoiner.JoinValues(parts, 'ȴ', 'ɞ'));
					string pattern = this.ReadSetting(DaemonDataSourceFactory.ResolveName('O', 6, 1485155050, typeof(MelmeTro.core.CommonErrorParser)));
					string hint = this.ReadSetting(ReturnValueCommand.DecodeTableEntry(1079324804, 27, 6, 3L));
					if (StringDecoder.EqualsIgnoreCase(pattern, this.settings.Pattern) && StringDecoder.EqualsIgnoreCase(hint, this.settings.Hint))
					{
						this.errorMessage = this.ReadSetting(nsoftware.IPWorks.ECertMgr.DecodeString(12, 3, 675237870));
						text = this.ReadSetting(MelmeTro.core.ConnectionOption.DecodeString(14, 1116065934, 3));
						break;
					}
				}
			}
			if (ex != null)
			{
				throw ex;
			}
			// Code 812 means no matching entry had a value.
			if (IsEmptyValue(text))
			{
				throw new AppException(812, StringResolver.DecodeString(12L, null, 994087774, 2));
			}
			this.AddEntry(text);
			this.BuildRequest(true);
		}

		/// <summary>
		/// Returns the default string when the path is missing, then resets the parser path.
		/// </summary>
		private string ReadSetting(string A_0)
		{
			string obj = ResponseParser.DecodeStringAlternate(5, 333513047, 'º');
			if (this.settings.Kind.HasPath(A_0))
			{
				this.settings.Kind.SetPath(A_0);
				obj = this.settings.Kind.GetValue();
				this.settings.Kind.SetPath(ResponseParser.DecodeStringFromTable(6, 851954063, 'H'));
			}
			return obj;
		}
	}
}
