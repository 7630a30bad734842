/*
 * Holds a compile-time build string constant that identifies this provider and is hidden from COM.
 */
using System.Runtime.InteropServices;

namespace App.Messaging {
  [ComVisible(false)]
  internal class ProviderIdentity {
    internal const string ProviderBuildString = "CData CoreCLR Provider for GMO MakeShop 2019J [Build 7040]";
  }
}
