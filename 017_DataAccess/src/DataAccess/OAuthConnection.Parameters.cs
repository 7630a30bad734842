using nsoftware.IPWorks;
using MelmeTro.core;
using System;

namespace DataAccess
{
	internal sealed partial class OAuthConnection : ChunkedStreamWriter
	{
		private static string ReadConfigValue(ColumnReader3 reader, string name)
		{
			try
			{
				if (reader.IsValidQuery(name))
				{
					reader.ValidateQuery(name);
					// A read that throws, or a name the reader rejects, falls through to the fixed
					// fallback below instead of propagating.
					return reader.ReadCurrentText() as string;
				}
			}
			catch (Exception)
			{
			}
			return ResponseParser.DecodeStringAlternate(5, 333513047, '\u009E') as string;
		}

		private string GetSettingsValue()
		{
			object obj;
			if (!AreEqualIgnoringCase(this.settings.Target, MelmeTro.core.ConnectionOption.DecodeString(8, 1116065874, 2)))
			{
				obj = this.settings.Target;
			}
			else
			{
				obj = StringResolver.DecodeString(5L, null, 994087925, 2);
			}
			return (string)obj;
		}

		private void SetPrimaryValue(string value)
		{
			bool flag = !AreEqualIgnoringCase(value, StringResolver.DecodeString(4L, null, 994087927, 0));
			if (flag)
			{
				this.settings.Target = value;
			}
			else
			{
				this.settings.Target = MelmeTro.core.ConnectionOption.DecodeString(10, 1116065879, 7);
			}
		}

		private void ApplyConnectionUrl()
		{
			bool flag = !IsEmptyValue(this.settings.Alias);
			if (flag)
			{
				return;
			}
			flag = !IsEmptyValue(this.settings.Owner);
			if (flag)
			{
				ValidateSettings();
				return;
			}
			this.settings.Suffix = BuildConnectionString();
			// When neither Alias nor Owner is set, the built address is stored in Suffix before
			// throwing, so callers can still read it after catching error 809.
			throw new AppException(809, MelmeTro.Formatters.toitalic.Ⴃ(991505969, '³', 5));
		}

		private void ApplyCredentials()
		{
			bool flag = !IsEmptyValue(this.settings.Alias);
			if (flag)
			{
				return;
			}
			flag = !IsEmptyValue(this.settings.Owner);
			if (!flag)
			{
				// The address is stored only when IsDistinct was already set; the flag is then
				// set, so it takes effect only from the second call.
				if (this.settings.IsDistinct)
				{
					this.settings.Suffix = BuildConnectionString();
				}
				this.settings.IsDistinct = true;
			}
			// Reached whenever Alias is empty, including after Owner is found set, so this method
			// returns normally only with a non-empty Alias.
			throw new AppException(809, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '+', 278945805));
		}

		private void AddEntry(string value)
		{
			// A non-negative index means the entry already exists and its value is replaced in
			// place; otherwise a new name and value are appended together, which keeps both lists
			// aligned by index.
			int num = this.columnValues.WriteLabel(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '_', 278945884));
			if (num > -1)
			{
				this.columnNames.WriteTagged(num, value);
			}
			else
			{
				this.columnValues.WriteName(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u0080', 278945875));
				this.columnNames.WriteName(value);
			}
		}

		private string ReadEntryValue()
		{
			int num = this.columnValues.WriteLabel(MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'ê', 278945880));
			object obj;
			if (num > -1)
			{
				obj = this.columnNames.FormatValue(num);
			}
			else
			{
				obj = ResponseParser.DecodeStringAlternate(4, 333513046, 'W');
			}
			return (string)obj;
		}

		public void AddParameter(string name, string value)
		{
			name = StringConverter2.ToLowerOrFullPath<string>(name, 'Ȋ', 'Ȑ');
			// A non-negative match updates the existing parameter, so adding the same name twice
			// keeps one entry holding the latest value.
			int num = CountMatches(name, true);
			bool flag = num >= 0;
			if (flag)
			{
				((ConnectionInfo3)this.connectionInfo.GetValueAt(num)).SetLabel(value);
			}
			else
			{
				this.connectionInfo.Add(new ConnectionInfo3(StringConverter2.ToLowerOrFullPath<string>(name, 'ʢ', 'ʸ'), value));
			}
		}

		public string BuildQueryString()
		{
			this.settings.IsOptional = false;
			// A non-empty redirect address is rejected before any grant flow runs.
			bool flag = !IsEmptyValue(this.redirectUri);
			if (flag)
			{
				throw new AppException(801, ResponseParser.DecodeStringFromTable(0, 851908866, 'L'));
			}
			switch (this.connectionState)
			{
			case 0:
				ApplyCredentials();
				break;
			case 1:
				ႨႭႼ();
				break;
			case 2:
				ApplyConnectionUrl();
				break;
			case 3:
				switch (this.authMode)
				{
				case 0:
					break;
				case 1:
					BuildCommand();
					break;
				case 2:
					ExecuteWithCleanup();
					break;
				case 3:
					WriteRowValues();
					break;
				default:
					ႨႭႠ();
					break;
				}
				break;
			case 4:
				this.BuildRequest(true);
				break;
			case 5:
				ႨႨႭ();
				break;
			}
			// Every flow must leave a non-empty Alias; the same error code as above is raised
			// otherwise.
			flag = IsEmptyValue(this.settings.Alias);
			if (flag)
			{
				throw new AppException(801, ResponseParser.DecodeStringFromTable(0, 851908866, 'L'));
			}
			flag = this.settings.Position != 0;
			if (flag)
			{
				throw new AppException(806, MelmeTro.Formatters.toitalic.Ⴃ(991506042, 'R', 5));
			}
			object obj = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'J', 278945855), StringDecoder.DecryptLabel(3, this.settings.Alias), 197, 211);
			return (string)obj;
		}

		public string BuildConnectionString()
		{
			bool flag = IsEmptyValue(this.settings.Label);
			if (flag)
			{
				throw new AppException(802, ResponseParser.DecodeStringFromTable(2, 851909000, '\u001A'));
			}
			flag = IsEmptyValue(this.accessToken);
			if (flag)
			{
				throw new AppException(803, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.WhereOrInfo), 1, 1094147573));
			}
			// State 2 skips the query builder and returns the realm value after credential
			// validation.
			if (this.connectionState == 2)
			{
				ValidateCredentials();
				object result = this.ResolveRealm(StringResolver.DecodeString(15L, null, 994087904, 4));
				return (string)result;
			}
			ByteBuffer6 buffer = new ByteBuffer6();
			buffer.AppendText(this.settings.Label);
			// Appends '?' when the label holds no query marker yet, otherwise '&', so the extra
			// pairs extend an address that already carries parameters.
			buffer.AppendChar(IndexEncoder.IndexOfSequence<string, string>(this.settings.Label, ReturnValueCommand.DecodeTableEntry(1079453051, 26, 0, 7L), 410, 389) < 0 ? '?' : '&');
			this.RegisterValue(ResponseParser.DecodeStringAlternate(2, 333560693, 'v'), this.accessToken);
			// States equal to 4, or a permitted redirect, pick the first response value; all
			// others pick the second.
			this.RegisterValue(DaemonDataSourceFactory.ResolveName('\u0012', 8, 1485155615, typeof(PhonebookEntry)), this.connectionState == 4 || this.IsRedirectAllowed(1) ? MelmeTro.core.ConnectionOption.DecodeString(6, 1116065993, 2) : DaemonDataSourceFactory.ResolveName('w', 4, 1485127308, typeof(nsoftware.IPWorks.DefaultEMIMEEvents)));
			this.RegisterValue(ReturnValueCommand.DecodeTableEntry(1079324866, 15, 6, 3L), this.databaseName);
			this.RegisterValue(MelmeTro.core.ConnectionOption.DecodeString(9, 1116065956, 7), this.settings.Prefix);
			for (int i = 0; i < this.connectionInfo.CountItems(); i++)
			{
				ConnectionInfo3 item = (ConnectionInfo3)this.connectionInfo.GetValueAt(i);
				if (item.IsEnabled8())
				{
					buffer.AppendEncoded(item.GetQuoteString());
					buffer.AppendChar('=');
					buffer.AppendEncoded(item.GetLabel());
					buffer.AppendChar('&');
				}
			}
			// Every enabled pair ends with '&', so cutting the last character removes the trailing
			// separator; with no pairs it removes the '?' or '&' added after the label.
			buffer.SetLength(buffer.GetLength() - 1);
			return (string)(object)buffer.GetText();
		}

		public void SaveState()
		{
			this.authorizer.Connect(this.filterText, this.settings.Width);
		}

		public void FlushStore()
		{
			this.authorizer.GetKeepAlive();
		}

		public override void InitializeState()
		{
			InitializeDefaults();
			this.ႭႨႨ(DataChannelBase.EmptyBytes);
			this.Run(4);
		}

		public override void Refresh()
		{
			bool flag = true;
			// IsOptional is set before the base refresh, whereas BuildQueryString clears it.
			this.settings.IsOptional = flag;
			base.Refresh();
		}
	}
}
