/*
 * Declares the same parser callbacks as the XML interface above except FireXML: elements, text,
 * comments, processing instructions, prefixes and entities.
 */
namespace nsoftware.IPWorks {
	public interface IEXMLpEvents {
		void FireCharacters(string text);

		void FireComment(string text);

		void FireEndElement(string nameSpace, string element, string QName, bool isEmpty);

		void FireEndPrefixMapping(string prefix);

		void FireError(int errorCode, string description);

		/// <summary>
		/// value is an array the receiver can fill so the caller reads the entity's replacement.
		/// </summary>
		void FireEvalEntity(string entity, string[] value);

		void FireIgnorableWhitespace(string text);

		void FireMeta(string text);

		void FirePI(string text);

		void FireSpecialSection(string sectionId, string text);

		void FireStartElement(string nameSpace, string element, string QName, bool isEmpty);

		void FireStartPrefixMapping(string prefix, string URI);

	}

}
