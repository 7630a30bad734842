/*
 * Turns spans of the shared buffer into text and forwarded events: escapes decode or are rebuilt
 * literally, spans are interned into Label or context.Text, and records bind a prefix to a uri,
 * forward a notification, or are parsed and added. The methods share context, buffer and
 * charCount, and each intern moves charCount to context.Position so the next span starts where
 * scanning stands. InitializeState runs ProcessColumns, then ProcessEnd, both with true.
 */
using MelmeTro.core;
using MelmeTro.Formatters;
using System;
namespace DataAccess
{
	internal partial class FileTransfer : DataChannelBase
	{
		private string EscapeText(char a)
		{
			TextBuffer obj = new TextBuffer(16);
			// Decoding is tried only when the context is escaped or StateCode is 1; otherwise obj
			// stays empty and the literal branch runs.
			if (context.IsEscaped || StateCode == 1)
			{
				DecodeEntity(buffer, context.Index, context.Width, obj);
			}
			if (obj.GetLength() != 0)
			{
				// Decoded text is forwarded by its source name only when context.IsDefault is
				// false, but it is returned either way.
				if (!context.IsDefault)
				{
					string name = GetSourceText(context.Index, context.Width);
					this.ForwardEvalEntity(name, obj);
				}
			}
			else
			{
				// With nothing decoded, the sequence is rebuilt: source text abc with a equal to
				// ';' gives &abc;, while any other terminator gives &abc.
				string text = GetSourceText(context.Index, context.Width);
				obj.Append('&');
				obj.Append(text);
				if (a == ';')
				{
					obj.Append(a);
				}
			}
			return obj.ToText();
		}

		private void FlushOutput()
		{
			Label = commandQueue.Intern(buffer, charCount, RetryCount);
			charCount = context.Position;
			context.Text = ResponseParser.DecodeStringAlternate(7, 333513045, '1');
			// Only in the quoted state is the label counted in attributeState and appended to
			// ParentNode.
			if (context.IsQuoted)
			{
				attributeState.IncrementCount();
				ParentNode.AppendItem(Label);
			}
		}

		private void RefreshCurrentValue()
		{
			context.Text = commandQueue.Intern(buffer, charCount, RetryCount);
			charCount = context.Position;
		}

		private void ProcessRecord()
		{
			if (context.IsQuoted && StringMatcher3.StartsWith<string, string>(context.Text, ResponseParser.DecodeStringFromTable(3, 851946174, '\u009f'), 'ċ', 'ū'))
			{
				string prefix = ResponseParser.DecodeStringAlternate(0, 333513042, 'ï');
				int index = IndexEncoder.IndexOfSequence<string, string>(context.Text, ResponseParser.DecodeStringFromTable(2, 851956692, '\u008a'), 82, 77);
				// A separator at position 0 or not found keeps the default prefix; otherwise the
				// prefix is everything after it.
				if (index > 0)
				{
					prefix = StringDecoder.SubstringFrom(context.Text, index + 1);
				}
				string uri = this.GetPendingText();
				CellReader objectBean = new CellReader(uri, prefix);
				if (isReadOnly)
				{
					MelmeTro.core.ValueResultSet.AddItem(FirstChild, objectBean, 758, 711);
				}
				attributeState.AddEntry(objectBean);
				// Each ConnectionEntry3 in Context whose quote string equals the prefix gets the
				// new uri; other items are skipped.
				for (int i = 0; i < Context.CountItems(); i++)
				{
					ConnectionEntry3 entry = Context.GetValueAt(i) as ConnectionEntry3;
					if (entry != null && SmpSessionTable.KeysEqual<string, string>(prefix, entry.GetQuoteString(), 'Ɖ', 'ǧ'))
					{
						entry.SetValue(uri);
					}
				}
				this.ForwardStartPrefixMapping(prefix, uri);
			}
			else if (IsConnected)
			{
				this.ForwardNotification(context.Text, this.TakePendingText());
			}
			else
			{
				PageData newModel;
				try
				{
					newModel = this.ParseRecord(context.Text);
				}
				catch (AppException)
				{
					// If ParseRecord throws AppException, the whole text becomes the PageData, so
					// the record is still added.
					newModel = new PageData(context.Text);
				}
				AddRecord(newModel.BasePath, newModel.Suffix, newModel.Location, this.TakePendingText());
			}
			// This reset runs after every branch, readying text, charCount and IsBlocked for the
			// next record.
			context.Text = ResponseParser.DecodeStringAlternate(3, 333513041, 'U');
			charCount = context.Position;
			IsBlocked = false;
		}

		private void InitializeState()
		{
			this.ProcessColumns(true);
			this.ProcessEnd(true);
		}

		private void ProcessColumns(bool a)
		{
			if (execmodel.ExistsExecutor.GetLength<string>(Label, 'ț', 'ȯ') == 6 && StringDecoder.EqualsIgnoreCase(StringResolver.DecodeString(4L, null, 994126867, 7), Label))
			{
				context.IsNullable = true;
			}
			if (context.IsEscaped || context.IsQuoted)
			{
				PageData obj;
				if (context.IsQuoted)
				{
					obj = this.ResolveName(Label, true);
				}
				else
				{
					string a2 = context.IsIdentity ? Label : this.ParseKeyPart(Label);
					obj = new PageData(a2);
				}
				this.ForwardStartElement(obj.Suffix, obj.BasePath, Label, a);
				if (context.IsEscaped)
				{
					// The new CacheNode links to the previous SecondarySession; with no tail it
					// becomes PrimarySession, otherwise it is attached under its tail.
					SecondarySession = new CacheNode(SecondarySession, obj, Context, FirstChild, context.Precision, context.Position);
					if (SecondarySession.GetTail() == null)
					{
						PrimarySession = SecondarySession;
					}
					else
					{
						SecondarySession.GetTail().AttachChild(SecondarySession);
					}
				}
				if (context.Column == null && context.Label != null && execmodel.ExistsExecutor.GetLength<string>(context.Label, '\u0004', '0') > 0)
				{
					context.Label = ResponseParser.DecodeStringAlternate(6, 333513044, 'T');
				}
			}
			else
			{
				this.ForwardStartElement(ResponseParser.DecodeStringAlternate(6, 333513044, '"'), context.IsIdentity ? Label : this.ParseKeyPart(Label), Label, a);
			}
			consumed = context.Length;
		}
	}
}
