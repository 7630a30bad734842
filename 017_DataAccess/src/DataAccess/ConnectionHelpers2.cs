using System;
using System.IO;
using System.Linq;

using DataAccess;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Security.Principal;

namespace DataAccess
{
    internal sealed class ConnectionHelpers2
    {
        /// <summary>
        /// This registers the resource resolver once, before any member of this class runs.
        /// </summary>
        static ConnectionHelpers2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public static Boolean Validate(FileLocator locator)
        {
            Boolean result = false;

            result = locator.IsHidden();

            return result;
        }

        public static string ResolvePath(string root, string relative)
        {
            string result;
            string path;
            string message;
            FileLocator locator;

            path = relative;

            // A flagged path has its leading character dropped, so it is resolved relative to root
            // like any other path.
            if (IsFlagged(path))
            {
                path = StringDecoder.SubstringFrom(path, 1);
            }

            // This appends a separator to root when root ends with the given suffix. The same
            // separator is used later when composing paths.
            if (root.EndsWith(ResponseParser.DecodeStringFromTable(5, 851956691, 'q')))
            {
                root = root + ResponseParser.DecodeStringAlternate(2, 333515554, '\u0013');
            }

            locator = new FileLocator(root, path);
            try
            {
                path = locator.GetFullName();
            }
            catch (IOException ex)
            {
                // Failing to resolve the full name is reported with the same code 2001 as an
                // escape outside root. The original text of relative is kept in the message.
                message = MelmeTro.Formatters.toitalic.DecodeString(991479895, 'H', 0) + relative + MelmeTro.core.ConnectionOption.DecodeString(10, 1116039200, 1) + AppException.GetMessage(ex);
                throw new AppException(2001, message);
            }

            // IsPathUnder returns true when the resolved path is NOT inside root, so reaching the
            // throw means the path escaped the root folder.
            if (IsPathUnder(path, root))
            {
                message = TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.BtLock), 0, 1094152699) + relative + ResponseParser.DecodeStringFromTable(4, 851951374, 'ü');
                throw new AppException(2001, message);
            }

            result = path;

            return result;
        }

        public static Boolean IsPathUnder(string path, string root)
        {
            Boolean result = false;
            // A path shorter than root cannot start with it, so it is reported as outside without
            // normalising.
            if (path.Length < root.Length)
            {
                result = true;
            }
            else
            {
                // Both sides are lower-cased and normalised the same way, so case or dot segments
                // alone cannot make a prefix match.
                path = EscapeArgument(path.ToLower());
                root = EscapeArgument(root.ToLower());
                // The result is negated, so true means outside root and false means under it.
                result = !path.StartsWith(root);
            }

            return result;
        }

        public static Boolean IsFlagged(string path)
        {
            Boolean result;

            if (path.StartsWith(ResponseParser.DecodeStringAlternate(0, 333515552, '\u009F')))
            {
                result = true;
            }
            else
            {
                result = path.StartsWith(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.JsonElement), 1, 1094167590));
            }

            return result;
        }

        public static Boolean CheckAccess(string path)
        {
            Boolean result;
            FileLocator locator = new FileLocator(path);

            if (locator.HasFile())
            {
                result = locator.Exists();
            }
            else
            {
                result = false;
            }
            return result;
        }

        internal static String ComposePath(string root, string path, bool stripLeading)
        {
            string result;

            // When stripLeading is false, a flagged path is returned unchanged and root is
            // ignored.
            if (IsFlagged(path))
            {
                if (!stripLeading)
                {
                    return path;
                }
                path = StringDecoder.SubstringFrom(path, 1);
            }

            // One trailing separator character is removed from root so that the join below does
            // not double it.
            if (root.EndsWith(ResponseParser.DecodeStringAlternate(0, 333515552, '\u0014')) || root.EndsWith(TDS.Core.TDS_Token.DecodeCachedString(typeof(FeedItemPublisher), 2, 1094167589)))
            {
                root = StringDecoder.Substring(root, 0, root.Length - 1);
            }

            result = root + ResponseParser.DecodeStringAlternate(2, 333515554, '\u0004') + path;

            return result;
        }

        internal static String ComposePaths(string root, string[] paths)
        {
            string result;
            int index;
            for (index = 0; index < paths.Length; index++)
            {
                // Each later segment is joined with stripLeading set to true, so a flagged segment
                // is appended under root rather than replacing it.
                root = ComposePath(root, paths[index], true);
            }

            result = root;
            return result;
        }

        internal static String EscapeArgument(string path)
        {
            string[] parts;
            string result;

            int index;
            parts = StringDecoder.SplitString(path, ResponseParser.DecodeStringAlternate(2, 333567144, '8'), false, false);
            for (index = 0; index < parts.Length; index++)
            {
                // Segments matching this token are dropped in place. They are set to null rather
                // than removed, so the indexes stay valid for the look-back below.
                if (parts[index].Equals(TDS.Core.TDS_Token.DecodeCachedString(typeof(HavingClauseRewriter), 3, 1094158637)))
                {
                    parts[index] = null;
                }
                else if (parts[index].Equals(ResponseParser.DecodeStringFromTable(3, 851954058, 'Ñ')))
                {
                    // Segments matching this token remove themselves and the segment before them.
                    // At index 0 there is no earlier segment, so only the token itself is dropped.
                    parts[index] = null;
                    if (index > 0)
                    {
                        // The earlier segment may already be null from a previous step. Nulling it
                        // again changes nothing, so repeated tokens do not reach past the first
                        // blank.
                        parts[index - 1] = null;
                    }
                }
            }

            result = JoinArguments(parts);

            return result;
        }

        internal static String JoinArguments(string[] parts)
        {
            string text, result;
            int index;
            TextBuffer buffer;

            buffer = new TextBuffer();
            for (index = 0; index < parts.Length; index++)
            {
                if (parts[index] != null)
                {
                    // A separator is written before every kept segment, so the output always
                    // starts with it when any segment survives.
                    buffer.Append(ResponseParser.DecodeStringAlternate(7, 333515559, '\u008F'));
                    buffer.Append(parts[index]);
                }
            }
            // When every segment was dropped, or the input was empty, a fixed fallback string is
            // returned instead of an empty one.
            if (buffer.GetLength() == 0)
            {
                text = ResponseParser.DecodeStringAlternate(3, 333515555, 'K');
            }
            else
            {
                text = buffer.ToText();
            }

            result = text;
            return result;
        }

        internal static bool ApplyToPath(string path, ProfileSettings attributes, Int32 version, bool includeOwner)
        {
            Boolean result;

            result = ApplyAccessRules(new FileLocator(path), attributes, version, includeOwner);
            return result;
        }

        internal static bool ApplyAccessRules(FileLocator locator, ProfileSettings attributes, Int32 version, bool includeOwner)
        {
            const System.Int32 FileMode = 420;
            const System.Int32 DirectoryMode = 493;
            System.Int32 mode;

            System.Int64 ticks;
            System.Int32 fraction;

            if (!locator.HasFile())
                return false;

            if (locator.Exists())
            {
                // Only the directory branch sets mode value 2, and only the file branch sets 1.
                // The access bits start from 493 (octal 755) here and from 420 (octal 644) for
                // files.
                attributes.SetModeValue(2);
                mode = DirectoryMode;
                // For protocol versions 3 and below, the type bit 16384 (octal 040000) is ORed
                // into the mode. The file branch uses 32768 (octal 0100000) instead.
                if (version <= 3)
                    mode |= 16384;
            }
            else
            {
                attributes.SetModeValue(1);
                mode = FileMode;
                // Clearing bit 128 (octal 0200) removes the owner write bit, turning 420 into 292.
                if (!locator.IsReadOnly())
                    mode &= -129;
                if (version <= 3)
                    mode |= 32768;
            }

            attributes.SetSlotOffset(locator.Size());
            attributes.SetSize(mode);
            ticks = locator.CreationTicks();
            // fraction is the remainder of ticks modulo 1000 scaled by 1000000, so ticks of 12345
            // give 345 * 1000000 = 345000000. The product can exceed the Int32 range before the
            // cast, so the value can wrap.
            fraction = (int)(ticks % 1000L * 1000000L);

            attributes.SetDelay(ticks);
            attributes.SetLevel(fraction);
            attributes.SetInterval(ticks);

            attributes.SetMode(fraction);
            attributes.SetOffset(ticks);
            attributes.SetDepthValue(fraction);

            // Owner and group are looked up only when the caller asks and DataChannelBase is not
            // initialised. Any failure in the lookup is swallowed, which leaves the name and alias
            // unchanged.
            if (includeOwner && !DataChannelBase.IsInitialized())
            {
                try
                {
                    FileSecurity security = File.GetAccessControl(locator.GetDirectory());
                    IdentityReference owner = security.GetOwner(typeof(SecurityIdentifier));
                    string ownerName = owner.Translate(typeof(NTAccount)).ToString();
                    // The domain prefix is stripped, so only the text after the first separator is
                    // stored.
                    if (ownerName.Contains(TDS.Core.TDS_Token.DecodeCachedString(typeof(SchemaResultSet2), 3, 1094167588)))
                    {
                        ownerName = ownerName.Substring(ownerName.IndexOf(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.DefaultECASTEvents), 3, 1094167588)) + 1);
                    }

                    IdentityReference group = security.GetGroup(typeof(SecurityIdentifier));
                    string groupName = group.Translate(typeof(NTAccount)).ToString();
                    if (groupName.Contains(TDS.Core.TDS_Token.DecodeCachedString(typeof(ServiceConfigurator), 4, 1094167587)))
                    {
                        groupName = groupName.Substring(groupName.IndexOf(TDS.Core.TDS_Token.DecodeCachedString(typeof(SignedMessagePart), 0, 1094167591)) + 1);
                    }

                    attributes.SetName(ownerName);
                    attributes.SetAlias(groupName);
                }
                catch
                {
                }
            }

            return true;
        }

        public static void RecordElapsed(string path, ProfileSettings attributes)
        {
            FileLocator locator = new FileLocator(path);
            Int64 ticks;
            ticks = attributes.GetDelay();
            // This reverses the scaling in ApplyAccessRules by dividing the stored fraction back
            // by 1000000 and adding it to the stored ticks.
            ticks += attributes.GetLevel() / 1000000;

            locator.TrySetCreationTime(ticks);
        }

        public static void WriteEntries(ProfileSettings attributes, string text)
        {
            // Each entry is matched against the keys in order, and the first match wins. Entries
            // that match no key are ignored.
            string[] entries = StringDecoder.SplitString(text, ReturnValueCommand.DecodeTableEntry(1079453879, 29, 6, 7L), true, false);
            System.Int32 index;

            for (index = 0; index < entries.Length; index++)
            {
                QueryParser parser = new QueryParser(entries[index]);

                if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991481737, 'Ï', 2)))
                {
                    attributes.SetLabel(parser.GetSourceValue());
                }
                else if (parser.ContainsValue(DaemonDataSourceFactory.ResolveName('b', 2, 1485147021, typeof(nsoftware.Sys.Internal.Public.Kerberos))))
                {
                    attributes.SetLimit(parser.GetLongLength());
                }
                else if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079316795, 7, 4, 7L)))
                {
                    attributes.SetDepthValue(parser.GetCharCount());
                }
                else if (parser.ContainsValue(ResponseParser.DecodeStringAlternate(7, 333567144, 'r')))
                {
                    attributes.SetLevel(parser.GetCharCount());
                }
                else if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(1, 2, 675196583)))
                {
                    attributes.SetMode(parser.GetCharCount());
                }
                else if (parser.ContainsValue(StringResolver.DecodeString(1L, null, 994102304, 5)))
                {
                    attributes.SetPriority(parser.GetCharCount());
                }
                else if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(10, 0, 675196628)))
                {
                    attributes.SetSlot(parser.GetCharCount());
                }
                else if (parser.ContainsValue(StringResolver.DecodeString(13L, null, 994102363, 3)))
                {
                    attributes.SetTitle(parser.GetSourceValue());
                }
            }
        }

        public static string BuildRecord(ProfileSettings attributes)
        {
            TextBuffer buffer;

            buffer = new TextBuffer();
            buffer.Append(MelmeTro.Formatters.toitalic.DecodeString(991481737, 'Û', 2)).Append(ResponseParser.DecodeStringAlternate(3, 333513744, 'í')).Append(attributes.GetLabel()).Append(ReturnValueCommand.DecodeTableEntry(1079453872, 18, 1, 5L));
            buffer.Append(DaemonDataSourceFactory.ResolveName('E', 2, 1485147021, typeof(ChannelSetup))).Append(ResponseParser.DecodeStringAlternate(6, 333513749, '\u000E')).Append(attributes.GetLimit()).Append(ReturnValueCommand.DecodeTableEntry(1079453877, 18, 4, 6L));
            buffer.Append(ReturnValueCommand.DecodeTableEntry(1079316795, 0, 4, 6L)).Append(ResponseParser.DecodeStringAlternate(1, 333513746, ';')).Append(attributes.GetDepthValue()).Append(ReturnValueCommand.DecodeTableEntry(1079453879, 11, 6, 8L));
            buffer.Append(ResponseParser.DecodeStringAlternate(0, 333567151, '\u0099')).Append(ResponseParser.DecodeStringAlternate(7, 333513748, '\u0014')).Append(attributes.GetLevel()).Append(ReturnValueCommand.DecodeTableEntry(1079453876, 23, 5, 13L));
            buffer.Append(nsoftware.IPWorks.ECertMgr.DecodeString(12, 3, 675196582)).Append(ResponseParser.DecodeStringAlternate(5, 333513750, 'ô')).Append(attributes.GetMode()).Append(ReturnValueCommand.DecodeTableEntry(1079453877, 1, 4, 0L));
            buffer.Append(StringResolver.DecodeString(9L, null, 994102310, 3)).Append(ResponseParser.DecodeStringAlternate(6, 333513749, '\u0007')).Append(attributes.GetPriority()).Append(ReturnValueCommand.DecodeTableEntry(1079453877, 5, 4, 10L));
            buffer.Append(nsoftware.IPWorks.ECertMgr.DecodeString(12, 7, 675196627)).Append(ResponseParser.DecodeStringAlternate(8, 333513755, 'Â')).Append(attributes.GetSlot()).Append(ReturnValueCommand.DecodeTableEntry(1079453876, 2, 5, 1L));
            buffer.Append(StringResolver.DecodeString(7L, null, 994102365, 5)).Append(ResponseParser.DecodeStringAlternate(1, 333513746, '%')).Append(attributes.GetTitle());

            return buffer.ToText();
        }

        public static void CopyNodes(ByteBuffer3 node, ItemList nodes)
        {
            ByteBuffer3 last, current;
            Int32 level;

            // The first node is always appended, whatever its level.
            if (nodes.CountItems() == 0)
            {
                nodes.Add(node);
                return;
            }

            level = node.ReadInt32At(1);

            // Level 2 nodes always go to the end, without any ordering.
            if (level == 2)
            {
                nodes.Add(node);
            }
            else
            {
                last = (ByteBuffer3)nodes.PeekLast();
                // A node with a deeper level than the last node is appended. Otherwise it is
                // inserted right after the nearest earlier node whose level is lower, scanning
                // backwards from the second-to-last node.
                if (last.ReadInt32At(1) < level)
                {
                    nodes.Add(node);
                }
                else
                {
                    System.Int32 index = nodes.CountItems() - 2;

                    while (index >= 0)
                    {
                        current = (ByteBuffer3)nodes.GetValueAt(index);

                        if (current.ReadInt32At(1) < level)
                        {
                            nodes.InsertItem(node, index + 1);
                            break;
                        }
                        else { index--; }
                    }

                    // If no lower-level node exists, the node goes to the front of the list.
                    if (index < 0)
                    {
                        nodes.InsertItem(node, 0);
                    }
                }
            }
        }
    }
}
