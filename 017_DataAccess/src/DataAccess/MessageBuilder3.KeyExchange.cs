/*
 * Runs the client side of a key exchange over a ChannelStream, along with the connect and
 * disconnect state around it. SetConnected(true) runs Initialize under a lock on Payload and, if
 * that fails, tears the connection down with Connect(false). ReadNegotiation tests
 * KeyAlgorithmName to choose one of three paths: a group request (packet 34), an elliptic-curve
 * init (packet 30), or a packet 30 built from GetRootNode. ReadGroupParameters answers the group
 * path with packet 32. Load computes ChildNode by the elliptic-curve derivation or by ModPow,
 * using the same name test as ReadNegotiation. The plain setters store identities, keys and peer
 * values for these later steps.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using MelmeTro.core;
using MelmeTro;
using EvdeFen.Sql;
using TDS.Core;

namespace DataAccess
{
	internal partial class MessageBuilder3 : ChannelStream
	{
		public void SetConnected(bool a)
		{
			// The whole connect or disconnect transition runs under one lock, so two callers
			// cannot both start or tear down a connection.
			lock (this.Payload)
			{
				if (a)
				{
					// Connecting twice is refused with code 104, and no state is changed.
					if (this.IsStateComplete())
					{
						throw new AppException(104, (string)MelmeTro.core.MIMEPart.DecodeText(null, 0, '~', 278923411));
					}
					try
					{
						this.Initialize();
						// isDisposed is set only after Initialize returns, so a failed Initialize
						// leaves it unchanged.
						this.isDisposed = true;
					}
					catch (Exception obj)
					{
						// The connection is torn down before the error is rethrown, so the caller
						// never gets a half-initialised stream.
						this.Connect(false);
						if (obj is AppException)
						{
							// An AppException is wrapped again so that its own code is kept. Any
							// other exception is reported as code 1036 with its message appended.
							throw new AppException(obj);
						}
						throw new AppException(obj, 1036, QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(1, 333566029, '¢'), AppException.GetMessage(obj), 350, 328) as string);
					}
				}
				else if (this.IsStateComplete())
				{
					this.isDisposed = false;
					ResultSetResponse.ClearTable<Hashtable>(this.Handles, 'Ĝ', 'Ű');
					this.Connect(false);
				}
			}
		}

		protected internal override void Initialize()
		{
			// The order matters: state and connection are cleared and handshake mode is set before
			// base.Initialize runs. The session is reset last.
			this.ResetState();
			this.connection = null;
			this.SetPayload(DataChannelBase.Immediate);
			this.SetHandshakeState(true);
			this.FlushResults(true, true);
			base.Initialize();
			this.ProcessRecord(ResponseParser.DecodeStringAlternate(2, 333566056, '£'));
			this.ResetSession();
		}

		public void Disconnect()
		{
			this.SetConnected(false);
		}

		public void CompleteExchange()
		{
			this.FinishExchange();
		}

		public string OpenChannel(string a)
		{
			return SubExpressionWrapper.ToText<object>((this.OpenSessionWithArgs(a, null) as StreamBuffer).GetLength(), 'à', 163) as string;
		}

		public string CreateChannel(string a, int b, string c, int d)
		{
			object session = this.CreateSession(a, b, c, d);
			return SubExpressionWrapper.ToText<object>((session as StreamBuffer).GetLength(), 'ϑ', 914) as string;
		}

		public void SendToChannel(string a, string b, int c, int d, bool e, string f)
		{
			this.SendMessage(this.FindChannel(a), b, c, d, e, f);
		}

		public void SendAttachmentToChannel(string a, string b, string c)
		{
			this.SendAttachment(this.FindChannel(a), b, c);
		}

		protected internal override void OnConnected()
		{
			this.SetSessionValue(22);
		}

		protected internal override string RunScript(string[] a, string[] b)
		{
			return ChannelStream.FindFirstDifference(a, b) as string;
		}

		public override void SendPacket(BigNumber a)
		{
			this.ClientCookie = a;
		}

		public override void SetContextNode(BigNumber a)
		{
			this.ContextNode = a;
		}

		public override void Load()
		{
			// This is the same name test that made ReadNegotiation send the elliptic-curve init,
			// so LocalKey is expected to exist here.
			if (KeywordCatalog.IsReservedWord(this.KeyAlgorithmName))
			{
				Array array = null;
				CipherTransform2 transform = new CipherTransform2();
				// Takes half of the byte length, minus one byte. For example, a 65-byte value
				// gives num = 32, so there are two 32-byte halves.
				int num = (this.ContextNode.ToByteArray().Length - 1) / 2;
				byte[] array2 = new byte[num];
				byte[] array3 = new byte[num];
				NCryptKeyStore.SplitBufferInHalves(this.ContextNode.ToByteArray(), ref array2, ref array3);
				transform.Trailer = array2;
				transform.Digest = array3;
				transform.Position = this.LocalKey.Curve;
				try
				{
					array = NCryptKeyStore.DeriveSecret(this.LocalKey.Provider, transform, false);
				}
				catch (Exception ex)
				{
					// A derivation failure is reported as code 1038 with the underlying message.
					throw new AppException(1038, AppException.GetMessage(ex));
				}
				// The leading 1 makes the derived bytes read as a positive number.
				this.ChildNode = new BigNumber(1, array as byte[]);
			}
			else
			{
				// On the other paths the result is ContextNode raised to ParentNode modulo
				// Modulus.
				this.ChildNode = this.ContextNode.ModPow(this.ParentNode, this.Modulus);
			}
		}

		public override void Connect(string a)
		{
			this.ClientIdentity = a;
		}

		public override void Connect2(string a)
		{
			this.ServerIdentity = a;
		}

		public override string GetIdentity()
		{
			return this.ServerIdentity;
		}

		public override void SetKey(byte[] a)
		{
			this.ChunkBuffer2 = a;
		}

		public override void SetPayload2(byte[] a)
		{
			this.ChunkKey = a;
		}

		protected internal override void ReadNegotiation(ByteBuffer3 a)
		{
			base.ReadNegotiation(a);
			if (KeywordCatalog.IsHeaderMatch(this.KeyAlgorithmName))
			{
				this.SendGroupRequest();
			}
			else if (KeywordCatalog.IsReservedWord(this.KeyAlgorithmName))
			{
				this.SendEcdhInit();
			}
			else
			{
				this.PrepareExchange();
				this.Log(DaemonDataSourceFactory.ResolveName('Ò', 2, 1485158011, typeof(HandlerRegistry.TokenHandler)));
				ByteBuffer3 byteBuffer = ChannelStream.CreatePacket(30);
				byteBuffer.WriteBlob(this.GetRootNode().ToByteArray());
				this.SendPacketChecked(byteBuffer, true);
			}
		}

		protected internal void SendGroupRequest()
		{
			this.Log(nsoftware.IPWorks.ECertMgr.DecodeText(13, 0, 675196160));
			ByteBuffer3 byteBuffer = ChannelStream.CreatePacket(34);
			// Writes three sizes in this order: 1024, MinimumBits, 8192.
			byteBuffer.WriteInt32(1024);
			byteBuffer.WriteInt32(this.MinimumBits);
			byteBuffer.WriteInt32(8192);
			this.SendPacketChecked(byteBuffer, true);
		}

		protected internal void SendEcdhInit()
		{
			this.Log(TDS.Core.TDS_Token.DecodeCachedString(typeof(PreviousYearRange), 5, 1094155508));
			try
			{
				ByteBuffer3 byteBuffer = ChannelStream.CreatePacket(30);
				NCryptKeyStore keyStore = CryptoHelpers.CreateAsymmetric(MelmeTro.core.MIMEPart.DecodeText(null, 5, 'G', 278950055)) as NCryptKeyStore;
				// Each of the three names sets provider mode 0, 1 or 2 with its own hash. If no
				// name matches, the default mode is kept and ExchangeHash is not changed.
				if (SmpSessionTable.KeysEqual<string, string>(this.KeyAlgorithmName, StringResolver.DecodeString(4L, null, 994113364, 1), 'ġ', 'ŏ'))
				{
					keyStore.SetProviderMode(0);
					this.ExchangeHash = CryptoHelpers.CreateHash(ResponseParser.DecodeStringAlternate(0, 333546373, '×'));
				}
				else if (SmpSessionTable.KeysEqual<string, string>(this.KeyAlgorithmName, StringResolver.DecodeString(10L, null, 994113347, 1), '˃', 'ʭ'))
				{
					keyStore.SetProviderMode(1);
					this.ExchangeHash = CryptoHelpers.CreateHash(nsoftware.IPWorks.ECertMgr.DecodeText(10, 1, 675225983));
				}
				else if (SmpSessionTable.KeysEqual<string, string>(this.KeyAlgorithmName, StringResolver.DecodeString(6L, null, 994113390, 1), 'É', '§'))
				{
					keyStore.SetProviderMode(2);
					this.ExchangeHash = CryptoHelpers.CreateHash(MelmeTro.Formatters.toitalic.DecodeText(991511218, ']', 8));
				}
				this.LocalKey = keyStore.CreateSnapshot(true);
				// ClientCookie holds the exported public key, and its bytes are the packet
				// payload.
				this.ClientCookie = new BigNumber(this.LocalKey.ExportPublicKey(false));
				byteBuffer.WriteBlob(this.ClientCookie.ToByteArray());
				this.SendPacketChecked(byteBuffer, true);
			}
			catch (System.Security.Cryptography.CryptographicException ex)
			{
				// Only CryptographicException is converted here, to code 1038. Other exceptions
				// pass through unchanged.
				throw new AppException(1038, AppException.GetMessage(ex));
			}
		}

		protected internal void ReadGroupParameters(ByteBuffer3 a)
		{
			this.Modulus = new BigNumber(1, a.ReadPrefixedBytes());
			this.Exponent = new BigNumber(1, a.ReadPrefixedBytes());
			// The modulus bit length sets the random size below. For example, 2048 bits gives 256
			// random bytes.
			int num = this.Modulus.GetBitLength();
			try
			{
				if (SmpSessionTable.KeysEqual<string, string>(this.KeyAlgorithmName, KeywordCatalog.FooterText, 'Ǯ', 'ƀ'))
				{
					this.ExchangeHash = CryptoHelpers.CreateHash(ResponseParser.DecodeStringAlternate(7, 333546370, 'h'));
				}
				else
				{
					this.ExchangeHash = CryptoHelpers.CreateHash(ReturnValueCommand.DecodeTableEntry(1079448483, 5, 0, 15L));
				}
			}
			catch (System.Security.Cryptography.CryptographicException ex)
			{
				// A hash creation failure is reported as code 1034.
				throw new AppException(1034, QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.DecodeText(4, 4, 675196232), AppException.GetMessage(ex), 1017, 1007) as string);
			}
			this.SendKeyExchange(new BigNumber(1, CryptoHelpers.CreateRandomBytes(num / 8)));
			this.Log(SqlExpression2.JoinStrings<object, object, object>(MelmeTro.core.MIMEPart.DecodeText(null, 4, 'ú', 279020014), num, MelmeTro.Formatters.toitalic.DecodeText(991508747, '\n', 1), 763, 748));
			ByteBuffer3 byteBuffer = ChannelStream.CreatePacket(32);
			// The packet carries whatever ClientCookie holds after SendKeyExchange has run.
			byteBuffer.WriteBlob(this.ClientCookie.ToByteArray());
			this.SendPacketChecked(byteBuffer, true);
		}
	}
}
