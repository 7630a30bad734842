using System;

namespace App.Messaging
{
	/// <summary>
	/// The HTTP/2 side of HttpRequester2 (RFC 7540): the connection preface and settings, one
	/// request stream at a time sent as HEADERS and DATA frames, and the frames read back, which
	/// reach the requester through HandleStreamEvent (0 a header, 1 headers complete, 2 content,
	/// 3 stream done).
	/// </summary>
	internal sealed class Http2Session
	{
		private const int FrameHeaderLength = 9;
		private const int DefaultFrameSize = 16384;

		private readonly HttpRequester2 owner;
		private HpackContext encoder = new HpackContext();
		private HpackContext decoder = new HpackContext();
		private bool started;
		private int streamId = -1;
		private int maxFrameSize = DefaultFrameSize;
		private int peerMaxFrameSize = DefaultFrameSize;
		private string headersWithoutIndexing = "";
		private byte[] received = new byte[0];
		private byte[] headerBlock;
		private bool headerBlockEndsStream;

		public Http2Session(HttpRequester2 owner)
		{
			this.owner = owner;
		}

		/// <summary>Whether the preface has been sent on the current connection.</summary>
		public bool IsStarted()
		{
			return started;
		}

		/// <summary>Sends the connection preface and our settings: no server push, our frame size.</summary>
		public void Start()
		{
			owner.Send(StringUtil2.GetAsciiBytes(Frame.ConnectionPreface), 1);
			SettingsFrame settings = new SettingsFrame();
			settings.SetEnablePush(0);
			settings.SetMaxFrameSize(maxFrameSize);
			owner.Send(settings.Serialize(), 1);
			started = true;
		}

		/// <summary>Ends the session of the current connection; the next request starts a new one.</summary>
		public void Close()
		{
			started = false;
			streamId = -1;
			encoder = new HpackContext();
			decoder = new HpackContext();
			peerMaxFrameSize = DefaultFrameSize;
			received = new byte[0];
			headerBlock = null;
		}

		/// <summary>Drops what is left of the last stream once its response has been read.</summary>
		public void Finish()
		{
			headerBlock = null;
		}

		public void Reset()
		{
			Close();
			maxFrameSize = DefaultFrameSize;
			headersWithoutIndexing = "";
		}

		/// <summary>The size of the DATA frames sent: ours, or less when the server allows less.</summary>
		public int GetMaxFrameSize()
		{
			return Math.Min(maxFrameSize, peerMaxFrameSize);
		}

		public void SetMaxFrameSize(int value)
		{
			maxFrameSize = value;
		}

		public string GetHeadersWithoutIndexing()
		{
			return headersWithoutIndexing;
		}

		public void SetHeadersWithoutIndexing(string value)
		{
			headersWithoutIndexing = value ?? "";
		}

		/// <summary>
		/// Opens the next stream with the request headers, given as a list of names and values.
		/// </summary>
		public void SendHeaders(ObjectList headers, bool endStream)
		{
			streamId += 2;
			encoder.Headers.Clear();
			for (int index = 0; index + 1 < headers.Size(); index += 2)
			{
				encoder.Headers.Add(new HeaderField((string)headers.Get(index), (string)headers.Get(index + 1)));
			}
			HeadersFrame frame = new HeadersFrame(encoder);
			frame.SetStreamId(streamId);
			// GetFlags sets END_HEADERS on a HEADERS frame.
			frame.GetFlags();
			if (endStream)
			{
				frame.SetEndStream();
			}
			owner.Send(frame.Serialize(), 1);
		}

		public void SendData(byte[] data, int offset, int count, bool endStream)
		{
			DataFrame frame = new DataFrame();
			frame.CopyData(data, offset, count);
			frame.SetStreamId(streamId);
			if (endStream)
			{
				frame.SetEndStream();
			}
			owner.Send(frame.Serialize(), 2);
		}

		/// <summary>
		/// Takes the bytes read from the connection and handles every whole frame among them; the
		/// rest waits for the next read.
		/// </summary>
		public void ProcessData(byte[] data, int length, bool isLine)
		{
			byte[] all = new byte[received.Length + length];
			Array.Copy(received, 0, all, 0, received.Length);
			Array.Copy(data, 0, all, received.Length, length);
			int position = 0;
			try
			{
				while (all.Length - position >= FrameHeaderLength)
				{
					int payloadLength = (all[position] << 16) | (all[position + 1] << 8) | all[position + 2];
					if (all.Length - position < FrameHeaderLength + payloadLength)
					{
						break;
					}
					byte[] frame = new byte[FrameHeaderLength + payloadLength];
					Array.Copy(all, position, frame, 0, frame.Length);
					position += frame.Length;
					HandleFrame(frame);
				}
			}
			catch (Exception ex)
			{
				owner.SetLastError(ex);
			}
			received = new byte[all.Length - position];
			Array.Copy(all, position, received, 0, received.Length);
		}

		private void HandleFrame(byte[] data)
		{
			int type = data[3];
			int flags = data[4];
			int stream = ((data[5] & 0x7F) << 24) | (data[6] << 16) | (data[7] << 8) | data[8];
			switch (type)
			{
				case Frame.DataFrameType:
					DataFrame dataFrame = new DataFrame();
					dataFrame.Deserialize(data);
					byte[] content = dataFrame.GetData();
					if (dataFrame.GetPayloadLength() > 0)
					{
						// The window taken by the frame is given back at once, on the connection and
						// on the stream.
						SendWindowUpdate(0, dataFrame.GetPayloadLength());
						if (!dataFrame.IsEndStream())
						{
							SendWindowUpdate(stream, dataFrame.GetPayloadLength());
						}
					}
					if (content.Length > 0)
					{
						owner.HandleStreamEvent(2, content);
					}
					if (dataFrame.IsEndStream())
					{
						owner.HandleStreamEvent(3, null);
					}
					break;
				case Frame.HeadersFrameType:
					int start = FrameHeaderLength;
					int end = data.Length;
					if ((flags & HeadersFrame.PaddedFlag) != 0)
					{
						end -= data[start];
						start++;
					}
					if ((flags & HeadersFrame.PriorityFlag) != 0)
					{
						start += 5;
					}
					headerBlock = new byte[end - start];
					Array.Copy(data, start, headerBlock, 0, headerBlock.Length);
					headerBlockEndsStream = (flags & HeadersFrame.EndStreamFlag) != 0;
					if ((flags & HeadersFrame.EndHeadersFlag) != 0)
					{
						EndHeaderBlock();
					}
					break;
				case Frame.ContinuationFrameType:
					if (headerBlock == null)
					{
						throw new MailException(Frame.ProtocolError, "PROTOCOL_ERROR: CONTINUATION frame without a header block.");
					}
					byte[] block = new byte[headerBlock.Length + data.Length - FrameHeaderLength];
					Array.Copy(headerBlock, 0, block, 0, headerBlock.Length);
					Array.Copy(data, FrameHeaderLength, block, headerBlock.Length, data.Length - FrameHeaderLength);
					headerBlock = block;
					if ((flags & HeadersFrame.EndHeadersFlag) != 0)
					{
						EndHeaderBlock();
					}
					break;
				case Frame.SettingsFrameType:
					if ((flags & 1) == 0)
					{
						SettingsFrame settings = new SettingsFrame();
						settings.Deserialize(data);
						// GetStreamId gives the SETTINGS_MAX_FRAME_SIZE of a SETTINGS frame.
						if (settings.GetStreamId() != SettingsFrame.NoSettingValue)
						{
							peerMaxFrameSize = settings.GetStreamId();
						}
						if (settings.GetHeaderTableSize() != SettingsFrame.NoSettingValue)
						{
							encoder.Table.SetMaxSize(settings.GetHeaderTableSize());
						}
						SettingsFrame ack = new SettingsFrame();
						ack.SetAck();
						owner.Send(ack.Serialize(), 1);
					}
					break;
				case Frame.PingFrameType:
					if ((flags & 1) == 0)
					{
						PingFrame ping = new PingFrame();
						ping.Deserialize(data);
						PingFrame pong = new PingFrame();
						pong.SetOpaqueData(ping.GetFrameType());
						pong.SetAck();
						owner.Send(pong.Serialize(), 1);
					}
					break;
				case Frame.RstStreamFrameType:
					RstStreamFrame reset = new RstStreamFrame();
					reset.Deserialize(data);
					throw new MailException(reset.GetErrorCode(), "The server reset the HTTP/2 stream (error code " + reset.GetErrorCode() + ").");
				case Frame.GoAwayFrameType:
					GoAwayFrame goAway = new GoAwayFrame();
					goAway.Deserialize(data);
					started = false;
					// A GOAWAY without an error leaves the stream it has already taken to finish.
					if (goAway.GetFrameType() != Frame.NoError || goAway.GetLastStreamId() < streamId)
					{
						throw new MailException(goAway.GetFrameType(), "The server closed the HTTP/2 connection (error code " + goAway.GetFrameType() + ").");
					}
					break;
			}
		}

		private void EndHeaderBlock()
		{
			ObjectList3 headers = HeadersFrame.DecodeHeaders(headerBlock, 0, headerBlock.Length, decoder.Table);
			headerBlock = null;
			for (int index = 0; index < headers.Size(); index++)
			{
				HeaderField field = (HeaderField)headers.Get(index);
				ObjectList header = new ObjectList();
				header.Add(field.GetName());
				header.Add(field.GetValue());
				owner.HandleStreamEvent(0, header);
			}
			owner.HandleStreamEvent(1, null);
			if (headerBlockEndsStream)
			{
				owner.HandleStreamEvent(3, null);
			}
		}

		private void SendWindowUpdate(int stream, int increment)
		{
			WindowUpdateFrame frame = new WindowUpdateFrame();
			frame.SetStreamId(stream);
			frame.SetWindowSizeIncrement(increment);
			owner.Send(frame.Serialize(), 1);
		}

		/// <summary>The reason phrase of an HTTP status code (HTTP/2 carries only the code).</summary>
		public static string GetReasonPhrase(int code)
		{
			switch (code)
			{
				case 100: return "Continue";
				case 101: return "Switching Protocols";
				case 200: return "OK";
				case 201: return "Created";
				case 202: return "Accepted";
				case 203: return "Non-Authoritative Information";
				case 204: return "No Content";
				case 205: return "Reset Content";
				case 206: return "Partial Content";
				case 300: return "Multiple Choices";
				case 301: return "Moved Permanently";
				case 302: return "Found";
				case 303: return "See Other";
				case 304: return "Not Modified";
				case 305: return "Use Proxy";
				case 307: return "Temporary Redirect";
				case 308: return "Permanent Redirect";
				case 400: return "Bad Request";
				case 401: return "Unauthorized";
				case 402: return "Payment Required";
				case 403: return "Forbidden";
				case 404: return "Not Found";
				case 405: return "Method Not Allowed";
				case 406: return "Not Acceptable";
				case 407: return "Proxy Authentication Required";
				case 408: return "Request Timeout";
				case 409: return "Conflict";
				case 410: return "Gone";
				case 411: return "Length Required";
				case 412: return "Precondition Failed";
				case 413: return "Payload Too Large";
				case 414: return "URI Too Long";
				case 415: return "Unsupported Media Type";
				case 416: return "Range Not Satisfiable";
				case 417: return "Expectation Failed";
				case 421: return "Misdirected Request";
				case 426: return "Upgrade Required";
				case 429: return "Too Many Requests";
				case 500: return "Internal Server Error";
				case 501: return "Not Implemented";
				case 502: return "Bad Gateway";
				case 503: return "Service Unavailable";
				case 504: return "Gateway Timeout";
				case 505: return "HTTP Version Not Supported";
				default: return "";
			}
		}
	}
}
