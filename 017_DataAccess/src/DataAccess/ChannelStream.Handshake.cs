/*
 * Runs the start of a session on a ChannelStream. Initialize clears the negotiated values and the
 * cipher, MAC and buffer fields, then calls ResetState, SendPacket and FinishExchange in that
 * order. SendPacket passes Label8 to Connect and SendText, reads the peer's reply and checks it
 * against Filter before handing the built request string to Connect2. BuildRequest writes a packet
 * of joined name lists and passes its tail to SetKey before sending it. DecodeObject and its
 * wrappers hold the lock on Payload, optionally send a packet first, and then read packets until
 * one carries an expected code; the other packets go to ProcessRequest.
 */
using System;
using System.Security.Cryptography;
using nsoftware.IPWorksSSH;
using System.Threading;
using System.Collections;

namespace DataAccess
{
	internal abstract partial class ChannelStream : ProtocolSession2
    {

		private static byte[] SharedKeyBytes;

		protected internal bool IsConnected9 = false;
		protected internal string Label8;

		/// <summary>
		/// Handle table that Initialize empties through ResultSetResponse.ClearTable on every
		/// reset.
		/// </summary>
		protected internal Hashtable Handles = new Hashtable();

		
		protected internal int CurrentIndex = 0;

		protected internal int state = 0;

        long Offset2 = 0;
		bool IsBusy = false;
		/// <summary>
		/// Initial lists that Initialize replaces with extended copies from KeywordCatalog;
		/// BuildRequest writes each one into the outgoing packet.
		/// </summary>
		string[] ClientKexAlgorithms = new string[11];
		string[] ParameterTypes = new string[1];
		string[] Names = new string[1];

		// What the key exchange negotiated (ReadNegotiation): the exchange, the host key, the
		// ciphers, MACs and compression of each direction, and the group sizes of a group
		// exchange.
		protected internal string KeyAlgorithmName;
		protected internal string ServerAlgorithmList;
		protected internal string HostKeyType;
		protected internal string MacAlgorithm;
		protected internal string CipherName;
		protected internal string CompressionAlgorithm;
		protected internal string KeyExchangeMethod;
		protected internal string HostKeyFingerprint;
		protected internal int MinimumBits;
		protected internal int MaximumBits;
		protected internal int PreferredBits;
		protected internal bool IsReceiveComplete;
		protected internal bool IsSending;
		protected internal long TimeoutTicks;
		protected internal byte[] SessionKey;
		protected internal byte[] InputBuffer;

		protected internal BigNumber Modulus = null;
		protected internal BigNumber Exponent = null;
		protected internal BigNumber ParentNode = null;
		protected internal BigNumber ChildNode = null;
		protected internal BigNumber ClientCookie = null;
		protected internal BigNumber ContextNode = null;

		protected internal bool IsHashReady = false;

		protected internal System.Security.Cryptography.HashAlgorithm ExchangeHash = null;
		protected internal byte[] ComputedHash = null;
		protected internal byte[] ExpectedHash = null;
		protected internal string ClientIdentity = "";
		protected internal string ServerIdentity = "";
		protected internal byte[] ChunkBuffer2 = null;
		protected internal byte[] ChunkKey = null;
		protected internal byte[] HostKeyBlob = null;

		
		protected internal bool IsEncrypted5 = false;

		ICryptoTransform Encryptor = null;
		ICryptoTransform Decryptor = null;
		int SendOffset = 0;
		int ReceiveOffset = 0;
		KeyedHashAlgorithm KeyedHash = null;
		KeyedHashAlgorithm ReceiveMac = null;
		int HashLength = 0;
		int WindowSize = 0;
		int RetryCount4 = 0;
		byte[] buffer = null;
		bool IsAuthenticated4 = false;
		byte[] IvBytes = null;

        
        protected internal bool IsCompressed4=false;
        protected internal bool IsDirty2 = false;
        protected internal int Attempts = 0;

		private string Filter;
		/// <summary>
		/// Shared session state: DecodeObject uses its IsAuthenticated member as the loop flag, and
		/// Initialize resets its other members.
		/// </summary>
		private MelmeTro.core.ServerConst.ConnectionState2 State;

		
		public abstract void Connect(string a);


		public abstract void Connect2(string a);

		public abstract void SetKey(byte[] a);

		

		protected internal abstract void Connect();

		protected internal abstract void Log(string a);

		/// <summary>
		/// Returns the first received packet whose status code equals one of the bytes in a, or
		/// null once AcquireConnection yields nothing. A packet that matches no byte is handed to
		/// ProcessRequest, and reading goes on. For example, with a = {5, 6}, a packet with code 7
		/// is processed and skipped, and a packet with code 6 ends the loop and is returned.
		/// </summary>
		protected internal ByteBuffer3 DecodeObject(byte[] a)
		{
			int i;
			ByteBuffer3 retString;

			this.State.IsAuthenticated = true;
			retString = null;
			
		    // C# locks are reentrant, so TransformBytes can already hold this lock when it calls
		    // in here on the same thread.
		    lock (Payload)
			{
				try
				{
					while (this.State.IsAuthenticated)
					{
						retString = (ByteBuffer3)AcquireConnection();
						if (retString == null)
						{
							this.State.IsAuthenticated = false;
							break;
						}

						// The flag stays true only while each compared byte differs from the
						// packet's code, so the first match clears it and stops both loops.
						for (i = 0; i < a.Length && this.State.IsAuthenticated; i++)
						{
							this.State.IsAuthenticated = ReadStatusCode(retString) != a[i];
						}

						// With no expected bytes, the first packet that arrives is returned
						// without being processed.
						if (a.Length == 0)
						{
							this.State.IsAuthenticated = false;
						}

						if (this.State.IsAuthenticated)
						{
							this.ProcessRequest(retString);
						}
					}
				}
				finally
				{
					// Runs on both normal exit and exception, so the flag never stays set and
					// DisposeObject is always called on Payload.
					this.State.IsAuthenticated = false;
					NetworkUtilities.DisposeObject(Payload);
				}

			} //end lock

			return retString;
		}

		/// <summary>
		/// Wraps a single expected code in a one-element array for DecodeObject.
		/// </summary>
		protected internal ByteBuffer3 DecodeSingleByte(byte a)
		{
			object retVal;


			byte[] ba = new byte[1];
			ba[0] = a;
			retVal = DecodeObject(ba);

			return (ByteBuffer3)retVal;
		}

		/// <summary>
		/// Sends expectedPattern and then waits for a reply carrying code b.
		/// </summary>
		protected internal ByteBuffer3 EncodeByte(ByteBuffer3 expectedPattern, byte b)
		{
			object retVal;


			byte[] ba = new byte[1];
			ba[0] = b;
			retVal = this.TransformBytes(expectedPattern, ba);

			return (ByteBuffer3)retVal;
		}//end

		protected internal ByteBuffer3 TransformBytes(ByteBuffer3 a, byte[] b)
		{
			object retVal;


			// Holding the lock across both calls keeps other threads from sending or reading
			// between this send and its matching reply.
			lock (Payload)
			{
				SendPacket(a);
				retVal = DecodeObject(b);
			}//End Lock

			return (ByteBuffer3)retVal;
		}//end

		/// <summary>
		/// Clears the handshake, cipher and MAC state before starting again. The final three calls
		/// must come last, because they run against the freshly reset fields.
		/// </summary>
		protected internal virtual void Initialize()
		{
			
			IsDirty2 = false;

			this.State.Headers = (string[])KeywordCatalog.ExtendWithSelectKeywords(State.Headers);
			this.State.Values = (string[])KeywordCatalog.ExtendWithOperatorNames(State.Values);
			ClientKexAlgorithms = KeywordCatalog.ExtendWithFunctionNames(ClientKexAlgorithms);
			ParameterTypes = KeywordCatalog.ExtendWithDataTypeNames(ParameterTypes);
			Names = KeywordCatalog.ExtendWithTypeNames(Names);
			this.State.Mode = 0;
			RetryCount4 = 0;
			Encryptor = null;
			Decryptor = null;
			KeyedHash = null;
			ReceiveMac = null;
			HashLength = 0;
			this.State.Flags = 0;
			this.WindowSize = 0;
			// Buffers are reset to DataChannelBase.EmptyBytes rather than null.
			this.buffer = DataChannelBase.EmptyBytes;
			this.IvBytes = DataChannelBase.EmptyBytes;
			base.protocolFlags = DataChannelBase.EmptyBytes;

			this.State.Channel = null;
			this.State.Session = null;
			IsAuthenticated4 = false;
			this.State.HasPending = false;
			this.State.BufferSize = 0;
			this.State.Port = 0;
			SendOffset = 0;
			ReceiveOffset = 0;
			// Both retry count and timeout restart at 8 on every reset.
			this.State.RetryCount = 8;
			this.State.Timeout = 8;

			Modulus = null;
			Exponent = null;
			ParentNode = null;
			ClientCookie = null;
			ContextNode = null;

			ChildNode = null;
			ExchangeHash = null;
			ComputedHash = null;
			ExpectedHash = null;

			ClientIdentity = ResponseParser.DecodeStringAlternate(5, 333513047, 'P');
			ServerIdentity = ResponseParser.DecodeStringAlternate(7, 333513045, 'c');

			ChunkBuffer2 = null;
			ChunkKey = null;
			HostKeyBlob = null;

			CurrentIndex = 0;

			ResultSetResponse.ClearTable<System.Collections.Hashtable>(Handles, 'ˑ', 'ʽ');

			NextMonthRange2.ClearList<System.Collections.ArrayList>(State.Options, 'ʠ', 721);

			this.ResetState();
			this.SendPacket();
			this.FinishExchange();

		} //End

		/// <summary>
		/// Performs the opening text exchange. It writes Label8 followed by CR LF, reads the reply
		/// with ReadValue(1024), and appends the reply to a prefix string to build the request.
		/// </summary>
		protected internal void SendPacket()
		{
			object connString;
			object request;
			AppException e;

			this.Connect(Label8);
			this.Log(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 6, 'Ê', 279019571), Label8, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxTruncate), 2, 1094186479), '˭', 647));
			
            this.SendText(Label8);
			this.SetPayload(DataChannelBase.CrLfBytes);
			this.SetHandshakeState(true);
			

			connString = null;
			request = ResponseParser.DecodeStringAlternate(7, 333513045, '\b');
			connString = this.ReadValue(1024);
			request = QueryPreparationStatement.ConcatenateValues<string, string>((string)request, connString as string, 878, 888);

            // Extra text is appended only when the reply lacks a given token and the request is
            // still shorter than 65536 characters.
            if (!((string)connString).Contains(TDS.Core.TDS_Token.DecodeCachedString(typeof(DataConnection2), 3, 1094154789)) && ((string)request).Length < 65536)
            {
				request = QueryPreparationStatement.ConcatenateValues<string, string>((string)request, DaemonDataSourceFactory.ResolveName('¹', 6, 1485138184, typeof(MelmeTro.Formatters.isdigit)), 288, 310);
			}

			// A reply that does not match Filter produces error 1002. It is thrown when
			// IsConnected9 is set; otherwise it is logged and passed to AssignError, and Connect2
			// is not called.
			if (!this.MatchesText(connString as string, Filter))
			{
				e = new AppException(1002, QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(9L, null, 994111680, 1), connString as string, 912, 902));

				if (this.IsConnected9)
				{
					throw e;
				}

				this.Log(MelmeTro.core.ConnectionOption.DecodeString(13, 1116075431, 0) + (string)connString + TDS.Core.TDS_Token.DecodeCachedString(typeof(TDS.Core.TDS_INFO), 7, 1094186474));
				this.AssignError(e);
			}
			else
			{
				this.Connect2((string)request);
				this.SetHandshakeState(false);
			}

			// The payload is cleared again on the paths that do not throw.
			this.SetPayload(DataChannelBase.EmptyBytes);
		}
		/// <summary>
		/// Builds a packet with CreatePacket(20), sixteen zero bytes, ten strings and a false flag.
		/// ClientKexAlgorithms, ParameterTypes and Names are each written twice in a row, every
		/// time joined with a separator from ECertMgr.DecodeString.
		/// </summary>
		protected internal void BuildRequest()
		{
			object connString;

			this.Log(StringResolver.DecodeString(6L, null, 994112000, 7));

			connString = CreatePacket(20);

			((ByteBuffer3)connString).WriteZeroes(16);


			((ByteBuffer3)connString).WriteString(StringDecoder.JoinWithSeparator(State.Headers, nsoftware.IPWorks.ECertMgr.DecodeString(13, 6, 675265676)));
			((ByteBuffer3)connString).WriteString(StringDecoder.JoinWithSeparator(State.Values, nsoftware.IPWorks.ECertMgr.DecodeString(11, 1, 675265675)));
			((ByteBuffer3)connString).WriteString(StringDecoder.JoinWithSeparator(ClientKexAlgorithms, nsoftware.IPWorks.ECertMgr.DecodeString(15, 3, 675265673)));
			((ByteBuffer3)connString).WriteString(StringDecoder.JoinWithSeparator(ClientKexAlgorithms, nsoftware.IPWorks.ECertMgr.DecodeString(5, 7, 675265677)));
			((ByteBuffer3)connString).WriteString(StringDecoder.JoinWithSeparator(ParameterTypes, nsoftware.IPWorks.ECertMgr.DecodeString(7, 0, 675265674)));
			((ByteBuffer3)connString).WriteString(StringDecoder.JoinWithSeparator(ParameterTypes, nsoftware.IPWorks.ECertMgr.DecodeString(7, 7, 675265677)));
			((ByteBuffer3)connString).WriteString(StringDecoder.JoinWithSeparator(Names, nsoftware.IPWorks.ECertMgr.DecodeString(11, 8, 675265666)));
			((ByteBuffer3)connString).WriteString(StringDecoder.JoinWithSeparator(Names, nsoftware.IPWorks.ECertMgr.DecodeString(8, 4, 675265678)));
			((ByteBuffer3)connString).WriteString(ResponseParser.DecodeStringAlternate(3, 333513041, 'ý'));
			((ByteBuffer3)connString).WriteString(ResponseParser.DecodeStringAlternate(3, 333513041, '\u009A'));
			((ByteBuffer3)connString).WriteBool(false);
			
			(connString as ByteBuffer3).WriteBlob(DataChannelBase.EmptyBytes);
			
			// The packet's tail from GetTail(5) goes to SetKey before the packet is sent.
			this.SetKey(((ByteBuffer3)connString).GetTail(5));
			
			// state is reset to 0 before sending, so any reply handling starts from state 0.
			state = 0;
			this.Log(TDS.Core.TDS_Token.DecodeCachedString(typeof(PoolEntryLoader), 1, 1094155230));
			
			this.SendPacketChecked((ByteBuffer3)connString, true);
		}
		/// <summary>
		/// Stores the blob as HostKeyBlob, replacing any earlier value.
		/// </summary>
		public void SetPayload3(byte[] a)
		{
			HostKeyBlob = a;
		}

		/// <summary>
		/// Returns ClientCookie, not a separate root field.
		/// </summary>
		public BigNumber GetRootNode()
	    {
			object value;
			value = ClientCookie;

			return (BigNumber)value;
		}

		public BigNumber GetContextNode()
		{
			object value;
			value = ContextNode;

			return (BigNumber)value;
		}

		/// <summary>
		/// Parses a as a base-16 number, so "ff" becomes 255, and passes it to SendKeyExchange.
		/// </summary>
		public void AddNamedNode(string a)
		{
			SendKeyExchange(new BigNumber(a, 16));
		}

		/// <summary>
		/// Returns ParentNode in base 16, or a fixed decoded string while ParentNode is still null.
		/// </summary>
		public string GetLabel()
		{
			object retStr;

			if (ParentNode == null)
				retStr= ResponseParser.DecodeStringAlternate(0, 333513042, 'b');
			else
				retStr = ParentNode.ToString(16);

			
			return (string)retStr;
		} //End
	}
}
