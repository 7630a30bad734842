/*
 * Handles a reply whose text sits in the reader's footer. The code taken from that text is checked
 * against several session conditions. Some codes end handling quietly, and any other code ends in
 * an AppException after the reader and connection state are adjusted. A numeric helper parses
 * non-negative integers in a given radix and turns any failure into an AppException with code 151.
 * A string initializer marks the object complete on empty input, or otherwise splits the value
 * into tokens that fill the proxy user and password.
 */
using System;
using System.IO;
using EvdeFen.Functions;
using MelmeTro.core;
using TDS.Core;
using execmodel;
using nsoftware.IPWorks;

namespace DataAccess
{
    internal partial class ChunkedStreamWriter : SocketTransfer
    {
        #region Méthodes privées

        private void ExecuteCommand()
        {
            // The code extracted here drives every later check, and the same footer is read again
            // further down to build the exception text.
            string code = this.ExtractText(reader.Footer);
            // Two state guards run before the code is inspected: a non-empty Domain with
            // SessionState 3, or a non-empty ProxyHost with cursor state 3, aborts with code 160.
            if (ExistsExecutor.GetLength<string>(Domain, 'î', 'Ú') > 0 && SessionState == 3)
            {
                throw new AppException(160, TDS_Token.DecodeCachedString(typeof(JoinToWhereRewriter), 8, 1094133440));
            }
            if (ExistsExecutor.GetLength<string>(this.ProxyHost, 'ǳ', 'Ǉ') > 0 && Cursor2.GetState() == 3)
            {
                throw new AppException(160, MIMEPart.DecodeText(null, 3, 'ÿ', 278934765));
            }
            // When Label4 is non-empty, the code must equal one expected value; otherwise the
            // message combines the code with a second extraction from the footer and is raised as
            // 151.
            if (ExistsExecutor.GetLength<string>(base.Label4, 'j', '^') > 0
                && !SmpSessionTable.KeysEqual<string, string>(code, DaemonDataSourceFactory.ResolveName('n', 5, 1485169268, typeof(Message2)), 'ɮ', 'Ȁ'))
            {
                string message = MINUTE.ConcatValues<string, string, string, string>(ConnectionOption.DecodeString(1, 1116024023, 3), code, ReturnValueCommand.DecodeTableEntry(1079453767, 31, 0, 11L), this.TryExtractText(reader.Footer), 'ϊ', 'ϖ');
                throw new AppException(151, message);
            }
            // A match on either of these two values counts as success, so the method returns
            // without touching the reader or the connection.
            if (StringMatcher2.Matches<string, string>(code, MIMEPart.DecodeText(null, 1, 'Ï', 278967179), '\u0379', '̙')
                || SmpSessionTable.KeysEqual<string, string>(code, StringResolver.DecodeString(5L, null, 994095050, 2), 'ő', 'Ŀ'))
            {
                return;
            }

            // Closing is the default, and only the branch below can clear it.
            bool closeConnection = true;
            // Position 1 always enters this branch, while position 3 enters only for two specific
            // codes. There Command is reset, and closing is kept only for one code, or for another
            // code when IsBinary is set.
            if (reader.Position == 1
                || (reader.Position == 3
                    && (SmpSessionTable.KeysEqual<string, string>(code, ResponseParser.DecodeStringAlternate(7, 333549461, '@'), '͙', '̷')
                        || SmpSessionTable.KeysEqual<string, string>(code, ECertMgr.DecodeText(4, 1, 675225273), 'Ķ', 'Ř'))))
            {
                Command = ResponseParser.DecodeStringAlternate(6, 333513044, 'À');
                closeConnection = SmpSessionTable.KeysEqual<string, string>(code, ReturnValueCommand.DecodeTableEntry(1079428844, 30, 8, 12L), 'ƞ', 'ǰ')
                    || (SmpSessionTable.KeysEqual<string, string>(code, MIMEPart.DecodeText(null, 5, 'W', 278934842), 'ń', 'Ī') && IsBinary);
            }
            else
            {
                // Any other position is reset to 1 and the buffer emptied, so the next reply
                // starts fresh, and closeConnection stays true.
                reader.Position = 1;
                buffer = DataChannelBase.EmptyBytes;
            }

            if (closeConnection)
            {
                // An IOException from Close is ignored so that the reply error below is still
                // raised, and Next is then cleared.
                if (IsConnected && base.Next != null)
                {
                    try
                    {
                        base.Next.Close();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
                base.Next = null;
            }

            // The detail keeps the footer text that follows its first space, placed between two
            // fixed pieces.
            string detail = string.Concat(ConnectionOption.DecodeString(5, 1116024021, 1), StringDecoder.SubstringFrom(reader.Footer, Sha256Variant.IndexOfChar<string>(reader.Footer, ' ', 431, 473) + 1), TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock9), 8, 1094158630));
            // Every path that reaches here throws: one specific code gets 157 with an extra
            // prefix, and all other codes get 151.
            if (!code.Equals(ReturnValueCommand.DecodeTableEntry(1079428847, 2, 5, 2L)))
            {
                throw new AppException(151, detail);
            }
            throw new AppException(157, ConnectionOption.DecodeString(10, 1116060694, 6) + detail);
        }

        private long ParseLongValue(string value, int radix)
        {
            try
            {
                long result;
                // Radix 10 uses a dedicated parser, and other radixes go through the radix-aware
                // conversion.
                if (radix == 10)
                {
                    result = LongParseTask.ParseLong<string>(value, 475, 501);
                }
                else
                    result = Converter2.ToInt64<string>(value, radix, 690, 'ˇ');
                // A negative result falls through to the same exception as a parse failure, so for
                // example "-5" is rejected and only values of zero or more are returned.
                if (result >= 0L)
                {
                    return result;
                }
            }
            catch (System.Exception)
            {
            }
            throw new AppException(151, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(8, 851932109, 'Ð'), value, DaemonDataSourceFactory.ResolveName('\u0081', 1, 1485174813, typeof(execmodel.Variable)), 'ě', 369));
        }

        private void InitializeFromString(string value)
        {
            // An empty value (length 0) marks the transfer complete and returns without setting
            // the proxy credentials.
            if (ExistsExecutor.GetLength<string>(value, '°', '\u0084') == 0)
            {
                IsComplete = true;
                string text = StringCleaner.Normalize<string>(value, 'Λ', '\u0381');
                if (StringMatcher2.Matches<string, string>(text, ConnectionOption.DecodeString(2, 1116017387, 3), 'Ϸ', 'Η')
                    || StringMatcher2.Matches<string, string>(text, TDS_Token.DecodeCachedString(typeof(CriteriaExecutor.Marker), 8, 1094166771), 'ȍ', 'ɭ'))
                {
                    return;
                }
                return;
            }
            // The first token becomes the user. If the cursor can advance, the next token is the
            // password; otherwise a fixed default is assigned.
            StringResultCursor cursor = new StringResultCursor(value);
            this.ProxyUser = cursor.ReadToken();
            if (cursor.Advance())
            {
                this.ProxyPassword = cursor.ReadToken();
                return;
            }
            this.ProxyPassword = ResponseParser.DecodeStringAlternate(3, 333513041, '$');
        }

        #endregion
    }
}
