/*
 * Implements IESExecEvents with an empty virtual method for each callback, so a subclass overrides
 * only the events it handles and the others do nothing.
 */
namespace nsoftware.IPWorksSSH {
using nsoftware.IPWorksSSH;

        public abstract class DefaultESExecEvents:IESExecEvents {
            public virtual void FireConnected(int statusCode, string description) {}
            public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) {}
            public virtual void FireDisconnected(int statusCode, string description) {}
            public virtual void FireError(int errorCode, string description) {}
            public virtual void FireSSHCustomAuth(string[] packet) {}
            /// <summary>
            /// The default leaves the response array untouched, so whatever the caller put in it
            /// stays.
            /// </summary>
            public virtual void FireSSHKeyboardInteractive(string name, string instructions, string prompt, string[] response, bool echoResponse) {}
            /// <summary>
            /// The default leaves accept unchanged, so the caller's own value in it stands.
            /// </summary>
            public virtual void FireSSHServerAuthentication(byte[] hostKey, string fingerprint, string keyAlgorithm, string certSubject, string certIssuer, string status, bool[] accept) {}
            public virtual void FireSSHStatus(string message) {}
            public virtual void FireStderr(byte[] text) {}
            public virtual void FireStdout(byte[] text) {}
        }
}
