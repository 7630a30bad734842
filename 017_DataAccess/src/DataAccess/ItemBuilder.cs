/*
 * Collects attribute name and value pairs in a hashtable and turns them into one MIRORELItem.
 * Subclasses add their fixed pairs before calling BuildItem.
 */
namespace DataAccess {
    using MelmeTro.core.j2cs;
    using EvdeFen.Sql;
    using MelmeTro;
    using MelmeTro.core;

    internal class ItemBuilder {
        private readonly JavaHashtable<string, object> attributes;

        /// <summary>
        /// The constructor is protected, so only subclasses can create instances.
        /// </summary>
        protected ItemBuilder() {
            attributes = new JavaHashtable<string, object>();
        }

        public ItemBuilder WithAttribute(string name, object value) {
            this.attributes.Put(name, value);
            return this;
        }

        public virtual MIRORELItem BuildItem() {
            var keys = (JavaEnumeration)Utilities.TKeys<string, object>(this.attributes);
            var item = MelmeTroUtil.GetEmptyItem();
            while ((keys).HasMoreElements()) {
                var key = (string)keys.NextElement();
                var val = this.attributes.Get(key);
                // Strings are stored as they are and other values through ToString. Null values
                // are skipped, so the item gets no attribute for them.
                if (val is string) {
                    (item as MIRORELItem).SetAttr(key as string, (string)val);
                } else if (val != null) {
                    (item as MIRORELItem).SetAttr(key as string, val.ToString());
                }
            }
            // Clearing lets the same builder build another item without carrying over earlier
            // pairs.
            this.attributes.Clear();
            return (MIRORELItem)item;
        }

        static ItemBuilder() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
