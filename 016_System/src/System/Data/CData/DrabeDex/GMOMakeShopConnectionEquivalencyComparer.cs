/*
 * Decides whether two connections count as the same one by comparing a fixed list of named
 * connection properties pair by pair and returning false at the first difference. On/off flags are
 * converted to bool before comparing. Every other value is read as a string and compared as text,
 * ignoring case. Properties not on this list never affect the result.
 */
using Microsoft.VisualStudio.Data.Services;
using Microsoft.VisualStudio.Data.Services.SupportEntities;
using Microsoft.VisualStudio.Data.Framework;

namespace System.Data.CData.DrabeDex {

  /// <summary>
  /// The data framework calls AreEquivalent with two connections' property sets. It uses the answer
  /// to decide whether the connections are the same.
  /// </summary>
  public class GMOMakeShopConnectionEquivalencyComparer : DataConnectionEquivalencyComparer {
    /// <summary>
    /// Each block below reads the same key from both sets, normalizes the two values the same way
    /// and returns false on a mismatch. Reaching the end means every listed property matched. A
    /// property that fails conversion in the first set stops the comparison with an exception
    /// rather than a false result.
    /// </summary>
    protected override bool AreEquivalent(IVsDataConnectionProperties connectionProperties1, IVsDataConnectionProperties connectionProperties2) {

      // Convert.ToBoolean turns null into false and parses "True"/"true"/"FALSE" as text, so an
      // absent flag and an explicit "False" compare equal. A string that is not a Boolean literal
      // throws FormatException.
      bool autoCache1 = System.Convert.ToBoolean(connectionProperties1["Auto Cache"]);
      bool autoCache2 = System.Convert.ToBoolean(connectionProperties2["Auto Cache"]);
      // Flags are compared only after both sides are converted, so "True" and "true" match here.
      if (autoCache1 != autoCache2) return false;
      // The as cast yields null for any value that is not already a string, so a boxed number or
      // other object on both sides compares as two nulls and counts as equal.
      string cacheConnection1 = connectionProperties1["Cache Connection"] as string;
      string cacheConnection2 = connectionProperties2["Cache Connection"] as string;
      // string.Compare treats two nulls as equal, but null and "" are not equal, so an absent
      // value and an empty one are different connections. OrdinalIgnoreCase compares character
      // codes after case folding, with no culture rules.
      if (string.Compare(cacheConnection1, cacheConnection2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string cacheLocation1 = connectionProperties1["Cache Location"] as string;
      string cacheLocation2 = connectionProperties2["Cache Location"] as string;
      if (string.Compare(cacheLocation1, cacheLocation2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      // Same flag handling as Auto Cache: absent and false are the same.
      bool cacheMetadata1 = System.Convert.ToBoolean(connectionProperties1["Cache Metadata"]);
      bool cacheMetadata2 = System.Convert.ToBoolean(connectionProperties2["Cache Metadata"]);
      if (cacheMetadata1 != cacheMetadata2) return false;
      string cacheProvider1 = connectionProperties1["Cache Provider"] as string;
      string cacheProvider2 = connectionProperties2["Cache Provider"] as string;
      if (string.Compare(cacheProvider1, cacheProvider2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string connectionLifeTime1 = connectionProperties1["Connection Life Time"] as string;
      string connectionLifeTime2 = connectionProperties2["Connection Life Time"] as string;
      // Numeric-looking settings are compared as text, not as numbers. "60" and "060" differ, so
      // two connections with the same effective lifetime can still be reported as different.
      if (string.Compare(connectionLifeTime1, connectionLifeTime2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string firewallPort1 = connectionProperties1["Firewall Port"] as string;
      string firewallPort2 = connectionProperties2["Firewall Port"] as string;
      // A port is text here too, so "8080" and " 8080" differ because the leading space is kept.
      if (string.Compare(firewallPort1, firewallPort2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string firewallServer1 = connectionProperties1["Firewall Server"] as string;
      string firewallServer2 = connectionProperties2["Firewall Server"] as string;
      if (string.Compare(firewallServer1, firewallServer2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string firewallType1 = connectionProperties1["Firewall Type"] as string;
      string firewallType2 = connectionProperties2["Firewall Type"] as string;
      if (string.Compare(firewallType1, firewallType2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string firewallUser1 = connectionProperties1["Firewall User"] as string;
      string firewallUser2 = connectionProperties2["Firewall User"] as string;
      if (string.Compare(firewallUser1, firewallUser2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string location1 = connectionProperties1["Location"] as string;
      string location2 = connectionProperties2["Location"] as string;
      // Location is compared case-insensitively like the other paths, so "C:\Data" and "c:\data"
      // match.
      if (string.Compare(location1, location2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string logfile1 = connectionProperties1["Logfile"] as string;
      string logfile2 = connectionProperties2["Logfile"] as string;
      if (string.Compare(logfile1, logfile2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string maxLogFileSize1 = connectionProperties1["Max Log File Size"] as string;
      string maxLogFileSize2 = connectionProperties2["Max Log File Size"] as string;
      if (string.Compare(maxLogFileSize1, maxLogFileSize2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string maxRows1 = connectionProperties1["Max Rows"] as string;
      string maxRows2 = connectionProperties2["Max Rows"] as string;
      // With Max Rows "100" on one side and "1e2" on the other, Compare returns nonzero and the
      // method returns false.
      if (string.Compare(maxRows1, maxRows2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string memberAuthenticationCode1 = connectionProperties1["Member Authentication Code"] as string;
      string memberAuthenticationCode2 = connectionProperties2["Member Authentication Code"] as string;
      // The access and authentication codes follow the same case-insensitive text rule as every
      // other string property. Values that differ only in letter case count as the same
      // connection.
      if (string.Compare(memberAuthenticationCode1, memberAuthenticationCode2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string membersAccessCode1 = connectionProperties1["Members Access Code"] as string;
      string membersAccessCode2 = connectionProperties2["Members Access Code"] as string;
      if (string.Compare(membersAccessCode1, membersAccessCode2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      // Offline is a flag, so null and false are equal while "true" on one side only returns
      // false.
      bool offline1 = System.Convert.ToBoolean(connectionProperties1["Offline"]);
      bool offline2 = System.Convert.ToBoolean(connectionProperties2["Offline"]);
      if (offline1 != offline2) return false;
      string ordersAccessCode1 = connectionProperties1["Orders Access Code"] as string;
      string ordersAccessCode2 = connectionProperties2["Orders Access Code"] as string;
      if (string.Compare(ordersAccessCode1, ordersAccessCode2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string other1 = connectionProperties1["Other"] as string;
      string other2 = connectionProperties2["Other"] as string;
      if (string.Compare(other1, other2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string poolIdleTimeout1 = connectionProperties1["Pool Idle Timeout"] as string;
      string poolIdleTimeout2 = connectionProperties2["Pool Idle Timeout"] as string;
      // Every pool setting below is compared as text, so the same timeout written differently
      // counts as a difference.
      if (string.Compare(poolIdleTimeout1, poolIdleTimeout2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string poolMaxSize1 = connectionProperties1["Pool Max Size"] as string;
      string poolMaxSize2 = connectionProperties2["Pool Max Size"] as string;
      if (string.Compare(poolMaxSize1, poolMaxSize2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string poolMinSize1 = connectionProperties1["Pool Min Size"] as string;
      string poolMinSize2 = connectionProperties2["Pool Min Size"] as string;
      if (string.Compare(poolMinSize1, poolMinSize2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string poolWaitTime1 = connectionProperties1["Pool Wait Time"] as string;
      string poolWaitTime2 = connectionProperties2["Pool Wait Time"] as string;
      if (string.Compare(poolWaitTime1, poolWaitTime2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string productsAccessCode1 = connectionProperties1["Products Access Code"] as string;
      string productsAccessCode2 = connectionProperties2["Products Access Code"] as string;
      if (string.Compare(productsAccessCode1, productsAccessCode2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string proxyAuthScheme1 = connectionProperties1["Proxy Auth Scheme"] as string;
      string proxyAuthScheme2 = connectionProperties2["Proxy Auth Scheme"] as string;
      if (string.Compare(proxyAuthScheme1, proxyAuthScheme2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      bool proxyAutoDetect1 = System.Convert.ToBoolean(connectionProperties1["Proxy Auto Detect"]);
      bool proxyAutoDetect2 = System.Convert.ToBoolean(connectionProperties2["Proxy Auto Detect"]);
      // Proxy Auto Detect is converted like the other flags.
      if (proxyAutoDetect1 != proxyAutoDetect2) return false;
      string proxyExceptions1 = connectionProperties1["Proxy Exceptions"] as string;
      string proxyExceptions2 = connectionProperties2["Proxy Exceptions"] as string;
      if (string.Compare(proxyExceptions1, proxyExceptions2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string proxyPort1 = connectionProperties1["Proxy Port"] as string;
      string proxyPort2 = connectionProperties2["Proxy Port"] as string;
      if (string.Compare(proxyPort1, proxyPort2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string proxyServer1 = connectionProperties1["Proxy Server"] as string;
      string proxyServer2 = connectionProperties2["Proxy Server"] as string;
      if (string.Compare(proxyServer1, proxyServer2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string proxySSLType1 = connectionProperties1["Proxy SSL Type"] as string;
      string proxySSLType2 = connectionProperties2["Proxy SSL Type"] as string;
      if (string.Compare(proxySSLType1, proxySSLType2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string proxyUser1 = connectionProperties1["Proxy User"] as string;
      string proxyUser2 = connectionProperties2["Proxy User"] as string;
      if (string.Compare(proxyUser1, proxyUser2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string pseudoColumns1 = connectionProperties1["Pseudo Columns"] as string;
      string pseudoColumns2 = connectionProperties2["Pseudo Columns"] as string;
      // Pseudo Columns, Tables and Views are compared as whole strings. Listing the same names in
      // a different order makes the connections differ.
      if (string.Compare(pseudoColumns1, pseudoColumns2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      bool readonly1 = System.Convert.ToBoolean(connectionProperties1["Readonly"]);
      bool readonly2 = System.Convert.ToBoolean(connectionProperties2["Readonly"]);
      // Readonly uses the flag rule: a missing value and "False" are the same setting.
      if (readonly1 != readonly2) return false;
      string rtk1 = connectionProperties1["RTK"] as string;
      string rtk2 = connectionProperties2["RTK"] as string;
      // RTK follows the same text rule as the other string keys.
      if (string.Compare(rtk1, rtk2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string shopId1 = connectionProperties1["Shop Id"] as string;
      string shopId2 = connectionProperties2["Shop Id"] as string;
      if (string.Compare(shopId1, shopId2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string sSLServerCert1 = connectionProperties1["SSL Server Cert"] as string;
      string sSLServerCert2 = connectionProperties2["SSL Server Cert"] as string;
      if (string.Compare(sSLServerCert1, sSLServerCert2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      bool supportEnhancedSQL1 = System.Convert.ToBoolean(connectionProperties1["Support Enhanced SQL"]);
      bool supportEnhancedSQL2 = System.Convert.ToBoolean(connectionProperties2["Support Enhanced SQL"]);
      // Support Enhanced SQL uses the same conversion as the other flags.
      if (supportEnhancedSQL1 != supportEnhancedSQL2) return false;
      string tables1 = connectionProperties1["Tables"] as string;
      string tables2 = connectionProperties2["Tables"] as string;
      if (string.Compare(tables1, tables2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string timeout1 = connectionProperties1["Timeout"] as string;
      string timeout2 = connectionProperties2["Timeout"] as string;
      // Timeout is plain text: "30" and "30 " are different values.
      if (string.Compare(timeout1, timeout2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      bool useConnectionPooling1 = System.Convert.ToBoolean(connectionProperties1["Use Connection Pooling"]);
      bool useConnectionPooling2 = System.Convert.ToBoolean(connectionProperties2["Use Connection Pooling"]);
      // An absent Use Connection Pooling value and a "false" one both become false and match.
      if (useConnectionPooling1 != useConnectionPooling2) return false;
      string verbosity1 = connectionProperties1["Verbosity"] as string;
      string verbosity2 = connectionProperties2["Verbosity"] as string;
      if (string.Compare(verbosity1, verbosity2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      string views1 = connectionProperties1["Views"] as string;
      string views2 = connectionProperties2["Views"] as string;
      // Views is the last key read, and only the final return can report equivalence.
      if (string.Compare(views1, views2, StringComparison.OrdinalIgnoreCase) != 0) return false;
      // Reached only when none of the checks above returned early.
      return true;
    }
  }
}
