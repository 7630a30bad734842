/*
 * Parses and normalizes identifier-like names. ParseEntry walks a name once, character by
 * character, through a small state machine held in a local state value. Separators ':', '#', '@'
 * and '*' switch its state or set flags on a new ConnectionState2, and it returns null on any
 * character or order it rejects. It then joins the pieces into Label and Target. NormalizeKey
 * lowercases a key that may hold only ASCII letters, digits and '_', and throws on anything else.
 */
namespace DataAccess
{
    using System;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography;
    using System.Security.Policy;
    using System.ServiceProcess;
    using System.Windows.Forms;
    using nsoftware.IPWorksSSH;
    using global::MelmeTro.core.j2cs;
    using global::MelmeTro.core;
    using MelmeTro;

    internal sealed partial class ConfigParser
    {
        /// <summary>
        /// Returns null rather than throwing for any rejected input; callers must check the result.
        /// Unless keepCase is set or the name started with '@', upper-case ASCII letters are
        /// lowered by adding 32.
        /// </summary>
        internal static ConnectionState2 ParseEntry(string name, bool keepCase)
        {
            if (name == null || SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringAlternate(2, 333513040, '\u0080'), 'Ͷ', '̘'))
            {
                return null;
            }

            // Each input character adds at most one character to the buffer, so name.Length is
            // always enough room.
            char[] buffer = new char[name.Length];
            int length = 0;
            ConnectionState2 entry = new ConnectionState2();
            int state = Depth;

            for (int index = 0; index < name.Length; index++)
            {
                char ch = name[index];
                // Only a leading '@' reaches the '@' branch below, so an '@' later in the name is
                // kept as an ordinary character.
                if ((ch >= 'a' && ch <= 'z') || (ch == '@' && index != 0))
                {
                    // After '#', only digits, '_', '-' and '*' pass to the '*' check; a letter
                    // there rejects the whole name.
                    if (state == StateOne)
                    {
                        return null;
                    }
                    buffer[length++] = ch;
                }
                else if (ch >= 'A' && ch <= 'Z')
                {
                    if (state == StateOne)
                    {
                        return null;
                    }
                    buffer[length++] = state == ChunkSize || keepCase ? ch : (char)(ch + 32);
                }
                else if ((ch >= '0' && ch <= '9') || ch == '_' || ch == '-')
                {
                    buffer[length++] = ch;
                }
                else if (ch == '@')
                {
                    state = ChunkSize;
                    // The state is set to ChunkSize, so case is kept and the remaining name is
                    // later resolved through FindHandler.
                    entry.IsQuoted = true;
                }
                else if (ch == ':')
                {
                    if (state != Depth && state != ChunkSize)
                    {
                        return null;
                    }
                    // Text before ':' becomes Suffix, and the buffer restarts for the next part.
                    entry.Suffix = length > 0 ? new string(buffer, 0, length) : null;
                    length = 0;
                    state = StateTwo;
                }
                else if (ch == '#')
                {
                    // '#' is rejected right after a leading '@' with no text, a second time, or
                    // after a '*' has set IsOptional.
                    if ((state == ChunkSize && length == 0) || state == StateOne || entry.IsOptional)
                    {
                        return null;
                    }
                    entry.Prefix = new string(buffer, 0, length);
                    entry.IsEscaped = true;
                    length = 0;
                    state = StateOne;
                }
                else if (ch == '*')
                {
                    if (state == StateOne)
                    {
                        return null;
                    }
                    // '*' is copied into the text; it marks the entry optional only outside the
                    // '@' state.
                    if (state != ChunkSize)
                    {
                        entry.IsOptional = true;
                    }
                    buffer[length++] = ch;
                }
                else
                {
                    return null;
                }
            }

            if (length > 0)
            {
                if (state == ChunkSize)
                {
                    // In the '@' state the collected text must name a known handler, whose Prefix
                    // builds this entry's Prefix.
                    ConnectionState2 handler = FindHandler(new string(buffer, 0, length)) as ConnectionState2;
                    if (handler == null)
                    {
                        return null;
                    }
                    entry.Prefix = SQLBrokerSettingsBuilder.Concat2<object, object>('@', handler.Prefix, '.', 124);
                }
                else if (state != StateOne)
                {
                    entry.Prefix = new string(buffer, 0, length);
                }
                else
                {
                    // Text after '#' is kept as Source and parsed into Index; a zero result or any
                    // parse exception returns null.
                    entry.Source = new string(buffer, 0, length);
                    try
                    {
                        entry.Index = execmodel.ExistsExecutor.ParseOrLength<string>(entry.Source, '̿', '̊');
                        if (entry.Index == 0)
                        {
                            return null;
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }

            // Every accepted entry must end with a Prefix, so input such as "db:" with nothing
            // after the colon is rejected here.
            if (entry.Prefix == null)
            {
                return null;
            }

            ByteBuffer builder = new ByteBuffer((entry.Suffix != null ? entry.Suffix.Length : 0) + entry.Prefix.Length + 2);
            if (entry.Suffix != null)
            {
                builder.Append(entry.Suffix).Append(':');
            }
            builder.Append(entry.Prefix);
            // With no Suffix the Label is just the Prefix; otherwise it is taken from the builder,
            // which now holds "Suffix:Prefix".
            entry.Label = entry.Suffix == null ? entry.Prefix : ObjectHelper.GetValueOr<object>(builder, 550, 'ȑ');
            if (entry.Source != null)
            {
                builder.Append('#').Append(entry.Source);
            }
            // For Suffix "db", Prefix "users" and Source "3", Target becomes "db:users#3".
            entry.Target = builder.ToString();
            return entry;
        }

        /// <summary>
        /// Throws MIRORELException on null, on one fixed rejected key, and on any character outside
        /// A–Z, a–z, 0–9 and '_'; for example "User_ID" gives "user_id", while "a-b" throws.
        /// </summary>
        internal static string NormalizeKey(string key)
        {
            ByteBuffer result = new ByteBuffer();
            if (key == null || SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringAlternate(4, 333513046, '\u009D'), 'Ø', '¶'))
            {
                throw new MIRORELException(ResponseParser.DecodeStringAlternate(4, 333533622, '\u009A'), ResponseParser.DecodeStringFromTable(6, 851948295, '\u008B'));
            }

            for (int index = 0; index < key.Length; index++)
            {
                char ch = key[index];
                if (ch >= 'A' && ch <= 'Z')
                {
                    result.Append((char)(ch + 32));
                }
                else if ((ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') || ch == '_')
                {
                    result.Append(ch);
                }
                else
                {
                    throw new MIRORELException(ResponseParser.DecodeStringAlternate(3, 333533617, 'd'), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079494301, 18, 0, 4L), key, nsoftware.IPWorks.ECertMgr.Ⴍ(12, 4, 675280738), 'ξ', 980));
                }
            }
            return result.ToString();
        }
    }
}
