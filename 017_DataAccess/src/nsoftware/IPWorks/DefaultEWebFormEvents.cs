/*
 * Gives event sinks a base in which every handler is virtual and does nothing, so a derived class
 * overrides only the events it needs and the rest have no effect; being abstract, with a protected
 * constructor, it is only created through such a subclass.
 */
using System;

namespace nsoftware.IPWorks{

/*
 * IPWorks EWebForm Event Sink
 * derives from IEWebFormEvents
 * implements interface methods with empty default handlers
 */

public abstract partial class DefaultEWebFormEvents : IEWebFormEvents
{
   public virtual void FireConnected(int statusCode, String description){
   }

   public virtual void FireConnectionStatus(String connectionEvent, int statusCode, String description){
   }

   public virtual void FireDisconnected(int statusCode, String description){
   }

   public virtual void FireEndTransfer(int direction){
   }

   /// <summary>
   /// Empty by default, so an error reported here has no effect unless a subclass overrides this.
   /// </summary>
   public virtual void FireError(int errorCode, String description){
   }

   public virtual void FireHeader(String field, String value){
   }

   public virtual void FireLog(int logLevel, String message, String logType){
   }

   /// <summary>
   /// The default never writes to accept, so whatever value the caller already placed in the array
   /// stays in place.
   /// </summary>
   public virtual void FireRedirect(String location, bool[] accept){
   }

   public virtual void FireSetCookie(String name, String value, String expires, String domain, String path, bool secure){
   }

   /// <summary>
   /// As with the redirect handler, doing nothing leaves the caller's preset value in accept
   /// unchanged.
   /// </summary>
   public virtual void FireSSLServerAuthentication(byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept){
   }

   public virtual void FireSSLStatus(String message){
   }

   public virtual void FireStartTransfer(int direction){
   }

   public virtual void FireStatus(String HTTPVersion, int statusCode, String description){
   }

   public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text){
   }

   /// <summary>
   /// Protected so only derived classes can call it; it does no setup.
   /// </summary>
   protected DefaultEWebFormEvents(){
   }

} // class DefaultEWebFormEvents
} // namespace nsoftware.IPWorks
