/*
 * Supplies fixed, process-wide descriptive metadata for a data provider: identity strings, the SQL
 * commands and comparison operators it reports, which connection properties hold secrets, a
 * catalog of connection properties with defaults and groupings, and answers to named setting
 * lookups. Everything is static, so all callers in the process share the same values and no
 * instance is needed. GetSetting is the main lookup path: it maps a requested name to a field, a
 * literal, a runtime query, or a call into the licensing types. Two results are cached on first
 * use, while the other getters build fresh values on every call.
 */
namespace App.ConnectionSettings {
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Holds only static members, so the class acts as a container of shared values; being
    /// internal, it is visible only inside its own assembly.
    /// </summary>
    internal sealed class ProviderMetadata
    {
        /// <summary>
        /// Filled once by GetComparisonOperators and then handed out as the same array instance to
        /// every caller, so a caller that writes into it changes what later callers see.
        /// </summary>
        private static string[] comparisonOperators;
        /// <summary>
        /// The identity fields below are public and writable rather than readonly, so an assignment
        /// anywhere in the assembly changes what later readers, including GetSetting for Product
        /// and Datasource, return.
        /// </summary>
        public static string BuildNumber = "7040";
        public static string DatasourceName = "GMO MakeShop";
        public static string ProviderCode = "SMREA";
        public static string ProviderNamespace = "System.Data.CData.GMOMakeShop";
        public static string FrameworkDescription = "ADO.NET Provider .NET 3.5";
        /// <summary>
        /// GetSetting answers the Version key with its own copy of this literal rather than reading
        /// this field, so changing ProviderVersion does not change that answer.
        /// </summary>
        public static string ProviderVersion = "19.0.7040.0";
        public static string ProductName = "CData ADO.NET Provider for GMO MakeShop 2019J";
        /// <summary>
        /// Private lock object guarding supportedCommands; because it is private, only this class
        /// can take this lock.
        /// </summary>
        private static object SyncRoot = new object();
        /// <summary>
        /// Null until the first GetSupportedCommands call, then holds the command list for the rest
        /// of the process.
        /// </summary>
        private static string supportedCommands;
        public static bool IsDefaultEnabled = true;

        /// <summary>
        /// Returns a comma-separated list of supported statement kinds, creating it on the first
        /// call and returning the same string afterwards.
        /// </summary>
        public static string GetSupportedCommands()
        {
            string str;
            object syncRoot = SyncRoot;
            // The null check and the assignment happen together under the lock, so concurrent
            // first callers all end up with one initialised value; the copy into str is taken
            // inside the lock so the return needs no further synchronisation.
            lock (syncRoot)
            {
                if (supportedCommands == null)
                {
                    // The list ends with a trailing comma, so splitting it on commas gives five
                    // names followed by an empty string.
                    supportedCommands = "select,insert,update,delete,orderby,";
                }
                str = supportedCommands;
            }
            return str;
        }

        /// <summary>
        /// Builds the operator array on the first call, then returns the cached array; the result
        /// holds six entries in the order written.
        /// </summary>
        public static string[] GetComparisonOperators()
        {
            if (comparisonOperators == null)
            {
                List<string> list = new List<string> {
                    "=",
                    "AND",
                    ">",
                    ">=",
                    "<=",
                    "<"
                };
                // The list is converted to an array and stored, so later calls skip construction
                // and return this same reference.
                comparisonOperators = list.ToArray();
            }
            return comparisonOperators;
        }

        /// <summary>
        /// Builds a new array on each call, so callers may change it without affecting each other;
        /// the three names match key names at the end of records in BuildPropertyCatalog.
        /// </summary>
        public static string[] GetSensitivePropertyNames()
        {
            List<string> list = new List<string> {
                "FirewallPassword",
                "Password",
                "ProxyPassword"
            };
            return list.ToArray();
        }

        /// <summary>
        /// Resolves a setting name by testing it against each known key in turn with
        /// StringHelper.tH and returning the value for the first key that passes, so the order of
        /// these tests decides the answer if a name could pass more than one.
        /// </summary>
        public static string GetSetting(string name)
        {
            if (StringHelper.tH("Product", name))
            {
                return ProductName;
            }
            if (StringHelper.tH("Version", name))
            {
                return "19.0.7040.0";
            }
            if (StringHelper.tH("Datasource", name))
            {
                return DatasourceName;
            }
            if (StringHelper.tH("NodeId", name))
            {
                return LicenseCore.g();
            }
            if (StringHelper.tH("HelpURL", name))
            {
                return "https://docs.example/help/SME/ado/default.htm";
            }
            if (StringHelper.tH("License", name))
            {
                // The license description is fetched from LicenseManager on every lookup rather
                // than stored in this class.
                return LicenseManager.GetLicenseDescription();
            }
            if (StringHelper.tH("Location", name))
            {
                // Location reports the file path of the assembly that contains this class, found
                // by reflection at call time.
                return Assembly.GetExecutingAssembly().Location;
            }
            if (StringHelper.tH("Environment", name))
            {
                // Environment reports the version of the common language runtime running the
                // process, not the operating system version.
                return Environment.Version.ToString();
            }
            if (StringHelper.tH("DataSyncVersion", name))
            {
                return "Enterprise";
            }
            if (StringHelper.tH("DataSyncCategory", name))
            {
                return "Source";
            }
            if (StringHelper.tH("AppCfg", name))
            {
                // AppCfg answers an empty string, which callers can tell apart from the null
                // returned for an unknown name.
                return "";
            }
            if (StringHelper.tH("DefaultLocation", name))
            {
                // DefaultLocation yields the unexpanded path from GetDefaultLocation, the same
                // text used as the Location property's default in BuildPropertyCatalog.
                return GetDefaultLocation();
            }
            // Any name matching no key gives null, so callers must check for it before using the
            // result.
            return null;
        }

        /// <summary>
        /// Builds a fresh PropertyCatalog on each call from one flat string array laid out as
        /// consecutive records of ten strings per connection property; an edit that adds or drops a
        /// single string shifts the pattern for every record after it.
        /// </summary>
        public static PropertyCatalog BuildPropertyCatalog()
        {
            // Record layout by position: display name, an empty slot, a type name of bool or
            // string, a comma-separated list of allowed values or empty, a default value, a
            // category or empty, a true/false flag, another empty slot, the text false, and the
            // key name. For example, the Proxy Port record has type string, default 80, category
            // Proxy and key ProxyPort. The seventh-slot flag is true for four Authentication
            // entries only. Defaults are text even for bool properties, and their casing varies
            // between True/False and true/false.
            List<string> list = new List<string> {
                "Auto Cache",
                "",
                "bool",
                "",
                "false",
                "Caching",
                "false",
                "",
                "false",
                "AutoCache",
                "Cache Connection",
                "",
                "string",
                "",
                "",
                "Caching",
                "false",
                "",
                "false",
                "CacheConnection",
                "Cache Location",
                "",
                "string",
                "",
                "%APPDATA%\\CData\\GMOMakeShop Data Provider",
                "Caching",
                "false",
                "",
                "false",
                "CacheLocation",
                "Cache Metadata",
                "",
                "bool",
                "",
                "false",
                "Caching",
                "false",
                "",
                "false",
                "CacheMetadata",
                "Cache Provider",
                "",
                "string",
                "",
                "",
                "Caching",
                "false",
                "",
                "false",
                "CacheProvider",
                "Connection Life Time",
                "",
                "string",
                "",
                "0",
                "",
                "false",
                "",
                "false",
                "ConnectionLifeTime",
                "Firewall Password",
                "",
                "string",
                "",
                "",
                "Firewall",
                "false",
                "",
                "false",
                "FirewallPassword",
                "Firewall Port",
                "",
                "string",
                "",
                "",
                "Firewall",
                "false",
                "",
                "false",
                "FirewallPort",
                "Firewall Server",
                "",
                "string",
                "",
                "",
                "Firewall",
                "false",
                "",
                "false",
                "FirewallServer",
                "Firewall Type",
                "",
                "string",
                "NONE,TUNNEL,SOCKS4,SOCKS5",
                "NONE",
                "Firewall",
                "false",
                "",
                "false",
                "FirewallType",
                "Firewall User",
                "",
                "string",
                "",
                "",
                "Firewall",
                "false",
                "",
                "false",
                "FirewallUser",
                "Location",
                "",
                "string",
                "",
                "%APPDATA%\\CData\\GMOMakeShop Data Provider\\Schema",
                "Schema",
                "false",
                "",
                "false",
                "Location",
                "Logfile",
                "",
                "string",
                "",
                "",
                "Logging",
                "false",
                "",
                "false",
                "Logfile",
                "Max Log File Size",
                "",
                "string",
                "",
                "100MB",
                "Logging",
                "false",
                "",
                "false",
                "MaxLogFileSize",
                "Max Rows",
                "",
                "string",
                "",
                "-1",
                "",
                "false",
                "",
                "false",
                "MaxRows",
                "Member Authentication Code",
                "",
                "string",
                "",
                "",
                "Authentication",
                "false",
                "",
                "false",
                "MemberAuthenticationCode",
                "Members Access Code",
                "",
                "string",
                "",
                "",
                "Authentication",
                "true",
                "",
                "false",
                "MembersAccessCode",
                "Offline",
                "",
                "bool",
                "",
                "false",
                "Caching",
                "false",
                "",
                "false",
                "Offline",
                "Orders Access Code",
                "",
                "string",
                "",
                "",
                "Authentication",
                "true",
                "",
                "false",
                "OrdersAccessCode",
                "Other",
                "",
                "string",
                "",
                "",
                "",
                "false",
                "",
                "false",
                "Other",
                "Password",
                "",
                "string",
                "",
                "",
                "Authentication",
                "false",
                "",
                "false",
                "Password",
                "Pool Idle Timeout",
                "",
                "string",
                "",
                "",
                "",
                "false",
                "",
                "false",
                "PoolIdleTimeout",
                "Pool Max Size",
                "",
                "string",
                "",
                "100",
                "",
                "false",
                "",
                "false",
                "PoolMaxSize",
                "Pool Min Size",
                "",
                "string",
                "",
                "1",
                "",
                "false",
                "",
                "false",
                "PoolMinSize",
                "Pool Wait Time",
                "",
                "string",
                "",
                "",
                "",
                "false",
                "",
                "false",
                "PoolWaitTime",
                "Products Access Code",
                "",
                "string",
                "",
                "",
                "Authentication",
                "true",
                "",
                "false",
                "ProductsAccessCode",
                "Proxy Auth Scheme",
                "",
                "string",
                "BASIC,DIGEST,NONE,NEGOTIATE,NTLM,PROPRIETARY",
                "BASIC",
                "Proxy",
                "false",
                "",
                "false",
                "ProxyAuthScheme",
                "Proxy Auto Detect",
                "",
                "bool",
                "",
                "True",
                "Proxy",
                "false",
                "",
                "false",
                "ProxyAutoDetect",
                "Proxy Exceptions",
                "",
                "string",
                "",
                "",
                "Proxy",
                "false",
                "",
                "false",
                "ProxyExceptions",
                "Proxy Password",
                "",
                "string",
                "",
                "",
                "Proxy",
                "false",
                "",
                "false",
                "ProxyPassword",
                "Proxy Port",
                "",
                "string",
                "",
                "80",
                "Proxy",
                "false",
                "",
                "false",
                "ProxyPort",
                "Proxy Server",
                "",
                "string",
                "",
                "",
                "Proxy",
                "false",
                "",
                "false",
                "ProxyServer",
                "Proxy SSL Type",
                "",
                "string",
                "AUTO,ALWAYS,NEVER,TUNNEL",
                "AUTO",
                "Proxy",
                "false",
                "",
                "false",
                "ProxySSLType",
                "Proxy User",
                "",
                "string",
                "",
                "",
                "Proxy",
                "false",
                "",
                "false",
                "ProxyUser",
                "Pseudo Columns",
                "",
                "string",
                "",
                "",
                "",
                "false",
                "",
                "false",
                "PseudoColumns",
                "Readonly",
                "",
                "bool",
                "",
                "false",
                "",
                "false",
                "",
                "false",
                "Readonly",
                "RTK",
                "",
                "string",
                "",
                "",
                "",
                "false",
                "",
                "false",
                "RTK",
                "Shop Id",
                "",
                "string",
                "",
                "",
                "Authentication",
                "true",
                "",
                "false",
                "ShopId",
                "SSL Server Cert",
                "",
                "string",
                "",
                "",
                "",
                "false",
                "",
                "false",
                "SSLServerCert",
                "Support Enhanced SQL",
                "",
                "bool",
                "",
                "true",
                "",
                "false",
                "",
                "false",
                "SupportEnhancedSQL",
                "Tables",
                "",
                "string",
                "",
                "",
                "Schema",
                "false",
                "",
                "false",
                "Tables",
                "Timeout",
                "",
                "string",
                "",
                "60",
                "",
                "false",
                "",
                "false",
                "Timeout",
                "Use Connection Pooling",
                "",
                "bool",
                "",
                "False",
                "",
                "false",
                "",
                "false",
                "UseConnectionPooling",
                "Verbosity",
                "",
                "string",
                "",
                "1",
                "Logging",
                "false",
                "",
                "false",
                "Verbosity",
                "Views",
                "",
                "string",
                "",
                "",
                "Schema",
                "false",
                "",
                "false",
                "Views"
            };
            // The array holds 45 records, 450 strings in all, ordered alphabetically by key name
            // when case is ignored.
            return new PropertyCatalog(list.ToArray());
        }

        /// <summary>
        /// Returns the LicenseState from LicenseManager as is; no option values are assembled here.
        /// </summary>
        public static LicenseState GetProviderOptions()
        {
            LicenseState state = LicenseManager.GetLicenseState();
            return state;
        }

        /// <summary>
        /// Returns the default schema path with the %APPDATA% token left unexpanded; nothing in
        /// this class turns it into a real folder path.
        /// </summary>
        private static string GetDefaultLocation()
        {
            string str = "%APPDATA%\\CData\\GMOMakeShop Data Provider\\Schema";
            return str;
        }
    }
}
