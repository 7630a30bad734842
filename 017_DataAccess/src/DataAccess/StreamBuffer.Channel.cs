namespace DataAccess
{
    internal partial class StreamBuffer
    {
        /// <summary>
        /// Sends count bytes of source from offset on this channel through the owning session.
        /// </summary>
        public void AppendRange(byte[] source, int offset, int count)
        {
            ((ChannelStream)owner).WriteAll(this, source, offset, count);
        }

        public void ႭႠႼ(byte[] data)
        {
            AppendRange(data, 0, data.Length);
        }

        /// <summary>
        /// Tells the peer no more data follows on this channel (SSH_MSG_CHANNEL_EOF).
        /// </summary>
        public void InitializeSession()
        {
            ByteBuffer3 packet = ChannelStream.CreatePacket(96);
            packet.WriteInt32(GetMode());
            ((ChannelStream)owner).SendPacket(packet);
        }

        /// <summary>
        /// Closes this channel (SSH_MSG_CHANNEL_CLOSE).
        /// </summary>
        public void CanCommit()
        {
            ByteBuffer3 packet = ChannelStream.CreatePacket(97);
            packet.WriteInt32(GetMode());
            ((ChannelStream)owner).SendPacket(packet);
        }
    }
}
