/*
 * Sends a paged request and shapes each returned row. Process calls PrepareRequest and then
 * ExecutePage. BuildPageFields clears cnd, keeps rows@next from C in nextRowsToken, and runs the
 * subclass LoadPageState. It then adds per-column aggregate and delimited paths and mirrored
 * filter values to C before the url, repeatelementxpath and requesttype keys. HandleRow maps the
 * first row's layout once, fills values for each row through SqlHelper.B, and calls OnRowFormat,
 * OnRowPaged and OnRowEnd in that order.
 */
namespace App.ConnectionSettings  {
    using System;
    
    internal abstract class PagedRequestBase : FilterValueFormatter, IRequestHandler, IProcessingContext, siP {
        
        /// <summary>
        /// Built from the first row seen and reused for later rows. Setting it back to null makes
        /// the next row rebuild the mapping.
        /// </summary>
        protected NodeSelectorOptions currentRow = null;
        
        protected NodeSelectorOptions rowValues = new NodeSelectorOptions();
        
        /// <summary>
        /// Counts the rows handled since the last reset, so the first row sees 1.
        /// </summary>
        protected int rowIndex = 0;
        
        protected string nextRowsToken = null;
        
        public abstract void LoadPageState();
        
        public virtual void Process(IRequestMessage a) {
            this.PrepareRequest(a);
            this.ExecutePage();
        }
        
        public virtual void PrepareRequest(IRequestMessage a) {
            this.sC(a);
            this.T = "/";
            this.cnc = "get";
        }
        
        public virtual void ExecutePage() {
            this.BuildPageFields();
            this.cnb.GP(this.f, this.C, this);
        }
        
        protected virtual void BuildPageFields() {
            this.cnd.E();
            // Read before LoadPageState runs, so it holds the value of rows@next before any
            // override changes C.
            this.nextRowsToken = this.C.UJ("rows@next");
            this.LoadPageState();
            int i = 0;
            for (; (i < this.t.I()); i = (i + 1)) {
                EvdeFen.Sql.ColumnInfo finalCI = this.t.T(i);
                // A column with other:aggregate stores its name under aggregatename# and T plus
                // that value under aggregatepath#. For example, T "/" with "items/item" gives
                // "/items/item".
                if ((StringHelper.bw(finalCI.GetExtraInfo("other:aggregate")) == false)) {
                    string finalXpath = (this.T + finalCI.GetExtraInfo("other:aggregate"));
                    this.C.De("aggregatename#", finalCI.GetColumnName());
                    this.C.De("aggregatepath#", finalXpath);
                }
                // Unlike the aggregate path, the delimited path is stored without the T prefix.
                string delimitedPath = finalCI.GetExtraInfo("other:delimitedxpath");
                if ((StringHelper.bw(delimitedPath) == false)) {
                    this.C.De("delimitedname#", finalCI.GetColumnName());
                    this.C.De("delimitedpath#", delimitedPath);
                }
            }
            KeyEnumerator ir = this.cnd.q().u();
            for (; ir.NP(); ) {
                QueryFilterCondition condition = this.cnd.q().j(((string)(ir.UZ())));
                // Only conditions tied to a column whose other:mirror value passes tr are copied,
                // under the lowercased column name: a filter on OrderId sets orderid.
                if (((condition.GetColumn() != null) 
                            && StringHelper.tr(condition.GetColumn().GetExtraInfo("other:mirror"), false))) {
                    this.C.De(condition.GetColumn().GetColumnName().ToLower(), condition.GetFieldValue());
                }
            }
            // Written last, so these keys replace any mirrored column whose lowercased name is
            // url, repeatelementxpath or requesttype.
            this.C.De("url", this.N);
            this.C.De("repeatelementxpath", this.T);
            this.C.De("requesttype", this.cnc);
        }
        
        public virtual void OnPageStart() {
        }
        
        public virtual void OnRowPaged(IRecord a) {
        }
        
        public virtual void OnRowFormat(IRecord a) {
        }
        
        /// <summary>
        /// The default calls Ub for every row; overrides decide whether Ub is called.
        /// </summary>
        public virtual void OnRowEnd(IRecord a) {
            this.cnb.Ub();
        }
        
        public virtual void HandleRow(IRecord a) {
            this.rowIndex = (this.rowIndex + 1);
            // The mapping from the record's UC value is built only once per reset, using the
            // other:internalname and other:mirror column hints.
            if ((this.currentRow == null)) {
                this.currentRow = ((NodeSelectorOptions)(a.UC()));
                SqlHelper.E(this.currentRow, this.t, "other:internalname");
                SqlHelper.i(this.currentRow, this.t, this.C, this.rowValues, "other:mirror");
            }
            SqlHelper.B(this.currentRow, ((Hfb)(a.Us())), this.rowValues);
            this.OnRowFormat(a);
            this.OnRowPaged(a);
            this.OnRowEnd(a);
        }
        
        public string GetDefaultName() {
            string nameTable = null;
            return nameTable;
        }
    }
}
