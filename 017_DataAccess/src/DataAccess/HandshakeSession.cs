/*
 * Implements IStreamCodec as a session that holds its settings partly in its own fields and partly
 * in the shared `context` header object. Outgoing data takes two paths. WriteStream builds a
 * packet under `writeLock`, placing any `sessionKey` bytes before the payload, and passes it to
 * AppendPending. WriteStreamBlock works under `cachedValue` and either forwards to the attached
 * decoder or writes through WriteData. ReadStream drains the `buffer` field. `context.Width`
 * tracks the stage: AttachStreamCodec sets it to 2 and StartStream sets it to 20. Failures are
 * passed to HandleException and then thrown as AppException.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace DataAccess
{
    internal sealed partial class HandshakeSession : IStreamCodec
    {
		/* Fields */

		public static int[] LookupTable;

		/// <summary>
		/// Static, so its value is shared by every instance; the constructor copies it into
		/// `context.Size`.
		/// </summary>
		static long entryId;
		private object cachedValue;
		/// <summary>
		/// Guards only packet construction in WriteStream, while `cachedValue` guards
		/// WriteStreamBlock, so the two write paths do not block each other.
		/// </summary>
		private object writeLock;
		/// <summary>
		/// When non-null and non-empty, these bytes are prepended to every packet WriteStream
		/// builds.
		/// </summary>
		private byte[] sessionKey;
		private ByteBuffer3 outputBuffer;
		private bool hasPendingRead;
		private ConnectionDescriptor certificate;
		private ChallengeToken checksum;
		private bool isReady;
		private bool flagged;
		/// <summary>
		/// Defaults to 65535, which sets all low 16 bits, so every Has*Flags check returns true
		/// until SetStreamSize replaces the mask.
		/// </summary>
		private int key;
		private string serverName;
		private byte[] buffer;
		private byte[] pendingBuffer;
		private string hostName;
		private string currentText;
		private bool useCompression;
		private int bufferSize;
		private string certificatePath;
		private bool isSecure;
		private bool closing;
		private string LookupKey;
		private bool isCompressed;
		private string clientCertFile;
		private string certificateFile;
		private ItemList outputStream;
		private long totalBytes;
		private string label;
		protected internal AppException LastError;
        private IBlockCodec decoder;
		private nsoftware.core.ISSLEvents sslEvents;
		private BlowfishEncryptor.HeaderInfo context;
		/* Implementation */

		public HandshakeSession(bool active, int revision)
		{
			// Created first because most of the assignments below write into it.
			context = new BlowfishEncryptor.HeaderInfo();
			context.IsActive = (true);

			cachedValue = (new object());
			writeLock = (new object());
			sessionKey = (null);
			context.FirstSegment = ((TlsSessionState)null);
			context.LastSegment = ((TlsSessionState)null);
			context.Width = (0);
			outputBuffer = (null);
			hasPendingRead = (false);
			certificate = (null);
			checksum = (null);
			isReady = (true);
			context.IsCompressed = (false);
			flagged = (false);
			context.Header = (null) as NodeWalker;
			key = (65535);
			context.Label = (null) as string;
			context.Kind = (null) as ByteBuffer3;
			serverName = (ResponseParser.GetString2(3, 851956683, 'Å'));
			buffer = (null);
			pendingBuffer = (null);
			context.Revision = (0);
			context.IsLocked = (true);
			context.Title = ((object)(nsoftware.IPWorks.ECertMgr.DecodeString(2, 4, 675248339))) as string;
			hostName = (ResponseParser.Encode(7, 333513045, '\u001E'));
			currentText = (ResponseParser.Encode(5, 333513047, '\u0084'));
			useCompression = (false);
			bufferSize = (1024);
			certificatePath = (MelmeTro.Formatters.toitalic.DecodeString(991501418, '»', 2));
			context.IsHidden = (true);
			isSecure = (false);
			closing = (false);
			context.Author = ((string)(ResponseParser.Encode(6, 333513044, 't')));
			LookupKey = (ResponseParser.Encode(0, 333513042, 'Ã'));
			isCompressed = (false);
			context.CreatedAt = ((object)(new ItemList())) as ItemList;
			context.ModifiedAt = ((object)(new ItemList())) as ItemList;
			clientCertFile = (DaemonDataSourceFactory.ResolveName('ó', 7, 1485168192, typeof(TdsResultSet)));
			// Unlike the other defaults, this one depends on the `revision` argument.
			certificateFile = (nsoftware.IPWorks.ECertMgr.DecodeString(revision, 7, 675249021));
			context.Comment = ((string)(object)(ReturnValueCommand.CreateSized(1079322007, 15, 7, 9L)));
			context.ExpiresAt = (object)(new ItemList()) as ItemList;
			outputStream = (new ItemList());
			totalBytes = (0);
			context.Size = (entryId);
			label = (ResponseParser.Encode(0, 333513042, '\u008E'));
			LastError = (null);
			decoder = (null);
			sslEvents = (null);

			// Applied last, so these two arguments override the defaults assigned earlier in the
			// constructor.
			context.IsActive = (active);

			context.Revision = (revision);
		}

		/// <summary>
		/// Each setter assigns the field shown in its body, which does not always match the
		/// setter's name; the body decides which field changes.
		/// </summary>
		public void SetClosing(bool value) { isSecure = value; }
		public void SetStreamType(ConnectionDescriptor value) { certificate = value; }
		public void SetStreamMode(bool value) { hasPendingRead = value; } 
		public object GetStreamState() { return checksum; }
		/// <summary>
		/// Null and any non-ChallengeToken value are ignored, and the previous `checksum` is kept.
		/// </summary>
		public void SetStreamTag(object value) 
		{ 		
		if (!(value is ChallengeToken)) 
		{ return;} 
			checksum = (ChallengeToken)value; 
		}
		public void SetStreamHandler(NodeWalker value) { context.Header = ((object)(value)) as NodeWalker; }
		public void SetStreamSize(int value) { key = value; } 
		public void SetLogEnabled(bool value) { context.IsHidden = (value); }
		public void SetCertificateSubject(string value) { certificatePath = value; } 
		public void SetCertificatePath(string value) { context.Title = ((object)(value)) as string; }
		public void SetClientCertFile(string value) { clientCertFile = value; }
		public void SetServerCertFile(string value) { certificateFile = value; }
		public void SetHostName(string value) { context.Comment = ((string)(value)); } 
		public void SetRenegotiating(bool value) { closing = value; } 
		public void SetCipherList(string value) { context.Author = ((string)(value)); } 
		public void SetCipherSuite(string value) { LookupKey = value; }
		public void SetProxyHost(string value) { hostName = value; } 
		public string GetRemoteAddress() { return currentText; } 
		public void SetEncrypted(bool value) { useCompression = value; }
		public void SetBufferSize(int value) { bufferSize = value; }
		public void SetKeyFile(string value) { label = value; }

		/// <summary>
		/// Each check tests a two-bit field of `key`: 48 covers bits 4–5, 192 bits 6–7, 768 bits
		/// 8–9, 3072 bits 10–11 and 12288 bits 12–13. For example, a key of 48 makes only
		/// HasSessionFlags true.
		/// </summary>
		public bool HasSessionFlags() { return ((key & 48) != 0);} 

		public bool HasCipherFlags() { return ((key & 192) != 0);} 

		public bool HasVerifyFlags() { return ((key & 768) != 0);} 

		public bool HasRetryFlags()
		{
		return ((key & 3072) != 0);	
		} 

		public bool HasTimeoutFlags()
		{
		return ((key & 12288) != 0);	
		} 
	   
		public void SetStreamPath(string value)
		{
			context.Label = ((object)(value)) as string;
		}

		public void SetStreamName(string value)
		{
			// Null or empty input is replaced with a default before upper-casing, so `serverName`
			// never ends up empty from this path.
			if (value == null || value.Length == 0)
			{
				value = ResponseParser.GetString2(5, 851956685, 'â');
			}
			serverName = (value.ToUpper());
		}

		public void SetStreamOpen(bool value) { isReady = value; }

		public bool IsBlockingEnabled() { return ((context.IsCompressed));} 		
	
		public void SetStreamRead(bool value)
		{
			context.IsCompressed = ((bool)(value));			
		}

		public void StartStreamFlag(bool value)
		{
			context.IsLocked = ((bool)(value));
		}

		public bool IsSecureMode() { return ((context.IsLocked));}
		
		/// <summary>
		/// Returns true for any stage other than 10 or 20, including 0 after construction and 2
		/// after AttachStreamCodec.
		/// </summary>
		public bool IsTransferComplete() { return (context.Width != 10 && context.Width != 20); }

		public object GetStreamHandle()
		{
			object handle = null;
			return handle;
		}

		public void AttachStreamCodec(IBlockCodec value)
		{
		    // The decoder is stored before the try block, so it remains attached even if the setup
		    // below throws.
		    decoder = value;
		    try
            {
				this.context.LastSegment = (((object)(null)) as TlsSessionState);
				this.context.FirstSegment = (((object)(null)) as TlsSessionState);				
				currentText = (ResponseParser.Encode(3, 333513041, '$'));		
				if (this.context.IsActive) 
				{ 
				// Records are processed only for sessions constructed as active.
				this.ProcessRecords();
				}				
				// Reached only when the steps above succeed; on failure the stage keeps its
				// previous value.
				context.Width = (2);			
            }
            catch (Exception ex)
            {
				this.HandleException(ex);
				throw new AppException(ex);
            }
		}

		public void StartStream()
		{ 
			    try
				{					
					// The alert is sent only once: a second call finds the stage already at 20 and
					// skips it. Send errors are swallowed, so the stage change and decoder reset
					// below always happen.
					if ((context.Width != 20)) { this.WriteAlert(1, 0); }
				}
				catch(Exception) 
				{  }
				context.Width = (20);
			    decoder = (null);
		}

		public bool IsCodecReady() { return (buffer != null); } 

		public int ReadStream(byte[] data, int offset, int count)
		{			
			// Clips `count` to the room left in `data` and to the bytes held. Example: a 10-byte
			// buffer and a count of 4 copies 4 bytes and keeps the last 6; a count of 10 or more
			// empties the buffer. Expects `buffer` to be non-null, as IsCodecReady reports.
			count = Math.Min(data.Length - offset, count);
			count = Math.Min(buffer.Length, count);
			Buffer.BlockCopy(buffer, 0, data, offset, count);
			if (count >= buffer.Length)
			{ 
				buffer = (null);
			}
			else
			{ 
				buffer = StringDecoder.SliceBytes(buffer, count, buffer.Length - count);
			}
			return count;
		}

        public void WriteStream(byte[] data, int offset, int count)
        {
            int keyLength;
            ByteBuffer3 packet;
            // A zero-length write returns before taking the lock.
            if (count == 0)
            {
                return;
            }
			object lockObject;
			Monitor.Enter(lockObject = this.writeLock);
			try
			{
			    if (sessionKey == null)
			    {
			        keyLength = 0;
			    }
			    else
			    {
			        keyLength = sessionKey.Length;
			    }
			    // Sized for the key prefix plus the payload: a 16-byte key and 100 payload bytes
			    // give 116 bytes.
			    packet = new ByteBuffer3(keyLength + count);
			    if (keyLength > 0)
			    {
			        packet.WriteBytes(sessionKey);
			    }
			    packet.WriteRange(data, offset, count);
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
			 try
			 {
				// Runs after `writeLock` is released. An AppException is rethrown unchanged, and
				// any other exception is wrapped.
				this.AppendPending(packet);		
			 }
			 catch(Exception ex)
			 {
				this.HandleException(ex);	
				if(ex is AppException)
				 throw (AppException)ex;					 
				throw new AppException(ex);				
			 }
			 // After sending, signals the decoder, but only when the session is at stage 20 and a
			 // decoder is attached.
			 if ((context.Width == 20) && (decoder != null))
            {
                decoder.SetCodecFlag(true);
            }
        }

        public void WriteStreamBlock(byte[] data, int offset, int count, int flags)
        {
            object lockObject;
            // The lock is held for the whole call, so block writes on one session run one at a
            // time.
            Monitor.Enter(lockObject = this.cachedValue);
            try
            {
                // Once the session is at stage 20 with a decoder attached, data goes to the
                // decoder instead of WriteData.
                if ((context.Width == 20) && (decoder != null))
                {
                    decoder.WriteCodec(data, offset, count, flags, count);
                    return;
                }
                // Loops until the stage becomes 10 or 20, so it depends on ResetSink eventually
                // moving `context.Width` to one of those values.
                while (this.IsTransferComplete())
                {
                    this.ResetSink();
                }
                try
                {
                    this.WriteData(data, offset, count, flags);
                }
                catch (Exception ex)
                {
					this.HandleException(ex as Exception);

					if(ex is AppException)
					 throw;										
					throw new AppException(ex as Exception);										
                }
            }
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		 /// <summary>
		 /// Null is accepted, matching the constructor's default.
		 /// </summary>
		 public void SetStreamEvents(nsoftware.core.ISSLEvents value) { sslEvents = value; }
	}
}
