/*
 * Captures IP packets either live, from a raw IP socket with a receive-all control, or from a pcap
 * file, and hands each IPv4 datagram to the owner's IPacketHandler. File bytes go from
 * ReadPcapFile into ParsePcapData, a three-state parser that keeps unconsumed bytes in pendingData
 * between chunks. It strips the Ethernet header of each record, reporting non-IPv4 frames through
 * RaiseError. Both paths put the datagram in packetData only while RaisePacket parses the IPv4
 * header and calls handler.a. The handler is absent when the owner does not implement
 * IPacketHandler, and every Raise method then does nothing.
 */
using System;
using System.Net;
using System.IO;
using System.Net.Sockets;

namespace App.Messaging
{
	internal sealed class RawPcapDevice : DatagramSocketControl
	{
		private const int ReadPacketErrorCode = 650;
		private const int InvalidMagicErrorCode = 651;
		private const int InvalidPacketErrorCode = 652;
		private const uint IocIn = 0x80000000u;
		private const uint IocVendor = 0x18000000u;
		private const uint SioRcvAll = 0x98000001u;
		private const uint IocOut = 0x40000000u;
		private const uint IocWs2 = 0x08000000u;
		private const uint SioAddressListQuery = 0x48000016u;
		private const int RcvAllOff = 0;
		private const int RcvAllOn = 1;
		private const int RcvAllSocketLevelOnly = 2;
		private const int RcvAllIpLevel = 3;
		public const int ModeNone = 0;
		public const int ModeFile = 1;
		public const int ModeLive = 2;
		public const int PcapGlobalHeaderSize = 24;
		public const int RecordHeaderSize = 16;
		private IPacketHandler handler;
		private int recordLength;
		/// <summary>
		/// parseState 0 expects the global header, 1 a record header, and 2 a record body of
		/// recordLength bytes; it persists across chunks so a record split over two reads resumes.
		/// </summary>
		private int parseState;
		private PacketBuffer headerReader;
		private ByteBuffer4 pendingData;
		private byte[] packetData = AuthenticatorSettings.EmptyBytes;
		/// <summary>
		/// Stored here and pushed to the socket by ApplySocketOptions, or immediately by
		/// SetReceiveAllMode when a socket exists.
		/// </summary>
		private int receiveAllMode = 1;
		public RawPcapDevice(object owner, object settings) : base(settings)
		{
			if (owner is IPacketHandler) {
				handler = (IPacketHandler)owner;
			}
			ResetFields();
		}
		private void ResetFields()
		{
			packetData = AuthenticatorSettings.EmptyBytes;
			receiveAllMode = 1;
			OnLock(1000);
			recordLength = 0;
			parseState = 0;
			headerReader = null;
			this.pendingData = null;
		}
		public override void ResetState4()
		{
			ResetFields();
		}
		protected internal override string GetContentText(ConfigRequest request)
		{
			// A read returns the mode as decimal text; a write applies it and returns an empty
			// string.
			if (request.IsNamed("ReceiveAllMode")) {
				if (request.IsRead()) {
					return string.Concat(this.GetReceiveAllMode());
				}
				SetReceiveAllMode(request.GetInt());
			} else {
				return base.GetContentText(request);
			}
			return "";
		}
		internal byte[] GetPacketData()
		{
			return packetData;
		}
		internal int GetReceiveAllMode()
		{
			lock (this.a) {
				return receiveAllMode;
			}
		}
		internal void SetReceiveAllMode(int mode)
		{
			lock (this.a) {
				try {
					// Without a socket only the stored value changes. With one, the value is
					// stored only after the control call succeeds, and any failure becomes code
					// 202.
					if (UdpSocket != null) {
						byte[] optionValue = System.BitConverter.GetBytes(mode);
						// Same control code as SioRcvAll; the mode is passed as four bytes in
						// BitConverter's host order, with no output buffer.
						UdpSocket.IOControl(unchecked((int)(0x98000001u)), optionValue, AuthenticatorSettings.EmptyBytes);
					}
					receiveAllMode = mode;
					return;
				}
				catch (System.Exception ex) {
					string message = "Could not set ReceiveAllMode: " + CodedException.GetMessage(ex);
					throw new CodedException(202, message);
				}
			}
		}
		public void GetHashAlgorithm()
		{
			// Each address string of the enumerated list goes to RaiseInterface before GetLevel
			// runs.
			DeviceList devices = DeviceEnumerator.GetAddresses(UseIPv6);
			for (int index = 0; index < devices.Count; index++) {
				this.RaiseInterface(devices[index].ToString());
			}
			((AuthenticatorSettings)this).GetLevel();
		}
		public void ReadPcapFile(string path)
		{
			BufferedInput input = null;
			try {
				// Reads 10000-byte chunks and parses after each; ParsePcapData leaves only
				// unconsumed bytes in pendingData, so each new chunk is appended right after them.
				input = new BufferedInput(new FileInputStream(path));
				this.pendingData = new ByteBuffer4();
				parseState = 0;
				byte[] chunk = new byte[10000];
				int readCount = 0;
				while ((readCount = input.Read(chunk, 0, chunk.Length)) > 0) {
					this.pendingData.AppendRange(chunk, 0, readCount);
					ParsePcapData(this.pendingData);
				}
				return;
			}
			catch (System.IO.IOException ex) {
				// Only IOException is wrapped, as code 303; an IOException from Close is ignored.
				throw new CodedException(ex, 303, "Failed to read pcap file \"" + path + "\": " + CodedException.GetMessage(ex));
			}
			finally {
				if (input != null) {
					try {
						input.Close();
					}
					catch (System.IO.IOException) {
					}
				}
			}
		}
		private void ParsePcapData(ByteBuffer4 data)
		{
			int offset = 0;
			int remaining = data.GetLength();
			while (true) {
				System.Byte[] magic;
				switch (parseState) {
					case 0:
						// A short global header returns without trimming, leaving the bytes in
						// place for the next chunk.
						if (remaining < 24) {
							return;
						}
						magic = data.GetRange(offset, offset + 4);
						// The byte order of the magic picks the reader used for record headers:
						// the first pattern selects LittleEndianPacketBuffer.
						if (ByteBuffer4.ArrayEquals(magic, new byte[] {
							212,
							195,
							178,
							161
						})) {
							headerReader = new LittleEndianPacketBuffer();
						} else if (ByteBuffer4.ArrayEquals(magic, new byte[] {
							161,
							178,
							195,
							212
						})) {
							headerReader = new PacketBuffer();
						} else {
							throw new CodedException(InvalidMagicErrorCode, "Invalid magic number : 0x" + System.BitConverter.ToString(magic).Replace("-", string.Empty) + " find in Pcap data.");
						}
						offset += 24;
						remaining -= 24;
						parseState = 1;
						break;
					case 1:
						if (remaining < RecordHeaderSize) {
							// Keeps the partial header and returns; state 1 is kept so it is
							// re-read whole next time.
							this.pendingData.AssignAll(data.GetRange(offset, offset + remaining));
							return;
						}
						headerReader.SetBuffer(data.GetRange(offset, offset + RecordHeaderSize));
						// Offset 8 of a pcap record header holds the captured length, read in the
						// file's byte order.
						headerReader.SetReadOffset(8);
						recordLength = headerReader.ReadInt32Next();
						offset += RecordHeaderSize;
						remaining -= RecordHeaderSize;
						parseState = 2;
						break;
					case 2:
						if (remaining < recordLength) {
							// The header is already consumed, so the partial body is kept with
							// state 2 and recordLength intact; e.g. a 1200-byte record with 800
							// bytes read waits for 400 more.
							this.pendingData.AssignAll(data.GetRange(offset, offset + remaining));
							return;
						}
						// Bytes 12 and 13 of the Ethernet frame are the EtherType or 802.3 length
						// field.
						byte[] etherType = data.GetRange(offset + 12, offset + 14);
						string description = GetEtherTypeDescription(etherType);
						if (description != null) {
							// A value of 1500 or less is an 802.3 length, so the first two bytes
							// after the header tell Novell raw (255,255), SNAP (170,170) or plain
							// LLC.
							if (StringUtil2.ReadBigEndian(etherType, 0, 2) <= 1500L) {
								byte[] llcHeader = data.GetRange(offset + 14, offset + RecordHeaderSize);
								if (ByteBuffer4.ArrayEquals(llcHeader, new byte[] {
									255,
									255
								})) {
									RaiseError(InvalidPacketErrorCode, "Invalid IP packet: Novell raw IEEE 802.3.");
								} else if (ByteBuffer4.ArrayEquals(llcHeader, new byte[] {
									170,
									170
								})) {
									RaiseError(InvalidPacketErrorCode, "Invalid IP packet: IEEE 802.2 SNAP.");
								} else {
									RaiseError(InvalidPacketErrorCode, "Invalid IP packet: IEEE 802.2 LLC.");
								}
							} else {
								RaiseError(InvalidPacketErrorCode, "Invalid IP packet: " + description + ".");
							}
						} else {
							// The 14-byte Ethernet header is dropped so packetData starts at the
							// IP header, as RaisePacket expects; packetData is emptied again
							// afterwards.
							packetData = data.GetRange(offset + 14, offset + recordLength);
							RaisePacket();
							packetData = AuthenticatorSettings.EmptyBytes;
						}
						offset += recordLength;
						remaining -= recordLength;
						parseState = 1;
						break;
				}
			}
		}
		/// <summary>
		/// Returns null only for bytes 8,0, IPv4, the one type passed on; e.g. 134,221 gives the
		/// IPv6 label, so IPv6 frames are reported as errors. Unlisted values get a hex "Unknown"
		/// label.
		/// </summary>
		private string GetEtherTypeDescription(byte[] etherType)
		{
			if (etherType[0] == 8 && etherType[1] == 0) {
				return null;
			}
			if (etherType[0] == 8 && etherType[1] == 6) {
				return "(0x0806)Address Resolution Protocol (ARP)";
			}
			if (etherType[0] == 8 && etherType[1] == 66) {
				return "(0x0842)Wake-on-LAN";
			}
			if (etherType[0] == 34 && etherType[1] == 243) {
				return "(0x22F3)IETF TRILL Protocol";
			}
			if (etherType[0] == 96 && etherType[1] == 3) {
				return "(0x6003)DECnet Phase IV";
			}
			if (etherType[0] == 128 && etherType[1] == 53) {
				return "(0x8035)Reverse Address Resolution Protocol";
			}
			if (etherType[0] == 128 && etherType[1] == 155) {
				return "(0x809B)AppleTalk (Ethertalk)";
			}
			if (etherType[0] == 128 && etherType[1] == 243) {
				return "(0x80F3)AppleTalk Address Resolution Protocol (AARP)";
			}
			if (etherType[0] == 129 && etherType[1] == 0) {
				return "(0x8100)VLAN-tagged frame (IEEE 802.1Q) and Shortest Path Bridging IEEE 802.1aq";
			}
			if (etherType[0] == 129 && etherType[1] == 55) {
				return "(0x8137)IPX";
			}
			if (etherType[0] == 130 && etherType[1] == 4) {
				return "(0x8204)QNX Qnet";
			}
			if (etherType[0] == 134 && etherType[1] == 221) {
				return "(0x86DD)Internet Protocol Version 6 (IPv6)";
			}
			if (etherType[0] == 136 && etherType[1] == 8) {
				return "(0x8808)Ethernet flow control";
			}
			if (etherType[0] == 136 && etherType[1] == 25) {
				return "(0x8819)CobraNet";
			}
			if (etherType[0] == 136 && etherType[1] == 71) {
				return "(0x8847)MPLS unicast";
			}
			if (etherType[0] == 136 && etherType[1] == 72) {
				return "(0x8848)MPLS multicast";
			}
			if (etherType[0] == 136 && etherType[1] == 99) {
				return "(0x8863)PPPoE Discovery Stage";
			}
			if (etherType[0] == 136 && etherType[1] == 100) {
				return "(0x8864)PPPoE Session Stage";
			}
			if (etherType[0] == 136 && etherType[1] == 112) {
				return "(0x8870)Jumbo Frames (proposed)";
			}
			if (etherType[0] == 136 && etherType[1] == 123) {
				return "(0x887B)HomePlug 1.0 MME";
			}
			if (etherType[0] == 136 && etherType[1] == 142) {
				return "(0x888E)EAP over LAN (IEEE 802.1X)";
			}
			if (etherType[0] == 136 && etherType[1] == 146) {
				return "(0x8892)PROFINET Protocol";
			}
			if (etherType[0] == 136 && etherType[1] == 154) {
				return "(0x889A)HyperSCSI (SCSI over Ethernet)";
			}
			if (etherType[0] == 136 && etherType[1] == 162) {
				return "(0x88A2)ATA over Ethernet";
			}
			if (etherType[0] == 136 && etherType[1] == 164) {
				return "(0x88A4)EtherCAT Protocol";
			}
			if (etherType[0] == 136 && etherType[1] == 168) {
				return "(0x88A8)Provider Bridging (IEEE 802.1ad) & Shortest Path Bridging IEEE 802.1aq";
			}
			if (etherType[0] == 136 && etherType[1] == 171) {
				return "(0x88AB)Ethernet Powerlink";
			}
			if (etherType[0] == 136 && etherType[1] == 204) {
				return "(0x88CC)Link Layer Discovery Protocol (LLDP)";
			}
			if (etherType[0] == 136 && etherType[1] == 205) {
				return "(0x88CD)SERCOS III";
			}
			if (etherType[0] == 136 && etherType[1] == 225) {
				return "(0x88E1)HomePlug AV MME";
			}
			if (etherType[0] == 136 && etherType[1] == 227) {
				return "(0x88E3)Media Redundancy Protocol (IEC62439-2)";
			}
			if (etherType[0] == 136 && etherType[1] == 229) {
				return "(0x88E5)MAC security (IEEE 802.1AE)";
			}
			if (etherType[0] == 136 && etherType[1] == 231) {
				return "(0x88E7)Provider Backbone Bridges (PBB) (IEEE 802.1ah)";
			}
			if (etherType[0] == 136 && etherType[1] == 247) {
				return "(0x88F7)Precision Time Protocol (PTP) over Ethernet (IEEE 1588)";
			}
			if (etherType[0] == 136 && etherType[1] == 251) {
				return "(0x88FB)Parallel Redundancy Protocol (PRP)";
			}
			if (etherType[0] == 137 && etherType[1] == 2) {
				return "(0x8902)IEEE 802.1ag Connectivity Fault Management (CFM) Protocol / ITU-T Recommendation Y.1731 (OAM)";
			}
			if (etherType[0] == 137 && etherType[1] == 6) {
				return "(0x8906)Fibre Channel over Ethernet (FCoE)";
			}
			if (etherType[0] == 137 && etherType[1] == 20) {
				return "(0x8914)FCoE Initialization Protocol";
			}
			if (etherType[0] == 137 && etherType[1] == 21) {
				return "(0x8915)RDMA over Converged Ethernet (RoCE)";
			}
			if (etherType[0] == 137 && etherType[1] == 29) {
				return "(0x891D)TTEthernet Protocol Control Frame (TTE)";
			}
			if (etherType[0] == 137 && etherType[1] == 47) {
				return "(0x892F)High-availability Seamless Redundancy (HSR)";
			}
			if (etherType[0] == 144 && etherType[1] == 0) {
				return "(0x9000)Ethernet Configuration Testing Protocol";
			}
			return "(0x" + System.BitConverter.ToString(etherType).Replace("-", string.Empty) + ")Unknown";
		}
		protected override System.Net.Sockets.SocketType GetSocketType()
		{
			return System.Net.Sockets.SocketType.Raw;
		}
		protected override System.Net.Sockets.ProtocolType GetProtocolType()
		{
			return System.Net.Sockets.ProtocolType.IP;
		}
		protected override bool ShouldBindLinkLocal()
		{
			return true;
		}
		/// <summary>
		/// The stored receive-all mode is applied first, then broadcast is enabled; a failing
		/// buffer-size call is ignored.
		/// </summary>
		protected override void ApplySocketOptions()
		{
			SetReceiveAllMode(receiveAllMode);
			UdpSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.Broadcast, 1);
			try {
				SetInBufferSize(GetInBufferSize());
			}
			catch {
			}
		}
		public override void OnDataReceived(byte[] data, string sourceAddress, int sourcePort)
		{
			// Live raw-socket data starts at the IP header, so it needs no stripping.
			packetData = data;
			RaisePacket();
			packetData = AuthenticatorSettings.EmptyBytes;
		}
		private int ReadUInt16At(int offset)
		{
			if (offset + 2 > packetData.Length) {
				throw new CodedException(650, "Can't read packet.");
			}
			byte[] word = new byte[4];
			System.Array.Copy(packetData, offset, word, 2, 2);
			return System.Net.IPAddress.NetworkToHostOrder(System.BitConverter.ToInt32(word, 0));
		}
		private string ReadAddressAt(int offset)
		{
			// Four bytes from offset as a dotted IPv4 string; a short packet throws code 650.
			if (offset + 4 > packetData.Length) {
				throw new CodedException(650, "Can't read packet.");
			}
			return new System.Net.IPAddress(StringUtil2.CopyRange(packetData, offset, 4)).ToString();
		}
		private void RaiseInterface(string description)
		{
			// Skipped when there is no handler or o is set.
			if (handler != null && o == null) {
				handler.J(description);
			}
		}
		/// <summary>
		/// Parses the IPv4 header of packetData and calls handler.a with its fields and payload. A
		/// datagram of any other version is dropped silently. A short or inconsistent one throws
		/// code 650.
		/// </summary>
		private void RaisePacket()
		{
			if (handler != null && o == null) {
				int index = 0;
				if (packetData.Length < 1) {
					throw new CodedException(650, "Can't read packet.");
				}
				int version = packetData[index] >> 4 & 15;
				if (version == 4) {
					if (packetData.Length < 20) {
						throw new CodedException(650, "Can't read packet.");
					}
					// Low nibble times four; e.g. first byte 0x45 gives version 4 and a 20-byte
					// header.
					int headerLength = (packetData[index++] & 15) * 4;
					int typeOfService = packetData[index++];
					int totalLength = packetData[index++] << 8 | packetData[index++];
					int identification = packetData[index++] << 8 | packetData[index++];
					int flags = packetData[index] >> 5;
					// Flags are the top 3 bits of byte 6; the fragment offset is the other 13,
					// hence & 8191.
					int fragmentOffset = (packetData[index++] << 8 | packetData[index++]) & 8191;
					int timeToLive = packetData[index++];
					int protocol = packetData[index++];
					int checksum = packetData[index++] << 8 | packetData[index++];
					// totalLength must cover the header and fit in packetData, so trailing bytes
					// past totalLength, such as Ethernet padding, are excluded.
					if (headerLength < 20 || totalLength < headerLength || totalLength > packetData.Length) {
						throw new CodedException(650, "Can't read packet.");
					}
					string sourceAddress = ReadAddressAt(index);
					string destinationAddress = ReadAddressAt(index + 4);
					index = headerLength;
					int sourcePort = 0;
					int destinationPort = 0;
					// Ports are read only for protocols 6 and 17, from the first four bytes after
					// the header; other protocols report port 0.
					if (protocol == 6 || protocol == 17) {
						if (index + 4 > packetData.Length) {
							throw new CodedException(650, "Can't read packet.");
						}
						sourcePort = packetData[index++] << 8 | packetData[index++];
						destinationPort = packetData[index++] << 8 | packetData[index++];
					}
					// The payload keeps the transport header; e.g. totalLength 60 with a 20-byte
					// header gives 40 bytes, ports included.
					byte[] payload = new byte[totalLength - headerLength];
					System.Array.Copy(packetData, headerLength, payload, 0, payload.Length);
					handler.a(sourceAddress, sourcePort, destinationAddress, destinationPort, version, typeOfService, identification, flags, fragmentOffset, timeToLive, checksum, protocol, payload);
				}
			}
		}
		public override void RaiseError(int code, string description)
		{
			// Unlike the other Raise methods, this one does not check o.
			if (handler != null) {
				handler.c(code, description);
			}
		}
	}
}
