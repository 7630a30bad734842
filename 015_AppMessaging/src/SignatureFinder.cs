using System;

namespace App.Messaging {
	/// <summary>
	/// The Sign Task used to find all Signature elements.
	/// </summary>
	internal sealed class SignatureFinder : XmlNamespaceWriter {
		/// <summary>
		/// Set when a Signature start tag opens and cleared when its end event arrives, so that
		/// every event in between is added to the current element text.
		/// </summary>
		private bool insideSignature= false;																		// Are we opening the Signature element?

		private StringList signatures= new StringList();																// Collected signature XML elements.
		private ByteBuffer2 currentElement= new ByteBuffer2();															// String buffer to store the current XML element.

		/// <summary>
		/// Creates a new FindSignatureTask object.
		/// </summary>
		public SignatureFinder() : base(null, new object()) {}																						// End of FindSignatureTask.FindSignatureTask().

		/// <summary>
		/// Finds all the Signature XML elements in the XML document.
		/// </summary>
		/// <param name="found">Return the collection of matched signature XML elements. At the end of the XML document, this property will have the list of all Signature elements.</param>
		public void FindSignatures(StringList found) {
			TraceInfo("Finding all signature elements.");

			// All state is cleared before the walk, so a reused finder does not carry elements or
			// a half-open signature over from the last document.
			currentElement.Reset();
			this.signatures.Clear();
			insideSignature= false;
			found.Clear();
			// Progress runs from 0 at the start of the walk to 100 once ProcessSource returns.
			this.RecordSpan(0, 0);

			ProcessSource();
			this.RecordSpan(100, 0);

			TraceInfo(this.FormatIntWith("{0} signature elements found.", this.signatures.Size()));

			// The caller's list is filled only after the whole document has been walked, so on a
			// parse failure it stays empty.
			for (int index= 0; index < this.signatures.Size(); index++) {
				found.Append(this.signatures.Get(index));
				this.TraceDebug(this.FormatIntWith("Signarue {0}:", index));
				this.TraceDebug(this.signatures.Get(index));
			}

			TraceInfo("Finished finding signature elements.");
		}																												// End of FindSignatureTask.FindAllSignatureXMLElements(ref Array<string>).

		/// <summary>
		/// StartElement SAX event handler.
		/// </summary>
		/// <param name="iType">Element Type (START or EMPTY)</param>
		/// <param name="strName">The name of the XML element in the document.</param>
		/// <param name="strURI">The namespace URI of the XML element.</param>
		/// <param name="strQName">The qualified name of the XML element in the document.</param>
		/// <param name="strAttrs">The XML element attributes in the document.</param>
		protected internal override void DispatchBase(int iType, string strName, string strURI, string strQName, string strAttrs) {
			// Progress advances by the byte length of each event's text, not by its character
			// count.
			SeekAndProcess(StringUtil2.GetUtf8Bytes(strName).Length, 0);

			// Type 2 is taken as the closing Signature event: the end text is appended, the
			// finished element is stored, and the buffer is cleared for the next signature.
			if (iType == 2 && IsNamespaceMatch(strQName, "Signature", XmlDsigNamespace)) {
				// The flag is cleared before the element is stored, so events after this point are
				// no longer collected.
				insideSignature= false;

				this.currentElement.AppendString(strName);
				this.signatures.Append(currentElement.GetText());
				this.currentElement.Reset();

				return;
			}

			// Events inside a signature are copied as they are; nested Signature start tags are
			// not matched again while the flag is set.
			if (insideSignature) {
				this.currentElement.AppendString(strName);
				return;
			}

			// Only a start event (type 1) opens a signature, so an empty Signature element is
			// never collected.
			if (iType == 1 && IsNamespaceMatch(strQName, "Signature", XmlDsigNamespace)) {
				insideSignature= true;

				ByteBuffer2 normalized= new ByteBuffer2();

				this.TraceDebug("Found Signature element, starting to normalize");

				// We have to include the ancestor namespaces in the Signature element, as they might not be declared in the element itself.
				Normalize(strQName, normalized);
				// The rebuilt start tag stands in for the raw start tag, so the stored element can
				// be parsed alone without its ancestors.
				this.currentElement.AppendString(normalized.GetText());

				this.TraceDebug("Normalize succeeded.");
				TraceError(this.FormatWithArg("Signature value with ancestor namespace: {0}", normalized.GetText()));
			}
		}																		// End of FindSignatureTask.StartElement(int, string, string, string, string).

		/// <summary>
		/// Normalizes a Signature element by adding any missing namespace declaration.
		/// </summary>
		/// <param name="strName">Element name.</param>
		/// <param name="strElement">On output, the normalized element start tag.</param>
		private void Normalize(string strName, ByteBuffer2 strElement) {
			// The three sources are written in a fixed order: the top frame's own declarations,
			// then those found through the frames, then the extra ones. A prefix found in more
			// than one source is written more than once.
			StringList extraNames= new StringList();
			StringList extraValues= new StringList();
			StringList names= new StringList();
			StringList values= new StringList();
			StringList frameNames= new StringList();
			StringList frameValues= new StringList();
			StringList keptFrameNames= new StringList();

			NamespaceScope scope= this.GetTopFrame();
			scope.CopyExtraNamespaces(extraNames);
			scope.CopyNamespaces(names);
			this.AppendFrameNamespaces(frameNames);

			// Each frame prefix is resolved through the frames, so the value kept is the one in
			// scope at this element.
			for (int frameIndex= 0; frameIndex < frameNames.Size(); frameIndex++) {
				if (names.IndexOf(frameNames.Get(frameIndex)) < 0) {
					keptFrameNames.Append(frameNames.Get(frameIndex));
					frameValues.Append(FindNamespaceInFrames(frameNames.Get(frameIndex), false));
				}
			}

			ByteBuffer2 value= new ByteBuffer2();

			for (int extraIndex= 0; extraIndex < extraNames.Size(); extraIndex++) {
				value.Reset();

				if (scope.TryGetExtraNamespace(extraNames.Get(extraIndex), value)) {
					extraValues.Append(value.GetText());
				} else {
					// A failed lookup still adds an empty value, so the name and value lists keep
					// the same length and index.
					extraValues.Append("");
				}
			}
			for (int nameIndex= 0; nameIndex < names.Size(); nameIndex++) {
				value.Reset();

				if (scope.TryGetNamespace(names.Get(nameIndex), value)) {
					values.Append(value.GetText());
				} else {
					values.Append("");
				}
			}

			strElement.AppendString("<");
			strElement.AppendString(strName);

			CopyAttributes(names, values, strElement);

			CopyAttributes(keptFrameNames, frameValues, strElement);

			CopyAttributes(extraNames, extraValues, strElement);

			strElement.AppendString(">");
		}																			// End of FindSignatureTask.Normalize(string, StringBuffer).

		/// <summary>
		/// Copies any missing sttribute from AddedAttributes to NormalizedValue.
		/// </summary>
		/// <param name="addedAttributes">The list of added attributes.</param>
		/// <param name="addedValues">The list of values of added attributes.</param>
		/// <param name="normalizedValue">In input, the element value to be normalized; on output, the normalized value.</param>
		private void CopyAttributes(StringList addedAttributes, StringList addedValues, ByteBuffer2 normalizedValue) {
			// Entries whose name matches the empty pattern are skipped, so no attribute with a
			// blank name is written.
			for (int index= 0; index < addedAttributes.Size(); index++) {
				if (!XmlAlgorithmMapper.MatchesPattern(addedAttributes.Get(index), "")) {
					normalizedValue.AppendString(" ");
					normalizedValue.AppendString(addedAttributes.Get(index));
					// Values are written between double quotes as they are, with no escaping.
					normalizedValue.AppendString("=\"");
					normalizedValue.AppendString(addedValues.Get(index));
					normalizedValue.AppendString("\"");
				}
			}
		}																									// End of FindSignatureTask.CopyNamespaces(ref Array<string>, ref Array<string>, ref StringBuffer).
	}																												// End of Class FindSignatureTask.
}
