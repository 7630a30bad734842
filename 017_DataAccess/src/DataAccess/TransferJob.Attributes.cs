/*
 * Builds, sends and reads the protocol packets that a transfer job uses to describe, resolve and
 * validate remote paths, and carries local helpers for file timestamps, date-based names and byte
 * pattern replacement. Request builders pick a packet code from Level, write strings using
 * GetServerName, and pass the packet to ExecuteLocked with an expected reply code. After each
 * exchange, state2.Length == 2 is checked: FormatValue throws, and TryValidate returns false.
 * Recoverable failures go to FireError with code 1100 and the method carries on, while protocol
 * rejections throw AppException.
 */
namespace DataAccess
{
    internal sealed partial class TransferJob : MessageBuilder3
    {
        private ByteBuffer3 CreateCommand(SessionState2 session)
        {
            object packet = null;
            try
            {
                // At Level 4 and above the request names the target by the session's handle under
                // code 10; below that it sends a path built from state2.Tag and state2.Title under
                // code 9.
                if (Level >= 4)
                {
                    packet = this.CreatePacket2((byte)10);
                    (packet as ByteBuffer3).WriteBlob(session.GetHandle());
                }
                else
                {
                    object path = this.BuildValue(this.state2.Tag, this.state2.Title);
                    packet = this.CreatePacket2((byte)9);
                    (packet as ByteBuffer3).WriteStrings(path as string, this.GetServerName());
                }
                // The local file's creation, last-write and last-access ticks fill the settings
                // under flag value 56, and ReadFields then applies them to the packet for the
                // current Level.
                object settings = new ProfileSettings();
                var file = new FileLocator(session.GetLocalPath());
                (settings as ProfileSettings).SetFlags(56);
                (settings as ProfileSettings).SetDelay((file as FileLocator).CreationTicks());
                (settings as ProfileSettings).SetOffset((file as FileLocator).LastWriteTicks());
                (settings as ProfileSettings).SetInterval((file as FileLocator).LastAccessTicks());
                (settings as ProfileSettings).ReadFields((ByteBuffer3)packet, Level);
            }
            catch (System.Exception error)
            {
                // Any failure while building is reported rather than thrown, so the caller still
                // gets whatever packet was created, which is null if CreatePacket2 itself failed.
                FireError(1100, ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(10L, null, 994101800, 8), AppException.GetMessage(error), MelmeTro.core.ConnectionOption.DecodeString(14, 1116023034, 0), 'Υ', 975));
            }
            return packet as ByteBuffer3;
        }
        private void Close22()
        {
            // Unauthenticated jobs have nothing to release, so the method returns before the
            // Payload calls run.
            if (!this.state2.IsAuthenticated)
            {
                return;
            }
            object lockObject;
            // The Payload reference is kept in lockObject so that the finally block calls Release
            // on the same object even if Payload changes in between.
            QueryParser3.Release<object>(lockObject = Payload, 595, 631);
            try
            {
                NetworkUtilities.ApplySetting(Payload, 0);
                // When isDirty2 is set, the error is thrown inside the try, so the finally Release
                // still runs before it reaches the caller.
                if (isDirty2)
                {
                    throw new AppException(301, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.IEDSAEvents), 7, 1094123772));
                }
            }
            finally
            {
                QueryParser3.Release<object>(lockObject, 299, 270);
            }
        }
        private string FormatValue(string path)
        {
            object packet = this.CreatePacket2((byte)16);
            (packet as ByteBuffer3).WriteStrings(path, this.GetServerName());
            // The mode byte goes into the packet only for modes 2 and 3, and other modes send just
            // the path and server name.
            if (mode == 2 || mode == 3) (packet as ByteBuffer3).WriteByte((byte)mode);
            object reply = this.ExecuteLocked((ByteBuffer3)packet, 104, 2, MelmeTro.Formatters.toitalic.DecodeString(991480015, 'o', 5));
            // A reply that leaves state2.Length at 2 counts as a rejection, and the thrown message
            // includes the requested path.
            if (this.state2.Length == 2)
            {
                object message = ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(7L, null, 994101883, 6), path, ReturnValueCommand.DecodeTableEntry(1079320389, 12, 5, 7L), 'Ɔ', 492);
                throw new AppException(1106, message as string);
            }
            (reply as ByteBuffer3).ReadInt32();
            path = ((ByteBuffer3)reply).ReadEncodedString(this.GetServerName());
            // When StringMatcher3.Matches fails for the returned path and
            // KeywordCatalog.SeparatorText, that text is appended to the path before it is
            // returned.
            if (!StringMatcher3.Matches<string, string>(path, KeywordCatalog.SeparatorText, 'ͮ', '̏'))
            {
                path = QueryPreparationStatement.ConcatenateValues<string, string>(path, KeywordCatalog.SeparatorText, 472, 462);
            }
            return path;
        }
        public bool IsValid()
        {
            bool result = this.TryValidate(this.state2.Title);
            return result;
        }
        public bool TryValidate(string path)
        {
            // Without a complete state no request is sent, and the answer is false.
            if (!this.IsStateComplete())
            {
                return false;
            }
            // When StringMatcher3.Matches fails for the path and ReadLabel(), the path is combined
            // with state2.Tag through BuildValue before it is sent.
            if (!StringMatcher3.Matches<string, string>(path, this.ReadLabel(), '\u001B', '{'))
            {
                path = this.BuildValue(this.state2.Tag, path);
            }
            object packet = this.CreatePacket2((byte)17);
            ((ByteBuffer3)packet).WriteStrings(path, this.GetServerName());
            // At Level 4 and above the code-17 request carries an extra zero 32-bit field after
            // the strings.
            if (Level >= 4) (packet as ByteBuffer3).WriteInt32(0);
            object reply = this.ExecuteLocked(packet as ByteBuffer3, 105, 2, nsoftware.IPWorks.ECertMgr.DecodeString(2, 1, 675196151));
            // Status 101 means valid unless state2.Length is 2, status 105 also means valid, and
            // any other status gives false.
            if (ChannelStream.ReadStatusCode((ByteBuffer3)reply) == 101)
            {
                return !(this.state2.Length == 2);
            }
            return ChannelStream.ReadStatusCode(reply as ByteBuffer3) == 105;
        }
        public ProfileSettings GetCursor()
        {
            // The cursor is filled on first use by raising command 13, and null is still returned
            // if that command leaves it unset.
            if (cursor == null) this.RaiseCommand(13);
            object result = this.cursor;
            return result as ProfileSettings;
        }
        public void SetCursor(ProfileSettings value) => cursor = value;
        private string BuildKey(long ticks, string format)
        {
            object now = new DateValue(), date = new DateValue(ticks);
            string result;
            // A non-empty cachedName takes precedence over the format argument, and only when both
            // are empty is a built-in format chosen.
            if (execmodel.ExistsExecutor.GetLength<string>(cachedName, 'c', 'W') > 0)
            {
                result = ((DateValue)date).FormatAs(cachedName);
            }
            else if (format != null && execmodel.ExistsExecutor.GetLength<string>(format, '¢', '\u0096') > 0)
            {
                result = (date as DateValue).FormatAs(format);
            }
            else if (((DateValue)date).GetMonth() >= ((DateValue)now).GetMonth())
            {
                result = ((DateValue)date).FormatAs(TDS.Core.TDS_Token.DecodeCachedString(typeof(QueryColumnBuilder), 3, 1094168543));
            }
            else
            {
                result = (date as DateValue).FormatAs(TDS.Core.TDS_Token.DecodeCachedString(typeof(ResourceMarker), 1, 1094156248));
            }
            return result;
        }
        /// <summary>
        /// Bytes are copied to output one at a time, and each complete match of pattern is written
        /// as replacement and skipped whole. With source "abcab", pattern "ab" and replacement "X",
        /// the output is "XcX".
        /// </summary>
        private static void ReplacePattern(ByteStream output, byte[] source, byte[] pattern, byte[] replacement)
        {
            int position = 0;
            for (; position < source.Length;)
            {
                bool match = false;
                if (position + pattern.Length <= source.Length)
                {
                    match = true;
                    for (int i = 0; i < pattern.Length; i++)
                    {
                        match = source[position + i] == pattern[i];
                        if (!match) break;
                    }
                }
                if (match)
                {
                    output.Write(replacement);
                    position += pattern.Length;
                }
                else
                {
                    output.Write(source, position, 1);
                    position++;
                }
            }
        }
        /// <summary>
        /// Only the first length bytes are scanned, and growth records how much each replacement
        /// changes the size. With source "abab", pattern "b", replacement "cc" and length 4, growth
        /// is 2 and the result is the 6 bytes "accacc".
        /// </summary>
        private static byte[] ReplaceAllBytes(byte[] source, byte[] pattern, byte[] replacement, int length)
        {
            var buffer = new ByteBuffer7();
            var position = 0;
            var growth = 0;
            for (; position < length;)
            {
                var match = false;
                if (position + pattern.Length <= source.Length)
                {
                    match = true;
                    for (int i = 0; i < pattern.Length; i++)
                    {
                        match = source[position + i] == pattern[i];
                        if (!match) break;
                    }
                }
                if (match)
                {
                    for (int i = 0; i < replacement.Length; i++) buffer.WriteByte(replacement[i]);
                    growth += replacement.Length - pattern.Length;
                    position += pattern.Length;
                }
                else
                {
                    buffer.WriteByte(source[position]);
                    position++;
                }
            }
            // The result array is sized length plus growth, and exactly that many bytes are copied
            // from the buffer.
            var result = new byte[length + growth];
            TimeHelper.CopyBlock(buffer.ToArray(), 0, result, 0, result.Length);
            return result;
        }
        private bool HasStringValues()
        {
            object first = this.ReadStoredValueB();
            object second = this.ReadStoredValueA();
            // Both stored values have to be non-empty strings, and the method returns true only
            // when KeysEqual also reports them as different.
            if (!(first is string) || execmodel.ExistsExecutor.GetLength<string>((string)first, 'R', 'f') <= 0)
            {
                return false;
            }
            if (!(second is string) || execmodel.ExistsExecutor.GetLength<string>(second as string, 'ʧ', 'ʓ') <= 0)
            {
                return false;
            }
            return !SmpSessionTable.KeysEqual<string, string>((string)first, second as string, 'ȕ', 'ɻ');
        }
        private void SetOffsets(string path, long creationTicks, long lastWriteTicks, long lastAccessTicks)
        {
            object file = new FileLocator(path);
            // Each timestamp is applied only when its ticks are positive, so zero leaves that time
            // unchanged.
            if (creationTicks > 0L)
            {
                try
                {
                    ((FileLocator)file).TrySetCreationTime(creationTicks);
                }
                catch (System.Exception)
                {
                    // A failure to set one timestamp is reported under code 1100 with the path,
                    // and the remaining timestamps are still attempted.
                    FireError(1100, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(4, 333567242, '$'), path, MelmeTro.core.ConnectionOption.DecodeString(14, 1116023032, 2), 'Ş', 308));
                }
            }
            if (lastWriteTicks > 0L)
            {
                try
                {
                    (file as FileLocator).TrySetLastWriteTime(lastWriteTicks);
                }
                catch (System.Exception)
                {
                    FireError(1100, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 6, '\u0095', 279020802), path, MelmeTro.core.ConnectionOption.DecodeString(1, 1116023033, 3), 'ī', 321));
                }
            }
            if (lastAccessTicks > 0L)
            {
                try
                {
                    ((FileLocator)file).TrySetLastAccessTime(lastAccessTicks);
                }
                catch (System.Exception)
                {
                    FireError(1100, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079320434, 30, 8, 0L), path, MelmeTro.core.ConnectionOption.DecodeString(0, 1116023034, 0), 'à', 138));
                }
            }
        }
    }
}
