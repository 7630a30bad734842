using System;

namespace App.Messaging {
	/// <summary>
	/// Implements the sign task on standalone data object.
	/// </summary>
	internal sealed class SignatureContext2 : SignatureContext {
		/// <summary>
		/// Only Verify and Sign are set by this class; Idle is set on exit, and the Invalid and Id
		/// constants are not used in the code shown.
		/// </summary>
		private const int ModeIdle= 0;													// The sign/verify mode is Idle.
		private const int ModeVerify= 1;												// The sign/verify mode is Verify signature.
		private const int ModeSign= 2;												// The sign/verify mode is Sign XML.
		private const int ModeInvalid= -1;												// Invalid enum value.

		private const int IdBefore= 0;													// Before Id attribute name.
		private const int IdBetween= 1;													// Between Id attribute name and value.
		private const int IdAfter= 2;													// After Id attribute value.

		private SignatureProcessor signatureInfo;											// The SignatureInfo to sign XML or to verify the signature.
		private StringList signatures;														// The collection of Signature elements found in XML.
		private ByteBuffer2 xpath;															// The XPath location value.
		private BinaryBuffer signedData;															// The byte array containing signed data.

		private int mode;												// The current mode of the sign or verify task.
		private int relationship= 0;																// Where is the signature relative to the element identified by SignatureXPath?

		private CertificateHolder signerKey= null;															// The ObjectInfo object storing all external cert information.

		private CertificateHolder keyInfo= null;															// The object containing the Subject Cert information.

		private ObjectList signatureInfoList;											// The list of references for the current signature.
		private bool verified= false;															// Indicates whether the signature is verified or not.

		private mUh eventManager= null;													// The Sign/Verify event manager.

		/// <summary>
		/// Creates a new SignVerifyTask object.
		/// </summary>
		public SignatureContext2(object owner, object state) : base(owner, state) {
			// The collections are created here as well as in Reset, because Reset can throw and
			// that exception is swallowed below.
			signatureInfo= new SignatureProcessor();

			signatures= new StringList();
			xpath= new ByteBuffer2();
			signedData= new BinaryBuffer();

			this.signatureInfoList= new ObjectList();

			if (owner is mUh) {
				eventManager= (mUh)owner;
			}

			// A failure in Reset during construction is ignored, leaving default field values.
			try {
				Reset();
			} catch (CodedException) {
			}	

			verified= false;
		}																																			// End of SignverifyTask.SignVerifyTask(TaskListener, Object).

		/// <summary>
		/// Returns the references used by the verified signature.
		/// </summary>
		/// <returns>The collection of references.</returns>
		public ObjectList GetReferences() {
			return this.signatureInfo.references;
		}																// End of SignVerifyTask.GetReferences().

		/// <summary>
		/// Returns the object that contain certificate information.
		/// </summary>
		/// <returns>The object containing the signer cert information.</returns>
		public CertificateHolder GetSignerKey() {
			return signerKey;
		}

		/// <summary>
		/// Sets the object that contain certificate information.
		/// </summary>
		/// <param name="ds">The object containing the signer cert information.</param>
		public void SetSignerKey(CertificateHolder ds) {
			signerKey= ds;
		}

		/// <summary>
		/// Returns the object that contain certificate information.
		/// </summary>
		/// <returns>The object containing the subject cert information.</returns>
		public CertificateHolder GetKeyInfo() {
			return keyInfo;
		}

		/// <summary>
		/// Sets the object that contain certificate information.
		/// </summary>
		/// <param name="ds">The subject cert information.</param>
		public void SetKeyInfo(CertificateHolder ds) {
			keyInfo= ds;
		}

		/// <summary>
		/// Returns the vector containing the references.
		/// </summary>
		/// <returns>The list of references for the current signature.</returns>
		public ObjectList GetSignatureInfoList() {
			return this.signatureInfoList;
		}																// End of SignVerifyTask.GetReferences().

		/// <summary>
		/// Returns the binary data to be signed or verified.
		/// </summary>
		/// <returns>The binary data.</returns>
		public byte[] GetSignatureBytes() {
			return signedData.ToArray();
		}

		/// <summary>
		/// Returns the value of the specified property id.
		/// </summary>
		/// <param name="nProperty">Identifies the property to set the value for.</param>
		/// <returns>Property item.</returns>
		protected internal override string GetPropertyValue(ConfigRequest nProperty) {
			// Each property works both ways: when IsRead() is true the value is read, and otherwise the
			// given value is stored and an empty string is returned.
			if(nProperty.IsNamed("SignatureID")) {
				if (nProperty.IsRead()) {
					return GetSignatureId();
				} else {
					this.SetSignatureId(nProperty.GetRawValue());
					return "";
				}
			} else if (nProperty.IsNamed("SignatureXML")) {
				if (nProperty.IsRead()) {
					return GetSignedInfoXml();
				} else {
					SetSignedInfoXml(nProperty.GetRawValue());
					return "";
				}
			} else if (nProperty.IsNamed("KeyInfoXML")) {
				if (nProperty.IsRead()) {
					return signatureInfo.referenceStore.j.B();
				} else {
					signatureInfo.referenceStore.j.y(nProperty.GetRawValue());
					return "";
				}
			} else if (nProperty.IsNamed("KeyName")) {
				if (nProperty.IsRead()) {
					return signatureInfo.referenceStore.h.B();
				} else {
					signatureInfo.referenceStore.h.y(nProperty.GetRawValue());
					return "";
				}
			} else if (nProperty.IsNamed("SignatureRelationship")) {
				if (nProperty.IsRead()) {
					return relationship + "";
				} else {
					// The value is taken without a range check; only 0 and 1 give a placed
					// signature in the appender.
					relationship= nProperty.GetInt();
					return "";
				}
			} else if (nProperty.IsNamed("SignerCertCount") && nProperty.IsRead()) {
				return signatureInfo.referenceStore.i.j() + "";
			} else if (nProperty.IsNamed("SignerCertEncoded") && nProperty.IsRead()) {
				// An index outside the certificate list gives an empty string instead of an
				// exception.
				int index= nProperty.GetIndex();

				if (index < 0 || index >= signatureInfo.referenceStore.i.j()) {
					return "";
				} else {
					return signatureInfo.referenceStore.i.u(index);
				}
			} else {
				return base.GetPropertyValue(nProperty);
			}
		}																// End of SignVerifyTask.GetProperty(int).

		/// <summary>
		/// Event when the beginning and ending of a certain task was happened.
		/// </summary>
		/// <param name="taskId">The task is identified by their taskId.</param>
		/// <param name="message">The status message.</param>
		public override void OnStatus(int taskId, string message) {
			if (eventManager != null) {
				eventManager.CG(taskId, message);
			}
		}																				// End of SignVerifyTask.MIOnBeginningOrEndingTask(int, boolean).

		/// <summary>
		/// Information event.
		/// </summary>
		/// <param name="identifier">Signature Info.</param>
		/// <param name="bIsValid">Valid Signature?.</param>
		public void FireSignatureInfo(string identifier, bool bIsValid) {
			if (eventManager != null) {
				eventManager.Ce(identifier, bIsValid);
			}
		}																					// End of SignVerifyTask.MIOnSignatureInfoReceived(string, boolean, string).

		/// <summary>
		/// Fired when exceptions were happened.
		/// </summary>
		/// <param name="message">The exception message.</param>
		public override void OnMessage(string message) {
			if (eventManager != null) {
				eventManager.Cn(message);
			}
		}

		/// <summary>
		/// Progress monitor event.
		/// </summary>
		/// <param name="nTotalSize">Total Number of bytes to process.</param>
		/// <param name="nCurrentSize">Number of read bytes currently.</param>
		/// <param name="nStatus">Status of the task (START or END).</param>
		/// <param name="bCancel">Cancel the task.</param>
		public override void OnProgress(long nTotalSize, int nCurrentSize, int nStatus, bool[] bCancel) {
			if (eventManager != null) {
				eventManager.o(nTotalSize, nCurrentSize, nStatus, bCancel);
			}
		}																				// End of SignVerifyTask.MIOnProgressMonitor(int, int, int, bool[]).

		/// <summary>
		/// Returns the index of the canonicalization method used in the signature.
		/// </summary>
		/// <returns>The canonicalization method index.</returns>
		public int GetDefaultNamespace() {
			return base.GetC14nIndex(signatureInfo.canonicalizationMethod.GetText());
		}																					// End of SignVerifyTask.GetInputLength().

		/// <summary>
		/// Gets the signature algorithm used in the signature.
		/// </summary>
		/// <returns>The signature algorithm.</returns>
		public string GetSignatureMethod() {
			return signatureInfo.signatureMethod.GetText();
		}																						// End of SignVerifyTask.GetSignatureAlgorithm().

		/// <summary>
		/// Gets the Signature Id that was found in the XML Signature element.
		/// </summary>
		/// <returns>The signature Id.</returns>
		public string GetSignatureId() {
			return signatureInfo.signatureId.GetText();
		}																						// End of SignVerifyTask.GetSignatureId().

		/// <summary>
		/// Gets the XML Signature element used in the signature.
		/// </summary>
		/// <returns>The XML Signature element.</returns>
		public string GetSignedInfoXml() {
			return signatureInfo.signatureXml.GetText();
		}																						// End of SignVerifyTask.GetXMLSignature().

		/// <summary>
		/// Gets the XPath location that is used to locate the XML element to be signed.
		/// </summary>
		/// <returns>The XPath location.</returns>
		public string GetXPath() {
			return xpath.GetText();
		}																						// End of SignVerifyTask.GetXPath().

		/// <summary>
		/// Sets the canonicalization method identified by the specified index.
		/// </summary>
		/// <param name="nIndex">The canonicalization method index.</param>
		public void SetRelationship(int nIndex) {
			// Despite its name, this method sets the canonicalization method from its index.
			MapC14nIndexToName(nIndex, ResultBuffer);

			this.signatureInfo.canonicalizationMethod.SetText(ResultBuffer.B());
		}

		/// <summary>
		/// Sets the signature algorithm to be used in the signature.
		/// </summary>
		/// <param name="sSignatureAlgorithm">The signature algorithm.</param>
		public void SetSignatureMethod(string sSignatureAlgorithm) {
			signatureInfo.signatureMethod.SetText(sSignatureAlgorithm);
		}																					// End of SignVerifyTask.SetSignatureAlgorithm(string).

		/// <summary>
		/// Sets the signature id to be used in the signature.
		/// </summary>
		/// <param name="sSignatureId">The signature id.</param>
		public void SetSignatureId(string sSignatureId) {
			signatureInfo.signatureId.SetText(sSignatureId);
		}																					// End of SignVerifyTask.SetSignatureId(string).

		/// <summary>
		/// Sets the XML signature to be used in the signature.
		/// </summary>
		/// <param name="sXMLSignature">The XML signature.</param>
		public void SetSignedInfoXml(string sXMLSignature) {
			signatureInfo.signatureXml.SetText(sXMLSignature);
		}																					// End of SignVerifyTask.SetXMLSignature(string).

		/// <summary>
		/// Sets the pre-querystring (an optional data that goes at the beginning of the stream to be signed)
		/// </summary>
		/// <param name="preQueryString">The pre-querystring.</param>
		public void AddSignatureData(string preQueryString) {
			signedData.SetString(preQueryString);
		}																					// End of function SignVerifyTask.SetPreQueryString(string).

		/// <summary>
		/// Sets the XPath location used to identify the XML element to be signed.
		/// </summary>
		/// <param name="sXPath">The XPath location.</param>
		public void SetXPath(string sXPath) {
			xpath.SetText(sXPath);
		}																						// End of SignVerifyTask.SetXPath(string).

		/// <summary>
		/// Sets the binary data to be signed or verified.
		/// </summary>
		/// <param name="btSignData">The binary data.</param>
		public void SetSignatureBytes(byte[] btSignData) {
			signedData.SetArray(btSignData);
		}																						// End of SignVerifyTask.SetSignatureData(byte[]).

		/// <summary>
		/// Resets SignVerify properties data members for another input; Called just before Task method.
		/// </summary>
		public override void Reset() {
			// Reset puts the task in verify mode with root XPath "/" and relationship 0, and
			// clears the found signatures and the signed data.
			base.Reset();

			mode= ModeVerify;															// Signature verification search.
			relationship= 0;														// To add signature as a sibling of the target element.

			if (signatureInfo == null) {
				signatureInfo= new SignatureProcessor();
			}
			if (signatures == null) {
				signatures= new StringList();
			}
			if (signedData == null) {
				signedData= new BinaryBuffer();
			}
			if (xpath == null) {
				xpath= new ByteBuffer2();
			}

			signatures.Clear();
			signedData.Reset();

			SetMatchMode(2);														// Signature element searching.
			signatureInfo.FinishDocument();

			signatureInfo.SetTracer(base.GetTracer());

			xpath.SetText("/");
		}																				// End of SignVerifyTask.ResetProperties(.));

		/// <summary>
		/// Walks the XML document, and if the specified XPath Matches any Signature Elements it adds the given signature to the Document.
		/// </summary>
		public void SignXml() {
			mode= ModeSign;																// XML signing.

			TraceInfo("Starting to sign XML.");

			bool addedReference= false;

			try {
				// With no references given, a default reference is added for the call and removed
				// in finally, so the caller's list is the same afterwards.
				addedReference= this.signatureInfo.references.F() == 0;

				if (addedReference) {
					SignatureReference reference= new SignatureReference();

					this.signatureInfo.references.Add(reference);
				}

				// Stream input is first written to a temporary file, because each step walks the
				// input again: digests, then append. The finally block deletes that file.
				if (this.InputStream != null || eog) {
					ByteBuffer2 tempFileName= new ByteBuffer2();

					this.WriteTempFileName(tempFileName);

					this.SetInputPath(tempFileName.GetText());

				}

				RecordSegment(0, 100, 0, 0);
				// The order matters: the digests must exist before the SignedInfo is rebuilt, and
				// the rebuilt XML is what the appender signs.
				CalculateDigestValues();
				UpdateSignatureInfo();
				AddSignature();
				RecordSegment(0, 100, 100, 0);

			} finally {

				TraceInfo("Finished signing XML.");

				// The finally block always runs, even on failure: mode goes back to idle and the
				// input path is cleared, so the next call starts fresh.
				this.mode= ModeIdle;															// Reset mode to idle.

				if (addedReference) {
					this.signatureInfo.references.Clear();
				}

				this.DeleteFileSafely(this.GetInputPath());

				this.SetInputPath("");

			} // End of try/finally.

		}																				// End of SignVerifyTask.SignXML().

		/// <summary>
		/// Walks the XML document, and if the specified XPath Matches any Signature Elements it verifies all SignedInfo elements it finds.
		/// </summary>
		public void VerifySignatures() {
			this.mode= ModeVerify;															// Set mode.

			TraceInfo("Starting to verify signature(s).");

			i();

			try {
				if (this.InputStream != null || eog) {
					ByteBuffer2 tempFileName= new ByteBuffer2();

					this.WriteTempFileName(tempFileName);

					this.SetInputPath(tempFileName.GetText());

				}

				this.RecordSegment(0, 100, 0, 0);

				FindSignatures();

				RecordSegment(50, 95, 0, 0);

				// ... use progress monitor ...
				for (int index = 0; index < this.signatures.Size(); index++) {
					// The 50 to 95 progress band is shared evenly among the signatures. For
					// example, with 3 signatures the second one gets 65 to 80.
					int start = 50 + (45 * index) / (this.signatures.Size());
					int end = 50 + (45 * (index + 1)) / (this.signatures.Size());

					TraceInfo(this.FormatIntWith("Verifying signature {0}:", index));

					oU(start);
					oR(end);
					// A failing signature throws, so the signatures after it are not checked.
					this.VerifySignature(signatures.Get(index));
				}

				RecordSegment(50, 95, 100, 0);
				this.RecordSegment(0, 100, 100, 0);

			} finally {

				TraceInfo("Finished verify signature(s).");

				this.mode= ModeIdle;															// Reset mode to idle.

				this.DeleteFileSafely(this.GetInputPath());

				this.SetInputPath("");

			} // End of try/finally.

		}																				// End of SignVerifyTask.verifySignature().

		/// <summary>
		/// Walks the XML document and finds all the signature elements that match the specified XPath.
		/// </summary>
		private void FindSignatures() {
			SignatureFinder finder= new SignatureFinder();

			this.ReportProgress(5);
			this.ReportStep(45);

			finder.SetTracer(base.GetTracer());
			finder.CopySettingsFrom(this);

			// At the end of the document, the collection of all the signature elements will be stored in signatures.
			finder.FindSignatures(signatures);

			if (signatures.Size() == 0) {
				// A document with no signature is an error (606), not a successful verification of
				// nothing.
				throw new CodedException(606, "Cannot find a valid signature in the XML document.");
			}
		}																				// End of SignVerifyTask.FindSignatures().

		/// <summary>
		/// Verifies the specified signature element.
		/// </summary>
		/// <param name="tsSignature">The XML signature element.</param>
		private void VerifySignature(string tsSignature) {
			int start= base.B();
			int end= this.IsPreserveWhitespace();

			if (this.signerKey == null) {
				this.signerKey= new CertificateHolder();
			}

			CertificateHolder parsedKey= new CertificateHolder();

			// Per-signature state is reset so that references from the previous signature do not
			// take part.
			signatureInfo.ResetSignature(true);

			DeleteFileSafely("");
			signatureInfo.signatureXml.SetText(tsSignature);

			this.RecordSpan(10, 0);

			signatureInfo.ParseSignature(this, parsedKey);				// Find SignatureInfo and QueryString, compute size of information, and read it.
			
			this.RecordSpan(30, 0);

			// Copy ObjectInfo only if it is overwritable by the return value from the signature info event handler.
			if (signatureInfo.referenceStore.eoj == true) {
				this.signerKey= parsedKey;
			}

			this.TraceDebug("Firing SignatureInfo event.");

			// The handler can change the references or the key before the digests are checked,
			// which is why the references are read again just after.
			FireSignatureInfo(GetSignatureId(), signatureInfo.referenceStore.eoj);
			this.TraceDebug("SignatureInfo event has returned. The current references are:");

			signatureInfo.GetContentText();
			// Progress is placed inside the signature's band. For example, with start 50 and end
			// 65 the digest step reports 55 to 59.
			ReportProgress(start + (((end - start) * 35) / 100));
			ReportStep(start + (((end - start) * 65) / 100));

			VerifyDigestValues();

			ReportProgress(start);
			ReportStep(end);

			CheckSignatureValue();
		}																								// End of SignVerifyTask.VerifySignature(string).

		/// <summary>
		/// Verifies digest for the current signature.
		/// </summary>
		private void VerifyDigestValues() {
			TraceInfo("Verifying digest value for all references.");

			DigestProcessor processor= new DigestProcessor();

			processor.SetTracer(base.GetTracer());
			processor.CopySettingsFrom(this);

			processor.VerifyDigests(signatureInfo, base.j(), v());

			TraceInfo("Finished verifying digest value for all references.");
		}


		/// <summary>
		/// Checks signature value for the current signature.
		/// </summary>
		private void CheckSignatureValue() {
			TraceInfo("Starting to verify signature value.");

			RsaCipher rsa = new RsaCipher(null, new object());
			DsaSigner dsa = new DsaSigner(null, new object());
			RawSignatureComputer raw= new RawSignatureComputer(null, new object());

			ByteBuffer2 signedInfo = new ByteBuffer2();
			SignedInfoBuilder builder= new SignedInfoBuilder();

			int algorithm = -1;

			this.RecordSpan(70, 0);

			builder.SetTracer(base.GetTracer());

			// The SignedInfo is canonicalized from the stored Signature XML; the signature value
			// is checked over these bytes, not over the raw text.
			builder.B(signatureInfo.canonicalizationMethod.GetText(), "SignedInfo", base.j(), v(), signatureInfo.inclusiveNamespaces.GetText());
			builder.j(signatureInfo.signatureXml.GetText(), true);

			signedInfo.SetText(builder.H());

			// Only RSA-SHA256, RSA-SHA1, DSA-SHA1 and HMAC-SHA1 are accepted; any other method
			// fails with 602 before any key is used.
			if (XmlAlgorithmMapper.MatchesPattern(signatureInfo.signatureMethod.GetText(), XmlAlgorithmMapper.RsaSha256Name)) {
				rsa.SetHashAlgorithmIndex(2);
				algorithm= 0;
			} else if (XmlAlgorithmMapper.MatchesPattern(signatureInfo.signatureMethod.GetText(), XmlAlgorithmMapper.RsaSha1Name)) {
				rsa.SetHashAlgorithmIndex(0);
				algorithm= 0;
			}	else if (XmlAlgorithmMapper.MatchesPattern(signatureInfo.signatureMethod.GetText(), XmlAlgorithmMapper.DsaSha1Name)) {
				dsa.SetKeySize(0);
				algorithm= 1;
			} else if (XmlAlgorithmMapper.MatchesPattern(signatureInfo.signatureMethod.GetText(), XmlAlgorithmMapper.HmacSha1Name)) {
				algorithm= 2;
			} else {
				throw new CodedException(602, this.FormatWithArg("Signature algorithm '{0}' is not supported.", signatureInfo.signatureMethod.GetText()));
			}

			byte[] data = StringUtil2.GetUtf8Bytes(signedInfo.GetText());		// Convert SignedInfo to byte array.
			byte[] signature = StringUtil2.DecodeBase64(signatureInfo.signatureValue.GetText());	// Convert signature data to byte array.

			if(algorithm == 0 || algorithm == 1) {
				// The public key methods need a key from the KeyInfo; HMAC does not, so it skips
				// this check.
				if (!this.HasKeyMaterial(signerKey)) {
					throw new CodedException(611, "Failed to parse certificate: KeyInfo does not contain X509Data or KeyValue.");
				}
			}

			if (algorithm == 0) {
				rsa.SetSignerCertificate(signerKey);
				rsa.SetSignatureBytes(signature);
				rsa.SetInputData(data);

				if (!rsa.Verify()) {
					throw new CodedException(604, "Failed to verify signature using SignerCert.");
				}

			} else if (algorithm == 1) {
				dsa.SetSignerKey(this.signerKey);
				dsa.SetSignatureBytes(signature);
				dsa.SetStreamBytes(data);

				if (!dsa.Verify()) {
					throw new CodedException(604, "Failed to verify signature using SignerCert.");
				}

			} else {	// End of if (algorithm == 0).
				ByteBuffer2 computed= new ByteBuffer2();

				raw.A(false);
				raw.M(11);
				raw.x(data);

				// In the keyed-hash branch the signed data set on this task is passed to the raw
				// computer when not empty.
				if (signedData.CountBytes() > 0) {
					raw.p(signedData.ToArray());
				} else {
					throw new CodedException(604, "Failed to verify signature.");
				}

				raw.O();

				computed.SetText(StringUtil2.ToLatin1String(StringUtil2.EncodeBase64(raw.i(), false)));

				// The keyed-hash value is computed again and compared as text with the
				// SignatureValue.
				if (!computed.TextEquals(this.signatureInfo.signatureValue.GetText())) {
					throw new CodedException(604, "Failed to verify signature.");
				}

			}	// End of if-else (algorithm == 0).

			TraceInfo("Finished verifying signature value.");

			this.RecordSpan(90, 0);
		}																										// End of SignVerifyTask.CheckSignature().

		/// <summary>
		/// Walks the signed XML document calculating digest value for all references (test that they are correct).
		/// </summary>
		private void CalculateDigestValues() {
			DigestProcessor processor= new DigestProcessor();

			this.ReportProgress(5);
			this.ReportStep(45);

			processor.SetTracer(base.GetTracer());
			processor.CopySettingsFrom(this);

			processor.CalculateDigests(signatureInfo, base.j(), v());
		}																											// End of SignVerifyTask.CalcDigestValues().

		/// <summary>
		/// Appends extra certificates to the KeyInfo element if needed and updates SignatureInfo's internal data for signature calculation.
		/// </summary>
		private void UpdateSignatureInfo() {
			RecordSegment(50, 70, 0, 0);

			this.AppendCertificate();
			signatureInfo.BuildSignatureXml();

			RecordSegment(50, 70, 100, 0);
		}																														// End of SignVerifyTask.UpdateSignatureInfo(SignatureInfo).

		/// <summary>
		/// Appends x509 certificate to KeyInfo.
		/// </summary>
		private void AppendCertificate() {
			if(keyInfo != null) {
				ByteBuffer2 keyData= new ByteBuffer2();

				keyData.Append(keyInfo.ExportKeyData(false));

				// Line breaks are removed before the data goes into the KeyInfo XML.
				keyData.Replace("\r\n", "");

				// The exported data goes to one store if it holds an X509Data element and to the
				// other if not.
				if(keyData.Contains("<X509Data>")) {
					signatureInfo.referenceStore.t.y(keyData.GetText());
				} else {
					signatureInfo.referenceStore.e.y(keyData.GetText());
				}
			}
		}

		/// <summary>
		/// Walks the XML document and creates signatures and adds them to the xml.
		/// </summary>
		private void AddSignature() {
			SignatureAppender appender= new SignatureAppender();

			this.ReportProgress(75);
			this.ReportStep(95);

			// This context is passed to the appender as its output writer, so this call is made
			// before the walk starts.
			this.eW(true);

			appender.SetTracer(base.GetTracer());
			appender.CopySettingsFrom(this);

			appender.AppendSignature(this, this.xpath.GetText(), this.relationship, base.j(), this.v(), this.signatureInfo, this.keyInfo, this.signedData);
		}
	}
}
