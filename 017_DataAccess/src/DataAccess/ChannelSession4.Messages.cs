/*
 * Builds and sends the outgoing handshake messages of a channel session. BuildLoginPacket
 * assembles a block of typed, length-prefixed entries from the session's flags, Token, Host,
 * Description and Label. While it does so, it refills the context's FirstList, ThirdList and
 * FourthList with the values and key-exchange objects it offers. Most Write methods get a typed
 * buffer from CreateTokenBuffer, fill it, pass it to FlushBuffer and then call WriteLine.
 * WriteSessionState instead sends its buffer through SendBuffer, then replaces the context's
 * session state and activates the read cipher.
 */
namespace DataAccess
{
    using System;
    using System.Collections;

    internal sealed partial class ChannelSession4
    {
        /// <summary>
        /// Returns only the entry block; nothing is sent here. Entries written by hand below follow
        /// a 16-bit type, a 16-bit length, then the data. Entries built in a sub-buffer go through
        /// WriteRecordHeader, with a last argument of 1 or 2.
        /// </summary>
        private BinaryBuffer BuildLoginPacket()
        {
            BinaryBuffer extensions = new BinaryBuffer();
            if (HasFlagE())
            {
                BinaryBuffer versions = new BinaryBuffer();
                // FirstList is cleared before it is refilled, so calling this method again does
                // not add to the values left from an earlier build.
                NextMonthRange2.ClearList<ArrayList>(this.context.FirstList, '\u0168', 281);
                // Each 16-bit value written here is also appended to FirstList in the same order.
                // Four values are always offered, then up to four more, in descending order, as
                // flags D, C, B and A allow.
                versions.WriteInt16(32533);
                MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.context.FirstList, 32533, 163, 146);
                versions.WriteInt16(32532);
                MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.context.FirstList, 32532, 724, 741);
                versions.WriteInt16(32531);
                MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.context.FirstList, 32531, 558, 543);
                versions.WriteInt16(32530);
                MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.context.FirstList, 32530, 761, 712);
                if (HasFlagD())
                {
                    versions.WriteInt16(771);
                    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.context.FirstList, 771, 114, 67);
                }
                if (HasFlagC())
                {
                    versions.WriteInt16(770);
                    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.context.FirstList, 770, 609, 592);
                }
                if (HasFlagB())
                {
                    versions.WriteInt16(769);
                    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.context.FirstList, 769, 92, 109);
                }
                if (HasFlagA())
                {
                    versions.WriteInt16(768);
                    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.context.FirstList, 768, 970, 1019);
                }
                WriteRecordHeader(extensions, 43, versions.ToArray(), 1);

                BinaryBuffer groups = new BinaryBuffer();
                BinaryBuffer keyShares = new BinaryBuffer();
                string[] groupNames = (string[])ByteConverter.SplitTextFull(ResponseParser.DecodeStringFromTable(5, 851921837, 'ª'), nsoftware.IPWorks.ECertMgr.Ⴍ(11, 1, 675265675), true, false);
                // ThirdList and FourthList are cleared for the same reason as FirstList, so they
                // hold only this build's key exchanges and groups.
                NextMonthRange2.ClearList<ArrayList>(this.context.ThirdList, '\u0384', 1013);
                NextMonthRange2.ClearList<ArrayList>(this.context.FourthList, 'n', 31);
                bool shareSent = false;
                for (int index = 0; index < groupNames.Length; index++)
                {
                    string groupName = groupNames[index];
                    // Every parsed group is recorded in FourthList and written to the group list,
                    // whether or not it gets a key share below.
                    int group = ResourceTables.ParseCodeValue(groupName);
                    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.context.FourthList, group, 729, 744);
                    groups.WriteInt16(group);
                    bool selected = EvdeFen.Functions.ACOS.Contains<string, string>(this.Token, groupName, '\u02CA', 702);
                    if (this.context.Transform.IsAuthenticated)
                    {
                        // Once the transform is authenticated, only the group matching its
                        // HeaderLength gets a key share, and no group after that one share gets
                        // another; every group is still offered. Otherwise every group accepted by
                        // the Token check gets its own share.
                        selected = !shareSent && group == this.context.Transform.HeaderLength;
                    }
                    if (!selected)
                    {
                        continue;
                    }
                    // A new key-exchange object is made for each selected group and kept in
                    // ThirdList. Its trimmed output is then written as the group, a 16-bit length
                    // and the key bytes.
                    CipherTransform4 keyExchange = (CipherTransform4)CipherTransform4.CreateDefault();
                    keyExchange.ProcessMessage(false, group, true);
                    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.context.ThirdList, keyExchange, 1016, 969);
                    keyShares.WriteInt16(group);
                    byte[] publicKey = (byte[])keyExchange.GetTrimmedOutput();
                    keyShares.WriteInt16(publicKey.Length);
                    keyShares.WriteAll(publicKey);
                    if (this.context.Transform.IsAuthenticated)
                    {
                        shareSent = true;
                    }
                }
                // If no group was selected, the key-share entry is still written, with empty data.
                WriteRecordHeader(extensions, 10, groups.ToArray(), 2);
                WriteRecordHeader(extensions, 40, keyShares.ToArray(), 2);

                BinaryBuffer modes = new BinaryBuffer();
                modes.WriteByteValue(1);
                WriteRecordHeader(extensions, 45, modes.ToArray(), 1);
            }

            // The host entry is written only when IsMalformed returns true, and its lengths are
            // computed by hand. For an 11-byte host it writes type 0, then 16, 14, a zero byte, 11
            // and the host bytes.
            if (IsMalformed(this.Host))
            {
                byte[] hostBytes = (byte[])ByteConverter.EncodeAsciiBytes(this.Host);
                extensions.WriteInt16(0);
                extensions.WriteInt16(hostBytes.Length + 1 + 2 + 2);
                extensions.WriteInt16(hostBytes.Length + 1 + 2);
                extensions.WriteByteValue(0);
                extensions.WriteInt16(hostBytes.Length);
                extensions.WriteAll(hostBytes);
            }

            // Only with flag E are algorithm codes parsed from Description. Otherwise, with flag D
            // and a non-empty context Label, the raw bytes from ParseTokenBytes are used, and
            // nothing is written if they are empty.
            if (HasFlagE())
            {
                BinaryBuffer algorithms = new BinaryBuffer();
                string[] algorithmNames = (string[])ByteConverter.SplitTextFull(this.Description, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 1, 675265675), true, false);
                for (int index = 0; index < algorithmNames.Length; index++)
                {
                    algorithms.WriteInt16(ResourceTables.ParseOptionFlags(algorithmNames[index]));
                }
                WriteRecordHeader(extensions, 13, algorithms.ToArray(), 2);
            }
            else if (HasFlagD() && !ByteConverter.IsNullOrEmptyText(this.context.Label))
            {
                byte[] algorithms = (byte[])ParseTokenBytes(this.context.Label);
                if (algorithms.Length > 0)
                {
                    extensions.WriteInt16(13);
                    // The outer length counts the inner 2-byte length. For 6 algorithm bytes this
                    // writes type 13, then 8, 6 and the bytes.
                    extensions.WriteInt16(algorithms.Length + 2);
                    extensions.WriteInt16(algorithms.Length);
                    extensions.WriteAll(algorithms);
                }
            }

            if (!ByteConverter.IsNullOrEmptyText(this.Label))
            {
                string[] protocols = (string[])ByteConverter.SplitTextSimple(this.Label, nsoftware.IPWorks.ECertMgr.Ⴍ(8, 2, 675265672));
                if (protocols.Length > 0)
                {
                    BinaryBuffer protocolList = new BinaryBuffer();
                    for (int index = 0; index < protocols.Length; index++)
                    {
                        // Names whose ParseOrLength result is above 255 are dropped without
                        // notice. If every name is dropped, the entry is still written as 16, 2,
                        // 0.
                        if (execmodel.ExistsExecutor.ParseOrLength<string>(protocols[index], 'Ý', 'é') <= 255)
                        {
                            protocolList.WriteByte((byte)(execmodel.ExistsExecutor.ParseOrLength<string>(protocols[index], '\u03C2', '\u03F6') & 255));
                            protocolList.WriteAll(ByteConverter.LoadDefaultBytes(protocols[index]));
                        }
                    }
                    byte[] protocolBytes = protocolList.ToArray();
                    extensions.WriteInt16(16);
                    extensions.WriteInt16(protocolBytes.Length + 2);
                    extensions.WriteInt16(protocolBytes.Length);
                    extensions.WriteAll(protocolBytes);
                }
            }

            return extensions;
        }

        private void WriteRequestBody(CryptoKeyStore store)
        {
            // The message holds the version and MacKey. When IsReady is false, it then holds
            // KeyData behind a one-byte length, the cipher id and a compression byte. When IsReady
            // is true, it holds the cipher id and then one type-40 entry carrying the handshake's
            // counter and public key. For a 32-byte key, keyShare is 36 bytes and the extension is
            // 40 bytes, so the message gets a length of 40 followed by those 40 bytes.
            BinaryBuffer message = (BinaryBuffer)this.CreateTokenBuffer(2);
            message.WriteInt16Value(store.Version);
            message.WriteAll(store.MacKey);
            if (!this.IsReady)
            {
                message.WriteByteValue(store.KeyData.Length);
                message.WriteAll(store.KeyData);
            }
            message.WriteInt16(store.WriteCipher.Ⴐ.GetId());
            if (!this.IsReady)
            {
                message.WriteByteValue(store.WriteCipher.GetCompression());
            }
            else
            {
                BinaryBuffer extension = new BinaryBuffer();
                extension.WriteInt16(40);
                BinaryBuffer keyShare = new BinaryBuffer();
                keyShare.WriteInt16(store.Handshake.GetStateCounter());
                byte[] publicKey = (byte[])store.Handshake.GetTrimmedOutput();
                keyShare.WriteInt16(publicKey.Length);
                keyShare.WriteAll(publicKey);
                extension.WriteInt16(keyShare.GetLength());
                extension.WriteAll(keyShare.ToArray());
                message.WriteInt16(extension.GetLength());
                message.WriteAll(extension.ToArray());
            }
            this.FlushBuffer(message);
            this.WriteLine(TDS.Core.TDS_Token.DecodeCachedString(typeof(IColumnResolver), 2, 1094138316));
        }

        private void WriteHeader()
        {
            // A type-14 message with an empty body.
            BinaryBuffer message = (BinaryBuffer)this.CreateTokenBuffer(14);
            this.FlushBuffer(message);
            this.WriteLine(MelmeTro.Formatters.toitalic.Ⴃ(991522453, 'ò', 5));
        }

        private void WriteParameterList()
        {
            // Three fixed bytes come first. The algorithm bytes, with a 16-bit length, are added
            // only when IsVersion771 is true.
            BinaryBuffer message = (BinaryBuffer)this.CreateTokenBuffer(13);
            message.WriteByteValue(2);
            message.WriteByteValue(1);
            message.WriteByteValue(2);
            if (this.context.Transform.IsVersion771())
            {
                byte[] algorithms = (byte[])ParseTokenBytes(ResponseParser.DecodeStringFromTable(6, 851931241, '\u0099'));
                message.WriteInt16(algorithms.Length);
                message.WriteAll(algorithms);
            }
            ConditionEvaluator evaluator = new ConditionEvaluator();
            MelmeTro.core.j2cs.JavaVector authorities = (MelmeTro.core.j2cs.JavaVector)(object)evaluator.GetEntries();
            // A zero placeholder reserves the list length. WriteInt16At later overwrites it with
            // the sum of each written name plus its 2-byte prefix. For names of 100 and 50 bytes,
            // that sum is 154.
            int lengthPosition = message.GetPosition();
            message.WriteInt16(0);
            int total = 0;
            for (int index = 0; index < authorities.Size(); index++)
            {
                byte[] name = (byte[])authorities.Get(index);
                // The limit is checked against the whole message position, not only the list. The
                // first name that would pass 16384 ends the loop, so it and every later name are
                // left out.
                if (message.GetPosition() + name.Length + 2 > 16384)
                {
                    this.WriteLine(ResponseParser.DecodeStringAlternate(7, 333551303, 's'));
                    break;
                }
                message.WriteInt16(name.Length);
                message.WriteAll(name);
                total += name.Length + 2;
            }
            message.WriteInt16At(lengthPosition, total);
            this.FlushBuffer(message);
            // retryCount is set only after the message has been flushed.
            this.retryCount = 3;
            this.WriteLine(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '_', 278936570));
        }

        private void WriteSessionState()
        {
            // This single-byte message bypasses CreateTokenBuffer and goes out through SendBuffer,
            // with record type 20 and the transform's version. It is sent before the read cipher
            // is activated below.
            BinaryBuffer message = new BinaryBuffer();
            message.WriteByteValue(1);
            this.SendBuffer(20, this.context.Transform.Version, message);
            // With an open context, the new session state becomes context.Mode, keyed by Host.
            // Otherwise it is handed to SaveToken.
            if (this.context.IsOpen)
            {
                this.context.Mode = this.context.Transform.CreateSessionState();
                this.context.Mode.SetKey(this.Host);
            }
            else
            {
                this.SaveToken(this.context.Transform.CreateSessionState());
            }
            // An existing session on an open context keeps its other state and takes only the new
            // read cipher. In every other case the whole Transform becomes the session. The
            // assignment must come first, because Activate is called on whichever read cipher
            // session then holds.
            if (this.context.IsOpen && this.session != null)
            {
                this.session.ReadCipher = this.context.Transform.ReadCipher;
            }
            else
            {
                this.session = this.context.Transform;
            }
            this.session.ReadCipher.Activate();
            this.WriteLine(nsoftware.IPWorks.ECertMgr.Ⴍ(6, 3, 675224189));
        }

        private void WriteHttpRequest(CryptoKeyStore store)
        {
            // The same true flag is passed here and to ComputeFinishedData below.
            byte[] verifyData = (byte[])store.GetLabel(true);
            BinaryBuffer message = (BinaryBuffer)this.CreateTokenBuffer(20);
            // The verify data comes from the store's label and passes through ComputeFinishedData before
            // it is placed in the message.
            message.WriteAll(this.ComputeFinishedData(store, verifyData, true));
            this.FlushBuffer(message);
            this.WriteLine(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.HTTPReceiver), 4, 1094138351));
        }
    }
}
