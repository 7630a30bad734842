/*
 * Supplies fixed driver metadata to the rest of the program: identity strings, the comparison
 * operators and capability keywords the query layer accepts, the names of sensitive connection
 * properties, default values looked up by key, a flat descriptor table for every connection
 * property, and the schema definition obtained from LicenseUtility. Everything is static and needs
 * no setup or call order. Two results are built once and cached (operators without a lock,
 * keywords under keywordsLock). The property table, the sensitive-name list and the schema are
 * produced anew on every call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace App.Errors {
    ///<summary>
    ///The ODBCm Professional Core class.
    ///</summary>
    internal sealed class DriverInfo {
        /// <summary>
        /// These identity fields are public static and not readonly, so any code can reassign them;
        /// GetDefaultValue reads DriverNative and DataSourceName at call time, so reassigning
        /// either changes what the "Product" and "Datasource" keys return.
        /// </summary>
        public static string BuildNumber = "7467";
        public static string DataSourceName = "Oracle OCI";
        public static string ProductCode = "SODEA";
        public static string ProviderName = "EvdeFen.ODBC.OracleOci";
        public static string ProtocolName = "TDS Remoting ODBC";
        public static string VersionString = "19.0.7467.0";
        public static string DriverNative = "EvdeFen ODBC Driver for Oracle OCI 2019J";

        /// <summary>
        /// Guards only the lazy creation of keywords in GetKeywords; the operator cache below does
        /// not use it.
        /// </summary>
        private static object keywordsLock = new object();
        public static bool IsEnabled = true;

        //<summary>
        //Gets a list of supported operators for the ODBCm query processor.
        //</summary>
        //<return>A string array containing the supported operators.</return>
        private static string[] comparisonOperators;
        /// <summary>
        /// Builds the operator array on the first call and hands back that same cached array on
        /// every later call, so a caller that writes into the returned array changes what all later
        /// callers see.
        /// </summary>
        public static string[] GetComparisonOperators() {
            // This null check and the assignment below are not locked, so two threads making the
            // first call at the same time can each build an array; the last assignment wins and
            // both arrays hold the same seven entries.
            if (comparisonOperators == null) {
                List<string> oper = new List<string>();
                oper.Add("=");
                oper.Add("!=");
                oper.Add(">");
                oper.Add("<");
                oper.Add(">=");
                oper.Add("<=");
                oper.Add("LIKE");

                // The cache is assigned only after the list is complete, so another thread never
                // sees a partly filled array through this field.
                comparisonOperators = oper.ToArray();
            }

            return comparisonOperators;
        }

        //<summary>
        //Gets the connection properties that hold secret values.
        //</summary>
        //<return>A string array containing the names of the sensitive connection properties.</return>
        public static string[] GetSensitiveProperties() {
            // A new two-element array is built on each call, so callers may modify it freely; both
            // names also appear as property names in the table from GetConnectionProperties
            // (Password directly, OdaPassword is not in that table).
            List<string> nosp = new List<string>();
            nosp.Add("OdaPassword");
            nosp.Add("Password");

            return nosp.ToArray();
        }

        //<summary>
        //Returns a predefined value for a given key.
        //</summary>
        //<param name="str">The key value.</param>
        //<return>The default value.</return>
        static string keywords;
        /// <summary>
        /// Compares the key against each known name in turn with RequestHelpers.EqualsIgnoreCase,
        /// and the first match decides the result; an unmatched key falls through every branch to
        /// the final else and yields null. For example "datasource" matches the "Datasource" branch
        /// only if that helper ignores case, and then returns DataSourceName.
        /// </summary>
        public static string GetDefaultValue(string str) {
            if (RequestHelpers.EqualsIgnoreCase("Product", str)) {
                return DriverNative;
            } else if (RequestHelpers.EqualsIgnoreCase("Version", str)) {
                // This returns a literal equal to the initial VersionString rather than reading
                // the field, so reassigning VersionString does not change the "Version" result.
                return "19.0.7467.0";
            } else if (RequestHelpers.EqualsIgnoreCase("Datasource", str)) {
                return DriverInfo.DataSourceName;
            } else if (RequestHelpers.EqualsIgnoreCase("NodeId", str)) {
                return MachineIdentity.GetNodeId();
            } else if (RequestHelpers.EqualsIgnoreCase("HelpURL", str)) {
				return "https://help.vendor.example/help/SOE/odbc/default.htm";
			} else if (RequestHelpers.EqualsIgnoreCase("SKU", str)) {
                return "SOE";
            } else if (RequestHelpers.EqualsIgnoreCase("License", str)) {
                // "License" and "AppCfg" return an empty string, not null, so callers can tell a
                // known key with no content apart from an unknown key.
                return "";
            } else if (RequestHelpers.EqualsIgnoreCase("Location", str)) {
                // Resolved at call time from the running assembly, so the result follows wherever
                // the binary is loaded from.
                return System.Reflection.Assembly.GetExecutingAssembly().Location;
            } else if (RequestHelpers.EqualsIgnoreCase("Environment", str)) {
                // Environment.Version reports the version of the runtime executing this code, for
                // example a string of the form major.minor.build.revision.
                return Environment.Version.ToString();
            } else if (RequestHelpers.EqualsIgnoreCase("DataSyncVersion", str)) {
                return "Professional";
            } else if (RequestHelpers.EqualsIgnoreCase("DataSyncCategory", str)) {
                return "Source";
            } else if (RequestHelpers.EqualsIgnoreCase("AppCfg", str)) {
                 return "";
             } else if (RequestHelpers.EqualsIgnoreCase("DefaultLocation", str)) {
                 return GetDefaultLocation();
            } else if (RequestHelpers.EqualsIgnoreCase("RealDB", str)) {
                return "true";
            } else if (RequestHelpers.EqualsIgnoreCase("SNO", str)) {
                // Any exception from LicenseUtility.GetSerialNumber is swallowed and turned into
                // null, which is the same result an unknown key gives, so a caller cannot
                // distinguish a failed lookup from an unsupported key.
                try {
                    return LicenseUtility.GetSerialNumber(null, null, null);
                } catch(Exception) {
                    return null;
                }
			} else
				return null;
        }

        /// <summary>
        /// Creates the keyword string once under keywordsLock, so concurrent first calls cannot
        /// race, and every later call returns the same string.
        /// </summary>
        public static string GetKeywords() {
            lock (keywordsLock) {
                if (keywords == null) {
                    // The list ends with a comma, so splitting it on commas yields an empty last
                    // element after "drop"; a caller that splits must skip or tolerate that empty
                    // entry.
                    keywords = "transactions,assignedid,joins,innerjoins,outerjoins,fullouterjoin,crossjoins,aggs,count,countdistinct,bulkinsert,bulkupdate,bulkdelete,groupby,having,orderby,limit,like,select,insert,update,delete,create,alter,drop,";
                }

                return keywords;
            }
        }

        //<summary>
        //Gets the default location of the schema files.
        //</summary>
        //<return>The default schema location.</return>
        private static string GetDefaultLocation() {
            // The %APPDATA% token is returned unexpanded; any expansion to a real folder is left
            // to the caller. The same text is repeated as the Location property value in
            // GetConnectionProperties, so a change here needs the matching change there.
            return "%APPDATA%\\EvdeFen\\OracleOci Data Provider\\Schema";
        }

        //<summary>
        //Gets a class with information about all of the supported connection properties.
        //</summary>
        //<return>The ConnectionPropertyList class.</return>
        public static ConnectionPropertyList GetConnectionProperties() {
            // Each connection property takes exactly eleven consecutive entries: display name,
            // empty, type name, empty, value text, grouping word, flag, empty, flag, flag, compact
            // name. Inserting or removing a single entry shifts every later property out of step,
            // so properties must be added or removed as whole groups of eleven.
            List<String> l = new List<String>();
            // Tracing the first group: slot 1 "Allow Prepared Statement", slot 3 "bool", slot 5
            // "True", slot 6 empty (no grouping), slots 7, 9 and 10 "false", slot 11
            // "AllowPreparedStatement". Groups that carry a grouping word use "Authentication",
            // "Logging" or "Schema".
            l.Add("Allow Prepared Statement");
            l.Add("");
            l.Add("bool");
            l.Add("");
            l.Add("True");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("AllowPreparedStatement");
            l.Add("Browsable Schemas");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("BrowsableSchemas");
            l.Add("Data Source");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("");
            l.Add("Authentication");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("DataSource");
            l.Add("Default Domain");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("DefaultDomain");
            l.Add("Enable Foreign Key Detection");
            l.Add("");
            l.Add("bool");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("EnableForeignKeyDetection");
            l.Add("Include Dual Table");
            l.Add("");
            l.Add("bool");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("IncludeDualTable");
            l.Add("Limit Key Size");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("255");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("LimitKeySize");
            l.Add("Location");
            l.Add("");
            l.Add("string");
            l.Add("");
            // This value text is the same path GetDefaultLocation returns, kept here as a separate
            // literal rather than a call.
            l.Add("%APPDATA%\\EvdeFen\\OracleOci Data Provider\\Schema");
            l.Add("Schema");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("Location");
            l.Add("Logfile");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("");
            l.Add("Logging");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("Logfile");
            l.Add("Map To Int");
            l.Add("");
            l.Add("bool");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("MapToInt");
            l.Add("Map To Long Varchar");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("-1");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("MapToLongVarchar");
            l.Add("Map To WVarchar");
            l.Add("");
            l.Add("bool");
            l.Add("");
            l.Add("true");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("MapToWVarchar");
            l.Add("Maximum Column Size");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("16000");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("MaximumColumnSize");
            l.Add("Max Lob Size");
            l.Add("");
            l.Add("int");
            l.Add("");
            l.Add("2000");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("MaxLobSize");
            l.Add("Max Log File Count");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("");
            l.Add("Logging");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("MaxLogFileCount");
            l.Add("Max Log File Size");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("100MB");
            l.Add("Logging");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("MaxLogFileSize");
            l.Add("Max Rows");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("-1");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("MaxRows");
            l.Add("Other");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("Other");
            l.Add("Password");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("");
            l.Add("Authentication");
            l.Add("true");
            l.Add("");
            l.Add("false");
            // Password is the only group whose tenth slot is "true"; its seventh slot is "true" as
            // for Server, Service Name and User.
            l.Add("true");
            l.Add("Password");
            l.Add("Port");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("1521");
            l.Add("Authentication");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("Port");
            l.Add("Query Passthrough");
            l.Add("");
            l.Add("bool");
            l.Add("");
            l.Add("true");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("QueryPassthrough");
            l.Add("Readonly");
            l.Add("");
            l.Add("bool");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("Readonly");
            l.Add("Reconnect Timeout");
            l.Add("");
            l.Add("int");
            l.Add("");
            l.Add("1");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("ReconnectTimeout");
            l.Add("Reconnect Tries");
            l.Add("");
            l.Add("int");
            l.Add("");
            l.Add("0");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("ReconnectTries");
            l.Add("RTK");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("RTK");
            l.Add("Server");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("localhost");
            l.Add("Authentication");
            l.Add("true");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("Server");
            l.Add("Service Name");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("XE");
            l.Add("Authentication");
            l.Add("true");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("ServiceName");
            l.Add("Tables");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("");
            l.Add("Schema");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("Tables");
            l.Add("Upper Case Identifiers");
            l.Add("");
            l.Add("bool");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("UpperCaseIdentifiers");
            l.Add("User");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("");
            l.Add("Authentication");
            l.Add("true");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("User");
            l.Add("Verbosity");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("1");
            l.Add("Logging");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("Verbosity");
            l.Add("Views");
            l.Add("");
            l.Add("string");
            l.Add("");
            l.Add("");
            l.Add("Schema");
            l.Add("false");
            l.Add("");
            l.Add("false");
            l.Add("false");
            l.Add("Views");
            // Thirty-two groups of eleven give an array of 352 strings, passed as one flat array;
            // how it is split into properties is up to the ConnectionPropertyList constructor.
            ConnectionPropertyList m = new ConnectionPropertyList(l.ToArray());

            return m;
        }

        //<summary>
        //Gets the schema definition.
        //</summary>
        //<return>The SchemaDefinition class.</return>
        public static SchemaDefinition GetSchema() {
            // Nothing is cached here; each call returns whatever
            // LicenseUtility.GetSchemaDefinition produces at that moment.
            SchemaDefinition m = LicenseUtility.GetSchemaDefinition();
            return m;
        }
    }
}
