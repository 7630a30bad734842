/*
 * Turns a parsed text record into attributes on a ConfigNode. ProcessRecord parses the text,
 * checks the root node's name and passes the root to MapNodes. MapNodes filters and renames each
 * child's name, converts its value through ConvertValue, writes it to target and sometimes records
 * an entry in meta. The static fields are filled once by the static constructor and read by every
 * instance.
 */
using System;
using System.Linq;

namespace DataAccess
{
    internal sealed class ResultMapper
    {
        /// <summary>
        /// Child name that MapNodes skips, compared case-insensitively after any normalization.
        /// </summary>
        private static string IgnoredName;
        /// <summary>
        /// 621355968000000000 is the .NET tick count at 1970-01-01; ConvertValue adds parsed
        /// milliseconds to it.
        /// </summary>
        private static long EpochTicks;
        private static string DateMarker;

        static ResultMapper()
        {
            QueryNormalizer2.RegisterResourceResolver();
            IgnoredName = ResponseParser.DecodeStringFromTable(4, 851947977, '¤');
            EpochTicks = 621355968000000000L;
            DateMarker = TDS.Core.TDS_Token.DecodeCachedString(typeof(HttpFileService), 1, 1094182661);
        }

        public void ProcessRecord(ConfigNode target, string text, ConfigNode meta, bool keepNames)
        {
            // Any failure, in parsing or in MapNodes, is replaced by a MIRORELException, so
            // callers see only that type and not the original exception.
            try
            {
                JsonParser parser = new JsonParser(null, new object());
                parser.SetCursorFlag(true);
                parser.AppendSegment(text);
                ParseNode root = (ParseNode)parser.SetFilePath(ResponseParser.DecodeStringAlternate(5, 333515557, 'û'));
                string rootName = root.GetText();
                // A root whose name doesn't match leaves target and meta untouched, with no error.
                if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(rootName, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.RowSortInfo), 6, 1094158593)))
                {
                    MapNodes(target, root, meta, keepNames);
                }
            }
            catch (Exception)
            {
                throw new MelmeTro.MIRORELException(StringResolver.DecodeString(8L, null, 994165466, 0), nsoftware.IPWorks.ECertMgr.DecodeString(12, 8, 675280771));
            }
        }

        private void MapNodes(ConfigNode target, ParseNode parent, ConfigNode meta, bool keepNames)
        {
            MelmeTro.core.j2cs.JavaVector children = (MelmeTro.core.j2cs.JavaVector)parent.ToVector();
            for (int index = 0; index < children.Size(); index++)
            {
                ParseNode child = (ParseNode)children.ElementAt(index);
                string name = child.GetText();
                // When keepNames is false, non-empty names are normalized first, so every
                // comparison below sees the normalized form.
                if (!keepNames && !MelmeTro.core.Utilities.IsNullOrEmpty(name))
                {
                    name = StringConverter2.Normalize(name, 'Ƃ', 'Ƙ');
                }
                if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, IgnoredName))
                {
                    continue;
                }
                // Children with a nonzero size are skipped; only those of size zero become
                // attributes.
                if (child.GetSize() > 0)
                {
                    continue;
                }

                // The value comes from the raw buffer text before any renaming of the name.
                string value = ConvertValue(child.GetBufferText());
                if (SmpSessionTable.KeysEqual(name, ResponseParser.DecodeStringAlternate(0, 333533369, 'A'), 'ĺ', 'Ŕ'))
                {
                    name = TDS.Core.TDS_Token.DecodeCachedString(typeof(QueryParser2), 1, 1094182664);
                }
                else if (SmpSessionTable.KeysEqual(name, nsoftware.IPWorks.ECertMgr.DecodeString(4, 1, 675280465), 'ƫ', 'ǅ'))
                {
                    name = MelmeTro.core.ConnectionOption.DecodeString(2, 1116039186, 8);
                }
                else if (StringMatcher3.Matches(name, ResponseParser.DecodeStringAlternate(7, 333533374, 'ñ'), 'ĥ', 'ń'))
                {
                    continue;
                }

                // Names passing this check are replaced by the Label of the handler found for
                // them.
                if (EvdeFen.Functions.ACOS.Contains(name, ReturnValueCommand.DecodeTableEntry(1079453601, 25, 3, 10L), 'ˑ', 677))
                {
                    ConnectionState2 handler = (ConnectionState2)ConfigParser.FindHandler(name);
                    name = handler.Label;
                }

                target.SetAttribute(name, value);
                // This test uses the unconverted buffer text, and the meta key is built from the
                // final attribute name.
                if (IndexEncoder.IndexOfSequence(name, ResponseParser.DecodeStringFromTable(4, 851956690, '\u0092'), 142, 145) < 0
                    && MelmeTro.core.Utilities.EqualIgnoreCaseInvariant(ResponseParser.DecodeStringFromTable(1, 851952761, 'ì'), child.GetBufferText()))
                {
                    meta.SetValue(QueryPreparationStatement.ConcatenateValues(DaemonDataSourceFactory.ResolveName('Ì', 0, 1485134265, typeof(ValueSet)), name, 930, 948), ReturnValueCommand.DecodeTableEntry(1079452920, 5, 1, 10L));
                }
            }
        }

        private static string ConvertValue(string text)
        {
            string value = text;
            if (value == null)
            {
                return value;
            }

            // A quoted "abc" becomes abc; a lone quote character is kept because the length must
            // exceed one.
            if (value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"')
            {
                value = MelmeTro.core.j2cs.Converter.GetSubstring(value, 1, value.Length - 1);
            }

            int start = IndexEncoder.IndexOfSequence(value, DateMarker, 92, 67);
            if (start <= -1)
            {
                return value;
            }

            // If the closing parenthesis isn't after the marker's start, the text is returned
            // unchanged.
            int end = Sha256Variant.IndexOfChar(value, ')', 547, 597);
            if (end <= start)
            {
                return value;
            }

            value = MelmeTro.core.j2cs.Converter.GetSubstring(value, start + DateMarker.Length, end);
            long ticks = EpochTicks;
            try
            {
                // Each parsed unit is 10000 ticks, so 1000 gives the epoch plus 10,000,000 ticks,
                // one second later. If parsing fails, ticks stays at the epoch and that date is
                // returned.
                ticks += ByteConverter.ParseLongText(value) * 10000L;
            }
            catch (Exception)
            {
            }
            value = new MelmeTro.core.MIRORELDateTime(ticks).ToString();
            return value;
        }
    }
}
