/*
 * Credential error carrying a code, built from a message or from a wrapped exception's message and
 * stack trace.
 */
using System;

namespace MelmeTro.core
{
    public class CredentialsException : MIRORELException
    {
        public CredentialsException(string code, string Message) : base(code, Message)
        {

        }

        public CredentialsException(string code, Exception ex) : base(code, ex.Message, ex.StackTrace)
        {

        }
    }
}
