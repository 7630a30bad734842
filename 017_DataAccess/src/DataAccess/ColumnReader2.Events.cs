/*
 * Each Raise method stores an incoming mailbox, message summary or message part in a collection,
 * up to a limit for that kind, then passes the values to the event sink if one is attached. All
 * three limit checks follow one rule: -1 means no limit, any other value of zero or below stores
 * nothing, and a positive value stores entries until the current count reaches it. Events fire
 * whether or not the entry was stored.
 */
namespace DataAccess
{
	internal sealed partial class ColumnReader2 : SocketTransfer
	{
		/// <summary>
		/// Stores a mailbox entry (while below the limit) and raises the MailboxList event.
		/// </summary>
		public void RaiseMailboxList(string mailbox, string delimiter, string flags)
		{
			bool limitReached;
			// Example: with a limit of 3 and GetNodeCount() returning 3, limitReached is true and
			// the entry is skipped; with 2, it is appended.
			if (state.Threads == -1)
			{
				limitReached = false;
			}
			else if (state.Threads <= 0)
			{
				limitReached = true;
			}
			else
			{
				limitReached = GetNodeCount() >= state.Threads;
			}

			if (!limitReached)
			{
				RecordBase entry = new HttpRequest2(mailbox, delimiter, flags);
				childNodes.AppendItem(entry);
			}

			if (eventSink != null)
			{
				eventSink.FireMailboxList(mailbox, delimiter, flags);
			}
		}

		/// <summary>
		/// Stores a message summary (while below the limit) and raises the MessageInfo event.
		/// </summary>
		public void RaiseMessageInfo(string messageId, string subject, string messageDate, string from, string flags, long size, string extra1, string extra2, string extra3)
		{
			bool limitReached;
			if (currentSequence == -1)
			{
				limitReached = false;
			}
			else if (currentSequence <= 0)
			{
				limitReached = true;
			}
			else
			{
				limitReached = GetChildCount() >= currentSequence;
			}

			if (!limitReached)
			{
				RecordBase entry = new RequestRecord(messageId, subject, messageDate, from, flags, size, extra1, extra2, extra3);
				childNode.AppendItem(entry);
			}

			// Unlike the mailbox event, this event is withheld while isConnected3 is set, though
			// the entry is still stored.
			if (eventSink != null && !isConnected3)
			{
				eventSink.FireMessageInfo(messageId, subject, messageDate, from, flags, size);
			}
		}

		/// <summary>
		/// Stores a message part (while below the limit) and raises the MessagePart event.
		/// </summary>
		public void RaiseMessagePart(string partId, long size, string contentType, string fileName, string contentEncoding, string parameters, string multipartMode, string contentId, string contentDisposition)
		{
			bool limitReached;
			if (state.BufferSize == -1)
			{
				limitReached = false;
			}
			else if (state.BufferSize <= 0)
			{
				limitReached = true;
			}
			else
			{
				limitReached = GetColumnIndex() >= state.BufferSize;
			}

			if (!limitReached)
			{
				RecordBase entry = new ConnectionProfile(partId, size, contentType, fileName, contentEncoding, parameters, multipartMode, contentId, contentDisposition);
				state.Handler.AppendItem(entry);
			}

			if (eventSink != null && !isConnected3)
			{
				eventSink.FireMessagePart(partId, size, contentType, fileName, contentEncoding, parameters, multipartMode, contentId, contentDisposition);
			}
		}

		/// <summary>
		/// Reports the progress of the message upload or download.
		/// </summary>
		public void RaiseTransfer(int direction, int bytesTransferred, string text)
		{
			if (eventSink != null)
			{
				// direction is an index into Slots, so it must be a valid slot index; that slot
				// turns the byte count into a percentage.
				eventSink.FireTransfer(direction, bytesTransferred, Slots[direction].GetPercentDone(bytesTransferred), text);
			}
		}

		private string NormalizeText(string text)
		{
			// A case-insensitive match against one decoded constant returns another decoded
			// string; null or any other text is returned unchanged.
			if (text != null && StringDecoder.EqualsIgnoreCase(text, StringResolver.DecodeString(3L, null, 994087094, 3)))
			{
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'ð');
			}
			return text;
		}

		/// <summary>
		/// Runs once, before the type is first used, so the registration happens before any member
		/// of this class runs.
		/// </summary>
		static ColumnReader2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
