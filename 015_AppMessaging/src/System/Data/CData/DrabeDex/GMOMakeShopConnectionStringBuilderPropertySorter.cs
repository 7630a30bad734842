/*
 * Supplies an expandable converter that lists an object's properties in a fixed order for property
 * grids. GetProperties fetches the descriptors filtered by the passed attributes, then sorts them
 * by the name list so that related settings appear together.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace System.Data.CData.DrabeDex {
  /// <summary>
  /// A custom type converter that is used to sort the properties of the GMOMakeShopConnectionStringBuilder.
  /// </summary>
  public class GMOMakeShopConnectionStringBuilderPropertySorter : ExpandableObjectConverter {
    /// <summary>
    /// Returning true tells the designer to call GetProperties, so the object can be expanded into
    /// its properties.
    /// </summary>
    public override bool GetPropertiesSupported(ITypeDescriptorContext context) {
      return true;
    }

    /// <summary>
    /// Enumerates the connection string properties in a custom order.
    /// </summary>
    public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes) {
      // Sort puts the properties named in the array first, in array order; any property not in the
      // list follows, sorted by name.
      return TypeDescriptor.GetProperties(value, attributes).Sort(new string[]{
      
        "MemberAuthenticationCode",
        "MembersAccessCode",
        "OrdersAccessCode",
        "Password",
        "ProductsAccessCode",
        "ShopId",
      
        "AutoCache",
        "CacheConnection",
        "CacheLocation",
        "CacheMetadata",
        "CacheProvider",
        "Offline",
        "FirewallType",
        "FirewallServer",
        "FirewallUser",
        "FirewallPassword",
        "FirewallPort",
        "Logfile",
        "MaxLogFileSize",
        "Verbosity",
        "ConnectionLifeTime",
        "MaxRows",
        "Other",
        "PoolIdleTimeout",
        "PoolMaxSize",
        "PoolMinSize",
        "PoolWaitTime",
        "PseudoColumns",
        "Readonly",
        "RTK",
        "SSLServerCert",
        "SupportEnhancedSQL",
        "Timeout",
        "UseConnectionPooling",
        "ProxyAutoDetect",
        "ProxyServer",
        "ProxyAuthScheme",
        "ProxyUser",
        "ProxyPassword",
        "ProxyPort",
        "ProxySSLType",
        "ProxyExceptions",
      
        "Location",
        "Tables",
        "Views"
      });
    }
  }

}
