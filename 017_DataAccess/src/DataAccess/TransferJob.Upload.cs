/*
 * Sends data from one or more sessions in chunks, in two phases that each run with Payload held as
 * lockObject. The first phase builds the session list. When state2.ႥႭ has items, FetchRecords
 * fills it. Otherwise it prepares one new session from a remote stream or from state2.Ⴄ, sets
 * singleTransfer and creates a pendingRequests queue. The second phase loops: each pass reads one
 * buffer per unfinished session, sends it as a packet and reports progress, then removes sessions
 * that ended, were cancelled or failed. ProcessRows receives the list at the end.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;

namespace DataAccess
{
	internal sealed partial class TransferJob : MessageBuilder3
	{
		private void CopyRowsToStream()
		{
			ItemList items = new ItemList();
			bool singleTransfer = false;
			ItemList pendingRequests = null;
			// Keeps the object handed to the lock call so the matching release in each finally
			// uses that same object.
			object lockObject;

			QueryParser3.Release<object>(lockObject = Payload, 502, 466);
			try
			{
				ReleaseResources();
				if (this.state2.ႥႭ.CountItems() > 0)
				{
					FetchRecords(items);
				}
				else
				{
					// The single new session sends packets without waiting, and this list collects
					// their ids so they can be confirmed later in order.
					pendingRequests = new ItemList();
					singleTransfer = true;
					long[] remoteSize = new long[1];
					ByteStream remoteStream = null;
					try
					{
						if (this.state2.Ⴄ == null)
						{
							// remoteSize is a one-element array so the call can hand back a size,
							// read later as remoteSize[0].
							remoteStream = SessionState2.ႠႥ(remotePath, remoteSize, this.state2.Ⴜ) as ByteStream;
						}
					}
					catch (AppException)
					{
						// Any IOException from closing is swallowed so the original AppException
						// is the one rethrown.
						if (remoteStream != null)
						{
							try
							{
								remoteStream.CloseStream();
							}
							catch (IOException)
							{
							}
						}
						throw;
					}

					SessionState2 newSession;
					try
					{
						newSession = (SessionState2)BuildQuery(this.state2.Ⴗ, this.state2.Ⴜ);
					}
					catch (AppException)
					{
						if (remoteStream != null)
						{
							try
							{
								remoteStream.CloseStream();
							}
							catch (IOException)
							{
							}
						}
						// state2.Ⴄ is closed here only when ႰႠ is set, the same flag later passed
						// with it to ႠႤ.
						if (this.state2.Ⴄ != null && ႰႠ)
						{
							try
							{
								this.state2.Ⴄ.CloseStream();
							}
							catch (IOException)
							{
							}
						}
						throw;
					}

					try
					{
						if (this.state2.Ⴄ == null)
						{
							newSession.ႠႤ(remotePath, remoteStream, true);
							// Unless state2.Ⴐ is 4, state2.Ⴜ is subtracted; for example, a size of
							// 1000 with Ⴜ at 200 gives 800.
							newSession.ႠႷ(remoteSize[0] - (this.state2.Ⴐ == 4 ? 0L : this.state2.Ⴜ));
						}
						else
						{
							try
							{
								if (this.state2.Ⴜ > 0L)
								{
									// A failed seek is passed to FireError with code 305 and the
									// offset.
									this.state2.Ⴄ.Seek(this.state2.Ⴜ);
								}
							}
							catch (IOException)
							{
								FireError(305, SqlExpression2.JoinStrings<object, object, object>(DaemonDataSourceFactory.ResolveName('\u009A', 6, 1485146346, typeof(DialectDbFactory2)), (object)this.state2.Ⴜ, TDS.Core.TDS_Token.DecodeCachedString(typeof(ArrayUtilities), 7, 1094155833), 498, 485));
							}
							newSession.ႠႤ(ResponseParser.DecodeStringAlternate(1, 333513043, '§'), this.state2.Ⴄ, ႰႠ);
							try
							{
								// Here the test is reversed: when Ⴐ is 4, Ⴜ is added, so 800
								// available with Ⴜ at 200 gives 1000. An IOException leaves the
								// value unset.
								newSession.ႠႷ(this.state2.Ⴄ.Available() + (this.state2.Ⴐ == 4 ? this.state2.Ⴜ : 0L));
							}
							catch (IOException)
							{
							}
						}
						if (this.state2.Ⴐ == 4)
						{
							newSession.ႠႥ(this.state2.Ⴜ);
						}
					}
					catch (AppException)
					{
						// Before rethrowing, the session is ended and SetBuffer gets its ႠႣ value.
						// Errors from this cleanup are ignored.
						try
						{
							newSession.ႭႣႤ();
							SetBuffer(newSession.ႠႣ());
						}
						catch (AppException)
						{
						}
						throw;
					}

					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(items, newSession, 360, 345);
					NotifyStartTransfer(0, newSession.ႭႣႠ(), newSession.ႭႣႨ());
					// Reset after being applied to this session, so the offset is not used again.
					this.state2.Ⴜ = 0L;
				}
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 221, 248);
			}

			// If this check fails, AppException 32000 ends the method before any read.
			if (!HasPendingWrites())
			{
				throw new AppException(32000, ReturnValueCommand.DecodeTableEntry(1079320383, 12, 1, 11L) as string);
			}

			QueryParser3.Release<object>(lockObject = Payload, 682, 654);
			try
			{
				try
				{
					byte[] buffer = new byte[this.state2.ႨႨ];
					while (true)
					{
						bool anyFinished = false;
						for (int index = 0; index < items.CountItems(); index++)
						{
							// Each check runs before every read, so a failure stops the loop
							// between chunks.
							if (!HasPendingWrites())
							{
								throw new AppException(32000, ReturnValueCommand.DecodeTableEntry(1079320382, 28, 0, 13L) as string);
							}
							Close22();
							ThrowPendingError();
							SessionState2 session = (SessionState2)items.GetValueAt(index);
							if (session.ႠႳ())
							{
								anyFinished = true;
								continue;
							}
							if (hasData && session.ႠႼ() == null)
							{
								session.ႠႨ(new DateValue().AddDays(this.state2.ႥႣ));
							}

							AppException error = null;
							bool finished = false;
							try
							{
								int count = session.ႠႰ().Read(buffer, 0, buffer.Length);
								// A read of zero bytes or fewer finishes the session without
								// sending. With hasData set, a ႠႼ value earlier than
								// DateValue.Create() does the same.
								if (count <= 0 || (hasData && session.ႠႼ().CompareTo(DateValue.Create()) < 0))
								{
									finished = true;
								}
								else
								{
									byte[] chunk;
									ByteBuffer3 packet = (ByteBuffer3)CreatePacket2((byte)6);
									packet.WriteBlob(session.ႠႣ());
									packet.WriteInt64(session.ႠႭ());
									// The raw bytes are sent unless state2.Ⴓ is 1 and
									// HasStringValues is true. In that case the ReplaceAllBytes
									// output is sent, and its length can differ from the read
									// count.
									if (this.state2.Ⴓ != 1 || !HasStringValues())
									{
										packet.WriteSegment(buffer, 0, count);
										chunk = new byte[count];
										TimeHelper.CopyBlock(buffer, 0, chunk, 0, count);
									}
									else
									{
										int plainCount = count;
										chunk = ReplaceAllBytes(buffer, initVector, encryptionKey, count) as byte[];
										count = chunk.Length;
										packet.WriteSegment(chunk, 0, count);
										if (!hasData)
										{
											// Without hasData the size change is added to ႠႨ; for
											// example, 4096 bytes becoming 4112 adds 16.
											session.ႠႷ(session.ႠႨ() + (count - plainCount));
										}
									}

									this.state2.Ⴈ = 0;
									if (pendingRequests == null)
									{
										ExecuteLocked(packet, 101, 0, DaemonDataSourceFactory.ResolveName('\u0099', 7, 1485146328, typeof(SecureFrameParser)));
									}
									else
									{
										// After more than 200 queued ids, WaitForDelay(0) is
										// called. While state2.ႨႭ has items, the oldest id is
										// confirmed.
										SendPacket2(packet);
										pendingRequests.AppendItem((object)this.state2.ႨႠ);
										if (pendingRequests.CountItems() > 200)
										{
											WaitForDelay(0);
										}
										while (this.state2.ႨႭ.CountItems() > 0)
										{
											try
											{
												try
												{
													ExecuteStatement(101, 0, (int)pendingRequests.GetItem(0), DaemonDataSourceFactory.ResolveName('\u009E', 3, 1485146332, typeof(EvdeFen.Sql.IConvertibleObject)));
												}
												catch (AppException ex)
												{
													// Only the first confirmation error is kept. Each id
													// is dequeued in finally, even when its confirmation
													// fails.
													if (error == null)
													{
														error = ex;
													}
												}
											}
											finally
											{
												pendingRequests.RemoveIndex(0);
											}
										}
									}

									session.ႠႭ(session.ႠႭ() + count);
									session.ႠႥ((long)count);
									// The value is -1 when ႠႨ is 0 or hasData is set. Otherwise it
									// is ႭႣႣ over ႠႨ times 100, so 2500 of 10000 gives 25.
									int percent = (session.ႠႨ() == 0L || hasData) ? -1 : (int)((double)session.ႭႣႣ() / (double)session.ႠႨ() * 100d);
									bool[] cancel = new bool[1];
									NotifyTransfer(0, session.ႭႣႠ(), session.ႭႣႨ(), session.ႭႣႣ(), percent, chunk, cancel);
									// NotifyTransfer can set cancel[0], which marks the session
									// finished.
									finished = cancel[0];
									if (hasData)
									{
										session.ႠႨ(new DateValue().AddDays(this.state2.ႥႣ));
									}
								}
							}
							catch (AppException ex)
							{
								error = ex;
							}
							catch (IOException ex)
							{
								// An IOException becomes AppException 305 with the original
								// message appended.
								string message = QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(7, 333567255, 'l'), AppException.GetMessage(ex), 892, 874) as string;
								error = new AppException(305, message);
							}

							ByteBuffer3 closeCommand = null;
							if (finished || error != null)
							{
								anyFinished = true;
								// The close command is built only for a clean finish with
								// state2.ႥႨ set. It is sent after the queue is drained.
								if (error == null && finished && this.state2.ႥႨ)
								{
									closeCommand = (ByteBuffer3)CreateCommand(session);
								}
								session.ႭႣႤ();
								try
								{
									// All queued ids are confirmed before SetBuffer. Setting
									// pendingRequests to null makes later passes call
									// FetchRecords.
									while (pendingRequests != null && pendingRequests.CountItems() > 0)
									{
										try
										{
											try
											{
												ExecuteStatement(101, 0, (int)pendingRequests.GetItem(0), DaemonDataSourceFactory.ResolveName('\u008A', 2, 1485146333, typeof(execmodel.BaseValue.FloatOperand2)));
											}
											catch (AppException ex)
											{
												if (error == null)
												{
													error = ex;
												}
											}
										}
										finally
										{
											pendingRequests.RemoveIndex(0);
										}
									}
									pendingRequests = null;
									SetBuffer(session.ႠႣ());
								}
								catch (AppException ex)
								{
									error = ex;
								}
							}

							if (error != null)
							{
								// With a single transfer the error leaves the method. Otherwise
								// only this session is reported and the others carry on.
								if (singleTransfer)
								{
									throw error;
								}
								NotifyError(error.GetCode(), error.GetDescription(), session.ႭႣႠ(), session.ႭႣႨ());
							}
							else if (finished)
							{
								if (closeCommand != null)
								{
									try
									{
										ExecuteLocked(closeCommand, 101, 0, ResponseParser.DecodeStringAlternate(7, 333566636, '6'));
									}
									catch (Exception ex)
									{
										// A failure sending the close command is reported with
										// code 1100, and NotifyEndTransfer still runs.
										FireError(1100, ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(8L, null, 994101792, 0), AppException.GetMessage(ex), MelmeTro.core.ConnectionOption.DecodeString(2, 1116023035, 1), 'ǌ', 422));
									}
								}
								NotifyEndTransfer(1, session.ႭႣႠ(), session.ႭႣႨ());
							}
						}

						if (anyFinished)
						{
							// position advances only when nothing is removed, so no entry is
							// skipped.
							int position = 0;
							while (position < items.CountItems())
							{
								SessionState2 session = (SessionState2)items.GetValueAt(position);
								if (session.ႠႳ())
								{
									items.RemoveIndex(position);
								}
								else
								{
									position++;
								}
							}
						}

						if (pendingRequests == null)
						{
							WaitForDelay(0);
							FetchRecords(items);
						}
						if (items.CountItems() <= 0)
						{
							break;
						}
						// Once false, singleTransfer never becomes true again.
						singleTransfer = singleTransfer && items.CountItems() <= 1;
					}
				}
				finally
				{
					// Runs whether the loop ends normally or through an exception.
					ProcessRows(items);
				}
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}
	}
}
