/*
 * Supplies fixed descriptive data about the provider: product names and build numbers, metadata
 * values looked up by key, the table of connection settings, the names of settings holding
 * secrets, and the supported operators and statement kinds. Everything is static. The operator
 * array and the statement string are built on first request and cached in private fields, and the
 * statement string is built under a lock. License details and the host identifier come from the
 * license helpers at call time.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace App.Messaging
{

  internal sealed class ProviderConfig {

    /// <summary>
    /// Cached by GetSupportedOperators on its first call and null until then.
    /// </summary>
    private static string[] operators;
    /// <summary>
    /// Cached under thisLock by GetSupportedStatements and null until its first call.
    /// </summary>
    private static string statements;

    public static string BuildNumber       = "7040";
    public static string DataSourceName    = "GMO MakeShop";

    public static string ProductCode = "SMREA";
    public static string ProviderNamespace    = "System.Data.CData.GMOMakeShop";

    public static string ProviderDescription         = "ADO.NET Provider .NET Standard 2.0";
    public static string ProviderVersion  = "19.0.7040.0";
    public static string ProductName    = "CData ADO.NET Provider for GMO MakeShop 2019J (.NET Standard)";

    private static object thisLock = new object();

    /// <summary>
    /// Public and writable, so any code in the assembly can change it at run time; it starts as
    /// true.
    /// </summary>
    public static bool IsEnabled = true;

    /// <summary>
    /// Keys are compared one after another with StringUtil.AreEqual and the first match wins. Any
    /// key not listed returns null, while "AppCfg" returns an empty string rather than null.
    /// </summary>
    public static String GetMetaDataValue(string key) {
      if (StringUtil.AreEqual("Product", key)) {
        return ProductName;
      } else if (StringUtil.AreEqual("Version", key)) {
        // This literal holds the same text as ProviderVersion but is separate from it, so changing
        // that field does not change what this returns.
        return "19.0.7040.0";
      } else if (StringUtil.AreEqual("Datasource", key)) {
        return DataSourceName;
      } else if (StringUtil.AreEqual("NodeId", key)) {
        // Computed at each call, as are the License, Location and Environment values.
        return LicenseValidator.GetHostIdentifier();
      } else if (StringUtil.AreEqual("HelpURL", key)) {
        return "https://docs.example/help/SME/ado/default.htm";
      } else if (StringUtil.AreEqual("License", key)) {
        return LicenseManager.GetLicenseDescription();
      } else if (StringUtil.AreEqual("Location", key)) {
        return Assembly.GetExecutingAssembly().Location;
      } else if (StringUtil.AreEqual("Environment", key)) {
        return Environment.Version.ToString();
      } else if (StringUtil.AreEqual("DataSyncVersion", key)) {
        return "Enterprise";
      } else if (StringUtil.AreEqual("DataSyncCategory", key)) {
        return "Source";
      } else if (StringUtil.AreEqual("AppCfg", key)) {
        return "";
      } else if (StringUtil.AreEqual("DefaultLocation", key)) {
        return GetDefaultLocationForGMOMakeShop();
      }
      return null;
    }

    public static ConnectionPropertyList GetConnectionSettings()
    {
      // The list is flat, with rows of ten strings per setting. The spaced display name comes
      // first and the same name without spaces comes last. By position, the row also holds a type
      // of bool or string, a comma list of allowed values when there is one, a default and a
      // category. The seventh string is "true" only in the Shop Id row and the three access-code
      // rows. Rows run in alphabetical order, and a new row needs all ten strings or every later
      // row shifts.
      return new ConnectionPropertyList(new List<String>{
        "Auto Cache", "", "bool", "", "false", "Caching", "false", "", "false", "AutoCache",
        "Cache Connection", "", "string", "", "", "Caching", "false", "", "false", "CacheConnection",
        "Cache Location", "", "string", "", "%APPDATA%\\CData\\GMOMakeShop Data Provider", "Caching", "false", "", "false", "CacheLocation",
        "Cache Metadata", "", "bool", "", "false", "Caching", "false", "", "false", "CacheMetadata",
        "Cache Provider", "", "string", "", "", "Caching", "false", "", "false", "CacheProvider",
        "Connection Life Time", "", "string", "", "0", "", "false", "", "false", "ConnectionLifeTime",
        "Firewall Password", "", "string", "", "", "Firewall", "false", "", "false", "FirewallPassword",
        "Firewall Port", "", "string", "", "", "Firewall", "false", "", "false", "FirewallPort",
        "Firewall Server", "", "string", "", "", "Firewall", "false", "", "false", "FirewallServer",
        "Firewall Type", "", "string", "NONE,TUNNEL,SOCKS4,SOCKS5", "NONE", "Firewall", "false", "", "false", "FirewallType",
        "Firewall User", "", "string", "", "", "Firewall", "false", "", "false", "FirewallUser",
        "Location", "", "string", "", "%APPDATA%\\CData\\GMOMakeShop Data Provider\\Schema", "Schema", "false", "", "false", "Location",
        "Logfile", "", "string", "", "", "Logging", "false", "", "false", "Logfile",
        "Max Log File Size", "", "string", "", "100MB", "Logging", "false", "", "false", "MaxLogFileSize",
        "Max Rows", "", "string", "", "-1", "", "false", "", "false", "MaxRows",
        "Member Authentication Code", "", "string", "", "", "Authentication", "false", "", "false", "MemberAuthenticationCode",
        "Members Access Code", "", "string", "", "", "Authentication", "true", "", "false", "MembersAccessCode",
        "Offline", "", "bool", "", "false", "Caching", "false", "", "false", "Offline",
        "Orders Access Code", "", "string", "", "", "Authentication", "true", "", "false", "OrdersAccessCode",
        "Other", "", "string", "", "", "", "false", "", "false", "Other",
        "Password", "", "string", "", "", "Authentication", "false", "", "false", "Password",
        "Pool Idle Timeout", "", "string", "", "", "", "false", "", "false", "PoolIdleTimeout",
        "Pool Max Size", "", "string", "", "100", "", "false", "", "false", "PoolMaxSize",
        "Pool Min Size", "", "string", "", "1", "", "false", "", "false", "PoolMinSize",
        "Pool Wait Time", "", "string", "", "", "", "false", "", "false", "PoolWaitTime",
        "Products Access Code", "", "string", "", "", "Authentication", "true", "", "false", "ProductsAccessCode",
        "Proxy Auth Scheme", "", "string", "BASIC,DIGEST,NONE,NEGOTIATE,NTLM,PROPRIETARY", "BASIC", "Proxy", "false", "", "false", "ProxyAuthScheme",
        "Proxy Auto Detect", "", "bool", "", "True", "Proxy", "false", "", "false", "ProxyAutoDetect",
        "Proxy Exceptions", "", "string", "", "", "Proxy", "false", "", "false", "ProxyExceptions",
        "Proxy Password", "", "string", "", "", "Proxy", "false", "", "false", "ProxyPassword",
        "Proxy Port", "", "string", "", "80", "Proxy", "false", "", "false", "ProxyPort",
        "Proxy Server", "", "string", "", "", "Proxy", "false", "", "false", "ProxyServer",
        "Proxy SSL Type", "", "string", "AUTO,ALWAYS,NEVER,TUNNEL", "AUTO", "Proxy", "false", "", "false", "ProxySSLType",
        "Proxy User", "", "string", "", "", "Proxy", "false", "", "false", "ProxyUser",
        "Pseudo Columns", "", "string", "", "", "", "false", "", "false", "PseudoColumns",
        "Readonly", "", "bool", "", "false", "", "false", "", "false", "Readonly",
        "RTK", "", "string", "", "", "", "false", "", "false", "RTK",
        "Shop Id", "", "string", "", "", "Authentication", "true", "", "false", "ShopId",
        "SSL Server Cert", "", "string", "", "", "", "false", "", "false", "SSLServerCert",
        "Support Enhanced SQL", "", "bool", "", "true", "", "false", "", "false", "SupportEnhancedSQL",
        "Tables", "", "string", "", "", "Schema", "false", "", "false", "Tables",
        "Timeout", "", "string", "", "60", "", "false", "", "false", "Timeout",
        "Use Connection Pooling", "", "bool", "", "False", "", "false", "", "false", "UseConnectionPooling",
        "Verbosity", "", "string", "", "1", "Logging", "false", "", "false", "Verbosity",
        "Views", "", "string", "", "", "Schema", "false", "", "false", "Views" }.ToArray());
    }

    public static VersionChecker GetLicense()
    {
      return LicenseManager.GetSession();
    }

    /// <summary>
    /// Returns a new array on each call, holding the compact names of the Firewall Password,
    /// Password and Proxy Password rows; renaming one of those rows needs the same change here.
    /// </summary>
    public static String[] GetSecretSettingNames()
    {
      string[] ret = new List<string> {  "FirewallPassword", "Password", "ProxyPassword" }.ToArray();
      return ret;
    }

    /// <summary>
    /// Must stay equal to the default of the Location row in GetConnectionSettings, which repeats
    /// this same path as a literal.
    /// </summary>
    private static String GetDefaultLocationForGMOMakeShop() {
      return "%APPDATA%\\CData\\GMOMakeShop Data Provider\\Schema";
    }

    public static string[] GetSupportedOperators() {
      // Not locked, unlike GetSupportedStatements, so two first calls at once may each build an
      // array, and all of them hold the same six operators. The cached array itself is returned,
      // so a caller that changes its items changes what later calls see.
      if (operators == null) {
        operators = new List<String>{ "=", "AND", ">", ">=", "<=", "<" }.ToArray();
      }
      return operators;
    }

    public static String GetSupportedStatements() {
      // The lock makes the null check and the assignment happen together, so the string is built
      // once.
      lock (thisLock) {
        if (statements == null) {
          // Comma-separated names, with a trailing comma after the last one.
          statements = "select,insert,update,delete,orderby,";
        }
        return statements;
      }
    }
  }
}
