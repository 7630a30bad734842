namespace DataAccess
{
	/// <summary>
	/// Connection settings; once the lock flag is set, every setter that checks it throws
	/// ProtocolException 211 instead of changing the value.
	/// </summary>
	internal sealed class ConnectionConfig5 : AbstractMessage
	{
		private string server;

		private string database;

		private int port;

		private string user;

		private bool useSsl;

		private string password;

		private string apiKey;

		private bool enabled;

		private MelmeTro.core.JsonNode.EntryState state;

		public ConnectionConfig5()
		{
			state.Locked = false;
			server = ResponseParser.DecodeStringAlternate(4, 333513046, 'Ø');
			state.Text = ResponseParser.DecodeStringAlternate(8, 333513050, '\u001d');
			database = ResponseParser.DecodeStringAlternate(3, 333513041, '\u009b');
			port = 0;
			state.Level = 0;
			user = ResponseParser.DecodeStringAlternate(4, 333513046, '\u0093');
			useSsl = false;
			password = ResponseParser.DecodeStringAlternate(3, 333513041, 'î');
			apiKey = ResponseParser.DecodeStringAlternate(5, 333513047, 'ð');
			enabled = true;
		}

		public string GetServer()
		{
			return server;
		}

		public string GetNodeText()
		{
			return state.Text as string;
		}

		public string GetDatabase()
		{
			return database;
		}

		public int GetPort()
		{
			return port;
		}

		public int GetNodeLevel()
		{
			return state.Level;
		}

		public string GetUser()
		{
			return user;
		}

		public bool GetNodeFlag()
		{
			return state.Locked;
		}

		public bool GetUseSsl()
		{
			return useSsl;
		}

		public string GetPassword()
		{
			return password;
		}

		public string GetApiKey()
		{
			return apiKey;
		}

		public void SetServer(string value)
		{
			if (state.Locked)
			{
				throw new ProtocolException(211, DaemonDataSourceFactory.ResolveName('a', 0, 1485169474, typeof(AppException)));
			}
			server = value ?? ResponseParser.DecodeStringAlternate(3, 333513041, 'Ä');
		}

		public void SetNodeText(string value)
		{
			if (state.Locked)
			{
				throw new ProtocolException(211, ResponseParser.DecodeStringFromTable(7, 851921585, 'K'));
			}
			state.Text = value ?? ResponseParser.DecodeStringAlternate(4, 333513046, '³');
		}

		public void SetDatabase(string value)
		{
			if (state.Locked)
			{
				throw new ProtocolException(211, MelmeTro.Formatters.toitalic.DecodeString(991518663, '\u001d', 1));
			}
			database = value ?? ResponseParser.DecodeStringAlternate(3, 333513041, 'Q');
			// Changing the database rebuilds the stored token, overwriting any value set through
			// SetServer.
			UpdateCredentials();
		}

		public void SetPort(int value)
		{
			if (state.Locked)
			{
				throw new ProtocolException(211, MelmeTro.core.ConnectionOption.DecodeString(15, 1116050162, 0));
			}
			port = value;
		}

		public void UpdatePort(int value)
		{
			if (state.Locked)
			{
				throw new ProtocolException(211, nsoftware.IPWorks.ECertMgr.DecodeString(3, 2, 675231896));
			}
			state.Level = value;
			// A nonzero mode only picks a port when none was set: mode 1 gives 80, any other
			// nonzero mode gives 1080. An explicit port always wins, and mode 0 never picks one.
			if (port == 0 && value != 0)
			{
				port = ((value == 1) ? 80 : 1080);
			}
		}

		public void SetUser(string value)
		{
			if (state.Locked)
			{
				throw new ProtocolException(211, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSH.IESExecEvents), 8, 1094135076));
			}
			user = value ?? ResponseParser.DecodeStringAlternate(3, 333513041, '\u008d');
			UpdateCredentials();
		}

		public void SetUseSsl(bool value)
		{
			if (state.Locked)
			{
				throw new ProtocolException(211, ResponseParser.DecodeStringAlternate(0, 333549358, 'a'));
			}
			useSsl = value;
		}

		/// <summary>
		/// Password, API key and the enabled switch skip the lock check and can change after
		/// locking.
		/// </summary>
		public void SetPassword(string value)
		{
			password = value;
		}

		public void SetApiKey(string value)
		{
			apiKey = value;
		}

		private void UpdateCredentials()
		{
			// With both user and database empty there is nothing to encode, so the token falls
			// back to a fixed default.
			if (execmodel.ExistsExecutor.GetLength<string>(user, 'ϲ', 'φ') == 0 && execmodel.ExistsExecutor.GetLength<string>(database, 'ƚ', 'Ʈ') == 0)
			{
				server = ResponseParser.DecodeStringAlternate(2, 333513040, '-');
				return;
			}
			ArchiveReader2 writer = new ArchiveReader2(null, new object());
			writer.Mode = 1;
			// A line length of 65535 keeps the encoded token on a single line for any realistic
			// user and database.
			writer.SetBufferSize(65535);
			writer.StoreBytes(ByteConverter.EncodeUtf8Bytes(ConditionNormalizer2.ConcatOrReplace<string, string, string>(user, ResponseParser.DecodeStringFromTable(8, 851956702, '\u0012'), database, 'Ʌ', 559)));
			try
			{
				// A ProtocolException while advancing is ignored, so the token is read from
				// whatever the writer has buffered.
				writer.PumpWorker();
			}
			catch (AppException)
			{
			}
			server = ByteConverter.DecodeFullText(writer.GetStopRequested());
		}

		public bool IsEnabled()
		{
			return enabled;
		}

		public void SetEnabled(bool value)
		{
			enabled = value;
		}

		/// <summary>
		/// The lock is cleared the same way it is set, with no check of its own.
		/// </summary>
		public void SetNodeFlag(bool value)
		{
			state.Locked = value;
		}

		static ConnectionConfig5()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
