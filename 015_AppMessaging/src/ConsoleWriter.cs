/*
 * Formats each pushed record as text and writes it, UTF-8 encoded, to the context's output stream.
 * Handle builds the item's header and row strings through CollectItem, buffers them and flushes at
 * once through WriteOutput. There are two layouts. In the list layout each item gets a banner and
 * one "name : values" line per field. In the table layout the first item fixes the columns and the
 * header. End reads the layout and column width from the response state.
 */
using System;

namespace App.Messaging
{
	internal sealed class ConsoleWriter : IExtendedEventTarget, IEventTarget
	{
		/// <summary>
		/// Names are sorted so that fields appear in a stable order. In table layout the columns
		/// chosen for the first item are reused for every later item, so fields that first appear
		/// in later items are not shown.
		/// </summary>
		private void CollectItem(DataRecord record)
		{
			ObjectList3 names = record.ListAttrs(null, false);
			string[] array = new string[names.Size()];
			for (int i = 0; i < names.Size(); i++)
			{
				array[i] = (string)names.Get(i);
			}
			Array.Sort<string>(array);
			bool flag = this.layout == 0;
			if (flag)
			{
				this.rowText = this.rowText + "\n  ##### Item " + this.itemCount + "#####\n";
				for (int j = 0; j < array.Length; j++)
				{
					string text = array[j];
					bool flag2 = MirorelHelpers.ParseMirorelName(text) != null;
					if (flag2)
					{
						this.rowText = this.rowText + "\n" + this.PadColumn(text) + " : " + this.JoinValues(record.GetAttrValues(text, true));
					}
				}
			}
			else
			{
				bool flag3 = this.columnKeys == null;
				if (flag3)
				{
					this.columnKeys = new ObjectList3();
					for (int k = 0; k < array.Length; k++)
					{
						string text2 = array[k];
						ConnectionOptions option = MirorelHelpers.ParseMirorelName(text2);
						bool flag4 = option != null;
						if (flag4)
						{
							bool flag5 = option.Token == null || !option.Token.Equals("rss");
							if (flag5)
							{
								this.columnKeys.Add(text2);
								this.headerText += this.PadColumn(option.Scheme);
								this.rowText += this.PadColumn(this.JoinValues(record.GetAttrValues(text2, true)));
								this.columnCount++;
							}
						}
					}
					// When every field is an rss field or does not parse, all names become
					// columns, so such a record still shows its values.
					bool flag6 = this.columnCount == 0;
					if (flag6)
					{
						for (int l = 0; l < array.Length; l++)
						{
							string text3 = array[l];
							ConnectionOptions option2 = MirorelHelpers.ParseMirorelName(text3);
							this.columnKeys.Add(text3);
							this.headerText += this.PadColumn(option2 != null ? option2.Scheme : text3);
							this.rowText += this.PadColumn(this.JoinValues(record.GetAttrValues(text3, true)));
							this.columnCount++;
						}
					}
				}
				else
				{
					for (int m = 0; m < this.columnKeys.Size(); m++)
					{
						string text4 = (string)this.columnKeys.Get(m);
						this.rowText += this.PadColumn(this.JoinValues(record.GetAttrValues(text4, true)));
					}
				}
			}
		}

		/// <summary>
		/// The header line is written only with the first item. In list layout the header stays
		/// empty, so only a blank line is written.
		/// </summary>
		public void Handle(RequestContext context, DataRecord record)
		{
			this.columnCount = 0;
			this.itemCount++;
			this.headerText = "";
			this.rowText = "";
			this.CollectItem(record);
			bool flag = this.itemCount == 1;
			if (flag)
			{
				this.buffer.Append(this.headerText + "\n");
			}
			this.buffer.Append(this.rowText + "\n");
			this.WriteOutput(context);
		}

		public void Begin(RequestContext context)
		{
			this.WriteOutput(context);
		}

		/// <summary>
		/// The buffer is replaced even when there is no output stream, so unwritten text is
		/// discarded rather than kept.
		/// </summary>
		private void WriteOutput(RequestContext context)
		{
			try
			{
				byte[] bytes = StringUtilities.GetUtf8Bytes(this.buffer.ToString());
				bool flag = context.OutputStream != null;
				if (flag)
				{
					context.OutputStream.WriteBytes(bytes);
					context.OutputStream.Flush();
				}
				this.buffer = new TextBuilder();
			}
			catch (Exception ex)
			{
				throw new MirorelException("mirorel:console_repsonse", "Unable to write to the console." + "The write failed because of the following error." + MailException.GetMessage(ex));
			}
		}

		/// <summary>
		/// A single value is used as it is. Multiple values are passed through EscapeChars with ','
		/// and '/' and joined with commas.
		/// </summary>
		private string JoinValues(ObjectList3 values)
		{
			string text = "";
			bool flag = values != null;
			if (flag)
			{
				bool flag2 = values.Size() == 1;
				if (flag2)
				{
					text = (string)values.Get(0);
				}
				else
				{
					for (int i = 0; i < values.Size(); i++)
					{
						bool flag3 = i != 0;
						if (flag3)
						{
							text += ",";
						}
						text += MirorelHelpers.EscapeChars((string)values.Get(i), new char[]
						{
							','
						}, '/');
					}
				}
			}
			return text;
		}

		/// <summary>
		/// Text longer than the width minus one is cut to the width minus six characters plus "
		/// ...". With width 20, a 25-character name becomes its first 14 characters plus " ...".
		/// The list layout left-aligns and the table layout right-aligns.
		/// </summary>
		private string PadColumn(string text)
		{
			bool flag = text.Length > this.columnWidth - 1;
			if (flag)
			{
				text = StringHelper.Substring(text, 0, this.columnWidth - 6) + " ...";
			}
			string text2 = "{0,";
			bool flag2 = this.layout == 0;
			if (flag2)
			{
				text2 += "-";
			}
			text2 = text2 + this.columnWidth + "}";
			return string.Format(text2, text);
		}

		public void Apply(RequestContext context, MirorelException objex)
		{
			throw objex;
		}

		/// <summary>
		/// A parsed width of zero keeps the current width. A set width is raised to at least 10,
		/// which keeps the cut in PadColumn at four or more characters.
		/// </summary>
		public void End(RequestContext context)
		{
			bool p = context.responseState.TableLayout;
			if (p)
			{
				this.layout = 1;
			}
			string widthText = context.responseState.ColumnWidth;
			bool flag = widthText != null;
			if (flag)
			{
				int num = MirorelHelpers.ParseIntOrZero(widthText);
				bool flag2 = num != 0;
				if (flag2)
				{
					this.columnWidth = num;
				}
				bool flag3 = this.columnWidth < 10;
				if (flag3)
				{
					this.columnWidth = 10;
				}
			}
		}

		private int layout;

		private int columnCount;

		private ObjectList3 columnKeys;

		private int itemCount;

		private int columnWidth = 20;

		private TextBuilder buffer = new TextBuilder();

		private string headerText = "";

		private string rowText = "";
	}
}
