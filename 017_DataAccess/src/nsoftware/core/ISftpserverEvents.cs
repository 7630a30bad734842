namespace nsoftware.core {
	/// <summary>
	/// SFTP server callbacks keyed by connection id and, for file-system operations, also by user.
	/// Each file-system callback takes an int[] statusCode, and several take further arrays
	/// (realPath, handle, the attribute outputs). The handler writes its results into those arrays
	/// and the firing code reads them back after the call. The connection, SSH status and user-auth
	/// callbacks are declared here directly rather than inherited from an SSH interface.
	/// </summary>
	public interface ISftpserverEvents {
		void FireConnectionRequest(string address, int port, bool[] accept);
		void FireConnected(string connectionId, int statusCode, string description);
		void FireDisconnected(string connectionId, int statusCode, string description);
		void FireError(string connectionId, int errorCode, string description);
		void FireSSHStatus(string connectionId, string message);

		/// <summary>
		/// accept, partialSuccess, availableMethods and homeDir are arrays the handler can write
		/// into, and the firing code reads them after the call returns.
		/// </summary>
		void FireSSHUserAuthRequest(string connectionId, string user, string service, string authMethod, string authParam,
			bool[] accept, bool[] partialSuccess, string[] availableMethods, string[] homeDir, string keyAlgorithm);

		/// <summary>
		/// The handler writes the mapped path into realPath and a result into statusCode;
		/// originalPath and controlFlags are inputs only.
		/// </summary>
		void FireResolvePath(string connectionId, string user, string originalPath, int controlFlags,
			string[] realPath, int[] statusCode);

		/// <summary>
		/// Every attribute parameter after flags is an output array for the handler to fill, and
		/// statusCode comes last.
		/// </summary>
		void FireGetAttributes(string connectionId, string user, string path, int flags, int[] fileType, long[] fileSize,
			string[] fileOwner, string[] fileGroup, int[] filePermissions, long[] fileATime, long[] fileCreateTime,
			long[] fileMTime, int[] fileAttribBits, int[] fileAttribBitsValid, string[] otherAttributes, int[] statusCode);

		/// <summary>
		/// The same attributes arrive here as plain inputs; statusCode is the only writable
		/// parameter.
		/// </summary>
		void FireSetAttributes(string connectionId, string user, string path, int fileType, long fileSize,
			string fileOwner, string fileGroup, int filePermissions, long fileATime, long fileCreateTime,
			long fileMTime, int fileAttribBits, int fileAttribBitsValid, string otherAttributes, int[] statusCode);

		void FireDirList(string connectionId, string user, string path, int[] statusCode);

		/// <summary>
		/// Takes the same inputs as FireSetAttributes, with statusCode again the only array.
		/// </summary>
		void FireDirCreate(string connectionId, string user, string path, int fileType, long fileSize,
			string fileOwner, string fileGroup, int filePermissions, long fileATime, long fileCreateTime,
			long fileMTime, int fileAttribBits, int fileAttribBitsValid, string otherAttributes, int[] statusCode);

		void FireDirRemove(string connectionId, string user, string path, int[] statusCode);

		/// <summary>
		/// Besides the access, flags and attribute inputs, the handler writes a handle string into
		/// handle; the read, write and close callbacks later receive a handle as a plain string.
		/// </summary>
		void FireFileOpen(string connectionId, string user, string path, int desiredAccess, int flags, int fileType,
			long fileSize, string fileOwner, string fileGroup, int filePermissions, long fileATime, long fileCreateTime,
			long fileMTime, int fileAttribBits, int fileAttribBitsValid, string otherAttributes,
			string[] handle, int[] statusCode);

		/// <summary>
		/// Receives the handle, offset and length, but no data buffer is passed.
		/// </summary>
		void FireFileRead(string connectionId, string user, string handle, long fileOffset, int length, int[] statusCode);

		/// <summary>
		/// Receives the handle and offset, but no length and no data.
		/// </summary>
		void FireFileWrite(string connectionId, string user, string handle, long fileOffset, int[] statusCode);

		void FireFileRename(string connectionId, string user, string path, string newPath, int flags, int[] statusCode);

		void FireFileRemove(string connectionId, string user, string path, int[] statusCode);

		/// <summary>
		/// Receives both the path and the handle of the file.
		/// </summary>
		void FireFileClose(string connectionId, string user, string path, string handle, int[] statusCode);
	}
}
