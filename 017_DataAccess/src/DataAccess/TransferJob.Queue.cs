/*
 * Queues transfers and reads a text value over the connection. FetchRecords takes query and key
 * pairs from state2.Cipher while holding the Payload monitor. It turns each pair into a session
 * and appends it to the caller's list until fewer than two entries remain or the list reaches
 * WindowSize. ReadText4 sends one request packet and reads a string from the reply.
 */
using System.Collections;
using System.IO;
using System.Threading;

namespace DataAccess
{
	internal sealed partial class TransferJob : MessageBuilder3
	{
		private void FetchRecords(ItemList a)
		{
			string query = null;
			string key = null;
			object lockObject;
			QueryParser3.Release<object>(lockObject = Payload, 490, 462);
			try
			{
				// Entries are consumed in pairs, query first and key second, so a lone trailing
				// entry stays queued.
				while (state2.Cipher.CountItems() >= 2 && a.CountItems() < WindowSize)
				{
					if (!HasPendingWrites())
						throw new AppException(32000, (string)(object)ReturnValueCommand.DecodeTableEntry(1079320379, 18, 5, 5L));
					query = (string)state2.Cipher.GetValueAt(0);
					key = (string)state2.Cipher.GetValueAt(1);
					state2.Cipher.RemoveIndex(0);
					state2.Cipher.RemoveIndex(0);
					SessionState2 session = null;
					try
					{
						// Mode 3 opens the session by key. Any other mode opens a stream first and
						// gets its length through the one-element array.
						if (state2.Mode == 3)
						{
							session = BuildQuery(query, 0L) as SessionState2;
							session.Open(key, isDirty);
							NotifyStartTransfer(1, session.GetRemotePath(), session.GetLocalPath());
						}
						else
						{
							long[] length = new long[1];
							object stream = null;
							try
							{
								stream = SessionState2.OpenStream(key, length, 0L);
								session = BuildQuery(query, 0L) as SessionState2;
								session.Attach(key, (ByteStream)stream, true);
								session.SetLength(length[0]);
								NotifyStartTransfer(0, session.GetRemotePath(), session.GetLocalPath());
							}
							catch (AppException ex)
							{
								// The stream is closed before rethrowing so that a failed attach
								// does not leave it open. Close errors are ignored.
								if ((ByteStream)stream != null)
								{
									try
									{
										((ByteStream)stream).CloseStream();
									}
									catch (IOException)
									{
									}
								}
								throw ex;
							}
						}
						if (session != null)
							MelmeTro.core.ValueResultSet.Append<object, ArrayList>(a, session, 942, 927);
					}
					catch (AppException error)
					{
						// A failure is reported for that pair only, and the loop goes on with the
						// next pair.
						NotifyError(error.GetCode(), error.GetDescription(), key, query);
					}
				}
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		private string ReadText4(string a)
		{
			if (Level < 3)
				throw new AppException(1103, MelmeTro.core.SQLBrokerSettingsBuilder.Format<object, object>(DaemonDataSourceFactory.ResolveName('\u001E', 4, 1485146275, typeof(Frame2)), (object)Level, '\u023D', 623));
			object request = CreatePacket2((byte)19);
			((ByteBuffer3)request).WriteStrings(a, GetServerName());
			object reply = ExecuteLocked(request as ByteBuffer3, 104, 5, StringResolver.DecodeString(6L, null, 994101780, 7));
			// A state2.Length of 5 after the exchange is treated as failure and reported as error
			// 1106.
			if (state2.Length == 5)
			{
				object message = ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.Encode(8, 333567353, 'm'), a, TDS.Core.TDS_Token.DecodeCachedString(typeof(FooterInfo), 4, 1094155803), '}', 23);
				throw new AppException(1106, message as string);
			}
			(reply as ByteBuffer3).ReadInt32();
			// The 32-bit value read just before this is discarded.
			a = (reply as ByteBuffer3).ReadEncodedString(GetServerName());
			return a;
		}
	}
}
