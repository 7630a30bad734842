/*
 * Builds column metadata output for a request. Process runs PrepareRequest, which hands the
 * message to the base sC and sets cnc to "get" and T to "/", and then ExecuteColumns.
 * ExecuteColumns calls the subclass's LoadColumns and stores N, T and cnc in C under "url",
 * "repeatelementxpath" and "requesttype". It then offers the OnBeforeExecute hook, sends the
 * request through cnb.J with this object as the handler, and writes one output entry per
 * ColumnMetadata in columnList. columnList is only read here, so whatever a subclass adds before
 * WriteColumns runs is what gets written.
 */
namespace App.ConnectionSettings {
    internal abstract class ColumnMetadataBase : FilterValueFormatter, IRequestHandler, IProcessingContext, siP {
        
        /// <summary>
        /// Read by WriteColumns after the request has finished. Entries are written in list order,
        /// one output entry each.
        /// </summary>
        protected ItemList<ColumnMetadata> columnList = new ItemList<ColumnMetadata>();
        
        public abstract void LoadColumns();
        
        public abstract void HandleRow(IRecord a);
        
        /// <summary>
        /// Always returns null.
        /// </summary>
        public string GetDefaultName() {
            string nameTable = null;
            return nameTable;
        }
        
        public virtual void Process(IRequestMessage a) {
            this.PrepareRequest(a);
            this.ExecuteColumns();
        }
        
        /// <summary>
        /// Subclasses can change cnc and T after calling this base version, because ExecuteColumns
        /// copies them into C only afterwards.
        /// </summary>
        public virtual void PrepareRequest(IRequestMessage a) {
            base.sC(a);
            this.cnc = "get";
            this.T = "/";
        }
        
        /// <summary>
        /// LoadColumns runs first so that anything it sets in N, T or cnc is what reaches C.
        /// OnBeforeExecute then sees C with all three keys already set and can adjust it before
        /// cnb.J sends the request.
        /// </summary>
        public virtual void ExecuteColumns() {
            this.LoadColumns();
            this.C.De("url", this.N);
            this.C.De("repeatelementxpath", this.T);
            this.C.De("requesttype", this.cnc);
            this.OnBeforeExecute();
            this.cnb.J(this.f, this.C, this, null);
            this.WriteColumns();
        }
        
        public virtual void OnBeforeExecute() {
        }
        
        /// <summary>
        /// Each column becomes one entry with ten fixed fields, then any extra keys, and cnb.Ub
        /// closes it. Booleans go through string.Concat, so they appear as "True" or "False".
        /// </summary>
        public virtual void WriteColumns() {
            foreach (ColumnMetadata def in this.columnList) {
                // TableName is the same F value on every entry and is not taken from the column.
                this.cnb.eQ("TableName", this.F);
                this.cnb.eQ("IsKey", string.Concat(def.GetIsKey()));
                this.cnb.eQ("ColumnName", def.GetColumnName());
                this.cnb.eQ("DataTypeName", def.GetDataTypeName());
                this.cnb.eQ("other:internalname", def.GetInternalName());
                this.cnb.eQ("other:filterable", string.Concat(def.GetFilterable()));
                this.cnb.eQ("other:filtername", def.GetFilterName());
                this.cnb.eQ("other:aggregate", def.GetAggregateName());
                this.cnb.eQ("Description", def.GetDescription());
                this.cnb.eQ("Value", def.GetValue());
                // Extra fields are written only when extraInfo was set; it has no default.
                KeyEnumerator ir = def.GetExtraInfo() != null ? def.GetExtraInfo().j() : null;
                for (; ir != null && ir.NP(); ) {
                    string key = ((string)(ir.UZ()));
                    this.cnb.eQ(key, ((string)(def.GetExtraInfo().Y(key))));
                }
                this.cnb.Ub();
            }
        }
        
        /// <summary>
        /// Plain holder for one column's values. Its public fields are set directly, and
        /// WriteColumns reads them through the getters.
        /// </summary>
        protected sealed class ColumnMetadata {
            
            public bool isKey;
            
            public string columnName;
            
            public string dataTypeName;
            
            public string internalName;
            
            public bool filterable;
            
            public string filterName;
            
            public string aggregateName;
            
            public string description;
            
            public string value;
            
            private NodeSelectorOptions extraInfo = null;
            
            public string GetValue() {
                return this.value;
            }
            
            public bool GetIsKey() {
                return this.isKey;
            }
            
            public string GetColumnName() {
                return this.columnName;
            }
            
            public string GetDataTypeName() {
                return this.dataTypeName;
            }
            
            public string GetInternalName() {
                return this.internalName;
            }
            
            public bool GetFilterable() {
                return this.filterable;
            }
            
            public string GetFilterName() {
                return this.filterName;
            }
            
            public string GetAggregateName() {
                return this.aggregateName;
            }
            
            public string GetDescription() {
                return this.description;
            }
            
            public NodeSelectorOptions GetExtraInfo() {
                return this.extraInfo;
            }
        }
    }
}
