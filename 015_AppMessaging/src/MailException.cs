/*
 * Defines the messaging exception type, which carries an integer error code next to its message.
 * The code comes from the caller, from a wrapped MailException, from a wrapped SocketException's
 * SocketErrorCode, or falls back to SystemError. The static helpers read a code or a message from
 * any Exception, and the constructors use them when wrapping an inner exception.
 */
using System;
using System.Net.Sockets;

namespace App.Messaging
{
    #region
    sealed class MailException : Exception
    {
        #region Declarations
        public const int UnknownCode = -1;

        public const int NoneCode = 0;


        public const int InvalidArgument = 699;


        /// <summary>
        /// ResolveErrorCode returns this for any exception that is neither a MailException nor a
        /// SocketException. That includes null, since both is checks fail on null.
        /// </summary>
        public const int SystemError = 700;

        private int errorCode;
        #endregion
        #region Static Methods

        public static string GetMessage(Exception exception)
        {
            return exception.Message;
        }

        /// <summary>
        /// Strips spaces, tabs, CR and LF from both ends by moving two indexes inward. For example,
        /// "  Timeout\r\n" gives "Timeout", and an all-whitespace message gives "". When trim is
        /// false, or the message is null, the message comes back unchanged.
        /// </summary>
        public static string GetTrimmedMessage(Exception exception, bool trim)
        {
            string message = GetMessage(exception);
            if (message != null & trim)
            {
                int start = 0;
                int end = message.Length - 1;
                while (start <= end && (message[start] == ' ' || message[start] == '\t' || message[start] == '\r' || message[start] == '\n'))
                {
                    start++;
                }

                while (start <= end && (message[end] == ' ' || message[end] == '\t' || message[end] == '\r' || message[end] == '\n'))
                {
                    end--;
                }

                if (start > end)
                {
                    message = "";
                }
                else
                {
                    message = StringHelper.Substring(message, start, end + 1);
                }
            }

            return message;
        }

        public static int GetErrorCode(Exception exception)
        {
            return ResolveErrorCode(exception);
        }

        private static int ResolveErrorCode(Exception exception)
        {
            if (exception is MailException)
            {
                return ((MailException)exception).ErrorCodeValue();
            }

            if (exception is SocketException)
            {
                return (int)((SocketException)exception).SocketErrorCode;
            }

            return SystemError;
        }

        private static string BuildDescription(Exception exception)
        {
            if (exception is MailException)
            {
                return ((MailException)exception).GetDescription();
            }

            return "System error: " + GetMessage(exception);
        }
        #endregion
        #region Methods
        public MailException(Exception inner, int code, string message) : base(message, inner)
        {
            errorCode = code;
        }

        public MailException(int code, string message) : this(null, code, message)
        {
        }

        /// <summary>
        /// Uses code 0, the same value as NoneCode.
        /// </summary>
        public MailException(string message) : this(0, message)
        {
        }

        /// <summary>
        /// Takes the code from the inner exception, so wrapping a MailException keeps its code and
        /// wrapping a SocketException uses its SocketErrorCode.
        /// </summary>
        public MailException(Exception inner, string message) : this(inner, ResolveErrorCode(inner), message)
        {
        }

        /// <summary>
        /// Also takes the message from the inner exception: a MailException's own message, or
        /// "System error: " plus the message of any other exception.
        /// </summary>
        public MailException(Exception inner) : this(inner, BuildDescription(inner))
        {
        }

        public int ErrorCodeValue()
        {
            return errorCode;
        }

        public string GetDescription()
        {
            return Message;
        }
        #endregion
    }
    #endregion
}
