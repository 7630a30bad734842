using System;

namespace App.Messaging
{
    /// <summary>
    /// What the component classes throw to their callers: a CodedException seen from outside, with
    /// its code (p()) and text.
    /// </summary>
    internal class AdapterException : Exception
    {
        private int code;

        public AdapterException(CodedException inner) : base(inner.GetText(), inner)
        {
            code = inner.GetCode();
        }

        public AdapterException(int code, string message) : base(message)
        {
            this.code = code;
        }

        /// <summary>
        /// The error code: a component error number, or a socket error such as 10054.
        /// </summary>
        public int p()
        {
            return code;
        }
    }
}
