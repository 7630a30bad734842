using System;

namespace App.Messaging {
	/// <summary>
	/// Defines a reference in an XML signature: The XPath location of the element to be signed and how to transform and digest the element.
	/// </summary>
	internal sealed class SignatureReference : System.ICloneable {
		ByteBuffer2 xpath= new ByteBuffer2();	// The XPath location value.
		ByteBuffer2 uri= new ByteBuffer2();	// The URI attribute value.
		ByteBuffer2 digestMethod= new ByteBuffer2();	// The DigestMethod element value.
		ByteBuffer2 digestValue= new ByteBuffer2();	// The DigestValue element value.
		ByteBuffer2 transforms= new ByteBuffer2();	// The Transform element value.
		ByteBuffer2 preQueryString= new ByteBuffer2();	// The pre-query-string value.

		DigestEngine digestEngine= new DigestEngine();

		/// <summary>
		/// Marks a reference as already done; the digest tasks skip any reference with this set.
		/// </summary>
		bool digestComputed= false;	// Indicates whether URI is verified or not.

		/// <summary>
		/// Retrieves all the Transform Element strings for this XML element and prepares the digest calculation.
		/// </summary>
		/// <param name="c14n">C14nWriter.</param>
		/// <param name="eVerifyEnclosingSignatureElements">Verify enclosing signature elements as well?.</param>
		/// <param name="bMatchAssertionID">Match the assertion ID value?.</param>
		/// <param name="bValidateWhileSigning">Validate the URI during the process of Sign or VerifySignature?.</param>
		public void ComputeDigest(ReferenceSource c14n, bool eVerifyEnclosingSignatureElements, bool bMatchAssertionID, bool bValidateWhileSigning) {
			StringList transformList= new StringList();
			StringList prefixList= new StringList();

			// The engine is reset first, since a reference can be digested again: once when
			// signing and again when verifying.
			this.digestEngine.fX();
			this.digestEngine.SetTracer(c14n);
			this.digestEngine.v(0);

			this.digestEngine.y(GetDigestAlgorithm());
			this.digestEngine.TokenizeIntoList(this.GetTransform(), ",", transformList);
			// The prefix list is indexed by transform position. Each non-ENVELOPED transform reads
			// the entry at its own index, so a shorter prefix list must still be valid at that
			// index.
			this.digestEngine.TokenizeStrictIntoList(GetInclusivePrefixes(), ",", prefixList);

			bool hasTransform= false;

			for (int index= 0; index < transformList.Size(); index++) {
				// The pattern is checked against each transform name. ENVELOPED only leaves out
				// Signature elements, and only when verifying; it does not select the content.
				if (XmlAlgorithmMapper.MatchesPattern("ENVELOPED", transformList.Get(index))) {
					// No pre-query-string.
					if (eVerifyEnclosingSignatureElements) {
						this.digestEngine.g("Signature", 1);
					}
				} else {
					hasTransform= true;

					this.digestEngine.B(transformList.Get(index), this.GetXPath(), bMatchAssertionID, bValidateWhileSigning, prefixList.Get(index));
				}
			}

			// A C14N step is always added last, whatever transforms are listed.
			this.digestEngine.B("C14N", "", bMatchAssertionID, bValidateWhileSigning, "");

			// With no transform beyond ENVELOPED, the reference's own XPath selects the content;
			// otherwise the transforms are given the XPath.
			if (hasTransform == false) {
				this.digestEngine.g(GetXPath(), 0);
			}
		}																									// End of VerifyDigestTask.CalcDigestValue(string, string, bool, bool).

		/// <summary>
		/// Initializes the reference with information from the corresponding Reference XML element.
		/// </summary>
		/// <param name="strXPath">Location path to data to be signed.</param>
		/// <param name="strURI">Reference data to be signed.</param>
		/// <param name="strDigestMethod">Digest algorithm.</param>
		/// <param name="strDigestValue">Digest value.</param>
		/// <param name="strTransforms">A comma separated list of transforms (C14N).</param>
		public SignatureReference(string strXPath, string strURI, string strDigestMethod, string strDigestValue, string strTransforms) {
			Reset();

			xpath.SetText(strXPath);
			uri.SetText(strURI);
			digestMethod.SetText(strDigestMethod);
			digestValue.SetText(strDigestValue);
			transforms.SetText(strTransforms);
		}																													// End of SignRequest.Reference.Reference(string, string, string, string, string[]).

		/// <summary>
		/// Creates a new Reference object.
		/// </summary>
		/// <remarks>Use the public property functions to initialize this reference before adding it to the SignatureInfo structure.</remarks>
		public SignatureReference()	{
			Reset();
		}																												// End of SignRequest.Reference.Reference().

		public void Reset() {
			xpath.SetText("/");
			uri.Reset();
			// Defaults: the root XPath, a SHA1 digest and the C14N transform, with no URI and no
			// digest value.
			digestMethod.SetText("SHA1");
			digestValue.Reset();
			transforms.SetText("C14N");
			this.preQueryString.Reset();

			digestComputed= false;
		}																										// End of SignRequest.Reference.Reset().

		/// <summary>
		/// Passes data of the referenced entity to the digest calculation and, at the end, saves the digest.
		/// </summary>
		/// <param name="strData">The data to process.</param>
		/// <param name="bEnd">Is this the end of the document?.</param>
		public void ProcessData(string strData, bool bEnd) {
			this.digestEngine.j(strData, bEnd);

			// The digest is stored only if the engine took in data, so a reference whose target
			// never appeared keeps an empty value.
			if (bEnd && this.digestEngine.A() > 0) {
				SetDigestValue(digestEngine.H());
			}
		}																								// End of FindDigestTask.startElement(string, bool).

		/// <summary>
		/// Gets the XPath location that selects the element to be signed.
		/// </summary>
		/// <returns>The XPath location of the element.</returns>
		public string GetXPath() {
			return this.xpath.GetText();
		}																								// End of SignRequest.Reference.GetElementId().

		/// <summary>
		/// Gets the URI attribute of the element.
		/// </summary>
		/// <returns>The URI value.</returns>
		public string GetUri() {
			return this.uri.GetText();
		}																						// End of SignRequest.Reference.GetURI().

		/// <summary>
		/// Gets the name of the algorithm used to compute the digest.
		/// </summary>
		/// <returns>The digest algorithm.</returns>
		public string GetDigestAlgorithm() {
			return this.digestMethod.GetText();
		}																					// End of SignRequest.Reference.GetDigestMethod().

		/// <summary>
		/// Gets the digest value of the referenced entity.
		/// </summary>
		/// <returns>The digest value.</returns>
		public string GetDigestValue() {
			return this.digestValue.GetText();
		}																						// End of SignRequest.Reference.GetDigestValue().

		/// <summary>
		/// Gets a comma delimited list of transforms.
		/// </summary>
		/// <returns>A comma delimited list of transforms.</returns>
		public string GetTransform() {
			return transforms.GetText();
		}																		// End of SignRequest.Reference.GetTransforms().

		/// <summary>
		/// Gets the pre-query string.
		/// </summary>
		/// <returns>The pre-query string.</returns>
		public string GetInclusivePrefixes() {
			return preQueryString.GetText();
		}																											// End of SignRequest.Reference.GetPreQueryString().

		/// <summary>
		/// True, if the URI is already verified; False, otherwise.
		/// </summary>
		/// <returns>URI verrified?</returns>
		public bool IsDigestComputed() {
			return this.digestComputed;
		}																											// End of SignRequest.Reference.IsURIVerified().

		/// <summary>
		/// Sets XPath location that selects the element to be signed.
		/// </summary>
		/// <param name="sElementID">The XPath location of the element.</param>
		public void SetXPath(string sElementID) {
			this.xpath.SetText(sElementID);
		}																									// End of SignRequest.Reference.SetElementID(string).

		/// <summary>
		/// Sets the URI attribute of the element.
		/// </summary>
		/// <param name="sURI">The URI value.</param>
		public void SetUri(string sURI) {
			this.uri.SetText(sURI);
		}																						// End of SignRequest.Reference.SetURI(string).

		/// <summary>
		/// Sets the name of the algorithm used to compute the digest.
		/// </summary>
		/// <param name="sDigestMethod">The digest method.</param>
		public void SetDigestAlgorithm(string sDigestMethod) {
			this.digestMethod.SetText(sDigestMethod);
		}																						// End of SignRequest.Reference.SetDigestMethod(string).

		/// <summary>
		/// Sets the digest value of the referenced entity.
		/// </summary>
		/// <param name="sDigestValue">Base64 encoded string of the digest value.</param>
		public void SetDigestValue(string sDigestValue) {
			this.digestValue.SetText(sDigestValue);
		}																						// End of SignRequest.Reference.SetDigestValue(byte[]).

		/// <summary>
		/// Sets C14N tranform. (Comma separator between multiple transforms deprecated).
		/// </summary>
		/// <param name="vTransforms">Sets the Transforms (only C14N format supported).</param>
		public void SetTransform(string vTransforms) {
			transforms.SetText(vTransforms);
		}																					// End of SignRequest.Reference.SetTransforms(bool vTransforms).

		/// <summary>
		/// Sets the pre-query string.
		/// </summary>
		/// <param name="strPreQueryString">The URI encoded string.</param>
		public void SetInclusivePrefixes(string strPreQueryString) {
			this.preQueryString.SetText(strPreQueryString);
		}																						// End of SignRequest.Reference.SetPreQueryString(string).

		/// <summary>
		/// Sets a flag to indicate whether the URI is verified or not.
		/// </summary>
		/// <param name="bFlag">True/False.</param>
		public void SetDigestComputed(bool bFlag) {
			this.digestComputed= bFlag;
		}																						// End of SignRequest.Reference.SetURIVerified(bool).

		/// <summary>
		/// Deep copies this object.
		/// </summary>
		/// <returns>Returns a new object containing the same values.</returns>
		public object Clone() {
			// The computed flag and the digest engine are not copied, so a clone always starts as
			// not computed.
			SignatureReference copy= new SignatureReference(xpath.GetText(), uri.GetText(), digestMethod.GetText(), digestValue.GetText(), transforms.GetText());

			copy.SetInclusivePrefixes(this.GetInclusivePrefixes());

			return copy;
		}																					// End of SignRequest.Reference.Clone().

	}	// End of class SignRequest.Reference.

}
