/*
 * Lists tables for a request in three fixed steps: Process calls PrepareRequest, ExecuteTables and
 * WriteTables in that order. PrepareRequest hands the message to sC and defaults cnc to "get" and
 * T to "/". ExecuteTables lets the subclass's BuildRequestFields run before N, T and cnc are
 * stored in C as "url", "repeatelementxpath" and "requesttype". It then sends the request through
 * cnb.GP with this object as the handler. WriteTables then writes one entry per TableInfo2 in
 * tableList.
 */
namespace App.ConnectionSettings  {
    internal abstract class TableListBase : FilterValueFormatter, IRequestHandler, IProcessingContext {
        
        /// <summary>
        /// Read only by WriteTables, after the request in ExecuteTables has finished. Entries are
        /// written in list order.
        /// </summary>
        protected ItemList<TableInfo2> tableList = new ItemList<TableInfo2>();
        
        public abstract void BuildRequestFields();
        
        public abstract void HandleRow(IRecord a);
        
        public virtual void Process(IRequestMessage a) {
            this.PrepareRequest(a);
            this.ExecuteTables();
            this.WriteTables();
        }
        
        public virtual void PrepareRequest(IRequestMessage a) {
            base.sC(a);
            this.cnc = "get";
            this.T = "/";
        }
        
        /// <summary>
        /// BuildRequestFields must come first, because N, T and cnc are read only after it returns.
        /// </summary>
        public virtual void ExecuteTables() {
            this.BuildRequestFields();
            this.C.De("url", this.N);
            this.C.De("repeatelementxpath", this.T);
            this.C.De("requesttype", this.cnc);
            this.cnb.GP(this.f, this.C, this);
        }
        
        /// <summary>
        /// Each table yields SchemaName, TableName and Description, then its extra keys, and cnb.Ub
        /// closes the entry. An empty list writes nothing.
        /// </summary>
        public virtual void WriteTables() {
            foreach (TableInfo2 table in this.tableList) {
                this.cnb.eQ("SchemaName", table.GetSchemaName());
                this.cnb.eQ("TableName", table.GetTableName());
                this.cnb.eQ("Description", table.GetDescription());
                // Extra fields are written only when set; they start as null.
                if (table.GetExtraFields() != null) {
                    KeyEnumerator ir = table.GetExtraFields().j();
                    for (; ir.NP(); ) {
                        string key = ((string)(ir.UZ()));
                        this.cnb.eQ(key, ((string)(table.GetExtraFields().Y(key))));
                    }
                }
                this.cnb.Ub();
            }
        }
        
        /// <summary>
        /// Always returns null.
        /// </summary>
        public string GetDefaultName() {
            string nameTable = null;
            return nameTable;
        }
        
        protected sealed class TableInfo2 {
            
            private string tableName = null;
            
            private string description = null;
            
            private string schemaName = null;
            
            private NodeSelectorOptions extraFields = null;
            
            public string GetTableName() {
                return this.tableName;
            }
            
            public string GetDescription() {
                return this.description;
            }
            
            public string GetSchemaName() {
                return this.schemaName;
            }
            
            public NodeSelectorOptions GetExtraFields() {
                return this.extraFields;
            }
        }
    }
}
