/*
 * Wraps another data-access layer so that connection, transaction, metadata and query calls first
 * make sure a usable token is in the connection properties, then forward to _next. A token is
 * judged from three persisted properties: the token, its lifetime in seconds and a millisecond
 * timestamp. These are loaded from a process-wide in-memory table or from a file that may be
 * encrypted, and are fetched or refreshed through the retriever's operations when missing or near
 * expiry. File-backed refreshes are serialized by a static lock within the process and by a lock
 * file across processes. When a forwarded call fails with a CredentialsException and the retriever
 * still wants a token, EXPIRESIN is overwritten with CredentialsException.ERROR_BAD_TOKEN and the
 * call is repeated.
 */
using System;
using System.IO;

using MelmeTro.core.j2cs;

using EvdeFen.Sql;
using DataAccess;

namespace MelmeTro.core
{
	/// <summary>
	/// Implementing INextPageWatcher lets result sets from ExecuteQuery call back into OnNextPage,
	/// so paging re-checks the token.
	/// </summary>
	public class CredentialFileContext : MIRORELContextBase, INextPageWatcher
	{
		/// <summary>
		/// Attribute name of the token in the item the retriever's operation returns;
		/// ApplyCredentials also splits its value on ';' into connection properties.
		/// </summary>
		public const String CREDENTIALS = "credentialstoken";
		/// <summary>
		/// Connection property holding the live lifetime in seconds; GetExpiresIn prefers it over
		/// PERSIST_EXPIRESIN, and the retry paths overwrite it.
		/// </summary>
		public const String EXPIRESIN = "credentialsexpiresin";
		public const String CREDENTIALSLOCATION = "credentialslocation";

		/// <summary>
		/// The three persisted property names below are the keys of keyStore, and only they are
		/// written by GetSerializedSettings.
		/// </summary>
		public const String PERSIST_PREFIX = "_persist_";
		public const String PERSIST_CREDENTIALS = PERSIST_PREFIX + CREDENTIALS;
		public const String PERSIST_EXPIRESIN = PERSIST_PREFIX + "expiresin";
		/// <summary>
		/// Unix milliseconds at which the token was requested; with the lifetime it gives the
		/// token's age.
		/// </summary>
		public const String PERSIST_TIMESTAMP = PERSIST_PREFIX + "credentials_timestamp";

		/// <summary>
		/// Connection property with the lock-file lease in milliseconds; it defaults to 2000 and is
		/// raised to 2000 if lower.
		/// </summary>
		public const String LEASE_TIME = "CredentialFileLeaseTime";

		/// <summary>
		/// Result of GetCredentialState, which ApplyState maps to a full get, a refresh or no
		/// action.
		/// </summary>
		private enum CredentialState
		{
			Valid,
			Expired,
			ExpiringSoon,
			Incomplete,
			Missing
		}

		/// <summary>
		/// Used only as the object passed to Utilities.DoEvents for the 50 ms waits while polling
		/// the lock file.
		/// </summary>
		private static readonly Object SETTINGS_LOCK = new Object();

		public static JavaHashtable<string, string> SETTINGS = new JavaHashtable<string, string>();

		/// <summary>
		/// Static, so EnsureCredentials runs one at a time across every instance in the process.
		/// </summary>
		private static readonly Object REFRESH_LOCK = new Object();

		/// <summary>
		/// Set by LoadSettings, mapped to a physical path for files, and read by SaveSettings and
		/// EnsureCredentials, so LoadSettings has to run first.
		/// </summary>
		private String credentialslocation;

		private ICredentialRetriever _retriever;

		/// <summary>
		/// Maps each persisted property name to the attribute name read from the retriever's result
		/// item.
		/// </summary>
		protected internal JavaHashtable<string, string> keyStore;

		/// <summary>
		/// The location stays null until the first LoadSettings; the timestamp maps to itself, so
		/// it is taken from an item only when the item has an attribute of that exact name.
		/// </summary>
		public CredentialFileContext(IDataConnection connection, IDataAccess next, ICredentialRetriever retriever)
			: base(connection, next)
		{
			credentialslocation = null;
			_retriever = retriever;
			this.keyStore = new JavaHashtable<string, string>();
			this.keyStore.Put(CredentialFileContext.PERSIST_CREDENTIALS, CREDENTIALS);
			this.keyStore.Put(CredentialFileContext.PERSIST_EXPIRESIN, EXPIRESIN);
			this.keyStore.Put(CredentialFileContext.PERSIST_TIMESTAMP, PERSIST_TIMESTAMP);
		}

		/// <summary>
		/// Pattern shared by most forwarding methods: check the token, forward, and on a
		/// CredentialsException that the retriever still wants a token for, overwrite EXPIRESIN and
		/// call the method again so its EnsureCredentials re-judges the token. Without a next layer
		/// this reports true.
		/// </summary>
		public override bool GetAutoCommit()
		{
			bool retVal = false;
			EnsureCredentials(CALL_TYPE.CALL_TABLE_META);
			try
			{
				if (_next != null)
				{
					retVal = _next.GetAutoCommit();
				}
				else
				{
					retVal = true;
				}
			}
			catch (MIRORELException e)
			{
				if (Utilities.ContainsException(e, typeof(CredentialsException)) && _retriever.ShouldGetToken(_dataConnection))
				{
					// GetExpiresIn reads EXPIRESIN before PERSIST_EXPIRESIN, so this value rather
					// than the stored lifetime drives the next GetCredentialState.
					_dataConnection.AddConnectionPropertyInternal(EXPIRESIN, CredentialsException.ERROR_BAD_TOKEN);
					retVal = GetAutoCommit();
				}
				else
				{
					throw;
				}
			}
			return retVal;
		}

		public override void SetAutoCommit(bool commitOption)
		{
			EnsureCredentials(CALL_TYPE.CALL_TABLE_META);
			try
			{
				if (_next != null)
				{
					_next.SetAutoCommit(commitOption);
				}
			}
			catch (MIRORELException e)
			{
				if (Utilities.ContainsException(e, typeof(CredentialsException)) && _retriever.ShouldGetToken(_dataConnection))
				{
					_dataConnection.AddConnectionPropertyInternal(EXPIRESIN, CredentialsException.ERROR_BAD_TOKEN);
					SetAutoCommit(commitOption);
				}
				else
				{
					throw;
				}
			}
		}

		public override void BeginTransaction()
		{
			EnsureCredentials(CALL_TYPE.CALL_TABLE_META);
			try
			{
				if (_next != null)
				{
					_next.BeginTransaction();
				}
			}
			catch (MIRORELException e)
			{
				if (Utilities.ContainsException(e, typeof(CredentialsException)) && _retriever.ShouldGetToken(_dataConnection))
				{
					_dataConnection.AddConnectionPropertyInternal(EXPIRESIN, CredentialsException.ERROR_BAD_TOKEN);
					BeginTransaction();
				}
				else
				{
					throw;
				}
			}
		}

		public override void CommitTransaction()
		{
			EnsureCredentials(CALL_TYPE.CALL_TABLE_META);
			try
			{
				if (_next != null)
				{
					_next.CommitTransaction();
				}
			}
			catch (MIRORELException e)
			{
				if (Utilities.ContainsException(e, typeof(CredentialsException)) && _retriever.ShouldGetToken(_dataConnection))
				{
					_dataConnection.AddConnectionPropertyInternal(EXPIRESIN, CredentialsException.ERROR_BAD_TOKEN);
					CommitTransaction();
				}
				else
				{
					throw;
				}
			}
		}

		public override void RollbackTransaction()
		{
			EnsureCredentials(CALL_TYPE.CALL_TABLE_META);
			try
			{
				if (_next != null)
				{
					_next.RollbackTransaction();
				}
			}
			catch (MIRORELException e)
			{
				if (Utilities.ContainsException(e, typeof(CredentialsException)) && _retriever.ShouldGetToken(_dataConnection))
				{
					_dataConnection.AddConnectionPropertyInternal(EXPIRESIN, CredentialsException.ERROR_BAD_TOKEN);
					RollbackTransaction();
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Returns -1 when there is no next layer.
		/// </summary>
		public override int GetIsolationLevel()
		{
			int retVal = -1;
			EnsureCredentials(CALL_TYPE.CALL_TABLE_META);
			try
			{
				if (_next != null)
				{
					retVal = _next.GetIsolationLevel();
				}
			}
			catch (MIRORELException e)
			{
				if (Utilities.ContainsException(e, typeof(CredentialsException)) && _retriever.ShouldGetToken(_dataConnection))
				{
					_dataConnection.AddConnectionPropertyInternal(EXPIRESIN, CredentialsException.ERROR_BAD_TOKEN);
					retVal = GetIsolationLevel();
				}
				else
				{
					throw;
				}
			}
			return retVal;
		}

		public override void SetIsolationLevel(int level)
		{
			EnsureCredentials(CALL_TYPE.CALL_TABLE_META);
			try
			{
				if (_next != null)
				{
					_next.SetIsolationLevel(level);
				}
			}
			catch (MIRORELException e)
			{
				if (Utilities.ContainsException(e, typeof(CredentialsException)) && _retriever.ShouldGetToken(_dataConnection))
				{
					_dataConnection.AddConnectionPropertyInternal(EXPIRESIN, CredentialsException.ERROR_BAD_TOKEN);
					SetIsolationLevel(level);
				}
				else
				{
					throw;
				}
			}
		}

		public override void Reset()
		{
			// no opt
		}

		/// <summary>
		/// Unlike the other metadata calls, GetCatalogs and GetSchemas have no retry, so a
		/// CredentialsException from the next layer propagates unchanged; without a next layer an
		/// empty array is returned.
		/// </summary>
		public override CatalogInfo[] GetCatalogs()
		{
			Object retVal = null;

			EnsureCredentials(CALL_TYPE.CALL_TABLE_META);

			if (_next != null)
			{
				retVal = _next.GetCatalogs();
			}
			else
			{
				retVal = new CatalogInfo[0];
			}

			return retVal as CatalogInfo[];
		}

		public override SchemaInfo[] GetSchemas(String catalog)
		{
			Object retVal = null;

			EnsureCredentials(CALL_TYPE.CALL_TABLE_META);

			if (_next != null)
			{
				retVal = _next.GetSchemas(catalog);
			}
			else
			{
				retVal = new SchemaInfo[0];
			}
			return (SchemaInfo[])retVal;
		}

		/// <summary>
		/// Without a next layer each metadata lookup returns an empty array rather than null.
		/// </summary>
		public override TableInfo[] GetTables(String catalog, String schema, String table)
		{
			Array retVal = null;
			EnsureCredentials(CALL_TYPE.CALL_TABLE_META);
			try
			{
				if (_next != null)
				{
					retVal = _next.GetTables(catalog, schema, table);
				}
				else
				{
					retVal = new TableInfo[0];
				}
			}
			catch (MIRORELException e)
			{
				if (Utilities.ContainsException(e, typeof(CredentialsException)) && _retriever.ShouldGetToken(_dataConnection))
				{
					_dataConnection.AddConnectionPropertyInternal(EXPIRESIN, CredentialsException.ERROR_BAD_TOKEN);
					retVal = GetTables(catalog, schema, table);
				}
				else
				{
					throw;
				}
			}
			return (TableInfo[])retVal;
		}

		public override TableInfo[] GetViews(String catalog, String schema, String view)
		{
			Array retVal = null;
			EnsureCredentials(CALL_TYPE.CALL_TABLE_META);
			try
			{
				if (_next != null)
				{
					retVal = _next.GetViews(catalog, schema, view);
				}
				else
				{
					retVal = new TableInfo[0];
				}
			}
			catch (MIRORELException e)
			{
				if (Utilities.ContainsException(e, typeof(CredentialsException)) && _retriever.ShouldGetToken(_dataConnection))
				{
					_dataConnection.AddConnectionPropertyInternal(EXPIRESIN, CredentialsException.ERROR_BAD_TOKEN);
					retVal = GetViews(catalog, schema, view);
				}
				else
				{
					throw;
				}
			}
			return (TableInfo[])retVal;
		}

		public override ColumnInfo[] GetColumns(String catalog, String schema, String table)
		{
			Object retVal = null;
			EnsureCredentials(CALL_TYPE.CALL_TABLE_META);
			try
			{
				if (_next != null)
				{
					retVal = _next.GetColumns(catalog, schema, table);
				}
				else
				{
					retVal = new ColumnInfo[0];
				}
			}
			catch (MIRORELException e)
			{
				if (Utilities.ContainsException(e, typeof(CredentialsException)) && _retriever.ShouldGetToken(_dataConnection))
				{
					_dataConnection.AddConnectionPropertyInternal(EXPIRESIN, CredentialsException.ERROR_BAD_TOKEN);
					retVal = GetColumns(catalog, schema, table);
				}
				else
				{
					throw;
				}
			}
			return (ColumnInfo[])retVal;
		}

		public override IndexInfo[] GetIndexes(String catalog, String schema, String table)
		{
			Object retVal = null;
			EnsureCredentials(CALL_TYPE.CALL_TABLE_META);
			try
			{
				if (_next != null)
				{
					retVal = _next.GetIndexes(catalog, schema, table);
				}
				else
				{
					retVal = new IndexInfo[0];
				}
			}
			catch (MIRORELException e)
			{
				if (Utilities.ContainsException(e, typeof(CredentialsException)) && _retriever.ShouldGetToken(_dataConnection))
				{
					_dataConnection.AddConnectionPropertyInternal(EXPIRESIN, CredentialsException.ERROR_BAD_TOKEN);
					retVal = GetIndexes(catalog, schema, table);
				}
				else
				{
					throw;
				}
			}
			return retVal as IndexInfo[];
		}

		public override SpInfo[] GetProcedures(String catalog, String schema, String procedure)
		{
			Array retVal = null;
			EnsureCredentials(CALL_TYPE.CALL_TABLE_META);
			try
			{
				if (_next != null)
				{
					retVal = _next.GetProcedures(catalog, schema, procedure);
				}
				else
				{
					retVal = new SpInfo[0];
				}
			}
			catch (MIRORELException e)
			{
				if (Utilities.ContainsException(e, typeof(CredentialsException)) && _retriever.ShouldGetToken(_dataConnection))
				{
					_dataConnection.AddConnectionPropertyInternal(EXPIRESIN, CredentialsException.ERROR_BAD_TOKEN);
					retVal = GetProcedures(catalog, schema, procedure);
				}
				else
				{
					throw;
				}
			}
			return retVal as SpInfo[];
		}

		public override SpParameterInfo[] GetProcedureParameters(String catalog, String schema, String procedure)
		{
			Array retVal = null;
			EnsureCredentials(CALL_TYPE.CALL_TABLE_META);
			try
			{
				if (_next != null)
				{
					retVal = _next.GetProcedureParameters(catalog, schema, procedure);
				}
				else
				{
					retVal = new SpParameterInfo[0];
				}
			}
			catch (MIRORELException e)
			{
				if (Utilities.ContainsException(e, typeof(CredentialsException)) && _retriever.ShouldGetToken(_dataConnection))
				{
					_dataConnection.AddConnectionPropertyInternal(EXPIRESIN, CredentialsException.ERROR_BAD_TOKEN);
					retVal = GetProcedureParameters(catalog, schema, procedure);
				}
				else
				{
					throw;
				}
			}
			return (SpParameterInfo[])retVal;
		}

		/// <summary>
		/// Queries are checked as table-data calls; without a next layer the result is null.
		/// </summary>
		public override IResultSet ExecuteQuery(SQLQuery sqlQuery, QueryParameterCollection commandParameters, int behavior)
		{
			Object retVal = null;

			EnsureCredentials(CALL_TYPE.CALL_TABLE_DATA);
			try
			{
				if (_next != null)
				{
					// Registering this object as a page watcher is what makes fetching later pages
					// run OnNextPage.
					retVal = _next.ExecuteQuery(sqlQuery, commandParameters, behavior);
					((IResultSet)retVal).AddNextPageWatcher(this);
				}
				else
				{
					retVal = null;
				}
			}
			catch (MIRORELException e)
			{
				if (Utilities.ContainsException(e, typeof(CredentialsException)) && _retriever.ShouldGetToken(_dataConnection))
				{
					_dataConnection.AddConnectionPropertyInternal(EXPIRESIN, CredentialsException.ERROR_BAD_TOKEN);
					retVal = ExecuteQuery(sqlQuery, commandParameters, behavior);
				}
				else
				{
					throw;
				}
			}
			return retVal as IResultSet;
		}

		public override void TestConnection()
		{
			EnsureCredentials(CALL_TYPE.CALL_TABLE_DATA);
			try
			{
				if (_next != null)
				{
					_next.TestConnection();
				}
			}
			catch (MIRORELException e)
			{
				if (Utilities.ContainsException(e, typeof(CredentialsException)) && _retriever.ShouldGetToken(_dataConnection))
				{
					_dataConnection.AddConnectionPropertyInternal(EXPIRESIN, CredentialsException.ERROR_BAD_TOKEN);
					TestConnection();
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Uses EnsureConnection, which checks the token without a call type, before connecting the
		/// next layer with the usual retry.
		/// </summary>
		public override void Connect()
		{
			EnsureConnection();
			try
			{
				if (_next != null)
				{
					_next.Connect();
				}
			}
			catch (MIRORELException e)
			{
				if (Utilities.ContainsException(e, typeof(CredentialsException)) && _retriever.ShouldGetToken(_dataConnection))
				{
					_dataConnection.AddConnectionPropertyInternal(EXPIRESIN, CredentialsException.ERROR_BAD_TOKEN);
					Connect();
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Disconnecting needs no token check and has no retry.
		/// </summary>
		public override void Disconnect()
		{
			if (_next != null)
			{
				_next.Disconnect();
			}
		}

		/// <summary>
		/// Same as EnsureCredentials(ctype) without the call-type filter.
		/// </summary>
		public void EnsureConnection()
		{
			if (ShouldGetCredentials())
			{
				EnsureCredentials();
			}
		}

		/// <summary>
		/// Runs when a result set from ExecuteQuery moves to its next page, so a long read gets its
		/// token re-checked while paging.
		/// </summary>
		public override void OnNextPage(Object sender)
		{
			base.OnNextPage(sender);
			if (_retriever.ShouldGetToken(_dataConnection))
			{
				EnsureCredentials();
			}
		}

		public void OnPageEnd(PageInfo info)
		{
			// no opt
		}

		/// <summary>
		/// Stored-procedure info calls skip the check; other call types reach the full check only
		/// when the retriever says a token is needed.
		/// </summary>
		public void EnsureCredentials(CALL_TYPE ctype)
		{
			if (ctype == CALL_TYPE.CALL_TABLE_SPINFO)
			{
				return;
			}

			if (ShouldGetCredentials())
			{
				EnsureCredentials();
			}
		}

		private bool ShouldGetCredentials()
		{
			return _retriever.ShouldGetToken(_dataConnection);
		}

		private void LoadSettings()
		{
			credentialslocation = GetCredentialsLocation();

			if (IsMemoryLocation(credentialslocation))
			{
				String settings = SETTINGS.Get(credentialslocation);
				if (!Utilities.IsNullOrEmpty(settings))
				{
					JavaHashtable<string, string> currHt = ParseCredentialsSettings(settings);
					JavaEnumeration keys = (JavaEnumeration)currHt.Keys();
					while (keys.HasMoreElements())
					{
						String key = (String)keys.NextElement();
						_dataConnection.AddConnectionPropertyInternal(key, currHt.Get(key));
					}
				}
				return;
			}

			// From here credentialslocation holds the mapped path, which SaveSettings and the
			// lock-file name reuse.
			credentialslocation = Utilities.MapPath(credentialslocation);

			if (!Utilities.IsNullOrEmpty(credentialslocation) && File.Exists(credentialslocation))
			{
				TextReader reader = null;
				OAuthTokenEncryptor encryptor = null;
				try
				{
					reader = new StreamReader(credentialslocation);
					String valueLine = reader.ReadLine();
					if (!Utilities.IsNullOrEmpty(valueLine))
					{
						// An encrypted file starts with the prefix, then the scheme up to ':', so
						// prefix + X + ':' + ciphertext yields scheme X.
						if (valueLine.StartsWith(CredentialsException.ENCRYPTION_PREFIX))
						{
							String scheme = valueLine.Substring(CredentialsException.ENCRYPTION_PREFIX.Length);
							int schemeEnd = scheme.IndexOf(":", StringComparison.Ordinal);
							if (schemeEnd != -1)
							{
								scheme = scheme.Substring(0, schemeEnd);
							}
							// Null when the connection has no decryption key property, and then
							// the first line is treated as plain text.
							encryptor = CreateEncryptor(scheme);
						}

						if (encryptor != null)
						{
							// The remaining lines are joined without separators, so ciphertext
							// wrapped over several lines is read as one string.
							ByteBuffer content = new ByteBuffer();
							while (valueLine != null)
							{
								content.Append(valueLine);
								valueLine = reader.ReadLine();
							}

							try
							{
								reader.Close();
								reader = null;
							}
							catch (Exception)
							{
								// Don't care.
							}

							// Strips the prefix again, then the algorithm name and ':' when the
							// name matches the encryptor's algorithm ignoring case, leaving what
							// Encrypt produced in SaveSettings.
							string data = content.ToString().Substring(CredentialsException.ENCRYPTION_PREFIX.Length);
							int pos = data.IndexOf(":", StringComparison.Ordinal);
							if (pos > -1 && String.Equals(data.Substring(0, pos), encryptor.GetAlgorithm(), StringComparison.OrdinalIgnoreCase))
							{
								data = data.Substring(pos + 1);
							}

							String cred = encryptor.Decrypt(data);
							// Decrypted text containing a character of code 128 or more but
							// lacking the persisted-token marker is rejected; the catch below
							// wraps this as a read error.
							if (!CheckPersistValid(cred))
							{
								throw CoreProviderExceptions.Exception(CoreExceptionCodes.CORE_CONFIG_ERROR, CoreErrorMessages.ERROR_INCORRECT_PERSIST);
							}
							// The plaintext replaces the file reader, so the loop below parses
							// decrypted lines the same way as a plain file.
							reader = new StringReader(cred);
							valueLine = reader.ReadLine();
						}
						else if (Utilities.StartsWith(valueLine, "DecryptionScheme", true))
						{
							// A plain first line starting with DecryptionScheme is reported as a
							// missing decryption key.
							throw CoreProviderExceptions.Exception(CoreExceptionCodes.CORE_CONFIG_ERROR, CoreErrorMessages.ERROR_DECRYPTION_KEY_NEEDED);
						}
					}

					while (valueLine != null)
					{
						// Lines are split as read, so both names and values keep their case.
						String setting = valueLine;
						// Each line is split at its first NAME_DELIMITER, so with delimiter D the
						// line nameDaDb sets name to aDb; lines without one are skipped.
						int eq = setting.IndexOf(CredentialsException.NAME_DELIMITER);
						if (eq != -1)
						{
							_dataConnection.AddConnectionPropertyInternal(setting.Substring(0, eq), setting.Substring(eq + 1));
						}
						valueLine = reader.ReadLine();
					}
				}
				catch (Exception t)
				{
					// Every failure here, including the config errors thrown above, surfaces as a
					// reading error that carries the original exception.
					throw CoreProviderExceptions.Exception(CoreExceptionCodes.CORE_CONFIG_ERROR, CoreErrorMessages.ERROR_ERROR_READING_CREDENTIALSLOCATION, t, Utilities.GetExceptionMessage(t));
				}
				finally
				{
					if (encryptor != null)
					{
						encryptor.Close();
					}
					if (reader != null)
					{
						try
						{
							reader.Close();
						}
						catch (Exception)
						{
							// Don't care.
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes the persisted properties back to where LoadSettings read them; it depends on
		/// credentialslocation from a prior LoadSettings and does nothing when it is empty.
		/// </summary>
		private void SaveSettings()
		{
			if (Utilities.IsNullOrEmpty(credentialslocation))
			{
				return;
			}

			if (IsMemoryLocation(credentialslocation))
			{
				SETTINGS.Put(credentialslocation, GetSerializedSettings());
				return;
			}

			JavaFile f = new JavaFile(credentialslocation);
			String parentDir = f.GetParent();

			JavaFile parent = new JavaFile(parentDir);
			if (!parent.Exists())
			{
				parent.Mkdirs();
			}

			// The old file is deleted before writing, so with no encryptor and nothing to write
			// the file ends up removed.
			if (f.Exists())
			{
				f.Delete();
			}

			// Writing always uses the default scheme, whatever scheme the file had before; without
			// a decryption key the settings are written as plain text.
			OAuthTokenEncryptor encryptor = CreateEncryptor(CredentialsException.DEFAULT_CREDENTIALS_ENCRYPTION_SCHEME);
			try
			{
				try
				{
					String setString = GetSerializedSettings();
					if (encryptor != null)
					{
						// One string in the form LoadSettings expects: prefix, algorithm, ':' and
						// ciphertext.
						setString = CredentialsException.ENCRYPTION_PREFIX + encryptor.GetAlgorithm() + ":" + encryptor.Encrypt(setString);
						Utilities.WriteToFile(setString, credentialslocation);
					}
					else if (setString.Length > 0)
					{
						Utilities.WriteToFile(setString, credentialslocation);
					}
				}
				catch (Exception t)
				{
					throw CoreProviderExceptions.Exception(CoreExceptionCodes.CORE_CONFIG_ERROR, CoreErrorMessages.ERROR_ERROR_WRITING_CREDENTIALSLOCATION, t, Utilities.GetExceptionMessage(t));
				}
			}
			finally
			{
				if (encryptor != null)
				{
					encryptor.Close();
				}
			}
		}

		/// <summary>
		/// Reads GetSerializedSettings output, whose entries each end in KEY_DELIMITER; with
		/// delimiter D, a=1Db=x=yD gives a=1 and b=x=y, since each entry is split at its first '='.
		/// </summary>
		public static JavaHashtable<string, string> ParseCredentialsSettings(string str)
		{
			string CRKEY = CredentialsException.KEY_DELIMITER;
			JavaHashtable<string, string> retVal = new JavaHashtable<string, string>();
			int pos = 0;
			int index = 0;
			// Only entries followed by a key delimiter are read, so text after the last delimiter
			// is ignored. Entries without '=' are skipped, and keys and values keep their case.
			while ((index = str.IndexOf(CRKEY, pos, StringComparison.Ordinal)) != -1)
			{
				string data = str.Substring(pos, index - pos);
				int eq = data.IndexOf("=", StringComparison.Ordinal);
				if (eq != -1)
				{
					string key = data.Substring(0, eq);
					string value = data.Substring(eq + 1);
					retVal.Put(key, value);
				}
				pos = index + CRKEY.Length;
			}
			return retVal;
		}

		/// <summary>
		/// Null, empty or pure-ASCII text is accepted; text with any character of code 128 or more
		/// passes only if it contains PERSIST_PREFIX followed by PERSIST_CREDENTIALS, that is
		/// _persist__persist_credentialstoken.
		/// </summary>
		public static bool CheckPersistValid(String persist)
		{
			bool retVal = true;
			if (!Utilities.IsNullOrEmpty(persist))
			{
				bool nonAscii = false;
				int i = 0;
				while (i < (int)persist.Length)
				{
					if ((int)persist[i] >= 128)
					{
						nonAscii = true;
						break;
					}
					else
					{
						i++;
					}
				}
				if (nonAscii)
				{
					if (persist.IndexOf(PERSIST_PREFIX + CredentialFileContext.PERSIST_CREDENTIALS) <= -1)
					{
						retVal = false;
					}
					else
					{
						retVal = true;
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Empty values are left out, so an unset timestamp is simply absent when the settings are
		/// reloaded; entry order follows the table's key enumeration.
		/// </summary>
		private String GetSerializedSettings()
		{
			ByteBuffer b = new ByteBuffer();
			JavaEnumeration i = (JavaEnumeration)keyStore.Keys();
			while (i.HasMoreElements())
			{
				String key = (String)i.NextElement();
				String val = GetSetting(key);
				if (Utilities.IsNullOrEmpty(val))
				{
					continue;
				}
				b.Append(key).Append(CredentialsException.NAME_DELIMITER).Append(val).Append(CredentialsException.KEY_DELIMITER);
			}
			return b.ToString();
		}

		/// <summary>
		/// Loads persisted settings and, if the token is not Valid, gets or refreshes it; for file
		/// locations this happens under a lock file so processes sharing the file take turns.
		/// Afterwards the token string is always expanded into connection properties.
		/// </summary>
		public void EnsureCredentials()
		{
			lock (REFRESH_LOCK)
			{
				LoadSettings();
				CredentialState state = GetCredentialState();

				if (state != CredentialState.Valid)
				{
					if (IsMemoryLocation(credentialslocation) || Utilities.IsNullOrEmpty(credentialslocation))
					{
						ApplyState(state);
					}
					else
					{
						// GetLock yields an empty id while another holder has the lock; the id
						// obtained is what the finally block releases.
						String lockId = Utilities.GetLock(null, credentialslocation);

						try
						{
							long start = TimeHelper.GetUnixTimeMilliseconds();
							// Wait budget is the connection timeout in seconds, as milliseconds,
							// but at least the lease; for example timeout 0 with LEASE_TIME 500
							// gives a 2000 ms lease and a 2000 ms budget, while timeout 30 gives
							// 30000 ms.
							long millisToWait = _dataConnection.GetTimeout() * 1000;
							int ticketLeaseTime = Utilities.GetValueAsInt(GetSetting(LEASE_TIME), 2000);
							if (ticketLeaseTime < 2000)
							{
								ticketLeaseTime = 2000;
							}
							if (millisToWait < ticketLeaseTime)
							{
								millisToWait = ticketLeaseTime;
							}

							// A lock file not modified within the budget before this call is taken
							// as abandoned and removed before polling.
							if (Utilities.GetFileLastModified(credentialslocation + ".lock") < start - millisToWait)
							{
								Utilities.DeleteLock(credentialslocation + ".lock");
							}

							// Polls every 50 ms; past the budget, a lock file not modified since
							// polling began is removed, while a newer one restarts the budget.
							while (String.Equals(lockId, ""))
							{
								Utilities.DoEvents(SETTINGS_LOCK, 50, true);
								if (TimeHelper.GetUnixTimeMilliseconds() > start + millisToWait)
								{
									if (Utilities.GetFileLastModified(credentialslocation + ".lock") <= start)
									{
										Utilities.DeleteLock(credentialslocation + ".lock");
									}
									else
									{
										start = TimeHelper.GetUnixTimeMilliseconds();
									}
								}
								lockId = Utilities.GetLock(null, credentialslocation);
							}

							// Settings are read again after locking, because another holder may
							// have saved a fresh token during the wait.
							LoadSettings();
							state = GetCredentialState();

							// ticketLeaseTime is at least 2000 here, so these two states always
							// wait one full lease; the state computed before the wait is the one
							// applied.
							if ((state == CredentialState.ExpiringSoon || state == CredentialState.Incomplete) && ticketLeaseTime > 0)
							{
								long leaseStart = TimeHelper.GetUnixTimeMilliseconds();
								while (TimeHelper.GetUnixTimeMilliseconds() - leaseStart < ticketLeaseTime)
								{
									Utilities.DoEvents(SETTINGS_LOCK, 50, true);
								}
							}

							if (state != CredentialState.Valid)
							{
								ApplyState(state);
							}
						}
						finally
						{
							// Releases the lock even when getting the token throws.
							Utilities.DeleteLock(lockId);
						}
					}
				}

				// The token is a ';'-separated list of name=value pairs, so a=1;b=2 sets a to 1
				// and b to 2; each entry needs an '=', since an IndexOf of -1 makes Substring
				// throw.
				String cred = GetSetting(PERSIST_CREDENTIALS);
				if (cred.Length > 0)
				{
					String[] settings = Utilities.SplitString(cred, true, ';');
					String key;
					String value;
					for (int i = 0; i < settings.Length; i++)
					{
						key = settings[i].Substring(0, settings[i].IndexOf('='));
						value = settings[i].Substring(settings[i].IndexOf('=') + 1);
						_dataConnection.AddConnectionPropertyInternal(key, value);
					}
				}
			}
		}

		/// <summary>
		/// Missing always triggers a full get; Expired or ExpiringSoon trigger a refresh when the
		/// retriever has a refresh operation and a full get otherwise. Incomplete returns without
		/// saving and changes nothing; the other outcomes end by saving to the location.
		/// </summary>
		private void ApplyState(CredentialState state)
		{
			if (state == CredentialState.Missing)
			{
				DoInitialAttempt();
			}
			else if (state == CredentialState.Expired || state == CredentialState.ExpiringSoon)
			{
				if (_retriever.RefreshCredentialsOp() == null)
				{
					DoInitialAttempt();
				}
				else
				{
					RefreshOrRetrieveCredentials();
				}
			}
			else if (state == CredentialState.Incomplete)
			{
				return;
			}

			SaveSettings();
		}

		/// <summary>
		/// A failed refresh is logged at level 1 and followed by a full get, whose own failure
		/// propagates.
		/// </summary>
		private void RefreshOrRetrieveCredentials()
		{
			try
			{
				AttemptRefreshCredentials();
			}
			catch (Exception e)
			{
				_dataConnection.Log(e, 1);
				_dataConnection.Log("Refreshing the credentials failed. Requesting new credentials.", 1);
				DoInitialAttempt();
			}
		}

		/// <summary>
		/// Lifetime is in seconds and the timestamp in Unix milliseconds, with -1 meaning no
		/// expiry. Valid needs an age within 90% of the lifetime and at least 10 s left; a 3600 s
		/// token is Valid up to an age of 3,240,000 ms, ExpiringSoon below 3,602,000 ms and Expired
		/// from there on.
		/// </summary>
		private CredentialState GetCredentialState()
		{
			if (GetCredentials().Length <= 0)
			{
				return CredentialState.Missing;
			}

			String expiresIn = GetExpiresIn();
			String timestamp = GetSetting(PERSIST_TIMESTAMP);
			if (expiresIn.Length <= 0 || timestamp.Length <= 0)
			{
				return CredentialState.Incomplete;
			}

			// Non-numeric text here makes Convert.ToInt64 throw a FormatException.
			long expires = Convert.ToInt64(expiresIn);
			if (expires == -1L)
			{
				return CredentialState.Valid;
			}

			long stamp = Convert.ToInt64(timestamp);
			long age = TimeHelper.GetUnixTimeMilliseconds() - stamp;
			long expiresMillis = expires * 1000L;

			// With a 10 s lifetime only an age of 0 or less passes the 10 s margin, and shorter
			// lifetimes never pass at a non-negative age, so they go straight to ExpiringSoon.
			if (age <= expiresMillis * 0.9 && expiresMillis - age >= 10000L)
			{
				return CredentialState.Valid;
			}

			if (age < expiresMillis + 2000L)
			{
				return CredentialState.ExpiringSoon;
			}

			return CredentialState.Expired;
		}

		private bool IsMemoryLocation(String location)
		{
			return !Utilities.IsNullOrEmpty(location) && location.ToLower().StartsWith("memory://");
		}

		private String GetCredentialsLocation()
		{
			return GetSetting(CREDENTIALSLOCATION);
		}

		private string GetCredentials()
		{
			String retVal = GetSetting(PERSIST_CREDENTIALS);
			return retVal;
		}

		/// <summary>
		/// Prefers the live EXPIRESIN, so a retry's overwrite wins; otherwise it copies the
		/// persisted lifetime into EXPIRESIN, which then shadows PERSIST_EXPIRESIN on later calls.
		/// </summary>
		private string GetExpiresIn()
		{
			String retVal = GetSetting(EXPIRESIN);
			if (retVal.Length > 0)
			{
				return retVal;
			}

			retVal = GetSetting(PERSIST_EXPIRESIN);
			_dataConnection.AddConnectionPropertyInternal(EXPIRESIN, retVal);
			return retVal;
		}

		/// <summary>
		/// Absent or non-string properties read as empty, which the state checks treat as unset.
		/// </summary>
		private string GetSetting(String name)
		{
			String retVal = _dataConnection.GetConnectionProperty(name) as String;
			if (retVal == null)
			{
				retVal = "";
			}
			return retVal;
		}

		private void DoInitialAttempt()
		{
			InitPersisted(_retriever.GetCredentialsOp());
		}

		private void AttemptRefreshCredentials()
		{
			InitPersisted(_retriever.RefreshCredentialsOp());
		}

		/// <summary>
		/// The timestamp is set before the operation runs, so age counts from the request; only the
		/// first returned item is applied, and an empty result leaves just the new timestamp.
		/// </summary>
		private void InitPersisted(MIRORELOperation op)
		{
			_dataConnection.SetConnectionProperty(PERSIST_TIMESTAMP, Convert.ToString(TimeHelper.GetUnixTimeMilliseconds()));

			//we don't have it, or we need to obtain it again
			JavaArrayList<MIRORELItem> data = (JavaArrayList<MIRORELItem>)DoMIRORELCall(null, null, 0, op, new JavaHashtable(), 0, CALL_TYPE.CALL_TABLE_DATA);
			if (data.Size() > 0)
			{
				ApplyCredentials(data.Get(0));
			}
		}

		/// <summary>
		/// For each persisted name, copies the item's attribute into that name, then either expands
		/// the token's ';' pairs into properties or copies the value under the attribute name, so
		/// credentialsexpiresin also sets EXPIRESIN. Empty or non-string attributes are skipped and
		/// keep their earlier values.
		/// </summary>
		private void ApplyCredentials(MIRORELItem item)
		{
			JavaEnumeration it = (JavaEnumeration)keyStore.Keys();
			String name;
			String settingName;
			object val;
			while (it.HasMoreElements())
			{
				name = (String)it.NextElement();
				settingName = (String)keyStore.Get(name);
				val = item.GetAttr(settingName);
				if (!Utilities.IsNullOrEmpty(val as String))
				{
					_dataConnection.AddConnectionPropertyInternal(name, val as String);
					if (CredentialFileContext.CREDENTIALS.Equals(settingName))
					{
						// Split returned string on semicolons
						String[] settings = Utilities.SplitString(val as String, true, ';');
						String key;
						String value;
						for (int i = 0; i < settings.Length; i++)
						{
							key = settings[i].Substring(0, settings[i].IndexOf('='));
							value = settings[i].Substring(settings[i].IndexOf('=') + 1);
							_dataConnection.AddConnectionPropertyInternal(key, value);
						}
					}
					else
					{
						_dataConnection.AddConnectionPropertyInternal(settingName, val as String);
					}
				}
			}
		}

		/// <summary>
		/// Returns null when no decryption key property is set, which makes SaveSettings write
		/// plain text and LoadSettings skip decryption.
		/// </summary>
		private OAuthTokenEncryptor CreateEncryptor(String algo)
		{
			String key = GetSetting(CredentialsException.PROP_NAME_DECRYPTION_KEY);
			if (Utilities.IsNullOrEmpty(key))
			{
				return null;
			}

			return OAuthTokenEncryptor.CreateHandler(algo, key);
		}
	}
}
