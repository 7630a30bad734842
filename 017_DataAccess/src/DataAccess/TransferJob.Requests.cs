/*
 * Lists and opens remote files by exchanging numbered request packets and reading the replies.
 * ExecuteQuery opens a handle for the directory in state2.Tag through PrepareStatement, then keeps
 * requesting batches of entries until a reply with code 101 arrives. Each entry whose name passes
 * the Title filter goes to HandleDirList. ReleaseBuffer always runs afterwards to hand back and
 * clear the handle stored in buffer2. BuildQuery sends an open request whose flag word depends on
 * state2.Mode, Level and offset, and returns a SessionState2 holding the reply's handle bytes.
 */
namespace DataAccess
{
    internal sealed partial class TransferJob : MessageBuilder3
    {
        /// <summary>
        /// Sends packet type 11 with the path and stores the prefixed byte block from the reply in
        /// buffer2. ExecuteQuery then sends that handle back in each listing request.
        /// </summary>
        private void PrepareStatement(string path)
        {
            ByteBuffer3 request = this.CreatePacket2((byte)11) as ByteBuffer3;
            request.WriteStrings(path, this.GetCharset());
            ByteBuffer3 reply = this.ExecuteLocked(request, 102, 0, MelmeTro.Formatters.toitalic.DecodeString(991479969, '\u009A', 3)) as ByteBuffer3;
            this.buffer2 = reply.ReadPrefixedBytes();
        }

        /// <summary>
        /// Passes the current handle to WriteBytes6 and resets buffer2 to the shared empty array,
        /// so a later call cannot reuse a handle that was already passed on.
        /// </summary>
        private void ReleaseBuffer()
        {
            this.WriteBytes6(this.buffer2);
            this.buffer2 = DataChannelBase.EmptyBytes;
        }

        /// <summary>
        /// A null or empty Tag is rejected with error 1106 before any packet is sent.
        /// </summary>
        private void ExecuteQuery()
        {
            NextMonthRange2.ClearList<System.Collections.ArrayList>(this.state2.Algorithm, 'ε', 964);
            if (this.state2.Tag == null || execmodel.ExistsExecutor.GetLength<string>(this.state2.Tag, '˱', '˅') == 0)
            {
                throw new AppException(1106, nsoftware.IPWorks.ECertMgr.DecodeString(15, 3, 675196131));
            }

            this.PrepareStatement(this.state2.Tag);
            bool done = false;
            try
            {
                this.NotifyStartTransfer(1, ResponseParser.DecodeStringAlternate(8, 333513050, '¬'), this.state2.Tag);
                // Each pass sends packet type 12 carrying the handle. A reply with code 104 holds
                // a count followed by that many entries. Code 101 ends the loop. Any other code
                // sends the request again.
                while (!done)
                {
                    this.Close22();
                    ByteBuffer3 request = this.CreatePacket2((byte)12) as ByteBuffer3;
                    request.WriteBlob(this.buffer2);
                    ByteBuffer3 reply = this.ExecuteLocked(request, 104, 1, nsoftware.IPWorks.ECertMgr.DecodeString(11, 3, 675196716)) as ByteBuffer3;

                    if (ChannelStream.ReadStatusCode(reply) == 104)
                    {
                        int count = reply.ReadInt32();
                        for (int index = 0; index < count; index++)
                        {
                            string fileName = reply.ReadEncodedString(this.GetCharset());
                            string longName = fileName;
                            // At Level 3 or below, each entry carries a second string after the
                            // file name, and that string becomes the entry's long name. At higher
                            // levels the long name is just the file name.
                            if (this.Level <= 3)
                            {
                                longName = reply.ReadEncodedString(this.GetCharset());
                            }

                            ProfileSettings attributes = new ProfileSettings(reply, this.Level);
                            CultureHelper entry = new CultureHelper(longName, fileName, attributes.IsFlagged, attributes.Offset, this.BuildKey(attributes.Delay, DaemonDataSourceFactory.ResolveName('ï', 5, 1485140354, typeof(MelmeTro.core.DbInfoBase))));

                            bool matched;
                            // With no Title, every entry matches. With Title but an empty
                            // currentPath, Title is one case-insensitive wildcard pattern.
                            // Otherwise Title is split on currentPath, empty pieces are dropped,
                            // and the entry matches if any piece matches. The loop stops at the
                            // first piece that matches.
                            if (this.state2.Title == null || execmodel.ExistsExecutor.GetLength<string>(this.state2.Title, 'ƞ', 'ƪ') == 0)
                            {
                                matched = true;
                            }
                            else if (StringDecoder.IsNullOrEmpty(this.currentPath))
                            {
                                matched = WildcardMatcher.MatchPatternIgnoreCase(fileName, this.state2.Title, this.FileTransfer);
                            }
                            else
                            {
                                string[] patterns = StringDecoder.SplitStringNoEmpty(this.state2.Title, this.currentPath, true) as string[];
                                matched = false;
                                for (int patternIndex = 0; patternIndex < patterns.Length && !matched; patternIndex++)
                                {
                                    matched = WildcardMatcher.MatchPatternIgnoreCase(fileName, patterns[patternIndex], this.FileTransfer);
                                }
                            }

                            if (matched)
                            {
                                this.HandleDirList(entry);
                            }
                        }
                    }
                    else if (ChannelStream.ReadStatusCode(reply) == 101)
                    {
                        done = true;
                    }
                }
            }
            finally
            {
                this.ReleaseBuffer();
            }

            this.NotifyEndTransfer(1, ResponseParser.DecodeStringAlternate(7, 333513045, 'o'), this.state2.Tag);
        }

        /// <summary>
        /// An empty path raises error 1107. A path that does not match ReadLabel() is combined with
        /// state2.Tag to form the path sent in the packet.
        /// </summary>
        private SessionState2 BuildQuery(string path, long offset)
        {
            if (execmodel.ExistsExecutor.GetLength<string>(path, 'Ά', 'β') == 0)
            {
                throw new AppException(1107, MelmeTro.core.ConnectionOption.DecodeString(8, 1116074492, 3));
            }

            string remotePath = path;
            if (!StringMatcher3.Matches<string, string>(remotePath, this.ReadLabel(), 'ī', 'ŋ'))
            {
                remotePath = this.BuildValue(this.state2.Tag, path);
            }

            object existing = null;
            bool skipStat;
            // Existing attributes are fetched only for Mode 3, or for Mode 5 when TryValidate
            // succeeds. OpenReader receives the original path, not remotePath.
            if (this.state2.Mode == 3)
            {
                skipStat = false;
            }
            else if (this.state2.Mode != 5)
            {
                skipStat = true;
            }
            else
            {
                skipStat = !this.TryValidate(path);
            }
            if (!skipStat)
            {
                existing = this.OpenReader(path);
            }

            ByteBuffer3 packet = this.CreatePacket2((byte)3) as ByteBuffer3;
            packet.WriteStrings(remotePath, this.GetCharset());

            int flags = 0;
            int mode = this.state2.Mode;
            // At Level 5 and above an extra Int32 is written before the flag word. Example: Mode
            // 4, Level 4, offset 0, isDirty false gives 2|8|32 = 42. If state2.Version is 1, the
            // block below adds 64, giving 106. At Level 5 with offset 10, the access value is
            // 258|4 = 262.
            if (mode == 3 || mode == 12)
            {
                if (this.Level >= 5)
                {
                    packet.WriteInt32(129);
                }
                flags = this.Level > 4 ? 2 : 1;
            }
            else if (mode == 4)
            {
                if (this.Level < 5)
                {
                    flags = 2;
                    if (offset == 0L)
                    {
                        flags |= 8;
                        flags |= this.isDirty ? 16 : 32;
                    }
                }
                else
                {
                    int access = 258;
                    if (offset > 0L)
                    {
                        access |= 4;
                    }
                    packet.WriteInt32(access);
                    flags = this.isDirty ? 1 : 0;
                }
            }
            else if (mode == 5)
            {
                if (this.Level >= 5)
                {
                    packet.WriteInt32(262);
                }
                flags = this.Level > 4 ? 11 : 14;
            }

            if (this.state2.Version == 1 && this.Level >= 4)
            {
                if (this.Level == 4)
                {
                    flags |= 64;
                }
                else
                {
                    flags |= 32;
                }
            }

            packet.WriteInt32(flags);
            // The attribute block with mode value 1 and flags 0 is added to the packet after the
            // flag word, in the layout chosen by Level.
            ProfileSettings attributes = new ProfileSettings();
            attributes.SetModeValue(1);
            attributes.SetFlags(0);
            attributes.ReadFields(packet, this.Level);
            ByteBuffer3 reply = this.ExecuteLocked(packet, 102, 0, ReturnValueCommand.DecodeTableEntry(1079320332, 25, 7, offset)) as ByteBuffer3;

            SessionState2 handle = new SessionState2(path, reply.ReadPrefixedBytes());
            ProfileSettings existingAttributes = existing as ProfileSettings;
            // In Mode 5, when existing attributes were fetched, the start position is taken from
            // their Offset rather than the caller's offset.
            if (this.state2.Mode == 5 && existingAttributes != null)
            {
                handle.SetPosition(existingAttributes.Offset);
            }
            else
            {
                handle.SetPosition(offset);
            }

            handle.Total = this.state2.Limit;
            // Offset, Delay, Timeout and Interval are copied from the fetched attributes. When
            // nothing was fetched, they keep SessionState2's defaults.
            if (existingAttributes != null)
            {
                handle.SetSize(existingAttributes.Offset);
                handle.SetModifiedTime(existingAttributes.Delay);
                handle.SetTimeout(existingAttributes.Timeout);
                handle.SetInterval(existingAttributes.Interval);
            }
            return handle;
        }

        /// <summary>
        /// Hands the given handle to WriteBytes6. Unlike ReleaseBuffer, it leaves buffer2
        /// unchanged.
        /// </summary>
        private void SetBuffer(byte[] handle)
        {
            this.WriteBytes6(handle);
        }
    }
}
