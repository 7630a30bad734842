/*
 * Logs a user on through the Win32 LogonUser call and impersonates the resulting token on the
 * calling thread until UndoImpersonation or the finalizer reverts it. Impersonate first reverts
 * any earlier impersonation, then keeps the token handle and the impersonation context in fields
 * that UndoImpersonation later releases.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace DataAccess
{
internal sealed class ImpersonationHelper
{
	[DllImport("advapi32.dll", SetLastError = true)]
	public static extern bool LogonUser(  String lpszUsername, String lpszDomain, String lpszPassword,
        int dwLogonType,  int dwLogonProvider,  out IntPtr phToken);

    [DllImport("kernel32.dll",
                CharSet=CharSet.Auto)]
    internal static extern bool CloseHandle(IntPtr handle);

    private IntPtr      _tokenHandle = IntPtr.Zero;
    private WindowsImpersonationContext _wic = null;

	public ImpersonationHelper()
	{
	}

	//
    // Starts the impersonation with the given credentials.
	//
	internal void Impersonate ( String username, String password )
	{		
		UndoImpersonation();

		String shortDomain = System.Net.Dns.GetHostName();
		// Example: "CORP\\alice" gives domain "CORP" and user "alice"; a name without a backslash
		// keeps the local host name as the domain.
		int separatorIndex = username.IndexOf("\\");
		if (separatorIndex > -1)
		{
			shortDomain = username.Substring(0, separatorIndex);
			username = username.Substring(separatorIndex + 1);
		}

		// Call LogonUser to obtain a handle to an access token. 
		bool returnValue = LogonUser( username, shortDomain, password,
			LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT, out _tokenHandle );
		

		// A zero token handle means the logon failed and ends in NativeErrorException, with no
		// impersonation active.
		if ( _tokenHandle != IntPtr.Zero ) 
        {
			_wic =  WindowsIdentity.Impersonate(_tokenHandle);
		} 
		else 
        {
			throw new NativeErrorException();
		}
	}
	
	//
    // Reverts the impersonation.
    //
	~ImpersonationHelper()
	{
        UndoImpersonation();
	}

	internal void UndoImpersonation()
	{
		if (_wic != null)
		{
			_wic.Undo();
			_wic = null;
		}

		// The context is undone before the token it was created from is closed, and both fields
		// are reset so a second call does nothing.
		if ( _tokenHandle != IntPtr.Zero )
		{
			CloseHandle( _tokenHandle );
			_tokenHandle = IntPtr.Zero;
		}
	}
	//
    // Logon constants.
    //
    private const int LOGON32_PROVIDER_DEFAULT    = 0;
	private const int LOGON32_LOGON_NETWORK = 3;

}
}
