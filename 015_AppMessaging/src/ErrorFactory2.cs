using System;

namespace App.Messaging
{
    /// <summary>
    /// Builds the provider's errors: a code (the source of the error) and a message whose {0},
    /// {1} ... are filled from the arguments. Without arguments the message is kept as written.
    /// </summary>
    internal static class ErrorFactory2
    {
        public static string Format(string message, params object[] args)
        {
            if (message == null || args == null || args.Length == 0)
            {
                return message ?? "";
            }
            return string.Format(message, args);
        }

        public static string FormatMessage(string message, params object[] args)
        {
            return Format(message, args);
        }

        public static MirorelException Create(string code, string message, params object[] args)
        {
            return new MirorelException(code, Format(message, args));
        }

        public static MirorelException CreateError(string code, string message, params object[] args)
        {
            return Create(code, message, args);
        }

        public static MirorelException CreateException(string code, string message, params object[] args)
        {
            return Create(code, message, args);
        }
    }
}
