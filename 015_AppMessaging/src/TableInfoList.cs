/*
 * Holds table descriptions (TableInfo) keyed by table name, with accessors by position or by key.
 * CompareItems orders by catalog, schema and table name, and IndexOfTable uses the same comparison
 * to find a table by all three parts. For the NotFoundError rule, MatchesRule hides tables marked
 * hidden. It also lets a pattern on TableName match the table's InternalTableName extra info.
 */
namespace App.Messaging {
    using EvdeFen.Sql;

    internal class TableInfoList : ItemCollectionBase<EvdeFen.Sql.TableInfo> {
        public TableInfoList(EvdeFen.Sql.TableInfo[] tables) : base(tables) {
        }

        public TableInfoList() : base(new EvdeFen.Sql.TableInfo[0]) {
        }

        public EvdeFen.Sql.TableInfo FindTable(string name) {
            return this.GetByKey(name);
        }

        public EvdeFen.Sql.TableInfo GetTableAt(int index) {
            return this.GetItem(index);
        }

        public string GetTableNameAt(int index) {
            return this.GetItem(index).GetTableName();
        }

        public string GetTableNameByName(string name) {
            return this.GetByKey(name).GetTableName();
        }

        public string GetTableCatalogAt(int index) {
            return this.GetItem(index).GetCatalogName();
        }

        public string GetTableCatalogByName(string name) {
            return this.GetByKey(name).GetCatalogName();
        }

        public string GetTableSchemaByName(string name) {
            return this.GetByKey(name).GetSchemaName();
        }

        public string GetTableSchemaAt(int index) {
            return this.GetItem(index).GetSchemaName();
        }

		public string GetTableTypeAt(int index) {
            return this.GetItem(index).GetTableType();
        }

        public string GetTableTypeByName(string name) {
            return this.GetByKey(name).GetTableType();
        }

        /// <summary>
        /// Remove leaves the list unchanged and returns the properties string of the entry at the
        /// index.
        /// </summary>
        public string Remove(int index) {
            return this.GetItem(index).GetProperties();
        }

        public string GetPropertiesByName(string name) {
            return this.GetByKey(name).GetProperties();
        }

        public bool IsHiddenAt(int index) {
            return this.GetItem(index).GetIsHidden();
        }

        public bool IsHiddenByName(string name) {
            return this.GetByKey(name).GetIsHidden();
        }

        public EvdeFen.Sql.TableInfo[] GetAllTables() {
            return this.Items.ToArray();
        }

        public int IndexOfTable(string catalog, string schema, string name) {
            int count = this.Count();
            // The probe carries only catalog, schema and name; the other fields are null or false,
            // since CompareItems reads only those three.
            EvdeFen.Sql.TableInfo probe = new EvdeFen.Sql.TableInfo(catalog, schema, name, null, null, null, false, null);

            // Example: IndexOfTable("c", "s", "T") returns the first index whose three parts
            // compare equal through CompareKeys. An entry that throws on access is skipped, and no
            // match gives -1.
            for (int index = 0; index < count; index++) {
                try {
                    EvdeFen.Sql.TableInfo candidate = this.GetTableAt(index);

                    if (this.CompareItems(probe, candidate) == 0) {
                        return index;
                    }
                } catch (System.Exception) {
                }
            }

            return -1;
        }

        public override string GetExtraInfo3(int index, string name) {
            return this.GetItem(index).GetExtraInfo(name);
        }

        public override string GetExtraInfo2(string key, string name) {
            return this.GetByKey(key).GetExtraInfo(name);
        }

        /// <summary>
        /// The name argument is not used, and every extra-info name of the entry is returned.
        /// </summary>
        public override string[] GetExtraInfoList(int index, string name) {
            return this.GetItem(index).ListExtraInfoNames();
        }

        public override string[] GetExtraInfoList(string key) {
            return this.GetByKey(key).ListExtraInfoNames();
        }

        public override int CompareItems(EvdeFen.Sql.TableInfo first, EvdeFen.Sql.TableInfo second)
        {
            if (first != null && second != null)
            {
                int result = this.CompareKeys(first.GetCatalogName(), second.GetCatalogName());
                if (result != 0)
                    return result;
                result = this.CompareKeys(first.GetSchemaName(), second.GetSchemaName());
                if (result != 0)
                    return result;
                return this.CompareKeys(first.GetTableName(), second.GetTableName());
            }
            return 0;
        }

        protected internal override string GetKey(EvdeFen.Sql.TableInfo table) {
            // The key is the table name alone, so same-named tables in different catalogs or
            // schemas share it.
            return table.GetTableName();
        }

        protected internal override string GetValueByName(EvdeFen.Sql.TableInfo table, string name)
        {
            if (StringUtil.EqualsIgnoreCase("CatalogName", name))
            {
                return table.GetCatalogName();
            }
            if (StringUtil.EqualsIgnoreCase("SchemaName", name))
            {
                return table.GetSchemaName();
            }
            if (StringUtil.EqualsIgnoreCase("TableName", name))
            {
                return table.GetTableName();
            }
            if (StringUtil.EqualsIgnoreCase("InternalTableName", name))
            {
                // InternalTableName is read from extra info rather than a fixed property, and any
                // unknown field name falls back to the table name.
                return table.GetExtraInfo("InternalTableName");
            }
            return table.GetTableName();
        }

        protected internal override bool MatchesRule(EvdeFen.Sql.TableInfo table, int rule, string pattern, string field) {
            if (rule == NotFoundError){
                return !table.GetIsHidden();
            }

            // Example: a table named "Orders" with InternalTableName "ORD_T" matches a TableName
            // pattern on either name. An empty InternalTableName skips the extra test. The field
            // check here is case-sensitive, unlike GetValueByName.
            if (field != null && field.Equals("TableName")) {
                string internalName = table.GetExtraInfo("InternalTableName");

                if (internalName != null && internalName.Length > 0 && base.MatchesRule(table, rule, pattern, "InternalTableName")) {
                    return true;
                }
            }

            return base.MatchesRule(table, rule, pattern, field);
        }

        protected internal override void ThrowIndexOutOfRange(int index) {
            // Both error messages carry the bad index or name.
            throw new MirorelException("SqlException", ErrorFactory2.Format("Invalid table index [{0}].", index));
        }

        protected internal override void ThrowKeyNotFound(string name) {
            throw new MirorelException("SqlException", ErrorFactory2.Format("Invalid table name '{0}'", name));
        }
    }
}
