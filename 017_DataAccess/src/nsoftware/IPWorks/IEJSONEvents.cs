/*
 * Event callbacks for the EJSON component: element start and end, characters, ignorable
 * whitespace, JSON text and errors.
 */
namespace nsoftware.IPWorks
{
    /*
     * Provides an interface of EJSON event.
     */
    public interface IEJSONEvents
    {
        void FireCharacters(string text);
        void FireEndElement(string element);
        void FireError(int errorCode, string description);
        void FireIgnorableWhitespace(string text);
        void FireJSON(string text);
        void FireStartElement(string element);
    }
}
