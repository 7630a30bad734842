namespace App.Messaging { 
	using System;
	using System.IO;
	using System.Net;

	/// <summary> Provides read and write access to HTTP(S) files.
	/// </summary>
	internal sealed partial class HttpFileSystem : FileService {

		/// <summary>
		/// Mode letters decide the action: 'w' writes through a POST stream, and otherwise a GET
		/// response stream is returned. 'r' with 'w', or '+', throws.
		/// </summary>
		public Stream OpenRead(String name, String mode, bool shared) {
			if (mode.IndexOf('w') >= 0 && mode.IndexOf('r') >= 0) {
				throw new NotSupportedException("Can't read and write to HTTP files at the same time");
			}
			if (mode.IndexOf('+') >= 0) {
				throw new NotSupportedException("Appending to HTTP files not supported at this time");
			}
			var req = (HttpWebRequest)WebRequest.Create(name);
			// Sends the process's default credentials with the request.
			req.UseDefaultCredentials = true;

			if (mode.IndexOf('w') >= 0) {
				return new PostRequestStream(req);
			}
			// The GET is sent here, and a non-success status throws WebException from GetResponse.
			var resp = (HttpWebResponse) req.GetResponse();
			return resp.GetResponseStream();
		}

		/// <summary>
		/// Not supported for HTTP Access.
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// </exception>
		public void Move(String source, String target) {
			throw new NotSupportedException("Move() not supported for HTTP access");
		}

		/// <summary>
		/// Not supported for HTTP Access.
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// </exception>
		public void Delete(String name) {
			throw new NotSupportedException("Delete() not supported for HTTP access");
		}

		/// <summary>
		/// Not supported for HTTP Access.
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// </exception>
		public void CreateDirectory(String name) {
			throw new NotSupportedException("CreateDir() not supported for HTTP access");
		}

		/// <summary>
		/// Returns the base name (file name) portion of the path in the parameter.
		/// </summary>
		public String GetFileName(String name) {
			var file = new Uri(name);
			return Path.GetFileName(file.AbsolutePath);
		}

		/// <summary>
		/// Not supported for HTTP Access.
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// </exception> 
		public long GetFileSize(String name) {
			throw new NotSupportedException("GetLastModified() not supported for HTTP access");
		}

		/// <summary>
		/// Opens the specified file for writing with <code>mode[w OR a]</code>
		/// </summary>
		public Stream OpenWrite(String name, String mode, bool shared) {
			// Adds 'w', so a mode already containing 'r' is rejected.
			return OpenRead(name, mode + "w", shared);
		}


	}
}
