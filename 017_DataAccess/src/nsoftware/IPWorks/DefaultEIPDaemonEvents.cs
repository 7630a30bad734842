/*
 * Gives IEIPDaemonEvents a base where every event method is virtual and empty, so a subclass
 * overrides only the events it needs and inherits do-nothing bodies for the rest; being abstract,
 * the class cannot be instantiated directly.
 */
namespace nsoftware.IPWorks {
   public abstract class DefaultEIPDaemonEvents : IEIPDaemonEvents
   {
      public virtual void FireConnected(string connectionId, int statusCode, string description)
      {
      }

      /// <summary>
      /// The default never writes to accept, so the array keeps whatever the caller put in it
      /// before firing.
      /// </summary>
      public virtual void FireConnectionRequest(string address, int port, bool[] accept)
      {
      }

      public virtual void FireDataIn(string connectionId, byte[] text, bool EOL)
      {
      }

      public virtual void FireDisconnected(string connectionId, int statusCode, string description)
      {
      }

      public virtual void FireError(string connectionId, int errorCode, string description)
      {
      }

      public virtual void FireReadyToSend(string connectionId)
      {
      }

      public virtual void FireSSLClientAuthentication(string connectionId, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
      {
      }

      public virtual void FireSSLStatus(string connectionId, string message)
      {
      }

   }
}
