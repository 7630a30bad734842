/*
 * Gives a base for IESFTPServerEvents handlers in which every callback is an empty virtual method,
 * so a subclass overrides only the events it needs and the rest do nothing. The class is abstract,
 * so it must be subclassed before an instance can be passed anywhere.
 */
namespace nsoftware.IPWorksSSH {
  public abstract class DefaultESFTPServerEvents : IESFTPServerEvents {
    public virtual void FireConnected(string connectionId, int statusCode, string description) {}
    /// <summary>
    /// The accept array is a writable slot: the handler gets the array reference, so a value stored
    /// in an element is seen by the caller after return. This default stores nothing, so the
    /// caller's initial value stands.
    /// </summary>
    public virtual void FireConnectionRequest(string address, int port, bool[] accept) {}
    public virtual void FireDirCreate(string connectionId, string user, string path, int fileType, long fileSize, string fileOwner, string fileGroup, int filePermissions, long fileATime, long fileCreateTime, long fileMTime, int fileAttribBits, int fileAttribBitsValid, string otherAttributes, int[] statusCode) {}
    public virtual void FireDirList(string connectionId, string user, string path, int[] statusCode) {}
    public virtual void FireDirRemove(string connectionId, string user, string path, int[] statusCode) {}
    public virtual void FireDisconnected(string connectionId, int statusCode, string description) {}
    public virtual void FireError(string connectionId, int errorCode, string description) {}
    public virtual void FireFileClose(string connectionId, string user, string path, string handle, int[] statusCode) {}
    /// <summary>
    /// Both handle and statusCode are output slots in the same way. An override that opens a file
    /// can set handle[0] for the caller. The empty default leaves both as the caller filled them.
    /// </summary>
    public virtual void FireFileOpen(string connectionId, string user, string path, int desiredAccess, int flags, int fileType, long fileSize, string fileOwner, string fileGroup, int filePermissions, long fileATime, long fileCreateTime, long fileMTime, int fileAttribBits, int fileAttribBitsValid, string otherAttributes, string[] handle, int[] statusCode) {}
    public virtual void FireFileRead(string connectionId, string user, string handle, long fileOffset, int length, int[] statusCode) {}
    public virtual void FireFileRemove(string connectionId, string user, string path, int[] statusCode) {}
    public virtual void FireFileRename(string connectionId, string user, string path, string newPath, int flags, int[] statusCode) {}
    public virtual void FireFileWrite(string connectionId, string user, string handle, long fileOffset, int[] statusCode) {}
    /// <summary>
    /// Every attribute after flags is an output array. An override sets only the elements it knows,
    /// and any element it skips keeps whatever the caller put there.
    /// </summary>
    public virtual void FireGetAttributes(string connectionId, string user, string path, int flags, int[] fileType, long[] fileSize, string[] fileOwner, string[] fileGroup, int[] filePermissions, long[] fileATime, long[] fileCreateTime, long[] fileMTime, int[] fileAttribBits, int[] fileAttribBitsValid, string[] otherAttributes, int[] statusCode) {}
    public virtual void FireResolvePath(string connectionId, string user, string originalPath, int controlFlags, string[] realPath, int[] statusCode) {}
    public virtual void FireSetAttributes(string connectionId, string user, string path, int fileType, long fileSize, string fileOwner, string fileGroup, int filePermissions, long fileATime, long fileCreateTime, long fileMTime, int fileAttribBits, int fileAttribBitsValid, string otherAttributes, int[] statusCode) {}
    public virtual void FireSSHStatus(string connectionId, string message) {}
    /// <summary>
    /// An override can write accept, partialSuccess, availableMethods and homeDir, while
    /// keyAlgorithm is input only. Left unoverridden, the authentication result is whatever the
    /// caller preset in accept.
    /// </summary>
    public virtual void FireSSHUserAuthRequest(string connectionId, string user, string service, string authMethod, string authParam, bool[] accept, bool[] partialSuccess, string[] availableMethods, string[] homeDir, string keyAlgorithm) {}
  }
}
