using System;

namespace App.Messaging {
	/// <summary>
	/// The Sign Task to add a Signature element.
	/// </summary>
	internal sealed class SignatureAppender : XmlNamespaceWriter {
		/// <summary>
		/// Output target: every event this appender forwards, including the new signature, ends up
		/// in this writer.
		/// </summary>
		private XmlStreamWriter writer;																												// C14nWriter to parse only the NewSignature parameter.
		private SignatureProcessor signatureInfo;																												// The SignatureInfo structure used to add NewSignature into XML.

		private CertificateHolder subjectCert;
		private BinaryBuffer preQueryString= new BinaryBuffer();																		// SignaturePreQueryString value.
		private bool xpathMatched= false;																							// Is XPath parameter matched any signature element?
		/// <summary>
		/// Read as 0 for a signature written before the target start tag and 1 for one written
		/// after it; any other value, with a non-root XPath, adds no signature but still counts as
		/// a match.
		/// </summary>
		private int relationship= 0;																												// Specifies whether the XPath parameter is an ancestor, a sblit up superior element, or a sibling of the Signature element (SMConstants.SignatureRelationship_NextSibling, SignatureRelationship_Ancestor, ...).
		private bool replaceChild= false;																									// Replace the child element of XPath?
		private bool setXmlns= true;																										// Set the xmlns attribute?
		private ByteBuffer2 xpath= new ByteBuffer2();																				// XPath parameter.

		/// <summary>
		/// Creates a new AddSignatureTask object.
		/// </summary>
		public SignatureAppender() : base(null, new object())	{
			xpathMatched= false;
			replaceChild= false;
			setXmlns= true;

			preQueryString.Reset();
			relationship= 0;
		}																																	// End of AddSignatureTask.AddSignatureTask().

		/// <summary>
		/// Adds the new signature element to the XML document.
		/// </summary>
		/// <param name="objC14n">The C14nWriter object that contains the NewSignature element.</param>
		/// <param name="strXPath">Location path to the target element.</param>
		/// <param name="iSignatureRelationship">Specifies how target element and signature relate to each other (SMConstants.SignatureRelationship_NextSibling, SignatureRelationship_Ancestor, ...).</param>
		/// <param name="bReplaceChild">Indicates whether to replace the child of the signature element with XPath parameter with the signature element.</param>
		/// <param name="bSetXMLNS">Set xmlns to the signature element?</param>
		/// <param name="objSignatureInfo">The SignatureInfo structure used to sign the NewSignature element.</param>
		/// <param name="objSubjectCert">The object containing the Subject Cert information.</param>
		/// <param name="objSignaturePreQueryString">The object containing the pre-query-string.</param>
		public void AppendSignature(XmlStreamWriter objC14n, string strXPath, int iSignatureRelationship, bool bReplaceChild, bool bSetXMLNS, SignatureProcessor objSignatureInfo, CertificateHolder objSubjectCert, BinaryBuffer objSignaturePreQueryString) {
			this.writer= objC14n;
			this.signatureInfo= objSignatureInfo;
			subjectCert= objSubjectCert;

			// The match flag is cleared on each call; if the walk ends with it still false, the
			// call throws error 608.
			xpathMatched= false;																// Is XPath parameter matched any signature element?
			relationship= iSignatureRelationship;																	// Specifies whether the XPath element is an ancestor, a split up superior element, or a sibling of the signature element.
			replaceChild= bReplaceChild;																	// Replace the child element of the XPath?
			setXmlns= bSetXMLNS;																	// Set the xmlns atribute?

			// A copy of the bytes is taken, so later changes to the caller's buffer do not change
			// what is signed.
			preQueryString.Append(objSignaturePreQueryString.ToArray(), objSignaturePreQueryString.CountBytes());

			DeleteFileSafely(strXPath);																// Sets the XPath of the XML element where the signature will be added.

			// Mode 2 is the signature element search, the same mode the sign/verify context sets
			// in Reset.
			SetMatchMode(2);															// Signature element searching.

			xpath.SetText(strXPath);

			TraceInfo("Starting to append Signature XML element.");

			this.TraceDebug(this.FormatWithArg("XPath: {0}", strXPath));

			this.RecordSpan(0, 0);																			// Start progress update.
			ProcessSource();
			this.RecordSpan(100, 0);																		// Finish progress update.

			TraceInfo("Append of Signature XML element done.");

			if (!xpathMatched) {
				throw new CodedException(608, "Invalid SignatureXPath value.");
			}
		}																				// End of AddSignatureTask.AddSignature(ref C14nWriter, string, .));

		/// <summary>
		/// StartElement SAX event handler.
		/// </summary>
		/// <param name="iType">Element Type (START or EMPTY)</param>
		/// <param name="strName">The name of the XML element in the document.</param>
		/// <param name="strURI">The namespace URI of the XML element in the document.</param>
		/// <param name="strQName">The qualified name of the XML element in the document.</param>
		/// <param name="strAttrs">The XML element attributes in the document.</param>
		protected internal override void DispatchBase(int iType, string strName, string strURI, string strQName, string strAttrs) {
			SeekAndProcess(StringUtil2.GetUtf8Bytes(strName).Length, 0);

			if (!xpathMatched) {
				// An empty XPath or "/" stands for the document root: the signature goes in at the
				// first type 2 event seen while processing mode is 1.
				if (xpath.CountBytes() == 0 || xpath.TextEquals("/")) {
					if (iType == 2 && this.GetStringProcessingMode() == 1) {
						xpathMatched= true;

						this.TraceDebug("XPath found, appending signature element.");

						Append();

						this.TraceDebug(this.FormatWithArg("Signature element: {0}", this.signatureInfo.signatureXml.GetText()));

						// For the root case the event itself is not passed on to the base class
						// here; only the signature text is forwarded.
						ForwardEvent(0, this.signatureInfo.signatureXml.GetText());
					}
				} else {
					// For any other XPath the top frame's enabled flag marks the target element.
					if (iType == 2 && this.GetTopFrame().IsEnabled()) {
						xpathMatched= true;

						this.TraceDebug("XPath found, appending signature element.");

						Append();

						this.TraceDebug(this.FormatWithArg("Signature element: {0}", this.signatureInfo.signatureXml.GetText()));

						// Relationship 0 forwards the signature before the event and relationship
						// 1 after it.
						if (relationship == 0) {
							ForwardEvent(0, this.signatureInfo.signatureXml.GetText());

							base.DispatchBase(iType, strName, strURI, strQName, strAttrs);
						} else if (relationship == 1) {
							base.DispatchBase(iType, strName, strURI, strQName, strAttrs);

							ForwardEvent(0, this.signatureInfo.signatureXml.GetText());
						} else {
							base.DispatchBase(iType, strName, strURI, strQName, strAttrs);
						}
						// The return keeps the event from going to the base class a second time
						// below.
						return;
					}
				}
			}

			// Events that come before or after the match are passed on unchanged.
			base.DispatchBase(iType, strName, strURI, strQName, strAttrs);
		}																		// End of AddSignatureTask.StartElement(int, string, string, string, string).

		/// <summary>
		/// Appends the signature element to the current position.
		/// </summary>
		private void Append() {
			// Only the first matched element is signed, because xpathMatched stops any later call
			// from reaching this method.
			StringList namespaces= new StringList();
			ByteBuffer2 element= new ByteBuffer2();
			ByteBuffer2 signatureValue;
			SignatureValueCalculator calculator= new SignatureValueCalculator();

			NamespaceScope scope= this.GetTopFrame();

			this.RecordSpan(40, 0);

			// Namespaces in scope are gathered so that the SignedInfo can be canonicalized with
			// the same prefixes it will have in the document.
			this.AppendFrameNamespaces(namespaces);
			scope.CopyNamespaces(namespaces);

			if (namespaces.Size() == 0) {
				element.SetText(this.signatureInfo.signatureXml.GetText());
			} else {
				// With namespaces in scope, the signature is wrapped in a temporary doc element
				// that declares them, so the calculator can resolve its prefixes. For example,
				// with ds in scope the input becomes <doc ds="uri" ><Signature…/></doc>.
				element.AppendString("<doc ");
				for (int index= 0; index < namespaces.Size(); index++) {
					string prefix= namespaces.Get(index);
					string uri= FindNamespaceInFrames(prefix, true);
					element.AppendString(this.FormatWithTwoArgs("{0}=\"{1}\" ", prefix, uri));
				}
				element.AppendString(">");
				element.AppendString(this.signatureInfo.signatureXml.GetText());
				element.AppendString("</doc>");
			}

			signatureValue= new ByteBuffer2();

			ReferenceSource tracer= GetTracer();
			bool traceEnabled= false;

			// Tracing is turned off during the calculation and the earlier setting is restored
			// afterwards. If the calculation throws, the restore is skipped.
			if (tracer != null) {
				traceEnabled= tracer.ah();
				tracer.eW(false);
			}

			calculator.SetTracer(tracer);

			calculator.CalculateSignatureValue(element.GetText(), this.signatureInfo.canonicalizationMethod.GetText(), replaceChild, setXmlns, this.signatureInfo.signatureMethod.GetText(), subjectCert, preQueryString, signatureValue);

			// The computed value is stored first, and the XML is then rebuilt, so the forwarded
			// element carries it.
			this.signatureInfo.signatureValue.SetText(signatureValue.GetText());

			this.signatureInfo.BuildSignatureXml();

			this.RecordSpan(80, 0);

			if (tracer != null) {
				tracer.eW(traceEnabled);
			}
		}																													// End of AddSignatureTask.Append().

		/// <summary>
		/// EndDocument SAX event handler.
		/// </summary>
		protected internal override void FinishDocument2() {
			base.FinishDocument2();

			// The end of the document is passed to the target writer as well, so its output is
			// complete.
			this.writer.FinishDocument2();
		}																														// End of AddSignatureTask.EndDocument().

		/// <summary>
		/// Forwards the event to the C14nWriter that contains the NewSignature element.
		/// </summary>
		/// <param name="iType">The event type.</param>
		/// <param name="strText">The text of the event.</param>
		protected internal override void ForwardEvent(int iType, string strText) {
			this.writer.ForwardEvent(iType, strText);
		}
	}
}
