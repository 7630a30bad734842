/*
 * Helpers for an HTTP request: they turn a failed request into one of three exception types,
 * gather header values into a table where a repeated key becomes a list, build an encoded query
 * string from a parameter table, copy bytes to fixed sizes, map small integer codes onto
 * categories and hand out wrap-around request ids. HandleRequestException reads the shared context
 * (status code, content type, settings) and the errorHandler field, and writes
 * context.RequestMethod before it throws. AddHeaderValue changes the headerTable field.
 * NextRequestId shares sequenceNumber across all instances under syncLock.
 */
namespace MelmeTro.core {
    using System;
    using System.Collections;
    using System.Net.Sockets;
    using System.Security;

    using nsoftware;
    using nsoftware.IPWorks;

    using MelmeTro;
    using MelmeTro.core;
    using MelmeTro.core.j2cs;

    using DataAccess;
    
    //::::::::::::::::::::::::::::: HTTPRequest ::::::::::::::::::::::::::::::
    public partial class EHttpRequest {
    
        /// <summary>
        /// Never returns normally: every path ends in a throw. The message is taken from
        /// errorHandler first and falls back to the exception's own message when that is null or
        /// empty.
        /// </summary>
        private void HandleRequestException(Exception ex) {
            string unreported_error = null;
            if (errorHandler != null) {
                unreported_error = errorHandler.GetErrorMessages();
            }
            if (Utilities.IsNullOrEmpty(unreported_error)) {
                unreported_error = Utilities.GetExceptionMessage(ex);
            }
            // The fixed-text checks, the 504 check and the IPWorks code checks run only when this
            // setting is on. The first match throws a retry exception labelled with the status
            // code text.
            if (context.Settings.GetRetryCommonErrors()) {
                if (SmpSessionTable.KeysEqual<string, string>(unreported_error, ReturnValueCommand.DecodeTableEntry(1079453101, 31, 7, 5L), 'B', ',')) {
                    // The message argument falls back to the content type only when
                    // unreported_error is still empty after both sources were tried.
                    throw new MIRORELRetryException(SubExpressionWrapper.ToText<object>(context.StatusCode, 'φ', 901), (!(Utilities.IsNullOrEmpty(unreported_error)) ? unreported_error : context.ContentType));
                }
                if (StringMatcher3.ContainsText<string, string>(unreported_error, MelmeTro.Formatters.toitalic.DecodeString(991548025, 'l', 6), 'Ȏ', 'ɮ')) {
                    throw new MIRORELRetryException(SubExpressionWrapper.ToText<object>(context.StatusCode, 'Ư', 492), (!(Utilities.IsNullOrEmpty(unreported_error)) ? unreported_error : context.ContentType));
                }
                if (StringMatcher3.ContainsText<string, string>(unreported_error, ResponseParser.DecodeStringAlternate(3, 333517545, 'Á'), '͎', '̮') || StringMatcher3.ContainsText<string, string>(unreported_error, TDS.Core.TDS_Token.DecodeCachedString(typeof(prirolor.OracleDataAccess), 1, 1094167112), 'ħ', 'Ň')) {
                    throw new MIRORELRetryException(SubExpressionWrapper.ToText<object>(context.StatusCode, 'ʿ', 764), (!(Utilities.IsNullOrEmpty(unreported_error)) ? unreported_error : context.ContentType));
                }
                if (StringMatcher3.ContainsText<string, string>(unreported_error, StringResolver.DecodeString(1L, null, 994164709, 6), '[', ';')) {
                    throw new MIRORELRetryException(SubExpressionWrapper.ToText<object>(context.StatusCode, '˗', 660), (!(Utilities.IsNullOrEmpty(unreported_error)) ? unreported_error : context.ContentType));
                }
                if (EvdeFen.Functions.ACOS.Contains<string, string>(unreported_error, ConnectionOption.DecodeString(9, 1116024093, 1), 'Ź', 269)) {
                    throw new MIRORELRetryException(SubExpressionWrapper.ToText<object>(context.StatusCode, 'Ζ', 981), (!(Utilities.IsNullOrEmpty(unreported_error)) ? unreported_error : context.ContentType));
                }
                // A 504 status is retried whatever the message says.
                if (context.StatusCode == 504) {
                    throw new MIRORELRetryException(SubExpressionWrapper.ToText<object>(context.StatusCode, 'ɯ', 556), (!(Utilities.IsNullOrEmpty(unreported_error)) ? unreported_error : context.ContentType));
                }
                if (ex != null && ex is nsoftware.IPWorks.IPWorksException) {
                    nsoftware.IPWorks.IPWorksException ipworksError = (nsoftware.IPWorks.IPWorksException)ex;
                    // Only these seven IPWorks error codes lead to a retry. Other IPWorks errors
                    // fall through to the platform-error list below.
                    if ((ipworksError.GetCode() == 276) || (ipworksError.GetCode() == 163) || (ipworksError.GetCode() == 10035) || (ipworksError.GetCode() == 10052) || (ipworksError.GetCode() == 10054) || (ipworksError.GetCode() == 10060) || (ipworksError.GetCode() == 32000)) {
                        string retryError = unreported_error;
                        // Fallback order for the retry message: unreported_error, then the content
                        // type unless it matches one fixed value ignoring case, then the exception
                        // message.
                        if (Utilities.IsNullOrEmpty(retryError) && !(Utilities.EqualIgnoreCase(context.ContentType, ReturnValueCommand.DecodeTableEntry(1079453170, 13, 1, 4L)))) {
                            retryError = context.ContentType;
                        }
                        if (Utilities.IsNullOrEmpty(retryError)) {
                            retryError = Utilities.GetExceptionMessage(ex);
                        }
                        throw new MIRORELRetryException(SubExpressionWrapper.ToText<object>(context.StatusCode, 'a', 34), retryError);
                    }
                }
            }
            // These checks run whether or not the common-error setting is on. The setting must
            // hold a string[], because the as-casts below turn any other value into null.
            object retry_codes = context.Settings.GetRetryPlatformErrors();
            for (int i = 0; i < (retry_codes as string[]).Length; i++) {
                object retry_code = (retry_codes as string[])[i];
                if (EvdeFen.Functions.ACOS.Contains<string, string>(unreported_error, retry_code as string, 'Ȧ', 594)) {
                    throw new MIRORELRetryException(SubExpressionWrapper.ToText<object>(context.StatusCode, 'È', 139), unreported_error);
                }
            }
            // The message is stored in context.RequestMethod, and both final throws read it back,
            // using unreported_error when it is empty.
            context.RequestMethod = unreported_error;
            // A 404 gets a MIRORELException with a fixed first argument. Every other unmatched
            // failure becomes a MIRORELOperationException.
            if (context.StatusCode == 404) {
                throw new MIRORELException(ResponseParser.DecodeStringFromTable(2, 851953196, 'i'), (!(Utilities.IsNullOrEmpty(context.RequestMethod)) ? context.RequestMethod : unreported_error));
            }
            throw new MIRORELOperationException((!(Utilities.IsNullOrEmpty(context.RequestMethod)) ? context.RequestMethod : unreported_error));
        }
        
        /// <summary>
        /// Combines val with each non-empty part through ConcatOrReplace, each with its own fixed
        /// second argument, and can append a fixed suffix. It then stores the result under key.
        /// </summary>
        private void AddHeaderValue(string key, string val, string firstPart, string secondPart, string thirdPart, bool appendSuffix) {
            object realValue = val;
            if (!(Utilities.IsNullOrEmpty(firstPart))) {
                realValue = ConditionNormalizer2.ConcatOrReplace<string, string, string>((string)realValue, ResponseParser.DecodeStringAlternate(7, 333513036, '\u009B'), firstPart, 'Ň', 301);
            }
            if (!(Utilities.IsNullOrEmpty(secondPart))) {
                realValue = ConditionNormalizer2.ConcatOrReplace<string, string, string>((string)realValue, DaemonDataSourceFactory.ResolveName(';', 6, 1485138189, typeof(ObjectStack)), secondPart, '̞', 884);
            }
            if (!(Utilities.IsNullOrEmpty(thirdPart))) {
                realValue = ConditionNormalizer2.ConcatOrReplace<string, string, string>((string)realValue, nsoftware.IPWorks.ECertMgr.DecodeString(9, 2, 675261759), thirdPart, '\u0085', 239);
            }
            if (appendSuffix) {
                realValue = QueryPreparationStatement.ConcatenateValues<string, string>((string)realValue, DaemonDataSourceFactory.ResolveName('¶', 5, 1485138298, typeof(BaseHTTPReceiver)), 734, 712);
            }
            // The first value for a key is stored as a plain string. A second one replaces it with
            // a JavaVector holding the old and the new value, and later ones are appended. For
            // example, adding "a", "b" and "c" under one key gives "a", then [a, b], then [a, b,
            // c].
            if (!(ShellChannel.ContainsKeyOf<System.Collections.Hashtable, object>(headerTable, key, 918, 900))) {
                headerTable.Put(key, (string)realValue);
            } else if (headerTable.Get(key) is MelmeTro.core.j2cs.JavaVector) {
                ValueResultSet.AddElement<object, System.Collections.ArrayList>((MelmeTro.core.j2cs.JavaVector)headerTable.Get(key), (string)realValue, 904, 953);
            } else {
                System.Collections.ArrayList value = new MelmeTro.core.j2cs.JavaVector();
                ValueResultSet.AddElement<object, System.Collections.ArrayList>(value as MelmeTro.core.j2cs.JavaVector, (string)headerTable.Get(key), 208, 225);
                ValueResultSet.AddElement<object, System.Collections.ArrayList>(value as MelmeTro.core.j2cs.JavaVector, (string)realValue, 154, 171);
                headerTable.Remove(key);
                headerTable.Put(key, value as MelmeTro.core.j2cs.JavaVector);
            }
        }

        /// <summary>
        /// Joins the pairs in the order the table's key enumeration gives them. Keys are appended
        /// as they are, byte[] values are Base64-encoded and all other values are URL-encoded as
        /// strings. An empty table gives the conversion of an empty buffer.
        /// </summary>
        private static string BuildEncodedQuery(MelmeTro.core.j2cs.JavaHashtable parameters) {
            object buffer;
            buffer = new MelmeTro.core.j2cs.ByteBuffer();
            for (MelmeTro.core.j2cs.JavaEnumeration enumKeys = (MelmeTro.core.j2cs.JavaEnumeration)parameters.Keys(); enumKeys.HasMoreElements();) {
                string key;
                object value;
                key = (string)enumKeys.NextElement();
                value = parameters.Get(key as string);
                // The pair separator goes in only once the buffer holds text, so the result never
                // starts with a separator.
                if ((buffer as MelmeTro.core.j2cs.ByteBuffer).Length > 0) {
                    (buffer as MelmeTro.core.j2cs.ByteBuffer).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(JsonBuilder), 4, 1094166771));
                }
                (buffer as MelmeTro.core.j2cs.ByteBuffer).Append(key as string);
                (buffer as MelmeTro.core.j2cs.ByteBuffer).Append(ResponseParser.DecodeStringAlternate(6, 333513749, '³'));
                // If encoding throws MIRORELOperationException, the key and its separator are
                // already appended, so the pair appears with an empty value.
                try {
                    (buffer as MelmeTro.core.j2cs.ByteBuffer).Append((!((value as byte[]) == null) ? Utilities.BASE64Encode((value as byte[])) : Utilities.UrlEncode(value as string)));
                } catch (MIRORELOperationException) {
                }
            }
            // The buffer is turned into the returned string through ObjectHelper.ConvertToString.
            return (ObjectHelper.ConvertToString<object>(buffer as MelmeTro.core.j2cs.ByteBuffer, 42, '\u001D'));
        }

        /// <summary>
        /// Returns a new array of exactly length bytes holding the first min(length, source.Length)
        /// bytes of source, with the rest left zero. With a 5-byte source, length 3 keeps 3 bytes,
        /// and length 8 copies 5 bytes followed by 3 zero bytes. A negative length makes the array
        /// allocation throw.
        /// </summary>
        private static byte[] CopyToLength(byte[] source, int length) {
            byte[] result = new byte[length];
            int count;
            if (length < source.Length) {
                count = length;
            } else {
                count = source.Length;
            }
            for (int i = 0; i < count; i++) {
                result[i] = source[i];
            }
            return (result);
        }

        /// <summary>
        /// Copies only as many bytes as fit between offset and the end of target. With a 10-byte
        /// target, offset 7 and a 5-byte source, 3 bytes are copied. An offset past the end gives a
        /// negative count, so nothing is copied.
        /// </summary>
        private static void CopyIntoAtOffset(byte[] source, byte[] target, int offset) {
            int count = 0;
            if ((target.Length - offset) < source.Length) {
                count = (target.Length - offset);
            } else {
                count = source.Length;
            }
            for (int i = 0; i < count; i++) {
                target[(offset + i)] = source[i];
            }
        }

        /// <summary>
        /// Maps 1 or less (negatives included) to 0, 2 to 1, 3 to 2 and anything larger to 3.
        /// </summary>
        private static int ResolveCodeCategory(int code) {
            int answer = 0;
            if (code <= 1) {
                answer = 0;
            } else if (code == 2) {
                answer = 1;
            } else if (code == 3) {
                answer = 2;
            } else {
                answer = 3;
            }
            return (answer);
        }

        /// <summary>
        /// Gives status + 1 clamped to the range 1 to 4: 0 or less maps to 1, 1 to 2, 2 to 3 and 3
        /// or more to 4.
        /// </summary>
        private static int ResolveStatusCategory(int status) {
            int result = 0;
            if (status <= 0) {
                result = 1;
            } else if (status == 1) {
                result = 2;
            } else if (status == 2) {
                result = 3;
            } else {
                result = 4;
            }
            return (result);
        }
        
        /// <summary>
        /// Returns the current counter and then advances it under syncLock, so concurrent callers
        /// never get the same value. When 32767 is handed out, the counter resets to 0 and is
        /// incremented at once, so the next id is 1.
        /// </summary>
        private static string NextRequestId() {
            int counter;
            string result;
            lock (syncLock) {
                counter = sequenceNumber;
                if (sequenceNumber >= 32767) {
                    sequenceNumber = 0;
                }
                sequenceNumber++;
                result = SubExpressionWrapper.ToText<object>(counter, 'ʤ', 743);
            }
            return (result);
        }
    }
}
