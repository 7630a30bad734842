/*
 * MirorelException with an empty key, built from a message or from a cause whose Message it
 * reuses.
 */
using System;

namespace App.Messaging
{

    internal class WrappedException2 : MirorelException
    {

        public WrappedException2(string message) : base("", message)
        {
        }

        public WrappedException2(System.Exception cause) : base("", cause.Message, cause)
        {
        }

    }
}
