/*
 * ProcessMessage advances a buffer, writes its data out through WriteChunk, and may pass the
 * buffer to OnAfterRequest. UpdateItems first pushes pending transport bytes through ReceiveData,
 * then clears a mode-chosen bit on every buffer in Handles and passes each empty one to
 * OnAfterRequest.
 */
using System;
using System.Collections;

namespace DataAccess
{
	internal abstract partial class ChannelStream : ProtocolSession2
	{
		//Methods
		protected internal virtual void ProcessMessage(StreamBuffer buffer, int count)
		{
			buffer.IncrementOffset(count);
			this.WriteBuffer6(buffer);
			if (buffer.GetTotal() <= 0L)
			{
				return;
			}
			if (((ConnectionHandler2)this).GetCounter() == 0)
			{
				// The mask -2 clears only bit 0, so 7 becomes 6; a buffer that is still not empty
				// stops here.
				buffer.SetPageIndex(buffer.GetPageIndex() & -2);
				if (!buffer.IsEmpty())
				{
					return;
				}
			}
			this.OnAfterRequest(buffer);
		}

		private void WriteBuffer6(StreamBuffer buffer)
		{
			int length = buffer.GetData().Length;
			while (length > 0)
			{
				int count = buffer.ReadNumber(length, State.ReadCount);
				// A non-positive chunk size ends the loop and leaves the remaining data loaded.
				if (count <= 0)
				{
					break;
				}
				this.WriteChunk(buffer, buffer.GetData(), 0, count);
				if (length <= count)
				{
					buffer.LoadSegment(TextFormatSettings.EmptyBytes, 0, 0);
					length = 0;
				}
				else
				{
					buffer.LoadSegment(buffer.GetData(), count, length - count);
					length = buffer.GetData().Length;
				}
			}
		}

		private void ReceiveData(bool force)
		{
			if (transport2.GetPosition() <= 0)
			{
				return;
			}
			if (!force)
			{
				// Without force, the bytes go to WriteAll and skip ApplyCipher.
				this.WriteAll(transport2.ToArray(), 1);
				transport2.Trim();
				return;
			}
			try
			{
				byte[] data = transport2.ToArray();
				transport2.Trim();
				this.ApplyCipher(data, data.Length);
			}
			catch (AppException ex)
			{
				// Only code 135 is rethrown as code 1130.
				if (ex.GetCode() != 135)
				{
					throw;
				}
				throw new AppException(1130, MelmeTro.core.MIMEPart.Ⴃ("㘤壬孮呰宲可嘸", 3, 'z', 279019808));
			}
		}

		internal void UpdateItems(int mode)
		{
			try
			{
				this.ReceiveData(true);
			}
			catch (AppException ex)
			{
				if (ex.GetCode() != 135)
				{
					throw;
				}
				// A code-135 failure ends the update before any buffer is changed.
				return;
			}
			IEnumerator keys = NetworkUtilities.GetDictionaryKeys(Handles) as IEnumerator;
			while (keys.MoveNext())
			{
				StreamBuffer buffer = (StreamBuffer)NetworkUtilities.GetDictionaryValue(Handles, keys.Current);
				if (mode == 1)
				{
					// Mode 1 clears bit value 4 and mode 2 clears bit value 2; other modes leave
					// the index unchanged.
					buffer.SetPageIndex(buffer.GetPageIndex() & -5);
				}
				else if (mode == 2)
				{
					buffer.SetPageIndex(buffer.GetPageIndex() & -3);
				}
				if (buffer.IsEmpty())
				{
					this.OnAfterRequest(buffer);
				}
			}
		}
	}
}
