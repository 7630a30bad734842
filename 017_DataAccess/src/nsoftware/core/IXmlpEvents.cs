/*
 * Declares the same parser callbacks as IXmlEvents except FireXML, as a separate interface.
 */
namespace nsoftware.core {
  public interface IXmlpEvents {
     void FireCharacters(string text);
     void FireComment(string text);
     void FireEndElement(string nameSpace, string element, string QName, bool isEmpty);
     void FireEndPrefixMapping(string prefix);
     void FireError(int errorCode, string description);
     /// <summary>
     /// value is a string array that the handler can write into for the caller.
     /// </summary>
     void FireEvalEntity(string entity, string[] value);
     void FireIgnorableWhitespace(string text);
     void FireMeta(string text);
     void FirePI(string text);
     void FireSpecialSection(string sectionId, string text);
     /// <summary>
     /// isEmpty appears on both the start and end element callbacks.
     /// </summary>
     void FireStartElement(string nameSpace, string element, string QName, bool isEmpty);
     void FireStartPrefixMapping(string prefix, string URI);
  }
}
