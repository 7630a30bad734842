/*
 * Builds an XmlNode tree one element at a time, with base1 as the current node: AddChild opens a
 * node under it and moves down, MoveUp climbs back, and text and attributes go to whichever node
 * is current. ToString writes from the current node, so the whole tree comes out only once MoveUp
 * has returned to the root.
 */
using System;

namespace App.Messaging {
    internal sealed class XmlNodeCursor {
        private XmlNode base1;
        private String xpath = "";
        /// <summary>
        /// False from the first AddChild until MoveUp is called at the root; IsEmpty reports it.
        /// </summary>
        private bool active = true;
		private bool showFormatting = true;

        public XmlNodeCursor() { }
        public XmlNodeCursor(String xpath, bool showFormatting) {
            this.xpath = xpath;
            this.showFormatting = showFormatting;
        }
        public String GetName() {
            return xpath;
        }
        public bool GetEncodeOutput() { return showFormatting; }
        public bool IsEmpty() {
            return active;
        }

        public override String ToString() {
            TextBuilder buffer = new TextBuilder();
            base1.WriteIndented("", buffer, this.showFormatting);
            return buffer.ToString();
        }
        public void Reset() {
            // Resets the current node and each ancestor; clearing their child lists drops the rest
            // of the tree.
            for (XmlNode xmlElement = base1; xmlElement != null; xmlElement = xmlElement.GetParent()) {
                xmlElement.Reset();
            }
            active = true;
        }
        /// <summary>
        /// Resets only the current node before dropping it, and leaves active unchanged.
        /// </summary>
        public void Release() {
            if (base1 != null) {
                base1.Reset();
            }
            base1 = null;
        }
        public void AddChild(String name) {
            if (base1 == null) {
                base1 = new XmlNode(name);
                active = false;
            }
            else {
                XmlNode child = new XmlNode(name);
                child.SetParent(base1);
                base1.AddChild(child);
                base1 = child;
            }
        }
        /// <summary>
        /// Needs a current node; at the root the cursor stays where it is and active goes back to
        /// true.
        /// </summary>
        public void MoveUp() {
            if (base1.GetParent() != null) {
                base1 = base1.GetParent();
            }
            else {
                active = true;
            }
        }
        /// <summary>
        /// Attribute and text calls made before the first AddChild have no effect, and the getters
        /// then return new empty lists.
        /// </summary>
        public void AddAttribute(String name, String value) {
            if (base1 != null) {
                base1.AddAttribute(name, value);
            }
        }
        public ObjectList3 GetAttributeNames() {
            if (base1 != null) {
                return base1.GetAttributeNames();
            }

            return new ObjectList3();
        }
        public ObjectList3 GetAttributeValues() {
            if (base1 != null) {
                return base1.GetAttributeValues();
            }

            return new ObjectList3();
        }
        public void SetText(String content) {
            if (base1 != null) {
                base1.SetText(content);
            }
        }
    }
}
