/*
 * Parses a DNS response datagram and reports what it finds. It checks the 12-byte header and then
 * takes one of two paths: it walks the answer records to find the lowest-preference mail exchange
 * target, or it maps a nonzero response code to an error text. Each outcome goes through
 * RaiseResponse. RaiseResponse clears LocalPort and disposes Payload when the message ID equals
 * LocalPort, then forwards the event to EventSink.
 */
namespace DataAccess
{
	internal partial class ResponseParser : UdpPortEventAdapter
	{
		public override void OnDataIn(byte[] array, string _params, int handle)
		{
			TextBuffer genericCmd = new TextBuffer();
			// Fewer than 12 bytes cannot hold the fixed header, so the datagram is dropped without
			// raising any event.
			if (array.Length < 12)
			{
				return;
			}
			int messageId = StringDecoder.ReadInt32Checked(array, 0, 2);
			// The low four bits of byte 3 are the response code: 0 means success, and other values
			// select an error text below.
			int num = array[3] & 0xF;
			int num2 = 12;
			bool flag = false;
			if (num == 0)
			{
				int questionCount = StringDecoder.ReadInt32Checked(array, 4, 2);
				int answerCount = StringDecoder.ReadInt32Checked(array, 6, 2);
				if (answerCount != 0)
				{
					for (int i = 0; i < questionCount; i++)
					{
						// Skips each question's name plus its 4 bytes of type and class, leaving
						// num2 at the first answer.
						num2 = DecodeEntries(array, num2, genericCmd) + 4;
					}
					string bestName = DecodeStringAlternate(2, 333513040, '\u008E');
					int bestPreference = 65535;
					for (int j = 0; j < answerCount; j++)
					{
						if (num2 >= array.Length)
						{
							break;
						}
						TextBuffer entry = new TextBuffer();
						num2 = DecodeEntries(array, num2, entry);
						// Parsing stops if DecodeEntries returns a negative offset or if fewer
						// than 10 bytes remain for type, class, TTL and length.
						if (num2 < 0 || num2 + 10 > array.Length)
						{
							break;
						}
						int recordType = StringDecoder.ReadInt32Checked(array, num2, 2);
						num2 += 2;
						int recordClass = StringDecoder.ReadInt32Checked(array, num2, 2);
						num2 += 2;
						int ttl = StringDecoder.ReadInt32Checked(array, num2, 4);
						num2 += 4;
						int dataLength = StringDecoder.ReadInt32Checked(array, num2, 2);
						num2 += 2;
						if (dataLength > array.Length - num2)
						{
							break;
						}
						// Only type 15, class 1 records are used; their first 2 data bytes are the
						// preference, followed by the target name.
						if (recordType == 15 && recordClass == 1 && dataLength >= 2)
						{
							int preference = StringDecoder.ReadInt32Checked(array, num2, 2);
							entry = new TextBuffer();
							DecodeEntries(array, num2 + 2, entry);
							// Strict less-than keeps the first of equal preferences; for
							// preferences 20, 10, 10, events are raised for 20 and the first 10
							// only.
							if (preference < bestPreference)
							{
								bestPreference = preference;
								bestName = entry.ToText();
								RaiseResponse(messageId, genericCmd.ToText(), entry.ToText(), preference, ttl, num, ReturnValueCommand.DecodeTableEntry(1079453175, 2, 4, 12L), flag);
							}
						}
						// Advances by dataLength for every record type, so the next record starts
						// aligned.
						num2 += dataLength;
					}
					currentValue = bestName;
					output.Text = ReturnValueCommand.DecodeTableEntry(1079453170, 20, 1, 11L) as string;
					// A completion event with code 100 follows the per-record events.
					RaiseResponse(messageId, genericCmd.ToText(), DecodeStringAlternate(2, 333513040, '³'), 0, 0, 100, output.Text, flag);
					return;
				}
				output.Text = (string)DecodeStringFromTable(3, 851906981, '`');
			}
			else
			{
				switch (num)
				{
				case 1:
					output.Text = (string)DecodeStringFromTable(4, 851906965, '\u0014');
					break;
				case 2:
					output.Text = nsoftware.IPWorks.ECertMgr.DecodeText(9, 4, 675248084) as string;
					break;
				case 3:
					output.Text = MelmeTro.core.MIMEPart.DecodeText(null, 8, '\u0013', 278951505) as string;
					break;
				case 4:
					output.Text = MelmeTro.core.ConnectionOption.DecodeString(2, 1116027185, 3) as string;
					break;
				case 5:
					output.Text = MelmeTro.core.ConnectionOption.DecodeString(10, 1116068662, 1) as string;
					break;
				default:
					output.Text = DecodeStringAlternate(2, 333557789, '\u001D');
					break;
				}
			}
			// For error codes or an empty answer section, num2 is still 12, so this decodes the
			// first question name.
			DecodeEntries(array, num2, genericCmd);
			RaiseResponse(messageId, genericCmd.ToText(), DecodeStringAlternate(8, 333513050, 'Ê'), 0, 0, num, output.Text, flag);
		}

		public virtual void RaiseResponse(int handle, string clientAddress, string targetAddress, int promptId, int sshProt, int cmdCode, string cmdParms, bool isDone)
		{
			if (handle == LocalPort)
			{
				LocalPort = 0;
				NetworkUtilities.DisposeObject(Payload);
			}
			if (EventSink != null)
			{
				EventSink.FireResponse(handle, clientAddress, targetAddress, promptId, sshProt, cmdCode, cmdParms, isDone);
			}
		}

		public override void FireError(int errorCode, string description)
		{
			LocalPort = 0;
			if (EventSink != null)
			{
				EventSink.FireError(errorCode, description);
			}
		}
	}
}
