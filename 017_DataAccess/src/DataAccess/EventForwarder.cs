/*
 * Runs a two-stage lookup over the socket base class: for a query string it may first contact a
 * fallback host to discover a server name, then contacts that server, sends the query and collects
 * the reply text line by line. A state flag marks a lookup in progress, and the setters and the
 * lookup refuse to start while it is set. Base-class connection and error callbacks are relayed to
 * an optional receiver passed to the constructor.
 */
using System;

namespace DataAccess
{
	internal sealed class EventForwarder : SocketTransfer
	{
		/// <summary>
		/// 0 means idle and 1 means a lookup is running; the setters and GetValueLength throw error
		/// 531 unless it is 0.
		/// </summary>
		private int state = 0;

		private string server = ResponseParser.DecodeStringAlternate(5, 333513047, '\u008F');

		private string defaultServer = nsoftware.IPWorks.ECertMgr.Ⴍ(3, 3, 675227319);

		private TextBuffer response = new TextBuffer();

		// reference to event receiver
		private nsoftware.core.IWhoisEvents events = null;

		/// <summary>
		/// Runs once before the first instance is created or a static member is used.
		/// </summary>
		static EventForwarder()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Keeps the first argument as the event receiver only if it implements the events
		/// interface. An AppException from setup is swallowed, so construction still succeeds.
		/// </summary>
		public EventForwarder(object a, object b)
			: base(a, b) {
			if (a is nsoftware.core.IWhoisEvents n)
				events = n;
			try
			{
				Initialize(43);
				SetHandshakeState(true);
			}
			catch (AppException)
			{
			}
		}

		/// <summary>
		/// Returns to idle and replaces the buffer, which discards any reply text from an earlier
		/// lookup.
		/// </summary>
		public override void InitializeState()
		{
			state = 0;
			server = ResponseParser.DecodeStringAlternate(7, 333513045, '>');
			defaultServer = nsoftware.IPWorks.ECertMgr.Ⴍ(13, 4, 675227312);
			response = new TextBuffer();
		}

		public bool IsIdle()
		{
			bool result = state == 0;
			return result;
		}

		public void GetValueLength(string a)
		{
			// A null or empty query only calls FlushPending; no connection is made.
			if (a == null || execmodel.ExistsExecutor.ParseOrLength<string>(a, 'ϛ', 'ϯ') == 0)
			{
				FlushPending();
				return;
			}
			object syncRoot;
			QueryParser3.Release<object>(syncRoot = Payload, 428, 392);
			try
			{
				// The state check and the switch to 1 happen inside the same bracketed section, so
				// two callers cannot both start a lookup.
				if (state != 0)
				{
					throw new AppException(531, DaemonDataSourceFactory.ResolveName('ò', 1, 1485165947, typeof(EvdeFen.Sql.SqlOrderSpec)));
				}
				GetKeepAlive();
				state = 1;
				HostName = a;
			}
			finally
			{
				QueryParser3.Release<object>(syncRoot, 519, 546);
			}
			try
			{
				// The discovery stage runs only when no server is set. A server set through
				// ParseNumber skips it.
				if (execmodel.ExistsExecutor.ParseOrLength<string>(server, 'ȕ', 'ȡ') == 0)
				{
					OpenTarget(defaultServer);
					QueryParser3.Release<object>(syncRoot = Payload, 523, 559);
					try
					{
						FlushResults(true, true);
					}
					finally
					{
						QueryParser3.Release<object>(syncRoot, 150, 179);
					}
					// The lowercased fallback host is compared with a fixed name to pick which of
					// two query formats is sent.
					if (!SmpSessionTable.KeysEqual<string, string>(StringConverter2.ToLowerOrFullPath<string>(defaultServer, 'ơ', 'ƻ'), MelmeTro.core.ConnectionOption.DecodeString(0, 1116072830, 3), 'ɀ', 'Ȯ'))
					{
						WriteBytes3(StringDecoder.GetBytes(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(3, 851903354, 'ø'), a, DaemonDataSourceFactory.ResolveName('\u0097', 4, 1485138186, typeof(EvdeFen.Sql.ForeignKeyTypes)), 'ɨ', 514)));
					}
					else
					{
						WriteBytes3(StringDecoder.GetBytes(QueryPreparationStatement.ConcatenateValues<string, string>(a, DaemonDataSourceFactory.ResolveName('Ò', 1, 1485138191, typeof(MelmeTro.Formatters.degrees)), 556, 570)));
					}
					int start;
					int end;
					// Reads reply lines until a server name has been extracted; lines without the
					// marker are skipped by the continue.
					while (execmodel.ExistsExecutor.ParseOrLength<string>(server, '»', '\u008F') == 0)
					{
						FinishSend();
						start = -1;
						if (!SmpSessionTable.KeysEqual<string, string>(StringConverter2.ToLowerOrFullPath<string>(defaultServer, 'Ǥ', 'Ǿ'), MelmeTro.core.ConnectionOption.DecodeString(0, 1116072829, 0), '\t', 'g'))
						{
							start = IndexEncoder.IndexOfSequence<string, string>(StringConverter2.ToLowerOrFullPath<string>(DecodedText, 'ʂ', 'ʘ'), MelmeTro.Formatters.toitalic.Ⴃ(991504157, 'û', 2), 544, 575);
						}
						else
						{
							start = IndexEncoder.IndexOfSequence<string, string>(StringConverter2.ToLowerOrFullPath<string>(DecodedText, 'ȧ', 'Ƚ'), ResponseParser.DecodeStringAlternate(8, 333561565, '\u001E'), 275, 268);
						}
						end = 0;
						if (start == -1)
						{
							continue;
						}
						try
						{
							// Moves past the marker, then past spaces and tabs. If CharAt throws
							// past the end of the text, the exception is swallowed and start keeps
							// its last value.
							start += execmodel.ExistsExecutor.ParseOrLength<string>(MelmeTro.Formatters.toitalic.Ⴃ(991504151, 'B', 8), '\u0097', '£');
							while (EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(DecodedText, start, 'ɉ', 551) == ' ' || EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(DecodedText, start, 'Ǐ', 417) == '\t')
							{
								start++;
							}
						}
						catch (Exception)
						{
						}
						try
						{
							// end moves at least one character, then stops at the next space or
							// tab. For example, with a six-character marker at index 0 followed by
							// two spaces and "ab cd", start becomes 8 and end stops at 10.
							end = start;
							do
							{
								end++;
							}
							while (EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(DecodedText, end, 'Ū', 260) != ' ' && EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(DecodedText, end, '̔', 890) != '\t');
						}
						catch (Exception)
						{
						}
						server = StringDecoder.Substring(DecodedText, start, end);
					}
					QueryParser3.Release<object>(syncRoot = Payload, 836, 864);
					try
					{
						FlushResults(false, true);
					}
					finally
					{
						QueryParser3.Release<object>(syncRoot, 792, 829);
					}
				}
				// Clears the buffer so the result holds only the second server's reply.
				response.Truncate(0);
				OpenTarget(server);
				PumpWorker();
				WriteBytes3(StringDecoder.GetBytes(QueryPreparationStatement.ConcatenateValues<string, string>(a, DaemonDataSourceFactory.ResolveName('`', 0, 1485138190, typeof(HashState2)), 231, 241)));
				try
				{
					// Appends each decoded line plus a separator for as long as IsStateComplete
					// returns true.
					while (IsStateComplete())
					{
						FinishSend();
						response.Append(DecodedText).Append(DaemonDataSourceFactory.ResolveName('G', 8, 1485138182, typeof(nsoftware.IPWorks.DefaultEMIMEEvents)));
					}
				}
				catch (AppException ex)
				{
					// Error code 32000 is treated as the normal end of the reply; any other code
					// propagates.
					if (ex.GetCode() != 32000)
					{
						throw;
					}
				}
			}
			finally
			{
				// Runs on success and on failure: a flush error is ignored, and state returns to 0
				// so the object can be used again.
				lock (Payload)
				{
					try
					{
						FlushResults(false, true);
					}
					catch (AppException)
					{
					}
					state = 0;
					ResetSession();
				}
				// Raised after cleanup when no server name was found; it replaces any exception
				// already propagating.
				if (server.Length == 0)
				{
					throw new AppException(125, nsoftware.IPWorks.ECertMgr.Ⴍ(6, 8, 675235815));
				}
			}
		}

		/// <summary>
		/// Returns null if the buffer's text is not a string.
		/// </summary>
		public string GetText()
		{
			object obj = response.ToText();
			string text = obj as string;
			return text;
		}

		public string GetCommandText()
		{
			return server;
		}

		public void ParseNumber(string a)
		{
			object syncRoot;
			QueryParser3.Release<object>(syncRoot = Payload, 752, 724);
			try
			{
				if (state != 0)
				{
					throw new AppException(531, DaemonDataSourceFactory.ResolveName('C', 1, 1485165947, typeof(AggregateOperator.FirstAccumulator)));
				}
				// A null argument is replaced by a fixed string rather than stored.
				server = ((a == null) ? ResponseParser.DecodeStringAlternate(5, 333513047, '§') : a);
			}
			finally
			{
				QueryParser3.Release<object>(syncRoot, 155, 190);
			}
		}

		public string GetSourceText()
		{
			return defaultServer;
		}

		public void SetSourceText(string a)
		{
			object syncRoot;
			QueryParser3.Release<object>(syncRoot = Payload, 976, 1012);
			try
			{
				if (state != 0)
				{
					throw new AppException(531, DaemonDataSourceFactory.ResolveName('±', 2, 1485165944, typeof(DesDecryptor)));
				}
				// Same busy check and null substitution as ParseNumber, applied to the fallback
				// host.
				defaultServer = ((a == null) ? ResponseParser.DecodeStringAlternate(2, 333513040, 'B') : a);
			}
			finally
			{
				QueryParser3.Release<object>(syncRoot, 521, 556);
			}
		}

		public int GetCount6()
		{
			int result = default(int);
			result = GetCount();
			return result;
		}

		public void Initialize(int a)
		{
			SetSessionValue(a);
		}

		public override void OnConnected(int a, string b)
		{
			if (events != null)
			{
				events.FireConnected(a, b);
			}
		}

		/// <summary>
		/// The receiver's callback takes three values, so the fourth argument is not passed on.
		/// </summary>
		public override void OnConnectionStatus(string a, int b, string c, string d)
		{
			if (events != null)
			{
				events.FireConnectionStatus(a, b, c);
			}
		}

		public override void OnDisconnected(int a, string b)
		{
			if (events != null)
			{
				events.FireDisconnected(a, b);
			}
		}

		public override void FireError(int a, string b)
		{
			if (events != null)
			{
				events.FireError(a, b);
			}
		}
	}
}
