/*
 * Collects incoming bytes in PacketBuffer and cuts them into SMP packets, each with a 16-byte
 * header. Subclasses decide how bytes reach the buffer. ProcessPacket parses one packet at a time
 * and checks it against the session's window, sequence and FIN state. Invalid packets throw. Valid
 * ones update the session and are returned.
 */
using System;
using MelmeTro.core;
using System.Net.Sockets;
using MelmeTro.Formatters;
using TDS;
using TDS.Core;

namespace DataAccess {
    abstract class SmpTransport {
        protected readonly SmpSessionTable sessionTable;
        #region FIELDS


        protected IDaemonLogger Logger;
        #endregion FIELDS
        /// <summary>
        /// Any bytes left over after a packet are kept here until the next ProcessPacket call.
        /// </summary>
        protected TruncatingStream PacketBuffer = new TruncatingStream();
        #region GLOBAL METHODS

        protected SmpTransport(SmpSessionTable a, IDaemonLogger b) {
            this.sessionTable = a;
            Logger = b;
        }
        public abstract void Send(byte[] p0, int p1, int p2);


        public SMPPacket ProcessPacket() {
            // Nothing can be parsed until a full 16-byte header is buffered; until then null is
            // returned.
            if (PacketBuffer.GetLength() >= 16L) {
                byte[] data = (byte[])PacketBuffer.ToByteArray();
                SMPPacket smpPacket = SMPProtocol.ParseHeader(data);
                // A declared length below 16 would mean a negative payload size.
                if ((long)smpPacket.Length < 16L) {
                    throw new Exception("SMP packet length error!");
                }
                // Example: 40 bytes buffered and a length of 24. The buffer is cleared, the 16
                // trailing bytes are written back, and 8 payload bytes are copied from offset 16.
                // With a length of 50, nothing is consumed and null is returned while more data is
                // awaited.
                if ((long)data.Length >= (long)smpPacket.Length) {
                    PacketBuffer.ResetContent();
                    if ((long)data.Length > (long)smpPacket.Length) {
                        PacketBuffer.Write(data, (int)smpPacket.Length, data.Length - (int)smpPacket.Length);
                    }
                    smpPacket.data = new byte[(int)smpPacket.Length - 16];
                    TimeHelper.CopyBlock(data, 16, smpPacket.data, 0, (int)smpPacket.Length - 16);
                    
                    Logger.Log(3, this.sessionTable.GetConnectionString(), TDSErrors.GetSmpReqDumping(smpPacket));

                    // Only a SYN may open a session, and its WndW becomes the initial receive
                    // high-water mark.
                    if (this.sessionTable.FindSession((int)smpPacket.SID) == null && smpPacket.IsSyn()) {
                        SMPSessionObject newSession = this.sessionTable.CreateSession((int)smpPacket.SID);
                        newSession.HighWaterForRecv = (int)smpPacket.WndW;
                    }
                    SMPSessionObject sMPSessionObject = this.sessionTable.FindSession((int)smpPacket.SID);
                    if (null == sMPSessionObject) {
                        throw new Exception("SMP server session does not exist!");
                    }
                    // The peer's advertised window may never fall below the recorded send
                    // high-water mark.
                    if (smpPacket.WndW < sMPSessionObject.HighWaterForSend) {
                        throw new Exception("SMP window error!");
                    }
                    if (smpPacket.SID != sMPSessionObject.SID) {
                        throw new Exception("SMP Session ID error!");
                    }
                    // A sequence number beyond the receive high-water mark is rejected for every
                    // packet type.
                    if (smpPacket.SeqNum > (long)sMPSessionObject.HighWaterForRecv) {
                        throw new Exception("TDS_ERROR_SMP_SEQUENCE");
                    }
                    if (smpPacket.IsData()) {
                        if (smpPacket.WndW > sMPSessionObject.HighWaterForSend) {
                            sMPSessionObject.HighWaterForSend = (int)smpPacket.WndW;
                        }
                        // Data must carry exactly the next sequence number. For example, when
                        // SeqNumForRecv is 4, only 5 is accepted.
                        if (smpPacket.SeqNum != (long)sMPSessionObject.SeqNumForRecv + 1L) {
                            throw new Exception("TDS_ERROR_SMP_SEQUENCE");
                        }
                        // Data arriving after our FIN is logged and the packet is dropped. The
                        // method then returns null, although the counters below still advance.
                        if (sMPSessionObject.GetSessionState() == SmpSessionState.FIN_SENT) {
                            Logger.Log(0, this.sessionTable.GetConnectionString(), "SMP data received after FIN was sent.");
                            smpPacket = null;
                        }
                        if (sMPSessionObject.GetSessionState() == SmpSessionState.FIN_RECEIVED) {
                            throw new Exception("程序中68");
                        }
                        // Each accepted data packet raises both the receive window and the
                        // expected sequence by one.
                        sMPSessionObject.HighWaterForRecv++;
                        sMPSessionObject.SeqNumForRecv++;
                    }
                    // The null checks skip the ACK and FIN handling for a dropped packet.
                    if (smpPacket != null && smpPacket.IsAck()) {
                        if (smpPacket.WndW > sMPSessionObject.HighWaterForSend) {
                            sMPSessionObject.HighWaterForSend = (int)smpPacket.WndW;
                        }
                        if (sMPSessionObject.GetSessionState() == SmpSessionState.FIN_RECEIVED) {
                            throw new Exception("程序中66");
                        }
                    }
                    // FIN moves ESTABLISHED to FIN_RECEIVED and FIN_SENT to CLOSED, and a second
                    // FIN throws. The FIN's sequence must equal the last received one, not the
                    // next one.
                    if (smpPacket != null && smpPacket.IsFin()) {
                        if (sMPSessionObject.GetSessionState() == SmpSessionState.SESSION_ESTABLISHED) {
                            sMPSessionObject.SetSessionState(SmpSessionState.FIN_RECEIVED);
                        }
                        else if (sMPSessionObject.GetSessionState() == SmpSessionState.FIN_SENT) {
                            sMPSessionObject.SetSessionState(SmpSessionState.CLOSED);
                        }
                        else if (sMPSessionObject.GetSessionState() == SmpSessionState.FIN_RECEIVED) {
                            throw new Exception("程序中67");
                        }
                        if (smpPacket.SeqNum != (long)sMPSessionObject.SeqNumForRecv) {
                            throw new Exception("TDS_ERROR_SMP_SEQUENCE");
                        }
                    }
                    this.Logger.Log(3, this.sessionTable.GetConnectionString(), TDSErrors.GetSmpDumping(sMPSessionObject));
                    return smpPacket;
                }
            }
            // Returned when fewer than 16 bytes, or fewer than the declared length, are buffered.
            return (SMPPacket)null;
        
        }

        #endregion GLOBAL METHODS
    }
}
