/*
 * Builds a tree of MIRORELXmlNode objects one element at a time, keeping the working node in the
 * CursorState field Ⴗ. BeginElement starts a root or appends a child and descends into it,
 * AddAttribute and SetNodeValue edit that node, and MoveToParent climbs back up. The flag fiz is
 * cleared when a root starts and set again by MoveToParent at the root or by ResetToRoot, and
 * HasChanged returns it.
 */
namespace DataAccess {
    using MelmeTro.core;
    using MelmeTro.core.j2cs;

    internal sealed class XmlTreeCursor {
        private PathResolver.CursorState state;
        private bool outputHiddenProperties;

        public XmlTreeCursor() {
            this.state = new PathResolver.CursorState();
            this.state.Ⴄ = "";
            this.state.Ⴗ = null;
            this.state.fiz = true;
            this.outputHiddenProperties = true;
        }

        public XmlTreeCursor(string path, bool outputHiddenProperties) {
            this.state = new PathResolver.CursorState();
            this.state.Ⴄ = "";
            this.state.Ⴗ = null;
            this.state.fiz = true;
            this.outputHiddenProperties = true;
            this.state.Ⴄ = path;
            this.outputHiddenProperties = outputHiddenProperties;
        }

        public string GetValue() {
            string text = this.state.Ⴄ as string;
            return text;
        }

        public bool HasChanged() {
            bool fiz = this.state.fiz;
            return fiz;
        }

        public override string ToString() {
            ByteBuffer byteBuffer = new ByteBuffer();
            // Serialization starts from whatever node Ⴗ holds, so Ⴗ must be non-null here.
            this.state.Ⴗ.ToString("file", byteBuffer, this.outputHiddenProperties);
            string result = (string)ValueConverter.GetValueOr<object>(byteBuffer, 668, 'ʫ');
            return result;
        }

        public void ResetToRoot() {
            MIRORELXmlNode node = this.state.Ⴗ;
            // Clears the node in Ⴗ and then each ancestor in turn. Ⴗ itself is left on the cleared
            // node.
            while (node != null) {
                node.Clear();
                node = node.GetParent();
            }
            this.state.fiz = true;
        }

        public void ClearCurrent() {
            if (this.state.Ⴗ != null) {
                this.state.Ⴗ.Clear();
            }
            // Ⴗ is nulled even when the node had a parent, so the next BeginElement starts a new
            // root and clears fiz.
            this.state.Ⴗ = null;
        }

        public void BeginElement(string nodeName) {
            // For example, BeginElement("a") then BeginElement("b") leaves Ⴗ on b, whose parent is
            // a.
            if (this.state.Ⴗ != null) {
                MIRORELXmlNode child = new MIRORELXmlNode(nodeName);
                child.SetParent(this.state.Ⴗ);
                this.state.Ⴗ.AddChild(child);
                this.state.Ⴗ = child;
            }
            else {
                this.state.Ⴗ = new MIRORELXmlNode(nodeName);
                this.state.fiz = false;
            }
        }

        public void MoveToParent() {
            // Ⴗ must be non-null. At the root, Ⴗ stays put and only fiz is set.
            if (this.state.Ⴗ.GetParent() != null) {
                this.state.Ⴗ = this.state.Ⴗ.GetParent();
            }
            else {
                this.state.fiz = true;
            }
        }

        public void AddAttribute(string attributeName, string attributeValue) {
            // Before any element is begun, this call and SetNodeValue do nothing.
            if (this.state.Ⴗ != null) {
                this.state.Ⴗ.AddAttribute(attributeName, attributeValue);
            }
        }

        public void SetNodeValue(string value) {
            if (this.state.Ⴗ != null) {
                this.state.Ⴗ.SetValue(value);
            }
        }
    }
}
