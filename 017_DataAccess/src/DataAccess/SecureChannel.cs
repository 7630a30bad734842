/*
 * Runs a security handshake over a byte transport through native context calls, then encrypts
 * outgoing data and decrypts incoming records for an attached block codec (options.ႨႣ).
 * AttachStreamCodec must run first: it resets the buffers, gets or reuses a credential object and,
 * in the client role, sends the first handshake token. Incoming bytes enter through WriteStream
 * into receiveBuffer, and ProcessIncoming passes them to ContinueHandshake or DecryptRecord before
 * handing plaintext to the codec. Outgoing data goes through WriteStreamBlock, which encrypts it
 * in chunks of maxMessageSize. Most per-connection state lives in the shared options struct, and
 * progress is reported as text through events.FireSSLStatus.
 */
using System;
using System.Net.Sockets;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;
using nsoftware.core;

namespace DataAccess;

internal sealed class SecureChannel : ConnectionHandler2, IStreamCodec
{
	/// <summary>
	/// Set once ContinueHandshake finishes with status 0, and cleared when DecryptRecord sees the
	/// closing status. While it is true, options.Ⴓ counts the decrypted bytes at the front of
	/// receiveBuffer and any bytes after them are still encrypted.
	/// </summary>
	private bool isEstablished;

	/// <summary>
	/// True while securityContext can encrypt data and be shut down; set together with
	/// isEstablished and cleared only by Shutdown.
	/// </summary>
	private bool hasContext;

	/// <summary>
	/// Set when the peer closes the stream; once bufferedCount reaches zero, ReadStream and
	/// ProcessIncoming call SetCodecFlag(true) on the codec.
	/// </summary>
	private bool isEndOfStream;

	/// <summary>
	/// Picks the role: when true, AttachStreamCodec and a pending renegotiation start the handshake
	/// here, and certificate checks always run.
	/// </summary>
	private bool isClient;

	/// <summary>
	/// Set by SetStreamOpen; when true, AttachStreamCodec keeps the existing credential object if
	/// MatchesSettings still accepts it.
	/// </summary>
	private bool reuseCredentials;

	private int credentialFlags;

	/// <summary>
	/// Number of valid bytes held at the start of receiveBuffer, decrypted and still-encrypted
	/// bytes together.
	/// </summary>
	private int bufferedCount;

	/// <summary>
	/// Header and maximum-chunk sizes taken from QueryStreamSizes; WriteStreamBlock copies
	/// plaintext in at headerSize and sends at most maxMessageSize bytes per record.
	/// </summary>
	private int headerSize;

	private int maxMessageSize;

	/// <summary>
	/// Allocated at 65536 bytes by AttachStreamCodec and replaced with a larger array by
	/// WriteStream when incoming data would not fit.
	/// </summary>
	private byte[] receiveBuffer;

	/// <summary>
	/// Serializes WriteStream, so appending bytes and processing them run as one step per caller.
	/// </summary>
	private object syncRoot = new object();

	/// <summary>
	/// Native security context, passed by reference to every handshake, encrypt, decrypt and alert
	/// call; ReleaseContext frees it.
	/// </summary>
	private ConnectionState3 securityContext;

	private ISSLEvents events;

	/// <summary>
	/// Set by the static constructor for an OS version with major 5 and minor 1; DecryptRecord then
	/// treats a record starting with byte 21 as the closing status.
	/// </summary>
	public static bool isSupportedPlatform;

	/// <summary>
	/// True when the packed runtime version is 6.3 or later; StartHandshake sends the protocol-name
	/// list only then.
	/// </summary>
	public static bool isInitialized;

	private SegmentStream.ParseOptions options;

	/// <summary>
	/// Computes both platform flags once per process. If the version query throws, isInitialized
	/// stays false.
	/// </summary>
	static SecureChannel()
	{
		QueryNormalizer2.RegisterResourceResolver();
		isSupportedPlatform = false;
		isInitialized = false;
		IComparable<Version> comparable = ChecksumWriterBase.GetVersion<OperatingSystem>(DhKeyDecoder.GetOperatingSystemVersion(485, 474), 756, 645);
		isSupportedPlatform = EvdeFen.Sql.TransformEventArgs.Ⴓ<Version>(comparable as Version, '±', 'Ç') == 5 && VersionReader.GetMinor<Version>((Version)comparable, 476, 490) == 1;
		try
		{
			// The version arrives packed as major in the high 16 bits and minor in the low 16
			// bits; e.g. 393219 is 0x00060003, which gives major 6 and minor 3, so isInitialized
			// is true.
			int version = RuntimeProxies.ႳႨႰ();
			int minor = version & 65535;
			int major = version >> 16;
			isInitialized = major > 6 || (major == 6 && minor >= 3);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Frees the native context when the object is collected; errors are swallowed because an
	/// exception thrown from a finalizer would end the process.
	/// </summary>
	~SecureChannel()
	{
		try
		{
			ReleaseContext();
		}
		catch
		{
		}
	}

	public void SetStreamName(string a)
	{
		SecureChannel channel = this;
		object obj = a;
		channel.options.ႭႭ = obj as string;
	}

	public void SetStreamPath(string a)
	{
		SecureChannel channel = this;
		IEquatable<string> equatable = a;
		channel.options.ႭႨ = (object)equatable as string;
	}

	public void SetStreamMode(bool a)
	{
		SecureChannel channel = this;
		bool flag = a;
		channel.options.Ⴈ = flag;
	}

	public void SetStreamType(ConnectionDescriptor a)
	{
		SecureChannel channel = this;
		ISelfDescriptor selfDescriptor = a;
		channel.options.ႭႼ = (ConnectionDescriptor)(object)selfDescriptor;
	}

	public object GetStreamState()
	{
		object obj = options.ႭႳ;
		return obj;
	}

	/// <summary>
	/// The argument is cast to EncryptorEventHandler, so an object of any other type throws
	/// InvalidCastException here.
	/// </summary>
	public void SetStreamTag(object a)
	{
		SecureChannel channel = this;
		object obj = (EncryptorEventHandler)a;
		channel.options.ႭႳ = (EncryptorEventHandler)obj;
	}

	public void SetStreamSize(int a)
	{
		SecureChannel channel = this;
		int num = a;
		channel.options.Ⴅ = num;
	}

	public void SetStreamHandler(NodeWalker a)
	{
	}

	public void SetStreamEvents(ISSLEvents a)
	{
		events = a;
	}

	public void SetStreamOpen(bool a)
	{
		reuseCredentials = a;
	}

	public void SetStreamRead(bool a)
	{
		SecureChannel channel = this;
		bool flag = a;
		channel.options.Ⴄ = flag;
	}

	public void StartStreamFlag(bool a)
	{
		SecureChannel channel = this;
		bool flag = a;
		channel.options.Ⴗ = flag;
	}

	/// <summary>
	/// Returns the live native context, which is null before a handshake has started and after
	/// ReleaseContext.
	/// </summary>
	public object GetStreamHandle()
	{
		object obj = securityContext;
		return obj;
	}

	public void SetCipherSuite(string a)
	{
		SecureChannel channel = this;
		IComparable comparable = a;
		channel.options.ႭႤ = (object)comparable as string;
	}

	public string GetKeepAlive()
	{
		IConvertible convertible = options.ႭႷ;
		return convertible as string;
	}

	/// <summary>
	/// Resets the channel for a new connection: a new 65536-byte buffer, end-of-stream and context
	/// flags cleared, and options.Ⴃ set to mark a handshake in progress.
	/// </summary>
	public void AttachStreamCodec(IBlockCodec a)
	{
		SecureChannel channel = this;
		object obj = a;
		channel.options.ႨႣ = obj as IBlockCodec;
		receiveBuffer = new byte[65536];
		isEndOfStream = false;
		hasContext = (isEstablished = false);
		// Resets the negotiated protocol-name text, which ParseServerHello appends to during a
		// later handshake.
		obj = ResponseParser.DecodeStringAlternate(0, 333513042, 'ú');
		channel.options.ႭႷ = (string)obj;
		channel.options.Ⴃ = true;
		try
		{
			// A null connection descriptor gives a zero handle, which is still passed to
			// credential matching and acquisition.
			nint handle = ((options.ႭႼ != null) ? options.ႭႼ.GetHandleValue() : IntPtr.Zero);
			// A stored credential that no longer matches the current size, role, mode, flags,
			// names and handle is disposed, so the next block builds a new one.
			if (reuseCredentials && options.ႭႳ != null && !options.ႭႳ.MatchesSettings(options.Ⴅ, isClient, options.Ⴈ, options.Ⴀ, credentialFlags, options.ႭႭ, options.ႭႠ, handle))
			{
				options.ႭႳ.Dispose();
				options.ႭႳ = null;
			}
			if (!reuseCredentials || options.ႭႳ == null)
			{
				try
				{
					object credentials = null;
					if (options.ႭႳ != null)
					{
						options.ႭႳ.Dispose();
						options.ႭႳ = null;
					}
					// Builds new credentials from the same settings and wraps them; the protocol
					// mask in options.Ⴅ is then reported as text.
					credentials = NumericParser.Ⴗ(options.Ⴅ, isClient, options.Ⴈ, options.Ⴀ, credentialFlags, options.ႭႭ, options.ႭႠ, handle, null);
					options.ႭႳ = new EncryptorEventHandler(credentials as ConnectionState3);
					options.ႭႳ.Configure(options.Ⴅ, isClient, options.Ⴈ, options.Ⴀ, credentialFlags, options.ႭႭ, options.ႭႠ, handle);
					events.FireSSLStatus(DescribeProtocols(options.Ⴅ));
				}
				catch (RasException ex)
				{
					// Native credential failures become AppException code 273; the outer catch
					// wraps this again.
					throw new AppException((Exception)ex, 273, prirolor.FileMakerDataAccess.GetExceptionMessage<Exception>(ex, '̏', 774));
				}
			}
			// A server only copies bufferedCount into options.Ⴓ and waits for the peer's first
			// message, while a client sends its first token at once.
			if (!isClient)
			{
				options.Ⴓ = bufferedCount;
			}
			else
			{
				events.FireSSLStatus(DaemonDataSourceFactory.ResolveName('U', 3, 1485162586, typeof(MelmeTro.core.GeneralQueryEvaluationResult)));
				StartHandshake();
			}
		}
		catch (Exception ex2)
		{
			throw new AppException(ex2);
		}
	}

	/// <summary>
	/// After the handshake, data is ready only when decrypted bytes are waiting. Before it,
	/// buffered bytes count only when no handshake is running.
	/// </summary>
	public bool IsCodecReady()
	{
		if (isEstablished)
		{
			return options.Ⴓ > 0;
		}
		return !options.Ⴃ && bufferedCount > 0;
	}

	/// <summary>
	/// Narrows c with ComputeSlot against the room in a after b, then against the decrypted count
	/// or the raw buffered count. It copies that many bytes out and shifts the rest of
	/// receiveBuffer down to offset 0.
	/// </summary>
	public int ReadStream(byte[] a, int b, int c)
	{
		c = TableBuilder.ComputeSlot(a.Length - b, c, 977, 'ΰ');
		if (isEstablished)
		{
			c = TableBuilder.ComputeSlot(options.Ⴓ, c, 434, 'Ǔ');
		}
		else
		{
			c = TableBuilder.ComputeSlot(bufferedCount, c, 996, '΅');
		}
		ByteArrayBridge.CopyArray<Array, Array>(receiveBuffer, 0, a, b, c, 433, 502);
		ByteArrayBridge.CopyArray<Array, Array>(receiveBuffer, c, receiveBuffer, 0, bufferedCount - c, 553, 622);
		bufferedCount -= c;
		if (isEstablished)
		{
			options.Ⴓ -= c;
		}
		// The last read after the peer closed shuts down the context and flags the codec.
		if (isEndOfStream && bufferedCount == 0)
		{
			Shutdown();
			options.ႨႣ.SetCodecFlag(true);
		}
		return c;
	}

	/// <summary>
	/// Appends incoming bytes at bufferedCount and processes them while holding syncRoot.
	/// </summary>
	public void WriteStream(byte[] a, int b, int c)
	{
		lock (syncRoot)
		{
			// Grows only when the free tail is too small; e.g. a 65536-byte buffer holding 65000
			// bytes with c = 1000 has 536 free, so a 66001-byte array replaces it.
			if (c > receiveBuffer.Length - bufferedCount)
			{
				byte[] array = new byte[bufferedCount + c + 1];
				ByteArrayBridge.CopyArray<Array, Array>(receiveBuffer, 0, array, 0, receiveBuffer.Length, 878, 809);
				receiveBuffer = array;
			}
			ByteArrayBridge.CopyArray<Array, Array>(a, b, receiveBuffer, bufferedCount, c, 1020, 955);
			// ProcessIncoming itself adds c to bufferedCount, so the copy above writes just past
			// the counted bytes.
			ProcessIncoming(c);
		}
	}

	/// <summary>
	/// A zero count means the transport delivered nothing; during a handshake this is reported and
	/// the handshake flag is cleared.
	/// </summary>
	private void ProcessIncoming(int a)
	{
		if (a == 0)
		{
			if (options.Ⴃ)
			{
				events.FireSSLStatus(ReturnValueCommand.DecodeTableEntry(1079431291, 15, 8, 12L));
				options.Ⴃ = false;
			}
		}
		else
		{
			bufferedCount += a;
			if (options.Ⴃ)
			{
				events.FireSSLStatus(SqlExpression2.JoinStrings<object, object, object>(StringResolver.DecodeString(5L, null, 994098200, 8), (object)a, MelmeTro.core.ConnectionOption.DecodeString(a, 1116058676, 4), 935, 944));
			}
			bool more;
			// Repeats the handshake or decrypt step while a step says more bytes remain. A server
			// also stops once a renegotiation request has set options.Ⴍ.
			do
			{
				if (options.Ⴃ)
				{
					more = ContinueHandshake();
				}
				else if (isEstablished)
				{
					more = DecryptRecord();
				}
				else
				{
					more = false;
				}
			}
			while (more && (!options.Ⴍ || isClient));
		}
		// A pending renegotiation makes a client send a new first token, and both roles go back to
		// handshake mode.
		if (options.Ⴍ)
		{
			if (isClient)
			{
				StartHandshake();
			}
			options.Ⴃ = true;
			options.Ⴍ = false;
		}
		// Outside a handshake, offers the codec the decrypted prefix, or all buffered bytes if the
		// channel was never established. ReadCodec returns how many bytes it took, and those are
		// removed from the front of the buffer.
		if (!options.Ⴃ)
		{
			int count = (isEstablished ? options.Ⴓ : bufferedCount);
			count = options.ႨႣ.ReadCodec(receiveBuffer, 0, count);
			if (isEstablished)
			{
				options.Ⴓ -= count;
			}
			bufferedCount -= count;
			ByteArrayBridge.CopyArray<Array, Array>(receiveBuffer, count, receiveBuffer, 0, bufferedCount, 316, 379);
			if (isEndOfStream && bufferedCount == 0)
			{
				options.ႨႣ.SetCodecFlag(true);
			}
		}
	}

	/// <summary>
	/// Locks on options.ႭႰ and first rethrows any pending error. While a handshake is running it
	/// throws SocketException 10035.
	/// </summary>
	public void WriteStreamBlock(byte[] a, int b, int c, int d)
	{
		lock (options.ႭႰ)
		{
			ThrowPendingError();
			if (options.Ⴃ)
			{
				throw new SocketException(10035);
			}
			if (hasContext)
			{
				// Each pass copies up to maxMessageSize plaintext bytes into options.ႭႥ after
				// headerSize bytes of room, encrypts them there with trailer size options.Ⴜ, and
				// writes the resulting length to the codec.
				while (c > 0)
				{
					int count = TableBuilder.ComputeSlot(c, maxMessageSize, 733, 'ʼ');
					ByteArrayBridge.CopyArray<Array, Array>(a, b, options.ႭႥ, headerSize, count, 509, 442);
					int length = 0;
					try
					{
						length = ႭႳႭႠ.ႥႠ(options.ႭႥ, headerSize, options.Ⴜ, count, securityContext);
					}
					catch (RasException ex)
					{
						throw new AppException((Exception)ex, 283, prirolor.FileMakerDataAccess.GetExceptionMessage<Exception>(ex, 'Ŧ', 367));
					}
					options.ႨႣ.WriteCodec(options.ႭႥ, 0, length, 1, count);
					// Mode 2 also hands the codec a copy of the plaintext chunk, and mode 3 hands
					// it null.
					if (d == 2)
					{
						byte[] buffer = new byte[count];
						ByteArrayBridge.CopyArray<Array, Array>(a, b, buffer, 0, count, 842, 781);
						options.ႨႣ.WriteCodecBytes(buffer);
					}
					else if (d == 3)
					{
						options.ႨႣ.WriteCodecBytes(null);
					}
					c -= count;
					b += count;
				}
			}
			// With a context the loop has brought c to 0, so this call carries no data. Without a
			// context it writes the caller's bytes unencrypted.
			options.ႨႣ.WriteCodec(a, b, c, d, c);
		}
	}

	/// <summary>
	/// Starts the handshake. The token is sent, and options.Ⴃ set, only when the native call
	/// returns 590610 with a non-empty, non-null output buffer; any other result returns silently.
	/// </summary>
	private void StartHandshake()
	{
		TypeTokenKind buffer = default(TypeTokenKind);
		uint contextAttributes = 0u;
		ulong expiry = 0uL;
		uint flags = 49436u;
		int status = 0;
		byte[] alpn = BuildAlpnExtension();
		// The protocol-name extension is dropped, with a status message, when the platform check
		// in the static constructor failed.
		if (alpn != null && !isInitialized)
		{
			alpn = null;
			if (events != null)
			{
				events.FireSSLStatus(MelmeTro.Formatters.toitalic.Ⴃ(991497067, '\u0015', 4));
			}
		}
		if (alpn != null)
		{
			status = ႭႳႭႠ.Ⴅ(options.ႭႳ.GetSession(), options.ႭႨ, flags, ref contextAttributes, ref expiry, ref securityContext, alpn, 18u, ref buffer);
		}
		else
		{
			status = ႭႳႭႠ.Ⴅ(options.ႭႳ.GetSession(), options.ႭႨ, flags, ref contextAttributes, ref expiry, ref securityContext, (byte[])null, 0u, ref buffer);
		}
		if (status != 590610 || buffer.Ⴄ == 0 || !ScriptBuilder.HandlesDiffer(ႭႳႭႠ.ႠႣ(buffer), IntPtr.Zero, 60, ']'))
		{
			return;
		}
		// Reports the cipher suites listed in the outgoing token and its size, sends it, and frees
		// the native buffer even if sending throws.
		try
		{
			if (events != null)
			{
				events.FireSSLStatus(DescribeCipherSuites(ႭႳႭႠ.ႠႠ(buffer)));
				events.FireSSLStatus(SqlExpression2.JoinStrings<object, object, object>(StringResolver.DecodeString(5L, null, 994098179, 6), (object)buffer.Ⴄ, MelmeTro.core.ConnectionOption.DecodeString(5, 1116058673, 1), 427, 444));
			}
			SendToken(buffer);
			options.Ⴃ = true;
		}
		finally
		{
			ႭႳႭႠ.ႠႰ(buffer);
		}
	}

	/// <summary>
	/// Feeds buffered bytes to the native handshake step and sends any reply token. It returns true
	/// when the caller should loop again on the remaining bytes.
	/// </summary>
	private bool ContinueHandshake()
	{
		TypeTokenKind[] buffers = new TypeTokenKind[2];
		TypeTokenKind output = default(TypeTokenKind);
		uint contextAttributes = 0u;
		ulong expiry = 0uL;
		int status = 0;
		uint flags = 49436u;
		bool isServer = !isClient;
		string role = (isServer ? MelmeTro.core.ConnectionOption.DecodeString(5, 1116058704, 4) : ResponseParser.DecodeStringAlternate(1, 333521374, 'Ô'));
		// A server with options.Ⴈ set adds flag bit 2 to the request.
		if (isServer && options.Ⴈ)
		{
			flags |= 2u;
		}
		status = ႭႳႭႠ.Ⴀ(receiveBuffer, buffers, flags, options.ႭႳ.GetSession(), isServer, bufferedCount, options.Ⴓ, ref output, ref securityContext, ref contextAttributes, ref expiry);
		// Reply handling runs on status 0, on 590610, or on a failure whose returned attributes
		// have bit 16384 set, so an error token can still be sent.
		if (status == 0 || status == 590610 || (status < 0 && (contextAttributes & 16384u) != 0u))
		{
			if (isServer)
			{
				// Byte 5 of the buffer is the message type; a server reports details of a type-1
				// message, and a client parses a type-2 message.
				if (GetHandshakeType(receiveBuffer) == 1)
				{
					events.FireSSLStatus(DescribeCipherSuites(receiveBuffer));
					events.FireSSLStatus(DescribeRecordVersion(ႭႳႭႠ.ႠႠ(output)));
					events.FireSSLStatus(DescribeSelectedCipher(ႭႳႭႠ.ႠႠ(output)));
				}
			}
			else if (GetHandshakeType(receiveBuffer) == 2)
			{
				int length = 0;
				if (ParseServerHello(receiveBuffer, ref length))
				{
					events.FireSSLStatus(DescribeRecordVersion(receiveBuffer));
					events.FireSSLStatus(DescribeSelectedCipher(receiveBuffer));
					// length is the handshake body length that ParseServerHello left in place;
					// 16384 or more adds a further status line.
					if (length >= 16384)
					{
						events.FireSSLStatus(nsoftware.IPWorks.ECertMgr.Ⴍ(14, 2, 675222031));
					}
				}
			}
			if (output.Ⴄ != 0 && ScriptBuilder.HandlesDiffer(ႭႳႭႠ.ႠႣ(output), IntPtr.Zero, 151, 'ö'))
			{
				try
				{
					events.FireSSLStatus(SqlExpression2.JoinStrings<object, object, object>(StringResolver.DecodeString(7L, null, 994098179, 6), (object)output.Ⴄ, MelmeTro.core.ConnectionOption.DecodeString(0, 1116058673, 1), 87, 64));
					SendToken(output);
				}
				finally
				{
					ႭႳႭႠ.ႠႰ(output);
				}
			}
		}
		// This status returns false without changing the buffer, so the partial bytes wait for the
		// next WriteStream.
		if (status == -2146893032)
		{
			return false;
		}
		// Other failures clear the handshake flag, report AppException 276 to the session and
		// close the channel; execution then goes on to the buffer adjustment below.
		if (status < 0)
		{
			string message = ValueConverter.Format<object, string>(ReturnValueCommand.DecodeTableEntry(1079431301, 9, 6, 2L), NativeSocketMethods.ႠႨ(status), 224, '\u00AD');
			options.Ⴃ = false;
			NotifyHandshakeResult(new AppException(276, message));
			CloseChannel();
		}
		// Resets the count to the decrypted prefix, then ႭႳႭႠ.ႨႳ updates it by reference from the
		// native buffers and moves the unused bytes as it sees fit.
		bufferedCount = options.Ⴓ;
		ႭႳႭႠ.ႨႳ(receiveBuffer, buffers, ref bufferedCount);
		if (status == 0)
		{
			// A client always checks the peer certificate, and a server checks it only when
			// options.Ⴈ asks for it.
			if (!isServer || options.Ⴈ)
			{
				nint certificate = IntPtr.Zero;
				string statusText = null;
				string subject = null;
				string issuer = null;
				string chainNames = null;
				try
				{
					int result = ႭႳႭႠ.ႠႠ(securityContext, ref certificate);
					string message;
					if (result != 0)
					{
						message = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(ResponseParser.DecodeStringAlternate(4, 333553021, '\u00AD'), role, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.ITeaEvents), 0, 1094138929), EvdeFen.Functions.TIMEFROMPARTS.FormatInt<string>(ref result, nsoftware.IPWorks.ECertMgr.Ⴍ(15, 4, 675222160), 885, 860), 'ˬ', '˰');
						events.FireSSLStatus(message);
						ReportFailure(new AppException(280, message));
					}
					else
					{
						// A client verifies against the host name in options.ႭႨ with role value 2,
						// and a server verifies against a fixed string with role value 1.
						result = VerifyCertificate(certificate, isServer ? ResponseParser.DecodeStringAlternate(4, 333513046, '÷') : options.ႭႨ, (uint)(isServer ? 1 : 2), ref statusText, ref subject, ref issuer, ref chainNames);
						if (result != 0)
						{
							message = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(DaemonDataSourceFactory.ResolveName('³', 0, 1485176829, typeof(MelmeTro.Formatters.isalpha)), role, StringResolver.DecodeString(9L, null, 994092095, 7), EvdeFen.Functions.TIMEFROMPARTS.FormatInt<string>(ref result, nsoftware.IPWorks.ECertMgr.Ⴍ(7, 0, 675222164), 227, 202), 'ʴ', 'ʨ');
							events.FireSSLStatus(message);
							ReportFailure(new AppException(280, message));
						}
					}
					// The single-element array lets the SSLServerAuthentication handler override
					// the verdict; a rejection reports a SystemException and returns false without
					// marking the channel established.
					bool[] accept = new bool[1];
					accept[0] = result == 0;
					events.FireSSLServerAuthentication(StringDecoder.EncodeDefault(chainNames), subject, issuer, statusText, accept);
					if (!accept[0])
					{
						events.FireSSLStatus(QueryPreparationStatement.ConcatenateValues<string, string>(role, MelmeTro.core.ConnectionOption.DecodeString(4, 1116058712, 5), 693, 675));
						NotifyHandshakeResult(new SystemException(QueryPreparationStatement.ConcatenateValues<string, string>(role, MelmeTro.core.ConnectionOption.DecodeString(1, 1116058773, 5), 268, 282)));
						return false;
					}
				}
				finally
				{
					// The peer certificate handle is released whether or not verification
					// succeeded.
					if (ScriptBuilder.HandlesDiffer(certificate, IntPtr.Zero, 956, 'ϝ'))
					{
						NativeApi.GetItemCount(certificate);
					}
				}
			}
			// Marks the handshake finished, reads the record sizes needed by WriteStreamBlock, and
			// reports success with a null error.
			options.Ⴃ = false;
			hasContext = (isEstablished = true);
			events.FireSSLStatus(DescribeConnection());
			QueryStreamSizes();
			NotifyHandshakeResult(null);
			if (isClient && options.ႭႼ == null)
			{
				events.FireSSLStatus(MelmeTro.core.ConnectionOption.DecodeString(9, 1116072458, 5));
			}
			return true;
		}
		if (status == 590624)
		{
			events.FireSSLStatus(MelmeTro.Formatters.toitalic.Ⴃ(991496950, 'ï', 8));
		}
		// True when bytes beyond the decrypted prefix remain, so the caller loops again.
		return bufferedCount > options.Ⴓ;
	}

	/// <summary>
	/// Reads the certificate's raw bytes. A non-empty byte array is cloned and run through
	/// DecryptWithKey with a fixed decoded key; otherwise DecodeAll gets null.
	/// </summary>
	private string GetCertificateName(nint a)
	{
		byte[] decrypted = null;
		object raw = NumericParser.ႠႤ(a);
		if (raw is byte[] && ((byte[])raw).Length != 0)
		{
			decrypted = StringDecoder.DecryptWithKey(StringDecoder.CloneBytes(raw as byte[]), ResponseParser.DecodeStringFromTable(3, 851946225, '§')) as byte[];
		}
		return StringDecoder.DecodeAll(decrypted);
	}

	/// <summary>
	/// Decrypts the record that starts right after the decrypted prefix (options.Ⴓ). The native
	/// helper then moves the plaintext forward and updates both counters.
	/// </summary>
	private bool DecryptRecord()
	{
		TypeTokenKind[] buffers = new TypeTokenKind[4];
		int status = ႭႳႭႠ.ႥႰ(buffers, securityContext, receiveBuffer, options.Ⴓ, bufferedCount);
		if (status == -2146893032)
		{
			return false;
		}
		// On the platform flagged in the static constructor, a record whose first byte is 21 takes
		// the same path as the closing status.
		if (isSupportedPlatform && receiveBuffer[options.Ⴓ] == 21)
		{
			status = 590615;
		}
		// The closing status marks end of stream, drops the established state and shuts down the
		// context if one is still held.
		if (status == 590615)
		{
			isEndOfStream = true;
			isEstablished = false;
			events.FireSSLStatus(ReturnValueCommand.DecodeTableEntry(1079431335, 16, 6, 9L));
			if (hasContext)
			{
				Shutdown();
			}
		}
		else if (status == 590625)
		{
			if (options.Ⴗ)
			{
				options.Ⴍ = true;
			}
			else
			{
				events.FireSSLStatus(MelmeTro.core.ConnectionOption.DecodeString(11, 1116061141, 5));
				SendAlert(false, 100);
			}
		}
		else if (status != 0)
		{
			// Unexpected statuses close the channel unless options.Ⴗ is set, then always throw
			// AppException 284.
			if (!options.Ⴗ)
			{
				CloseChannel();
			}
			string message = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\r', 278943986), NativeSocketMethods.ႠႨ(status), 726, 704);
			throw new AppException(284, message);
		}
		ႭႳႭႠ.ႰႼ(receiveBuffer, buffers, ref options.Ⴓ, ref bufferedCount);
		// Keeps ProcessIncoming looping while encrypted bytes remain after the decrypted prefix.
		return isEstablished && bufferedCount > options.Ⴓ;
	}

	/// <summary>
	/// Fills subject, issuer and chain names from the certificate, builds a chain, checks it
	/// against name b with role c, and returns the policy status, which is 0 when accepted.
	/// </summary>
	private int VerifyCertificate(nint a, string b, uint c, ref string d, ref string e, ref string f, ref string g)
	{
		nint chain = IntPtr.Zero;
		g = ResponseParser.DecodeStringAlternate(5, 333513047, '3');
		int code = 0;
		e = NumericParser.ႤႥႷ(a);
		f = NumericParser.ႠႳ(a);
		try
		{
			try
			{
				chain = CipherState3.ႠႥ(a, options.ႭႣ);
			}
			catch (RasException ex)
			{
				code = 274;
				// ThrowError always throws, so a chain-building failure reaches the caller as an
				// exception wrapping the native error.
				ThrowError(new AppException((Exception)ex));
				return code;
			}
			DeviceListHeader policyStatus = default(DeviceListHeader);
			if (!ႭႳႭႠ.ႥႥ(b, chain, c, options.Ⴐ, ref policyStatus))
			{
				code = 275;
				string message = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991496738, 'À', 8), NativeSocketMethods.ႠႣ(), 578, 596);
				ThrowError(new AppException(275, message));
				return code;
			}
			// The policy status becomes the return code. d starts as a generic text with that
			// number, then gets a specific suffix; status 0 replaces d completely.
			code = (int)policyStatus.Ⴄ;
			d = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(b, StringResolver.DecodeString(3L, null, 994165368, 3), ConnectionEntry2.FormatUnsigned<string>(ref policyStatus.Ⴄ, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 2, 675222166), 248, '\u0094'), ResponseParser.DecodeStringFromTable(5, 851957583, 'f'), ':', '&');
			switch (policyStatus.Ⴄ)
			{
			case 0u:
				d = ReturnValueCommand.DecodeTableEntry(1079453170, 4, 1, 0L);
				break;
			case 2148204801u:
				d = QueryPreparationStatement.ConcatenateValues<string, string>(d, MelmeTro.core.MIMEPart.Ⴃ(null, 0, '¸', 278936771), 761, 751);
				break;
			case 2148204802u:
				d = QueryPreparationStatement.ConcatenateValues<string, string>(d, ResponseParser.DecodeStringFromTable(4, 851933981, '\u009D'), 843, 861);
				break;
			case 2148204803u:
				d = QueryPreparationStatement.ConcatenateValues<string, string>(d, DaemonDataSourceFactory.ResolveName('L', 8, 1485176595, typeof(nsoftware.core.IGzipEvents)), 39, 49);
				break;
			case 2148204805u:
				d = QueryPreparationStatement.ConcatenateValues<string, string>(d, TDS.Core.TDS_Token.DecodeCachedString(typeof(MethodResolver), 8, 1094139346), 356, 370);
				break;
			case 2148204806u:
				d = QueryPreparationStatement.ConcatenateValues<string, string>(d, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.EMIME), 4, 1094139326), 324, 338);
				break;
			case 2148204807u:
				d = QueryPreparationStatement.ConcatenateValues<string, string>(d, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'e', 278943961), 809, 831);
				break;
			case 2148204808u:
				d = QueryPreparationStatement.ConcatenateValues<string, string>(d, StringResolver.DecodeString(13L, null, 994098233, 1), 797, 779);
				break;
			case 2148204809u:
				d = QueryPreparationStatement.ConcatenateValues<string, string>(d, MelmeTro.core.ConnectionOption.DecodeString(11, 1116058794, 2), 852, 834);
				break;
			case 2148204810u:
				d = QueryPreparationStatement.ConcatenateValues<string, string>(d, StringResolver.DecodeString(6L, null, 994098242, 2), 774, 784);
				break;
			case 2148204812u:
				d = QueryPreparationStatement.ConcatenateValues<string, string>(d, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.UidHelper), 1, 1094139206), 602, 588);
				break;
			case 2148204814u:
			case 2148081683u:
				d = QueryPreparationStatement.ConcatenateValues<string, string>(d, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'º', 278944064), 914, 900);
				break;
			case 2148204815u:
				d = QueryPreparationStatement.ConcatenateValues<string, string>(d, ResponseParser.DecodeStringFromTable(1, 851933895, 'h'), 196, 210);
				break;
			case 2148204816u:
				d = QueryPreparationStatement.ConcatenateValues<string, string>(d, StringResolver.DecodeString(8L, null, 994098342, 2), 911, 921);
				break;
			case 2148081680u:
				d = QueryPreparationStatement.ConcatenateValues<string, string>(d, MelmeTro.core.ConnectionOption.DecodeString(11, 1116058897, 0), 403, 389);
				break;
			case 2148098073u:
				d = QueryPreparationStatement.ConcatenateValues<string, string>(d, MelmeTro.core.MIMEPart.Ⴃ(null, 3, '`', 278944002), 213, 195);
				break;
			default:
				d = QueryPreparationStatement.ConcatenateValues<string, string>(d, ResponseParser.DecodeStringFromTable(4, 851933825, 'q'), 931, 949);
				break;
			}
			// With options.Ⴄ set, every element of every chain is named and the names are joined
			// with a separator. Otherwise only the leaf certificate is named.
			if (options.Ⴄ && ScriptBuilder.HandlesDiffer(chain, IntPtr.Zero, 560, 'ɑ'))
			{
				nint chainContext = CipherState3.ႠႠ(chain);
				int chainCount = CipherState3.ႠႷ(chain);
				for (int i = 0; i < chainCount; i++)
				{
					nint element = CipherState3.ႠႤ(chainContext);
					int elementCount = CipherState3.ႠႣ(chainContext);
					for (int j = 0; j < elementCount && CipherState3.ႠႥ(element) != IntPtr.Zero; j++)
					{
						nint certificate = CipherState3.ႠႥ(element);
						if (execmodel.ExistsExecutor.ParseOrLength<string>(g, '\u008A', '¾') > 0)
						{
							g = QueryPreparationStatement.ConcatenateValues<string, string>(g, DaemonDataSourceFactory.ResolveName('$', 3, 1485138189, typeof(ႷႣႰ)), 519, 529);
						}
						g = QueryPreparationStatement.ConcatenateValues<string, string>(g, GetCertificateName(certificate), 63, 41);
						element = CipherState3.ႠႼ(element);
					}
					chainContext = CipherState3.ႠႰ(chainContext);
				}
			}
			else
			{
				g = GetCertificateName(a);
			}
		}
		finally
		{
			// The chain handle is freed on every path, including the early returns.
			if (chain != IntPtr.Zero)
			{
				NativeApi.FreeBlock(chain);
			}
		}
		return code;
	}

	/// <summary>
	/// Reads header, maximum message and trailer sizes from the context, and sizes the encryption
	/// buffer as their sum; e.g. 5, 16384 and 36 give 16425 bytes.
	/// </summary>
	private void QueryStreamSizes()
	{
		LevelTag sizes = default(LevelTag);
		int status = ႭႳႭႠ.ႠႨ(securityContext, ref sizes);
		if (status != 0)
		{
			ThrowError(new SystemException(QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(5, 333553006, 'E'), EvdeFen.Functions.TIMEFROMPARTS.FormatInt<string>(ref status, nsoftware.IPWorks.ECertMgr.Ⴍ(12, 6, 675263090), 628, 605), 103, 113)));
			return;
		}
		headerSize = sizes.Ⴗ;
		maxMessageSize = sizes.Ⴃ;
		options.Ⴜ = sizes.Ⴐ;
		try
		{
			options.ႭႥ = new byte[headerSize + maxMessageSize + options.Ⴜ];
		}
		catch (SystemException ex)
		{
			ThrowError(ex);
		}
	}

	/// <summary>
	/// Passes an error to the codec and raises it as an error event with its code, without
	/// throwing.
	/// </summary>
	private void ReportFailure(Exception a)
	{
		AppException error;
		if (a is AppException)
		{
			error = (AppException)a;
		}
		else
		{
			error = new AppException(a);
		}
		if (options.ႨႣ != null)
		{
			options.ႨႣ.AttachCodec(error);
		}
		if (events != null)
		{
			DataChannelBase channel = events as DataChannelBase;
			if (channel != null)
			{
				channel.FireError(error.GetCode(), prirolor.FileMakerDataAccess.GetExceptionMessage<Exception>(a, 'ĉ', 256));
			}
		}
	}

	/// <summary>
	/// Writes a handshake or alert token to the codec with mode 1; nothing is sent when no codec is
	/// attached.
	/// </summary>
	private void SendToken(TypeTokenKind a)
	{
		byte[] token = ႭႳႭႠ.ႠႠ(a);
		if (options.ႨႣ != null)
		{
			options.ႨႣ.WriteCodec(token, 0, token.Length, 1, token.Length);
		}
	}

	private void ReleaseContext()
	{
		if (securityContext != null)
		{
			NativeApi.OpenHandle.Invoke(securityContext);
			securityContext = null;
		}
	}

	/// <summary>
	/// Applies a shutdown token to the context, then runs the handshake call again to produce the
	/// closing message and sends it. If applying the token fails, hasContext stays true.
	/// </summary>
	private void Shutdown()
	{
		if (!hasContext)
		{
			return;
		}
		TypeTokenKind buffer = default(TypeTokenKind);
		uint contextAttributes = 0u;
		ulong expiry = 0uL;
		if (ႭႳႭႠ.ႠႣ(ref buffer, ref securityContext) < 0)
		{
			return;
		}
		uint flags = 49436u;
		int status = ႭႳႭႠ.Ⴅ(options.ႭႳ.GetSession(), options.ႭႨ, flags, ref contextAttributes, ref expiry, ref securityContext, (byte[])null, 0u, ref buffer);
		if (status >= 0 && ScriptBuilder.HandlesDiffer(ႭႳႭႠ.ႠႣ(buffer), IntPtr.Zero, 946, 'ϓ') && buffer.Ⴄ != 0)
		{
			try
			{
				SendToken(buffer);
			}
			finally
			{
				ႭႳႭႠ.ႠႰ(buffer);
			}
		}
		hasContext = false;
	}

	/// <summary>
	/// Shuts down the context and routes any exception to ReportException instead of throwing.
	/// </summary>
	public void StartStream()
	{
		try
		{
			Shutdown();
		}
		catch (Exception ex)
		{
			ReportException(ex);
		}
	}

	/// <summary>
	/// Sends the closing message, then closes the session when the events object is a
	/// ProtocolSession2.
	/// </summary>
	private void CloseChannel()
	{
		StartStream();
		if (events != null)
		{
			ProtocolSession2 session = events as ProtocolSession2;
			if (session != null)
			{
				session.Close2();
			}
		}
	}

	/// <summary>
	/// Asks the native layer for an alert token, where a and b are passed as given and !isClient
	/// selects the server role. A failing status throws, and an empty token is not sent.
	/// </summary>
	private void SendAlert(bool a, int b)
	{
		TypeTokenKind buffer = default(TypeTokenKind);
		uint flags = 49436u;
		int status = ႭႳႭႠ.Ⴅ(ref buffer, options.ႭႳ.GetSession(), securityContext, flags, !isClient, a, (uint)b);
		if (status < 0)
		{
			throw new AppException(ValueConverter.Format<object, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.sqlite3_mutex_methods), 0, 1094139601), NativeSocketMethods.ႠႨ(status), 228, '©'));
		}
		if (!ScriptBuilder.HandlesDiffer(ႭႳႭႠ.ႠႣ(buffer), IntPtr.Zero, 232, '\u0089') || buffer.Ⴄ == 0)
		{
			return;
		}
		try
		{
			SendToken(buffer);
		}
		finally
		{
			ႭႳႭႠ.ႠႰ(buffer);
		}
	}

	/// <summary>
	/// Builds a one-line description of the negotiated connection from the context: protocol,
	/// cipher, cipher strength, hash, hash strength, exchange method and its strength. A failed
	/// query returns a fixed text.
	/// </summary>
	private string DescribeConnection()
	{
		ႭႳႣႰ info = default(ႭႳႣႰ);
		if (ႭႳႭႠ.ႠႥ(securityContext, ref info) != 0)
		{
			return MelmeTro.Formatters.toitalic.Ⴃ(991496780, '\u0002', 2);
		}
		string text = ReturnValueCommand.DecodeTableEntry(1079433829, 20, 1, 10L);
		uint hashStrength = 0u;
		text = QueryPreparationStatement.ConcatenateValues<string, string>(text, ResponseParser.DecodeStringFromTable(8, 851931319, '\u009B'), 294, 304);
		// Each pair of protocol bit values maps to the same label; any other value is printed as a
		// number.
		switch (info.Ⴃ)
		{
		case 1u:
		case 2u:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, MelmeTro.core.ConnectionOption.DecodeString(15, 1116058921, 7), 781, 795);
			break;
		case 4u:
		case 8u:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, DaemonDataSourceFactory.ResolveName('\u0093', 7, 1485162673, typeof(PointerPair)), 433, 423);
			break;
		case 16u:
		case 32u:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, MelmeTro.core.ConnectionOption.DecodeString(3, 1116060467, 2), 187, 173);
			break;
		case 64u:
		case 128u:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, ResponseParser.DecodeStringAlternate(8, 333551138, '§'), 288, 310);
			break;
		case 256u:
		case 512u:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, StringResolver.DecodeString(12L, null, 994091922, 0), 281, 271);
			break;
		case 1024u:
		case 2048u:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, MelmeTro.Formatters.toitalic.Ⴃ(991522626, 'ª', 7), 792, 782);
			break;
		default:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, ConnectionEntry2.FormatUnsigned<string>(ref info.Ⴃ, nsoftware.IPWorks.ECertMgr.Ⴍ(1, 8, 675222172), 366, 'Ă'), 880, 870);
			break;
		}
		text = QueryPreparationStatement.ConcatenateValues<string, string>(text, StringResolver.DecodeString(4L, null, 994091918, 5), 701, 683);
		switch (info.Ⴅ)
		{
		case 26113:
		case 26124:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, MelmeTro.core.MIMEPart.Ⴃ(null, 5, '"', 278943623), 346, 332);
			break;
		case 26114:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, MelmeTro.Formatters.toitalic.Ⴃ(991496807, '±', 6), 41, 63);
			break;
		case 26115:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, StringResolver.DecodeString(13L, null, 994098453, 5), 561, 551);
			break;
		case 26122:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079431375, 31, 8, 6L), 620, 634);
			break;
		case 26126:
		case 26127:
		case 26128:
		case 26129:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, DaemonDataSourceFactory.ResolveName('\u0012', 7, 1485172980, typeof(BufferSerializer)), 850, 836);
			break;
		case 26625:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, DaemonDataSourceFactory.ResolveName('b', 5, 1485173904, typeof(EvdeFen.Sql.IFormula)), 157, 139);
			break;
		default:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, RecordMeta.FormatUInt32<string>(ref info.Ⴅ, StringResolver.DecodeString(12L, null, 994149932, 1), 842, 892), 454, 464);
			break;
		}
		text = SqlExpression2.JoinStrings<object, object, object>(text, MelmeTro.core.ConnectionOption.DecodeString(9, 1116060479, 7), (object)info.Ⴓ, 669, 650);
		text = QueryPreparationStatement.ConcatenateValues<string, string>(text, StringResolver.DecodeString(12L, null, 994091963, 4), 369, 359);
		switch (info.Ⴄ)
		{
		case 32771:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079458857, 21, 4, 13L), 619, 637);
			hashStrength = 128u;
			break;
		case 32772:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, nsoftware.IPWorks.ECertMgr.Ⴍ(12, 8, 675274540), 806, 816);
			hashStrength = 160u;
			break;
		case 32780:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, ResponseParser.DecodeStringAlternate(6, 333546371, 'í'), 796, 778);
			hashStrength = 256u;
			break;
		case 32781:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, nsoftware.IPWorks.ECertMgr.Ⴍ(1, 8, 675225974), 371, 357);
			hashStrength = 384u;
			break;
		case 32782:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, MelmeTro.Formatters.toitalic.Ⴃ(991511230, ' ', 4), 410, 396);
			hashStrength = 512u;
			break;
		default:
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, RecordMeta.FormatUInt32<string>(ref info.Ⴄ, StringResolver.DecodeString(13L, null, 994149934, 3), 515, 565), 84, 66);
			break;
		}
		// A zero hash strength from the context is replaced by the value picked in the switch
		// above; e.g. hash 32772 with dmd 0 reports 160.
		text = SqlExpression2.JoinStrings<object, object, object>(text, ResponseParser.DecodeStringAlternate(8, 333552930, 'F'), (object)((info.dmd == 0u) ? hashStrength : info.dmd), 124, 107);
		text = QueryPreparationStatement.ConcatenateValues<string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedResultSet2), 7, 1094137908), 459, 477);
		switch (info.Ⴈ)
		{
		case 9216:
		case 41984:
			text += nsoftware.IPWorks.ECertMgr.Ⴍ(15, 0, 675227297);
			break;
		case 43522:
			text += MelmeTro.Formatters.toitalic.Ⴃ(991523894, 'R', 5);
			break;
		case 43524:
			text += ReturnValueCommand.DecodeTableEntry(1079431409, 4, 3, 12L);
			break;
		case 44550:
			text += nsoftware.IPWorks.ECertMgr.Ⴍ(15, 7, 675222166);
			break;
		default:
			text += info.Ⴈ.ToString(StringResolver.DecodeString(3L, null, 994149929, 4));
			break;
		}
		text = string.Concat(text, MelmeTro.Formatters.toitalic.Ⴃ(991522650, '>', 6), info.dme);
		return text;
	}

	/// <summary>
	/// Always throws a, so callers can treat a call to it as the end of their path.
	/// </summary>
	private void ThrowError(Exception a)
	{
		throw a;
	}

	/// <summary>
	/// Null means the handshake succeeded. A non-null error is wrapped if needed and reported. Then
	/// the session's ConnectSocket receives the result and the codec is reset.
	/// </summary>
	private void NotifyHandshakeResult(Exception a)
	{
		AppException error = null;
		if (a != null)
		{
			if (a is AppException)
			{
				error = (AppException)a;
			}
			else
			{
				error = new AppException(a);
			}
			ReportException(error);
		}
		if (events != null)
		{
			ProtocolSession2 session = events as ProtocolSession2;
			if (session != null)
			{
				session.ConnectSocket(error);
			}
		}
		if (options.ႨႣ != null)
		{
			options.ႨႣ.ResetCodec();
		}
	}

	/// <summary>
	/// Builds the protocol-name block from options.ႭႤ, or returns null when that setting is empty.
	/// Names whose ParseOrLength value exceeds 255 are skipped.
	/// </summary>
	private byte[] BuildAlpnExtension()
	{
		if (StringDecoder.IsNullOrEmpty(options.ႭႤ))
		{
			return null;
		}
		PlainByteBuffer buffer = new PlainByteBuffer();
		string[] names = StringDecoder.SplitStringSimple(options.ႭႤ, nsoftware.IPWorks.ECertMgr.Ⴍ(8, 0, 675265674));
		if (names.Length == 0)
		{
			return null;
		}
		PlainByteBuffer list = new PlainByteBuffer();
		for (int i = 0; i < names.Length; i++)
		{
			if (execmodel.ExistsExecutor.ParseOrLength<string>(names[i], 'ˬ', '˘') <= 255)
			{
				list.WriteByte((byte)(execmodel.ExistsExecutor.ParseOrLength<string>(names[i], '̧', '̓') & 255));
				list.WriteBytes(StringDecoder.EncodeDefault(names[i]));
			}
		}
		// The layout is a 32-bit total of list length plus 6, a 32-bit 2, a 16-bit list length,
		// then the list; e.g. a 12-byte list gives 18, 2, 12 and 22 bytes in all.
		byte[] protocols = list.ToArray();
		buffer.WriteInt32(protocols.Length + 4 + 2);
		buffer.WriteInt32(2);
		buffer.WriteInt16(protocols.Length);
		buffer.WriteBytes(protocols);
		return buffer.ToArray();
	}

	/// <summary>
	/// Walks a server hello message in receiveBuffer and collects names from extension type 16 into
	/// options.ႭႷ. On return, b holds the handshake body length, and any read error returns false.
	/// </summary>
	private bool ParseServerHello(byte[] a, ref int b)
	{
		try
		{
			ByteBuffer3 reader = new ByteBuffer3();
			reader.Assign(a);
			reader.ReadByte();
			reader.ReadInt16();
			b = reader.ReadInt16();
			// Rejects a record whose stated length plus its 5-byte header runs past the buffer.
			if (b + 5 > a.Length)
			{
				return false;
			}
			if (b >= 16384)
			{
				events.FireSSLStatus(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 1, 675222028));
			}
			reader.ReadByte();
			b = reader.ReadInt24();
			reader.ReadInt16();
			reader.ReadByteArray(32);
			reader.ReadByteArray(reader.ReadByte());
			reader.ReadInt16();
			reader.ReadByte();
			int remaining = reader.ReadInt16();
			// The extension block must end exactly at the message end: 9 header bytes (5 record, 4
			// handshake) plus the body length b.
			if (reader.GetPosition() + remaining != b + 9)
			{
				return false;
			}
			while (remaining > 0)
			{
				int type = reader.ReadInt16();
				int length = reader.ReadInt16();
				if (type == 16)
				{
					int listLength = reader.ReadInt16();
					while (listLength > 0)
					{
						int nameLength = reader.ReadByte();
						if (execmodel.ExistsExecutor.ParseOrLength<string>(options.ႭႷ, 'ƿ', 'Ƌ') > 0)
						{
							options.ႭႷ = QueryPreparationStatement.ConcatenateValues<string, string>(options.ႭႷ, nsoftware.IPWorks.ECertMgr.Ⴍ(11, 0, 675265674), 589, 603);
						}
						options.ႭႷ = QueryPreparationStatement.ConcatenateValues<string, string>(options.ႭႷ, StringDecoder.DecodeAll(reader.ReadByteArray(nameLength)), 564, 546);
						// Each entry uses one length byte plus its name bytes, which are
						// subtracted from the list length.
						listLength -= nameLength + 1;
					}
				}
				else
				{
					reader.ReadByteArray(length);
				}
				// Moves past the 4-byte extension header and its body.
				remaining -= 4 + length;
			}
		}
		catch
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns the byte at offset 5, after a 5-byte header, or -1 when the buffer is too short to
	/// read.
	/// </summary>
	private int GetHandshakeType(byte[] a)
	{
		int num;
		try
		{
			ByteBuffer3 reader = new ByteBuffer3();
			reader.Assign(a);
			reader.ReadByte();
			reader.ReadInt16();
			reader.ReadInt16();
			num = reader.ReadByte();
		}
		catch
		{
			num = -1;
		}
		return num;
	}

	/// <summary>
	/// Skips the headers, the 32 fixed bytes and the length-prefixed block to reach a 16-bit byte
	/// count of the suite list, then names each 2-byte suite. Any read error yields an empty
	/// string.
	/// </summary>
	private string DescribeCipherSuites(byte[] a)
	{
		TextBuffer text = new TextBuffer();
		try
		{
			ByteBuffer3 reader = new ByteBuffer3();
			reader.Assign(a);
			reader.ReadByte();
			reader.ReadInt16();
			reader.ReadInt16();
			reader.ReadByte();
			reader.ReadInt24();
			reader.ReadInt16();
			reader.ReadByteArray(32);
			reader.ReadByteArray(reader.ReadByte());
			int count = reader.ReadInt16() / 2;
			text.Append(ResponseParser.DecodeStringFromTable(2, 851932902, '\u009F'));
			for (int i = 0; i < count; i++)
			{
				// Masking to 16 bits turns a negative Int16 read into the unsigned suite number.
				int suite = reader.ReadInt16() & 65535;
				if (i > 0)
				{
					text.Append(MelmeTro.Formatters.toitalic.Ⴃ(991522211, '\u0002', 1));
				}
				text.Append(CryptoContext2.ResolveString(suite));
			}
		}
		catch
		{
			text.Truncate(0);
		}
		return text.ToText();
	}

	/// <summary>
	/// Reads the single suite that follows the same fields in a reply message; a short buffer gives
	/// an empty string.
	/// </summary>
	private string DescribeSelectedCipher(byte[] a)
	{
		TextBuffer text = new TextBuffer();
		try
		{
			ByteBuffer3 reader = new ByteBuffer3();
			reader.Assign(a);
			reader.ReadByte();
			reader.ReadInt16();
			reader.ReadInt16();
			reader.ReadByte();
			reader.ReadInt24();
			reader.ReadInt16();
			reader.ReadByteArray(32);
			reader.ReadByteArray(reader.ReadByte());
			int suite = reader.ReadInt16() & 65535;
			text.Append(MelmeTro.core.ConnectionOption.DecodeString(10, 1116060182, 6));
			text.Append(CryptoContext2.ResolveString(suite));
		}
		catch
		{
			text.Truncate(0);
		}
		return text.ToText();
	}

	/// <summary>
	/// Reads the 16-bit version after the first byte; values 768 to 771 get fixed labels, and
	/// others are printed as numbers.
	/// </summary>
	private string DescribeRecordVersion(byte[] a)
	{
		TextBuffer text = new TextBuffer();
		try
		{
			ByteBuffer3 reader = new ByteBuffer3();
			reader.Assign(a);
			reader.ReadByte();
			int version = reader.ReadInt16();
			text.Append(MelmeTro.Formatters.toitalic.Ⴃ(991522236, '}', 0));
			switch (version)
			{
			case 768:
				text.Append(ResponseParser.DecodeStringFromTable(6, 851932802, 'Ô'));
				break;
			case 769:
				text.Append(ResponseParser.DecodeStringFromTable(2, 851932815, 'F'));
				break;
			case 770:
				text.Append(StringResolver.DecodeString(1L, null, 994091922, 0));
				break;
			case 771:
				text.Append(MelmeTro.Formatters.toitalic.Ⴃ(991522626, '\n', 7));
				break;
			default:
				text.Append(SqlExpression2.JoinStrings<object, object, object>(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlConditionNode), 5, 1094132385), (object)version, MelmeTro.core.ConnectionOption.DecodeString(12, 1116023039, 5), 424, 447));
				break;
			}
		}
		catch
		{
			text.Truncate(0);
		}
		return text.ToText();
	}

	/// <summary>
	/// Appends one label for each bit group set in the protocol mask, in a fixed order; e.g. a mask
	/// of 3072 | 48 adds two labels.
	/// </summary>
	private string DescribeProtocols(int a)
	{
		string text = MelmeTro.core.ConnectionOption.DecodeString(2, 1116059707, 0);
		if ((a & 3072L) != 0L)
		{
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, ResponseParser.DecodeStringFromTable(6, 851932825, '/'), 34, 52);
		}
		if ((a & 768L) != 0L)
		{
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.function), 6, 1094138126), 85, 67);
		}
		if ((a & 192L) != 0L)
		{
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, StringResolver.DecodeString(6L, null, 994092069, 7), 922, 908);
		}
		if ((a & 48L) != 0L)
		{
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, MelmeTro.core.ConnectionOption.DecodeString(a, 1116058924, 5), 628, 610);
		}
		if ((a & 12L) != 0L)
		{
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, nsoftware.IPWorks.ECertMgr.Ⴍ(9, 2, 675222152), 828, 810);
		}
		if ((a & 3221225472L) != 0L)
		{
			text = QueryPreparationStatement.ConcatenateValues<string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Mem.union_ip), 5, 1094139628), 639, 617);
		}
		if ((a & 3L) != 0L)
		{
			text = text + MelmeTro.core.ConnectionOption.DecodeString(9, 1116058918, 8);
		}
		return text;
	}
}
