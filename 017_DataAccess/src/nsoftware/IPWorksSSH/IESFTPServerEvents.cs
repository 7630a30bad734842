/*
 * Declares the callbacks for an SFTP server. Every file-system callback starts with connectionId
 * and user, so one receiver can serve many clients and tell them apart. Each operation callback
 * takes a statusCode array that the receiver fills to report the result back to the server.
 * Callbacks that need more data use arrays too: handle from FileOpen, attribute arrays from
 * GetAttributes and realPath from ResolvePath. ConnectionRequest and SSHUserAuthRequest decide,
 * through their accept arrays, whether a client gets in.
 */
namespace nsoftware.IPWorksSSH {
	public interface IESFTPServerEvents {
		void FireConnected(string connectionId, int statusCode, string description);
		/// <summary>
		/// Has no connectionId yet; the receiver sees only address and port, and sets accept to
		/// admit or refuse the client.
		/// </summary>
		void FireConnectionRequest(string address, int port, bool[] accept);
		/// <summary>
		/// Attributes come as separate parameters; fileAttribBitsValid sits next to fileAttribBits,
		/// and anything else is packed into otherAttributes.
		/// </summary>
		void FireDirCreate(string connectionId, string user, string path, 
			int fileType, long fileSize, string fileOwner, string fileGroup, 
			int filePermissions, long fileATime, long fileCreateTime, 
			long fileMTime, int fileAttribBits, int fileAttribBitsValid, 
			string otherAttributes, int[] statusCode);
		void FireDirList(string connectionId, string user, string path, 
			int[] statusCode);
		void FireDirRemove(string connectionId, string user, string path, 
			int[] statusCode);
		void FireDisconnected(string connectionId, int statusCode, string description);
		void FireError(string connectionId, int errorCode, string description);
		void FireFileClose(string connectionId, string user, string path, 
			string handle, int[] statusCode);
		/// <summary>
		/// handle is an array the receiver fills with a string the client later passes back.
		/// FileRead, FileWrite and FileClose identify the file by that handle, not by path.
		/// </summary>
		void FireFileOpen(string connectionId, string user, string path, 
			int desiredAccess, int flags, int fileType, long fileSize,
			string fileOwner, string fileGroup, int filePermissions, 
			long fileATime, long fileCreateTime, long fileMTime, 
			int fileAttribBits, int fileAttribBitsValid, string otherAttributes,
			string[] handle, int[] statusCode);
		/// <summary>
		/// The receiver learns offset and length but gets no buffer parameter in this signature.
		/// </summary>
		void FireFileRead(string connectionId, string user, string handle, 
			long fileOffset, int length, int[] statusCode);
		void FireFileRemove(string connectionId, string user, string path, 
			int[] statusCode);
		void FireFileRename(string connectionId, string user, string path, string newPath, 
			int flags, int[] statusCode);
		void FireFileWrite(string connectionId, string user, string handle, 
			long fileOffset, int[] statusCode);
		/// <summary>
		/// Every attribute is an array so the receiver can write values back. flags is the only
		/// extra input besides connection, user and path.
		/// </summary>
		void FireGetAttributes(string connectionId, string user, string path, 
			int flags, int[] fileType, long[] fileSize, string[] fileOwner, 
			string[] fileGroup, int[] filePermissions, long[] fileATime, 
			long[] fileCreateTime, long[] fileMTime, int[] fileAttribBits, 
			int[] fileAttribBitsValid, string[] otherAttributes, int[] statusCode);
		/// <summary>
		/// realPath is an array the receiver fills with the resolved form of originalPath;
		/// statusCode reports success or failure.
		/// </summary>
		void FireResolvePath(string connectionId, string user, string originalPath,
			int controlFlags, string[] realPath, int[] statusCode);
		void FireSetAttributes(string connectionId, string user, string path, 
			int fileType, long fileSize, string fileOwner, string fileGroup, 
			int filePermissions, long fileATime, long fileCreateTime, 
			long fileMTime, int fileAttribBits, int fileAttribBitsValid, 
			string otherAttributes, int[] statusCode);
		void FireSSHStatus(string connectionId, string message);
		/// <summary>
		/// The receiver writes back accept, partialSuccess, availableMethods and homeDir through
		/// arrays. authParam and keyAlgorithm are inputs describing the attempt.
		/// </summary>
		void FireSSHUserAuthRequest(string connectionId, string user, string service, 
			string authMethod, string authParam, bool[] accept, bool[] partialSuccess, 
			string[] availableMethods, string[] homeDir, string keyAlgorithm);


	}
}
