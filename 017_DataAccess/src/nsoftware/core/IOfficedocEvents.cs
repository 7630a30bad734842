namespace nsoftware.core {
	/// <summary>
	/// Callbacks for processing packaged files: begin and end of each file by index, byte progress
	/// with data and filename, overwrite decisions, errors, and a full XML parser set covering
	/// elements, text, comments, prefix mappings, entities and special sections.
	/// </summary>
	public interface IOfficedocEvents {
		void FireProgress(byte[] data, string filename, long bytesProcessed, int percentProcessed);
		/// <summary>
		/// Both filename and overwrite are arrays, so a handler can change the name or the decision
		/// and the firing code sees the change.
		/// </summary>
		void FireOverwrite(string[] filename, bool[] overwrite);
		/// <summary>
		/// skip is an array the handler can write into, and the firing code reads it after the call
		/// returns.
		/// </summary>
		void FireBeginFile(int index, bool[] skip);
		void FireEndFile(int index);
		void FireError(int errorCode, string description);
		void FireCharacters(string text);
		void FireComment(string text);
		void FireEndElement(string nameSpace, string element, string QName, bool isEmpty);
		void FireEndPrefixMapping(string prefix);
		void FireEvalEntity(string entity, string[] value);
		void FireIgnorableWhitespace(string text);
		void FireMeta(string text);
		void FirePI(string text);
		void FireSpecialSection(string sectionId, string text);
		void FireStartElement(string nameSpace, string element, string QName, bool isEmpty);
		void FireStartPrefixMapping(string prefix, string URI);
	}
}
