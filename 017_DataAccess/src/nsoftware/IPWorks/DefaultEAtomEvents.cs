/*
 * Supplies empty virtual implementations of every callback declared by IEAtomEvents, so a subclass
 * overrides only the events it cares about and inherits do-nothing bodies for the rest. Because
 * the class is abstract, it is only ever used as a base.
 */
namespace nsoftware.IPWorks {
    using System;

    public abstract class DefaultEAtomEvents : IEAtomEvents {
        public virtual void FireConnected(int statusCode, string description) {
        }

        public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
        }

        public virtual void FireDisconnected(int statusCode, string description) {
        }

        public virtual void FireEndTransfer(int direction) {
        }

        public virtual void FireError(int errorCode, string description) {
        }

        public virtual void FireHeader(string field, string value) {
        }

        public virtual void FireLog(int logLevel, string message, string logType) {
        }

        /// <summary>
        /// accept is an array so that an overriding handler can write a decision back to the
        /// caller; this empty body writes nothing, leaving the contents exactly as the caller
        /// passed them.
        /// </summary>
        public virtual void FireRedirect(string location, bool[] accept) {
        }

        public virtual void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
        }

        /// <summary>
        /// As with FireRedirect, the default makes no decision, so certificate acceptance rests on
        /// whatever the caller already placed in accept.
        /// </summary>
        public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
        }

        public virtual void FireSSLStatus(string message) {
        }

        public virtual void FireStartTransfer(int direction) {
        }

        public virtual void FireStatus(string HTTPVersion, int statusCode, string description) {
        }

        public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, Byte[] text) {
        }
    }
}
