/*
 * Builds XML text from slash-separated paths that may carry an [n] index and an @attribute suffix,
 * then renders the result. XmlDocumentBuilder walks each path segment by segment, finding or
 * creating XmlNode children, and keeps the resulting trees as a list of roots. prevNode holds the
 * walk position during one AddPathValue call and is reset to null when the call ends, so each path
 * starts again at the roots. XmlNode holds a name, text, parallel attribute name and value lists,
 * and child nodes. WriteIndented renders a node and its subtree recursively into a shared
 * TextBuilder. ToString writes an optional declaration and then every root in order.
 */
using System;

namespace App.Messaging {
    internal class XmlNode {
        private String elementName;
        private String content;
        /// <summary>
        /// attributeNames and attributeValues are parallel lists: entry i of each forms one
        /// attribute, so they are only ever added to together, as AddAttribute and the constructor
        /// do.
        /// </summary>
        private ObjectList3 attributeNames;
        private ObjectList3 attributeValues;
        private XmlNode parent;
        private ObjectList3 children;
        /// <summary>
        /// When true, WriteIndented passes a childless node's text through StringUtil.XmlEncode;
        /// otherwise the text is written exactly as stored.
        /// </summary>
        private bool evdeFenContent;
        public XmlNode(String elementName) : this(elementName, null, null, null, true) { 
        }
        public XmlNode(String elementName, String content) : this(elementName, content, null, null, true) { }
        public XmlNode(String elementName, String attributeName, ObjectList3 children) : this(elementName, null, attributeName, children, true) { }
        public XmlNode(String elementName, String content, String attributeName, ObjectList3 child) : this(elementName, content, attributeName, child, true) { }
        /// <summary>
        /// When attributeName is non-empty, the content argument becomes that attribute's value and
        /// the node's text is empty; for example ("item", "5", "id", null, true) describes item
        /// with id="5" and no text. A non-null child list becomes this node's own children list and
        /// is not copied.
        /// </summary>
        public XmlNode(String elementName, String content, String attributeName, ObjectList3 child, bool evdeFenContent) {
            // SetName throws a MirorelException for a null or empty name, so no node can be
            // constructed without one.
            SetName(elementName);

            if (this.attributeNames == null) {
                this.attributeNames = new ObjectList3();
                this.attributeValues = new ObjectList3();
            }
            if (!StringUtil.IsNullOrEmpty(attributeName)) {
                this.attributeNames.Add(attributeName);
                this.attributeValues.Add(content);
                SetText("");
            }
            else {
                SetText(content);
            }

            this.evdeFenContent = evdeFenContent;

            if (child == null) {
                this.children = new ObjectList3();
            }
            else {
                this.children = child;
            }
        }
        public String GetName() {
            return elementName;
        }
        public void SetName(String elementName) {
            if (StringUtil.IsNullOrEmpty(elementName)) {
                throw new MirorelException("XmlNode Error", "You must specify an element name.");
            }

            this.elementName = elementName;
        }
        public String GetText() {
            return content;
        }
        /// <summary>
        /// Empty text is returned as it stands, without going through XmlEncode.
        /// </summary>
        public String GetEncodedText() {
            if (StringUtil.IsNullOrEmpty(content)) {
                return content;
            }

            return StringUtil.XmlEncode(content);
        }
        /// <summary>
        /// Null or empty input is stored as "", so after construction GetText does not return null.
        /// </summary>
        public void SetText(String content) {
            if (StringUtil.IsNullOrEmpty(content)) {
                this.content = "";
                return;
            }

            this.content = content;
        }
        public void SetEncodeText(bool evdeFenContent) {
            this.evdeFenContent = evdeFenContent;
        }
        public ObjectList3 GetAttributeNames() {
            return attributeNames;
        }
        public ObjectList3 GetAttributeValues() {
            return attributeValues;
        }
        public void SetParent(XmlNode parent) {
            this.parent = parent;
        }
        public XmlNode GetParent() {
            return parent;
        }
        public ObjectList3 GetChildNodes() {
            return children;
        }
        public XmlNode GetChild(int index) {
            return (XmlNode)children.Get(index);
        }
        public void AddChild(XmlNode child) {
            GetChildNodes().Add(child);
        }
        public void ClearChildren() {
            GetChildNodes().Clear();
        }
        /// <summary>
        /// A null or empty name is ignored and the value is dropped with it, which keeps both lists
        /// the same length.
        /// </summary>
        public void AddAttribute(String name, String value) {
            if (!StringUtil.IsNullOrEmpty(name)) {
                attributeNames.Add(name);
                attributeValues.Add(value);
            }
        }
        /// <summary>
        /// The name is assigned directly, bypassing SetName's check, so a reset node has an empty
        /// name until SetName is called.
        /// </summary>
        public void Reset() {
            elementName = "";
            content = "";
            attributeNames.Clear();
            attributeValues.Clear();
            parent = null;
            children.Clear();
            evdeFenContent = false;
        }
        /// <summary>
        /// Uses formatting: a line break before each tag and two extra spaces of indent per level.
        /// </summary>
        public void WriteTo(String prefix, TextBuilder writer) {
            WriteIndented(prefix, writer, true);
        }
        /// <summary>
        /// A line break goes before the tag only when the writer already holds text, so the first
        /// node in an empty writer starts at the beginning. Example: root a with one child b
        /// holding text x, written with prefix "" into an empty writer, gives &lt;a&gt;, a line
        /// break, two spaces and &lt;b&gt;x&lt;/b&gt;, then a line break and &lt;/a&gt;.
        /// </summary>
        public void WriteIndented(String prefix, TextBuilder writer, bool showFormatting) {
            if (showFormatting && writer.Length > 0) {
                writer.Append("\r\n");
            }

            writer.Append(prefix).Append("<");
            // A node named ~empty~ writes its tags with no element name, so they come out as < >
            // and </> around any attributes and content.
            if (!GetName().Equals("~empty~")) {
                writer.Append(GetName());
            }

            for (int i = 0; i < GetAttributeNames().Size(); i++) {
                String attributeName = (String)attributeNames.Get(i);
                String attributeValue = (String)attributeValues.Get(i);

                // Attribute values are always escaped with StringUtil.XmlEncode, whatever the node's own
                // text setting.
                if (!StringUtil.IsNullOrEmpty(attributeValue)) {
                    attributeValue = StringUtil.XmlEncode(attributeValue);
                }

                writer.Append(" ").Append(attributeName).Append("=");
                writer.Append("\"").Append(attributeValue).Append("\"");
            }

            writer.Append(">");

            // A node with children writes them one level deeper and then puts its close tag on its
            // own line; its own text is not written in this case.
            if (GetChildNodes().Size() > 0) {
                for (int i = 0; i < GetChildNodes().Size(); i++) {
                    // Without formatting, children get an empty prefix and no line breaks, so the
                    // subtree comes out on one line.
                    if (!showFormatting) {
                        GetChild(i).WriteIndented("", writer, showFormatting);
                    }
                    else {
                        GetChild(i).WriteIndented(prefix + "  ", writer, showFormatting);
                    }
                }

                if (showFormatting) {
                    writer.Append("\r\n");
                }

                writer.Append(prefix).Append("</");

                if (!GetName().Equals("~empty~")) {
                    writer.Append(GetName());
                }

                writer.Append(">");
            }
            else {
                // A childless node writes its text inline, directly between its open and close
                // tags.
                if (evdeFenContent) {
                    writer.Append(GetEncodedText());
                }
                else {
                    writer.Append(GetText());
                }

                writer.Append("</");

                if (!GetName().Equals("~empty~")) {
                    writer.Append(GetName());
                }

                writer.Append(">");
            }
        }
    }
}

namespace App.Messaging {
    internal class XmlDocumentBuilder {
        /// <summary>
        /// Emptied and refilled by each ToString call, and emptied by Clear.
        /// </summary>
        internal TextBuilder output = new TextBuilder();

        /// <summary>
        /// When true, ToString begins with an XML declaration.
        /// </summary>
        private bool includeXmlVersion = true;
        /// <summary>
        /// In rowMode, roots are not padded with placeholders, and Row children can be appended
        /// under matched nodes through the rowMode branches of AddPathValue.
        /// </summary>
        private bool rowMode;
        /// <summary>
        /// Root nodes in order; at the root level an index [n] refers to a position in this list,
        /// not to a count of roots with that name.
        /// </summary>
        private ObjectList3 elements;
        /// <summary>
        /// Current position during one AddPathValue walk; it is null between calls.
        /// </summary>
        private XmlNode prevNode;

        public XmlDocumentBuilder() {
            elements = new ObjectList3();
        }

        /// <summary>
        /// If the two lists differ in size, nothing is added. Otherwise each pair is passed to
        /// AddValue after StringUtil.DefaultIfEmpty with "", and an exception from one pair is
        /// swallowed so the later pairs are still added.
        /// </summary>
        public XmlDocumentBuilder(ObjectList3 xpaths, ObjectList3 values) {
            elements = new ObjectList3();
            if (xpaths.Size() != values.Size()) {
                return;
            }

            for (int i = 0; i < xpaths.Size(); i++) {
                try {
                    AddValue(StringUtil.DefaultIfEmpty((String)xpaths.Get(i), ""), StringUtil.DefaultIfEmpty((String)values.Get(i), ""));
                }
                catch (Exception) {
                }
            }
        }
        /// <summary>
        /// Creates the nodes along xpath with empty text.
        /// </summary>
        public void AddPath(String xpath) {
            AddValue(xpath, "");
        }
        /// <summary>
        /// Values added this way are marked for XML encoding when written.
        /// </summary>
        public void AddValue(String xpath, String nodeValue) {
            AddPathValue(xpath, nodeValue, true);
        }
        public void AddPathValue(String xpath, String nodeValue, bool nodeValueIsEvdeFen) {
            try {
                String[] xpathNodes = StringUtil.Split(xpath, false, '/');

                for (int i = 0; i < xpathNodes.Length; i++) {
                    String xpathNode = xpathNodes[i];

                    // Empty segments are skipped.
                    if (xpathNode.Equals("")) {
                        continue;
                    }

                    String nodeName = getName(xpathNode);
                    int nodeIndex = 0;

                    // Only a segment that contains '[' is parsed for an index; otherwise the index
                    // stays 0.
                    if (xpathNode.IndexOf('[') > -1) {
                        nodeIndex = getIndexFromXPath(xpathNode);
                    }

                    String attributeName = getAttributeFromXPath(xpathNode);

                    // First segment: a root matches only by both name and list position, so
                    // "/a[1]" matches only a root named a that sits at position 1 in elements.
                    if (prevNode == null) {
                        for (int j = 0; j < elements.Size(); j++) {
                            XmlNode node = (XmlNode)elements.Get(j);

                            if ((node.GetName().Equals(nodeName)) && (nodeIndex == j)) {
                                prevNode = node;
                                break;
                            }

                            // In rowMode, a root whose first child is named Row is accepted as the
                            // match even when its name or position differ.
                            if (rowMode && prevNode == null && node.GetChildNodes().Size() > 0 && node.GetChild(0).GetName().Equals("Row")) {
                                prevNode = node;
                                break;
                            }
                        }

                        // Outside rowMode, placeholder roots with this name and empty text are
                        // appended until there are nodeIndex roots, so the new root lands at
                        // position nodeIndex. For example, index 2 on an empty list adds two
                        // placeholders and then the new root at position 2.
                        while (!rowMode && elements.Size() < nodeIndex) {
                            elements.Add(new XmlNode(nodeName, "", "", null, nodeValueIsEvdeFen));
                        }

                        // With no match, a new root is created holding the value as text, or as
                        // the value of the @ attribute when the segment names one.
                        if (prevNode == null) {
                            prevNode = new XmlNode(nodeName, nodeValue, attributeName, null, nodeValueIsEvdeFen);
                            elements.Add(prevNode);
                        }
                        else {
                            // An existing root takes the value as a new attribute; AddAttribute
                            // appends, so adding the same attribute path twice produces two
                            // entries.
                            if (!StringUtil.IsNullOrEmpty(attributeName)) {
                                prevNode.AddAttribute(attributeName, nodeValue);
                            }
                            else {
                                if (rowMode && nodeIndex > 0 && prevNode.GetChild(0).GetName().Equals("Row")) {
                                    XmlNode newNode = new XmlNode("Row", nodeValue, attributeName, null, nodeValueIsEvdeFen);
                                    prevNode.AddChild(newNode);
                                    prevNode = newNode;
                                }
                            }
                        }
                    }
                    else {
                        // Counts the children named nodeName in order and stops once nodeIndex+1
                        // of them are seen. index ends as the number of matches minus one (-1 for
                        // none), and prevNodeIndex holds the child position of the last match.
                        bool found = false;
                        int index = -1;
                        int prevNodeIndex = -1;

                        for (int j = 0; index < nodeIndex && j < prevNode.GetChildNodes().Size(); j++)
                        {
                            if (prevNode.GetChild(j).GetName().Equals(nodeName)) {
                                found = true;
                                index++;
                                prevNodeIndex = j;
                            }
                        }

                        if (!found) {
                            // When rowMode reaches a Row segment at an index equal to the number
                            // of roots, each root named like the current node becomes a Row child
                            // of the first root, carrying that root's text, and elements is then
                            // set to size 1.
                            if (rowMode && elements.Size() == nodeIndex && nodeName.Equals("Row")) {
                                for (int j = 0; j < elements.Size(); j++) {
                                    XmlNode node = (XmlNode)elements.Get(j);
                                    if (node.GetName().Equals(prevNode.GetName())) {
                                        XmlNode rootNode = new XmlNode("Row", node.GetText());
                                        ((XmlNode)elements.Get(0)).AddChild(rootNode);
                                        index++;
                                    }
                                }

                                elements.SetSize(1);            
                            }

                            // Adds placeholders while index is below nodeIndex - 1, so the new
                            // node becomes the child of this name at position nodeIndex; from
                            // index -1 with [2], two placeholders are added first.
                            for (int i1 = 0; index < nodeIndex - 1; i1++)
                            {
                                XmlNode r = new XmlNode(nodeName, "", "", null, nodeValueIsEvdeFen);
                                prevNode.AddChild(r);
                                index++;
                            }

                            // The value becomes the text when there is no attribute and the
                            // attribute's value otherwise; AddAttribute skips the call when the
                            // name is empty.
                            XmlNode node1 = new XmlNode(nodeName, (StringUtil.IsNullOrEmpty(attributeName)) ? nodeValue : "", null, null, nodeValueIsEvdeFen);
                            node1.AddAttribute(attributeName, (!StringUtil.IsNullOrEmpty(attributeName)) ? nodeValue : "");
                            prevNode.AddChild(node1);
                            prevNode = node1;
                        }
                        else if (index == nodeIndex) {
                            // Only on the last segment is the value written, replacing the text or
                            // appending an attribute, and the encoding flag updated; existing
                            // intermediate nodes are only passed through.
                            if (i == xpathNodes.Length - 1) {
                                prevNode = prevNode.GetChild(prevNodeIndex);

                                if (!StringUtil.IsNullOrEmpty(attributeName)) {
                                    prevNode.AddAttribute(attributeName, nodeValue);
                                }
                                else {
                                    prevNode.SetText(nodeValue);
                                }

                                prevNode.SetEncodeText(nodeValueIsEvdeFen);
                            }
                            else {
                                prevNode = prevNode.GetChild(prevNodeIndex);
                            }
                        }
                        else if (index < nodeIndex) {
                            // In rowMode a Row segment always appends a new Row, whatever its
                            // index, and descends into it unless this is the last segment.
                            if (rowMode && nodeName.Equals("Row")) {
                                XmlNode rowNode = new XmlNode(nodeName, nodeValue, attributeName, null, nodeValueIsEvdeFen);
                                prevNode.AddChild(rowNode);

                                if (i != xpathNodes.Length - 1) {
                                    prevNode = rowNode;
                                }
                            }
                            else {
                                // In rowMode, when the first child already holds Row children, the
                                // walk descends into the last matched child and appends a new Row
                                // to it. The remaining handling of this segment is then skipped.
                                if (rowMode && nodeIndex > 0 && prevNode.GetChild(0).GetChildNodes().Size() > 0 && prevNode.GetChild(0).GetChild(0).GetName().Equals("Row")) {
                                    prevNode = prevNode.GetChild(prevNodeIndex);

                                    XmlNode node1 = new XmlNode("Row", nodeValue, attributeName, null, nodeValueIsEvdeFen);
                                    prevNode.AddChild(node1);
                                    prevNode = node1;

                                    continue;
                                }

                                for (int i1 = 0; index < nodeIndex - 1; i1++) {
                                    XmlNode node1 = new XmlNode(nodeName, "", "", null, nodeValueIsEvdeFen);
                                    prevNode.AddChild(node1);
                                    index++;
                                }

                                XmlNode node2 = new XmlNode(nodeName, nodeValue, attributeName, null, nodeValueIsEvdeFen);
                                prevNode.AddChild(node2);
                                prevNode = node2;
                            }
                        }
                        else {
                            throw new MirorelException("Invalid Xpath", "XPath index is invalid.  You have skipped a repeated element.");
                        }
                    }
                }
            }
            catch (MirorelException rse) {
                throw new WrappedException2("Error adding XPath: " + rse.GetFullMessage());
            }
            finally {
                // prevNode is cleared even on failure, so the next call starts at the roots; nodes
                // that a failed call already created stay in the tree.
                prevNode = null;
            }
        }

        /// <summary>
        /// Clears each root's children before dropping the roots, and also empties the output
        /// buffer.
        /// </summary>
        public void Clear() {
            for (int i = 0; i < elements.Size(); i++) {
                ((XmlNode)elements.Get(i)).ClearChildren();
            }

            elements.Clear();
            prevNode = null;
            output.SetLength(0);
        }
        private String getAttributeFromXPath(String node) {
            int index = node.IndexOf('@');
            if (index == -1) {
                return "";
            }

            return StringHelper.Substring(node, index + 1);
        }
        /// <summary>
        /// Any predicate text that StringUtil.ParseInt rejects becomes a MirorelException naming
        /// the segment, which AddPathValue then wraps.
        /// </summary>
        private int getIndexFromXPath(String node) {
            int start = node.IndexOf('[');
            int end = node.IndexOf(']');
            String indexValue = "0";

            // Without both '[' and ']', the index stays 0.
            if (start >= 0 && end >= 0) {
                indexValue = StringHelper.Substring(node, start + 1, end);
            }

            try {
                return StringUtil.ParseInt(indexValue);
            }
            catch (Exception) {
                throw new MirorelException("MIRORELXmlWriter Error", "Illegal XPath, predicate only supports indicies. XPath=" + node);
            }
        }
        /// <summary>
        /// The name ends at the first '[' if there is one, otherwise at the first '@'; a segment
        /// with neither is its own name.
        /// </summary>
        private String getName(String node) {
            int index = node.IndexOf('[');

            if (index >= 0) {
                return StringHelper.Substring(node, 0, index);
            }

            if (node.IndexOf('@') >= 0) {
                int end = node.IndexOf('@');
                return StringHelper.Substring(node, 0, end);
            }

            return node;
        }

        public void SetIncludeDeclaration(bool includeXMLVersion) {
            this.includeXmlVersion = includeXMLVersion;
        }

        public void SetRowMode(bool rowMode) {
            this.rowMode = rowMode;
        }

        /// <summary>
        /// Rebuilds the text on every call. With the declaration on, the first root starts on a new
        /// line because output is already non-empty; with it off, the first root starts at the
        /// beginning.
        /// </summary>
        public override String ToString() {
            output.SetLength(0);

            if (includeXmlVersion) {
                output.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            }

            for (int i = 0; i < elements.Size(); i++) {
                ((XmlNode)elements.Get(i)).WriteTo("", output);
            }

            return output.ToString();
        }
    }
}
