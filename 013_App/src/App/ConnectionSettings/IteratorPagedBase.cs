/*
 * Pages through a result by keeping a ResourceHolder under the key ITERATOR in the StateStore
 * object, so later calls continue the same resource instead of rebuilding the request. The first
 * call builds the page fields, creates the resource with cnb.eC, configures it and stores it. When
 * the resource is already stored, the next page is read, unless bw reports true for rows@next, in
 * which case nothing is read.
 */
namespace App.ConnectionSettings  {
    internal abstract class IteratorPagedBase : PagedRequestBase {
        
        private ResourceHolder iterator;
        
        private int pageSize;
        
        public override void ExecutePage() {
            this.pageSize = StringHelper.tK(this.cnb.UW("PageSize"), 1000);
            eN chvStore = ((eN)(this.cnb.Us("StateStore")));
            this.iterator = ((ResourceHolder)(chvStore.eJ("ITERATOR")));
            // An existing iterator combined with bw being true for rows@next returns at once and
            // reads no rows.
            if (((this.iterator != null) 
                        && StringHelper.bw(this.cnb.UW("rows@next")))) {
                return;
            }
            if ((this.iterator != null)) {
                this.ReadPage();
            }
            else {
                this.BuildPageFields();
                this.iterator = new ResourceHolder();
                this.iterator.Resource = this.cnb.eC(this.f, this.C);
                int timeout = StringHelper.tK(this.cnb.UW("Timeout"), 300);
                // NU always receives at least 300: a timeout of 600 is kept, while 120 becomes
                // 300.
                this.iterator.Resource.NU(((timeout > 300) 
                                ? timeout : 300));
                // NQ gets five times the page size, for example 5000 for a page size of 1000.
                this.iterator.Resource.NQ((this.pageSize * 5));
                this.iterator.Resource.NW(1);
                chvStore.Ra("ITERATOR", this.iterator);
                this.ReadPage();
            }
        }
        
        /// <summary>
        /// Stops after pageSize rows or as soon as Ui returns false, whichever comes first. Each
        /// row is handed to ND together with cnb.
        /// </summary>
        private void ReadPage() {
            int rowsProcessed = 0;
            for (; ((this.iterator.Resource.Ui() == true) 
                        && (rowsProcessed < this.pageSize)); rowsProcessed = (rowsProcessed + 1)) {
                this.iterator.Resource.ND(this.cnb);
            }
        }
    }
}
