using System;

namespace App.Messaging {
	/// <summary>
	/// The Sign Task used to verify digest values for all references.
	/// </summary>
	internal sealed class DigestProcessor : XmlNamespaceWriter {
		private SignatureProcessor signatureInfo= null;
		/// <summary>
		/// Holds the digests read from the signature in reference order; the comparison pass reads
		/// them back by the same index.
		/// </summary>
		private StringList expectedDigests = new StringList();

		/// <summary>
		/// Creates a new verify digest (internal) task.
		/// </summary>
		public DigestProcessor() : base(null, new object()) {}

		/// <summary>
		/// Verifies the digest values of all references.
		/// </summary>
		/// <param name="signatureInfo">The SignatureInfo structure containing information about signature.</param>
		/// <param name="bMatchAssertionID">Match the assertion ID value specified in the SignatureInfo structure?</param>
		/// <param name="bValidateWhileSigning">Validate the URI during the process of Sign or VerifySignature?</param>
		public void VerifyDigests(SignatureProcessor signatureInfo, bool bMatchAssertionID, bool bValidateWhileSigning) {
			this.signatureInfo= signatureInfo;

			this.expectedDigests.Clear();

			for (int index= 0; index < this.signatureInfo.references.F(); index++) {
				SignatureReference reference= (SignatureReference) this.signatureInfo.references.s(index);
				// The expected value is saved before it is cleared, because the walk writes the
				// computed digest back into the same field.
				this.expectedDigests.Append(reference.GetDigestValue());
				reference.SetDigestValue("");

				// true asks the engine to leave out enveloping Signature elements, which is needed
				// for enveloped signatures during verification.
				reference.ComputeDigest(GetTracer(), true, bMatchAssertionID, bValidateWhileSigning);
			}	// End of for (i).

			// Report start of progress monitor session ...
			this.RecordSpan(0, 0);

			// Each event is sent to every unfinished reference, so one pass of the document
			// computes all digests.
			ProcessSource();

			// Report end of progress monitor session ...
			this.RecordSpan(100, 0);

			ByteBuffer2 expected= new ByteBuffer2();

			for (int refIndex= 0; refIndex < this.signatureInfo.references.F(); refIndex++) {
				SignatureReference reference= (SignatureReference) this.signatureInfo.references.s(refIndex);

				// Only references not already marked as computed are checked; those marked before
				// the walk are skipped.
				if (reference.IsDigestComputed() == false) {
					expected= new ByteBuffer2();
					expected.SetText(this.expectedDigests.Get(refIndex));

					if (expected.TextEquals(reference.GetDigestValue()) == false) {	// Do we have to check the digest?
						ByteBuffer2 message= new ByteBuffer2();

						// An empty computed digest means the reference target was not found, which
						// is reported apart from a value mismatch. Both cases throw error 603.
						if (this.g(reference.GetDigestValue()) == 0) {
							message.SetText("Cannot find XMLElement \"{1}\" with URI \"{0}\".");

							message.Replace("{0}", reference.GetUri());
							message.Replace("{1}", reference.GetXPath());
						} else {
							message.SetText("Failed to match digest value for the reference with URI \"{0}\": Expected \"{1}\" but was \"{2}\".");

							message.Replace("{0}", reference.GetUri());
							message.Replace("{1}", expected.GetText());
							message.Replace("{2}", reference.GetDigestValue());
						}

						TraceInfo(this.FormatIntWith("Error matching digest {0} value:", refIndex));

						TraceInfo(message.GetText());

						throw new CodedException(603, message.GetText());
					}	// End of if 	(expected.TextEquals(reference.GetDigestValue()) == false).
				}	// End of if (reference.IsDigestComputed() == false).

			}	// End of for (j).

		}	// End of VerifyDigestTask.VerifyDigestValues(SignaturInfo, bool, bool).

		/// <summary>
		/// Calculates the digest of all references.
		/// </summary>
		/// <param name="signatureInfo">The SignatureInfo structure containing information about signature.</param>
		/// <param name="bMatchAssertionID">Match the assertion ID value specified in the SignatureInfo structure?</param>
		/// <param name="bValidateWhileSigning">Validate the URI during the process of Sign or VerifySignature?</param>
		public void CalculateDigests(SignatureProcessor signatureInfo, bool bMatchAssertionID, bool bValidateWhileSigning) {
			this.signatureInfo= signatureInfo;

			ByteBuffer2 empty;

			for (int index= 0; index < this.signatureInfo.references.F(); index++) {
				SignatureReference reference= (SignatureReference)this.signatureInfo.references.s(index);

				// When signing there is no expected digest: the value is cleared, and whatever the
				// walk computes becomes the new DigestValue.
				reference.SetDigestValue("");

				// false keeps Signature elements in the digested content, since no signature
				// exists yet when signing.
				reference.ComputeDigest(GetTracer(), false, bMatchAssertionID, bValidateWhileSigning);
			}	// End of for (i).

			// Report start of progress monitor session ...
			this.RecordSpan(0, 0);

			ProcessSource();

			// Report end of progress monitor session ...
			this.RecordSpan(100, 0);

			empty= new ByteBuffer2();

			for (int refIndex= 0; refIndex < this.signatureInfo.references.F(); refIndex++) {
				SignatureReference reference= (SignatureReference)this.signatureInfo.references.s(refIndex);

				if (reference.IsDigestComputed() == false) {
					// An empty value after the walk means the reference's element was never found.
					if (empty.TextEquals(reference.GetDigestValue())) {	// Do we have to check the digest?
						ByteBuffer2 message= new ByteBuffer2();

						message.SetText("Failed to calculate digest value: Cannot find XMLElement \"{1}\" with URI \"{0}\".");

						message.Replace("{0}", reference.GetUri());
						message.Replace("{1}", reference.GetXPath());

						throw new CodedException(603, message.GetText());
					}	// End of if (empty.TextEquals(reference.GetDigestValue())).
				}	// End of if (reference.IsDigestComputed() == false).
			}	// End of for .
		}	// End of VerifyDigestTask.CalcDigestValues(SignatureInfo, bool, bool).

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

			for (int index = 0; index < this.signatureInfo.references.F(); index++) {
				SignatureReference reference= (SignatureReference)this.signatureInfo.references.s(index);

				// References already marked as computed get no more data.
				if (false == reference.IsDigestComputed()) {
					reference.ProcessData(strName, false);
				}
			}
		}

		/// <summary>
		/// EndDocument SAX event handler.
		/// </summary>
		protected internal override void FinishDocument2() {
			for (int index = 0; index < this.signatureInfo.references.F(); index++) {
				SignatureReference reference = (SignatureReference)this.signatureInfo.references.s(index);

				if (false == reference.IsDigestComputed()) {
					// The empty end call makes each engine finish and store its digest; this must
					// run before the base class ends the document.
					reference.ProcessData("", true);
				}
			}	// End of for .

			base.FinishDocument2();

		}	// End of VerifyDigestTask.endDocument().

	}	// End of VerifyDigestTask.
}
