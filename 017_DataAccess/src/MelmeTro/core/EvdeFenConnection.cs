/*
 * Prepares a connection's supporting settings from its properties. It sets up logging through a
 * shared async logger and picks client and server cultures, each with a fallback. It also loads
 * connection-string text from a file and copies dynamic option items into the parameter table.
 * Several methods share `constraintState` (its `Logger` and `LogSink`), `connParams` and
 * `_properties`. `CopyItemAttributes` depends on `GetFilteredItems` to choose which items it
 * copies.
 */
using System;
using System.Collections;


using TDS.Core;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;
using nsoftware.IPWorks;

namespace MelmeTro.core
{
	internal abstract partial class EvdeFenConnection : ICoreConnection, EvdeFen.Sql.IDataConnection, LogEventHandler
	{
		private void InitializeLogger()
		{
			// Any exception below is caught and discarded. Because `Logger` is cleared first, a
			// failure partway leaves the connection with no logger.
			try
			{
				constraintState.Logger = null;
				String logLocation = GetLogFile();
				int verbosity = GetlogVerbosity();
				// When no log file is configured but a sink is attached, a default path is built
				// from a resolved prefix plus `GetLogFileName()`.
				if (Utilities.IsNullOrEmpty(logLocation) && constraintState.LogSink != null)
				{
					logLocation = DataAccess.DaemonDataSourceFactory.ResolveName('\u0010', 2, 1485143675, typeof(DataAccess.ValueTag)) + GetLogFileName();
				}
				if (logLocation != null && logLocation.Length > 0)
				{
					if (constraintState.LogSink != null)
					{
						AddConnectionPropertyInternal(DataAccess.ResponseParser.DecodeStringAlternate(4, 333518084, '='), logLocation);
						// The level is read with 3 as the fallback and then raised to at least 3.
						// A configured 1 becomes 3, and a 5 stays 5.
						int level = Utilities.GetValueAsInt(GetConnectionProperty(DataAccess.ResponseParser.DecodeStringFromTable(5, 851955541, 'à')), 3);
						if (level < 3)
							level = 3;
						AddConnectionPropertyInternal(ECertMgr.DecodeString(11, 2, 675265149), Utilities.ToString(level));
					}
					AsyncLogger asyncLogger = AsyncLogger.Instance(logLocation, verbosity, GetPropertyString(), ReadIntProperty());
					if (constraintState.LogSink != null)
						asyncLogger.SetLogSinkEvent(constraintState.LogSink);
					String cat = (String)this.GetConnectionProperty(DataAccess.StringResolver.DecodeString(3L, null, 994152777, 1));
					if (!Utilities.IsNullOrEmpty(cat))
					{
						asyncLogger.SetPrefix(cat);
					}
					// The core logger refers to the shared async logger only through this key,
					// paired with the same verbosity.
					String key = asyncLogger.GetKey();
					constraintState.Logger = new CoreLogger(key, verbosity);
				}
				// This runs even when no logger was created. It stores the final location unless
				// `KeysEqual` reports it already matches the stored property.
				if (!DataAccess.SmpSessionTable.KeysEqual(logLocation, GetConnectionProperty(DataAccess.ResponseParser.DecodeStringAlternate(7, 333519502, '5')), 'ǜ', 'Ʋ'))
				{
					AddConnectionPropertyInternal(DataAccess.ResponseParser.DecodeStringAlternate(4, 333519501, 'Î'), logLocation);
				}
			}
			catch (Exception)
			{
			}
		}

		private string ResolveLocation()
		{
			// A non-string or empty value from `GetLocation` falls through to the fixed default.
			object file = GetLocation();
			if(!Utilities.IsNullOrEmpty(file as string))
				return (String)file;

			return AboutBox.DecodeString(214, '\u0086');
		}

		private System.Globalization.CultureInfo BuildClientCulture()
		{
			String culture = (String)this.GetConnectionProperty(MIMEPart.DecodeString(null, 1, ')', 278965215));
			if(!Utilities.IsNullOrEmpty(culture))
				return CoreTypeConverter.BuildClientCultureInfo(culture);

			// With no culture property set, the client culture is built from a fixed default name.
			return CoreTypeConverter.BuildClientCultureInfo(toitalic.DecodeString(991552918, 'ª', 3));
		}

		private System.Globalization.CultureInfo BuildServerCulture()
		{
			String culture = this.GetConnectionProperty(DataAccess.ReturnValueCommand.DecodeTableEntry(1079449667, 3, 8, 9L)) as string;
			if(!Utilities.IsNullOrEmpty(culture))
				return CoreTypeConverter.BuildServerCultureInfo(culture);

			// With no server culture property, the `DbOptions.CultureName` option is used instead.
			return CoreTypeConverter.BuildServerCultureInfo(this.GetDbOptionAsString(DbOptions.CultureName) as string);
		}

		private string GetPropertyString()
		{
			return this.GetConnectionProperty(DataAccess.ReturnValueCommand.DecodeTableEntry(1079458305, 8, 8, 7L)) as string;
		}

		private int ReadIntProperty()
		{
			// -1 is passed as the fallback when the property cannot be read as an int.
			return GetConnectionPropertyAsInt(DataAccess.DaemonDataSourceFactory.ResolveName('`', 4, 1485135345, typeof(DataAccess.AesTransform)), -1);
		}

		private void ApplyConnectionParams()
		{
			// The entry's value is treated as the path of a file holding connection-string text,
			// not as the text itself.
			String connectionString = (String) connParams.Get(DataAccess.ResponseParser.DecodeStringAlternate(3, 333524569, '\0'));
			if (connectionString != null && connectionString.Length > 0)
			{
				String connectionStringFilePath = connectionString;
				JavaFile file = new JavaFile(connectionStringFilePath);
				if (!file.Exists())
				{
					String reason = ConnectionOption.DecodeString(4, 1116021664, 1);
					String ecode = DataAccess.StringResolver.DecodeString(3L, null, 994152830, 2);
					// A missing file raises a provider exception that carries the path as its
					// argument.
					throw CoreProviderExceptions.Exception(reason, ecode, new Object[] { connectionStringFilePath });
				}

				connectionString = Utilities.ReadFromFile(connectionStringFilePath);
				int start = 0;
				// The leading and trailing scans use different classifier arguments, so the
				// characters trimmed at each end may differ.
				while (start < connectionString.Length && TDS_ENVCHANGE.ClassifyCharacter(connectionString[start], 456, 'Ǚ'))
				{
					start++;
				}

				int end = connectionString.Length - 1;
				// If every character matched the leading test, `start` equals the length. `end`
				// then sits below `start`, and the substring from `start` to `end + 1` is empty.
				while (end > start && TDS_ENVCHANGE.ClassifyCharacter(connectionString[end], 97, 'p'))
				{
					end--;
				}

				// Four resolved fragments are appended to the trimmed text before parsing, so
				// their settings are parsed after the file's own.
				connectionString = Converter.GetSubstring(connectionString, start, end + 1) +
					DataAccess.DaemonDataSourceFactory.ResolveName('\u0012', 4, 1485138186, typeof(isbetween)) +
					DataAccess.DaemonDataSourceFactory.ResolveName('ì', 7, 1485138575, typeof(InfoConsts)) +
					DataAccess.DaemonDataSourceFactory.ResolveName('ê', 4, 1485138572, typeof(Community.CsharpSqlite.Sqlite3.TriggerPrg)) +
					DataAccess.ReturnValueCommand.DecodeTableEntry(1079453878, 19, 7, 4L);

				JavaHashtable props = ADOUtil.ParseConnectionString(connectionString);
				JavaEnumeration keys = props.Keys();
				while (keys.HasMoreElements())
				{
					String key = (String) keys.NextElement();
					AddConnectionPropertyInternal(key, (String) props.Get(key));
				}
			}
		}
	
		private void CopyItemAttributes()
		{
			// Items are copied only when the database option reports a dynamic property.
			if(GetDbOption().GetHasDynamicProperty())
			{
				foreach(MIRORELItem item in GetFilteredItems())
				{
					String name = item.GetAttr(DataAccess.ResponseParser.DecodeStringFromTable(4, 851961352, 'â')) as string;
					if (name == null) continue;
					name = Utilities.ReplaceWithPattern(DataAccess.StringConverter2.Normalize<string>(name, 'Ͷ', 'ͬ'),
						ECertMgr.DecodeString(11, 5, 675257859),
						DataAccess.ResponseParser.DecodeStringAlternate(3, 333513041, '.'));
					// Names already present in `connParams` are skipped, so existing parameters
					// are never overwritten by items.
					if (DataAccess.ShellChannel.ContainsKeyOf<Hashtable, object>(connParams, name, 884, 870)) continue;
					object value = item.GetAttr(DataAccess.DaemonDataSourceFactory.ResolveName('M', 4, 1485135331, typeof(DataAccess.Callback)));
					// Non-string values are replaced by a fixed default string.
					connParams.Put(name, value is string ? (string) value : DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, '('));
				}
				// `_properties` is invalidated so anything derived from `connParams` is recomputed
				// with the new entries.
				_properties.Invalidate();
			}
		}


		internal JavaArrayList<MIRORELItem> GetFilteredItems()
		{
			JavaArrayList<MIRORELItem> optionsNames = new JavaArrayList<MIRORELItem>();
			JavaArrayList<MIRORELItem> list = null;
			try
			{
				MIRORELInfoContext context = new MIRORELInfoContext(this, null);
				// A `MIRORELException` from the query is swallowed. That leaves `list` null, which
				// is turned into an empty list below, so callers never receive null.
				list = context.GetInfo(MIMEPart.DecodeString(null, 4, '\u001B', 278965290), true) as JavaArrayList<MIRORELItem>;
			}
			catch(MIRORELException)
			{
			}

			if(list == null)
			{
				list = new JavaArrayList<MIRORELItem>();
			}

			foreach(MIRORELItem item in list)
			{
				var optionNameObj = item.GetAttr(DataAccess.ResponseParser.DecodeStringAlternate(6, 333524558, '>'));
				// Only items whose option-name attribute equals the resolved name, ignoring case,
				// are kept. Non-string attributes fail the `as string` cast and are passed as
				// null.
				if(Utilities.EqualIgnoreCase(DataAccess.DaemonDataSourceFactory.ResolveName('à', 3, 1485135317, typeof(DataAccess.NativeMethods2.QosVersion)), optionNameObj as string))
				{
					optionsNames.Add(item);
				}
			}
			return optionsNames;
		}
	}
}
