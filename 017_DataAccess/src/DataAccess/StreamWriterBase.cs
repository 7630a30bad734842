using System;
using System.IO;
namespace DataAccess
{
	internal abstract class StreamWriterBase : MessageBuilder3
	{
		protected internal string Description = DaemonDataSourceFactory.ResolveName('o', 4, 1485138572, typeof(MelmeTro.Formatters.getfilesize));

		protected internal string Target = ResponseParser.DecodeStringAlternate(8, 333513050, 'Å');

		protected internal static string Marker;

		protected internal string Source = ResponseParser.DecodeStringAlternate(5, 333513047, '`');

		protected internal StreamBuffer Sink = null;

		protected internal byte[] Buffer = new byte[1];

		protected internal static byte[] MarkerBytes;

		protected internal int BytesWritten = 0;

		protected internal string Tag = ResponseParser.DecodeStringAlternate(0, 333513042, 'W');

		protected internal bool IsFinished = false;

		protected internal ByteStream Input = null;

		protected internal ByteStream Output = null;

		protected internal ByteStream Spool = null;

		protected internal int Width = 80;

		protected internal int Height = 24;

		protected internal bool IsFlagged = false;

		internal string Title;

		protected internal bool IsActive8 = true;

		protected internal Escaper Filter = null;

		static StreamWriterBase()
		{
			QueryNormalizer2.RegisterResourceResolver();
			Marker = ResponseParser.DecodeStringFromTable(5, 851940194, '¡');
			MarkerBytes = StringDecoder.EncodeDefault(Marker);
		}

		public StreamWriterBase(object a, object b)
			: base(a, b)
		{
			ResetFields();
		}

		public abstract void WriteHeader(string a);

		public abstract void WriteBlock(byte[] a);

		public abstract void WriteFinal(byte[] a);

		private void ResetFields()
		{
			Description = DaemonDataSourceFactory.ResolveName('\u0010', 8, 1485138560, typeof(SqlQueryHandler));
			Target = ResponseParser.DecodeStringAlternate(5, 333513047, '®');
			Sink = null;
			Buffer = new byte[1];
			BytesWritten = 0;
			Tag = ResponseParser.DecodeStringAlternate(1, 333513043, '\u0099');
			IsFinished = false;
			if (Input != null)
			{
				try
				{
					Input.CloseStream();
				}
				catch (IOException)
				{
				}
			}
			Input = null;
			if (Output != null)
			{
				try
				{
					Output.CloseStream();
				}
				catch (IOException)
				{
				}
			}
			Output = null;
			if (Spool != null)
			{
				try
				{
					Spool.CloseStream();
				}
				catch (IOException)
				{
				}
			}
			Spool = null;
			Width = 80;
			Height = 24;
			IsFlagged = false;
			IsActive8 = true;
			Filter = null;
		}

		public string GetStatusText()
		{
			return Target as string;
		}

		public void SetServerName(string a)
		{
			WriteHeader(a);
		}

		public bool GetActive()
		{
			return Filter != null;
		}

		public void ConfigureFilter(bool a)
		{
			if (a)
			{
				Filter = new Escaper();
			}
			else
			{
				Filter = null;
			}
		}

		public string GetStopRequested()
		{
			return Description as string;
		}

		public void GetValueLength(string a)
		{
			Description = ((a != null) ? a : ResponseParser.DecodeStringAlternate(8, 333513050, '?'));
		}

		public string StopThreads()
		{
			ByteBuffer3 buffer = new ByteBuffer3(Buffer);
			byte b = 0;
			TextBuffer text = new TextBuffer();
			while ((b = buffer.ReadByte()) != 0)
			{
				if (text.GetLength() > 0)
				{
					text.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 1, 675265675));
				}
				text.Append(SqlExpression2.JoinStrings<object, object, object>(b, ResponseParser.DecodeStringAlternate(0, 333513747, '\n'), buffer.ReadInt32(), 92, 75));
			}
			object result = text.ToText();
			return (string)result;
		}

		public void ParseNumber(string a)
		{
			string[] array = StringDecoder.SplitStringNoEmpty(a, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 1, 675265675), true);
			ByteBuffer3 buffer = new ByteBuffer3();
			for (int i = 0; i < array.Length; i++)
			{
				string[] array2 = (string[])StringDecoder.SplitStringNoEmpty(array[i], ResponseParser.DecodeStringAlternate(2, 333513745, '%'), true);
				byte b = ProtocolSession4.ParseByte(array2[0], 250, 217);
				if (b == 0)
				{
					break;
				}
				buffer.WriteByte(b);
				buffer.WriteInt32(execmodel.ExistsExecutor.ParseOrLength(array2[1], '\u0341', '\u0374'));
			}
			buffer.WriteInt8(0);
			Buffer = buffer.ToArray();
		}

		public int GetStatusMessage()
		{
			int result = BytesWritten;
			return result;
		}

		public string GetStatusDetail()
		{
			return (string)Tag;
		}

		public void SetBuffer(byte[] a)
		{
			if (Sink != null)
			{
				Sink.AppendRange(a, 0, a.Length);
			}
			else
			{
				Input = new MemoryWrapper(a);
			}
		}

		protected internal void GetKeepAlive()
		{
			if (Input == null)
			{
				return;
			}
			try
			{
				int count;
				byte[] chunk = new byte[16384];
				while ((count = Input.Read(chunk, 0, chunk.Length)) > 0)
				{
					Sink.AppendRange(chunk, 0, count);
				}
			}
			catch (IOException ex)
			{
				throw new AppException(ex, 305, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991480121, '\u0017', 3), AppException.GetMessage(ex), 424, 446));
			}
		}

		protected internal void SetKeyFile(string a)
		{
			if (Sink == null || Sink.IsLocked())
			{
				Source = a;
				return;
			}
			ByteStream file = null;
			bool flag = false;
			try
			{
				file = new FileBuffer(a);
				int num = 0;
				long num2 = 0L;
				byte[] array = new byte[16384];
				this.Log(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(5, 333566910, '\u00A0'), a, TDS.Core.TDS_Token.DecodeCachedString(typeof(prirolor.RedShiftDataAccess), 1, 1094186476), 'Ͱ', 794));
				while ((num = ((FileBuffer)file).Read(array, 0, array.Length)) > 0)
				{
					Sink.AppendRange(array, 0, num);
					num2 += num;
					this.Log(ArrayJoiner.JoinValues(new object[]
					{
						MelmeTro.core.MIMEPart.Ⴃ(null, 5, '"', 279020593),
						num2,
						ResponseParser.DecodeStringAlternate(0, 333566549, 'S'),
						a,
						TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Expr._u), 2, 1094186479)
					}, '˃', 'ʩ'));
					if (PendingError != null)
					{
						this.Log(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'ï', 279020596), PendingError.GetDescription(), 428, 442));
						break;
					}
				}
				flag = num <= 0;
				if (!flag)
				{
					this.Log(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.ConnectionOption.DecodeString(13, 1116074078, 8), a, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxPC_Cachesize), 0, 1094186477), 'Ľ', 343));
				}
			}
			catch (IOException ex)
			{
				throw new AppException(305, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 0, '¯', 279023686), AppException.GetMessage(ex), 621, 635));
			}
			finally
			{
				if (file != null && file is FileBuffer)
				{
					try
					{
						((FileBuffer)file).CloseStream();
					}
					catch (Exception)
					{
					}
					file = null;
				}
				Source = ResponseParser.DecodeStringAlternate(1, 333513043, 'Û');
			}
		}

		public override void InitializeState()
		{
			ResetFields();
			base.InitializeState();
		}

		public void Write(byte[] a)
		{
			WriteBytes5(a, 0, a.Length);
		}

		public virtual void WriteBytes5(byte[] a, int b, int c)
		{
			if (Sink != null)
			{
				Sink.AppendRange(a, b, c);
			}
		}

		public override void Refresh()
		{
			FlushPending();
		}

		protected internal override string ReadValue(QueryParser a)
		{
			if (a.ContainsValue(StringResolver.DecodeString(10L, null, 994101454, 1)))
			{
				if (a.HasNoSeparator())
				{
					return GetStopRequested();
				}
				GetValueLength(a.GetSourceText());
			}
			else if (a.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(8, 1116074059, 2)))
			{
				if (a.HasNoSeparator())
				{
					return StopThreads();
				}
				ParseNumber(a.GetSourceText());
			}
			else if (a.ContainsValue(MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u009D', 279020547)))
			{
				if (a.HasNoSeparator())
				{
					return StringDecoder.DecodeDefault(Buffer);
				}
				Buffer = StringDecoder.EncodeDefault(a.GetSourceText());
			}
			else if (a.ContainsValue(DaemonDataSourceFactory.ResolveName('p', 5, 1485146129, typeof(MelmeTro.Formatters.sign))))
			{
				if (a.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(Width, '\u001E', 93);
				}
				Width = a.GetCharCount();
			}
			else if (a.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(9, 1116074105, 0)))
			{
				if (a.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(Height, 'ʕ', 726);
				}
				Height = a.GetCharCount();
			}
			else if (a.ContainsValue(ResponseParser.DecodeStringAlternate(5, 333566540, ')')))
			{
				if (a.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(IsFlagged, '˼', 703);
				}
				IsFlagged = a.ValidateTokens();
			}
			else if (a.ContainsValue(ResponseParser.DecodeStringAlternate(2, 333566590, 'p')) && !a.HasNoSeparator())
			{
				this.SetKeyFile(a.GetSourceText());
			}
			else
			{
				if (!a.ContainsValue(StringResolver.DecodeString(12L, null, 994101498, 6)))
				{
					return base.ReadValue(a);
				}
				if (a.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(IsActive8, 'ü', 191);
				}
				IsActive8 = a.ValidateTokens();
			}
			return ResponseParser.DecodeStringAlternate(0, 333513042, '\t');
		}

		public void GetWorkerThread()
		{
			Target = ResponseParser.DecodeStringAlternate(4, 333513046, '\u009C');
			IsFinished = false;
			this.ResetState();
		}

		protected internal override void HandleRecord(StreamBuffer a)
		{
			if ((object)a != Sink)
			{
				return;
			}
			IsFinished = true;
			NetworkUtilities.DisposeObject(Payload);
			if (IsActive8)
			{
				this.CloseChannel();
			}
		}

		protected internal override void ApplyRecord(StreamBuffer a, ByteBuffer3 b)
		{
			if ((object)a == Sink)
			{
				object obj = b.ReadPrefixedBytes();
				if (Output != null)
				{
					try
					{
						Output.Write((byte[])obj, 0, ((byte[])obj).Length);
					}
					catch (IOException ex)
					{
						FireError(304, QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('I', 7, 1485146115, typeof(Certificate)), AppException.GetMessage(ex), 275, 261));
						Output = null;
					}
				}
				if (Filter != null)
				{
					obj = Filter.Escape((byte[])obj);
				}
				this.WriteFinal(obj as byte[]);
			}
		}

		protected internal override void OnRequestError(StreamBuffer a, ByteBuffer3 b)
		{
			if ((object)a == Sink)
			{
				int num = b.ReadInt32();
				if (num == 1)
				{
					byte[] array = b.ReadPrefixedBytes();
					if (Spool != null)
					{
						try
						{
							Spool.Write(array, 0, array.Length);
						}
						catch (IOException ex)
						{
							FireError(304, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(4, 1116074135, 1), AppException.GetMessage(ex), 362, 380));
							Spool = null;
						}
					}
					if (Filter != null)
					{
						array = Filter.Escape(array);
					}
					this.WriteBlock(array);
				}
				else
				{
					FireError(304, SqlExpression2.JoinStrings<object, object, object>(ResponseParser.DecodeStringFromTable(8, 851918415, '&'), num, TDS.Core.TDS_Token.DecodeCachedString(typeof(DateValue), 8, 1094158630), 775, 784));
				}
			}
		}

		protected internal override void WriteRecord2(StreamBuffer a, string b, ByteBuffer3 c, bool[] d)
		{
			if ((object)a != Sink)
			{
				d[0] = true;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(b, ResponseParser.DecodeStringAlternate(2, 333566570, '¥'), 'į', 'Ł'))
			{
				BytesWritten = c.ReadInt32();
				d[0] = true;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(b, DaemonDataSourceFactory.ResolveName('\u008D', 8, 1485146216, typeof(nsoftware.IPWorks.IEMIMEEvents)), '\u009A', 'ô'))
			{
				c.ReadText();
				c.ReadBool();
				Tag = c.ReadEncodedString(DaemonDataSourceFactory.ResolveName('X', 8, 1485140399, typeof(TDS.Core.TDS_MsgToken)));
				c.ReadText();
				d[0] = true;
			}
			else if (!this.IsChannelOpen() || !SmpSessionTable.KeysEqual<string, string>(b, MelmeTro.core.ConnectionOption.DecodeString(15, 1116075288, 4), 'ʯ', 'ˁ'))
			{
				d[0] = true;
			}
			else
			{
				d[0] = false;
			}
		}
	}
}
