using System;

namespace App.Messaging
{
    /// <summary>
    /// Builder-style API for parsing OPML documents; header entries and
    /// outlines are reported to an <see cref="OutlineListener"/>.
    /// </summary>
    internal sealed class OpmlReader : BaseCodec
    {
        /// <summary>
        /// Error code raised when the document misses the OPML root element.
        /// </summary>
        public const int MissingOpmlRootCode = 800;

        /// <summary>
        /// Error code raised when a required field is missing.
        /// </summary>
        public const int MissingFieldCode = 801;

        private XmlMarkupParser parser;
        private OutlineListener listener;

        /// <summary>
        /// A listener of another type is ignored, and notifications are then skipped.
        /// </summary>
        public OpmlReader(object listenerObject, object owner) : base(owner) {
            if (listenerObject is OutlineListener)
                listener = (OutlineListener)listenerObject;
            parser = new XmlMarkupParser(null, owner);
        }

        /// <summary>
        /// Explicitly clean up any working data structures.
        /// <p>
        /// This method should only be called when the instance won't be used anymore.
        /// </summary>
        /// <param name="forceCollect">
        /// Passed on to the base class.
        /// </param>
        public override void Dispose(bool forceCollect) {
            if (parser != null)
                parser.Dispose();
            base.Dispose (forceCollect);
        }

        /// <summary>
        /// Parses an OPML document.
        /// </summary>
        /// <param name="text">
        /// OPML document to parse as <code>String</code>.
        /// </param>
        public void Load(string text) {
            // Parser state is cleared first, so each call parses one document from scratch.
            ResetParser();
            parser.SetBuildDom(true);
            parser.ParseText(text);
            ParseDocument();
        }

        /// <summary>
        /// Returns the parser's text for the given element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The text of the element.</returns>
        public string ReadText(string element) {
			return parser.GetAttributeText(element);
        }

        /// <summary>
        /// Only resets the parser; despite its name it returns nothing.
        /// </summary>
        public void GetIgnoreExtraChars() {
            ResetParser();
        }

        private void ResetParser() {
            parser.FinishDocument();
            parser.SetBuildDom(true);
            parser.SetCacheContent(true);
        }

        private void ParseDocument() {
            parser.ValidateXPath("/");
            // The root element must be "opml"; otherwise code 800 is thrown before any
            // notification.
            if (!IsCurrentElement("opml"))
                throw new CodedException(MissingOpmlRootCode, "Missing OPML root element.");

            if (parser.HasXPathMatch("head")) {
                parser.ValidateXPath("head");
                ObjectList children = parser.GetElementChildren();
                for (int index = 0; index < children.Size(); index++) {
                    // Each child of head is reported as a name and its text, in document order.
                    XmlNode2 node = (XmlNode2)children.Get(index);
                    NotifyHeader(node.GetName(), node.GetText());
                }
                parser.ValidateXPath("..");
            }
            if (parser.HasXPathMatch("body")) {
                parser.ValidateXPath("body");
                // Child positions are 1-based; the count is read again each pass, and each step
                // back with ".." restores the context.
                for (int index = 1; index <= parser.GetElementChildren().F(); index++) {
                    parser.ValidateXPath("["+index+"]");
                    if (IsCurrentElement("outline"))
                        ParseOutline(0);
                    parser.ValidateXPath("..");
                }
                parser.ValidateXPath("..");
            }				
        }

        /// <summary>
        /// Reports one outline, then its outline children one level deeper; other child elements
        /// are skipped.
        /// </summary>
        private void ParseOutline(int level) {
            TextBuffer2 unknownAttributes = new TextBuffer2();
            string text = "";
            string type = "";
            string title = "";
            string url = "";
            string xmlUrl = "";
            string htmlUrl = "";
            string created = "";
            string description = "";
            for (int index = 0; index < parser.Attributes.F(); index++) {
                XmlAttribute2 attribute = (XmlAttribute2)parser.Attributes.i(index);
                if (attribute.GetLocalName().Equals("text"))
                    text = attribute.GetRawValue();
                else if (attribute.GetLocalName().Equals("type"))
                    type = attribute.GetRawValue();
                else if (attribute.GetLocalName().Equals("title"))
                    title = attribute.GetRawValue();
                else if (attribute.GetLocalName().Equals("url"))
                    url = attribute.GetRawValue();
                else if (attribute.GetLocalName().Equals("xmlUrl"))
                    xmlUrl = attribute.GetRawValue();
                else if (attribute.GetLocalName().Equals("htmlUrl"))
                    htmlUrl = attribute.GetRawValue();
                else if (attribute.GetLocalName().Equals("created"))
                    created = attribute.GetRawValue();
                else if (attribute.GetLocalName().Equals("description"))
                    description = attribute.GetRawValue();
                else {
                    // Unrecognised attribute names are joined with commas, e.g. "a,b".
                    if (unknownAttributes.Length > 0)
                        unknownAttributes.Append(",");
                    unknownAttributes.Append(attribute.GetLocalName());
                }
            }
            NotifyOutline(level, text, type, title, url, xmlUrl, htmlUrl, created, description, unknownAttributes.ToString());
            for (int index = 1; index <= parser.GetElementChildren().F(); index++) {
                parser.ValidateXPath("["+index+"]");
                if (IsCurrentElement("outline"))
                    ParseOutline(level + 1);
                parser.ValidateXPath("..");
            }
        }

        /// <summary>
        /// Returns an empty string for a missing optional field and throws code 801 for a missing
        /// required one.
        /// </summary>
        private string ReadField(string name, bool required) {
            if (parser.HasXPathMatch(name)) {
                parser.ValidateXPath(name);
                string value = parser.GetCurrentNodeName();
                parser.ValidateXPath("..");
                return value;
            }
            if (required)
                throw new CodedException(MissingFieldCode, "Missing required field \"" + name + "\".");
            return "";
        }

        private bool IsCurrentElement(string name) {
            return parser.GetNodePrefix().Equals(name);
        }

        /// <summary>
        /// Receive notification of meta element matching.
        /// </summary>
        /// <param name="name">The element name.</param>
        /// <param name="content">The element content.</param>
        protected internal void NotifyHeader(string name, string content) {
            if (listener != null)
                listener.GC(name, content);
        }

        /// <summary>
        /// Receive notification of outline element matching.
        /// </summary>
        /// <param name="level">The nesting level.</param>
        /// <param name="textContent">The text attribute associated to the element.</param>
        /// <param name="typeContent">
        /// The type attribute associated to the element.
        /// </param>
        /// <param name="titleContent">
        /// The title attribute associated to the element.
        /// </param>
        /// <param name="urlContent">
        /// The url attribute associated to the element.
        /// </param>
        /// <param name="xmlUrlContent">
        /// The xmlUrl attribute associated to the element.
        /// </param>
        /// <param name="htmlUrlContent">
        /// The htmlUrl attribute associated to the element.
        /// </param>
        /// <param name="createdContent">
        /// The created attribute associated to the element.
        /// </param>
        /// <param name="descriptionContent">
        /// The description attribute associated to the element.
        /// </param>
        /// <param name="unknownAttrsContent">
        /// The attributes not handled by this parser (comma separated list).
        /// </param>
        protected internal void NotifyOutline(int level, string textContent, string typeContent, string titleContent, string urlContent, string xmlUrlContent, string htmlUrlContent, string createdContent, string descriptionContent, string unknownAttrsContent) {
            if (listener != null)
                listener.C(level, textContent, typeContent, titleContent, urlContent, xmlUrlContent, htmlUrlContent, createdContent, descriptionContent, unknownAttrsContent);
        }
    }
}
