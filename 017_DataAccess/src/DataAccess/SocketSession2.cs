using System;
using System.Collections;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace DataAccess
{
	internal class SocketSession2 : ChannelStream, ICloneable
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct Slot
		{
			internal int Index;

			internal string[] Names;
		}

		static SocketSession2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		protected internal string ConnectionId;

		private string server;

		private string database;

		private string banner;

		private ItemList prompts;

		private ConnectionSetting2.ParseState settings;

		internal int timeout;

		internal string label;

		internal string[] columns;

		internal bool isOpen4;

		internal bool isDirty;

		internal SocketSession2(object mgr, Socket sock, string dsn)
			: base(mgr, sock, dsn)
		{
			settings = new ConnectionSetting2.ParseState();
			settings.buffer = null;
			ConnectionId = null;
			settings.start = 3;
			settings.end = 0;
			server = ResponseParser.DecodeStringAlternate(3, 333513041, '"');
			database = ResponseParser.DecodeStringAlternate(4, 333513046, '\u0017');
			banner = ResponseParser.DecodeStringAlternate(8, 333513050, 'û');
			prompts = new ItemList();
			if (mgr is SftpServerBase owner)
			{
				settings.buffer = owner;
			}
			ConnectionId = dsn;
		}

		public string GetStatusMessage()
		{
			return (string)ConnectionId;
		}

		public string StopThreads()
		{
			object hostName = GetHostName2();
			return hostName as string;
		}

		public int GetKeepAlive()
		{
			return settings.end;
		}

		public void SetPageSize(int count)
		{
			settings.end = count;
		}

		public string GetStatusDetail()
		{
			return (string)database;
		}

		public void SetDatabase(string db)
		{
			database = db;
		}

		public string GetActive()
		{
			return (string)server;
		}

		public void SetServer(string cat)
		{
			server = cat;
		}

		public string GetStopRequested()
		{
			return (string)(object)banner;
		}

		public void SetFilter(string sch)
		{
			banner = sch;
		}

		public void SetDepth(int opts)
		{
			settings.start = opts;
		}

		public override bool IsProtocolFlagSet()
		{
			return (bool)settings.buffer.IsProtocolFlagSet();
		}

		public override void SetCounter(int timeout)
		{
			if (timeout < 0)
			{
				throw new AppException(202, ReturnValueCommand.DecodeTableEntry(1079320454, 2, 7, 11L));
			}
			base.SetCounter(timeout);
		}

		protected internal override void Initialize()
		{
			try
			{
				Connect(true);
				base.Initialize();
				lock (Payload)
				{
					Authenticate();
				}
				ResetSession();
			}
			catch (Exception ex)
			{
				string str = QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079320483, 15, 6, 4L), AppException.GetMessage(ex as Exception), 236, 250);
				Log(str);
				try
				{
					FlushResults(false, false);
				}
				catch (AppException)
				{
				}
			}
		}

		public override void SendPacket(BigNumber name)
		{
			ContextNode = name;
		}

		public override void SetWriter(BigNumber key)
		{
			ClientCookie = key;
		}

		public override void Load()
		{
			object obj = null;
			if (!KeywordCatalog.IsReservedWord(KeyAlgorithmName))
			{
				ChildNode = ClientCookie.ModPow(ParentNode, Modulus);
				return;
			}
			CipherTransform2 transform = new CipherTransform2();
			int num = (ClientCookie.ToByteArray().Length - 1) / 2;
			byte[] array = new byte[num];
			byte[] array2 = new byte[num];
			NCryptKeyStore.SplitBufferInHalves(ClientCookie.ToByteArray(), ref array, ref array2);
			transform.Trailer = array;
			transform.Digest = array2;
			transform.Position = KeyParameters.Position;
			try
			{
				obj = NCryptKeyStore.DeriveSharedSecret(KeyParameters.Header, transform, false);
			}
			catch (Exception ex)
			{
				throw new AppException(1038, AppException.GetMessage(ex));
			}
			ChildNode = new BigNumber(1, obj as byte[]);
		}

		public override void Connect(string sig)
		{
			ServerIdentity = sig;
		}

		public override void Connect2(string sig)
		{
			ClientIdentity = sig;
		}

		public override string GetIdentity()
		{
			object obj = ClientIdentity;
			return (string)obj;
		}

		public override void SetKey(byte[] key)
		{
			ChunkKey = key;
		}

		public override void SetPayload2(byte[] key)
		{
			ChunkBuffer2 = key;
		}

		public string GetStatusText()
		{
			object text = settings.buffer.GetStatusText();
			return text as string;
		}

		public ItemList GetWorkerThread()
		{
			if (prompts != null && prompts.CountItems() > 0)
			{
				return prompts;
			}
			return settings.buffer.GetPromptList() as ItemList;
		}

		public string PumpWorker()
		{
			string result = ResponseParser.DecodeStringAlternate(6, 333513044, '§');
			if (prompts != null && prompts.CountItems() != 0)
			{
				ByteBuffer6 builder = new ByteBuffer6();
				for (int i = 0; i < prompts.CountItems(); i++)
				{
					if (i > 0)
					{
						builder.AppendChar(';');
					}
					ReaderSettings prompt = (ReaderSettings)prompts.GetValueAt(i);
					string text = prompt.GetText();
					for (int j = 0; j < execmodel.ExistsExecutor.GetLength<string>(text, 'ǩ', 'ǝ'); j++)
					{
						char c = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(text, j, 'ʮ', 704);
						if (c == '\\' || c == ',' || c == ';')
						{
							builder.AppendChar('\\');
						}
						builder.AppendChar(c);
					}
					builder.AppendText(QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(4L, null, 994101982, 1), prompt.GetFlag() ? ReturnValueCommand.DecodeTableEntry(1079452923, 22, 2, 9L) : TDS.Core.TDS_Token.DecodeCachedString(typeof(NotCriteriaNormalizer), 0, 1094166851), 118, 96));
				}
				result = builder.GetText();
			}
			return result;
		}

		public void ParseQuery(string text)
		{
			NextMonthRange2.ClearList<ArrayList>(prompts, '÷', 134);
			if (StringDecoder.IsNullOrEmpty(text))
			{
				return;
			}
			text = EvdeFen.Functions.UPPER.NormalizeText<string>(text, 814, 878);
			if (execmodel.ExistsExecutor.GetLength<string>(text, 'ƛ', 'Ư') == 0)
			{
				return;
			}
			ByteBuffer6 name = new ByteBuffer6();
			ByteBuffer6 value = new ByteBuffer6();
			int state = 0;
			for (int i = 0; i < execmodel.ExistsExecutor.GetLength<string>(text, 'ˈ', '˼'); i++)
			{
				char c = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(text, i, 'Ħ', 328);
				switch (state)
				{
				case 0:
					if (c == '\\' && i < execmodel.ExistsExecutor.GetLength<string>(text, 'Ξ', 'Ϊ') - 1)
					{
						i++;
						name.AppendChar(EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(text, i, 'ʊ', 740));
					}
					else if (c == ',')
					{
						state = 1;
					}
					else
					{
						name.AppendChar(c);
					}
					break;
				case 1:
					if (c == '=')
					{
						value.TrimStart();
						value.TrimEnd();
						if (!value.EqualsText(MelmeTro.core.MIMEPart.DecodeText(null, 5, 'S', 279020917)))
						{
							return;
						}
						value.Clear();
						state = 2;
					}
					else
					{
						value.AppendChar(c);
					}
					break;
				case 2:
					if (c == ';')
					{
						value.TrimStart();
						value.TrimEnd();
						if (!value.EqualsText(ReturnValueCommand.DecodeTableEntry(1079452923, 8, 2, 2L)) && !value.EqualsText(TDS.Core.TDS_Token.DecodeCachedString(typeof(AliasStatement), 1, 1094166850)))
						{
							return;
						}
						MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(prompts, new ReaderSettings(name.GetText(), value.EqualsText(ReturnValueCommand.DecodeTableEntry(1079452922, 27, 3, 11L))), 305, 256);
						name.Clear();
						value.Clear();
						state = 0;
					}
					else
					{
						value.AppendChar(c);
					}
					break;
				}
			}
			if (state == 2)
			{
				prompts.Add(new ReaderSettings(name.GetText(), value.EqualsText(ReturnValueCommand.DecodeTableEntry(1079452924, 17, 5, 13L))));
			}
		}

		protected internal override string RunScript(string[] arrStop, string[] arrJoin)
		{
			return ChannelStream.FindFirstDifference(arrJoin, arrStop) as string;
		}

		protected internal override void ReadNegotiation(ByteBuffer3 ms)
		{
			base.ReadNegotiation(ms);
			if (!KeywordCatalog.IsReservedWord(KeyAlgorithmName))
			{
				if (!KeywordCatalog.IsHeaderMatch(KeyAlgorithmName))
				{
					PrepareExchange();
				}
				return;
			}
			try
			{
				NCryptKeyStore keyStore = (NCryptKeyStore)(object)CryptoHelpers.CreateAsymmetric(MelmeTro.core.MIMEPart.DecodeText(null, 2, 'v', 278950048));
				if (SmpSessionTable.KeysEqual<string, string>(KeyAlgorithmName, StringResolver.DecodeString(1L, null, 994113367, 2), 'Λ', 'ϵ'))
				{
					keyStore.SetProviderMode(0);
					ExchangeHash = CryptoHelpers.CreateHash(ResponseParser.DecodeStringAlternate(5, 333546368, 'Á'));
				}
				else if (SmpSessionTable.KeysEqual<string, string>(KeyAlgorithmName, StringResolver.DecodeString(11L, null, 994113345, 3), '\u034F', '̡'))
				{
					keyStore.SetProviderMode(1);
					ExchangeHash = CryptoHelpers.CreateHash(nsoftware.IPWorks.ECertMgr.DecodeText(4, 7, 675225977));
				}
				else if (SmpSessionTable.KeysEqual<string, string>(KeyAlgorithmName, StringResolver.DecodeString(15L, null, 994113387, 4), 'ǣ', 'ƍ'))
				{
					keyStore.SetProviderMode(2);
					ExchangeHash = CryptoHelpers.CreateHash(MelmeTro.Formatters.toitalic.DecodeText(991511230, 'L', 4));
				}
				KeyParameters = keyStore.CreateSnapshot(true);
				ContextNode = new BigNumber(KeyParameters.Finish(false));
			}
			catch (Exception value)
			{
				Connect(false);
				throw new AppException(1038, AppException.GetMessage((Exception)value));
			}
		}

		protected internal void Connect(ByteBuffer3 key, bool oldRequest)
		{
			IsHashReady = oldRequest;
			MaximumBits = (oldRequest ? 1024 : key.ReadInt32());
			MinimumBits = key.ReadInt32();
			PreferredBits = (oldRequest ? 8192 : key.ReadInt32());
			int num = -1;
			Log(ArrayJoiner.JoinValues(new object[7]
			{
				ReturnValueCommand.DecodeTableEntry(1079320539, 27, 5, 12L),
				MaximumBits,
				nsoftware.IPWorks.ECertMgr.DecodeText(2, 7, 675264710),
				MinimumBits,
				nsoftware.IPWorks.ECertMgr.DecodeText(11, 7, 675264710),
				PreferredBits,
				MelmeTro.core.MIMEPart.DecodeText(null, 7, '/', 278967177)
			}, 'ɉ', 'ȣ'));
			int i;
			for (i = 0; i < KeywordCatalog.BlockSizes.Length && KeywordCatalog.BlockSizes[i] < MinimumBits; i++)
			{
			}
			if (i < KeywordCatalog.BlockSizes.Length)
			{
				num = i;
			}
			if (num < 0)
			{
				num = ((MinimumBits >= 1024) ? (KeywordCatalog.BlockSizes.Length - 1) : 0);
			}
			Modulus = new BigNumber(KeywordCatalog.ExtraKeywords[num], 16);
			Exponent = new BigNumber(MelmeTro.core.MIMEPart.DecodeText(null, 5, '×', 278967183), 10);
			int num2 = Modulus.BitLength();
			WriteLength(Modulus.BitLength());
			Log(SqlExpression2.JoinStrings<object, object, object>(MelmeTro.core.MIMEPart.DecodeText(null, 0, 'P', 279020010), num2, MelmeTro.Formatters.toitalic.DecodeText(991508738, 'À', 8), 421, 434));
			key = ChannelStream.CreatePacket(31);
			key.WriteBlob(Modulus.ToByteArray());
			key.WriteBlob(Exponent.ToByteArray());
			SendPacketChecked(key, true);
		}

		protected internal void WriteLength(int c)
		{
			try
			{
				if (SmpSessionTable.KeysEqual<string, string>(KeyAlgorithmName, KeywordCatalog.FooterText, 'ɓ', 'Ƚ'))
				{
					ExchangeHash = CryptoHelpers.CreateHash(ResponseParser.DecodeStringAlternate(6, 333546371, '®'));
				}
				else
				{
					ExchangeHash = CryptoHelpers.CreateHash(ReturnValueCommand.DecodeTableEntry(1079448485, 14, 6, 5L));
				}
				SendKeyExchange(new BigNumber(1, CryptoHelpers.CreateRandomBytes(c / 8)));
			}
			catch (CryptographicException ex)
			{
				throw new AppException(1006, QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.DecodeText(c, 0, 675196236), AppException.GetMessage(ex as CryptographicException), 704, 726));
			}
		}

		protected internal void SendHeader(ByteBuffer3 key)
		{
			byte[] hostKey = (byte[])GetKeyBytes(ServerAlgorithmList);
			byte code = 31;
			SetPayload3(hostKey);
			SetWriter(new BigNumber(1, key.ReadPrefixedBytes()));
			BuildHashInput();
			try
			{
				if (KeywordCatalog.IsHeaderMatch(KeyAlgorithmName))
				{
					code = 33;
				}
				ByteBuffer3 obj = ChannelStream.CreatePacket(code);
				obj.WriteBlob(hostKey);
				obj.WriteBlob(GetContextNode().ToByteArray());
				ReadEncrypted(obj, GetHashOutput(), ServerAlgorithmList);
				Log(ResponseParser.DecodeStringAlternate(2, 333567448, '\u0083'));
				SendPacketChecked(obj, true);
				Log(DaemonDataSourceFactory.ResolveName('\u008F', 6, 1485146317, typeof(IOwnershipCheck)));
				DeriveKeys();
				if (!IsSending)
				{
					Commit();
				}
			}
			catch (Exception ex)
			{
				string str = QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(4, 333567459, 'b'), AppException.GetMessage((object)ex as Exception), 967, 977);
				throw new AppException(1000, (string)str);
			}
		}

		protected internal override void Connect()
		{
			Log(nsoftware.IPWorks.ECertMgr.DecodeText(14, 2, 675196804));
			InitializeKey(HostKeyType, IntegrityKey, EncryptionKey, CipherName, ClientCipherKey, KeyExchangeMethod);
		}

		protected internal override void Commit()
		{
			Log(TDS.Core.TDS_Token.DecodeCachedString(typeof(MySqlDbFactory), 8, 1094156226));
			SendPacketChecked(ChannelStream.CreatePacket(21), true);
			InitializeKeys(MacAlgorithm, ClientMacKey, ClientIv, CompressionAlgorithm, ReceiveBuffer, HostKeyFingerprint);
		}

		public override StreamBuffer GetChannel(string name)
		{
			int index = CurrentIndex;
			while (NetworkUtilities.GetDictionaryValue((IDictionary)Handles, SubExpressionWrapper.ToText<object>(index, 'Ǝ', 461)) != null)
			{
				index = (index + 1) % GetMaxChannels();
				if (index == CurrentIndex)
				{
					throw new AppException(1020, MelmeTro.core.ConnectionOption.DecodeString(12, 1116075492, 7));
				}
			}
			CurrentIndex = index;
			string key = (string)SubExpressionWrapper.ToText<object>(CurrentIndex, 'ǒ', 401);
			string filename = ConditionNormalizer2.ConcatOrReplace<string, string, string>(ConnectionId, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.TableConstraintType), 0, 1094158638), key, 'Ā', 362);
			Log(nsoftware.IPWorksSSH.ESExec.ConcatAll(new string[5]
			{
				ResponseParser.DecodeStringAlternate(6, 333565668, 'k'),
				name,
				ResponseParser.DecodeStringFromTable(6, 851916813, '\u001E'),
				filename,
				TDS.Core.TDS_Token.DecodeCachedString(typeof(AggregateOperator), 4, 1094165788)
			}, 763, 728));
			StreamBuffer channel = (StreamBuffer)CreateChannel(this, name, filename);
			channel.SetWindow(CurrentIndex, GetInitialWindowSize(), GetMaximumPacketSize());
			NetworkUtilities.SetDictionaryValue(Handles, key, channel);
			return channel;
		}

		protected internal override void WriteChannelPacket(ByteBuffer3 ms)
		{
			int connid = CurrentIndex;
			bool noFreeChannel = false;
			string key = null;
			string filename = null;
			while (NetworkUtilities.GetDictionaryValue((IDictionary)Handles, SubExpressionWrapper.ToText<object>(connid, 'Ħ', 357)) != null)
			{
				connid = (connid + 1) % GetMaxChannels();
				if (connid == CurrentIndex)
				{
					noFreeChannel = true;
					break;
				}
			}
			if (!noFreeChannel)
			{
				CurrentIndex = connid;
				key = (string)SubExpressionWrapper.ToText<object>(CurrentIndex, 'ɞ', 541);
				filename = ConditionNormalizer2.ConcatOrReplace<string, string, string>(ConnectionId, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.ROUND), 5, 1094158635), key, '\u001A', 112);
			}
			string name = ms.ReadText();
			int senderChannel = ms.ReadInt32();
			long windowSize = ms.ReadInt32();
			int packetSize = ms.ReadInt32();
			byte[] text = ms.CopyRange(ms.GetPosition(), ms.GetLength() - ms.GetPosition());
			bool[] array = new bool[1];
			if (!noFreeChannel)
			{
				Configure(filename, name, text, array);
			}
			if (array[0])
			{
				StreamBuffer channel = (StreamBuffer)CreateChannel(this, name, filename);
				channel.SetWindow(CurrentIndex, 1048576, 16384);
				channel.SetCursor(senderChannel, windowSize, packetSize);
				NetworkUtilities.SetDictionaryValue(Handles, key, channel);
				ms = ChannelStream.CreatePacket(91);
				ms.WriteInt32(channel.GetMode());
				ms.WriteInt32(channel.GetLength());
				ms.WriteInt32(channel.GetRowCount());
				ms.WriteInt32(channel.GetIndex());
				OnChannelOpened(channel);
			}
			else
			{
				ms = ChannelStream.CreatePacket(92);
				ms.WriteInt32(senderChannel);
				if (!noFreeChannel)
				{
					ms.WriteInt32(2);
					ms.WriteString(MelmeTro.core.ConnectionOption.DecodeString(15, 1116074524, 4));
				}
				else
				{
					ms.WriteInt32(4);
					ms.WriteString(MelmeTro.core.ConnectionOption.DecodeString(7, 1116075495, 4));
				}
				ms.WriteString(ResponseParser.DecodeStringAlternate(0, 333513042, '\u009E'));
			}
			SendPacket(ms);
		}

		private void HandleServiceRequest(ByteBuffer3 ms)
		{
			string name = ms.ReadText();
			bool[] array = new bool[1];
			settings.buffer.FireServiceRequest(ConnectionId, name, array);
			if (array[0])
			{
				ByteBuffer3 reply = ChannelStream.CreatePacket(6);
				reply.WriteString(name);
				SendPacket(reply);
				SendError(7, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(7, 333567369, '\u0082'), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.timefromparts), 1, 1094156176), '÷', 157));
			}
		}

		private void Authenticate()
		{
			int attempts = 0;
			while (true)
			{
				ByteBuffer3 request = ReceivePacket(50);
				string user = null;
				if (settings.buffer.IsEncodingEnabled())
				{
					user = request.ReadEncodedString(DaemonDataSourceFactory.ResolveName('\u0091', 3, 1485140388, typeof(AggregateOperator.CountBigAccumulator)));
				}
				else
				{
					user = request.ReadText();
				}
				string service = request.ReadText();
				string method = StringConverter2.Normalize<string>(request.ReadText(), '[', 'A');
				string[] methods = new string[1]
				{
					GetStatusDetail()
				};
				bool[] accepted = new bool[1];
				bool[] partial = new bool[1];
				if (StringDecoder.EqualsIgnoreCase(method, ResponseParser.DecodeStringFromTable(0, 851951736, '\u0096')))
				{
					RaiseUserAuth(user, service, method, ResponseParser.DecodeStringAlternate(0, 333513042, 'A'), accepted, partial, methods, ResponseParser.DecodeStringAlternate(3, 333513041, 'à'));
					if (!accepted[0])
					{
						SendAuthFailure(methods, false);
						request = ReceivePacket(50);
						if (settings.buffer.IsEncodingEnabled())
						{
							user = request.ReadEncodedString(DaemonDataSourceFactory.ResolveName('ð', 6, 1485140385, typeof(IntegerMessage)));
						}
						else
						{
							user = request.ReadText();
						}
						service = request.ReadText();
						method = request.ReadText();
					}
				}
				if (!StringDecoder.EqualsIgnoreCase(method, ResponseParser.DecodeStringFromTable(3, 851951739, '\'')))
				{
					string[] allowed = StringDecoder.SplitStringSimple(methods[0], nsoftware.IPWorks.ECertMgr.DecodeText(8, 5, 675265679));
					if (!StringDecoder.ContainsObject(allowed, method))
					{
						SendAuthFailure(methods, false);
					}
					else if (StringDecoder.EqualsIgnoreCase(method, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.CriteriaExecutor.PasswordCriteria), 0, 1094167504)))
					{
						request.ReadBool();
						string password = null;
						if (settings.buffer.IsEncodingEnabled())
						{
							password = request.ReadEncodedString(DaemonDataSourceFactory.ResolveName('7', 6, 1485140385, typeof(Remote.Common.CoreReader)));
						}
						else
						{
							password = request.ReadText();
						}
						RaiseUserAuth(user, service, method, password, accepted, partial, methods, ResponseParser.DecodeStringAlternate(8, 333513050, 'ª'));
					}
					else if (StringDecoder.EqualsIgnoreCase(method, MelmeTro.Formatters.toitalic.DecodeText(991480338, '8', 2)))
					{
						bool hasSignature = request.ReadBool();
						string algorithm = request.ReadText();
						byte[] keyBlob = request.ReadPrefixedBytes();
						string fingerprint = null;
						if (ChannelStream.IsSupported(algorithm))
						{
							fingerprint = StringDecoder.DecodeDefault(StringDecoder.DecryptWithKeyIndex(keyBlob, ResponseParser.DecodeStringFromTable(1, 851946227, 'M'), 4));
						}
						else
						{
							fingerprint = StringDecoder.DecodeDefault(StringDecoder.DecryptWithKeyIndex(keyBlob, MelmeTro.core.MIMEPart.DecodeText(null, 4, 'H', 278941295), 4));
						}
						RaiseUserAuth(user, service, method, fingerprint, accepted, partial, methods, algorithm);
						if (accepted[0])
						{
							if (!hasSignature)
							{
								ByteBuffer3 keyAccepted = ChannelStream.CreatePacket(60);
								keyAccepted.WriteString(algorithm);
								keyAccepted.WriteBlob(keyBlob);
								request = EncodeByte(keyAccepted, 50);
								if (settings.buffer.IsEncodingEnabled())
								{
									user = request.ReadEncodedString(DaemonDataSourceFactory.ResolveName('\u0017', 6, 1485140385, typeof(Community.CsharpSqlite.Sqlite3.dxMallocInt)));
								}
								else
								{
									user = request.ReadText();
								}
								service = request.ReadText();
								method = StringConverter2.Normalize<string>(request.ReadText(), 'Ǧ', 'Ǽ');
								hasSignature = request.ReadBool();
								algorithm = request.ReadText();
								keyBlob = request.ReadPrefixedBytes();
							}
							if (!hasSignature)
							{
								accepted[0] = false;
							}
							else
							{
								ConnectionDescriptor publicKey = null;
								if (ChannelStream.IsSupported(algorithm))
								{
									publicKey = new ConnectionDescriptor(keyBlob);
								}
								else
								{
									publicKey = new ConnectionDescriptor(10, keyBlob, ResponseParser.DecodeStringAlternate(0, 333513042, '\u009D'), ResponseParser.DecodeStringFromTable(3, 851956683, '\u0086'));
								}
								ByteBuffer3 signedData = new ByteBuffer3();
								signedData.WriteBlob(GetSessionHash());
								signedData.WriteBytes(request.CopyRange(0, request.GetPosition()));
								byte[] data = signedData.ToArray();
								byte[] signature = request.ReadPrefixedBytes();
								accepted[0] = VerifySignature(publicKey, algorithm, signature, data);
							}
						}
					}
					else if (StringDecoder.EqualsIgnoreCase(method, StringResolver.DecodeString(10L, null, 994101314, 8)))
					{
						int sent = 0;
						int promptNumber = 0;
						do
						{
							ByteBuffer3 infoRequest = ChannelStream.CreatePacket(60);
							infoRequest.WriteStrings(ResponseParser.DecodeStringAlternate(7, 333513045, '·'), DaemonDataSourceFactory.ResolveName('\u000C', 7, 1485140384, typeof(Community.CsharpSqlite.Sqlite3.dxPC_Fetch)));
							infoRequest.WriteStrings(GetStatusText(), DaemonDataSourceFactory.ResolveName('H', 7, 1485140384, typeof(Subsystem.Entry)));
							infoRequest.WriteString(ResponseParser.DecodeStringAlternate(8, 333513050, '^'));
							ItemList list = GetWorkerThread();
							infoRequest.WriteInt32(list.CountItems() - sent);
							while (sent < list.CountItems())
							{
								ReaderSettings prompt = (ReaderSettings)list.GetValueAt(sent);
								infoRequest.WriteStrings(prompt.GetText(), DaemonDataSourceFactory.ResolveName('\u0096', 2, 1485140389, typeof(AliasFormulaRewriter2)));
								infoRequest.WriteBool(prompt.GetFlag());
								sent++;
							}
							request = EncodeByte(infoRequest, 61);
							int count = request.ReadInt32();
							for (int i = 0; i < count; i++)
							{
								string response = request.ReadEncodedString(DaemonDataSourceFactory.ResolveName('É', 4, 1485140387, typeof(nsoftware.IPWorksSSH.ESFTPServer)));
								RaiseUserAuth(user, service, MelmeTro.core.SQLBrokerSettingsBuilder.Concat<object, object>(DaemonDataSourceFactory.ResolveName('_', 6, 1485146917, typeof(TextStreamFormatter)), promptNumber + 1, 'V', 4), response, accepted, partial, methods, ResponseParser.DecodeStringAlternate(8, 333513050, 'Ñ'));
								if (!accepted[0])
								{
									break;
								}
								promptNumber++;
							}
						}
						while (sent < GetWorkerThread().CountItems());
					}
					else if (DataChannelBase.CachedReady && StringDecoder.EqualsIgnoreCase(method, TDS.Core.TDS_Token.DecodeCachedString(typeof(AesCipher2.CipherTransform), 4, 1094155293)))
					{
						AuthenticateGssapi(user, service, request, accepted, partial, methods);
					}
					else
					{
						RaiseUserAuth(user, service, StringResolver.DecodeString(11L, null, 994101326, 4), ResponseParser.DecodeStringAlternate(6, 333513044, '!'), accepted, partial, methods, ResponseParser.DecodeStringAlternate(1, 333513043, '©'));
					}
				}
				if (accepted[0])
				{
					SendPacket(ChannelStream.CreatePacket(52));
					if (SmpSessionTable.KeysEqual<string, string>(KeyExchangeMethod, StringResolver.DecodeString(11L, null, 994101366, 7), '͆', '̨'))
					{
						InitializeBuffers();
					}
					IsDirty2 = true;
					return;
				}
				SendAuthFailure(methods, partial[0]);
				IsDirty2 = false;
				if (settings.start > 0 && ++attempts >= settings.start)
				{
					SendError(11, TDS.Core.TDS_Token.DecodeCachedString(typeof(MySqlSessionConnector), 1, 1094152435));
					throw new AppException(1300, ResponseParser.DecodeStringFromTable(3, 851918063, 's'));
				}
			}
		}

		private void AuthenticateGssapi(string user, string service, ByteBuffer3 request, bool[] accepted, bool[] partial, string[] methods)
		{
			string mechanism = (string)KeywordCatalog.ReadTokenValue(request, GetKeepAlive());
			KerberosClient client = new KerberosClient();
			client.SetProtocol(mechanism);
			Log(nsoftware.IPWorksSSH.ESExec.ConcatAll(new string[5]
			{
				ReturnValueCommand.DecodeTableEntry(1079316497, 11, 0, 8L),
				user,
				MelmeTro.core.MIMEPart.DecodeText(null, 5, 'È', 279021111),
				mechanism,
				TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.htmldecode), 0, 1094158638)
			}, 75, 104));
			ByteBuffer3 packet = ChannelStream.CreatePacket(60);
			string oid = client.IsKerberos() ? MelmeTro.Formatters.toitalic.DecodeText(991515126, '±', 2) : TDS.Core.TDS_Token.DecodeCachedString(typeof(PassThroughTransform), 1, 1094152369);
			ByteBuffer4 encodedOid = new ByteBuffer4();
			encodedOid.WriteObjectIdentifier(oid);
			packet.WriteBlob(encodedOid.ToArray());
			string target = client.IsKerberos() ? GetActive() : ResponseParser.DecodeStringAlternate(0, 333513042, '\u0091');
			bool continueNeeded = true;
			while (continueNeeded)
			{
				request = EncodeByte(packet, 61);
				byte[] inputToken = request.ReadPrefixedBytes();
				byte[] outputToken = null;
				Log(SqlExpression2.JoinStrings<object, object, object>(MelmeTro.Formatters.toitalic.DecodeText(991480027, '\u0017', 5), inputToken.Length, DaemonDataSourceFactory.ResolveName('\b', 8, 1485158084, typeof(ViewListQuery)), 47, 56));
				continueNeeded = client.Authenticate(target, false, true, inputToken, out outputToken);
				if (outputToken != null && outputToken.Length != 0)
				{
					packet = ChannelStream.CreatePacket(61);
					packet.WriteBlob(outputToken);
					if (!continueNeeded)
					{
						SendPacket(packet);
					}
				}
			}
			request = ReceivePacket(66);
			ByteBuffer3 micData = new ByteBuffer3();
			micData.WriteBlob(GetSessionHash());
			micData.WriteByte(50);
			micData.WriteStrings(user, DaemonDataSourceFactory.ResolveName('Ð', 8, 1485140399, typeof(Community.CsharpSqlite.SQLiteClient.SqliteRowUpdatingEventHandler)));
			micData.WriteStrings(service, ResponseParser.DecodeStringAlternate(0, 333519440, '#'));
			micData.WriteString(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.DAYOFWEEK), 8, 1094155281));
			Log(MelmeTro.core.ConnectionOption.DecodeString(11, 1115950908, 2));
			client.VerifySignature(micData.ToArray(), request.ReadPrefixedBytes());
			user = client.GetUserName();
			Log(ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(2L, null, 994102189, 0), user, ReturnValueCommand.DecodeTableEntry(1079316537, 4, 5, 15L), 'ͪ', 768));
			IntPtr token = client.GetTokenHandle();
			try
			{
				long handle = ClientBase.PointerToLong(ref token, 'ɓ', 'ȱ');
				object groups = BitWriter.LongToString<string>(ref handle, DaemonDataSourceFactory.ResolveName('\u0012', 2, 1485131877, typeof(SidList)), 235, '\u0089');
				ExecuteCommand(user, service, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.SyncBlock), 5, 1094155292), groups as string, accepted, partial, methods, ResponseParser.DecodeStringAlternate(7, 333513045, '\u001E'));
			}
			finally
			{
				client.CloseTokenHandle(token);
			}
		}

		protected internal override bool IsReady5()
		{
			return base.IsReady5() && !IsCompressed4;
		}

		private void SendAuthFailure(string[] arrStop, bool partialSuccess)
		{
			ByteBuffer3 packet = ChannelStream.CreatePacket(51);
			packet.WriteString(arrStop[0]);
			packet.WriteBool(partialSuccess);
			SendPacket(packet);
		}

		private void RaiseUserAuth(string dbName, string schName, string objName, string langName, bool[] blnNullable, bool[] blnAutoincrement, string[] arrStop, string parentEntity)
		{
			banner = ResponseParser.DecodeStringAlternate(8, 333513050, '^');
			ExecuteCommand(dbName, schName, objName, langName, blnNullable, blnAutoincrement, arrStop, parentEntity);
			if (execmodel.ExistsExecutor.GetLength<string>(banner, 'Ę', 'Ĭ') <= 0)
			{
				return;
			}
			if (!StringMatcher3.EndsWithText<string, string>(banner, DaemonDataSourceFactory.ResolveName('Ä', 3, 1485138571, typeof(MelmeTro.Formatters.sha2hash)), 'Ǘ', 'ƶ'))
			{
				banner = QueryPreparationStatement.ConcatenateValues<string, string>(banner, DaemonDataSourceFactory.ResolveName('\u001D', 3, 1485138571, typeof(QueryPreparationStatement.ConnectionWrapper)), 497, 487);
			}
			ByteBuffer3 packet = ChannelStream.CreatePacket(53);
			packet.WriteBlob(StringDecoder.EncodeToBytesRaw(banner));
			packet.WriteString(ResponseParser.DecodeStringAlternate(8, 333567410, '£'));
			banner = ResponseParser.DecodeStringAlternate(7, 333513045, '·');
			SendPacket(packet);
		}

		protected internal override void ProcessMessage(StreamBuffer blob, int percent)
		{
			base.ProcessMessage(blob, percent);
			lock (blob)
			{
				byte[] value = (byte[])blob.EnsureData();
				WriteWhole(blob, value);
			}
		}

		protected internal override bool ProcessRequest(ByteBuffer3 ms)
		{
			bool result = false;
			if (state != 4)
			{
				return HandleKeyExchange(ms);
			}
			int code = ChannelStream.ReadStatusCode(ms);
			if (code == 5)
			{
				HandleServiceRequest(ms);
				result = true;
			}
			else if (code == 80)
			{
				HandleGlobalRequest(ms);
				result = true;
			}
			else
			{
				result = base.ProcessRequest(ms);
			}
			return result;
		}

		private bool HandleKeyExchange(ByteBuffer3 ms)
		{
			if (state == 1 && IsReceiveComplete && ChannelStream.ReadStatusCode(ms) != 2)
			{
				IsReceiveComplete = false;
				Log(MelmeTro.core.ConnectionOption.DecodeString(11, 1115950938, 4));
				return true;
			}
			if (!KeywordCatalog.IsHeaderMatch(KeyAlgorithmName))
			{
				if (ChannelStream.ReadStatusCode(ms) == 30)
				{
					if (state != 1)
					{
						throw new AppException(13003, ReturnValueCommand.DecodeTableEntry(1079316630, 30, 3, 5L));
					}
					Log(ResponseParser.DecodeStringAlternate(1, 333567081, 'º'));
					SendHeader(ms);
					state = 3;
					return true;
				}
				return base.ProcessRequest(ms);
			}
			switch (ChannelStream.ReadStatusCode(ms))
			{
			case 30:
				if (state != 1)
				{
					throw new AppException(13003, ReturnValueCommand.DecodeTableEntry(1079316519, 7, 8, 9L));
				}
				Connect(ms, true);
				state = 2;
				return true;
			case 34:
				if (state != 1)
				{
					throw new AppException(13003, ResponseParser.DecodeStringAlternate(4, 333567398, '\u0015'));
				}
				Connect(ms, false);
				state = 2;
				return true;
			case 32:
				if (state != 2)
				{
					throw new AppException(13003, DaemonDataSourceFactory.ResolveName('\u008F', 3, 1485147002, typeof(execmodel.BaseValue.FloatOperand2)));
				}
				SendHeader(ms);
				state = 3;
				return true;
			default:
				return base.ProcessRequest(ms);
			}
		}

		protected internal void HandleGlobalRequest(ByteBuffer3 msIn)
		{
			string str = msIn.ReadText();
			bool wantReply = msIn.ReadBool();
			if (SmpSessionTable.KeysEqual<string, string>(str, MelmeTro.core.ConnectionOption.DecodeString(7, 1115950945, 7), 'Ǐ', 'ơ'))
			{
				string address = msIn.ReadText();
				int[] port = new int[1]
				{
					msIn.ReadInt32()
				};
				bool[] accepted = new bool[1];
				RaiseForwardRequest(address, port, accepted);
				if (accepted[0])
				{
					if (wantReply)
					{
						ByteBuffer3 reply = ChannelStream.CreatePacket(81);
						reply.WriteInt32(port[0]);
						SendPacket(reply);
					}
					return;
				}
			}
			else if (SmpSessionTable.KeysEqual<string, string>(str, MelmeTro.Formatters.toitalic.DecodeText(991479812, '{', 7), 'Ɔ', 'Ǩ'))
			{
				string address = msIn.ReadText();
				int port = msIn.ReadInt32();
				RaiseCancelForward(address, port);
				if (wantReply)
				{
					SendPacket(ChannelStream.CreatePacket(81));
				}
				return;
			}
			if (wantReply)
			{
				SendPacket(ChannelStream.CreatePacket(82));
			}
		}

		protected internal override void WriteAll(StreamBuffer blob, byte[] buf, int s, int e)
		{
			int sent = 0;
			int num = 0;
			while (sent < e)
			{
				if (blob.GetTotal() == 0L || blob.GetHeaderSeparator())
				{
					lock (blob)
					{
						blob.AppendData(buf, s + sent, e - sent);
					}
					return;
				}
				lock (Payload)
				{
					num = blob.ReadNumber(e - sent, GetMaximumPacketSize());
					WriteChunk(blob, buf, s + sent, num);
				}
				sent += num;
			}
		}

		public override void OnConnected(int id, string info)
		{
			settings.buffer.FireConnected(ConnectionId, id, info);
		}

		public override void OnDisconnected(int id, string info)
		{
			IsDirty2 = false;
			if (settings.buffer != null)
			{
				settings.buffer.FireDisconnected(ConnectionId, id, info);
			}
		}

		protected internal virtual void ExecuteCommand(string dbName, string schName, string objName, string langName, bool[] blnNullable, bool[] blnAutoincrement, string[] arrStop, string parentEntity)
		{
			settings.buffer.FireUserAuthRequest(ConnectionId, dbName, schName, objName, langName, blnNullable, blnAutoincrement, arrStop, parentEntity);
		}

		protected internal override void OnChannelOpened(StreamBuffer conn)
		{
			settings.buffer.FireChannelOpened(ConnectionId, conn);
		}

		protected internal override void HandleRecord(StreamBuffer conn)
		{
			settings.buffer.FireHandleRecord(ConnectionId, conn);
		}

		protected internal override void ApplyRecord(StreamBuffer conn, ByteBuffer3 ms)
		{
			settings.buffer.FireApplyRecord(ConnectionId, conn.GetText(), ms.ReadPrefixedBytes());
		}

		protected internal override void WriteRecord2(StreamBuffer conn, string tname, ByteBuffer3 ms, bool[] createLastExportTable)
		{
			settings.buffer.FireWriteRecord(ConnectionId, conn.GetText(), tname, ms.ToArray(), createLastExportTable);
		}

		protected internal override void DeleteRecord(StreamBuffer conn, string dataset, ByteBuffer3 ms)
		{
			settings.buffer.FireDeleteRecord(ConnectionId, conn.GetText(), dataset, ms.ToArray());
		}

		protected internal override void Log(string errmsg)
		{
			settings.buffer.FireLog(ConnectionId, errmsg);
		}

		protected internal override void OnBeforeRequest(StreamBuffer conn)
		{
			settings.buffer.FireBeforeRequest(ConnectionId, conn.GetText());
		}

		protected internal override void Configure(string cname, string username, byte[] pwd, bool[] buserchanged)
		{
			settings.buffer.FireConfigure(ConnectionId, cname, username, pwd, buserchanged);
		}

		protected internal override void OnAfterRequest(StreamBuffer conn)
		{
			settings.buffer.FireAfterRequest(ConnectionId, SqlExpression2.JoinStrings<object, object, object>(ConnectionId, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.concat), 7, 1094158633), conn.GetLength(), 117, 98));
		}

		public virtual void RaiseForwardRequest(string obj, int[] dims, bool[] valueTypes)
		{
			settings.buffer.FireForwardRequest(ConnectionId, obj, dims, valueTypes);
		}

		public virtual void RaiseCancelForward(string socket, int resumed)
		{
			settings.buffer.FireCancelForward(ConnectionId, socket, resumed);
		}

		public object Clone()
		{
			throw new AppException(702, nsoftware.IPWorks.ECertMgr.DecodeText(14, 4, 675196894));
		}
	}
}
