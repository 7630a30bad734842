/*
 * Runs an update request, with PATCH as the default method. SaveUpdates takes the SELECT part of
 * the UPDATE from U when present, reads that table's rows and passes them to UpdateRows; otherwise
 * the subclass LoadData builds the request. When bw does not flag N, the request goes through
 * cnb.GP with this object, and HandleRow routes rows to UpdateRow or AddRow. Output then goes
 * through SqlHelper.n, or as affected rows from cne.
 */
namespace App.ConnectionSettings  {
    using EvdeFen.Sql;
    using System;
    
    internal abstract class UpdateRequestBase : FilterValueFormatter, IRequestHandler, IProcessingContext, IRequestPipeline {
        
        /// <summary>
        /// Non-null only when the update has a SELECT part. It decides both how HandleRow routes
        /// rows and how output is written.
        /// </summary>
        protected ResultReader activeStore = null;
        
        protected RecordList<IRecord> pendingRows = new RecordList<IRecord>();
        
        protected EvdeFen.Sql.ColumnInfo[] columns = null;
        
        protected string tableName = null;
        
        public abstract void LoadData();
        
        public virtual void Process(IRequestMessage a) {
            this.PrepareRequest(a);
            this.SaveUpdates();
        }
        
        public virtual void PrepareRequest(IRequestMessage a) {
            this.sC(a);
            this.cnc = "patch";
            this.T = "/";
        }
        
        public virtual void SaveUpdates() {
            IRecord[] hss;
            if ((this.U.GetUpdate().GetSelect() != null)) {
                this.tableName = this.U.GetUpdate().GetSelect().GetTableName();
                this.activeStore = this.K.T();
                try {
                    // A table name flagged by bw gives UpdateRows null. Exceptions from g become
                    // DataAccessException with the StringHelper.vF text.
                    hss = (StringHelper.bw(this.tableName) ? null : this.activeStore.g(this.tableName));
                }
                catch (System.Exception exception) {
                    throw new DataAccessException(StringHelper.vF(exception));
                }
                this.UpdateRows(hss);
            }
            else {
                this.LoadData();
            }
            // Returns before any request or output when bw flags N; unlike the insert base, this
            // test is on N, not f.
            if (StringHelper.bw(this.N)) {
                return;
            }
            this.C.De("url", this.N);
            this.C.De("repeatelementxpath", this.T);
            this.C.De("requesttype", this.cnc);
            this.cnb.GP(this.f, this.C, this);
            if ((this.activeStore != null)) {
                SqlHelper.n(this.columns, this.activeStore, this.pendingRows, this.cnb, this.tableName);
            }
            else if ((this.cne.T() > 0)) {
                AffectedRowsHandler.WriteAffectedRows(this.cnb, this.cne.T());
                AffectedRowsHandler.WriteRecords(this.cnb, this.cne);
            }
        }
        
        /// <summary>
        /// Both update hooks throw until overridden. UpdateRows runs on the reader path, and
        /// UpdateRow runs for each row HandleRow gets while the reader is active.
        /// </summary>
        public virtual void UpdateRows(IRecord[] a) {
            throw new ApiException("Generic Update", "You must override this method.");
        }
        
        public virtual void UpdateRow(IRecord a) {
            throw new ApiException("Generic Update", "You must override this method.");
        }
        
        public virtual void HandleRow(IRecord a) {
            if ((this.activeStore != null)) {
                this.UpdateRow(a);
            }
            else {
                this.AddRow(a);
            }
        }
        
        public virtual void AddRow(IRecord a) {
            this.cnb.Ub();
        }
        
        public string GetDefaultName() {
            string nameTable = null;
            return nameTable;
        }
    }
}
