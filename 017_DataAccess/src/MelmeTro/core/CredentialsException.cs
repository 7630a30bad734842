using System;

namespace MelmeTro.core
{
    public class CredentialsException : MIRORELException
    {
        /// <summary>
        /// The credentials file's format: NAME=VALUE entries, one a line; an encrypted file is one
        /// line, the prefix, the scheme, ':' and the encrypted entries.
        /// </summary>
        public const string NAME_DELIMITER = "=";
        public const string KEY_DELIMITER = "\r\n";
        public const string ENCRYPTION_PREFIX = "DecryptionScheme" + NAME_DELIMITER;

        /// <summary>
        /// The lifetime written over a rejected token's: 0 seconds, so the next check finds the
        /// credentials due and gets new ones.
        /// </summary>
        public const string ERROR_BAD_TOKEN = "0";

        public CredentialsException(string code, string Message) : base(code, Message)
        {

        }

        /// <summary>
        /// ex must not be null, since its Message and StackTrace are read here.
        /// </summary>
        public CredentialsException(string code, Exception ex) : base(code, ex.Message, ex.StackTrace)
        {

        }
    }
}
