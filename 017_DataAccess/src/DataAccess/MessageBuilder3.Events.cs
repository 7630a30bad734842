/*
 * Turns protocol activity into events and checks key certificates. DecodeKeyBlob reads a key blob
 * field by field, checks its validity window and RSA signature, and returns a Hashtable of
 * results. TryReadPacket moves a small state machine (1, 2, 3) through the key-exchange packets
 * and passes any other packet to the base class. The remaining overrides forward connection,
 * channel and error events to clientEvents, and authentication and status messages to
 * context.EventSink; each call does nothing when its sink is null. Log sends text to
 * context.EventSink, so DecodeKeyBlob's messages are lost when no sink is attached.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace DataAccess
{
    internal partial class MessageBuilder3 : ChannelStream
    {
        static MessageBuilder3()
        {
            // The resolver is registered before DefaultKey is set, so both are in place before any
            // instance member of this class runs. DefaultKey becomes a one-byte array.
            QueryNormalizer2.RegisterResourceResolver();
            byte[] array = new byte[1];
            array[0] = 42;
            DefaultKey = array;
        }

        /// <summary>
        /// Returns a Hashtable that always holds the three entries written before the try block.
        /// Later entries depend on how far parsing gets. Parsing errors never escape: the catch
        /// block logs the exception message and writes one more entry.
        /// </summary>
        protected internal Hashtable DecodeKeyBlob(byte[] blob)
        {
            Hashtable result = new Hashtable();
            NetworkUtilities.SetDictionaryValue(result, MelmeTro.Formatters.toitalic.Ⴃ(991480538, 'h', 3), blob);
            NetworkUtilities.SetDictionaryValue(result, DaemonDataSourceFactory.ResolveName('^', 8, 1485158071, typeof(RegistryValueReader2)), DataChannelBase.EmptyBytes);
            NetworkUtilities.SetDictionaryValue(result, ReturnValueCommand.DecodeTableEntry(1079319782, 24, 8, 12L), nsoftware.IPWorks.ECertMgr.Ⴍ(2, 3, 675263341));
            try
            {
                // The fields are read in a fixed order, and each read moves the cursor forward.
                // Fields read without being stored are skipped only to reach later fields, so
                // adding, removing or reordering a read moves every field after it.
                ByteBuffer3 reader = new ByteBuffer3(blob);
                reader.ReadText();
                reader.ReadPrefixedBytes();
                byte[] exponent = reader.ReadPrefixedBytes();
                byte[] modulus = reader.ReadPrefixedBytes();
                reader.ReadByteArray(8);
                reader.ReadInt32();
                reader.ReadText();
                reader.ReadPrefixedBytes();
                long validAfter = reader.ReadInt64();
                long validBefore = reader.ReadInt64();
                reader.ReadPrefixedBytes();
                reader.ReadPrefixedBytes();
                reader.ReadPrefixedBytes();
                byte[] signatureKey = reader.ReadPrefixedBytes();

                // The signature key is a nested blob with its own reader: a text field, then the
                // exponent and modulus used to verify the signature.
                ByteBuffer3 signatureKeyReader = new ByteBuffer3(signatureKey);
                signatureKeyReader.ReadText();
                byte[] signatureKeyExponent = signatureKeyReader.ReadPrefixedBytes();
                byte[] signatureKeyModulus = signatureKeyReader.ReadPrefixedBytes();

                long now = StringDecoder.GetUnixTime32();
                // Both ends of the window count as valid. For example, with validAfter 100 and
                // validBefore 200, a time of 200 passes and 201 fails. When the time falls outside
                // the window, the signature is not checked at all.
                if (now >= validAfter && now <= validBefore)
                {
                    // The position is taken before Rewind, so signedLength covers every byte up to
                    // the end of the signature key. Reading that many bytes again leaves the
                    // cursor at the same spot, so the next prefixed read returns the signature
                    // blob that follows.
                    int signedLength = reader.GetPosition();
                    reader.Rewind();
                    byte[] signedData = reader.ReadByteArray(signedLength);

                    ByteBuffer3 signatureReader = new ByteBuffer3(reader.ReadPrefixedBytes());
                    signatureReader.ReadText();
                    byte[] signature = signatureReader.ReadPrefixedBytes();

                    RSAParameters parameters = default(RSAParameters);
                    parameters.Exponent = signatureKeyExponent;
                    parameters.Modulus = signatureKeyModulus;
                    // A failed check only logs and adds an entry. Execution continues, and the
                    // public key and signature key are still stored below.
                    if (!CryptoHelpers.VerifyRsaSignature(parameters, signature, signedData, ReturnValueCommand.DecodeTableEntry(1079448480, 10, 3, 10L)))
                    {
                        this.Log(MelmeTro.Formatters.toitalic.Ⴃ(991480261, 'w', 7));
                        NetworkUtilities.SetDictionaryValue(result, ReturnValueCommand.DecodeTableEntry(1079319790, 2, 0, 0L), MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u009F', 278968235));
                    }
                }
                else
                {
                    // Builds the log line from five pieces, with the two bounds of the window
                    // formatted by ToText in positions 1 and 3.
                    string[] parts = new string[5];
                    parts[0] = TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.DropConstraintAction), 2, 1094155704);
                    parts[1] = this.ToText(validAfter);
                    parts[2] = MelmeTro.core.ConnectionOption.DecodeString(7, 1116074035, 8);
                    parts[3] = this.ToText(validBefore);
                    parts[4] = MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'a', 278967180);
                    this.Log(nsoftware.IPWorksSSH.ESExec.ConcatValues(parts, 200, 235));
                    NetworkUtilities.SetDictionaryValue(result, ReturnValueCommand.DecodeTableEntry(1079319788, 9, 2, 15L), MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u00AD', 278968236));
                }

                // Rebuilds the public key from the exponent and modulus read earlier, after a
                // leading string. This runs in every path that reaches this point, whatever the
                // outcome of the time or signature checks.
                ByteBuffer3 publicKey = new ByteBuffer3();
                publicKey.WriteString(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 1, 675233550));
                publicKey.WriteBlob(exponent);
                publicKey.WriteBlob(modulus);
                NetworkUtilities.SetDictionaryValue(result, MelmeTro.Formatters.toitalic.Ⴃ(991480536, '\u001A', 1), publicKey.ToArray());
                NetworkUtilities.SetDictionaryValue(result, DaemonDataSourceFactory.ResolveName('£', 0, 1485158079, typeof(CompositeNode)), signatureKey);
            }
            catch (Exception ex)
            {
                this.Log(QueryPreparationStatement.ConcatenateValues<string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(ConnectionSettings7), 6, 1094155596), AppException.GetMessage(ex), 304, 294));
                NetworkUtilities.SetDictionaryValue(result, ReturnValueCommand.DecodeTableEntry(1079319782, 14, 8, 7L), MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u0002', 278968238));
            }
            return result;
        }

        /// <summary>
        /// Returns true when this class handled the packet itself; otherwise it returns the result
        /// of base.ProcessRequest. State must be 1 before status code 31. A packet that arrives in
        /// the wrong state throws AppException 13003 and leaves state unchanged.
        /// </summary>
        private bool TryReadPacket(ByteBuffer3 packet)
        {
            // In this branch the exchange takes two steps: code 31 calls ႭႳႭ and sets state to 2,
            // then code 33 calls ProcessRequest2 and sets state to 3. Code 33 in any state other
            // than 2 throws.
            if (KeywordCatalog.IsHeaderMatch(KeyAlgorithmName))
            {
                switch (ChannelStream.ReadStatusCode(packet))
                {
                    case 31:
                        if (state != 1)
                        {
                            throw new AppException(13003, TDS.Core.TDS_Token.DecodeCachedString(typeof(QueryPreparationStatement), 5, 1094155627));
                        }
                        this.ႭႳႭ(packet);
                        state = 2;
                        return true;
                    case 33:
                        if (state != 2)
                        {
                            throw new AppException(13003, MelmeTro.Formatters.toitalic.Ⴃ(991480294, 'U', 0));
                        }
                        this.ProcessRequest2(packet);
                        state = 3;
                        return true;
                    default:
                        return base.ProcessRequest(packet);
                }
            }
            // Without a header match the exchange takes one step: code 31 goes straight to
            // ProcessRequest2 and sets state to 3. Code 33 is passed to the base class.
            if (ChannelStream.ReadStatusCode(packet) == 31)
            {
                if (state != 1)
                {
                    throw new AppException(13003, DaemonDataSourceFactory.ResolveName('l', 3, 1485146582, typeof(Community.CsharpSqlite.Sqlite3.WhereCost)));
                }
                this.ProcessRequest2(packet);
                state = 3;
                return true;
            }
            return base.ProcessRequest(packet);
        }

        /// <summary>
        /// The body is empty, so the accept array is left as the caller passed it unless a subclass
        /// overrides this method.
        /// </summary>
        protected internal virtual void OnKeyExchange(string name, int arg1, int arg2, int arg3, int arg4, int arg5, int arg6, int arg7, bool[] accept)
        {
        }

        public override void OnConnected(int statusCode, string description)
        {
            // The base class handles the connection before listeners are told.
            base.OnConnected(statusCode, description);
            if (clientEvents != null)
            {
                clientEvents.FireConnected(statusCode, description);
            }
        }

        /// <summary>
        /// The detail argument is dropped, and unlike OnConnected the base class is not called.
        /// </summary>
        public override void OnConnectionStatus(string connectionEvent, int statusCode, string description, string detail)
        {
            if (clientEvents != null)
            {
                clientEvents.FireConnectionStatus(connectionEvent, statusCode, description);
            }
        }

        public override void OnDisconnected(int statusCode, string description)
        {
            base.OnDisconnected(statusCode, description);
            if (clientEvents != null)
            {
                clientEvents.FireDisconnected(statusCode, description);
            }
            // After the disconnect event fires, IsDirty2 is cleared and every key of the table
            // returned by ႣႭႰ is passed to RemoveKey.
            IsDirty2 = false;
            Hashtable table = (Hashtable)this.ႣႭႰ();
            IEnumerator keys = (IEnumerator)NetworkUtilities.GetDictionaryKeys(table);
            while (keys.MoveNext())
            {
                string key = (string)keys.Current;
                StatementHandlerBase.RemoveKey<Hashtable, object>(table, key, 451, 389);
            }
        }

        public override void FireError(int errorCode, string description)
        {
            if (clientEvents != null)
            {
                clientEvents.FireError(errorCode, description);
            }
        }

        protected internal override void OnChannelOpened(StreamBuffer channel)
        {
            if (clientEvents != null)
            {
                // The listener receives channel.GetLength() converted to text by ToText, not
                // channel.GetText() as the data and request events below do.
                clientEvents.FireSSHChannelOpened(SubExpressionWrapper.ToText<object>(channel.GetLength(), 'Ì', 143));
            }
        }

        protected internal override void HandleRecord(StreamBuffer channel)
        {
            if (clientEvents != null)
            {
                clientEvents.FireSSHChannelClosed(SubExpressionWrapper.ToText<object>(channel.GetLength(), 'έ', 1006));
            }
        }

        protected internal override void OnBeforeRequest(StreamBuffer channel)
        {
            if (clientEvents != null)
            {
                clientEvents.FireSSHChannelEOF(SubExpressionWrapper.ToText<object>(channel.GetLength(), 'ȼ', 639));
            }
        }

        protected internal override void ApplyRecord(StreamBuffer channel, ByteBuffer3 packet)
        {
            if (clientEvents != null)
            {
                // The length-prefixed payload is read from the packet only when a listener exists.
                // Without one, the packet's cursor does not move.
                clientEvents.FireSSHChannelData(channel.GetText(), packet.ReadPrefixedBytes());
            }
        }

        protected internal override void WriteRecord2(StreamBuffer channel, string requestType, ByteBuffer3 packet, bool[] success)
        {
            if (clientEvents != null)
            {
                // The listener may set values in the success array; the caller reads the outcome
                // from it.
                clientEvents.FireSSHChannelRequest(channel.GetText(), requestType, packet.ToArray(), success);
            }
        }

        protected internal override void DeleteRecord(StreamBuffer channel, string requestType, ByteBuffer3 packet)
        {
            if (clientEvents != null)
            {
                clientEvents.FireSSHChannelRequested(channel.GetText(), requestType, packet.ToArray());
            }
        }

        protected internal override void OnAfterRequest(StreamBuffer channel)
        {
            if (clientEvents != null)
            {
                clientEvents.FireSSHChannelReadyToSend(channel.GetText());
            }
        }

        protected internal virtual void OnSshCustomAuth(string[] authParams)
        {
            // Authentication events go to context.EventSink, not clientEvents, so they are
            // delivered even when no clientEvents sink is set.
            if (context.EventSink != null)
            {
                context.EventSink.FireSSHCustomAuth(authParams);
            }
        }

        protected internal virtual void OnSshServerAuthentication(byte[] hostKey, string fingerprint, string keyAlgorithm, string certSubject, string certIssuer, string status, bool[] accept)
        {
            if (context.EventSink != null)
            {
                // Whether the host key is accepted is reported back through the accept array,
                // which the listener may change.
                context.EventSink.FireSSHServerAuthentication(hostKey, fingerprint, keyAlgorithm, certSubject, certIssuer, status, accept);
            }
        }

        protected internal override void Log(string message)
        {
            if (context.EventSink != null)
            {
                context.EventSink.FireSSHStatus(message);
            }
        }

        protected internal virtual void OnSshKeyboardInteractive(string name, string instructions, string prompt, string[] response, bool echoResponse)
        {
            if (context.EventSink != null)
            {
                // The response array is passed to the listener, which may fill it with the user's
                // answers.
                context.EventSink.FireSSHKeyboardInteractive(name, instructions, prompt, response, echoResponse);
            }
        }

        protected internal override void Configure(string channelId, string service, byte[] requestData, bool[] accept)
        {
            if (clientEvents != null)
            {
                // The listener may set values in accept to decide whether the channel open request
                // is allowed.
                clientEvents.FireSSHChannelOpenRequest(channelId, service, requestData, accept);
            }
        }
    }
}
