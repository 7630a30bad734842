/*
 * Supplies empty virtual handlers for the shell events declared here, so a subclass overrides only
 * those it needs and the rest do nothing.
 */
using System;

namespace nsoftware.IPWorksSSH
{
public abstract class DefaultESShellEvents : IESShellEvents
{
    /// <summary>
    /// Static, so one array is shared by every instance and subclass.
    /// </summary>
    internal static char[] CharBuffer;

    public virtual void FireConnected(int statusCode, String description) { }
    public virtual void FireConnectionStatus(String connectionEvent, int statusCode, String description) { }
    public virtual void FireDisconnected(int statusCode, String description) { }
    public virtual void FireError(int errorCode, String description) { }
    public virtual void FireSSHCustomAuth(String[] packet) { }
    /// <summary>
    /// The empty default leaves response untouched, so the caller's initial contents stand.
    /// </summary>
    public virtual void FireSSHKeyboardInteractive(String name, String instructions, String prompt, String[] response, bool echoResponse) { }
    /// <summary>
    /// Without an override, accept stays as the caller set it.
    /// </summary>
    public virtual void FireSSHServerAuthentication(byte[] hostKey, String fingerprint, String keyAlgorithm, String certSubject, String certIssuer, String status, bool[] accept) { }
    public virtual void FireSSHStatus(String message) { }
    public virtual void FireStderr(byte[] text) { }
    public virtual void FireStdout(byte[] text) { }
}
}
