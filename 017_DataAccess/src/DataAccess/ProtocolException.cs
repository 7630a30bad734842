using System;
using System.Net.Sockets;

namespace DataAccess
{
    /// <summary>
    /// A failure with a numeric code, raised by the protocol and transfer code. The static helpers
    /// read the message and the code of any exception.
    /// </summary>
    internal class ProtocolException : Exception
    {
        private readonly int code;

        /// <summary>
        /// The message of the exception; for a type initializer failure, the message of its cause.
        /// </summary>
        public static string GetMessage(Exception exception)
        {
            if (exception is TypeInitializationException && exception.InnerException != null)
            {
                return exception.InnerException.Message;
            }
            return exception.Message;
        }

        public static string FormatException(Exception exception)
        {
            return GetMessage(exception);
        }

        public static string FormatMessage(Exception exception)
        {
            return GetMessage(exception);
        }

        public static string GetErrorText(Exception exception)
        {
            return GetMessage(exception);
        }

        /// <summary>
        /// The code of a ProtocolException, the error code of a socket failure, otherwise 700.
        /// </summary>
        public static int GetCodeOf(Exception exception)
        {
            if (exception is ProtocolException)
            {
                return ((ProtocolException)exception).GetCode();
            }
            if (exception is SocketException)
            {
                return ((SocketException)exception).ErrorCode;
            }
            return 700;
        }

        public ProtocolException(Exception innerException, int code, string message)
            : base(message, innerException)
        {
            this.code = code;
        }

        public ProtocolException(int code, string message)
            : this(null, code, message)
        {
        }

        public ProtocolException(string message)
            : this(0, message)
        {
        }

        /// <summary>
        /// Wraps the exception with a message of its own, taking its code as GetCodeOf gives it.
        /// </summary>
        public ProtocolException(Exception innerException, string message)
            : this(innerException, GetCodeOf(innerException), message)
        {
        }

        /// <summary>
        /// Wraps the exception, keeping its message and taking its code as GetCodeOf gives it.
        /// </summary>
        public ProtocolException(Exception innerException)
            : this(innerException, GetCodeOf(innerException), GetMessage(innerException))
        {
        }

        public virtual int GetCode()
        {
            return code;
        }

        public int getCode()
        {
            return GetCode();
        }

        public int GetErrorCode()
        {
            return GetCode();
        }

        public virtual string GetMessageText()
        {
            return Message;
        }

        public string GetErrorMessage()
        {
            return GetMessageText();
        }
    }
}
