/*
 * Supplies empty virtual implementations of every IEJSONEvents method, letting a subclass override
 * only the events it cares about while the rest do nothing.
 */
namespace nsoftware.IPWorks {
   public abstract class DefaultEJSONEvents : IEJSONEvents
   {
      public virtual void FireCharacters(string text)
      {
      }

      public virtual void FireEndElement(string element)
      {
      }

      public virtual void FireError(int errorCode, string description)
      {
      }

      public virtual void FireIgnorableWhitespace(string text)
      {
      }

      public virtual void FireJSON(string text)
      {
      }

      public virtual void FireStartElement(string element)
      {
      }

   }
}
