/*
 * Carries an integer error code alongside an exception message, and derives codes and texts from
 * any exception. Static helpers read a message, trim it, or map an exception to a code: a
 * CodedException gives its own code, a SocketException its SocketErrorCode, and anything else
 * DefaultErrorCode. The constructors chain down to the three-argument one, which stores the code;
 * the constructors that take only an inner exception fill in the code and text from it through
 * ResolveCode and ResolveText.
 */
using System;

namespace App.Messaging
{
    internal class CodedException : Exception
    {
        public const int UnknownCode = -1;
        /// <summary>
        /// Generic code to handle exceptions if
        /// detail code will not be used.
        /// </summary>
        public const int NoError = 0;
        /// <summary>
        /// Probably a malformed document.
        /// </summary>
        public const int ProtocolErrorCode = 699;
        /// <summary>
        /// Generic code for exceptions that carry no code of their own.
        /// </summary>
        public const int DefaultErrorCode = 700;

        private int code;

        public static string GetMessage(Exception error) {
            return error.Message;
        }

        /// <summary>
        /// When trim is set, strips only space, tab, CR and LF from both ends; for "  hi\n" first
        /// stops at 2 and last at 3, keeping "hi", and an all-whitespace message becomes an empty
        /// string.
        /// </summary>
        public static string GetTrimmedMessage(Exception error, bool trim) {
            string message = CodedException.GetMessage(error);
            if (message != null && trim) {
                int first = 0;
                int last = message.Length - 1;
                while (first <= last) {
                    if (message[first] != ' ' && message[first] != '\t' && message[first] != '\r' && message[first] != '\n')
                        break;
                    first++;
                }
                while (last >= first) {
                    if (message[last] != ' ' && message[last] != '\t' && message[last] != '\r' && message[last] != '\n')
                        break;
                    last--;
                }
                if (first > last)
                    message = "";
                else
                    message = StringUtil2.Substring(message, first, last + 1);
            }
            return message;
        }

        public static int GetErrorCode(Exception error) {
            return CodedException.ResolveCode(error);
        }

        private static int ResolveCode(Exception error) {
            if (error is CodedException)
                return ((CodedException)error).GetCode();
            if (error is System.Net.Sockets.SocketException)
                return (int)((System.Net.Sockets.SocketException)error).SocketErrorCode;
            return CodedException.DefaultErrorCode;
        }

        private static String ResolveText(Exception error) {
            if (error is CodedException)
                return ((CodedException)error).GetText();
            return "System error: " + CodedException.GetMessage(error);
        }

        public CodedException(Exception inner, int errorCode, string message) : base(message, inner) {
            code = errorCode;
        }

        public CodedException(int errorCode, string message) : this(null, errorCode, message) {}

        /// <summary>
        /// Messages given without a code get NoError, which is 0.
        /// </summary>
        public CodedException(string message) : this(NoError, message) {}

        /// <summary>
        /// A null inner matches neither type test in ResolveCode, so it gets DefaultErrorCode 700.
        /// </summary>
        public CodedException(Exception inner, string message) : this(inner, CodedException.ResolveCode(inner), message) {}

        public CodedException(Exception inner) : this(inner, CodedException.ResolveText(inner)) {}

        public virtual int GetCode() {
            return code;
        }

        public virtual string GetText() {
            return Message;
        }
    }
}
