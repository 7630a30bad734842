/*
 * Turns message keys into display text. The key itself serves as the format string, is swapped for
 * a localized one through the given IKeyComposer only when the current language is not the
 * default, and is then filled with the arguments; the exception builders wrap the result in a
 * MirorelException.
 */
using System;

namespace App.Messaging {

    /// <summary>
    /// Message class
    /// </summary>
    internal class Localizer {
        /// <summary>
        /// Sets the language.
        /// </summary>
        public static void SetLanguage(string langName) {
            lock (currentLanguage) {
                currentLanguage = langName;
            }
        }

        private static string FormatMessage(string format, object[] args)
        {
            string formattedMessage = "";
            if (!StringUtil.IsNullOrEmpty(format))
            {
                formattedMessage = string.Format(format, args);
            }
            return formattedMessage;
        }

        public static string Translate(IKeyComposer resManager, string key, object[] args)
        {
            // Example: with language "en", key "File {0} missing" and args {"a.txt"}, no lookup
            // runs and the result is "File a.txt missing"; with no args, braces are left
            // untouched.
            string format = key;
            if (resManager != null && !currentLanguage.Equals(DefaultLanguage))
            {
                format = resManager.Compose(currentLanguage, format);
            }
            if (args.Length != 0)
            {
                format = FormatMessage(format, args);
            }
            return format;
        }

        public static MirorelException CreateException(IKeyComposer resManager, string key, string format, object[] args) {
            return BuildException(resManager, key, format, null, args);
        }

        /// <summary>
        /// The format, not the key, is translated; the key goes to the exception as its identifier,
        /// and a cause also supplies the full message.
        /// </summary>
        public static MirorelException BuildException(IKeyComposer resManager, string key, string format, System.Exception cause, object[] args) {
            string formattedMessage = Translate(resManager, format, args);
            MirorelException exception = new MirorelException(key, formattedMessage, cause);
            if (cause != null) {
                exception.SetFullMessage(StringUtil.GetExceptionMessage(cause));
            }
            return exception;
        }

        public static string DefaultLanguage = "en";
        public static string AlternateLanguage = "jp";
        /// <summary>
        /// Static initializers run in textual order, so this starts as "en" only because
        /// DefaultLanguage is declared above it.
        /// </summary>
        private static string currentLanguage = DefaultLanguage;

    }
}
