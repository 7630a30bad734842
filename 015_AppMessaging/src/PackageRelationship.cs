/*
 * Represents one package relationship, with an id, type, target, tag and external flag, built from
 * the attributes of an XML node. The constructor reads the attributes by local name and then
 * resolves the target against a base path. After that, the accessors read or replace each field,
 * and Clone copies all of them, including the external flag, which has no setter.
 */
using System;

namespace App.Messaging
{
    internal sealed class PackageRelationship
    {
	
        private string id;

        private string type;
	
        private string target;

        private string tag;
        
        private bool isExternal;

	
        public PackageRelationship()
        {
        }

        /// <summary>
        /// Attribute names are matched exactly and with case, other attributes are ignored, and a
        /// repeated name keeps the last value.
        /// </summary>
        internal PackageRelationship(XmlNode2 node, string basePath)
        {
            // 初期化処理を行います。
            for (int i = 0; i < node.namespaces.Size(); i++)
            {
                XmlAttribute2 attribute = (XmlAttribute2)(node.namespaces.Get(i));
                if (attribute.GetLocalName().Equals("Id"))
                {
                    this.id = attribute.GetRawValue();
                }
                else if (attribute.GetLocalName().Equals("Type"))
                {
                    type = attribute.GetRawValue();
                }
                else if (attribute.GetLocalName().Equals("Target"))
                {
                    target = attribute.GetRawValue();
                }
                else if (attribute.GetLocalName().Equals("TargetMode"))
                {
                    // The flag is true only when the value is exactly "External".
                    isExternal = attribute.GetRawValue().Equals("External");
                }
            }
            // For example, basePath "xl/" and target "sheet1.xml" give "xl/sheet1.xml". External
            // targets are left unchanged, and a null or empty target is never prefixed.
            if (!StringUtil2.IsNullOrEmpty(target))
            {
                target = (isExternal ? "" : basePath) + target;
            }
        }

        public string GetTag()
        {
            return tag;
        }

        public void SetTag(string value)
        {
            tag = value;
        }

        public string GetId()
        {
            return this.id;
        }

        public void SetId(string value)
        {
            this.id = value;
        }
        
        public string GetTarget()
        {
            return target;
        }

        public void SetTarget(string value)
        {
            target = value;
        }
        
        /// <summary>
        /// The new modifier hides object.GetType, so a call made through an object reference still
        /// returns the runtime Type and not this string.
        /// </summary>
        public new string GetType()
        {
            return type;
        }

        public void SetType(string value)
        {
            type = value;
        }
        
        public object Clone()
        {
            PackageRelationship copy = new PackageRelationship();
            copy.SetTag(tag);
            copy.SetId(this.id);
            copy.SetTarget(target);
            copy.SetType(type);
            copy.isExternal = isExternal;
            return copy;
        }
        public bool IsExternal()
        {
            return isExternal;
        }
    }
}
