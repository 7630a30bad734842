/*
 * Holds stored-procedure descriptions (SpInfo) keyed by procedure name. Accessors read catalog,
 * schema, name, type and description by position or by key. CompareItems orders entries by
 * catalog, then schema, then name, while the key uses the name alone. For the NotFoundError rule,
 * MatchesRule decides only on the hidden flag.
 */
namespace App.Messaging {
    using EvdeFen.Sql;

    internal class ProcedureInfoList : ItemCollectionBase<SpInfo> {
        public ProcedureInfoList(SpInfo[] procedures) : base(procedures) {
        }

        public ProcedureInfoList() : base(new SpInfo[0]) {
        }

        public SpInfo GetProcedureAt(int index) {
            return GetItem(index);
        }

        public SpInfo FindProcedure(string name) {
            return GetByKey(name);
        }

        public string GetProcCatalogAt(int index) {
            return GetItem(index).GetCatalogName();
        }

        public string GetProcCatalogByName(string name) {
            return GetByKey(name).GetCatalogName();
        }

        public string GetProcSchemaAt(int index) {
            return GetItem(index).GetSchemaName();
        }

        public string GetProcSchemaByName(string name) {
            return GetByKey(name).GetSchemaName();
        }

        public string GetProcNameAt(int index) {
            return GetItem(index).GetProcedureName();
        }

        public string GetProcNameByName(string name) {
            return GetByKey(name).GetProcedureName();
        }

        public string GetProcTypeAt(int index) {
            return GetItem(index).GetProcedureType();
        }

        /// <summary>
        /// Hides the base IndexOfKey and returns the procedure type of the entry found by name, not
        /// a position.
        /// </summary>
        public new string IndexOfKey(string name) {
            return GetByKey(name).GetProcedureType();
        }

        public string GetProcDescriptionAt(int index) {
            return GetItem(index).GetDescription();
        }

        public string GetProcDescriptionByName(string name) {
            return GetByKey(name).GetDescription();
        }

        public SpInfo[] GetAllProcedures() {
            return Items.ToArray();
        }

        public override string GetExtraInfo3(int index, string name) {
            return GetItem(index).GetExtraInfo(name);
        }

        public override string GetExtraInfo2(string key, string name) {
            return GetByKey(key).GetExtraInfo(name);
        }

        /// <summary>
        /// The name argument is not used, and every extra-info name of the entry is returned.
        /// </summary>
        public override string[] GetExtraInfoList(int index, string name) {
            return GetItem(index).ListExtraInfoNames();
        }

        public override string[] GetExtraInfoList(string key) {
            return GetByKey(key).ListExtraInfoNames();
        }

        /// <summary>
        /// Any field other than CatalogName or SchemaName, compared ignoring case, gives the
        /// procedure name.
        /// </summary>
        protected internal override string GetValueByName(SpInfo procedure, string name) {
            if (StringUtil.EqualsIgnoreCase("CatalogName", name)) {
                return procedure.GetCatalogName();
            }
            if (StringUtil.EqualsIgnoreCase("SchemaName", name)) {
                return procedure.GetSchemaName();
            }
            return procedure.GetProcedureName();
        }

        /// <summary>
        /// Example: two entries in the same catalog with schemas "a" and "b" are ordered by schema,
        /// and names only break a tie there. A null entry on either side compares equal.
        /// </summary>
        public override int CompareItems(SpInfo first, SpInfo second) {
            if (first != null && second != null) {
                int result = CompareKeys(first.GetCatalogName(), second.GetCatalogName());
                if (result != 0) {
                    return result;
                }
                result = CompareKeys(first.GetSchemaName(), second.GetSchemaName());
                if (result != 0) {
                    return result;
                }
                return CompareKeys(first.GetProcedureName(), second.GetProcedureName());
            }
            return 0;
        }

        protected internal override string GetKey(SpInfo procedure) {
            // Procedures with the same name in different catalogs or schemas get the same key.
            return procedure.GetProcedureName();
        }

        protected internal override void ThrowIndexOutOfRange(int index) {
            throw new MirorelException("SqlException", ErrorFactory2.Format("Invalid procedure index [{0}].", new object[] { index }));
        }

        protected internal override void ThrowKeyNotFound(string name) {
            throw new MirorelException("SqlException", ErrorFactory2.Format("Invalid procedure name '{0}'", new object[] { name }));
        }

        protected internal override bool MatchesRule(SpInfo procedure, int rule, string pattern, string field) {
            // For this rule the pattern and field are ignored and hidden procedures never match;
            // other rules go to the base.
            if (rule == NotFoundError) {
                return !procedure.GetIsHidden();
            }
            return base.MatchesRule(procedure, rule, pattern, field);
        }
    }
}
