using System;
namespace App.Messaging {
    /// <summary>
    /// Counts bytes moved through one transfer and owns the local file streams it opens itself.
    /// </summary>
    internal sealed class FileTransfer : ProgressTracker {
		// bytes counter - provide total # of bytes read / wrote to date
        internal long bytesTransferred;

        // stream to write received data to
        internal ByteStream Output;
        /// <summary>
        /// True only when the output file was opened here, so FlushStreams closes it without being
        /// forced.
        /// </summary>
        internal bool ownsLocalFile;

        // stream to read data to send from
        internal ByteStream Input;
        /// <summary>
        /// True only when the input came from a local path, so FlushStreams closes it without being
        /// forced.
        /// </summary>
        internal bool sourceIsLocal;

		internal int Status;

		internal int Mode;
		
		internal bool Completed;

		internal string Tag = "";

		internal string Comment = "";
		
		// file name
		internal string FileName = "";
		
		// file - last modified date
		internal string LastModified = "";

        internal FileTransfer(int mode){
            Mode = mode;
        }
        /// <summary>
        /// A given stream wins over the directory. With no stream, an empty directory or an empty
        /// FileName, Output stays unset and nothing is written.
        /// </summary>
        public void Attach(string directory, ByteStream stream, bool overwrite){
            // filename and streams are mutually exclusive
            // pick the stream if it is specified - else use the filename
            if (stream != null){
                ownsLocalFile = false;
                this.Output = stream;
            }
            else {
                if ((!(directory == null)) && (directory.Length > 0) && (!(this.FileName == null)) && (this.FileName.Length > 0)) {
                    ownsLocalFile = true;
                    // Adds a trailing slash so the file name is joined under the directory, not
                    // appended to its last segment.
                    if (!(directory.EndsWith("/"))){
                        directory = (directory + "/");
                    }
                    string baseFolder = System.IO.Path.GetFullPath(directory);
                    string targetPath = System.IO.Path.GetFullPath(directory + this.FileName);
                    // The resolved target must lie strictly inside the directory. A name such as
                    // "../x" that escapes it, or that resolves to the directory itself, is
                    // refused.
                    if ((targetPath.Length <= baseFolder.Length) || (!(targetPath.StartsWith(baseFolder, StringComparison.Ordinal)))){
                        throw new CodedException("Invalid file name: " + this.FileName);
                    }
                    // Refuses to replace an existing file unless overwrite is set.
                    if ((!(overwrite)) && new FileHandle(directory + this.FileName).Exists()){
                        throw new CodedException(613, "LocalFile exists and Overwrite is set to False.");
                    }
                    try {
                        this.Output = (ByteStream)(System.IO.Stream)new BufferedOutput((System.IO.Stream)new FileOutputStream(directory + this.FileName));
                    }
                    catch (System.IO.IOException ex){
                        throw new CodedException(ex);
                    }
                }
            }
        }
		/// <summary>
		/// With a stream and no name, the transfer is called "unnamedfile". With a local path, the
		/// name and modification time come from the file on disk.
		/// </summary>
		public void SetSource(string path, ByteStream stream, string name){
			// filename and streams are mutually exclusive
			// pick the stream if it is specified - else use the filename
			if (stream != null){
				sourceIsLocal = false;
				Input = stream;
				if ((!(name == null)) && (name.Length > 0)){
					FileName = name;
				}
				else {
					FileName = "unnamedfile";
				}
			}
			else {
				if ((!(path == null)) && (path.Length > 0)){
					sourceIsLocal = true;
					Input = (ByteStream)(System.IO.Stream)new BufferedInput((System.IO.Stream)new FileInputStream(path));
					
					// set file name and last modified from the file on disk
					System.IO.FileInfo info = new System.IO.FileInfo(path);
					FileName = info.Name;
					LastModified = CommandEncoder.Format(info.LastWriteTime, "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'");
				}
			}
			
			// these happen independent of whether streams or file is being read
			if (Input != null) {
				// The progress total is the input length, taken whichever way the input was given.
				SetTotal(Input.GetLength());
			}
		}
		/// <summary>
		/// Bytes are counted even when no output is attached, so progress still advances when
		/// incoming data is discarded.
		/// </summary>
		public void WriteChunk(byte[] data){
			if ((data == null) || (data.Length == 0)) {
				return;
			}
			// keep track of the length of the data
			bytesTransferred = bytesTransferred + data.Length;
			if (Output != null) {
				Output.WriteBytes(data);
			}
		}
		/// <summary>
		/// Input must be set before this is called. Only positive read counts are added, so an
		/// end-of-stream result leaves the total unchanged.
		/// </summary>
		public int ReadChunk(byte[] packet){
            int count = Input.ReadBytes(packet);
			if (count > 0) {
				bytesTransferred = bytesTransferred + count;
			}
			return count;
		}
        /// <summary>
        /// Streams passed in by the caller are closed only when force is true; files opened here
        /// are always closed.
        /// </summary>
        public void FlushStreams(bool force)
		{
            if ((Output != null) && (ownsLocalFile || force))
            {
                Output.CloseStream();
            }
            if ((Input != null) && (sourceIsLocal || force))
            {
                Input.CloseStream();
            }
		}
        /// <summary>
        /// Same as FlushStreams but ignores I/O errors from closing.
        /// </summary>
        public void TryFlush(bool force)
        {
            try
            {
                this.FlushStreams(force);
            }
            catch (System.IO.IOException)
            {
            }
        }
		public int GetProgress(){
			// # of bytes read / wrote to date as progress value
			return this.UpdatePercent(bytesTransferred);
		}
	}
}
