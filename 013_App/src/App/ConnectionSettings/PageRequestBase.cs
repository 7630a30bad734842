/*
 * Runs an insert-style request over POST. SaveInserts either takes the SELECT of an INSERT ...
 * SELECT statement from U and reads that table's rows to pass to InsertRows, or lets the subclass
 * build the request through LoadData. If f is set, the request goes through cnb.GP with this
 * object as handler. HandleRow sends a row to InsertRow while a result reader is active, and to
 * AddRow otherwise. Output goes through SqlHelper.n in the reader case, or as affected rows and
 * records taken from cne.
 */
namespace App.ConnectionSettings  {
    using EvdeFen.Sql;
    using App.ConnectionSettings;
    using System;
    
    internal abstract class PageRequestBase : FilterValueFormatter, IProcessingContext, IRequestHandler, IRequestPipeline {
        
        /// <summary>
        /// Non-null only on the INSERT ... SELECT path. It decides both how HandleRow routes rows
        /// and how the final output is written.
        /// </summary>
        protected ResultReader activeStore = null;
        
        /// <summary>
        /// Passed with columns and tableName to SqlHelper.n at the end. Nothing in this class adds
        /// to it.
        /// </summary>
        protected RecordList<IRecord> pendingRows = new RecordList<IRecord>();
        
        protected EvdeFen.Sql.ColumnInfo[] columns = null;
        
        protected string tableName = null;
        
        public abstract void LoadData();
        
        public virtual void Process(IRequestMessage a) {
            this.PrepareRequest(a);
            this.SaveInserts();
        }
        
        public virtual void PrepareRequest(IRequestMessage a) {
            this.sC(a);
            this.T = "/";
            this.cnc = "post";
        }
        
        public virtual void SaveInserts() {
            // GetInsertSelect returns null for any statement that is not an insert, which selects
            // the LoadData branch.
            EvdeFen.Sql.SqlStatement sqlStatement = this.GetInsertSelect(this.U);
            IRecord[] hss;
            if ((sqlStatement != null)) {
                this.tableName = sqlStatement.GetTableName();
                this.activeStore = this.K.T();
                try {
                    // When bw reports true for the table name, InsertRows receives null instead of
                    // rows from the reader. Any exception from g is rethrown as
                    // DataAccessException with the ErrorMessage.X text.
                    hss = (StringHelper.bw(this.tableName) ? null : this.activeStore.g(this.tableName));
                }
                catch (System.Exception exception) {
                    throw new DataAccessException(ErrorMessage.X(exception));
                }
                this.InsertRows(hss);
            }
            else {
                this.LoadData();
            }
            // Skipped when f is null, so in that case no request is sent and only the output step
            // below runs.
            if ((this.f != null)) {
                this.C.De("url", this.N);
                this.C.De("repeatElementXPath", this.T);
                this.C.De("requesttype", this.cnc);
                this.cnb.GP(this.f, this.C, this);
            }
            if ((this.activeStore != null)) {
                SqlHelper.n(this.columns, this.activeStore, this.pendingRows, this.cnb, this.tableName);
            }
            else if ((this.cne.T() > 0)) {
                AffectedRowsHandler.WriteAffectedRows(this.cnb, this.cne.T());
                AffectedRowsHandler.WriteRecords(this.cnb, this.cne);
            }
        }
        
        public virtual EvdeFen.Sql.SqlStatement GetInsertSelect(EvdeFen.Sql.SqlParser a) {
            EvdeFen.Sql.SqlStatement a2 = a.GetStatement();
            if ((a2 is EvdeFen.Sql.SqlInsertStatement)) {
                return a.GetInsert().GetSelect();
            }
            return null;
        }
        
        /// <summary>
        /// Both insert hooks throw until a subclass overrides them. InsertRows runs on the reader
        /// path, and InsertRow runs for each row HandleRow receives while the reader is active.
        /// </summary>
        public virtual void InsertRows(IRecord[] a) {
            throw new ApiException("Generic Insert", "You must override this method.");
        }
        
        public virtual void InsertRow(IRecord a) {
            throw new ApiException("Generic Insert", "You must override this method.");
        }
        
        public virtual void HandleRow(IRecord a) {
            if ((this.activeStore != null)) {
                this.InsertRow(a);
            }
            else {
                this.AddRow(a);
            }
        }
        
        /// <summary>
        /// The default calls Ub for the row; ResultPageLoader replaces it to collect the row in cne
        /// instead.
        /// </summary>
        public virtual void AddRow(IRecord a) {
            this.cnb.Ub();
        }
        
        public string GetDefaultName() {
            string nameTable = null;
            return nameTable;
        }
    }
}
