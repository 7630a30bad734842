/*
 * Declares the callbacks for an XML parser in SAX style: elements, characters, comments,
 * processing instructions, special sections, namespace prefixes and entity evaluation.
 */
namespace nsoftware.IPWorks {
	public interface IEXMLEvents {
		void FireCharacters(string text);

		void FireComment(string text);

		void FireEndElement(string nameSpace, string element, string QName, bool isEmpty);

		void FireEndPrefixMapping(string prefix);

		void FireError(int errorCode, string description);

		/// <summary>
		/// value is an array so the receiver can write the entity's text back for the caller.
		/// </summary>
		void FireEvalEntity(string entity, string[] value);

		void FireIgnorableWhitespace(string text);

		void FireMeta(string text);

		void FirePI(string text);

		void FireSpecialSection(string sectionId, string text);

		void FireStartElement(string nameSpace, string element, string QName, bool isEmpty);

		void FireStartPrefixMapping(string prefix, string URI);

		/// <summary>
		/// Passes a text string with no element context, unlike the element callbacks above.
		/// </summary>
		void FireXML(string text);

	}

}
