/*
 * Collects namespace declarations, header elements and body elements. BuildEnvelope then writes
 * them as paths under soap:Envelope into an XmlDocumentBuilder and returns its text. Header and
 * body names and values live in parallel lists that AddHeader and AddBodyElement keep in step, and
 * elements come out in the order they were added. When reading, ParseString watches for text
 * inside a soap:Fault element and records it as the pending error.
 */
using System;

namespace App.Messaging
{
	internal class SoapRequestBuilder : XmlRecordReader
	{
		 private ObjectList3 headerNames = new ObjectList3();
		public SoapRequestBuilder(RequestContext3 jf) : base(jf) { }
		private ObjectList3 headerValues = new ObjectList3();
		private ObjectList3 bodyNames = new ObjectList3();
		private ObjectList3 bodyValues = new ObjectList3();
		private PropertyMap namespaces = new PropertyMap();
        private XmlDocumentBuilder builder = new XmlDocumentBuilder();
        public void AddSoapNamespace() {
            namespaces.Put("xmlns:soap", "http://schemas.xmlsoap.org/soap/envelope/");
        }
        /// <summary>
        /// The soap prefix declaration is put again on every call. Put under the same key replaces
        /// the value, so it is declared once.
        /// </summary>
        public string BuildEnvelope() {
            AddSoapNamespace();
            IReadable kEnum = namespaces.GetKeys();
            while (kEnum.HasValue()) {
                string key = (string) kEnum.GetValueObject();
                // Each namespace becomes an attribute path on the envelope: the key "xmlns:x"
                // gives "soap:Envelope@xmlns:x".
                builder.AddValue("soap:Envelope@" + key, (string) namespaces.Get(key));
            }
            for (int i = 0; i < headerNames.Size(); i++) {
                builder.AddValue("soap:Envelope/soap:Header/" + (string) headerNames.Get(i),
                        (string) headerValues.Get(i));
            }
            for (int i = 0; i < bodyNames.Size(); i++) {
                builder.AddValue("soap:Envelope/soap:Body/" + (string) bodyNames.Get(i),
                        (string) bodyValues.Get(i));
            }
            return builder.ToString();
        }
        public void AddNamespace(string key, string val) {
            namespaces.Put(key, val);
        }
        public void AddHeader(string key, string val) {
            headerNames.Add(key);
            headerValues.Add(val);
        }
        public void AddBodyElement(string key, string val) {
            bodyNames.Add(key);
            bodyValues.Add(val);
        }
        /// <summary>
        /// A blank path defaults to "/Envelope" before the work is handed to the inherited
        /// ParseStringCore.
        /// </summary>
        public void AddElementWithAttributes(string key, PropertyMap data, string path, bool values) {
            if (StringUtil.IsNullOrEmpty(path)) {
                path = "/Envelope";
            }
            ParseStringCore(key, data, path, values);
        }

        public void ParseString(string data) {
			// Only the first error is kept. Once PendingError is set, later text is ignored and
			// not forwarded.
			if (PendingError != null) {
				return;
			}
			try {
				// Matching is case-insensitive on the current indexed path, so text anywhere under
				// a soap:Fault element becomes the error message.
				if (IndexedPath.ToString().ToLower().Contains("/soap:fault/")) {
					PendingError = new WrappedException2("SOAP Fault: " + data);
				}
			} catch (Exception e) {
				PendingError = e;
			}
			// The text is still forwarded in the same call that records a fault.
			OnText(data);
        }
		
    }
}
