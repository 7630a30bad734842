/*
 * Supplies empty virtual event handlers for IEIPPortEvents, so a subclass of this abstract class
 * overrides only the callbacks it cares about and the rest do nothing.
 */
namespace nsoftware.IPWorks {
   public abstract partial class DefaultEIPPortEvents : IEIPPortEvents
   {
      public virtual void FireConnected(int statusCode, string description)
      {
      }

      public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description)
      {
      }

      /// <summary>
      /// The default ignores the received bytes and the EOL flag.
      /// </summary>
      public virtual void FireDataIn(byte[] text, bool EOL)
      {
      }

      public virtual void FireDisconnected(int statusCode, string description)
      {
      }

      public virtual void FireError(int errorCode, string description)
      {
      }

      public virtual void FireReadyToSend()
      {
      }

      /// <summary>
      /// Because this body never writes to accept, the caller's values in that array stay
      /// unchanged.
      /// </summary>
      public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
      {
      }

      public virtual void FireSSLStatus(string message)
      {
      }

   }
}
