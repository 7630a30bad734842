/*
 * Frames each outgoing write as an SMP data packet: a 16-byte header built from the shared session
 * object (session id, send sequence number, receive high-water mark) followed by the payload. When
 * the send sequence number has reached the send high-water mark, the payload is queued on the
 * session instead of sent. Over TLS, the header and payload go out in one combined write;
 * otherwise they are written separately. Acks and fins are header-only packets.
 */
using System;
using DataAccess;
using TDS.Core;

namespace MelmeTro.core
{
    public class SmpWriter : ISocketWriter
    {
        private readonly IDaemonLogger logger;
        private readonly byte[] hdrbuf;
        /// <summary>
        /// Used only under TLS. It grows to fit a larger packet and never shrinks.
        /// </summary>
        private byte[] buf;
        private readonly bool usesTls;
        private readonly SMPSessionObject smpSession;
        private readonly string connectionID;
        private readonly ISocketWriter socketWriter;

        public SmpWriter(SMPSessionObject smpSession, string connectionID, ISocketWriter socketWriter, IDaemonLogger logger)
        {
            this.smpSession = smpSession;
            this.connectionID = connectionID;
            this.socketWriter = socketWriter;
            this.logger = logger;

            this.hdrbuf = new byte[16];
            usesTls = socketWriter is TlsSocketWriter;
            if (usesTls)
            {
                // 4112 bytes holds the 16-byte header plus 4096 payload bytes before any growth is
                // needed.
                this.buf = new byte[4112];
            }
        }

        private void smpWrite(byte[] buf, int offset, int len)
        {
            int total;
            if (len == 0)
            {
                return;
            }
            // The send window is full. The payload is copied, so the queued chunk does not share
            // the caller's array.
            if (smpSession.SeqNumForSend == smpSession.HighWaterForSend)
            {
                byte[] chunk = new byte[len];
                Array.Copy(buf, offset, chunk, 0, len);
                smpSession.SendPacketQueue.Add(chunk);
            }
            else
            {
                // The increment comes before the header is built, so the packet carries the new
                // number.
                smpSession.SeqNumForSend++;
                // The length includes the header: 100 payload bytes give 116.
                total = len + 16;
                SMPProtocol.WriteHeader(hdrbuf, total, (byte)SMPProtocol.SMP_CONTROL_FLAGS_DATA, (short)smpSession.SID, (int)smpSession.SeqNumForSend, (int)smpSession.HighWaterForRecv);
                logger.Log(LogLevel.DEBUG, connectionID, TDSErrors.GetSmpRspDumping(smpSession, (byte)SMPProtocol.SMP_CONTROL_FLAGS_DATA, total));

                if (usesTls)
                {
                    if (this.buf.Length < hdrbuf.Length + len)
                    {
                        this.buf = new byte[hdrbuf.Length + len];
                    }
                    Array.Copy(hdrbuf, 0, this.buf, 0, hdrbuf.Length);
                    Array.Copy(buf, offset, this.buf, hdrbuf.Length, len);
                    socketWriter.Write(this.buf, 0, hdrbuf.Length + len);
                }
                else
                {
                    socketWriter.Write(hdrbuf, 0, hdrbuf.Length);
                    socketWriter.Write(buf, offset, len);
                }
            }
        }

        public void EnsureSendAck()
        {
            // An ack is sent only after two or more packets have arrived since the last one. For
            // example, high-water 7 and last 5 send an ack and set last to 7.
            if (smpSession.HighWaterForRecv - smpSession.LastHighWaterForRecv >= 2)
            {
                SMPProtocol.WriteHeader(hdrbuf, 16, (byte)SMPProtocol.SMP_CONTROL_FLAGS_ACK, (short)smpSession.SID, (int)smpSession.SeqNumForSend, (int)smpSession.HighWaterForRecv);
                socketWriter.Write(hdrbuf, 0, hdrbuf.Length);
                smpSession.LastHighWaterForRecv = smpSession.HighWaterForRecv;
                logger.Log(LogLevel.DEBUG, connectionID, TDSErrors.GetSmpRspDumping(smpSession, (byte)SMPProtocol.SMP_CONTROL_FLAGS_ACK, 16L));
            }
        }

        public void SendFin()
        {
            SMPProtocol.WriteHeader(hdrbuf, 16, (byte)SMPProtocol.SMP_CONTROL_FLAGS_FIN, (short)smpSession.SID, (int)smpSession.SeqNumForSend, (int)smpSession.HighWaterForRecv);
            // The state changes before the write, so it is already set if the write fails.
            smpSession.SetSessionState(SmpSessionState.FIN_SENT);
            socketWriter.Write(hdrbuf, 0, hdrbuf.Length);
        }

        public void Write(byte[] buf, int offset, int len) => smpWrite(buf, offset, len);
    }
}
