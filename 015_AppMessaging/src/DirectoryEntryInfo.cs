/*
 * Read-only record of one directory entry: distinguished name, object class, name, attribute type,
 * category and size, plus alias, group and domain, all set once by a constructor and read through
 * getters.
 */
namespace App.Messaging {
    internal sealed class DirectoryEntryInfo : CloneableBase {
        private string name;
        private string category;
        private string attributeType;
        private string distinguishedName;
        private long size;
        private string objectClass;

        private string alias;
        private string group;
        private string domain;

        /// <summary>
        /// Six-argument form for callers without alias, group or domain; those three become empty
        /// strings rather than null.
        /// </summary>
        public DirectoryEntryInfo(string distinguishedName, string objectClass, string name, string attributeType, string category, long size) {
            this.distinguishedName = distinguishedName;
            this.objectClass = objectClass;
            this.name = name;
            this.attributeType = attributeType;
            this.category = category;
            this.size = size;

            alias = "";
            group = "";
            domain = "";
        }

        /// <summary>
        /// Copies alias, group and domain exactly as given, null included.
        /// </summary>
        public DirectoryEntryInfo(string distinguishedName, string objectClass, string name, string attributeType, string category, long size, string alias, string group, string domain) {
            this.distinguishedName = distinguishedName;
            this.objectClass = objectClass;
            this.name = name;
            this.attributeType = attributeType;
            this.category = category;
            this.size = size;

            this.alias = alias;
            this.group = group;
            this.domain = domain;
        }

        /// <summary>
        /// Gives every string field an empty value and size 0, so no getter returns null from this
        /// form.
        /// </summary>
        public DirectoryEntryInfo() {
            distinguishedName = "";
            this.objectClass = "";
            name = "";
            this.attributeType = "";
            category = "";
            this.size = 0;

            alias = "";
            group = "";
            domain = "";
        }

        public string GetDistinguishedName() {
            return distinguishedName;
        }

        public string GetObjectClass() {
            return this.objectClass;
        }

        public string GetName() {
            return name;
        }

        public string GetAttributeType() {
            return this.attributeType;
        }

        public string GetCategory() {
            return category;
        }

        public long GetSize() {
            return this.size;
        }

        public string GetAlias() {
            return alias;
        }

        public string GetGroup() {
            return group;
        }

        public string GetDomain() {
            return domain;
        }

        /// <summary>
        /// All fields are strings or a long and none has a setter, so the shallow MemberwiseClone
        /// copy behaves as an independent copy.
        /// </summary>
        public override object Clone() {
            return MemberwiseClone();
        }
    }
}
