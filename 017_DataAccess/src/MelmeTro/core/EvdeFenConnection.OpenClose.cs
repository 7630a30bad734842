/*
 * Opens and closes the connection's data access layer, timing each attempt and logging the result,
 * and lazily builds what the connection relies on: the SQL dialect, optional extension objects
 * created from configured types, host endpoints and a profile manager. Opening initializes the
 * connection, reuses or creates the data access chain cached in constraintState, connects, and
 * only then marks the connection opened. Closing clears that flag first and then disconnects. The
 * loaders share the fields dialect, extensions and constraintState, and several of them return
 * early when their value is already set. Opening rethrows its failures, while closing,
 * EnsureDataAccess, LoadDialect and LoadExtensions log theirs instead.
 */
namespace MelmeTro.core {
	using System;
	using System.Diagnostics;
	using MelmeTro.core.j2cs;
	using EvdeFen.Sql;
	using DataAccess;

	internal abstract partial class EvdeFenConnection : ICoreConnection, IDataConnection, LogEventHandler {

		/// <summary>
        /// Debug connect.
        /// </summary>
		internal void OpenConnection() {
			var mtds = new ByteBuffer();
			mtds.Append("Connect:");
			// Elapsed time is logged at level 4 only on success, because the catch block always
			// throws.
			long t0 = TimeHelper.GetUnixTimeMilliseconds();
			try {
				InitializeConnection();
				// A cached data access chain is reused, so opening again does not rebuild it.
				if (constraintState.DataAccess == null)
					constraintState.DataAccess = CreateDataContextChain() as IDataAccess;
				constraintState.DataAccess.Connect();
				// Set only after Connect returns, so a failed open never leaves the connection
				// marked opened.
				opened = true;
			}
			catch (Exception e) {
				mtds.Append(" failure : " + Utilities.GetExceptionMessage(e));
				Log(mtds.ToString(), 0);
				Log(e, 0);
				// Callers only ever see MIRORELException: one already of that type is rethrown
				// unchanged, anything else is wrapped with the original as inner exception.
				if (e is MIRORELException)
					throw;
				else
					throw new MIRORELException("Connection Failure", Utilities.GetExceptionMessage(e), e);
			}
			long t1 = TimeHelper.GetUnixTimeMilliseconds();
			mtds.Append(" done in " + (t1 - t0) + " ms");
			Log(mtds.ToString(), 4);
		}

		/// <summary>
        /// Debug disconnect.
        /// </summary>
		internal void CloseConnection() {
			var mtds = new ByteBuffer();
			mtds.Append("Disconnect:");
			long t0 = TimeHelper.GetUnixTimeMilliseconds();
			// Cleared before disconnecting, so the connection counts as closed even if Disconnect
			// fails.
			opened = false;
			try {
				var con = GetDataContextChain() as IDataAccess;
				con.Disconnect();
			}
			catch (Exception e) {
				mtds.Append(" failure : " + Utilities.GetExceptionMessage(e));
				Log(mtds.ToString(), 0);
				Log(e, 0);
				// The failure is logged and swallowed, and the success timing line is skipped.
				return;
			}
			long t1 = TimeHelper.GetUnixTimeMilliseconds();
			mtds.Append(" done in " + (t1 - t0) + " ms");
			Log(mtds.ToString(), 4);
		}

		/// <summary>
		/// Whether registered custom functions are allowed follows the CustomizedFunction property,
		/// which defaults to false.
		/// </summary>
		private void ConfigureCustomFunctions() {
			((App.Messaging.FunctionRegistry2)base.GetFunctionResolver(null)).SetAllowRegistered(
				GetConnectionPropertyAsBoolean(ConnectionOption.CustomizedFunction, false));
		}

		/// <summary>
		/// On failure DataAccess stays null and the error is only logged at level 1, so later code
		/// must cope with a null chain.
		/// </summary>
		private void EnsureDataAccess() {
			if (constraintState.DataAccess == null) {
				try {
					constraintState.DataAccess = CreateDataContextChain() as IDataAccess;

				} catch (Exception e) {
					Log(Utilities.GetExceptionMessage(e), 1);
				}
			}
		}

		/// <summary>
		/// The first match wins: a dialect Type from GetOptions, then a Dialect instance from the
		/// db option, then a string equal to MY_SQL ignoring case, and finally Dialect.Default. For
		/// example, the option "mysql" gives a MySQLDialect.
		/// </summary>
		private void LoadDialect() {
			if (dialect != null)
				return;

			try {
				Type dialectType = GetOptions().GetConfigAsObject(DbOptions.Dialect) as Type;
				if (dialectType != null) {
					dialect = (Dialect)CustomizedSchemaDataContext.CreateInstance(dialectType, 919, 934);
				}
			} catch (Exception e) {
				Log(Utilities.GetExceptionMessage(e), 1);
			}

			// If creating the configured type failed or gave nothing, the code falls through to
			// the db option.
			if (dialect != null)
				return;

			var v = GetDbOptionAsObject(DbOptions.Dialect);
			if (v is Dialect){
				dialect = (Dialect)v;
				return;
			}else if (v is string){
				if (Utilities.EqualIgnoreCase(DialectType.MY_SQL.ToString(), (string)v))
				{
					dialect = new MySQLDialect();
					return;
				}
			}
			
			dialect = Dialect.Default;
		}

		private void LoadExtensions() {
			// A fresh object replaces any earlier extensions on each call.
			extensions = new ProviderExtensions();

			// Each extension has its own try, so a bad type only leaves that one property unset on
			// the new object.
			try {
				// A non-Type value makes this cast throw, and the exception is logged.
				Type clazz = (Type)GetDbOptionAsObject(DbOptions.DataTypeExtensionClass);
				extensions.DataTypeExtension = clazz == null ? null : (IDataTypeExtension)CustomizedSchemaDataContext.CreateInstance(clazz, 567, 518);
			} catch (Exception e) {
				Log(Utilities.GetExceptionMessage(e), 1);
			}

			try {
				Type ProviderOptionsExtensionClass = (Type)GetDbOptionAsObject(DbOptions.ProviderOptionsExtensionClass);
				IProviderOptionsExtension providerOptionsExtension = ProviderOptionsExtensionClass == null ? null : (IProviderOptionsExtension)CustomizedSchemaDataContext.CreateInstance(ProviderOptionsExtensionClass, 932, 917);
				// The extension gets the connection and is initialized before it is stored. If
				// Initialize throws, it is never stored.
				if (providerOptionsExtension != null) {
					AssignConnection(providerOptionsExtension);
					providerOptionsExtension.Initialize();
				}
				extensions.ProviderOptionsExtension = providerOptionsExtension;
			} catch (Exception e) {
				Log(Utilities.GetExceptionMessage(e), 1);
			}

			try {
				Type funcResolverClazz = (Type)GetDbOptionAsObject(DbOptions.FunctionResolverExtension);
				IFunctionResolver fr = (IFunctionResolver)(funcResolverClazz == null ? null : (IFunctionResolver)CustomizedSchemaDataContext.CreateInstance(funcResolverClazz, 957, 908));
				AssignConnection(fr);
				extensions.FunctionResolver = fr;
			} catch (Exception e) {
				Log(Utilities.GetExceptionMessage(e), 1);
			}

			try {
				object bulkInfoColumns = GetDbOptionAsObject(DbOptions.ExternalBulkInfoColumns);
				// Unlike the casts above, a value that is not a Type is silently ignored here.
				if (bulkInfoColumns is Type) {
					Type clazz = (Type)bulkInfoColumns;
					IExternalBulkInfoColumns externalBulkInfoColumns = (IExternalBulkInfoColumns)CustomizedSchemaDataContext.CreateInstance(clazz, 314, 267);
					AssignConnection(externalBulkInfoColumns);
					extensions.ExternalBulkInfoColumns = externalBulkInfoColumns;
				}
			} catch (Exception e) {
				Log(Utilities.GetExceptionMessage(e), 1);
			}

			try {
				object customizedCapabilities = GetDbOptionAsObject(DbOptions.CustomizedCapabilities);
				if (customizedCapabilities is Type) {
					Type customerCapabilityClass = (Type)customizedCapabilities;
					ICustomizedCapabilities epv = (ICustomizedCapabilities)CustomizedSchemaDataContext.CreateInstance(customerCapabilityClass, 134, 183);
					AssignConnection(epv);
					extensions.CustomizedCapabilities = epv;
				}
			}
			catch (Exception e)
			{
				Log(Utilities.GetExceptionMessage(e), 1);
			}
		}

		private void LoadHostEndpoints() {
			// Each endpoint is assigned only when its key exists in connParams; otherwise the
			// field keeps its current value.
			if (connParams.ContainsKey(TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock124), 6, 1094176572)))
				primaryEndpoint = OptionFlags.FromOptionName((string)connParams.Get(TDS.Core.TDS_Token.DecodeCachedString(typeof(StringLayout), 8, 1094176562)));
			if (connParams.ContainsKey(nsoftware.IPWorks.ECertMgr.DecodeString(14, 8, 675256960)))
				secondaryEndpoint = OptionFlags.ParseOrDefault((string)connParams.Get(nsoftware.IPWorks.ECertMgr.DecodeString(2, 6, 675256974)));
		}

		private void LoadProfileManager() {
			if (constraintState.ProfileManager != null)
				return;
			

			// An explicit profile path with SQLEngine.FileExtension (case-insensitive) wins, then
			// the location if it has that extension; otherwise ProfileManager stays null.
			var v = GetConnectionProperty(ConnectionOption.DIALECT_PROFILE);
			if (Utilities.EndsWith(v as string, SQLEngine.FileExtension, true)) {
				constraintState.ProfileManager = new JarProfileManager(v as string);
			} else {
				var loc = GetLocation();
				if (Utilities.EndsWith(loc, SQLEngine.FileExtension, true)) {
					constraintState.ProfileManager = new JarProfileManager(loc);
				}
			}
		}
	}
}
