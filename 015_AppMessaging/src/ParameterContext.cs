using EvdeFen.Sql;
using System;
using System.Globalization;

namespace App.Messaging {

    /// <summary>
    /// Represents a shared processing context for the generalized query processor.
    /// </summary>
    internal class ParameterContext : IParameterContext {
        /// <summary>
        /// Converters and log settings are static, so they are shared by every context in the
        /// process.
        /// </summary>
        private static ValueConverter providerConverter;
        private static ValueConverter defaultConverter;
        private static string logPath;
        private static int logVerbosity = 5;
        private QueryParameterCollection parameters;
        private QueryCapabilityAnalyzer statement;
        private int mode;

        /// <summary>
        /// The default connection-specific value converter
        /// </summary>
        /// <param name="preferNoConversion"> Whether to adhere to the provider's
        /// data type, parameter format, and date-time representation.
        /// </param>
        /// <returns>The value converter</returns>
        public static ValueConverter GetSettings(bool preferNoConversion) {
            // Returns null until Initialize has loaded the converters.
            return preferNoConversion ? providerConverter : defaultConverter;
        }

        /// <summary>
        /// Loads connection-specific details into the processor
        /// </summary>
        /// <param name="connection"> the querying connection.
        /// </param>
        public static void Initialize(IDataConnection connection) {
            LoadConverters(connection);
            LoadLogSettings(connection);
        }

        private static void LoadConverters(IDataConnection connection) {
            // Converters load only once, so the first connection to initialize decides them for
            // all later connections.
            if(providerConverter != null) {
                return;
            }
            if(connection is ConnectionBase) {
                ConnectionBase baseConnection = (ConnectionBase) connection;
                providerConverter = baseConnection.GetSchemaFormatter();
                defaultConverter = baseConnection.GetQueryFormatter();
            } else {
                // Connections without their own formatters get clones of the shared instance,
                // configured from connection properties and the current culture.
                CultureInfo cultureInfo = CultureInfo.CurrentCulture;

                providerConverter = ValueConverter.Instance.Clone();
                providerConverter.SetReportsGmt(false);
                defaultConverter = ValueConverter.Instance.Clone();
                defaultConverter.SetReportsGmt(false);
                providerConverter.SetCulture(cultureInfo);
                providerConverter.SetReplaceInvalidDates(GetBoolProperty(connection, "replaceinvaliddateswithnull"));
                providerConverter.SetConvertToGmt(GetBoolProperty(connection, "convertdatetimetogmt"));
                defaultConverter.SetCulture(cultureInfo);
                defaultConverter.SetReplaceInvalidDates(GetBoolProperty(connection, "replaceinvaliddateswithnull"));
                defaultConverter.SetConvertToGmt(GetBoolProperty(connection, "convertdatetimetogmt"));
            }
        }

        private static void LoadLogSettings(IDataConnection connection) {
            // Logging is on only when verbosity is at least 5 and a non-empty log file is set;
            // otherwise logPath becomes null.
            int verbosity = (connection is ConnectionBase) ? ((ConnectionBase) connection).GetVerbosity() : GetIntProperty(connection, "Verbosity");
            String logfile = connection.GetConnectionProperty("logfile");
            logfile = (String.IsNullOrEmpty(logfile) ? null : logfile);
            // Unlike the converters, log settings are reloaded on every Initialize, so the last
            // connection wins.
            logPath = (verbosity >= logVerbosity) ? logfile : null;
        }

        public static bool IsLogging() {
            return ParameterContext.logPath != null;
        }

        /// <seealso cref="Logger" />
        public static void WriteLog(string message, int level) {
            if(!IsLogging()) {
                return;
            }
            Logger b = Logger.Get(logPath);
            b.Log(level, message);
        }

        /// <seealso cref="Logger" />
        public static void LogDebug(string message) {
            WriteLog(message, 6);
        }

        /// <summary>
        /// A missing or unparsable property reads as false, and an exception also yields false.
        /// </summary>
        private static bool GetBoolProperty(IDataConnection connection, String name) {
            try {
                bool value = StringUtil.ParseBool(connection.GetConnectionProperty(name), false);
                return value;
            } catch(Exception) {
                return false;
            }
        }

        /// <summary>
        /// A missing or unparsable property reads as 0, and an exception also yields 0.
        /// </summary>
        private static int GetIntProperty(IDataConnection connection, string name) {
            try {
                int value = StringUtil.ParseInt(connection.GetConnectionProperty(name), 0);
                return value;
            } catch(Exception) {
                return 0;
            }
        }

        public ParameterContext(QueryParameterCollection parameters, int mode, QueryCapabilityAnalyzer sc) {
            this.statement = sc;
            this.parameters = parameters;
            this.mode = mode;
        }

        /// <summary>
        /// Get the query being processed
        /// </summary>
        /// <returns> The query being processed
        /// </returns>
        public QueryCapabilityAnalyzer GetStatement() {
            return this.statement;
        }

        /// <summary>
        /// Get the parameters assigned to this query.
        /// </summary>
        /// <returns> The parameters assigned to this query.
        /// </returns>
        public QueryParameterCollection GetParameters() {
            return this.parameters;
        }

        /// <summary>
        /// Get the indicator of what processing is being applied to the query:
        /// select, update, or delete.
        /// </summary>
        /// <returns> The indicator
        /// </returns>
        public int GetParameterMode() {
            return this.mode;
        }

        /// <summary>
        /// Get a QueryParameter, given its name.
        /// </summary>
        /// <param name="name">  the name of the parameter to find.
        /// </param>
        /// <returns> the QueryParameter in the collection with the given
        /// stem/name
        /// </returns>
        public QueryParameter FindParameter(String name) {
            QueryParameterCollection parms = GetParameters();
            // With no parameters, non-strict mode throws, while strict mode returns a placeholder
            // of type 16 holding "0".
            if(parms == null || parms.Count() == 0) {
                if(!ResultFlags.IsStrict(this.mode)) {
                    throw new Exception("Parameters not assigned");
                }
                return new QueryParameter(name, 16, 0.ToString());
            }
            // A leading '@' is always stripped, but a leading '?' is stripped only when more
            // characters follow. The comparison then ignores case.
            if(name[0] == '@' || name[0] == '?' && name.Length > 1) {
                name = StringHelper.Substring(name, 1);
            }
            foreach(QueryParameter parm in parms) {
                string parmName = parm.GetName();
                if(parmName[0] == '@' || parmName[0] == '?' && parmName.Length > 1) {
                    parmName = StringHelper.Substring(parmName, 1);
                }
                if(IdentifierComparison.EqualsIgnoreCase(name, parmName)) {
                    // yes, return it
                    return parm;
                }
            }
            // A name that matches no parameter always throws.
            throw new Exception("Parameter '" + name + "' not found");
        }
    }
}
