using System.Windows.Forms;
using nsoftware.IPWorks;
namespace nsoftware.IPWorks {
    /// <summary>
    ///   DefaultETelnetEvents Class.
    ///   <para> <b>Implements IETelnetEvents.</b> To use the IETelnetEvents implementation below, the 
    ///   application should simply call the engine's <i>IETelnetEvents</i>.<i>On</i> methods as opposed 
    ///   to <i>DefaultETelnetEvents</i>. This allows the application to use any IETelnetEvents implementation. </para>
    ///   <para> <i>DefaultETelnetEvents</i> is default implementation of the IETelnetEvents interface. By deriving from this class 
    ///   and overriding/adding method code, the programmer can handle events raised by this 
    ///   component.</para>
    /// </summary>
    public abstract partial class DefaultETelnetEvents : IETelnetEvents {
    
        public virtual void FireCommand(int commandCode) {
        }

        public virtual void FireConnected(int statusCode, string description) {
            return;
        }

        /// <summary>
        /// Empty default, so connection status changes pass unnoticed unless overridden.
        /// </summary>
        public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
            return;
        }

        /// <summary>
        /// Incoming bytes are discarded here, so a derived class must override this to receive any
        /// session data.
        /// </summary>
        public virtual void FireDataIn(byte[] text) {
        }

        public virtual void FireDisconnected(int statusCode, string description) {
            return;
        }

        /// <summary>
        /// Option negotiation requests are ignored by default; overriding FireDo, FireDont,
        /// FireWill and FireWont together keeps the handling consistent.
        /// </summary>
        public virtual void FireDo(int optionCode) {
        }

        public virtual void FireDont(int optionCode) {
        }

        public virtual void FireError(int errorCode, string description) {
        }

        public virtual void FireReadyToSend() {
        }

        /// <summary>
        /// The base never writes to accept, so whatever value the caller put in accept stays in
        /// effect; an override decides trust by setting an element of this array.
        /// </summary>
        public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
            return;
        }

        public virtual void FireSSLStatus(string message) {
        }

        public virtual void FireSubOption(byte[] subOption) {
        }

        public virtual void FireWill(int optionCode) {
        }

        public virtual void FireWont(int optionCode) {
        }
    }
}
