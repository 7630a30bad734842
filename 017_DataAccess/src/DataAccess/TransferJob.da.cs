/*
 * Uploads one or more local files to a remote server as a packet-driven state machine, pairing
 * each outgoing request with its response by request id. The first phase runs under a guard on
 * Payload; if PendingFiles is empty, it builds a single session from the fields of state2. The
 * main loop then starts new sessions from PendingFiles, up to WindowSize at a time. It moves every
 * session through stat, open, write, close and optional attribute steps, matches responses to
 * sessions, and drops finished ones. A single-file run rethrows errors, while a batch reports each
 * error through NotifyError and carries on.
 */
namespace DataAccess
{
	internal sealed partial class TransferJob : MessageBuilder3
	{
		private void RunTransfer()
		{
			// Active SessionState2 objects; the main loop runs until both this list and
			// PendingFiles are empty.
			ItemList sessions = new ItemList();
			// Set only for the single-file run, so that errors caught in the loop are thrown
			// instead of reported.
			bool rethrowErrors = false;
			// Set only for the single-file run, so that a failed open response propagates instead
			// of closing just that session.
			bool failOnOpen = false;
			SessionState2 session = null;
			object syncRoot;
			// Payload is captured in syncRoot here, and the finally block below passes the same
			// object back to Release.
			QueryParser3.Release<object>(syncRoot = Payload, 453, 481);
			try
			{
				// Runs before any session is created.
				this.ReleaseResources();
				// An empty PendingFiles list means a single transfer described by the fields of
				// state2; otherwise PendingFiles holds remote/local path pairs.
				if (this.state2.PendingFiles.CountItems() <= 0)
				{
					rethrowErrors = true;
					failOnOpen = true;
					// One-element array that OpenLocalFile fills with the file length, which is
					// used below to set the session size.
					long[] lengths = new long[1];
					ByteStream stream = null;
					try
					{
						// A LocalStream supplied by the caller is used as is, and no file is
						// opened.
						if (this.state2.LocalStream == null)
						{
							stream = SessionState2.OpenLocalFile(remotePath, lengths, this.state2.StartOffset);
						}
					}
					catch (AppException)
					{
						// A stream opened here is closed before rethrowing; an IOException from
						// the close is swallowed so the original AppException reaches the caller.
						if (stream != null)
						{
							try
							{
								stream.CloseStream();
							}
							catch (System.IO.IOException)
							{
							}
						}
						throw;
					}
					session = new SessionState2(this.state2.RemotePath, null);
					session.Total = this.state2.Total;
					session.SetPosition(this.state2.StartOffset);
					session.SetLocalPath(remotePath);
					session.SetRemotePath(this.state2.RemotePath);
					session.Options.SetWindowSize(ServerPort);
					// The mode picks the starting state: mode 4 goes straight to the open step
					// (3), and mode 5 starts at the stat step (0).
					if (this.state2.TransferMode == 4)
					{
						session.Options.SetState(3);
					}
					else if (this.state2.TransferMode == 5)
					{
						session.Options.SetState(0);
					}
					try
					{
						if (this.state2.LocalStream == null)
						{
							session.AttachStream(remotePath, stream, true);
							session.SetSize(lengths[0] - (this.state2.TransferMode == 4 ? 0L : this.state2.StartOffset));
						}
						else
						{
							try
							{
								// If the seek fails, the failure is reported through FireError
								// with code 305 and setup continues.
								if (this.state2.StartOffset > 0L)
								{
									this.state2.LocalStream.Seek(this.state2.StartOffset);
								}
							}
							catch (System.IO.IOException)
							{
								FireError(305, SqlExpression2.JoinStrings<object, object, object>(DaemonDataSourceFactory.ResolveName('&', 1, 1485146349, typeof(nsoftware.IPWorksSSH.ECertMgr)), this.state2.StartOffset, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.HashElem), 1, 1094155839), 590, 601));
							}
							// The third argument is true for a file opened here and
							// CloseLocalStream for a stream supplied by the caller.
							session.AttachStream(ResponseParser.DecodeStringAlternate(3, 333513041, 'Û'), this.state2.LocalStream, CloseLocalStream);
							try
							{
								// With 800 bytes available and an offset of 200, mode 4 gives a
								// size of 1000. If Available throws, the size is left unset.
								session.SetSize(this.state2.LocalStream.Available() + (this.state2.TransferMode == 4 ? this.state2.StartOffset : 0L));
							}
							catch (System.Exception)
							{
							}
						}
						if (this.state2.TransferMode == 4)
						{
							session.AddTransferred(this.state2.StartOffset);
						}
					}
					catch (AppException)
					{
						// On failure the local side is closed and the session handle is handed to
						// SetBuffer before the error is rethrown; errors raised during this
						// cleanup are ignored.
						try
						{
							session.CloseLocal();
							this.SetBuffer(session.GetHandle());
						}
						catch (AppException)
						{
						}
						throw;
					}
					MelmeTro.core.ValueResultSet.AddSession<object, System.Collections.ArrayList>(sessions, session, 229, 212);
					this.NotifyStartTransfer(0, session.GetLocalPath(), session.GetRemotePath());
				}
			}
			finally
			{
				QueryParser3.Release<object>(syncRoot, 83, 118);
			}
			// HasPendingWrites is checked here and again before each new session and each session
			// step; a false result aborts the whole job with code 32000.
			if (!this.HasPendingWrites())
			{
				throw new AppException(32000, ReturnValueCommand.DecodeTableEntry(1079320382, 27, 0, 5L));
			}
			// One read buffer is shared by every session; data gets its own copy because the
			// buffer is overwritten by the next read.
			byte[] buffer = new byte[this.state2.BufferSize];
			byte[] data = null;
			AppException error = null;
			QueryParser3.Release<object>(syncRoot = Payload, 665, 701);
			try
			{
				try
				{
					while (this.state2.PendingFiles.CountItems() > 0 || sessions.CountItems() > 0)
					{
						if (this.state2.PendingFiles.CountItems() > 0)
						{
							// While isDirty2 is set, a new session is started only after the list
							// is empty. Otherwise sessions are started while a full pair remains
							// and fewer than WindowSize are active.
							bool startNext = isDirty2 && sessions.CountItems() == 0;
							while (startNext || (!isDirty2 && this.state2.PendingFiles.CountItems() >= 2 && sessions.CountItems() < WindowSize))
							{
								startNext = false;
								if (!this.HasPendingWrites())
								{
									throw new AppException(32000, ReturnValueCommand.DecodeTableEntry(1079320376, 3, 6, 13L));
								}
								string remoteFile = (string)this.state2.PendingFiles.GetValueAt(0);
								string localFile = (string)this.state2.PendingFiles.GetValueAt(1);
								// Removing index 0 twice drops the remote/local pair just read.
								this.state2.PendingFiles.RemoveIndex(0);
								this.state2.PendingFiles.RemoveIndex(0);
								try
								{
									session = new SessionState2(remoteFile, null);
									session.SetLocalPath(localFile);
									session.SetRemotePath(remoteFile);
									session.Options.SetWindowSize(ServerPort);
									if (this.state2.TransferMode == 4)
									{
										session.Options.SetState(3);
									}
									else if (this.state2.TransferMode == 5)
									{
										session.Options.SetState(0);
									}
									long[] lengths = new long[1];
									ByteStream stream = null;
									try
									{
										stream = SessionState2.OpenLocalFile(localFile, lengths, 0L);
										session.AttachStream(localFile, stream, true);
										session.SetSize(lengths[0]);
										this.NotifyStartTransfer(0, session.GetLocalPath(), session.GetRemotePath());
									}
									catch (AppException)
									{
										if (stream != null)
										{
											try
											{
												stream.CloseStream();
											}
											catch (System.IO.IOException)
											{
											}
										}
										throw;
									}
									MelmeTro.core.ValueResultSet.AddSession<object, System.Collections.ArrayList>(sessions, session, 444, 397);
								}
								catch (AppException ex)
								{
									// A pair that fails during setup is reported and dropped; the
									// loop moves on to the next pair.
									this.NotifyError(ex.GetCode(), ex.GetDescription(), localFile, remoteFile);
								}
							}
						}
						// Sessions are indexed in place and removed only by the sweep after this
						// loop, so indices stay valid throughout.
						for (int index = 0; index < sessions.CountItems(); index++)
						{
							if (!this.HasPendingWrites())
							{
								throw new AppException(32000, ReturnValueCommand.DecodeTableEntry(1079320383, 20, 1, 14L));
							}
							session = (SessionState2)sessions.GetValueAt(index);
							// A completed session is marked with state 1 and skipped; the sweep
							// below removes it.
							if (session.IsCompleted())
							{
								session.Options.SetState(1);
								continue;
							}
							// When isDirty2 is set, a session that is not busy is wound down.
							// States 4 and 5 already have a remote handle, so they go to the close
							// step (6). States 3 and below have none, so they go straight to done
							// (10).
							if (isDirty2 && !session.Options.IsBusy())
							{
								if (session.Options.GetState() > 3 && session.Options.GetState() < 6)
								{
									session.Options.SetState(6);
								}
								else if (session.Options.GetState() <= 3)
								{
									session.Options.SetState(10);
								}
							}
							// In state 0, only mode 5 sends the stat request; any other mode skips
							// ahead to the open step.
							if (session.Options.GetState() == 0 && !session.Options.IsBusy())
							{
								if (this.state2.TransferMode != 5)
								{
									session.Options.SetState(3);
									continue;
								}
								if (execmodel.ExistsExecutor.GetLength<string>(session.GetRemotePath(), 'Ι', 'έ') == 0)
								{
									throw new AppException(1107, MelmeTro.core.ConnectionOption.DecodeString(8, 1116074491, 4));
								}
								string statPath = session.GetRemotePath();
								// A path that fails the Matches test against ReadLabel is combined
								// with RemoteDirectory through BuildValue; the same rule applies
								// to the open path.
								if (!StringMatcher3.Matches<string, string>(statPath, this.ReadLabel(), '˾', 'ʞ'))
								{
									statPath = this.BuildValue(this.state2.RemoteDirectory, session.GetRemotePath());
								}
								ByteBuffer3 statPacket = (ByteBuffer3)this.CreatePacket2((byte)17);
								statPacket.WriteStrings(statPath, this.GetServerName());
								// The extra value 65535 is written only when Level is 4 or higher.
								if (Level >= 4)
								{
									statPacket.WriteInt32(65535);
								}
								this.SendPacket2(statPacket);
								// The session records the current RequestId so that the reply can
								// be matched to it later.
								session.Options.SetRequestId(this.state2.RequestId);
								session.Options.SetState(2);
							}
							if (session.Options.GetState() == 3 && !session.Options.IsBusy())
							{
								if (execmodel.ExistsExecutor.GetLength<string>(session.GetRemotePath(), 'Ŭ', 'Ř') == 0)
								{
									throw new AppException(1107, MelmeTro.core.ConnectionOption.DecodeString(3, 1116074487, 8));
								}
								string openPath = session.GetRemotePath();
								if (!StringMatcher3.Matches<string, string>(openPath, this.ReadLabel(), '̘', '\u0378'))
								{
									openPath = this.BuildValue(this.state2.RemoteDirectory, session.GetRemotePath());
								}
								ByteBuffer3 openPacket = (ByteBuffer3)this.CreatePacket2((byte)3);
								openPacket.WriteStrings(openPath, this.GetServerName());
								int openFlags = 0;
								// Open flags depend on mode and Level. In mode 4 with Level 5 or
								// higher, the access value is 258, or 262 when StartOffset is
								// positive. In mode 4 below Level 5 with offset 0, flags are
								// 2|8|32 = 42, or 2|8|16 = 26 when isDirty is set.
								if (this.state2.TransferMode == 4)
								{
									if (Level >= 5)
									{
										int access = 258;
										if (this.state2.StartOffset > 0L)
										{
											access |= 4;
										}
										openPacket.WriteInt32(access);
										openFlags = isDirty ? 1 : 0;
									}
									else
									{
										openFlags = 2;
										if (this.state2.StartOffset == 0L)
										{
											openFlags |= 8;
											openFlags |= isDirty ? 16 : 32;
										}
									}
								}
								else if (this.state2.TransferMode == 5)
								{
									if (Level >= 5)
									{
										openPacket.WriteInt32(262);
									}
									openFlags = Level > 4 ? 11 : 14;
								}
								// TransferType 1 adds 64 at Level 4 and 32 above Level 4, on top
								// of the mode flags.
								if (this.state2.TransferType == 1)
								{
									if (Level == 4)
									{
										openFlags |= 64;
									}
									else if (Level > 4)
									{
										openFlags |= 32;
									}
								}
								openPacket.WriteInt32(openFlags);
								ProfileSettings attributes = new ProfileSettings();
								attributes.SetModeValue(1);
								attributes.SetFlags(0);
								attributes.ReadFields(openPacket, Level);
								this.SendPacket2(openPacket);
								session.Options.SetRequestId(this.state2.RequestId);
								session.Options.SetState(4);
							}
							if (session.Options.GetState() == 5 && !session.Options.IsBusy())
							{
								// With hasData set, a deadline Timeout days ahead is set on the
								// first write step and renewed after each write response.
								if (hasData && session.GetDeadline() == null)
								{
									session.SetDeadline(new DateValue().AddDays(this.state2.Timeout));
								}
								try
								{
									int read = session.GetLocalStream().Read(buffer, 0, buffer.Length);
									if (read > 0)
									{
										ByteBuffer3 writePacket = (ByteBuffer3)this.CreatePacket2((byte)6);
										writePacket.WriteBlob(session.GetHandle());
										// The write packet carries the handle and the current
										// position, and the position then advances by the number
										// of bytes actually sent.
										writePacket.WriteInt64(session.GetPosition());
										if (this.state2.TransferType == 1 && this.HasStringValues())
										{
											int originalLength = read;
											// With TransferType 1 and HasStringValues true, the
											// bytes pass through ReplaceAllBytes. If 4096 bytes
											// become 4100, the packet, position and transferred
											// count all use 4100, and without hasData the size
											// grows by 4.
											data = this.ReplaceAllBytes(buffer, initVector, encryptionKey, read);
											read = data.Length;
											writePacket.WriteSegment(data, 0, read);
											if (!hasData)
											{
												session.SetSize(session.GetSize() + (read - originalLength));
											}
										}
										else
										{
											writePacket.WriteSegment(buffer, 0, read);
											data = new byte[read];
											TimeHelper.CopyBlock(buffer, 0, data, 0, read);
										}
										this.SendPacket2(writePacket);
										session.Options.SetRequestId(this.state2.RequestId);
										session.SetPosition(session.GetPosition() + read);
										session.AddTransferred((long)read);
									}
									else
									{
										// At the end of local data with hasData set, the session
										// keeps waiting while its deadline compares greater than
										// DateValue.Create(). This skips the rest of this pass for
										// the session, including response reading.
										if (hasData && session.GetDeadline().CompareTo(DateValue.Create()) > 0)
										{
											continue;
										}
										// Close is requested only after every outstanding write
										// has been acknowledged; until then the session stays in
										// state 5.
										if (session.Options.GetOutstandingCount() == 0)
										{
											session.Options.SetState(6);
										}
									}
								}
								catch (AppException ex)
								{
									// Errors are held in error and handled after the response
									// step, so one pass handles at most one error.
									error = ex;
								}
								catch (System.IO.IOException ex)
								{
									error = new AppException(305, QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(4, 333567252, '\u009C'), AppException.GetMessage(ex), 964, 978));
								}
							}
							if (session.Options.GetState() == 6 && !session.Options.IsBusy())
							{
								ByteBuffer3 closePacket = (ByteBuffer3)this.CreatePacket2((byte)4);
								closePacket.WriteBlob(session.GetHandle());
								this.SendPacket2(closePacket);
								session.Options.SetRequestId(this.state2.RequestId);
								session.Options.SetState(7);
							}
							if (session.Options.GetState() == 8 && !session.Options.IsBusy())
							{
								ByteBuffer3 attributePacket = (ByteBuffer3)this.CreateCommand(session);
								this.SendPacket2(attributePacket);
								session.Options.SetRequestId(this.state2.RequestId);
								session.Options.SetState(9);
							}
							this.ReadResponses();
							try
							{
								if (this.state2.Responses.CountItems() > 0)
								{
									int requestId = this.state2.RequestId;
									// Picks the session with the lowest request id that is still
									// awaiting a reply. The response is applied to that session,
									// which may not be the one this pass began with. Later checks
									// in this pass also use that session.
									for (int candidateIndex = 0; candidateIndex < sessions.CountItems(); candidateIndex++)
									{
										SessionState2 candidate = (SessionState2)sessions.GetValueAt(candidateIndex);
										if (candidate.Options.GetOutstandingCount() > 0 && candidate.Options.GetRequestId() < requestId)
										{
											session = candidate;
											requestId = candidate.Options.GetRequestId();
										}
									}
									// If the oldest queued response has an id above the lowest
									// awaited one, it is not yet its turn and the pass ends here.
									if (((ByteBuffer3)this.state2.Responses.GetValueAt(0)).ReadInt32At(1) > requestId)
									{
										continue;
									}
									object response;
									if (session.Options.GetState() == 2)
									{
										try
										{
											response = this.ExecuteStatement(105, 0, requestId, nsoftware.IPWorks.ECertMgr.DecodeString(8, 2, 675196148));
											// A failed stat reply is ignored; the session goes on
											// to open without RemoteAttributes.
											session.Options.RemoteAttributes = new ProfileSettings(response as ByteBuffer3, Level);
										}
										catch (AppException)
										{
										}
										session.Options.Acknowledge(requestId);
										session.Options.SetState(3);
									}
									else if (session.Options.GetState() == 4)
									{
										response = null;
										if (failOnOpen)
										{
											// In a single-file run an open failure is not caught
											// here, so it reaches the handler below and is
											// rethrown.
											response = this.ExecuteStatement(102, 0, requestId, ReturnValueCommand.DecodeTableEntry(1079320332, 27, 7, 2L));
										}
										else
										{
											try
											{
												response = this.ExecuteStatement(102, 0, requestId, ReturnValueCommand.DecodeTableEntry(1079320331, 26, 0, 12L));
											}
											catch (AppException ex)
											{
												// In a batch, a failed open closes the local stream,
												// marks the session done (10) and reports the error
												// without ending the job.
												if (session.GetLocalStream() != null)
												{
													try
													{
														session.GetLocalStream().CloseStream();
													}
													catch (System.IO.IOException)
													{
													}
												}
												session.Options.Acknowledge(requestId);
												session.Options.SetState(10);
												this.NotifyError(ex.GetCode(), ex.GetDescription(), session.GetLocalPath(), session.GetRemotePath());
												continue;
											}
										}
										// The handle is stored and writing begins only if no error
										// is pending. In mode 5 the position resumes from the
										// remote Offset.
										if (error == null)
										{
											session.SetHandle(((ByteBuffer3)response).ReadPrefixedBytes());
											if (this.state2.TransferMode == 5 && session.Options.RemoteAttributes != null)
											{
												session.SetPosition(session.Options.RemoteAttributes.Offset);
											}
											session.Options.SetState(5);
										}
										// StartOffset applies only to the first open, so it is
										// cleared to keep later sessions from reusing it.
										this.state2.StartOffset = 0L;
										session.Options.Acknowledge(requestId);
									}
									else if (session.Options.GetState() == 5)
									{
										response = this.ExecuteStatement(101, 0, requestId, DaemonDataSourceFactory.ResolveName('¦', 7, 1485146328, typeof(nsoftware.IPWorks.IEDNSEvents)));
										session.Options.Acknowledge(requestId);
										int percent = -1;
										if (session.GetSize() != 0L && !hasData)
										{
											// Percent stays -1 when the size is 0 or hasData is
											// set. Otherwise 250 of 1000 bytes sent gives 25.
											percent = (int)((double)session.GetTransferred() / (double)session.GetSize() * 100d);
										}
										bool[] cancel = new bool[1];
										this.NotifyTransfer(0, session.GetLocalPath(), session.GetRemotePath(), session.GetTransferred(), percent, data, cancel);
										// The NotifyTransfer handler can set cancel[0] to send the
										// session to the close step.
										if (cancel[0])
										{
											session.Options.SetState(6);
										}
										if (hasData)
										{
											session.SetDeadline(new DateValue().AddDays(this.state2.Timeout));
										}
									}
									else if (session.Options.GetState() == 7)
									{
										response = this.ExecuteStatement(103, 1, requestId, ResponseParser.DecodeStringAlternate(7, 333567322, '{'));
										session.Options.Acknowledge(requestId);
										// The session moves on only when the status reads 101 and
										// nothing is outstanding. It goes to the attribute step
										// (8) when PreserveAttributes is set and isDirty2 is not,
										// and to done (10) otherwise.
										if (ChannelStream.ReadStatusCode(response as ByteBuffer3) == 101 && session.Options.GetOutstandingCount() == 0)
										{
											if (this.state2.PreserveAttributes && !isDirty2)
											{
												session.Options.SetState(8);
											}
											else
											{
												session.Options.SetState(10);
											}
										}
									}
									else if (session.Options.GetState() == 9)
									{
										response = this.ExecuteStatement(101, 0, requestId, ResponseParser.DecodeStringAlternate(5, 333566638, '\u0001'));
										session.Options.Acknowledge(requestId);
										if (ChannelStream.ReadStatusCode(response as ByteBuffer3) == 101 && session.Options.GetOutstandingCount() == 0)
										{
											session.Options.SetState(10);
										}
									}
								}
							}
							catch (AppException ex)
							{
								error = ex;
							}
							bool finished = false;
							// Reaching state 10 closes the local side, and the end of the transfer
							// is reported unless an error is also pending.
							if (session.Options.GetState() == 10)
							{
								session.CloseLocal();
								finished = true;
							}
							// Errors are rethrown only in a single-file run. Otherwise they are
							// reported and cleared, and the loop continues.
							if (error != null)
							{
								if (rethrowErrors)
								{
									throw error;
								}
								this.NotifyError(error.GetCode(), error.GetDescription(), session.GetLocalPath(), session.GetRemotePath());
								error = null;
							}
							else if (finished)
							{
								this.NotifyEndTransfer(1, session.GetLocalPath(), session.GetRemotePath());
							}
						}
						int position = 0;
						// The index advances only when nothing was removed, so the item that
						// shifts into the freed slot is still checked.
						while (position < sessions.CountItems())
						{
							session = (SessionState2)sessions.GetValueAt(position);
							if (session.IsCompleted() || session.Options.GetState() == 10 || session.Options.GetState() == 1)
							{
								sessions.RemoveIndex(position);
							}
							else
							{
								position++;
							}
						}
					}
				}
				finally
				{
					// Runs on both normal exit and exceptions. Any sessions still in the list are
					// passed to ProcessRows.
					this.Close22();
					this.ProcessRows(sessions);
				}
			}
			finally
			{
				// Releases the guard on the syncRoot that was captured before the main loop.
				System.Threading.Monitor.Exit(syncRoot);
			}
		}
	}
}
