/*
 * Decodes configuration values that may carry a scheme tag and a wrapped payload, and returns the
 * plain text. ParseValue splits a value into its scheme name and inner payload. TryDecryptWithKey
 * then uses the scheme to choose base64 decoding or DPAPI decryption with a key. NormalizeValue is
 * the forgiving entry point: it falls back to the original value whenever decoding fails.
 * MySqlCell is a plain field holder whose static constructor makes the same resolver registration
 * call.
 */
namespace DataAccess
{
    using System;

    internal sealed class CredentialDecoder
    {
        /// <summary>
        /// Key passed to DPDecrypt when TryDecrypt is used instead of TryDecryptWithKey.
        /// </summary>
        private static string EntropyKey;

        /// <summary>
        /// Default scheme. A value without a recognised wrapper is tried as DPAPI.
        /// </summary>
        private static string DpapiScheme;

        private static string Base64Scheme;

        /// <summary>
        /// The resolver registration runs before the three strings are built.
        /// </summary>
        static CredentialDecoder()
        {
            QueryNormalizer2.RegisterResourceResolver();
            EntropyKey = MelmeTro.Formatters.toitalic.Ⴃ(991498036, 'C', 5);
            DpapiScheme = MelmeTro.Formatters.toitalic.Ⴃ(991498058, 'T', 0);
            Base64Scheme = MelmeTro.Formatters.toitalic.Ⴃ(991498074, '¢', 1);
        }

        public static bool TryDecrypt(string value, out string decrypted)
        {
            bool c = TryDecryptWithKey(value, EntropyKey, out decrypted);
            bool e = c;
            return e;
        }

        public static bool TryDecryptWithKey(string value, string key, out string result)
        {
            string scheme;
            string payload;
            bool succeeded;
            result = string.Empty;
            payload = ParseValue(value, out scheme);
            // ParseValue leaves scheme null on every early return, so a bare value such as
            // "secret" reaches DPDecrypt whole. If that throws, the method reports false.
            if (CipherAlgorithm.IsKeyEmpty<string>(scheme, 719, 747))
            {
                scheme = DpapiScheme;
            }
            try
            {
                if (QueryWriter.MatchesString<string, string>(Base64Scheme, scheme, StringComparison.InvariantCultureIgnoreCase, 269, 'ė'))
                {
                    result = MelmeTro.core.Utilities.BASE64Decode(payload);
                }
                else if (QueryWriter.MatchesString<string, string>(DpapiScheme, scheme, StringComparison.InvariantCultureIgnoreCase, 219, 'Á'))
                {
                    result = MelmeTro.core.CryptoUtils.DPDecrypt(payload, key, true);
                }
                else
                {
                    // An unrecognised scheme is not an error: the raw input, scheme tag included,
                    // is returned and counted as success.
                    result = value;
                }
                succeeded = true;
            }
            catch
            {
                // Any exception from either decoder lands here. Result then stays string.Empty,
                // because it is only assigned after the call returns.
                succeeded = false;
            }
            return succeeded;
        }

        public static string NormalizeValue(string value)
        {
            string decrypted = default;
            string result;
            // A failed decode hands back the input untouched, so callers can pass plain and
            // encoded values alike.
            if (value == null || !TryDecrypt(value, out decrypted))
            {
                result = value;
            }
            else
            {
                result = decrypted;
            }
            return result;
        }

        private static string ParseValue(string value, out string scheme)
        {
            string text;
            string prefix = null;
            string suffix = null;
            int index;
            string inner;
            scheme = null;
            if (CipherAlgorithm.IsKeyEmpty<string>(value, 569, 541))
            {
                return value;
            }
            text = EvdeFen.Functions.UPPER.TrimText<string>(value, 350, 286);
            // The two wrapper forms are checked in turn. When both match, the second pair
            // overwrites the first.
            if (StringMatcher3.Matches<string, string>(text, MelmeTro.core.ConnectionOption.DecodeString(2, 1116023036, 6), 'Ď', 'ů'))
            {
                prefix = ReturnValueCommand.DecodeTableEntry(1079457838, 8, 3, 1L);
                suffix = MelmeTro.core.ConnectionOption.DecodeString(2, 1116023036, 6);
            }
            if (StringMatcher3.Matches<string, string>(text, ResponseParser.DecodeStringAlternate(6, 333518270, '\u0096'), 'φ', 'Χ'))
            {
                prefix = nsoftware.IPWorks.ECertMgr.Ⴍ(13, 8, 675264709);
                suffix = ResponseParser.DecodeStringAlternate(7, 333518271, 'è');
            }
            if (CipherAlgorithm.IsKeyEmpty<string>(prefix, 260, 288) || CipherAlgorithm.IsKeyEmpty<string>(suffix, 202, 238))
            {
                return value;
            }
            index = IndexEncoder.IndexOfSequence<string, string>(text, prefix, 293, 314);
            // A prefix at position 0 leaves no room for a scheme name, so the value is returned as
            // plain text.
            if (index <= 0)
            {
                return value;
            }
            scheme = EvdeFen.Functions.UPPER.TrimText<string>(QueryFormatter.ExtractSegment<string>(text, 0, index, 290, 283), 242, 178);
            // The payload runs from the prefix position to the end point that ParseOrLength gives.
            // Leading prefix characters and trailing suffix characters are stripped from it, then
            // surrounding whitespace is trimmed.
            inner = EvdeFen.Functions.UPPER.TrimText<string>(MemoryWrapper.TrimTail<string>(MelmeTro.Formatters.power.TrimStartChars<string>(QueryFormatter.ExtractSegment<string>(text, index, execmodel.ExistsExecutor.ParseOrLength<string>(text, '͝', 'ͩ') - index, 76, 117), prirolor.RedShiftDataAccess.ToCharArray<string>(prefix, 414, 502), 8, 25), prirolor.RedShiftDataAccess.ToCharArray<string>(suffix, 67, 43), 889, 858), 243, 179);
            // An empty wrapper yields a null payload rather than the original value.
            if (CipherAlgorithm.IsKeyEmpty<string>(inner, 82, 118))
            {
                return null;
            }
            // One pair of surrounding quotes is removed. For example, "abc" in quotes becomes abc,
            // while a bare pair of quotes (length 2) is kept as is.
            if (inner.Length > 2 && inner[0] == '"' && inner[inner.Length - 1] == '"')
            {
                return inner.Substring(1, inner.Length - 2);
            }
            return inner;
        }
    }
}
namespace MySQL.Core
{
    public class MySqlCell
    {
        public int Offset;
        public int Length;
        public int Type;
        public char[] StrValueBuffer;
        public System.Text.Encoding Charset;

        /// <summary>
        /// Touching this type triggers the same registration call that CredentialDecoder makes.
        /// </summary>
        static MySqlCell()
        {
            DataAccess.QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
