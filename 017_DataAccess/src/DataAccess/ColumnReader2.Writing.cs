/*
 * Extends ColumnReader2 with write overloads, guard checks and string helpers. The one-, two- and
 * three-argument Write overloads fill the missing slots with null and pass them to the
 * four-argument Write, which calls WriteFields with true. Validate2 and EnsureNotEmpty return when
 * their condition holds and otherwise throw AppException with codes 314 and 315. SetCount passes
 * its count through ApplyLimit to RunPipeline, and BuildKey derives a string from Url.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
#pragma warning disable 1591

namespace DataAccess
{
    internal sealed partial class ColumnReader2 : SocketTransfer
    {
        private void Write(string a, string b, string c, string d)
        {
            // Every Write overload ends here, so unused trailing arguments arrive as null.
            this.WriteFields(a, b, c, d, true);
        }

        internal void Validate2()
        {
            if (state.Verbose)
            {
                return;
            }
            throw new AppException(314, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '«', 278953170));
        }

        private void EnsureNotEmpty()
        {
            // BuildMailboxStatus runs before the length test, so it has already happened when the
            // method then throws.
            BuildMailboxStatus();
            if (execmodel.ExistsExecutor.ParseOrLength<string>(filePath, 'Ī', 'Ğ') != 0)
            {
                return;
            }
            throw new AppException(315, ResponseParser.DecodeStringFromTable(4, 851909522, 'j'));
        }

        public bool IsEmpty()
        {
            // Only zero counts as empty; any other value, negative included, gives false.
            bool isEmpty = state.IdeaCipher == 0;
            return isEmpty;
        }

        private void Write(string a)
        {
            this.Write(a, null, null, null);
        }

        private void Write(string a, string b)
        {
            this.Write(a, b, null, null);
        }

        private void Write(string a, string b, string c)
        {
            this.Write(a, b, c, null);
        }

        public void SetCount(int a)
        {
            this.ApplyLimit(a);
        }

        internal override void UpdateChunkSize()
        {
            ProtocolVersion = 3;
        }

        private string Normalize(string a)
        {
            System.IEquatable<string> result;
            // When the match succeeds the input comes back unchanged; otherwise the result of
            // ConcatOrReplace is returned.
            if (StringMatcher3.Matches<string, string>(a, ReturnValueCommand.DecodeTableEntry(1079457838, 16, 3, 13L), 'c', '\u0003'))
            {
                return a;
            }
            result = ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079457833, 21, 4, 8L), a, MelmeTro.core.ConnectionOption.DecodeString(10, 1116023039, 5), 'ǃ', 425);
            return (string)(object)result;
        }

        private string BuildKey()
        {
            string key;
            // With isEnabled false, or when the searched sequence is absent from Url (index -1),
            // Url is returned as is.
            if (!isEnabled)
            {
                return Url;
            }
            if (IndexEncoder.IndexOfSequence<string, string>(Url, StringResolver.DecodeString(15L, null, 994084176, 5), 514, 541) == -1)
            {
                return Url;
            }
            key = Url;
            if (StringMatcher3.Matches<string, string>(key, MelmeTro.core.ConnectionOption.DecodeString(6, 1116023039, 5), 'ʬ', 'ˍ'))
            {
                // On a match, key becomes a substring from index 0 that is one shorter than the
                // value ParseOrLength returns for it, before the suffix is appended.
                key = StringDecoder.Substring(key, 0, execmodel.ExistsExecutor.ParseOrLength<string>(key, 'Ǽ', 'ǈ') - 1);
            }
            key = key + DaemonDataSourceFactory.ResolveName('7', 4, 1485154416, typeof(EvdeFen.Sql.SQLWarning));
            return key;
        }

        private void ApplyLimit(int a)
        {
            RunPipeline(a, ResponseParser.DecodeStringAlternate(2, 333513040, '\u0089'));
        }
    }
}
