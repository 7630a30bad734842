using System.Windows.Forms;
using nsoftware.IPWorks;
namespace nsoftware.IPWorks {
    /// <summary>
    ///   DefaultESysLogEvents Class.
    ///   <para> <b>Implements IESysLogEvents.</b> To use the IESysLogEvents implementation below, the 
    ///   application should simply call the engine's <i>IESysLogEvents</i>.<i>On</i> methods as opposed 
    ///   to <i>DefaultESysLogEvents</i>. This allows the application to use any IESysLogEvents implementation. </para>
    ///   <para> <i>DefaultESysLogEvents</i> is default implementation of the IESysLogEvents interface. By deriving from this class 
    ///   and overriding/adding method code, the programmer can handle events raised by this 
    ///   component.</para>
    /// </summary>
    public abstract class DefaultESysLogEvents : IESysLogEvents {
    
        /// <summary>
        /// Does nothing by default, so errors raised by the component are dropped silently unless a
        /// derived class overrides this.
        /// </summary>
        public virtual void FireError(int errorCode, string description) {
        }

        /// <summary>
        /// Empty body ignores every received packet; the packet bytes and parsed fields are only
        /// used when an override reads them.
        /// </summary>
        public virtual void FirePacketIn(int facilityCode, string facility, int severityCode, string severity, string timestamp, string hostname, string message, bool conforms, byte[] packet, string sourceAddress, int sourcePort) {
            return;
        }
    }
}
