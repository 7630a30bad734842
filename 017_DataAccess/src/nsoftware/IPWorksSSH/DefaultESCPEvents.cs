/*
 * Implements every IESCPEvents callback as an empty virtual method, so a subclass overrides only
 * the connection, transfer, error or SSH events it needs and the rest are silently ignored. No
 * state is kept and no call order is enforced here; whatever raises these events decides when each
 * runs.
 */
namespace nsoftware.IPWorksSSH { public abstract partial class DefaultESCPEvents : IESCPEvents { 
    public virtual void FireConnected(int statusCode, string description){}
    public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description){}
    public virtual void FireDisconnected(int statusCode, string description){}
    public virtual void FireEndTransfer(int direction, string localFile, string remoteFile, string remotePath){}
    public virtual void FireError(int errorCode, string description, string localFile, string remoteFile, string remotePath){}
    public virtual void FireSSHCustomAuth(string[] packet){}
    public virtual void FireSSHKeyboardInteractive(string name, string instructions, string prompt, string[] response, bool echoResponse){}
    /// <summary>
    /// The default body never writes to accept, so whatever value the caller put there stays
    /// unchanged unless an override sets it.
    /// </summary>
    public virtual void FireSSHServerAuthentication(byte[] hostKey, string fingerprint, string keyAlgorithm, string certSubject, string certIssuer, string status, bool[] accept){}
    public virtual void FireSSHStatus(string message){}
    public virtual void FireStartTransfer(int direction, string localFile, string remoteFile, string remotePath, string[] filePermissions){}
    public virtual void FireTransfer(int direction, string localFile, string remoteFile, string remotePath, long bytesTransferred, int percentDone, byte[] text){}
    /// <summary>
    /// Being protected, this constructor is reachable only from derived classes.
    /// </summary>
    protected DefaultESCPEvents(){}
}}
