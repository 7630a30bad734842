/*
 * Relays parse callbacks (text, elements, prefix mappings, comments, processing instructions,
 * errors) to the events object, and each does nothing while events is null. Entity evaluation is
 * the only one that reads a result back from the handler. CopyBuffer separately gives the context
 * its own buffer while it still shares ByteTable.
 */
namespace DataAccess
{
	internal partial class FileTransfer : DataChannelBase
	{
		private void CopyBuffer()
		{
			// Array == compares references, so the copy is made only while context holds the
			// ByteTable array itself; afterwards writes to the context buffer cannot alter
			// ByteTable.
			if (context.Buffer == ByteTable)
			{
				context.Buffer = new byte[ByteTable.Length];
				TimeHelper.CopyBlock(ByteTable, 0, context.Buffer, 0, ByteTable.Length);
			}
		}

		public virtual void ForwardCharacters(string text)
		{
			if (events != null)
			{
				events.FireCharacters(text);
			}
		}

		public virtual void ForwardStartPrefixMapping(string prefix, string uri)
		{
			if (events != null)
			{
				events.FireStartPrefixMapping(prefix, uri);
			}
		}

		public virtual void ForwardEndPrefixMapping(string prefix)
		{
			if (events != null)
			{
				events.FireEndPrefixMapping(prefix);
			}
		}

		public virtual void ForwardIgnorableWhitespace(string text)
		{
			if (events != null)
			{
				events.FireIgnorableWhitespace(text);
			}
		}

		public virtual void ForwardEvalEntity(string entity, TextBuffer value)
		{
			if (events != null)
			{
				// The one-element array lets the handler substitute a value; the buffer is then
				// truncated to zero and given values[0], so "abc" rewritten to "xyz" leaves "xyz".
				string[] values = new string[1];
				values[0] = value.ToText();
				events.FireEvalEntity(entity, values);
				value.Truncate(0);
				value.Append(values[0]);
			}
		}

		public virtual void ForwardStartElement(string namespaceUri, string element, string qualifiedName, bool isEmpty)
		{
			if (events != null)
			{
				events.FireStartElement(namespaceUri, element, qualifiedName, isEmpty);
			}
		}

		public virtual void ForwardEndElement(string namespaceUri, string element, string qualifiedName, bool isEmpty)
		{
			if (events != null)
			{
				events.FireEndElement(namespaceUri, element, qualifiedName, isEmpty);
			}
		}

		public virtual void ForwardNotification(string name, string value)
		{
		}

		public virtual void ForwardProcessingInstruction(string text)
		{
			if (events != null)
			{
				events.FirePI(text);
			}
		}

		public virtual void ForwardComment(string text)
		{
			if (events != null)
			{
				events.FireComment(text);
			}
		}

		public virtual void ForwardSpecialSection(string section, string text)
		{
			if (events != null)
			{
				events.FireSpecialSection(section, text);
			}
		}

		public virtual void ForwardMeta(string text)
		{
			if (events != null)
			{
				events.FireMeta(text);
			}
		}

		public override void FireError(int code, string description)
		{
			if (events != null)
			{
				events.FireError(code, description);
			}
		}
	}
}
