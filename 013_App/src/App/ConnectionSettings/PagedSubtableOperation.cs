/*
 * Pages through a request and reshapes each returned row before it is written. ExecutePage runs
 * the base page and, when isSubtable is on, keeps requesting further pages while HandleRow sees
 * rows with a positive "childpagingrow". For each extra page it puts the next page number into
 * pagingFields as "display_page" and resends it as "postdata". OnRowPaged records the next page in
 * "rows@next" when more results remain, and LoadPageState reads it back. OnRowFormat can flatten
 * product option items and rewrite single-valued columns, then calls NormalizeRow, which learns
 * date, aggregate and indexed columns from the column list on the first row and applies them to
 * every row.
 */
namespace App.ConnectionSettings  {
    using System;
    
    internal class PagedSubtableOperation : PagedRequestBase {
        
        private ItemList<string> dateColumns = new ItemList<string>();
        
        private ItemList<string> aggregateColumns = new ItemList<string>();
        
        private KeyValueMap<string, string> indexedColumns = new KeyValueMap<string, string>();
        
        private string keyColumn;
        
        /// <summary>
        /// Read from "decodevalues" in PrepareRequest. When true, OnRowFormat rewrites
        /// single-valued columns through StringHelper.bc.
        /// </summary>
        private bool decodeValues = true;
        
        /// <summary>
        /// Starts at 1 for the first page. LoadPageState can overwrite it from "rows@next", and the
        /// subtable loop in ExecutePage adds one for each extra request.
        /// </summary>
        private int currentPage = 1;
        
        /// <summary>
        /// Set by HandleRow and cleared by ExecutePage before each extra request, so the loop stops
        /// after the first page on which no row asks for more.
        /// </summary>
        private bool hasMorePages = false;
        
        private bool isSubtable;
        
        /// <summary>
        /// Replaced as a whole in LoadPageState. The subtable loop adds "display_page" to it and
        /// serializes it into "postdata".
        /// </summary>
        internal KeyValueMap<string, QueryFilterCondition> pagingFields = new KeyValueMap<string, QueryFilterCondition>();
        
        public override void PrepareRequest(IRequestMessage a) {
            base.PrepareRequest(a);
            this.decodeValues = StringHelper.tr(this.C.UJ("decodevalues"), true);
            this.isSubtable = StringHelper.tr(this.C.UJ("isSubtable"), false);
        }
        
        public override void ExecutePage() {
            base.ExecutePage();
            if (this.isSubtable) {
                // For example, if page 1 has a row with childpagingrow "2", page 2 is requested.
                // If no row on page 2 has a positive value, the flag stays false and the loop
                // ends.
                while (this.hasMorePages) {
                    this.hasMorePages = false;
                    this.currentPage = (this.currentPage + 1);
                    this.pagingFields.p("display_page", new QueryFilterCondition("", string.Concat(this.currentPage), EvdeFen.Sql.ComparisonType.EQUAL, null));
                    this.C.De("postdata", FilterValueFormatter.q(this.pagingFields));
                    // currentRow and rowIndex are reset so that row tracking starts over for the
                    // new response, because NormalizeRow keys its setup on rowIndex being 1.
                    this.currentRow = null;
                    this.rowIndex = 0;
                    this.cnb.GP(this.f, this.C, this);
                }
            }
        }
        
        public override void LoadPageState() {
            // A "rows@next" value left by OnRowPaged becomes the page to load and is also stored
            // as "display_page".
            if ((StringHelper.bw(this.C.UJ("rows@next")) == false)) {
                this.currentPage = StringHelper.tK(this.C.UJ("rows@next"), 1);
                this.C.De("display_page", string.Concat(this.currentPage));
            }
            this.T = this.C.UJ("repeatelementxpath");
            this.cnd.E();
            this.N = this.cnd.I();
            this.pagingFields = this.cnd.q();
            this.d(this.pagingFields);
        }
        
        public override void HandleRow(IRecord a) {
            // In subtable mode, rows with a positive childpagingrow only mark that another page
            // exists and are not passed to base.HandleRow. Outside subtable mode, every row goes
            // to the base.
            string childPagingRow = a.UJ("childpagingrow");
            if ((this.isSubtable 
                        && ((StringHelper.bw(childPagingRow) == false) 
                        && (StringHelper.tK(childPagingRow, 0) > 0)))) {
                this.hasMorePages = true;
            }
            else {
                base.HandleRow(a);
            }
        }
        
        public override void OnRowFormat(IRecord a) {
            int i;
            // ApplyOptionItems runs before NormalizeRow so that keyColumn is already "itemid" when
            // NormalizeRow looks at it.
            if ((StringHelper.tH(base.F, "productoptionitems") == true)) {
                this.ApplyOptionItems(a);
            }
            if ((this.decodeValues == true)) {
                for (i = 0; (i < this.t.I()); i = (i + 1)) {
                    string parentName = this.t.T(i).GetColumnName();
                    // Only columns present exactly once (UF of 1) and holding a value are
                    // rewritten. Repeated columns keep their values here.
                    if ((a.UF(parentName) == 1)) {
                        if ((StringHelper.bw(a.UJ(parentName)) == false)) {
                            a.De(parentName, StringHelper.bc(a.UJ(parentName)));
                        }
                    }
                }
            }
            this.NormalizeRow(a);
        }
        
        public override void OnRowPaged(IRecord a) {
            int totalCount = StringHelper.tK(a.UJ("totalcount"), 0);
            int resultCount = StringHelper.tK(a.UJ("resultcount"), 0);
            // For example, totalcount 250 and resultcount 100 on page 1 set rows@next to "2".
            // Equal counts leave rows@next unset.
            if ((totalCount > resultCount)) {
                a.De("rows@next", string.Concat((this.currentPage + 1)));
            }
        }
        
        public override void OnRowEnd(IRecord a) {
            // Ub is called only for rows with a value in keyColumn, so rows missing the key end
            // without it.
            if ((StringHelper.bw(a.UJ(this.keyColumn)) == false)) {
                this.cnb.Ub();
            }
        }
        
        private void ApplyOptionItems(IRecord a) {
            string optionnumber = "";
            // Option 1 is checked before option 2, so a row with both uses only the option 1
            // fields. A row with neither is left unchanged.
            if ((StringHelper.bw(a.UJ("option_option_name1_items_item_item_id")) == false)) {
                optionnumber = "1";
            }
            else if ((StringHelper.bw(a.UJ("option_option_name2_items_item_item_id")) == false)) {
                optionnumber = "2";
            }
            if ((StringHelper.bw(optionnumber) == false)) {
                // For option 2 the prefix is "option_option_name2_items_item_", so itemid comes
                // from "option_option_name2_items_item_item_id".
                string prefix = ("option_option_name" + (optionnumber + "_items_item_"));
                this.keyColumn = "itemid";
                a.De("optionnumber", optionnumber);
                a.De("itemid", a.UJ((prefix + "item_id")));
                a.De("itemname", StringHelper.bc(a.UJ((prefix + "item_name"))));
                a.De("default", StringHelper.bc(a.UJ((prefix + "default"))));
            }
        }
        
        private void NormalizeRow(IRecord a) {
            // Column facts are gathered only while rowIndex is 1 and are then reused for later
            // rows.
            if ((this.rowIndex == 1)) {
                foreach (EvdeFen.Sql.ColumnInfo ci in this.t.E()) {
                    if (((StringHelper.bw(this.keyColumn) 
                                && (ci.GetIsKey() 
                                && StringHelper.bw(ci.GetReference()))) == true)) {
                        this.keyColumn = StringHelper.bD(ci.GetColumnName());
                    }
                    if ((ci.GetDataType() == 6)) {
                        this.dateColumns.Add(ci.GetColumnName());
                    }
                    if ((StringHelper.bw(ci.GetExtraInfo("other:indexinternalname")) == false)) {
                        this.indexedColumns.p(ci.GetColumnName(), ci.GetExtraInfo("other:indexinternalname"));
                    }
                    if ((StringHelper.bw(ci.GetExtraInfo("other:aggregate")) == false)) {
                        this.aggregateColumns.Add(ci.GetColumnName());
                    }
                }
            }
            foreach (string colName in this.dateColumns) {
                string val = a.UJ(colName);
                if ((val != null)) {
                    // A date value of "0" becomes empty. A 10-character value without '/' gets
                    // "0000" appended, so "1234567890" becomes "12345678900000". Any result longer
                    // than 10 characters then gets "+09:00" appended unless StringHelper.f already
                    // finds it, which gives "12345678900000+09:00". Null values are skipped.
                    if ((val == "0")) {
                        val = "";
                    }
                    else if (((val.Length == 10) 
                                && (val.IndexOf('/') < 0))) {
                        val = (val + "0000");
                    }
                    if (((val.Length > 10) 
                                && (StringHelper.f(val, "+09:00", false) == false))) {
                        val = (val + "+09:00");
                    }
                    a.De(colName, val);
                }
            }
            foreach (string colName in this.aggregateColumns) {
                // Every value of an aggregate column is read by index and appended in order, and
                // the joined string replaces the column's value.
                MessageBuilder sb = new MessageBuilder();
                int count = a.UF(colName);
                for (int i = 0; (i < count); i = (i + 1)) {
                    sb.NC(a.Do(colName, i));
                }
                a.De(colName, sb.ToString());
            }
            KeyEnumerator ir = this.indexedColumns.u();
            for (; ir.NP(); ) {
                string colname = ((string)(ir.UZ()));
                // Each mapping has the form "column;index". Without an index part, index stays -1
                // and the column is skipped. An empty element at that index leaves the target
                // column unchanged.
                string[] aggParts = StringHelper.ts(this.indexedColumns.j(colname), ";");
                string col = aggParts[0];
                int index = ((aggParts.Length > 1) ? StringHelper.tK(aggParts[1], -1) : -1);
                if (((index > -1) 
                            && StringHelper.bw(a.Do(col, index)) == false)) {
                    a.De(colname, a.Do(col, index));
                }
            }
        }
    }
}
