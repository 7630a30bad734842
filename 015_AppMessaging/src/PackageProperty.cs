/*
 * Holds one property read from a package property part, together with its name, prefix, namespace,
 * value type and value, plus the format and property ids used by custom properties. The node
 * constructor handles two shapes. A custom-properties "property" element takes its name and ids
 * from attributes, and its type and value from its first child. Any other element keeps its local
 * name, reads a "type" attribute and uses its own text.
 */
namespace App.Messaging
{
    internal sealed class PackageProperty
    {
        private string name;

        private string prefix;

        private string valueType;

        private string namespaceUri;

        private string value;

        private string formatId;

        private string propertyId;

        public PackageProperty()
        {
        }

        internal PackageProperty(XmlNode2 node)
        {
            name = node.GetLocalName();
            this.prefix = node.GetPrefix();
            // The namespace comes from node.GetValue() and is the value compared to the
            // custom-properties namespace below.
            namespaceUri = node.GetValue();
            valueType = "";
            propertyId = "";
            formatId = "";
            if (name.Equals("property") && "http://schemas.openxmlformats.org/officeDocument/2006/custom-properties".Equals(namespaceUri))
            {
                // Custom properties end up with an empty namespaceUri, so
                // PackageDocument.FindProperty must be given "" to find them.
                namespaceUri = "";
                XmlNode2 valueNode;
                for (int index = 0; index < node.namespaces.F(); index++)
                {
                    XmlAttribute2 attribute = (XmlAttribute2)node.namespaces.s(index);
                    if (attribute.GetLocalName().Equals("fmtid"))
                    {
                        formatId = attribute.GetRawValue();
                    }
                    else if (attribute.GetLocalName().Equals("pid"))
                    {
                        propertyId = attribute.GetRawValue();
                    }
                    else if (attribute.GetLocalName().Equals("name"))
                    {
                        // The name attribute replaces the element's local name, so lookups use the
                        // custom property's own name.
                        name = attribute.GetRawValue();
                    }
                }
                // The first child's local name is stored as the value type, and that child
                // supplies the value text.
                valueNode = node.GetFirstChild();
                valueType = valueNode.GetLocalName();
                this.value = PackageProperty.ReadNodeText(valueNode);
            }
            else
            {
                // Only a "type" attribute is read here; if there is none, valueType stays "".
                for (int index = 0; index < node.namespaces.F(); index++)
                {
                    XmlAttribute2 attribute = (XmlAttribute2)node.namespaces.s(index);
                    if (attribute.GetLocalName().Equals("type"))
                    {
                        valueType = attribute.GetRawValue();
                    }
                }
                this.value = PackageProperty.ReadNodeText(node);
            }
        }

        public string GetValueType()
        {
            return valueType;
        }

        public void SetValueType(string type)
        {
            valueType = type;
        }

        public string GetName()
        {
            return name;
        }

        public void SetName(string newName)
        {
            name = newName;
        }

        public string GetPrefix()
        {
            return this.prefix;
        }

        public void SetPrefix(string newPrefix)
        {
            this.prefix = newPrefix;
        }

        public string GetNamespaceUri()
        {
            return namespaceUri;
        }

        public void SetNamespaceUri(string uri)
        {
            namespaceUri = uri;
        }

        public string GetValue()
        {
            return this.value;
        }

        public void SetValue(string newValue)
        {
            this.value = newValue;
        }

        public string GetFormatId()
        {
            return formatId;
        }

        public void SetFormatId(string id)
        {
            formatId = id;
        }

        public string GetPropertyId()
        {
            return propertyId;
        }

        public void SetPropertyId(string id)
        {
            propertyId = id;
        }

        /// <summary>
        /// Copies all seven fields into a new instance through the setters.
        /// </summary>
        public object Clone()
        {
            PackageProperty copy = new PackageProperty();
            copy.SetValueType(valueType);
            copy.SetName(name);
            copy.SetPrefix(this.prefix);
            copy.SetNamespaceUri(namespaceUri);
            copy.SetValue(this.value);
            copy.SetPropertyId(propertyId);
            copy.SetFormatId(formatId);
            return copy;
        }

        private static string ReadNodeText(XmlNode2 node)
        {
            string text = node.GetText();
            // The node's own text is used when it is non-empty. Otherwise TextExtractor.y is tried
            // on the first child, and any exception from it leaves text as it was.
            if (text == null || text.Length == 0)
            {
                try
                {
                    text = TextExtractor.y(node.GetFirstChild());
                }
                catch (System.Exception)
                {
                }
            }
            return text;
        }
    }
}
