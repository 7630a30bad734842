/*
 * Carries an integer code and a message text as event data for informational connection messages;
 * both values are fixed when the object is built and only exposed through read-only properties.
 */
using System;

namespace App.Messaging
{
    public class InfoMessageEventArgs : EventArgs
    {
        private int code;

        private string message;

        public InfoMessageEventArgs(int code, string message)
        {
            this.code = code;
            this.message = message;
        }

        public int Code
        {
            get
            {
                return this.code;
            }
        }

        public string Message
        {
            get
            {
                return this.message;
            }
        }
    }
}
