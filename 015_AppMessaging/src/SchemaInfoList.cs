/*
 * Holds schema descriptions (SchemaInfo) keyed by schema name and ordered by catalog, then schema
 * name. A null entry on either side compares equal.
 */
namespace App.Messaging {
    using EvdeFen.Sql;

    internal class SchemaInfoList : ItemCollectionBase<SchemaInfo> {
        public SchemaInfoList(SchemaInfo[] schemas) : base(schemas) {
        }

        public SchemaInfoList() : base(new SchemaInfo[0]) {
        }

        public SchemaInfo GetSchemaAt(int index) {
            return GetItem(index);
        }

        /// <summary>
        /// Add inserts nothing; it returns the schema found by key.
        /// </summary>
        public SchemaInfo Add(string name) {
            return GetByKey(name);
        }

        public string GetCatalogAt(int index) {
            return GetItem(index).GetCatalogName();
        }

        public string GetCatalogByName(string name) {
            return GetByKey(name).GetCatalogName();
        }

        public string GetSchemaNameAt(int index) {
            return GetItem(index).GetSchemaName();
        }

        /// <summary>
        /// Remove leaves the list unchanged and returns the schema name of the entry found by key.
        /// </summary>
        public string Remove(string name) {
            return GetByKey(name).GetSchemaName();
        }

        public SchemaInfo[] GetAllSchemas() {
            return Items.ToArray();
        }

        public override int CompareItems(SchemaInfo first, SchemaInfo second) {
            if (first != null && second != null) {
                int result = CompareKeys(first.GetCatalogName(), second.GetCatalogName());
                if (result != 0) {
                    return result;
                }
                return CompareKeys(first.GetSchemaName(), second.GetSchemaName());
            }
            return 0;
        }

        protected internal override string GetKey(SchemaInfo schema) {
            return schema.GetSchemaName();
        }

        /// <summary>
        /// Only CatalogName, compared ignoring case, has a value; every other field name gives the
        /// empty string.
        /// </summary>
        protected internal override string GetValueByName(SchemaInfo schema, string name) {
            if (StringUtil.EqualsIgnoreCase("CatalogName", name)) {
                return schema.GetCatalogName();
            }
            return "";
        }
    }
}
