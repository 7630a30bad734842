/*
 * Holds helpers for ChannelSession4 that turn specifications, codes and flags into text.
 * MatchesTypeSpec checks a separated list of key/value entries against a type name and a value
 * name. BuildEscapedText, FormatTypeCode and BuildOutput each fill a fresh ByteBuffer with fixed
 * fragments and return its text. SetCaption sends a caption line through WriteLine only while the
 * session is pending, and the static methods use no session state.
 */
namespace DataAccess
{
    internal sealed partial class ChannelSession4
    {
        /// <summary>
        /// Returns true only when some entry satisfies the type rule and some entry satisfies the
        /// value rule. The two need not be the same entry, because each flag stays set once raised.
        /// If the split yields no entries, the loop never runs and the result is false.
        /// </summary>
        internal static bool MatchesTypeSpec(string spec, string typeName, string valueName)
        {
            // The direct cast expects a string array; a different return type would throw here
            // rather than give null.
            string[] entries = (string[])ByteConverter.SplitTextFull(spec, nsoftware.IPWorks.ECertMgr.Ⴍ(13, 4, 675265678), true, true);
            bool typeMatched = false;
            bool valueMatched = false;
            for (int index = 0; index < entries.Length; index++)
            {
                string[] pair = ByteConverter.SplitTextFull(entries[index], MelmeTro.core.ConnectionOption.DecodeString(1, 1116017351, 4), true, true) as string[];
                // Entries that do not split into exactly two parts are ignored instead of failing
                // the whole match. This covers both a missing separator and more than one
                // separator.
                if (pair.Length != 2)
                {
                    continue;
                }

                // Both sides go through TrimText and then ToLowerOrFullPath before any comparison.
                // The constants and the names below are therefore compared against the processed
                // text, not the raw entry.
                string key = StringConverter2.ToLowerOrFullPath<string>(EvdeFen.Functions.UPPER.TrimText<string>(pair[0], 749, 685), '<', '&') as string;
                string value = StringConverter2.ToLowerOrFullPath<string>(EvdeFen.Functions.UPPER.TrimText<string>(pair[1], 744, 680), 'ȗ', 'ȍ') as string;

                // Once a type match is found, later entries skip this chain, so only the first
                // qualifying entry counts.
                if (!typeMatched)
                {
                    // Each of the first seven branches needs the key to equal both a listed
                    // constant and typeName. A key naming a listed constant that differs from
                    // typeName falls through to the next branch.
                    if (SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringFromTable(3, 851951739, 'î'), 'đ', 'ſ')
                        && SmpSessionTable.KeysEqual<string, string>(key, typeName, 'Ȯ', 'ɀ'))
                    {
                        typeMatched = true;
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(key, StringResolver.DecodeString(11L, null, 994177133, 3), 'Ĺ', 'ŗ')
                        && SmpSessionTable.KeysEqual<string, string>(key, typeName, '͓', '̽'))
                    {
                        typeMatched = true;
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(key, TDS.Core.TDS_Token.DecodeCachedString(typeof(ResultSetExporter), 6, 1094184772), '\u0017', 'y')
                        && SmpSessionTable.KeysEqual<string, string>(key, typeName, 'υ', 'Ϋ'))
                    {
                        typeMatched = true;
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(key, StringResolver.DecodeString(4L, null, 994140037, 6), 'ʥ', 'ˋ')
                        && SmpSessionTable.KeysEqual<string, string>(key, typeName, 'ʩ', 'ˇ'))
                    {
                        typeMatched = true;
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.core.ConnectionOption.DecodeString(2, 1116046144, 5), '\r', 'c')
                        && SmpSessionTable.KeysEqual<string, string>(key, typeName, 'ʓ', '˽'))
                    {
                        typeMatched = true;
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(key, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.CustomizedSchemaDataContext), 0, 1094128606), 'Ä', 'ª')
                        && SmpSessionTable.KeysEqual<string, string>(key, typeName, '\u038D', 'ϣ'))
                    {
                        typeMatched = true;
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'R', 278921297), 'Ω', 'χ')
                        && SmpSessionTable.KeysEqual<string, string>(key, typeName, '-', 'C'))
                    {
                        typeMatched = true;
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(key, StringResolver.DecodeString(8L, null, 994155798, 0), 'Ɇ', 'Ȩ'))
                    {
                        typeMatched = true;
                    }
                }

                if (!valueMatched)
                {
                    // The value chain follows the same pattern: the value must equal both a
                    // constant and valueName.
                    if (SmpSessionTable.KeysEqual<string, string>(value, ResponseParser.DecodeStringFromTable(0, 851950545, '\u0081'), '\u0099', '÷')
                        && SmpSessionTable.KeysEqual<string, string>(value, valueName, 'ö', '\u0098'))
                    {
                        valueMatched = true;
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(value, ResponseParser.DecodeStringFromTable(8, 851927025, '('), 'Ϟ', 'ΰ')
                        && SmpSessionTable.KeysEqual<string, string>(value, valueName, 'ü', '\u0092'))
                    {
                        valueMatched = true;
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(value, ResponseParser.DecodeStringFromTable(0, 851927031, 'K'), 'μ', 'ϒ')
                        && SmpSessionTable.KeysEqual<string, string>(value, valueName, 'ƾ', 'ǐ'))
                    {
                        valueMatched = true;
                    }
                    else if (value.Equals(MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'Ð', 278923523)) && value.Equals(valueName))
                    {
                        valueMatched = true;
                    }
                    else if (value.Equals(StringResolver.DecodeString(15L, null, 994155792, 6)))
                    {
                        valueMatched = true;
                    }
                }

                // Stops scanning as soon as both rules are met, so later entries are never parsed.
                if (typeMatched && valueMatched)
                {
                    break;
                }
            }

            return typeMatched && valueMatched;
        }

        /// <summary>
        /// Writes a fixed prefix, then each resolved code with a separator between neighbours. For
        /// example, codes {a, b, c} give prefix + R(a) + sep + R(b) + sep + R(c). An empty array
        /// returns just the prefix.
        /// </summary>
        internal static string BuildEscapedText(int[] codes)
        {
            MelmeTro.core.j2cs.ByteBuffer buffer = new MelmeTro.core.j2cs.ByteBuffer();
            buffer.Append(ResponseParser.DecodeStringFromTable(7, 851932899, 'N'));
            for (int index = 0; index < codes.Length; index++)
            {
                // The separator goes before every element except the first, so the text has no
                // leading or trailing separator.
                if (index > 0)
                {
                    buffer.Append(MelmeTro.Formatters.toitalic.Ⴃ(991522211, '#', 1));
                }
                buffer.Append(CacheEntry.ResolveString(codes[index]));
            }
            return (string)ObjectHelper.ToText<object>(buffer, 90, 'm');
        }

        /// <summary>
        /// Writes a prefix, then one fragment chosen by the code. Codes 768 to 771 each get a fixed
        /// text, and any other code goes to the default branch.
        /// </summary>
        internal static string FormatTypeCode(int code)
        {
            MelmeTro.core.j2cs.ByteBuffer buffer = new MelmeTro.core.j2cs.ByteBuffer();
            buffer.Append(MelmeTro.Formatters.toitalic.Ⴃ(991522234, 'ë', 6));
            switch (code)
            {
                case 768:
                    buffer.Append(ResponseParser.DecodeStringFromTable(5, 851932801, '·'));
                    break;
                case 769:
                    buffer.Append(ResponseParser.DecodeStringFromTable(6, 851932811, ' '));
                    break;
                case 770:
                    buffer.Append(StringResolver.DecodeString(9L, null, 994091926, 4));
                    break;
                case 771:
                    buffer.Append(MelmeTro.Formatters.toitalic.Ⴃ(991522630, 'Ý', 3));
                    break;
                // The switch matches the full code, but the version check sees only its low 16
                // bits cast to short. For example, 66304 (0x10300) skips case 768, yet its low
                // bits 768 are what IsSupportedVersion receives. A code of 0x1FFFF arrives there
                // as -1.
                default:
                    if (CryptoKeyStore.IsSupportedVersion((short)(code & 65535)))
                    {
                        buffer.Append(StringResolver.DecodeString(13L, null, 994092073, 0));
                    }
                    else
                    {
                        // Codes that fail the check are written as a fixed text, then the numeric
                        // code, then another fixed text, so the raw number appears in the output.
                        buffer.Append(SqlExpression2.JoinStrings<object, object, object>(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.CreateSchemaBase), 0, 1094132388), (object)code, MelmeTro.core.ConnectionOption.DecodeString(15, 1116023032, 2), 557, 570));
                    }
                    break;
            }
            return ObjectHelper.ToText<object>(buffer, 933, 'Β') as string;
        }

        /// <summary>
        /// Appends one fragment for each flag that is set, always in the order E, D, C, B, A, after
        /// a fixed prefix. With no flags set, only the prefix is returned.
        /// </summary>
        internal string BuildOutput()
        {
            MelmeTro.core.j2cs.ByteBuffer buffer = new MelmeTro.core.j2cs.ByteBuffer();
            buffer.Append(MelmeTro.core.ConnectionOption.DecodeString(13, 1116059709, 6));
            if (HasFlagE())
            {
                buffer.Append(MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'ô', 278936915));
            }
            if (HasFlagD())
            {
                buffer.Append(ResponseParser.DecodeStringFromTable(8, 851932823, 'Ô'));
            }
            if (HasFlagC())
            {
                buffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.XmlStreamCore), 3, 1094138123));
            }
            if (HasFlagB())
            {
                buffer.Append(StringResolver.DecodeString(1L, null, 994092066, 0));
            }
            if (HasFlagA())
            {
                buffer.Append(ResponseParser.DecodeStringFromTable(5, 851932801, '\u000F'));
            }
            return ObjectHelper.ToText<object>(buffer, 198, 'ñ') as string;
        }

        /// <summary>
        /// When IsPending is false, nothing is written and the caption is not kept anywhere.
        /// </summary>
        internal void SetCaption(string caption)
        {
            if (IsPending)
            {
                // The line written is a fixed text joined with the caption as given.
                this.WriteLine(QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(0L, null, 994161680, 6), caption, 915, 901));
            }
        }
    }
}
