/*
 * Implements IELDAPEvents with empty virtual methods, so a subclass overrides just the
 * notifications it needs and every other event is ignored; the class is abstract and has to be
 * subclassed to be used.
 */
namespace nsoftware.IPWorks {
   public abstract class DefaultELDAPEvents : IELDAPEvents
   {
      public virtual void FireConnected(int statusCode, string description)
      {
      }

      public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description)
      {
      }

      public virtual void FireDisconnected(int statusCode, string description)
      {
      }

      public virtual void FireError(int errorCode, string description)
      {
      }

      /// <summary>
      /// responseValue arrives as raw bytes and is ignored by default.
      /// </summary>
      public virtual void FireExtendedResponse(int messageId, string DN, int resultCode, string resultDescription, string responseName, byte[] responseValue)
      {
      }

      public virtual void FirePITrail(int direction, string description, string message)
      {
      }

      public virtual void FireResult(int messageId, string DN, int resultCode, string resultDescription)
      {
      }

      public virtual void FireSearchComplete(int messageId, string DN, int resultCode, string resultDescription)
      {
      }

      /// <summary>
      /// The default never writes to cancelSearch, so its contents stay as the caller set them.
      /// </summary>
      public virtual void FireSearchPage(int messageId, string DN, int resultCode, string resultDescription, bool[] cancelSearch)
      {
      }

      public virtual void FireSearchResult(int messageId, string DN)
      {
      }

      public virtual void FireSearchResultReference(int messageId, string ldapUrl)
      {
      }

      /// <summary>
      /// accept is likewise left as passed in; only an override can change it.
      /// </summary>
      public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
      {
      }

      public virtual void FireSSLStatus(string message)
      {
      }

   }
}
