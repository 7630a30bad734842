/*
 * Sends a DNS MX query for a domain, or for the part after an address's last '@', and turns
 * replies into per-record callbacks plus the lowest-preference mail server. Query claims the
 * current RequestId as pendingId under the lock on base.a and sends the packet. It then waits
 * until OnResult clears that id and pulses the lock, or until the deadline passes. OnDataReceived
 * walks the reply with ReadDomainName, which follows compression pointers.
 */
namespace App.Messaging {
	class DnsQuery : ConnectionBridge {
		public const int BusyErrorCode = 530;
		const int DnsPort = 53;
		/// <summary>
		/// Id that Query is waiting on; 0 means idle, which is why RequestId never takes the value
		/// 0.
		/// </summary>
		int pendingId;
		IDnsResponseHandler handler;
		string mailServer = "";
		string domain = "";
		protected internal int RequestId = 1;
		string statusText = "";
		public DnsQuery(object owner, object context)
			: base(owner, context) {
			if (owner is IDnsResponseHandler) {
				this.handler = (IDnsResponseHandler)owner;
			}
			this.Initialize();
		}
		public override void ResetState4() {
			this.Initialize();
		}
		/// <summary>
		/// Errors from setting the remote port to 53 are swallowed so that construction and reset
		/// still finish.
		/// </summary>
		void Initialize() {
			this.mailServer = "";
			this.domain = "";
			this.RequestId = 1;
			this.pendingId = 0;
			this.statusText = "";
			try {
				this.SetTimeout(DnsPort);
			}
			catch (CodedException) {
			}
		}
		public void Query(string domainName) {
			lock (base.a) {
				// A null or empty name cancels: results and pendingId are cleared and the control
				// is deactivated. CloseSocketOverride uses this path.
				if (domainName == null || domainName.Length == 0) {
					this.mailServer = "";
					this.statusText = "";
					this.pendingId = 0;
					try {
						this.SetControlActive(false);
					}
					catch (CodedException) {
					}
					return;
				}
				if (this.pendingId != 0) {
					throw new CodedException(530, "Busy performing current action.");
				}
				// pendingId is set only when base.s is positive; otherwise it stays 0 and the wait
				// after sending is skipped.
				if (base.s > 0) {
					this.pendingId = this.RequestId;
				}
			}
			this.mailServer = "";
			this.statusText = "";
			this.domain = domainName;
			byte[] nameBytes = StringUtil2.GetLatin1Bytes(domainName);
			int labelStart = domainName.LastIndexOf('@') + 1;
			// The size is 12 header bytes, name length + 1 for the labels, a zero terminator and 4
			// bytes of type and class: 'example.com' gives 12 + 12 + 1 + 4 = 29 = 13 + 11 + 5.
			byte[] packet = new byte[ 13 + domainName.Length - labelStart + 5];
			int position = 0;
			// Header: RequestId big-endian, flags with only recursion-desired set, one question,
			// and zero for the other counts.
			packet[position++] = (byte)(this.RequestId >> 8);
			packet[position++] = (byte)(this.RequestId & 255);
			packet[position++] = 1;
			packet[position++] = 0;
			packet[position++] = 0;
			packet[position++] = 1;
			packet[position++] = 0;
			packet[position++] = 0;
			packet[position++] = 0;
			packet[position++] = 0;
			packet[position++] = 0;
			packet[position++] = 0;
			int labelLength;
			// The last label has no dot, so dotIndex -1 makes labelStart 0 and ends the loop.
			do {
				int dotIndex = domainName.IndexOf('.', labelStart);
				if (dotIndex == -1) {
					labelLength = domainName.Length - labelStart;
				}
				else {
					labelLength = dotIndex - labelStart;
				}
				packet[position++] = (byte)labelLength;
				ArrayUtil.Copy(nameBytes, labelStart, packet, position, labelLength);
				position += labelLength;
				labelStart = dotIndex + 1;
			} while (labelStart != 0);
			// Root terminator, then QTYPE 15 (MX) and QCLASS 1 (IN).
			packet[position++] = 0;
			packet[position++] = 0;
			packet[position++] = 15;
			packet[position++] = 0;
			packet[position++] = 1;
			// The id is advanced after the packet is built, so the packet and pendingId carry the
			// old id; 32767 wraps through 0 to 1.
			this.RequestId++;
			this.RequestId &= 32767;
			if (this.RequestId == 0) {
				this.RequestId++;
			}
			try {
				long startTime = ArrayUtil.y();
				if (!base.GetParseFlags()) {
					this.SetControlActive(true);
				}
				this.SendPayload(packet);
				lock (base.a) {
					while (base.GetParseFlags() && this.pendingId != 0) {
						// Recomputed from startTime on each pass, so wakeups don't extend the
						// deadline; a non-positive value throws error 201.
						int remaining = (int)(startTime + base.s * this.q - ArrayUtil.y());
						if (remaining <= 0) {
							throw new CodedException(201, "Timeout.");
						}
						this.UpdateConnections(remaining);
					}
				}
			}
			finally {
				lock (base.a) {
					// Cleared on every exit, including a timeout or a send failure, so the next
					// Query isn't refused as busy.
					this.pendingId = 0;
				}
			}
		}
		internal override void CloseSocketOverride() {
			this.Query((string)null);
		}
		public int IsFinished() {
			return this.GetRemotePort();
		}
		public void SetTimeout(int value) {
			SetRemotePort(value);
		}
		public string GetHost() {
			return this.GetRemoteHostName();
		}
		public void SetHost(string host) {
			this.SetRemoteHost(host);
		}
		public string FindLinkLocalAddress() {
			return this.domain;
		}
		public bool GetParseFlags() {
			return this.pendingId == 0;
		}
		public string IsOaepEnabled() {
			return this.mailServer;
		}
		public int GetEncryptionAlgorithmName() {
			int requestId;
			lock (base.a) {
				requestId = this.RequestId;
			}
			return requestId;
		}
		public void SetRequestId(int value) {
			lock (base.a) {
				if (value < 1 || value > 32767) {
					throw new CodedException(202, "RequestId out of range.");
				}
				this.RequestId = value;
			}
		}
		public string ResetState() {
			return this.statusText;
		}
		/// <summary>
		/// Appends a possibly compressed name to name, dot-separated, and returns the offset just
		/// past the name in its original place. A truncated name returns packet.Length.
		/// </summary>
		int ReadDomainName(byte[] packet, int offset, TextBuffer2 name) {
			if (offset >= packet.Length) {
				return packet.Length;
			}
			int resumeOffset = 0;
			int pointerCount = 0;
			while (packet[offset] != 0) {
				// Either top bit set marks a two-byte pointer to the offset in the low 14 bits,
				// e.g. C0 0C jumps to 12. Only the first jump sets where reading resumes.
				if ((packet[offset] & 192) > 0) {
					// Capping jumps at half the packet length stops pointer loops.
					if (offset + 2 > packet.Length || ++pointerCount > packet.Length / 2) {
						return packet.Length;
					}
					if (resumeOffset == 0) {
						resumeOffset = offset + 2;
					}
					offset = StringUtil2.GetInt(packet, offset, 2) & 16383;
				}
				else {
					int labelLength = (int)packet[offset];
					if (offset + 1 + labelLength > packet.Length) {
						return packet.Length;
					}
					if (name.Length > 0) {
						name.Append('.');
					}
					name.Append(StringUtil2.ToLatin1String(packet, offset + 1, labelLength));
					offset += labelLength + 1;
				}
				if (offset >= packet.Length) {
					return packet.Length;
				}
			}
			if (resumeOffset > 0) {
				return resumeOffset;
			}
			return offset + 1;
		}
		public override void OnDataReceived(byte[] packet, string host, int port) {
			TextBuffer2 question = new TextBuffer2();
			// A packet too short for a header is dropped with no callback.
			if (packet.Length < 12) {
				return;
			}
			var id = StringUtil2.GetInt(packet, 0, 2);
			// Non-zero codes set statusText and leave the switch for a single error callback.
			var responseCode = (packet[3] & 15);
			var offset = 12;
			var authoritative = false;
			switch (responseCode) {
				case 1:
					this.statusText = "Format error";
					break;
				case 2:
					this.statusText = "Server failure";
					break;
				case 3:
					this.statusText = "Name error";
					break;
				case 4:
					this.statusText = "Not implemented";
					break;
				case 5:
					this.statusText = "Refused";
					break;
				default:
					this.statusText = "Unknown Error";
					break;
				case 0:
					var questionCount = StringUtil2.GetInt(packet, 4, 2);
					var answerCount = StringUtil2.GetInt(packet, 6, 2);
					var authorityCount = StringUtil2.GetInt(packet, 8, 2);
					var additionalCount = StringUtil2.GetInt(packet, 10, 2);
					// When there are no answers, code 100 is reported before the question is read,
					// so the domain passed is empty.
					if (answerCount == 0) {
						this.statusText = "No mail servers were found.";
						this.OnResult(id, question.ToString(), "", 0, 0, 100, this.statusText, authoritative);
						return;
					}
					for (int index = 0; index < questionCount; index++) {
						offset = this.ReadDomainName(packet, offset, question) + 4;
					}
					string bestServer = "";
					int bestPreference = 65535;
					bool foundMailServer = false;
					for (int index = 0; index < answerCount; index++) {
						TextBuffer2 recordName = new TextBuffer2();
						offset = this.ReadDomainName(packet, offset, recordName);
						if (offset + 10 > packet.Length) {
							break;
						}
						int recordType = StringUtil2.GetInt(packet, offset, 2);
						offset += 2;
						int recordClass = StringUtil2.GetInt(packet, offset, 2);
						offset += 2;
						int timeToLive = StringUtil2.GetInt(packet, offset, 4);
						offset += 4;
						int dataLength = StringUtil2.GetInt(packet, offset, 2);
						offset += 2;
						// Only MX records of class IN count; their data is a two-byte preference,
						// then the exchange name.
						if (recordType == 15 && recordClass == 1 && offset + 2 <= packet.Length) {
							int preference = StringUtil2.GetInt(packet, offset, 2);
							foundMailServer = true;
							recordName = new TextBuffer2();
							this.ReadDomainName(packet, offset + 2, recordName);
							// Strictly lower wins, so among equal preferences the first stays: 20,
							// 10, 10 picks the first 10.
							if (preference < bestPreference) {
								bestPreference = preference;
								bestServer = recordName.ToString();
							}
							this.OnResult(id, question.ToString(), recordName.ToString(), preference, timeToLive, responseCode, "OK", authoritative);
						}
						// dataLength, not the parsed name, moves the offset to the next record.
						offset += dataLength;
					}
					if (!foundMailServer) {
						this.statusText = "No mail servers were found.";
						this.OnResult(id, question.ToString(), "", 0, 0, 100, this.statusText, authoritative);
						return;
					}
					this.mailServer = bestServer;
					this.statusText = "OK";
					return;
			}
			this.ReadDomainName(packet, offset, question);
			this.OnResult(id, question.ToString(), "", 0, 0, responseCode, this.statusText, authoritative);
		}
		public int GetDefaultPriority() {
			return 0;
		}
		public virtual void OnResult(int requestId, string domainName, string server, int preference, int timeToLive, int code, string message, bool authoritative) {
			// Matching the waited-on id releases Query's wait on base.a; the handler is called
			// either way.
			if (requestId == this.pendingId) {
				this.pendingId = 0;
				Platform.PulseAll(base.a);
			}
			if (this.handler != null) {
				this.handler.n(requestId, domainName, server, preference, timeToLive, code, message, authoritative);
			}
		}
		public override void RaiseError(int code, string message) {
			this.pendingId = 0;
			if (this.handler != null) {
				this.handler.TK(code, message);
			}
		}
	}
}
