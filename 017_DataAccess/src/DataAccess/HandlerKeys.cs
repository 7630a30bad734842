/*
 * Declares platform-invoke bindings for the Remote Access Service functions that dial, enumerate,
 * inspect and edit phonebook entries and connections. Most functions are bound twice: once to
 * rasapi32.dll for desktop Windows and once to coredll.dll for Windows CE. A trailing 2 in a
 * method name does not tell which library it binds to, because for some functions the rasapi32
 * binding carries it and for others the coredll one does, so read the DllImport attribute instead.
 * The two RasDial wrappers at the end take the notifier as object and cast it to the delegate or
 * the IntPtr overload.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace DataAccess
{
  /// <summary>
  /// Hides the class from editor code completion only and has no effect at runtime. CharSet.Auto on
  /// the imports below marshals strings as Unicode on NT-based Windows and on Windows CE.
  /// </summary>
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
  internal sealed class HandlerKeys
  {
    /// <summary>
    /// This overload takes a delegate and is bound only to rasapi32.dll. The delegate becomes a
    /// native callback that RAS calls asynchronously, so the caller must keep it referenced until
    /// dialing ends. RAS requires the handle in p5 to be zero on entry, and p5 receives the new
    /// connection handle.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasDial", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasDial(System.IntPtr p0, string p1, System.IntPtr p2, int p3, System.Delegate p4, ref System.IntPtr p5);
    /// <summary>
    /// This is the same export from coredll.dll with the notifier passed as a raw handle.
    /// RasDialHandle calls it on Windows CE.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint="RasDial", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasDial(System.IntPtr p0, string p1, System.IntPtr p2, int p3, System.IntPtr p4, ref System.IntPtr p5);
    /// <summary>
    /// This is the rasapi32.dll counterpart of the IntPtr overload above, which RasDialHandle calls
    /// on every platform other than Windows CE.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasDial", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasDial2(System.IntPtr p0, string p1, System.IntPtr p2, int p3, System.IntPtr p4, ref System.IntPtr p5);
    /// <summary>
    /// For hang-up the suffixed name is the desktop binding and the plain name is the Windows CE
    /// one. RasGetErrorString below has the reverse pairing.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasHangUp", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasHangUp2(System.IntPtr p0);
    [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint="RasHangUp", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasHangUp(System.IntPtr p0);
    /// <summary>
    /// p1 is a caller-allocated buffer and p2 is its length in characters. The message is written
    /// into that array, so size the array before the call.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasGetErrorString", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasGetErrorString(int p0, char[] p1, [System.Runtime.InteropServices.InAttribute()] int p2);
    [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint="RasGetErrorString", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasGetErrorString2(int p0, char[] p1, [System.Runtime.InteropServices.InAttribute()] int p2);
    /// <summary>
    /// This follows the usual RAS sizing protocol. p0 points to an array whose first element has
    /// its size field set, and p1 carries the buffer size in bytes. When the buffer is too small,
    /// p1 receives the size needed, and p2 receives the number of entries written.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasEnumConnections", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasEnumConnections(System.IntPtr p0, ref int p1, out int p2);
    [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint="RasEnumConnections", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasEnumConnections2(System.IntPtr p0, ref int p1, out int p2);
    /// <summary>
    /// This uses the same size-in, size-out and count-out protocol as RasEnumConnections.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasEnumDevices", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasEnumDevices2(System.IntPtr p0, ref int p1, out int p2);
    [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint="RasEnumDevices", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasEnumDevices(System.IntPtr p0, ref int p1, out int p2);
    /// <summary>
    /// p1 points to unmanaged memory holding a status structure whose size field must be filled in
    /// first. The call writes into that memory, not into a managed object.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasGetConnectStatus", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasGetConnectStatus2(System.IntPtr p0, System.IntPtr p1);
    [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint="RasGetConnectStatus", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasGetConnectStatus(System.IntPtr p0, System.IntPtr p1);
    /// <summary>
    /// p1 is an event handle and p2 holds flags that select which connect or disconnect changes
    /// signal it.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasConnectionNotification", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasConnectionNotification(System.IntPtr p0, System.IntPtr p1, int p2);
    [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint="RasConnectionNotification", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasConnectionNotification2(System.IntPtr p0, System.IntPtr p1, int p2);
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasGetCredentials", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasGetCredentials(string p0, string p1, System.IntPtr p2);
    [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint="RasGetCredentials", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasGetCredentials2(string p0, string p1, System.IntPtr p2);
    /// <summary>
    /// This uses the same buffer-size and entry-count protocol as the enumeration calls.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasGetAutodialAddress", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasGetAutodialAddress(string p0, int p1, System.IntPtr p2, ref int p3, out int p4);
    [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint="RasGetAutodialAddress", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasGetAutodialAddress2(string p0, int p1, System.IntPtr p2, ref int p3, out int p4);
    /// <summary>
    /// The bool parameter marshals as a four-byte Win32 BOOL. p2 receives whether a saved password
    /// was returned.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasGetEntryDialParams", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasGetEntryDialParams(string p0, System.IntPtr p1, ref bool p2);
    [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint="RasGetEntryDialParams", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasGetEntryDialParams2(string p0, System.IntPtr p1, ref bool p2);
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasSetEntryDialParams", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasSetEntryDialParams(string p0, System.IntPtr p1, bool p2);
    [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint="RasSetEntryDialParams", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasSetEntryDialParams2(string p0, System.IntPtr p1, bool p2);
    /// <summary>
    /// RasStatistics is passed by reference so the native side fills the caller's struct in place.
    /// Set its size field before the call.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasGetConnectionStatistics", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasGetConnectionStatistics2(System.IntPtr p0, ref RasStatistics p1);
    [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint="RasGetConnectionStatistics", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasGetConnectionStatistics(System.IntPtr p0, ref RasStatistics p1);
    /// <summary>
    /// p0 is reserved and p1 names the phonebook. The remaining parameters follow the enumeration
    /// sizing protocol.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasEnumEntries", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasEnumEntries2(string p0, string p1, System.IntPtr p2, ref int p3, out int p4);
    [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint="RasEnumEntries", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasEnumEntries(string p0, string p1, System.IntPtr p2, ref int p3, out int p4);
    /// <summary>
    /// p2 may be zero to ask only for the required size, which comes back through p3.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasGetEntryProperties", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasGetEntryProperties(string p0, string p1, System.IntPtr p2, ref int p3, int p4, int p5);
    [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint="RasGetEntryProperties", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasGetEntryProperties2(string p0, string p1, System.IntPtr p2, ref int p3, int p4, int p5);
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasSetEntryProperties", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasSetEntryProperties2(string p0, string p1, System.IntPtr p2, int p3, System.IntPtr p4, int p5);
    [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint="RasSetEntryProperties", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasSetEntryProperties(string p0, string p1, System.IntPtr p2, int p3, System.IntPtr p4, int p5);
    /// <summary>
    /// The call returns zero when the name can be used in the phonebook. A nonzero code reports an
    /// invalid name or one that already exists.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasValidateEntryName", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasValidateEntryName(string p0, string p1);
    [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint="RasValidateEntryName", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasValidateEntryName2(string p0, string p1);
    [System.Runtime.InteropServices.DllImportAttribute("rasapi32.dll", EntryPoint="RasDeleteEntry", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasDeleteEntry2(string p0, string p1);
    [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint="RasDeleteEntry", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasDeleteEntry(string p0, string p1);
    /// <summary>
    /// The dialing dialog has only a rasdlg.dll binding, and nothing in this class checks the
    /// platform before it is called. p3 is the dialog parameter structure, passed by reference.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("rasdlg.dll", EntryPoint="RasDialDlg", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal extern static int RasDialDlg(string p0, string p1, string p2, ref LayoutMetrics p3);
    /// <summary>
    /// A plain mutable holder for a position, a length and an IRowCursor context. Its fields stay
    /// zero and null until they are assigned.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class DialState
    {
      internal int Position;
      internal int Length;
      internal IRowCursor Context;
    }
    /// <summary>
    /// Chosen when the notifier is a callback delegate. The cast throws InvalidCastException for an
    /// object that is not a delegate, while null passes through as a null callback. The call always
    /// reaches the rasapi32.dll overload, whatever the platform, because no coredll.dll overload
    /// takes a delegate.
    /// </summary>
    internal static int RasDialDelegate(System.IntPtr extensions, string phonebook, System.IntPtr dialParams, int notifierType, object notifier, ref System.IntPtr connection)
    {
      return RasDial(extensions, phonebook, dialParams, notifierType, (System.Delegate)notifier, ref connection);
    }
    /// <summary>
    /// Chosen when the notifier is a window or event handle boxed as IntPtr; unboxing any other
    /// type throws InvalidCastException. This calls the IntPtr overload bound to coredll.dll on
    /// Windows CE and the one bound to rasapi32.dll elsewhere.
    /// </summary>
    internal static int RasDialHandle(System.IntPtr extensions, string phonebook, System.IntPtr dialParams, int notifierType, object notifier, ref System.IntPtr connection)
    {
      if (System.Environment.OSVersion.Platform == System.PlatformID.WinCE)
      {
        // Unboxing a null notifier throws NullReferenceException in either branch. A handle-based
        // dial therefore needs a boxed IntPtr, even when the handle is zero.
        return RasDial(extensions, phonebook, dialParams, notifierType, (System.IntPtr)notifier, ref connection);
      }
      return RasDial2(extensions, phonebook, dialParams, notifierType, (System.IntPtr)notifier, ref connection);
    }
  }
}
