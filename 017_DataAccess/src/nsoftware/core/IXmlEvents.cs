/*
 * XML parsing callbacks for element start and end with namespace and qualified name, prefix
 * mappings, characters, whitespace, comments, processing instructions, meta, special sections,
 * entity evaluation, errors and FireXML text.
 */
namespace nsoftware.core {
  public interface IXmlEvents {
     void FireCharacters(string text);
     void FireComment(string text);
     void FireEndElement(string nameSpace, string element, string QName, bool isEmpty);
     void FireEndPrefixMapping(string prefix);
     void FireError(int errorCode, string description);
     /// <summary>
     /// value is a string array, so a handler can write an entity's value into it for the caller to
     /// read.
     /// </summary>
     void FireEvalEntity(string entity, string[] value);
     void FireIgnorableWhitespace(string text);
     void FireMeta(string text);
     void FirePI(string text);
     void FireSpecialSection(string sectionId, string text);
     void FireStartElement(string nameSpace, string element, string QName, bool isEmpty);
     void FireStartPrefixMapping(string prefix, string URI);
     void FireXML(string text);
  }
}
