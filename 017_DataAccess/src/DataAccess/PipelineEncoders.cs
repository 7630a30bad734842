namespace DataAccess
{
	internal sealed class BufferedEncoder : BytesItem
	{
		internal CodecOptions Target = null;
		internal int Offset = 0;

		public BufferedEncoder()
		{
			base.Level = 4;
		}

		public BufferedEncoder(CodecOptions A_0)
		{
			base.Level = 4;
			Target = A_0;
			Offset = 0;
		}

		/// <summary>
		/// The wrapper header, built from Level with bit 32 set, is written only when Payload is
		/// non-empty, ahead of the base content.
		/// </summary>
		public override void Accept(ByteBuffer4 A_0)
		{
			if (Payload.Length != 0)
			{
				object obj = new ByteBuffer4();
				((ByteBuffer4)obj).SetFinal(false);
				((ByteBuffer4)obj).WrapAs(base.Level | 32);
				A_0.Append((obj as ByteBuffer4).ToArray());
			}
			base.Accept(A_0);
		}

		static BufferedEncoder()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}

	internal sealed partial class PipelineEncoder : BufferReader
	{
		internal CharTable       Primary;
		internal WidthEncoder          Secondary;
		private execmodel.SynthesizedQuery.QueryState queryState = new execmodel.SynthesizedQuery.QueryState();

		public PipelineEncoder()
		{
			Primary = new CharTable();
			Secondary = new WidthEncoder(160);
			base.Level = 48;
		}

		public PipelineEncoder(CodecOptions A_0)
		{
			Primary = new CharTable();
			Secondary = new WidthEncoder(160);
			queryState.Ⴄ = A_0 as CodecOptions;
			base.Level = 48;
		}

		/// <summary>
		/// Both parts are encoded into a scratch buffer first so the whole record can be written
		/// with this element's Level as its tag.
		/// </summary>
		public override void Accept(ByteBuffer4 A_0)
		{
			object obj = new ByteBuffer4();
			Primary.Accept((ByteBuffer4)obj);
			if (Secondary.IsVisible2())
			{
				Secondary.Accept(obj as ByteBuffer4);
			}
			((ByteBuffer4)obj).WrapAs(base.Level);
			A_0.Append((obj as ByteBuffer4).ToArray());
		}

		/// <summary>
		/// Parsing may resume across calls: each early return hands back the current offset so a
		/// later call can continue once more bytes arrive.
		/// </summary>
		protected internal override int ReadTail(byte[] A_0, int A_1)
		{
			A_1 = Primary.ReadValue(A_0, A_1);
			if (!Primary.IsDone)
			{
				return A_1;
			}
			// End of the first sub-record, counted as its start plus its length; reaching this
			// element's declared length means no second sub-record follows.
			int num = Primary.LastState + Primary.BlockLength;
			if (!IsZero)
			{
				if (num >= BlockLength)
				{
					Secondary.SetVisible(false);
				}
			}
			else
			{
				// With no declared length, two zero bytes mark the end, so both must be present
				// before deciding; otherwise return and wait for more input.
				if (A_1 + 1 >= A_0.Length)
				{
					return A_1;
				}
				if (ReadByte(A_0, A_1) == 0 && ReadByte(A_0, A_1 + 1) == 0)
				{
					Secondary.SetVisible(false);
				}
			}
			// The first sub-record's identifier selects the parser for the second; an identifier
			// that matches none raises a ProtocolException naming it.
			if (Secondary.IsVisible2())
			{
				if (SmpSessionTable.KeysEqual<string, string>(Primary.Ⴄ, ResponseParser.DecodeStringAlternate(6, 333548397, '¶'), '=', 'S'))
				{
					A_1 = Secondary.ReadInto(A_0, A_1, new SegmentEncoder(queryState.Ⴄ));
				}
				else if (SmpSessionTable.KeysEqual<string, string>(Primary.Ⴄ, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'Ì', 278923342), 'Ά', 'Ϩ'))
				{
					A_1 = Secondary.ReadInto(A_0, A_1, new SecureFrameParser(queryState.Ⴄ));
				}
				else if (SmpSessionTable.KeysEqual<string, string>(Primary.Ⴄ, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u0080', 278923139), 'ȼ', 'ɒ'))
				{
					A_1 = Secondary.ReadInto(A_0, A_1, new BufferedEncoder(queryState.Ⴄ));
				}
				else if (SmpSessionTable.KeysEqual<string, string>(Primary.Ⴄ, ResponseParser.DecodeStringAlternate(4, 333552245, '<'), 'β', 'Ϝ'))
				{
					A_1 = Secondary.ReadInto(A_0, A_1, new ChainedCodec(queryState.Ⴄ));
				}
				else if (SmpSessionTable.KeysEqual<string, string>(Primary.Ⴄ, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'Ê', 278923242), '`', '\u000E'))
				{
					A_1 = Secondary.ReadInto(A_0, A_1, new TableCodec());
				}
				else
				{
					throw new ProtocolException(224, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(9, 1116059240, 8), Primary.Ⴄ, 955, 941));
				}
			}
			// The remainder is skipped only when the second sub-record is absent or fully read;
			// otherwise the offset is returned for a later call.
			if (!Secondary.IsVisible2() || Secondary.IsDone)
			{
				return SkipBytes(A_0, A_1);
			}
			return A_1;
		}

		static PipelineEncoder()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}

	internal sealed partial class DualPipelineEncoder : BufferReader
	{
		internal FixedReader Primary = new FixedReader();
		internal FixedReader Secondary = new FixedReader();

		public DualPipelineEncoder()
		{
			base.Level = 48;
		}

		public override void Accept(ByteBuffer4 A_0)
		{
			object obj = new ByteBuffer4();
			Primary.Accept(obj as ByteBuffer4);
			Secondary.Accept(obj as ByteBuffer4);
			((ByteBuffer4)obj).WrapAs(base.Level);
			A_0.Append((obj as ByteBuffer4).ToArray());
		}

		/// <summary>
		/// Reads the two sub-records in order; the second is not started until the first is done.
		/// </summary>
		protected internal override int ReadTail(byte[] A_0, int A_1)
		{
			A_1 = Primary.ReadValue(A_0, A_1);
			if (!Primary.IsDone)
			{
				return A_1;
			}
			A_1 = Secondary.ReadValue(A_0, A_1);
			if (!Secondary.IsDone)
			{
				return A_1;
			}
			return SkipBytes(A_0, A_1);
		}

		static DualPipelineEncoder()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
