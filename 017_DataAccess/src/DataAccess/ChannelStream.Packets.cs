/*
 * Frames outgoing session messages and sends them, and also passes data through to TokenTable
 * transforms. A caller builds a packet with CreatePacket, appends fields, and hands it to
 * SendPacket or ProcessPacket. ProcessPacket claims an exclusive send turn through State.IsSecure
 * under a lock on Payload and may pass the body through State.Channel. It then pads the packet and
 * either runs the primary cipher or adds a keyed hash and encrypts, before writing. State.Mode
 * counts sent packets and feeds each hash. FlushPending waits on the same flags before handing off
 * to the base class.
 */
namespace DataAccess
{
    using System;
    using System.Data.Common;
    using System.Threading;

    internal abstract partial class ChannelStream : ProtocolSession2
    {
        public void WriteToChannel(string channelName, byte[] data)
        {
            StreamBuffer channel = FindChannel(channelName);
            // A GetCounter result of zero or below selects the buffered write, and any positive
            // value selects WriteWhole.
            if (this.GetCounter() <= 0)
            {
                this.WriteWholeBuffered(channel, data);
            }
            else
            {
                this.WriteWhole(channel, data);
            }
        }

        public void SendText2(string channelName)
        {
            CloseChannel(FindChannel(channelName));
        }
        public byte[] Decrypt(byte[] data, string key)
        {
            return (byte[]) TokenTable.Transform(data, key);
        }

        public string DecryptToString(byte[] data, string key)
        {
            System.Collections.Generic.IEnumerable<char> source = TokenTable.TransformToText(data, key);
            // This is an explicit cast, so it throws InvalidCastException when the transform
            // returns a non-string sequence of chars.
            return (string) source;
        }

        public byte[] EncryptWithKey(byte[] data, string key, string algorithm)
        {
            // The `as` cast yields null rather than throwing when the result is not a byte array.
            return TokenTable.Process(data, key, algorithm) as byte[];
        }

        public string ReadString(byte[] data)
        {
            System.IConvertible convertible = TokenTable.ToText(data);
            // The `as` cast yields null when ToText returns an IConvertible that is not a string.
            string str = convertible as string;
            return str;
        }

        public byte[] ReadFileBytes(string text)
        {
            return (byte[]) TokenTable.ToBytes(text);
        }
        public void WriteHeader(string channelName, int messageType, byte[] payload)
        {
            ByteBuffer3 packet = CreatePacket((byte) messageType);
            // When the name does not pass the KeysEqual check against the decoded constant, the
            // channel's GetMode value is written as an Int32 before the payload.
            if (!SmpSessionTable.KeysEqual<string, string>(channelName, ResponseParser.DecodeStringAlternate(2, 333513040, (char)0xe7), 'κ', 'ϔ'))
            {
                StreamBuffer channel = FindChannel(channelName);
                packet.WriteInt32(channel.GetMode());
            }
            packet.WriteBytes(payload);
            SendPacket(packet);
        }

        public static ByteBuffer3 CreatePacket(byte messageType)
        {
            ByteBuffer3 packet = new ByteBuffer3();
            // These four zero bytes and the next zero byte are placeholders; ProcessPacket copies
            // only from index 5 onward and writes the real length and padding count into its own
            // array.
            packet.WriteInt32(0);
            packet.WriteInt8(0);
            packet.WriteByte(messageType);
            return packet;
        }

        /// <summary>
        /// The message type of a received payload (SSH or SFTP): its first byte, read without
        /// moving the position, so a handler may look at it before passing the payload on.
        /// </summary>
        public static int ReadStatusCode(ByteBuffer3 packet)
        {
            return packet.GetByte(0);
        }
        protected internal virtual void OnConnected()
        {
        }

        protected internal void SendPacket(ByteBuffer3 packet)
        {
            this.SendPacketChecked(packet, false);
        }

        protected internal void SendPacketChecked(ByteBuffer3 packet, bool waitForReady)
        {
            this.ProcessPacket(packet, waitForReady, false);
        }

        protected internal virtual bool IsReady5()
        {
            // Besides gating waitForReady sends, state 4 is the only state in which ProcessPacket
            // adds sent lengths to Offset2.
            return (this.state == 4);
        }

        protected internal void ProcessPacket(ByteBuffer3 packet, bool waitForReady, bool direct)
        {
            byte[] packetBytes = null;
            int packetLength = 0;
            int paddingLength = 0;
            int payloadLength;
            AppException pendingError = null;
            Monitor.Enter(Payload);
            try
            {
                // IsSecure marks a send in progress, so another sender spins through ScheduleCheck
                // until the current one clears it.
                while (State.IsSecure)
                {
                    this.ScheduleCheck();
                }
                if (waitForReady)
                {
                    while (!this.IsReady5() || IsCompressed4)
                    {
                        // A direct send refuses to wait and fails with code 1133 instead.
                        if (direct)
                        {
                            throw new AppException(1133, global::nsoftware.IPWorks.ECertMgr.Ⴍ(2, 6, 675238058));
                        }
                        this.ScheduleCheck();
                    }
                }
                // Claiming the turn here lets the packet be built outside the lock, with IsSecure
                // still keeping other senders out; every later failure path clears it again.
                State.IsSecure = true;
            }
            finally
            {
                Monitor.Exit(Payload);
            }
            try
            {
                ReceiveData(direct);
            }
            catch (AppException)
            {
                State.IsSecure = false;
                throw;
            }
            this.BuildRecordText(packet, true);
            payloadLength = packet.GetLength();
            try
            {
                if (State.Channel != null)
                {
                    int compressedLength = 0;
                    // Only the first packet that goes through State.Channel gets SharedKeyBytes at
                    // the start of this.buffer, and the flag keeps later packets from repeating
                    // it.
                    if (!IsAuthenticated4)
                    {
                        TimeHelper.CopyBlock(SharedKeyBytes, 0, this.buffer, 0, SharedKeyBytes.Length);
                        compressedLength += SharedKeyBytes.Length;
                        IsAuthenticated4 = true;
                    }
                    // Bytes from index 5 are handed over, skipping the header placeholders. The
                    // int results of the following calls are summed into compressedLength, which
                    // is the write offset into this.buffer, so payloadLength becomes 5 plus the
                    // total.
                    State.Channel.ႨႣ(packet.GetBuffer() as byte[], 5, payloadLength - 5);
                    do
                    {
                        State.Channel.ႠႷ();
                        compressedLength += State.Channel.ႥႳ(this.buffer, compressedLength, this.buffer.Length - compressedLength);
                    }
                    while (!State.Channel.ႠႤ());
                    compressedLength += State.Channel.ႨႤ(this.buffer, compressedLength, this.buffer.Length - compressedLength);
                    payloadLength = 5 + compressedLength;
                }
                if (this.IsPrimaryTransformActive())
                {
                    // In this branch 16 trailing bytes are reserved beyond the padded body, and
                    // the length field excludes them and its own 4 bytes. For example, a
                    // packetLength of 52 with payloadLength 20 gives 16 padding bytes and a length
                    // field of 32.
                    packetLength = 4 + StringDecoder.RoundUpToMultiple(MelmeTro.Formatters.tostring.Max(payloadLength + 4, 16, 539, 'ə'), State.RetryCount) + 16;
                    paddingLength = packetLength - payloadLength - 16;
                    packetBytes = new byte[packetLength];
                    StringDecoder.WriteInt64Le(packetLength - 4 - 16, packetBytes, 0, 4);
                    packetBytes[4] = (byte) paddingLength;
                    if (State.Channel == null)
                    {
                        packet.CopyOut(5, payloadLength - 5, packetBytes, 5);
                    }
                    else
                    {
                        TimeHelper.CopyBlock(this.buffer, 0, packetBytes, 5, payloadLength - 5);
                    }
                    // The padding sits between the payload and the 16 reserved bytes. FlushOutput
                    // then processes the whole array in place with SessionKey.
                    CryptoHelpers.FillBytes(packetBytes, packetLength - paddingLength - 16, paddingLength);
                    ((PacketCipher) Encryptor).FlushOutput(this.SessionKey, packetBytes, 0, packetBytes.Length, packetBytes, 0);
                }
                else
                {
                    packetLength = StringDecoder.RoundUpToMultiple(MelmeTro.Formatters.tostring.Max(payloadLength + 4, 16, 701, '˿'), State.RetryCount);
                    // For example, payloadLength 20 with a rounded packetLength of 32 gives 12
                    // padding bytes and a length field of 28. The array has HashLength extra bytes
                    // for the digest.
                    paddingLength = packetLength - payloadLength;
                    packetBytes = new byte[packetLength + HashLength];
                    StringDecoder.WriteInt64Le(packetLength - 4, packetBytes, 0, 4);
                    packetBytes[4] = (byte) paddingLength;
                    if (State.Channel == null)
                    {
                        packet.CopyOut(5, payloadLength - 5, packetBytes, 5);
                    }
                    else
                    {
                        TimeHelper.CopyBlock(this.buffer, 0, packetBytes, 5, payloadLength - 5);
                    }
                    CryptoHelpers.FillBytes(packetBytes, packetLength - paddingLength, paddingLength);
                    if (KeyedHash != null)
                    {
                        MelmeTro.Formatters.toupper.InitializeHash<System.Security.Cryptography.HashAlgorithm>(KeyedHash, 260, 'Ā');
                        // The hash covers the sequence counter State.Mode followed by the
                        // unencrypted packet, so it must run before encryption. The digest lands
                        // after packetLength and is outside the encrypted range.
                        byte[] sequenceBytes = StringDecoder.Int32ToBytes(State.Mode);
                        PushPatternMocker.TransformHashBlock<System.Security.Cryptography.HashAlgorithm>(KeyedHash, sequenceBytes, 0, sequenceBytes.Length, sequenceBytes, 0, '%', 27);
                        PushPatternMocker.TransformHashBlock<System.Security.Cryptography.HashAlgorithm>(KeyedHash, packetBytes, 0, packetLength, packetBytes, 0, ';', 832);
                        execmodel.VariableRange.ComputeHashBytes<System.Security.Cryptography.HashAlgorithm>(KeyedHash, new byte[0], 0, 0, 956, 931);
                        TimeHelper.CopyBlock(CryptoHelpers.ComputeHashBytes(KeyedHash), 0, packetBytes, packetLength, HashLength);
                    }
                    if (Encryptor != null)
                    {
                        TransformChunks(Encryptor, this.SessionKey, packetBytes, 0, packetLength, packetBytes, 0);
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure while building the packet flushes, releases the send turn under the
                // lock, and is rethrown as code 1014 wrapping the original exception.
                string message = QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(8, 333565466, '0'), AppException.GetMessage(exception), 229, 243);
                try
                {
                    this.FlushResults(false, false);
                }
                finally
                {
                    Monitor.Enter(Payload);
                    try
                    {
                        State.IsSecure = false;
                        NetworkUtilities.DisposeObject(Payload);
                    }
                    finally
                    {
                        Monitor.Exit(Payload);
                    }
                }
                throw new AppException(exception, 1014, message);
            }
            Monitor.Enter(Payload);
            try
            {
                try
                {
                    if (direct)
                    {
                        this.ApplyCipher(packetBytes, packetLength + HashLength);
                    }
                    else
                    {
                        this.WriteBlock(packetBytes, 0, packetLength + HashLength, 1);
                    }
                }
                catch (Exception exception)
                {
                    // Code 135 is held back so that the counter, the flag and Offset2 below are
                    // still updated as if the packet went out; it is rethrown afterwards.
                    if ((exception is AppException) && (((AppException) exception).GetCode() == 135))
                    {
                        pendingError = (AppException) exception;
                    }
                    else
                    {
                        try
                        {
                            this.FlushResults(false, false);
                        }
                        finally
                        {
                            State.IsSecure = false;
                        }
                        string message = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(8, 1116072745, 5), AppException.GetMessage(exception), 681, 703);
                        throw new AppException(exception, 1000, message);
                    }
                }
                // The counter only advances after the write, so the next packet's hash uses the
                // next value.
                State.Mode++;
                State.IsSecure = false;
                if (this.state == 4)
                {
                    // Only packetLength is added, so the HashLength bytes are not counted.
                    Offset2 += packetLength;
                }
                if (pendingError != null)
                {
                    throw pendingError;
                }
                NetworkUtilities.DisposeObject(Payload);
            }
            finally
            {
                Monitor.Exit(Payload);
            }
        }

        internal override void FlushPending()
        {
            if (this.IsStateComplete())
            {
                Monitor.Enter(Payload);
                try
                {
                    // IsEncrypted5 lets a nested call on the same thread skip the wait, since
                    // Monitor is reentrant, and it is cleared once the base flush finishes.
                    if (!this.IsEncrypted5)
                    {
                        this.IsEncrypted5 = true;
                        // This waits both for an in-progress send (IsSecure) and for
                        // State.IsAuthenticated to clear before flushing.
                        while (State.IsSecure || State.IsAuthenticated)
                        {
                            this.ScheduleCheck();
                        }
                    }
                    base.FlushPending();
                    this.IsEncrypted5 = false;
                    NetworkUtilities.DisposeObject(Payload);
                }
                finally
                {
                    Monitor.Exit(Payload);
                }
            }
        }
    }
}
