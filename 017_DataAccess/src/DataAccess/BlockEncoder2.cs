using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DataAccess
{
	/// <summary>
	/// Sequence record: Primary, then Secondary, then an optional Cache part, all wrapped under tag
	/// 48.
	/// </summary>
	internal sealed class BlockEncoder2 : BufferReader
	{
		internal BlockEncoder Primary;
		internal BytesItem Secondary;
		internal CountingReader Cache;
		private FormatterStateHolder.ConnectionStateFlags state;

		public BlockEncoder2()
		{
			state = new FormatterStateHolder.ConnectionStateFlags();
			Primary = new BlockEncoder();
			Secondary = new BytesItem();
			Cache = new CountingReader();
			state.IsSet = false;
			base.Level = 48;
		}

		public override void Accept(ByteBuffer4 output)
		{
			ByteBuffer4 result = new ByteBuffer4();
			Primary.Accept(result);
			Secondary.Accept(result);

			// Cache is written only when marked visible, so an absent optional part adds no bytes
			// to the output.
			if (Cache.IsVisible2())
			{
				Cache.Accept(result);
			}

			result.SetTag(base.Level);
			output.Append(result.ToArray());
		}

		protected internal override int ReadTail(byte[] data, int offset)
		{
			// Each part may stop early on partial input; returning the current offset lets the
			// caller resume once more bytes arrive.
			offset = Primary.ReadValue(data, offset);
			if (!Primary.IsDone)
				return offset;

			offset = Secondary.ReadValue(data, offset);
			if (!Secondary.IsDone)
				return offset;

			// The optional Cache is probed only once; state.IsSet stops a resumed read from
			// deciding again.
			if (!state.IsSet)
			{
				// With no bytes left after Secondary, the presence check is put off rather than
				// treating Cache as absent.
				if (offset >= data.Length)
					return offset;

				CheckOptionalCache(data, offset);
			}

			if (Cache.IsVisible2())
			{
				offset = Cache.ReadValue(data, offset);
			}

			// Any bytes remaining in this record after the known parts are skipped.
			offset = SkipBytes(data, offset);
			return offset;
		}

		private void CheckOptionalCache(byte[] data, int offset)
		{
			// Cache counts as present only when the next byte equals 2; any other byte leaves it
			// hidden and unread.
			Cache.SetVisible(ReadByte(data, offset) == 2);
			state.IsSet = true;
		}

		internal static void SetScrollBars<T0>(T0 textBox, ScrollBars scrollBars, char key1, short key2) where T0 : TextBox
		{
			textBox.ScrollBars = scrollBars;
		}
	}

	internal sealed class RecordEncoder : CompositeItem
	{
		public RecordEncoder()
		{
			this.Level = 48;
		}

		public override void Accept(ByteBuffer4 output)
		{
			ByteBuffer4 result = new ByteBuffer4();

			// Every element must be a PipelineEncoder; any other type aborts encoding with error
			// 222 before the tagged result is appended.
			for (int i = 0; i < Items.Size(); i++)
			{
				if (!(Items.Get(i) is PipelineEncoder))
					throw new ProtocolException(222, StringResolver.DecodeString(14L, null, 994097485, 2));

				((PipelineEncoder)Items.Get(i)).Accept(result);
			}

			result.SetTag(this.Level);
			output.Append(result.ToArray());
		}

		protected internal override BufferReader CreateItem()
		{
			return new PipelineEncoder();
		}
	}

	internal sealed partial class ChunkWriter : CompositeItem
	{
		public ChunkWriter()
		{
			this.Level = 48;
		}

		public override void Accept(ByteBuffer4 output)
		{
			ByteBuffer4 result = new ByteBuffer4();

			// Every element must be a StreamDecoder3; any other type aborts with error 222.
			for (int i = 0; i < Items.Size(); i++)
			{
				if (!(Items.Get(i) is StreamDecoder3))
					throw new ProtocolException(222, StringResolver.DecodeString(9L, null, 994097504, 0));

				((StreamDecoder3)Items.Get(i)).Accept(result);
			}

			result.SetTag(this.Level);
			output.Append(result.ToArray());
		}

		protected internal override BufferReader CreateItem()
		{
			return new StreamDecoder3();
		}
	}

	/// <summary>
	/// Record of a text header, items whose decoder depends on the header text, and an optional
	/// Counter under tag 49.
	/// </summary>
	internal sealed class StreamDecoder3 : BufferReader
	{
		internal SentinelHandler Header = new SentinelHandler();
		internal WidthEncoder Items = new WidthEncoder(160);
		internal ReportEncoder Counter = new ReportEncoder();
		private bool counterChecked = false;

		public StreamDecoder3()
		{
			this.Level = 48;
		}

		public override void Accept(ByteBuffer4 output)
		{
			ByteBuffer4 result = new ByteBuffer4();
			Header.Accept(result);
			Items.Accept(result);

			if (Counter.IsVisible2())
			{
				// Counter is forced to tag 49 before writing, matching the byte the reader checks
				// to detect it.
				Counter.SetLevel(49);
				Counter.Accept(result);
			}

			result.SetTag(this.Level);
			output.Append(result.ToArray());
		}

		protected internal override int ReadTail(byte[] data, int offset)
		{
			offset = Header.ReadValue(data, offset);
			if (!Header.IsDone)
				return offset;

			// The header text selects which decoder reads Items; a header matching neither branch
			// throws error 224, which includes the header text.
			if (SmpSessionTable.KeysEqual<string, string>(Header.Text, ResponseParser.DecodeStringFromTable(1, 851920447, '¾'), 'Ɉ', 'Ȧ'))
			{
				offset = Items.ReadInto(data, offset, new DbCommandFactory());
				if (!Items.IsDone)
					return offset;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(Header.Text, ResponseParser.DecodeStringAlternate(3, 333547749, '¼'), 'ú', '\u0094'))
			{
				offset = Items.ReadInto(data, offset, new TextDecodingFilter());
				if (!Items.IsDone)
					return offset;
			}
			else
			{
				throw new ProtocolException(224, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(offset, 1116059235, 3), Header.Text, 301, 315));
			}

			// The Counter check runs only when bytes remain and only once, so a resumed read keeps
			// its first decision.
			if (offset < data.Length && !counterChecked)
			{
				CheckOptionalCounter(data, offset);
			}

			if (Counter.IsVisible2())
			{
				offset = Counter.ReadValue(data, offset);
			}

			offset = SkipBytes(data, offset);
			return offset;
		}

		private void CheckOptionalCounter(byte[] data, int offset)
		{
			// Counter is present only when the next byte is 49, its own tag.
			Counter.SetVisible(ReadByte(data, offset) == 49);
			counterChecked = true;
		}
	}

	internal sealed class SentinelHandler : TextItem
	{
		public SentinelHandler()
		{
		}
	}

	internal partial class PatternFilter2 : BufferReader
	{
		internal EmptyFilter Left = new EmptyFilter();
		internal ListItemWriter Right = new ListItemWriter();

		public PatternFilter2()
		{
			base.Level = 48;
		}

		public override void Accept(ByteBuffer4 output)
		{
			ByteBuffer4 result = new ByteBuffer4();
			Left.Accept(result);
			Right.Accept(result);
			// Unlike its siblings, this record resets its kind instead of setting tag 48 before it
			// is serialized.
			result.StartSequence();
			output.Append(result.ToArray());
		}

		protected internal override int ReadTail(byte[] data, int offset)
		{
			offset = Left.ReadValue(data, offset);
			if (!Left.IsDone)
				return offset;

			offset = Right.ReadValue(data, offset);
			if (!Right.IsDone)
				return offset;

			offset = SkipBytes(data, offset);
			return offset;
		}

		internal static void SetTabIndex<T0>(T0 tabPage, int tabIndex, short key1, char key2) where T0 : TabPage
		{
			tabPage.TabIndex = tabIndex;
		}
	}

	internal sealed class ExtendedFilter : PatternFilter2
	{
		public ExtendedFilter()
		{
		}
	}

	internal sealed class ReportEncoder : CompositeItem
	{
		public ReportEncoder()
		{
			base.Level = 49;
		}

		public override void Accept(ByteBuffer4 output)
		{
			ByteBuffer4 result = new ByteBuffer4();

			// Only ExtendedFilter elements are accepted; any other type throws error 222.
			for (int i = 0; i < Items.Size(); i++)
			{
				if (!(Items.Get(i) is ExtendedFilter))
					throw new ProtocolException(222, StringResolver.DecodeString(1L, null, 994097596, 5));

				((ExtendedFilter)Items.Get(i)).Accept(result);
			}

			result.SetTag(base.Level);
			output.Append(result.ToArray());
		}

		protected internal override BufferReader CreateItem()
		{
			return new ExtendedFilter();
		}
	}
}
