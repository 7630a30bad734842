/*
 * Copies a source stream into the writer's buffer and handles the response exchange that follows a
 * failure. WriteChunks reads the source in buffer-sized pieces, writes each piece to reader.Align,
 * and can close the source afterwards. ExtractText and TryExtractText split a response line into
 * its second token and the text after that token. HandleFailure parses reader.Footer with them and
 * forwards the status. It then drives ReadResponse loops keyed on Attempts2 and, at the end,
 * checks the parsed status for 401 or 407.
 */
using System;
using System.Collections;

namespace DataAccess
{
	internal partial class ChunkedStreamWriter : SocketTransfer
	{

		#region Methods

		/// <summary>
		/// Parameter c decides whether a is closed in the finally block, which also happens when
		/// copying throws. Parameter b appears only in the error message.
		/// </summary>
		void WriteChunks(ByteStream a, string b, bool c)
		{
			int count;
			byte[] bytes;

			try
			{
				this.Log(MelmeTro.Formatters.toitalic.DecodeString(991516240, '¯', 1), MelmeTro.core.ConnectionOption.DecodeString(10, 1116035858, 4));
				count = 0;

				bytes = new byte[reader.Align.GetBufferSize()];

				// Only count bytes are written per read, so a short final read never writes
				// leftover bytes from the previous chunk; the loop ends when Read returns zero or
				// less.
				while ((count = a.Read(bytes, 0, bytes.Length)) > 0)
				{
					// Data is logged only when Port4 is 3 or more, and only the count bytes just
					// read are logged.
					if (this.Port4 >= 3)
						this.LogData(StringDecoder.BytesToUtf8(StringDecoder.ProcessCipherRange(8, bytes, 0, count, true)), MelmeTro.core.MIMEPart.DecodeString(null, 3, '\u009E', 278934595));
					reader.Align.Write(bytes, 0, count, false);
				}
			}
			catch (Exception e)
			{
				// Any failure is rethrown as AppException code 151, and the message carries b and
				// the inner exception's message.
				string message = EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(MelmeTro.Formatters.toitalic.DecodeString(991514920, '£', 5), b, MelmeTro.core.MIMEPart.DecodeString(null, 0, '\'', 278957394), AppException.GetMessage(e), 'ğ', 'ă');
				throw new AppException(e, 151, message);
			}
			finally
			{
				// An IOException from closing is swallowed so it cannot replace the result or the
				// exception already in flight.
				if (c)
					try
					{ a.CloseStream(); }
					catch (System.IO.IOException) { }
			}
		}

		/// <summary>
		/// Skips the first token and returns the second. Any exception becomes an AppException with
		/// code 163 when reader.AllowEmpty is set and 151 otherwise; a is added to the message only
		/// when it is not null.
		/// </summary>
		protected internal string ExtractText(string a)
		{
			StringResultCursor cursor;
			string message;

			try
			{
				cursor = new StringResultCursor(a);
				cursor.ReadToken();
				return cursor.ReadToken() as string;
			}
			catch (Exception)
			{
				message = ResponseParser.DecodeStringFromTable(0, 851922032, '{');
				if (a != null)
					message = EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(message, MelmeTro.Formatters.toitalic.DecodeString(991511375, 'ü', 8), a, StringResolver.DecodeString(14L, null, 994163255, 1), 'ˎ', '˒');
				message = QueryPreparationStatement.ConcatenateValues<string, string>(message, TDS.Core.TDS_Token.DecodeCachedString(typeof(ConnectionSession4), 7, 1094158633), 959, 937);
				throw new AppException(reader.AllowEmpty ? 163 : 151, message);
			}
		}

		/// <summary>
		/// Returns the text of a after the second token, using an offset taken from the token plus
		/// one extra character. Any exception returns a fixed fallback string instead of throwing.
		/// </summary>
		protected internal string TryExtractText(string a)
		{
			StringResultCursor cursor;
			string boundary;

			try
			{
				cursor = new StringResultCursor(a);
				cursor.ReadToken();
				boundary = cursor.ReadToken() as string;
				return StringDecoder.SubstringFrom(a, IndexEncoder.IndexOfSequence<string, string>(a, boundary, 447, 416) + execmodel.ExistsExecutor.Evaluate<string>(boundary, 'ʞ', 'ʪ') + 1);
			}
			catch (Exception) { return ResponseParser.DecodeStringAlternate(4, 333513046, '@'); }
		}

		void HandleFailure(Exception cause)
		{
			string statusLine;
			string body;
			int status;

			try
			{
				// The transport stays marked busy for the whole method and is released in the
				// finally block.
				transport.SetBusy(true);
				this.Attempts2 = 0;
				this.ApplyState(true, 0L);

				// Attempts2 acts as a phase marker. The loop body parses the footer at 0, reads
				// responses at 1, and drains responses at 2 after a parse failure. The loop
				// repeats only if the reading leaves Attempts2 at 0.
				while (this.IsStateComplete() && this.Attempts2 == 0)
				{
					this.Log(MelmeTro.Formatters.toitalic.DecodeString(991516257, '\u0018', 1), MelmeTro.core.ConnectionOption.DecodeString(13, 1116035856, 6));
					this.reader.Footer = this.ExecuteRead(0, this.GetResponseText());
					try
					{
						statusLine = this.ExtractText(this.reader.Footer);
						body = this.TryExtractText(this.reader.Footer);
						this.ForwardStatus(this.GetReadLimit(), execmodel.ExistsExecutor.Evaluate<string>(EvdeFen.Functions.UPPER.Apply<string>(statusLine, 143, 207), 'ɱ', 'Ʉ'), body);
						this.Log(QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(4, 333550261, '\u009F'), this.reader.Footer, 770, 788), MelmeTro.core.ConnectionOption.DecodeString(4, 1116035860, 2));
					}
					catch (Exception)
					{
						// On a parse failure the footer is passed to OnDataIn, the payload is
						// emptied and responses are drained. The method then always throws, using
						// the same 163/151 code rule.
						this.Attempts2 = 2;
						this.BatchSize = 1;
						this.SetHandshakeState(false);
						this.OnDataIn(StringDecoder.JoinToBytes(QueryPreparationStatement.ConcatenateValues<string, string>(this.reader.Footer, DaemonDataSourceFactory.ResolveName('Í', 7, 1485138185, typeof(nsoftware.core.ISevenzipEvents)), 476, 458), this.GetResponseText()), false);
						this.SetPayload(DataChannelBase.EmptyBytes);
						this.SetTransportEnabled(true);
						while (this.IsStateComplete() && this.Attempts2 == 2)
							this.ReadResponse();
						throw new AppException(this.reader.AllowEmpty ? 163 : 151, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 7, '½', 278934613), this.Result, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IEIPPortEvents), 2, 1094186479), 'Ʃ', 451));
					}

					// After a successful parse, the footer is replaced by Result and the buffer
					// and the Connection list are cleared before phase 1 reading starts.
					this.reader.Footer = this.Result;
					this.Buffer6.Reset();
					NextMonthRange2.ClearList<ArrayList>(this.Connection, '\t', 120);

					this.Attempts2 = 1;
					this.SetTransportEnabled(true);
					while (this.IsStateComplete() && this.Attempts2 == 1)
						this.ReadResponse();
				}

				// A pending error is rethrown only when no cause was passed in.
				if (cause == null && this.PendingError != null)
					throw this.PendingError;

				// Reading stops once Attempts2 reaches 3, or once reader.Position is 3 while
				// Attempts2 is 2.
				while (this.IsStateComplete() && this.Attempts2 != 3 && (this.reader.Position != 3 || this.Attempts2 != 2))
					this.ReadResponse();

				this.Log(TDS.Core.TDS_Token.DecodeCachedString(typeof(UpdateDeleteValidator), 2, 1094133030), MelmeTro.core.ConnectionOption.DecodeString(3, 1116035860, 2));
				this.SetReadLimit(ArrayJoiner.JoinValues(new object[] {
					ReturnValueCommand.DecodeTableEntry(1079428852, 28, 3, 4L),
					this.reader.Footer,
					ResponseParser.DecodeStringAlternate(0, 333517662, '\u0013'),
					this.TotalBytes,
					MelmeTro.core.MIMEPart.DecodeString(null, 6, 'd', 278934659)
				}, '͋', '̡'));

				// When there is a cause and the footer is empty, the cause is wrapped and thrown,
				// so ExecuteCommand is skipped.
				if (cause != null && StringDecoder.IsNullOrEmpty(this.reader.Footer))
					throw new AppException(cause);

				this.ExecuteCommand();
			}
			finally
			{
				this.SetTransportEnabled(false);
				transport.SetBusy(false);

				// Status stays -1 if the footer cannot be parsed, because the exception is
				// swallowed here so that the finally block itself does not throw.
				status = -1;
				try
				{
					status = execmodel.ExistsExecutor.Evaluate<string>(EvdeFen.Functions.UPPER.Apply<string>(this.ExtractText(this.reader.Footer), 442, 506), 'ê', 'ß');
				}
				catch (Exception)
				{ }

				// 401 and 407 are the HTTP codes for authentication required at the server and at
				// a proxy.
				if ((status == 401) || (status == 407))
				{
					if (execmodel.ExistsExecutor.Evaluate<string>(this.Command, '\0', '4') == 0)
						this.OnEnd(1);
				}
			}

			// This check runs only when no exception has left the try block.
			if (this.Command.Length == 0)
				this.OnEnd(1);
		}

		#endregion

	}
}
